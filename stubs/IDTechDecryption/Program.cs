// Stand-in for the remote card-data decryption REST service that the IDTech client posts to:
// POST {ListenUrl}decrypt?deviceType=IDTech&gatewayID={merchant} with {"deviceData": "<hex>"}.
// It answers {"SwipeData": {...}} read from the decrypted tracks, or 400 with a message.
//
// The simulated reader's data (hex):
//   swipe (MSR): 02 | length of the cipher text (2 bytes, little-endian) | cipher text | 03
//   chip (EMV):  BER-TLV records, the cipher text being the value of tag DFEE23
// The cipher text is the ASCII track text ("%B...?;...?", zero-padded to 8 bytes) encrypted
// with Triple DES (CBC, zero IV) under the data key in App.config.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IDTechDecryption
{
    internal static class Program
    {
        private static byte[] _dataKey;

        /// <summary>
        /// Serves at the ListenUrl setting until standard input ends or a line is entered.
        /// </summary>
        private static void Main()
        {
            string url = ConfigurationManager.AppSettings["ListenUrl"];
            _dataKey = FromHex(ConfigurationManager.AppSettings["DataKey"]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            Console.WriteLine("Listening on " + url);
            Console.ReadLine();
            listener.Close();
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                int status = 200;
                object answer;
                try
                {
                    answer = Answer(context.Request);
                }
                catch (Exception ex)
                {
                    // Data that cannot be read or decrypted is refused.
                    status = 400;
                    answer = new { Message = ex.Message };
                }
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static object Answer(HttpListenerRequest request)
        {
            if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/decrypt"))
                throw new ArgumentException("Only POST decrypt is served.");
            if (request.QueryString["deviceType"] != "IDTech" || string.IsNullOrEmpty(request.QueryString["gatewayID"]))
                throw new ArgumentException("deviceType=IDTech and a gatewayID are required.");

            string deviceData;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                deviceData = (string)JObject.Parse(reader.ReadToEnd())["deviceData"] ?? throw new FormatException("deviceData is missing.");
            }
            byte[] data = FromHex(deviceData);
            bool chip = data[0] != 0x02;
            string tracks = Decrypt(chip ? EmvCipherText(data) : SwipeCipherText(data));
            return new { SwipeData = ReadTracks(tracks, chip) };
        }

        private static byte[] SwipeCipherText(byte[] data)
        {
            int length = data[1] | (data[2] << 8);
            if (data.Length != length + 4 || data[data.Length - 1] != 0x03)
                throw new FormatException("The swipe data is not framed by 02 and 03 with its length.");
            return data.Skip(3).Take(length).ToArray();
        }

        private static byte[] EmvCipherText(byte[] data)
        {
            int i = 0;
            while (i < data.Length)
            {
                int tagStart = i;
                if ((data[i++] & 0x1F) == 0x1F)
                {
                    while ((data[i++] & 0x80) != 0)
                    {
                    }
                }
                string tag = ToHex(data, tagStart, i - tagStart);
                int length = data[i++];
                if (length > 0x80)
                {
                    int count = length & 0x7F;
                    length = 0;
                    for (int n = 0; n < count; n++)
                        length = (length << 8) | data[i++];
                }
                if (tag == "DFEE23")
                    return data.Skip(i).Take(length).ToArray();
                i += length;
            }
            throw new FormatException("The chip data has no encrypted track record (DFEE23).");
        }

        private static string Decrypt(byte[] cipherText)
        {
            using (TripleDES tripleDes = TripleDES.Create())
            {
                tripleDes.Key = _dataKey;
                tripleDes.IV = new byte[8];
                tripleDes.Mode = CipherMode.CBC;
                tripleDes.Padding = PaddingMode.None;
                using (ICryptoTransform decryptor = tripleDes.CreateDecryptor())
                {
                    return Encoding.ASCII.GetString(decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length)).TrimEnd('\0');
                }
            }
        }

        /// <summary>
        /// Track 1 "%B{PAN}^{NAME}^{YYMM}{service code}...?", track 2 ";{PAN}={YYMM}{service code}...?";
        /// a service code starting with 2 or 6 marks a chip card.
        /// </summary>
        private static object ReadTracks(string tracks, bool chip)
        {
            string track1 = Between(tracks, '%', '?');
            string track2 = Between(tracks, ';', '?');
            string pan, name = null, rest;
            if (track1 != null && track1.StartsWith("%B"))
            {
                string[] fields = track1.Substring(2).TrimEnd('?').Split('^');
                pan = fields[0];
                name = fields[1].Trim();
                rest = fields[2];
            }
            else if (track2 != null && track2.Contains("="))
            {
                string[] fields = track2.Substring(1).TrimEnd('?').Split('=');
                pan = fields[0];
                rest = fields[1];
            }
            else
            {
                throw new FormatException("No card track was found in the decrypted data.");
            }
            if (pan.Length < 12 || !pan.All(char.IsDigit) || rest.Length < 7)
                throw new FormatException("The decrypted track is not a card track.");

            return new
            {
                HasChip = chip || rest[4] == '2' || rest[4] == '6',
                Track1 = track1,
                Track2 = track2,
                MaskedCardnumber = pan.Substring(0, 6) + new string('*', pan.Length - 10) + pan.Substring(pan.Length - 4),
                CardholderName = name,
                Cardnumber = pan,
                ExpirationDate = rest.Substring(0, 4),
                PAN = pan
            };
        }

        private static string Between(string text, char start, char end)
        {
            int from = text.IndexOf(start);
            int to = from < 0 ? -1 : text.IndexOf(end, from);
            return to < 0 ? null : text.Substring(from, to - from + 1);
        }

        private static byte[] FromHex(string hex)
        {
            if (hex.Length == 0 || hex.Length % 2 != 0)
                throw new FormatException("The data is not hex.");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        private static string ToHex(byte[] data, int start, int count)
        {
            return BitConverter.ToString(data, start, count).Replace("-", "");
        }
    }
}
