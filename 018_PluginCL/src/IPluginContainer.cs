using System;

namespace PluginCL
{
    /// <summary>
    /// A generic interface that allows data to be exchanged between
    /// the host and the plugin
    /// </summary>
    public interface IPluginContainer
    {

        //Headers,Body, Contents
        RequestMessage RequestMessage { get; }
        /// <summary>
        /// Write-only, so an add-in can set the response but never read back what was set.
        /// </summary>
        Message ResponseMessage { set; }
        void WriteLogEntry(String message);
    }
}
