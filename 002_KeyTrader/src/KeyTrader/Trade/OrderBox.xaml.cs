/*
 * A WPF order-entry box for futures and options that keeps one contract's live quote, the
 * account's position and the order fields bound to an OrderBoxData instance, and sends new orders
 * through the shared trade API. Contract changes come from the symbol lookup drop-down or from
 * framework messages, and all of them go through SetData. SetData unsubscribes the old quote,
 * reloads the tick size and allowed time-in-force values, refreshes the position and defers the UI
 * reset to the dispatcher. Quote updates land in the row at dataList[0], which keyboard shortcuts,
 * grid clicks and order-type changes read to prefill prices. Many UI writes are queued at
 * ContextIdle, so they take effect after the current handler returns, in the order they were
 * queued.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading;
using System.ComponentModel;

using TCTradeWrapperAPILib;
using I4Framework;
using I4Framework.Utilities;
using KeyTrader.TcSocket;
using TCoreAPI;
using Newtonsoft.Json.Linq;
using Xceed.Wpf.Toolkit;
using KeyTrader;
using System.Drawing.Imaging;

namespace KeyTrader.Trade
{
    /// <summary>
    /// OrderBox UI Logic
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Quote connection used for every subscribe, unsubscribe and symbol lookup in this
        /// control. UserControl_Loaded fills it only while it is still null, so an owner that
        /// assigns it before loading skips the connection setup and only gets the current symbol
        /// subscribed.
        /// </summary>
        public TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Grid source whose first row is the only one read or written. The constructor seeds it
        /// and QuoteAPI_OnQuoteData re-adds a row if it is empty, so code that indexes [0] finds a
        /// row unless something outside these methods clears the list.
        /// </summary>
        private ObservableCollection<MiniQuoteData> dataList;
        private ObservableCollection<SymbolLookupData> symbolList;
        /// <summary>
        /// Binding source for the whole control: symbol, account, side, quantity, position and the
        /// visibility flags for the time-in-force and stop options. Its properties are changed in
        /// place, so bindings follow without resetting DataContext.
        /// </summary>
        private OrderBoxData orderData;
        /// <summary>
        /// Tag string of the last order-type item handled by ComboOrderType_SelectionChanged,
        /// including "-1" when the advanced entry was picked.
        /// </summary>
        private string OrderType = "";
        /// <summary>
        /// Time-in-force codes the instrument accepts, as one string, checked with substring
        /// Contains for "ROD", "IOC" and "FOK". SetData sets it from the instrument info, and the
        /// order-type handler intersects it with the per-type matrix.
        /// </summary>
        private string TimeInForceList = "";
        /// <summary>
        /// Type value last passed to SetData. In SetData, type 1 locks side and combos, and any
        /// other value leaves them editable.
        /// </summary>
        private int OrderBoxType =0;
        /// <summary>
        /// Tick size of the current instrument, parsed from its info in SetData. It stays 0 when
        /// parsing fails, and CalcTickPrice then refuses to step prices.
        /// </summary>
        private decimal m_priceInterval = 0m;
        /// <summary>
        /// Maximum number of lookup rows shown in the contract drop-down. The constructor
        /// overwrites this default from the app property.
        /// </summary>
        private int listResultCount = 20;
        /// <summary>
        /// Message group unique to this instance, so a sender can move focus into one specific
        /// order box.
        /// </summary>
        private string ucFocusGroup = "";
        /// <summary>
        /// Maps an order-type key such as "MARKET" or "LIMIT" to the time-in-force codes allowed
        /// for it. It stays null until SetData runs.
        /// </summary>
        private Dictionary<string, string> OrderTypeMatrix;
        /// <summary>
        /// Set by the host when this box sits in a pop-up window. After a futures or options order
        /// is placed, PlaceOrder then hides the parent window instead of returning focus to the
        /// quantity box.
        /// </summary>
        public bool bPopupOrderBox = false;    

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first because every named control used below is created by
        /// it. Handlers are attached afterwards, so selection changes made while the XAML loads do
        /// not reach them.
        /// </summary>
        public OrderBox()
        {
            InitializeComponent();
            this.dataList = new ObservableCollection<MiniQuoteData>();
            // Seed row so the grid shows a line, and so the Alt price shortcuts and order-type
            // prefills have a row at index 0 before any quote arrives.
            this.dataList.Add(new MiniQuoteData());
                    
            this.myDataGrid.ItemsSource = dataList;
            this.symbolList = new ObservableCollection<SymbolLookupData>();
            this.Text_Contract.DataContext = this.symbolList;
            this.Text_Contract.Populating += new PopulatingEventHandler(Text_Contract_Populating);
            this.Text_Contract.DropDownClosing += new RoutedPropertyChangingEventHandler<bool>(Text_Contract_DropDownClosing);

            this.orderData = new OrderBoxData();
            // orderData becomes the DataContext of the whole control, so SetData must change this
            // same instance or set DataContext again, as it does when orderData is null.
            this.DataContext = this.orderData;
            // Stop and stop-limit entries stay hidden until the advanced order-type item is
            // chosen.
            this.orderData.StopFlagVisibility = Visibility.Collapsed;
            this.orderData.StopLimitFlagVisibility = Visibility.Collapsed;

            //register events
            this.GotFocus += new RoutedEventHandler(OrderBox_GotFocus);
            this.LostFocus += new RoutedEventHandler(OrderBox_LostFocus);
            this.KeyUp += new KeyEventHandler(OrderBox_KeyUp);
            this.PreviewKeyDown += new KeyEventHandler(OrderBox_PreviewKeyDown);

            this.ButtonBuy.Click += new RoutedEventHandler(ButtonBuy_Click);
            this.ButtonBuy.PreviewKeyDown += new KeyEventHandler(ButtonBuy_PreviewKeyDown);
            this.ButtonSell.Click += new RoutedEventHandler(ButtonSell_Click);
            this.ButtonSell.PreviewKeyDown += new KeyEventHandler(ButtonSell_PreviewKeyDown);
            this.ButtonSubmit.Click += new RoutedEventHandler(ButtonSubmit_Click);           
            this.ButtonSpinner_Price.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Price_Spin);
            this.ButtonSpinner_Price.PreviewMouseWheel += new MouseWheelEventHandler(ButtonSpinner_Price_PreviewMouseWheel);
            this.ButtonSpinner_StopPrice.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_StopPrice_Spin);
            this.ButtonSpinner_StopPrice.PreviewMouseWheel += new MouseWheelEventHandler(ButtonSpinner_StopPrice_PreviewMouseWheel);
            this.Text_Qty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(Text_Qty_ValueChanged);
            this.Text_Price.PreviewKeyDown += new KeyEventHandler(Text_Price_PreviewKeyDown);
            this.Text_StopPrice.PreviewKeyDown += new KeyEventHandler(Text_StopPrice_PreviewKeyDown);
            this.ComboPositionEffect.SelectionChanged += new SelectionChangedEventHandler(ComboPositionEffect_SelectionChanged);
            this.ComboPositionEffect.PreviewKeyDown += new KeyEventHandler(ComboPositionEffect_PreviewKeyDown);
            this.ComboOrderType.SelectionChanged += new SelectionChangedEventHandler(ComboOrderType_SelectionChanged);
            this.ComboOrderType.PreviewKeyDown += new KeyEventHandler(ComboOrderType_PreviewKeyDown);
            this.ComboTimeInForce.PreviewKeyDown += new KeyEventHandler(ComboTimeInForce_PreviewKeyDown);

            this.myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);

            // Register Message
            Func.RegisterMessage(this, "I4_ChangeSymbol", false);
            Func.RegisterMessage(this, "KeyTrader_ChangeAccount", false);
            Func.RegisterMessage(this, "KeyTrader_Position_RefreshData", false);                        
            // Hash-code-based group name, registered like the shared groups, so
            // OnFrameworkMessageEx can tell a focus request for this box apart from the broadcast
            // ones.
            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup, false);

            // A missing property falls back to "20". Convert.ToInt16 limits the setting to the
            // short range.
            string strListResultCount = Func.GetAppProperty("KeyTrader.SymbolLookup.ResultCount", "20").ToString();
            listResultCount = Convert.ToInt16(strListResultCount);
        }
        #endregion

        #region OnLoad event
        /// <summary>
        /// Sets the expander image, turns off the inner combo toggle tab stops, then makes sure a
        /// quote connection exists and the current symbol is subscribed. Failures in the first part
        /// are logged and do not stop the quote setup.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AdvanceItemImage != null)
                {
                    AdvanceItemImage.Source = (System.Windows.Media.ImageSource)I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + "Images/down.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
                
                SetComboBoxOneTabStop();

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }

            //掛企價
            if (QuoteAPI == null)
            {
                // The worker thread immediately marshals its whole body back onto the UI thread
                // with Dispatcher.Invoke, so the connection work runs on the UI thread while the
                // worker waits for it.
                Thread doSubSymbolThread = new Thread(() =>
                {
                    try
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                        {
                            // A quote API kept in application resources under "KeyTraderQuoteAPI"
                            // is reused. Only when it is absent does this box create its own, hook
                            // QuoteAPI_OnQuoteData to its event sink and connect it.
                            if (!System.Windows.Application.Current.Resources.Contains("KeyTraderQuoteAPI"))
                            {
                                TCQuoteWrapperAPILib.TCQuoteAPIEx quoteAPIObj = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                                quoteAPIObj = new QuoteAPIEventSink2().InitialCOMEventSink() as TCQuoteWrapperAPILib.TCQuoteAPIEx;
                                QuoteAPI = quoteAPIObj;
                                (QuoteAPI.QuoteAPIEvents_Event as QuoteAPIEventSink2).OnQuoteData += new QuoteAPIEventSink2.DelegateQuoteData(QuoteAPI_OnQuoteData);
                                TCoreAPI.QuoteAPIConnect.ConnectToQuoteAPI(QuoteAPI);

                                // Subscribes whatever symbol orderData holds at this moment.
                                // SetData also subscribes on each symbol change once QuoteAPI is
                                // set.
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
                            }
                            else
                            {
                                // In this branch the shared instance is adopted and subscribed,
                                // and no handler is attached to it here.
                                QuoteAPI = Func.GetResource("KeyTraderQuoteAPI", null) as TCQuoteWrapperAPILib.TCQuoteAPIEx;
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
                            }

                        });

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                    }
                });
                doSubSymbolThread.Start();
            }
            else
            {
                // QuoteAPI was already supplied, so the symbol is subscribed directly on the UI
                // thread.
                if (this.orderData != null)
                {
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, this.orderData.Symbol);
                }
            }
        }

        /// <summary>
        /// Each combo's template holds a ToggleButton that would take its own Tab stop. Turning
        /// those off leaves one stop per combo. This runs from Loaded because the template parts
        /// are found through the visual tree, and a part that is not found is skipped.
        /// </summary>
        private void SetComboBoxOneTabStop()
        {
            ToggleButton btnPositionEffect = Common.FindVisualChild<ToggleButton>(ComboPositionEffect);
            if (btnPositionEffect != null)
            {
                btnPositionEffect.IsTabStop = false;
            }
            ToggleButton btnOrderType = Common.FindVisualChild<ToggleButton>(ComboOrderType);
            if (btnOrderType != null)
            {
                btnOrderType.IsTabStop = false;
            }

            ToggleButton btnTimeInForce = Common.FindVisualChild<ToggleButton>(ComboTimeInForce);
            if (btnTimeInForce != null)
            {
                btnTimeInForce.IsTabStop = false;
            }
        }
        #endregion

        #region Focus LostFocus event
        /// <summary>
        /// GotFocus and LostFocus bubble from child controls, so moving between fields inside the
        /// box fires LostFocus and then GotFocus, and the highlight border stays on.
        /// </summary>
        private void OrderBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border", null) as System.Windows.Media.SolidColorBrush;
        }

        private void OrderBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.BorderFocus.BorderBrush = System.Windows.Media.Brushes.Transparent;
        }
        #endregion

        #region Keyboard event
        /// <summary>
        /// Enter moves focus to the next field (Shift+Enter to the previous one). Alt shortcuts
        /// copy a price from the quote row into the price box: B bid, S ask, U upper limit, L lower
        /// limit. Alt+R fills a closing order from the current position.
        /// </summary>
        private void OrderBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    MoveToNextUIElement(e);
                }
                else if (Keyboard.Modifiers.Equals(ModifierKeys.Alt))
                {
                    // The price stays empty when there is no quote row or when the row's value is
                    // empty, and in both cases nothing is written.
                    string price = "";
                    MiniQuoteData miniQuoteData = null;
                    if (this.dataList.Count > 0)
                    {
                        miniQuoteData = this.dataList[0];
                    }
                    // While Alt is held, WPF reports the letter in SystemKey rather than Key, so
                    // the switch reads SystemKey.
                    switch (e.SystemKey)
                    {
                        case Key.B:
                            if (miniQuoteData != null)
                                price = miniQuoteData.Bid;
                            break;
                        case Key.C:
                    
                            break;
                        case Key.L:
                            if (miniQuoteData != null)
                                price = miniQuoteData.LowerLimitPrice;
                            break;
                        case Key.R:
                            // Alt+R does all its work inside LoadClosePositionSetting, which
                            // leaves price empty, so the block below does not run for it.
                            this.LoadClosePositionSetting();
                            break;
                        case Key.S:
                            if (miniQuoteData != null)
                                price = miniQuoteData.Ask;
                            break;

                        case Key.U:
                            if (miniQuoteData != null)
                                price = miniQuoteData.UpperLimitPrice;
                            break;
                    }
                    // Deferred to ContextIdle so the write and the focus change happen after the
                    // key-up has finished routing.
                    if (price != "")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                        {
                            this.Text_Price.Text = price;
                            this.Text_Price.Focus();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }

        
        /// <summary>
        /// Esc from anywhere inside the box jumps to the contract field and selects its text, ready
        /// for a new symbol. The inner TextBox of the lookup control is the focus target, not the
        /// control itself.
        /// </summary>
        private void OrderBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                TextBox textBox = Common.FindVisualChild<TextBox>(this.Text_Contract);
                if (textBox != null)
                {
                    textBox.Focus();
                    System.Windows.Input.Keyboard.Focus(textBox);
                    textBox.SelectAll();
                }

            }
        }

        /// <summary>
        /// Passing true makes the contract text read-only, so a pop-up box stays on its symbol.
        /// Passing false leaves the box as it is.
        /// </summary>
        public void IsPopupWindow(bool bPopup)
        {
            if (bPopup)
            {
                TextBox textBox = Common.FindVisualChild<TextBox>(this.Text_Contract);
                if (textBox != null)
                {
                    textBox.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Moves keyboard focus one step in tab order, backward when Shift is the only modifier
        /// held. The event is marked handled only when the move succeeds.
        /// </summary>
        private void MoveToNextUIElement(KeyEventArgs e)
        {
            // Creating a FocusNavigationDirection object and setting it to a
            // local field that contains the direction selected.
            FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
            if (Keyboard.Modifiers.Equals(ModifierKeys.Shift))
            {
                focusDirection = FocusNavigationDirection.Previous;
            }

            // MoveFocus takes a TraveralReqest as its argument.
            TraversalRequest request = new TraversalRequest(focusDirection);

            // Gets the element with keyboard focus.
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
            // From the submit button, focus wraps to the contract text instead of leaving the
            // control, giving a circular Enter path through the fields.
            if (elementWithFocus == ButtonSubmit)
            {
                TextBox textBox = Common.FindVisualChild<TextBox>(Text_Contract);
                if (textBox != null)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }
                return;
            }

            // MoveFocus returns false when no element lies in that direction. In that case focus
            // stays put and the key is left unhandled.
            if (elementWithFocus != null)
            {
                // Change keyboard focus.
                if (elementWithFocus.MoveFocus(request))
                    e.Handled = true;
            }
        }

        #endregion Keyboard event

        /// <summary>
        /// Prefills an order that would flatten the current position: quantity equals the absolute
        /// position, side is opposite to it, order type and time in force come from the items
        /// tagged "2" and "ROD", and the price is the quote on the opposite side. A position of 0
        /// does nothing.
        /// </summary>
        private void LoadClosePositionSetting()
        {
            if (orderData == null)
            {
                return;
            }
            // The position is stored with a sign, for example "+5" or "-3", which Convert.ToInt16
            // parses to 5 or -3.
            int Position = Convert.ToInt16(orderData.Position);
            if (Position == 0)
            {
                return;
            }
               
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
            {
                try
                {
                    Text_Qty.Text = orderData.Position;
                    
                    // Strips the sign so the quantity box gets a positive count, for example "-3"
                    // becomes "3".
                    string sPos = Text_Qty.Text.TrimStart(new char[] { '+', '-' });
                    Text_Qty.Text = sPos;
                    
                    // Long
                    if (Position > 0)
                    {
                        // A long position (positive) is closed by selling and a short one by
                        // buying. A null event argument is passed because neither handler reads
                        // it.
                        ButtonSell_Click(this.ButtonSell, null);   
                    }
                    else
                    {
                        ButtonBuy_Click(this.ButtonBuy, null);
                    }

                    //get comb
                    foreach (ComboBoxItem comboItem in ComboOrderType.Items)
                    {
                        // Items are matched by Tag, not by position, so reordering the XAML items
                        // does not change what gets selected. Tag "2" is the item
                        // ComboOrderType_SelectionChanged handles as a limit price.
                        if (comboItem.Tag.ToString() == "2")
                        {
                            ComboOrderType.SelectedIndex = ComboOrderType.Items.IndexOf(comboItem);
                            break;
                        }
                    }

                    // A long position closed by a sell is priced at the bid, and a short one
                    // closed by a buy at the ask. This is written after the order type is
                    // selected, but that selection's own deferred prefill runs later and may
                    // replace it.
                    if (this.dataList.Count > 0)
                    {
                        if (Position > 0)
                        {
                            Text_Price.Text = dataList[0].Bid;
                        }
                        else
                        {
                            Text_Price.Text = dataList[0].Ask;
                        }
                    }

                    // Time in force is matched by its text tag "ROD" in this combo.
                    foreach (ComboBoxItem comboItem in ComboTimeInForce.Items)
                    {
                        if (comboItem.Tag.ToString() == "ROD")
                        {
                            ComboTimeInForce.SelectedIndex = ComboTimeInForce.Items.IndexOf(comboItem);
                            break;
                        }
                    }

                    // Position-effect item found by its tag "4". If no item carries that tag, the
                    // selection is left unchanged.
                    foreach (ComboBoxItem comboItem in ComboPositionEffect.Items)
                    {
                        if (comboItem.Tag.ToString() == "4")
                        {
                            ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(comboItem);
                            break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                }
            });         
        }

        /// <summary>
        /// Framework message entry point. It dispatches on the group string: a symbol change from
        /// another view, an account switch, a position refresh, or this instance's private focus
        /// request.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            String MsgGroup = Group as String;
            if (MsgGroup == "I4_ChangeSymbol")
            {
                TCoreAPI.DataObject dataObject = MsgData as TCoreAPI.DataObject;
                // Messages carrying anything other than a TCoreAPI.DataObject are ignored. Nothing
                // happens until an account is selected.
                if (dataObject == null)
                {
                    return;
                }

                if (AccountManager.selectedAccount == null)
                {
                    return;
                }
                // Null or empty side and quantity default to 1, so a bare symbol message opens a
                // one-lot buy.
                int side = (dataObject.Side != null && dataObject.Side != "") ? Convert.ToInt16(dataObject.Side) : 1;
                int qty = (dataObject.Qty != null && dataObject.Qty != "") ? Convert.ToInt16(dataObject.Qty) : 1;

                // Type 2 keeps the side, order type and time in force editable. The message's
                // price is passed through to the price box.
                SetData(2,dataObject.Symbol, dataObject.SecurityName, qty, side, dataObject.Price);
            }
            else if (MsgGroup == "KeyTrader_ChangeAccount")
            {
                try
                {
                    // Only account fields are copied. The position shown is not recomputed here
                    // and waits for the next position refresh message.
                    if (AccountManager.selectedAccount != null)
                    {
                        orderData.Account = AccountManager.strSelectedAccount;
                        orderData.AccountName = AccountManager.selectedAccount.AccountName;
                        orderData.BrokerID = AccountManager.selectedAccount.BrokerID;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                }
            }
            else if (MsgGroup == "KeyTrader_Position_RefreshData")
            {
                // Re-reads the position for the current account and symbol pair from
                // AccountManager.
                this.UpdatePosition();
            }
            else if (MsgGroup == ucFocusGroup)
            {
                // Focus request for this instance only, because the group name contains this
                // object's hash code.
                TextBox textBox = Common.FindVisualChild<TextBox>(Text_Contract);
                if (textBox != null)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                }
            }
        }
        #region Quote API event

        /// <summary>
        /// Subscribes quotes on a new thread so the caller does not wait for the quote API. Empty
        /// symbols and a missing connection are ignored.
        /// </summary>
        private void DoSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
            {
                return;
            }
            Thread doSubSymbolThread = new Thread((ThreadStart)delegate()
            {
                try
                {
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                }
            });
            doSubSymbolThread.Start();
        }

        /// <summary>
        /// Mirror of DoSubSymbol that ends the subscription on a new thread. SetData uses it for
        /// the previous symbol, so the unsubscribe may finish after the new subscribe has been
        /// sent.
        /// </summary>
        private void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
            {
                return;
            }
            Thread doSubSymbolThread = new Thread((ThreadStart)delegate()
            {
                try
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                }
            });
            doSubSymbolThread.Start();
        }
       
        /// <summary>
        /// Copies a quote into the grid row. Only data type 1 with security type 2 is handled, and
        /// all other callbacks are dropped.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {

            try
            {
                if (DataType == 1)
                {
                    if (SecurityType == 2)
                    {
                        TCQuoteWrapperAPILib.QuoteDataFuture quote = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;

                        // 取消非此單商品的行情訂閱
                        if (quote.Symbol != orderData.Symbol)
                        {
                            // A quote for any symbol other than the box's current one ends that
                            // symbol's subscription and is not displayed. This also removes a
                            // previous symbol whose asynchronous unsubscribe from SetData has not
                            // yet run.
                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, quote.Symbol);
                            return;
                        }


                        // Int64.MinValue marks a missing price and is shown as an empty string.
                        // Other values are converted to display text for the quote's symbol.
                        string Ask = (quote.Ask == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                        string Bid = (quote.Bid == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                        string TradingPrice = (quote.TradingPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.TradingPrice);
                        string ReferencePrice = (quote.ReferencePrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice);

                        string OpeningPrice = (quote.OpeningPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.OpeningPrice);
                        string HighPrice = (quote.HighPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.HighPrice);
                        string LowPrice = (quote.LowPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.LowPrice);
                        string UpperLimitPrice = (quote.UpperLimitPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                        string LowerLimitPrice = (quote.LowerLimitPrice == Int64.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);

                        string TradeQtyStr = quote.TradeQuantity.ToString();
                        // Bid, ask and last-trade colors are worked out from the raw integer
                        // prices against the reference and limit prices, before any display
                        // conversion.
                        int ColorBid = Common.getColorType(1, quote.Bid, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        int ColorAsk = Common.getColorType(1, quote.Ask, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                        int ColorTradingPrice = Common.getColorType(1, quote.TradingPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);

                        // Recreates the row if the list was emptied, so the [0] index below and
                        // elsewhere stays valid.
                        if (dataList.Count == 0)
                        {
                            dataList.Add(new MiniQuoteData());
                        }
                        MiniQuoteData miniQuoteData = dataList[0];
                        miniQuoteData.Ask = Ask;
                        miniQuoteData.Bid = Bid;
                        miniQuoteData.Ask = Ask;
                        miniQuoteData.BidVolume = quote.BidVolume;
                        miniQuoteData.AskVolume = quote.AskVolume;
                        miniQuoteData.TradingPrice = TradingPrice;
                        miniQuoteData.ReferencePrice = ReferencePrice;
                        miniQuoteData.OpeningPrice = OpeningPrice;
                        miniQuoteData.HighPrice = HighPrice;
                        miniQuoteData.LowPrice = LowPrice;
                        miniQuoteData.UpperLimitPrice = UpperLimitPrice;
                        miniQuoteData.LowerLimitPrice = LowerLimitPrice;
                        
                        miniQuoteData.ColorBid = ColorBid;
                        miniQuoteData.ColorAsk = ColorAsk;
                        miniQuoteData.ColorTrade = ColorTradingPrice;
                        miniQuoteData.ColorUpper = 3; //limit up
                        miniQuoteData.ColorLower = 4; //limit down
                        miniQuoteData.BidVolume = quote.BidVolume;
                        miniQuoteData.AskVolume = quote.AskVolume;

                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
         
        }
        #endregion
        #region Common methods
        /// <summary>
        /// Looks up the position entry under the account string joined directly to the symbol.
        /// Found: it sets the buy and sell totals and a signed net position. Not found: it clears
        /// TQty, YQty and the position text and uses the zero color. Errors are logged.
        /// </summary>
        private void UpdatePosition()
        {
            try
            {
                // The key has no separator, so it must be built exactly the same way as the keys
                // AccountManager stores.
                if (AccountManager.dict_positionData.ContainsKey(orderData.Account + orderData.Symbol))
                {
                    PositionData posiData = AccountManager.dict_positionData[orderData.Account + orderData.Symbol];
                    orderData.SumBuyQty = posiData.SumBuyQty;
                    orderData.SumSellQty = posiData.SumSellQty;
                    int position = posiData.SumBuyQty - posiData.SumSellQty;
                    // The format gives "+7" for 7, "-2" for -2 and "0" for 0.
                    // LoadClosePositionSetting later parses this text back to a number.
                    orderData.Position = position.ToString("+#;-#;0");
                    orderData.Color_Position = Common.getColorType(1, position, 0, 0, 0);

                }
                else
                {
                    orderData.TQty = 0;
                    orderData.YQty = 0;
                    orderData.Position = "";
                    orderData.Color_Position = Common.getColorType(1, 0, 0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Set default order data binding with UI
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <param name="symbolName">Symbol Name</param>
        /// <param name="qty">Qty</param>
        /// <param name="side">Side : 1,2</param>
        public void SetData(int type,string symbol, string symbolName, int qty, int side, string price = "")
        {
            try
            {
                // The type is stored first, but the UI locking it selects is applied later in the
                // deferred block below.
                this.OrderBoxType = type; 

                #region set Price interval
                // Instrument info supplies the tick size, the allowed time-in-force codes and the
                // order-type matrix used from here on.
                Util.InstrumentInfo insInfo = Util.GetInstrumentInfo(symbol);
                string tickSize = insInfo.TickSize;
                if (decimal.TryParse(tickSize, out m_priceInterval))
                {
                    decimal.TryParse(tickSize, out m_priceInterval);
                }
                else
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_WARN, this, new string[] { "TickSize error!! symbol=" + symbol });
                }
                #endregion

                // A zero or negative quantity is raised to one lot.
                if (qty <= 0) { qty = 1; }

                // A new OrderBoxData needs a fresh DataContext. The existing one is updated in
                // place, after first dropping the quote subscription of the symbol it held.
                if (orderData == null)
                {
                    orderData = new OrderBoxData("", "", "", symbol, symbolName, side, qty);
                    this.DataContext = orderData;
                }
                else
                {
                    //unsub quote                                    
                    if(orderData.Symbol!=null && orderData.Symbol!="")
                        DoUnSubSymbol(orderData.Symbol);

                    // Symbol is replaced before any new quote arrives, so QuoteAPI_OnQuoteData
                    // from then on treats quotes for the old symbol as stale.
                    orderData.Symbol = symbol;
                    orderData.Contract = symbolName;
                    orderData.Side = side;
                    orderData.Qty = qty;
                }

                #region Account Info
                // Account fields are refreshed on every symbol change when an account is selected.
                // Otherwise they keep their earlier values.
                if (AccountManager.selectedAccount != null)
                {
                    orderData.Account = AccountManager.strSelectedAccount;
                    orderData.AccountName = AccountManager.selectedAccount.AccountName;
                    orderData.BrokerID = AccountManager.selectedAccount.BrokerID;
                }
                #endregion

                #region Order Condition
                // Each time-in-force option is shown only if its code appears in the instrument's
                // list. The order-type handler narrows these flags further.
                this.TimeInForceList = insInfo.TradableTimeInForce;
               
                if (this.TimeInForceList.Contains("ROD"))
                {
                    orderData.RODVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                }

                if (this.TimeInForceList.Contains("IOC"))
                {
                    orderData.IOCVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                }
                if (this.TimeInForceList.Contains("FOK"))
                {
                    orderData.FOKVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                }

                // Matrix for the new instrument, used by ComboOrderType_SelectionChanged when
                // market or limit is picked.
                OrderTypeMatrix = Util.GetInstrumentInfo(symbol).OrderTypeMatrix;

                // Every symbol change returns to the compact layout: the advanced entry shows
                // again and the stop entries hide.
                orderData.AdvanceItemVisibility = System.Windows.Visibility.Visible;
                orderData.StopFlagVisibility = System.Windows.Visibility.Collapsed;
                orderData.StopLimitFlagVisibility = System.Windows.Visibility.Collapsed;

                //update Position data
                this.UpdatePosition();

                

                #endregion
                // UI fields are reset at ContextIdle, after the current input and the binding
                // updates from the orderData changes above.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                {
                    try
                    {
                        // Falls back to the raw symbol when no display name was given, so the
                        // contract box never goes blank.
                        if (symbolName == "" || symbolName == null)
                        {
                            Text_Contract.Text = symbol;
                        }
                        else
                        {
                            Text_Contract.Text = symbolName;
                        }
                        Text_Price.Text = price;
                        Text_StopPrice.Text = "";
                        // Type 1 flips the incoming side: a side of 2 checks Buy and a side of 1
                        // checks Sell. Side is then read back from the buttons, so 2 becomes 1 and
                        // 1 becomes 2. Buttons and combos are then locked with fixed selections.
                        if (type == 1)
                        {
                            if (orderData.Side == 2)
                            {
                                ButtonBuy.IsChecked = true;
                                ButtonSell.IsChecked = false;
                            }
                            else if (orderData.Side == 1)
                            {
                                ButtonBuy.IsChecked = false;
                                ButtonSell.IsChecked = true;
                            }
                            // Side is taken from whichever button ended up checked. If the side
                            // was neither 1 nor 2, the buttons keep their previous state and
                            // decide it.
                            if (ButtonBuy.IsChecked == true)
                            {
                                orderData.Side = 1;
                            }
                            else if (ButtonSell.IsChecked == true)
                            {
                                orderData.Side = 2;
                            }
                            // In type 1 the side cannot be changed. The position-effect combo is
                            // made non-editable, and the order-type and time-in-force combos are
                            // disabled.
                            ButtonBuy.IsEnabled = false;
                            ButtonSell.IsEnabled = false;
                            
                            this.Text_Qty.Value = orderData.Qty;
                            ComboPositionEffect.SelectedIndex = 0;
                            ComboPositionEffect.IsEditable = false;
                            ComboOrderType.SelectedIndex = 0;
                            ComboOrderType.IsEnabled = false;
                            ComboTimeInForce.SelectedIndex = 1;
                            ComboTimeInForce.IsEnabled = false;
                        }
                        else
                        { 
                            // Editable mode: the buttons follow the side directly (1 Buy, 2 Sell),
                            // and quantity is written to both the data and the spinner.
                            if (side == 1) 
                            { 
                                ButtonBuy.IsChecked = true; 
                                ButtonSell.IsChecked = false; 
                            }
                            else if (side == 2) 
                            { 
                                ButtonBuy.IsChecked = false; 
                                ButtonSell.IsChecked = true; 
                            }
                            orderData.Side = side;
                            orderData.Qty = qty;

                            this.Text_Qty.Value = qty;
                            // Setting SelectedIndex raises ComboOrderType_SelectionChanged when
                            // the index actually changes. Its own deferred prefill then runs after
                            // this block and can replace the price just written.
                            ComboOrderType.SelectedIndex = 1;
                            ComboTimeInForce.SelectedIndex = 0;

                        }                        
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                    }
                });
             
                // The new symbol is subscribed on the calling thread right away. If QuoteAPI is
                // still null, UserControl_Loaded subscribes it once the connection exists.
                if (QuoteAPI != null)
                {
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);             
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }           
        }

        /// <summary>
        /// The submit button only forwards to PlaceOrder.
        /// </summary>
        void ButtonSubmit_Click(object sender, RoutedEventArgs e)
        {
            PlaceOrder();
        }

        
        /// <summary>
        /// Reads the combo selections, then places the order only when the quantity is positive and
        /// the symbol starts with "TC.F." or "TC.O.". Other symbols produce no order and no
        /// message. Any failure, such as a combo with nothing selected, is logged.
        /// </summary>
        private void PlaceOrder()
        {

            if (AccountManager.selectedAccount == null)
            {
                return;
            }
            try
            {
                // Position effect and order type are the integer Tags of the selected items. A
                // non-numeric tag throws and is logged, and no order is sent.
                int positionEffect = int.Parse((ComboPositionEffect.SelectedItem as ComboBoxItem).Tag.ToString());    
                int orderType = int.Parse((ComboOrderType.SelectedItem as ComboBoxItem).Tag.ToString());
                // Time in force comes from the item's position, not its tag, so the combo's items
                // must stay in the numeric order PlaceFutureOptionOrder expects.
                int timeInForce = ComboTimeInForce.SelectedIndex + 1;
                int qty = this.Text_Qty.Value==null?0:(int)this.Text_Qty.Value;
                // The quantity checked and sent is orderData.Qty, which Text_Qty_ValueChanged
                // keeps in step with the spinner.
                if (orderData.Qty > 0)
                {
                    if (orderData.Symbol.StartsWith("TC.F.") || orderData.Symbol.StartsWith("TC.O."))
                    {
                        this.PlaceFutureOptionOrder(positionEffect, orderType, timeInForce);
                        // Runs whatever the trade call returned: a pop-up box hides its parent
                        // window, and an embedded box puts focus back in the quantity field for
                        // the next order.
                        if (bPopupOrderBox)
                        {
                            Window popupParentWindow = this.Parent as Window;
                            if(popupParentWindow!=null)
                                popupParentWindow.Hide();                            
                        }
                        else
                        {
                            TextBox textBox = Common.FindVisualChild<TextBox>(Text_Qty);
                            if (textBox != null)
                            {
                                textBox.Focus();
                            }                            
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }

        /// <summary>
        /// Format "N" gives 32 hex digits with no hyphens.
        /// </summary>
        private string GetGUID()
        {
            return System.Guid.NewGuid().ToString("N");
        }

        // PositionEffect : O=0,C=2,C=4,C=6,1=A,2=A,3=A
        // OrderType : Market=1,Limit=2,Stop=3,StopLimit=4
        // TimeInForce : 1=ROD,2=IOC.3=FOK
        private void PlaceFutureOptionOrder(int PositionEffect, int OrderType, int TimeInForce)
        {
            // Builds a futures or options order from orderData and the text boxes and submits it
            // through AccountManager.TradeAPI. If there is no trade API, it broadcasts the order
            // object as a message instead. Errors are logged.
            if (AccountManager.selectedAccount == null)
            {
                return;
            }
            try
            { 
                string account = AccountManager.strSelectedAccount;
                string contract = orderData.Contract;
                string brokerID = AccountManager.selectedAccount.BrokerID;

                // An empty account or broker ID stops here without any message.
                if(account == "" || brokerID == "")
                {
                    return;
                }
                // Symbol, quantity and side come from orderData. Account and broker are read again
                // from AccountManager at send time, not from orderData.
                NOPFutOpt nOPFutOpt = new NOPFutOpt();
                nOPFutOpt.Symbol = orderData.Symbol;
                nOPFutOpt.BrokerID = brokerID;
                nOPFutOpt.Account = account;
                nOPFutOpt.OrderQty = orderData.Qty;
                nOPFutOpt.Strategy = "KeyTrader  PlaceOrder";
                nOPFutOpt.UserKey1 = TCoreAPI.Member.MemberID;
                nOPFutOpt.UserKey3 = "OrderBox";

                nOPFutOpt.TimeInForce = TimeInForce;
                nOPFutOpt.PositionEffect = PositionEffect;
                nOPFutOpt.OrderType = OrderType;

                // Prices are converted from the box text to the instrument's integer trade form.
                // Market sends "0". Stop sends the stop price with price "0". Stop-limit sends
                // both. Limit sends only the price. Any other order type leaves the price fields
                // untouched.
                switch (OrderType)
                {
                    case 1://Market
                        nOPFutOpt.Price = "0";
                        break;
                    case 2://Limit
                        long p = Util.ConvertToTrade(orderData.Symbol, Text_Price.Text);
                        nOPFutOpt.Price = p.ToString();
                        break;
                    case 3:
                        long sp = Util.ConvertToTrade(orderData.Symbol, Text_StopPrice.Text);
                        nOPFutOpt.StopPrice = sp.ToString();
                        // For a stop order the price box shows the "By Market" text, so it is not
                        // parsed here.
                        nOPFutOpt.Price = 0.ToString();
                        break;
                    case 4:
                        long sp2 = Util.ConvertToTrade(orderData.Symbol, Text_StopPrice.Text);
                        nOPFutOpt.StopPrice = sp2.ToString();
                        long p2 = Util.ConvertToTrade(orderData.Symbol, Text_Price.Text);
                        nOPFutOpt.Price = p2.ToString();
                        break;
                }


                // Example: a sell of 3 gives "Sell Qty=3". A side other than 1 or 2 gives just "
                // Qty=3".
                string msg = "";
                nOPFutOpt.Side = orderData.Side;
                if (orderData.Side == 1)
                {
                    msg = "Buy";
                }
                else if (orderData.Side == 2)
                {
                    msg = "Sell";
                }
                msg += " Qty=" + orderData.Qty;
                JObject jOrderLog = new JObject();
                jOrderLog["MSG"] = msg;

                string sGroupCode = "";
                List<String> conds = new List<string>();
                // Grouping depends on conds: a non-empty list gets a new GUID group code and is
                // recorded under "COND". One condition then marks the order OTO (group type 3) and
                // two mark it OTOCO (group type 4).
                if (conds.Count > 0)
                {
                    if (sGroupCode == "")
                    {
                        sGroupCode = GetGUID();
                    }
                    jOrderLog["COND"] = string.Join(",", conds.ToArray()); ;
                }
                // With a trade API the order goes out directly. Without one it is handed to the
                // message group in the else branch.
                if (AccountManager.TradeAPI != null)
                {                                    
                    if (sGroupCode != "")
                    {                    
                        if (conds.Count == 1)//OTO
                        {
                            nOPFutOpt.GroupID = "OTOID=" + sGroupCode;
                            nOPFutOpt.GroupType = 3;

                        }
                        else if (conds.Count == 2)//OTOCO
                        {
                            nOPFutOpt.GroupID = "OTOCOID=" + sGroupCode;
                            nOPFutOpt.GroupType = 4;
                        }
                    } 
                    nOPFutOpt.Synthetic = 0;
                    int OrderVersion=9;
                    // NewOrder2 is called with version 9. A return of 0 shows the localized
                    // message KeyTrader.OrderBox.m04. The warning log below is written whatever
                    // the return value.
                    if (AccountManager.TradeAPI.NewOrder2(OrderVersion, nOPFutOpt) == 0)
                    {
                        MessageBoxEx.Show("", Func.GetResource("KeyTrader.OrderBox.m04", null).ToString(), MessageBoxButton.OK);

                    }

                    // Every field is read with ToString. If any of them is null this line throws
                    // after the order has been sent, and the outer catch logs that exception
                    // instead.
                    string sLog = "[New Order] ●[Symbol]" + nOPFutOpt.Symbol.ToString() + " ●[BrokerID]" + nOPFutOpt.BrokerID.ToString() + " ●[Account]" + nOPFutOpt.Account.ToString() + " ●[OrderQty]" + nOPFutOpt.OrderQty.ToString() + " ●[UserKey1]" + nOPFutOpt.UserKey1.ToString() + " ●[UserKey2]" + nOPFutOpt.UserKey2.ToString() + " ●[UserKey3]" + nOPFutOpt.UserKey3.ToString() + " ●[Side]" + nOPFutOpt.Side.ToString() + " ●[OrderType]" + nOPFutOpt.OrderType.ToString() + " ●[PositionEffect]" + nOPFutOpt.PositionEffect.ToString() + " ●[TimeInForce]" + nOPFutOpt.TimeInForce.ToString() + " ●[Price]" + nOPFutOpt.Price.ToString() + " ●[StopPrice]" + nOPFutOpt.StopPrice.ToString() + " ●[TouchPrice]" + nOPFutOpt.TouchPrice.ToString() + " ●[TouchField]" + nOPFutOpt.TouchField.ToString() + " ●[TouchCondition]" + nOPFutOpt.TouchCondition.ToString() + " ●[GroupType]" + nOPFutOpt.GroupType.ToString() + " ●[GroupID]" + nOPFutOpt.GroupID.ToString() + " ●[ExtCommands]" + nOPFutOpt.ExtCommands.ToString();
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_WARN, this, new string[] { sLog });
                }
                else
                {
                    // The same order object is published to the
                    // "Order.UserControl4.CloseFutureOptionPosition" group, and this box does
                    // nothing more with it.
                    Func.SendMessage(this, I4Framework.Define.MessageType.DataMessage, nOPFutOpt, "Order.UserControl4.CloseFutureOptionPosition");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }
       
       
        #endregion
        #region UI event        
        /// <summary>
        /// Keeps Buy and Sell mutually exclusive with one always checked. Clicking an already
        /// checked Buy toggles it off, Sell is unchecked, so Buy is checked again. Side is set to 1
        /// in every case.
        /// </summary>
        void ButtonBuy_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonSell.IsChecked == false)
            {
                ButtonBuy.IsChecked = true;
            }
            orderData.Side = 1;
            ButtonSell.IsChecked = false;
        }

        /// <summary>
        /// Same rule for Sell: a click on a checked Sell is undone, the Buy button is unchecked,
        /// and Side becomes 2.
        /// </summary>
        void ButtonSell_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonBuy.IsChecked == false)
            {
                ButtonSell.IsChecked = true;
            }
            orderData.Side = 2;
            ButtonBuy.IsChecked = false;
        }

        /// <summary>
        /// Left and Right arrows without modifiers pick Buy and Sell. IsChecked is set before
        /// calling the click method because no real toggle happened, and the key is handled so
        /// focus does not move.
        /// </summary>
        private void ButtonSell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    switch (e.Key)
                    {
                        case Key.Left:
                            ButtonBuy.IsChecked = true;
                            ButtonBuy_Click(this, e);
                            e.Handled = true;
                            break;
                        case Key.Right:
                            ButtonSell.IsChecked = true;
                            ButtonSell_Click(this, e);
                            e.Handled = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }

        }

        /// <summary>
        /// Same arrow mapping as on the Sell button, without the modifier check. Enter is also
        /// swallowed on key-down, while OrderBox_KeyUp still sees the key-up and moves focus on.
        /// </summary>
        private void ButtonBuy_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                switch (e.Key)
                {
                    case Key.Left:
                        ButtonBuy.IsChecked = true;
                        ButtonBuy_Click(this, e);
                        e.Handled = true;
                        break;
                    case Key.Right:
                        ButtonSell.IsChecked = true;
                        ButtonSell_Click(this, e);
                        e.Handled = true;
                        break;
                    case Key.Return:
                        e.Handled = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }

        }

        #region Qty event

        #endregion

        #region Price Text event
        /// <summary>
        /// One tick up or down per spin on the limit price.
        /// </summary>
        private void ButtonSpinner_Price_Spin(object sender, SpinEventArgs e)
        {
            int iTick = 0;
            if (e.Direction == SpinDirection.Increase)
            {
                iTick = 1;
            }
            else
            {
                iTick = -1;
            }
            CalcTickPrice(Text_Price, iTick);
        }

        /// <summary>
        /// Each wheel notch moves the limit price one tick in the direction of the wheel, and a
        /// zero delta does nothing.
        /// </summary>
        private void ButtonSpinner_Price_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                this.CalcTickPrice(this.Text_Price, 1);
            }
            else if (e.Delta < 0)
            {
                this.CalcTickPrice(this.Text_Price, -1);
            }
        }

        /// <summary>
        /// Stop-price spinner, same one-tick step as the limit price.
        /// </summary>
        private void ButtonSpinner_StopPrice_Spin(object sender, SpinEventArgs e)
        {
            int iTick = 0;
            if (e.Direction == SpinDirection.Increase)
            {
                iTick = 1;
            }
            else
            {
                iTick = -1;
            }
            CalcTickPrice(Text_StopPrice, iTick);
        }        

        /// <summary>
        /// Wheel steps for the stop price, one tick per notch.
        /// </summary>
        private void ButtonSpinner_StopPrice_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                this.CalcTickPrice(this.Text_StopPrice, 1);
            }
            else if (e.Delta < 0)
            {
                this.CalcTickPrice(this.Text_StopPrice, -1);
            }
        }

        /// <summary>
        /// Moves a price box by a whole number of ticks. The text is converted to the instrument's
        /// integer form, the scaled tick is added diff times, and the result is converted back for
        /// display. A zero or negative tick size leaves the text unchanged, and unparseable text is
        /// logged.
        /// </summary>
        private void CalcTickPrice(TextBox textBox, int diff)
        {
            if (m_priceInterval == 0)
                return;
            if (m_priceInterval > 0)
            {
                try
                {
                    long lTickPrice = TCoreAPI.Util.ConvertToTrade(orderData.Symbol, textBox.Text);
                    // Example: a tick size of 0.25 becomes 2,500,000,000, so diff = -1 subtracts
                    // that amount from the integer price before it is converted back.
                    long lPriceInterval = (long)(m_priceInterval * 10000000000);
                    lTickPrice += (diff * lPriceInterval);
                    textBox.Text = TCoreAPI.Util.ConvertToDisplay(orderData.Symbol, lTickPrice);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                }
            }
        }
        #endregion

        #region Contract
        /// <summary>
        /// Choosing a lookup row loads that contract as an editable one-lot buy through SetData.
        /// Closing the drop-down with no selection, or on a row with an empty ID, changes nothing.
        /// </summary>
        void Text_Contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            if (this.Text_Contract.SelectedItem == null)
            {
                return;
            }
                        
            SymbolLookupData symbolLookupData = this.Text_Contract.SelectedItem as SymbolLookupData;
            string symbol = symbolLookupData.ID;
            string symbolName = symbolLookupData.Name;
            if (symbolLookupData.ID != null && symbolLookupData.ID != "")
            {
                SetData(2,symbolLookupData.ID, symbolLookupData.Name, 1, 1);
                
            }
        }

        /// <summary>
        /// Each time the lookup control asks for suggestions, the current contract text is used for
        /// the search.
        /// </summary>
        void Text_Contract_Populating(object sender, PopulatingEventArgs e)
        {

            DoSymbolLookup(this.Text_Contract.Text);
        }

        /// <summary>
        /// Runs the symbol search on the quote API. It fills symbolList with up to listResultCount
        /// ID and name pairs, or clears it when the text is empty, nothing is found, or the first
        /// result contains "(null)" in any case.
        /// </summary>
        private void DoSymbolLookup(string symbol)
        {
            try
            {
                List<string> strList = null;
                if (symbol != "")
                {
                    strList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, 0, symbol);
                }
                // Both outcomes update the bound list at ContextIdle, so the list changes after
                // the populating event returns.
                if (strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                    {
                        this.symbolList.Clear();
                    });
                }
                else
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                    {
                        try
                        {
                            this.symbolList.Clear();
                            // Stops at whichever is smaller, the result count or the configured
                            // limit. Example: 35 results with a limit of 20 shows the first 20.
                            for (int i = 0; i < strList.Count && i < listResultCount; i++)
                            {
                                // Each result is "ID,Name". Text after a second comma is dropped,
                                // and entries without a comma are skipped.
                                string[] strItem = strList[i].Split(',');
                                if (strItem.Length > 1)
                                {
                                    SymbolLookupData symbolLookupData = new SymbolLookupData(strItem[0], strItem[1]);
                                    this.symbolList.Add(symbolLookupData);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }
        #endregion

        #region KeyDown
        /// <summary>
        /// Keeps orderData.Qty equal to the spinner value, with an empty spinner counted as 0.
        /// PlaceOrder refuses to place an order while it is 0.
        /// </summary>
        private void Text_Qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            orderData.Qty = this.Text_Qty.Value == null ? 0 : (int)this.Text_Qty.Value;
            
        }

        /// <summary>
        /// Up and Down arrows without modifiers step the limit price by one tick. The key is not
        /// marked handled.
        /// </summary>
        private void Text_Price_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case Key.Up:
                        CalcTickPrice(this.Text_Price, 1);
                        break;
                    case Key.Down:
                        CalcTickPrice(this.Text_Price, -1);
                        break;
                }
            }
        }

        /// <summary>
        /// Arrow-key tick stepping for the stop price, like the limit price.
        /// </summary>
        private void Text_StopPrice_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case Key.Up:
                        CalcTickPrice(this.Text_StopPrice, 1);
                        break;
                    case Key.Down:
                        CalcTickPrice(this.Text_StopPrice, -1);
                        break;
                }
            }
        }

        /// <summary>
        /// Enter on a closed combo is swallowed on key-down, so the combo does not act on it, while
        /// OrderBox_KeyUp still moves focus to the next field. With the drop-down open, Enter
        /// passes through to confirm the item.
        /// </summary>
        private void ComboTimeInForce_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!ComboTimeInForce.IsDropDownOpen)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same Enter handling for the order-type combo.
        /// </summary>
        private void ComboOrderType_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!ComboOrderType.IsDropDownOpen)
                {
                    e.Handled = true;
                }
            }
        }

        

        /// <summary>
        /// Same Enter handling for the position-effect combo.
        /// </summary>
        private void ComboPositionEffect_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!ComboPositionEffect.IsDropDownOpen)
                {
                    e.Handled = true;
                }
            }
        }
        #endregion

        private void ComboPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem item = (ComboPositionEffect.SelectedItem as ComboBoxItem);                               
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }

        /// <summary>
        /// Adjusts the price fields, the stop fields and the allowed time-in-force options to the
        /// chosen order type, reading the item Tag: "-1" advanced, "1" market, "2" limit, "3" stop,
        /// "4" stop-limit. Price prefills come from the quote row and are applied at ContextIdle.
        /// </summary>
        private void ComboOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without order data there is nothing to bind the visibility changes to, so the
            // handler does nothing.
            if (orderData == null)
            {
                return;
            }

            try
            {
                ComboBoxItem item = (ComboOrderType.SelectedItem as ComboBoxItem);
                int nSelectedIndex = ComboOrderType.SelectedIndex;

                OrderType = item.Tag.ToString();
                switch (item.Tag.ToString())
                {
                    // The advanced entry is a trigger, not an order type: it hides itself and
                    // shows the stop and stop-limit items.
                    case "-1":  // Advance Setting
                        {
                            orderData.AdvanceItemVisibility = System.Windows.Visibility.Collapsed;
                            orderData.StopFlagVisibility = System.Windows.Visibility.Visible;
                            orderData.StopLimitFlagVisibility = System.Windows.Visibility.Visible;
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                            {
                                try
                                {
                                    // Selects the item just above the advanced entry and reopens
                                    // the list, so the user picks from the expanded choices. For
                                    // example, advanced at index 2 moves the selection to index 1,
                                    // and that selection change runs this handler again for the
                                    // new item.
                                    ComboOrderType.SelectedIndex = nSelectedIndex - 1;
                                    ComboOrderType.IsDropDownOpen = true;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                                }
                            });
                            break;
                        }
                    case "1":   // Market price
                        // Market selects the second time-in-force item. The matrix lookup below
                        // throws while OrderTypeMatrix is still null before SetData, and the catch
                        // then skips the UI changes that follow.
                        ComboTimeInForce.SelectedIndex = 1;

                        // An option is shown only if both the market entry in the matrix and the
                        // instrument's list contain its code. Without a "MARKET" entry the earlier
                        // flags stay as they are.
                        if (OrderTypeMatrix.ContainsKey("MARKET"))
                        {
                            string mkTimeInForce = OrderTypeMatrix["MARKET"];
                            if (mkTimeInForce.Contains("ROD")&& TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }

                            if (mkTimeInForce.Contains("IOC") && this.TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (mkTimeInForce.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                        // The price box shows the localized market label and is disabled, and the
                        // stop price is cleared and greyed out. PlaceFutureOptionOrder sends "0"
                        // for market orders, so this text is never parsed.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                        {
                            try
                            {
                                Text_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = false;
                                GridStopPrice.Background = System.Windows.Media.Brushes.DarkGray;
                                Text_Price.Text = Func.GetResource("KeyTrader.OrderBox.c07", null).ToString(); //"By Market";
                                Text_Price.IsEnabled = false;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                            }
                        });

                        break;
                    case "2":   // Limit price
                        // Limit re-enables the price box, selects the first time-in-force item,
                        // and filters the options through the "LIMIT" matrix entry the same way as
                        // for market.
                        Text_Price.IsEnabled = true;
                        ComboTimeInForce.SelectedIndex = 0;

                        if (OrderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            string mkTimeInForce = OrderTypeMatrix["LIMIT"];
                            if (mkTimeInForce.Contains("ROD") && TimeInForceList.Contains("ROD"))
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                            }

                            if (mkTimeInForce.Contains("IOC") && TimeInForceList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                            }
                            if (mkTimeInForce.Contains("FOK") && TimeInForceList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                            }
                        }/* End. OrderTypeMatrix.ContainsKey("LIMIT") */

                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                        {
                            try
                            {
                                Text_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = false;
                                GridStopPrice.Background = System.Windows.Media.Brushes.DarkGray;
                                Text_Price.IsEnabled = true;

                                // A checked Buy takes the bid and a checked Sell takes the ask,
                                // both from the quote row. If the quote is still empty the price
                                // box is cleared.
                                if ((bool)ButtonBuy.IsChecked)
                                {   // sender = ask
                                    Text_Price.Text = dataList[0].Bid;
                                }
                                else if ((bool)ButtonSell.IsChecked)
                                {   // sender = bid
                                    Text_Price.Text = dataList[0].Ask;
                                }

                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                            }
                        });

                        break;
                    case "3":   // Stop        
                        // Stop shows both price grids and enables the stop price. The limit price
                        // shows the market label because a stop order is sent with price "0".
                        ComboTimeInForce.SelectedIndex = 0;
                        GridPrice.Visibility = System.Windows.Visibility.Visible;
                        GridStopPrice.Visibility = System.Windows.Visibility.Visible;
                        
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                        {
                            try
                            {
                                Text_StopPrice.Text = "";
                                GridStopPrice.IsEnabled = true;
                                GridStopPrice.Background = System.Windows.Media.Brushes.Transparent;
                                Text_Price.Text = Func.GetResource("KeyTrader.OrderBox.c07", null).ToString();//"By Market";
                                Text_Price.IsEnabled = false;

                                // sender = ask(買) 停損價

                                if ((bool)ButtonBuy.IsChecked)
                                {
                                    // Buy stops start at the ask and sell stops at the bid. No
                                    // time-in-force filtering is applied for this type.
                                    Text_StopPrice.Text = dataList[0].Ask;
                                }
                                else if ((bool)ButtonSell.IsChecked)
                                {
                                    Text_StopPrice.Text = dataList[0].Bid;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                            }
                        });

                        break;
                    case "4":   // Stop Limit
                        // Stop-limit enables both fields and sets them in one deferred block, so
                        // the time-in-force and grid changes here also land at ContextIdle.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                        {
                            try
                            {
                                GridStopPrice.IsEnabled = true;
                                GridStopPrice.Background = System.Windows.Media.Brushes.Transparent;
                                Text_Price.IsEnabled = true;

                                ComboTimeInForce.SelectedIndex = 0;

                                GridPrice.Visibility = System.Windows.Visibility.Visible;
                                GridStopPrice.Visibility = System.Windows.Visibility.Visible;

                                // Sell fills both stop and limit from the bid, and Buy fills both
                                // from the ask, as a starting point for the user to adjust.
                                if ((bool)ButtonSell.IsChecked)
                                {   // sender = bid(賣) 停損價
                                    Text_StopPrice.Text = dataList[0].Bid;
                                    Text_Price.Text = dataList[0].Bid;
                                    //停損價為多少LIST AskPrice, 當價格為此時會送出限價單
                                    // sender = bid 限價
                                }
                                else if ((bool)ButtonBuy.IsChecked)
                                {   // sender = ask(買) 停損價
                                    Text_StopPrice.Text = dataList[0].Ask;
                                    Text_Price.Text = dataList[0].Ask;
                                    //停損價為多少LIST BidPrice, 當價格為此時會送出限價單
                                    // sender = ask 限價
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
                            }
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }
        #endregion      

        /// <summary>
        /// Clicking a quote cell copies its text into the limit price box, so any price shown in
        /// the row can be picked with the mouse. Clicks outside a cell or row, and empty cells, do
        /// nothing.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGridCell dataGridCell = TreeHelper.TryFindFromPoint<DataGridCell>((UIElement)sender, e.GetPosition(myDataGrid));
                if (dataGridCell == null)
                    return;
                DataGridRow dataGridRow = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
                if (dataGridRow == null)
                    return;
                // The cell is expected to hold a TextBlock. Other content makes the text read
                // throw, and the error is logged without changing the price.
                TextBlock textBlock = dataGridCell.Content as TextBlock;
                string strPrice = textBlock.Text;
                if (strPrice != null && strPrice != "")
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate()
                    {
                        Text_Price.Text = strPrice;
                    });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { (ex.Message + Environment.NewLine + ex.StackTrace) });
            }
        }

    }//end. class
}
