/*
 * A modal confirmation dialog for one position, with the PositionData as DataContext. Three radio
 * buttons choose price_type (0, 1 or 2), and an up-down control sets tick. Both are public fields
 * for the caller to read after the dialog closes. Enter, Escape and the OK/Cancel buttons set
 * DialogResult. Title and message text are filled from resources once the dispatcher is idle. The
 * window template's close button and title bar are hooked up when present.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using I4Framework;

namespace KeyTrader.Trade
{
    /// <summary>
    /// PositionConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PositionConfirmWindow : Window
    {
        /// <summary>
        /// 0, 1 and 2 stand for radio1, radio2 and radio3. It is updated on click or focus of each
        /// button.
        /// </summary>
        public int price_type = 0;

        /// <summary>
        /// Changes only when the up-down control has a value, so clearing it keeps the last tick.
        /// </summary>
        public int tick = 1;

        public PositionConfirmWindow(PositionData pdata)
        {
            InitializeComponent();
            this.DataContext = pdata;
            this.Icon = Application.Current.MainWindow.Icon;
            this.PreviewKeyDown += PositionConfirmWindow_PreviewKeyDown;
            this.btn_ok.Click += btn_ok_Click;
            this.btn_cancel.Click += btn_cancel_Click;
            this.radio1.Click += radio1_Click;
            this.radio1.GotFocus += radio1_GotFocus;
            this.radio2.Click += radio2_Click;
            this.radio2.GotFocus += radio2_GotFocus;
            this.radio3.Click += radio3_Click;
            this.radio3.GotFocus += radio3_GotFocus;
            this.intUpDown_tick.ValueChanged += intUpDown_tick_ValueChanged;

            FocusManager.SetFocusedElement(Application.Current.MainWindow, radio1);

            // Deferred to ContextIdle. A failed resource lookup is logged and leaves the default
            // title.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    Title = String.Format("{0}({1})", Func.GetResource("KeyTrader.PositionConfirm.k11"), pdata.Product);
                    LabelMessage.Text = String.Format("{0} {1} {2}",
                        Func.GetResource("KeyTrader.PositionConfirm.k010"), pdata.Product, Func.GetResource("KeyTrader.PositionConfirm.k011"), pdata.Product);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        private void PositionConfirmWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Relies on the window being shown with ShowDialog, where setting DialogResult
                // also closes it.
                DialogResult = false;
            }
            else if (e.Key == Key.Return)
            {
                // Enter confirms unless the cancel button has keyboard focus.
                DialogResult = !btn_cancel.IsKeyboardFocused;
            }
        }

        private void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (intUpDown_tick.Value.HasValue)
                tick = intUpDown_tick.Value.Value;
        }

        private void radio1_Click(object sender, RoutedEventArgs e)
        {
            if (radio1.IsChecked == true)
            {
                price_type = 0;
            }
        }

        /// <summary>
        /// Checking the radio on focus lets keyboard navigation pick a price type without a click.
        /// The Click handlers cover mouse use.
        /// </summary>
        private void radio1_GotFocus(object sender, RoutedEventArgs e)
        {
            radio1.IsChecked = true;
            price_type = 0;
        }

        private void radio2_Click(object sender, RoutedEventArgs e)
        {
            if (radio2.IsChecked == true)
            {
                price_type = 1;
            }
        }

        private void radio2_GotFocus(object sender, RoutedEventArgs e)
        {
            radio2.IsChecked = true;
            price_type = 1;
        }

        private void radio3_Click(object sender, RoutedEventArgs e)
        {
            if (radio3.IsChecked == true)
            {
                price_type = 2;
            }
        }

        private void radio3_GotFocus(object sender, RoutedEventArgs e)
        {
            radio3.IsChecked = true;
            price_type = 2;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public override void OnApplyTemplate()
        {
            // Each template part is optional, and its handler is attached only when the part
            // exists.
            var closeButton = this.GetTemplateChild("PART_Close") as Button;
            if (closeButton != null) closeButton.Click += btn_close_Click;
            var border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null) border.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing on the template's title bar lets the window be dragged.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, which ShowDialog then reports as false.
            Close();
        }
    }
}
