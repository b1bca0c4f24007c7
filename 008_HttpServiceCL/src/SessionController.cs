/*
 * POST creates a session under a new GUID and keeps only the client's public key. It returns a
 * separate object that holds just the id and the Sed keys.
 */
using HttpServiceCL.Models;
using System.Web.Http;

namespace HttpServiceCL
{
    public class SessionController : ApiController
    {
        [HttpPost]
        public IHttpActionResult Post(KeyPair keys)
        {
            var newSession = new Session()
            {
                Id = System.Guid.NewGuid().ToString(),
                ClientKeys = new KeyPair() { Public = keys.Public }
            };

            SessionRepository.Instance.Add(newSession);

            // A fresh object is returned, so the stored session's other fields are not sent back.
            var writeable = new Session()
            {
                Id = newSession.Id,
                SedKeys = new KeyPair()
                {
                    Public = ""
                }
            };

            return Ok(writeable);
        }
    }
}
