/*
 * Hosts the order box as a reusable dialog owned by the application's main window. Closing is
 * intercepted, so the window is hidden rather than destroyed. The custom template's close button
 * and title bar are wired up to close and drag it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace KeyTrader.Trade
{
    /// <summary>
    /// OrderBoxWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBoxWindow : Window
    {
        public OrderBoxWindow()
        {
            InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.Title = (Func.GetResource("KeyTrader.OrderBox.s10","Order Box")).ToString();
            this.Closing += new System.ComponentModel.CancelEventHandler(OrderBoxWindow_Closing);
            // A minimized or hidden owner gives no useful area to center over, so the window
            // centers on the screen; otherwise it centers on its owner.
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Minimized)
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else if (System.Windows.Application.Current.MainWindow.Visibility == Visibility.Hidden)
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            
        }
        /// <summary>
        /// Cancelling after Hide keeps this instance alive for reuse. btn_close_Click also ends up
        /// here, because Close raises Closing.
        /// </summary>
        void OrderBoxWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Template parts are looked up by name and hooked only when found. Any exception is logged
        /// through SystemLogger at Info level instead of propagating.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btnclose = this.GetTemplateChild("PART_Close") as Button;
                if (btnclose != null)
                {
                    btnclose.Click += new RoutedEventHandler(btn_close_Click);
                }
                Border tb = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (tb != null)
                {
                    tb.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {I4Framework.Func.SystemLogger((I4Framework.Define.LogStatus.Info), this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, which holds here because this handler
            // runs on MouseLeftButtonDown.
            this.DragMove();
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
