/*****************************************************
 * File Name    : SimpleMediaControl.cs
 *
 * Summary      : SimpleMediaControl クラスの実装
 *
 * Character-set: UTF-8
 * Line-feed    : CR+LF
 * Indent       : 4 space
 *****************************************************/

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// 簡易メディア再生コントロール
    /// </summary>
    public partial class SimpleMediaControl : UserControl
    {
        // ***************************************************************
        // Data Field
        // ***************************************************************
        // ログ
        private static readonly ILog Logger = LogManager.GetLogger(typeof (SimpleMediaControl)); 

        /// <summary>
        /// 再生時間が取得できない場合のスライダー最大値
        /// </summary>
        private const double MaxWhenNoDuration = 0; // スライダー最大値
        
        /// <summary>
        /// メディア再生のためのメディアエレメント
        /// </summary>
        private MediaElement mediaView; // メディアエレメント
        
        /// <summary>
        /// スライダー更新用タイマー
        /// </summary>
        private DispatcherTimer timer; // スライダー更新用タイマー

        /// <summary>
        /// 再生中フラグ
        /// </summary>
        private bool isPlaying; // 現在再生しているかどうかのフラグ

        /// <summary>
        /// 早送り・巻き戻しの単位
        /// </summary>
        private TimeSpan skipTimeSpan = new TimeSpan(0, 0, 30);  

        // ***************************************************************
        // Property
        // ***************************************************************
        /// <summary>
        /// mediaView
        /// </summary>
        public MediaElement MediaView
        {
            get
            {
                return mediaView;
            }
            set
            {
                // The field is stored first because InitializeMediaElement reads the element back
                // through MediaView. A null value skips subscription. Each assignment adds the
                // three media handlers to whatever element is given.
                mediaView = value;
                this.InitializeMediaElement();
            }
        }

        /// <summary>
        /// 再生する URL
        /// </summary>
        public string PlayUri { get; set; }

        // ***************************************************************
        // Method
        // ***************************************************************
        #region SimpleMediaControl() SimpleMediaControlクラスのデフォルトコンストラクタ
        /// <summary>
        /// SimpleMediaControlクラスのデフォルトコンストラクタ
        /// </summary> 
        /// <returns>none</returns>
        public SimpleMediaControl()
        {
            // This builds the XAML-defined parts: slTime, txtDuration, txtCurrentPosition and
            // btnPlayAndStopImage. Every later method uses them.
            this.InitializeComponent();

            // タイマーの初期化
            timer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                DispatcherPriority.Normal, this.SliderUpdate, this.Dispatcher);
            // The timer ticks once a second on this control's dispatcher and calls SliderUpdate.
            // It is started here, before the control is even loaded.
            timer.Start();

            // 表示中のみタイマーを動作させる
            this.Loaded += (s, e) => timer.Start();
            // Loaded restarts the timer and Unloaded stops it, so the slider is refreshed only
            // while the control is in the visual tree.
            this.Unloaded += (s, e) => timer.Stop();
        }
        #endregion

        #region btnBack_Click() メディア巻き戻し ボタンがクリックされた時の処理
        /// <summary>
        /// メディア巻き戻し ボタンがクリックされた時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>  
        /// <param name="e">イベントデータ</param>  
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.MediaView == null)
            {
                return;
            }
            // This moves back by skipTimeSpan (30 s). For example, a position of 0:45 becomes
            // 0:15.
            this.MediaView.Position -= skipTimeSpan;
        }
        #endregion

        #region btnFoward_Click() メディア早送り ボタンがクリックされた時の処理
        /// <summary>
        /// メディア早送り ボタンがクリックされた時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>  
        /// <param name="e">イベントデータ</param>  
        private void btnFoward_Click(object sender, RoutedEventArgs e)
        {
            if (this.MediaView == null)
            {
                return;
            }
            // This moves forward by 30 s. The block below limits the result only when the media
            // reports its length.
            this.MediaView.Position += skipTimeSpan;

            Duration duration = this.MediaView.NaturalDuration;
            if (duration.HasTimeSpan)
            {
                // If the new position reaches or passes the end, it is pinned to the end. For
                // example, with a length of 2:00 and a position of 1:40, adding 30 s gives 2:10,
                // which is set back to 2:00.
                if (this.MediaView.NaturalDuration.TimeSpan.CompareTo(this.MediaView.Position) <= 0)
                {
                    this.MediaView.Position = this.MediaView.NaturalDuration.TimeSpan;
                }
            }
        }
        #endregion

        #region btnPlayAndStop_Click() メディア再生& ポーズ ボタンがクリックされた時の処理
        /// <summary>
        /// メディア再生 ボタンがクリックされた時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>  
        /// <param name="e">イベントデータ</param>  
        private void btnPlayAndStop_Click(object sender, RoutedEventArgs e)
        {
            // return if Media Element is not initialized
            if (this.MediaView == null)
            {
                return;
            }
            
            // isPlaying alone decides whether this click pauses or plays. OnMediaEnded and
            // StartPlay also update it.
            if (isPlaying)
            {
                this.MediaView.Pause();
                this.PlayAndStopImageToPlay();
                isPlaying = false;
            }
            else
            {
                // A position under 1 s is treated as not yet started, so Source is reloaded from
                // PlayUri. This covers the first play and the state after OnMediaEnded rewinds to
                // 0. If PlayUri is empty, the method returns without playing, and the button image
                // and isPlaying stay unchanged.
                if (this.MediaView.Position.CompareTo(new TimeSpan(0, 0, 1)) < 0)
                {
                    if (string.IsNullOrEmpty(this.PlayUri))
                    {
                        return;
                    }
                    // new Uri(string) throws for a relative or malformed string, so PlayUri must
                    // hold an absolute URI.
                    this.MediaView.Source = new Uri(this.PlayUri);
                }
                
                this.MediaView.Play();
                this.PlayAndStopImageToPause();
                isPlaying = true;
            }
        }
        #endregion
        
        #region PlayAndStopImageToPlay() [btnPlayAndStop] Pause ⇒ Play に変更
        /// <summary>
        /// [btnPlayAndStop] Pause ⇒ Play に変更
        /// </summary>  
        /// <returns>none</returns>
        private void PlayAndStopImageToPlay()
        {
            // This is a relative pack URI into the BSPFLibControl assembly's resources. The play
            // image is shown while media is paused or stopped.
            this.btnPlayAndStopImage.Source =
                new BitmapImage(new Uri("/BSPFLibControl;component/Resources/btn_play.png", UriKind.Relative));
        }
        #endregion

        #region PlayAndStopImageToPause() [btnPlayAndStop] Play ⇒ Pause に変更
        /// <summary>
        /// [btnPlayAndStop] Play ⇒ Pause に変更
        /// </summary>  
        /// <returns>none</returns>
        private void PlayAndStopImageToPause()
        {
            // The pause image is shown while media is playing, so the button offers the opposite
            // action.
            this.btnPlayAndStopImage.Source =
                new BitmapImage(new Uri("/BSPFLibControl;component/Resources/btn_pause.png", UriKind.Relative));
        }
        #endregion
        
        #region InitializeMediaElement() MediaElement の初期化
        /// <summary>
        /// MediaElement の初期化
        /// </summary>  
        /// <returns>none</returns>
        private void InitializeMediaElement()
        {              
            if (this.MediaView == null)
            {
                return;
            }
            
            // The slider range, the duration text and the rewind on end all depend on these
            // events.
            this.MediaView.MediaOpened += this.OnMediaOpened;
            this.MediaView.MediaEnded += this.OnMediaEnded;
            this.MediaView.MediaFailed += this.OnMediaFailed;
        }
        #endregion
        
        #region OnMediaOpened() メディア情報取得時の処理 
        /// <summary>
        /// メディア情報取得時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>  
        /// <param name="e">イベントデータ</param>  
        private void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            // On open, the position is reset to 0 and the slider range is taken from
            // NaturalDuration, which is available once the media has opened.
            this.MediaView.Position = new TimeSpan(0, 0, 0);
            this.SliderInitialize();

            this.txtDuration.Text = this.FormatDuration(MediaView.NaturalDuration);
        }
        #endregion

        #region OnMediaEnded() メディア再生終了時に呼び出される処理 
        /// <summary>
        /// メディア再生終了時に呼び出される処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>  
        /// <param name="e">イベントデータ</param>  
        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding to 0 and clearing isPlaying means the next play click has a position under
            // 1 s, so it reloads Source from PlayUri before playing.
            this.MediaView.Position = new TimeSpan(0, 0, 0);
            this.mediaView.Pause();
            this.PlayAndStopImageToPlay();
            isPlaying = false;
        }
        #endregion

        #region OnMediaFailed() メディア再生失敗時に呼び出される処理 
        /// <summary>
        /// メディア再生失敗時に呼び出される処理 
        /// </summary>
        /// <param name="sender">イベント発生元</param>  
        /// <param name="e">イベントデータ</param>  
        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }
        #endregion
        
        #region FormatDuration() Duration 情報整形時の処理 
        /// <summary>
        /// Duration 情報整形時の処理
        /// </summary>
        /// <param name="duration">再生時間</param>  
        /// <returns>フォーマット済み文字列</returns>
        private string FormatDuration(Duration duration)
        {
            // A known length is formatted directly. Otherwise the string form is tried against
            // h:mm:ss.fffffff, then Automatic and Forever give "00:00".
            if (duration.HasTimeSpan)
            {
                return this.FormatTimeSpan(duration.TimeSpan);
            }

            string durationString = duration.ToString();
            TimeSpan timeSpan;
            if (TimeSpan.TryParseExact(durationString, @"h\:mm\:ss\.fffffff", null, out timeSpan))
            {
                return this.FormatTimeSpan(timeSpan);
            }
            if (duration == Duration.Automatic)
            {
                return "00:00";
            }
            if (duration == Duration.Forever)
            {
                return "00:00";
            }

            // This is the last fallback and keeps only the text before the first ".". For example,
            // "1:02:03.5" fails the exact seven-digit pattern and yields "1:02:03".
            string[] splitted = durationString.Split(new[] { @"." }, StringSplitOptions.RemoveEmptyEntries);
            return splitted[0];
        }
        #endregion
        
        #region FormatTimeSpan() txtDuration:時間情報フォーマット時の処理 
        /// <summary>
        /// txtDuration:時間情報フォーマット時の処理
        /// </summary>
        /// <param name="timeSpan">時間</param>  
        /// <returns>
        /// フォーマット済み文字列
        /// </returns>
        private string FormatTimeSpan(TimeSpan timeSpan)
        {
            var sb = new System.Text.StringBuilder();
            // Hours is the 0–23 component, so whole days are not shown. For example, 1:02:03 gives
            // "1:02:03", and 0:02:03 gives "02:03".
            if (0 < timeSpan.Hours)
            {
                sb.AppendFormat("{0:h\\:}", timeSpan);
            }
            sb.AppendFormat("{0:mm\\:ss}", timeSpan);

            return sb.ToString();
        }
        #endregion
        
        #region SliderInitialize() スライダー初期化処理 
        /// <summary>
        /// スライダー初期化処理
        /// </summary>  
        /// <returns>none</returns>
        private void SliderInitialize()
        {
            // Clicking the track moves the thumb straight to the click point instead of stepping
            // toward it.
            slTime.IsMoveToPointEnabled = true;

            SliderTickInitialize();

            // Slider units are milliseconds, so a keyboard step moves the thumb by 1 ms.
            this.slTime.SmallChange = this.slTime.LargeChange = 1;

            slTime.Value = 0;
        }
        #endregion
        
        #region SliderTickInitialize() スライダー範囲決定処理 
        /// <summary>
        /// スライダー範囲決定処理
        /// </summary>  
        /// <returns>none</returns>
        private void SliderTickInitialize()
        {
            // Any error while setting the range is logged and not rethrown, so OnMediaOpened still
            // goes on to set the duration text.
            try
            {
                // A maximum of 1 is used when no element is set or the parsed length is not
                // positive. Automatic and Forever use MaxWhenNoDuration (0) instead.
                const int minDuration = 1;

                this.slTime.Minimum = 0;
                if (this.mediaView == null)
                {
                    this.slTime.Maximum = minDuration;
                    return;
                }

                Duration duration = this.mediaView.NaturalDuration;

                if (duration.HasTimeSpan)
                {
                    // The maximum is in milliseconds, the same unit SliderUpdate and
                    // slTime_MouseUp use. For example, a length of 2:30 gives 150000.
                    this.slTime.Maximum = mediaView.NaturalDuration.TimeSpan.TotalMilliseconds;
                    Logger.Info("The content's duration is " + duration + ".");
                }
                else
                {
                    Logger.Info("The content's duration is " + duration + ".");
                    if (duration == Duration.Automatic)
                    {
                        this.slTime.Maximum = MaxWhenNoDuration;
                        return;
                    }
                    if (duration == Duration.Forever)
                    {
                        this.slTime.Maximum = MaxWhenNoDuration;
                        return;
                    }

                    string durationString = duration.ToString();
                    TimeSpan timeSpan;

                    #region 面倒なので，すべてMillisecondsに集約させる条件分岐管理
                    if (TimeSpan.TryParseExact(durationString, @"h\:mm\:ss\.fffffff", null, out timeSpan))
                    {
                        //h\:mm\:ss\.fffffff
                        this.slTime.Maximum = timeSpan.TotalMilliseconds;
                    }
                    else
                    {
                        string[] separators = new[] {@":", @"."};
                        // The fallback splits on ":" and "." and weights the pieces as hours,
                        // minutes, seconds and milliseconds. For example, "1:02:03.5" gives
                        // 3600000 + 120000 + 3000 + 5 = 3723005, with the fractional "5" counted
                        // as 5 ms.
                        string[] splitted = durationString.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                        int[] msValueList = {3600000, 60000, 1000, 1};

                        double maxValue = 0;
                        int counter;
                        for (counter = 0; counter < msValueList.Length; counter++)
                        {
                            // If there are fewer than four pieces, a warning is logged and the sum
                            // stops there. A piece that is not an integer adds nothing.
                            if (splitted.Length <= counter)
                            {
                                Logger.WarnFormat("durationString {0} is unexpected format. (dur, expected) = ({1} < {2})",
                                                  durationString, splitted.Length, msValueList.Length);
                                break;
                            }

                            int partly;
                            if (Int32.TryParse(splitted[counter], out partly))
                            {
                                maxValue += partly*msValueList[counter];
                            }
                        }

                        // For example, "0:00:00" gives three pieces that sum to 0, so the maximum
                        // falls back to 1.
                        if (maxValue <= 0)
                        {
                            this.slTime.Maximum = minDuration;
                        }
                        else
                        {
                            this.slTime.Maximum = maxValue;
                        }
                    }
                    #endregion 面倒なので，すべてMillisecondsに集約させる条件分岐管理
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error has occurred.", ex);
            }
        }
        #endregion

        #region SliderUpdate() スライダー更新処理 
        /// <summary>
        /// スライダー更新処理
        /// </summary>  
        /// <returns>none</returns>
        private void SliderUpdate(object sender, EventArgs e)
        {
            if (this.mediaView == null)
            {
                return;
            }

            // A position past the slider maximum leaves the slider and position text unchanged.
            // With a maximum of 0 (Automatic or Forever), every position after the start is
            // skipped.
            if (this.mediaView.Position.TotalMilliseconds > this.slTime.Maximum)
            {
                return;
            }

            // The slider value is the position in milliseconds, matching the range set in
            // SliderTickInitialize.
            this.slTime.Value = this.mediaView.Position.TotalMilliseconds;

            this.txtCurrentPosition.Text = this.FormatTimeSpan(this.mediaView.Position);
        }
        #endregion
        
        #region slTime_MouseUp() スライダードラッグ終了時の処理
        /// <summary>
        /// スライダードラッグ終了時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>  
        /// <param name="e">イベントデータ</param>  
        private void slTime_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.mediaView == null)
            {
                return;
            }

            // The slider value is in milliseconds, and one millisecond is 10,000 ticks. For
            // example, a value of 1500.7 floors to 15007000 ticks, which is 1.5007 s.
            this.mediaView.Position = new TimeSpan((long)Math.Floor(this.slTime.Value * 10000));  
            this.txtCurrentPosition.Text = this.FormatTimeSpan(this.mediaView.Position);
            
            // Marking the event handled stops it from bubbling further once the seek is done.
            e.Handled = true;
        }
        #endregion
        
        #region StartPlay() メディアエレメントの初期化
        /// <summary>
        /// メディアエレメントの初期化
        /// </summary>
        /// <returns>none</returns>
        public void StartPlay()
        {
            // Without an element or a URI, the method returns silently, and the button image and
            // isPlaying are left as they were.
            if (this.MediaView == null)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(this.PlayUri))
            {
                return;
            }
            
            // Source is always reassigned, so calling this while media is playing starts the URI
            // again from the beginning.
            this.MediaView.Source = new Uri(this.PlayUri);
            this.MediaView.Play();
            this.PlayAndStopImageToPause();
            isPlaying = true;
        }
        #endregion
        
        #region StartPlay(uri) メディアエレメントの初期化
        /// <summary>
        /// メディアエレメントの初期化
        /// </summary>
        /// <param name="uri">初期化するメディアエレメントの URL</param>
        /// <returns>none</returns>
        public void StartPlay(string uri)
        {
            // The URI is stored so that later play clicks near position 0 reload the same source.
            this.PlayUri = uri;
            this.StartPlay();
        }
        #endregion
    }
}
