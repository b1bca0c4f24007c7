namespace FPEINTERFACELib
{
    /// <summary>
    /// The terminal library's COM class as this module embeds it, over the library's enums above.
    /// Here the library is its stand-in (stubs/FPEINTERFACELib), a simulated terminal.
    /// </summary>
    public class CoFPESO : SimulatedTerminal<tagTERMINALCONNECTIONSTATUS, tagERRORRESPONSECODES>
    {
    }
}
