namespace SettingsCtrlCL {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TreeViewItems {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal TreeViewItems() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SettingsCtrlCL.TreeViewItems", typeof(TreeViewItems).Assembly);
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
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap button {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("button", resourceCulture)));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check devices.
        /// </summary>
        internal static string CheckDevices {
            get {
                return ResourceManager.GetString("CheckDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Credit card devices.
        /// </summary>
        internal static string CreditCardDevices {
            get {
                return ResourceManager.GetString("CreditCardDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data extensions.
        /// </summary>
        internal static string DataExtensions {
            get {
                return ResourceManager.GetString("DataExtensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EMV devices.
        /// </summary>
        internal static string EMVDevices {
            get {
                return ResourceManager.GetString("EMVDevices", resourceCulture);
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
        ///   Looks up a localized string similar to Get plug-ins.
        /// </summary>
        internal static string GetPlugins {
            get {
                return ResourceManager.GetString("GetPlugins", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware.
        /// </summary>
        internal static string Hardware {
            get {
                return ResourceManager.GetString("Hardware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to My plug-ins.
        /// </summary>
        internal static string PlugIns {
            get {
                return ResourceManager.GetString("PlugIns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Quick transaction.
        /// </summary>
        internal static string QuickTransaction {
            get {
                return ResourceManager.GetString("QuickTransaction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Register.
        /// </summary>
        internal static string Register {
            get {
                return ResourceManager.GetString("Register", resourceCulture);
            }
        }
    }
}
