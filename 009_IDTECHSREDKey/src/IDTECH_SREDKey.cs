/*
 * Reads a street number and zip code from a plain-text segment inside the card data string and
 * uses them to validate a swipe. GetStreetNumberAndZip parses the shared EncryptedCardData into
 * the StreetNumber and Zipcode properties, and both checks call it first. SwipeDeviceCheck returns
 * 1 with a message when a street number is present. IsDataValidForVaultChild stores the passed
 * data before parsing and returns false when either field is found.
 */
using System;
using NonEMVSwipeDeviceBaseClass;
using CommonCL;

namespace IDTECH_SREDKey
{
    class IDTECH_SREDKey:NonEMVSwipeDevice
    {
              
        public string MerchantID { get; set; }

        public override string DeviceID
        {
            get { return "7"; }
        }
        /// <summary>
        /// Returns ret unchanged unless a street number is found.
        /// </summary>
        public override int SwipeDeviceCheck(int ret)
        {
            Message = "";
            GetStreetNumberAndZip();
            return CheckForStreetMode(ret);
        }
        private int CheckForStreetMode(int ret)
        {
            if (IsStreetMode())
            {
                Message = Messages.StreetIsInvalid;
                ret = 1;
            }
            return ret;
        }
        private bool IsStreetMode()
        {
            bool isStreetMode = false;
            if (!String.IsNullOrWhiteSpace(StreetNumber))
            {
                isStreetMode = true;
            }
            return isStreetMode;
        }
        public void GetStreetNumberAndZip()
        {
            // Clearing both fields first keeps values from an earlier parse from carrying over
            // when the segment is empty.
            StreetNumber = "";
            Zipcode = "";
            const int UNSECURE_BLOB_BEGIN = 20;
            const int UNSECURE_BLOB_START_POS_BEGIN = 12;
            const int UNSECURE_BLOB_INNER_SIZE_BEGIN = 14;

            // The segment length is two hex characters at offsets 14–15; for example, "0B" gives
            // 11 characters.
            short unsecure_size = short.Parse(EncryptedCardData.Substring(UNSECURE_BLOB_INNER_SIZE_BEGIN, 2), System.Globalization.NumberStyles.HexNumber);
            if (unsecure_size > 0)
            {
                short unsecure_start_pos = short.Parse(EncryptedCardData.Substring(UNSECURE_BLOB_START_POS_BEGIN, 2), System.Globalization.NumberStyles.HexNumber);
                // The start offset is counted from position 20, so a start field of "04" makes the
                // segment begin at index 24.
                int unsecurebegin = UNSECURE_BLOB_BEGIN + unsecure_start_pos;

                string[] unsecureaddr = EncryptedCardData.Substring(unsecurebegin, unsecure_size).Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < unsecureaddr.Length; i++)
                {
                    // Each '='-separated entry is tagged by its first character: "1123=090210"
                    // gives StreetNumber "123" and Zipcode "90210".
                    if (unsecureaddr[i][0] == '1')
                    {
                        StreetNumber = unsecureaddr[i].Substring(1);
                    }
                    else if (unsecureaddr[i][0] == '0')
                    {
                        Zipcode = unsecureaddr[i].Substring(1);
                    }
                }
            }
            
        }
        public override bool IsDataValidForVaultChild(string sEncryptedCardData)
        {
            Message = "";
            bool bIsDataInvalid = true;
            EncryptedCardData = sEncryptedCardData;
            GetStreetNumberAndZip();
            // Returns true only when both fields come back empty or whitespace.
            if (!String.IsNullOrWhiteSpace(StreetNumber) || !String.IsNullOrWhiteSpace(Zipcode))
            {
                bIsDataInvalid = false;
                Message = Messages.ZipAndStreetAreInvalid;
            }
            return bIsDataInvalid;
        }
        public override string DeviceName
        {
            get { return Settings1.Default.DeviceName; }
        }
        public GlobalVariables.enumDeviceType DeviceType
        {
            get { return GlobalVariables.enumDeviceType.IDTECH_SREDKEY; }
        }
    }
}
