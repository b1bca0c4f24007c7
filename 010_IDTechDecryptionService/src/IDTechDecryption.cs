/*
 * Classifies card-reader data by its prefix and suffix and, for the two IDTech formats, posts it
 * to a remote decryption endpoint and returns the parsed card data. DecryptCardData routes via
 * getDeviceType, Decrypt builds the request URL from DecryptionService and MerchantID and calls
 * the HTTP helper, and TransformCardData cleans track 1 of the result. Both properties go into the
 * URL, so set them before calling.
 */
using IDTechHttpUtility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace IDTechDecryptionService
{
    public class SwipeData
    {
        public bool HasChip { get; set; }
        public string Track1 { get; set; }
        public string Track2 { get; set; }
        public string MaskedCardnumber { get; set; }
        public string CardholderName { get; set; }
        public string Cardnumber { get; set; }
        public string ExpirationDate { get; set; }
        public string PAN { get; set; }
    }
    
    public class EmvTag
    {
        public string Name { get; set; }
        public int Length { get; set; }
        public string Value { get; set; }
    }

    public enum DeviceType
    {
        IDTECH_EMV,
        IDTECH_MSR,
        Magtek_MSR
    }

    public class IDTechDecryption
    {
        private string Decryption = "";

        /// <summary>
        /// The EMV prefixes are tested first, so "DFEE...03" counts as EMV rather than MSR.
        /// "02AB03" gives IDTECH_MSR, and anything else falls to Magtek_MSR.
        /// </summary>
        private DeviceType getDeviceType(string trackData)
        {
            if (trackData.StartsWith("DFEE") || trackData.StartsWith("DFEF") || trackData.StartsWith("9F39"))
            {
                return DeviceType.IDTECH_EMV;
            }
            else if (trackData.StartsWith("02") && trackData.EndsWith("03"))
            {
                return DeviceType.IDTECH_MSR;
            }
            else
            {
                return DeviceType.Magtek_MSR;
            }
        }

        public string DecryptionService { get { return Decryption; } set { Decryption = value; } }
        public string MerchantID { get; set; }


        [System.Web.Http.HttpPost]
        public async Task<CardData> DecryptCardData(string encryptedCardData)
        {
            string globalKey = MerchantID;
            string trackData = encryptedCardData;
            CardData cdata = null;
            // Null or empty input skips classification and yields null.
            if (!string.IsNullOrEmpty(trackData))
            {
                DeviceType dtype = getDeviceType(trackData);
                if (dtype == DeviceType.IDTECH_EMV || dtype == DeviceType.IDTECH_MSR)
                {
                    cdata = await Decrypt(trackData);
                }
                else if (dtype == DeviceType.Magtek_MSR)
                {
                    Guid gKey = new Guid();

                }
            }
            return cdata;
        }

        private CardData TransformCardData(CardData cdata)
        {
            if (cdata != null)
            {
                if (cdata.SwipeData != null && cdata.SwipeData.Track1 != null)
                {
                    // Trims every leading '%' and trailing '?', so "%B4111^DOE?" becomes
                    // "B4111^DOE".
                    cdata.SwipeData.Track1 = cdata.SwipeData.Track1.TrimStart('%').TrimEnd('?');
                }
            }
            return cdata;
        }

        private async Task<CardData> Decrypt(string trackData)
        {
            CardData cdata = null;
            var d = new Dictionary<string, string>
               {
                   { "deviceData", trackData }
               };
            // No separator is inserted before "decrypt", so the DecryptionService value must end
            // with one.
            string uri = Decryption + "decrypt?deviceType=IDTech&gatewayID=" + MerchantID;
            // The body is a one-entry dictionary keyed "deviceData". A null response passes
            // through TransformCardData unchanged.
            cdata = await IDTechHttpUtility.HttpUtility.PostAsync<Dictionary<string, string>, CardData>(uri, d);
            cdata = TransformCardData(cdata);
            return cdata;
        }
    }
}
