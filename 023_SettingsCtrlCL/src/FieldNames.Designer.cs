namespace SettingsCtrlCL {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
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
                    resourceMan = new global::System.Resources.ResourceManager("SettingsCtrlCL.FieldNames", typeof(FieldNames).Assembly);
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
        ///   Looks up a localized string similar to Allow other programs on this computer to send requests over HTTPS.
        /// </summary>
        internal static string AllowHttp {
            get {
                return ResourceManager.GetString("AllowHttp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow data extensions to publish.
        /// </summary>
        internal static string AllowPublishing {
            get {
                return ResourceManager.GetString("AllowPublishing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gateway accounts.
        /// </summary>
        internal static string GatewayAccounts {
            get {
                return ResourceManager.GetString("GatewayAccounts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gateway ID.
        /// </summary>
        internal static string GatewayID {
            get {
                return ResourceManager.GetString("GatewayID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gateway key.
        /// </summary>
        internal static string GatewayKey {
            get {
                return ResourceManager.GetString("GatewayKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        internal static string HttpPort {
            get {
                return ResourceManager.GetString("HttpPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sign in with your publisher account to use data extensions..
        /// </summary>
        internal static string NotRegistered {
            get {
                return ResourceManager.GetString("NotRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        internal static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registered as publisher {0}..
        /// </summary>
        internal static string RegisteredAs {
            get {
                return ResourceManager.GetString("RegisteredAs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Terminal IP address.
        /// </summary>
        internal static string TerminalAddress {
            get {
                return ResourceManager.GetString("TerminalAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Terminal port.
        /// </summary>
        internal static string TerminalPort {
            get {
                return ResourceManager.GetString("TerminalPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User name.
        /// </summary>
        internal static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }
    }
}
