/*
 * Builds a row with a label, an editable combo box of registered server URLs and a change button.
 * Initialize must be called first: it stores the context, fills the list from the settings' server
 * entries and shows the current base URL. On click, the typed URL is normalized and checked. If it
 * differs from the current server, it is appended when new and marked as the only selected entry.
 * The settings are then saved through a message, the service is asked to switch server, and
 * ServerChanged is raised.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Setting
{
    /// <summary>
    /// 接続先サーバーの設定。登録済みのURLから選ぶか新しいURLを入力し、接続先を切り替える。
    /// </summary>
    public class BspfServerSetting : UserControl
    {
        private readonly ComboBox cbServerUrl = new ComboBox { IsEditable = true, MinWidth = 300 };

        public IBspfContext Context { get; private set; }

        /// <summary>
        /// 接続先が切り替わったとき
        /// </summary>
        public event EventHandler ServerChanged;

        public BspfServerSetting()
        {
            var button = new Button { Content = "変更" };
            button.Click += BtnChange_Click;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new Label { Content = "サーバー" });
            panel.Children.Add(cbServerUrl);
            panel.Children.Add(button);
            Content = panel;
        }

        public void Initialize(IBspfContext c)
        {
            Context = c;
            cbServerUrl.ItemsSource = ((BspfSettingDto)c.Settings).UrlListBaseOfServerObjectList.Select(s => s.Url).ToList();
            cbServerUrl.Text = c.Settings.UrlBaseOfServer;
        }

        private void BtnChange_Click(object sender, RoutedEventArgs e)
        {
            // Outer spaces and every trailing slash are removed, so a value typed with one leading
            // space and two trailing slashes is compared without them. Null text becomes empty and
            // then fails the URI check.
            var url = (cbServerUrl.Text ?? "").Trim().TrimEnd('/');
            // Clicks are ignored before Initialize, for relative or malformed URLs, and when the
            // URL equals the current server.
            if (Context == null || !Uri.IsWellFormedUriString(url, UriKind.Absolute) || url == Context.Settings.UrlBaseOfServer)
            {
                return;
            }
            // The chosen URL becomes the only selected entry; a new one is appended.
            var settings = (BspfSettingDto)Context.Settings;
            var list = settings.UrlListBaseOfServerObjectList;
            if (!list.Any(s => s.Url == url))
            {
                // The new Id is one more than the largest existing Id, or 1 for an empty list.
                // Existing Ids 1, 2 and 5 give 6.
                list.Add(new BspfSettingDto.ServerEntity { Id = list.Count == 0 ? 1 : list.Max(s => s.Id) + 1, Url = url });
            }
            foreach (var s in list)
            {
                s.Selected = s.Url == url;
            }
            settings.UrlListBaseOfServerObjectList = list;
            Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_SAVE_SETTING, null));
            Context.Service.RequestServerChanged(new Server { Origin = url }, Context);
            ServerChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
