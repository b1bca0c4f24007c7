namespace SettingsCtrlCL.Interfaces
{
    /// <summary>
    /// What the HTTP messaging page shows and saves.
    /// </summary>
    public interface IHttpServiceProcessor
    {
        /// <summary>
        /// True when HTTP messaging is enabled in the settings.
        /// </summary>
        bool WasEnabled { get; }

        /// <summary>
        /// True when the port may be edited (messaging is enabled).
        /// </summary>
        bool EnableTextBox { get; }

        /// <summary>
        /// The port in the settings as text; empty when none is set.
        /// </summary>
        string GetPort();

        /// <summary>
        /// Binds or removes the port and keeps the choice in the settings; false when the binding
        /// failed or was refused, and then the settings stay as they were.
        /// </summary>
        bool Save(int port, bool enabled);
    }
}
