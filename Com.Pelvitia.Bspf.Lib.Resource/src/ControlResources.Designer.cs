namespace Com.Pelvitia.Bspf.Lib.Resource.Resources {
    /// <summary>
    ///   リソース文字列を検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder が ResGen
    // または Visual Studio のようなツールを使用して、ResX ファイルから自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ControlResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ControlResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Com.Pelvitia.Bspf.Lib.Resource.Resources.ControlResources", typeof(ControlResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースに対し、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Label_App_Name {
            get {
                return ResourceManager.GetString("Label_App_Name", resourceCulture);
            }
        }
        
        public static string Label_Confirm {
            get {
                return ResourceManager.GetString("Label_Confirm", resourceCulture);
            }
        }
        
        public static string Label_Content {
            get {
                return ResourceManager.GetString("Label_Content", resourceCulture);
            }
        }
        
        public static string Label_Download_All {
            get {
                return ResourceManager.GetString("Label_Download_All", resourceCulture);
            }
        }
        
        public static string Label_Folder {
            get {
                return ResourceManager.GetString("Label_Folder", resourceCulture);
            }
        }
        
        public static string Label_Honorific_Prefix {
            get {
                return ResourceManager.GetString("Label_Honorific_Prefix", resourceCulture);
            }
        }
        
        public static string Label_Honorific_Suffix {
            get {
                return ResourceManager.GetString("Label_Honorific_Suffix", resourceCulture);
            }
        }
        
        public static string Label_Info {
            get {
                return ResourceManager.GetString("Label_Info", resourceCulture);
            }
        }
        
        public static string Label_Offline {
            get {
                return ResourceManager.GetString("Label_Offline", resourceCulture);
            }
        }
        
        public static string Label_Online {
            get {
                return ResourceManager.GetString("Label_Online", resourceCulture);
            }
        }
        
        public static string Setting_Login_Title {
            get {
                return ResourceManager.GetString("Setting_Login_Title", resourceCulture);
            }
        }
        
        public static string Setting_Portal_Operation {
            get {
                return ResourceManager.GetString("Setting_Portal_Operation", resourceCulture);
            }
        }
        
        public static string SettingApplicationLogLeveDebug {
            get {
                return ResourceManager.GetString("SettingApplicationLogLeveDebug", resourceCulture);
            }
        }
        
        public static string SettingApplicationLogLeveError {
            get {
                return ResourceManager.GetString("SettingApplicationLogLeveError", resourceCulture);
            }
        }
        
        public static string SettingApplicationLogLeveInfo {
            get {
                return ResourceManager.GetString("SettingApplicationLogLeveInfo", resourceCulture);
            }
        }
        
        public static string SettingApplicationLogLeveWarn {
            get {
                return ResourceManager.GetString("SettingApplicationLogLeveWarn", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Icon icon {
            get {
                var data = (byte[])ResourceManager.GetObject("icon", resourceCulture);
                return new global::System.Drawing.Icon(new global::System.IO.MemoryStream(data));
            }
        }
    }
}
