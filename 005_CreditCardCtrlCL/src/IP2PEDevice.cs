/*
 * Lets a card device hold address fields and check encrypted card data before it is vaulted.
 */
using System.Windows.Forms;
using System.Xml.XPath;

namespace CreditCardCtrlCL
{
    public interface IP2PEDevice
    {
        string Zipcode { get; set; }
        string StreetNumber { get; set; }
        bool IsDataValidForVault(string EncryptedCardData);
    }
}
