/*
 * A modal dialog for editing an order's price and quantity. Its string properties raise
 * PropertyChanged only when the value really changes, and the window is its own DataContext for
 * the bindings. On load it reads the tick size of Symbol into m_priceInterval, hides the strike
 * price row when it is empty, and focuses the price text. Quantity changes by 1 and never goes
 * below 0. Price changes by one tick, using the Util conversions. Both change through the spin
 * buttons, the Left/Right keys or the mouse wheel. Return, Escape, OK and Cancel set DialogResult
 * and close the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using KeyTraderControls;
using TCoreAPI;
using I4Framework;

namespace KeyTrader.Trade
{
    /// <summary>
    /// EditOrderWindow.xaml 的互動邏輯
    /// </summary>
    public partial class EditOrderWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// These back the bound properties. Each setter compares with == and returns early, so
        /// assigning an equal string raises no notification.
        /// </summary>
        private string _Contract, _StrikePrice, _OrderType, _TimeInForce, _Price, _Qty;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public string Contract
        {
            get { return _Contract; }
            set
            {
                if (_Contract == value) return;
                _Contract = value;
                Notify("Contract");
            }
        }
        public string StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                if (_StrikePrice == value) return;
                _StrikePrice = value;
                Notify("StrikePrice");
            }
        }
        public string OrderType
        {
            get { return _OrderType; }
            set
            {
                if (_OrderType == value) return;
                _OrderType = value;
                Notify("OrderType");
            }
        }
        public string TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (_TimeInForce == value) return;
                _TimeInForce = value;
                Notify("TimeInForce");
            }
        }
        public string Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }
        public string Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value) return;
                _Qty = value;
                Notify("Qty");
            }
        }

        public EditOrderWindow()
        {
            InitializeComponent();

            // The window binds to itself. The price and quantity boxes are set explicitly so their
            // two-way bindings reach Price and Qty.
            this.DataContext = this;
            //for editing values
            TextPrice.DataContext = this;
            TextQty.DataContext = this;

            // Owning the main window keeps the dialog above it.
            Owner = Application.Current.MainWindow;

            this.Loaded += EditOrderWindow_Loaded;
            this.PreviewKeyDown += EditOrderWindow_PreviewKeyDown;

            TextQty.Spin += TextQty_Spin;
            TextQty.PreviewKeyDown += TextQty_PreviewKeyDown;
            TextQty.PreviewMouseWheel += TextQty_PreviewMouseWheel;

            TextPrice.Spin += TextPrice_Spin;
            TextPrice.PreviewKeyDown += TextPrice_PreviewKeyDown;
            TextPrice.PreviewMouseWheel += TextPrice_PreviewMouseWheel;

            // Closing on the mouse press, not on Click, ends the dialog before the button's own
            // click processing runs.
            ButtonOK.PreviewMouseLeftButtonDown += ButtonOK_PreviewMouseLeftButtonDown;
            ButtonCancel.PreviewMouseLeftButtonDown += ButtonCancel_PreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// Holds the tick size. It stays 0 unless TickSize parses, and 0 disables price stepping in
        /// CalcTickPrice.
        /// </summary>
        decimal m_priceInterval = 0;
        /// <summary>
        /// Must be assigned before the window loads, because EditOrderWindow_Loaded reads it to
        /// look up the tick size.
        /// </summary>
        public string Symbol;
        private void EditOrderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Symbol != string.Empty)
            {
                var tsize = Util.GetInstrumentInfo(Symbol).TickSize;

                if (decimal.TryParse(tsize, out m_priceInterval))
                {
                    decimal.TryParse(tsize, out m_priceInterval);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.Warn, this, "TickSize error!! symbol=" + Symbol);
                }
            }

            // When StrikePrice is the empty string, both its title and its value are collapsed.
            if (_StrikePrice == string.Empty)
            {
                TitleStrikePrice.Visibility = Visibility.Collapsed;
                DataStrikePrice.Visibility = Visibility.Collapsed;
            }

            // TextPrice is a composite control, so the inner TextBox is found to give focus and
            // select all text, letting typing replace the price at once.
            TextBox tb = Common.FindVisualChild<TextBox>(TextPrice);
            if (tb != null)
            {
                tb.Focus();
                Keyboard.Focus(tb);
                tb.SelectAll();
            }
        }

        private void EditOrderWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter confirms unless the Cancel button has keyboard focus, so Enter on Cancel
                // cancels.
                DialogResult = !ButtonCancel.IsKeyboardFocused;
                this.Close();
            }
            else if (e.Key == Key.Escape)
            {
                DialogResult = false;
                this.Close();
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // This tunnelling handler runs before the text boxes' own. If focus moves, the key
                // is marked handled and their handlers are skipped. If not, those handlers swallow
                // Up/Down themselves.
                MoveToNextUIElement(e);
            }
        }

        private void MoveToNextUIElement(KeyEventArgs e)
        {
            // Creating a FocusNavigationDirection object and setting it to a local field that contains the direction selected.
            FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;

            // Down moves to the next element, and Up moves back. Shift alone, with no other
            // modifier, reverses either key, so Shift+Down also moves back.
            if (Keyboard.Modifiers.Equals(ModifierKeys.Shift))
                focusDirection = FocusNavigationDirection.Previous;
            else if (e.Key == Key.Up)
                focusDirection = FocusNavigationDirection.Previous;

            // MoveFocus takes a TraveralReqest as its argument.
            TraversalRequest request = new TraversalRequest(focusDirection);

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (elementWithFocus != null)
            {
                // The key is marked handled only when focus actually moved.
                if (elementWithFocus.MoveFocus(request))
                {
                    e.Handled = true;
                }
            }
        }

        private void CalcQty(int diff)
        {
            try
            {
                // Non-numeric or empty text makes int.Parse throw, which is logged and leaves the
                // text unchanged. For example, "5" with -1 gives 4, and "0" with -1 gives -1,
                // clamped to 0.
                int iQty = int.Parse(TextQty.Text) + diff;
                if (iQty < 0) iQty = 0;

                // The new text is queued on the dispatcher instead of being set inside the input
                // handler.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        TextQty.Text = iQty.ToString();
                    }));
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TextQty_Spin(object sender, RoutedEventArgs e)
        {
            // The spin direction is read from OriginalSource. Anything other than Increase counts
            // as a decrease.
            if ((SpinDirection)e.OriginalSource == SpinDirection.Increase)
            {
                CalcQty(+1);
            }
            else
            {
                CalcQty(-1);
            }
        }

        private void TextQty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Left/Right are marked handled so they change the value instead of moving the caret.
            if (e.Key == Key.Left)
            {
                CalcQty(-1);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Right)
            {
                CalcQty(+1);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Up || e.Key == Key.Down) e.Handled = true;
        }

        private void TextQty_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event moves one step whatever its Delta size, and a Delta of 0 does
            // nothing.
            if (e.Delta > 0)
            {
                CalcQty(+1);
            }
            else if (e.Delta < 0)
            {
                CalcQty(-1);
            }
        }

        private void CalcTickPrice(CycleTextBox textBox, int diff)
        {
            // A tick size of 0 or less leaves the price untouched.
            if (m_priceInterval == 0) return;

            if (m_priceInterval > 0)
            {
                try
                {
                    // The displayed text is converted for Symbol into a value to which a scaled
                    // tick can be added, then converted back for display.
                    var newValue = Util.ConvertToTrade(Symbol, textBox.Text);

                    //對小於一的數字作超級小數定位
                    var ttm = (long)(m_priceInterval * 10000 * 1000 * 1000);

                    // The step is the tick size times 10,000,000,000, truncated to long. For
                    // example, a tick of 0.25 gives 2,500,000,000 per step, and diff gives the
                    // direction.
                    newValue += diff * ttm;
                    string sValue = Util.ConvertToDisplay(Symbol, newValue);

                    // The result is written on the dispatcher like the quantity. A conversion
                    // failure is logged and the price is kept.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        textBox.Text = sValue;
                    }));
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        private void TextPrice_Spin(object sender, RoutedEventArgs e)
        {
            if ((SpinDirection)e.OriginalSource == SpinDirection.Increase)
            {
                CalcTickPrice(TextPrice, +1);
            }
            else
            {
                CalcTickPrice(TextPrice, -1);
            }
        }

        private void TextPrice_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                CalcTickPrice(TextPrice, -1);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Right)
            {
                CalcTickPrice(TextPrice, +1);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Up || e.Key == Key.Down) e.Handled = true;
        }

        private void TextPrice_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                CalcTickPrice(TextPrice, +1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice(TextPrice, -1);
            }
        }

        private void ButtonOK_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
