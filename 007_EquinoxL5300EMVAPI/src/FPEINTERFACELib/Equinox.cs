/*
 * Declares the terminal connection status and error code enums and two event handler signatures,
 * each tagged with TypeIdentifier so the runtime can treat it as equivalent to the type with the
 * same scope identifier and name in the COM library.
 */
using FPEINTERFACELib;
using System.Runtime.InteropServices;
namespace FPEINTERFACELib
{
	# region enums
	[TypeIdentifier("97d4b070-6a78-11d5-95b0-0008c7e92339", "FPEINTERFACELib.tagTERMINALCONNECTIONSTATUS")]
	public enum tagTERMINALCONNECTIONSTATUS
	{
		/// <summary>
		/// No port open yet; the diagnostics window tests this state as 0.
		/// </summary>
		TERMINAL_NOT_APPLICABLE = 0,
		TERMINAL_CONNECTED = 1,
		TERMINAL_DISCONNECTED = 2,
		TERMINAL_CONNECTION_STATUS_UNKNOWN = 3,
		TERMINAL_CONNECTING = 4,
		TERMINAL_CONNECTION_PENDING = 5,
		TERMINAL_UNABLETOCONNECT = 6
	}

	[TypeIdentifier("97d4b070-6a78-11d5-95b0-0008c7e92339", "FPEINTERFACELib.tagERRORRESPONSECODES")]
	public enum tagERRORRESPONSECODES
	{
		/// <summary>
		/// Members use char literals, so each stored int is a character code: 'C' is 67 and
		/// ERROR_UNKNOWN is 48, which leaves a default value of 0 matching no member.
		/// </summary>
		ERROR_UNKNOWN = '0',
		ERRROR_INPUT_CANCELLED = 'C',
		ERRROR_MAC_DATA = 'D',
		ERRROR_PORT_OPEN = 'E',
		ERRROR_FILE_SYSTEM = 'F',
		ERRROR_PORT_CLOSED = 'L',
		ERRROR_TRACK_READ = 'M',
		ERRROR_PORT_INUSE = 'N',
		ERRROR_FORM_NOT_FOUND = 'O',
		ERRROR_ENCRYPTION_FAILED = 'P',
		PIN_ENTRY_TIMEDOUT = 'G',
		ERRROR_FREQUENT_SHOPPER_TRACK_READ = 'T',
		SIGCAP_DISABLED = 'S',
		ERRROR_PORT_WRITE = 'W'
	}
	# endregion
	#region delegates
	[TypeIdentifier("97d4b070-6a78-11d5-95b0-0008c7e92339", "FPEINTERFACELib.IFPESOlementationEvents_ReceivedSigCapDataEventEventHandler")]
	public delegate void IFPESOlementationEvents_ReceivedSigCapDataEventEventHandler([MarshalAs(UnmanagedType.Struct)] object vSignatureData);

	[TypeIdentifier("97d4b070-6a78-11d5-95b0-0008c7e92339", "FPEINTERFACELib.IFPESOlementationEvents_ReceivedTerminalConnectionStatusEventEventHandler")]
	public delegate void IFPESOlementationEvents_ReceivedTerminalConnectionStatusEventEventHandler(tagTERMINALCONNECTIONSTATUS eTerminalConnectionStatus);
	#endregion
}
