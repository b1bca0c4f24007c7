namespace PublisherCL
{
    /// <summary>
    /// Builds the proxy of a plug-in assembly's factory, isolated or in the current domain.
    /// </summary>
    public interface IPluginFactoryProxyBuilder
    {
        /// <summary>
        /// The proxy of the factory in <paramref name="fileName"/>.
        /// </summary>
        PluginFactoryProxy Create(string fileName);
    }
}
