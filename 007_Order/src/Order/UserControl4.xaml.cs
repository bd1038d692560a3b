/*
 * Shows open positions in a grouped, sorted grid, keeps each row's prices, Greeks and profit and
 * loss current from a quote feed, and places close orders for them. Quotes arrive through
 * QuoteAPI_OnQuoteData, are cached per symbol, written onto the matching PositionData rows, and
 * then feed CalculatePL and SendTotalPLToMargin, which post per-account totals only when they
 * change. Framework messages handled in OnFrameworkMessageEx drive refreshes, symbol
 * subscriptions, reload status, column layout and the analysis check boxes. Row visibility comes
 * from one ListCollectionView filter that combines the group's account list, the popup filters for
 * product, account and currency, and the product-type toggle. Column order, visibility and frozen
 * count are saved to app properties and restored on first load.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NewOrderBox;
using I4Framework;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using System.Xml;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.Linq;
using TCoreService;
using Order.Converter;


namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// Guards UserControl_Loaded so the filter, Tag-based column visibility, context menu and
        /// saved column layout are set up once, even if Loaded fires again after the control is
        /// re-parented.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Builds the grid, its sorted and grouped view, button and mouse handlers and message
        /// subscriptions, and starts creating the shared quote API on a worker thread.
        /// </summary>
        public UserControl4()
        {
            InitializeComponent();

            // Only the first instance becomes the static self and gets wired up; any later
            // instance returns right after InitializeComponent, with no DataContext, view,
            // handlers or message registrations.
            if (self == null)
                self = this;
            else
                return;

            // sodata carries the EnableAnalysisAll and IsAnalysisAll flags that the XAML binds to,
            // so it must be set as the DataContext before those flags are changed.
            this.DataContext = sodata;

            sodata.EnableAnalysisAll = false;
            // Applies the stored column layout before ColumnDisplayIndexChanged is hooked below,
            // so restoring does not trigger SaveColumnSetting once per moved column.
            Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex", this);
            this.btn_allclose.Click += new RoutedEventHandler(btn_allclose_Click);
            this.btn_reload.Click += new RoutedEventHandler(btn_reload_Click);
            this.btn_clearFilter.Click += new RoutedEventHandler(btn_clearFilter_Click);
            myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);
            myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            // Any drag of a column header saves the whole column order and visibility through
            // SaveColumnSetting.
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

            // A stored value of 0 (also the default) gives 4 frozen columns at startup, so a saved
            // count of 0 cannot be restored here; any other stored number is used as is, and a
            // non-numeric value throws out of the constructor.
            int frozenCol = int.Parse(Func.GetAppCommonProperty("OrderManager_PositionFrozenColumn", "0").ToString());
            if (frozenCol == 0)
                myDataGrid.FrozenColumnCount = 4;
            else
                myDataGrid.FrozenColumnCount = frozenCol;

            // The view wraps the shared Common.positionDatas collection, so rows added or changed
            // elsewhere appear here; filtering is attached later by SetFilter.
            view = new ListCollectionView(Common.positionDatas);
            view.SortDescriptions.Add(new SortDescription("Account", ListSortDirection.Ascending));
            // Within an account, rows with EnableAnalysis true sort before rows with it false,
            // then by product and long/short.
            view.SortDescriptions.Add(new SortDescription("EnableAnalysis", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("Product", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("LongShort", ListSortDirection.Ascending));
            // Grouping by Account produces the per-account group headers whose container style is
            // chosen by the selector added further down.
            view.GroupDescriptions.Add(new PropertyGroupDescription("Account"));
            myDataGrid.ItemsSource = view;

            // Each name registered here reaches OnFrameworkMessageEx as the Group argument; a
            // message whose name is not registered does not reach this control.
            Func.RegisterMessage(this, "OrderManager_EnableAnalysisAll");
            Func.RegisterMessage(this, "OrderManager_RefreshPositionData");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            Func.RegisterMessage(this, "OrderManager_SetFilter");
            Func.RegisterMessage(this, "OrderManager_PositionFreezeColumn");
            Func.RegisterMessage(this, "OrderManager_PositionColumnIndex");
            Func.RegisterMessage(this, "OrderManager_ReCalcPL");
            Func.RegisterMessage(this, "OrderManager_AddAllPosition");
            Func.RegisterMessage(this, "OrderManager_PositionReloadOK");
            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
            Func.RegisterMessage(this, "OrderManager_ShowLoadingPosition");
            Func.RegisterMessage(this, "OrderManager_ShowQueryPositionFailMsgWindow");

            // QuoteAPI is static and shared; it is created on a new thread, so it stays null for a
            // short time after construction, and the refresh handler falls back to cached quotes
            // while it is null.
            if (QuoteAPI == null)
            {
                new Thread(() =>
                {
                    QuoteAPI = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                    QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                    QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                }).Start();
            }

            floatingFilter.Placement = PlacementMode.Center; //商品 帳號
            GroupStyle groupStyle = new GroupStyle();
            // The style selector from the XAML resources picks a container style per account
            // group.
            groupStyle.ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector2;
            myDataGrid.GroupStyle.Add(groupStyle);

            // Kept for the group header profit-and-loss display defined in the XAML resources.
            groupPLConverter = this.FindResource("groupPLConverter") as GroupPLConverter;
        }

        /// <summary>
        /// Points at the first constructed instance; the constructor uses it to stop later
        /// instances from registering a second time.
        /// </summary>
        public static UserControl4 self = null;
        /// <summary>
        /// Shared quote connection whose OnQuoteData events feed every position row; also used for
        /// SubSymbol and SubGreeks calls and symbol names.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        private bool isConnected = false;
        /// <summary>
        /// Symbols already subscribed through QuoteAPI; static, so a symbol is subscribed once for
        /// the process and later refreshes only replay cached data for it.
        /// </summary>
        public static List<string> m_subSymbolList = new List<string>();

        /// <summary>
        /// Bound view model holding the "all rows in analysis" flags shown above the grid.
        /// </summary>
        private SOData sodata = new SOData();
        /// <summary>
        /// Latest quote object per symbol, overwritten on every quote, so rows that appear later
        /// can be filled without waiting for the next tick.
        /// </summary>
        private ConcurrentDictionary<string, object> dict_quoteData = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// First Greeks object per symbol; later Greeks for a symbol already present do not replace
        /// the cached one.
        /// </summary>
        private ConcurrentDictionary<string, object> dict_quoteDataGreeks = new ConcurrentDictionary<string, object>();
        private ListCollectionView view = null;

        /// <summary>
        /// One order box window shared by all instances; ShowOrderBox creates it once and
        /// afterwards only reloads its content.
        /// </summary>
        public static OrderBoxWindow orderBoxWin = null;

        /// <summary>
        /// One-shot reload timeout; non-null while a reload is in progress, cleared by
        /// ReloadTimeOut or the reload-OK message.
        /// </summary>
        private System.Threading.Timer reloadTimer;

        /// <summary>
        /// Key into Common.dict_groupID_showAcc; FilterPosition looks up this key even when it is
        /// empty, so rows appear only if that dictionary has an entry for the current value.
        /// </summary>
        public string groupID = "";     //positiongGroup 若只顯示某群組的部位，給這個欄位值。沒有給表示顯示全部部位
        GroupPLConverter groupPLConverter;


        #region Event
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Routes a raw quote event by DataType: 6 goes to OnQuoteGreeks and 1 goes to OnQuote;
        /// other types are ignored, and any exception is logged so the feed thread keeps running.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {

                if (DataType == 6)
                {
                    OnQuoteGreeks(QuoteData, SecurityType);
                }
                else if (DataType == 1)
                {
                    OnQuote(QuoteData, SecurityType);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Converts one Greeks record into formatted strings once, then copies them onto every row
        /// whose Symbol matches.
        /// </summary>
        private void OnQuoteGreeks(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                var HV20 = "";
                var IV = "";
                var BIV = "";
                var SIV = "";
                var PIV = "";
                var Delta = "";
                var Gamma = "";
                var Theta = "";
                var Vega = "";
                var Rho = "";
                var TheoVal = "";

                // The cast throws if the object is not an OptionGreeks; the outer catch then logs
                // it and no row is touched.
                TCQuoteWrapperAPILib.OptionGreeks qd = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;

                // Only the first Greeks record for a symbol is cached; an empty symbol is never
                // cached.
                if (qd.Symbol != "" && !dict_quoteDataGreeks.ContainsKey(qd.Symbol))
                    dict_quoteDataGreeks[qd.Symbol] = QuoteData;

                // Each raw long is divided by 10,000,000,000 and rounded to the configured number
                // of decimals; long.MinValue becomes "0". Example with frac_IV = 2: raw
                // 2,534,000,000 gives 0.2534, which rounds and prints as "0.25".
                HV20 = (qd.HV_W4 == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)qd.HV_W4 / 10000000000, Common.frac_IV));
                IV = (qd.ImpVol == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)qd.ImpVol / 10000000000, Common.frac_IV));
                BIV = (qd.BIV == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)qd.BIV / 10000000000, Common.frac_IV));
                SIV = (qd.SIV == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)qd.SIV / 10000000000, Common.frac_IV));
                PIV = (qd.PreImpVol == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((Decimal)qd.PreImpVol / 10000000000, Common.frac_IV));
                // Delta is divided by a further 100 after the common scaling: raw
                // 5,000,000,000,000 gives 500, then 5, printed with frac_Delta decimals.
                Delta = (qd.Delta == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_Delta + "}", Math.Round((Decimal)qd.Delta / 10000000000 / 100, Common.frac_Delta));
                Gamma = (qd.Gamma == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_Gamma + "}", Math.Round((Decimal)qd.Gamma / 10000000000, Common.frac_Gamma));
                Theta = (qd.Theta == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_Theta + "}", Math.Round((Decimal)qd.Theta / 10000000000, Common.frac_Theta));
                Vega = (qd.Vega == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_Vega + "}", Math.Round((Decimal)qd.Vega / 10000000000, Common.frac_Vega));
                Rho = (qd.Rho == long.MinValue) ? "0" : string.Format("{0:F" + Common.frac_Rho + "}", Math.Round((Decimal)qd.Rho / 10000000000, Common.frac_Rho));
                // Unlike the other fields, a missing theoretical value becomes an empty string,
                // which skips the tick-size rounding below and clears Theory on the rows.
                TheoVal = qd.TheoVal == long.MinValue ? "" : (qd.TheoVal / (Decimal)10000000000).ToString();

                if (TheoVal != "")
                {
                    TCoreAPI.Util.InstrumentInfo ii = TCoreAPI.Util.GetInstrumentInfo(qd.Symbol);
                    double tick_size = 0;
                    int decimal_count = -1;
                    // Decimal places come from the text form of the tick size: "0.05" has length 4
                    // with '.' at index 1, so 4 - 1 - 1 = 2 places; an unparsable tick size gives
                    // 0 places.
                    if (Double.TryParse(ii.TickSize, out tick_size))
                    {
                        string s = tick_size.ToString();
                        decimal_count = s.Length - s.IndexOf('.') - 1;
                    }
                    else
                    {
                        decimal_count = 0;
                    }
                    // Rounds half away from zero, so a value of 12.345 with 2 places becomes
                    // 12.35.
                    TheoVal = string.Format("{0:F" + decimal_count + "}", Math.Round(decimal.Parse(TheoVal), decimal_count, MidpointRounding.AwayFromZero));
                }

                // Indexed loop over the shared collection, with a try per row so one bad row does
                // not stop the others from updating.
                for (int i = 0; i < Common.positionDatas.Count; i++)
                {
                    try
                    {
                        PositionData pd = Common.positionDatas[i];

                        if (pd.Symbol == qd.Symbol)
                        {
                            // Attaches the raw Greeks only once, so UseQuoteDataGreeks stops
                            // replaying from the cache for this row afterwards.
                            if (pd.QuoteDataGreeks == null)
                                pd.QuoteDataGreeks = QuoteData;

                            pd.HV20 = HV20;
                            pd.IV = IV;
                            pd.BIV = BIV;
                            pd.SIV = SIV;
                            pd.PIV = PIV;
                            // Symbols starting with "TC.F." get a Delta of exactly 1 in the
                            // configured format, for example "1.00" with two decimals, instead of
                            // the feed's value.
                            if (qd.Symbol.StartsWith("TC.F."))
                            {
                                pd.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                            }   //期貨的delta要為 1
                            else
                            {
                                pd.Delta = Delta;
                            }
                            pd.Gamma = Gamma;
                            pd.Theta = Theta;
                            pd.Vega = Vega;
                            pd.Rho = Rho;
                            pd.Theory = TheoVal;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Caches the quote, formats its price fields for display and pushes them onto each
        /// matching row, then recalculates that row's profit and loss and its account totals.
        /// </summary>
        private void OnQuote(object QuoteData, int SecurityType)
        {
            try
            {
                // Accessed dynamically, so a quote object missing one of the used members throws
                // at run time and is logged by the catch below.
                dynamic qd = QuoteData;
                string symbol = qd.Symbol;
                // The latest quote always replaces the cached one, unlike Greeks; an empty symbol
                // is not cached.
                if (symbol != "")
                    dict_quoteData[symbol] = QuoteData;
                // long.MinValue marks a missing price and is shown as an empty string; other
                // values go through the instrument-specific display conversion.
                Func<long, string> display = v => v == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, v);

                // Iterates a snapshot so changes to the shared collection during the loop do not
                // break enumeration.
                foreach (PositionData pd in Common.positionDatas.ToList())
                {
                    if (pd.Symbol != symbol)
                        continue;
                    pd.QuoteData = QuoteData;
                    pd.Bid = display(qd.Bid);
                    pd.Ask = display(qd.Ask);
                    pd.ReferencePrice = display(qd.ReferencePrice);
                    pd.UpperLimitPrice = display(qd.UpperLimitPrice);
                    pd.LowerLimitPrice = display(qd.LowerLimitPrice);
                    pd.Change = display(qd.Change);
                    pd.TradingPrice = display(qd.TradingPrice);
                    // CalculatePL must run first because SendTotalPLToMargin sums each row's
                    // DayPL; the totals are recomputed once for every matching row.
                    CalculatePL(pd);
                    SendTotalPLToMargin(pd.BrokerID + "-" + pd.Account);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sums the day profit and loss of an account's open, shown rows per margin currency and
        /// posts the total and a futures-only subtotal, each only when it differs from the last
        /// value posted.
        /// </summary>
        private void SendTotalPLToMargin(string broker_acc)
        {
            try
            {
                // Accounts not in Common.accountMap are ignored.
                if (!Common.accountMap.Keys.ToList().Contains(broker_acc))
                    return;

                // More than one margin row for the same broker-account means the account has
                // several currencies, which selects the branch below.
                int count = 0;
                foreach (MarginData md in Common.marginData)
                {
                    if (md.BrokerID + "-" + md.Account == broker_acc)
                        count += 1;
                }

                foreach (MarginData md in Common.marginData)
                {
                    if (md.BrokerID + "-" + md.Account != broker_acc)
                        continue;

                    decimal day_PL = 0;
                    decimal future_day_PL = 0;
                    // Totals are expressed in CurrencyToSystem, or CurrencyToClient when that is
                    // empty; the same currency also forms part of the dictionary key.
                    string currency_money_type = md.CurrencyToSystem;
                    if (currency_money_type == "")
                        currency_money_type = md.CurrencyToClient;

                    // With several currencies, only the margin row whose CurrencyToClient equals
                    // Common.BaseCurrencyString sums positions; other rows keep a total of 0,
                    // which is still compared and posted below.
                    if (count > 1)
                    {
                        //該帳戶下每個幣別算一個庫存方總損益
                        if (md.BrokerID + "-" + md.Account == broker_acc && md.CurrencyToClient == Common.BaseCurrencyString)
                        {
                            foreach (PositionData positionData in Common.positionDatas.ToList())
                            {
                                if (positionData.BrokerID + "-" + positionData.Account != broker_acc)
                                    continue;

                                // Flat rows (no long and no short quantity) and rows with IsShow
                                // false add nothing to the total.
                                if (positionData.SumLongQty == 0 && positionData.SumShortQty == 0)
                                    continue;

                                if (!positionData.IsShow)
                                    continue;

                                Decimal positionPL = positionData.DayPL;
                                // The rate key has the form "FROM/TO", for example a position in
                                // one currency and a margin row in another give "A/B".
                                string currency_rate = TCoreAPI.Util.GetCurrencyExchangeRate(positionData.CurrencyToClient + "/" + currency_money_type);

                                if (currency_money_type != positionData.CurrencyToClient)
                                {
                                    Decimal rate = 0;
                                    // Converts only when the currencies differ and the rate
                                    // parses; PL 100 with rate "0.5" adds 50, while an unparsable
                                    // rate adds the PL unconverted.
                                    if (Decimal.TryParse(currency_rate, out rate))
                                        positionPL *= rate;
                                }

                                day_PL += positionPL;
                                // Rows whose symbol starts with "TC.F." also go into the futures
                                // subtotal.
                                if (positionData.Symbol.StartsWith("TC.F."))
                                    future_day_PL += positionPL;
                            }
                        }
                    }
                    else
                    {
                        if (md.BrokerID + "-" + md.Account == broker_acc)
                        {
                            foreach (PositionData positionData in Common.positionDatas.ToList())
                            {
                                if (positionData.BrokerID + "-" + positionData.Account != broker_acc)
                                    continue;

                                if (positionData.SumLongQty == 0 && positionData.SumShortQty == 0)
                                    continue;

                                if (!positionData.IsShow)
                                    continue;

                                Decimal positionPL = positionData.DayPL;
                                string currency_rate = TCoreAPI.Util.GetCurrencyExchangeRate(positionData.CurrencyToClient + "/" + currency_money_type);

                                if (currency_money_type != positionData.CurrencyToClient)
                                {
                                    Decimal rate = 0;
                                    if (Decimal.TryParse(currency_rate, out rate))
                                        positionPL *= rate;
                                }

                                day_PL += positionPL;
                                if (positionData.Symbol.StartsWith("TC.F."))
                                    future_day_PL += positionPL;
                            }
                        }
                    }

                    // Common.m_dict_AccPL holds the last posted total per
                    // "broker-account-currency"; a missing key counts as a change, so the first
                    // computation is always posted.
                    bool isChangePositionPL = false;
                    if (Common.m_dict_AccPL.ContainsKey(broker_acc + "-" + currency_money_type))
                    {
                        Decimal temp_PL = Common.m_dict_AccPL[broker_acc + "-" + currency_money_type];
                        if (temp_PL != day_PL)
                        {
                            isChangePositionPL = true;
                        }
                    }
                    else
                    {
                        isChangePositionPL = true;
                    }
                    if (isChangePositionPL)
                    {
                        Common.m_dict_AccPL[broker_acc + "-" + currency_money_type] = day_PL;
                        // Payload order is key, total, broker-account; receivers of
                        // "OrderManager_ChangeAccountPositionPL" depend on this order.
                        List<string> list_accountPL = new List<string>();
                        list_accountPL.Add(broker_acc + "-" + currency_money_type);
                        list_accountPL.Add(day_PL.ToString());
                        list_accountPL.Add(broker_acc);
                        Func.SendMessage(this, Define.MessageType.INTERNAL, list_accountPL, "OrderManager_ChangeAccountPositionPL");
                    }

                    // Same change check and payload as above, for the futures-only subtotal in
                    // Common.m_dict_AccPLFuture.
                    bool isChangePositionPLFuture = false;
                    if (Common.m_dict_AccPLFuture.ContainsKey(broker_acc + "-" + currency_money_type))
                    {
                        Decimal temp_PLFuture = Common.m_dict_AccPLFuture[broker_acc + "-" + currency_money_type];
                        if (temp_PLFuture != future_day_PL)
                        {
                            isChangePositionPLFuture = true;
                        }
                    }
                    else
                    {
                        isChangePositionPLFuture = true;
                    }
                    if (isChangePositionPLFuture)
                    {
                        Common.m_dict_AccPLFuture[broker_acc + "-" + currency_money_type] = future_day_PL;
                        List<string> list_accountPLFuture = new List<string>();
                        list_accountPLFuture.Add(broker_acc + "-" + currency_money_type);
                        list_accountPLFuture.Add(future_day_PL.ToString());
                        list_accountPLFuture.Add(broker_acc);
                        Func.SendMessage(this, Define.MessageType.INTERNAL, list_accountPLFuture, "OrderManager_ChangeAccountPositionPLFuture");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sets a row's DayPL, OpenPL text and the two color codes (0 zero, 1 positive, 2 negative)
        /// from its value, cost and average-price fields.
        /// </summary>
        private void CalculatePL(PositionData data)
        {
            try
            {
                int qty = data.Qty;
                // AvgPrice is divided by 10,000,000,000; for example 15,000,000,000 becomes 1.5.
                Decimal avgPrice = (Decimal)data.AvgPrice / 10000000000;
                Decimal positionVal = 0; //現值
                Decimal.TryParse(data.MarketValue, out positionVal);
                Decimal positionCost = 0; //庫存成本
                Decimal.TryParse(data.PositionCost, out positionCost);
                Decimal openCost = 0; //建倉成本
                Decimal.TryParse(data.OpenCost, out openCost);
                decimal openPL = 0;
                decimal dayPL = 0;

                TCoreAPI.Util.InstrumentInfo ii = TCoreAPI.Util.GetInstrumentInfo(data.Symbol);

                // With zero net quantity, day PL is the average price with a sign taken from the
                // long and short average prices, multiplied by the point value. Example: avg 1.5,
                // long avg "100" greater than short avg "90" gives -1.5, and point value "50"
                // gives -75.
                if (qty == 0)
                {
                    decimal longAvgPrice = 0;
                    decimal shortAvgPrice = 0;
                    decimal.TryParse(data.LongAvgPrice, out longAvgPrice);
                    decimal.TryParse(data.ShortAvgPrice, out shortAvgPrice);
                    if (longAvgPrice > shortAvgPrice)
                        dayPL = avgPrice * -1;
                    else
                        dayPL = avgPrice * 1;

                    decimal pointValue = 0;
                    // If the point value does not parse, the signed average price is used
                    // unscaled.
                    if (decimal.TryParse(ii.PointValue, out pointValue))
                        dayPL *= pointValue;
                }
                else
                {
                    // With an open quantity, day PL is market value minus position cost;
                    // unparsable strings count as 0.
                    dayPL = positionVal - positionCost;
                }

                // An open cost of 0 (or unparsable) means no open PL: it is shown as "-" and
                // colored as zero.
                if (openCost == 0)
                    openPL = 0;
                else
                    openPL = positionVal - openCost;

                data.DayPL = dayPL;
                if (openCost == 0)
                    data.OpenPL = "-";
                else
                    data.OpenPL = ((double)openPL).ToString("N");

                // Color codes are 0 for zero, 1 for positive and 2 for negative; the grid's
                // bindings read ColorDayPL and ColorOpenPL.
                int ColorDayPL_ = 0;
                if (dayPL == 0)
                    ColorDayPL_ = 0;
                else if (dayPL > 0)
                    ColorDayPL_ = 1;
                else if (dayPL < 0)
                    ColorDayPL_ = 2;
                data.ColorDayPL = ColorDayPL_;

                int ColorOpenPL_ = 0;
                if (openPL == 0)
                    ColorOpenPL_ = 0;
                else if (openPL > 0)
                    ColorOpenPL_ = 1;
                else if (openPL < 0)
                    ColorOpenPL_ = 2;
                data.ColorOpenPL = ColorOpenPL_;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        //計算累計以該幣別為當日總損益
        private decimal CountTotalPL(string broker_acc)
        {
            // Returns the sum of DayPL over an account's open, shown rows, converted to the
            // account's currency where needed; any exception is logged and gives 0.
            try
            {
                decimal total_pl = 0;
                int count = 0;
                foreach (MarginData md in Common.marginData)
                {
                    if (md.BrokerID + "-" + md.Account == broker_acc)
                        count += 1;
                }

                // With several margin rows, the loop goes per margin currency and keeps only
                // positions already in that currency, so their PL is added as is and the totals of
                // all currencies are added together into one number.
                if (count > 1)
                {
                    //有使用多幣別
                    //該帳戶下每個幣別算一個庫存方總損益
                    foreach (MarginData md in Common.marginData)
                    {
                        if (md.BrokerID + "-" + md.Account != broker_acc)
                            continue;
                        string currency = md.CurrencyToClient;

                        foreach (PositionData positionData in Common.positionDatas)
                        {
                            if (positionData.BrokerID + "-" + positionData.Account != broker_acc)
                                continue;

                            if (positionData.CurrencyToClient != currency)
                                continue;

                            if (positionData.SumLongQty == 0 && positionData.SumShortQty == 0)
                                continue;

                            if (!positionData.IsShow)
                                continue;

                            Decimal positionPL = positionData.DayPL;
                            string currency_rate = TCoreAPI.Util.GetCurrencyExchangeRate(positionData.CurrencyToClient + "/" + currency);

                            if (currency != positionData.CurrencyToClient)
                            {
                                Decimal rate = 0;
                                if (Decimal.TryParse(currency_rate, out rate))
                                    positionPL *= rate;
                            }

                            total_pl += positionPL;
                        }
                    }
                }
                else
                {
                    // With a single margin row the target currency is that row's CurrencyToClient;
                    // with none it stays empty and every position goes through the rate lookup.
                    string currency = "";
                    foreach (MarginData md in Common.marginData)
                    {
                        if (md.BrokerID + "-" + md.Account != broker_acc)
                            continue;
                        currency = md.CurrencyToClient;
                    }

                    foreach (PositionData positionData in Common.positionDatas)
                    {
                        if (positionData.BrokerID + "-" + positionData.Account != broker_acc)
                            continue;

                        if (positionData.SumLongQty == 0 && positionData.SumShortQty == 0)
                            continue;

                        if (!positionData.IsShow)
                            continue;

                        Decimal positionPL = positionData.DayPL;
                        string currency_rate = TCoreAPI.Util.GetCurrencyExchangeRate(positionData.CurrencyToClient + "/" + currency);

                        if (currency != positionData.CurrencyToClient)
                        {
                            Decimal rate = 0;
                            if (Decimal.TryParse(currency_rate, out rate))
                                positionPL *= rate;
                        }

                        total_pl += positionPL;
                    }
                }

                return total_pl;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return 0;
            }
        }

        /// <summary>
        /// Fills a row's Greeks from the cache when it has none yet, by replaying the cached record
        /// through OnQuoteGreeks.
        /// </summary>
        private void UseQuoteDataGreeks(PositionData pd)
        {
            try
            {
                if (pd.QuoteDataGreeks == null && dict_quoteDataGreeks.ContainsKey(pd.Symbol))
                {
                    // The security type is derived from the symbol prefix: "TC.S." 1, "TC.F." 2,
                    // "TC.O." 3, otherwise 0; OnQuoteGreeks does not use it to pick rows.
                    int securityType = 0;
                    if (pd.Symbol.StartsWith("TC.S."))
                        securityType = 1;
                    else if (pd.Symbol.StartsWith("TC.F."))
                        securityType = 2;
                    else if (pd.Symbol.StartsWith("TC.O."))
                        securityType = 3;
                    // The replay updates every row with the same symbol, not just pd.
                    OnQuoteGreeks(dict_quoteDataGreeks[pd.Symbol], securityType);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Fills a row's prices from the cached quote when it has none yet; OnQuote sets QuoteData,
        /// so each row is replayed at most once.
        /// </summary>
        private void UseQuoteData(PositionData pd)
        {
            try
            {
                if (pd.QuoteData == null && dict_quoteData.ContainsKey(pd.Symbol))
                {
                    int securityType = 0;
                    if (pd.Symbol.StartsWith("TC.S."))
                        securityType = 1;
                    else if (pd.Symbol.StartsWith("TC.F."))
                        securityType = 2;
                    else if (pd.Symbol.StartsWith("TC.O."))
                        securityType = 3;
                    // The replay goes through OnQuote, so it also recalculates PL and may post new
                    // account totals.
                    OnQuote(dict_quoteData[pd.Symbol], securityType);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Refreshes UserControl5's shared view if it has been created.
        /// </summary>
        private void RefreshUserControl5View()
        {
            try
            {
                if (UserControl5.view != null)
                    UserControl5.view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion
        #region Button Event

        /// <summary>
        /// 清除條件按鈕
        /// </summary>
        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            // Empties all three popup filters and their snapshots, resets the product (column 4),
            // account (column 3) and currency header styles, hides the clear button and refreshes
            // the view.
            try
            {
                list_filter_symbol.Clear();
                list_filter_symbol_temp.Clear();
                if (list_filter_symbol.Count > 0)
                {
                    Style style = this.Resources["ProductColumnHeaderStyle2"] as Style;
                    // Columns 4 and 3 are addressed by position in Columns, so reordering the XAML
                    // columns changes which header gets the filter style.
                    myDataGrid.Columns[4].HeaderStyle = style;
                }
                else
                {
                    Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                    myDataGrid.Columns[4].HeaderStyle = style;
                }

                list_filter_brokerAcc.Clear();
                list_filter_brokerAcc_temp.Clear();
                if (list_filter_brokerAcc.Count > 0)
                {
                    Style style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                    myDataGrid.Columns[3].HeaderStyle = style;
                }
                else
                {
                    Style style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                    myDataGrid.Columns[3].HeaderStyle = style;
                }

                list_filter_currency.Clear();
                list_filter_currency_temp.Clear();
                if (list_filter_currency.Count > 0)
                {
                    // The currency column is found by comparing header text with the
                    // "PositionReport.k42" resource, so it depends on the current language
                    // resource.
                    foreach (var col in myDataGrid.Columns)
                    {
                        DataGridTextColumn dtc = col as DataGridTextColumn;
                        if (dtc != null)
                        {
                            if (dtc.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                            {
                                Style style = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                dtc.HeaderStyle = style;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    foreach (var col in myDataGrid.Columns)
                    {
                        DataGridTextColumn dtc = col as DataGridTextColumn;
                        if (dtc != null)
                        {
                            if (dtc.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                            {
                                Style style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                dtc.HeaderStyle = style;
                                break;
                            }
                        }
                    }
                }

                // Refresh reapplies FilterPosition, which now sees the emptied lists.
                btn_clearFilter.Visibility = Visibility.Hidden;
                if (view != null)
                    view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Only asks for a reload; the loading indicator is shown when
        /// "OrderManager_ShowLoadingPosition" comes back.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.INTERNAL, "", "ReloadPositionData");
        }

        /// <summary>
        /// Disables the reload button, shows the loading animation and starts a 10-second one-shot
        /// timeout unless one is already running.
        /// </summary>
        private void ShowReloadPosition()
        {
            btn_reload.IsEnabled = false;
            btn_reload.Content = Func.GetResource("PositionReport.k003", "Reloading...").ToString();
            stackPanel_loading.Visibility = Visibility.Visible;

            image_loading.GifSource = "pack://siteoforigin:,,,/" + Prop.AppDictionariesRPath + "Images/loading.gif";
            if (reloadTimer == null)
            {
                // Due time 10000 ms and period 0, so the callback runs once;
                // "OrderManager_PositionReloadOK" disposes it before it fires.
                reloadTimer = new System.Threading.Timer(ReloadTimeOut, null, (10000), 0);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the reload did not finish within 10 seconds.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            // Takes the timer and sets the field to null in one step, so the timer is disposed
            // once here and the next reload can start a new one.
            System.Threading.Timer timer = Interlocked.Exchange(ref reloadTimer, null);
            if (timer != null)
            {
                timer.Dispose();
            }
            // Shows the timeout message through the dispatcher, since this callback is not on the
            // UI thread.
            ShowQueryFaileMessageWindow((int)DialogWindow.MessageType.MSG_TYPE_8_RELOAD_POSITION_FAIL_TIMEOUT);
        }

        /// <summary>
        /// Shows a failure dialog on the UI thread and, after it closes, re-enables the reload
        /// button and hides the loading panel.
        /// </summary>
        void ShowQueryFaileMessageWindow(int msg_type)
        {
            // BeginInvoke lets this be called from the timer thread or a message handler alike.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                try
                {
                    DialogWindow dw = new DialogWindow(msg_type, true);
                    dw.Owner = Application.Current.MainWindow;
                    dw.ShowDialog();

                    // Runs only after ShowDialog returns, so the button stays disabled while the
                    // message is open.
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    stackPanel_loading.Visibility = Visibility.Hidden;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// After confirmation, sends close orders for every row currently in the grid, so rows
        /// hidden by filters are not closed.
        /// </summary>
        private void btn_allclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogWindow dw = new DialogWindow((int)DialogWindow.MessageType.MSG_TYPE_2_CLOSE_ALL_POS, true);
                dw.Owner = Application.Current.MainWindow;

                dw.ShowDialog();
                if (dw.DialogResult.HasValue && dw.DialogResult.Value)
                {
                    // Copies the items first because closing may change the view while looping;
                    // each row has its own try so one failure does not stop the rest.
                    foreach (PositionData pdata in myDataGrid.Items.Cast<PositionData>().ToList())
                    {
                        try
                        {
                            CancelPosition(pdata);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens the close dialog for the selected row, owned by this control's window or, when it
        /// has none, by the main window.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PositionData pdata = myDataGrid.SelectedItem as PositionData;
                ClosePositionWindow cpw = new ClosePositionWindow(pdata);
                Window window = Window.GetWindow(this);
                if (window == null)
                    cpw.Owner = Application.Current.MainWindow;
                else
                    cpw.Owner = window;
                cpw.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Chooses the close order type and sends one close order for a stock, or up to two for a
        /// future or option (long side and short side).
        /// </summary>
        private void CancelPosition(PositionData pdata, int price_type = 0, int tick = 0)
        {
            try
            {
                // Without a trade API the matrix defaults to "MARKET", so a market close is
                // chosen.
                string s_matrix = ToggleButtons.TradeAPI != null ? ToggleButtons.TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, 0).ToUpper() : "MARKET";
                s_matrix = s_matrix.ToUpper();//先強勢轉大寫

                int price_type_tmp = price_type;
                // A caller-given price_type other than 0 bypasses the matrix check.
                if (price_type == 0)
                {
                    // "MARKET" is tested first; "5LVLMKT" does not contain it and maps to 3, "BST"
                    // maps to 4.
                    if (s_matrix.Contains("MARKET"))
                    {
                        price_type_tmp = 0;
                    }
                    else if (s_matrix.Contains("5LVLMKT"))
                    {
                        price_type_tmp = 3;
                    }
                    else if (s_matrix.Contains("BST"))
                    {
                        price_type_tmp = 4;
                    }
                    else
                    {
                        // When none of the three is supported, a warning with the product name is
                        // shown and nothing is sent.
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { pdata.Symbol + " 平倉支援單別找不到 OrderTypeMatrix=" + s_matrix });
                        string s_product_name = QuoteAPI.GetSymbolName(pdata.Symbol);
                        new DialogWindow((int)DialogWindow.MessageType.MSG_TYPE_6_COMMON_WARNING, true)
                        {
                            Owner = I4Framework.Prop.MainWindow,
                            text1 = { Text = Func.GetResource("CloseAllPosition.k11", "Order type not support").ToString() + Environment.NewLine + "(" + s_product_name + ")" }
                        }.ShowDialog();

                        return;
                    }
                }

                // Stocks close AvailableAmount, not Qty, and only when both are positive;
                // otherwise the case is only logged.
                if (pdata.Symbol.StartsWith("TC.S."))      //產品若是股票
                {
                    if (pdata.Qty > 0 && pdata.AvailableAmount > 0)
                    {
                        int cancelQty = pdata.AvailableAmount;
                        int side = pdata.Side;  //0:none 1.sell 2.buy
                        CloseStockPosition(pdata, Math.Abs(cancelQty), side, price_type_tmp, tick);
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { pdata.Symbol + " 不可平倉 " + "Qty=" + pdata.Qty + " AvailableAmount=" + pdata.AvailableAmount });
                    }
                }
                else if (pdata.Symbol.StartsWith("TC.F.") || pdata.Symbol.StartsWith("TC.O."))     //產品若是期貨或選擇權
                {
                    // A row holding both long and short quantity gets two separate orders: side 1
                    // for SumLongQty and side 2 for SumShortQty.
                    if (pdata.SumLongQty > 0)
                    {
                        int cancelQty = pdata.SumLongQty;
                        int side = 1;  //0:none 1.sell 2.buy
                        CloseFutureOptionPosition(pdata, cancelQty, side, price_type_tmp, tick);
                    }
                    if (pdata.SumShortQty > 0)
                    {
                        int cancelQty = pdata.SumShortQty;
                        int side = 2;
                        CloseFutureOptionPosition(pdata, cancelQty, side, price_type_tmp, tick);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 股票平倉
        /// </summary>
        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            try
            {
                // Builds one stock close order; only quantity, side and price fields depend on the
                // arguments.
                TCTradeWrapperAPILib.NOPStock NOS = new TCTradeWrapperAPILib.NOPStock();

                string account = pdata.Account;
                string product = pdata.Product;
                string broker = pdata.BrokerID;

                NOS.Symbol = pdata.Symbol;
                NOS.BrokerID = broker;
                NOS.Account = account;
                NOS.OrderQty = qty;
                // Strategy comes from the "CancelPositionStrategy" app property, empty when unset.
                NOS.Strategy = Func.GetAppProperty("CancelPositionStrategy", "").ToString();
                NOS.UserKey1 = TCoreAPI.Member.MemberID;
                NOS.UserKey3 = "OrderTicket";

                // price_type 0 sends market with price "0"; 1 uses the opposite best price; 2
                // offsets the last trade price by ticks; 3 and 4 use the order types picked from
                // the matrix.
                switch (price_type)
                {
                    case 0:
                        NOS.OrderType = 1;
                        NOS.TimeInForce = 2;
                        NOS.Price = "0";    //市價
                        break;
                    case 1:
                        NOS.OrderType = 2;
                        NOS.TimeInForce = 1;
                        // Side 1 is priced at the bid and any other side at the ask.
                        if (side == 1)
                            NOS.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        else
                            NOS.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        break;
                    case 2:
                        NOS.OrderType = 2;
                        NOS.TimeInForce = 1;
                        Decimal price = 0;
                        Decimal.TryParse(pdata.TradingPrice, out price);
                        // Side 1 moves the last trade price tick steps down, other sides move it
                        // up; for example a trading price "100" with tick 2 asks GetPriceByTick
                        // for -2 ticks on side 1.
                        if (side == 1)
                            price = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, price, (-1) * tick);
                        else
                            price = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, price, tick);
                        NOS.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, price.ToString()).ToString();
                        break;
                    case 3:
                        NOS.OrderType = 22;
                        NOS.TimeInForce = 2;
                        NOS.Price = "0";
                        break;
                    case 4:
                        NOS.OrderType = 20;
                        NOS.TimeInForce = 2;
                        NOS.Price = "0";    //市價
                        break;
                }

                // Side 1 becomes NOS.Side 2 labeled "Sell", side 2 becomes NOS.Side 1 labeled
                // "Buy"; any other side leaves Side unset.
                string strSide = "";
                if (side == 1)
                {
                    NOS.Side = 2;   //平賣倉
                    strSide = "Sell";
                }
                else if (side == 2)
                {
                    NOS.Side = 1;    //平買倉
                    strSide = "Buy";
                }
                strSide += " Qty=" + qty;
                // UserKey2 holds compact JSON, for example {"MSG":"Sell Qty=5"}.
                JObject jsonObj = new JObject();
                jsonObj["MSG"] = strSide;
                NOS.UserKey2 = jsonObj.ToString(Newtonsoft.Json.Formatting.None);

                if (ToggleButtons.TradeAPI != null)
                {
                    // A zero or negative quantity stops here without sending.
                    if (NOS.OrderQty <= 0)
                        return;

                    int result = ToggleButtons.TradeAPI.NewOrder2(8, NOS);
                    Func.SystemLogger(Define.LogStatus.INFO, this, new string[] {
                            "[New Order]" +
                            "[Exchange]" + NOS.Exchange.ToString() +
                            "[Security]" + NOS.Security.ToString() +
                            "[Symbol]" + NOS.Symbol.ToString() +
                            "[BrokerID]" + NOS.BrokerID.ToString() +
                            "[Account]" + NOS.Account.ToString() +
                            "[OrderQty]" + NOS.OrderQty.ToString() +
                            "[UserKey1]" + NOS.UserKey1.ToString() +
                            "[UserKey2]" + NOS.UserKey2.ToString() +
                            "[Side]" + NOS.Side.ToString() +
                            "[OrderType]" + NOS.OrderType.ToString() +
                            "[Price]" + NOS.Price.ToString() +
                            "[StopPrice]" + NOS.StopPrice.ToString() +
                            "[TimeInForce]" + NOS.TimeInForce.ToString() +
                            "[ExtCommands]" + NOS.ExtCommands.ToString()
                        });

                    // A negative result is turned into a message with GetNewOrderErrorMsg and
                    // shown with the product name.
                    if (result < 0)
                    {
                        string s_product_name = ((TCQuoteWrapperAPILib.ITCQuoteAPIEx)TCoreService.ConnectChecker.QuoteAPI).GetSymbolName(NOS.Symbol);
                        string result_str = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[New Order] error message = " + result_str + " symbol = " + NOS.Symbol });
                        new DialogWindow((int)DialogWindow.MessageType.MSG_TYPE_6_COMMON_WARNING, true)
                        {
                            Owner = I4Framework.Prop.MainWindow,
                            text1 = { Text = result_str + Environment.NewLine + "(" + s_product_name + ")" }
                        }.ShowDialog();
                    }
                }
                else
                {
                    // With no trade API, the order object is sent as an external message instead.
                    Func.SendMessage(this, Define.MessageType.EXTERNAL, NOS, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 期貨 & 選擇權平倉
        /// </summary>
        private void CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            // Closes a future or option position, splitting off any part above the closable
            // quantity into a second order with a different PositionEffect.
            try
            {
                string account = pdata.Account;
                string product = pdata.Product;
                string broker = pdata.BrokerID;

                TCTradeWrapperAPILib.NOPFutOpt NOS = new TCTradeWrapperAPILib.NOPFutOpt();

                NOS.Symbol = pdata.Symbol;
                NOS.BrokerID = broker;
                NOS.Account = account;
                NOS.Strategy = Func.GetAppProperty("CancelPositionStrategy", "").ToString();
                NOS.UserKey1 = TCoreAPI.Member.MemberID;
                NOS.UserKey3 = "OrderTicket";


                switch (price_type)
                {
                    case 0:
                        NOS.OrderType = 1;

                        // The market case asks the trade API for its order-type matrix each time;
                        // it is also logged for tracing.
                        string matrix = ToggleButtons.TradeAPI.GetOrderTypeMatrix(broker, account, NOS.Symbol, 0);
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] {
                            "[CloseFutureOptionPosition] " +
                            "brokerid=" + broker + " account=" + account + " symbol=" + NOS.Symbol + " result=" + matrix
                        });

                        // Parses "TYPE:TIF,TIF;..." into the shared
                        // ToggleButtons.dict_orderTypeMatrix, overwriting existing keys. Example:
                        // "MARKET:IOC,FOK;LIMIT:ROD" gives MARKET [IOC, FOK], so TIF 2 is chosen.
                        // A segment without ':' throws at vs[1], and the outer catch ends the
                        // method without sending.
                        string[] matrixs = matrix.Split(';');
                        foreach (string m in matrixs)
                        {
                            if (m != "")
                            {
                                string[] vs = m.Split(':');
                                List<string> list = vs[1].Split(',').ToList();
                                ToggleButtons.dict_orderTypeMatrix[vs[0]] = list;
                            }
                        }

                        // ROD is preferred, then IOC, then FOK, mapping to 1, 2 and 3; with no
                        // MARKET entry TimeInForce keeps its default.
                        if (ToggleButtons.dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> list = ToggleButtons.dict_orderTypeMatrix["MARKET"];
                            if (list.Contains("ROD"))
                            {
                                NOS.TimeInForce = 1;
                            }
                            else if (list.Contains("IOC"))
                            {
                                NOS.TimeInForce = 2;
                            }
                            else if (list.Contains("FOK"))
                            {
                                NOS.TimeInForce = 3;
                            }
                        }

                        NOS.Price = "0";    //市價
                        break;
                    case 1:
                        NOS.OrderType = 2;
                        NOS.TimeInForce = 1;
                        if (side == 1)
                            NOS.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        else
                            NOS.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        break;
                    case 2:
                        NOS.OrderType = 2;
                        NOS.TimeInForce = 1;
                        Decimal price = 0;
                        Decimal.TryParse(pdata.TradingPrice, out price);
                        if (side == 1)
                            price = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, price, (-1) * tick);
                        else
                            price = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, price, tick);
                        NOS.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, price.ToString()).ToString();
                        break;
                    case 3:
                        NOS.OrderType = 22;
                        NOS.TimeInForce = 2;
                        NOS.Price = "0";
                        break;
                    case 4:
                        NOS.OrderType = 20;
                        NOS.TimeInForce = 2;
                        NOS.Price = "0";    //市價
                        break;
                }

                string strSide = "";
                if (side == 1)
                {
                    NOS.Side = 2;   //平賣倉
                    strSide = "Sell";
                }
                else if (side == 2)
                {
                    NOS.Side = 1;    //平買倉
                    strSide = "Buy";
                }
                strSide += " Qty=" + qty;
                JObject jsonObj = new JObject();
                jsonObj["MSG"] = strSide;
                NOS.UserKey2 = jsonObj.ToString(Newtonsoft.Json.Formatting.None);

                // Long closes are limited by SumLongQty; short closes by SumShortQty minus
                // Covered.
                int sumQty = 0;     //庫存多空總量
                if (side == 1)       //部位平倉為多方
                    sumQty = pdata.SumLongQty;
                else
                    sumQty = pdata.SumShortQty - pdata.Covered;
                // When qty exceeds the limit, the first order uses PositionEffect 4 for the limit
                // and the second uses 11 for the remainder. From CancelPosition a short close of 7
                // with Covered 2 sends 5 and then 2.
                if (qty > sumQty)
                {
                    //先平倉
                    NOS.PositionEffect = 4;
                    NOS.OrderQty = sumQty;
                    NOS.SlicedType = 0;
                    NOS.DiscloseQty = 0;

                    // For "TC.O.SSE" symbols, orders above 10 (price_type 1 or 2) or above 5
                    // (other types) get SlicedType 1 with that DiscloseQty; for example 12 at
                    // market gives DiscloseQty 5.
                    if (NOS.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if (NOS.OrderQty > 10)
                            {
                                NOS.SlicedType = 1;
                                NOS.DiscloseQty = 10;
                            }
                        }
                        else
                        {
                            if (NOS.OrderQty > 5)
                            {
                                NOS.SlicedType = 1;
                                NOS.DiscloseQty = 5;
                            }
                        }
                    }

                    // Each leg is sent only if the trade API exists and its quantity is positive,
                    // so a zero limit sends only the second leg.
                    if (ToggleButtons.TradeAPI != null && NOS.OrderQty > 0)
                    {
                        int result = ToggleButtons.TradeAPI.NewOrder2(9, NOS);
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] {
                            "[New Order]" +
                            " ●[Symbol]" + NOS.Symbol.ToString() +
                            " ●[BrokerID]" + NOS.BrokerID.ToString() +
                            " ●[Account]" + NOS.Account.ToString() +
                            " ●[OrderQty]" + NOS.OrderQty.ToString() +
                            " ●[UserKey1]" + NOS.UserKey1.ToString() +
                            " ●[UserKey2]" + NOS.UserKey2.ToString() +
                            " ●[UserKey3]" + NOS.UserKey3.ToString() +
                            " ●[Side]" + NOS.Side.ToString() +
                            " ●[OrderType]" + NOS.OrderType.ToString() +
                            " ●[PositionEffect]" + NOS.PositionEffect.ToString() +
                            " ●[TimeInForce]" + NOS.TimeInForce.ToString() +
                            " ●[Price]" + NOS.Price.ToString() +
                            " ●[ChasePrice]" + NOS.ChasePrice.ToString() +
                            " ●[StopPrice]" + NOS.StopPrice.ToString() +
                            " ●[TouchPrice]" + NOS.TouchPrice.ToString() +
                            " ●[TouchField]" + NOS.TouchField.ToString() +
                            " ●[TouchCondition]" + NOS.TouchCondition.ToString() +
                            " ●[GroupType]" + NOS.GroupType.ToString() +
                            " ●[GroupID]" + NOS.GroupID.ToString() +
                            " ●[ExtCommands]" + NOS.ExtCommands.ToString() +
                            " ●[Synthetic]" + NOS.Synthetic.ToString()
                        });

                        if (result < 0)
                        {
                            string s_product_name = QuoteAPI.GetSymbolName(NOS.Symbol);
                            string result_str = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[New Order] error message = " + result_str + " symbol = " + NOS.Symbol });
                            new DialogWindow((int)DialogWindow.MessageType.MSG_TYPE_6_COMMON_WARNING, true)
                            {
                                Owner = I4Framework.Prop.MainWindow,
                                text1 = { Text = result_str + Environment.NewLine + "(" + s_product_name + ")" }
                            }.ShowDialog();
                        }
                    }

                    //再委託
                    NOS.PositionEffect = 11;
                    // The second leg reuses the same order object, so every field not reset here
                    // carries over from the first leg.
                    NOS.OrderQty = qty - sumQty;
                    NOS.SlicedType = 0;
                    NOS.DiscloseQty = 0;

                    if (NOS.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if (NOS.OrderQty > 10)
                            {
                                NOS.SlicedType = 1;
                                NOS.DiscloseQty = 10;
                            }
                        }
                        else
                        {
                            if (NOS.OrderQty > 5)
                            {
                                NOS.SlicedType = 1;
                                NOS.DiscloseQty = 5;
                            }
                        }
                    }

                    if (ToggleButtons.TradeAPI != null && NOS.OrderQty > 0)
                    {
                        int result = ToggleButtons.TradeAPI.NewOrder2(9, NOS);
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] {
                            "[New Order]" +
                            " ●[Symbol]" + NOS.Symbol.ToString() +
                            " ●[BrokerID]" + NOS.BrokerID.ToString() +
                            " ●[Account]" + NOS.Account.ToString() +
                            " ●[OrderQty]" + NOS.OrderQty.ToString() +
                            " ●[UserKey1]" + NOS.UserKey1.ToString() +
                            " ●[UserKey2]" + NOS.UserKey2.ToString() +
                            " ●[UserKey3]" + NOS.UserKey3.ToString() +
                            " ●[Side]" + NOS.Side.ToString() +
                            " ●[OrderType]" + NOS.OrderType.ToString() +
                            " ●[PositionEffect]" + NOS.PositionEffect.ToString() +
                            " ●[TimeInForce]" + NOS.TimeInForce.ToString() +
                            " ●[Price]" + NOS.Price.ToString() +
                            " ●[ChasePrice]" + NOS.ChasePrice.ToString() +
                            " ●[StopPrice]" + NOS.StopPrice.ToString() +
                            " ●[TouchPrice]" + NOS.TouchPrice.ToString() +
                            " ●[TouchField]" + NOS.TouchField.ToString() +
                            " ●[TouchCondition]" + NOS.TouchCondition.ToString() +
                            " ●[GroupType]" + NOS.GroupType.ToString() +
                            " ●[GroupID]" + NOS.GroupID.ToString() +
                            " ●[ExtCommands]" + NOS.ExtCommands.ToString() +
                            " ●[Synthetic]" + NOS.Synthetic.ToString()
                        });

                        if (result < 0)
                        {
                            string s_product_name = QuoteAPI.GetSymbolName(NOS.Symbol);
                            string result_str = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[New Order] error message = " + result_str + " symbol = " + NOS.Symbol });
                            new DialogWindow((int)DialogWindow.MessageType.MSG_TYPE_6_COMMON_WARNING, true)
                            {
                                Owner = I4Framework.Prop.MainWindow,
                                text1 = { Text = result_str + Environment.NewLine + "(" + s_product_name + ")" }
                            }.ShowDialog();
                        }
                    }
                }
                else
                {
                    // When qty fits within the limit, a single order with PositionEffect 4 is sent
                    // for the whole quantity.
                    NOS.PositionEffect = 4;
                    NOS.OrderQty = qty;
                    NOS.SlicedType = 0;
                    NOS.DiscloseQty = 0;

                    if (NOS.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if (NOS.OrderQty > 10)
                            {
                                NOS.SlicedType = 1;
                                NOS.DiscloseQty = 10;
                            }
                        }
                        else
                        {
                            if (NOS.OrderQty > 5)
                            {
                                NOS.SlicedType = 1;
                                NOS.DiscloseQty = 5;
                            }
                        }
                    }

                    if (ToggleButtons.TradeAPI != null && NOS.OrderQty > 0)
                    {
                        int result = ToggleButtons.TradeAPI.NewOrder2(9, NOS);
                        Func.SystemLogger(Define.LogStatus.INFO, this, new string[] {
                            "[New Order]" +
                            " ●[Symbol]" + NOS.Symbol.ToString() +
                            " ●[BrokerID]" + NOS.BrokerID.ToString() +
                            " ●[Account]" + NOS.Account.ToString() +
                            " ●[OrderQty]" + NOS.OrderQty.ToString() +
                            " ●[UserKey1]" + NOS.UserKey1.ToString() +
                            " ●[UserKey2]" + NOS.UserKey2.ToString() +
                            " ●[UserKey3]" + NOS.UserKey3.ToString() +
                            " ●[Side]" + NOS.Side.ToString() +
                            " ●[OrderType]" + NOS.OrderType.ToString() +
                            " ●[PositionEffect]" + NOS.PositionEffect.ToString() +
                            " ●[TimeInForce]" + NOS.TimeInForce.ToString() +
                            " ●[Price]" + NOS.Price.ToString() +
                            " ●[ChasePrice]" + NOS.ChasePrice.ToString() +
                            " ●[StopPrice]" + NOS.StopPrice.ToString() +
                            " ●[TouchPrice]" + NOS.TouchPrice.ToString() +
                            " ●[TouchField]" + NOS.TouchField.ToString() +
                            " ●[TouchCondition]" + NOS.TouchCondition.ToString() +
                            " ●[GroupType]" + NOS.GroupType.ToString() +
                            " ●[GroupID]" + NOS.GroupID.ToString() +
                            " ●[ExtCommands]" + NOS.ExtCommands.ToString() +
                            " ●[Synthetic]" + NOS.Synthetic.ToString()
                        });

                        if (result < 0)
                        {
                            string s_product_name = QuoteAPI.GetSymbolName(NOS.Symbol);
                            string result_str = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                            Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { "[New Order] error message = " + result_str + " symbol = " + NOS.Symbol });
                            new DialogWindow((int)DialogWindow.MessageType.MSG_TYPE_6_COMMON_WARNING, true)
                            {
                                Owner = I4Framework.Prop.MainWindow,
                                text1 = { Text = result_str + Environment.NewLine + "(" + s_product_name + ")" }
                            }.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Display index of the last right-clicked column, used by the Freeze menu item; -1 means
        /// none.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Left click on a cell toggles the selected row's IsFilter; a click on a header or outside
        /// any cell clears the selection.
        /// </summary>
        void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                // Walks up from the clicked element until a cell or header is found, or the root
                // is passed.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }

                if (dep is DataGridCell)
                {
                    PositionData tdata = myDataGrid.SelectedItem as PositionData;
                    if (tdata != null)
                    {
                        tdata.IsFilter = !tdata.IsFilter;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// Single entry point for registered framework messages; Group is the message name and
        /// MsgData its payload.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Payload is a DialogWindow message type number; a non-numeric payload is ignored.
                if (Group.ToString() == "OrderManager_ShowQueryPositionFailMsgWindow")
                {
                    int msg_type = 0;
                    if (int.TryParse(MsgData.ToString(), out msg_type))
                        ShowQueryFaileMessageWindow(msg_type);
                }
                else
                if (Group.ToString() == "OrderManager_ShowLoadingPosition")
                {
                    ShowReloadPosition();
                }
                else
                if (Group.ToString() == "TCoreAPI_OnSymbolLookupUpdate")
                {
                    // Fills in missing product names once symbol lookup data has been updated.
                    foreach (PositionData positionData in Common.positionDatas)
                    {
                        if (positionData.ProductName == "")
                            positionData.ProductName = ((TCQuoteWrapperAPILib.ITCQuoteAPIEx)TCoreService.ConnectChecker.QuoteAPI).GetSymbolName(positionData.Symbol);
                    }
                }
                else
                if (Group.ToString() == "OrderManager_PositionReloadOK")
                {
                    // Cancels the pending timeout so ReloadTimeOut does not show a failure after a
                    // successful reload.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }

                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("PositionReport.k002", "Reload").ToString();
                    stackPanel_loading.Visibility = Visibility.Hidden;
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // An empty payload clears the symbol list for FilterPosition; otherwise it is
                    // a comma-separated symbol list.
                    string s = MsgData.ToString();
                    if (s == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> list_filter_symbol = s.Split(',').ToList();
                        SetFilter(list_filter_symbol);
                    }
                }
                else if (Group.ToString() == "OrderManager_EnableAnalysisAll")
                {
                    string s = MsgData.ToString();
                    // Only "1" turns the flag on; any other payload turns it off.
                    sodata.EnableAnalysisAll = s == "1" ? true : false;
                }
                else if (Group.ToString() == "OrderManager_RefreshPositionData" || Group.ToString() == "OrderManager_RefreshData")
                {
                    // Each new symbol is subscribed once for quotes and, except stocks, for
                    // Greeks; already-subscribed symbols, or all symbols while QuoteAPI is null,
                    // get cached data replayed instead.
                    foreach (PositionData pd in Common.positionDatas.ToList())
                    {
                        if (QuoteAPI == null || m_subSymbolList.Contains(pd.Symbol))
                        {
                            UseQuoteData(pd);
                            UseQuoteDataGreeks(pd);
                            continue;
                        }
                        m_subSymbolList.Add(pd.Symbol);
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, pd.Symbol);
                        if (!pd.Symbol.StartsWith("TC.S."))
                            TCoreAPI.Quote.SubGreeks(QuoteAPI, pd.Symbol, "");
                    }

                    // An instance bound to a group acts on the rest of this message only when the
                    // payload equals its groupID; subscriptions above still happen for every
                    // instance.
                    if (groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                            return;
                        else
                        {
                            string s = MsgData.ToString();
                            if (s != groupID)
                                return;
                        }
                    }

                    // IsAnalysisAll becomes true only when at least one visible row has
                    // EnableAnalysis and every such row has IsAnalysis; the loop stops at the
                    // first one that does not.
                    sodata.IsAnalysisAll = false;
                    if (myDataGrid.Items.Count > 0)
                    {
                        bool isAnalysisAll = true;
                        int count = 0;
                        foreach (PositionData pData in myDataGrid.Items)
                        {
                            if (pData.EnableAnalysis)
                            {
                                count++;
                                if (!pData.IsAnalysis)
                                {
                                    isAnalysisAll = false;
                                    break;
                                }
                            }
                        }
                        if (count > 0)
                            sodata.IsAnalysisAll = isAnalysisAll;
                    }

                    if (view != null)
                        view.Refresh();
                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // Changes the shared product-type toggle read by FilterPosition; the view is
                    // not refreshed here.
                    ToggleButtons.productType = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_PositionFreezeColumn")
                {
                    // Payload must be a number; anything else throws and is logged.
                    myDataGrid.FrozenColumnCount = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_PositionColumnIndex")
                {
                    // The handler is detached while restoring so the restore itself does not save
                    // the layout again column by column.
                    myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    Common.RestoreDataGridColumnInfo(myDataGrid, "OrderManager_PositionColumnIndex", this);
                    myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                }
                else if (Group.ToString() == "OrderManager_ReCalcPL")
                {
                    // Recalculates every row of the given broker-account, then posts its totals.
                    string broker_acc = MsgData.ToString();
                    foreach (PositionData pdata in Common.positionDatas)
                    {
                        if (pdata.BrokerID + "-" + pdata.Account == broker_acc)
                            CalculatePL(pdata);
                    }
                    SendTotalPLToMargin(broker_acc);
                }
                else if (Group.ToString() == "OrderManager_AddAllPosition")
                {
                    // Marks each enabled, not yet analyzed visible row as analyzed and sends only
                    // those rows; the list may be empty.
                    List<PositionData> list = new List<PositionData>();
                    foreach (PositionData pData in myDataGrid.Items)
                    {
                        if (pData.EnableAnalysis)
                        {
                            if (!pData.IsAnalysis)
                            {
                                pData.IsAnalysis = true;
                                list.Add(pData);
                            }
                        }
                    }
                    Func.SendMessage(this, Define.MessageType.EXTERNAL, list, "OrderManager_PositionAddAnalysis");
                    sodata.IsAnalysisAll = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds the grid's context menu; each item's Tag (1 to 5) selects the branch in
        /// subitem_Click, and item 0 must stay the freeze item because the opening handler relabels
        /// Items[0].
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu cm = new ContextMenu();

            try
            {
                MenuItem mi = new MenuItem();
                mi.Header = Func.GetResource("TradeReport.k60", "").ToString();
                mi.Tag = 1;
                mi.FontSize = 14;
                mi.Click += new RoutedEventHandler(subitem_Click);

                System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
                img.Height = 16;
                img.Width = 16;
                mi.Icon = img;

                cm.Items.Add(mi);

                mi = new MenuItem();
                mi.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                mi.Tag = 2;
                mi.FontSize = 14;
                mi.Click += new RoutedEventHandler(subitem_Click);

                img = new System.Windows.Controls.Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/tool.png", System.Drawing.Imaging.ImageFormat.Png);
                img.Height = 16;
                img.Width = 16;
                mi.Icon = img;

                cm.Items.Add(mi);

                MenuItem mi2 = new MenuItem();
                mi2.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                mi2.Tag = 3;
                mi2.FontSize = 14;
                mi2.Click += new RoutedEventHandler(subitem_Click);

                img = new System.Windows.Controls.Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/csv.png", System.Drawing.Imaging.ImageFormat.Png);
                img.Height = 16;
                img.Width = 16;
                mi2.Icon = img;

                cm.Items.Add(mi2);

                mi = new MenuItem();
                mi.Header = Func.GetResource("PositionReport.k88", "Order Box").ToString();
                mi.Tag = 4;
                mi.FontSize = 14;
                mi.Click += new RoutedEventHandler(subitem_Click);

                img = new System.Windows.Controls.Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/order_box.png", System.Drawing.Imaging.ImageFormat.Png);
                img.Height = 16;
                img.Width = 16;
                mi.Icon = img;

                cm.Items.Add(mi);


                // Tag 5 uses the row remembered by the last right click rather than the selection.
                MenuItem miFlash = new MenuItem();
                miFlash.Header = Func.GetResource("PositionReport.Menu.k01", "Flash").ToString();
                miFlash.Tag = 5;
                miFlash.FontSize = 14;

                img = new System.Windows.Controls.Image();
                img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png);
                img.Height = 16;
                img.Width = 16;
                miFlash.Icon = img;

                miFlash.Click += new RoutedEventHandler(subitem_Click);
                cm.Items.Add(miFlash);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            return cm;
        }

        /// <summary>
        /// Row under the last right click, reset at the start of each right click; read by the Tag
        /// 5 menu item.
        /// </summary>
        PositionData temp_position_data = null;
        /// <summary>
        /// Records, before the context menu opens, which column and which row were right-clicked.
        /// </summary>
        void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                temp_position_data = null;
                DependencyObject dep = (DependencyObject)e.OriginalSource;

                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return;

                // A header click records only the column; temp_position_data stays null.
                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader header = dep as DataGridColumnHeader;
                    frozenColumnIndex = header.DisplayIndex;
                }
                else if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;

                    // Walks further up from the cell to its row to find the item behind it.
                    while ((dep != null) && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }
                    DataGridRow row = dep as DataGridRow;
                    if (row != null)
                    {
                        // The container index is used against myDataGrid.Items, the view order; a
                        // row not found gives -1 and the indexer throws, which is logged.
                        int index = FindRowIndex(row);
                        PositionData pdata = myDataGrid.Items[index] as PositionData;
                        if (pdata != null)
                        {
                            temp_position_data = pdata;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Returns the row's index in its owning grid's generated containers.
        /// </summary>
        int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        /// <summary>
        /// Runs the context menu command chosen by the MenuItem's Tag.
        /// </summary>
        void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem subitem = sender as MenuItem;
                switch (int.Parse(subitem.Tag.ToString()))
                {
                    case 1:
                        // Toggles freezing: when columns are frozen the count becomes 0; otherwise
                        // it becomes the right-clicked display index plus 1, for example 2 gives 3
                        // frozen columns.
                        if (myDataGrid.FrozenColumnCount > 0)
                            frozenColumnIndex = -1;
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        // Saves the count and broadcasts it so other position views can follow.
                        Func.SetAppCommonProperty("OrderManager_PositionFrozenColumn", myDataGrid.FrozenColumnCount.ToString(), false);
                        Func.SendMessage(this, Define.MessageType.EXTERNAL, myDataGrid.FrozenColumnCount, "OrderManager_PositionFrozenColumn");
                        break;
                    case 2:
                        ShowSettingWindow();
                        break;
                    case 3:
                        // Exports the grid contents to CSV under the "Position" name.
                        Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k623", "Position").ToString(), 2);
                        break;
                    case 4:
                        // Opens the order box on the selected row with side 1 and type 1.
                        PositionData pd = myDataGrid.SelectedItem as PositionData;
                        if (pd != null)
                        {
                            ShowOrderBox(pd, 1, 1);
                        }
                        break;
                    // Sends the right-clicked symbol to the symbol list when there is one, and
                    // starts the app in every case, with an empty symbol after "?" when none was
                    // recorded.
                    case 5:
                        string symbol = "";
                        if (temp_position_data != null)
                        {
                            symbol = temp_position_data.Symbol;
                        }
                        if (symbol != "")
                        {
                            TCoreAPI.DataObject dataObject = new TCoreAPI.DataObject();
                            dataObject.Symbol = symbol;
                            Func.SendMessage(this, Define.MessageType.EXTERNAL, dataObject, "I4_AddSymbol");
                        }
                        Func.SendMessage(Application.Current, Define.MessageType.EXTERNAL, "A00026?" + symbol, "I4_ExecApp");
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens the modal column settings dialog, which reads and writes
        /// ColumnSettingWindow.colDatas.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow cw = new ColumnSettingWindow(this);
                cw.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Applies the check boxes from ColumnSettingWindow.colDatas to column visibility, then
        /// saves the layout.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var col in myDataGrid.Columns)     //COLUMN有多種類型需分別做處理。
                {
                    DataGridTextColumn dtc = col as DataGridTextColumn;
                    if (dtc != null)
                    {
                        foreach (ColumnData colData in ColumnSettingWindow.colDatas)
                        {
                            // Columns are matched by header text; a column with an empty header is
                            // matched to the "Quote.k19" K-Bar resource name; columns with no
                            // match keep their visibility.
                            if (dtc.Header.ToString() == colData.Name)
                            {
                                dtc.Visibility = colData.Check
                                ? Visibility.Visible
                                : Visibility.Collapsed;
                                break;
                            }
                            else if (dtc.Header.ToString() == "" && colData.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                dtc.Visibility = colData.Check
                                ? Visibility.Visible
                                : Visibility.Collapsed;
                                break;
                            }
                        }
                        // Text columns are handled fully above, so the template-column check is
                        // skipped for them.
                        continue;
                    }
                    DataGridTemplateColumn dtc2 = col as DataGridTemplateColumn;
                    if (dtc2 != null)
                    {
                        foreach (ColumnData colData in ColumnSettingWindow.colDatas)
                        {
                            if (dtc2.Header.ToString() == colData.Name)
                            {
                                dtc2.Visibility = colData.Check
                                ? Visibility.Visible
                                : Visibility.Collapsed;
                                break;
                            }
                            else if (dtc2.Header.ToString() == "" && colData.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                dtc2.Visibility = colData.Check
                                ? Visibility.Visible
                                : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }

                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Saves visibility (1 or 0) and display index for each text or template column, in Columns
        /// order, as two comma-separated app properties.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> list_visible = new List<int>();
                List<int> list_displayIndex = new List<int>();

                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn dtc = col as DataGridTextColumn;
                    if (dtc != null)
                    {
                        list_visible.Add(dtc.Visibility == Visibility.Visible ? 1 : 0);
                        list_displayIndex.Add(dtc.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn dtc2 = col as DataGridTemplateColumn;
                        if (dtc2 != null)
                        {
                            list_visible.Add(dtc2.Visibility == Visibility.Visible ? 1 : 0);
                            list_displayIndex.Add(dtc2.DisplayIndex);
                        }
                    }
                }
                // Example: three columns with the second hidden and the first two swapped save
                // "1,0,1" and "1,0,2".
                Func.SetAppCommonProperty("OrderManager_PositionColumnVisibleNew", string.Join<int>(",", list_visible.ToArray()), false);
                Func.SetAppCommonProperty("OrderManager_PositionColumnIndexNew", string.Join<int>(",", list_displayIndex.ToArray()), false); //第幾個欄位
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Restores the layout saved by SaveColumnSetting; positions in the lists match Columns
        /// order only when every column is a text or template column.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                var visible = Func.GetAppCommonProperty("OrderManager_PositionColumnVisibleNew", "").ToString();
                var displayIndex = Func.GetAppCommonProperty("OrderManager_PositionColumnIndexNew", "").ToString();
                if (visible != "")
                {
                    var arrVisible = visible.Split(',');
                    var listVisible = new List<string>(arrVisible);
                    // When fewer values were saved than there are columns, new columns are added
                    // as hidden and appended at the end: with 3 saved and 5 columns, "0" is added
                    // twice and ",3,4" appended to the display order.
                    if (listVisible.Count < myDataGrid.Columns.Count)
                    {
                        for (var i = 1; i <= myDataGrid.Columns.Count - arrVisible.Length; i++)
                        {
                            listVisible.Add("0");
                            displayIndex += "," + (arrVisible.Length - 1 + i);
                        }
                    }
                    foreach (var col in myDataGrid.Columns)
                    {
                        DataGridTextColumn dtc = col as DataGridTextColumn;
                        if (dtc != null)
                        {
                            // Only text columns get their saved visibility back; template columns
                            // keep theirs.
                            int i = myDataGrid.Columns.IndexOf(dtc);
                            if (listVisible.Count > i)
                            {
                                if (listVisible[i] == "0")
                                    dtc.Visibility = Visibility.Collapsed;
                                else
                                    dtc.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }

                if (displayIndex != "")
                {
                    // Inverts the saved list from "column to position" into "position to column".
                    // Example: "2,0,1" gives [1, 2, 0], so column 1 goes to position 0, column 2
                    // to 1 and column 0 to 2. A duplicated or out-of-range index throws and is
                    // logged.
                    var arrDisplayIndex = displayIndex.Split(',');
                    var intDsiplayIndex = new int[arrDisplayIndex.Length];
                    for (var i = 0; i < arrDisplayIndex.Length; i++)
                        intDsiplayIndex[int.Parse(arrDisplayIndex[i])] = i;
                    for (var i = 0; i < intDsiplayIndex.Length; i++)
                    {
                        // Positions are assigned from 0 upward, so each move shifts only columns
                        // that have not been placed yet.
                        if (myDataGrid.Columns.Count > intDsiplayIndex[i])
                            myDataGrid.Columns[intDsiplayIndex[i]].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        /// <summary>
        /// Relabels the first context menu item as "Release Column" or "Freeze Column" depending on
        /// whether columns are frozen.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();

                        System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                        img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png);
                        img.Height = 18;
                        img.Width = 18;
                        mi.Icon = img;
                    }
                    else
                    {
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();

                        System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                        img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
                        img.Height = 18;
                        img.Width = 18;
                        mi.Icon = img;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// On the first load sets up filtering, Tag-driven column visibility, the context menu and
        /// the saved layout; on every load refreshes the view.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // The "TargetSymbolList" property has the same comma-separated format as the
                    // "OrderManager_SetFilter" payload.
                    string symbol_str = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (symbol_str == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> list_filter_symbol = symbol_str.Split(',').ToList();
                        SetFilter(list_filter_symbol);
                    }

                    try
                    {
                        // Tag format is "flag:indices" or just "indices"; a flag of "0" hides the
                        // button row. For example "0:1,3" hides the buttons and shows only columns
                        // 1 and 3.
                        if (this.Tag != null)
                        {
                            string tg = this.Tag.ToString();
                            string[] strs = new string[0];
                            // An empty index part after ':' leaves strs empty, which keeps every
                            // column's visibility as it is.
                            if (tg.IndexOf(":") > 0)
                            {
                                string[] strs1 = tg.Split(':');
                                if (strs1[0] == "0")
                                    grid_buttons.Visibility = Visibility.Collapsed;
                                if (strs1[1].Trim() != "")
                                    strs = strs1[1].Split(',');
                            }
                            else
                                strs = tg.Split(',');

                            if (strs.Length > 0)
                            {
                                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                                {
                                    if (strs.Contains(i.ToString()))
                                        myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                    else
                                        myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                        // The menu is created here rather than in the constructor, and the opening
                        // handler relies on Items[0] being its freeze item.
                        myDataGrid.ContextMenu = CreateContentMenu();
                        myDataGrid.ContextMenuOpening += new ContextMenuEventHandler(myDataGrid_ContextMenuOpening);
                        // Runs after the Tag-based visibility, so saved visibility for text
                        // columns overrides it when a saved setting exists.
                        RestoreColumnSetting();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }

                if (view != null)
                    view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region Filter
        /// <summary>
        /// Installs the view filter on the UI thread; the symbol list is captured by the lambda and
        /// used until the next SetFilter call.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            if (view != null)
            {
                // BeginInvoke is used because the call may come from a message handler; assigning
                // Filter reapplies it to all rows.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    try
                    {
                        view.Filter = item => FilterPosition(item, list_symbol);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }));
            }
        }

        /// <summary>
        /// Decides whether one row is shown: group account membership and IsShow first, then the
        /// three popup filters, then the product-type toggle with the optional symbol list.
        /// </summary>
        private bool FilterPosition(object item, List<string> list_symbol)
        {
            PositionData data = item as PositionData;
            // Rows are hidden when their broker-account is not in the current group's account
            // list, or when the group key itself is missing.
            if (data == null || !data.IsShow || !Common.dict_groupID_showAcc.ContainsKey(groupID) || !Common.dict_groupID_showAcc[groupID].Contains(data.BrokerID + "-" + data.Account))
                return false;
            // An empty popup list means no restriction for that dimension; a non-empty list must
            // contain the row's value.
            if ((list_filter_symbol.Count > 0 && !list_filter_symbol.Contains(data.Symbol))
                || (list_filter_brokerAcc.Count > 0 && !list_filter_brokerAcc.Contains(data.BrokerID + "-" + data.Account))
                || (list_filter_currency.Count > 0 && !list_filter_currency.Contains(data.CurrencyToClient)))
                return false;

            // ALL, STOCK and FUTURE decide by symbol prefix without looking at the symbol list.
            if (ToggleButtons.productType == (int)Common.ProductType.ALL)
                return true;
            if (ToggleButtons.productType == (int)Common.ProductType.STOCK)
                return data.Symbol.Contains("TC.S.");
            if (ToggleButtons.productType == (int)Common.ProductType.FUTURE)
                return data.Symbol.Contains("TC.F.");
            // With no symbol list, only ALL_IN_LISTSYMBOL shows anything, and then only "TC.O."
            // and "TC.F." rows.
            if (list_symbol == null || list_symbol.Count == 0)
                return ToggleButtons.productType == (int)Common.ProductType.ALL_IN_LISTSYMBOL && (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F."));

            // A symbol is matched by its first four or first three dot-separated parts:
            // "TC.O.A.B.C" is in the list if it holds "TC.O.A.B" or "TC.O.A"; symbols with fewer
            // than four parts are hidden.
            string[] items = data.Symbol.Split('.');
            if (items.Length < 4)
                return false;
            bool inList = list_symbol.Contains(string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], items[3])) || list_symbol.Contains(string.Format("{0}.{1}.{2}", items[0], items[1], items[2]));
            // ALL_IN_LISTSYMBOL shows every option row plus listed rows;
            // FUTURE_STOCK_IN_LISTSYMBOL shows only listed rows; any other type hides the row.
            if (ToggleButtons.productType == (int)Common.ProductType.ALL_IN_LISTSYMBOL)
                return data.Symbol.Contains("TC.O.") || inList;
            return ToggleButtons.productType == (int)Common.ProductType.FUTURE_STOCK_IN_LISTSYMBOL && inList;
        }

        /// <summary>
        /// Adds or removes the row in the check box's Tag from analysis, then recomputes the "all
        /// analyzed" flag as in the refresh handler.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb != null)
                {
                    if (cb.Tag != null)
                    {
                        // The Tag holds the row object, which is sent as the message payload.
                        object data = cb.Tag;

                        if (cb.IsChecked == true)
                        {
                            Func.SendMessage(this, Define.MessageType.EXTERNAL, data, "OrderManager_PositionAddAnalysis");
                        }
                        else
                        {
                            Func.SendMessage(this, Define.MessageType.EXTERNAL, data, "OrderManager_PositionRemoveAnalysis");
                        }
                        sodata.IsAnalysisAll = false;
                        if (myDataGrid.Items.Count > 0)
                        {
                            bool isAnalysisAll = true;
                            int count = 0;
                            foreach (PositionData pData in myDataGrid.Items)
                            {
                                if (pData.EnableAnalysis)
                                {
                                    count++;
                                    if (!pData.IsAnalysis)
                                    {
                                        isAnalysisAll = false;
                                        break;
                                    }
                                }
                            }
                            if (count > 0)
                                sodata.IsAnalysisAll = isAnalysisAll;
                        }

                        view.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion


        #region Button

        /// <summary>
        /// Opens the order box for the selected row; Tag "0", "1" and "2" pass sides 0, 1 and 2
        /// with type 1, and "3" passes side 1 with type 2.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid != null)
                {
                    if (grid.Tag != null)
                    {
                        PositionData pData = myDataGrid.SelectedItem as PositionData;
                        if (grid.Tag.ToString() == "0")
                        {
                            ShowOrderBox(pData, 0, 1);
                        }
                        else if (grid.Tag.ToString() == "1")
                        {
                            ShowOrderBox(pData, 1, 1);
                        }
                        else if (grid.Tag.ToString() == "2")
                        {
                            ShowOrderBox(pData, 2, 1);
                        }
                        else if (grid.Tag.ToString() == "3")
                        {
                            ShowOrderBox(pData, 1, 2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens the shared order box for a row, creating it on first use and reloading its data
        /// afterwards, then shows it centered on the main window.
        /// </summary>
        private void ShowOrderBox(PositionData pdata, int side, int type)
        {
            try
            {
                // Type 0 passes 100 for "TC.S." symbols and 1 for others as its quantity argument.
                int digit = 1;
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    digit = 100;
                }
                // The first call also sets ShowInTaskbar, the startup location and the owner;
                // later calls keep them.
                if (orderBoxWin == null)
                {
                    orderBoxWin = new OrderBoxWindow();
                    if (type == 0)
                    {
                        NewOrderBox.OrderBox ob = null;
                        if (side == 0)
                        {
                            ob = new NewOrderBox.OrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, digit, side);
                        }
                        else if (side == 1)
                        {
                            ob = new NewOrderBox.OrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, digit, side);
                        }
                        else
                        {
                            ob = new NewOrderBox.OrderBox(0, pdata.Account, pdata.BrokerID, pdata.Symbol, digit, side);
                        }
                        ((ContentControl)orderBoxWin).Content = ob;
                    }
                    else if (type == 1)
                    {
                        // Type 1 passes the net Qty for side 0, SumLongQty for side 1 and
                        // SumShortQty for any other side.
                        NewOrderBox.OrderBox ob = null;
                        if (side == 0)
                        {
                            ob = new NewOrderBox.OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, side);
                        }
                        else if (side == 1)
                        {
                            ob = new NewOrderBox.OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.SumLongQty, side);
                        }
                        else
                        {
                            ob = new NewOrderBox.OrderBox(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.SumShortQty, side);
                        }
                        ((ContentControl)orderBoxWin).Content = ob;
                    }
                    else if (type == 2)
                    {
                        NewOrderBox.OrderBox ob = null;
                        if (side == 1)
                        {
                            // Type 2 passes Covered whatever the side.
                            ob = new NewOrderBox.OrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side);
                        }
                        else
                        {
                            ob = new NewOrderBox.OrderBox(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side);
                        }
                        ((ContentControl)orderBoxWin).Content = ob;
                    }
                    orderBoxWin.ShowInTaskbar = true;
                    orderBoxWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    orderBoxWin.Owner = Window.GetWindow(this);
                }
                else
                {
                    // Reuse reloads the existing OrderBox content; if the content is not an
                    // OrderBox the window is shown unchanged.
                    NewOrderBox.OrderBox ob = ((ContentControl)orderBoxWin).Content as NewOrderBox.OrderBox;
                    if (ob != null)
                    {
                        if (type == 0)
                        {
                            if (side == 0)
                            {
                                ob.SetData(0, pdata.Account, pdata.BrokerID, pdata.Symbol, digit, side);
                            }
                            else if (side == 1)
                            {
                                ob.SetData(0, pdata.Account, pdata.BrokerID, pdata.Symbol, digit, side);
                            }
                            else
                            {
                                ob.SetData(0, pdata.Account, pdata.BrokerID, pdata.Symbol, digit, side);
                            }
                        }
                        else if (type == 1)
                        {
                            if (side == 0)
                            {
                                ob.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Qty, side);
                            }
                            else if (side == 1)
                            {
                                ob.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.SumLongQty, side);
                            }
                            else
                            {
                                ob.SetData(1, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.SumShortQty, side);
                            }
                        }
                        else if (type == 2)
                        {
                            if (side == 1)
                            {
                                ob.SetData(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side);
                            }
                            else
                            {
                                ob.SetData(2, pdata.Account, pdata.BrokerID, pdata.Symbol, pdata.Covered, side);
                            }
                        }
                    }
                }
                // Centers by the main window's actual size and the order box's actual size; a null
                // pdata has already thrown above and been logged.
                orderBoxWin.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.ActualHeight - orderBoxWin.ActualHeight) / 2;
                orderBoxWin.Left = Application.Current.MainWindow.Left + (Application.Current.MainWindow.ActualWidth - orderBoxWin.ActualWidth) / 2;
                orderBoxWin.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Tag "1" opens the order box with side 2 and type 0, Tag "2" with side 1 and type 0.
        /// </summary>
        private void Grid_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid != null)
                {
                    if (grid.Tag != null)
                    {
                        PositionData pData = myDataGrid.SelectedItem as PositionData;
                        if (grid.Tag.ToString() == "1")
                        {
                            ShowOrderBox(pData, 2, 0);
                        }
                        else if (grid.Tag.ToString() == "2")
                        {
                            ShowOrderBox(pData, 1, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Same mapping as the grid handler above, for buttons: Tag "1" gives side 2, Tag "2" gives
        /// side 1, both type 0.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (button != null)
                {
                    if (button.Tag != null)
                    {
                        PositionData pData = myDataGrid.SelectedItem as PositionData;
                        if (button.Tag.ToString() == "1")
                        {
                            ShowOrderBox(pData, 2, 0);
                        }
                        else if (button.Tag.ToString() == "2")
                        {
                            ShowOrderBox(pData, 1, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens the exercise dialog for the row stored in the image's Tag.
        /// </summary>
        private void Image_MouseLeftButtonUp_positive(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;
                PositionData pdata = image.Tag as PositionData;
                ExerciseWindow ew = new ExerciseWindow(pdata);
                ew.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Tells the user there is not enough position to exercise.
        /// </summary>
        private void Image_MouseLeftButtonUp_negative(object sender, MouseButtonEventArgs e)
        {
            try
            {
                new DialogWindow((int)DialogWindow.MessageType.MSG_TYPE_9_NOT_HAVE_ENOUGH_POS_TO_EXCUTE, true)
                {
                    Owner = Application.Current.MainWindow
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens the filter popup for the column named by the image Tag ("product", "account" or
        /// "currency"), listing current selections checked and other available values unchecked.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;
                // The popup is placed against the clicked image, centered per the constructor's
                // placement mode.
                floatingFilter.PlacementTarget = image;

                stackPanel_product.Children.Clear();

                if (image.Tag != null)
                {
                    // filter_type stays set after the popup closes; checkBox_Click and the popup
                    // buttons use it to know which list to change.
                    filter_type = image.Tag.ToString();
                    if (filter_type == "product")
                    {
                        list_filter_symbol.Sort();
                        // The snapshot list is first used to collect unselected candidates before
                        // it is refilled below.
                        list_filter_symbol_temp.Clear();
                        foreach (string symbol in list_filter_symbol)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();
                            cb.Tag = symbol;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            TextBlock tb = new TextBlock();
                            tb.Text = TCoreAPI.Util.GetProductShowName(symbol);
                            sp.Children.Add(cb);
                            sp.Children.Add(tb);

                            stackPanel_product.Children.Add(sp);
                        }

                        // Candidates are distinct symbols of shown rows in the current group that
                        // are not yet selected.
                        foreach (PositionData pData in Common.positionDatas)
                        {
                            if (pData.IsShow && !list_filter_symbol.Contains(pData.Symbol))
                                if (Common.dict_groupID_showAcc.ContainsKey(groupID) && Common.dict_groupID_showAcc[groupID].Contains(pData.BrokerID + "-" + pData.Account))
                                    if (!list_filter_symbol_temp.Contains(pData.Symbol))
                                        list_filter_symbol_temp.Add(pData.Symbol);
                        }
                        list_filter_symbol_temp.Sort();
                        foreach (string symbol in list_filter_symbol_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();
                            cb.Tag = symbol;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            TextBlock tb = new TextBlock();
                            tb.Text = TCoreAPI.Util.GetProductShowName(symbol);
                            sp.Children.Add(cb);
                            sp.Children.Add(tb);

                            stackPanel_product.Children.Add(sp);
                        }

                        // Only when the popup was closed is the snapshot replaced by a copy of the
                        // current selection, which Cancel restores; clicking again while open
                        // keeps the candidate list in it.
                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            list_filter_symbol_temp.Clear();
                            foreach (string symbol in list_filter_symbol)
                            {
                                list_filter_symbol_temp.Add(symbol);
                            }
                        }
                    }
                    else if (filter_type == "account")
                    {
                        // Same flow as the product branch, keyed by "broker-account".
                        list_filter_brokerAcc.Sort();
                        list_filter_brokerAcc_temp.Clear();
                        foreach (string brokerAcc in list_filter_brokerAcc)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();
                            cb.Tag = brokerAcc;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            TextBlock tb = new TextBlock();
                            tb.Text = brokerAcc;
                            sp.Children.Add(cb);
                            sp.Children.Add(tb);

                            stackPanel_product.Children.Add(sp);
                        }

                        foreach (PositionData pData in Common.positionDatas)
                        {
                            string broker_acc = pData.BrokerID + "-" + pData.Account;
                            if (pData.IsShow && !list_filter_brokerAcc.Contains(broker_acc))
                                if (Common.dict_groupID_showAcc.ContainsKey(groupID) && Common.dict_groupID_showAcc[groupID].Contains(broker_acc))
                                    if (!list_filter_brokerAcc_temp.Contains(broker_acc))
                                        list_filter_brokerAcc_temp.Add(broker_acc);
                        }
                        list_filter_brokerAcc_temp.Sort();
                        foreach (string brokerAcc in list_filter_brokerAcc_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();
                            cb.Tag = brokerAcc;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            TextBlock tb = new TextBlock();
                            tb.Text = brokerAcc;
                            sp.Children.Add(cb);
                            sp.Children.Add(tb);

                            stackPanel_product.Children.Add(sp);
                        }

                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            list_filter_brokerAcc_temp.Clear();
                            foreach (string brokerAcc in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(brokerAcc);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        // Same flow as the product branch, keyed by the row's CurrencyToClient.
                        list_filter_currency.Sort();
                        list_filter_currency_temp.Clear();
                        foreach (string currency in list_filter_currency)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();
                            cb.Tag = currency;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            TextBlock tb = new TextBlock();
                            tb.Text = currency;
                            sp.Children.Add(cb);
                            sp.Children.Add(tb);

                            stackPanel_product.Children.Add(sp);
                        }

                        foreach (PositionData pData in Common.positionDatas)
                        {
                            string currency = pData.CurrencyToClient;
                            if (pData.IsShow && !list_filter_currency.Contains(currency))
                                if (Common.dict_groupID_showAcc.ContainsKey(groupID) && Common.dict_groupID_showAcc[groupID].Contains(pData.BrokerID + "-" + pData.Account))
                                    if (!list_filter_currency_temp.Contains(currency))
                                        list_filter_currency_temp.Add(currency);
                        }
                        list_filter_currency_temp.Sort();
                        foreach (string currency in list_filter_currency_temp)
                        {
                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();
                            cb.Tag = currency;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += new RoutedEventHandler(checkBox_Click);
                            TextBlock tb = new TextBlock();
                            tb.Text = currency;
                            sp.Children.Add(cb);
                            sp.Children.Add(tb);

                            stackPanel_product.Children.Add(sp);
                        }

                        if (!floatingFilter.IsOpen)
                        {
                            floatingFilter.IsOpen = true;
                            list_filter_currency_temp.Clear();
                            foreach (string currency in list_filter_currency)
                            {
                                list_filter_currency_temp.Add(currency);
                            }
                        }
                    }
                }
                // Marked handled so the click does not also reach the header behind the image,
                // which would trigger sorting.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Updates the active filter list right away as boxes are ticked; the view is refreshed
        /// only when OK or Clear is pressed.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                if (checkBox.Tag != null)
                {
                    if (filter_type == "product")
                    {
                        string item = checkBox.Tag.ToString();
                        if (checkBox.IsChecked == true)
                        {
                            if (!list_filter_symbol.Contains(item))
                                list_filter_symbol.Add(item);
                        }
                        else
                        {
                            if (list_filter_symbol.Contains(item))
                                list_filter_symbol.Remove(item);
                        }
                    }
                    else if (filter_type == "account")
                    {
                        string item = checkBox.Tag.ToString();
                        if (checkBox.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(item))
                                list_filter_brokerAcc.Add(item);
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(item))
                                list_filter_brokerAcc.Remove(item);
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        string item = checkBox.Tag.ToString();
                        if (checkBox.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(item))
                                list_filter_currency.Add(item);
                        }
                        else
                        {
                            if (list_filter_currency.Contains(item))
                                list_filter_currency.Remove(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void floatingProductFilter_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Active product selection read by FilterPosition; the _temp list holds candidates while
        /// building the popup and then the snapshot used by Cancel.
        /// </summary>
        List<string> list_filter_symbol = new List<string>();
        List<string> list_filter_symbol_temp = new List<string>();

        List<string> list_filter_brokerAcc = new List<string>();
        List<string> list_filter_brokerAcc_temp = new List<string>();

        List<string> list_filter_currency = new List<string>();
        List<string> list_filter_currency_temp = new List<string>();

        /// <summary>
        /// Which popup list is being edited: "product", "account" or "currency"; set by
        /// image_filter_MouseLeftButtonDown.
        /// </summary>
        private string filter_type = "";

        /// <summary>
        /// Closes the popup, keeps the edited selection, drops the snapshot, updates the header
        /// style for the edited column and refreshes the view.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingFilter.IsOpen = false;

                // Column 4 is the product column and column 3 the account column, addressed by
                // position.
                if (filter_type == "product")
                {
                    list_filter_symbol_temp.Clear();

                    if (list_filter_symbol.Count > 0)
                    {
                        Style style = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        myDataGrid.Columns[4].HeaderStyle = style;
                    }
                    else
                    {
                        Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                        myDataGrid.Columns[4].HeaderStyle = style;
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        myDataGrid.Columns[3].HeaderStyle = style;
                    }
                    else
                    {
                        Style style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        myDataGrid.Columns[3].HeaderStyle = style;
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        foreach (var col in myDataGrid.Columns)
                        {
                            DataGridTextColumn dtc = col as DataGridTextColumn;
                            if (dtc != null)
                            {
                                if (dtc.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    Style style = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                    dtc.HeaderStyle = style;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var col in myDataGrid.Columns)
                        {
                            DataGridTextColumn dtc = col as DataGridTextColumn;
                            if (dtc != null)
                            {
                                if (dtc.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    Style style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                    dtc.HeaderStyle = style;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The clear button shows while any of the three filters has a selection.
                if (list_filter_currency.Count == 0 && list_filter_symbol.Count == 0 && list_filter_brokerAcc.Count == 0)
                    btn_clearFilter.Visibility = Visibility.Hidden;
                else
                    btn_clearFilter.Visibility = Visibility.Visible;
                if (view != null)
                    view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Empties only the filter being edited and its snapshot, updates its header style and
        /// refreshes the view.
        /// </summary>
        private void btn_filter_clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingFilter.IsOpen = false;

                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    list_filter_symbol_temp.Clear();
                    if (list_filter_symbol.Count > 0)
                    {
                        Style style = this.Resources["ProductColumnHeaderStyle2"] as Style;
                        myDataGrid.Columns[4].HeaderStyle = style;
                    }
                    else
                    {
                        Style style = this.Resources["ProductColumnHeaderStyle"] as Style;
                        myDataGrid.Columns[4].HeaderStyle = style;
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style style = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        myDataGrid.Columns[3].HeaderStyle = style;
                    }
                    else
                    {
                        Style style = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        myDataGrid.Columns[3].HeaderStyle = style;
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        foreach (var col in myDataGrid.Columns)
                        {
                            DataGridTextColumn dtc = col as DataGridTextColumn;
                            if (dtc != null)
                            {
                                if (dtc.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    Style style = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                    dtc.HeaderStyle = style;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var col in myDataGrid.Columns)
                        {
                            DataGridTextColumn dtc = col as DataGridTextColumn;
                            if (dtc != null)
                            {
                                if (dtc.Header.ToString() == Func.GetResource("PositionReport.k42", "").ToString())
                                {
                                    Style style = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                    dtc.HeaderStyle = style;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (list_filter_currency.Count == 0 && list_filter_symbol.Count == 0 && list_filter_brokerAcc.Count == 0)
                    btn_clearFilter.Visibility = Visibility.Hidden;
                else
                    btn_clearFilter.Visibility = Visibility.Visible;
                if (view != null)
                    view.Refresh();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Restores the edited list from the snapshot taken when the popup opened and closes it
        /// without refreshing the view.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (filter_type == "product")
                {
                    list_filter_symbol.Clear();
                    foreach (string symbol in list_filter_symbol_temp)
                    {
                        list_filter_symbol.Add(symbol);
                    }
                }
                else if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (string brokerAcc in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(brokerAcc);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (string currency in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(currency);
                    }
                }
                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Stores a group's expanded state in IsExpandConverter.dict under the expander's Tag, for
        /// the converter to read; an expander without a Tag is not recorded.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander expander = sender as Expander;
            if (expander.Tag != null)
            {
                string tag = expander.Tag.ToString();
                IsExpandConverter.dict[tag] = true;
            }
        }

        /// <summary>
        /// Stores the collapsed state under the same Tag key used by Expander_Expanded.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander expander = sender as Expander;
            if (expander.Tag != null)
            {
                string tag = expander.Tag.ToString();
                IsExpandConverter.dict[tag] = false;
            }
        }
    }
}
