namespace Com.Pelvitia.Bspf.Updator.Properties {
    /// <summary>
    ///   リソース文字列を検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder が ResGen
    // または Visual Studio のようなツールを使用して、ResX ファイルから自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Com.Pelvitia.Bspf.Updator.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string Msg_Error_Failed_To_Shutdown {
            get {
                return ResourceManager.GetString("Msg_Error_Failed_To_Shutdown", resourceCulture);
            }
        }
        
        internal static string Msg_Error_Setup_File_Not_Found {
            get {
                return ResourceManager.GetString("Msg_Error_Setup_File_Not_Found", resourceCulture);
            }
        }
        
        internal static string Msg_Info_Downloading {
            get {
                return ResourceManager.GetString("Msg_Info_Downloading", resourceCulture);
            }
        }
        
        internal static string Msg_Info_Execute_Setup {
            get {
                return ResourceManager.GetString("Msg_Info_Execute_Setup", resourceCulture);
            }
        }
        
        internal static string Msg_Info_Waiting_For_Shuttingdown {
            get {
                return ResourceManager.GetString("Msg_Info_Waiting_For_Shuttingdown", resourceCulture);
            }
        }
    }
}
