namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer
{
    /// <summary>
    /// ビュアー内部で発生した事件の内容を保持するクラスです。
    /// 予約機能なクラスだ。よくつかうフィイルドは、FileViewStaticに登録してください。
    /// </summary>
    public class ViewerEventArgs
    {
        /// <summary>
        /// 画面イメージを格納する配列
        /// </summary>
        public byte[] imageData { get; set; }
    }
}
