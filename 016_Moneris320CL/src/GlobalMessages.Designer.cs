namespace Moneris320CL {
    /// <summary>
    ///   A strongly typed resource class for the PIN pad terminal's messages.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class GlobalMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal GlobalMessages() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Moneris320CL.GlobalMessages", typeof(GlobalMessages).Assembly);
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
        ///   Looks up a localized string similar to PIN pad terminal.
        /// </summary>
        internal static string DeviceName {
            get {
                return ResourceManager.GetString("DeviceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The amount must be greater than zero..
        /// </summary>
        internal static string AmountError {
            get {
                return ResourceManager.GetString("AmountError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference 1 is required for a terminal transaction..
        /// </summary>
        internal static string Reference1Error {
            get {
                return ResourceManager.GetString("Reference1Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please follow the instructions on the terminal..
        /// </summary>
        internal static string TerminalReady {
            get {
                return ResourceManager.GetString("TerminalReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exchanging keys with the host. Please wait..
        /// </summary>
        internal static string TerminalKeyExchange {
            get {
                return ResourceManager.GetString("TerminalKeyExchange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The terminal settings of the merchant account could not be read..
        /// </summary>
        internal static string StoreIdApiTokenError {
            get {
                return ResourceManager.GetString("StoreIdApiTokenError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The terminal could not exchange keys with the host..
        /// </summary>
        internal static string KeyExchangeError {
            get {
                return ResourceManager.GetString("KeyExchangeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This transaction type is not supported by the terminal..
        /// </summary>
        internal static string OperationError {
            get {
                return ResourceManager.GetString("OperationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The terminal did not complete the transaction..
        /// </summary>
        internal static string ReceiptError {
            get {
                return ResourceManager.GetString("ReceiptError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The card details of the transaction could not be read..
        /// </summary>
        internal static string VaultError {
            get {
                return ResourceManager.GetString("VaultError", resourceCulture);
            }
        }
    }
}
