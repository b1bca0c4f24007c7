using System.Linq;

namespace CommonCL
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// What a filtered string is to be used as.
        /// </summary>
        public enum enStringFilteringMode
        {
            FileName
        }

        private static readonly char[] _fileNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Drops the characters the mode does not allow; for FileName the path separators,
        /// wildcards, quotes, angle brackets, pipes and control characters. Null gives "".
        /// </summary>
        public static string FilterString(string value, enStringFilteringMode mode)
        {
            if (value == null)
            {
                return "";
            }
            return new string(value.Where(c => !char.IsControl(c) && !_fileNameChars.Contains(c)).ToArray());
        }
    }
}
