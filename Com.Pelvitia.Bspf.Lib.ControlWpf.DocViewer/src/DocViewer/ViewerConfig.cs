namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer
{
    /// <summary>
    /// ビュアー動きに関する設定のクラスです。
    /// </summary>
    public class ViewerConfig
    {
        /// <summary>
        /// 閉じるBUTTONタイマーの値
        /// </summary>
        private int closeTimerInterval = 50;

        /// <summary>
        /// スレッドHEAPをサイズ
        /// </summary>
        private int heapMemSize = 128;

        /// <summary>
        /// 横方向のスワイプを判定する場合、移動距離に対する閾値を設定します。
        /// </summary>
        private int flickDistanceThreshold = 30;

        /// <summary>
        ///  横方向のスワイプを判定する場合、移動角度に対する閾値を設定します。
        ///  なので、45（X方向こっち）の場合、90に縦方向のスライドを認める
        /// </summary>
        private int flickAngleThreshold = 45;

        /// <summary>
        /// 最大拡大率
        /// </summary>
        private double maxMultiples = 2.0d;

        /// <summary>
        /// 最小縮小率
        /// </summary>
        private double minMultiples = 0.3d;

        /// <summary>
        /// 縮小/拡大ボタンを押した時、縮小/拡大率
        /// </summary>
        private double zoomRatio = 0.2d;

        /// <summary>
        /// デコード画像の品質。値が大きいほどよりはっきりになる。トレードオフでメモリ量も大きくなる
        /// </summary>
        private double imageQuality = 2.0d;
        /// <summary>
        /// The zoom limits are divided by the image quality because images are decoded at that
        /// scale; with defaults 2.0 and 0.3 become 1.0 and 0.15.
        /// </summary>
        public ViewerConfig()
        {
            // Only the defaults are divided; setting ImageQuality or the limits later through the
            // properties is not rescaled.
            minMultiples /= imageQuality;
            maxMultiples /= imageQuality;
        }

        /// <summary>
        /// AutoCloseTimerの時間入れます。
        /// </summary>
        public int CloseTimerInterval { get => closeTimerInterval; set => closeTimerInterval = value; }

        /// <summary>
        /// スレッドHEAPをサイズ
        /// </summary>
        public int HeapMemSize { get => heapMemSize; set => heapMemSize = value; }

        /// <summary>
        /// 横方向のスワイプを判定する場合、移動距離に対する閾値を設定します。
        /// </summary>
        public int FlickDistanceThreshold { get => flickDistanceThreshold; set => flickDistanceThreshold = value; }

        /// <summary>
        ///  横方向のスワイプを判定する場合、移動角度に対する閾値を設定します。
        ///  なので、45（X方向こっち）の場合、90に縦方向のスライドを認める
        /// </summary>
        public int FlickAngleThreshold { get => flickAngleThreshold; set => flickAngleThreshold = value; }

        /// <summary>
        /// 最大拡大率
        /// </summary>
        public double MaxMultiples { get => maxMultiples; set => maxMultiples = value; }

        /// <summary>
        /// 最小縮小率
        /// </summary>
        public double MinMultiples { get => minMultiples; set => minMultiples = value; }

        /// <summary>
        /// 縮小/拡大ボタンを押した時、縮小/拡大率
        /// </summary>
        public double ZoomRatio { get => zoomRatio; set => zoomRatio = value; }

        /// <summary>
        /// デコード画像の品質。値が大きいほどよりはっきりになる。トレードオフでメモリ量も大きくなる
        /// </summary>
        public double ImageQuality { get => imageQuality; set => imageQuality = value; }
    }
}
