/*
 * Shows the positions in AccountManager.positionDataList as a sorted grid filtered to the selected
 * account, and closes them by sending opposite-side orders through AccountManager.TradeAPI. The
 * grid's view is built once on Loaded. Framework messages then refilter it when the account
 * changes, refresh it when the data changes, or move focus into it. A close runs CancelPosition,
 * which picks one of three per-market methods by symbol prefix; each fills an order object,
 * reverses the side and submits it, for one confirmed row or for every visible row. Hotkeys from
 * the host's HotkeySection relabel controls and trigger actions on key-up, and the column layout
 * is saved as app properties and restored on first load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

using TCoreAPI;
using KeyTrader.Command;
using I4Framework;
using static I4Framework.Define;
using KeyTraderControls;

namespace KeyTrader.Trade
{
    /// <summary>
    /// Position.xaml 的互動邏輯
    /// </summary>
    public partial class Position: UserControl, IHotkeyHost
    {
        /// <summary>
        /// Sorted, filtered view over AccountManager.positionDataList; it stays null until the
        /// first Loaded, so handlers that use it either check for null or run only after that
        /// setup.
        /// </summary>
        private ListCollectionView view;
        /// <summary>
        /// Holds the Tag text of whichever radio button was last checked.
        /// </summary>
        private string listType = "";
        /// <summary>
        /// Display index of the column last right-clicked, whether on a cell or a header; -1 means
        /// none, so freezing with it gives a frozen count of 0.
        /// </summary>
        private int frozenColumnIndex = -1;

        /// <summary>
        /// Wires the focus, keyboard, button and grid handlers, registers for framework messages
        /// and binds the loading indicator; the grid's item source is attached later, in
        /// UserControl_Loaded.
        /// </summary>
        public Position()
        {
            InitializeComponent();
            // The radio button is checked before the Checked handlers are attached below, so
            // RadioBtn_Checked does not run for this initial state and listType stays empty.
            RadioBtn0.IsChecked = true;
            this.GotFocus += new RoutedEventHandler(Position_GotFocus);
            this.LostFocus += new RoutedEventHandler(Position_LostFocus);
            this.KeyUp += new KeyEventHandler(Position_KeyUp);
            this.PreviewKeyDown += new KeyEventHandler(Position_PreviewKeyDown);

            // The loading animation path is built from the application's site of origin plus the
            // configured dictionary path.
            image_loading.GifSource = "pack://siteoforigin:,,,/" + Prop.AppDictionariesRPath + "Images/loading.gif";

            RadioBtn0.Checked += RadioBtn_Checked;
            RadioBtn1.Checked += RadioBtn_Checked;
            Btn_AllCancel.Click += new RoutedEventHandler(Btn_AllCancel_Click);
            btn_reload.Click += new RoutedEventHandler(Btn_reload_Click);
            myDataGrid.PreviewKeyDown += new KeyEventHandler(myDataGrid_PreviewKeyDown);
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
            myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            myDataGrid.ContextMenuOpening += new ContextMenuEventHandler(myDataGrid_ContextMenuOpening);

            // The group names registered here are the ones OnFrameworkMessageEx switches on.
            Func.RegisterMessage(this, "KeyTrader_ChangeAccount", false);
            Func.RegisterMessage(this, "KeyTrader_Position_RefreshData", false);

            // The hash-code suffix gives each Position instance its own focus group, so a focus
            // message acts only on the instance it names.
            ucFocusGroup = "KeyTrader_Focus"+this.GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup, false);

            stackPanel_loading.DataContext = AccountManager.pSearch;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this empty default is replaced by
        /// the per-instance group name the constructor assigns.
        /// </summary>
        private string ucFocusGroup = "";

        /// <summary>
        /// Asks the trade API to query position data for the selected broker and account and logs
        /// the request; with no selected account, nothing is sent or logged.
        /// </summary>
        private void Btn_reload_Click(object sender, RoutedEventArgs e)
        {
            if (AccountManager.selectedAccount != null)
            {
                int result = AccountManager.TradeAPI.QueryAccountData((int)TCTradeWrapperAPILib.QueryAccountData.OdrPosition, //int cmd,
                AccountManager.selectedAccount.BrokerID, //string brk,
                AccountManager.selectedAccount.Account); //string acc

                Func.SystemLogger(LogStatus.Log, this, "[GetPositionData] account=" + AccountManager.selectedAccount.Account);
            }
        }

        #region 實作IHotkeyHost
        /// <summary>
        /// 熱鍵設定檔參數
        /// </summary>
        string m_strHostID = "Position";

        /// <summary>
        /// Hotkey section assigned through HostHotkeySection; while it is null, every hotkey method
        /// returns at once.
        /// </summary>
        HotkeySection m_HotkeySection = null;
        /// <summary>
        /// Host唯一識別碼
        /// </summary>
        public string HostID
        {
            get { return m_strHostID; }
        }
        /// <summary>
        /// Host使用的熱鍵清單及設定
        /// </summary>
        public HotkeySection HostHotkeySection
        {
            get { return m_HotkeySection; }
            // Assigning the section already held does nothing; a different section immediately
            // relabels the controls through HotkeyLoaded.
            set
            {
                if (value == m_HotkeySection)
                    return;

                m_HotkeySection = value;
                HotkeyLoaded();
            }
        }

        /// <summary>
        /// 熱鍵明細或描述有更動時，主控台會切換Host執行緒來叫用此方法載入新的資料
        /// </summary>
        public void HotkeyLoaded()
        {
            if (m_HotkeySection == null)
                return;

            try
            {
                // Each entry goes through HotkeyUpdate; an exception from one entry is logged here
                // and skips the entries after it.
                foreach (HotkeyObject data in m_HotkeySection.HotkeyList)
                {
                    HotkeyUpdate(data);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 主控台在顯示熱鍵資料時切換執行緒時喚醒此方法
        /// </summary>
        /// <param name="data"></param>
        public void HotkeyUpdate(HotkeyObject data)
        {
            if (m_HotkeySection == null || data == null)
            {
                return;
            }
            try
            {
                // Each case builds a label as "Name(Key)" when hotkeys are active, for example
                // "Summary(F2)" when KeyDisplay is "F2", and as the plain resource text otherwise;
                // IDs with no case are ignored.
                switch (data.HotkeyID)
                {
                    case "Position.Summary":
                        // The radio button text is set through the dispatcher at ContextIdle
                        // priority, because this method may be called from a thread other than the
                        // control's.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            //部位
                            RadioBtn0.Content = MainControl.hotkeySetting.Activate ?
                                    string.Format("{0}({1})", Func.GetResource("KeyTrader.PositionReport.k41", "Summary").ToString(), data.KeyDisplay) :
                                    Func.GetResource("KeyTrader.PositionReport.k41", "Summary").ToString();
                        }));
                        break;
                    case "Position.Detailed":
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            //部位
                            RadioBtn1.Content = MainControl.hotkeySetting.Activate ?
                                    string.Format("{0}({1})", Func.GetResource("KeyTrader.PositionReport.k42", "Detailed").ToString(), data.KeyDisplay) :
                                    Func.GetResource("KeyTrader.PositionReport.k42", "Detailed").ToString();
                        }));
                        break;
                    case "Position.CloseOrderBuy":
                        // Columns[4] and Columns[5] index the declaration order of the Columns
                        // collection, not the display order, so dragging columns does not change
                        // which headers are relabelled; adding or removing columns ahead of them
                        // in the markup would.
                        myDataGrid.Columns[4].Header = MainControl.hotkeySetting.Activate ?
                             string.Format("{0}({1})", Func.GetResource("KeyTrader.PositionReport.k06", "Buy").ToString(), data.KeyDisplay) :
                             Func.GetResource("KeyTrader.PositionReport.k06", "Buy").ToString();
                        break;
                    case "Position.CloseOrderSell":
                        myDataGrid.Columns[5].Header = MainControl.hotkeySetting.Activate ?
                             string.Format("{0}({1})", Func.GetResource("KeyTrader.PositionReport.k07", "Sell").ToString(), data.KeyDisplay) :
                             Func.GetResource("KeyTrader.PositionReport.k07", "Sell").ToString();
                        break;
                    case "Position.CloseAllOrder":
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            Btn_AllCancel.Content = MainControl.hotkeySetting.Activate ?
                                    string.Format("{0}({1})", Func.GetResource("KeyTrader.PositionReport.k001", "OrderAll").ToString(), data.KeyDisplay) :
                                    Func.GetResource("KeyTrader.PositionReport.k001", "OrderAll").ToString();
                        }));
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// 主控台下單視窗
        /// </summary>
        public static OrderBoxWindow win_OrderBox1;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire more than once for the same control, so the view, its sort order
                // and the hotkey registration are set up only on the first pass.
                if (view == null)
                {
                    view = new ListCollectionView(AccountManager.positionDataList);
                    // Rows sort by account, then product, then long/short, each ascending.
                    view.SortDescriptions.Add(new SortDescription("Account", ListSortDirection.Ascending));
                    view.SortDescriptions.Add(new SortDescription("Product", ListSortDirection.Ascending));
                    view.SortDescriptions.Add(new SortDescription("LongShort", ListSortDirection.Ascending));
                    myDataGrid.ItemsSource = view;
                    myDataGrid.UpdateLayout();

                    // The hotkey host is registered only once, together with the first view setup.
                    MainControl.RegisterHotkeyHost(m_strHostID, this);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // A null context menu marks the first load; the menu, the saved layout and the filter
            // are set up once here, after the view exists, so SetFilter has a view to work on.
            if (myDataGrid.ContextMenu == null)
            {
                myDataGrid.ContextMenu = CreateContentMenu();
                RestoreColumnSetting();

                SetFilter();
            }
        }

        #region Private Functions
        private void Position_GotFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border", null) as SolidColorBrush;
        }

        private void Position_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Brushes.Transparent;
        }

        private void Position_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // With no modifier, key-up only swallows Up and Down, which
                // Position_PreviewKeyDown has already acted on; any modifier combination is
                // checked as a possible hotkey.
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    if (e.Key == Key.Up ||
                        e.Key == Key.Down)
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    #region 熱鍵執行
                    if (m_HotkeySection != null && MainControl.hotkeySetting.Activate)
                    {
                        // While Alt is held, WPF reports Key.System in Key and the real key in
                        // SystemKey, so SystemKey is the value compared with the configured
                        // hotkey.
                        Key keyUp = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) ? e.SystemKey : e.Key;
                        // A hotkey matches only when both the key and the exact modifier set
                        // agree; the first matching entry wins.
                        HotkeyObject hotkey = m_HotkeySection.HotkeyList.FirstOrDefault(t => (t.Hotkey == keyUp) && (Keyboard.Modifiers.Equals(t.ModifierKey)));
                        if (hotkey != null)
                        {
                            PositionData pdata;
                            switch (hotkey.HotkeyID)
                            {
                                case "Position.Summary": //部位
                                    RadioBtn0.IsChecked = true;
                                    break;
                                case "Position.CloseOrderBuy": //快速平倉買進
                                    // The quick-close cases need a selected row with BtnEnable set
                                    // and a non-negative quantity on the side checked; otherwise
                                    // the key is ignored.
                                    pdata = myDataGrid.SelectedItem as PositionData;
                                    if (pdata == null ||
                                        !pdata.BtnEnable ||
                                        pdata.SumSellQty < 0)
                                        return;

                                    // Opens the shared order box for this symbol, prefilled with
                                    // the short quantity, the Sell side and the average price.
                                    ShowOrderBoxWindow(1, pdata.Symbol, "", pdata.SumSellQty, (int)TC.BSdefine.Sell, pdata.AvgPriceString);
                                    break;
                                case "Position.CloseOrderSell": //快速平倉賣出
                                    pdata = myDataGrid.SelectedItem as PositionData;
                                    if (pdata == null ||
                                        !pdata.BtnEnable ||
                                        pdata.SumBuyQty < 0)
                                        return;

                                    // Opens the order box in the same way, prefilled with the long
                                    // quantity and the Buy side.
                                    ShowOrderBoxWindow(1, pdata.Symbol, "", pdata.SumBuyQty, (int)TC.BSdefine.Buy, pdata.AvgPriceString);
                                    break;
                                case "Position.CloseOrder": //快速平倉含快速委刪
                                    pdata = myDataGrid.SelectedItem as PositionData;
                                    // The confirm dialog supplies the price type and tick count;
                                    // an order is sent only when the dialog closes with a true
                                    // result.
                                    PositionConfirmWindow win = new PositionConfirmWindow(pdata);
                                    win.Owner = System.Windows.Application.Current.MainWindow;
                                    win.ShowDialog();
                                    if (win.DialogResult != null && win.DialogResult == true)
                                        CancelPosition(pdata, "CoverOrderBox", win.price_type, win.tick);
                                    break;
                                case "Position.CloseAllOrder": //全部平倉
                                    // Runs the same confirmation and close-all path as a click on
                                    // the button.
                                    Btn_AllCancel_Click(Btn_AllCancel, new RoutedEventArgs(Button.ClickEvent));
                                    break;
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Position_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down with no modifier move the grid selection one row. PreviewKeyDown
            // tunnels, so this handler runs before the grid's own preview handler, which then
            // marks the key handled and stops the grid's built-in navigation.
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case Key.Up:
                        myDataGrid_Navigate(-1);
                        break;
                    case Key.Down:
                        myDataGrid_Navigate(1);
                        break;
                }
            }
        }

        /// <summary>
        /// 框架事件處理函式
        /// </summary>
        /// <param name="sender">訊息發送者</param>
        /// <param name="MsgType">事件型態</param>
        /// <param name="MsgData">訊息資料</param>
        /// <param name="Group">訊息類別</param>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A message on this instance's own focus group selects the first row when nothing
                // is selected and moves keyboard focus into the grid, deferred through the
                // dispatcher at ContextIdle.
                if (Group.ToString() == ucFocusGroup)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        if (myDataGrid.SelectedIndex == -1)
                            myDataGrid.SelectedIndex = 0;

                        myDataGrid.Focus();
                    }));
                }
                else
                {
                    switch (Group.ToString())
                    {
                        case "KeyTrader_ChangeAccount":
                            // The filter reads AccountManager.strSelectedAccount each time it
                            // runs, so reinstalling and refreshing it is enough to show the new
                            // account's rows.
                            SetFilter();
                            break;
                        case "KeyTrader_Position_RefreshData":
                            // Refresh reapplies the sort and filter to the list; before the first
                            // Loaded there is no view, and the message is ignored.
                            if (view != null)
                                view.Refresh();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes whatever the row holds: the long quantity and the short quantity are each closed
        /// by a separate order, so a row with both sends two orders. The symbol prefix chooses
        /// stock, future or option handling, and any other prefix sends nothing. price_type
        /// defaults to 0 (market), and userKey3 tags where the close came from, "CoverAll" or
        /// "CoverOrderBox".
        /// </summary>
        private void CancelPosition(PositionData pdata, string userKey3, int price_type = 0, int tick = 0)
        {
            try
            {
                // Here side is the side currently held; the Close methods place the opposite side.
                if (pdata.SumBuyQty > 0)
                {
                    int qty = pdata.SumBuyQty;
                    int side = (int)TC.BSdefine.Buy;
                    if (pdata.Symbol.StartsWith("TC.S."))
                        CloseStockPosition(pdata, qty, side, price_type, tick, userKey3);
                    else if (pdata.Symbol.StartsWith("TC.F."))
                        CloseFuturePosition(pdata, qty, side, price_type, tick, userKey3);
                    else if (pdata.Symbol.StartsWith("TC.O."))
                        CloseOptionPosition(pdata, qty, side, price_type, tick, userKey3);
                }

                if (pdata.SumSellQty > 0)
                {
                    int qty = pdata.SumSellQty;
                    int side = (int)TC.BSdefine.Sell;
                    if (pdata.Symbol.StartsWith("TC.S."))
                        CloseStockPosition(pdata, qty, side, price_type, tick, userKey3);
                    else if (pdata.Symbol.StartsWith("TC.F."))
                        CloseFuturePosition(pdata, qty, side, price_type, tick, userKey3);
                    else if (pdata.Symbol.StartsWith("TC.O."))
                        CloseOptionPosition(pdata, qty, side, price_type, tick, userKey3);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a stock order that closes qty of the held side and submits it. price_type 0 sends
        /// a market IOC order at price "0". Type 1 sends a ROD limit order at the opposite quote.
        /// Type 2 sends a ROD limit order placed tick steps from the last trading price: below it
        /// when closing a long, above it when closing a short.
        /// </summary>
        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick, string userKey3)
        {
            string account = pdata.Account;
            string product = pdata.Product;
            string broker = pdata.BrokerID;

            TCTradeWrapperAPILib.NOPStock st = new TCTradeWrapperAPILib.NOPStock();
            st.Symbol = pdata.Symbol;
            st.BrokerID = broker;
            st.Account = account;
            st.OrderQty = qty;
            st.Strategy = "KeyTrader CloseOrder";

            // UserKey1 carries the member ID and UserKey3 the origin tag; both appear in the log
            // line written after submission.
            st.UserKey1 = Member.MemberID;
            st.UserKey3 = userKey3;

            switch (price_type)
            {
                case 0: //市價
                    st.OrderType = (int)TCTradeWrapperAPILib.NOPOrdType.Market;
                    st.TimeInForce = (int)TCTradeWrapperAPILib.NOPTimeInForce.IOC;
                    st.Price = "0"; //市價
                    break;
                case 1: //對價
                    st.OrderType = (int)TCTradeWrapperAPILib.NOPOrdType.Limit;
                    st.TimeInForce = (int)TCTradeWrapperAPILib.NOPTimeInForce.ROD;
                    // Closing a long sells, so the order is priced at the Bid; closing a short
                    // buys, so it is priced at the Ask.
                    if (side == (int)TC.BSdefine.Buy)
                        st.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                    else
                        st.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                    break;
                case 2: //Tick
                    st.OrderType = (int)TCTradeWrapperAPILib.NOPOrdType.Limit;
                    st.TimeInForce = (int)TCTradeWrapperAPILib.NOPTimeInForce.ROD;
                    decimal tickSize = decimal.Parse(Util.GetInstrumentInfo(pdata.Symbol).TickSize);
                    long tradingPrice = Util.ConvertToTrade(pdata.Symbol, pdata.TradingPrice);
                    // The tick size is scaled by 10^10 and applied directly to the converted
                    // trading price. For example, TickSize "0.05" gives 500000000, so tick 2 moves
                    // the price by 1000000000 units: down for a long being sold, up for a short
                    // being bought. A TickSize that cannot be parsed throws FormatException, which
                    // CancelPosition logs.
                    long ticksize = (long)(tickSize * 10000000000);
                    if (side == (int)TC.BSdefine.Buy)
                        tradingPrice -= (tick * ticksize);
                    else
                        tradingPrice += (tick * ticksize);
                    st.Price = tradingPrice.ToString();
                    break;
            }


            string strMsg = "";
            // The order side is the reverse of the held side: a held Buy becomes a Sell order and
            // a held Sell becomes a Buy order; any other value leaves Side unset.
            if (side == (int)TC.BSdefine.Buy)
            {
                st.Side = (int)TC.BSdefine.Sell;
                strMsg = "Sell";
            }
            else if (side == (int)TC.BSdefine.Sell)
            {
                st.Side = (int)TC.BSdefine.Buy;
                strMsg = "Buy";
            }
            strMsg += " Qty=" + qty;
            JObject o = new JObject();
            o["MSG"] = strMsg;

            // Without a TradeAPI instance, the order is built but neither sent nor logged.
            if (AccountManager.TradeAPI != null)
            {
                AccountManager.TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.TradeType.Stock, //int trade_type,
                    st); //object report
                Func.SystemLogger(LogStatus.Log, this, "[New Order][Exchange]" + st.Exchange.ToString() + "[Security]" + st.Security.ToString() + "[Symbol]" + st.Symbol.ToString() + "[BrokerID]" + st.BrokerID.ToString() + "[Account]" + st.Account.ToString() + "[OrderQty]" + st.OrderQty.ToString() + "[UserKey1]" + st.UserKey1.ToString() + "[UserKey2]" + st.UserKey2.ToString() + "[UserKey3]" + st.UserKey3.ToString() + "[Side]" + st.Side.ToString() + "[OrderType]" + st.OrderType.ToString() + "[Price]" + st.Price.ToString() + "[StopPrice]" + st.StopPrice.ToString() + "[TimeInForce]" + st.TimeInForce.ToString() + "[ExtCommands]" + st.ExtCommands.ToString());
            }
        }

        /// <summary>
        /// Built the same way as CloseStockPosition, but with a futures/options order object, the
        /// Future trade type and PositionEffect set to Close.
        /// </summary>
        private void CloseFuturePosition(PositionData pdata, int qty, int side, int price_type, int tick, string userKey3)
        {
            string account = pdata.Account;
            string product = pdata.Product;
            string broker = pdata.BrokerID;

            TCTradeWrapperAPILib.NOPFutOpt st = new TCTradeWrapperAPILib.NOPFutOpt();
            st.Symbol = pdata.Symbol;
            st.BrokerID = broker;
            st.Account = account;
            st.OrderQty = qty;
            st.Strategy = "KeyTrader CloseOrder";

            st.UserKey1 = Member.MemberID;
            st.UserKey3 = userKey3;

            switch (price_type)
            {
                case 0: //市價
                    st.OrderType = (int)TCTradeWrapperAPILib.NOPOrdType.Market;
                    st.TimeInForce = (int)TCTradeWrapperAPILib.NOPTimeInForce.IOC;
                    st.Price = "0"; //市價
                    break;
                case 1: //對價
                    st.OrderType = (int)TCTradeWrapperAPILib.NOPOrdType.Limit;
                    st.TimeInForce = (int)TCTradeWrapperAPILib.NOPTimeInForce.ROD;
                    if (side == (int)TC.BSdefine.Buy)
                        st.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                    else
                        st.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                    break;
                case 2: //Tick
                    st.OrderType = (int)TCTradeWrapperAPILib.NOPOrdType.Limit;
                    st.TimeInForce = (int)TCTradeWrapperAPILib.NOPTimeInForce.ROD;
                    decimal tickSize = decimal.Parse(Util.GetInstrumentInfo(pdata.Symbol).TickSize);
                    long tradingPrice = Util.ConvertToTrade(pdata.Symbol, pdata.TradingPrice);
                    long ticksize = (long)(tickSize * 10000000000);
                    if (side == (int)TC.BSdefine.Buy)
                        tradingPrice -= (tick * ticksize);
                    else
                        tradingPrice += (tick * ticksize);
                    st.Price = tradingPrice.ToString();
                    break;
            }


            string strMsg = "";
            if (side == (int)TC.BSdefine.Buy)
            {
                st.Side = (int)TC.BSdefine.Sell;
                strMsg = "Sell";
            }
            else if (side == (int)TC.BSdefine.Sell)
            {
                st.Side = (int)TC.BSdefine.Buy;
                strMsg = "Buy";
            }
            strMsg += " Qty=" + qty;
            JObject o = new JObject();
            o["MSG"] = strMsg;

            // Marks the order as closing an existing position; the stock order sets no such field.
            st.PositionEffect = (int)TCTradeWrapperAPILib.TCOpenCloseType.Close;
            if (AccountManager.TradeAPI != null)
            {
                AccountManager.TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.TradeType.Future, //int trade_type,
                    st); //object report                
                Func.SystemLogger(LogStatus.Log, this, "[New Order][Exchange]" + st.Exchange.ToString() + "[Security]" + st.Security.ToString() + "[Symbol]" + st.Symbol.ToString() + "[BrokerID]" + st.BrokerID.ToString() + "[Account]" + st.Account.ToString() + "[OrderQty]" + st.OrderQty.ToString() + "[UserKey1]" + st.UserKey1.ToString() + "[UserKey2]" + st.UserKey2.ToString() + "[UserKey3]" + st.UserKey3.ToString() + "[Side]" + st.Side.ToString() + "[OrderType]" + st.OrderType.ToString() + "[Price]" + st.Price.ToString() + "[StopPrice]" + st.StopPrice.ToString() + "[PositionEffect]" + st.PositionEffect.ToString() + "[TimeInForce]" + st.TimeInForce.ToString() + "[ExtCommands]" + st.ExtCommands.ToString());
            }
        }

        /// <summary>
        /// The same as CloseFuturePosition, except that the order is submitted with the Option
        /// trade type.
        /// </summary>
        private void CloseOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick, string userKey3)
        {
            string account = pdata.Account;
            string product = pdata.Product;
            string broker = pdata.BrokerID;

            TCTradeWrapperAPILib.NOPFutOpt st = new TCTradeWrapperAPILib.NOPFutOpt();
            st.Symbol = pdata.Symbol;
            st.BrokerID = broker;
            st.Account = account;
            st.OrderQty = qty;
            st.Strategy = "KeyTrader CloseOrder";

            st.UserKey1 = Member.MemberID;
            st.UserKey3 = userKey3;

            switch (price_type)
            {
                case 0: //市價
                    st.OrderType = (int)TCTradeWrapperAPILib.NOPOrdType.Market;
                    st.TimeInForce = (int)TCTradeWrapperAPILib.NOPTimeInForce.IOC;
                    st.Price = "0"; //市價
                    break;
                case 1: //對價
                    st.OrderType = (int)TCTradeWrapperAPILib.NOPOrdType.Limit;
                    st.TimeInForce = (int)TCTradeWrapperAPILib.NOPTimeInForce.ROD;
                    if (side == (int)TC.BSdefine.Buy)
                        st.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                    else
                        st.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                    break;
                case 2: //Tick
                    st.OrderType = (int)TCTradeWrapperAPILib.NOPOrdType.Limit;
                    st.TimeInForce = (int)TCTradeWrapperAPILib.NOPTimeInForce.ROD;
                    decimal tickSize = decimal.Parse(Util.GetInstrumentInfo(pdata.Symbol).TickSize);
                    long tradingPrice = Util.ConvertToTrade(pdata.Symbol, pdata.TradingPrice);
                    long ticksize = (long)(tickSize * 10000000000);
                    if (side == (int)TC.BSdefine.Buy)
                        tradingPrice -= (tick * ticksize);
                    else
                        tradingPrice += (tick * ticksize);
                    st.Price = tradingPrice.ToString();
                    break;
            }


            string strMsg = "";
            if (side == (int)TC.BSdefine.Buy)
            {
                st.Side = (int)TC.BSdefine.Sell;
                strMsg = "Sell";
            }
            else if (side == (int)TC.BSdefine.Sell)
            {
                st.Side = (int)TC.BSdefine.Buy;
                strMsg = "Buy";
            }
            strMsg += " Qty=" + qty;
            JObject o = new JObject();
            o["MSG"] = strMsg;

            st.PositionEffect = (int)TCTradeWrapperAPILib.TCOpenCloseType.Close;
            if (AccountManager.TradeAPI != null)
            {
                AccountManager.TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.TradeType.Option, //int trade_type,
                    st); //object report                
                Func.SystemLogger(LogStatus.Log, this, "[New Order][Exchange]" + st.Exchange.ToString() + "[Security]" + st.Security.ToString() + "[Symbol]" + st.Symbol.ToString() + "[BrokerID]" + st.BrokerID.ToString() + "[Account]" + st.Account.ToString() + "[OrderQty]" + st.OrderQty.ToString() + "[UserKey1]" + st.UserKey1.ToString() + "[UserKey2]" + st.UserKey2.ToString() + "[UserKey3]" + st.UserKey3.ToString() + "[Side]" + st.Side.ToString() + "[OrderType]" + st.OrderType.ToString() + "[Price]" + st.Price.ToString() + "[StopPrice]" + st.StopPrice.ToString() + "[PositionEffect]" + st.PositionEffect.ToString() + "[TimeInForce]" + st.TimeInForce.ToString() + "[ExtCommands]" + st.ExtCommands.ToString());
            }
        }

        /// <summary>
        /// After a confirmation dialog, closes every row currently in the grid at market, tagged
        /// "CoverAll".
        /// </summary>
        private void Btn_AllCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogWindow win = new DialogWindow((int)WndModel.Message, true,
                    Func.GetResource("KeyTrader.PositionReport.k003", "").ToString(),
                    Func.GetResource("KeyTrader.PositionReport.k02", "All orders will be cancelled").ToString());
                win.Owner = System.Windows.Application.Current.MainWindow;
                win.ShowDialog();
                if (win.DialogResult != null && win.DialogResult == true)
                {
                    // myDataGrid.Items follows the filtered, sorted view, so only the rows the
                    // filter lets through are closed. Each row is wrapped on its own, so a failure
                    // is logged and the loop goes on to the next row.
                    foreach (PositionData pdata in myDataGrid.Items)
                    {
                        try
                        {
                            CancelPosition(pdata, "CoverAll");
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closes the selected row after its confirm dialog, using the price type and tick count
        /// chosen there and the "CoverOrderBox" tag.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PositionData pdata = myDataGrid.SelectedItem as PositionData;
                PositionConfirmWindow win = new PositionConfirmWindow(pdata);
                win.Owner = System.Windows.Application.Current.MainWindow;
                win.ShowDialog();
                if (win.DialogResult != null && win.DialogResult == true)
                    CancelPosition(pdata, "CoverOrderBox", win.price_type, win.tick);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void MouseLeftButtonUp_BidAsk(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The selected row opens the shared order box only when its BtnEnable flag is set and the
        /// quantity checked is non-negative.
        /// </summary>
        private void MouseLeftButtonUp_Long(object sender, MouseButtonEventArgs e)
        {
            PositionData pdata = myDataGrid.SelectedItem as PositionData;
            if (pdata != null && pdata.BtnEnable && pdata.SumBuyQty >= 0)
                ShowOrderBoxWindow(1, pdata.Symbol, "", pdata.SumSellQty, (int)TC.BSdefine.Buy, pdata.AvgPriceString);
        }
        private void MouseLeftButtonUp_Short(object sender, MouseButtonEventArgs e)
        {
            PositionData pdata = myDataGrid.SelectedItem as PositionData;
            if (pdata != null && pdata.BtnEnable && pdata.SumSellQty >= 0)
                ShowOrderBoxWindow(1, pdata.Symbol, "", pdata.SumSellQty, (int)TC.BSdefine.Sell, pdata.AvgPriceString);
        }

        /// <summary>
        /// RadioBtn0 and RadioBtn1 share this handler; their Tag values tell them apart.
        /// </summary>
        private void RadioBtn_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rbtn = sender as RadioButton;
                listType = rbtn.Tag.ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Installs a view filter that keeps rows whose symbol has exactly one character between
        /// its first and second dots and whose "BrokerID-Account" equals the selected account
        /// string. For example, "TC.F.X" passes the symbol test, because the text after the first
        /// dot, "F.X", has '.' at index 1.
        /// </summary>
        private void SetFilter(string symbol = "")
        {
            if (view != null)
            {
                view.Filter = delegate(object item)
                {
                    PositionData pd = item as PositionData;
                    if (pd != null &&
                        pd.Symbol.Substring(pd.Symbol.IndexOf(".") + 1)[1] == '.' &&
                        (pd.BrokerID + "-" + pd.Account) == AccountManager.strSelectedAccount)
                    {
                        return true;
                    }
                    return false;
                };
                if (view != null)
                {
                    view.Refresh();
                }
            }
        }

        /// <summary>
        /// Marks every key handled before the grid acts on it, so the grid performs no keyboard
        /// action of its own and rows move only through myDataGrid_Navigate;
        /// Position_PreviewKeyDown still runs, because it tunnels earlier.
        /// </summary>
        private void myDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Moves the selection by updown rows, starting from row 0 when nothing is selected, and
        /// clamps the result to the grid's bounds. With 5 rows and row 4 selected, Down gives 5,
        /// clamped to 4; with nothing selected, Up gives -1, clamped to 0.
        /// </summary>
        private void myDataGrid_Navigate(int updown)
        {
            if (view.Count <= 0)
            {
                return;
            }

            try
            {
                int nPos = myDataGrid.SelectedIndex < 0 ? 0 : myDataGrid.SelectedIndex;
                nPos += updown;
                if (nPos < 0) nPos = 0;
                if (nPos >= myDataGrid.Items.Count) nPos = myDataGrid.Items.Count - 1;

                myDataGrid.SelectedIndex = nPos;
                // The layout is updated first so that the newly selected row exists when it is
                // scrolled into view.
                myDataGrid.UpdateLayout();
                if (myDataGrid.SelectedItem != null)
                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dragging a column to a new position saves the layout at once. The event also fires while
        /// RestoreColumnSetting assigns DisplayIndex values, so a restore rewrites the stored
        /// settings.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            //找出最接近MouseUp點的「DataGridCell」或欄位標題物件
            DependencyObject dep = (DependencyObject)e.OriginalSource;//執行事件的最上層物件

            //往上層尋找物件
            //若未取得適合的物件，會再回傳null
            while (dep != null &&
                !(dep is DataGridCell) &&
                !(dep is DataGridColumnHeader))
            {
                // Climbs the visual tree from the clicked element until it reaches a cell or a
                // column header, or passes the root and dep becomes null.
                dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
            {
                return;//MouseUp動作不是在DataGridCell中執行的
            }
            else if (dep is DataGridColumnHeader)
            {
                DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;
                // A right-click on a header or a cell records that column's display position for
                // the freeze menu item; a click anywhere else keeps the previous value.
                frozenColumnIndex = columnHeader.DisplayIndex;
                return;
            }
            else if (dep is DataGridCell)
            {
                DataGridCell cell = dep as DataGridCell;
                frozenColumnIndex = cell.Column.DisplayIndex;
            }
        }

        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is DataGrid)
            {
                // Items[0] is the freeze toggle, the first item CreateContentMenu adds; its text
                // reads Release while any columns are frozen and Freeze otherwise.
                if (myDataGrid.FrozenColumnCount > 0)
                    ((MenuItem)myDataGrid.ContextMenu.Items[0]).Header = (Func.GetResource("KeyTrader.ContextMenu.k02", "Release Column")).ToString();
                else
                    ((MenuItem)myDataGrid.ContextMenu.Items[0]).Header = (Func.GetResource("KeyTrader.ContextMenu.k01", "Freeze Column")).ToString();
            }
        }

        /// <summary>
        /// Builds the grid's two-item menu. Tag 1 (freeze toggle) and Tag 2 (column settings) are
        /// the values MenuItem_Click dispatches on, and the freeze item must stay first for
        /// myDataGrid_ContextMenuOpening.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu cm = new ContextMenu();

            MenuItem item = new MenuItem();
            item.Header = (Func.GetResource("KeyTrader.ContextMenu.k01", "")).ToString();
            item.Tag = 1;
            item.FontSize = 14;
            item.Click += new RoutedEventHandler(MenuItem_Click);
            cm.Items.Add(item);

            item = new MenuItem();
            item.Header = (Func.GetResource("KeyTrader.ContextMenu.k03", "Column Setting")).ToString();
            item.Tag = 2;
            item.FontSize = 14;
            item.Click += new RoutedEventHandler(MenuItem_Click);
            cm.Items.Add(item);

            return cm;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int tag = int.Parse((sender as MenuItem).Tag.ToString());
                switch (tag)
                {
                    case 1: //Frozen Column
                        // When columns are already frozen, the toggle releases them (index set to
                        // -1, count 0). Otherwise it freezes every column up to the last one
                        // right-clicked; a right-click at display index 2 freezes 3 columns. The
                        // count is saved under the untagged key only.
                        if (myDataGrid.FrozenColumnCount > 0)
                            frozenColumnIndex = -1;
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        Func.SetAppCommonProperty("KeyTrader.Position.FrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        break;
                    case 2: //Column Setting
                        ShowSettingWindow();
                        break;
                    case 3: //Save Layout
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the settings dialog returns true, each text column whose header text matches an
        /// entry in ColumnSettingWindow.colDatas is shown or collapsed by that entry's Check flag.
        /// Template columns and headers with no match keep their visibility, and the resulting
        /// layout is saved.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow win = new ColumnSettingWindow(myDataGrid);

                win.ShowDialog();
                if (win.DialogResult != null && win.DialogResult == true)
                {
                    foreach (DataGridColumn column in myDataGrid.Columns)
                    {
                        DataGridTextColumn text = column as DataGridTextColumn;
                        if (text != null)
                        {
                            string colName = text.Header.ToString();
                            foreach (ColumnData colData in ColumnSettingWindow.colDatas)
                                if (colName == colData.Name)
                                {
                                    text.Visibility = colData.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                        }
                    }

                    SaveColumnSetting();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes two comma-separated lists in Columns collection order, for text and template
        /// columns only: visibility flags (1 visible, 0 not) and DisplayIndex values. For three
        /// columns with the first two swapped and the last hidden, they read "1,1,0" and "1,0,2".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> colVisible = new List<int>();
                List<int> colIndex = new List<int>();

                foreach (var item in myDataGrid.Columns)
                {
                    if (item is DataGridTextColumn)
                    {
                        DataGridTextColumn item2 = (DataGridTextColumn)item;
                        colVisible.Add(item2.Visibility == Visibility.Visible ? 1 : 0);
                        colIndex.Add(item2.DisplayIndex);
                    }
                    else if (item is DataGridTemplateColumn)
                    {
                        DataGridTemplateColumn item2 = (DataGridTemplateColumn)item;
                        colVisible.Add(item2.Visibility == Visibility.Visible ? 1 : 0);
                        colIndex.Add(item2.DisplayIndex);
                    }
                }

                // A non-empty string Tag on the control appends "." + Tag to the keys, so Position
                // instances with different tags keep separate layouts.
                string tag = string.IsNullOrEmpty(this.Tag as String) ? string.Empty : "." + this.Tag.ToString();
                Func.SetAppCommonProperty("KeyTrader.Position.ColumnVisible" + tag, string.Join(",", colVisible));
                Func.SetAppCommonProperty("KeyTrader.Position.ColumnIndex" + tag, string.Join(",", colIndex));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the frozen count, visibility and column order written by SaveColumnSetting and
        /// MenuItem_Click. Each setting is first read under its untagged key, and that value is
        /// passed as the second argument when reading the tagged key.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string tag = string.IsNullOrEmpty(this.Tag as String) ? string.Empty : "." + this.Tag.ToString();
                string str1 = Func.GetAppCommonProperty("KeyTrader.Position.FrozenColumn", "").ToString();
                string Str1 = Func.GetAppCommonProperty("KeyTrader.Position.FrozenColumn" + tag, str1).ToString();
                // An empty value means no frozen count is stored, so the markup's value stays.
                if (Str1 != "")
                {
                    myDataGrid.FrozenColumnCount = Convert.ToInt16(Str1);
                }

                string str2 = Func.GetAppCommonProperty("KeyTrader.Position.ColumnVisible", "").ToString();
                string[] colSet = (Func.GetAppCommonProperty("KeyTrader.Position.ColumnVisible" + tag, str2).ToString()).Split(',');
                string str3 = Func.GetAppCommonProperty("KeyTrader.Position.ColumnIndex", "").ToString();
                string Str2 = Func.GetAppCommonProperty("KeyTrader.Position.ColumnIndex" + tag, str3).ToString();
                // Splitting an empty string gives one empty entry, so an empty first entry means
                // no visibility list is stored.
                if (colSet[0] != "")
                {
                    List<string> colSetTemp = new List<string>(colSet);
                    // A saved list shorter than the current set of columns is padded: each extra
                    // column is marked hidden and given the next display index. For example,
                    // "1,1,0" with index list "2,0,1" and 4 columns becomes "1,1,0,0" with
                    // "2,0,1,3".
                    if (colSetTemp.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - colSet.Length; i++)
                        {
                            colSetTemp.Add("0");
                            Str2 += "," + (colSet.Length - 1 + i);
                        }
                    }

                    // Visibility is applied by each column's position in Columns, the same order
                    // SaveColumnSetting wrote; columns past the end of the list keep their
                    // visibility.
                    foreach (var item in myDataGrid.Columns)
                    {
                        if (item is DataGridTextColumn)
                        {
                            DataGridTextColumn item2 = (DataGridTextColumn)item;
                            int nPos = myDataGrid.Columns.IndexOf(item2);
                            if (colSetTemp.Count > nPos)
                            {
                                if (colSetTemp[nPos] == "0")
                                {
                                    item2.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    item2.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else if (item is DataGridTemplateColumn)
                        {
                            DataGridTemplateColumn item2 = (DataGridTemplateColumn)item;
                            int nPos = myDataGrid.Columns.IndexOf(item2);
                            if (colSetTemp.Count > nPos)
                            {
                                if (colSetTemp[nPos] == "0")
                                {
                                    item2.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    item2.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }

                if (Str2 != "")
                {
                    string[] colDisIndex = Str2.Split(',');
                    // The saved list maps each column to its display index; it is inverted into
                    // display index to column, and columns are placed from display index 0 upward,
                    // so each assignment only shifts columns not yet placed. Continuing the
                    // example, "2,0,1,3" inverts to [1,2,0,3]: Columns[1] goes to 0, Columns[2] to
                    // 1, Columns[0] to 2 and Columns[3] to 3.
                    int[] newIndex = new int[colDisIndex.Length];
                    for (int i = 0; i < colDisIndex.Length; i++)
                    {
                        newIndex[int.Parse(colDisIndex[i])] = i;
                    }

                    for (int i = 0; i < newIndex.Length; i++)
                    {
                        myDataGrid.Columns[newIndex[i]].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks up a symbol through the quote API and returns one comma-separated result line. It
        /// returns an empty string when there is no result, when the first result contains
        /// "(null)", or when an exception occurs. With several results it returns the one starting
        /// with symbol + ",", or null if none does.
        /// </summary>
        private string DoSymbolLookup(string symbol)
        {
            try
            {
                List<string> ret = null;
                if (symbol != "")
                    ret = TCoreAPI.Quote.SymbolLookup(AccountManager.QuoteAPI, 0, symbol);
                Func.SystemLogger(LogStatus.Log, this, "[Position.DoSymbolLookup] SymbolLookup Symbol=" + symbol + " Result=" + string.Join(",", ret));
                if (ret == null || ret.Count() == 0 || ret[0].ToLower().Contains("(null)"))
                    return string.Empty;

                if (ret.Count == 1)
                    return ret[0];

                return ret.FirstOrDefault(t => t.StartsWith(symbol + ","));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return string.Empty;
        }

        /// <summary>
        /// Opens or brings forward the single order-box window, held in a static field shared by
        /// every Position instance, and prefills it. The lookup must yield at least two
        /// comma-separated fields; the second is passed to the order box with the symbol, quantity,
        /// side and price, so an unknown symbol opens nothing.
        /// </summary>
        public void ShowOrderBoxWindow(int type, string symbol, string symbolName, int qty = 1, int side = 1, string price = "")
        {
            try
            {
                string[] symbols = DoSymbolLookup(symbol).Split(',');
                if (symbols.Length < 2)
                    return;

                KBOrderBox Order_Box = null;
                // The window and its KBOrderBox are created on first use; later calls reuse them
                // and recreate only the content when it is no longer a KBOrderBox.
                if (win_OrderBox1 == null)
                {
                    Order_Box = new KBOrderBox();
                    Order_Box.bPopupOrderBox = true;
                    win_OrderBox1 = new OrderBoxWindow();
                    win_OrderBox1.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    win_OrderBox1.ShowInTaskbar = true;
                    win_OrderBox1.Icon = Application.Current.MainWindow.Icon;
                    win_OrderBox1.Content = Order_Box;
                    win_OrderBox1.Topmost = true;
                    Order_Box.FontSize = this.FontSize;
                }
                else
                {
                    Order_Box = win_OrderBox1.Content as KBOrderBox;
                    if (Order_Box == null)
                    {
                        Order_Box = new KBOrderBox();
                        win_OrderBox1.Content = Order_Box;
                    }
                }
                Order_Box.Background = System.Windows.Media.Brushes.LightGray;
                // Show, restoring from minimized and Activate together bring an existing window to
                // the front.
                win_OrderBox1.Show();
                if (win_OrderBox1.WindowState == System.Windows.WindowState.Minimized)
                    win_OrderBox1.WindowState = System.Windows.WindowState.Normal;

                win_OrderBox1.Activate();

                if (symbol != "")
                {
                    Order_Box.SetData(true, type, symbol, symbols[1], qty, side, price);
                }

                // Popup mode and the default focus are applied on every call, for a new window or
                // a reused one.
                Order_Box.IsPopupWindow(true);
                Order_Box.SetDefaultFocus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
    }
}
