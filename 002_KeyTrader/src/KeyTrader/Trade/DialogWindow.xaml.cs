/*
 * A modal confirmation or notice window whose texts, button captions and OK-button style are
 * chosen by an integer type code given to the constructor, with strings looked up through
 * Func.GetResource. The window closes only by setting DialogResult, from the OK or Cancel button
 * or from the Escape and Enter keys, so the caller reads the outcome from ShowDialog. The public
 * string fields are stored for callers and are not read here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using I4Framework;

namespace KeyTrader.Trade
{
    /// <summary>
    /// DialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// Layout code; only values 1 to 5 change the texts, and any other value leaves the XAML
        /// defaults in place.
        /// </summary>
        private int m_type = 0;
        public string ExeFileName = "";
        public string appId = "";
        public string appName = "";
        public string appCate = "";
        public string statusCode = "";
        public string timeStamp = "";
        /// <summary>
        /// Unlike the other fields, this one starts as the string "0" rather than empty.
        /// </summary>
        public string force_update = "0";

        public DialogWindow(int type,bool showButton = true, string appName = "",string param1 = "")
        {
            InitializeComponent();

            m_type = type;

            // PreviewKeyDown tunnels, so the window sees Escape and Enter before the focused
            // button handles them.
            this.PreviewKeyDown += new KeyEventHandler(DialogWindow_PreviewKeyDown);
            this.btn_ok.Click += new System.Windows.RoutedEventHandler(btn_ok_Click);
            this.btn_cancel.Click += new System.Windows.RoutedEventHandler(btn_cancel_Click);

            if (!showButton)
            {
                // Hidden keeps the panel's layout space, so the dialog size does not change when
                // buttons are hidden.
                stackPanel_buttons.Visibility = Visibility.Hidden;                
            }

            //判断应用程序窗口位置
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                // A minimized or hidden main window cannot serve as a visible reference point, so
                // the dialog is centered on screen instead.
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (System.Windows.Application.Current.MainWindow.Visibility == System.Windows.Visibility.Hidden)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // CenterOwner positions relative to the Owner property, which the caller has to
                // set for this to take effect.
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            if (m_type == 1)
            {
                text1.Text = Func.GetResource("KeyTrader.DialogWindow.k03", "").ToString();
                text2.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("KeyTrader.DialogWindow.k01", "").ToString();
                btn_cancel.Content = Func.GetResource("KeyTrader.DialogWindow.k02", "").ToString();
                btn_ok.Style = Func.GetResource("RedButton", null) as System.Windows.Style;
                return;
            }
            else if (m_type == 2)
            {
                text1.Text = Func.GetResource("KeyTrader.DialogWindow.k04", "").ToString();
                text2.Text = Func.GetResource("KeyTrader.DialogWindow.k05", "").ToString();
                text3.Text = Func.GetResource("KeyTrader.DialogWindow.k06", "").ToString();
                btn_ok.Content = Func.GetResource("KeyTrader.DialogWindow.k01", "").ToString();
                btn_cancel.Content = Func.GetResource("KeyTrader.DialogWindow.k02", "").ToString();
                btn_ok.Style = Func.GetResource("RedButton", null) as System.Windows.Style;
            }
            else if (m_type == 3)      //改价失败
            {
                // Unlike the other lookups, this one passes a non-empty second argument to
                // Func.GetResource.
                text1.Text = Func.GetResource("KeyTrader.DialogWindow.k07", "Change Price/Quantity Fail").ToString();
                text2.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                btn_ok.Content = Func.GetResource("KeyTrader.DialogWindow.k01", "").ToString();
                // Single-button notice: with Cancel hidden it cannot hold focus, so Enter always
                // returns true.
                btn_cancel.Visibility = Visibility.Hidden;
            }
            else if (m_type == 4)
            {
                text1.Text = Func.GetResource("KeyTrader.DialogWindow.k09", "").ToString();
                text2.Text = Func.GetResource("KeyTrader.DialogWindow.k10", "").ToString();
                text3.Text = Func.GetResource("KeyTrader.DialogWindow.k11", "").ToString();
                btn_ok.Content = Func.GetResource("KeyTrader.DialogWindow.k01", "").ToString();
                btn_cancel.Content = Func.GetResource("KeyTrader.DialogWindow.k02", "").ToString();
                btn_ok.Style = Func.GetResource("RedButton", null) as System.Windows.Style;
            }
            else if (m_type == 5)
            {
                // Like type 3 this shows one button, but it also gets the red OK style.
                text1.Text = Func.GetResource("KeyTrader.DialogWindow.k12", "").ToString();
                btn_ok.Content = Func.GetResource("KeyTrader.DialogWindow.k01", "").ToString();
                btn_ok.Style = Func.GetResource("RedButton", null) as System.Windows.Style;
                text2.Visibility = Visibility.Hidden;
                text3.Visibility = Visibility.Hidden;
                btn_cancel.Visibility = Visibility.Hidden;
            }
        }
        void DialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape returns false, the same result as pressing Cancel.
                this.DialogResult = false;                
            }
            else if (e.Key == Key.Enter)
            {
                // Enter confirms unless Cancel has keyboard focus; for example, after tabbing onto
                // Cancel, Enter returns false.
                this.DialogResult = !btn_cancel.IsKeyboardFocused;
            }
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and becomes the return value of
            // ShowDialog.
            this.DialogResult = false;            
        }
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
