namespace CreditCardCtrlCL {
    /// <summary>
    ///   A strongly typed resource class for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Buttons {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Buttons() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CreditCardCtrlCL.Buttons", typeof(Buttons).Assembly);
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
        ///   Looks up a localized string similar to Swipe Card.
        /// </summary>
        internal static string SwipeCard {
            get {
                return ResourceManager.GetString("SwipeCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Swipe / Insert / Tap Card.
        /// </summary>
        internal static string SwipeInsertTapCard {
            get {
                return ResourceManager.GetString("SwipeInsertTapCard", resourceCulture);
            }
        }
    }
}
