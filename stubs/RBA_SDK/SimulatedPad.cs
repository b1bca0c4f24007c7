// Stand-in for the pin pad at the end of the serial line, reached through the SDK stand-in
// (RBA_API.cs). It answers each message the way the terminal modules (012_TORDALOR, 013_TORDALOR)
// wait for, acting out a customer and a card that a test or a run describes in SimulatedPad.Settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using P = RBA_SDK.PARAMETER_ID;

namespace RBA_SDK
{
    /// <summary>How the simulated customer presents the card at a card prompt.</summary>
    public enum CardEntry
    {
        /// <summary>Inserts the chip; swipes instead when the prompt takes only the stripe.</summary>
        Chip,
        /// <summary>Swipes the stripe; inserts instead when the prompt takes only the chip.</summary>
        Swipe,
        /// <summary>Keys the card in by hand.</summary>
        Keyed,
        /// <summary>Taps a contactless card that reads as a stripe.</summary>
        TapMagStripe,
        /// <summary>Presses Cancel on the card prompt.</summary>
        Cancel
    }

    /// <summary>The pad, its customer and the card, as a test or a run sets them.</summary>
    public class PadSettings
    {
        /// <summary>Serial port the pad is plugged into; the SDK connects only on it.</summary>
        public string ComPort { get; set; } = "COM1";

        /// <summary>False while the pad is unplugged.</summary>
        public bool PluggedIn { get; set; } = true;

        /// <summary>
        /// Button labels the customer presses, in order of choice: of the labels a form shows, the
        /// first one listed here is pressed. A form showing none of them stays up unanswered.
        /// </summary>
        public string[] Buttons { get; set; } = { "Yes", "Credit" };

        /// <summary>How the card is presented at a card prompt.</summary>
        public CardEntry Entry { get; set; } = CardEntry.Chip;

        /// <summary>Card number.</summary>
        public string Pan { get; set; } = "4111111111111111";

        /// <summary>Card expiry, YYMM.</summary>
        public string Expiry { get; set; } = "3012";

        /// <summary>Service code of the stripe; one starting with 2 or 6 marks a chip card.</summary>
        public string ServiceCode { get; set; } = "201";

        /// <summary>Track 2 as the reader delivers it; null gives PAN=YYMM, service code and discretionary data.</summary>
        public string Track2 { get; set; }

        /// <summary>Application label of the chip.</summary>
        public string AppLabel { get; set; } = "CREDIT";

        /// <summary>Application identifier of the chip, hex.</summary>
        public string Aid { get; set; } = "A0000000031010";

        /// <summary>PIN the customer enters.</summary>
        public string Pin { get; set; } = "1234";

        /// <summary>True when the chip asks for an online PIN (tag 99 in the authorisation request).</summary>
        public bool OnlinePin { get; set; }

        /// <summary>
        /// What goes wrong on each chip read in turn: "CDIV" (invalid read), "CNSUP" (card not
        /// supported) or "P" (chip error reported by card status). Reads past the list succeed.
        /// </summary>
        public string[] ChipFaults { get; set; } = new string[0];

        /// <summary>True when the card refuses an approved authorisation (second cryptogram AAC).</summary>
        public bool CardDeclines { get; set; }

        /// <summary>ISO 4217 currency code, also used as the country code.</summary>
        public string CurrencyCode { get; set; } = "0840";

        /// <summary>Double-length key (32 hex) under which PIN blocks and cryptograms are made.</summary>
        public string Key { get; set; } = "0123456789ABCDEFFEDCBA9876543210";

        /// <summary>First 14 hex digits of the key serial number; the pad counts on in the last six.</summary>
        public string KsnPrefix { get; set; } = "FFFF9876543210";

        /// <summary>Unit data: model.</summary>
        public string Model { get; set; } = "SIM-PAD";

        /// <summary>Unit data: serial number.</summary>
        public string SerialNumber { get; set; } = "SIM0000001";

        /// <summary>Unit data: operating system version.</summary>
        public string OsVersion { get; set; } = "SIM OS 1.0";

        /// <summary>Unit data: EMV kernel information.</summary>
        public string KernelInformation { get; set; } = "EMV L2 KERNEL SIM 1.0";

