using System;

namespace PluginCL
{
    /// <summary>
    /// An object that creates and manages IPlugin instances.
    /// </summary>
    public interface IPluginFactory
    {
        /// <summary>
        /// Id and Name describe the factory itself, not any one plugin it creates.
        /// </summary>
        String Id { get; }
        String Name { get; }

        Int32 IsInstalled();
        Int32 Initialize(String settings);
        Int32 Configure(IPluginFactoryConfiguration factoryConfiguration);
        /// <summary>
        /// Each plugin obtained from New should be handed back to Destroy on the same factory.
        /// </summary>
        Int32 New(out IPlugin plugin);
        Int32 Destroy(IPlugin plugin);
        /// <summary>
        /// Returns a PLUGIN_RESULTS value as an integer.
        /// </summary>
        Int32 Shutdown();
    }
}
