/*
 * Lazily created single instance that copies the EMV issuer script tags "71" and "72" out of a tag
 * dictionary into Script71 and Script72, logging each one it finds.
 */
using System.Collections.Generic;

namespace TORDALOR.Garlabex.IPP320
{
    public class IssuerScripts
    {
        private static volatile IssuerScripts issuerScripting;
        private IssuerScripts()
        {

        }

        /// <summary>
        /// Double-checked locking on the volatile field, so concurrent first calls still create
        /// only one instance.
        /// </summary>
        public static IssuerScripts InstanceCreation()
        {
            if (issuerScripting == null)
            {
                lock (lockingObject)
                {
                    if (issuerScripting == null)
                    {
                        issuerScripting = new IssuerScripts();
                    }
                }
            }
            return issuerScripting;
        }


        public string Script71 { get; set; }
        public string Script72 { get; set; }

        public void GetIssuerScripts(Dictionary<string, string> emvTags)
        {
            // Both start as "", so a missing tag sets the matching property to an empty string and
            // replaces any script kept from an earlier call.
            string tag = "";
            string tag1 = "";

            if (emvTags.ContainsKey("71"))
            {
                emvTags.TryGetValue("71", out tag);
                Device.LogInfo("Issuer Script for Tag 71:" + tag);
            }

            if (tag.Length < 0)
            {
                Device.LogError("Issuer script for tag 71 has no length");
            }
            else
            {
                Script71 = tag;
            }

            if (emvTags.ContainsKey("72"))
            {
                emvTags.TryGetValue("72", out tag1);
                Device.LogInfo("Issuer Script for Tag 72:" + tag1);
            }

            if (tag1.Length < 0)
            {
                Device.LogError("Issuer script for tag 72 has no length");
            }
            else
            {
                Script72 = tag1;
            }
        }

        private static object lockingObject = new object();
    }
}
