/*
 * WPF order-entry box: the user picks a contract through a lookup box, sees upper limit, ask, bid
 * and lower limit in a four-row grid, sets side, open/close, order type, time in force, quantity
 * and prices, and sends the order through AccountManager.TradeAPI. Symbol changes from framework
 * messages and from the lookup drop-down both go through SetData, which reloads instrument rules
 * and broker order types and then subscribes quotes. Quotes arrive on a private connection that
 * init opens on a background thread, and they update quoteData, the grid and the raw bid/ask used
 * by stop checks. PlaceOrder hands off to a stock builder or a futures/options builder.
 */
using I4Framework;
using I4Framework.Utilities;
using KeyTrader.Defines;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using KeyTraderControls;
using LogStatus = I4Framework.Define.LogStatus;
using MessageType = I4Framework.Define.MessageType;

namespace KeyTrader.Trade
{
    public partial class KBOrderBox : UserControl, IHotkeyHost
    {
        /// <summary>
        /// Quote connection for this box. It stays null until wait_QuoteAPI_Ready has connected.
        /// Subscribe and lookup calls outside the quote callback check it for null first, so before
        /// the connection exists they either do nothing or wait.
        /// </summary>
        public TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;

        /// <summary>
        /// Display strings of the latest quote for the current symbol. A field is "" where the feed
        /// sent long.MinValue. Price hotkeys, close-position, the order-type defaults, and the
        /// exchange check and confirmation dialog in the order builders all read it.
        /// </summary>
        MiniQuoteData quoteData = new MiniQuoteData();
        /// <summary>
        /// Four grid rows in a fixed order: 0 upper limit, 1 ask, 2 bid, 3 lower limit.
        /// QuoteAPI_OnQuoteData and HotkeyUpdate address the rows by these indexes, so the add
        /// order in the constructor must stay as it is.
        /// </summary>
        ObservableCollection<VerticalQuoteData> dataList;

        /// <summary>
        /// Results of the last symbol lookup, bound to Text_Contract. PlaceOrder only accepts a
        /// contract whose name matches an entry here, so no order can be sent for text that never
        /// came back from a lookup.
        /// </summary>
        ObservableCollection<SymbolLookupData> symbolList;
        /// <summary>
        /// Bound as this control's DataContext. It carries the symbol, account, side, quantity,
        /// price and position shown by the XAML bindings, and the order builders read it.
        /// </summary>
        OrderBoxData orderData;

        /// <summary>
        /// Box mode passed to SetData. The ClosePosition mode locks side and open/close and
        /// preselects a market IOC order.
        /// </summary>
        int OrderBoxType;
        /// <summary>
        /// Tick size of the current instrument, parsed in SetData. CalcTickPrice does nothing while
        /// it is zero or negative, and zero is also what remains when parsing fails.
        /// </summary>
        decimal m_priceInterval;
        /// <summary>
        /// Time-in-force codes the instrument allows. They are tested with substring Contains, so
        /// "ROD,IOC" shows ROD and IOC and hides FOK. An empty string hides all three.
        /// </summary>
        string TimeInForceList = "";
        /// <summary>
        /// Allowed time-in-force per order type from the instrument info, keyed "MARKET" or "LIMIT"
        /// in CycleBoxOrderType_SelectionChanged. When null, that handler uses its built-in default
        /// lists.
        /// </summary>
        Dictionary<string, string> OrderTypeMatrix;

        /// <summary>
        /// Raw bid and ask of the last quote, in the units ConvertToTrade returns. The order
        /// builders compare converted stop prices against them, but only when both are above zero.
        /// </summary>
        long m_bid;
        long m_ask;

        /// <summary>
        /// Symbol last subscribed through DoSubSymbol. DoUnSubSymbol reads it and then resets it to
        /// "".
        /// </summary>
        string now_symbol = "";

        /// <summary>
        /// Maximum number of lookup results copied into symbolList. The constructor overwrites it
        /// from the application property.
        /// </summary>
        int listResultCount = 20;

        /// <summary>
        /// Set by the owner when this box lives in its own window. It enables Escape-to-hide and
        /// hide-after-order on the futures/options path.
        /// </summary>
        public bool bPopupOrderBox = false;
        /// <summary>
        /// Message group name for this instance, registered in the constructor. A message sent to
        /// it moves keyboard focus into the contract box.
        /// </summary>
        string ucFocusGroup = "";

        /// <summary>
        /// Guards the one-time popup sizing and hotkey-host registration in init, which runs on
        /// every Loaded event.
        /// </summary>
        bool bFirstTime = true;
        /// <summary>
        /// When false, the next refresh of lookup results leaves the drop-down closed and then sets
        /// this back to true. SetData clears it before writing Text_Contract.Text, so a symbol set
        /// by code does not pop up suggestions.
        /// </summary>
        bool bTextContractPopulate = true;
        /// <summary>
        /// Background thread started by init to open the quote connection. DoSymbolLookup polls
        /// IsAlive on it while waiting for QuoteAPI.
        /// </summary>
        Thread quoteThread = null;
        /// <summary>
        /// Broker order-type matrix from GetOrderTypeMatrix: each order-type key maps to its
        /// comma-separated values. Cleared and refilled on every call.
        /// </summary>
        Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// Builds the grid rows and lookup list, wires event handlers, registers framework
        /// messages, fills the cycle boxes and reads the lookup result limit. No quote connection
        /// is made here; that starts from the Loaded handler through init.
        /// </summary>
        public KBOrderBox()
        { 
            InitializeComponent();

            dataList = new ObservableCollection<VerticalQuoteData>();
            // Row titles come from resources and values start empty. The first quote fills them,
            // and HotkeyUpdate may later append key names to the titles.
            dataList.Add(new VerticalQuoteData(Func.GetResource("KeyTrader.OrderBox.k03").ToString(), "")); //Limit High
            dataList.Add(new VerticalQuoteData(Func.GetResource("KeyTrader.OrderBox.k02").ToString(), "")); //Sell
            dataList.Add(new VerticalQuoteData(Func.GetResource("KeyTrader.OrderBox.k01").ToString(), "")); //Buy
            dataList.Add(new VerticalQuoteData(Func.GetResource("KeyTrader.OrderBox.k04").ToString(), "")); //Limit Low

            myDataGrid.ItemsSource = dataList;

            symbolList = new ObservableCollection<SymbolLookupData>();
            // symbolList becomes the DataContext of the contract box; the XAML binding decides how
            // the suggestions are shown.
            Text_Contract.DataContext = symbolList;
            //Show suggestion when user popup textbox
            Text_Contract.Populating += Text_Contract_Populating;

            //Get selected item of dropdown selection
            Text_Contract.DropDownClosing += Text_Contract_DropDownClosing;
            Text_Contract.DropDownClosed += Text_Contract_DropDownClosed;

            orderData = new OrderBoxData();
            // orderData is set as the DataContext of the whole control, so every binding in the
            // box reads from this one object. SetData replaces it only when it has become null.
            this.DataContext = orderData;

            orderData.StopFlagVisibility = System.Windows.Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = System.Windows.Visibility.Collapsed;

            //Explicit Event Handler
            this.GotFocus += OrderBox_GotFocus;
            // Focus events bubble from child controls, so the border highlight follows focus
            // anywhere inside the box.
            this.LostFocus += OrderBox_LostFocus;

            // Key handling is split in two. PreviewKeyDown runs before the child controls and
            // swallows hotkeys and arrow keys. KeyUp performs Enter, Alt+Enter and the hotkey
            // actions.
            this.KeyUp += new System.Windows.Input.KeyEventHandler(OrderBox_KeyUp);
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(OrderBox_PreviewKeyDown);

            // Mouse path to PlaceOrder; Alt+Enter in OrderBox_KeyUp is the keyboard path.
            ButtonSubmit.Click += ButtonSubmit_Click;

            // Each of the three spinners reacts to its spin buttons, the mouse wheel and the
            // Left/Right keys, all through CalcQty or CalcTickPrice.
            ButtonSpinner_Qty.Spin += ButtonSpinner_Qty_Spin;
            ButtonSpinner_Qty.PreviewMouseWheel += ButtonSpinner_Qty_PreviewMouseWheel;
            ButtonSpinner_Qty.PreviewKeyDown += ButtonSpinner_Qty_PreviewKeyDown;

            ButtonSpinner_Price.Spin += ButtonSpinner_Price_Spin;
            ButtonSpinner_Price.PreviewMouseWheel += ButtonSpinner_Price_PreviewMouseWheel;
            ButtonSpinner_Price.PreviewKeyDown += ButtonSpinner_Price_PreviewKeyDown;

            ButtonSpinner_StopPrice.Spin += ButtonSpinner_StopPrice_Spin;
            ButtonSpinner_StopPrice.PreviewMouseWheel += ButtonSpinner_StopPrice_PreviewMouseWheel;
            ButtonSpinner_StopPrice.PreviewKeyDown += ButtonSpinner_StopPrice_PreviewKeyDown;

            // Reconfigures the price, stop price and time-in-force controls whenever the order
            // type changes.
            CycleBoxOrderType.SelectionChanged += CycleBoxOrderType_SelectionChanged;
             
            // Clicking a quote row copies that row's value into the price box.
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;

            // Handled in OnFrameworkMessageEx: symbol change, account change and position refresh.
            Func.RegisterMessage(this, "I4_ChangeSymbol", false);
            Func.RegisterMessage(this, "KeyTrader_ChangeAccount", false);
            Func.RegisterMessage(this, "KeyTrader_Position_RefreshData", false);
            // Adding the hash code separates this box's focus group from those of other boxes.
            ucFocusGroup = "KeyTrader_Focus" + GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup, false);

            // Runs after the handlers above are attached, because it selects initial items and
            // calls the order-type handler directly.
            PrepareData();

            // Lookup result limit, with "20" as default. Convert.ToInt16 throws on non-numeric
            // text, and nothing here catches it, so a bad setting makes construction fail.
            string strResultCnt = Func.GetAppProperty("KeyTrader.SymbolLookup.ResultCount", "20").ToString();
            listResultCount = Convert.ToInt16(strResultCnt);
        }

