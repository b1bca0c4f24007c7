namespace CommonCL
{
    /// <summary>
    /// A log that callers write one line at a time to.
    /// </summary>
    public interface IEventLog
    {
        /// <summary>
        /// Writes one entry to the log.
        /// </summary>
        void WriteEntry(string entry);
    }
}
