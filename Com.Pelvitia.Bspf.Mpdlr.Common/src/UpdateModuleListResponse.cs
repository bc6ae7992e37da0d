namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    /// <summary>
    /// 更新モジュール通知レスポンス用データクラス
    /// </summary>
    public class UpdateModuleListResponse
    {
        /// <summary>
        /// アップデートサーバURL
        /// </summary>
        public string UpdateServerUrl { get; set; }

        /// <summary>
        /// バージョン番号
        /// </summary>
        public long UpdateVersionNo { get; set; }

        /// <summary>
        /// パッケージ名
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// モジュールのフォルダパス
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// モジュールのファイル名（圧縮してある場合は圧縮したファイル名となる）
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// モジュールのチェックサム
        /// </summary>
        public string CheckSum { get; set; }

        /// <summary>
        /// モジュールのファイルサイズ
        /// </summary>
        public int FileSize { get; set; }

        /// <summary>
        /// アップデートタイトル
        /// </summary>
        public string UpdateTitle { get; set; }

        /// <summary>
        /// アップデートメッセージ
        /// </summary>
        public string UpdateMesseage { get; set; }
    }
}
