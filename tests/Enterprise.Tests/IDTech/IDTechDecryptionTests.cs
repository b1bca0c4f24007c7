/*
 * Checks the IDTech decryption client against a decryption service process.
 * DecryptionServiceFixture starts that process once and reads its listen URL and data key from the
 * executable's config file. The tests encrypt known track data with that key, wrap it in the swipe
 * frame or the chip tag, and expect the client to return the decrypted card. Data that is empty,
 * unencrypted track text, or an empty frame gives null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using IDTechDecryptionService;
using Xunit;

namespace Enterprise.Tests.IDTech
{
    /// <summary>
    /// Starts the decryption service stand-in (stubs/IDTechDecryption) with its own settings.
    /// </summary>
    public sealed class DecryptionServiceFixture : IDisposable
    {
        public DecryptionServiceFixture()
        {
            // tests/Enterprise.Tests/bin/<Configuration>/net48
            DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            string root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            string project = Path.Combine(root, "stubs", "IDTechDecryption");
            string exe = Path.Combine(project, "bin", bin.Parent.Name, "net48", "IDTechDecryption.exe");
            // The key and value of every add element in the config become a dictionary, so an
            // absent ListenUrl or DataKey throws on lookup.
            var settings = XDocument.Load(exe + ".config").Descendants("add").ToDictionary(a => (string)a.Attribute("key"), a => (string)a.Attribute("value"));
            Url = settings["ListenUrl"];
            // DataKey is hex with two characters per byte, so "0A1B" would give the bytes 0x0A and
            // 0x1B.
            Key = Enumerable.Range(0, settings["DataKey"].Length / 2).Select(i => Convert.ToByte(settings["DataKey"].Substring(2 * i, 2), 16)).ToArray();
            Service = Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // Reads the first output line, so tests start only after the service has written it.
            Service.StandardOutput.ReadLine();
        }

        public Process Service { get; }
        public string Url { get; }
        public byte[] Key { get; }

        public void Dispose()
        {
            // Standard input is closed, then the process is given up to five seconds to exit.
            Service.StandardInput.Close();
            Service.WaitForExit(5000);
        }
    }

    public class IDTechDecryptionTests : IClassFixture<DecryptionServiceFixture>
    {
        private const string Tracks = "%B4111111111111111^PUBLIC/JOHN Q^2512201000?;4111111111111111=25122010000?";
        private readonly DecryptionServiceFixture _service;

        public IDTechDecryptionTests(DecryptionServiceFixture service)
        {
            _service = service;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task SwipedOrChipDataIsDecryptedByTheService(bool chip)
        {
            byte[] cipher = Encrypt(Tracks);
            // The 74-character tracks pad to 80 bytes (0x50). Chip data is DFEE23 followed by a
            // one-byte length, so it starts DFEE2350 and the hex follows. Swipe data is framed by
            // 02 and 03, with a two-byte length low byte first, giving 025000, the hex, then 03.
            string data = chip
                ? "DFEE23" + cipher.Length.ToString("X2") + Hex(cipher)
                : "02" + Hex(new[] { (byte)cipher.Length, (byte)(cipher.Length >> 8) }) + Hex(cipher) + "03";

            CardData card = await Client().DecryptCardData(data);

            Assert.Equal("B4111111111111111^PUBLIC/JOHN Q^2512201000", card.SwipeData.Track1);
            Assert.Equal("4111111111111111", card.SwipeData.Cardnumber);
            // HasChip is expected to be true for both the swipe form and the chip form.
            Assert.True(card.SwipeData.HasChip);
        }

        [Theory]
        [InlineData("")]
        [InlineData("%B4111111111111111^PUBLIC/JOHN Q^2512201000?")]
        [InlineData("02000003")]
        public async Task EmptyMagtekOrRefusedDataGivesNoCard(string data)
        {
            // The three rows are empty input, a plain track without encryption, and a frame whose
            // length is zero.
            Assert.Null(await Client().DecryptCardData(data));
        }

        private IDTechDecryption Client()
        {
            return new IDTechDecryption { DecryptionService = _service.Url, MerchantID = "M100" };
        }

        private byte[] Encrypt(string tracks)
        {
            byte[] plain = Encoding.ASCII.GetBytes(tracks);
            // Zero bytes pad the text to a multiple of 8, the Triple DES block size, so 74 becomes
            // (74 + 7) / 8 * 8 = 80. That is why Padding is None.
            Array.Resize(ref plain, (plain.Length + 7) / 8 * 8);
            using (TripleDES tripleDes = TripleDES.Create())
            {
                tripleDes.Key = _service.Key;
                // With a zero IV, the default CBC mode and no padding, the output depends only on
                // the key and the zero-padded tracks.
                tripleDes.IV = new byte[8];
                tripleDes.Padding = PaddingMode.None;
                return tripleDes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        private static string Hex(byte[] bytes)
        {
            // BitConverter gives "0A-1B"; removing the dashes leaves plain upper-case hex.
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
