/*
 * Declares a swipe terminal, exported as an ITerminal, that reports a fixed display name and zero
 * for both device ID and device type.
 */
using System.ComponentModel.Composition;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.SwipeTerminal;

namespace IDTech_Augusta
{
    [TerminalAttribute("TORDALOR.IDTech.Augusta")]
    [Export(typeof(ITerminal))]
    public class AugustaTerminal : SwipeTerminals
    {
        public AugustaTerminal()
        {

        }
        public string DeviceDisplayName
        {
            get { return "IDTech Augusta"; }
        }

        public int DeviceID
        {
            get { return 0; }
        }

        public int DeviceType
        {
            get { return 0; }
        }
    }
}
