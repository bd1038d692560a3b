/*
 * Folder picker window. It has a path box that starts at the app's user folder, a button that
 * opens the Windows Forms folder browser, and OK and Cancel buttons. After closing, IsOk is true
 * only if OK was pressed on an existing folder, and SelectedPath holds the text box value.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace TechTrader
{
    /// <summary>
    /// 選擇資料夾 (版面儲存/開啟)
    /// </summary>
    public class FloderDialogControl : Window
    {
        private TextBox txt_path = new TextBox() { Width = 300, Margin = new Thickness(4) };
        public bool IsOk = false;
        /// <summary>
        /// Controls whether the browser offers a new-folder button.
        /// </summary>
        public bool ShowNewFolder = true;
        public string SelectedPath { get { return txt_path.Text; } set { txt_path.Text = value; } }

        public FloderDialogControl()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SelectedPath = Prop.AppUsersPath;
            Button btn_browse = new Button() { Content = "...", Width = 30, Margin = new Thickness(4) };
            Button btn_ok = new Button() { Content = Func.GetResource("TechTrader.k58"), Width = 70, Margin = new Thickness(4), IsDefault = true };
            Button btn_cancel = new Button() { Content = Func.GetResource("TechTrader.k59"), Width = 70, Margin = new Thickness(4), IsCancel = true };
            btn_browse.Click += btn_browse_Click;
            // OK on a path that does not exist still closes the window, with IsOk false; Cancel
            // also leaves IsOk false.
            btn_ok.Click += (s, e) => { IsOk = Directory.Exists(SelectedPath); Close(); };
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            foreach (UIElement ui in new UIElement[] { txt_path, btn_browse, btn_ok, btn_cancel })
                panel.Children.Add(ui);
            Content = panel;
        }

        private void btn_browse_Click(object sender, RoutedEventArgs e)
        {
            // The browser starts at the typed path and uses the window title as its description.
            // The text box changes only when the browser returns OK.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog() { Description = Title, ShowNewFolderButton = ShowNewFolder, SelectedPath = SelectedPath })
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    SelectedPath = dlg.SelectedPath;
            }
        }
    }
}
