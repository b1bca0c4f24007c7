using CommonCL;

namespace CreditCardCtrlCL
{
    /// <summary>
    /// This interface is to be implemented by classes that provide 
    /// the functionality for providing communication to a credit
    /// card device for the capture of data.
    /// </summary>
    public interface ICreditCardDevice
    {
        /// <summary>
        /// One time device Init and validation goes here
        /// </summary>
        /// <returns>int: 0=success, -2=device not found, -1=device timed out, 1=swipe aborted by user, 2=swipe aborted by external control</returns>
        int BeforeCaptureData(string args);

        /// <summary>
        /// Initiate the swipe, retreive data and return 0 if it is valid
        /// </summary>
        /// <returns>int</returns>
        int CaptureData(string args);

        /// <summary>
        /// Cleanup after the swipe is done.
        /// </summary>
        /// <returns>int</returns>
        int AfterCaptureData(ref string args);

        int Cancel();

        int Connect();

        int Disconnect();

        string DeviceID { get; }

        string DeviceName { get; }

        /// <summary>
        /// The track data that was read.
        /// </summary>
        string Data { get; }

        /// <summary>
        /// The expiration date that was read. (format: YYMM)
        /// </summary>
        string ExpirationDate { get; }

        /// <summary>
        /// The card number that was read.
        /// </summary>
        string CardNumber { get; }

        /// <summary>
        /// The cardholder name that was read.
        /// </summary>
        string CardholderName { get; }

        /// <summary>
        /// When 'CaptureData returns non-zero, this message will contain 
        /// information about the error.
        /// </summary>
        string Message { get; }
        
        /// <summary>
        /// Write-only: implementations receive a log but callers cannot read it back.
        /// </summary>
        IEventLog EventLog { set;}

        /// <summary>
        /// The request goes in as XML and the response comes back through respXml; the int is a
        /// status code.
        /// </summary>
        int TerminalOperation(string reqXml, out string respXml);

        int TerminalVoid(string reqXml, out string respXml);

        int TerminalCapture(string reqXml, out string respXml);

        /// <summary>
        /// Typed as object, so callers must cast it to the implementation's response type.
        /// </summary>
        object TerminalResponse { get;}

        /// <summary>
        /// File path of the terminal library the implementation loads.
        /// </summary>
        string TerminalDLLPath { get; set; }
    }
}
