/*
 * Static format checks that return false for null input and otherwise test the whole string
 * against a regular expression. Most methods put the min and max length into the pattern as a
 * quantifier. IsSslUrl and IsEmailAddr instead match first and then compare data.Length with min
 * and max.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace NorvaRen {
    public class Validation {
        public Validation() {
        }

        /// <summary>
        /// The pattern becomes ^(...){min,max}$, so with min 1 and max 5 "Ab 1" passes, while ""
        /// and "abcdef" fail; allowed are letters, digits, whitespace, listed punctuation and
        /// listed accented lowercase letters.
        /// </summary>
        public static bool IsAlphaNumeric(string data, int min, int max) {
            if ((data == null))
                return false;

            string pattern;
            pattern = "^([a-zA-Z0-9\\s\\-\\.\\,\\#\\&\\(\\)/\\!\\'éèêëòóôõöàáâãäåìíîïùúûüýÿ]){";
            pattern = pattern + Conversions.ToString(min) + "," + Conversions.ToString(max);
            pattern = pattern + "}$";

            return Regex.IsMatch(data, pattern);
        }

        public static bool IsNumeric(string data, int min, int max) {
            if ((data == null))
                return false;

            string pattern;
            pattern = "^([0-9\\,\\.\\-]){";
            pattern = pattern + Conversions.ToString(min) + "," + Conversions.ToString(max);
            pattern = pattern + "}$";

            return Regex.IsMatch(data, pattern);
        }

        /// <summary>
        /// Digits, dot, hyphen, parentheses, whitespace and x or X are allowed, so "(555) 123-4567
        /// x12" (18 characters) passes when max is at least 18.
        /// </summary>
        public static bool IsPhone(string data, int min, int max) {
            if ((data == null))
                return false;

            string pattern;
            pattern = "^([0-9\\.\\-\\(\\)\\sxX]){";
            pattern = pattern + Conversions.ToString(min) + "," + Conversions.ToString(max);
            pattern = pattern + "}$";

            return Regex.IsMatch(data, pattern);
        }

        public static bool IsSslUrl(string data, int min, int max) {
            if ((data == null))
                return false;

            string pattern;
            pattern = "^[Hh][Tt][Tt][Pp][Ss]://[a-zA-Z0-9\\.\\/\\?\\&\\-_\\=\\%]+$";

            if ((Regex.IsMatch(data, pattern) == false))
                return false;
            if ((data.Length < min | data.Length > max))
                return false;

            return true;
        }

        /// <summary>
        /// Only the shape nn/nn/nn is checked, so "99/99/99" matches; digit values are not
        /// validated.
        /// </summary>
        public static bool IsDate(string data) {
            if ((data == null))
                return false;

            string pattern;
            pattern = "^[0-9][0-9]/[0-9][0-9]/[0-9][0-9]$";

            return Regex.IsMatch(data, pattern);
        }

        public static bool IsEmailAddr(string data, int min, int max) {
            if ((data == null))
                return false;

            string pattern;
            pattern = "^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,4}$";

            if ((Regex.IsMatch(data, pattern) == false))
                return false;
            if ((data.Length < min | data.Length > max))
                return false;

            return true;
        }
    }
}