        /// <summary>Unit data: EMV kernel type.</summary>
        public string KernelType { get; set; } = "EMV";
    }

    /// <summary>
    /// The simulated pad. It answers messages by number, whichever SDK revision named them: a form
    /// with buttons gets the customer's press, a card prompt the card, a PIN request a PIN block, a
    /// variable read the PAN (398) or service code (394) of the card just read. An inserted chip runs
    /// the EMV steps: 33.00 and 33.01 start it, 33.02 gives the card data, the amount (13) leads to the
    /// authorisation request 33.03, the host's answer 33.04 to the result 33.05, and the card is taken
    /// out. Offline (00), reset (10) and reset on demand (15) end the transaction.
    /// </summary>
    public static class SimulatedPad
    {
        private const string Discretionary = "00000";
        private enum Step { Idle, AwaitAmount, AwaitHost }

        private static bool _armed;
        private static bool _started;
        private static bool _inReader;
        private static bool _cardRead;
        private static Step _step;
        private static int _attempt;
        private static int _atc;
        private static int _pinCount;
        private static string _amount = "0";
        private static string _transactionType = "";
        private static List<KeyValuePair<int, byte[]>> _cardTags;

        /// <summary>The pad, its customer and the card; replace it to change them.</summary>
        public static PadSettings Settings { get; set; } = new PadSettings();

        /// <summary>What the pad shows: the last text, prompt or form name.</summary>
        public static string Display { get; private set; }

