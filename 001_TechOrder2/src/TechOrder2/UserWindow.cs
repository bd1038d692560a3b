/*
 * Reusable confirmation box. SetContent hosts a control and SetButtonText labels the confirm
 * button. Every way of closing hides the window and records in isOK whether confirm was chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace TechOrder2
{
    /// <summary>
    /// 確認視窗 (BaseItem.chkWin): 內容 + 確認/取消, 關閉時隱藏以便重用
    /// </summary>
    public class UserWindow : Window
    {
        public bool isOK = false;
        ContentControl host = new ContentControl { Margin = new Thickness(4) };
        /// <summary>
        /// IsDefault lets Enter press confirm, just as IsCancel lets Escape press Cancel.
        /// </summary>
        Button btn_ok = new Button { MinWidth = 60, Margin = new Thickness(4), IsDefault = true };

        public UserWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Button btn_cancel = new Button { Content = "Cancel", MinWidth = 60, Margin = new Thickness(4), IsCancel = true };
            btn_ok.Click += (s, e) => close(true);
            btn_cancel.Click += (s, e) => close(false);
            // While the window is visible, a close request is cancelled and treated as a cancel,
            // so the instance survives for reuse.
            Closing += (s, e) => { if (IsVisible) { e.Cancel = true; close(false); } };
            Content = new StackPanel { Children = { host, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { btn_ok, btn_cancel } } } };
        }

        void close(bool ok)
        {
            isOK = ok;
            // Clearing the host detaches the shown control so it can be placed elsewhere next
            // time.
            host.Content = null;
            Hide();
        }

        public void SetButtonText(string text)
        {
            btn_ok.Content = text;
        }

        public void SetContent(UserControl uc)
        {
            host.Content = uc;
        }
    }
}
