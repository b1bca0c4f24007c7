namespace TORDALOR.CardPresent.Terminals.Logging
{
    /// <summary>
    /// The log a terminal module writes to; the format overloads take string.Format arguments.
    /// </summary>
    public interface ILogService
    {
        /// <summary>Writes a debug line.</summary>
        void LogDebug(string message);

        /// <summary>Writes a formatted debug line.</summary>
        void LogDebug(string format, params object[] args);

        /// <summary>Writes an information line.</summary>
        void LogInfo(string message);

        /// <summary>Writes a formatted information line.</summary>
        void LogInfo(string format, params object[] args);

        /// <summary>Writes an error line.</summary>
        void LogError(string message);

        /// <summary>Writes a formatted error line.</summary>
        void LogError(string format, params object[] args);
    }
}

namespace TORDALOR.CardPresent.Logging
{
    /// <summary>
    /// How much the card-present service logs; None turns its log off.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Error = 1,
        Info = 2,
        Debug = 3
    }
}
