namespace VirtualCheckCtrlCL {
    /// <summary>
    ///   A strongly typed resource class for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TranClasses {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal TranClasses() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("VirtualCheckCtrlCL.TranClasses", typeof(TranClasses).Assembly);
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
        ///   Looks up a localized string similar to ARC - Accounts Receivable Conversion.
        /// </summary>
        internal static string ARC {
            get {
                return ResourceManager.GetString("ARC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CCD - Corporate.
        /// </summary>
        internal static string CCD {
            get {
                return ResourceManager.GetString("CCD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PPD - Personal.
        /// </summary>
        internal static string PPD {
            get {
                return ResourceManager.GetString("PPD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TEL - Telephone.
        /// </summary>
        internal static string TEL {
            get {
                return ResourceManager.GetString("TEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WEB - Internet.
        /// </summary>
        internal static string WEB {
            get {
                return ResourceManager.GetString("WEB", resourceCulture);
            }
        }
    }
}
