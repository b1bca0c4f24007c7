namespace RegistryCL
{
    /// <summary>
    /// The registry hive a <see cref="RegistryWriter"/> call starts from.
    /// </summary>
    public enum KEY_BASE
    {
        /// <summary>
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        HKEY_LOCAL_MACHINE
    }
}