        internal static bool Answers(SETTINGS_RS232 port)
        {
            return Settings.PluggedIn && string.Equals(port.ComPort, Settings.ComPort, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Handles a message from the POS; replies go back through RBA_API.Send.</summary>
        internal static void Receive(PadMessage request)
        {
            switch ((int)request.Id)
            {
                case 0:
                case 10:
                case 15:
                    EndTransaction();
                    break;
                case 7:
                    RBA_API.Send(new PadMessage(request.Id)
                        .Set(Settings.Model, P.RBA_PARAM_DEVICE)
                        .Set(Settings.SerialNumber, P.RBA_PARAM_DEVICE_SERIAL)
                        .Set(Settings.OsVersion, P.RBA_PARAM_PRODUCTION_OP_LEVEL)
                        .Set(Settings.KernelInformation, P.RBA_PARAM_EMV_KERNEL_INFORMATION)
                        .Set(Settings.KernelType, P.RBA_PARAM_EMV_ENGINE_KERNEL_TYPE));
                    break;
                case 13:
                    _amount = request.First(P.P13_AMOUNT) ?? _amount;
                    if (_step == Step.AwaitAmount)
                    {
                        RequestAuthorisation();
                    }
                    break;
                case 14:
                    _transactionType = request.First(P.P14_IN_TRANS_TYPE) ?? "";
                    break;
                case 23:
                case 87:
                    CardPrompt(request);
                    break;
                case 24:
                    Form(request);
                    break;
                case 29:
                    Variable(request);
                    break;
                case 31:
                    Display = "Enter PIN";
                    string pan = request.First(P.PL_EMV_PIN_PAN, P.P192_AMOUNT, P.P_PINENTRY_PAN);
                    RBA_API.Send(new PadMessage(request.Id)
                        .Set("0", P.PL_STATUS, P.P194_PINRESULT)
                        .Set(PinBlock(string.IsNullOrEmpty(pan) ? Settings.Pan : pan), P.PL_PIN_BLOCK, P.P195_PINBLOCKE, P.P_PIN_BLOCK));
                    break;
                case 70:
                    Display = request.First(P.PL_SHOW_LINE_STRING, P.P290_TEXTCONTENT, P.P_TEXT) ?? Display;
                    break;
                case 3300:
                    _armed = true;
                    ReadChip();
                    break;
                case 3301:
                    _started = true;
                    ReadChip();
                    break;
                case 3304:
                    Complete(request);
                    break;
            }
        }

        private static void CardPrompt(PadMessage request)
        {
            string readers = request.First(P.MODE_TYPE, P.P146_ONREQUESTEDREADERS, P.P340_ONREQUESTEDREADERS, P.P_DEVICE_CONTROL_3, P.RBA_PARAM_FORM_SHOW_FORM_ENTRY) ?? "";
            Display = request.First(P.CARD_READ_PROMPT, P.P143_PROMPTCONTENT, P.P337_PROMPTCONTENT, P.P_FORM_MSG_PROMPTS, P.RBA_PARAM_CARD_READ_PROMPT);
            bool chip = readers.Contains("S");
            bool stripe = readers.Contains("M");
            CardEntry entry = Settings.Entry;
            // The customer follows the prompt: a chip card is swiped where only the stripe is read,
            // and inserted where only the chip is.
            if (entry == CardEntry.Chip && !chip)
            {
                entry = CardEntry.Swipe;
            }
            else if (entry == CardEntry.Swipe && !stripe)
            {
                entry = CardEntry.Chip;
            }
            if ((entry == CardEntry.Chip && !chip) || (entry == CardEntry.Swipe && !stripe))
            {
                return;
            }
            // The reader that was used: S chip, M stripe, H keyed, C contactless stripe, CS cancel.
            string reader = new[] { "S", "M", "H", "C", "CS" }[(int)entry];
            PadMessage reply = new PadMessage(request.Id)
                .Set(reader, P.RETVAL_ERROR, P.P340_ONREQUESTEDREADERS, P.P_RESULT_DATA)
                .Set(request.First(P.CARD_READ_FORM_FILE, P.P144_TEMPLATE, P.P338_TEMPLATE, P.P_23_FORM_NAME, P.RBA_PARAM_CARD_READ_FORM_NAME), P.CARD_READ_FORM_FILE, P.P338_TEMPLATE, P.P_23_FORM_NAME);
            _cardRead = entry != CardEntry.Cancel;
            if (entry == CardEntry.Chip)
            {
                _inReader = true;
                RBA_API.Send(CardStatus("I"));
            }
            else if (_cardRead)
            {
                reply.Set(Settings.Track2 ?? Settings.Pan + "=" + Settings.Expiry + Settings.ServiceCode + Discretionary, P.TRACK_2_DATA, P.P341_TRACK2DATA, P.P_SWIPE_TRACK_2);
            }
            RBA_API.Send(reply);
            ReadChip();
        }

        private static void Form(PadMessage request)
        {
            string form = request.First(P.CMD_LITE_FORM_FILE, P.P152_FORMNAME, P.P_FORM_ID, P.RBA_PARAM_FORM_SHOW_TYPE);
            List<string> kinds = request.All(P.FIELD_ATTRIBUTE, P.P153_WIDGETTYPE, P.P_FORM_LIST_GROUP, P.RBA_PARAM_FORM_SHOW_PARAM1);
            List<string> names = request.All(P.CUST_NAME, P.P154_TEXTIDENT, P.P_FORM_LIST_WIDGET, P.RBA_PARAM_FORM_SHOW_PARAM2);
            List<string> texts = request.All(P.CUST_STRING, P.P155_TEXTCONTENT, P.P_FORM_LIST_CHOICEITEM, P.RBA_PARAM_FORM_SHOW_PARAM3);
            int count = Math.Min(kinds.Count, Math.Min(names.Count, texts.Count));
            int text = kinds.IndexOf("T");
            Display = text >= 0 && text < count ? texts[text] : form;
            // A button ("B") comes twice: with the text "S", which shows it, and with its label.
            int pressed = -1;
            foreach (string label in Settings.Buttons)
            {
                for (int i = 0; i < count && pressed < 0; i++)
                {
                    pressed = kinds[i] == "B" && texts[i] == label ? i : -1;
                }
                if (pressed >= 0)
                {
                    break;
                }
            }
            if (pressed < 0)
            {
                return;
            }
            // Button "btnc" answers "C", "btnb" answers "B".
            RBA_API.Send(new PadMessage(request.Id)
                .Set(names[pressed].Replace("btn", "").ToUpperInvariant(), P.BUTTON_PRESSED, P.P99_BUTTONVALUE, P.P_USER_CHOICE_BUTTON_ID, P.RBA_PARAM_FORM_ANSWER_TEXT)
                .Set(names[pressed], P.RETVAL_BTN_PRESS, P.P_FORM_RESPONSE_ID, P.RBA_PARAM_FORM_ANSWERER_INDEX)
                .Set(texts[pressed], P.P152_FORMNAME)
                .Set(form, P.CMD_LITE_FORM_FILE, P.P_FORM_ID, P.RBA_PARAM_FORM_SHOW_TYPE));
        }

        private static void Variable(PadMessage request)
        {
            int number;
            int.TryParse(request.First(P.CMD_LITE_CONFIG, P.P184_VARIABLENUMBER, P.P_DATASTORE_ID), out number);
            string value = !_cardRead ? null : number == 394 ? Settings.ServiceCode : number == 398 ? Settings.Pan : null;
            // Type "2" carries the value; the pad answers "9" for a variable it does not hold.
            RBA_API.Send(new PadMessage(request.Id)
                .Set(value == null ? "9" : "2", P.PL_FIELD_SEP, P.P185_MSGTYPE, P.P_DATASTORE_TYPE)
                .Set(number.ToString("000000"), P.P186_VARIABLE_NUMBER)
                .Set(value, P.PL_VERIFY_DATA, P.P187_VARIABLE_VALUES, P.P_DATASTORE_VALUE));
        }

        /// <summary>Reads the chip once the transaction is armed (33.00) and started (33.01) with the card in.</summary>
        private static void ReadChip()
        {
            if (!_armed || !_started || !_inReader || _step != Step.Idle)
            {
                return;
            }
            _armed = false;
            string fault = _attempt < Settings.ChipFaults.Length ? Settings.ChipFaults[_attempt] : null;
            _attempt++;
            if (fault == null)
            {
                _step = Step.AwaitAmount;
                _cardTags = new List<KeyValuePair<int, byte[]>>
                {
                    Tlv(0x57, Bcd(Settings.Pan + "D" + Settings.Expiry + Settings.ServiceCode + Discretionary)),
                    Tlv(0x5A, Bcd(Settings.Pan)),
                    Tlv(0x5F24, Bcd(Settings.Expiry + "31"))
                };
                RBA_API.Send(new PadMessage(MESSAGE_ID.M33_02) { Tags = _cardTags });
                return;
            }
            // A failed read: a chip error shows in the card status, other faults end the EMV session
            // with their code in tag 1010. Either way the customer takes the card out.
            RBA_API.Send(fault == "P" ? CardStatus("P") : new PadMessage(MESSAGE_ID.M33_05).Tag(0x1010, Encoding.ASCII.GetBytes(fault)));
            RemoveCard();
        }

        private static void RequestAuthorisation()
        {
            _step = Step.AwaitHost;
            _atc++;
            byte[] unpredictable = new byte[4];
            new Random().NextBytes(unpredictable);
            string amount = new string(_amount.Where(char.IsDigit).ToArray()).PadLeft(12, '0');
            List<KeyValuePair<int, byte[]>> tags = new List<KeyValuePair<int, byte[]>>(_cardTags)
            {
                Tlv(0x50, Encoding.ASCII.GetBytes(Settings.AppLabel)),
                Tlv(0x84, Hex(Settings.Aid)),
                Tlv(0x9F39, new byte[] { 0x05 }),
                Tlv(0x9F02, Bcd(amount)),
                Tlv(0x5F2A, Bcd(Settings.CurrencyCode)),
                Tlv(0x9F1A, Bcd(Settings.CurrencyCode)),
                Tlv(0x9A, Bcd(DateTime.Now.ToString("yyMMdd"))),
                Tlv(0x9C, new byte[] { (byte)(_transactionType == "03" ? 0x20 : 0x00) }),
                Tlv(0x9F36, new byte[] { (byte)(_atc >> 8), (byte)_atc }),
                Tlv(0x9F37, unpredictable),
                Tlv(0x95, new byte[5]),
                Tlv(0x9F27, new byte[] { 0x80 }),
                Tlv(0x9F26, Cryptogram(amount, unpredictable, "ARQC"))
            };
            if (Settings.OnlinePin)
            {
                Display = "Enter PIN";
                tags.Add(Tlv(0x99, Encoding.ASCII.GetBytes(PinBlock(Settings.Pan))));
            }
            RBA_API.Send(new PadMessage(MESSAGE_ID.M33_03) { Tags = tags });
        }

        /// <summary>
        /// The host's answer (33.04): tag 8A "00" lets the card approve unless it is set to decline;
        /// tag 1004 (4100) ends the card session without a result.
        /// </summary>
        private static void Complete(PadMessage request)
        {
            if (_step != Step.AwaitHost)
            {
                return;
            }
            byte[] responseCode = request.TagValue(0x8A);
            if (request.TagValue(0x1004) == null)
            {
                bool approved = responseCode != null && Encoding.ASCII.GetString(responseCode) == "00" && !Settings.CardDeclines;
                // Tag 1003 holds the EMV status letter the callers read: D declined, E approved.
                PadMessage result = new PadMessage(MESSAGE_ID.M33_05)
                    .Tag(0x1003, Encoding.ASCII.GetBytes(approved ? "E" : "D"))
                    .Tag(0x9F27, new byte[] { (byte)(approved ? 0x40 : 0x00) })
                    .Tag(0x9F26, Cryptogram(_amount, responseCode ?? new byte[0], approved ? "TC" : "AAC"))
                    .Tag(0x9F36, new byte[] { (byte)(_atc >> 8), (byte)_atc })
                    .Tag(0x95, new byte[5]);
                if (responseCode != null)
                {
                    result.Tag(0x8A, responseCode);
                }
                Display = approved ? "Approved" : "Declined";
                RBA_API.Send(result);
            }
            RemoveCard();
            EndTransaction();
        }

        private static void EndTransaction()
        {
            _armed = false;
            _started = false;
            _cardRead = false;
            _step = Step.Idle;
            _attempt = 0;
        }

        private static void RemoveCard()
        {
            if (_inReader)
            {
                _inReader = false;
                RBA_API.Send(CardStatus("R"));
            }
        }

        /// <summary>Card status: "02" card reader event; I inserted, R removed, P chip error.</summary>
        private static PadMessage CardStatus(string status)
        {
            return new PadMessage(MESSAGE_ID.M09_GETICCSTATUS)
                .Set("02", P.PAD_STATUS, P.P70_ICCCARDDETECTED, P.P_ERROR_CODE)
                .Set(status, P.CARD_STATUS_EVENT, P.P73_ICCSTATUS, P.P_CARD_STATUS);
        }

        /// <summary>ISO 9564 format 0 PIN block under Settings.Key, in hex, followed by the key serial number.</summary>
        private static string PinBlock(string pan)
        {
            string digits = new string(pan.Where(char.IsDigit).ToArray());
            string account = digits.Substring(0, Math.Max(0, digits.Length - 1));
            string pinField = ("0" + Settings.Pin.Length.ToString("X") + Settings.Pin).PadRight(16, 'F');
            string panField = "0000" + account.Substring(Math.Max(0, account.Length - 12)).PadLeft(12, '0');
            byte[] block = Hex(pinField).Zip(Hex(panField), (a, b) => (byte)(a ^ b)).ToArray();
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = Hex(Settings.Key);
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                block = des.CreateEncryptor().TransformFinalBlock(block, 0, block.Length);
            }
            return BitConverter.ToString(block).Replace("-", "") + Settings.KsnPrefix + (++_pinCount).ToString("X6");
        }

        private static byte[] Cryptogram(string amount, byte[] data, string kind)
        {
            using (HMACSHA256 mac = new HMACSHA256(Hex(Settings.Key)))
            {
                byte[] input = Encoding.ASCII.GetBytes(kind + Settings.Pan + amount + _atc).Concat(data).ToArray();
                return mac.ComputeHash(input).Take(8).ToArray();
            }
        }

        private static KeyValuePair<int, byte[]> Tlv(int tag, byte[] value)
        {
            return new KeyValuePair<int, byte[]>(tag, value);
        }

        /// <summary>Packs digits two to a byte, padding an odd count with F.</summary>
        private static byte[] Bcd(string digits)
        {
            return Hex(digits.Length % 2 == 1 ? digits + "F" : digits);
        }

        private static byte[] Hex(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
