// Stand-in for Microsoft.Owin.Hosting's WebApp: runs a startup class's Configuration and
// serves the pipeline it built at a URL.
using System;
using System.Reflection;
using Owin;

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// Starts self-hosted web applications.
    /// </summary>
    public static class WebApp
    {
        /// <summary>
        /// Builds the pipeline through <typeparamref name="TStartup"/>'s
        /// <c>Configuration(IAppBuilder)</c> and serves it at <paramref name="url"/>
        /// (an HttpListener prefix such as "https://+:8080/") until the result is disposed.
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            MethodInfo configuration = typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) })
                ?? throw new MissingMethodException(typeof(TStartup).FullName, "Configuration");
            AppBuilder builder = new AppBuilder();
            configuration.Invoke(configuration.IsStatic ? null : Activator.CreateInstance<TStartup>(), new object[] { builder });
            return new ListenerServer(url, builder.Build());
        }
    }
}
