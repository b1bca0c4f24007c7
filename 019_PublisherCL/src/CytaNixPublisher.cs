/*
 * Starts and tracks one out-of-process data provider for each enabled data extension, and calls
 * the publisher web services for registration, access tokens and removal. Start runs a background
 * pass that deserializes the extension settings, starts each provider and keeps the ones whose
 * Initialize returned 0 in a dictionary keyed by extension Id. A manual-reset event is cleared for
 * the pass and set when it ends, so GetDataProvider and WaitForStart can wait for it. Every access
 * to the dictionary locks it, and the start pass holds that lock throughout. Providers whose
 * process exits are dropped and reported through OnFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;
using System.IO;
using System.Transactions;
using System.Threading;
using PublisherCL.SEP_Publisher_Service;

namespace PublisherCL
{
    public class CytaNixPublisher : System.ComponentModel.BackgroundWorker
    {
        /// <summary>
        /// Starts signaled, so waiters do not block before the first Start. Start resets it and the
        /// end of DoWork sets it again.
        /// </summary>
        public ManualResetEvent _start;
        /// <summary>
        /// Keyed by data extension Id. The dictionary is also the lock object for every read and
        /// write of itself.
        /// </summary>
        private Dictionary<string, CytaNixDataProvider> _dataProviders;

        public string ModuleId { get; set; }
        public string AccessToken { get; set; }
        public string DataExtensionSettings { get; set; }
        public CommonCL.IEventLog EventLog { get; set; }
        public bool Tracing { get; set; }

        public event EventHandler OnSuccess;
        public event EventHandler OnFailed;

        public CytaNixPublisher()
        {
            _start = new ManualResetEvent(true);
            _dataProviders = new Dictionary<string, CytaNixDataProvider>();

            DoWork += new System.ComponentModel.DoWorkEventHandler(CytaNixPublisher_DoWork);
        }

        public void Start(bool notify)
        {
            _start.Reset();

            // RunWorkerAsync throws InvalidOperationException if a previous pass is still running.
            // In that case the event stays reset until that pass ends.
            RunWorkerAsync(notify);
        }

        /// <summary>
        /// Same per-user folder that the provider uses, created on read when missing.
        /// </summary>
        private string UserDataDirectory
        {
            get
            {
                string path = System.IO.Path.Combine(
                        System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AllaZo"),
                        "CytaNix Desktop");

                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        private void CytaNixPublisher_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // notify only controls OnSuccess. OnFailed is raised whether or not it is set.
            var notify = (bool)e.Argument;

            try
            {
            lock (_dataProviders)
            {
                CommonCL.DataExtensionSetting[] dataExtensions = null;

                try
                {
                    // If the settings text cannot be deserialized, the failure is logged and no
                    // provider is started, but the pass still ends normally and sets the event.
                    dataExtensions = CommonCL.Serializer<CommonCL.DataExtensionSetting[]>.FromString(DataExtensionSettings);
                }
                catch (Exception x)
                {
                    EventLog.WriteEntry(string.Format("Invalid data extension settings, {0}\r\n{1}", x.Message, DataExtensionSettings));

                    dataExtensions = null;
                }

                if (dataExtensions != null)
                {
                    foreach (var dataExtension in dataExtensions)
                    {
                        if (dataExtension.Enabled)
                        {
                            var settingsPath = System.IO.Path.Combine(UserDataDirectory, string.Format("{0}.SETTINGS", dataExtension.Id));

                            // The settings file is written only when absent, so an existing file
                            // for the same Id is left unchanged.
                            if (!File.Exists(settingsPath))
                            {
                                File.WriteAllText(settingsPath, CommonCL.Serializer<CommonCL.DataExtensionSetting>.ToString(dataExtension));
                            }

                            EventLog.WriteEntry(string.Format("Starting data extension for publishing, {0}", dataExtension.Id));

                            var dataProvider = new CytaNixDataProvider()
                            {
                                AccessToken = AccessToken,
                                DataExtensionSetting = dataExtension,
                                ModuleId = ModuleId,
                                Tracing = Tracing,
                                EventLog = EventLog
                            };

                            if (dataProvider != null)
                            {
                                EventLog.WriteEntry(string.Format("Initializing data extension for publishing, {0}", dataExtension.Id));

                                try
                                {
                                    // Start launches the helper process and returns its Initialize
                                    // result. 0 means success, and any other value is a failure
                                    // code that gets logged.
                                    var result = dataProvider.Start();

                                    if (result == 0)
                                    {
                                        EventLog.WriteEntry(string.Format("Initialized data extension for publishing, {0}", dataExtension.Id));

                                        // Subscribed only after a successful Start, so a provider
                                        // that failed to initialize never reports its exit here.
                                        dataProvider.OnExited += new CytaNixDataProvider.HostExitedHandler(dataProvider_OnExited);

                                        // The indexer replaces any provider already stored under
                                        // the same Id, for example when the settings list repeats
                                        // an Id.
                                        _dataProviders[dataExtension.Id] = dataProvider;

                                        // The provider is stored before publishing starts, so an
                                        // exit reported after this point can find and remove it.
                                        dataProvider.StartPublishing();

                                        if (OnSuccess != null && notify)
                                        {
                                            OnSuccess(dataProvider, null);
                                        }
                                    }
                                    else
                                    {
                                        EventLog.WriteEntry(string.Format("Initializing data extension for publishing failed, {0}, {1}", dataExtension.Id, result));

                                        if (OnFailed != null)
                                        {
                                            OnFailed(dataProvider, null);
                                        }

                                        EventLog.WriteEntry(string.Format("Stopping data extension, {0}", dataExtension.Id));

                                        // Stopped after OnFailed, so the helper process does not
                                        // keep running for a provider that is not tracked.
                                        dataProvider.Stop();

                                        EventLog.WriteEntry(string.Format("Stopped data extension, {0}", dataExtension.Id));
                                    }
                                }
                                catch (Exception x)
                                {
                                    // An exception from Start or StartPublishing takes the same
                                    // path as a non-zero result: it is logged, OnFailed is raised,
                                    // then the provider is stopped.
                                    EventLog.WriteEntry(string.Format("Initializing data extension for publishing failed, {0}, {1}", dataExtension.Id, x.Message));

                                    if (OnFailed != null)
                                    {
                                        OnFailed(dataProvider, null);
                                    }

                                    EventLog.WriteEntry(string.Format("Stopping data extension, {0}", dataExtension.Id));

                                    dataProvider.Stop();

                                    EventLog.WriteEntry(string.Format("Stopped data extension, {0}", dataExtension.Id));
                                }
                            }
                        }
                    }
                }
            }

            }
            finally
            {
                // Set outside the lock once the pass ends, even if it throws, releasing anyone
                // waiting in WaitForStart or GetDataProvider.
                _start.Set();
            }
        }

        public bool WaitForStart(int timeoutMilliseconds)
        {
            // Returns false if the pass has not ended within the timeout. Returns true at once
            // when no pass is pending.
            return _start.WaitOne(timeoutMilliseconds);
        }

        public void Stop()
        {
            lock (_dataProviders)
            {
                // Keys are copied first, so the loop indexes a snapshot rather than enumerating
                // the dictionary.
                var keys = _dataProviders.Keys.ToArray();

                for (int i = 0; i < keys.Length; i++)
                {
                    // Unsubscribed before Stop, so a deliberate shutdown is not reported as a
                    // failure. Removal with a new delegate instance works because delegates with
                    // the same target and method compare equal.
                    _dataProviders[keys[i]].OnExited -= new CytaNixDataProvider.HostExitedHandler(dataProvider_OnExited);
                    _dataProviders[keys[i]].Stop();
                }

                _dataProviders.Clear();
            }
        }

        public int Count
        {
            get
            {
                var result = 0;

                // Waits at most one second for the lock. While a start pass holds it, Count
                // reports 0 instead of blocking, even if some providers are already stored.
                if (System.Threading.Monitor.TryEnter(_dataProviders, 1000))
                {
                    result = _dataProviders.Count;

                    System.Threading.Monitor.Exit(_dataProviders);
                }

                return result;
            }
        }

        /// <summary>
        /// Runs when a tracked provider's helper exits; the sender is the provider itself. OnFailed
        /// is raised after the lock is released, so handlers do not run while holding it.
        /// </summary>
        void dataProvider_OnExited(object sender, EventArgs e)
        {
            var dataProvider = (CytaNixDataProvider)sender;

            lock (_dataProviders)
            {
                if (_dataProviders.ContainsKey(dataProvider.DataExtensionSetting.Id))
                {
                    _dataProviders.Remove(dataProvider.DataExtensionSetting.Id);
                }
            }

            if (OnFailed != null)
            {
                OnFailed(dataProvider, null);
            }
        }

        public CytaNixDataProvider GetDataProvider(string dataExtensionId)
        {
            // Blocks with no timeout until any running start pass ends, then looks up the Id.
            // Returns null when the Id is not present.
            _start.WaitOne();

            CytaNixDataProvider result = null;

            lock (_dataProviders)
            {
                if (_dataProviders.ContainsKey(dataExtensionId))
                {
                    result = _dataProviders[dataExtensionId];
                }
            }

            return result;
        }

        /// <summary>
        /// Starts publishing and subscribes before inserting. Dictionary.Add throws
        /// ArgumentException if the Id is already present, after those two steps have already run.
        /// </summary>
        public void Add(CytaNixDataProvider dataProvider)
        {
            dataProvider.StartPublishing();
            dataProvider.OnExited += new CytaNixDataProvider.HostExitedHandler(dataProvider_OnExited);

            lock (_dataProviders)
            {
                _dataProviders.Add(dataProvider.DataExtensionSetting.Id, dataProvider);
            }
        }

        /// <summary>
        /// Does nothing when the Id is not tracked. Otherwise it unsubscribes before stopping, so
        /// OnFailed is not raised for this removal.
        /// </summary>
        public void Remove(string dataExtensionId)
        {
            lock (_dataProviders)
            {
                if (_dataProviders.ContainsKey(dataExtensionId))
                {
                    var provider = _dataProviders[dataExtensionId];

                    provider.OnExited -= new CytaNixDataProvider.HostExitedHandler(dataProvider_OnExited);
                    provider.Stop();

                    _dataProviders.Remove(dataExtensionId);
                }
            }
        }

        /// <summary>
        /// Success means the service answered with status code 200. Any other code is logged with
        /// its message, and any exception is logged and turned into false.
        /// </summary>
        public bool Register(string moduleId, string accessToken)
        {
            var result = false;

            try
            {
                EventLog.WriteEntry("Registering as a publisher");

                var registerRequest = new PublisherService.PublisherRegisterRequestModel
                {
                    Authentication = new PublisherService.PublisherAuthenticationModel
                    {
                        Token = accessToken,
                        Identifier = moduleId,
                        Key = "YOUR-PUBLISHER-TYPE-KEY"
                    }
                };

                var publisherService = new PublisherService.PublisherServiceClient();

                var registerResponse = publisherService.Register(registerRequest);

                result = registerResponse.Response.StatusCode == 200;

                if (result)
                {
                    EventLog.WriteEntry("Registered as a publisher");
                }
                else
                {
                    EventLog.WriteEntry(string.Format("Unable to register as a publisher, {0}:{1}", registerResponse.Response.StatusCode, registerResponse.Response.Message));
                }
            }
            catch (Exception x)
            {
                result = false;

                EventLog.WriteEntry(string.Format("Error registering as a publisher, <{0}>", x.Message));
            }

            return result;
        }

        /// <summary>
        /// Outcome of GetAccessToken. UNAUTHORIZED and FORBIDDEN come from HTTP 401 and 403
        /// failures, and every other failure is FAILED.
        /// </summary>
        public enum ACCESS_TOKEN_RESULT
        {
            SUCCESS,
            FAILED,
            UNAUTHORIZED,
            FORBIDDEN
        }

        /// <summary>
        /// accessToken is assigned only when the service call returns. On any failure it keeps the
        /// caller's value.
        /// </summary>
        public ACCESS_TOKEN_RESULT GetAccessToken(string moduleId, string userName, string password, ref string accessToken)
        {
            var result = ACCESS_TOKEN_RESULT.FAILED;

            var service = new PublisherCL.SEP_Publisher_Service.Publisher_ServiceClient();

            try
            {
                var authenticationRequest = new PublisherCL.SEP_Publisher_Service.PublisherRegistrationRequest_Model
                {
                    Password = password,
                    Username = userName,
                    PublisherId = moduleId,
                    PublisherTypeId = "YOUR-PUBLISHER-TYPE-KEY"
                };

                var authenticationResponse = service.Register(authenticationRequest);

                accessToken = authenticationResponse.Token;

                result = ACCESS_TOKEN_RESULT.SUCCESS;
            }
            catch (MessageSecurityException x)
            {
                // 401 and 403 are told apart only by searching the inner exception's message text
                // for those digits. Anything else, including a missing inner exception, counts as
                // FAILED.
                if (x.InnerException != null && x.InnerException.Message.Contains("401"))
                {
                    EventLog.WriteEntry(string.Format("Access denied, <{0}>", x.Message));

                    result = ACCESS_TOKEN_RESULT.UNAUTHORIZED;
                }
                else if (x.InnerException != null && x.InnerException.Message.Contains("403"))
                {
                    EventLog.WriteEntry(string.Format("Permission denied, <{0}>", x.Message));

                    result = ACCESS_TOKEN_RESULT.FORBIDDEN;
                }
                else
                {
                    EventLog.WriteEntry(string.Format("Error gettig token, <{0}>", x.Message));

                    result = ACCESS_TOKEN_RESULT.FAILED;
                }
            }
            catch (Exception x)
            {
                EventLog.WriteEntry(string.Format("Error gettig token, <{0}>", x.Message));

                result = ACCESS_TOKEN_RESULT.FAILED;
            }

            return result;
        }

        /// <summary>
        /// Unlike Register, this has no try/catch, so service and transport exceptions reach the
        /// caller. Returns true only for status code 200.
        /// </summary>
        public static bool RemoveDataProviderFromCloud(string identifier, string accessToken, string dataProviderIdentifier)
        {
            var publisherService = new PublisherService.PublisherServiceClient();

            var request = new PublisherService.PublisherRemoveDataProviderRequestModel
            {
                Authentication = new PublisherService.PublisherAuthenticationModel
                {
                    Token = accessToken,
                    Identifier = identifier,
                    Key = "YOUR-PUBLISHER-TYPE-KEY"
                },
                DataProvider = new PublisherService.DataProviderModel
                {
                    Identifier = dataProviderIdentifier
                }
            };

            var response = publisherService.RemoveDataProvider(request);

            return response.Response.StatusCode == 200;
        }
    }
}
