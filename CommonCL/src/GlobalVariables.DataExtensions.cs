using System.Threading;
using NorvaRen.VAN;

namespace CommonCL
{
    /// <summary>
    /// The shared state of the module's registration: as a publisher of data extensions and with
    /// the gateway (its features).
    /// </summary>
    public static partial class GlobalVariables
    {
        /// <summary>
        /// Set once the module is registered as a publisher; configuring a data extension waits for it.
        /// </summary>
        public static ManualResetEvent _evtRegistered = new ManualResetEvent(false);

        /// <summary>
        /// The features the gateway granted this module at its registration; none until then.
        /// </summary>
        public static VanResponse_v1.CytaNixModuleFeeatureType[] _moduleFeatures = new VanResponse_v1.CytaNixModuleFeeatureType[0];
    }
}
