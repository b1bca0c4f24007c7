namespace CommonCL
{
    /// <summary>
    /// A proxy that loads a device plug-in and forwards to it.
    /// </summary>
    public interface IDeviceProxy
    {
        /// <summary>
        /// Loads the device from the plug-in assembly at <paramref name="assembly"/>.
        /// </summary>
        void CreateInstance(string assembly);
    }
}
