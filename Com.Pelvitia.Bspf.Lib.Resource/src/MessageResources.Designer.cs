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
    public class MessageResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MessageResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Com.Pelvitia.Bspf.Lib.Resource.Resources.MessageResources", typeof(MessageResources).Assembly);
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
        
        public static string Confirm_Cleanup {
            get {
                return ResourceManager.GetString("Confirm_Cleanup", resourceCulture);
            }
        }
        
        public static string Confirm_Contents_Delete_All {
            get {
                return ResourceManager.GetString("Confirm_Contents_Delete_All", resourceCulture);
            }
        }
        
        public static string Confirm_Download_With_Size {
            get {
                return ResourceManager.GetString("Confirm_Download_With_Size", resourceCulture);
            }
        }
        
        public static string Confirm_Exit {
            get {
                return ResourceManager.GetString("Confirm_Exit", resourceCulture);
            }
        }
        
        public static string Confirm_Tab_Delete {
            get {
                return ResourceManager.GetString("Confirm_Tab_Delete", resourceCulture);
            }
        }
        
        public static string Confirm_Tab_Replace_New {
            get {
                return ResourceManager.GetString("Confirm_Tab_Replace_New", resourceCulture);
            }
        }
        
        public static string Confirm_Update_Apikey {
            get {
                return ResourceManager.GetString("Confirm_Update_Apikey", resourceCulture);
            }
        }
        
        public static string Confirm_Update_Start {
            get {
                return ResourceManager.GetString("Confirm_Update_Start", resourceCulture);
            }
        }
        
        public static string Failure_Connectibility {
            get {
                return ResourceManager.GetString("Failure_Connectibility", resourceCulture);
            }
        }
        
        public static string Failure_Exceeded_Device_Code {
            get {
                return ResourceManager.GetString("Failure_Exceeded_Device_Code", resourceCulture);
            }
        }
        
        public static string Failure_No_Device_Code {
            get {
                return ResourceManager.GetString("Failure_No_Device_Code", resourceCulture);
            }
        }
        
        public static string Failure_No_Login_Text {
            get {
                return ResourceManager.GetString("Failure_No_Login_Text", resourceCulture);
            }
        }
        
        public static string Failure_State_Internal_Error {
            get {
                return ResourceManager.GetString("Failure_State_Internal_Error", resourceCulture);
            }
        }
        
        public static string Failure_State_Unsupported_Media_Type {
            get {
                return ResourceManager.GetString("Failure_State_Unsupported_Media_Type", resourceCulture);
            }
        }
        
        public static string Failure_State_Updator_starting_failed {
            get {
                return ResourceManager.GetString("Failure_State_Updator_starting_failed", resourceCulture);
            }
        }
        
        public static string Failure_Unsupported_Device_Code {
            get {
                return ResourceManager.GetString("Failure_Unsupported_Device_Code", resourceCulture);
            }
        }
        
        public static string Failure_Unsupported_Login_Text {
            get {
                return ResourceManager.GetString("Failure_Unsupported_Login_Text", resourceCulture);
            }
        }
        
        public static string Failure_Unsupported_PASS_Text {
            get {
                return ResourceManager.GetString("Failure_Unsupported_PASS_Text", resourceCulture);
            }
        }
        
        public static string Info_Done {
            get {
                return ResourceManager.GetString("Info_Done", resourceCulture);
            }
        }
        
        public static string Info_Download_Queue_Empty {
            get {
                return ResourceManager.GetString("Info_Download_Queue_Empty", resourceCulture);
            }
        }
        
        public static string Info_RegisterServer {
            get {
                return ResourceManager.GetString("Info_RegisterServer", resourceCulture);
            }
        }
        
        public static string Info_Start_Process {
            get {
                return ResourceManager.GetString("Info_Start_Process", resourceCulture);
            }
        }
        
        public static string Info_Updatable {
            get {
                return ResourceManager.GetString("Info_Updatable", resourceCulture);
            }
        }
        
        public static string msg_warn_concurrent_user_upper_limit {
            get {
                return ResourceManager.GetString("msg_warn_concurrent_user_upper_limit", resourceCulture);
            }
        }
        
        public static string Title_Confirm {
            get {
                return ResourceManager.GetString("Title_Confirm", resourceCulture);
            }
        }
        
        public static string Title_Error {
            get {
                return ResourceManager.GetString("Title_Error", resourceCulture);
            }
        }
        
        public static string Warn_Batch_Download_Failure {
            get {
                return ResourceManager.GetString("Warn_Batch_Download_Failure", resourceCulture);
            }
        }
        
        public static string Warn_Cannot_Process {
            get {
                return ResourceManager.GetString("Warn_Cannot_Process", resourceCulture);
            }
        }
        
        public static string Warn_Connection_Required {
            get {
                return ResourceManager.GetString("Warn_Connection_Required", resourceCulture);
            }
        }
        
        public static string Warn_Content_Already_Loading {
            get {
                return ResourceManager.GetString("Warn_Content_Already_Loading", resourceCulture);
            }
        }
        
        public static string Warn_Content_Not_Found {
            get {
                return ResourceManager.GetString("Warn_Content_Not_Found", resourceCulture);
            }
        }
        
        public static string Warn_Dl_Contents_All_Failure {
            get {
                return ResourceManager.GetString("Warn_Dl_Contents_All_Failure", resourceCulture);
            }
        }
        
        public static string Warn_Download_Unavailable_As_Offline {
            get {
                return ResourceManager.GetString("Warn_Download_Unavailable_As_Offline", resourceCulture);
            }
        }
    }
}
