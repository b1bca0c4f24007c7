using System;
using System.Threading.Tasks;

using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;

namespace TORDALOR.SwipeTerminal
{
    /// <summary>
    /// The connection part of the swipe terminal. A swipe or keyboard-emulator reader has no link
    /// of its own to open: its data arrives as typed text through EncryptedSwipeString, so
    /// connecting only keeps the status callback and reports the reader Online.
    /// </summary>
    public partial class SwipeTerminals
    {
        /// <summary>
        /// Keeps statusChangedCallback for later status changes and completes at once; the reset
        /// callback, settings and log are not needed by this reader.
        /// </summary>
        public Task ConnectAsync(Action statusChangedCallback, Action resetCallback, ISettings terminalSettings, ILogService logService)
        {
            termStatusChange = statusChangedCallback;
            SetStatus(TerminalStatusCode.Online, "Online");
            return Task.FromResult(0);
        }

        /// <summary>
        /// Stops reporting status changes until the next ConnectAsync.
        /// </summary>
        public void Disconnect()
        {
            termStatusChange = null;
        }

        /// <summary>
        /// Drops a swipe that was handed over but not yet used.
        /// </summary>
        public void Reset()
        {
            EncryptedSwipeString = "";
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
