/*
 * Builds PluginFactoryProxy instances by delegating to an injected IPluginFactoryProxyBuilder.
 * PluginFactoryProxyBuilder constructs the proxy in the current domain, while
 * PluginFactoryProxyAppDomainBuilder creates a fresh AppDomain on each call and constructs the
 * proxy inside it, returning a remoting reference.
 */
using System;
using System.Reflection;
using PluginCL;
using System.IO;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;

namespace PublisherCL
{
  public class PluginFactoryProxyFactory
  {
    private IPluginFactoryProxyBuilder _pluginFactoryProxyBuilder;

    public PluginFactoryProxyFactory(IPluginFactoryProxyBuilder pluginFactoryProxyBuilder)
    {
      _pluginFactoryProxyBuilder = pluginFactoryProxyBuilder;
    }

    public PluginFactoryProxy Create(string fileName)
    {
      return _pluginFactoryProxyBuilder.Create(fileName);
    }
  }

  public class PluginFactoryProxyAppDomainBuilder : IPluginFactoryProxyBuilder
  {
    /// <summary>
    /// Holds only the domain from the most recent Create call.
    /// </summary>
    private AppDomain _appDomain;
    public PluginFactoryProxy Create(string fileName)
    {
      AppDomainSetup appDomainSetup = new AppDomainSetup();
      appDomainSetup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
      appDomainSetup.PrivateBinPath = Path.GetDirectoryName(fileName);
      PermissionSet permissions = new PermissionSet(PermissionState.Unrestricted);

      _appDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, appDomainSetup, permissions);
      // Creates the proxy by type name from this assembly inside the new domain and passes
      // fileName to its constructor; the cast works because the result is a transparent proxy for
      // a MarshalByRefObject.
      return (PluginFactoryProxy)_appDomain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName,
                      typeof(PluginFactoryProxy).ToString(),
                      true, BindingFlags.Default, null, new object[] { fileName }, null, null, null);
    }
 }

  public class PluginFactoryProxyBuilder : IPluginFactoryProxyBuilder
  {
    public PluginFactoryProxy Create(string fileName)
    {
      return new PluginFactoryProxy(fileName);
    }
  }
}
