/*
 * Wraps an IPluginFactory created by CommonCL's AssemblyObjectFactory from an assembly file and
 * forwards each interface call to it. Because it derives from MarshalByRefObject, it can be
 * created in another AppDomain and used from the caller's domain through a remoting proxy, as
 * PluginFactoryProxyAppDomainBuilder does.
 */
using PluginCL;
using System;
using CommonCL;

namespace PublisherCL
{
    public class PluginFactoryProxy : MarshalByRefObject, IPluginFactory
    {
      #region Private Fields

      private IPluginFactory _pluginFactory;
      private AssemblyObjectFactory<PluginCL.IPluginFactory> _assemblyObjectFactory; 
      #endregion

      #region Construction

      /// <summary>
      /// The wrapped factory is created once, here, and every member then forwards to that same
      /// instance for the proxy's lifetime.
      /// </summary>
      public PluginFactoryProxy (string fileName)
			{
        _assemblyObjectFactory = new AssemblyObjectFactory<IPluginFactory>(fileName);
        _pluginFactory = _assemblyObjectFactory.CreateObject();
			}

      #endregion

      /// <summary>
      /// Keeps the proxy alive for as long as the owning domain holds it.
      /// </summary>
      public override object InitializeLifetimeService ()
      {
        return null;
      }

      #region iPluginFactory implementation

      public int Configure (IPluginFactoryConfiguration factoryConfiguration)
			{
				return _pluginFactory.Configure(factoryConfiguration);
			}

			public int Destroy (IPlugin plugin)
			{
				return _pluginFactory.Destroy(plugin);
			}

			public string Id {
				get {
					return _pluginFactory.Id;
				}
			}

			public int Initialize (string settings)
			{
				return _pluginFactory.Initialize(settings);
			}

			public int IsInstalled ()
			{
				return _pluginFactory.IsInstalled();
			}

			public string Name {
				get {
				  return _pluginFactory.Name;
				}
			}

			public int New (out IPlugin plugin)
			{
				return _pluginFactory.New(out plugin);
			}

			public int Shutdown ()
			{
				return _pluginFactory.Shutdown();
			} 
      #endregion

    }
}
