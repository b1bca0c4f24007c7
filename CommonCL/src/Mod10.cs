/*
 * Checks a card number with the Luhn rule: any non-digit fails, every second digit from the right
 * is doubled (9 taken off results above 9), and the digit sum must be a multiple of 10.
 */
using System;

namespace CommonCL
{
    /// <summary>
    /// The Luhn (mod 10) check digit rule of card numbers.
    /// </summary>
    public static class Mod10
    {
        public static bool IsValid(string s)
        {
            if (s == null || s.Length == 0)
                return false;
            int[] digits = new int[s.Length];
            int sum = 0;
            for(int i=0; i<s.Length; i++) 
            {
                if (char.IsDigit(s[i]) == false)
                    return false;
                digits[i] = Convert.ToInt32(""+s[i]);
            }
            // Starting one left of the last digit leaves the check digit undoubled; "79927398713"
            // sums to 70, so it passes.
            for (int j = digits.Length - 2; j >= 0; j -= 2)
            {
                digits[j] <<= 1;
                if (digits[j] > 9)
                    digits[j] -= 9;
            }
            
            for (int j = 0; j < digits.Length; j++)
            {
                sum += digits[j];
            }

            if (sum % 10 != 0)
                return false;

            return true;
        }
    }
}
