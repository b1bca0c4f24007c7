/*
 * Starts the CardPresentGateway server from the built executable on a free loopback port and
 * copies the two terminal module assemblies into a fresh temp folder. xUnit shares both with every
 * test in the class through the class fixture. Each test builds a CardPresentService that points
 * at that folder and gateway, and subscribes to its response events. It then awaits Sale, Batch or
 * BatchInquiry and asserts on the dictionary the last event delivered. Each service gets a new
 * random merchant ID, so sales from one test never land in another test's batch on the shared
 * gateway; the batch test's count of 1 relies on this.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using TORDALOR.CardPresent.API;
using TORDALOR.CardPresent.Terminals;
using Xunit;
using static Enterprise.Tests.CardPresent.CardPresentFixture;

namespace Enterprise.Tests.CardPresent
{
    /// <summary>
    /// Runs the card-present gateway stand-in (stubs/CardPresentGateway, built with the solution) on a
    /// free loopback port, and a module folder holding the swipe terminal modules.
    /// </summary>
    public sealed class CardPresentFixture : IDisposable
    {
        /// <summary>
        /// The GatewayServer instance created by reflection; Dispose releases it.
        /// </summary>
        private readonly IDisposable _gateway;

        public CardPresentFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder one directory at a time until the solution file
            // appears. If there is no such file, GetDirectoryName finally returns null and
            // Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "Enterprise.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string bin = Path.Combine(root, "stubs", "CardPresentGateway", "bin");
            // Searches every configuration folder under bin and takes the first match. The result
            // is null when bin is missing or holds no build.
            string exe = Directory.Exists(bin) ? Directory.GetFiles(bin, "CardPresentGateway.exe", SearchOption.AllDirectories).FirstOrDefault() : null;
            if (exe == null)
            {
                throw new InvalidOperationException("Build stubs/CardPresentGateway first (it is built with Enterprise.sln).");
            }
            // Binding to port 0 lets the OS pick a free port. The port is read, then released so
            // the gateway can bind the same number.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            GatewayUrl = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/cardpresent/";
            port.Stop();
            // The type is looked up by name in the loaded executable, so the tests need no
            // compile-time reference to it. It needs a constructor that takes the URL and a
            // parameterless Start method.
            Type server = Assembly.LoadFrom(exe).GetType("CardPresentGateway.GatewayServer");
            _gateway = (IDisposable)Activator.CreateInstance(server, GatewayUrl);
            server.GetMethod("Start").Invoke(_gateway, null);

            // The "N" format gives 32 hex digits with no hyphens, so every fixture gets its own
            // module folder.
            ModuleFolder = Path.Combine(Path.GetTempPath(), "cardpresent-modules-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ModuleFolder);
            foreach (string module in new[] { "TORDALOR.SwipeTerminal.dll", "TORDALOR.SREDTerminal.dll" })
            {
                // The modules must already sit in the test output folder; File.Copy throws if one
                // is missing.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, module), Path.Combine(ModuleFolder, module));
            }
        }

        /// <summary>A card-present dictionary of the given key, value pairs.</summary>
        public static ApiDictionary Dictionary(params string[] pairs)
        {
            var dictionary = new ApiDictionary();
            // Reads the arguments two at a time, key then value: Dictionary("A", "1", "B", "2")
            // adds A=1 and B=2. With no arguments it returns an empty dictionary, and an odd count
            // runs past the end of the array.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                dictionary.Add(pairs[i], pairs[i + 1]);
            }
            return dictionary;
        }

        public string GatewayUrl { get; private set; }

        public string ModuleFolder { get; private set; }

        public void Dispose()
        {
            _gateway.Dispose();
        }
    }

    public class CardPresentServiceTests : IClassFixture<CardPresentFixture>
    {
        /// <summary>
        /// Track 1 runs from % to ? and track 2 from ; to ?. The card number ends in 1111, which
        /// the sale test expects back as CardLast4.
        /// </summary>
        private const string TypedTracks = "%B4111111111111111^CARD/TEST^3012101000000000000000000?;4111111111111111=30121010000000000000?";
        private readonly CardPresentFixture _fixture;

        public CardPresentServiceTests(CardPresentFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Passes three dictionaries to Initialize: the client and merchant credentials, the
        /// terminal module settings, and an empty third. A null gatewayUrl falls back to the
        /// fixture's gateway.
        /// </summary>
        private CardPresentService Start(string module, string gatewayUrl = null)
        {
            var service = new CardPresentService();
            service.Initialize(
                Dictionary("ClientID", "C1", "ClientKey", "K1", "MerchantID", "M" + Guid.NewGuid().ToString("N"), "MerchantKey", "MK"),
                Dictionary("TerminalModule", module, "TerminalModuleFolder", _fixture.ModuleFolder, "GatewayUrl", gatewayUrl ?? _fixture.GatewayUrl),
                new ApiDictionary());
            return service;
        }

        [Fact]
        public async Task SaleWithTypedTrackDataThroughTheComposedSwipeTerminalIsApproved()
        {
            CardPresentService service = Start("TORDALOR.SwipeTerminal");
            IApiDictionary response = null;
            service.OnTransactionResponseReceived += r => response = r;

            // Status 1 is read straight after Initialize; the status test below gives 1 to both
            // Connected and ReadyForTransaction.
            Assert.Equal(1, service.TerminalStatus.StatusCode);
            await service.Sale(Dictionary("Transaction.Amount", "12.34", "Transaction.TaxAmount", "0.00", "Transaction.TipAmount", "0.00",
                "Transaction.OrderNumber", "ORD-1", "Transaction.EncryptedSwipeData", TypedTracks));

            // The handler has already stored the response by the time Sale's task finishes. If the
            // event never fired, response stays null and Get throws.
            Assert.Equal("Approved", response.Get("Transaction.Status"));
            Assert.StartsWith("APPROVED", response.Get("Transaction.Message"));
            Assert.Equal("12.34", response.Get("Transaction.Amount"));
            Assert.Equal("1111", response.Get("Transaction.CardLast4"));
            Assert.Equal("SWP", response.Get("Transaction.EntryMode"));
            Assert.False(string.IsNullOrEmpty(response.Get("Transaction.Reference")));
        }

        [Theory]
        [InlineData(TerminalStatusCode.Disconnected, TerminalStatusCode.Unknown, 0)]
        [InlineData(TerminalStatusCode.Connected, TerminalStatusCode.ReadyForTransaction, 1)]
        [InlineData(TerminalStatusCode.Pause, TerminalStatusCode.Awaitreply, 4)]
        [InlineData(TerminalStatusCode.ProcessingOnline, TerminalStatusCode.WaitingForResponse, 10)]
        [InlineData(TerminalStatusCode.Error, TerminalStatusCode.UnhandledError, 100)]
        public void StatusNamesOfOneStateShareTheCodeTheControlsRead(TerminalStatusCode name, TerminalStatusCode alias, int code)
        {
            // Each pair is two enum names with one value, for example Pause and Awaitreply both
            // cast to 4, so controls that read the integer see the same code for either name.
            Assert.Equal(code, (int)name);
            Assert.Equal(code, (int)alias);
        }

        [Theory]
        [InlineData("C0", "Approved", "CLS")]
        [InlineData("80", "Approved", "SWP")]
        [InlineData("40", "Failed", null)]
        public async Task SredReaderEntryModeDecidesHowTheSaleIsSent(string entryCode, string status, string entryMode)
        {
            CardPresentService service = Start("TORDALOR.SREDTerminal");
            IApiDictionary response = null;
            service.OnTransactionResponseReceived += r => response = r;

            // The swipe data is "020100", then the entry code, then track 2. For "C0" the string
            // starts "020100C0;4111…". The test expects CLS for C0, SWP for 80, and for 40 a
            // Failed status with no entry mode.
            await service.Sale(Dictionary("Transaction.Amount", "5.00", "Transaction.EncryptedSwipeData", "020100" + entryCode + ";4111111111111111=3012101?"));

            Assert.Equal(status, response.Get("Transaction.Status"));
            Assert.Equal(entryMode, response.Get("Transaction.EntryMode"));
        }

        [Fact]
        public async Task BatchCloseReportsTheOpenBatchThenNothingToClose()
        {
            CardPresentService service = Start("TORDALOR.SwipeTerminal");
            IApiDictionary batch = null;
            service.OnBatchResponseReceived += r => batch = r;
            await service.Sale(Dictionary("Transaction.Amount", "20.00", "Transaction.EncryptedSwipeData", TypedTracks));

            // The first close finds the single 20.00 sale: count 1, net 20.00.
            await service.Batch(new ApiDictionary());
            Assert.Equal("Approved", batch.Get("Batch.Status"));
            Assert.Equal("1", batch.Get("Batch.Count"));
            Assert.Equal("20.00", batch.Get("Batch.Net"));

            // The batch is already closed, so the second close reports TransactionStatus.None.
            await service.Batch(new ApiDictionary());
            Assert.Equal(TransactionStatus.None.ToString(), batch.Get("Batch.Status"));
        }

        [Fact]
        public async Task UnreachableGatewayIsReportedAsFailedTransactionAndBatch()
        {
            // Uses the same free-port trick, but nothing binds the port afterwards, so connections
            // to this URL fail.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/";
            closed.Stop();
            CardPresentService service = Start("TORDALOR.SwipeTerminal", url);
            IApiDictionary response = null, batch = null;
            service.OnTransactionResponseReceived += r => response = r;
            service.OnBatchResponseReceived += r => batch = r;

            // Neither call throws. The failure comes back through the response events with status
            // Failed.
            await service.Sale(Dictionary("Transaction.Amount", "1.00", "Transaction.EncryptedSwipeData", TypedTracks));
            await service.BatchInquiry();

            Assert.Equal(TransactionStatus.Failed.ToString(), response.Get("Transaction.Status"));
            Assert.Equal(TransactionStatus.Failed.ToString(), batch.Get("Batch.Status"));
        }
    }
}
