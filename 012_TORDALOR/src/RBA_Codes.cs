/*
 * Holds two code values as constant strings in a static, non-instantiable class.
 */
using System;

namespace TORDALOR
{
    static public class RBA_Codes
    {
        public const String Card_Read_Request_PAN                       = "398";
        public const String P29_RES_STATUS_SUCCESS                      = "2";
    }
}
