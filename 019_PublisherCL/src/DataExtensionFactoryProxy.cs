/*
 * Wraps a plugin factory loaded from an assembly path and forwards its IPluginFactory members to
 * it, so callers hold one remotable object instead of the loaded factory itself. The constructors
 * load the factory through CommonCL.DeviceLoader, using CreateObject or, for the two-argument
 * overload, CreateObjectNoPublicKey. HandleMessage adds a one-shot New, HandleMessage, Destroy
 * cycle on top of the forwarded members, and Dispose releases the wrapped factory when it is
 * disposable.
 */
using PluginCL;
using System;
using System.Xml.Xsl;

namespace PublisherCL
{
  public class DataExtensionFactoryProxy : MarshalByRefObject, IDisposable, IPluginFactory, IPlugin
  {
    private IPluginFactory m_ifactory;
    string m_path;

    public static DataExtensionFactoryProxy Create(AppDomain appDomain, string path)
    {
      return new DataExtensionFactoryProxy(path);
    }

    public static DataExtensionFactoryProxy CreateNotSigned(AppDomain appDomain, string path)
    {
      return new DataExtensionFactoryProxy(path, false);
    }

    public DataExtensionFactoryProxy(string path)
    {
      m_path = path;
      CommonCL.DeviceLoader<IPluginFactory> itemFactory = new CommonCL.DeviceLoader<IPluginFactory>(m_path);
      m_ifactory = itemFactory.CreateObject();
    }

    /// <summary>
    /// Choosing this overload is what selects the loader's CreateObjectNoPublicKey path; the value
    /// of signed does not change which path runs.
    /// </summary>
    public DataExtensionFactoryProxy(string path, bool signed)
    {
      m_path = path;
      CommonCL.DeviceLoader<IPluginFactory> itemFactory = new CommonCL.DeviceLoader<IPluginFactory>(m_path);
      m_ifactory = itemFactory.CreateObjectNoPublicKey();
    }

    /// <summary>
    /// Returning null gives the remoting lease no expiry, so the proxy is not collected while
    /// another domain still holds a reference to it.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return null;
    }

    #region IPluginFactory Members

    public string Id
    {
      get { return m_ifactory.Id; }
    }

    public string Name
    {
      get { return m_ifactory.Name; }
    }

    public int IsInstalled()
    {
      return m_ifactory.IsInstalled();
    }

    public int Initialize(string settings)
    {
      return m_ifactory.Initialize(settings);
    }

    public int Configure(IPluginFactoryConfiguration factoryConfiguration)
    {
      return m_ifactory.Configure(factoryConfiguration);
    }

    public int New(out IPlugin plugin)
    {
      return m_ifactory.New(out plugin);
    }

    public int Destroy(IPlugin plugin)
    {
      return m_ifactory.Destroy(plugin);
    }

    public int Shutdown()
    {
      return m_ifactory.Shutdown();
    }

    #endregion

    #region IDisposable Members
    ~DataExtensionFactoryProxy()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Cleanup managed objects by calling their Dispose() methods.
        if (m_ifactory != null) {
          // The as cast yields null when the factory is not IDisposable, and using on null skips
          // the Dispose call, so only a disposable factory gets disposed.
          using (m_ifactory as IDisposable) { }
        }
      }
    }
    #endregion

    /// <summary>
    /// Returns 1 when the factory cannot create a plugin (New returns nonzero); otherwise it
    /// returns the plugin's own code and then hands the plugin back to Destroy, so each message
    /// gets a fresh plugin instance.
    /// </summary>
    public int HandleMessage(IPluginContainer ipluginContainer)
    {
      int returnCode = 1;
      IPlugin iplugin = null;
      if (this.m_ifactory.New(out iplugin) == 0)
      {
        returnCode = iplugin.HandleMessage(ipluginContainer);
        this.m_ifactory.Destroy(iplugin);
      }
      return returnCode;
    }
  }
}