        /// <summary>
        /// WPF raises Loaded each time the control enters a visual tree, so init can run several
        /// times; its one-time work sits behind bFirstTime.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            init(); 
        }

        /// <summary>
        /// Fills the four cycle boxes. Other code relies on the add order: time in force ROD, IOC,
        /// FOK at indexes 0, 1, 2 (PlaceOrder sends SelectedIndex + 1), and order type Market,
        /// Limit, Stop, StopLimit with Limit at index 1. Each item's value is the enum's integer as
        /// text, and SetData and LoadClosePositionSetting select items by that value.
        /// </summary>
        void PrepareData()
        {
            //CycleBoxBuySell            
            CycleBoxBuySell.AddData(Func.GetResource("KeyTrader.OrderBox.c01").ToString(), Convert.ToInt32(BuySell.Buy).ToString(), StyleToggleButton.RedStatic, true);
            // PlaceOrder parses these values back into orderData.Side. The two styles color the
            // buy and sell entries differently.
            CycleBoxBuySell.AddData(Func.GetResource("KeyTrader.OrderBox.c02").ToString(), Convert.ToInt32(BuySell.Sell).ToString(), StyleToggleButton.GreenStatic, true);
            CycleBoxBuySell.SelectedIndex = 0;

            //CycleBoxPositionEffect
            CycleBoxPositionEffect.AddData(Func.GetResource("KeyTrader.OrderBox.c03").ToString(), Convert.ToInt32(PositionEffect.Auto).ToString(), StyleToggleButton.Default, true);
            // Open/close entries Auto, Open and Close, in that order. PlaceOrder passes the parsed
            // value to the futures/options builder, and the stock builder ignores it.
            CycleBoxPositionEffect.AddData(Func.GetResource("KeyTrader.OrderBox.c04").ToString(), Convert.ToInt32(PositionEffect.Open).ToString(), StyleToggleButton.Default, true);
            CycleBoxPositionEffect.AddData(Func.GetResource("KeyTrader.OrderBox.c05").ToString(), Convert.ToInt32(PositionEffect.Close).ToString(), StyleToggleButton.Default, true);
            CycleBoxPositionEffect.SelectedIndex = 0;

            //CycleBoxTimeInForce
            CycleBoxTimeInForce.AddData(Func.GetResource("KeyTrader.OrderBox.c10").ToString(), Convert.ToInt32(TimeInForce.ROD).ToString(), StyleToggleButton.Default, true);
            // The index-to-code mapping 0 → ROD, 1 → IOC, 2 → FOK is what makes SelectedIndex = 0
            // and SelectedIndex = 1 in the order-type handler mean ROD and IOC.
            CycleBoxTimeInForce.AddData(Func.GetResource("KeyTrader.OrderBox.c11").ToString(), Convert.ToInt32(TimeInForce.IOC).ToString(), StyleToggleButton.Default, true);
            CycleBoxTimeInForce.AddData(Func.GetResource("KeyTrader.OrderBox.c12").ToString(), Convert.ToInt32(TimeInForce.FOK).ToString(), StyleToggleButton.Default, true);
            CycleBoxTimeInForce.SelectedIndex = 0;

            //CycleBoxOrderType       
            CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c07").ToString(), Convert.ToInt32(OrderType.Market).ToString(), StyleToggleButton.Default, true);
            CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c06").ToString(), Convert.ToInt32(OrderType.Limit).ToString(), StyleToggleButton.Default, true);
            CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c08").ToString(), Convert.ToInt32(OrderType.Stop).ToString(), StyleToggleButton.Default, true);
            CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c09").ToString(), Convert.ToInt32(OrderType.StopLimit).ToString(), StyleToggleButton.Default, true);
            // Limit is the default order type. The direct call applies the Limit branch now.
            // TimeInForceList is still "" and OrderTypeMatrix is null at this point, so that
            // branch hides all three time-in-force entries until SetData supplies the instrument's
            // list.
            CycleBoxOrderType.SelectedIndex = 1;
            CycleBoxOrderType_SelectionChanged(this, new RoutedEventArgs());
        }

        /// <summary>
        /// The highlight brush comes from the "KeyTrader.Focus.Border" resource. The as-cast gives
        /// null when that resource is not a SolidColorBrush.
        /// </summary>
        void OrderBox_GotFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border") as SolidColorBrush;
        }
        void OrderBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus to anything outside the box drops the highlight.
            BorderFocus.BorderBrush = Brushes.Transparent;
        }
        /// <summary>
        /// Enter without modifiers moves focus forward and Alt+Enter sends the order. Other keys
        /// are matched against the hotkey list, but only when a section has been loaded and hotkeys
        /// are switched on globally.
        /// </summary>
        private void OrderBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // While Alt is held, WPF reports the key in SystemKey and e.Key is Key.System,
                // which is why the Alt branch tests SystemKey.
                if (Keyboard.Modifiers.Equals(ModifierKeys.None) && e.Key == Key.Return)
                {
                    MoveToNextUIElement(e);
                }
                else if (Keyboard.Modifiers.Equals(ModifierKeys.Alt) && e.SystemKey == Key.Return)
                {
                    PlaceOrder();
                }
                else if (m_HotkeySection != null && MainControl.hotkeySetting.Activate)
                {
                    // Same Alt rule: whenever Alt is part of the chord, the real key is in
                    // SystemKey.
                    Key keyUp = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) ? e.SystemKey : e.Key;

                    // Modifiers must match exactly, so Ctrl+Shift with a key does not trigger a
                    // hotkey bound to Ctrl with that key. When several entries match, the first
                    // one in list order wins.
                    HotkeyObject hotkeyObject = m_HotkeySection.HotkeyList.FirstOrDefault(t => t.Hotkey == keyUp && Keyboard.Modifiers.Equals(t.ModifierKey));
                    if (hotkeyObject != null)
                    {
                        // The four price hotkeys only pick a price here, and it is applied after
                        // the switch. Close-position and switch-side act immediately.
                        string price = "";
                        switch (hotkeyObject.HotkeyID)
                        {
                            case "Order.HighLimit":
                                // Upper limit, ask, bid and lower limit correspond to grid rows 0
                                // to 3. A missing quote field gives "", which the check after the
                                // switch ignores.
                                price = quoteData == null ? "" : quoteData.UpperLimitPrice;
                                e.Handled = true;
                                break;
                            case "Order.Sell":
                                price = quoteData == null ? "" : quoteData.Ask;
                                e.Handled = true;
                                break;
                            case "Order.Buy":
                                price = quoteData == null ? "" : quoteData.Bid;
                                e.Handled = true;
                                break;
                            case "Order.LowLimit":
                                price = quoteData == null ? "" : quoteData.LowerLimitPrice;
                                e.Handled = true;
                                break;
                            case "Order.ClosePosition":
                                LoadClosePositionSetting();
                                e.Handled = true;
                                break;
                            case "Order.SwitchBuySell":
                                // MoveRight steps the side box to its next entry. With two entries
                                // (Buy, Sell) this toggles the side.
                                CycleBoxBuySell.MoveRight();
                                e.Handled = true;
                                break;
                        }

                        // A price hotkey never overwrites a price the user already entered; it
                        // only fills an empty price box.
                        if (price != "" && string.IsNullOrWhiteSpace(orderData.Price))
                        {
                            // Queued at ContextIdle so it runs after the current key processing
                            // has finished. It then moves focus to the price spinner so the price
                            // can be adjusted right away.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                ButtonSpinner_Price.Text = price;
                                ButtonSpinner_Price.Focus();
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including conversion failures in LoadClosePositionSetting, are
                // logged and the key is otherwise ignored.
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Tunneling handler that runs before the child controls see the key. Escape hides a popup
        /// host. Up/Down move focus unless the suggestion list is open. Hotkeys are marked handled
        /// so the focused child does not also process the key-down, and their action runs later in
        /// OrderBox_KeyUp.
        /// </summary>
        private void OrderBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape && bPopupOrderBox)
            {
                Window win = this.Parent as Window;
                if (win != null)
                {
                    // Owner is cleared before the host window is hidden. Hide keeps the window
                    // object instead of closing it.
                    win.Owner = null; //key point
                    win.Hide();
                }
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // While the drop-down is open, Up/Down stay with the auto-complete box so they can
                // move through the suggestions.
                if (!Text_Contract.IsDropDownOpen)
                {
                    MoveToNextUIElement(e);
                    e.Handled = true;
                }
            }
            else if (m_HotkeySection != null && MainControl.hotkeySetting.Activate)
            {
                try
                {
                    // Same Alt rule as in OrderBox_KeyUp, so both handlers resolve a chord to the
                    // same hotkey entry.
                    Key keyUp = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) ? e.SystemKey : e.Key;

                    HotkeyObject hotkeyObject = m_HotkeySection.HotkeyList.FirstOrDefault(t => t.Hotkey == keyUp && Keyboard.Modifiers.Equals(t.ModifierKey));
                    if (hotkeyObject != null)
                    {
                        // Nothing is performed here; each listed hotkey ID is only marked handled.
                        // A key bound to any other ID falls through to normal handling.
                        switch (hotkeyObject.HotkeyID)
                        {
                            case "Order.HighLimit":
                                e.Handled = true;
                                break;
                            case "Order.Sell":
                                e.Handled = true;
                                break;
                            case "Order.Buy":
                                e.Handled = true;
                                break;
                            case "Order.LowLimit":
                                e.Handled = true;
                                break;
                            case "Order.ClosePosition":
                                e.Handled = true;
                                break;
                            case "Order.SwitchBuySell":
                                e.Handled = true;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Called by the popup host. true makes the text box inside the contract field read-only,
        /// so the popup's symbol cannot be retyped. false changes nothing, so it does not undo an
        /// earlier true.
        /// </summary>
        public void IsPopupWindow(bool bPopup)
        {
            if (bPopup)
            {
                // The TextBox is searched inside the auto-complete control; if none is found,
                // nothing changes.
                var textbox = Common.FindVisualChild<TextBox>(Text_Contract);

                if (textbox != null)
                {
                    textbox.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Moves keyboard focus one step in tab order. Shift or the Up key go backwards, anything
        /// else goes forwards. Example: Down pressed in the quantity spinner moves to the next
        /// focusable control, while Shift+Up moves to the previous one.
        /// </summary>
        private void MoveToNextUIElement(KeyEventArgs e)
        {
            System.Windows.Input.FocusNavigationDirection focusDirection = System.Windows.Input.FocusNavigationDirection.Next;
            if (Keyboard.Modifiers.Equals(ModifierKeys.Shift))
                focusDirection = System.Windows.Input.FocusNavigationDirection.Previous;
            else if (e.Key == Key.Up)
                focusDirection = System.Windows.Input.FocusNavigationDirection.Previous;

            // The request is sent from the element that currently has keyboard focus, not from
            // this control, so navigation starts wherever focus is inside the box.
            var request = new TraversalRequest(focusDirection);

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (elementWithFocus != null)
            {
                // MoveFocus returns false when there is nowhere to move. The key is then left
                // unhandled for other handlers.
                if (elementWithFocus.MoveFocus(request))
                {
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Same traversal as above, but the caller supplies the direction.
        /// </summary>
        private void MoveToNextUIElement(KeyEventArgs e, System.Windows.Input.FocusNavigationDirection focusDirection)
        {
            var request = new TraversalRequest(focusDirection);

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (elementWithFocus != null)
            {
                if (elementWithFocus.MoveFocus(request))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Close-position hotkey. The quantity becomes the absolute position, the side becomes the
        /// opposite of the position, the order type becomes Limit with ROD and open/close Auto.
        /// Example: Position "+3" gives quantity 3 and Sell, and "-2" gives quantity 2 and Buy. A
        /// position of zero changes nothing.
        /// </summary>
        private void LoadClosePositionSetting()
        {
            if (orderData != null)
            {
                // Position is the text written by UpdatePosition, such as "+3" or "-2", and
                // Convert.ToInt16 accepts the sign. The "" written when no position entry exists
                // makes it throw, and the exception reaches the catch in OrderBox_KeyUp.
                int position = Convert.ToInt16(orderData.Position);
                if (position == 0)
                    return;

                // Queued at ContextIdle, after the key-up has been processed. It has its own try
                // because exceptions inside the callback no longer reach the caller's catch.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        // TrimStart removes the sign, so "+3" becomes "3".
                        ButtonSpinner_Qty.Text = orderData.Position.TrimStart('+', '-');
                        // A long position is closed by selling and a short one by buying.
                        if (position > 0)
                        {
                            CycleBoxBuySell.SelectedValue = Convert.ToInt32(BuySell.Sell).ToString();
                        }
                        else
                        {
                            CycleBoxBuySell.SelectedValue = Convert.ToInt32(BuySell.Buy).ToString();
                        }
                        CycleBoxOrderType.SelectedValue = Convert.ToInt32(OrderType.Limit).ToString();
                        // For a long position, an empty price box is filled with the current bid.
                        // A price the user already typed stays.
                        if (dataList.Count > 0 && position > 0)
                        {
                            if (string.IsNullOrWhiteSpace(orderData.Price))
                            {
                                ButtonSpinner_Price.Text = quoteData.Bid;
                            }
                            else if (string.IsNullOrWhiteSpace(orderData.Price))
                            {
                                ButtonSpinner_Price.Text = quoteData.Ask;
                            }
                        }
                        // Time in force and open/close are reset last, after the order-type
                        // change.
                        CycleBoxTimeInForce.SelectedValue = Convert.ToInt32(TimeInForce.ROD).ToString();
                        CycleBoxPositionEffect.SelectedValue = Convert.ToInt32(PositionEffect.Auto).ToString();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }
        /// <summary>
        /// Puts keyboard focus into the contract text box and selects its text, so typing replaces
        /// the current symbol. The focus-group message received in OnFrameworkMessageEx triggers
        /// it.
        /// </summary>
        public void SetDefaultFocus()
        {
            var textbox = Common.FindVisualChild<TextBox>(Text_Contract);

            if (textbox != null)
            {
                textbox.Focus();
                Keyboard.Focus(textbox);
                textbox.SelectAll();
            }
        }

        /// <summary>
        /// Framework message entry point; the group name selects the action and unknown groups are
        /// ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string strGroup = Group as string;
            if (strGroup == "I4_ChangeSymbol")
            {
                // Symbol change sent from elsewhere. It is ignored unless MsgData is a DataObject
                // and an account is selected.
                TCoreAPI.DataObject obj1 = MsgData as TCoreAPI.DataObject;
                if (obj1 == null)
                    return;
                if (AccountManager.selectedAccount == null)
                    return;
                // A missing or empty side or quantity defaults to 1. Non-numeric text makes
                // Convert.ToInt16 throw, and this branch has no try, so the exception leaves
                // OnFrameworkMessageEx.
                int side = obj1.Side != null && obj1.Side != "" ? Convert.ToInt16(obj1.Side) : 1;
                int qty = obj1.Qty != null && obj1.Qty != "" ? Convert.ToInt16(obj1.Qty) : 1;
                // The given price is forwarded so SetData can prefill the price box, and the
                // contract text is updated (bUpdateSymbol true).
                SetData(true, (int)KeyTrader.Defines.OrderBoxType.Data, obj1.Symbol, obj1.SecurityName, qty, side, obj1.Price);
            }
            else if (strGroup == "KeyTrader_ChangeAccount")
            {
                // Account change updates account, name and broker on orderData only. The
                // order-type matrix and position are not reloaded here.
                try
                {
                    if (AccountManager.selectedAccount != null)
                    {
                        orderData.Account = AccountManager.strSelectedAccount;
                        orderData.AccountName = AccountManager.selectedAccount.AccountName;
                        orderData.BrokerID = AccountManager.selectedAccount.BrokerID;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            else if (strGroup == "KeyTrader_Position_RefreshData")
            {
                // Re-reads this box's account-plus-symbol entry from AccountManager.
                UpdatePosition();
            }
            else if (strGroup == ucFocusGroup)
            {
                SetDefaultFocus();
            }
        }

        /// <summary>
        /// Subscribes a symbol through QuoteAPI and records it in now_symbol. An empty symbol or a
        /// missing connection does nothing. It always passes the stock security-type index.
        /// </summary>
        void DoSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
                return;

            TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.Util.SecurityTypeIndex.Stock, symbol);
            Func.SystemLogger(LogStatus.Message, this, "KOrderBox......SUB " + symbol);
            now_symbol = symbol;
        }

        /// <summary>
        /// Unsubscribes the symbol recorded by DoSubSymbol and then clears it, so a second call
        /// does nothing.
        /// </summary>
        void DoUnSubSymbol()
        {
            if (now_symbol == "" || QuoteAPI == null)
                return;

            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.Util.SecurityTypeIndex.Stock, now_symbol);
            Func.SystemLogger(LogStatus.Message, this, "KOrderBox......UNSUB " + now_symbol);
            now_symbol = "";
        }

        /// <summary>
        /// Quote callback. Only quote data is handled, and stocks, futures and options go through
        /// the same steps: drop any symbol other than orderData.Symbol and unsubscribe it, keep the
        /// raw bid and ask, convert prices to display text, compute colors, then copy everything
        /// into quoteData and the four grid rows. SetData subscribes a new symbol without
        /// unsubscribing the old one, so the symbol check here is what stops updates for the
        /// previous symbol.
        /// </summary>
        void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)TCoreAPI.Util.PlatformData.Quote)
                {
                    switch (SecurityType)
                    {
                        case (int)TCoreAPI.Util.SecurityTypeIndex.Stock:
                            // Cast according to SecurityType. A payload of another type throws,
                            // and the outer catch logs it.
                            TCQuoteWrapperAPILib.QuoteDataStock qStock = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            if (qStock.Symbol != orderData.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.Util.SecurityTypeIndex.Stock, qStock.Symbol);
                                return;
                            }

                            // The raw values are stored before the long.MinValue test. A missing
                            // side stays long.MinValue, which is below zero and so switches off
                            // the stop checks in the order builders.
                            m_bid = qStock.Bid;
                            m_ask = qStock.Ask;
                            // long.MinValue marks a missing field and becomes "". Any other value
                            // is converted to display text for this symbol.
                            string Ask = qStock.Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.Ask);
                            string Bid = qStock.Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.Bid);
                            string TradingPrice = qStock.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.TradingPrice);
                            string ReferencePrice = qStock.ReferencePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.ReferencePrice);
                            string OpeningPrice = qStock.OpeningPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.OpeningPrice);
                            string HighPrice = qStock.HighPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.HighPrice);
                            string LowPrice = qStock.LowPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.LowPrice);
                            string YClosedPrice = qStock.YClosedPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.YClosedPrice);
                            // Limit prices also treat 0 as missing, so a quote without limits
                            // leaves rows 0 and 3 empty.
                            string UpperLimitPrice = qStock.UpperLimitPrice == long.MinValue || qStock.UpperLimitPrice == 0 ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.UpperLimitPrice);
                            string LowerLimitPrice = qStock.LowerLimitPrice == long.MinValue || qStock.LowerLimitPrice == 0 ? "" : TCoreAPI.Util.ConvertToDisplay(qStock.Symbol, qStock.LowerLimitPrice);
                            int TradeQuantity = qStock.TradeQuantity;
                            string m_strTradeQuantity = TradeQuantity.ToString();
                            // Color codes come from Common.getColorType using the reference and
                            // limit prices, and the grid rows' Color takes them.
                            int ColorBid = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, qStock.Bid, qStock.ReferencePrice, qStock.UpperLimitPrice, qStock.LowerLimitPrice);
                            int ColorAsk = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, qStock.Ask, qStock.ReferencePrice, qStock.UpperLimitPrice, qStock.LowerLimitPrice);
                            int ColorTrade = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, qStock.TradingPrice, qStock.ReferencePrice, qStock.UpperLimitPrice, qStock.LowerLimitPrice);

                            // quoteData is created at declaration, so this check only matters if
                            // it was set to null somewhere.
                            if (quoteData == null)
                                quoteData = new MiniQuoteData();

                            quoteData.Exchange = qStock.Exchange;
                            quoteData.Ask = Ask;
                            quoteData.Bid = Bid;
                            quoteData.Ask = Ask;
                            // Volumes are copied as they arrive; only prices get the missing-value
                            // test.
                            quoteData.BidVolume = qStock.BidVolume;
                            quoteData.AskVolume = qStock.AskVolume;
                            quoteData.TradingPrice = TradingPrice;
                            quoteData.ReferencePrice = ReferencePrice;
                            quoteData.OpeningPrice = OpeningPrice;
                            quoteData.HighPrice = HighPrice;
                            quoteData.LowPrice = LowPrice;
                            quoteData.UpperLimitPrice = UpperLimitPrice;
                            quoteData.LowerLimitPrice = LowerLimitPrice;
                            quoteData.ColorBid = ColorBid;
                            quoteData.ColorAsk = ColorAsk;
                            quoteData.ColorTrade = ColorTrade;
                            // The limit rows always use the fixed UPPER_LIMIT and LOWER_LIMIT
                            // colors, whatever the price.
                            quoteData.ColorUpper = (int)QuoteColor.UPPER_LIMIT;
                            quoteData.ColorLower = (int)QuoteColor.LOWER_LIMIT;

                            // Guards the four fixed rows created in the constructor; the index
                            // mapping is the one described on dataList.
                            if (dataList.Count >= 4)
                            {
                                dataList[0].Value = quoteData.UpperLimitPrice;
                                dataList[0].Color = quoteData.ColorUpper;

                                dataList[1].Value = quoteData.Ask;
                                dataList[1].Color = quoteData.ColorAsk;

                                dataList[2].Value = quoteData.Bid;
                                dataList[2].Color = quoteData.ColorBid;

                                dataList[3].Value = quoteData.LowerLimitPrice;
                                dataList[3].Color = quoteData.ColorLower;
                            }

                            break;
                        case (int)TCoreAPI.Util.SecurityTypeIndex.Future:
                            // Futures take the same steps as the stock case, using
                            // QuoteDataFuture.
                            TCQuoteWrapperAPILib.QuoteDataFuture qFuture = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            if (qFuture.Symbol != orderData.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.Util.SecurityTypeIndex.Stock, qFuture.Symbol);
                                return;
                            }

                            // Future bid and ask overwrite the same raw fields the stock case
                            // uses, since one box shows one symbol at a time.
                            m_bid = qFuture.Bid;
                            m_ask = qFuture.Ask;
                            string FutAsk = qFuture.Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.Ask);
                            string FutBid = qFuture.Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.Bid);
                            string FutTradingPrice = qFuture.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.TradingPrice);
                            string FutReferencePrice = qFuture.ReferencePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.ReferencePrice);
                            string FutOpeningPrice = qFuture.OpeningPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.OpeningPrice);
                            string FutHighPrice = qFuture.HighPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.HighPrice);
                            string FutLowPrice = qFuture.LowPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.LowPrice);
                            string FutYClosedPrice = qFuture.YClosedPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.YClosedPrice);
                            string FutUpperLimitPrice = qFuture.UpperLimitPrice == long.MinValue || qFuture.UpperLimitPrice == 0 ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.UpperLimitPrice);
                            string FutLowerLimitPrice = qFuture.LowerLimitPrice == long.MinValue || qFuture.LowerLimitPrice == 0 ? "" : TCoreAPI.Util.ConvertToDisplay(qFuture.Symbol, qFuture.LowerLimitPrice);
                            int FutTradeQuantity = qFuture.TradeQuantity;
                            string FutTradeQuantityString = FutTradeQuantity.ToString();
                            int FutColorBid = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, qFuture.Bid, qFuture.ReferencePrice, qFuture.UpperLimitPrice, qFuture.LowerLimitPrice);
                            int FutColorAsk = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, qFuture.Ask, qFuture.ReferencePrice, qFuture.UpperLimitPrice, qFuture.LowerLimitPrice);
                            int FutColorTrade = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, qFuture.TradingPrice, qFuture.ReferencePrice, qFuture.UpperLimitPrice, qFuture.LowerLimitPrice);

                            if (quoteData == null)
                                quoteData = new MiniQuoteData();

                            quoteData.Exchange = qFuture.Exchange;
                            quoteData.Ask = FutAsk;
                            quoteData.Bid = FutBid;
                            quoteData.Ask = FutAsk;
                            quoteData.BidVolume = qFuture.BidVolume;
                            quoteData.AskVolume = qFuture.AskVolume;
                            quoteData.TradingPrice = FutTradingPrice;
                            quoteData.ReferencePrice = FutReferencePrice;
                            quoteData.OpeningPrice = FutOpeningPrice;
                            quoteData.HighPrice = FutHighPrice;
                            quoteData.LowPrice = FutLowPrice;

                            quoteData.UpperLimitPrice = FutUpperLimitPrice;
                            quoteData.LowerLimitPrice = FutLowerLimitPrice;
                            quoteData.ColorBid = FutColorBid;
                            quoteData.ColorAsk = FutColorAsk;
                            quoteData.ColorTrade = FutColorTrade;
                            quoteData.ColorUpper = (int)QuoteColor.UPPER_LIMIT;
                            quoteData.ColorLower = (int)QuoteColor.LOWER_LIMIT;

                            if (dataList.Count >= 4)
                            {
                                dataList[0].Value = quoteData.UpperLimitPrice;
                                dataList[0].Color = quoteData.ColorUpper;

                                dataList[1].Value = quoteData.Ask;
                                dataList[1].Color = quoteData.ColorAsk;

                                dataList[2].Value = quoteData.Bid;
                                dataList[2].Color = quoteData.ColorBid;

                                dataList[3].Value = quoteData.LowerLimitPrice;
                                dataList[3].Color = quoteData.ColorLower;
                            }

                            break;
                        case (int)TCoreAPI.Util.SecurityTypeIndex.Option:
                            // Options take the same steps using QuoteDataOption. Here only
                            // long.MinValue counts as a missing limit price, so a limit of 0 is
                            // shown as a converted value.
                            TCQuoteWrapperAPILib.QuoteDataOption qOption = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            if (qOption.Symbol != orderData.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.Util.SecurityTypeIndex.Stock, qOption.Symbol);
                                return;
                            }

                            // As in the other cases, the raw bid and ask feed the stop checks in
                            // the order builders.
                            m_bid = qOption.Bid;
                            m_ask = qOption.Ask;
                            string OptAsk = qOption.Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.Ask);
                            string OptBid = qOption.Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.Bid);
                            string OptTradingPrice = qOption.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.TradingPrice);
                            string OptReferencePrice = qOption.ReferencePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.ReferencePrice);
                            string OptOpeningPrice = qOption.OpeningPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.OpeningPrice);
                            string OptHighPrice = qOption.HighPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.HighPrice);
                            string OptLowPrice = qOption.LowPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.LowPrice);
                            string OptYClosedPrice = qOption.YClosedPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.YClosedPrice);
                            string OptUpperLimitPrice = qOption.UpperLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.UpperLimitPrice);
                            string OptLowerLimitPrice = qOption.LowerLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(qOption.Symbol, qOption.LowerLimitPrice);
                            int OptTradeQuantity = qOption.TradeQuantity;
                            string OptTradeQuantityString = OptTradeQuantity.ToString();
                            int OptColorBid = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, qOption.Bid, qOption.ReferencePrice, qOption.UpperLimitPrice, qOption.LowerLimitPrice);
                            int OptColorAsk = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, qOption.Ask, qOption.ReferencePrice, qOption.UpperLimitPrice, qOption.LowerLimitPrice);
                            int OptColorTrade = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, qOption.TradingPrice, qOption.ReferencePrice, qOption.UpperLimitPrice, qOption.LowerLimitPrice);

                            if (quoteData == null)
                                quoteData = new MiniQuoteData();

                            quoteData.Exchange = qOption.Exchange;
                            quoteData.Ask = OptAsk;
                            quoteData.Bid = OptBid;
                            quoteData.Ask = OptAsk;
                            quoteData.BidVolume = qOption.BidVolume;
                            quoteData.AskVolume = qOption.AskVolume;
                            quoteData.TradingPrice = OptTradingPrice;
                            quoteData.ReferencePrice = OptReferencePrice;
                            quoteData.OpeningPrice = OptOpeningPrice;
                            quoteData.HighPrice = OptHighPrice;
                            quoteData.LowPrice = OptLowPrice;

                            quoteData.UpperLimitPrice = OptUpperLimitPrice;
                            quoteData.LowerLimitPrice = OptLowerLimitPrice;
                            quoteData.ColorBid = OptColorBid;
                            quoteData.ColorAsk = OptColorAsk;
                            quoteData.ColorTrade = OptColorTrade;
                            quoteData.ColorUpper = (int)QuoteColor.UPPER_LIMIT;
                            quoteData.ColorLower = (int)QuoteColor.LOWER_LIMIT;

                            if (dataList.Count >= 4)
                            {
                                dataList[0].Value = quoteData.UpperLimitPrice;
                                dataList[0].Color = quoteData.ColorUpper;

                                dataList[1].Value = quoteData.Ask;
                                dataList[1].Color = quoteData.ColorAsk;

                                dataList[2].Value = quoteData.Bid;
                                dataList[2].Color = quoteData.ColorBid;

                                dataList[3].Value = quoteData.LowerLimitPrice;
                                dataList[3].Color = quoteData.ColorLower;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in any step, such as a cast mismatch or a conversion error, is logged
                // and that update is skipped.
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Position entries are keyed by the account text followed directly by the symbol text. Net
        /// position is buys minus sells, formatted with a sign: 5 → "+5", -3 → "-3", 0 → "0".
        /// </summary>
        private void UpdatePosition()
        {
            if(AccountManager.dict_positionData.ContainsKey(orderData.Account + orderData.Symbol))
            {
                PositionData PD = AccountManager.dict_positionData[orderData.Account + orderData.Symbol];
                orderData.SumBuyQty = PD.SumBuyQty;
                orderData.SumSellQty = PD.SumSellQty;
                int position = PD.SumBuyQty - PD.SumSellQty;
                // The three sections of "+#;-#;0" apply to positive, negative and zero values
                // respectively.
                orderData.Position = position.ToString("+#;-#;0");
                // The color comes from the net position alone, with zero passed as reference and
                // limit prices.
                orderData.Color_Position = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, position,0,0,0);
            }
            else
            {
                // With no entry, the position text becomes "", which LoadClosePositionSetting
                // cannot parse.
                orderData.TQty = 0;
                orderData.YQty = 0;
                orderData.Position = "";
                orderData.Color_Position = Common.getColorType((int)TCoreAPI.Util.SecurityType.Stock, 0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Asks the trade API for the broker's order-type matrix for the current broker, account
        /// and symbol, parses it into dict_orderTypeMatrix and rebuilds CycleBoxOrderType on the UI
        /// thread. Expected text after ToUpper: entries separated by ';', each "TYPE:V1,V2".
        /// Example: "MARKET:IOC,FOK;LIMIT:ROD;" gives MARKET → [IOC, FOK] and LIMIT → [ROD], and
        /// the trailing empty entry is skipped.
        /// </summary>
        public void GetOrderTypeMatrix()
        {
            try
            {
                if(AccountManager.TradeAPI == null)
                    return;
                // Without a trade API the method returns early, and the cycle box keeps the
                // entries from PrepareData or from the previous call.
                string result = AccountManager.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, orderData.Symbol, 0).ToUpper();
                Func.SystemLogger(LogStatus.Message, this, "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + result);
                string[] otm = result.Split(';');

                // Cleared before parsing, so types from the previous symbol do not carry over.
                dict_orderTypeMatrix.Clear();
                foreach(string str in otm)
                {
                    if (str == "")
                        continue;

                    string[] strm = str.Split(':');
                    // An entry without ':' makes strm[1] throw. The outer catch logs it and the
                    // cycle box is not rebuilt.
                    List<string> mList = strm[1].Split(',').ToList();

                    // The indexer replaces values when a type appears twice.
                    dict_orderTypeMatrix[strm[0]] = mList;
                }

                // Invoke is synchronous, so SetData continues only after the cycle box has been
                // rebuilt.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        // Only MARKET, LIMIT, STOP and STPLMT add entries, with the values "1" to
                        // "4" that CycleBoxOrderType_SelectionChanged switches on. The other keys
                        // add nothing to the cycle box.
                        CycleBoxOrderType.RemoveAllData();
                        // Entries are added in the dictionary's enumeration order, so their
                        // positions can differ from the PrepareData order.
                        foreach (string key in dict_orderTypeMatrix.Keys)
                        {
                            //<!-- 1:Market 2:Limit 3:Stop 4:StopLimit
                            ComboBoxItem comboItem = new ComboBoxItem();
                            switch (key)
                            {
                                case "MARKET":
                                    CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c07").ToString(), "1", StyleToggleButton.Default, true);
                                    break;
                                case "LIMIT":
                                    CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c06").ToString(), "2", StyleToggleButton.Default, true);
                                    break;
                                case "STOP":
                                    CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c08").ToString(), "3", StyleToggleButton.Default, true);
                                    break;
                                case "STPLMT":
                                    CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c09").ToString(), "4", StyleToggleButton.Default, true);
                                    break;
                                case "TSTOP":
                                    comboItem.Tag = "5";
                                    break;
                                case "TSTPLMT":
                                    comboItem.Tag = "6";
                                    break;
                                case "MIT":
                                    comboItem.Tag = "7";
                                    break;
                                case "LIT":
                                    comboItem.Tag = "8";
                                    break;
                                case "TLMT":
                                    comboItem.Tag = "9";
                                    break;
                                case "HIT":
                                    comboItem.Tag = "10";
                                    break;
                                case "JOIN":
                                    comboItem.Tag = "11";
                                    break;
                                case "DTS":
                                    comboItem.Tag = "12";
                                    break;
                                case "DTSL":
                                    comboItem.Tag = "13";
                                    break;
                                case "BST":
                                    comboItem.Tag = "20";
                                    break;
                                case "BSTL":
                                    comboItem.Tag = "21";
                                    break;
                                case "5LVLMKT":
                                    comboItem.Tag = "22";
                                    break;
                                case "5LVLMTL":
                                    comboItem.Tag = "23";
                                    break;
                                case "MTL":
                                    comboItem.Tag = "24";
                                    break;
                            }
                        }

                        // Index 1 is set before the two extra items are added, so it selects the
                        // second matrix-based entry.
                        CycleBoxOrderType.SelectedIndex = 1;

                        //<!-- 擴充 價格穿越買 or 價格穿越賣
                        CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c300").ToString(), "300", StyleToggleButton.RedStatic, true);
                        CycleBoxOrderType.AddData(Func.GetResource("KeyTrader.OrderBox.c400").ToString(), "400", StyleToggleButton.RedStatic, true);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Central entry for a new symbol or box mode. It stores the mode, reads tick size and
        /// allowed time-in-force, clamps the quantity to at least 1, copies symbol, side, quantity
        /// and the selected account into orderData, shows only the allowed time-in-force items,
        /// refreshes the position and rebuilds the order types. It then sets the controls for the
        /// mode and subscribes quotes. With bUpdateSymbol false the contract text is left alone.
        /// </summary>
        public void SetData(bool bUpdateSymbol, int type, string symbol, string symbolName, int qty, int side, string price = "")
        {
            try
            {
                OrderBoxType = type;

                TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                // When parsing fails, m_priceInterval is 0, which disables tick stepping; the rest
                // of the box still works.
                if (!decimal.TryParse(instrumentInfo.TickSize, out m_priceInterval))
                {
                    Func.SystemLogger(LogStatus.Message, this, "TickSize error!! symbol=" + symbol);
                }

                // Zero or negative quantities become 1.
                if (qty <= 0)
                    qty = 1;

                // orderData is created in the constructor, so the else branch is the normal path.
                // The first branch recreates and rebinds it only if it has become null.
                if (orderData == null)
                {
                    orderData = new OrderBoxData("", "", "", symbol, symbolName, side, qty);
                    this.DataContext = orderData;
                }
                else
                {
                    orderData.Symbol = symbol;
                    orderData.Contract = symbolName;
                    orderData.Side = side;
                    orderData.Qty = qty;
                }

                //如果帳號更動, 也會更新。
                if (AccountManager.selectedAccount != null)
                {
                    // The account is taken from the current selection each time, so a symbol
                    // change also picks up any account switch.
                    orderData.Account = AccountManager.strSelectedAccount;
                    orderData.AccountName = AccountManager.selectedAccount.AccountName;
                    orderData.BrokerID = AccountManager.selectedAccount.BrokerID;
                }

                TimeInForceList = instrumentInfo.TradableTimeInForce;
                // Each time-in-force item is shown only if its code appears in the instrument's
                // list. CycleBoxOrderType_SelectionChanged can narrow this again for each order
                // type.
                if (TimeInForceList.Contains("ROD"))
                {
                    CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.ROD).ToString()).Visible = true;
                }
                else
                {
                    CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.ROD).ToString()).Visible = false;
                }
                if (TimeInForceList.Contains("IOC"))
                {
                    CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.IOC).ToString()).Visible = true;
                }
                else
                {
                    CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.IOC).ToString()).Visible = false;
                }
                if (TimeInForceList.Contains("FOK"))
                {
                    CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.FOK).ToString()).Visible = true;
                }
                else
                {
                    CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.FOK).ToString()).Visible = false;
                }

                // The handler reads this on the next order-type change; it is not applied here.
                OrderTypeMatrix = instrumentInfo.OrderTypeMatrix;

                // Called after Account and Symbol are set, because the position key joins the two.
                UpdatePosition();

                // The matrix query uses the BrokerID and Account set just above.
                GetOrderTypeMatrix();

                try
                {
                    // Stops the suggestion list from opening for the lookup that the text change
                    // below may trigger. DoSymbolLookup sets the flag back after one refresh.
                    bTextContractPopulate = false;
                    if (bUpdateSymbol)
                    {
                        // The name is shown when one is given, otherwise the raw symbol.
                        if (symbolName == "" || symbolName == null)
                            Text_Contract.Text = symbol;
                        else
                            Text_Contract.Text = symbolName;
                    }

                    // Close-position mode. The side is the opposite of the side passed in (Sell →
                    // Buy, Buy → Sell) and is locked, open/close is locked to Auto, and the order
                    // becomes market IOC. The quantity shown is the clamped qty.
                    if (type == (int)KeyTrader.Defines.OrderBoxType.ClosePosition)
                    { 
                        if (orderData.Side == (int)BuySell.Sell)
                        {
                            CycleBoxBuySell.SelectedValue = Convert.ToInt32(BuySell.Buy).ToString();
                        }
                        else if (orderData.Side == (int)BuySell.Buy)
                        {
                            CycleBoxBuySell.SelectedValue = Convert.ToInt32(BuySell.Sell).ToString();
                        }
                        
                        CycleBoxBuySell.IsEnabled = false;

                        // orderData.Qty was already set from qty above, so this mirrors it into
                        // the spinner.
                        ButtonSpinner_Qty.Text = orderData.Qty.ToString();

                        CycleBoxPositionEffect.SelectedValue = Convert.ToInt32(PositionEffect.Auto).ToString();
                        CycleBoxPositionEffect.IsEnabled = false;

                        CycleBoxOrderType.SelectedValue = Convert.ToInt32(OrderType.Market).ToString();

                        CycleBoxTimeInForce.SelectedValue = Convert.ToInt32(TimeInForce.IOC).ToString();
                    }
                    else
                    {
                        // Normal mode: the side is taken as given and unlocked, the order becomes
                        // Limit with ROD, and all selectors are enabled, which undoes an earlier
                        // close-position lock.
                        CycleBoxBuySell.SelectedValue = side.ToString();
                        CycleBoxBuySell.IsEnabled = true;

                        orderData.Qty = qty;
                        ButtonSpinner_Qty.Text = qty.ToString();

                        CycleBoxOrderType.SelectedValue = Convert.ToInt32(OrderType.Limit).ToString();

                        CycleBoxTimeInForce.SelectedValue = Convert.ToInt32(TimeInForce.ROD).ToString();

                        CycleBoxPositionEffect.IsEnabled = true;
                        CycleBoxOrderType.IsEnabled = true;
                        CycleBoxTimeInForce.IsEnabled = true;
                    }

                    // A non-empty price fills the price box and clears the stop price. An empty
                    // price keeps whatever the box held.
                    if (price != "")
                    {
                        orderData.Price = price;
                        ButtonSpinner_Price.Text = price;
                        ButtonSpinner_StopPrice.Text = "";
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // Subscribes on the existing connection. If the connection does not exist yet,
                // wait_QuoteAPI_Ready subscribes orderData.Symbol once it connects.
                if (QuoteAPI != null)
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.Util.SecurityTypeIndex.Stock, orderData.Symbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ButtonSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Same path as Alt+Enter in OrderBox_KeyUp.
            PlaceOrder();
        }

        /// <summary>
        /// Collects the selections and sends one order. It returns without any message when a cycle
        /// box has no selection or the contract text matches no lookup result. The quantity must
        /// parse as an integer and be above zero. The symbol prefix picks the builder: "TC.S." for
        /// stock, "TC.F." or "TC.O." for futures/options; any other prefix sends nothing.
        /// </summary>
        private void PlaceOrder()
        {
            // Without a selected account, a logout dialog is shown modally over the main window.
            if (AccountManager.selectedAccount == null)
            {
                DialogWindow win = new DialogWindow((int)Resource.DIALOG_MESSAGE_INDEX.ACCOUNT_LOGOUT, true);
                win.Owner = System.Windows.Application.Current.MainWindow;
                win.ShowDialog();
                return;
            }
            try
            {
                // Geting CycleBox Selected item
                CycleBoxData boxBuySell = CycleBoxBuySell.SelectedItem;
                if (boxBuySell == null)
                {
                    return;
                }
                // Side and order type come from each item's Value (the enum integer as text), and
                // the labels come from Display for the confirmation dialog.
                orderData.Side = int.Parse(boxBuySell.Value);
                orderData.BuySell = boxBuySell.Display;

                CycleBoxData boxPositionEffect = CycleBoxPositionEffect.SelectedItem;
                if (boxPositionEffect == null)
                {
                    return;
                }
                int nPositionEffect = int.Parse(boxPositionEffect.Value);
                orderData.PositionEffect = boxPositionEffect.Display;

                CycleBoxData boxOrderType = CycleBoxOrderType.SelectedItem;
                if (boxOrderType == null)
                {
                    return;
                }
                int nOrderType = int.Parse(boxOrderType.Value);
                orderData.OrderType = boxOrderType.Display;

                CycleBoxData boxTimeInForce = CycleBoxTimeInForce.SelectedItem;
                if (boxTimeInForce == null)
                {
                    return;
                }
                // Time in force comes from the item's position, not its Value. Indexes 0, 1, 2
                // become 1, 2, 3, following the ROD, IOC, FOK order in PrepareData.
                int nTimeInForce = CycleBoxTimeInForce.SelectedIndex + 1;
                orderData.TimeInForce = boxTimeInForce.Display;

                string searchText = Text_Contract.Text;
                // Exact name match against the last lookup; text that never came back as a result
                // finds nothing.
                SymbolLookupData foundItem = symbolList.FirstOrDefault(t => t.Name == searchText);
                if (foundItem == null)
                    return;

                // The symbol is overwritten from the lookup entry, so the contract text decides
                // what is traded.
                orderData.Symbol = foundItem.ID;
                orderData.Contract = foundItem.Name;

                // int.Parse throws on empty or non-numeric text; the catch below logs it and
                // nothing is sent.
                orderData.Qty = int.Parse(ButtonSpinner_Qty.Text);

                if (orderData.Qty > 0)
                {
                    if (orderData.Symbol.StartsWith("TC.S."))
                    {//股票
                        PlaceStockOrder(nOrderType, nTimeInForce);
                    }
                    else if (orderData.Symbol.StartsWith("TC.F.") || orderData.Symbol.StartsWith("TC.O."))
                    {//期貨, 選擇權
                        PlaceFutureOptionOrder(nPositionEffect, nOrderType, nTimeInForce);

                        //試單完關閉視窗
                        if (bPopupOrderBox)
                        {
                            // Only the futures/options path hides the popup. This runs after the
                            // builder returns, whether or not an order went out.
                            Window win = this.Parent as Window;
                            if (win != null)
                            {
                                win.Owner = null; //key point
                                win.Hide();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        string GetGUID()
        {
            // The "N" format gives 32 hex digits without dashes.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Builds and sends a stock order: account check, exchange check, order fields, prices per
        /// order type, optional confirmation, stop-price checks, then NewOrder2. A converted price
        /// of zero in any priced branch returns without a message. The tick argument shifts a limit
        /// price by whole ticks; PlaceOrder does not pass it.
        /// </summary>
        void PlaceStockOrder(int OrderType, int TimeInForce, int tick = 0)
        {
            if (AccountManager.selectedAccount == null)
            {
                DialogWindow win = new DialogWindow((int)Resource.DIALOG_MESSAGE_INDEX.ACCOUNT_LOGOUT, true);
                win.Owner = System.Windows.Application.Current.MainWindow;
                win.ShowDialog();
                return;
            }
            try
            {
                string account = AccountManager.selectedAccount.Account;
                string contract = orderData.Contract;
                string brokerID = AccountManager.selectedAccount.BrokerID;
                string brokerName = AccountManager.selectedAccount.BrokerName;
                // Empty account or broker IDs end the call without a message.
                if (account == "" || brokerID == "")
                    return;

                // The account's "OrderExchange" item is a ':'-separated list, and wrapping both
                // sides in ':' makes this a whole-token match. Example: list "A:B" becomes
                // ":A:B:", which contains ":B:" but not ":AB:". The exchange comes from the last
                // quote for this symbol.
                if ((":" + AccountManager.selectedAccount.GetStringItem("OrderExchange") + ":").IndexOf(":" + quoteData.Exchange + ":") < 0)
                {
                    MessageBoxEx.Show(Func.GetResource("KeyTrader.OrderBox.m03").ToString());
                    return;
                }

                // Queried fresh to decide whether Stop and StopLimit are sent as requested or
                // marked synthetic.
                string strOrderTypeMatrix = AccountManager.TradeAPI == null ? "" : AccountManager.TradeAPI.GetOrderTypeMatrix(brokerID, account, orderData.Symbol, 0).ToUpper();

                TCTradeWrapperAPILib.NOPStock nopOrder = new TCTradeWrapperAPILib.NOPStock();
                nopOrder.Symbol = orderData.Symbol;
                nopOrder.BrokerID = brokerID;
                nopOrder.Account = account;
                nopOrder.OrderQty = orderData.Qty;
                nopOrder.Strategy = "KeyTrader PlaceOrder";
                // UserKey1 carries the member ID and UserKey3 marks the source as this box.
                nopOrder.UserKey1 = TCoreAPI.Member.MemberID;
                nopOrder.UserKey3 = "OrderBox";
                nopOrder.TimeInForce = TimeInForce;
                // This is the raw choice from the box; the stop branches below may overwrite it.
                nopOrder.OrderType = OrderType;

                string price = "";
                string stopPrice = "";

                switch (OrderType)
                {
                    // Market sends price "0", and the confirmation shows the order-type label in
                    // the price row.
                    case (int)Defines.OrderType.Market:
                        nopOrder.Price = "0";

                        price = orderData.OrderType;

                        break;
                    case (int)Defines.OrderType.Limit:
                        price = ButtonSpinner_Price.Text;

                        // ConvertToTrade turns the display price into the long value the order
                        // carries. A result of 0 aborts the order.
                        long lclPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_Price.Text);
                        if (lclPrice == 0)
                        {
                            return;
                        }
                        if (tick > 0)
                        {
                            decimal priceInterval = 0;
                            decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(orderData.Symbol).TickSize, out priceInterval);

                            // The tick size is multiplied by 10000000000 and truncated before the
                            // tick steps are added. Example: tick size 0.05 with tick 2 adds 2 ×
                            // 500000000 = 1000000000.
                            long lDiff = (long)(priceInterval * 10000000000);
                            lclPrice = lclPrice + (tick * lDiff);
                        }
                        nopOrder.Price = lclPrice.ToString();

                        break;
                    case (int)Defines.OrderType.Stop:
                        stopPrice = ButtonSpinner_StopPrice.Text;

                        // The confirmation shows the Market label as the price, with "Market" as
                        // the fallback text.
                        price = Func.GetResource("KeyTrader.OrderBox.c07", "Market").ToString();
                        // When the matrix text contains "STOP:", the stop is sent with Synthetic
                        // 0; otherwise it is marked synthetic. Contains is a substring test, so an
                        // entry such as "TSTOP:" also matches.
                        if (strOrderTypeMatrix.Contains("STOP:"))
                        {
                            nopOrder.Synthetic = 0;
                        }
                        else
                        {
                            nopOrder.OrderType = (int)Defines.OrderType.Stop;
                            nopOrder.Synthetic = 1;
                        }

                        // A stop price that converts to 0 ends the call before anything is sent.
                        long lngP3 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        if (lngP3 == 0)
                        {
                            return;
                        }
                        nopOrder.StopPrice = lngP3.ToString();

                        nopOrder.Price = "0";
                        break;
                    case (int)Defines.OrderType.StopLimit:
                        price = ButtonSpinner_Price.Text;
                        stopPrice = ButtonSpinner_StopPrice.Text;

                        // Either spelling of the stop-limit key counts as broker support.
                        if (strOrderTypeMatrix.Contains("STOPLIMIT:") || strOrderTypeMatrix.Contains("STOP_LIMIT:"))
                        {
                            nopOrder.Synthetic = 0;
                        }
                        else
                        {
                            nopOrder.OrderType = (int)Defines.OrderType.StopLimit;
                            nopOrder.Synthetic = 1;
                        }

                        // Both prices are written before the zero check, but the early return
                        // still sends nothing.
                        long lngStopPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        nopOrder.StopPrice = lngStopPrice.ToString();

                        long lngPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_Price.Text);
                        nopOrder.Price = lngPrice.ToString();

                        if (lngStopPrice == 0 || lngPrice == 0)
                        {
                            return;
                        }
                        break;
                    // Code 300 is always sent as a synthetic stop with price "0".
                    case 300:
                        stopPrice = ButtonSpinner_StopPrice.Text;

                        price = Func.GetResource("KeyTrader.OrderBox.c07", "Market").ToString();
                        nopOrder.OrderType = (int)Defines.OrderType.Stop;
                        nopOrder.Synthetic = 1;

                        long lngP30 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        if (lngP30 == 0)
                        {
                            return;
                        }
                        nopOrder.StopPrice = lngP30.ToString();

                        nopOrder.Price = "0";
                        break;
                    // Code 400 is always sent as a synthetic stop-limit carrying both prices.
                    case 400:
                        price = ButtonSpinner_Price.Text;
                        stopPrice = ButtonSpinner_StopPrice.Text;

                        nopOrder.OrderType = (int)Defines.OrderType.StopLimit;
                        nopOrder.Synthetic = 1;

                        long lngStopPrice1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        nopOrder.StopPrice = lngStopPrice1.ToString();
                        long lngPrice1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_Price.Text);
                        nopOrder.Price = lngPrice1.ToString();

                        if (lngStopPrice1 == 0 || lngPrice1 == 0)
                        {
                            return;
                        }
                        break;
                }

                // The confirmation shows contract, account, broker, exchange, side, open/close,
                // type with time in force, the stop price if one exists, price and quantity.
                // Cancelling or closing it returns without sending.
                if (MainControl._ShowOrderConfirm)
                {
                    // Style key for the side-related rows: "Buy", "Sell", or "Data" for any other
                    // side.
                    string bsdata = "Data";
                    if (orderData.Side == (int)BuySell.Buy)
                    {
                        bsdata = "Buy";
                    }
                    else if (orderData.Side == (int)BuySell.Sell)
                    {
                        bsdata = "Sell";
                    }

                    OrderConfirmWindow orderConfirmBox = new OrderConfirmWindow();
                    orderConfirmBox.SubTitle = Func.GetResource("KeyTrader.OrderBox.s11", "Confirm Order").ToString();
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s12", "Contracts").ToString(), orderData.Contract, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s13", "Account").ToString(), account, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s14", "Broker").ToString(), brokerName, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s15", "Exchange").ToString(), quoteData.Exchange, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s16", "BuySell").ToString(), orderData.BuySell, "Header", "Header", bsdata, "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s17", "OpenClose").ToString(), orderData.PositionEffect, "Header", "Header", bsdata, "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s18", "Type").ToString(), orderData.OrderType + " / " + orderData.TimeInForce, "Header", "Header", bsdata, "Data");
                    // The stop row appears only when a branch above set a stop price.
                    if (stopPrice != string.Empty)
                        orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s20", "StopPrice").ToString(), stopPrice, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s19", "Price").ToString(), price, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s21", "Qty").ToString(), orderData.Qty.ToString(), "Header", "Header", "Data", "Data");
                    orderConfirmBox.RecalculateLayout();
                    bool bConfirmed = orderConfirmBox.ShowDialog() == true;
                    // Ticking "no more popup" switches the global flag off for all later orders,
                    // whether or not this one was confirmed.
                    MainControl._ShowOrderConfirm = (orderConfirmBox.CheckNoMorePopup.IsChecked == true) ? false : true;
                    if (!bConfirmed)
                        return;
                }


                string tradeStr = "";
                // The side is copied onto the order only now, after the confirmation; the dialog
                // used orderData.BuySell.
                nopOrder.Side = orderData.Side;
                if (orderData.Side == (int)BuySell.Buy)
                {
                    tradeStr = "Buy";
                }
                else if (orderData.Side == (int)BuySell.Sell)
                {
                    tradeStr = "Sell";
                }
                tradeStr = tradeStr + " Qty=" + orderData.Qty;
                // The MSG text is built from side and quantity, e.g. "Buy Qty=3".
                JObject json = new JObject();
                json["MSG"] = tradeStr;

                // The stop checks run only when both raw bid and ask are positive and a stop price
                // is typed. They test the order type chosen in the box (including 300 and 400),
                // not the possibly remapped nopOrder.OrderType, and they run after the
                // confirmation.
                if (m_ask > 0 && m_bid > 0 && !string.IsNullOrWhiteSpace(ButtonSpinner_StopPrice.Text))
                {
                    // 防止使用者將 stop price 訂在目前的 ask、bid price 之後
                    if ((new List<int>() { 3, 4, 5, 6, 12, 13, 300, 400 }).Contains(OrderType))
                    {
                        // Stop-type codes 3, 4, 5, 6, 12, 13 (STOP, STPLMT, TSTOP, TSTPLMT, DTS,
                        // DTSL by the tags in GetOrderTypeMatrix) plus 300 and 400: a buy stop
                        // below the ask or a sell stop above the bid is rejected with a message.
                        // Example in converted units: ask 1000 and buy stop 950 → rejected.
                        var price1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        if (nopOrder.Side == 1 && price1 < m_ask)
                        {
                            // One-button dialog: the resource text's literal "\n" sequences become
                            // line breaks and the "no" button is hidden.
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k53", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                        else if (nopOrder.Side == 2 && price1 > m_bid)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k54", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                    }

                    // Codes 7 and 8 (MIT and LIT by those tags) reverse the rule: a buy trigger
                    // above the ask or a sell trigger below the bid is rejected.
                    if ((new List<int>() { 7, 8 }).Contains(OrderType))
                    {
                        var price1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        if (nopOrder.Side == 1 && price1 > m_ask)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k55", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                        else if (nopOrder.Side == 2 && price1 < m_bid)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k56", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                    }

                    // Codes that also carry a limit price: a buy limit below its stop or a sell
                    // limit above its stop is rejected. Example: buy stop 1000 with limit 990 →
                    // rejected.
                    if ((new List<int>() { 4, 6, 8, 13 }).Contains(OrderType))
                    {
                        var price1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        var price2 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_Price.Text);
                        if (nopOrder.Side == 1 && price2 < price1)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k57", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                        else if (nopOrder.Side == 2 && price2 > price1)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k58", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                    }
                }

                if (AccountManager.TradeAPI != null)
                {
                    // NewOrder2 returns a negative code on failure. GetNewOrderErrorMsg turns that
                    // code into text, which is logged and shown.
                    int result = AccountManager.TradeAPI.NewOrder2(8, nopOrder);
                    if (result < 0)
                    {
                        string str = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                        Func.SystemLogger(LogStatus.Message, this, "[New Order] error message = " + str);
                        MessageBoxEx.Show("", str, MessageBoxButton.OK);
                    }

                    // The order fields are logged whether or not the send succeeded.
                    Func.SystemLogger(LogStatus.Message, this,
                        "[New Order]" +
                        " ●[Symbol]" + nopOrder.Symbol.ToString() +
                        " ●[BrokerID]" + nopOrder.BrokerID.ToString() +
                        " ●[Account]" + nopOrder.Account.ToString() +
                        " ●[OrderQty]" + nopOrder.OrderQty.ToString() +
                        " ●[UserKey1]" + nopOrder.UserKey1.ToString() +
                        " ●[UserKey2]" + nopOrder.UserKey2.ToString() +
                        " ●[Side]" + nopOrder.Side.ToString() +
                        " ●[OrderType]" + nopOrder.OrderType.ToString() +
                        " ●[TimeInForce]" + nopOrder.TimeInForce.ToString() +
                        " ●[Price]" + nopOrder.Price.ToString() +
                        " ●[StopPrice]" + nopOrder.StopPrice.ToString() +
                        " ●[ExtCommands]" + nopOrder.ExtCommands.ToString());
                }
                else
                {
                    // Without a trade API, the order object is handed to another component by
                    // framework message instead.
                    Func.SendMessage(this, MessageType.Command, nopOrder, "Order.UserControl4.CloseStockPosition");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Futures/options counterpart of PlaceStockOrder, which also sets position effect and zero
        /// touch field and disclose quantity. Stop and StopLimit are always sent with Synthetic 0,
        /// and only 300 and 400 are marked synthetic. Price handling, confirmation and stop checks
        /// follow the stock path.
        /// </summary>
        void PlaceFutureOptionOrder(int PositionEffect, int OrderType, int TimeInForce, int tick = 0)
        {
            if (AccountManager.selectedAccount == null)
            {
                DialogWindow win = new DialogWindow((int)Resource.DIALOG_MESSAGE_INDEX.ACCOUNT_LOGOUT, true);
                win.Owner = System.Windows.Application.Current.MainWindow;
                win.ShowDialog();
                return;
            }
            try
            {
                string account = AccountManager.selectedAccount.Account;
                string contract = orderData.Contract;
                string brokerID = AccountManager.selectedAccount.BrokerID;
                string brokerName = AccountManager.selectedAccount.BrokerName;
                if (account == "" || brokerID == "")
                    return;

                // Same whole-token exchange check as the stock path.
                if ((":" + AccountManager.selectedAccount.GetStringItem("OrderExchange") + ":").IndexOf(":" + quoteData.Exchange + ":") < 0)
                {
                    MessageBoxEx.Show(Func.GetResource("KeyTrader.OrderBox.m03").ToString());
                    return;
                }

                TCTradeWrapperAPILib.NOPFutOpt nopOrder = new TCTradeWrapperAPILib.NOPFutOpt();
                nopOrder.Symbol = orderData.Symbol;
                nopOrder.BrokerID = brokerID;
                nopOrder.Account = account;
                nopOrder.OrderQty = orderData.Qty;
                nopOrder.Strategy = "KeyTrader PlaceOrder";
                nopOrder.UserKey1 = TCoreAPI.Member.MemberID;
                nopOrder.UserKey3 = "OrderBox";
                nopOrder.TimeInForce = TimeInForce;
                // Position effect is the integer parsed from CycleBoxPositionEffect's value in
                // PlaceOrder.
                nopOrder.PositionEffect = PositionEffect;
                nopOrder.OrderType = OrderType;
                nopOrder.TouchField = 0;
                nopOrder.DiscloseQty = 0;

                if (AccountManager.TradeAPI != null)
                {
                    AccountManager.TradeAPI.GetOrderTypeMatrix("", account, orderData.Symbol, 0).ToUpper();
                }
                string price = "";
                string stopPrice = "";
                switch (OrderType)
                {
                    case (int)Defines.OrderType.Market:
                        nopOrder.Price = "0";

                        price = orderData.OrderType;

                        break;
                    case (int)Defines.OrderType.Limit:
                        price = ButtonSpinner_Price.Text;

                        long lclPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_Price.Text);
                        if (lclPrice == 0)
                        {
                            return;
                        }
                        if (tick > 0)
                        {
                            decimal priceInterval = 0;
                            decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(orderData.Symbol).TickSize, out priceInterval);

                            long lDiff = (long)(priceInterval * 10000000000);
                            lclPrice = lclPrice + (tick * lDiff);
                        }
                        nopOrder.Price = lclPrice.ToString();

                        break;
                    case (int)Defines.OrderType.Stop:
                        stopPrice = ButtonSpinner_StopPrice.Text;

                        price = Func.GetResource("KeyTrader.OrderBox.c07", "Market").ToString();
                        // Unlike the stock path, no matrix lookup decides this; a plain stop is
                        // always sent as requested.
                        nopOrder.Synthetic = 0;

                        long lngP3 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        if (lngP3 == 0)
                        {
                            return;
                        }
                        nopOrder.StopPrice = lngP3.ToString();

                        // 0.ToString() gives "0", the same as the stock path.
                        nopOrder.Price = 0.ToString();
                        break;
                    case (int)Defines.OrderType.StopLimit:
                        price = ButtonSpinner_Price.Text;
                        stopPrice = ButtonSpinner_StopPrice.Text;

                        // A plain stop-limit is always sent with Synthetic 0.
                        nopOrder.Synthetic = 0;

                        long lngStopPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        nopOrder.StopPrice = lngStopPrice.ToString();
                        long lngPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_Price.Text);
                        nopOrder.Price = lngPrice.ToString();

                        if (lngStopPrice == 0 || lngPrice == 0)
                        {
                            return;
                        }
                        break;
                    case 300:
                        stopPrice = ButtonSpinner_StopPrice.Text;

                        price = Func.GetResource("KeyTrader.OrderBox.c07", "Market").ToString();
                        // As in the stock path, 300 becomes a synthetic stop.
                        nopOrder.OrderType = (int)Defines.OrderType.Stop;
                        nopOrder.Synthetic = 1;

                        long lngP30 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        if (lngP30 == 0)
                        {
                            return;
                        }
                        nopOrder.StopPrice = lngP30.ToString();

                        nopOrder.Price = 0.ToString();
                        break;
                    case 400:
                        price = ButtonSpinner_Price.Text;
                        stopPrice = ButtonSpinner_StopPrice.Text;

                        // As in the stock path, 400 becomes a synthetic stop-limit.
                        nopOrder.OrderType = (int)Defines.OrderType.StopLimit;
                        nopOrder.Synthetic = 1;

                        long lngStopPrice1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        nopOrder.StopPrice = lngStopPrice1.ToString();
                        long lngPrice1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_Price.Text);
                        nopOrder.Price = lngPrice1.ToString();

                        if (lngStopPrice1 == 0 || lngPrice1 == 0)
                        {
                            return;
                        }
                        break;
                }

                // Same confirmation dialog and global "no more popup" rule as the stock path.
                if (MainControl._ShowOrderConfirm)
                {
                    string bsdata = "Data";
                    if (orderData.Side == (int)BuySell.Buy)
                    {
                        bsdata = "Buy";
                    }
                    else if (orderData.Side == (int)BuySell.Sell)
                    {
                        bsdata = "Sell";
                    }

                    OrderConfirmWindow orderConfirmBox = new OrderConfirmWindow();
                    orderConfirmBox.SubTitle = Func.GetResource("KeyTrader.OrderBox.s11", "Confirm Order").ToString();
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s12", "Contracts").ToString(), orderData.Contract, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s13", "Account").ToString(), account, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s14", "Broker").ToString(), brokerName, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s15", "Exchange").ToString(), quoteData.Exchange, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s16", "BuySell").ToString(), orderData.BuySell, "Header", "Header", bsdata, "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s17", "OpenClose").ToString(), orderData.PositionEffect, "Header", "Header", bsdata, "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s18", "Type").ToString(), orderData.OrderType + " / " + orderData.TimeInForce, "Header", "Header", bsdata, "Data");
                    if (stopPrice != string.Empty)
                        orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s20", "StopPrice").ToString(), stopPrice, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s19", "Price").ToString(), price, "Header", "Header", "Data", "Data");
                    orderConfirmBox.AddData(Func.GetResource("KeyTrader.OrderBox.s21", "Qty").ToString(), orderData.Qty.ToString(), "Header", "Header", "Data", "Data");
                    orderConfirmBox.RecalculateLayout();
                    bool bConfirmed = orderConfirmBox.ShowDialog() == true;
                    MainControl._ShowOrderConfirm = (orderConfirmBox.CheckNoMorePopup.IsChecked == true) ? false : true;
                    if (!bConfirmed)
                        return;
                }


                string tradeStr = "";
                // The side is set only after confirmation, as in the stock path.
                nopOrder.Side = orderData.Side;
                if (orderData.Side == (int)BuySell.Buy)
                {
                    tradeStr = "Buy";
                }
                else if (orderData.Side == (int)BuySell.Sell)
                {
                    tradeStr = "Sell";
                }
                tradeStr = tradeStr + " Qty=" + orderData.Qty;
                JObject json = new JObject();
                json["MSG"] = tradeStr;

                if (m_ask > 0 && m_bid > 0 && !string.IsNullOrWhiteSpace(ButtonSpinner_StopPrice.Text))
                {
                    // 防止使用者將 stop price 訂在目前的 ask、bid price 之後
                    if ((new List<int>() { 3, 4, 5, 6, 12, 13, 300, 400 }).Contains(OrderType))
                    {
                        // Same rule sets and messages as the stock path: stop-type codes against
                        // ask or bid, 7/8 reversed, then limit against stop.
                        var price1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        if (nopOrder.Side == 1 && price1 < m_ask)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k53", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                        else if (nopOrder.Side == 2 && price1 > m_bid)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k54", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                    }

                    if ((new List<int>() { 7, 8 }).Contains(OrderType))
                    {
                        var price1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        if (nopOrder.Side == 1 && price1 > m_ask)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k55", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                        else if (nopOrder.Side == 2 && price1 < m_bid)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k56", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                    }

                    if ((new List<int>() { 4, 6, 8, 13 }).Contains(OrderType))
                    {
                        var price1 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_StopPrice.Text);
                        var price2 = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, ButtonSpinner_Price.Text);
                        if (nopOrder.Side == 1 && price2 < price1)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k57", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                        else if (nopOrder.Side == 2 && price2 > price1)
                        {
                            new TCoreAPI.DialogWindow(false) { Owner = System.Windows.Application.Current.MainWindow, txtBlock1 = { Text = Func.GetResource("NewOrderBox.k58", "").ToString().Replace(@"\n", "\r\n") }, btn_no = { Visibility = Visibility.Collapsed } }.ShowDialog();
                            return;
                        }
                    }
                }

                string strGroupID = "";
                List<string> oplist = new List<string>();

                //條件決定OTO/OCO等

                if (oplist.Count > 0)
                {
                    if (strGroupID == "")
                        strGroupID = GetGUID();

                    json["COND"] = string.Join(",", oplist.ToArray());
                }

                if (AccountManager.TradeAPI != null)
                {
                    #region OTO/OCO
                    if (strGroupID != "")
                    {
                        if (oplist.Count == 1)
                        {
                            nopOrder.GroupID = "OTOID=" + strGroupID;
                            nopOrder.GroupType = 3;
                        }
                        else if (oplist.Count == 2)
                        {
                            nopOrder.GroupID = "OTOCOID=" + strGroupID;
                            nopOrder.GroupType = 4;
                        }
                    }
                    #endregion

                    // The account is checked again right before sending, after the modal dialogs.
                    if (AccountManager.selectedAccount == null)
                    {
                        DialogWindow win = new DialogWindow((int)Resource.DIALOG_MESSAGE_INDEX.ACCOUNT_LOGOUT, true);
                        win.Owner = System.Windows.Application.Current.MainWindow;
                        win.ShowDialog();
                        return;
                    }
                    // As in the stock path, a negative result shows the error text. The log below
                    // also includes group, touch and synthetic fields.
                    int result = AccountManager.TradeAPI.NewOrder2(9, nopOrder);
                    if (result < 0)
                    {
                        string str = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                        Func.SystemLogger(LogStatus.Message, this, "[New Order] error message = " + str);
                        MessageBoxEx.Show("", str, MessageBoxButton.OK);
                    }

                    Func.SystemLogger(LogStatus.Message, this,
                        "[New Order]" +
                        " ●[Symbol]" + nopOrder.Symbol.ToString() +
                        " ●[BrokerID]" + nopOrder.BrokerID.ToString() +
                        " ●[Account]" + nopOrder.Account.ToString() +
                        " ●[OrderQty]" + nopOrder.OrderQty.ToString() +
                        " ●[UserKey1]" + nopOrder.UserKey1.ToString() +
                        " ●[UserKey2]" + nopOrder.UserKey2.ToString() +
                        " ●[UserKey3]" + nopOrder.UserKey3.ToString() +
                        " ●[Side]" + nopOrder.Side.ToString() +
                        " ●[OrderType]" + nopOrder.OrderType.ToString() +
                        " ●[PositionEffect]" + nopOrder.PositionEffect.ToString() +
                        " ●[TimeInForce]" + nopOrder.TimeInForce.ToString() +
                        " ●[Price]" + nopOrder.Price.ToString() +
                        " ●[StopPrice]" + nopOrder.StopPrice.ToString() +
                        " ●[TouchPrice]" + nopOrder.TouchPrice.ToString() +
                        " ●[TouchField]" + nopOrder.TouchField.ToString() +
                        " ●[TouchCondition]" + nopOrder.TouchCondition.ToString() +
                        " ●[GroupType]" + nopOrder.GroupType.ToString() +
                        " ●[GroupID]" + nopOrder.GroupID.ToString() +
                        " ●[ExtCommands]" + nopOrder.ExtCommands.ToString() +
                        " ●[Synthetic]" + nopOrder.Synthetic.ToString() +
                        " ●[SlicedType]" + nopOrder.SlicedType.ToString() +
                        " ●[DiscloseQty]" + nopOrder.DiscloseQty.ToString());
                }
                else
                {
                    // Without a trade API, the order goes out by framework message, as in the
                    // stock path.
                    Func.SendMessage(this, MessageType.Command, nopOrder, "Order.UserControl4.CloseFutureOptionPosition");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds diff to the quantity text and never goes below 1: "1" with -1 stays "1", and "4"
        /// with +1 becomes "5". Non-numeric text throws in int.Parse and is logged, leaving the box
        /// unchanged. The new text is written through the dispatcher.
        /// </summary>
        private void CalcQty(int diff)
        {
            try
            {
                int qty = int.Parse(ButtonSpinner_Qty.Text) + diff;
                if (qty < 1)
                    qty = 1;

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    ButtonSpinner_Qty.Text = qty.ToString();
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ButtonSpinner_Qty_Spin(object sender, RoutedEventArgs e)
        {
            // The spinner passes its direction as the event's OriginalSource.
            if (((KeyTraderControls.SpinDirection)e.OriginalSource) == KeyTraderControls.SpinDirection.Increase)
                CalcQty(1);
            else
                CalcQty(-1);
        }
        private void ButtonSpinner_Qty_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event is one step whatever the size of Delta; a Delta of 0 does nothing.
            if (e.Delta > 0)
                CalcQty(1);
            else if (e.Delta < 0)
                CalcQty(-1);
        }
        private void ButtonSpinner_Qty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Left/Right step the value by one and Up/Down are consumed without changing it; the
            // key is marked handled in each case.
            if (e.Key == Key.Left)
            {
                CalcQty(-1);
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                CalcQty(1);
                e.Handled = true;
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }

        private void ButtonSpinner_Price_Spin(object sender, RoutedEventArgs e)
        {
            // Price steps are whole ticks of the current instrument through CalcTickPrice.
            if (((KeyTraderControls.SpinDirection)e.OriginalSource) == KeyTraderControls.SpinDirection.Increase)
                CalcTickPrice(ButtonSpinner_Price, 1);
            else
                CalcTickPrice(ButtonSpinner_Price, -1);
        }
        private void ButtonSpinner_Price_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                CalcTickPrice(ButtonSpinner_Price, 1);
            else if (e.Delta < 0)
                CalcTickPrice(ButtonSpinner_Price, -1);
        }
        private void ButtonSpinner_Price_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                CalcTickPrice(ButtonSpinner_Price, -1);
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                CalcTickPrice(ButtonSpinner_Price, 1);
                e.Handled = true;
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }

        private void ButtonSpinner_StopPrice_Spin(object sender, RoutedEventArgs e)
        {
            // The stop price box uses the same tick stepping as the price box.
            if (((KeyTraderControls.SpinDirection)e.OriginalSource) == KeyTraderControls.SpinDirection.Increase)
                CalcTickPrice(ButtonSpinner_StopPrice, 1);
            else
                CalcTickPrice(ButtonSpinner_StopPrice, -1);
        }
        private void ButtonSpinner_StopPrice_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                CalcTickPrice(ButtonSpinner_StopPrice, 1);
            else if (e.Delta < 0)
                CalcTickPrice(ButtonSpinner_StopPrice, -1);
        }
        private void ButtonSpinner_StopPrice_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                CalcTickPrice(ButtonSpinner_StopPrice, -1);
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                CalcTickPrice(ButtonSpinner_StopPrice, 1);
                e.Handled = true;
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }

        /// <summary>
        /// Steps a price box by whole ticks. The display text converts to the long price, one tick
        /// is m_priceInterval × 10000000000 truncated, and the sum converts back for display.
        /// Example: tick size 0.5 gives 5000000000 per step. Nothing happens while the tick size is
        /// zero or negative, and no lower bound is enforced.
        /// </summary>
        private void CalcTickPrice(CycleTextBox textBox, int diff)
        {
            if (m_priceInterval == decimal.Zero)
            {
                return;
            }
            if (m_priceInterval > decimal.Zero)
            {
                try
                {
                    long lclPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox.Text);
                    long Diff = (long)(m_priceInterval * 10000000000);
                    lclPrice = lclPrice + (diff * Diff);

                    // Converting back through ConvertToDisplay formats the result the same way
                    // quote prices are shown.
                    string price = TCoreAPI.Util.ConvertToDisplay(orderData.Symbol, lclPrice);

                    // The new text is queued on the dispatcher rather than set inside the input
                    // event.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        textBox.Text = price;
                    }));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// When the suggestion list closes on a selected entry, its ID becomes the active symbol
        /// through SetData with quantity 1 and side 1, and the contract text is not rewritten.
        /// Closing with no selection, or on an entry whose ID is empty, changes nothing.
        /// </summary>
        private void Text_Contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            if (Text_Contract.SelectedItem == null)
            {
                return;
            }
            var obj = Text_Contract.SelectedItem as SymbolLookupData;
            var strID = obj.ID;
            var strName = obj.Name;

            //如果使用者在搜尋結果挑選商品才改變Symbol
            if (obj.ID != null && obj.ID != "")
            {
                SetData(false, (int)KeyTrader.Defines.OrderBoxType.Data, obj.ID, obj.Name, 1, 1);
            }
        }

        private void Text_Contract_DropDownClosed(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
        }

        private void Text_Contract_Populating(object sender, PopulatingEventArgs e)
        {
            // The auto-complete control asks for suggestions, and the lookup refills symbolList
            // for the current text.
            DoSymbolLookup(Text_Contract.Text);
        }

        /// <summary>
        /// Runs on each Loaded. The first time it sizes the suggestion popup to the space below the
        /// contract box (box 300, field 25 → 300 − 25 − 5 = 270) and registers as hotkey host
        /// "Order". Every time it either starts the connection thread, when QuoteAPI is null, or
        /// resubscribes the current symbol.
        /// </summary>
        private void init()
        {
            try
            {
                if (bFirstTime)
                {
                    //Setup popup height
                    Popup popup = Common.FindVisualChild<Popup>(Text_Contract);
                    if (popup != null)
                    {
                        popup.Height = this.ActualHeight - Text_Contract.ActualHeight - 5;
                    }

                    MainControl.RegisterHotkeyHost(m_strHostID, this);
                }
                // Cleared even when the try block failed, so a failed first setup is not retried.
                bFirstTime = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            if (QuoteAPI == null)
            {
                // Each call while QuoteAPI is null starts another connection thread, and
                // quoteThread keeps only the latest.
                Thread thread = new Thread(new ThreadStart(wait_QuoteAPI_Ready));
                quoteThread = thread;
                thread.Start();
            }
            else
            {
                if (orderData != null)
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.Util.SecurityTypeIndex.Stock, orderData.Symbol);
            }
        }

        // 建立本下單盒的行情連線, 連線後訂閱目前商品
        private void wait_QuoteAPI_Ready()
        {
            try
            {
                // The handler is attached before Connect, and QuoteAPI is assigned only after
                // Connect returns, so code polling QuoteAPI never sees an unconnected instance. A
                // failure is logged and QuoteAPI stays null.
                TCQuoteWrapperAPILib.TCQuoteAPIEx api = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                TCoreAPI.Quote.Connect(api, 0);
                QuoteAPI = api;
                if (orderData != null)
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.Util.SecurityTypeIndex.Stock, orderData.Symbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks up symbols that match the typed text. If the connection is not ready, it calls
        /// init and waits in 20 ms steps while the connection thread is alive. Up to
        /// listResultCount entries of the form "first,second" become SymbolLookupData, and entries
        /// without a comma are skipped. An empty, missing or "(null)" result clears the list.
        /// </summary>
        private void DoSymbolLookup(string symbol)
        {
            try
            {
                List<string> strList = null;
                if (QuoteAPI == null)
                    init();
                // The loop blocks the calling thread until the connection exists or the thread
                // ends. If the thread ends without a connection, no lookup is made.
                while (QuoteAPI == null && quoteThread != null && quoteThread.IsAlive)
                {
                    Thread.Sleep(20);
                }
                if (symbol != "" && QuoteAPI != null)
                    strList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, (int)TCoreAPI.Util.LookupIndex.Smart, symbol);

                // The log line gets an empty list in place of a null result.
                Func.SystemLogger(LogStatus.Message, this, "[KBOrderBox.DoSymbolLookup] SymbolLookup Symbol=" + symbol + " Result=" + string.Join(",", strList ?? new List<string>()));

                // Only the first entry is tested for "(null)", ignoring case.
                if (strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
                {
                    symbolList.Clear();
                    return;
                }

                // The list update is queued on the dispatcher. The drop-down opens only if it is
                // closed and bTextContractPopulate is true, and the flag is then set back to true.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        symbolList.Clear();
                        for (int i = 0; i < strList.Count && i < listResultCount; i++)
                        {
                            string[] symbolDesc = strList[i].Split(',');

                            if (symbolDesc.Length > 1)
                            {

                                SymbolLookupData db = new SymbolLookupData(symbolDesc[0], symbolDesc[1]);
                                symbolList.Add(db);
                            }
                        }

                        if (!Text_Contract.IsDropDownOpen && bTextContractPopulate)
                            Text_Contract.IsDropDownOpen = true;
                        

                        bTextContractPopulate = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 還沒用到
        /// </summary>
        private void CalcQty(TextBox textBox, int diff)
        {
            try
            {
                long qty = (Convert.ToInt16(textBox.Text) + diff);
                textBox.Text = qty.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reconfigures the box for the selected order type's value. Market: IOC, price and stop
        /// disabled. Limit: ROD, price enabled, stop disabled, empty price taken from the bid for
        /// buys or the ask for sells. Stop and 300: ROD, stop enabled and filled from the ask for
        /// buys or the bid for sells, price disabled. StopLimit and 400: both enabled and both
        /// filled the same way.
        /// </summary>
        private void CycleBoxOrderType_SelectionChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                CycleBoxData boxOrderType = CycleBoxOrderType.SelectedItem;
                if (boxOrderType == null)
                    return;

                switch (boxOrderType.Value)
                {
                    case "1"://Market
                        // Index 1 is IOC by the PrepareData order.
                        CycleBoxTimeInForce.SelectedIndex = 1;
                        // With a matrix that lacks MARKET, visibility stays as it was; with no
                        // matrix the default "IOC,FOK" is used. An item is shown only if both this
                        // list and TimeInForceList contain its code.
                        if (OrderTypeMatrix != null && !OrderTypeMatrix.ContainsKey("MARKET"))
                        {
                            // do nothing
                        }
                        else 
                        {
                            string strMarketValue = OrderTypeMatrix == null || !OrderTypeMatrix.ContainsKey("MARKET") ? "IOC,FOK" : OrderTypeMatrix["MARKET"];

                            if (strMarketValue.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.ROD).ToString()).Visible = true;
                            else
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.ROD).ToString()).Visible = false;
                            if (strMarketValue.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.IOC).ToString()).Visible = true;
                            else
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.IOC).ToString()).Visible = false;
                            if (strMarketValue.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.FOK).ToString()).Visible = true;
                            else
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.FOK).ToString()).Visible = false;
                        }

                        // Control changes are queued at ContextIdle, after the selection change
                        // has settled. Each callback has its own try because exceptions there no
                        // longer reach the outer catch.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                ButtonSpinner_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = false;
                                GridStopPrice.Background = Brushes.DarkGray;
                                ButtonSpinner_Price.IsEnabled = false;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                    case "2"://Limit
                        // The price box is enabled at once and again in the deferred callback.
                        ButtonSpinner_Price.IsEnabled = true;

                        CycleBoxTimeInForce.SelectedIndex = 0;

                        if (OrderTypeMatrix != null && !OrderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            // do nothing
                        }
                        else
                        {
                            // Same rule as Market, with "ROD,IOC,FOK" as the default when there is
                            // no matrix.
                            string strLimitValue = OrderTypeMatrix == null || !OrderTypeMatrix.ContainsKey("LIMIT") ? "ROD,IOC,FOK" : OrderTypeMatrix["LIMIT"];

                            if (strLimitValue.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.ROD).ToString()).Visible = true;
                            else
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.ROD).ToString()).Visible = false;
                            if (strLimitValue.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.IOC).ToString()).Visible = true;
                            else
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.IOC).ToString()).Visible = false;
                            if (strLimitValue.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.FOK).ToString()).Visible = true;
                            else
                                CycleBoxTimeInForce.GetData("", Convert.ToInt32(TimeInForce.FOK).ToString()).Visible = false;
                        }

                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                ButtonSpinner_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = false;
                                GridStopPrice.Background = Brushes.DarkGray;
                                ButtonSpinner_Price.IsEnabled = true;

                                //保留之前帶入的價格
                                if (orderData.Side == (int)BuySell.Buy)
                                {
                                    // A price already present is kept; only an empty one takes the
                                    // quote.
                                    if (string.IsNullOrWhiteSpace(orderData.Price))
                                    {
                                        orderData.Price = quoteData.Bid;
                                    }
                                }
                                else if (orderData.Side == (int)BuySell.Sell)
                                {
                                    if (string.IsNullOrWhiteSpace(orderData.Price))
                                    {
                                        orderData.Price = quoteData.Ask;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                    case "3"://Stop
                        // Stop and 300 differ only in their value: both keep the price box
                        // disabled and take only a stop price.
                        CycleBoxTimeInForce.SelectedIndex = 0; //ROD

                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                ButtonSpinner_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = true;
                                GridStopPrice.Background = Brushes.DarkGray;
                                ButtonSpinner_Price.IsEnabled = false;
                                if (orderData.Side == (int)BuySell.Buy)
                                {
                                    ButtonSpinner_StopPrice.Text = quoteData.Ask;
                                }
                                else if (orderData.Side == (int)BuySell.Sell)
                                {
                                    ButtonSpinner_StopPrice.Text = quoteData.Bid;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                    case "4"://StopLimit
                        // StopLimit sets time in force inside the deferred callback, while the
                        // other branches set it right away.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                GridStopPrice.IsEnabled = true;
                                GridStopPrice.Background = Brushes.Transparent;
                                ButtonSpinner_Price.IsEnabled = true;

                                CycleBoxTimeInForce.SelectedIndex = 0;

                                //顯示隱藏的ButtonSpinner
                                GridPrice.Visibility = Visibility.Visible;
                                GridStopPrice.Visibility = Visibility.Visible;

                                // Both boxes start at the same quote price: the bid for sells and
                                // the ask for buys.
                                if (orderData.Side == (int)BuySell.Sell)
                                {
                                    ButtonSpinner_StopPrice.Text = quoteData.Bid;
                                    ButtonSpinner_Price.Text = quoteData.Bid;
                                }
                                else if (orderData.Side == (int)BuySell.Buy)
                                {
                                    ButtonSpinner_StopPrice.Text = quoteData.Ask;
                                    ButtonSpinner_Price.Text = quoteData.Ask;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                    case "300":
                        CycleBoxTimeInForce.SelectedIndex = 0; //ROD

                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                ButtonSpinner_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = true;
                                GridStopPrice.Background = Brushes.DarkGray;
                                ButtonSpinner_Price.IsEnabled = false;
                                if (orderData.Side == (int)BuySell.Buy)
                                { //快要穿越, 故給較高價格
                                    ButtonSpinner_StopPrice.Text = quoteData.Ask;
                                }
                                else if (orderData.Side == (int)BuySell.Sell)
                                {
                                    ButtonSpinner_StopPrice.Text = quoteData.Bid;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                    case "400":
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                GridStopPrice.IsEnabled = true;
                                GridStopPrice.Background = Brushes.Transparent;
                                ButtonSpinner_Price.IsEnabled = true;

                                CycleBoxTimeInForce.SelectedIndex = 0; 

                                //顯示隱藏的ButtonSpinner
                                GridPrice.Visibility = Visibility.Visible;
                                GridStopPrice.Visibility = Visibility.Visible;

                                if (orderData.Side == (int)BuySell.Sell)
                                { 
                                    ButtonSpinner_StopPrice.Text = quoteData.Bid;
                                    ButtonSpinner_Price.Text = quoteData.Bid;
                                }
                                else if (orderData.Side == (int)BuySell.Buy)
                                {
                                    ButtonSpinner_StopPrice.Text = quoteData.Ask;
                                    ButtonSpinner_Price.Text = quoteData.Ask;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Finds the cell and the row under the mouse. A click outside any cell, such as on a
        /// header or empty area, is ignored. The row's current Value goes into the price box and
        /// may be "" when that quote field is missing.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var _myDataGridCell = TreeHelper.TryFindFromPoint<DataGridCell>(sender as UIElement, e.GetPosition(myDataGrid));
                if (_myDataGridCell == null)
                {
                    return;
                }

                var _myDataGridRow = TreeHelper.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(myDataGrid));
                if (_myDataGridRow == null)
                {
                    return;
                }

                // Only rows bound to VerticalQuoteData, the four built in the constructor, supply
                // a price.
                var data = _myDataGridRow.DataContext as VerticalQuoteData;
                if (data != null)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        ButtonSpinner_Price.Text = data.Value;
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region IHotkeyHost 成員

        /// <summary>
        /// Host ID that init uses when registering with MainControl.
        /// </summary>
        string m_strHostID = "Order";
        public string HostID
        {
            get { return m_strHostID; }
        }

        HotkeySection m_HotkeySection;
        /// <summary>
        /// Setting a different section reapplies the labels through HotkeyLoaded. Assigning the
        /// same instance again does nothing.
        /// </summary>
        public HotkeySection HostHotkeySection
        {
            get
            {
                return m_HotkeySection;
            }
            set
            {
                if (value == m_HotkeySection)
                    return;
                m_HotkeySection = value;
                HotkeyLoaded();
            }
        }

        /// <summary>
        /// Applies every hotkey in the section to the on-screen labels. Nothing happens when no
        /// section is set.
        /// </summary>
        public void HotkeyLoaded()
        {
            if (m_HotkeySection == null)
                return;
            try
            {
                foreach (HotkeyObject hotkeyObject in m_HotkeySection.HotkeyList)
                {
                    HotkeyUpdate(hotkeyObject);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// While hotkeys are active, the key is appended to the matching label, e.g. title "X" with
        /// key display "F1" becomes "X(F1)"; while inactive, the plain title is shown. Grid titles
        /// use rows 0 to 3 in the constructor's order, and the position label is updated through
        /// the dispatcher. SwitchBuySell has no label to update.
        /// </summary>
        public void HotkeyUpdate(HotkeyObject data)
        {
            if (m_HotkeySection == null || data == null)
                return;
            try
            {
                switch (data.HotkeyID)
                {
                    case "Order.HighLimit":
                        dataList[0].Title = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})", Func.GetResource("KeyTrader.OrderBox.k03").ToString(), data.KeyDisplay) : Func.GetResource("KeyTrader.OrderBox.k03").ToString();
                        break;
                    case "Order.Sell":
                        dataList[1].Title = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})", Func.GetResource("KeyTrader.OrderBox.k02").ToString(), data.KeyDisplay) : Func.GetResource("KeyTrader.OrderBox.k02").ToString();
                        break;
                    case "Order.Buy":
                        dataList[2].Title = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})", Func.GetResource("KeyTrader.OrderBox.k01").ToString(), data.KeyDisplay) : Func.GetResource("KeyTrader.OrderBox.k01").ToString();
                        break;
                    case "Order.LowLimit":
                        dataList[3].Title = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})", Func.GetResource("KeyTrader.OrderBox.k04").ToString(), data.KeyDisplay) : Func.GetResource("KeyTrader.OrderBox.k04").ToString();
                        break;
                    case "Order.ClosePosition":
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            LabelPosition.Text = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})", Func.GetResource("KeyTrader.OrderBox.s09").ToString(), data.KeyDisplay) : Func.GetResource("KeyTrader.OrderBox.s09").ToString();
                        }));
                        break;
                    case "Order.SwitchBuySell":
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
