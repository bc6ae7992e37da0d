/*
 * Lets the user edit five numeric viewer settings in a dialog. Initialize copies a ViewerConfig's
 * values into text boxes. OK parses each box back into that same object and keeps the old value
 * wherever parsing fails, while Cancel writes nothing.
 */
using System.Windows;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer {
  /// <summary>
  /// ParameterConfigWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class ParameterConfigWindow : Window {
    /// <summary>
    /// ドキュメントビューワーのConfig
    /// </summary>
    public ViewerConfig Config { get; set; }

    public ParameterConfigWindow() {
      InitializeComponent();
    }

    /// <summary>
    /// ダイアログの初期化
    /// </summary>
    /// <param name="c">ドキュメントビューワのConfig</param>
    public void Initialize(ViewerConfig c = null) {
      // Null keeps any Config set earlier through the property.
      if (c != null) {
        Config = c;
      }
      // With no config the boxes stay unfilled and ApplyConfig does nothing.
      if (Config == null) {
        return;
      }
      var cfg = Config;
      // ToString and TryParse both use the current culture, so the text shown here parses back to
      // the same number.
      txtFlickAngleThreshold.Text = cfg.FlickAngleThreshold.ToString();
      txtFlickDistanceThreshold.Text = cfg.FlickDistanceThreshold.ToString();
      txtMaxMultiples.Text = cfg.MaxMultiples.ToString();
      txtMinMultiples.Text = cfg.MinMultiples.ToString();
      txtZoomRatio.Text = cfg.ZoomRatio.ToString();
    }

    /// <summary>
    /// 画面の値をConfigへ反映
    /// </summary>
    private void ApplyConfig() {
      var cfg = Config;
      if (cfg == null) {
        return;
      }
      // The overload is chosen by the property's type; text such as "abc" fails to parse, so that
      // property keeps its current value.
      cfg.FlickAngleThreshold = GetSetting(txtFlickAngleThreshold.Text, cfg.FlickAngleThreshold);
      cfg.FlickDistanceThreshold = GetSetting(txtFlickDistanceThreshold.Text, cfg.FlickDistanceThreshold);
      cfg.MaxMultiples = GetSetting(txtMaxMultiples.Text, cfg.MaxMultiples);
      cfg.MinMultiples = GetSetting(txtMinMultiples.Text, cfg.MinMultiples);
      cfg.ZoomRatio = GetSetting(txtZoomRatio.Text, cfg.ZoomRatio);
    }

    /// <summary>
    /// 値の取得
    /// </summary>
    /// <param name="value">画面に表示されている値</param>
    /// <param name="defVal">デフォルト値</param>
    private int GetSetting(string value, int defVal) {
      int v;
      return int.TryParse(value, out v) ? v : defVal;
    }

    /// <summary>
    /// 値の取得
    /// </summary>
    /// <param name="setval">画面に表示されている値</param>
    /// <param name="defVal">デフォルト値</param>
    private double GetSetting(string setval, double defVal) {
      double v;
      return double.TryParse(setval, out v) ? v : defVal;
    }

    /// <summary>
    /// OKボタンクリックイベント
    /// </summary>
    private void btnOK_Click(object sender, RoutedEventArgs e) {
      // Config is written before Close, so the caller sees the new values once the dialog reports
      // true.
      DialogResult = true;
      ApplyConfig();
      Close();
    }

    /// <summary>
    /// キャンセルボタンクリックイベント
    /// </summary>
    private void btnCancel_Click(object sender, RoutedEventArgs e) {
      // Config is not written, so any values typed in the boxes are discarded.
      DialogResult = false;
      Close();
    }

  }
}
