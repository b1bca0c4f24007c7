namespace InstallSEDUpdateWnd {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class UpdateMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UpdateMessages() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("InstallSEDUpdateWnd.UpdateMessages", typeof(UpdateMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string BoostrapperFinished {
            get {
                return ResourceManager.GetString("BoostrapperFinished", resourceCulture);
            }
        }
        
        internal static string BootstrapperStarted {
            get {
                return ResourceManager.GetString("BootstrapperStarted", resourceCulture);
            }
        }
        
        internal static string Downloading {
            get {
                return ResourceManager.GetString("Downloading", resourceCulture);
            }
        }
        
        internal static string ErrorMessage {
            get {
                return ResourceManager.GetString("ErrorMessage", resourceCulture);
            }
        }
        
        internal static string Finalizing {
            get {
                return ResourceManager.GetString("Finalizing", resourceCulture);
            }
        }
        
        internal static string InstallerIsRunning {
            get {
                return ResourceManager.GetString("InstallerIsRunning", resourceCulture);
            }
        }
        
        internal static string IsSEDRunning1 {
            get {
                return ResourceManager.GetString("IsSEDRunning1", resourceCulture);
            }
        }
        
        internal static string IsSEDRunning2 {
            get {
                return ResourceManager.GetString("IsSEDRunning2", resourceCulture);
            }
        }
        
        internal static string PerformUpgrade {
            get {
                return ResourceManager.GetString("PerformUpgrade", resourceCulture);
            }
        }
        
        internal static string SEDHasNeverClosed {
            get {
                return ResourceManager.GetString("SEDHasNeverClosed", resourceCulture);
            }
        }
        
        internal static string SEDInstalled {
            get {
                return ResourceManager.GetString("SEDInstalled", resourceCulture);
            }
        }
        
        internal static string SEDInstalling {
            get {
                return ResourceManager.GetString("SEDInstalling", resourceCulture);
            }
        }
        
        internal static string SEDIsClosed {
            get {
                return ResourceManager.GetString("SEDIsClosed", resourceCulture);
            }
        }
        
        internal static string SEDStillRunning {
            get {
                return ResourceManager.GetString("SEDStillRunning", resourceCulture);
            }
        }
        
        internal static string SEDWillRestart {
            get {
                return ResourceManager.GetString("SEDWillRestart", resourceCulture);
            }
        }
        
        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        internal static string UpgradeFailed {
            get {
                return ResourceManager.GetString("UpgradeFailed", resourceCulture);
            }
        }
        
        internal static string UpgradeFinished {
            get {
                return ResourceManager.GetString("UpgradeFinished", resourceCulture);
            }
        }
    }
}
