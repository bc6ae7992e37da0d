/*
 * A tab item content control that switches between a main view and a loading view. ShowLoading
 * collapses the main view and starts an endless rotation of the loading view, and ShowMain changes
 * the visibility back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// TabItemMainContent.xaml の相互作用ロジック
    /// </summary>
    public partial class TabItemMainContent : UserControl, ITabItemContent
    {
        public TabItemMainContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gives callers access to the btnMain button defined in the XAML.
        /// </summary>
        public Button ButtonMain
        {
            get { return this.btnMain; }
        }

        public void ShowLoading()
        {
            this.MainView.Visibility = Visibility.Collapsed;
            this.LoadingView.Visibility = Visibility.Visible;

            // Turns 0 to 360 degrees in 2.5 seconds, then restarts at 0 without reversing, so the
            // spinner turns steadily.
            var da = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(2.5)))
            {
                AutoReverse = false, RepeatBehavior = RepeatBehavior.Forever
            };

            // Each call creates a new transform and animation, replacing the transform assigned by
            // the previous call.
            RotateTransform rotateTransform = new RotateTransform();
            this.LoadingView.RenderTransform = rotateTransform;
            // Rotates around the centre of the view instead of its top-left corner.
            this.LoadingView.RenderTransformOrigin = new Point(.5, .5);
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, da);
        }

        public void ShowMain()
        {
            this.MainView.Visibility = Visibility.Visible;
            this.LoadingView.Visibility = Visibility.Collapsed;
        }
    }
}
