using System;

namespace PluginCL
{
    /// <summary>
    /// A plugin instance created by an IPluginFactory that handles a message
    /// passed to it through an IPluginContainer.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Returns a PLUGIN_RESULTS value as an integer, where zero means OK.
        /// </summary>
        Int32 HandleMessage(IPluginContainer ipluginContainer);
    }
}
