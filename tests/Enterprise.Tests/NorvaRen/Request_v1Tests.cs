/*
 * Tests for parsing and writing Request_v1 XML, its version check, and IsValid. Most requests are
 * built from strings by Sale: a single payment with a given transaction type and optional extra
 * payment elements. IsValid reports problems through its ref fieldList argument. The field list is
 * a comma-joined list of dotted paths such as "Request_v1.Payments[0].VaultStorage", and it is
 * empty when the request is valid. The other tests check which paths appear for missing,
 * out-of-range or malformed fields, including nested parts like Level3 line items, Recurring,
 * VaultAccount, AccountQuery and Postback.
 */
using NorvaRen.Client;
using NorvaRen.VAN;
using Xunit;

namespace Enterprise.Tests.NorvaRen
{
    public class Request_v1Tests
    {
        /// <summary>
        /// Every document built in these tests uses this as its default namespace.
        /// </summary>
        const string Ns = "http://www.paymentgateway.example/spsxml";

        /// <summary>
        /// The extra text goes after TransactionBase inside the one Payment element, which lets a
        /// test add VaultStorage, Level3, Recurring or Postback. The amount is always 12.5.
        /// </summary>
        static string Sale(string type, string extra = "") =>
            "<Request_v1 xmlns=\"" + Ns + "\"><Application><ApplicationID>APP1</ApplicationID><ClientID>C1</ClientID>" +
            "<ClientKey>K1</ClientKey></Application><Payments><Payment><Merchant><MerchantID>123456789012</MerchantID>" +
            "<MerchantKey>ABCDEFGHIJKL</MerchantKey></Merchant><TransactionBase><TransactionID>T1</TransactionID>" +
            "<TransactionType>" + type + "</TransactionType><Amount>12.5</Amount></TransactionBase>" + extra +
            "</Payment></Payments></Request_v1>";

        [Fact]
        public void ReadWriteAndVersionRoundTrip()
        {
            Request_v1 request = Request_v1.FromXml(Sale("01"));
            Assert.Equal("T1", request.Payments[0].TransactionBase.TransactionID);
            string xml = request.ToXml();
            // GetVersion gives 1 for a written Request_v1. It gives -1 both for text that is not
            // XML and for a document whose root is another element.
            Assert.Equal(1, Request_v1.GetVersion(xml));
            Assert.Equal(12.5, Request_v1.FromXml(xml).Payments[0].TransactionBase.Amount);
            Assert.Equal(-1, Request_v1.GetVersion("<not xml"));
            Assert.Equal(-1, Request_v1.GetVersion("<Response_v1/>"));

            // A default VanResponse_v1 must also survive being written and read again, and carry
            // version 1.
            VanResponse_v1 response = VanResponse_v1.FromXml(new VanResponse_v1().ToXml());
            Assert.Equal(1, VanResponse_v1.GetVersion(response.ToXml()));
        }

        [Fact]
        public void AddressLine2VisibleGivenByTheClientIsKept()
        {
            string xml = "<Request_v1 xmlns=\"" + Ns + "\"><UI><SinglePayment><Customer><Address><AddressLine2>" +
                         "<Visible>true</Visible></AddressLine2></Address></Customer></SinglePayment></UI></Request_v1>";
            Assert.True(Request_v1.FromXml(xml).UI.SinglePayment.Customer.Address.AddressLine2.Visible);
            // When AddressLine2 is absent, Visible reads as false. When the client sends true, it
            // is kept.
            Assert.False(Request_v1.FromXml("<Request_v1 xmlns=\"" + Ns + "\"/>").UI.SinglePayment.Customer.Address.AddressLine2.Visible);
        }

        const string Vault = "<VaultStorage><Service>CREATE</Service><GUID>G1</GUID></VaultStorage>";

