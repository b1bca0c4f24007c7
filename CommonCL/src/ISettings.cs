namespace CommonCL
{
    /// <summary>
    /// A settings page that writes its choices into the settings.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Writes the page's choices into the settings.
        /// </summary>
        void Save();
    }
}
