using System;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Terminals.Logging;

namespace TORDALOR.CardPresent.Terminals
{
    /// <summary>
    /// A card-present terminal module, exported to MEF as this type.
    /// </summary>
    public interface ITerminal : IDisposable
    {
        /// <summary>
        /// Opens the terminal. statusChangedCallback runs after each change of Status;
        /// resetCallback runs when the terminal resets itself.
        /// </summary>
        Task ConnectAsync(Action statusChangedCallback, Action resetCallback, ISettings terminalSettings, ILogService logService);

        /// <summary>Closes the terminal.</summary>
        void Disconnect();

        /// <summary>Returns the terminal to its idle state.</summary>
        void Reset();

        /// <summary>The current status code and message.</summary>
        TerminalStatus Status { get; }

        /// <summary>
        /// Reads the card for a transaction of the given amounts; the result carries the card data
        /// (an <see cref="ITransactionData"/>) and the EMV tags.
        /// </summary>
        Task<ITransactionDataResponse> GetTransactionDataAsync(decimal totalAmount, decimal? tipAmount, TransactionCode transactionCode, object auxiliaryData = null);
    }

    /// <summary>
    /// A terminal that completes the card session with the gateway's answer (EMV second generate).
    /// </summary>
    public interface IFullTerminal : ITerminal
    {
        /// <summary>Hands the gateway's answer to the card and returns the terminal's acknowledgment.</summary>
        Task<TransactionAcknowledgment> ProcessGatewayResponseAsync(IGatewayResponse response);

        /// <summary>True when the terminal talks to the gateway itself.</summary>
        bool IsSemiIntegrated { get; }
    }

    /// <summary>
    /// A terminal that can be rebooted on request.
    /// </summary>
    public interface ITerminal2 : ITerminal
    {
        /// <summary>Restarts the terminal.</summary>
        void RebootTerminal();
    }

    /// <summary>
    /// A swipe or keyboard-emulator reader: it only repackages the swiped (encrypted) track data.
    /// </summary>
    public interface ISwipeTerminal : ITerminal
    {
    }

    /// <summary>
    /// The terminal's settings, by key (ComPort, BaudRate, ...).
    /// </summary>
    public interface ISettings
    {
        /// <summary>Returns the value of the key, or null when it is not set.</summary>
        string Get(string key);
    }

    /// <summary>
    /// A terminal's status code and message.
    /// </summary>
    public class TerminalStatus
    {
        /// <summary>The status code.</summary>
        public TerminalStatusCode StatusCode { get; set; }

        /// <summary>The text to show for the status.</summary>
        public string Message { get; set; }
    }
}
