/*
 * OWIN startup used by WebApp.Start. It maps api/{controller}/{id} routes with an optional id and
 * allows cross-origin requests from any origin.
 */
using System.Web.Http;
using Microsoft.Owin.Cors;
using Owin;

namespace HttpServiceCL
{
    public class Startup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            // Configure Web API for self-host.
            HttpConfiguration config = new HttpConfiguration();
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // CORS is registered before Web API, so its middleware sees each request first.
            appBuilder.UseCors(CorsOptions.AllowAll);
            appBuilder.UseWebApi(config);
        }
    }
}
