namespace Libs.UI.Properties {
    /// <summary>
    ///   Provides strongly typed strings for languages
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Libs.UI.Properties.Strings", typeof(Strings).Assembly);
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
        
        internal static string CreatingGame {
            get {
                return ResourceManager.GetString("CreatingGame", resourceCulture);
            }
        }
        
        internal static string PleaseWait {
            get {
                return ResourceManager.GetString("PleaseWait", resourceCulture);
            }
        }
        
        internal static string PressStart {
            get {
                return ResourceManager.GetString("PressStart", resourceCulture);
            }
        }
        
        internal static string TEXT_BuyNow {
            get {
                return ResourceManager.GetString("TEXT_BuyNow", resourceCulture);
            }
        }
        
        internal static string TEXT_EXIT_MSG {
            get {
                return ResourceManager.GetString("TEXT_EXIT_MSG", resourceCulture);
            }
        }
        
        internal static string TEXT_EXIT1_MSG {
            get {
                return ResourceManager.GetString("TEXT_EXIT1_MSG", resourceCulture);
            }
        }
        
        internal static string TEXT_EXIT2_MSG {
            get {
                return ResourceManager.GetString("TEXT_EXIT2_MSG", resourceCulture);
            }
        }
        
        internal static string TEXT_EXITGAME {
            get {
                return ResourceManager.GetString("TEXT_EXITGAME", resourceCulture);
            }
        }
        
        internal static string TEXT_FIRST_MSG {
            get {
                return ResourceManager.GetString("TEXT_FIRST_MSG", resourceCulture);
            }
        }
        
        internal static string TEXT_LOADING {
            get {
                return ResourceManager.GetString("TEXT_LOADING", resourceCulture);
            }
        }
        
        internal static string TEXT_MP_MSG {
            get {
                return ResourceManager.GetString("TEXT_MP_MSG", resourceCulture);
            }
        }
        
        internal static string TEXT_MSG {
            get {
                return ResourceManager.GetString("TEXT_MSG", resourceCulture);
            }
        }
        
        internal static string TEXT_NO {
            get {
                return ResourceManager.GetString("TEXT_NO", resourceCulture);
            }
        }
        
        internal static string TEXT_OK {
            get {
                return ResourceManager.GetString("TEXT_OK", resourceCulture);
            }
        }
        
        internal static string TEXT_PLEASE_DO_NOT_TURNOFF_YOUR_XBOX {
            get {
                return ResourceManager.GetString("TEXT_PLEASE_DO_NOT_TURNOFF_YOUR_XBOX", resourceCulture);
            }
        }
        
        internal static string TEXT_SAVING {
            get {
                return ResourceManager.GetString("TEXT_SAVING", resourceCulture);
            }
        }
        
        internal static string TEXT_SESSIONENDED {
            get {
                return ResourceManager.GetString("TEXT_SESSIONENDED", resourceCulture);
            }
        }
        
        internal static string TEXT_SESSIONENDEDCAPTION {
            get {
                return ResourceManager.GetString("TEXT_SESSIONENDEDCAPTION", resourceCulture);
            }
        }
        
        internal static string TEXT_YES {
            get {
                return ResourceManager.GetString("TEXT_YES", resourceCulture);
            }
        }
    }
}
