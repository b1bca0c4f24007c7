using NorvaRen.VAN;

namespace CommonCL
{
    /// <summary>
    /// The desktop module's own shared state.
    /// </summary>
    public static partial class GlobalVariables
    {
        /// <summary>
        /// This module as named on every gateway request (version, user and computer).
        /// </summary>
        public static VanRequest_v1.CytaNixModuleType _module;
    }
}
