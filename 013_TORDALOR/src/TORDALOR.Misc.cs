/*
 * String extensions for masking and numeric checks, plus the shared list of strings that the
 * Device logging wrappers mask before writing.
 */
using TORDALOR.Garlabex.IPP320;
using System;
using System.Collections.Generic;
using System.Text;

namespace TORDALOR
{
    /// <summary>
    /// Miscellaneous homeless methods.
    /// </summary>
    public static class Misc
    {
        /// <summary>
        /// When null, Device.Sanitize masks nothing; empty entries are skipped there.
        /// </summary>
        public static List<string> StringsToMaskBeforeLogging { get; set; }
        /// <summary>
        /// The format "X:Y" keeps X characters on the left and Y on the right, so
        /// "4111111111111111" with "0:4" gives twelve asterisks followed by "1111". If X + Y
        /// exceeds the length, every character is masked. Null or empty input returns "" without
        /// checking the format.
        /// </summary>
        public static string ToMask(this string sStringToMask, string sHowToMask)
        {
            string result = "";
            if (!String.IsNullOrEmpty(sStringToMask))
            {
                string[] MaskInstructions = sHowToMask.Split(':');
                bool bMaskInstructionsOk = MaskInstructions.Length == 2
                    && IsNumeric(MaskInstructions[0])
                    && IsNumeric(MaskInstructions[1]);

                if (!bMaskInstructionsOk)
                {
                    throw new FormatException("Invalid mask format. The mask is expected in the X:Y format, where X is the number of unmasked chars on the left side and Y - on the right side.");
                }
                int nLeftCharsToLeave = int.Parse(MaskInstructions[0]);
                int nRightCharsToLeave = int.Parse(MaskInstructions[1]);

                if (nLeftCharsToLeave + nRightCharsToLeave > sStringToMask.Length)
                {
                    nLeftCharsToLeave = 0;
                    nRightCharsToLeave = 0;
                }

                StringBuilder sbMaskedString = new StringBuilder(sStringToMask);
                for (int nCharIndex = nLeftCharsToLeave; nCharIndex < sStringToMask.Length - nRightCharsToLeave; nCharIndex++)
                {
                    sbMaskedString[nCharIndex] = '*';
                }
                result = sbMaskedString.ToString();
            }
            return result;
        }

        public static bool IsNumeric(this string sText)
        {
            bool isNumeric = false;
            decimal ret;
            // Uses decimal.TryParse with the current culture, so null or text that does not parse
            // gives false.
            if (decimal.TryParse(sText, out ret))
            {
                isNumeric = true;
            }
            return isNumeric;
        }

        public static decimal ToNumeric(this string sText)
        {
            return decimal.Parse(sText);
        }
    }
}
