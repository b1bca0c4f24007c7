/*
 * Drives the two iPP320 terminal modules against the simulated pad, either through
 * CardPresentService's Sale or directly through ITerminal.GetTransactionDataAsync, and checks
 * entry mode, fallback reason, EMV tags, the PIN block and cancel handling. Each test sets
 * SimulatedPad.Settings after the constructor has reset them, and only then connects a module
 * created by reflection, so the pad behaviour is in place before any read starts. Status codes the
 * module reports on its callback are collected in a queue that the cancel test inspects.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Enterprise.Tests.CardPresent;
using RBA_SDK;
using TORDALOR.CardPresent.API;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using Xunit;
using static Enterprise.Tests.CardPresent.CardPresentFixture;

namespace Enterprise.Tests.IPP320
{
    /// <summary>
    /// The two iPP320 terminal modules of TORDALOR.dll on the simulated pad of stubs/RBA_SDK. The pad
    /// is one per process, so these tests share one class and run one after another, and not beside
    /// the window tests (BrimeVia's chip sale uses the pad too).
    /// </summary>
    [Collection("WinForms")]
    public class TerminalTests : IClassFixture<CardPresentFixture>
    {
        private readonly CardPresentFixture _fixture;
        /// <summary>
        /// Filled from the status callback given to ConnectAsync, which may run on another thread,
        /// hence a concurrent queue; xUnit builds a new class instance for each test, so each test
        /// starts with an empty queue.
        /// </summary>
        private readonly ConcurrentQueue<TerminalStatusCode> _statuses = new ConcurrentQueue<TerminalStatusCode>();

        public TerminalTests(CardPresentFixture fixture)
        {
            _fixture = fixture;
            // Resets the static pad settings so faults or buttons set by an earlier test do not
            // carry into this one; tests that need other pad behaviour change them after
            // construction.
            SimulatedPad.Settings = new PadSettings();
            string module = Path.Combine(fixture.ModuleFolder, "TORDALOR.dll");
            // The module must sit in the fixture's module folder; the first construction copies
            // the built assembly there and later ones find it and skip the copy.
            if (!File.Exists(module))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TORDALOR.dll"), module);
            }
        }

        private ITerminal Connect(Type module)
        {
            // The type needs a public parameterless constructor and must implement ITerminal, or
            // the cast throws.
            var terminal = (ITerminal)Activator.CreateInstance(module);
            // Blocks until the connection has finished; the first callback records each status
            // code the module reports, the second does nothing, and the line settings and log come
            // from SerialLine and NoLog below.
            terminal.ConnectAsync(() => _statuses.Enqueue(terminal.Status.StatusCode), () => { }, new SerialLine(), new NoLog()).Wait();
            return terminal;
        }

        [Theory]
        [InlineData("TORDALOR.Ingenico.IPP320", "12.50", "Approved", "40")]
        [InlineData("TORDALOR.Ingenico.IPP320", "10000.00", "Declined", "00")]
        [InlineData("TORDALOR.Garlabex.IPP320P2PE", "12.50", "Approved", "40")]
        [InlineData("TORDALOR.Garlabex.IPP320P2PE", "10000.00", "Declined", "00")]
        public async Task ChipSaleThroughTheServiceEndsAsTheGatewayAndTheCardDecide(string module, string amount, string status, string cryptogramInformation)
        {
            var service = new CardPresentService();
            // A new merchant ID for each case keeps cases from sharing a merchant; the third
            // dictionary carries the same serial values that SerialLine returns.
            service.Initialize(
                Dictionary("ClientID", "C1", "ClientKey", "K1", "MerchantID", "M" + Guid.NewGuid().ToString("N"), "MerchantKey", "MK"),
                Dictionary("TerminalModule", module, "TerminalModuleFolder", _fixture.ModuleFolder, "GatewayUrl", _fixture.GatewayUrl, "TerminalTimeout", "10"),
                Dictionary("ComPort", "COM1", "BaudRate", "19200", "DataBits", "8", "Parity", "0", "StopBits", "1", "FlowControl", "0"));
            IApiDictionary response = null;
            // The result arrives through this event, not through Sale's task; if the event never
            // fires, response stays null and the asserts below throw.
            service.OnTransactionResponseReceived += r => response = r;

            await service.Sale(Dictionary("Transaction.Amount", amount));

            Assert.Equal(status, response.Get("Transaction.Status"));
            Assert.Equal("CHP", response.Get("Transaction.EntryMode"));
            // 9F27 of the card's final answer (33.05): 40 a certificate, 00 a refusal.
            Assert.Equal(cryptogramInformation, response.Get("EMV.Tag.9F27"));
        }

        [Theory]
        [InlineData(new[] { "CDIV", "CDIV", "CDIV" }, FallbackReason.CardDipThree)]
        [InlineData(new[] { "CNSUP" }, FallbackReason.CardNotSupported)]
        public async Task ChipCardSwipedAfterChipFaultsIsReadAsFallback(string[] faults, FallbackReason reason)
        {
            SimulatedPad.Settings.ChipFaults = faults;
            ITerminal terminal = Connect(typeof(TORDALOR.Garlabex.IPP320.TerminalFunctions));

            Task<ITransactionDataResponse> reading = terminal.GetTransactionDataAsync(12.50m, null, TransactionCode.Sale);

            // Racing the read against a ten second delay makes a hung read fail the test instead
            // of blocking the run.
            Assert.Same(reading, await Task.WhenAny(reading, Task.Delay(10000)));
            // A fallback read returns ITransactionData; the cast throws if the module answers with
            // another response type.
            var card = (ITransactionData)await reading;
            Assert.Equal(EntryMode.Fallback, card.EntryMode);
            Assert.Equal(reason, card.Fallback);
            // Only the start of the track is compared, so whatever the pad appends after it may
            // vary.
            Assert.StartsWith("4111111111111111=3012201", card.TrackData);
        }

        [Fact]
        public async Task ChipRefundCarriesTheTagsTheCardGave()
        {
            ITerminal terminal = Connect(typeof(TORDALOR.Garlabex.IPP320.TerminalFunctions));

            Task<ITransactionDataResponse> reading = terminal.GetTransactionDataAsync(12.50m, null, TransactionCode.Return);

            Assert.Same(reading, await Task.WhenAny(reading, Task.Delay(10000)));
            // Tag 57 in TagData shows the card's tags are kept on a Return read, not only on a
            // sale.
            Assert.Contains("57", (await reading).TagData.Keys);
        }

        [Theory]
        [InlineData(typeof(TORDALOR.Garlabex.IPP320.TerminalFunctions))]
        [InlineData(typeof(TORDALOR.Garlabex.IPP320P2PE.TerminalFunctions))]
        public void CancelOnTheAmountFormCancelsTheTransaction(Type module)
        {
            // The pad answers the first form it shows, the amount form, with Cancel.
            SimulatedPad.Settings.Buttons = new[] { "Cancel" };
            ITerminal terminal = Connect(module);

            Task<ITransactionDataResponse> reading = terminal.GetTransactionDataAsync(12.50m, null, TransactionCode.Sale);

            // These asserts run right after the call, without awaiting, so the Cancelled status
            // must already have been queued and the terminal back at Ready by the time
            // GetTransactionDataAsync returns its task; the read task itself never completes.
            Assert.Contains(TerminalStatusCode.Cancelled, _statuses);
            Assert.Equal(TerminalStatusCode.Ready, terminal.Status.StatusCode);
            Assert.False(reading.IsCompleted);
        }

        [Fact]
        public async Task DebitSwipeOnTheP2peTerminalCarriesThePinBlock()
        {
            // The P2PE pad's track as the module reads it: first six and last four digits, three
            // more characters, the expiry at 13 and the service code at 17.
            SimulatedPad.Settings = new PadSettings { Entry = CardEntry.Swipe, Buttons = new[] { "Yes", "Debit" }, ServiceCode = "101", Track2 = ";4111111111000301210100" };
            // The settings are replaced whole, so ChipFaults and any other values go back to their
            // defaults for this swipe.
            ITerminal terminal = Connect(typeof(TORDALOR.Garlabex.IPP320P2PE.TerminalFunctions));

            Task<ITransactionDataResponse> reading = terminal.GetTransactionDataAsync(20.00m, null, TransactionCode.Sale);

            Assert.Same(reading, await Task.WhenAny(reading, Task.Delay(10000)));
            // The P2PE module answers with the CardData type of the other module's namespace,
            // which carries IsDebit and DebitPIN.
            var card = (TORDALOR.Garlabex.IPP320.CardData)await reading;
            Assert.Equal(EntryMode.Swipe, card.EntryMode);
            Assert.True(card.IsDebit);
            // The PIN block and the key serial number, without the serial number's FFFF.
            Assert.Matches("^[0-9A-F]{32}$", card.DebitPIN);
        }

        private sealed class SerialLine : ISettings
        {
            public string Get(string key)
            {
                // Every key not listed, such as Parity or FlowControl, gets "0", matching the
                // serial dictionary passed to the service in the sale test.
                return key == "ComPort" ? "COM1" : key == "BaudRate" ? "19200" : key == "DataBits" ? "8" : key == "StopBits" ? "1" : "0";
            }
        }

        private sealed class NoLog : ILogService
        {
            /// <summary>
            /// Every log call is dropped.
            /// </summary>
            public void LogDebug(string message) { }
            public void LogDebug(string format, params object[] args) { }
            public void LogInfo(string message) { }
            public void LogInfo(string format, params object[] args) { }
            public void LogError(string message) { }
            public void LogError(string format, params object[] args) { }
        }
    }
}
