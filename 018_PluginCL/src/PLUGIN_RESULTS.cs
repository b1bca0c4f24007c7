namespace PluginCL
{
    /// <summary>
    /// Members have fixed values because interface methods return them as Int32, so existing
    /// numbers must not change.
    /// </summary>
    public enum PLUGIN_RESULTS
    {
        /// <summary> Plug-in processing completed successfully.</summary>
        OK = 0,
        /// <summary> Plug-in processing failed.</summary>
        FAILED = 1,
        /// <summary> Plug-in processing canceled.</summary>
        CANCELED = 2,
        /// <summary> Plug-in requires configuration.</summary>
        REQUIRES_CONFIGURATION = 3
    }
}
