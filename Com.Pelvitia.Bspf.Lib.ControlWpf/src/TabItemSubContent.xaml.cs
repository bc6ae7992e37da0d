/*
 * A smaller tab item content with the same loading and main switching as the main tab content. It
 * also shows a label on its button, shortened to a fixed length. While loading, the main view is
 * hidden instead of collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// TabItemSubContent.xaml の相互作用ロジック
    /// </summary>
    public partial class TabItemSubContent : UserControl, ITabItemContent
    {
        /// <summary>
        /// 文字列を省略しない最大文字数
        /// </summary>
        public const int LENGTH_LABEL_CHARS = 7;
        /// <summary>
        /// Holds the full text, so the Label getter returns it untruncated even when the button
        /// shows a shortened form.
        /// </summary>
        private string _label;

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                // A null label is shown as an empty string.
                var s = (_label == null ? string.Empty : value.ToString());
                // A label longer than 7 characters is cut and gets an ellipsis, so "ABCDEFGHIJ"
                // (10 characters) becomes "ABCDEFG...". A label of exactly 7 characters is shown
                // unchanged.
                if (s.Length > LENGTH_LABEL_CHARS)
                {
                    s = s.Substring(0, LENGTH_LABEL_CHARS) + "...";
                }
                this.btnMain.Content = s;
            }
        }
        public Button ButtonMain
        {
            get { return this.btnMain; }
        }
        
        public TabItemSubContent()
        {
            InitializeComponent();
        }

        public void ShowLoading()
        {
            // Hidden, unlike Collapsed, keeps the main view's layout space, so the control keeps
            // its size while the spinner shows.
            this.MainView.Visibility = Visibility.Hidden;
            this.LoadingView.Visibility = Visibility.Visible;

            var da = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(2.5)))
            {
                AutoReverse = false,
                RepeatBehavior = RepeatBehavior.Forever
            };
            
            RotateTransform rotateTransform = new RotateTransform();
            this.LoadingView.RenderTransform = rotateTransform;
            this.LoadingView.RenderTransformOrigin = new Point(.5, .5);
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, da);
        }

        public void ShowMain()
        {
            this.MainView.Visibility = Visibility.Visible;
            // Collapsing the loading view means it takes no layout space while the main view is
            // shown.
            this.LoadingView.Visibility = Visibility.Collapsed;
        }
    }
}
