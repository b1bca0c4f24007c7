/*
 * String helpers for numeric checks and parsing, hex encoding and partial masking; ToMask uses
 * IsNumeric to validate its mask.
 */
using System;
using System.Linq;
using System.Text;

namespace EquinoxL5300EMV.API
{
  public static class Extensions
  {
    public static bool IsNumeric(this string sText)
    {
      bool bRetVal = false;
      decimal decText = 0;
      if (decimal.TryParse(sText, out decText))
        bRetVal = true;
      return bRetVal;
    }
    
    public static decimal ToNumeric(this string sText)
    {
      return decimal.Parse(sText);
    }

    public static string ToHEX(this string sStringToConvert)
    {
      // Each character's code is written as uppercase hex with at least two digits, so "A1" gives
      // "4131" and a character above 0xFF yields more than two digits.
      return string.Join("", sStringToConvert.Select(c => string.Format("{0:X2}", Convert.ToInt32(c))));
    }

    public static string ToMask(this string sStringToMask, string sHowToMask)
    {
      string retVal = "";
      // Null or empty input returns an empty string without validating the mask.
      if (!string.IsNullOrEmpty(sStringToMask))
      {
        var params_ = sHowToMask.Split(':');
        var isValidMaskParam = params_.Length == 2 && params_[0].IsNumeric() && params_[1].IsNumeric();
        if (!isValidMaskParam)
        {
          throw new FormatException("Invalid mask format. The mask is expected in the X:Y format, where X is the number of unmasked chars on the left side and Y - on the right side.");
        }

        var lp = int.Parse(params_[0]);
        var rp = int.Parse(params_[1]);

        // When the kept ends would overlap, every character is masked: "12345" with "3:3" gives
        // "*****".
        if ( lp + rp > sStringToMask.Length)
        {
          lp = 0; rp = 0;
        }

        var sb = new StringBuilder(sStringToMask);
        // Masks indices lp through Length-rp-1, e.g. "1234567890" with "4:4" gives "1234**7890".
        for (var i = lp; i < sStringToMask.Length - rp; i++)
        {
          sb[i] = '*';
        }
        retVal = sb.ToString();
      }

      return retVal;
    }
  }
}
