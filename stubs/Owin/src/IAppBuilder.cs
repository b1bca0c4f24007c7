// Stand-in for the Owin package's IAppBuilder: the application's stages are gathered here
// in the order the startup class adds them.
using System;
using System.Net.Http;

namespace Owin
{
    /// <summary>
    /// Builds the request pipeline of a self-hosted application, one stage at a time.
    /// </summary>
    public interface IAppBuilder
    {
        /// <summary>
        /// Adds a stage. The stage gets the handler of the stages added after it and returns
        /// the handler that runs first.
        /// </summary>
        IAppBuilder Use(Func<HttpMessageHandler, HttpMessageHandler> stage);
    }
}
