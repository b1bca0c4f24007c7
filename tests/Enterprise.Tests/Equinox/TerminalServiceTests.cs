/*
 * Exercises TerminalService against the simulated Equinox terminal. Each test gets a new instance,
 * whose constructor prepares the simulator, connects and waits for the Ready status. The tests
 * then run a chip sale, a card decline, a sale after disposal, or a magnetic-stripe fallback with
 * a debit PIN. TerminalSimulator's static card, decision and debit settings are set at the start
 * of a test, before GetTransactionDataAsync reads the card. The collection keeps these tests from
 * running alongside other tests that use the terminal.
 */
using System.Collections.Generic;
using EquinoxL5300EMV.API;
using EquinoxL5300EMV.API.Models;
using FPEINTERFACELib;
using TORDALOR.CardPresent.Terminals;
using Xunit;

namespace Enterprise.Tests.Equinox
{
    [Collection("Equinox terminal")]
    public class TerminalServiceTests
    {
        private readonly TerminalService _terminal = new TerminalService();

        public TerminalServiceTests()
        {
            EquinoxTerminal.Prepare();
            // Both callbacks do nothing and the log is a NullLog. Wait blocks until the connection
            // task ends, and WaitFor then holds until the status is Ready, so no test starts
            // mid-connect.
            _terminal.ConnectAsync(() => { }, () => { }, null, new NullLog()).Wait();
            EquinoxTerminal.WaitFor(() => _terminal.Status.StatusCode == TerminalStatusCode.Ready);
        }

        [Fact]
        public void ChipSaleWithPinIsApprovedAndCompletedOnTheCard()
        {
            var data = (TransactionData)_terminal.GetTransactionDataAsync(25.00m, null, TransactionCode.Sale).Result;
            Assert.Equal(EntryMode.Chip, data.EntryMode);
            Assert.Equal(TerminalSimulator.Pan, data.CardNumber);
            Assert.Equal(32, data.EncryptedEmvPIN.Length);
            // Tag 9F02 holds the amount as 12 digits in cents, so 25.00 becomes 000000002500.
            Assert.Equal("000000002500", data.TagData["9F02"]);

            var answer = new GatewayResponse { Status = TransactionStatus.Approved, EmvTags = new Dictionary<string, string> { { "91", "1A2B3C4D5E6F7A8B" } } };
            // The gateway's tag 91 value goes back to the card. The simulator records it as tag,
            // length and value: 91, then 08 for the 8 bytes of 1A2B3C4D5E6F7A8B.
            var ack = (AcceptanceResponse)_terminal.ProcessGatewayResponseAsync(answer).Result;

            Assert.Equal("40", ack.TagData["9F27"]);
            Assert.Equal("00", TerminalSimulator.GetVariable("Emv.Tag.EQ11"));
            Assert.Equal("91081A2B3C4D5E6F7A8B", TerminalSimulator.GetVariable("Emv.Tag.EQ12"));
            Assert.Equal(TerminalStatusCode.Ready, _terminal.Status.StatusCode);
        }

        [Fact]
        public void SaleTheCardDeclinesReturnsTheDeclineAndEndsTheCardSession()
        {
            TerminalSimulator.CardDecision = SimulatedCardDecision.Decline;

            var response = (TerminalResponse)_terminal.GetTransactionDataAsync(10.00m, null, TransactionCode.Sale).Result;

            Assert.Equal(TransactionStatus.Declined, response.Status);
            Assert.Equal("00", response.TagData["9F27"]);
            Assert.Equal("01", TerminalSimulator.GetVariable("Emv.Tag.EQ11"));
            Assert.Equal("3035", TerminalSimulator.GetVariable("Emv.Tag.8A"));
            Assert.Equal(TerminalStatusCode.Ready, _terminal.Status.StatusCode);
        }

        [Fact]
        public void SaleAfterTheLinkIsClosedEndsCancelled()
        {
            _terminal.Dispose();

            var reading = _terminal.GetTransactionDataAsync(10.00m, null, TransactionCode.Sale);

            // Waiting on the handle through IAsyncResult avoids Result and Wait, which throw for a
            // cancelled task. The wait is limited to 10 seconds.
            Assert.True(((System.IAsyncResult)reading).AsyncWaitHandle.WaitOne(10000));
            Assert.True(reading.IsCanceled);
        }

        [Fact]
        public void FallbackToTheStripeWithDebitPin()
        {
            TerminalSimulator.Card = SimulatedCard.Fallback;
            TerminalSimulator.Debit = true;

            var data = (TransactionData)_terminal.GetTransactionDataAsync(10.00m, null, TransactionCode.Sale).Result;

            Assert.Equal(EntryMode.FallbackToMagStripe, data.EntryMode);
            Assert.Equal(FallbackReason.NoIC, data.Fallback);
            Assert.StartsWith(TerminalSimulator.Pan + "=", data.TrackData);
            Assert.Equal(32, data.DebitPIN.Length);
            Assert.Null(data.EncryptedEmvPIN);
        }
    }
}
