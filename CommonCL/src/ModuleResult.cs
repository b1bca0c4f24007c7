namespace CommonCL
{
    /// <summary>
    /// The result codes the module returns to its caller when no response document is returned.
    /// </summary>
    public class ModuleResult
    {
        /// <summary>
        /// SUCCESS (0) goes with a response document; the others stand for it.
        /// </summary>
        public enum MODULE_RESULTS
        {
            SUCCESS = 0,
            TIMEOUT,
            CANCELLED,
            INVALID_RESPONSE,
            EXCEPTION_OCCURRED
        }

        /// <summary>
        /// The text returned in place of a response document: the result's name, e.g. "CANCELLED".
        /// </summary>
        public static string ToString(MODULE_RESULTS result)
        {
            return result.ToString();
        }
    }
}
