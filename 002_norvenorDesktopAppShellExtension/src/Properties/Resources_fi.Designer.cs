namespace norvenor.DesktopApp.ShellExtension.Properties {
    /// <summary>
    ///   一種強types資源類別，用於查詢當地語系化字串等等。
    /// </summary>
    // 這個類別是自動產生的，是利用類似 StronglyTypedResourceBuilder
    // 的工具，透過 ResGen 或 Visual Studio 這類工具從 .resx 檔建立的。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後
    // 重新執行 ResGen (搭配 /str 選項)，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources_fi {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_fi() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("norvenor.DesktopApp.ShellExtension.Properties.Resources_fi", typeof(Resources_fi).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對
        ///   所有使用這個強type資源類別的資源查閱執行
        ///   個案繫結。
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
        
        /// <summary>
        ///   查詢類似 (圖示) 的型別 System.Drawing.Icon 當地語系化資源。
        /// </summary>
        internal static System.Drawing.Icon ibi_PrivateShareIcon {
            get {
                object obj = ResourceManager.GetObject("ibi_PrivateShareIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (圖示) 的型別 System.Drawing.Icon 當地語系化資源。
        /// </summary>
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
        
        /// <summary>
        ///   查詢類似 (圖示) 的型別 System.Drawing.Icon 當地語系化資源。
        /// </summary>
        internal static System.Drawing.Icon PrivateShareIcon {
            get {
                object obj = ResourceManager.GetObject("PrivateShareIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   查詢類似 (圖示) 的型別 System.Drawing.Icon 當地語系化資源。
        /// </summary>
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
