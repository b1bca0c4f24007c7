// Stand-in for the payment terminal behind the FPEINTERFACELib COM library: the simulated
// terminal's settings and state (its variables, its form, the card in session). There is one
// terminal per process. Written from the calling module's use of the library, not from the
// vendor's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace FPEINTERFACELib
{
    /// <summary>
    /// How the customer presents the card on the insert-card form.
    /// </summary>
    public enum SimulatedCard
    {
        Chip, Contactless, Fallback, Swipe, Cancel
    }

    /// <summary>
    /// The card's first decision on a sale or an authorisation (a refund always gets the decline
    /// cryptogram, as cards give it).
    /// </summary>
    public enum SimulatedCardDecision
    {
        Online, Decline, Approve
    }

    /// <summary>
    /// The simulated terminal: what the customer does, what the card answers and the versions the
    /// terminal reports. A test sets the properties; a run sets environment variables named
    /// FPESIM_ and the property name (e.g. FPESIM_Card=Fallback), read at start and by
    /// <see cref="ResetSettings"/>.
    /// </summary>
    public static class TerminalSimulator
    {
        internal static readonly object Sync = new object();
        internal static readonly Dictionary<string, string> Variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal static string CardInSession = "";
        private static int _atc;
        private static int _ksnCounter;
        private static readonly Random _random = new Random();

        static TerminalSimulator()
        {
            ResetSettings();
            Reboot();
        }

        /// <summary>False when nothing answers on the serial port: opening it fails.</summary>
        public static bool PortAvailable { get; set; }

        /// <summary>False when the terminal on the port is hung: it answers no command.</summary>
        public static bool Responsive { get; set; }

        /// <summary>The serial port the library reports.</summary>
        public static string SerialPort { get; set; }

        /// <summary>Milliseconds before the terminal answers a command.</summary>
        public static int ReplyDelayMs { get; set; }

        /// <summary>Milliseconds the customer takes for each action (button, card, PIN, signature).</summary>
        public static int CustomerDelayMs { get; set; }

        /// <summary>Milliseconds a reboot keeps the terminal off line.</summary>
        public static int RebootDelayMs { get; set; }

        /// <summary>True when the customer presses Yes on the amount dialog.</summary>
        public static bool AmountConfirmed { get; set; }

        /// <summary>How the customer presents the card.</summary>
        public static SimulatedCard Card { get; set; }

        /// <summary>The card's first decision on a sale or authorisation.</summary>
        public static SimulatedCardDecision CardDecision { get; set; }

        /// <summary>True when the chip card asks for the PIN; false when it asks for a signature.</summary>
        public static bool PinRequired { get; set; }

        /// <summary>True when the customer presses Debit on the credit/debit dialog.</summary>
        public static bool Debit { get; set; }

        /// <summary>The PIN the customer enters.</summary>
        public static string Pin { get; set; }

        /// <summary>The card number.</summary>
        public static string Pan { get; set; }

        /// <summary>The card's expiry date (YYMM).</summary>
        public static string Expiry { get; set; }

        /// <summary>The magnetic stripe's service code (2xx or 6xx: the card has a chip).</summary>
        public static string ServiceCode { get; set; }

        /// <summary>The answer-to-reset of a chip that then fails (empty: no chip answered).</summary>
        public static string FallbackAtr { get; set; }

        /// <summary>The terminal software's major version.</summary>
        public static string FpeMajorVersion { get; set; }

        /// <summary>The terminal software's minor version.</summary>
        public static string FpeMinorVersion { get; set; }

        /// <summary>The OS and boot version, five dash-separated parts, the fourth a date.</summary>
        public static string OsBootVersion { get; set; }

        /// <summary>The packing list version.</summary>
        public static string PackingListVersion { get; set; }

        /// <summary>The terminal's serial number.</summary>
        public static string SerialNumber { get; set; }

        /// <summary>The EMV kernel version (variable EMVL2LibVersion, four '_'-separated parts).</summary>
        public static string KernelVersion { get; set; }

        /// <summary>The date of the forms package (variable DTS_YYYYMMDD).</summary>
        public static string FormsVersion { get; set; }

        /// <summary>The form the terminal shows.</summary>
        public static string CurrentForm { get; internal set; }

        /// <summary>
        /// Sets every setting to its default, then to the FPESIM_ environment variables.
        /// </summary>
        public static void ResetSettings()
        {
            PortAvailable = true;
            Responsive = true;
            SerialPort = "COM1";
            ReplyDelayMs = 20;
            CustomerDelayMs = 150;
            RebootDelayMs = 500;
            AmountConfirmed = true;
            Card = SimulatedCard.Chip;
            CardDecision = SimulatedCardDecision.Online;
            PinRequired = true;
            Debit = false;
            Pin = "1234";
            Pan = "4761739001010119";
            Expiry = "3012";
            ServiceCode = "201";
            FallbackAtr = "";
            FpeMajorVersion = "3";
            FpeMinorVersion = "5";
            OsBootVersion = "OS-L53-1.04-20190322-R";
            PackingListVersion = "2.02.02";
            SerialNumber = "L5300-0042";
            KernelVersion = "EMVL2_L5300_5.10.06_7";
            FormsVersion = "20190301";
            foreach (PropertyInfo property in typeof(TerminalSimulator).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                string value = Environment.GetEnvironmentVariable("FPESIM_" + property.Name);
                if (value != null && property.GetSetMethod() != null)
                {
                    property.SetValue(null, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, value, true) : Convert.ChangeType(value, property.PropertyType));
                }
            }
        }

        /// <summary>
        /// Returns a terminal variable or tag (e.g. "Emv.Tag.EQ11"), or null when it is not set.
        /// </summary>
        public static string GetVariable(string name)
        {
            lock (Sync)
            {
                string value;
                return Variables.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Restarts the terminal: its variables go back to the factory ones.
        /// </summary>
        internal static void Reboot()
        {
            lock (Sync)
            {
                Variables.Clear();
                Variables["EMV.Tag.EQ07"] = "0000";
                CardInSession = "";
                CurrentForm = "";
            }
        }

        /// <summary>
        /// Starts a transaction: the last one's card data, PIN and buttons are dropped.
        /// </summary>
        internal static void BeginTransaction()
        {
            lock (Sync)
            {
                foreach (string name in Variables.Keys.Where(k => !k.Equals("EMV.Tag.EQ07", StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    Variables.Remove(name);
                }
                CardInSession = "";
            }
        }

        /// <summary>
        /// Reads the chip (contact or contactless) and runs the card's first generate: returns the
        /// card's tags and the kernel status, and keeps them as the terminal's variables.
        /// </summary>
        internal static List<KeyValuePair<string, string>> FirstGenerate(bool contactless)
        {
            lock (Sync)
            {
                CardInSession = contactless ? "contactless" : "contact";
                _atc++;
                bool refund = Variable("Emv.Tag.9C") == "20";
                string status = refund || CardDecision == SimulatedCardDecision.Decline ? "128" : CardDecision == SimulatedCardDecision.Approve ? "129" : "130";
                bool pin = PinRequired && !contactless;
                var tags = new List<KeyValuePair<string, string>>
                {
                    Pair("Emv.Tag.57", PadF(Pan + "D" + Expiry + ServiceCode + "1000000000")),
                    Pair("Emv.Tag.5A", PadF(Pan)),
                    Pair("Emv.Tag.5F24", Expiry + "31"),
                    Pair("Emv.Tag.5F2A", "0840"),
                    Pair("Emv.Tag.5F34", "01"),
                    Pair("Emv.Tag.82", contactless ? "2000" : "1C00"),
                    Pair("Emv.Tag.84", "A0000000031010"),
                    Pair("Emv.Tag.95", pin ? "0000048000" : "0000008000"),
                    Pair("Emv.Tag.9A", DateTime.Now.ToString("yyMMdd")),
                    Pair("Emv.Tag.9C", Variable("Emv.Tag.9C") ?? "00"),
                    Pair("Emv.Tag.9F02", Variable("Emv.Tag.9F02") ?? "000000000000"),
                    Pair("Emv.Tag.9F03", Variable("Emv.Tag.9F03") ?? "000000000000"),
                    Pair("Emv.Tag.9F06", "A0000000031010"),
                    Pair("Emv.Tag.9F10", "06010A03A00000"),
                    Pair("Emv.Tag.9F12", "VISA CREDIT"),
                    Pair("Emv.Tag.9F1A", "0840"),
                    Pair("Emv.Tag.9F1E", ToHex(SerialNumber.Length > 8 ? SerialNumber.Substring(SerialNumber.Length - 8) : SerialNumber)),
                    Pair("Emv.Tag.9F26", Cryptogram(status)),
                    Pair("Emv.Tag.9F27", status == "130" ? "80" : status == "129" ? "40" : "00"),
                    Pair("Emv.Tag.9F33", "E0F8C8"),
                    Pair("Emv.Tag.9F34", pin ? "420300" : contactless ? "1F0302" : "1E0300"),
                    Pair("Emv.Tag.9F36", _atc.ToString("X4")),
                    Pair("Emv.Tag.9F37", _random.Next().ToString("X8")),
                    Pair("Emv.Status", status)
                };
                if (contactless)
                {
                    tags.Add(Pair("Emv.Tag.9F6E", "20700000"));
                    tags.Add(Pair("Emv.Step", "CLEMV"));
                }
                foreach (var tag in tags)
                {
                    Variables[tag.Key] = tag.Value;
                }
                if (pin)
                {
                    tags.AddRange(EnterPin());
                }
                if (!contactless)
                {
                    tags.Add(Pair("pinstatus", pin ? "1" : "0"));
                }
                return tags;
            }
        }

        /// <summary>
        /// Runs the card's second generate with the host's answer (EQ11 00 accepted): returns the
        /// final status and cryptogram and asks for the card to be removed.
        /// </summary>
        internal static List<KeyValuePair<string, string>> SecondGenerate()
        {
            lock (Sync)
            {
                string status = Variable("Emv.Tag.EQ11") == "00" ? "129" : "128";
                Variables["Emv.Tag.9F26"] = Cryptogram(status);
                Variables["Emv.Tag.9F27"] = status == "129" ? "40" : "00";
                return new List<KeyValuePair<string, string>>
                {
                    Pair("Emv.Status", status),
                    Pair("Emv.Tag.9F26", Variables["Emv.Tag.9F26"]),
                    Pair("Emv.Tag.9F27", Variables["Emv.Tag.9F27"]),
                    Pair("Emv.Step", "RemoveCard")
                };
            }
        }

        /// <summary>
        /// The customer enters the PIN: the PIN block (ISO format 0) is encrypted under a key of
        /// the next key serial number, and ksn, pinblock and encryptedpin are set.
        /// </summary>
        internal static List<KeyValuePair<string, string>> EnterPin()
        {
            lock (Sync)
            {
                _ksnCounter++;
                string ksn = "FFFF9876543210" + (0xE00000 | _ksnCounter).ToString("X6");
                string pinField = ("0" + Pin.Length + Pin).PadRight(16, 'F');
                string panField = "0000" + Pan.Substring(Pan.Length - 13, 12);
                byte[] block = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    block[i] = (byte)(Convert.ToByte(pinField.Substring(i * 2, 2), 16) ^ Convert.ToByte(panField.Substring(i * 2, 2), 16));
                }
                using (var tdes = TripleDES.Create())
                using (var sha = SHA256.Create())
                {
                    tdes.Mode = CipherMode.ECB;
                    tdes.Padding = PaddingMode.None;
                    tdes.Key = sha.ComputeHash(Encoding.ASCII.GetBytes(ksn)).Take(16).ToArray();
                    string encrypted = BitConverter.ToString(tdes.CreateEncryptor().TransformFinalBlock(block, 0, 8)).Replace("-", "");
                    Variables["ksn"] = ksn;
                    Variables["pinblock"] = encrypted;
                    Variables["encryptedpin"] = encrypted;
                }
                return new List<KeyValuePair<string, string>> { Pair("ksn", Variables["ksn"]), Pair("pinblock", Variables["pinblock"]), Pair("encryptedpin", Variables["encryptedpin"]) };
            }
        }

        /// <summary>
        /// The customer swipes the card: its track 2 and service code.
        /// </summary>
        internal static List<KeyValuePair<string, string>> Swipe()
        {
            lock (Sync)
            {
                CardInSession = "swipe";
                return new List<KeyValuePair<string, string>>
                {
                    Pair("Track2Data", Pan + "=" + Expiry + ServiceCode + "1000000000"),
                    Pair("ServiceCode", ServiceCode)
                };
            }
        }

        internal static string Variable(string name)
        {
            string value;
            return Variables.TryGetValue(name, out value) ? value : null;
        }

        internal static KeyValuePair<string, string> Pair(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        private static string Cryptogram(string status)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.ASCII.GetBytes(Pan + "|" + Variable("Emv.Tag.9F02") + "|" + _atc + "|" + status + "|" + Variable("Emv.Tag.EQ11")));
                return BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }

        private static string PadF(string value)
        {
            return value.Length % 2 == 0 ? value : value + "F";
        }

        private static string ToHex(string value)
        {
            return string.Concat(value.Select(c => ((int)c).ToString("X2")));
        }
    }
}
