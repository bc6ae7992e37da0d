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
    public class ClassificationResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ClassificationResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Com.Pelvitia.Bspf.Lib.Resource.Resources.ClassificationResources", typeof(ClassificationResources).Assembly);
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
        
        public static string ContentStatus_Deleted {
            get {
                return ResourceManager.GetString("ContentStatus_Deleted", resourceCulture);
            }
        }
        
        public static string ContentStatus_Downloaded {
            get {
                return ResourceManager.GetString("ContentStatus_Downloaded", resourceCulture);
            }
        }
        
        public static string ContentStatus_Downloading {
            get {
                return ResourceManager.GetString("ContentStatus_Downloading", resourceCulture);
            }
        }
        
        public static string ContentStatus_NotDownloaded {
            get {
                return ResourceManager.GetString("ContentStatus_NotDownloaded", resourceCulture);
            }
        }
        
        public static string ContentStatus_Updatable {
            get {
                return ResourceManager.GetString("ContentStatus_Updatable", resourceCulture);
            }
        }
        
        public static string ContentType_ApplicationNative {
            get {
                return ResourceManager.GetString("ContentType_ApplicationNative", resourceCulture);
            }
        }
        
        public static string ContentType_ApplicationURL {
            get {
                return ResourceManager.GetString("ContentType_ApplicationURL", resourceCulture);
            }
        }
        
        public static string ContentType_Binary {
            get {
                return ResourceManager.GetString("ContentType_Binary", resourceCulture);
            }
        }
        
        public static string ContentType_File {
            get {
                return ResourceManager.GetString("ContentType_File", resourceCulture);
            }
        }
        
        public static string ContentType_Folder {
            get {
                return ResourceManager.GetString("ContentType_Folder", resourceCulture);
            }
        }
        
        public static string ContentType_HTMLApplication {
            get {
                return ResourceManager.GetString("ContentType_HTMLApplication", resourceCulture);
            }
        }
        
        public static string ContentType_Message {
            get {
                return ResourceManager.GetString("ContentType_Message", resourceCulture);
            }
        }
        
        public static string ContentType_TopPage {
            get {
                return ResourceManager.GetString("ContentType_TopPage", resourceCulture);
            }
        }
        
        public static string ContentType_URLLink {
            get {
                return ResourceManager.GetString("ContentType_URLLink", resourceCulture);
            }
        }
        
        public static string ContextSwitchType_NotUse {
            get {
                return ResourceManager.GetString("ContextSwitchType_NotUse", resourceCulture);
            }
        }
        
        public static string ContextSwitchType_UseConvenience {
            get {
                return ResourceManager.GetString("ContextSwitchType_UseConvenience", resourceCulture);
            }
        }
        
        public static string ContextSwitchType_UseSafety {
            get {
                return ResourceManager.GetString("ContextSwitchType_UseSafety", resourceCulture);
            }
        }
        
        public static string DeviceAuthType_DeviceAndIdPassword {
            get {
                return ResourceManager.GetString("DeviceAuthType_DeviceAndIdPassword", resourceCulture);
            }
        }
        
        public static string DeviceAuthType_DeviceAndIdPassword2 {
            get {
                return ResourceManager.GetString("DeviceAuthType_DeviceAndIdPassword2", resourceCulture);
            }
        }
        
        public static string DeviceAuthType_DeviceOnlyEnforce {
            get {
                return ResourceManager.GetString("DeviceAuthType_DeviceOnlyEnforce", resourceCulture);
            }
        }
        
        public static string DeviceAuthType_DeviceOnlyPermissive {
            get {
                return ResourceManager.GetString("DeviceAuthType_DeviceOnlyPermissive", resourceCulture);
            }
        }
        
        public static string DeviceAuthType_NotUse {
            get {
                return ResourceManager.GetString("DeviceAuthType_NotUse", resourceCulture);
            }
        }
        
        public static string DownloadResult_Cancel {
            get {
                return ResourceManager.GetString("DownloadResult_Cancel", resourceCulture);
            }
        }
        
        public static string DownloadResult_Complete {
            get {
                return ResourceManager.GetString("DownloadResult_Complete", resourceCulture);
            }
        }
        
        public static string DownloadResult_Error {
            get {
                return ResourceManager.GetString("DownloadResult_Error", resourceCulture);
            }
        }
        
        public static string DownloadResult_Error404 {
            get {
                return ResourceManager.GetString("DownloadResult_Error404", resourceCulture);
            }
        }
        
        public static string DownloadResult_ErrorForceCancel {
            get {
                return ResourceManager.GetString("DownloadResult_ErrorForceCancel", resourceCulture);
            }
        }
        
        public static string DownloadResult_ErrorFormat {
            get {
                return ResourceManager.GetString("DownloadResult_ErrorFormat", resourceCulture);
            }
        }
        
        public static string DownloadResult_ErrorIO {
            get {
                return ResourceManager.GetString("DownloadResult_ErrorIO", resourceCulture);
            }
        }
        
        public static string DownloadResult_ErrorPartial {
            get {
                return ResourceManager.GetString("DownloadResult_ErrorPartial", resourceCulture);
            }
        }
        
        public static string DownloadResult_ErrorProcessing {
            get {
                return ResourceManager.GetString("DownloadResult_ErrorProcessing", resourceCulture);
            }
        }
        
        public static string DownloadResult_ErrorUnknown {
            get {
                return ResourceManager.GetString("DownloadResult_ErrorUnknown", resourceCulture);
            }
        }
        
        public static string DownloadResult_Running {
            get {
                return ResourceManager.GetString("DownloadResult_Running", resourceCulture);
            }
        }
        
        public static string DownloadType_AllInSite {
            get {
                return ResourceManager.GetString("DownloadType_AllInSite", resourceCulture);
            }
        }
        
        public static string DownloadType_Content {
            get {
                return ResourceManager.GetString("DownloadType_Content", resourceCulture);
            }
        }
        
        public static string DownloadType_Folder {
            get {
                return ResourceManager.GetString("DownloadType_Folder", resourceCulture);
            }
        }
        
        public static string DownloadType_Update {
            get {
                return ResourceManager.GetString("DownloadType_Update", resourceCulture);
            }
        }
        
        public static string NfcAuthType_NfcAndIdPassword {
            get {
                return ResourceManager.GetString("NfcAuthType_NfcAndIdPassword", resourceCulture);
            }
        }
        
        public static string NfcAuthType_NfcAndPassword {
            get {
                return ResourceManager.GetString("NfcAuthType_NfcAndPassword", resourceCulture);
            }
        }
        
        public static string NfcAuthType_NfcAndShortPassword {
            get {
                return ResourceManager.GetString("NfcAuthType_NfcAndShortPassword", resourceCulture);
            }
        }
        
        public static string NfcAuthType_NfcOnly {
            get {
                return ResourceManager.GetString("NfcAuthType_NfcOnly", resourceCulture);
            }
        }
        
        public static string NfcAuthType_NotUse {
            get {
                return ResourceManager.GetString("NfcAuthType_NotUse", resourceCulture);
            }
        }
        
        public static string OperationType_Cancel {
            get {
                return ResourceManager.GetString("OperationType_Cancel", resourceCulture);
            }
        }
        
        public static string OperationType_Delete {
            get {
                return ResourceManager.GetString("OperationType_Delete", resourceCulture);
            }
        }
        
        public static string OperationType_Insert {
            get {
                return ResourceManager.GetString("OperationType_Insert", resourceCulture);
            }
        }
        
        public static string OperationType_Select {
            get {
                return ResourceManager.GetString("OperationType_Select", resourceCulture);
            }
        }
        
        public static string OperationType_Statistics {
            get {
                return ResourceManager.GetString("OperationType_Statistics", resourceCulture);
            }
        }
        
        public static string OperationType_Update {
            get {
                return ResourceManager.GetString("OperationType_Update", resourceCulture);
            }
        }
        
        public static string ProcessState_Finished {
            get {
                return ResourceManager.GetString("ProcessState_Finished", resourceCulture);
            }
        }
        
        public static string ProcessState_NotStarted {
            get {
                return ResourceManager.GetString("ProcessState_NotStarted", resourceCulture);
            }
        }
        
        public static string ProcessState_Pause {
            get {
                return ResourceManager.GetString("ProcessState_Pause", resourceCulture);
            }
        }
        
        public static string ProcessState_Pending {
            get {
                return ResourceManager.GetString("ProcessState_Pending", resourceCulture);
            }
        }
        
        public static string ProcessState_Running {
            get {
                return ResourceManager.GetString("ProcessState_Running", resourceCulture);
            }
        }
        
        public static string ReadyState_Complete {
            get {
                return ResourceManager.GetString("ReadyState_Complete", resourceCulture);
            }
        }
        
        public static string ReadyState_Interactive {
            get {
                return ResourceManager.GetString("ReadyState_Interactive", resourceCulture);
            }
        }
        
        public static string ReadyState_Loading {
            get {
                return ResourceManager.GetString("ReadyState_Loading", resourceCulture);
            }
        }
        
        public static string ViewType_ExternalOnly {
            get {
                return ResourceManager.GetString("ViewType_ExternalOnly", resourceCulture);
            }
        }
        
        public static string ViewType_InternalOnly {
            get {
                return ResourceManager.GetString("ViewType_InternalOnly", resourceCulture);
            }
        }
        
        public static string ViewType_NotSpecified {
            get {
                return ResourceManager.GetString("ViewType_NotSpecified", resourceCulture);
            }
        }
        
        public static string ViewType_Selectable {
            get {
                return ResourceManager.GetString("ViewType_Selectable", resourceCulture);
            }
        }
    }
}
