// Stand-in for Microsoft.AspNet.WebApi.Owin's UseWebApi: runs the Web API pipeline of a
// configuration as the last stage.
using System.Net.Http;
using System.Web.Http;

namespace Owin
{
    /// <summary>
    /// Adds ASP.NET Web API to an application.
    /// </summary>
    public static class WebApiAppBuilderExtensions
    {
        /// <summary>
        /// Serves the routes and controllers of <paramref name="configuration"/>; stages added
        /// after it are not reached.
        /// </summary>
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(next => new HttpServer(configuration));
        }
    }
}
