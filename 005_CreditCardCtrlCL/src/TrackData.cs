/*
 * Parses raw magnetic-stripe swipe text into cardholder name, card number, expiration and the two
 * raw track strings. Every overload funnels into the seven-argument TryParse, and the shorter ones
 * turn the Luhn check on. The instance overload fills a new TrackData's internal fields, which the
 * read-only properties expose. Any failure leaves every output null and returns false.
 */
using System;

namespace CreditCardCtrlCL
{
    public class TrackData
    {
        internal string _name;
        internal string _cardnumber;
        internal string _expdate;
        internal string _track1;
        internal string _track2;

        public string Name { get { return _name; } }
        public string CardNumber { get { return _cardnumber; } }
        public string ExpirationDate { get { return _expdate; } }
        public string Track1 { get { return _track1; } }
        public string Track2 { get { return _track2; } }

        public static bool TryParse(string s, out TrackData trackData)
        {
            return TryParse(s, out trackData, true);
        }

        public static bool TryParse(string s, out TrackData trackData, bool mod10)
        {
            // The instance must exist first because its fields are passed directly as out targets;
            // on failure it is replaced with null.
            trackData = new TrackData();
            bool b = TryParse(s,
                out trackData._name, out trackData._cardnumber, out trackData._expdate, out trackData._track1, out trackData._track2, mod10);
            if (!b)
                trackData = null;
            return b;
        }

        public static bool TryParse(string s,
            out string name, out string cardnumber, out string exp, out string track1, out string track2)
        {
            return TryParse(s, out name, out cardnumber, out exp, out track1, out track2, true);
        }

        public static bool TryParse(string s, 
            out string name, out string cardnumber, out string exp, out string track1, out string track2, bool mod10)
        {
            // A null input, or a track too short for a Substring, throws. The catch turns that
            // into the same all-null false result as a failed match.
            try
            {
                track1 = null;
                track2 = null;
                int swipeStart, swipeEnd;
                // Track 1 runs from the first "%B" through the next '?' inclusive, and track 2
                // from the first ';' through the next '?'. Either stays null if a marker is
                // missing.
                if( (swipeStart = s.IndexOf("%B")) > -1) 
                {
                    if( (swipeEnd = s.IndexOf('?', swipeStart+1)) > -1)
                        track1 = s.Substring(swipeStart, swipeEnd-swipeStart+1);
                }
                if( (swipeStart = s.IndexOf(';')) > -1)
                {
                    if( (swipeEnd = s.IndexOf('?', swipeStart + 1)) > -1)
                        track2 = s.Substring(swipeStart, swipeEnd-swipeStart+1);
                }
                // When track 1 was found, only it supplies the fields, and track 2 is returned as
                // raw text only. A track 1 without two carets therefore fails the parse.
                if( track1 != null ) 
                {
                    if( (swipeStart = track1.IndexOf('^')) > -1) 
                    {
                        // For "%B4111111111111111^NAME^2512...?" the number is 4111111111111111
                        // (after "%B", before the first caret), and the name is NAME (between the
                        // carets).
                        cardnumber = track1.Substring(2, swipeStart-2);
                        if( mod10 && !IsMod10(cardnumber) )
                        {
                            track1 = null;
                            track2 = null;
                            name = null;
                            cardnumber = null;
                            exp = null;
                            return false;
                        }
                        if( (swipeEnd = track1.IndexOf('^', swipeStart+1)) > -1) 
                        {
                            name = track1.Substring(swipeStart+1, swipeEnd-(swipeStart+1));
                            // The four characters after the second caret are reordered by swapping
                            // their halves, so 2512 becomes 1225.
                            exp = track1.Substring(swipeEnd+1, 4);
                            exp = exp.Substring(2,2)+exp.Substring(0,2);
                            return true;
                        }
                    }
                } 
                else if (track2 != null) 
                {
                    // Track 2 has no name, so name is empty rather than null. The number lies
                    // between ';' and '=', and the expiry is the four characters after '=', with
                    // the same swap.
                    if( (swipeStart = track2.IndexOf('=')) > -1) 
                    {
                        name = "";
                        cardnumber = track2.Substring(1, swipeStart-1);
                        if( mod10 && !IsMod10(cardnumber) )
                        {
                            track1 = null;
                            track2 = null;
                            name = null;
                            cardnumber = null;
                            exp = null;
                            return false;
                        }
                        exp = track2.Substring(swipeStart +1, 4);
                        exp = exp.Substring(2,2)+exp.Substring(0,2);
                        return true;
                    }
                }
            } 
            catch(Exception) 
            { 
                //parse error
            }
            // A failed match and an exception both end here, so every out parameter is cleared.
            track1 = null;
            track2 = null;
            name = null;
            cardnumber = null;
            exp = null;
            return false;
        }

        /// <summary>
        /// Luhn check (the rule is CommonCL.Mod10's, which keyed entry uses too). Null, empty, or
        /// any non-digit character gives false.
        /// </summary>
        public static bool IsMod10(string s) 
        {
            return CommonCL.Mod10.IsValid(s);
        }

    }
}
