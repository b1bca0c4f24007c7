/*
 * Web API endpoints for the message in a session. POST validates the message, looks up its
 * session, decodes the Base64 Request and opens it as an envelope when flagged. It then stores the
 * message on the session and calls Update, which leads HttpService to raise OnMessageReceived.
 * Both GET and POST return a copy of the stored message without its Request.
 */
using System.Text;
using System.Web.Http;
using HttpServiceCL.Models;

namespace HttpServiceCL
{
    public class MessageController : ApiController
    {
        [HttpGet]
        public IHttpActionResult Get(string id)
        {
            var session = SessionRepository.Instance.Get(id);
            if (session == null)
                return NotFound();

            return Ok(this.StripRequest(session.Message));
        }

        [HttpPost]
        public IHttpActionResult Post(Message model)
        {
            if (!model.IsValid())
                return BadRequest();

            var session = SessionRepository.Instance.Get(model.SessionId);
            if (session == null)
                return NotFound();
            
            // convert the request from Base64
            model.Request = Encoding.UTF8.GetString(System.Convert.FromBase64String(model.Request));

            // For example, a Request of "aGk=" becomes "hi" after decoding. A string that is not
            // valid Base64 throws during decoding, outside any catch in this method.
            if (model.IsEnveloped)
            {
                try
                {
                    model.Request = EnvelopeUtils.OpenEnvelope(model.Request);
                }
                catch (System.Exception)
                {
                    // Any failure to parse or decrypt the envelope is reported as a bad request,
                    // with no further detail.
                    return BadRequest();
                }
            }
            session.Message = model;
            SessionRepository.Instance.Update(session);
            return Ok(this.StripRequest(session.Message));
        }

        // strip the request from the response
        private Message StripRequest(Message msg)
        {
            // The copy is shallow, so clearing Request here leaves the stored message intact. The
            // copy still shares its Response and completion state.
            var message = msg.Clone();
            message.Request = null;
            return message;
        }
    }
}
