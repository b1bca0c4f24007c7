// Stand-in for the COM class CoFPESO of the payment terminal's library FPEINTERFACELib: a link
// to the simulated terminal (TerminalSimulator) over the library's text protocol. Written from
// the calling module's use of the library, not from the vendor's code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace FPEINTERFACELib
{
    /// <summary>
    /// The library's terminal object. The connection-status and error-code enums are the ones the
    /// calling module embeds from the library (matched by member name), so the module declares
    /// CoFPESO as this class closed over them. Commands go in through <see cref="SendData"/>; the
    /// terminal's answers and the customer's actions come back as <see cref="ReceivedData"/> events,
    /// each kind on its own thread in order (a caller waiting for them does not pump messages).
    /// The other events reach the creating thread when it is a window's thread, through a hidden
    /// window made there, as an apartment-threaded COM object raises its events.
    /// </summary>
    public class SimulatedTerminal<TConnectionStatus, TErrorCode>
        where TConnectionStatus : struct
        where TErrorCode : struct
    {
        private readonly Lane _terminalLane = new Lane();
        private readonly Lane _customerLane = new Lane();
        private readonly Control _apartment = CreateApartmentWindow();
        private string _status = "TERMINAL_NOT_APPLICABLE";
        private bool _portOpen;

        /// <summary>Raised with each text the terminal sends.</summary>
        public event Action<string> ReceivedData;

        /// <summary>Raised when the library reports an error instead of sending a command.</summary>
        public event Action<TErrorCode, string> ReceivedErrorResponseEvent;

        /// <summary>Raised after the terminal answered the version command.</summary>
        public event Action<string, string, string, string, string> ReceivedExtendedVersionInformationEvent;

        /// <summary>Raised with the signature's points after the customer signed.</summary>
        public event Action<object> ReceivedSigCapDataEvent;

        /// <summary>Raised when the link to the terminal comes up or goes down.</summary>
        public event Action<TConnectionStatus> ReceivedTerminalConnectionStatusEvent;

        /// <summary>The state of the link; TERMINAL_NOT_APPLICABLE until a port is open.</summary>
        public TConnectionStatus TerminalConnectionStatus
        {
            get { return (TConnectionStatus)Enum.Parse(typeof(TConnectionStatus), _status); }
        }

        /// <summary>The serial port the link uses.</summary>
        public string serialPort
        {
            get { return TerminalSimulator.SerialPort; }
        }

        /// <summary>Chooses the serial link.</summary>
        public void UseSerialCommunication()
        {
        }

        /// <summary>
        /// Opens the port. The status stays TERMINAL_NOT_APPLICABLE when no port answers; a hung
        /// terminal leaves it pending; otherwise the link connects a moment later.
        /// </summary>
        public void OpenSerialPort()
        {
            if (!TerminalSimulator.PortAvailable)
            {
                return;
            }
            _portOpen = true;
            SetStatus(TerminalSimulator.Responsive ? "TERMINAL_CONNECTING" : "TERMINAL_CONNECTION_PENDING");
            if (TerminalSimulator.Responsive)
            {
                _terminalLane.Post(TerminalSimulator.ReplyDelayMs, () => SetStatus("TERMINAL_CONNECTED"));
            }
        }

        /// <summary>Closes the port; the link reports itself disconnected.</summary>
        public void CloseSerialPort()
        {
            if (_portOpen)
            {
                _portOpen = false;
                SetStatus("TERMINAL_DISCONNECTED");
            }
        }

        /// <summary>
        /// Sends a command to the terminal: "@" (reboot), "F\MVY" (version), "v\SV\VNgc:name\VVvalue"
        /// (set), "v\GV\VNname" (get) or "v\FNform" (show a form). The flags are not used.
        /// </summary>
        public void SendData(string data, int flag1, int flag2, int flag3)
        {
            if (!_portOpen)
            {
                var error = ReceivedErrorResponseEvent;
                if (error != null) error((TErrorCode)Enum.Parse(typeof(TErrorCode), "ERRROR_PORT_CLOSED"), "Port " + serialPort + " is closed");
                return;
            }
            if (!TerminalSimulator.Responsive)
            {
                return;
            }
            string[] parts = data.Split('\\');
            if (data == "@")
            {
                TerminalSimulator.Reboot();
                SetStatus("TERMINAL_DISCONNECTED");
                _terminalLane.Post(TerminalSimulator.RebootDelayMs, () => SetStatus("TERMINAL_CONNECTED"));
            }
            else if (data == "F\\MVY")
            {
                Reply("v\\MV" + TerminalSimulator.FpeMajorVersion + "." + TerminalSimulator.FpeMinorVersion + "MV" + TerminalSimulator.PackingListVersion + "!v");
                _terminalLane.Post(0, () => Notify(() =>
                {
                    var version = ReceivedExtendedVersionInformationEvent;
                    if (version != null) version(TerminalSimulator.FpeMajorVersion, TerminalSimulator.FpeMinorVersion, TerminalSimulator.OsBootVersion, TerminalSimulator.PackingListVersion, TerminalSimulator.SerialNumber);
                }));
            }
            else if (parts.Length > 2 && parts[1] == "SV" && parts[2].StartsWith("VN"))
            {
                string name = parts[2].Substring(2);
                name = name.Substring(name.IndexOf(':') + 1);
                string value = parts.Length > 3 && parts[3].StartsWith("VV") ? parts[3].Substring(2) : "";
                SetVariable(name, value);
            }
            else if (parts.Length > 2 && parts[1] == "GV" && parts[2].StartsWith("VN"))
            {
                GetVariable(parts[2].Substring(2));
            }
            else if (parts.Length > 1 && parts[1].StartsWith("FN"))
            {
                ShowForm(parts[1].Substring(2));
            }
        }

        private void SetVariable(string name, string value)
        {
            lock (TerminalSimulator.Sync)
            {
                TerminalSimulator.Variables[name] = value;
                if (name == "begintrans")
                {
                    TerminalSimulator.BeginTransaction();
                }
                else if (name == "endtrans")
                {
                    TerminalSimulator.CardInSession = "";
                }
                else if (name.Equals("Emv.Tag.EQ11", StringComparison.OrdinalIgnoreCase))
                {
                    // The host's answer: an accepted card that was not verified by PIN gets the
                    // signature box (a contact chip asking for a signature, a tap, a credit swipe).
                    string card = TerminalSimulator.CardInSession;
                    bool sign = value == "00" && (card == "contact" ? !TerminalSimulator.PinRequired : card == "contactless" || (card == "swipe" && !TerminalSimulator.Debit));
                    TerminalSimulator.Variables["varSignatureBoxShown"] = sign ? "1" : "0";
                }
            }
            Reply("v\\SV0\\VN" + name + "\\VV" + value);
            if (name == "Emv.Step" && value == "CompleteEmv" && TerminalSimulator.CardInSession == "contact")
            {
                Reply(Fields(TerminalSimulator.SecondGenerate()));
            }
        }

        private void GetVariable(string name)
        {
            string value;
            if (name == "EMVL2LibVersion")
            {
                value = TerminalSimulator.KernelVersion;
            }
            else if (name == "DTS_YYYYMMDD")
            {
                value = TerminalSimulator.FormsVersion;
            }
            else
            {
                value = TerminalSimulator.GetVariable(name);
            }
            Reply(value == null ? "v\\GV1\\VN" + name : "v\\GV0\\VN" + name + "\\VV" + value);
            if (name == "varSignatureBoxShown" && value == "1")
            {
                Customer(() =>
                {
                    string points = string.Join(";", Enumerable.Range(0, 12).Select(i => (10 + i * 15) + "," + (40 + (i % 3) * 12)));
                    lock (TerminalSimulator.Sync)
                    {
                        TerminalSimulator.Variables["sig"] = points;
                        TerminalSimulator.Variables["varSignatureBoxShown"] = "0";
                    }
                    Raise(Fields(new[] { TerminalSimulator.Pair("sig", points) }));
                    Notify(() =>
                    {
                        var signature = ReceivedSigCapDataEvent;
                        if (signature != null) signature(points);
                    });
                });
            }
        }

        private void ShowForm(string form)
        {
            TerminalSimulator.CurrentForm = form;
            switch (form)
            {
                case "frmShowYesNoDlg":
                    Press(TerminalSimulator.AmountConfirmed ? "varButtonYes" : "varButtonNo");
                    break;
                case "frmDebitCredit":
                    Press(TerminalSimulator.Debit ? "varButtonDebit" : "varButtonCredit");
                    break;
                case "frmShowOKDlg":
                    Press("varButtonOK");
                    break;
                case "EMV_PIN_Entry":
                    Customer(() =>
                    {
                        TerminalSimulator.EnterPin();
                        Raise(Fields(new[] { TerminalSimulator.Pair("varButtonEnter", "1") }));
                    });
                    break;
                case "EMV_INSERTCARD":
                    PresentCard();
                    break;
            }
        }

        private void PresentCard()
        {
            switch (TerminalSimulator.Card)
            {
                case SimulatedCard.Cancel:
                    Customer(() => Raise(Fields(new[] { TerminalSimulator.Pair("buttonPressed", "Cancel") })));
                    break;
                case SimulatedCard.Chip:
                    Customer(() => Raise(Fields(new[] { TerminalSimulator.Pair("SmartCardATR", "3B6E000080318066B0840C016E0183009000"), TerminalSimulator.Pair("Emv.Step", "StartEmv") })));
                    Customer(() => Raise(Fields(TerminalSimulator.FirstGenerate(false))));
                    break;
                case SimulatedCard.Contactless:
                    Customer(() => Raise(Fields(TerminalSimulator.FirstGenerate(true))));
                    break;
                case SimulatedCard.Fallback:
                    // The chip does not answer (or answers but cannot be read); the kernel asks for
                    // a swipe and the customer swipes.
                    Customer(() => Raise(Fields(new[] { TerminalSimulator.Pair("SmartCardATR", TerminalSimulator.FallbackAtr) })));
                    _customerLane.Post(TerminalSimulator.ReplyDelayMs, () => Raise(Fields(new[] { TerminalSimulator.Pair("Emv.Status", "25") })));
                    Customer(() => Raise(Fields(TerminalSimulator.Swipe())));
                    break;
                case SimulatedCard.Swipe:
                    Customer(() => Raise(Fields(TerminalSimulator.Swipe())));
                    break;
            }
        }

        private void Press(string button)
        {
            Customer(() =>
            {
                lock (TerminalSimulator.Sync)
                {
                    TerminalSimulator.Variables[button] = "1";
                }
                Raise(Fields(new[] { TerminalSimulator.Pair(button, "1") }));
            });
        }

        private static string Fields(IEnumerable<KeyValuePair<string, string>> fields)
        {
            return "v" + string.Concat(fields.Select(f => "\\FE\\VN" + f.Key + "\\VV" + f.Value));
        }

        private void SetStatus(string status)
        {
            _status = status;
            _terminalLane.Post(0, () => Notify(() =>
            {
                var handler = ReceivedTerminalConnectionStatusEvent;
                if (handler != null) handler((TConnectionStatus)Enum.Parse(typeof(TConnectionStatus), status));
            }));
        }

        private static Control CreateApartmentWindow()
        {
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
            {
                return null;
            }
            var window = new Control();
            window.CreateControl();
            return window;
        }

        private void Notify(Action raise)
        {
            if (_apartment != null)
            {
                _apartment.BeginInvoke(raise);
            }
            else
            {
                raise();
            }
        }

        private void Reply(string text)
        {
            _terminalLane.Post(TerminalSimulator.ReplyDelayMs, () => Raise(text));
        }

        private void Customer(Action action)
        {
            _customerLane.Post(TerminalSimulator.CustomerDelayMs, action);
        }

        private void Raise(string text)
        {
            var handler = ReceivedData;
            if (handler != null) handler(text);
        }

        /// <summary>
        /// One ordered stream of events with its own thread: each step waits its delay, then runs.
        /// </summary>
        private sealed class Lane
        {
            private readonly BlockingCollection<KeyValuePair<int, Action>> _steps = new BlockingCollection<KeyValuePair<int, Action>>();
            private Thread _thread;

            public void Post(int delayMs, Action step)
            {
                lock (_steps)
                {
                    if (_thread == null)
                    {
                        _thread = new Thread(Run) { IsBackground = true, Name = "Simulated terminal" };
                        _thread.Start();
                    }
                }
                _steps.Add(new KeyValuePair<int, Action>(delayMs, step));
            }

            private void Run()
            {
                foreach (var step in _steps.GetConsumingEnumerable())
                {
                    Thread.Sleep(step.Key);
                    try
                    {
                        step.Value();
                    }
                    catch
                    {
                        // A failing event handler does not stop the terminal, as with a COM
                        // event source.
                    }
                }
            }
        }
    }
}
