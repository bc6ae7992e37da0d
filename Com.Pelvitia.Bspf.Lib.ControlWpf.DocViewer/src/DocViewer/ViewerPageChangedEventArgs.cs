namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer
{
    /// <summary>
    /// ページ移動されて発生する事件の内容を保持するクラスです。
    /// 予約機能なクラスだ。よくつかうフィイルドは、FileViewStaticに登録してください。
    /// </summary>
    public class ViewerPageChangedEventArgs
    {
        /// <summary>
        /// 移動后のページ番号
        /// </summary>
        public int currentPageNum { get; set; }

        /// <summary>
        /// 移動対象ファイルのページ数
        /// </summary>
        public int totalPageNum { get; set; }
    }
}
