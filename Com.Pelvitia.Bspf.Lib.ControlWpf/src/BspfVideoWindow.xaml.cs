/*
 * Holds a BspfVideoView in a window, and the static ReplaceNewSingleInstance keeps at most one
 * such window, closing the previous one before creating the next. ActiveSameDocument lets callers
 * bring the current window to the front when it already plays content with the same ContentUuid,
 * instead of opening another. Playback starts in the constructor only when a URL is given and
 * autostart is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// Interaction logic for BspfVideoWindow.xaml
    /// </summary>
    public partial class BspfVideoWindow : Window
    {
        /// <summary>
        /// The window last created by ReplaceNewSingleInstance; its Closed handler clears it.
        /// </summary>
        private static BspfVideoWindow InstanceStatic;
        public static BspfVideoWindow ReplaceNewSingleInstance(
            String url = null, bool autostart = true, Content c = null)
        {
            if (InstanceStatic != null)
            {
                InstanceStatic.Close();
                InstanceStatic = null;
            }
            InstanceStatic = new BspfVideoWindow(url, autostart, null);
            InstanceStatic.PlayingContent = c;

            InstanceStatic.Closed += (s, e) =>
            {
                // The field is cleared only if the closing window is still the current one, so an
                // older window closing cannot clear its successor.
                if (InstanceStatic == s)
                {
                    InstanceStatic = null;
                }
            };
            return InstanceStatic;
        }


        /// <summary>
        /// return true if active same document
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool ActiveSameDocument(Content c)
        {
            if (c == null)
            {
                return false;
            }
            var w = InstanceStatic;
            // w.Content is the window's own WPF content property, separate from PlayingContent.
            if (w == null || w.Content == null || w.PlayingContent == null)
            {
                return false;
            }
            // The window is activated only when the ContentUuid values match; otherwise false is
            // returned and nothing changes.
            var sameContent = w.PlayingContent.ContentUuid == c.ContentUuid;
            if (!sameContent)
            {
                return sameContent;
            }
            w.Activate();
            return sameContent;
        }

        public Content PlayingContent { get; set; }
        public BspfVideoWindow(String url = null, bool autostart = true, Content c = null)
        {
            InitializeComponent();
            PlayingContent = c;
            // With no URL the window opens without starting playback.
            if (String.IsNullOrEmpty(url))
            {
                return;
            }

            if (autostart)
            {
                this.videoView.StartPlay(url);
            }
        }
    }
}
