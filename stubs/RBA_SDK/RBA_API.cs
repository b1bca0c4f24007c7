// Stand-in for the pin-pad vendor's .NET SDK: the static RBA_API calls the terminal modules make
// (012_TORDALOR, 013_TORDALOR), written from those callers. Instead of a serial line it talks to the
// simulated pad in SimulatedPad.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace RBA_SDK
{
    /// <summary>
    /// The SDK. SetParam, AddParam and AddTagParam stage the fields of the next message and
    /// ProcessMessage sends them. The pad's messages fill the fields GetParam and GetTagParam read;
    /// each read takes the value it returns off the field. In async mode the pad's messages arrive one
    /// at a time on the SDK's own thread, each announced through pinpadHandler; otherwise a reply is in
    /// place when ProcessMessage returns.
    /// </summary>
    public static class RBA_API
    {
        /// <summary>Receives the id of each message from the pad while async mode is on.</summary>
        public static PinPadMessageHandler pinpadHandler;

        private static readonly object _sync = new object();
        private static readonly Dictionary<PARAMETER_ID, List<string>> _staged = new Dictionary<PARAMETER_ID, List<string>>();
        private static readonly Dictionary<MESSAGE_ID, List<KeyValuePair<int, byte[]>>> _stagedTags = new Dictionary<MESSAGE_ID, List<KeyValuePair<int, byte[]>>>();
        private static readonly Dictionary<PARAMETER_ID, Queue<string>> _received = new Dictionary<PARAMETER_ID, Queue<string>>();
        private static readonly Dictionary<MESSAGE_ID, Queue<KeyValuePair<int, byte[]>>> _receivedTags = new Dictionary<MESSAGE_ID, Queue<KeyValuePair<int, byte[]>>>();
        private static readonly BlockingCollection<KeyValuePair<int, PadMessage>> _inbox = new BlockingCollection<KeyValuePair<int, PadMessage>>();
        private static bool _asyncMode;
        private static bool _connected;
        private static int _link;
        private static SETTINGS_COMM_TIMEOUTS _timeouts;
        private static LOG_LEVEL _logLevel;

        static RBA_API()
        {
            new Thread(Dispatch) { IsBackground = true, Name = "RBA_SDK" }.Start();
        }

        /// <summary>Starts the SDK afresh: no link, no fields, replies returned by ProcessMessage.</summary>
        public static ERROR_ID Initialize()
        {
            lock (_sync)
            {
                _link++;
                _connected = false;
                _asyncMode = false;
                ClearAll();
                return ERROR_ID.SUCCESS;
            }
        }

        /// <summary>From now on the pad's messages arrive through pinpadHandler.</summary>
        public static ERROR_ID SetProcessMessageAsyncMode()
        {
            lock (_sync)
            {
                _asyncMode = true;
                return ERROR_ID.SUCCESS;
            }
        }

        /// <summary>Sets the link timeouts.</summary>
        public static ERROR_ID SetCommTimeouts(SETTINGS_COMM_TIMEOUTS timeouts)
        {
            _timeouts = timeouts;
            return ERROR_ID.SUCCESS;
        }

        /// <summary>Sets how much the SDK traces.</summary>
        public static ERROR_ID SetDefaultLogLevel(LOG_LEVEL level)
        {
            _logLevel = level;
            return ERROR_ID.SUCCESS;
        }

        /// <summary>Opens the link; it fails unless the pad is plugged into the given serial port.</summary>
        public static ERROR_ID Connect(SETTINGS_COMMUNICATION settings)
        {
            lock (_sync)
            {
                _connected = settings.interface_id == 1 && SimulatedPad.Answers(settings.rs232_config);
                return _connected ? ERROR_ID.SUCCESS : ERROR_ID.ERR_GENERIC;
            }
        }

        /// <summary>Closes the link; pad messages not yet handed over are lost.</summary>
        public static ERROR_ID Disconnect()
        {
            lock (_sync)
            {
                _link++;
                _connected = false;
                return ERROR_ID.SUCCESS;
            }
        }

        /// <summary>Stages a field of the next message, replacing what was staged under that name.</summary>
        public static ERROR_ID SetParam(PARAMETER_ID id, string value)
        {
            lock (_sync)
            {
                _staged[id] = new List<string> { value };
                return ERROR_ID.SUCCESS;
            }
        }

        /// <summary>Adds one more value to a staged field (forms list their widgets this way).</summary>
        public static ERROR_ID AddParam(PARAMETER_ID id, string value)
        {
            lock (_sync)
            {
                List<string> values;
                if (!_staged.TryGetValue(id, out values))
                {
                    _staged[id] = values = new List<string>();
                }
                values.Add(value);
                return ERROR_ID.SUCCESS;
            }
        }

        /// <summary>Clears a field, staged and received; ALL_PARAMETERS or P_CLEAR_ALL clear every field and tag.</summary>
        public static ERROR_ID ResetParam(PARAMETER_ID id)
        {
            lock (_sync)
            {
                if (id == PARAMETER_ID.ALL_PARAMETERS || id == PARAMETER_ID.P_CLEAR_ALL)
                {
                    ClearAll();
                }
                _staged.Remove(id);
                _received.Remove(id);
                return ERROR_ID.SUCCESS;
            }
        }

        /// <summary>Takes the next value of a received field, or "" when there is none.</summary>
        public static string GetParam(PARAMETER_ID id)
        {
            lock (_sync)
            {
                Queue<string> values;
                return _received.TryGetValue(id, out values) && values.Count > 0 ? values.Dequeue() : "";
            }
        }

        /// <summary>Length of the next value of a received field; 0 when none is left.</summary>
        public static int GetParamLen(PARAMETER_ID id)
        {
            lock (_sync)
            {
                Queue<string> values;
                return _received.TryGetValue(id, out values) && values.Count > 0 ? values.Peek().Length : 0;
            }
        }

        /// <summary>Stages an EMV tag of the next message of that id; the text goes as ASCII.</summary>
        public static ERROR_ID AddTagParam(MESSAGE_ID msgID, int tag, string value)
        {
            return AddTagParam(msgID, tag, Encoding.ASCII.GetBytes(value ?? ""));
        }

        /// <summary>Stages an EMV tag of the next message of that id.</summary>
        public static ERROR_ID AddTagParam(MESSAGE_ID msgID, int tag, byte[] value)
        {
            lock (_sync)
            {
                List<KeyValuePair<int, byte[]>> tags;
                if (!_stagedTags.TryGetValue(msgID, out tags))
                {
                    _stagedTags[msgID] = tags = new List<KeyValuePair<int, byte[]>>();
                }
                tags.Add(new KeyValuePair<int, byte[]>(tag, value));
                return ERROR_ID.SUCCESS;
            }
        }

        /// <summary>Length of the next received tag of that message; 0 when none is left.</summary>
        public static int GetTagParamLen(MESSAGE_ID msgID)
        {
            lock (_sync)
            {
                Queue<KeyValuePair<int, byte[]>> tags;
                return _receivedTags.TryGetValue(msgID, out tags) && tags.Count > 0 ? tags.Peek().Value.Length : 0;
            }
        }

        /// <summary>Takes the next received tag of that message: returns its number and gives its value.</summary>
        public static int GetTagParam(MESSAGE_ID msgID, out byte[] value)
        {
            lock (_sync)
            {
                Queue<KeyValuePair<int, byte[]>> tags;
                if (_receivedTags.TryGetValue(msgID, out tags) && tags.Count > 0)
                {
                    KeyValuePair<int, byte[]> tag = tags.Dequeue();
                    value = tag.Value;
                    return tag.Key;
                }
                value = new byte[0];
                return 0;
            }
        }

        /// <summary>
        /// Sends the staged fields, and the staged tags of this message, to the pad; the staged fields
        /// are used up. Fails when the link is closed.
        /// </summary>
        public static ERROR_ID ProcessMessage(MESSAGE_ID msgID)
        {
            lock (_sync)
            {
                if (!_connected)
                {
                    return ERROR_ID.ERR_GENERIC;
                }
                PadMessage request = new PadMessage(msgID);
                foreach (KeyValuePair<PARAMETER_ID, List<string>> field in _staged)
                {
                    request.Fields[field.Key] = field.Value;
                }
                List<KeyValuePair<int, byte[]>> tags;
                if (_stagedTags.TryGetValue(msgID, out tags))
                {
                    request.Tags = tags;
                    _stagedTags.Remove(msgID);
                }
                _staged.Clear();
                SimulatedPad.Receive(request);
                return ERROR_ID.SUCCESS;
            }
        }

        /// <summary>A message from the pad: handed over in order on the SDK thread, or at once in sync mode.</summary>
        internal static void Send(PadMessage message)
        {
            if (_asyncMode)
            {
                _inbox.Add(new KeyValuePair<int, PadMessage>(_link, message));
            }
            else
            {
                Receive(message);
            }
        }

        private static void Dispatch()
        {
            foreach (KeyValuePair<int, PadMessage> item in _inbox.GetConsumingEnumerable())
            {
                PinPadMessageHandler handler;
                lock (_sync)
                {
                    if (item.Key != _link)
                    {
                        continue;
                    }
                    Receive(item.Value);
                    handler = pinpadHandler;
                }
                try
                {
                    handler?.Invoke(item.Value.Id);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("RBA_SDK: the message handler threw: " + ex);
                }
            }
        }

        /// <summary>A message's fields replace the received values under their names, its tags those of its id.</summary>
        private static void Receive(PadMessage message)
        {
            foreach (KeyValuePair<PARAMETER_ID, List<string>> field in message.Fields)
            {
                _received[field.Key] = new Queue<string>(field.Value);
            }
            if (message.Tags.Count > 0)
            {
                _receivedTags[message.Id] = new Queue<KeyValuePair<int, byte[]>>(message.Tags);
            }
        }

        private static void ClearAll()
        {
            _staged.Clear();
            _stagedTags.Clear();
            _received.Clear();
            _receivedTags.Clear();
        }
    }

    /// <summary>One message between the POS and the pad: its fields by name and its EMV tags.</summary>
    internal sealed class PadMessage
    {
        internal PadMessage(MESSAGE_ID id)
        {
            Id = id;
        }

        internal MESSAGE_ID Id { get; }

        internal Dictionary<PARAMETER_ID, List<string>> Fields { get; } = new Dictionary<PARAMETER_ID, List<string>>();

        internal List<KeyValuePair<int, byte[]>> Tags { get; set; } = new List<KeyValuePair<int, byte[]>>();

        /// <summary>The values of the first of the names that has any (a field's name differs by SDK revision).</summary>
        internal List<string> All(params PARAMETER_ID[] names)
        {
            foreach (PARAMETER_ID name in names)
            {
                List<string> values;
                if (Fields.TryGetValue(name, out values) && values.Count > 0)
                {
                    return values;
                }
            }
            return new List<string>();
        }

        internal string First(params PARAMETER_ID[] names)
        {
            return All(names).FirstOrDefault();
        }

        /// <summary>Sets a reply field under each of the names the SDK revisions read it by.</summary>
        internal PadMessage Set(string value, params PARAMETER_ID[] names)
        {
            foreach (PARAMETER_ID name in names)
            {
                Fields[name] = new List<string> { value ?? "" };
            }
            return this;
        }

        internal PadMessage Tag(int tag, byte[] value)
        {
            Tags.Add(new KeyValuePair<int, byte[]>(tag, value));
            return this;
        }

        internal byte[] TagValue(int tag)
        {
            return Tags.Where(t => t.Key == tag).Select(t => t.Value).FirstOrDefault();
        }
    }
}