        /// <summary>
        /// Type 01 needs VaultStorage and type 03 needs VANReference. "3" acts like "03", so a
        /// leading zero does not change the type. Type 99 needs neither and passes.
        /// </summary>
        [Theory]
        [InlineData("01", Vault, "")]
        [InlineData("01", "", "Request_v1.Payments[0].VaultStorage")]
        [InlineData("03", "", "Request_v1.Payments[0].VANReference")]
        [InlineData("3", "", "Request_v1.Payments[0].VANReference")]
        [InlineData("99", "", "")]
        public void TransactionTypeDecidesTheRequiredFields(string type, string extra, string expected)
        {
            string fieldList = null;
            bool valid = Request_v1.FromXml(Sale(type, extra)).IsValid(ref fieldList);
            Assert.Equal(expected, fieldList);
            // A request is valid exactly when its field list comes back empty.
            Assert.Equal(expected == "", valid);
        }

        [Fact]
        public void RequestPartsAreCheckedUnderTheirOwnNames()
        {
            string fieldList = null;
            // The line item has only a Description, and Recurring asks for -5 runs. Each problem
            // is reported under its full path inside the payment.
            Request_v1 request = Request_v1.FromXml(Sale("01", Vault + "<Level3><LineItems><LineItem><Description>Widget assembly kit</Description>" +
                "</LineItem></LineItems></Level3><Recurring><TimesToProcess>-5</TimesToProcess></Recurring>"));
            Assert.False(request.IsValid(ref fieldList));
            Assert.Contains("Request_v1.Payments[0].Level3.LineItems[0].AlternateTaxIdentifier", fieldList);
            // A Description that is present is not reported, only the fields that are missing or
            // wrong.
            Assert.DoesNotContain("Request_v1.Payments[0].Level3.LineItems[0].Description", fieldList);
            Assert.Contains("Request_v1.Payments[0].Recurring.TimesToProcess", fieldList);

            request.Payments[0].TransactionBase.TransactionType = null;
            Assert.False(request.IsValid(ref fieldList));
            // Reusing fieldList shows that IsValid replaces the list rather than adding to it.
            // With no transaction type, that path is the only one reported, under the payment and
            // not under TransactionBase.
            Assert.Equal("Request_v1.Payments[0].TransactionType", fieldList);

            string application = "<Request_v1 xmlns=\"" + Ns + "\"><Application><ApplicationID>APP1</ApplicationID><ClientID>C1</ClientID><ClientKey>K1</ClientKey></Application>";
            Assert.False(Request_v1.FromXml(application + "<VaultAccount/></Request_v1>").IsValid(ref fieldList));
            // An empty VaultAccount misses both Company and Contact. They are joined by a comma
            // with no space.
            Assert.Equal("Request_v1.VaultAccount.Company,Request_v1.VaultAccount.Contact", fieldList);
            Assert.False(Request_v1.FromXml(application + "<AccountQuery/></Request_v1>").IsValid(ref fieldList));
            Assert.Equal("Request_v1.AccountQuery.Merchant", fieldList);
        }

        [Fact]
        public void InvalidRequestListsItsFields()
        {
            string fieldList = null;
            Request_v1 request = Request_v1.FromXml(Sale("01"));
            request.Application = null;
            // A one-character MerchantID is reported, as well as the missing Application.
            request.Payments[0].Merchant.MerchantID = "x";
            Assert.False(request.IsValid(ref fieldList));
            Assert.Contains("Request_v1.Application", fieldList);
            Assert.Contains("MerchantID", fieldList);
        }

        [Fact]
        public void HttpsPostbackIsValidatedWithoutThrowing()
        {
            string fieldList = null;
            // An https URL with an IP host, a hyphen and underscore in the path, and a query
            // passes. On failure, the field list is shown as the assertion message.
            Request_v1 ok = Request_v1.FromXml(Sale("01", Vault + "<Postback><HttpsUrl>https://127.0.0.1/post_back-1?a=1</HttpsUrl></Postback>"));
            Assert.True(ok.IsValid(ref fieldList), fieldList);
            Request_v1 plain = Request_v1.FromXml(Sale("01", Vault + "<Postback><HttpsUrl>http://127.0.0.1/x</HttpsUrl></Postback>"));
            // The same URL with plain http fails, and the failure is reported under HttpsUrl, not
            // thrown.
            Assert.False(plain.IsValid(ref fieldList));
            Assert.Contains("HttpsUrl", fieldList);
        }
    }
}
