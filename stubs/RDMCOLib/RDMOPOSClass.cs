// Stand-in for the check scanner's COM control (an OPOS check-reader control, RDMCOLib.RDMOPOSClass)
// as 020_RdmCheckScannerCL drives it. The scanner is simulated: the check fed into it is the one
// SimulatedScanner describes; once the control is opened, claimed and enabled with data events on,
// it reads that check's MICR line and raises DataEvent on the thread that created the control.
using System;
using System.Threading;

namespace RDMCOLib
{
    /// <summary>Handler of the control's DataEvent; Status 0 means a check was read.</summary>
    public delegate void DataEventHandler(int Status);

    /// <summary>The check fed into the simulated scanner, as a test or a run sets it.</summary>
    public static class SimulatedScanner
    {
        /// <summary>
        /// Transit (routing) number on the check's MICR line; null while no check is fed. A run sets it
        /// with the environment variable CHECK_SCANNER_TRANSIT.
        /// </summary>
        public static string TransitNumber { get; set; } = Environment.GetEnvironmentVariable("CHECK_SCANNER_TRANSIT");

        /// <summary>Account number on the MICR line (environment variable CHECK_SCANNER_ACCOUNT for a run).</summary>
        public static string AccountNumber { get; set; } = Environment.GetEnvironmentVariable("CHECK_SCANNER_ACCOUNT");

        /// <summary>Milliseconds the scanner takes to feed and read the check.</summary>
        public static int ScanMilliseconds { get; set; } = 500;
    }

    /// <summary>The scanner control: open, claim, enable, then a DataEvent per check read.</summary>
    public class RDMOPOSClass
    {
        private const int OPOS_SUCCESS = 0;
        private const int OPOS_E_CLOSED = 101;
        private const int OPOS_E_NOTCLAIMED = 103;

        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private bool _opened;
        private bool _claimed;
        private bool _deviceEnabled;
        private bool _dataEventEnabled;
        private bool _checkRead;

        /// <summary>Raised when a check has been read (Status 0).</summary>
        public event DataEventHandler DataEvent;

        /// <summary>Transit number of the last check read; empty after ClearInput.</summary>
        public string TransitNumber { get; private set; } = "";

        /// <summary>Account number of the last check read; empty after ClearInput.</summary>
        public string AccountNumber { get; private set; } = "";

        /// <summary>Opens the control for the named device; returns an OPOS result code.</summary>
        public int Open(string DeviceName)
        {
            _opened = true;
            return OPOS_SUCCESS;
        }

        /// <summary>Claims the opened device for this program.</summary>
        public int ClaimDevice(int Timeout)
        {
            if (!_opened)
            {
                return OPOS_E_CLOSED;
            }
            _claimed = true;
            return OPOS_SUCCESS;
        }

        /// <summary>Releases the claim.</summary>
        public int ReleaseDevice()
        {
            _claimed = false;
            _deviceEnabled = false;
            return _opened ? OPOS_SUCCESS : OPOS_E_CLOSED;
        }

        /// <summary>Closes the control.</summary>
        public int Close()
        {
            ReleaseDevice();
            _opened = false;
            return OPOS_SUCCESS;
        }

        /// <summary>Turns the scanner on; only a claimed device can be enabled.</summary>
        public bool DeviceEnabled
        {
            get { return _deviceEnabled; }
            set
            {
                _deviceEnabled = value && _claimed;
                StartRead();
            }
        }

        /// <summary>Lets the control deliver a DataEvent; it turns itself off when one is delivered.</summary>
        public bool DataEventEnabled
        {
            get { return _dataEventEnabled; }
            set
            {
                _dataEventEnabled = value;
                StartRead();
            }
        }

        /// <summary>Drops the data of the last check read.</summary>
        public int ClearInput()
        {
            TransitNumber = "";
            AccountNumber = "";
            _checkRead = false;
            return _opened ? OPOS_SUCCESS : OPOS_E_CLOSED;
        }

        /// <summary>Drops pending output (the scanner has none).</summary>
        public int ClearOutput()
        {
            return _claimed ? OPOS_SUCCESS : OPOS_E_NOTCLAIMED;
        }

        /// <summary>Feeds the check of SimulatedScanner once the device is enabled with data events on.</summary>
        private void StartRead()
        {
            if (!_deviceEnabled || !_dataEventEnabled || _checkRead || SimulatedScanner.TransitNumber == null)
            {
                return;
            }
            _checkRead = true;
            string transit = SimulatedScanner.TransitNumber;
            string account = SimulatedScanner.AccountNumber ?? "";
            Timer timer = null;
            timer = new Timer(state =>
            {
                timer.Dispose();
                Post(() =>
                {
                    if (!_deviceEnabled || !_dataEventEnabled)
                    {
                        _checkRead = false;
                        return;
                    }
                    TransitNumber = transit;
                    AccountNumber = account;
                    _dataEventEnabled = false;
                    DataEvent?.Invoke(0);
                });
            }, null, SimulatedScanner.ScanMilliseconds, Timeout.Infinite);
        }

        /// <summary>Runs the action on the creating thread (the form's), as a COM control raises its events.</summary>
        private void Post(Action action)
        {
            if (_context != null)
            {
                _context.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
