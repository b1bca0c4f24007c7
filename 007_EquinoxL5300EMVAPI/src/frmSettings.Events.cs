namespace EquinoxL5300EMV.API
{
    public partial class frmSettings
    {
        /// <summary>
        /// Attaches the window to the connection and version events of its own terminal object.
        /// </summary>
        private void EventsSubscribe()
        {
            _fpe.ReceivedTerminalConnectionStatusEvent += _fpe_ReceivedTerminalConnectionStatusEvent;
            _fpe.ReceivedExtendedVersionInformationEvent += _fpe_ReceivedExtendedVersionInformationEvent;
        }

        private void EventsUnsubscribe()
        {
            _fpe.ReceivedTerminalConnectionStatusEvent -= _fpe_ReceivedTerminalConnectionStatusEvent;
            _fpe.ReceivedExtendedVersionInformationEvent -= _fpe_ReceivedExtendedVersionInformationEvent;
        }
    }
}
