namespace EquinoxL5300EMV.API
{
    public partial class frmTrace
    {
        /// <summary>
        /// Shows the module's status changes, the commands sent and, when the terminal object
        /// exists, the terminal's replies.
        /// </summary>
        private void Subscribe()
        {
            TerminalService.OnStatusChanged += TerminalService_OnStatusChanged;
            FPEHelper.OnTerminalCommand += FPEHelper_OnTerminalCommand;
            if (TerminalService.FPE != null) TerminalService.FPE.ReceivedData += FPE_ReceivedData;
        }

        private void Unsubscribe()
        {
            TerminalService.OnStatusChanged -= TerminalService_OnStatusChanged;
            FPEHelper.OnTerminalCommand -= FPEHelper_OnTerminalCommand;
            if (TerminalService.FPE != null) TerminalService.FPE.ReceivedData -= FPE_ReceivedData;
        }
    }
}
