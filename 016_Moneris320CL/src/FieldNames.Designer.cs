namespace Moneris320CL {
    /// <summary>
    ///   A strongly typed resource class for the labels of the terminal receipt.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class FieldNames {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal FieldNames() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Moneris320CL.FieldNames", typeof(FieldNames).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all resource lookups.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invoice #.
        /// </summary>
        internal static string InvoiceNumber {
            get {
                return ResourceManager.GetString("InvoiceNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference #.
        /// </summary>
        internal static string ReferenceNumber {
            get {
                return ResourceManager.GetString("ReferenceNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auth #.
        /// </summary>
        internal static string AuthenticationNumber {
            get {
                return ResourceManager.GetString("AuthenticationNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ISO code.
        /// </summary>
        internal static string ISOCode {
            get {
                return ResourceManager.GetString("ISOCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message.
        /// </summary>
        internal static string ResponseMessage {
            get {
                return ResourceManager.GetString("ResponseMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Response code.
        /// </summary>
        internal static string ResponseCode {
            get {
                return ResourceManager.GetString("ResponseCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Amount.
        /// </summary>
        internal static string Amount {
            get {
                return ResourceManager.GetString("Amount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tip.
        /// </summary>
        internal static string Tip {
            get {
                return ResourceManager.GetString("Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total.
        /// </summary>
        internal static string Total {
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IMPORTANT - RETAIN THIS COPY FOR YOUR RECORDS.
        /// </summary>
        internal static string ImportantRetain {
            get {
                return ResourceManager.GetString("ImportantRetain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CARDHOLDER COPY.
        /// </summary>
        internal static string CardholderCopy {
            get {
                return ResourceManager.GetString("CardholderCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cardholder signature.
        /// </summary>
        internal static string CardholderSignature {
            get {
                return ResourceManager.GetString("CardholderSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CARDHOLDER WILL PAY CARD ISSUER ABOVE AMOUNT PURSUANT TO CARDHOLDER AGREEMENT.
        /// </summary>
        internal static string CardholderContract {
            get {
                return ResourceManager.GetString("CardholderContract", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MERCHANT COPY.
        /// </summary>
        internal static string MerchantCopy {
            get {
                return ResourceManager.GetString("MerchantCopy", resourceCulture);
            }
        }
    }
}
