/*
 * Builds a modal message box in code: a wrapping text block above an OK button, with Cancel added
 * only for the close-all-positions type. For types 2, 4, 5, 7, 8 and 9 the text comes from a
 * resource; for every other type the caller fills text1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace Order
{
    /// <summary>
    /// 訊息/確認視窗 (type: MessageType 或 _DialogWindowType; 6/OrderError/DialogType.Yes 由呼叫端填 text1)
    /// </summary>
    public class DialogWindow : Window
    {
        public enum _DialogWindowType { OrderError = 1 }
        public enum DialogType { Yes }
        public enum MessageType { MSG_TYPE_2_CLOSE_ALL_POS = 2, MSG_TYPE_6_COMMON_WARNING = 6, MSG_TYPE_8_RELOAD_POSITION_FAIL_TIMEOUT = 8, MSG_TYPE_9_NOT_HAVE_ENOUGH_POS_TO_EXCUTE = 9 }

        public TextBlock text1 = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(20, 14, 20, 14) };

        /// <summary>
        /// The DialogType overload passes type 0. That type matches no resource key and no Cancel
        /// case, so text1 stays empty for the caller to fill.
        /// </summary>
        public DialogWindow(DialogType type, bool showButton, string appName, string param1) : this(0, showButton, appName, param1) { }

        public DialogWindow(int type, bool showButton, string appName = "", string param1 = "")
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 300;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (Array.IndexOf(new int[] { 2, 4, 5, 7, 8, 9 }, type) >= 0)
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k0" + type).ToString();

            Button btn_ok = new Button { Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString(), IsDefault = true, MinWidth = 80, Margin = new Thickness(6, 0, 6, 0) };
            Button btn_cancel = new Button { Content = Func.GetResource("OrderManager.DialogWindow.k03").ToString(), IsCancel = true, MinWidth = 80, Margin = new Thickness(6, 0, 6, 0) };
            // Setting DialogResult closes the window, which only works for a window opened with
            // ShowDialog. Cancel, being IsCancel, closes the window with false.
            btn_ok.Click += (s, e) => DialogResult = true;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 12), Children = { btn_ok } };
            if (type == (int)MessageType.MSG_TYPE_2_CLOSE_ALL_POS)
                buttons.Children.Add(btn_cancel);
            // When showButton is false the whole row is hidden, including OK.
            if (!showButton)
                buttons.Visibility = Visibility.Collapsed;
            Content = new StackPanel { Children = { text1, buttons } };
        }
    }
}
