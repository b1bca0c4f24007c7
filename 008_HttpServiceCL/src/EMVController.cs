/*
 * Answers GET requests with the IsEMV value from GlobalVariables, returned as a boolean.
 */
using System.Web.Http;
using CommonCL;


namespace HttpServiceCL
{
    public class EMVController : ApiController
    {
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok<bool>(GlobalVariables.IsEMV);
        }
    }
}
