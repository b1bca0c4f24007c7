/*
 * Drives a card terminal through a static COM object that communicates over a serial connection
 * provided by a Windows service. The terminal class is exported to the host through MEF.
 * ConnectAsync stores the host's callbacks, settings and log service, checks that the service is
 * running, creates a new COM object, subscribes its events and opens the serial port. A connected
 * event does not mark the terminal ready directly; it schedules a ping on a debounce timer. When
 * the timer fires, a successful ping reads the terminal info, loads the default form and sets the
 * status to Ready. SetStatus holds a lock while it updates the shared status object and notifies
 * the callback and the static event. Disconnect closes the port and unsubscribes, and Dispose uses
 * it without the final Offline status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;

using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;

using FPEINTERFACELib;

using EquinoxL5300EMV.API.Models;

namespace EquinoxL5300EMV.API
{

    [Export(typeof(ITerminal))]
    [Terminal("TORDALOR.Equinox.5300.EMV")]
    public partial class TerminalService : IFullTerminal, ITerminal, IDisposable
    {
        #region Constants & Locals

        private const string LOG_FILE_NAME = "EquinoxL5300EMV.API.dll.log";
        private const string DIP_REQUESTED = "65";

        /// <summary>
        /// This field is static, so every TerminalService instance shares one COM object.
        /// Connecting, disconnecting or disposing any instance affects all of them.
        /// </summary>
        private static FPEINTERFACELib.CoFPESO _fpe;

        private TerminalInfo _terminalInfo;

        public delegate void StatusChangedEventHandler(TerminalStatusCode StatusCode, string Message);

        /// <summary>
        /// The event is static, so its handlers receive status changes from every instance. The
        /// instance callback only covers the instance it was passed to.
        /// </summary>
        public static event StatusChangedEventHandler OnStatusChanged;

        private Action _statusChangedCallback;
        private Action _resetCallback;

        private ISettings _terminalSettings;
        private TerminalStatus _terminalStatus;
        private ILogService _logService;

        private Dictionary<string, string> _all_PRETRANS_TerminalResponsesFlatList;

        #region Stubbing methods

        private PaymentMethod _lastTransactionPaymentMethod;

        private FPEHelper.enTerminalCreditDebitButtons _lastMSDTransactionType;

        private TransactionCode _lastTransactionType;

        private object _lastTransactionAuxiliaryData;

        #endregion

        #region Single threaded tasks

        /// <summary>
        /// SetStatus locks on this object. Status changes can arrive from the timer's thread-pool
        /// thread and from COM event callbacks at the same time.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Aka debounce timer
        /// Used to prevent lots of overlapping timer calls
        /// </summary>
        private System.Timers.Timer _delayedRunTimer = null;

        /// <summary>
        /// Selects what OnDelayedRunOnce does when the timer elapses. It is reset to Unknown after
        /// each run.
        /// </summary>
        private TimedMethod _timedMethodToExecute;
        
        #endregion

        #endregion

        #region Constructor and destructor
        public TerminalService()
        {
            var folderLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try
            {
                this._terminalStatus = new TORDALOR.CardPresent.Terminals.TerminalStatus();


                this._delayedRunTimer = new System.Timers.Timer();
                this._delayedRunTimer.Elapsed += OnDelayedRunOnce;

                //Initial status
                this.SetStatus(TerminalStatusCode.Offline, DeviceMessages.Offline);

            }
            catch (Exception ex)
            {
                // The log service does not exist until ConnectAsync, so constructor failures are
                // written to a file next to the assembly. The file is overwritten each time.
                File.WriteAllText(folderLocation + "\\" + LOG_FILE_NAME, "Constructor error:\r\n" + ex.ToString());
                throw ex;
            }
        }


        /// <summary>
        /// Runs the method scheduled on the delayed run timer once the timer elapses,
        /// then clears the scheduled method.
        /// </summary>
        private void OnDelayedRunOnce(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer keeps its default AutoReset, so it is stopped first. This makes each start
            // of the timer run the scheduled method only once.
            _delayedRunTimer.Stop();

            switch (this._timedMethodToExecute)
            {
                case TimedMethod.LoadDefaultForm:
                    // The default form is loaded only when a COM object exists and the status is
                    // not Offline. Otherwise the run is skipped without any message.
                    if (_fpe != null && this._terminalStatus.StatusCode != TerminalStatusCode.Offline)
                    {
                        FPEHelper.LoadDefaultForm(ref _fpe);
                    }
                    break;
                case TimedMethod.PingTerminalOnConnect:
                    // If the ping fails, nothing happens here and the status keeps its previous
                    // value.
                    if (this.PingTerminal())
                    {
                        //3. Get Terminal Info
                        this.GetTerminalInfo();

                        //4. Set back to true default form
                        FPEHelper.LoadDefaultForm(ref _fpe);

                        this.SetStatus(TerminalStatusCode.Ready, DeviceMessages.Connected);
                    }
                    break;
                default:
                    break;
            }

            // Clearing the selection stops a later elapse from repeating a method that was already
            // run.
            this._timedMethodToExecute = TimedMethod.Unknown;
        }

        /// <summary>
        /// Clean up resources after user code is done
        /// </summary>
        public void Dispose()
        {
            // Passing true closes the connection without raising the Offline/Disconnected status
            // while the object is being torn down.
            if (_fpe != null)
            {
                this.Disconnect(true);
                _fpe = null;
            }
        }
        #endregion

        #region Set status

        private void SetStatus(TerminalStatusCode statusCode)
        {
            // The enum name is used as the message, so Ready produces the text "Ready".
            SetStatus(statusCode, Enum.GetName(typeof(TerminalStatusCode), statusCode));
        }

        private void SetStatus(TerminalStatusCode statusCode, string message)
        {
            // The lock stays held while consumers are notified. A consumer that waits on another
            // thread which calls SetStatus would block.
            lock (this._lock)
            {
                try
                {
                    this._terminalStatus.StatusCode = statusCode;
                    this._terminalStatus.Message = message;

                    //Call back any consumers
                    if (_statusChangedCallback != null) _statusChangedCallback();

                    //Call static event
                    if (OnStatusChanged != null)
                    {
                        OnStatusChanged(statusCode, message);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by the callback or by event handlers are logged and
                    // swallowed. The status fields are already updated by then.
                    _logService.LogError("SetStatus:" + ex.Message + " on statusCode " + statusCode + " and message " + message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Initialize the terminal provided by TORDALOR
        /// </summary>
        /// <param name="statusChangedCallback">Optional status delegate callback</param>
        /// <param name="resetCallback">Optional reset callback</param>
        /// <param name="terminalSettings">Optional settings</param>
        public System.Threading.Tasks.Task ConnectAsync(System.Action statusChangedCallback, System.Action resetCallback, TORDALOR.CardPresent.Terminals.ISettings terminalSettings, TORDALOR.CardPresent.Terminals.Logging.ILogService logService)
        {
            // Nothing logs before this assignment, so ConnectAsync must run before any method that
            // uses _logService.
            this._logService= logService;
            this._terminalSettings = terminalSettings;
            this._resetCallback = resetCallback;
            this._statusChangedCallback = statusChangedCallback;

            // No asynchronous work is done here. The returned task is already completed or
            // faulted, and failures reach the caller through the task, not as a thrown exception.
            System.Threading.Tasks.TaskCompletionSource<object> completionSource = new System.Threading.Tasks.TaskCompletionSource<object>();

            try
            {
                _logService.LogDebug("Initializing");

                //Check that Hypercom Serial Server service is installed and running
                ServiceController sc = new ServiceController("Hypercom Serial Server");
                if (sc == null)
                {
                    throw new Exception("Hypercom Serial Server is not installed");
                }
                // Reading Status on a service that does not exist throws. That exception is caught
                // below and faults the task, like the explicit throws.
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    throw new Exception("Hypercom Serial Server is not running");
                }

                bool show_trace = ConfigHelper.ReadAppSettingAsBool("SHOW_TRACE_WINDOW");
                if (show_trace)
                {
                    //Init Trace window
                    frmTrace.ShowTrace();
                }

                // Reconnecting first tears down the previous COM object and its event
                // subscriptions. The old object is then replaced.
                if (_fpe != null)
                {
                    Disconnect();
                    _fpe = null;
                }

                _fpe = new FPEINTERFACELib.CoFPESO();

                _logService.LogDebug("Connecting ...");
                // Events are subscribed before the port opens, so a connection-status event raised
                // while the port is opening reaches its handler.
                this.EventsSubscribe();

                _fpe.UseSerialCommunication();

                // The port is opened only while the connection status is TERMINAL_NOT_APPLICABLE.
                // The same status is checked again afterwards to detect failure.
                if (_fpe.TerminalConnectionStatus == tagTERMINALCONNECTIONSTATUS.TERMINAL_NOT_APPLICABLE)
                {
                    _fpe.OpenSerialPort();
                }

                // If the status is still TERMINAL_NOT_APPLICABLE after opening, the status becomes
                // Offline with the port named in the message. The throw is caught below, so the
                // returned task is faulted.
                if (_fpe.TerminalConnectionStatus == tagTERMINALCONNECTIONSTATUS.TERMINAL_NOT_APPLICABLE)
                {
                    string m = EquinoxL5300EMV.API.Properties.Resources.textUnableToCommunicate + " " + _fpe.serialPort;
                    this.SetStatus(TerminalStatusCode.Offline, m);
                    throw new ApplicationException(m);
                }
                completionSource.SetResult(null);
            }
            catch (Exception ex)
            {
                _logService.LogError(ex.ToString());
                _logService.LogError(CreateFPEHelperLog("CONNECT"));
                completionSource.SetException(ex);
            }

            return completionSource.Task;
        }

        /// <summary>
        /// App should call this in response to the ReceivedExtendedVersionInformation event.
        /// 
        /// Received single received event with:
        /// - FPE
        /// - OSBOOT
        /// 
        /// Seldom issued. - Only found on GUI button push
        /// </summary>
        private void _fpe_ReceivedExtendedVersionInformationEvent(string strFpeMajorVer, string strFpeMinorVer, string strOSBOOTVersion, string strPackingListVer, string strSerialNumber)
        {
            // The info object is created lazily by the first version event. Later events overwrite
            // its fields.
            if (this._terminalInfo == null) this._terminalInfo = new TerminalInfo();

            _terminalInfo.FPEMajorVersion = strFpeMajorVer;
            _terminalInfo.FPEMinorVersion = strFpeMinorVer;

            _terminalInfo.OSBootVersion = strOSBOOTVersion;

            _terminalInfo.PackingListVer = strPackingListVer;
            _terminalInfo.SerialNumber = strSerialNumber;
        }

        private void _fpe_ReceivedSigCapDataEvent(object vSignatureData)
        {
        }

        private void _fpe_ReceivedErrorResponseEvent(FPEINTERFACELib.tagERRORRESPONSECODES eErrorResponseCode, string strErrorResponseText)
        {
        }

        private void GetTerminalInfo()
        {
            _logService.LogDebug("Retrieving terminal version info ...");

            // GetTerminalInfo only sends the command and logs; it reads no reply itself.
            FPEHelper.Execute(ref _fpe, "F\\MVY");

            _logService.LogDebug("Done");
        }

        /// <summary>
        /// We cant always act on these events - because they cant always be triggered at the right times
        /// </summary>
        /// <param name="eTerminalConnectionStatus"></param>
        private void _fpe_ReceivedTerminalConnectionStatusEvent(FPEINTERFACELib.tagTERMINALCONNECTIONSTATUS eTerminalConnectionStatus)
        {
            try
            {
                // TERMINAL_CONNECTED only schedules verification, and the status becomes Ready
                // later if the ping succeeds. Pending and disconnected both map to Offline, and
                // any other value is ignored.
                switch (eTerminalConnectionStatus)
                {
                    case (tagTERMINALCONNECTIONSTATUS.TERMINAL_CONNECTED):
                        _logService.LogDebug("Terminal claims to be online. Verifying ...");
                        this.DelayedPingTerminal();
                        break;
                    case (tagTERMINALCONNECTIONSTATUS.TERMINAL_CONNECTION_PENDING):
                    case (tagTERMINALCONNECTIONSTATUS.TERMINAL_DISCONNECTED):
                        SetStatus(TerminalStatusCode.Offline, DeviceMessages.Offline);
                        _logService.LogDebug("Terminal is OFFLINE");
                        break;
                    default:
                        break;
                }
            }   
            catch (Exception ex)
            {
                // Exceptions are logged at debug level and swallowed, so this COM event callback
                // never throws back into the caller.
                _logService.LogDebug("[_fpe_ReceivedTerminalConnectionStatusEvent]:" + ex.ToString());
            }

        }

        /// <summary>
        /// Disconnect the terminal
        /// </summary>
        public void Disconnect()
        {
            Disconnect(false);
        }

        /// <summary>
        /// Versions of Disconnect to allow us to not extend the status to OFFLINE DISCONNECTED
        /// if we are disconnecting due to Dispose - because we need to extend the delay between
        /// disconnecting and the app closing - to gracefully shut down the connection
        /// </summary>
        /// <param name="bDisposing"></param>
        public void Disconnect(bool bDisposing)
        {
            if (_fpe != null)
            {
                // Logging happens only when a log service has been set. _fpe is static and may be
                // non-null for an instance that never connected.
                if(this != null && this._logService != null) this._logService.LogDebug("Disconnecting ...");

                try
                {
                    // Errors while closing are ignored, so events are still unsubscribed and the
                    // status still changes.
                    _fpe.CloseSerialPort();
                }
                catch
                {

                }

                this.EventsUnsubscribe();

                // When disposing, the status is left unchanged. Only the normal Disconnect reports
                // Offline with the Disconnected message.
                if (!bDisposing) this.SetStatus(TerminalStatusCode.Offline, DeviceMessages.Disconnected);

                if(this != null && this._logService != null)  this._logService.LogDebug("Terminal is OFFLINE");

            }
        }

        /// <summary>
        /// Returns the current status of the terminal
        /// </summary>
        public TerminalStatus Status
        {
            get
            {
                // Returns the shared instance, not a copy. Its StatusCode and Message change in
                // place on every SetStatus call.
                return _terminalStatus;
            }
        }
    }
}
