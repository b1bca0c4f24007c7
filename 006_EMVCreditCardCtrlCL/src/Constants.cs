/*
 * Holds the shared list of response codes that count as a user abort; it has one entry.
 */
using System.Collections.Generic;

namespace EMVCreditCardCtrlCL
{
    public static class Constants
    {
        private static string paxUserAborted = "100002";
        public static List<string> userAborted = new List<string>() { paxUserAborted };
    }
}
