/*
 * Shows a price ladder of bid and ask levels for one symbol in a WPF data grid and keeps it in
 * step with a quote API. The constructor builds a fixed set of rows, twice the configured depth,
 * with asks on top and bids below. Framework messages then set the symbol, which is subscribed and
 * unsubscribed on background threads as the symbol or the control's visibility changes. Quote
 * callbacks drop data for any other symbol and write prices, volumes, volume-bar ratios and a
 * local-time header into the rows, which update the grid through property-change events. Scrolling
 * and selection are queued on the dispatcher so the best ask and best bid stay centred after a
 * symbol change, a resize or a focus message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Threading;
using I4Framework;

using Microsoft.Win32;

namespace KeyTrader.Quote
{
    /// <summary>
    /// BidAskList.xaml 的互動邏輯
    /// </summary>
    public partial class BidAskList : UserControl
    {
        /// <summary>
        /// Null until the background thread started in UserControl_Loaded fetches it, so
        /// DoSubSymbol and DoUnSubSymbol do nothing before then; that thread subscribes whatever
        /// symbol was already set.
        /// </summary>
        TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;

        /// <summary>
        /// Fixed rows bound to the grid: indexes 0..nBidAskCount-1 are ask rows and the rest are
        /// bid rows, so the best ask and best bid meet in the middle at rows nBidAskCount-1 and
        /// nBidAskCount.
        /// </summary>
        ObservableCollection<BAData> baList;
        /// <summary>
        /// Refilled by time-and-sales updates: entries are reused by position and added only when
        /// fewer than five exist.
        /// </summary>
        ObservableCollection<QuoteMatchData> matchList;

        /// <summary>
        /// Price levels shown per side; the constructor sets it from configuration, and it is never
        /// above 10 because each quote carries ten levels per side.
        /// </summary>
        int nBidAskCount = 1;
        /// <summary>
        /// Rows that fit in the grid's viewport, last computed in baDataGrid_SizeChanged; starts at
        /// 0 so the first size pass always recentres.
        /// </summary>
        int baVisibleRowCount;
        /// <summary>
        /// Current symbol; an empty string means none has been chosen yet, and most handlers return
        /// early in that case.
        /// </summary>
        string strSymbol = "";
        /// <summary>
        /// One-shot flag set on a symbol change so that the first matching quote for the new symbol
        /// recentres the ladder, after which the flag is cleared.
        /// </summary>
        bool bScrollToCenter;
        /// <summary>
        /// Message group unique to this instance because it includes the hash code, so a focus
        /// request can reach this control without reaching other ladders.
        /// </summary>
        string ucFocusGroup = "";

        /// <summary>
        /// Reads the depth setting, builds the empty ladder rows and registers for symbol-change
        /// and per-instance focus messages; the quote API itself is obtained later, on load.
        /// </summary>
        public BidAskList()
        {
            InitializeComponent();

            this.GotFocus += BidAskList_GotFocus;
            this.LostFocus += BidAskList_LostFocus;
            this.PreviewKeyDown += BidAskList_PreviewKeyDown;
            this.Unloaded += BidAskList_Unloaded;
            this.IsVisibleChanged += BidAskList_IsVisibleChanged;

            // Recomputes the visible row count whenever the grid is resized, which in turn
            // recentres the ladder.
            baDataGrid.SizeChanged += baDataGrid_SizeChanged;

            // [Bid & Ask]
            baList = new ObservableCollection<BAData>();
            matchList = new ObservableCollection<QuoteMatchData>();

            baDataGrid.ItemsSource = baList;

            // default = 5
            // hidden setting
            int num = int.Parse(Func.GetAppCommonProperty("KeyTrader.BidAskDetail.Count", "5").ToString());
            // Values outside 1..10 are ignored and the depth stays at 1; a non-numeric setting
            // makes int.Parse throw here.
            if (num > 0 && num <= 10)
            {
                nBidAskCount = num;
            }

            // Bid&Ask
            for (int i = 0; i < (nBidAskCount * 2); i++)
            {
                BAData data = new BAData();
                // Ask rows (the first nBidAskCount) and bid rows get different bar-style pairs,
                // which the grid's templates read through BidBarStyle and AskBarStyle.
                if (i < nBidAskCount)
                {
                    data.BidBarStyle = "0";
                    data.AskBarStyle = "1";
                }
                else
                {
                    data.BidBarStyle = "2";
                    data.AskBarStyle = "0";
                }
                baList.Add(data);
            }

            // The framework delivers these groups through OnFrameworkMessageEx, which tells them
            // apart by the group string.
            Func.RegisterMessage(this, "I4_ChangeSymbol", false);
            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup, false);
        }

        #region Event

        /// <summary>
        /// Computes the initial visible row count (passing null arguments, which the size handler
        /// does not read), then hooks quote events once, since QuoteAPI stays set on later loads.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            baDataGrid_SizeChanged(this, null);

            // hook API event
            if (QuoteAPI == null)
            {
                // MUST Async
                new Thread(() =>
                {
                    QuoteAPI = TCoreAPI.Quote.GetQuoteAPIEx();
                    if (QuoteAPI != null)
                    {
                        QuoteAPI.OnCommandMsg += new TCQuoteWrapperAPILib._ITCQuoteAPIEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
                        QuoteAPI.OnQuoteData += new TCQuoteWrapperAPILib._ITCQuoteAPIEvents_OnQuoteDataEventHandler(QuoteAPI_OnQuoteData);
                        // Covers a symbol that arrived through a message before the API existed,
                        // when DoSubSymbol would have returned without subscribing.
                        DoSubSymbol(strSymbol);
                    }
                }).Start();
            }
        }

        void BidAskList_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        void BidAskList_GotFocus(object sender, RoutedEventArgs e)
        {
            // Highlights the border with the themed focus brush; LostFocus below resets it to
            // transparent.
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border", null) as SolidColorBrush;
        }

        void BidAskList_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Brushes.Transparent;
        }

        void BidAskList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only bare Up and Down are handled; with any modifier held, the key passes
                // through to the grid's default handling.
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    switch (e.Key)
                    {
                        case Key.Up:
                            baDataGrid_Navigate(-1);
                            break;
                        case Key.Down:
                            baDataGrid_Navigate(1);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Keeps a subscription only while the control is shown: becoming visible subscribes the
        /// current symbol and becoming hidden unsubscribes it; nothing happens before a symbol is
        /// set.
        /// </summary>
        void BidAskList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (strSymbol != "" && e.NewValue != e.OldValue)
            {
                if ((bool)e.NewValue)
                {
                    DoSubSymbol(strSymbol);
                }
                else
                {
                    DoUnSubSymbol(strSymbol);
                }
            }
        }

        #endregion

        #region Func

        /// <summary>
        /// Moves the selection by updown rows and clamps it to the grid. For example, with nothing
        /// selected (-1) and updown -1, the start is treated as 0, becomes -1, and is clamped back
        /// to 0.
        /// </summary>
        void baDataGrid_Navigate(int updown)
        {
            int index = baDataGrid.SelectedIndex < 0 ? 0 : baDataGrid.SelectedIndex;
            index += updown;
            if (index < 0)
            {
                index = 0;
            }
            if (index > (baDataGrid.Items.Count - 1))
            {
                index = baDataGrid.Items.Count - 1;
            }

            baDataGrid.SelectedIndex = index;
            // Scrolling goes through the dispatcher helper, so it runs after the selection change
            // is laid out.
            DataGridScrollToItem(baDataGrid, baList[index]);
        }

        /// <summary>
        /// Counts whole rows that fit below the column header. For example, a grid 200 high with a
        /// 25 header and 25-high rows gives (200-25)/25 = 7. Without a header, one row is
        /// subtracted instead: 200/25 - 1 = 7.
        /// </summary>
        void baDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int val = 0;
            try
            {
                DataGridColumnHeader columnHeader = Common.FindVisualChild<DataGridColumnHeader>(baDataGrid);
                if (columnHeader != null)
                {
                    val = (int)((baDataGrid.ActualHeight - columnHeader.ActualHeight) / (baDataGrid.RowHeight));
                }
                else
                {
                    val = (int)(baDataGrid.ActualHeight / (baDataGrid.RowHeight)) - 1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // A grid smaller than one row, or a failed measurement that left val at 0, is stored
            // as zero visible rows.
            if (val < 0)
            {
                val = 0;
            }

            // Recentres only when the count actually changes, so repeated resizes of the same
            // height do not keep resetting the scroll position.
            if (val != baVisibleRowCount)
            {
                baVisibleRowCount = val;
                baDataGrid_ScrollToCenter();
            }
        }

        /// <summary>
        /// Scrolls so that the boundary between asks and bids sits mid-viewport and selects the
        /// best-bid row.
        /// </summary>
        void baDataGrid_ScrollToCenter()
        {
            if (baList.Count() > 0)
            {
                try
                {
                    // With depth 5 and 7 visible rows, index = 5 + 3 - 1 = 7, two rows below the
                    // best bid, which leaves the best ask and best bid near the centre. With 20
                    // visible rows, 5 + 10 - 1 = 14 is clamped to the last row, 9.
                    int index = nBidAskCount + baVisibleRowCount / 2 - 1;
                    if (index > (baList.Count - 1))
                    {
                        index = baList.Count - 1;
                    }

                    DataGridScrollToItem(baDataGrid, baList[index]);

                    // MUST Invoke
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal
                        , new ThreadStart(() =>
                    {
                        // Row nBidAskCount is the first bid row, which holds the best bid.
                        baDataGrid.SelectedIndex = nBidAskCount;
                    }));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Handles both registered groups. A symbol change swaps the subscription and marks the
        /// ladder for recentring; a focus message for this instance focuses the grid and recentres
        /// it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            string groupid = Group as string;
            if (groupid == "I4_ChangeSymbol")
            {
                TCoreAPI.DataObject dataObject = MsgData as TCoreAPI.DataObject;
                if (dataObject == null)
                {
                    return;
                }

                // Set before the subscription changes so that the first quote for the new symbol
                // recentres the ladder.
                bScrollToCenter = true;
                string symbol = dataObject.Symbol;
                string name = dataObject.SecurityName;
                // Falls back to the product's display name when the message carries no security
                // name.
                if (name == null || name == "")
                {
                    name = TCoreAPI.Util.GetProductShowName(symbol);
                }

                // MUST Invoke
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background
                    , new ThreadStart(() =>
                    {
                        nameLabel.Content = name;
                    }));

                // The first symbol is only subscribed. A different symbol unsubscribes the old one
                // before the field changes, because DoUnSubSymbol needs the old value. The same
                // symbol again does nothing.
                if (strSymbol == "")
                {
                    strSymbol = symbol;
                    DoSubSymbol(strSymbol);
                }
                else if (strSymbol != symbol)
                {
                    DoUnSubSymbol(strSymbol);
                    strSymbol = symbol;
                    DoSubSymbol(strSymbol);
                }
            }
            else if (groupid == ucFocusGroup)
            {
                // MUST Invoke
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle
                    , new ThreadStart(() =>
                    {
                        // Queued at ContextIdle so the focus call runs after pending layout and
                        // input work on the dispatcher.
                        this.baDataGrid.Focus();
                    }));
                baDataGrid_ScrollToCenter();
            }
        }

        /// <summary>
        /// After a successful API login message, resubscribes the current symbol, if one is set, so
        /// that it receives quotes again.
        /// </summary>
        void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if ((int)(TCoreAPI.RespondResult.CommandMsg_APILoginResultMsg) == MsgType
                    && ((int)TCoreAPI.APILoginResult.Failed) != MsgCode
                    && (int)(TCoreAPI.APILoginResult.Success) == MsgCode
                    && QuoteAPI != null
                    && strSymbol != "")
                {
                    DoSubSymbol(strSymbol);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Routes quote callbacks. Bid/ask data for stocks, futures and options is flattened into
        /// ten-level arrays for UpdateBidAskData, and time-and-sales data fills matchList.
        /// Callbacks for any symbol other than strSymbol are dropped.
        /// </summary>
        void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if ((int)(TCoreAPI.QuoteDataType.BS_AskBid) == DataType)
                {
                    switch (SecurityType)
                    {
                        case (int)TCoreAPI.SecurityType.Stock:
                            TCQuoteWrapperAPILib.QuoteDataStock st = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            // Quotes with a blank exchange or security, or for another symbol, are
                            // ignored; this drops late data from a symbol that was just
                            // unsubscribed.
                            if (st.Exchange == "" || st.Security == ""
                                || st.Symbol != strSymbol)
                            {
                                return;
                            }

                            // Index 0 is the best price and volume on each side, and 1..9 go
                            // deeper; UpdateBidAskData relies on this order to place rows.
                            long[] Apx = new long[] { st.Ask, st.Ask1, st.Ask2, st.Ask3, st.Ask4, st.Ask5, st.Ask6, st.Ask7, st.Ask8, st.Ask9 };
                            int[] Avx = new int[] { st.AskVolume, st.AskVolume1, st.AskVolume2, st.AskVolume3, st.AskVolume4, st.AskVolume5, st.AskVolume6, st.AskVolume7, st.AskVolume8, st.AskVolume9 };
                            long[] Bpx = new long[] { st.Bid, st.Bid1, st.Bid2, st.Bid3, st.Bid4, st.Bid5, st.Bid6, st.Bid7, st.Bid8, st.Bid9 };
                            int[] Bvx = new int[] { st.BidVolume, st.BidVolume1, st.BidVolume2, st.BidVolume3, st.BidVolume4, st.BidVolume5, st.BidVolume6, st.BidVolume7, st.BidVolume8, st.BidVolume9 };
                            UpdateBidAskData(st.Symbol, st.FilledTime, Apx, Avx, Bpx, Bvx, st.ReferencePrice, st.UpperLimitPrice, st.LowerLimitPrice);

                            // Recentres only on the first quote after a symbol change; later
                            // updates leave the user's scroll position alone.
                            if (bScrollToCenter)
                            {
                                bScrollToCenter = false;
                                baDataGrid_ScrollToCenter();
                            }
                            break;
                        case (int)TCoreAPI.SecurityType.Future:
                            // Same flow as the stock case, using the future quote's fields.
                            TCQuoteWrapperAPILib.QuoteDataFuture fu = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            if (fu.Exchange == "" || fu.Security == ""
                                || fu.Symbol != strSymbol)
                            {
                                return;
                            }

                            long[] Apxx = new long[] { fu.Ask, fu.Ask1, fu.Ask2, fu.Ask3, fu.Ask4, fu.Ask5, fu.Ask6, fu.Ask7, fu.Ask8, fu.Ask9 };
                            int[] Avxx = new int[] { fu.AskVolume, fu.AskVolume1, fu.AskVolume2, fu.AskVolume3, fu.AskVolume4, fu.AskVolume5, fu.AskVolume6, fu.AskVolume7, fu.AskVolume8, fu.AskVolume9 };
                            long[] Bpxx = new long[] { fu.Bid, fu.Bid1, fu.Bid2, fu.Bid3, fu.Bid4, fu.Bid5, fu.Bid6, fu.Bid7, fu.Bid8, fu.Bid9 };
                            int[] Bvxx = new int[] { fu.BidVolume, fu.BidVolume1, fu.BidVolume2, fu.BidVolume3, fu.BidVolume4, fu.BidVolume5, fu.BidVolume6, fu.BidVolume7, fu.BidVolume8, fu.BidVolume9 };
                            UpdateBidAskData(fu.Symbol, fu.FilledTime, Apxx, Avxx, Bpxx, Bvxx, fu.ReferencePrice, fu.UpperLimitPrice, fu.LowerLimitPrice);

                            if (bScrollToCenter)
                            {
                                bScrollToCenter = false;
                                baDataGrid_ScrollToCenter();
                            }
                            break;
                        case (int)TCoreAPI.SecurityType.Option:
                            // Same flow as the stock case, using the option quote's fields.
                            TCQuoteWrapperAPILib.QuoteDataOption op = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            if (op.Exchange == "" || op.Security == ""
                                || op.Symbol != strSymbol)
                            {
                                return;
                            }

                            long[] Apxxx = new long[] { op.Ask, op.Ask1, op.Ask2, op.Ask3, op.Ask4, op.Ask5, op.Ask6, op.Ask7, op.Ask8, op.Ask9 };
                            int[] Avxxx = new int[] { op.AskVolume, op.AskVolume1, op.AskVolume2, op.AskVolume3, op.AskVolume4, op.AskVolume5, op.AskVolume6, op.AskVolume7, op.AskVolume8, op.AskVolume9 };
                            long[] Bpxxx = new long[] { op.Bid, op.Bid1, op.Bid2, op.Bid3, op.Bid4, op.Bid5, op.Bid6, op.Bid7, op.Bid8, op.Bid9 };
                            int[] Bvxxx = new int[] { op.BidVolume, op.BidVolume1, op.BidVolume2, op.BidVolume3, op.BidVolume4, op.BidVolume5, op.BidVolume6, op.BidVolume7, op.BidVolume8, op.BidVolume9 };
                            UpdateBidAskData(op.Symbol, op.FilledTime, Apxxx, Avxxx, Bpxxx, Bvxxx, op.ReferencePrice, op.UpperLimitPrice, op.LowerLimitPrice);

                            if (bScrollToCenter)
                            {
                                bScrollToCenter = false;
                                baDataGrid_ScrollToCenter();
                            }
                            break;
                    }
                }
                else if ((int)(TCoreAPI.QuoteDataType.TimeAndSales) == DataType)
                {
                    TCQuoteWrapperAPILib.TimeAndSales tns = (TCQuoteWrapperAPILib.TimeAndSales)QuoteData;
                    TCQuoteWrapperAPILib.TimeAndSalesItem tnsItem = new TCQuoteWrapperAPILib.TimeAndSalesItem();
                    if (strSymbol == "" || strSymbol != tns.Symbol)
                    {
                        return;
                    }

                    try
                    {
                        // Walks from the newest trade backwards: i starts at the last item and j
                        // counts filled entries, stopping after five or when the items run out.
                        for (int i = tns.ItemCount - 1, j = 0; i >= 0 && j < 5; i--, j++)
                        {
                            QuoteMatchData data;
                            if (j < matchList.Count())
                            {
                                data = matchList.ElementAt(j);
                            }
                            else
                            {
                                data = new QuoteMatchData();
                                matchList.Add(data);
                            }

                            tns.GetItem(i, tnsItem);
                            // A trade at the ask fills SellPrice with colour type 2, and a trade
                            // at the bid fills BuyPrice with colour type 1; a trade at neither
                            // price leaves the reused entry with its previous contents.
                            if (tnsItem.TradingPrice == tnsItem.Ask)
                            {
                                data.SellPrice = TCoreAPI.Util.ConvertToDisplay(strSymbol, tnsItem.TradingPrice);
                                data.BuyPrice = String.Empty;
                                data.Color_Price = 2;
                            }
                            else if (tnsItem.TradingPrice == tnsItem.Bid)
                            {
                                data.SellPrice = String.Empty;
                                data.BuyPrice = TCoreAPI.Util.ConvertToDisplay(strSymbol, tnsItem.TradingPrice);
                                data.Color_Price = 1;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes one quote into the fixed rows and then sets the time header. Both volume arrays
        /// must hold at least nBidAskCount entries, and each price array must be as long as its
        /// volume array, since volumes are read at every index where a price is.
        /// </summary>
        void UpdateBidAskData(string Symbol, int FilledTime, long[] AskPrice, int[] AskVolume, long[] BidPrice, int[] BidVolume, long ReferencePrice, long UpperLimitPrice, long LowerLimitPrice)
        {
            try
            {
                // Starting both maxima at 1 keeps the divisor positive, so if every level has zero
                // volume the bars come out 0 rather than dividing by zero.
                int maxAskVS = 1;
                int maxBidVS = 1;
                for (int i = 0; i < nBidAskCount; i++)
                {
                    maxAskVS = Math.Max(maxAskVS, AskVolume[i]);
                    maxBidVS = Math.Max(maxBidVS, BidVolume[i]);
                }

                string display_Reference = TCoreAPI.Util.ConvertToDisplay(Symbol, ReferencePrice);
                string display_UL = TCoreAPI.Util.ConvertToDisplay(Symbol, UpperLimitPrice);
                string display_LL = TCoreAPI.Util.ConvertToDisplay(Symbol, LowerLimitPrice);

                for (int i = 0; i < baList.Count(); i++)
                {
                    BAData data = baList.ElementAt(i);

                    if (i < nBidAskCount)
                    {
                        // Ask rows are filled in reverse so the best ask sits just above the bids.
                        // With depth 5, row 0 shows Ask level 4 and row 4 shows level 0, the best
                        // ask.
                        int index = nBidAskCount - i - 1;
                        if (index >= 0 && index <= AskPrice.GetUpperBound(0))
                        {
                            // A zero or negative price or volume is shown blank; a blank volume
                            // also collapses that side's bar through the visibility properties.
                            if (AskPrice[index] <= 0)
                            {
                                data.Price = string.Empty;
                            }
                            else
                            {
                                data.Price = TCoreAPI.Util.ConvertToDisplay(Symbol, AskPrice[index]);
                            }
                            // Ask rows never show bid data, so the bid side is cleared on each
                            // update.
                            data.BidVolume = String.Empty;
                            data.BidBar = 0;
                            if (AskVolume[index] <= 0)
                            {
                                data.AskVolume = String.Empty;
                            }
                            else
                            {
                                data.AskVolume = AskVolume[index].ToString();
                            }
                            if (maxAskVS == 0)
                            {
                                data.AskBar = 0;
                            }
                            else
                            {
                                // The bar is this level's share of the largest shown volume. With
                                // volumes 10, 40 and 20, the maximum is 40 and the bars are 0.25,
                                // 1 and 0.5.
                                data.AskBar = ((double)(AskVolume[index])) / ((double)maxAskVS);
                            }
                            // The price colour type comes from Common.getColorType, which gets the
                            // level price together with the reference, upper-limit and lower-limit
                            // prices.
                            data.Color_Price = Common.getColorType((int)Define.ColorSchemeType.PriceColor, AskPrice[index], ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                        }
                    }
                    else
                    {
                        // Bid rows run in natural order: with depth 5, row 5 shows Bid level 0
                        // (the best bid) and row 9 shows level 4.
                        int index = i - nBidAskCount;
                        if (index >= 0 && index <= BidPrice.GetUpperBound(0))
                        {
                            if (BidPrice[index] <= 0)
                            {
                                data.Price = string.Empty;
                            }
                            else
                            {
                                data.Price = TCoreAPI.Util.ConvertToDisplay(Symbol, BidPrice[index]);
                            }
                            // Bid rows never show ask data, so the ask side is cleared on each
                            // update.
                            data.AskVolume = String.Empty;
                            data.AskBar = 0;
                            if (BidVolume[index] <= 0)
                            {
                                data.BidVolume = String.Empty;
                            }
                            else
                            {
                                data.BidVolume = BidVolume[index].ToString();
                            }
                            if (maxBidVS == 0)
                            {
                                data.BidBar = 0;
                            }
                            else
                            {
                                // Same ratio as the ask side, but against the largest bid volume
                                // among the shown levels.
                                data.BidBar = ((double)(BidVolume[index])) / ((double)maxBidVS);
                            }
                            data.Color_Price = Common.getColorType((int)Define.ColorSchemeType.PriceColor, BidPrice[index], ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                        }
                    }
                }

                // FilledTime is read as an HHMMSS integer: 93015 gives 09:30:15, with each
                // two-digit part taken by division and modulo 100.
                String time = String.Format("{0:00}:{1:00}:{2:00}", FilledTime / (10000) % 100, FilledTime / 100 % 100, FilledTime % 100);
                // 顯示時間: UTC 時間轉 Local Time
                DateTime dt_UTC = DateTime.SpecifyKind(DateTime.Parse(time), DateTimeKind.Utc);
                DateTime dt_Local = dt_UTC.ToLocalTime();
                // Only the time of day is kept, so a conversion that crosses midnight loses the
                // date. For example, 01:30:00 UTC at UTC+8 shows 09:30:00.
                time = dt_Local.TimeOfDay.ToString();

                // MUST BeginInvoke
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background
                    , new ThreadStart(() =>
                    {
                        // The header of the second column shows the quote time.
                        baDataGrid.Columns[1].Header = time;
                    }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Subscribes on a new thread so the call into the quote API does not block the caller. It
        /// returns without doing anything when no symbol is given or the API is not ready yet, and
        /// the security type passed is always Stock.
        /// </summary>
        void DoSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null) return;

            // Async
            new Thread(() =>
            {
                try
                {
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.SecurityType.Stock, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Mirror of DoSubSymbol: it has the same guard, a background thread and the Stock type,
        /// and unsubscribes instead.
        /// </summary>
        void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null) return;

            // Async
            new Thread(() =>
            {
                try
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.SecurityType.Stock, symbol);
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Scrolls the grid to an item by queuing the work on the dispatcher at Background
        /// priority, so callers on any thread can use it after their own changes.
        /// </summary>
        void DataGridScrollToItem(DataGrid theGrid, object item)
        {
            if (item == null) return;

            // MUST Invoke
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background
                , new ThreadStart(() =>
                {
                    try
                    {
                        // Forces a layout pass first so that the rows and scroll extent reflect
                        // the latest size and data before ScrollIntoView measures them.
                        theGrid.UpdateLayout();
                        theGrid.ScrollIntoView(item);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
        }

        #endregion
    }

    #region Data class

    /// <summary>
    /// One ladder row shown by the grid. Each setter raises PropertyChanged only when the value
    /// differs, and the bar-visibility properties are derived from the volume strings.
    /// </summary>
    public class BAData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private string _price;
        private string _bidVolume = "";
        private double _bidBar;
        private string _bidBarStyle;
        private string _askVolume = "";
        private double _askBar;
        private string _askBarStyle;
        private int _Color_Price;

        /// <summary>
        /// Always reads as empty and ignores writes.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }

        public string Price
        {
            get { return _price; }
            set
            {
                if (_price == value) return;
                _price = value;
                Notify("Price");
            }
        }

        /// <summary>
        /// Changing the volume also raises BidBarVisible, since that property is computed from the
        /// volume string and has no setter of its own.
        /// </summary>
        public string BidVolume
        {
            get { return _bidVolume; }
            set
            {
                if (_bidVolume == value) return;
                _bidVolume = value;
                Notify("BidVolume");
                Notify("BidBarVisible");
            }
        }

        public double BidBar
        {
            get { return _bidBar; }
            set
            {
                if (_bidBar == value) return;
                _bidBar = value;
                Notify("BidBar");
            }
        }

        public string BidBarStyle
        {
            get { return _bidBarStyle; }
            set
            {
                if (_bidBarStyle == value) return;
                _bidBarStyle = value;
                Notify("BidBarStyle");
            }
        }

        /// <summary>
        /// Changing the volume also raises AskBarVisible, for the same reason as BidVolume.
        /// </summary>
        public string AskVolume
        {
            get { return _askVolume; }
            set
            {
                if (_askVolume == value) return;
                _askVolume = value;
                Notify("AskVolume");
                Notify("AskBarVisible");
            }
        }

        public double AskBar
        {
            get { return _askBar; }
            set
            {
                if (_askBar == value) return;
                _askBar = value;
                Notify("AskBar");
            }
        }

        public string AskBarStyle
        {
            get { return _askBarStyle; }
            set
            {
                if (_askBarStyle == value) return;
                _askBarStyle = value;
                Notify("AskBarStyle");
            }
        }

        public int Color_Price
        {
            get { return _Color_Price; }
            set
            {
                if (_Color_Price == value) return;
                _Color_Price = value;
                Notify("Color_Price");
            }
        }

        /// <summary>
        /// Visible whenever the bid volume text is non-empty. Because the field starts as an empty
        /// string, bars stay collapsed until a positive volume arrives.
        /// </summary>
        public Visibility BidBarVisible
        {
            get
            {
                if (_bidVolume != "")
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility AskBarVisible
        {
            get
            {
                if (_askVolume != "")
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
    }

    /// <summary>
    /// One time-and-sales entry. Setters raise PropertyChanged only on a real change, so rewriting
    /// the same price does not refresh the binding.
    /// </summary>
    public class QuoteMatchData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        private string _index;
        private string _buyPrice;
        private string _sellPrice;
        private int _Color_Price;

        /// <summary>
        /// Always reads as empty and ignores writes, like BAData.RowTitle.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }

        public string Index
        {
            get { return _index; }
            set
            {
                if (_index == value) return;
                _index = value;
                Notify("Index");
            }
        }

        public string BuyPrice
        {
            get { return _buyPrice; }
            set
            {
                if (_buyPrice == value) return;
                _buyPrice = value;
                Notify("BuyPrice");
            }
        }

        public string SellPrice
        {
            get { return _sellPrice; }
            set
            {
                if (_sellPrice == value) return;
                _sellPrice = value;
                Notify("SellPrice");
            }
        }

        public int Color_Price
        {
            get { return _Color_Price; }
            set
            {
                if (_Color_Price == value) return;
                _Color_Price = value;
                Notify("Color_Price");
            }
        }
    }

    #endregion
}
