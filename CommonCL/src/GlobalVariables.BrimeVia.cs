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

        /// <summary>
        /// Milliseconds between two looks at a keyboard-emulating reader's typed data: the read is
        /// complete once its length stays the same over one interval.
        /// </summary>
        public static int KeyboardEmulatorWaitTime = 500;
    }
}
