using System;
using System.Xml;
using System.Collections.Generic;

using Microsoft.VisualBasic.CompilerServices;
using System.Xml.Serialization;
using System.IO;


namespace NorvaRen.Client
{
    [XmlTypeAttribute(Namespace="http://www.paymentgateway.example/spsxml")]
    [XmlRootAttribute("Request_v1", Namespace="http://www.paymentgateway.example/spsxml", IsNullable=false)]
    public class Request_v1
    {
        #region Nested Types
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class ApplicationType
        {

            public string ApplicationID;

            public string LanguageID;

            public string ClientID;

            public string ClientKey;

            public bool EnablePrintEMVReceipt;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> retVal = new List<string>();

                switch (fieldname)
                {
                    case "ApplicationID":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.ApplicationID, 1, 50))
                            {
                                retVal.Add(nodeName + ".ApplicationID");
                            }
                        }
                        else
                        {
                            if ((this.ApplicationID != null) && (!Validation.IsAlphaNumeric(this.ApplicationID, 1, 50)))
                            {
                                retVal.Add(nodeName + ".ApplicationID");
                            }
                        }
                        break;

                    case "LanguageID":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.LanguageID, 1, 5))
                            {
                                retVal.Add(nodeName + ".LanguageID");
                            }
                        }
                        else
                        {
                            if ((this.LanguageID != null) && (!Validation.IsAlphaNumeric(this.LanguageID, 1, 5)))
                            {
                                retVal.Add(nodeName + ".LanguageID");
                            }
                        }
                        break;

                    case "ClientID":
                        if (!Validation.IsAlphaNumeric(this.ClientID, 1, 50))
                        {
                            retVal.Add(nodeName + ".ClientID");
                        }
                        break;

                    case "ClientKey":
                        if (!Validation.IsAlphaNumeric(this.ClientKey, 1, 50))
                        {
                            retVal.Add(nodeName + ".ClientKey");
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (retVal.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", retVal.ToArray());
                }
                else if (retVal.Count > 0)
                {
                    fieldList = string.Join(",", retVal.ToArray());
                }

                return (retVal.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class MerchantType
        {

            public string MerchantID;

            public string MerchantKey;

            public string MerchantName;

            public string AddressLine1;

            public string AddressLine2;

            public string AddressLine3;

            public string CustomerServiceNumber;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> retVal = new List<string>();

                switch (fieldname)
                {
                    case "MerchantID":
                        if (required)
                        {
                            if (!Validation.IsNumeric(this.MerchantID, 1, 12))
                            {
                                retVal.Add(nodeName + ".MerchantID");
                            }
                        }
                        else
                        {
                            if ((this.MerchantID != null) && (!Validation.IsNumeric(this.MerchantID, 0, 12)))
                            {
                                retVal.Add(nodeName + ".MerchantID");
                            }
                        }
                        break;

                    case "MerchantKey":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.MerchantKey, 1, 12))
                            {
                                retVal.Add(nodeName + ".MerchantKey");
                            }
                        }
                        else
                        {
                            if ((this.MerchantKey != null) && (!Validation.IsAlphaNumeric(this.MerchantKey, 0, 12)))
                            {
                                retVal.Add(nodeName + ".MerchantKey");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (retVal.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", retVal.ToArray());
                }
                else if (retVal.Count > 0)
                {
                    fieldList = string.Join(",", retVal.ToArray());
                }

                return (retVal.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class NameType
        {

            public string FirstName;

            public string MI;

            public string LastName;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> retVal = new List<string>();

                switch (fieldname)
                {
                    case "FirstName":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.FirstName, 1, 50))
                            {
                                retVal.Add(nodeName + ".FirstName");
                            }
                        }
                        else
                        {
                            if ((this.FirstName != null) && (!Validation.IsAlphaNumeric(this.FirstName, 0, 50)))
                            {
                                retVal.Add(nodeName + ".FirstName");
                            }
                        }
                        break;

                    case "MI":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.MI, 1, 50))
                            {
                                retVal.Add(nodeName + ".MI");
                            }
                        }
                        else
                        {
                            if ((this.MI != null) && (!Validation.IsAlphaNumeric(this.MI, 0, 50)))
                            {
                                retVal.Add(nodeName + ".MI");
                            }
                        }
                        break;

                    case "LastName":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.LastName, 1, 50))
                            {
                                retVal.Add(nodeName + ".LastName");
                            }
                        }
                        else
                        {
                            if ((this.LastName != null) && (!Validation.IsAlphaNumeric(this.LastName, 0, 50)))
                            {
                                retVal.Add(nodeName + ".LastName");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (retVal.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", retVal.ToArray());
                }
                else if (retVal.Count > 0)
                {
                    fieldList = string.Join(",", retVal.ToArray());
                }

                return (retVal.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class AddressType
        {

            public string AddressLine1;

            public string AddressLine2;

            public string City;

            public string State;

            public string ZipCode;

            public string Country;

            public string EmailAddress;

            public string Telephone;

            public string Fax;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> retVal = new List<string>();

                switch (fieldname)
                {
                    case "AddressLine1":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.AddressLine1, 1, 256))
                            {
                                retVal.Add(nodeName + ".AddressLine1");
                            }
                        }
                        else
                        {
                            if ((this.AddressLine1 != null) && (!Validation.IsAlphaNumeric(this.AddressLine1, 0, 256)))
                            {
                                retVal.Add(nodeName + ".AddressLine1");
                            }
                        }
                        break;

                    case "AddressLine2":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.AddressLine2, 1, 256))
                            {
                                retVal.Add(nodeName + ".AddressLine2");
                            }
                        }
                        else
                        {
                            if ((this.AddressLine2 != null) && (!Validation.IsAlphaNumeric(this.AddressLine2, 0, 256)))
                            {
                                retVal.Add(nodeName + ".AddressLine2");
                            }
                        }
                        break;

                    case "City":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.City, 1, 50))
                            {
                                retVal.Add(nodeName + ".City");
                            }
                        }
                        else
                        {
                            if ((this.City != null) && (!Validation.IsAlphaNumeric(this.City, 0, 50)))
                            {
                                retVal.Add(nodeName + ".City");
                            }
                        }
                        break;

                    case "State":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.State, 1, 50))
                            {
                                retVal.Add(nodeName + ".State");
                            }
                        }
                        else
                        {
                            if ((this.State != null) && (!Validation.IsAlphaNumeric(this.State, 0, 50)))
                            {
                                retVal.Add(nodeName + ".State");
                            }
                        }
                        break;

                    case "ZipCode":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.ZipCode, 1, 50))
                            {
                                retVal.Add(nodeName + ".ZipCode");
                            }
                        }
                        else
                        {
                            if ((this.ZipCode != null) && (!Validation.IsAlphaNumeric(this.ZipCode, 0, 50)))
                            {
                                retVal.Add(nodeName + ".ZipCode");
                            }
                        }
                        break;

                    case "Country":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.Country, 1, 50))
                            {
                                retVal.Add(nodeName + ".Country");
                            }
                        }
                        else
                        {
                            if ((this.Country != null) && (!Validation.IsAlphaNumeric(this.Country, 0, 50)))
                            {
                                retVal.Add(nodeName + ".Country");
                            }
                        }
                        break;

                    case "EmailAddress":
                        if (required)
                        {
                            if (!Validation.IsEmailAddr(this.EmailAddress, 1, 50))
                            {
                                retVal.Add(nodeName + ".EmailAddress");
                            }
                        }
                        else
                        {
                            if ((this.EmailAddress != null) && (!Validation.IsEmailAddr(this.EmailAddress, 0, 50)))
                            {
                                retVal.Add(nodeName + ".EmailAddress");
                            }
                        }
                        break;

                    case "Telephone":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.Telephone, 1, 50))
                            {
                                retVal.Add(nodeName + ".Telephone");
                            }
                        }
                        else
                        {
                            if ((this.Telephone != null) && (!Validation.IsAlphaNumeric(this.Telephone, 0, 50)))
                            {
                                retVal.Add(nodeName + ".Telephone");
                            }
                        }
                        break;

                    case "Fax":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.Fax, 1, 50))
                            {
                                retVal.Add(nodeName + ".Fax");
                            }
                        }
                        else
                        {
                            if ((this.Fax != null) && (!Validation.IsAlphaNumeric(this.Fax, 0, 50)))
                            {
                                retVal.Add(nodeName + ".Fax");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (retVal.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", retVal.ToArray());
                }
                else if (retVal.Count > 0)
                {
                    fieldList = string.Join(",", retVal.ToArray());
                }

                return (retVal.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class CompanyType
        {

            public string Name;

            public AddressType Address = new AddressType();

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Name":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.Name, 1, 50))
                            {
                                reval.Add(nodeName + ".Name");
                            }
                        }
                        else
                        {
                            if ((this.Name != null) && (!Validation.IsAlphaNumeric(this.Name, 0, 50)))
                            {
                                reval.Add(nodeName + ".Name");
                            }
                        }
                        break;

                    case "Address":
                        if ((required) && (this.Address == null))
                        {
                            reval.Add(nodeName + ".Address");
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class PersonType
        {

            public NameType Name = new NameType();

            public AddressType Address = new AddressType();

            public CompanyType Company = new CompanyType();

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Name":
                        if ((required) && (this.Name == null))
                        {
                            reval.Add(nodeName + ".Name");
                        }
                        break;

                    case "Address":
                        if ((required) && (this.Address == null))
                        {
                            reval.Add(nodeName + ".Address");
                        }
                        break;

                    case "Company":
                        if ((required) && (this.Company == null))
                        {
                            reval.Add(nodeName + ".Company");
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        public enum CustomerType
        {

            Business,

            Consumer,

            Government,

            Undetermined,

            NoCustomerPresent,

            Governmental
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class TransactionBaseType
        {

            public string TransactionID;

            public string TransactionType;

            public string Reference1;

            public string Reference2;

            public double Amount;

            public string AuthCode;

            public string VANReference;

            public CustomerType CustomerType = Request_v1.CustomerType.Undetermined;

            public TransactionTenderType TenderType = TransactionTenderType.UNDETERMINED;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "TransactionID":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.TransactionID, 1, 50))
                            {
                                reval.Add(nodeName + ".TransactionID");
                            }
                        }
                        else
                        {
                            if ((this.TransactionID != null) && (!Validation.IsAlphaNumeric(this.TransactionID, 0, 50)))
                            {
                                reval.Add(nodeName + ".TransactionID");
                            }
                        }
                        break;

                    case "TransactionType":
                        if (required)
                        {
                            if (!Validation.IsNumeric(this.TransactionType, 1, 2))
                            {
                                reval.Add(nodeName + ".TransactionType");
                            }
                        }
                        else
                        {
                            if ((this.TransactionType != null) && (!Validation.IsNumeric(this.TransactionType, 0, 2)))
                            {
                                reval.Add(nodeName + ".TransactionType");
                            }
                        }
                        break;

                    case "Reference1":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.Reference1, 1, 50))
                            {
                                reval.Add(nodeName + ".Reference1");
                            }
                        }
                        else
                        {
                            if ((this.Reference1 != null) && (!Validation.IsAlphaNumeric(this.Reference1, 0, 50)))
                            {
                                reval.Add(nodeName + ".Reference1");
                            }
                        }
                        break;

                    case "Reference2":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.Reference2, 1, 50))
                            {
                                reval.Add(nodeName + ".Reference2");
                            }
                        }
                        else
                        {
                            if ((this.Reference2 != null) && (!Validation.IsAlphaNumeric(this.Reference2, 0, 50)))
                            {
                                reval.Add(nodeName + ".Reference2");
                            }
                        }
                        break;

                    case "Amount":
                        if (required)
                        {
                            if (!(this.Amount > 0))
                            {
                                reval.Add(nodeName + ".Amount");
                            }
                        }
                        else
                        {
                            if ((this.Amount != 0) && (!(this.Amount > 0)))
                            {
                                reval.Add(nodeName + ".Amount");
                            }
                        }
                        break;

                    case "AuthCode":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.AuthCode, 1, 6))
                            {
                                reval.Add(nodeName + ".AuthCode");
                            }
                        }
                        else
                        {
                            if ((this.AuthCode != null) && (!Validation.IsAlphaNumeric(this.AuthCode, 0, 6)))
                            {
                                reval.Add(nodeName + ".AuthCode");
                            }
                        }
                        break;

                    case "VANReference":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.VANReference, 1, 16))
                            {
                                reval.Add(nodeName + ".VANReference");
                            }
                        }
                        else
                        {
                            if ((this.VANReference != null) && (!Validation.IsAlphaNumeric(this.VANReference, 0, 16)))
                            {
                                reval.Add(nodeName + ".VANReference");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }

            public enum TransactionTenderType
            {

                CREDITCARD,

                VIRTUALCHECK,

                CASH,

                UNDETERMINED
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class Level2Type
        {

            public string CustomerNumber;

            public double TaxAmount;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "CustomerNumber":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.CustomerNumber, 1, 17))
                            {
                                reval.Add(nodeName + ".CustomerNumber");
                            }
                        }
                        else
                        {
                            if ((this.CustomerNumber != null) && (!Validation.IsAlphaNumeric(this.CustomerNumber, 0, 17)))
                            {
                                reval.Add(nodeName + ".CustomerNumber");
                            }
                        }
                        break;

                    case "TaxAmount":
                        if (required)
                        {
                            if (this.TaxAmount < 0)
                            {
                                reval.Add(nodeName + ".TaxAmount");
                            }
                        }
                        else
                        {
                            if ((this.TaxAmount != 0) && (this.TaxAmount < 0))
                            {
                                reval.Add(nodeName + ".TaxAmount");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class Level3Type
        {

            public Level2Type Level2 = new Level2Type();

            public double ShippingAmount;

            public string DestinationZipCode;

            public string DestinationCountryCode;

            public string VATNumber;

            public double DiscountAmount;

            public double DutyAmount;

            public double NationalTaxAmount;

            public string VATInvoiceNumber;

            public double VATTaxAmount;

            public double VATTaxRate;

            [System.Xml.Serialization.XmlArrayItemAttribute("LineItem")]
            public Level3LineItemType[] LineItems;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Level2":
                        if ((required) && (this.Level2 == null))
                        {
                            reval.Add(nodeName + ".Level2");
                        }
                        break;

                    case "ShippingAmount":
                        if (required)
                        {
                            if (this.ShippingAmount < 0)
                            {
                                reval.Add(nodeName + ".ShippingAmount");
                            }
                        }
                        else
                        {
                            if ((this.ShippingAmount != 0) && (this.ShippingAmount < 0))
                            {
                                reval.Add(nodeName + ".ShippingAmount");
                            }
                        }
                        break;

                    case "DestinationZipCode":
                        if (required)
                        {
                            if (!Validation.IsNumeric(this.DestinationZipCode, 1, 9))
                            {
                                reval.Add(nodeName + ".DestinationZipCode");
                            }
                        }
                        else
                        {
                            if ((this.DestinationZipCode != null) && (!Validation.IsNumeric(this.DestinationZipCode, 0, 9)))
                            {
                                reval.Add(nodeName + ".DestinationZipCode");
                            }
                        }
                        break;

                    case "DestinationCountryCode":
                        if (required)
                        {
                            if (!Validation.IsNumeric(this.DestinationCountryCode, 1, 3))
                            {
                                reval.Add(nodeName + ".DestinationCountryCode");
                            }
                        }
                        else
                        {
                            if ((this.DestinationCountryCode != null) && (!Validation.IsNumeric(this.DestinationCountryCode, 0, 3)))
                            {
                                reval.Add(nodeName + ".DestinationCountryCode");
                            }
                        }
                        break;

                    case "VATNumber":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.VATNumber, 1, 13))
                            {
                                reval.Add(nodeName + ".VATNumber");
                            }
                        }
                        else
                        {
                            if ((this.VATNumber != null) && (!Validation.IsAlphaNumeric(this.VATNumber, 0, 13)))
                            {
                                reval.Add(nodeName + ".VATNumber");
                            }
                        }
                        break;

                    case "DiscountAmount":
                        if (required)
                        {
                            if (this.DiscountAmount < 0)
                            {
                                reval.Add(nodeName + ".DiscountAmount");
                            }
                        }
                        else
                        {
                            if ((this.DiscountAmount != 0) && (this.DiscountAmount < 0))
                            {
                                reval.Add(nodeName + ".DiscountAmount");
                            }
                        }
                        break;

                    case "DutyAmount":
                        if (required)
                        {
                            if (this.DutyAmount < 0)
                            {
                                reval.Add(nodeName + ".DutyAmount");
                            }
                        }
                        else
                        {
                            if ((this.DutyAmount != 0) && (this.DutyAmount < 0))
                            {
                                reval.Add(nodeName + ".DutyAmount");
                            }
                        }
                        break;

                    case "NationalTaxAmount":
                        if (required)
                        {
                            if (this.NationalTaxAmount < 0)
                            {
                                reval.Add(nodeName + ".NationalTaxAmount");
                            }
                        }
                        else
                        {
                            if ((this.NationalTaxAmount != 0) && (this.NationalTaxAmount < 0))
                            {
                                reval.Add(nodeName + ".NationalTaxAmount");
                            }
                        }
                        break;

                    case "VATInvoiceNumber":
                        if (required)
                        {
                            if (!Validation.IsNumeric(this.VATInvoiceNumber, 1, 15))
                            {
                                reval.Add(nodeName + ".VATInvoiceNumber");
                            }
                        }
                        else
                        {
                            if ((this.VATInvoiceNumber != null) && (!Validation.IsAlphaNumeric(this.VATInvoiceNumber, 0, 15)))
                            {
                                reval.Add(nodeName + ".VATInvoiceNumber");
                            }
                        }
                        break;

                    case "VATTaxAmount":
                        if (required)
                        {
                            if (this.VATTaxAmount < 0)
                            {
                                reval.Add(nodeName + ".VATTaxAmount");
                            }
                        }
                        else
                        {
                            if ((this.VATTaxAmount != 0) && (this.VATTaxAmount < 0))
                            {
                                reval.Add(nodeName + ".VATTaxAmount");
                            }
                        }
                        break;

                    case "VATTaxRate":
                        if (required)
                        {
                            if (this.VATTaxRate < 0)
                            {
                                reval.Add(nodeName + ".VATTaxRate");
                            }
                        }
                        else
                        {
                            if ((this.VATTaxRate != 0) && (this.VATTaxRate < 0))
                            {
                                reval.Add(nodeName + ".VATTaxRate");
                            }
                        }
                        break;

                    case "LineItems":
                        if ((required) && (this.LineItems == null))
                        {
                            reval.Add(nodeName + ".LineItems");
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class Level3LineItemType
        {

            public string CommodityCode;

            public string Description;

            public string ProductCode;

            public int Quantity;

            public string UnitOfMeasure;

            public double UnitCost;

            public double TaxAmount;

            public double TaxRate;

            public double DiscountAmount;

            public string AlternateTaxIdentifier;

            public string TaxTypeApplied;

            public string DiscountIndicator;

            public string NetGrossIndicator;

            public double ExtendedItemAmount;

            public string DebitCreditIndicator;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "CommodityCode":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.CommodityCode, 1, 12))
                            {
                                reval.Add(nodeName + ".CommodityCode");
                            }
                        }
                        else
                        {
                            if ((this.CommodityCode != null) && (!Validation.IsAlphaNumeric(this.CommodityCode, 0, 12)))
                            {
                                reval.Add(nodeName + ".CommodityCode");
                            }
                        }
                        break;

                    case "Description":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.Description, 1, 35))
                            {
                                reval.Add(nodeName + ".Description");
                            }
                        }
                        else
                        {
                            if ((this.Description != null) && (!Validation.IsAlphaNumeric(this.Description, 0, 35)))
                            {
                                reval.Add(nodeName + ".Description");
                            }
                        }
                        break;

                    case "ProductCode":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.ProductCode, 1, 12))
                            {
                                reval.Add(nodeName + ".ProductCode");
                            }
                        }
                        else
                        {
                            if ((this.Description != null) && (!Validation.IsAlphaNumeric(this.ProductCode, 0, 12)))
                            {
                                reval.Add(nodeName + ".ProductCode");
                            }
                        }
                        break;

                    case "Quantity":
                        if (required)
                        {
                            if (!(this.Quantity > 0))
                            {
                                reval.Add(nodeName + ".Quantity");
                            }
                        }
                        else
                        {
                            if ((this.Quantity != 0) && (!(this.Quantity > 0)))
                            {
                                reval.Add(nodeName + ".Quantity");
                            }
                        }
                        break;

                    case "UnitOfMeasure":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.UnitOfMeasure, 1, 12))
                            {
                                reval.Add(nodeName + ".UnitOfMeasure");
                            }
                        }
                        else
                        {
                            if ((this.UnitOfMeasure != null) && (!Validation.IsAlphaNumeric(this.UnitOfMeasure, 0, 12)))
                            {
                                reval.Add(nodeName + ".UnitOfMeasure");
                            }
                        }
                        break;

                    case "UnitCost":
                        if (required)
                        {
                            if (!(this.UnitCost > 0))
                            {
                                reval.Add(nodeName + ".UnitCost");
                            }
                        }
                        else
                        {
                            if ((this.UnitCost != 0) && (!(this.UnitCost > 0)))
                            {
                                reval.Add(nodeName + ".UnitCost");
                            }
                        }
                        break;

                    case "TaxAmount":
                        if (required)
                        {
                            if (!(this.TaxAmount > 0))
                            {
                                reval.Add(nodeName + ".TaxAmount");
                            }
                        }
                        else
                        {
                            if ((this.TaxAmount != 0) && (!(this.TaxAmount > 0)))
                            {
                                reval.Add(nodeName + ".TaxAmount");
                            }
                        }
                        break;

                    case "TaxRate":
                        if (required)
                        {
                            if (!(this.TaxRate > 0))
                            {
                                reval.Add(nodeName + ".TaxRate");
                            }
                        }
                        else
                        {
                            if ((this.TaxRate != 0) && (!(this.TaxRate > 0)))
                            {
                                reval.Add(nodeName + ".TaxRate");
                            }
                        }
                        break;

                    case "DiscountAmount":
                        if (required)
                        {
                            if (!(this.DiscountAmount > 0))
                            {
                                reval.Add(nodeName + ".DiscountAmount");
                            }
                        }
                        else
                        {
                            if ((this.DiscountAmount != 0) && (!(this.DiscountAmount > 0)))
                            {
                                reval.Add(nodeName + ".DiscountAmount");
                            }
                        }
                        break;

                    case "ExtendedItemAmount":
                        if (required)
                        {
                            if (!(this.ExtendedItemAmount > 0))
                            {
                                reval.Add(nodeName + ".ExtendedItemAmount");
                            }
                        }
                        else
                        {
                            if ((this.ExtendedItemAmount != 0) && (!(this.ExtendedItemAmount > 0)))
                            {
                                reval.Add(nodeName + ".ExtendedItemAmount");
                            }
                        }
                        break;

                    case "AlternateTaxIdentifier":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.AlternateTaxIdentifier, 1, 15))
                            {
                                reval.Add(nodeName + ".AlternateTaxIdentifier");
                            }
                        }
                        else
                        {
                            if ((this.AlternateTaxIdentifier != null) && (!Validation.IsAlphaNumeric(this.AlternateTaxIdentifier, 0, 15)))
                            {
                                reval.Add(nodeName + ".AlternateTaxIdentifier");
                            }
                        }
                        break;

                    case "TaxTypeApplied":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.TaxTypeApplied, 1, 4))
                            {
                                reval.Add(nodeName + ".TaxTypeApplied");
                            }
                        }
                        else
                        {
                            if ((this.TaxTypeApplied != null) && (!Validation.IsAlphaNumeric(this.TaxTypeApplied, 0, 4)))
                            {
                                reval.Add(nodeName + ".TaxTypeApplied");
                            }
                        }
                        break;

                    case "DiscountIndicator":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.DiscountIndicator, 1, 1))
                            {
                                reval.Add(nodeName + ".DiscountIndicator");
                            }
                        }
                        else
                        {
                            if ((this.DiscountIndicator != null) && (!Validation.IsAlphaNumeric(this.DiscountIndicator, 0, 1)))
                            {
                                reval.Add(nodeName + ".DiscountIndicator");
                            }
                        }
                        break;

                    case "NetGrossIndicator":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.NetGrossIndicator, 1, 1))
                            {
                                reval.Add(nodeName + ".NetGrossIndicator");
                            }
                        }
                        else
                        {
                            if ((this.NetGrossIndicator != null) && (!Validation.IsAlphaNumeric(this.NetGrossIndicator, 0, 1)))
                            {
                                reval.Add(nodeName + ".NetGrossIndicator");
                            }
                        }
                        break;

                    case "DebitCreditIndicator":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.DebitCreditIndicator, 1, 1))
                            {
                                reval.Add(nodeName + ".DebitCreditIndicator");
                            }
                        }
                        else
                        {
                            if ((this.DebitCreditIndicator != null) && (!Validation.IsAlphaNumeric(this.DebitCreditIndicator, 0, 1)))
                            {
                                reval.Add(nodeName + ".DebitCreditIndicator");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class RecurringType
        {

            public ScheduleType Schedule;

            public int Interval = 0;

            public int DayOfMonth;

            public string StartDate;

            public double Amount = 0;

            public int TimesToProcess = -2;

            public NonBusinessDayType NonBusinessDay;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Interval":
                        if (required)
                        {
                            if (!(this.Interval > 0))
                            {
                                reval.Add(nodeName + ".Interval");
                            }
                        }
                        else
                        {
                            if ((this.Interval != 0) && (!(this.Interval > 0)))
                            {
                                reval.Add(nodeName + ".Interval");
                            }
                        }
                        break;

                    case "DayOfMonth":
                        if (required)
                        {
                            if ((this.DayOfMonth < 1) | (this.DayOfMonth > 31))
                            {
                                reval.Add(nodeName + ".DayOfMonth");
                            }
                        }
                        else
                        {
                            if ((this.DayOfMonth != 0) && ((this.DayOfMonth < 1) | (this.DayOfMonth > 31)))
                            {
                                reval.Add(nodeName + ".DayOfMonth");
                            }
                        }
                        break;

                    case "StartDate":
                        if (required)
                        {
                            if (!Validation.IsDate(this.StartDate))
                            {
                                reval.Add(nodeName + ".StartDate");
                            }
                        }
                        else
                        {
                            if ((this.StartDate != null) && (!Validation.IsDate(this.StartDate)))
                            {
                                reval.Add(nodeName + ".StartDate");
                            }
                        }
                        break;

                    case "Amount":
                        if (required)
                        {
                            if (!(this.Amount > 0))
                            {
                                reval.Add(nodeName + ".Amount");
                            }
                        }
                        else
                        {
                            if ((this.Amount != 0) && (!(this.Amount > 0)))
                            {
                                reval.Add(nodeName + ".Amount");
                            }
                        }
                        break;

                    case "TimesToProcess":
                        if (required)
                        {
                            if (this.TimesToProcess < -1)
                            {
                                reval.Add(nodeName + ".TimesToProcess");
                            }
                        }
                        else
                        {
                            if ((this.TimesToProcess != -2) && (this.TimesToProcess < -1))
                            {
                                reval.Add(nodeName + ".TimesToProcess");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }

            public enum ScheduleType
            {

                MONTHLY,

                DAILY
            }

            public enum NonBusinessDayType
            {

                THATDAY,

                BEFORE,

                AFTER
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class VaultStorageType
        {

            public string GUID;

            public VaultServiceType Service;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "GUID":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.GUID, 1, 50))
                            {
                                reval.Add(nodeName + ".GUID");
                            }
                        }
                        else
                        {
                            if ((this.GUID != null) && (!Validation.IsAlphaNumeric(this.GUID, 0, 50)))
                            {
                                reval.Add(nodeName + ".GUID");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }

            public enum VaultServiceType
            {

                CREATE,

                UPDATE,

                RETRIEVE,

                DELETE,

                Show,

                Add,

                Edit,

                StoredCard,

                REPORTING
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class PostbackType
        {

            public string HttpsUrl;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "HttpsUrl":
                        if (required)
                        {
                            if (!Validation.IsSslUrl(this.HttpsUrl, 1, 1024))
                            {
                                reval.Add(nodeName + ".HttpsUrl");
                            }
                        }
                        else
                        {
                            if ((this.HttpsUrl != null) && (!Validation.IsSslUrl(this.HttpsUrl, 0, 1024)))
                            {
                                reval.Add(nodeName + ".HttpsUrl");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class BatchType
        {

            public MerchantType Merchant = new MerchantType();

            public double Net = 0;

            public int Count = 0;

            public BatchPaymentType BatchPayment;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Merchant":
                        if ((required) && (this.Merchant == null))
                        {
                            reval.Add(nodeName + ".Merchant");
                        }
                        break;


                    case "Count":
                        if (required)
                        {
                            if (this.Count < -1)
                            {
                                reval.Add(nodeName + ".Count");
                            }
                        }
                        else
                        {
                            if ((this.Count != 0) && (this.Count < -1))
                            {
                                reval.Add(nodeName + ".Count");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }

            public enum BatchPaymentType
            {

                CREDITCARD,

                PURCHASECARD,

                VIRTUALCHECK,

                Credit
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class ReceiptQueryType
        {
            public MerchantType Merchant = new MerchantType();

            public string TransactionReference;

            public string ShowReceipt;

        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class TransactionStatusQueryType
        {

            public MerchantType Merchant = new MerchantType();

            public string TransactionID;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Merchant":
                        if ((required) && (this.Merchant == null))
                        {
                            reval.Add(nodeName + ".Merchant");
                        }
                        break;

                    case "TransactionID":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.TransactionID, 1, 50))
                            {
                                reval.Add(nodeName + ".TransactionID");
                            }
                        }
                        else
                        {
                            if ((this.TransactionID != null) && (!Validation.IsAlphaNumeric(this.TransactionID, 0, 50)))
                            {
                                reval.Add(nodeName + ".TransactionID");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class RecurringStatusQueryType
        {

            public MerchantType Merchant = new MerchantType();

            public string RecurringID;

            public string StartDate;

            public string EndDate;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Merchant":
                        if ((required) && (this.Merchant == null))
                        {
                            reval.Add(nodeName + ".Merchant");
                        }
                        break;

                    case "RecurringID":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.RecurringID, 1, 50))
                            {
                                reval.Add(nodeName + ".RecurringID");
                            }
                        }
                        else
                        {
                            if ((this.RecurringID != null) && (!Validation.IsAlphaNumeric(this.RecurringID, 0, 50)))
                            {
                                reval.Add(nodeName + ".RecurringID");
                            }
                        }
                        break;

                    case "StartDate":
                        if (required)
                        {
                            if (!Validation.IsDate(this.StartDate))
                            {
                                reval.Add(nodeName + ".StartDate");
                            }
                        }
                        else
                        {
                            if ((this.StartDate != null) && (!Validation.IsDate(this.StartDate)))
                            {
                                reval.Add(nodeName + ".StartDate");
                            }
                        }
                        break;

                    case "EndDate":
                        if (required)
                        {
                            if (!Validation.IsDate(this.EndDate))
                            {
                                reval.Add(nodeName + ".EndDate");
                            }
                        }
                        else
                        {
                            if ((this.EndDate != null) && (!Validation.IsDate(this.EndDate)))
                            {
                                reval.Add(nodeName + ".EndDate");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class ClientType
        {

            public string Key;

            public string ID;
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class PaymentType
        {

            public ClientType Client;

            public MerchantType Merchant = new MerchantType();

            public TransactionBaseType TransactionBase = new TransactionBaseType();

            public PersonType Customer;

            public PersonType ShippingRecipient;

            public Level2Type Level2;

            public Level3Type Level3;

            public RecurringType Recurring;

            public VaultStorageType VaultStorage;

            public PostbackType Postback;

            public HealthcareType Healthcare;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Merchant":
                        if ((required) && (this.Merchant == null))
                        {
                            reval.Add(nodeName + ".Merchant");
                        }
                        break;

                    case "TransactionBase":
                        if ((required) && (this.TransactionBase == null))
                        {
                            reval.Add(nodeName + ".TransactionBase");
                        }
                        break;

                    case "Customer":
                        if ((required) && (this.Customer == null))
                        {
                            reval.Add(nodeName + ".Customer");
                        }
                        break;

                    case "ShippingRecipient":
                        if ((required) && (this.ShippingRecipient == null))
                        {
                            reval.Add(nodeName + ".ShippingRecipient");
                        }
                        break;

                    case "Level2":
                        if ((required) && (this.Level2 == null))
                        {
                            reval.Add(nodeName + ".Level2");
                        }
                        break;

                    case "Level3":
                        if ((required) && (this.Level3 == null))
                        {
                            reval.Add(nodeName + ".Level3");
                        }
                        break;

                    case "Recurring":
                        if ((required) && (this.Recurring == null))
                        {
                            reval.Add(nodeName + ".Recurring");
                        }
                        break;

                    case "VaultStorage":
                        if ((required) && (this.VaultStorage == null))
                        {
                            reval.Add(nodeName + ".VaultStorage");
                        }
                        break;

                    case "Postback":
                        if ((required) && (this.Postback == null))
                        {
                            reval.Add(nodeName + ".Postback");
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class DateRangeType
        {

            public string StartDate;

            public string EndDate;
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class VaultOperationType
        {

            public string VaultID;

            public MerchantType Merchant = new MerchantType();

            public VaultStorageType VaultStorage;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Merchant":
                        if ((required) && (this.Merchant == null))
                        {
                            reval.Add(nodeName + ".Merchant");
                        }
                        break;

                    case "VaultStorage":
                        if ((required) && (this.VaultStorage == null))
                        {
                            reval.Add(nodeName + ".VaultStorage");
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class VaultStatusQueryType
        {

            public MerchantType Merchant = new MerchantType();

            public string VaultID;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Merchant":
                        if ((required) && (this.Merchant == null))
                        {
                            reval.Add(nodeName + ".Merchant");
                        }
                        break;

                    case "VaultID":
                        if (required)
                        {
                            if (!Validation.IsAlphaNumeric(this.VaultID, 1, 50))
                            {
                                reval.Add(nodeName + ".VaultID");
                            }
                        }
                        else
                        {
                            if ((this.VaultID != null) && (!Validation.IsAlphaNumeric(this.VaultID, 0, 50)))
                            {
                                reval.Add(nodeName + ".VaultID");
                            }
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class VaultAccountType
        {

            public CompanyType Company;

            public PersonType Contact;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Company":
                        if ((required) && (this.Company == null))
                        {
                            reval.Add(nodeName + ".Company");
                        }
                        break;

                    case "Contact":
                        if ((required) && (this.Contact == null))
                        {
                            reval.Add(nodeName + ".Contact");
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }


        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class AccountQueryType
        {

            public MerchantType Merchant;

            public bool IsValid(string nodeName, string fieldname, bool required, ref string fieldList)
            {
                List<string> reval = new List<string>();

                switch (fieldname)
                {
                    case "Merchant":
                        if ((required) && (this.Merchant == null))
                        {
                            reval.Add(nodeName + ".Merchant");
                        }
                        break;
                }

                if ((fieldList.Length > 0) && (reval.Count > 0))
                {
                    fieldList = fieldList + "," + string.Join(",", reval.ToArray());
                }
                else if (reval.Count > 0)
                {
                    fieldList = string.Join(",", reval.ToArray());
                }

                return (reval.Count == 0);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UIType
        {

            public SinglePaymentUIType SinglePayment = new SinglePaymentUIType();

            public VaultOperationUIType VaultOperation = new VaultOperationUIType();

            public UIStyleType UIStyle;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UIAddressType
        {

            public UIFieldType AddressLine1 = new UIFieldType();

            public UIFieldType AddressLine2 = new UIFieldType();

            public UIFieldType City = new UIFieldType();

            public UIFieldType State = new UIFieldType();

            public UIFieldType ZipCode = new UIFieldType();

            public UIFieldType Country = new UIFieldType();

            public UIFieldType EmailAddress = new UIFieldType();

            public UIFieldType Telephone = new UIFieldType();

            public UIFieldType Fax = new UIFieldType();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UIPersonType
        {

            public UINameType Name = new UINameType();

            public UIAddressType Address = new UIAddressType();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UINameType
        {

            public UIFieldType FirstName = new UIFieldType();

            public UIFieldType MI = new UIFieldType();

            public UIFieldType LastName = new UIFieldType();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UITransactionBaseType
        {

            public UIFieldType Reference1 = new UIFieldType();

            public UIFieldType Amount = new UIFieldType();

            public UIFieldType TaxAmount = new UIFieldType();

            public UIFieldType ShippingAmount = new UIFieldType();

            public UIFieldType AuthCode = new UIFieldType();

            public UIFieldType CustomerNumber = new UIFieldType();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class SinglePaymentUIType
        {

            public UITransactionBaseType TransactionBase = new UITransactionBaseType();

            public UIPersonType Customer = new UIPersonType();

            public bool PostAuthorizationAnalysis = true;

            public bool CVVPrompt = false;

            public bool CanEditAccount = true;

            public bool CanEnterAccount = true;

            public bool CanUseExternalDevice = true;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class VaultOperationUIType
        {

            public UIFieldType AccountNumber = new UIFieldType();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UIFieldType
        {

            public bool Enabled = true;

            public bool Visible = true;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UIStyleType
        {

            public UIElementStyleType Wizard;

            public UIElementStyleType WizardTitle;

            public UIElementStyleType WizardStepLeft;

            public UIElementStyleType WizardStepRight;

            public UIWizardSupportStyle WizardSupport;

            public UIElementStyleType Buttons;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UIFontStyleType
        {

            public string Family;

            public string Color;

            public int Size;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UIBorderStyleType
        {

            public int BorderTop;

            public int BorderBottom;

            public int BorderLeft;

            public int BorderRight;

            public string BorderColor;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UIElementStyleType
        {

            public UIBorderStyleType BorderStyle;

            public string BackgroundColor;

            public UIFontStyleType LabelStyle;

            public UIFontStyleType FieldStyle;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class UIWizardSupportStyle : UIElementStyleType
        {

            public bool Visible = true;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class HealthcareType
        {

            public double HealthcareAmount;

            public double ClinicAmount;

            public double DentalAmount;

            public double VisionAmount;

            public double PerscriptionAmount;

            public string IIASVerification;

            public HealthcareItemType[] HealthcareItems;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class HealthcareItemType
        {

            public int Quantity;

            public string Description;

            public double Price;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class HeathcareSignatureType
        {

            public MerchantType Merchant;

            public string VANReference;

            [System.Xml.Serialization.XmlArrayItemAttribute("SignatureAttribute", IsNullable=false)]
            public SignatureAttributeType[] SignatureAttributes;

            public string ItemsDisplayText;

            [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
            public string[] Items;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class SignatureAttributeType
        {

            public string Name;

            public string DisplayText;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class TerminalItemListDisplayType
        {

            public TerminalDisplayItemType[] TerminalDisplayItems;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class TerminalDisplayItemType
        {

            public int Quantity;

            public string Description;

            public double Price;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.paymentgateway.example/spsxml")]
        public class TerminalDebitConfigurationType
        {

            public bool AllowDebit = true;

            public int[] CashbackAmounts;
        }
        #endregion

        public ApplicationType Application = new ApplicationType();

        [System.Xml.Serialization.XmlArrayItemAttribute("Payment", IsNullable=false)]
        public PaymentType[] Payments;

        public BatchType Batch;

        [System.Xml.Serialization.XmlArrayItemAttribute("TransactionStatus", IsNullable=false)]
        public TransactionStatusQueryType[] TransactionStatusQueries;

        [System.Xml.Serialization.XmlArrayItemAttribute("RecurringStatus", IsNullable=false)]
        public RecurringStatusQueryType[] RecurringStatusQueries;

        public VaultStatusQueryType VaultStatusQuery;

        public VaultOperationType VaultOperation;

        public VaultAccountType VaultAccount;

        public UIType UI = new UIType();

        public AccountQueryType AccountQuery;

        public PostbackType Postback;

        public bool IsSplitPayment = false;

        public HeathcareSignatureType HealthcareSignature;

        public TerminalItemListDisplayType TerminalItemListDisplay;

        public TerminalDebitConfigurationType TerminalDebitConfiguration = new TerminalDebitConfigurationType();

        public ReceiptQueryType EMVReceiptQuery;

        public static Request_v1 FromXml(string xml)
        {
            XmlSerializer xs = new XmlSerializer(typeof(Request_v1));
            StringReader sr = new StringReader(xml);
            Request_v1 retVal = (Request_v1)xs.Deserialize(sr);
            sr.Close();

            // Load the DOM and see if the User specifically defined the values that are being defaulted
            // in case the User needed false to come through, make sure we double check the XML before
            // we assume its a default

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
            ns.AddNamespace("r", xmlDoc.DocumentElement.NamespaceURI);
            if (xmlDoc.SelectNodes("r:Request_v1/r:UI/r:SinglePayment/r:Customer/r:Address/r:AddressLine2/r:Visible", ns).Count == 0)
            {
                retVal.UI.SinglePayment.Customer.Address.AddressLine2.Visible = false;
            }

            return retVal;
        }

        public string ToXml()
        {
            XmlSerializer xs = new XmlSerializer(typeof(Request_v1));
            StringWriter sw = new StringWriter();
            xs.Serialize(sw, this);
            sw.Close();
            return sw.ToString();
        }

        public static int GetVersion(string xml)
        {
            int retVal = -1;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                if (!doc.DocumentElement.Name.StartsWith("Request_v"))
                {
                    return retVal;
                }
                retVal = Conversions.ToInteger(doc.DocumentElement.Name.Substring(9));
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                retVal = -1;
                ProjectData.ClearProjectError();
            }
            return retVal;
        }

        public bool IsValid(ref string fieldList)
        {
            int i;
            List<string> reval = new List<string>();

            fieldList = "";

            if (this.Application == null)
            {
                reval.Add("Request_v1.Application");
            }
            else
            {
                this.Application.IsValid("Request_v1.Application", "ApplicationID", true, ref fieldList);
                this.Application.IsValid("Request_v1.Application", "LanguageID", false, ref fieldList);
                this.Application.IsValid("Request_v1.Application", "ClientID", true, ref fieldList);
                this.Application.IsValid("Request_v1.Application", "ClientKey", true, ref fieldList);
            }

            if ((this.Payments != null) & (this.VaultOperation != null))
            {
                // only one operation can be supported per request
                reval.Add("Request_v1.Payments");
                reval.Add("Request_v1.VaultOperation");
            }
            else
            {
                if (this.Payments != null)
                {
                    for (i = 0; i <= this.Payments.Length - 1; i += 1)
                    {
                        this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "TransactionBase", true, ref fieldList);
                        if (this.Payments[i].TransactionBase != null)
                        {
                            this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "TransactionID", true, ref fieldList);
                            this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "TransactionType", true, ref fieldList);
                            switch (((this.Payments[i].TransactionBase.TransactionType ?? "").PadLeft(2, '0')))
                            {
                                case "01":
                                case "02":
                                    // customer is not required
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Customer", false, ref fieldList);
                                    if (this.Payments[i].Customer != null)
                                    {
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Name", false, ref fieldList);
                                        if (this.Payments[i].Customer.Name != null)
                                        {
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "FirstName", false, ref fieldList);
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "LastName", false, ref fieldList);
                                        }
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Address", false, ref fieldList);
                                        if (this.Payments[i].Customer.Address != null)
                                        {
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "AddressLine1", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "City", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "State", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "ZipCode", false, ref fieldList);
                                        }
                                    }

                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                                    if (this.Payments[i].Merchant != null)
                                    {
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                                    }

                                    // vault storage
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "VaultStorage", true, ref fieldList);
                                    if (this.Payments[i].VaultStorage != null)
                                    {
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "Service", true, ref fieldList);
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "GUID", true, ref fieldList);
                                    }

                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Amount", true, ref fieldList);

                                    if (this.Payments[i].Level2 != null)
                                    {
                                        this.Payments[i].Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level2", "CustomerNumber", false, ref fieldList);
                                        this.Payments[i].Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level2", "TaxAmount", false, ref fieldList);
                                    }

                                    if (this.Payments[i].Level3 != null)
                                    {
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "Level2", true, ref fieldList);
                                        if (this.Payments[i].Level3.Level2 != null)
                                        {
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "CustomerNumber", false, ref fieldList);
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "TaxAmount", false, ref fieldList);
                                        }

                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationCountryCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationZipCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DiscountAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DutyAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "NationalTax", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "ShippingAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATInvoiceNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATTaxRate", false, ref fieldList);

                                        if (this.Payments[i].Level3.LineItems != null)
                                        {
                                            int lineItem;
                                            for (lineItem = 0; lineItem <= this.Payments[i].Level3.LineItems.Length - 1; lineItem += 1)
                                            {
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "AlternateTaxIdentifier", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "CommodityCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DebitCreditIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Description", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ExtendedItemAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "NetGrossIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ProductCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Quantity", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxRate", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxTypeApplied", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TotalAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitCost", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitOfMeasure", true, ref fieldList);
                                            }
                                        }

                                    }

                                    if (this.Payments[i].Recurring != null)
                                    {
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "Amount", false, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "DayOfMonth", false, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "Interval", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "NonBusinessDay", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "Schedule", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "StartDate", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "TimesToProcess", true, ref fieldList);
                                    }

                                    // Postback
                                    if (this.Payments[i].Postback != null)
                                    {
                                        this.Payments[i].Postback.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Postback", "HttpsUrl", true, ref fieldList);
                                    }

                                    if (this.Payments[i].ShippingRecipient != null)
                                    {
                                        this.Payments[i].ShippingRecipient.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient", "Name", false, ref fieldList);
                                        if (this.Payments[i].ShippingRecipient.Name != null)
                                        {
                                            this.Payments[i].ShippingRecipient.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Name", "FirstName", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Name", "LastName", false, ref fieldList);
                                        }

                                        this.Payments[i].ShippingRecipient.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient", "Address", false, ref fieldList);
                                        if (this.Payments[i].ShippingRecipient.Address != null)
                                        {
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "AddressLine1", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "City", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "State", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "ZipCode", false, ref fieldList);
                                        }
                                    }

                                    break;

                                case "11":
                                case "12":
                                case "17":
                                    // customer is not required
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Customer", false, ref fieldList);
                                    if (this.Payments[i].Customer != null)
                                    {
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Name", false, ref fieldList);
                                        if (this.Payments[i].Customer.Name != null)
                                        {
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "FirstName", false, ref fieldList);
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "LastName", false, ref fieldList);
                                        }
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Address", false, ref fieldList);
                                        if (this.Payments[i].Customer.Address != null)
                                        {
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "AddressLine1", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "City", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "State", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "ZipCode", false, ref fieldList);
                                        }
                                    }

                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                                    if (this.Payments[i].Merchant != null)
                                    {
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                                    }

                                    // vault storage
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "VaultStorage", false, ref fieldList);
                                    if (this.Payments[i].VaultStorage != null)
                                    {
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "Service", false, ref fieldList);
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "GUID", false, ref fieldList);
                                    }

                                    if (this.Payments[i].Level2 != null)
                                    {
                                        this.Payments[i].Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level2", "CustomerNumber", false, ref fieldList);
                                        this.Payments[i].Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level2", "TaxAmount", false, ref fieldList);
                                    }

                                    if (this.Payments[i].Level3 != null)
                                    {
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "Level2", true, ref fieldList);
                                        if (this.Payments[i].Level3.Level2 != null)
                                        {
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "CustomerNumber", false, ref fieldList);
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "TaxAmount", false, ref fieldList);
                                        }

                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationCountryCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationZipCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DiscountAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DutyAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "NationalTax", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "ShippingAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATInvoiceNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATTaxRate", false, ref fieldList);

                                        if (this.Payments[i].Level3.LineItems != null)
                                        {
                                            int lineItem;
                                            for (lineItem = 0; lineItem <= this.Payments[i].Level3.LineItems.Length - 1; lineItem += 1)
                                            {
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "AlternateTaxIdentifier", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "CommodityCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DebitCreditIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Description", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ExtendedItemAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "NetGrossIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ProductCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Quantity", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxRate", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxTypeApplied", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TotalAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitCost", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitOfMeasure", true, ref fieldList);
                                            }
                                        }
                                    }

                                    if (this.Payments[i].Recurring != null)
                                    {
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "Amount", false, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "DayOfMonth", false, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "Interval", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "NonBusinessDay", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "Schedule", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "StartDate", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "TimesToProcess", true, ref fieldList);
                                    }

                                    // Postback
                                    if (this.Payments[i].Postback != null)
                                    {
                                        this.Payments[i].Postback.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Postback", "HttpsUrl", true, ref fieldList);
                                    }

                                    if (this.Payments[i].ShippingRecipient != null)
                                    {
                                        this.Payments[i].ShippingRecipient.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient", "Name", false, ref fieldList);
                                        if (this.Payments[i].ShippingRecipient.Name != null)
                                        {
                                            this.Payments[i].ShippingRecipient.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Name", "FirstName", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Name", "LastName", false, ref fieldList);
                                        }

                                        this.Payments[i].ShippingRecipient.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient", "Address", false, ref fieldList);
                                        if (this.Payments[i].ShippingRecipient.Address != null)
                                        {
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "AddressLine1", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "City", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "State", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "ZipCode", false, ref fieldList);
                                        }
                                    }

                                    break;

                                case "15":
                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].TransactionBase", "AuthCode", false, ref fieldList);

                                    // customer is not required
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Customer", false, ref fieldList);
                                    if (this.Payments[i].Customer != null)
                                    {
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Name", false, ref fieldList);
                                        if (this.Payments[i].Customer.Name != null)
                                        {
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "FirstName", false, ref fieldList);
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "LastName", false, ref fieldList);
                                        }
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Address", false, ref fieldList);
                                        if (this.Payments[i].Customer.Address != null)
                                        {
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "AddressLine1", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "City", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "State", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "ZipCode", false, ref fieldList);
                                        }
                                    }

                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                                    if (this.Payments[i].Merchant != null)
                                    {
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                                    }

                                    // vault storage
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "VaultStorage", false, ref fieldList);
                                    if (this.Payments[i].VaultStorage != null)
                                    {
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "Service", false, ref fieldList);
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "GUID", false, ref fieldList);
                                    }

                                    if (this.Payments[i].Level2 != null)
                                    {
                                        this.Payments[i].Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level2", "CustomerNumber", false, ref fieldList);
                                        this.Payments[i].Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level2", "TaxAmount", false, ref fieldList);
                                    }

                                    if (this.Payments[i].Level3 != null)
                                    {
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "Level2", true, ref fieldList);
                                        if (this.Payments[i].Level3.Level2 != null)
                                        {
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "CustomerNumber", false, ref fieldList);
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "TaxAmount", false, ref fieldList);
                                        }

                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationCountryCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationZipCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DiscountAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DutyAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "NationalTax", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "ShippingAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATInvoiceNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATTaxRate", false, ref fieldList);

                                        if (this.Payments[i].Level3.LineItems != null)
                                        {
                                            int lineItem;
                                            for (lineItem = 0; lineItem <= this.Payments[i].Level3.LineItems.Length - 1; lineItem += 1)
                                            {
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "AlternateTaxIdentifier", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "CommodityCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DebitCreditIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Description", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ExtendedItemAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "NetGrossIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ProductCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Quantity", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxRate", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxTypeApplied", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TotalAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitCost", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitOfMeasure", true, ref fieldList);
                                            }
                                        }
                                    }

                                    if (this.Payments[i].Recurring != null)
                                    {
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "Amount", false, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "DayOfMonth", false, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "Interval", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "NonBusinessDay", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "Schedule", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "StartDate", true, ref fieldList);
                                        this.Payments[i].Recurring.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Recurring", "TimesToProcess", true, ref fieldList);
                                    }

                                    // Postback
                                    if (this.Payments[i].Postback != null)
                                    {
                                        this.Payments[i].Postback.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Postback", "HttpsUrl", true, ref fieldList);
                                    }

                                    if (this.Payments[i].ShippingRecipient != null)
                                    {
                                        this.Payments[i].ShippingRecipient.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient", "Name", false, ref fieldList);
                                        if (this.Payments[i].ShippingRecipient.Name != null)
                                        {
                                            this.Payments[i].ShippingRecipient.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Name", "FirstName", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Name", "LastName", false, ref fieldList);
                                        }

                                        this.Payments[i].ShippingRecipient.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient", "Address", false, ref fieldList);
                                        if (this.Payments[i].ShippingRecipient.Address != null)
                                        {
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "AddressLine1", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "City", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "State", false, ref fieldList);
                                            this.Payments[i].ShippingRecipient.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].ShippingRecipient.Address", "ZipCode", false, ref fieldList);
                                        }
                                    }

                                    break;

                                case "03":
                                case "06":
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                                    if (this.Payments[i].Merchant != null)
                                    {
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                                    }

                                    if (this.Payments[i].Postback != null)
                                    {
                                        this.Payments[i].Postback.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Postback", "HttpsUrl", true, ref fieldList);
                                    }

                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "VANReference", true, ref fieldList);
                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Amount", true, ref fieldList);

                                    if (this.Payments[i].Level3 != null)
                                    {
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "Level2", true, ref fieldList);
                                        if (this.Payments[i].Level3.Level2 != null)
                                        {
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "CustomerNumber", false, ref fieldList);
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "TaxAmount", false, ref fieldList);
                                        }

                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationCountryCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationZipCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DiscountAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DutyAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "NationalTax", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "ShippingAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATInvoiceNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATTaxRate", false, ref fieldList);

                                        if (this.Payments[i].Level3.LineItems != null)
                                        {
                                            int lineItem;
                                            for (lineItem = 0; lineItem <= this.Payments[i].Level3.LineItems.Length - 1; lineItem += 1)
                                            {
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "AlternateTaxIdentifier", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "CommodityCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DebitCreditIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Description", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ExtendedItemAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "NetGrossIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ProductCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Quantity", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxRate", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxTypeApplied", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TotalAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitCost", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitOfMeasure", true, ref fieldList);
                                            }
                                        }

                                    }

                                    // no Vault allowed
                                    if (this.Payments[i].VaultStorage != null)
                                    {
                                        this.Payments[i].VaultStorage = null;
                                    }

                                    break;

                                case "04":
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                                    if (this.Payments[i].Merchant != null)
                                    {
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                                    }

                                    if (this.Payments[i].Postback != null)
                                    {
                                        this.Payments[i].Postback.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Postback", "HttpsUrl", true, ref fieldList);
                                    }

                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "VANReference", true, ref fieldList);
                                    break;

                                case "13":
                                case "16":
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                                    if (this.Payments[i].Merchant != null)
                                    {
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                                    }

                                    if (this.Payments[i].Postback != null)
                                    {
                                        this.Payments[i].Postback.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Postback", "HttpsUrl", true, ref fieldList);
                                    }

                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "VANReference", true, ref fieldList);
                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Amount", false, ref fieldList);

                                    if (this.Payments[i].Level3 != null)
                                    {
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "Level2", true, ref fieldList);
                                        if (this.Payments[i].Level3.Level2 != null)
                                        {
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "CustomerNumber", false, ref fieldList);
                                            this.Payments[i].Level3.Level2.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.Level2", "TaxAmount", false, ref fieldList);
                                        }

                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationCountryCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DestinationZipCode", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DiscountAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "DutyAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "NationalTax", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "ShippingAmount", false, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATInvoiceNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATNumber", true, ref fieldList);
                                        this.Payments[i].Level3.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3", "VATTaxRate", false, ref fieldList);

                                        if (this.Payments[i].Level3.LineItems != null)
                                        {
                                            int lineItem;
                                            for (lineItem = 0; lineItem <= this.Payments[i].Level3.LineItems.Length - 1; lineItem += 1)
                                            {
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "AlternateTaxIdentifier", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "CommodityCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DebitCreditIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Description", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "DiscountIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ExtendedItemAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "NetGrossIndicator", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "ProductCode", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "Quantity", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxRate", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TaxTypeApplied", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "TotalAmount", false, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitCost", true, ref fieldList);
                                                this.Payments[i].Level3.LineItems[lineItem].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Level3.LineItems[" + Conversions.ToString(lineItem) + "]", "UnitOfMeasure", true, ref fieldList);
                                            }
                                        }

                                    }

                                    // no Vault allowed
                                    if (this.Payments[i].VaultStorage != null)
                                    {
                                        this.Payments[i].VaultStorage = null;
                                    }

                                    break;

                                case "05":
                                    // required Authorization code

                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].TransactionBase", "AuthCode", true, ref fieldList);

                                    // customer is not required
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Customer", false, ref fieldList);
                                    if (this.Payments[i].Customer != null)
                                    {
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Name", false, ref fieldList);
                                        if (this.Payments[i].Customer.Name != null)
                                        {
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "FirstName", false, ref fieldList);
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "LastName", false, ref fieldList);
                                        }
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Address", false, ref fieldList);
                                        if (this.Payments[i].Customer.Address != null)
                                        {
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "AddressLine1", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "City", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "State", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "ZipCode", false, ref fieldList);
                                        }
                                    }

                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Amount", true, ref fieldList);

                                    // Merchant
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                                    if (this.Payments[i].Merchant != null)
                                    {
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                                    }

                                    // vault storage
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "VaultStorage", false, ref fieldList);
                                    if (this.Payments[i].VaultStorage != null)
                                    {
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "Service", true, ref fieldList);
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "GUID", true, ref fieldList);
                                    }

                                    break;

                                case "07":
                                    // Customer
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Customer", false, ref fieldList);
                                    if (this.Payments[i].Customer != null)
                                    {
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Name", false, ref fieldList);
                                        if (this.Payments[i].Customer.Name != null)
                                        {
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "FirstName", false, ref fieldList);
                                            this.Payments[i].Customer.Name.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Name", "LastName", false, ref fieldList);
                                        }
                                        this.Payments[i].Customer.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer", "Address", false, ref fieldList);
                                        if (this.Payments[i].Customer.Address != null)
                                        {
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "AddressLine1", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "City", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "State", false, ref fieldList);
                                            this.Payments[i].Customer.Address.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Customer.Address", "ZipCode", false, ref fieldList);
                                        }
                                    }

                                    // Amount
                                    this.Payments[i].TransactionBase.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Amount", true, ref fieldList);

                                    // Merchant
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                                    if (this.Payments[i].Merchant != null)
                                    {
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                                        this.Payments[i].Merchant.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                                    }

                                    // Vault
                                    this.Payments[i].IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "]", "VaultStorage", false, ref fieldList);
                                    if (this.Payments[i].VaultStorage != null)
                                    {
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "Service", true, ref fieldList);
                                        this.Payments[i].VaultStorage.IsValid("Request_v1.Payments[" + Conversions.ToString(i) + "].VaultStorage", "GUID", true, ref fieldList);
                                    }

                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }

                if (this.Batch != null)
                {
                    this.Batch.IsValid("Request_v1.Batch", "Merchant", true, ref fieldList);
                    if (this.Batch.Merchant != null)
                    {
                        this.Batch.Merchant.IsValid("Request_v1.Batch.Merchant", "MerchantID", true, ref fieldList);
                        this.Batch.Merchant.IsValid("Request_v1.Batch.Merchant", "MerchantKey", true, ref fieldList);
                    }
                    this.Batch.IsValid("Request_v1.Batch", "Count", false, ref fieldList);
                    this.Batch.IsValid("Request_v1.Batch", "Net", false, ref fieldList);
                }

                if (this.RecurringStatusQueries != null)
                {
                    for (i = 0; i <= this.RecurringStatusQueries.Length - 1; i += 1)
                    {
                        this.RecurringStatusQueries[i].IsValid("Request_v1.RecurringStatusQueries[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                        if (this.RecurringStatusQueries[i].Merchant != null)
                        {
                            this.RecurringStatusQueries[i].Merchant.IsValid("Request_v1.RecurringStatusQueries[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                            this.RecurringStatusQueries[i].Merchant.IsValid("Request_v1.RecurringStatusQueries[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                        }
                        this.RecurringStatusQueries[i].IsValid("Request_v1.RecurringStatusQueries[" + Conversions.ToString(i) + "]", "EndDate", true, ref fieldList);
                        this.RecurringStatusQueries[i].IsValid("Request_v1.RecurringStatusQueries[" + Conversions.ToString(i) + "]", "StartDate", true, ref fieldList);
                        this.RecurringStatusQueries[i].IsValid("Request_v1.RecurringStatusQueries[" + Conversions.ToString(i) + "]", "RecurringID", true, ref fieldList);
                    }
                }

                if (this.TransactionStatusQueries != null)
                {
                    for (i = 0; i <= this.TransactionStatusQueries.Length - 1; i += 1)
                    {
                        this.TransactionStatusQueries[i].IsValid("Request_v1.TransactionStatusQueries[" + Conversions.ToString(i) + "]", "Merchant", true, ref fieldList);
                        if (this.TransactionStatusQueries[i].Merchant != null)
                        {
                            this.TransactionStatusQueries[i].Merchant.IsValid("Request_v1.TransactionStatusQueries[" + Conversions.ToString(i) + "].Merchant", "MerchantID", true, ref fieldList);
                            this.TransactionStatusQueries[i].Merchant.IsValid("Request_v1.TransactionStatusQueries[" + Conversions.ToString(i) + "].Merchant", "MerchantKey", true, ref fieldList);
                        }
                        this.TransactionStatusQueries[i].IsValid("Request_v1.TransactionStatusQueries[" + Conversions.ToString(i) + "]", "TransactionID", true, ref fieldList);
                    }
                }

                if (this.VaultStatusQuery != null)
                {
                    this.VaultStatusQuery.IsValid("Request_v1.VaultStatusQuery", "Merchant", true, ref fieldList);
                    if (this.VaultStatusQuery.Merchant != null)
                    {
                        this.VaultStatusQuery.Merchant.IsValid("Request_v1.VaultStatusQuery.Merchant", "MerchantID", true, ref fieldList);
                        this.VaultStatusQuery.Merchant.IsValid("Request_v1.VaultStatusQuery.Merchant", "MerchantKey", true, ref fieldList);
                    }
                    this.VaultStatusQuery.IsValid("Request_v1.VaultStatusQuery", "VaultID", true, ref fieldList);
                }

                if (this.VaultOperation != null)
                {
                    this.VaultOperation.IsValid("Request_v1.VaultOperation", "Merchant", true, ref fieldList);
                    if (this.VaultOperation.Merchant != null)
                    {
                        this.VaultOperation.Merchant.IsValid("Request_v1.VaultOperation.Merchant", "MerchantID", true, ref fieldList);
                        this.VaultOperation.Merchant.IsValid("Request_v1.VaultOperation.Merchant", "MerchantKey", true, ref fieldList);
                    }
                    this.VaultOperation.IsValid("Request_v1.VaultOperation", "VaultStorage", true, ref fieldList);
                    if ((this.VaultOperation.VaultStorage != null) && (this.VaultOperation.VaultStorage.Service == Request_v1.VaultStorageType.VaultServiceType.UPDATE | this.VaultOperation.VaultStorage.Service == Request_v1.VaultStorageType.VaultServiceType.RETRIEVE | this.VaultOperation.VaultStorage.Service == Request_v1.VaultStorageType.VaultServiceType.DELETE))
                    {
                        this.VaultOperation.VaultStorage.IsValid("Request_v1.VaultOperation.VaultStorage", "GUID", true, ref fieldList);
                    }
                }

                if (this.VaultAccount != null)
                {
                    this.VaultAccount.IsValid("Request_v1.VaultAccount", "Company", true, ref fieldList);
                    this.VaultAccount.IsValid("Request_v1.VaultAccount", "Contact", true, ref fieldList);
                }

                if (this.AccountQuery != null)
                {
                    this.AccountQuery.IsValid("Request_v1.AccountQuery", "Merchant", true, ref fieldList);
                }
            }

            if ((fieldList.Length > 0) && (reval.Count > 0))
            {
                fieldList = fieldList + "," + string.Join(",", reval.ToArray());
            }
            else if (reval.Count > 0)
            {
                fieldList = string.Join(",", reval.ToArray());
            }

            return (fieldList.Length == 0);
        }
    }
}
