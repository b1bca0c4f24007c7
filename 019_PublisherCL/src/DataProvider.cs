/*
 * Runs a polling loop for one data extension: Start loads the extension's factory, initializes it
 * with the configured settings and starts a timer that fires every 5 seconds. Each tick asks the
 * publisher service for pending messages for this extension and hands each one to
 * DataProviderWorkItem.DoWork, which runs it through the factory and publishes the result. An
 * AutoResetEvent keeps ticks from overlapping and lets Stop wait for a running tick before it
 * disposes the timer and shuts the factory down. EventLog, DataExtensionSetting and
 * ApplicationPath must be set before Start, since it reads all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Xsl;
using CommonCL;
using PublisherCL.PublisherService;

namespace PublisherCL
{
  public class DataProvider : IDisposable
  {
    #region Private Variables
    private System.Threading.Timer m_timer;
    /// <summary>
    /// Signalled while no tick is running; a tick takes it on entry and sets it on exit, and Stop
    /// takes it to wait out a running tick.
    /// </summary>
    private System.Threading.AutoResetEvent m_evtBusy;
    /// <summary>
    /// Items are tracked under _synRoot, and Stop waits on each item's Complete event.
    /// </summary>
    private List<DataProviderWorkItem> m_workItems;
    private object _synRoot;
    private AppDomain m_domain;
    private DataExtensionFactoryProxy m_factory;
    #endregion

    #region Public Properties
    public CommonCL.DataExtensionSetting DataExtensionSetting { get; set; }
    public CommonCL.IEventLog EventLog { get; set; }
    public string Identifier { get; set; }
    public string AccessToken { get; set; }
    public string ApplicationPath { get; set; }
    public DataProvider()
    {
      _synRoot = new Object();
      m_workItems = new List<DataProviderWorkItem>();
      m_evtBusy = new System.Threading.AutoResetEvent(true);
    }
    /// <summary>
    /// Falls back to the configured Id before Start has loaded the factory, or after a failed load
    /// has reset it to null.
    /// </summary>
    public string Name
    {
      get
      {
        if (m_factory == null)
        {
          return DataExtensionSetting.Id;
        }

        return m_factory.Name;
      }
    }
    #endregion

    #region Public Methods
    public bool Start()
    {
      EventLog.WriteEntry(string.Format("Loading Data Extension factory proxy, {0}", this.DataExtensionSetting.Id));
      // Plain string concatenation, so the separator must come from one of the two parts; for
      // example "app\" and "ext\a.dll" give "app\ext\a.dll".
      string assemblyFilePath = this.ApplicationPath + DataExtensionSetting.Path;
      if (System.IO.File.Exists(assemblyFilePath) == false)
      {
        this.EventLog.WriteEntry("Unable to locate Data Extension file");
        return false;
      }

      try
      {
        // The new domain gets a unique GUID name, is rooted at the application path, uses the
        // extension's folder as its private bin path and runs with unrestricted permissions.
        AppDomainSetup appDomainSetup = new System.AppDomainSetup();
        appDomainSetup.ApplicationBase = this.ApplicationPath;
        appDomainSetup.PrivateBinPath = System.IO.Path.GetDirectoryName(assemblyFilePath);
        System.Security.PermissionSet permissions = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.Unrestricted);
        m_domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, appDomainSetup, permissions);
        m_factory = DataExtensionFactoryProxy.Create(m_domain, assemblyFilePath);
        this.EventLog.WriteEntry(string.Format("Loaded Data Extension factory proxy"));
      }
      catch (Exception exception)
      {
        // Reset so that Name and Stop treat the provider as having no factory.
        m_factory = null;
        this.EventLog.WriteEntry(string.Format("Failed loading Data Extension factory proxy, <{0}>.", exception.Message));
        return false;
      }

      try
      {
        int returnCode = 0;
        // Any nonzero code from Initialize counts as failure, and the timer is then never started,
        // so no polling happens.
        if ((returnCode = m_factory.Initialize(DataExtensionSetting.Settings)) != 0)
        {
          this.EventLog.WriteEntry(string.Format("Failed initializing Data Extension factory proxy, code <{0}>", returnCode));
          return false;
        }
        this.EventLog.WriteEntry(string.Format("Initialized Data Extension factory proxy"));
      }
      catch (Exception exception)
      {
        this.EventLog.WriteEntry(string.Format("Failed initializing Data Extension factory proxy, <{0}>.", exception.Message));
        return false;
      }

      // Makes sure the busy event is signalled before the first tick, which fires at once (due
      // time 0) and then every 5000 ms.
      m_evtBusy.Set();
      m_timer = new System.Threading.Timer(new System.Threading.TimerCallback(TimerElapsed), null, 0, 5000);
      return true;
    }
    public void Stop()
    {
      // If the wait times out, shutdown carries on anyway; if it succeeds, the event stays taken,
      // so any later tick skips its work.
      m_evtBusy.WaitOne(10 * 1000);  // wait upto 10 second for any timer processing to complete
      // Disposing the timer stops further ticks; using on the field does nothing if Start never
      // created it.
      using (m_timer)
      {
      }

      lock (_synRoot)
      {
        this.EventLog.WriteEntry(string.Format("Waiting for {0} work items to complete", this.m_workItems.Count));
        // Each wait has no timeout and runs while the lock is held, so AddWorkItem blocks until
        // every item has completed.
        foreach (DataProviderWorkItem workItem in m_workItems)
        {
          workItem.Complete.WaitOne();
        }
      }

      // Skipped when loading failed, since m_factory was set to null then.
      if (m_factory != null)
      {
        m_factory.Shutdown();
      }

      System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}, shutdown", System.DateTime.Now, this.DataExtensionSetting.Id));
      this.EventLog.WriteEntry(string.Format("Work items completed"));
    }

    #endregion

    #region Private Methods
    private void TimerElapsed(object state)
    {
      // Waits at most 50 ms for the busy event; if another tick or Stop holds it, this tick does
      // nothing at all.
      if (m_evtBusy.WaitOne(50) == true)
      {
        PublisherCL.PublisherService.PublisherServiceClient service = null;
        bool close = false;
        try
        {
          service = new PublisherCL.PublisherService.PublisherServiceClient();
          PublisherCL.PublisherService.PublisherGetSubscriptionsRequestModel request = new PublisherCL.PublisherService.PublisherGetSubscriptionsRequestModel();
          request.Authentication = new PublisherAuthenticationModel()
          {
            Token = this.AccessToken,
            Identifier = this.Identifier,
            Key = "PUBLISHER-APP-KEY"
          };
          request.DataProvider = new DataProviderModel()
          {
            Identifier = this.DataExtensionSetting.Id
          };
          PublisherCL.PublisherService.PublisherGetSubscriptionsResponseModel response = service.GetSubscriptions(request);
          // The client is closed before the messages are processed, and close records this so the
          // catch aborts only a channel that was not closed.
          service.Close();
          close = true;
          // Only status 200 leads to processing; any other code is dropped without a log entry.
          if (response.Response.StatusCode == 200)
          {
            System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}, message count {2}", System.DateTime.Now, this.DataExtensionSetting.Id, response.Messages != null ? response.Messages.Count() : 0));
            if (response.Messages != null && response.Messages.Count() > 0)
            {
              System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}, processing messages count {2}", System.DateTime.Now, this.DataExtensionSetting.Id, response.Messages != null ? response.Messages.Count() : 0));
              this.EventLog.WriteEntry(string.Format("{0}, processing {1} message(s)", this.DataExtensionSetting.Id, response.Messages != null ? response.Messages.Count() : 0));
              foreach (PublisherCL.PublisherService.MessageModel message in response.Messages)
              {
                // DoWork runs synchronously here, so the tick keeps the busy event until every
                // message has been handled and published; the item is not added to m_workItems.
                DataProviderWorkItem.DoWork(new DataProviderWorkItem()
                {
                  Complete = new System.Threading.ManualResetEvent(false),
                  Message = message,
                  Identifier = this.Identifier,
                  AccessToken = this.AccessToken,
                  ExtensionFactory = this.m_factory,
                  EventLog = this.EventLog
                });
              }
            }
          }
        }
        catch (Exception exception)
        {
          this.EventLog.WriteEntry(string.Format("Error when requesting subscriber messages, <{0}>", exception.Message));
          if (service != null && close == false)
          {
            service.Abort();
          }
          System.Diagnostics.Trace.WriteLine(string.Format("Error when requesting subscriber messages, <{0}>", exception.Message));
        }
        System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}, requesting messages completed", System.DateTime.Now, this.DataExtensionSetting.Id));
        // Reached after an exception too, since the catch does not rethrow, so the next tick can
        // still run.
        m_evtBusy.Set();
      }
    }
    /// <summary>
    /// Copies the list to an array first because removing from a list while enumerating it would
    /// throw; a 1 ms wait on each Complete event tests whether that item is done.
    /// </summary>
    private void RemoveCompletedWorkItems()
    {
      lock (_synRoot)
      {
        DataProviderWorkItem[] workItems = m_workItems.ToArray();
        for (int index = 0; index < workItems.Length; index++)
        {
          if (workItems[index].Complete.WaitOne(1) == true)
          {
            m_workItems.Remove(workItems[index]);
          }
        }
      }
    }
    /// <summary>
    /// Takes the same lock that Stop holds while waiting, so no item can be added during that wait.
    /// </summary>
    private void AddWorkItem(DataProviderWorkItem workItem)
    {
      lock (_synRoot)
      {
        m_workItems.Add(workItem);
      }
    }
    #endregion

    #region IDisposable Methods
    ~DataProvider()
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
        using (m_timer) { }
        // Disposing the proxy in turn disposes the loaded factory when it is disposable; using on
        // null fields is skipped.
        using (m_factory) { }
      }
    }
    #endregion
    
  }
}
