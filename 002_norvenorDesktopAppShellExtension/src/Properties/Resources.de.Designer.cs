namespace norvenor.DesktopApp.ShellExtension.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources_de {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_de() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("norvenor.DesktopApp.ShellExtension.Properties.Resources_de", typeof(Resources_de).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string Create_Share_Link {
            get {
                return ResourceManager.GetString("Create_Share_Link", resourceCulture);
            }
        }
        
        internal static string Delete_Link {
            get {
                return ResourceManager.GetString("Delete_Link", resourceCulture);
            }
        }
        
        internal static string Delete_Share_Link {
            get {
                return ResourceManager.GetString("Delete_Share_Link", resourceCulture);
            }
        }

        internal static string Family {
            get {
                return ResourceManager.GetString("Family", resourceCulture);
            }
        }

        internal static string Get_Link {
            get {
                return ResourceManager.GetString("Get_Link", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon ibi_PrivateShareIcon {
            get {
                object obj = ResourceManager.GetObject("ibi_PrivateShareIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon ibi_PublicShareIcon {
            get {
                object obj = ResourceManager.GetObject("ibi_PublicShareIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string Make_Available_Offline {
            get {
                return ResourceManager.GetString("Make_Available_Offline", resourceCulture);
            }
        }
        
        internal static string My_Cloud_Offline_Files {
            get {
                return ResourceManager.GetString("My_Cloud_Offline_Files", resourceCulture);
            }
        }

        internal static System.Drawing.Icon PrivateShareIcon {
            get {
                object obj = ResourceManager.GetObject("PrivateShareIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon PublicShareIcon {
            get {
                object obj = ResourceManager.GetObject("PublicShareIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string Share_Link {
            get {
                return ResourceManager.GetString("Share_Link", resourceCulture);
            }
        }
        
        internal static string Share_Link_Deleted {
            get {
                return ResourceManager.GetString("Share_Link_Deleted", resourceCulture);
            }
        }
        
        internal static string Sync_From_Desktop {
            get {
                return ResourceManager.GetString("Sync_From_Desktop", resourceCulture);
            }
        }
        
        internal static string Sync_to {
            get {
                return ResourceManager.GetString("Sync_to", resourceCulture);
            }
        }

        internal static string Sync_to_My_Cloud {
            get {
                return ResourceManager.GetString("Sync_to_My_Cloud", resourceCulture);
            }
        }
        
        internal static string Sync_to_Remote {
            get {
                return ResourceManager.GetString("Sync_to_Remote", resourceCulture);
            }
        }
        

        internal static string Unsync {
            get {
                return ResourceManager.GetString("Unsync", resourceCulture);
            }
        }

    }
}
