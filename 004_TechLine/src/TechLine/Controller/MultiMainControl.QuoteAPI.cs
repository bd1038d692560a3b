/*
 * Connects the chart control to the TCQuoteAPIEx quote feed and turns its events into chart data
 * and screen updates. CreateQuoteAPI builds the feed object and hooks four handlers: connection
 * messages drive isConnected and reissue the K-data request, topic and symbol-lookup events
 * publish symbol information through Func.SendMessage, and QuoteAPI_OnQuoteData does most of the
 * work. That handler checks each event against the primary symbol m_symbol and the secondary
 * m_symbol2, turns it into KData or history items for the matching set of lists, and then redraws.
 * History data that arrives while isKDataReady is false completes the initial load and sets that
 * flag; after that, real-time ticks either add a bar with a full redraw or extend the last bar.
 * The handlers share row 0 of todayData_db, the volume watermarks m_volume and m_volume2, and
 * several Dispatcher.BeginInvoke callbacks that run later on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using I4Framework;
using TCoreAPI;
using static I4Framework.Define;
using System.Windows.Controls;
using System.ComponentModel;
using TCQuoteWrapperAPILib;
using TechLine.Components;
using System.Windows.Threading;
using System.Data.SqlClient;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// 建立QuoteAPI並註冊事件
        /// </summary>
        private void CreateQuoteAPI()
        {
            // The feed object is created first and all four handlers are attached right after it,
            // so every event type this control reacts to is routed to a handler below.
            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnCommandMsg += new _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
            QuoteAPI.OnQuoteData += new _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(QuoteAPI_OnQuoteData);
            QuoteAPI.OnSymbolLookupUpdate += new _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler(QuoteAPI_OnSymbolLookupUpdate);
            QuoteAPI.OnSetTopic += new _ITCQuoteAPIExEvents_OnSetTopicEventHandler(QuoteAPI_OnSetTopic);
        }

        /// <summary>
        /// OnCommandMsg發生時要做的事
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only message type 2 is handled, and its code gives the connection state; every other
            // message type is ignored.
            if (MsgType == 2)//連線狀態
            {
                switch (MsgCode)
                {
                    // Only the flag is cleared here and no request is cancelled; the false value
                    // is what makes the next connect send the extra empty-symbol request below.
                    case 0://Quote斷線
                        isConnected = false;
                        Func.SystemLogger(LogStatus.Debug, this, "TC Disconnected");
                        break;
                    case 1://Quote連線
                        Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI TC Connected");
                        // When a symbol is already on the chart, the K-data request is sent again
                        // on the UI thread. m_symbol is copied into m_symbol_temp before the
                        // delegate is queued, and the queued delegate reads that copy rather than
                        // m_symbol.
                        if (m_symbol != "")
                        {
                            m_symbol_temp = m_symbol;
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI TC Connected GetKData " + isConnected.ToString());
                                try
                                {
                                    // On a fresh connection isConnected is still false at this
                                    // point, because in this branch it is set only inside the
                                    // delegate. In that case a request with an empty symbol goes
                                    // out before the real one. If the flag is already true, only
                                    // the symbol request is sent.
                                    if (!isConnected)
                                    {
                                        TC_GetKData("", m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK);
                                    }
                                    isConnected = true;
                                    TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK);
                                }
                                catch (Exception ec)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ec.StackTrace);
                                }
                            }));
                        }
                        else
                        {
                            // With no symbol loaded there is nothing to request, so the connection
                            // is marked as up right away.
                            isConnected = true;
                        }
                        // QuoteConnect is announced only when both the connection and the symbol
                        // lookup are up. QuoteAPI_OnSymbolLookupUpdate makes the same check from
                        // the other side, so whichever of the two events comes second sends the
                        // message. In the symbol branch this send can run before the queued
                        // delegate sets isConnected.
                        if (isSymbolLookUp)
                        {
                            Func.SendMessage(this, MessageType.Common, "QuoteConnect", M_StatusChange);
                        }
                        break;
                    case 4://交易所清盤
                        Func.SystemLogger(LogStatus.Debug, this, "EXCHANGE Clear:" + MsgString);
                        // The view is cleared only when the message text occurs in m_symbol after
                        // its first character (IndexOf greater than 0), the container type is
                        // above zero and the chart is not the normal type. For example, MsgString
                        // "X" with m_symbol "A.X" gives index 2 and clears the view; with "X.A" it
                        // gives 0 and nothing is cleared.
                        if (m_symbol.IndexOf(MsgString) > 0 && TC_ContainerType > 0 && !TC_isNormalType)
                        {
                            ClearView(m_symbol, 0);
                        }
                        break;
                    case 2:
                    case 3:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// i4送Topic時
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            // Topics not in quoteSubTopicList are dropped before logging, so only subscribed
            // topics reach the comparison below.
            if (!quoteSubTopicList.Contains(strTopic))
            {
                return;
            }
            Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI_OnSetTopic:" + strTopic + ", Param:" + strParam);
            // The topic name to match is read from the app's common properties under I3TOPIC /
            // i3_changesymbol, so the comparison follows configuration rather than a fixed string.
            if (strTopic == Func.GetAppCommonProperty("I3TOPIC", "i3_changesymbol").ToString())
            {
                TCoreAPI.DataObject da = new TCoreAPI.DataObject();
                da.Symbol = strParam;
                // The security name is looked up only while connected. When not connected, or when
                // the lookup returns null or an empty list, the DataObject goes out with only
                // Symbol set. When the lookup finds names, the first result is used.
                if (isConnected)
                {
                    List<string> mListName = Quote.SymbolLookup(QuoteAPI, 0, strParam);
                    if (mListName != null && mListName.Count > 0)
                    {
                        da.SecurityName = mListName[0];
                    }
                }
                // The DataObject is sent with the i3SendTopic tag whether or not a name was found.
                Func.SendMessage(this, MessageType.Common, da, "i3SendTopic");
            }
        }

        /// <summary>
        /// 商品代碼尋找時
        /// </summary>
        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI_OnSymbolLookupUpdate");
            // The first lookup update sets isSymbolLookUp and, if the connection is already up,
            // sends QuoteConnect. Later updates skip this block, so the message is sent at most
            // once from here.
            if (!isSymbolLookUp)
            {
                isSymbolLookUp = true;
                if (isConnected)
                {
                    Func.SendMessage(this, MessageType.Common, "QuoteConnect", M_StatusChange);
                }
            }
            // Each lookup update writes the display name of the current symbol into the SYMBOL
            // column of todayData_db row 0; this assumes that row already exists.
            if (!string.IsNullOrEmpty(m_symbol))
            {
                TC_SymbolName = TC_GetSymbolName(m_symbol);
                todayData_db.Rows[0]["SYMBOL"] = TC_SymbolName;
            }
        }

        /// <summary>
        /// 即時資料時
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // isAddData starts false for every event. The redraw section at the end reads it to
            // choose between a full redraw with a new bar and an update of the last bar, so its
            // value there depends on what the calls made in between do to it.
            isAddData = false;
            // mt_symbol records which of the two tracked symbols the event belongs to. Later steps
            // compare it with m_symbol and m_symbol2 to pick the watermark and the set of lists.
            String mt_symbol = "";
            switch (DataType)
            {
                case TCQuoteAPIEx.DATA_TYPE_RTD:
                    #region DATA_TYPE_RTD//即時報價
                    // The tick is copied into a new KData whose fields are filled by the
                    // security-type switch below. For a security type the switch does not list,
                    // nothing is copied and mt_symbol stays empty.
                    KData _nData = new KData();
                    try
                    {
                        Int64 per = 1;
                        switch (SecurityType)
                        {
                            case TCQuoteAPIEx.SECURITY_TYPE_STOCK:
                                #region 股票即時報價
                                QuoteDataStock _dataStock = (QuoteDataStock)QuoteData;
                                // Ticks for any symbol other than the two tracked ones leave the
                                // handler here, before the redraw section.
                                if (_dataStock.Symbol != m_symbol && _dataStock.Symbol != m_symbol2)
                                {
                                    return;
                                }
                                mt_symbol = _dataStock.Symbol;
                                per = 1;
                                // Symbols containing TC.S.SSE have both volumes divided by per =
                                // 100; for example, a TradeQuantity of 500 is stored as Volume 5.
                                // Every other stock keeps per = 1.
                                if (mt_symbol.IndexOf("TC.S.SSE") != -1)
                                {
                                    per = 100;
                                }
                                _nData.utcDate = _dataStock.TradeDate;
                                _nData.utcTime = _dataStock.FilledTime;
                                _nData.Open = _dataStock.OpeningPrice;
                                _nData.High = _dataStock.HighPrice;
                                _nData.Low = _dataStock.LowPrice;
                                _nData.Close = _dataStock.TradingPrice;
                                _nData.Volume = _dataStock.TradeQuantity / per;
                                _nData.todayVolume = _dataStock.TradeVolume / per;
                                // Ask and Bid are written to the summary row straight from this
                                // thread, before any validity check, so they are updated even for
                                // ticks that are rejected later.
                                todayData_db.Rows[0]["ASK"] = _dataStock.Ask;
                                todayData_db.Rows[0]["BID"] = _dataStock.Bid;
                                #endregion
                                break;
                            case TCQuoteAPIEx.SECURITY_TYPE_FUTURES:
                                #region 期貨即時報價
                                QuoteDataFuture _dataFuture = (QuoteDataFuture)QuoteData;
                                if (_dataFuture.Symbol != m_symbol && _dataFuture.Symbol != m_symbol2)
                                {
                                    return;
                                }
                                mt_symbol = _dataFuture.Symbol;
                                _nData.utcDate = _dataFuture.TradeDate;
                                _nData.utcTime = _dataFuture.FilledTime;
                                _nData.Open = _dataFuture.OpeningPrice;
                                _nData.High = _dataFuture.HighPrice;
                                _nData.Low = _dataFuture.LowPrice;
                                _nData.Close = _dataFuture.TradingPrice;
                                _nData.Volume = _dataFuture.TradeQuantity;
                                _nData.todayVolume = _dataFuture.TradeVolume;
                                // For futures and options, open interest is carried in UnchVolume;
                                // stocks leave that field unset.
                                _nData.UnchVolume = _dataFuture.OpenInterest;
                                // m_symbolMonth is taken from real-time ticks only until the K
                                // data is ready; after that, ticks no longer change it.
                                if (!isKDataReady)
                                {
                                    m_symbolMonth = _dataFuture.Month;
                                }
                                todayData_db.Rows[0]["ASK"] = _dataFuture.Ask;
                                todayData_db.Rows[0]["BID"] = _dataFuture.Bid;
                                #endregion
                                break;
                            case TCQuoteAPIEx.SECURITY_TYPE_OPTIONS:
                                #region 選擇權即時報價
                                QuoteDataOption _dataOption = (QuoteDataOption)QuoteData;
                                if (_dataOption.Symbol != m_symbol && _dataOption.Symbol != m_symbol2)
                                {
                                    return;
                                }
                                mt_symbol = _dataOption.Symbol;
                                _nData.utcDate = _dataOption.TradeDate;
                                _nData.utcTime = _dataOption.FilledTime;
                                _nData.Open = _dataOption.OpeningPrice;
                                _nData.High = _dataOption.HighPrice;
                                _nData.Low = _dataOption.LowPrice;
                                _nData.Close = _dataOption.TradingPrice;
                                _nData.Volume = _dataOption.TradeQuantity;
                                _nData.todayVolume = _dataOption.TradeVolume;
                                _nData.UnchVolume = _dataOption.OpenInterest;
                                if (!isKDataReady)
                                {
                                    m_symbolMonth = _dataOption.Month;
                                }
                                todayData_db.Rows[0]["ASK"] = _dataOption.Ask;
                                todayData_db.Rows[0]["BID"] = _dataOption.Bid;
                                #endregion
                                break;
                        }
                        if (isActiveDebug)
                        {
                            String logData = String.Format("REALTIME-Tick:{0},{1},{2},{3},{4},{5},{6},{7},{8}", mt_symbol, _nData.utcDate, _nData.utcTime, _nData.Open, _nData.High, _nData.Low, _nData.Close, _nData.Volume, m_volume);
                            Func.SystemLogger(LogStatus.Debug, this, logData);
                        }
                        // A tick whose four prices are all zero, or whose Close is long.MinValue,
                        // is treated as carrying no price and dropped. This happens after Ask and
                        // Bid have already been stored.
                        if ((_nData.Open == 0 && _nData.High == 0 && _nData.Low == 0 && _nData.Close == 0) || _nData.Close == long.MinValue)
                        {
                            Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI-value = 0 or null");
                            return;
                        }
                        // A zero utcDate or utcTime cannot be placed on the time axis, so the tick
                        // is dropped.
                        if (_nData.utcDate == 0 || _nData.utcTime == 0)
                        {
                            Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI-DataTime error");
                            return;
                        }
                        // After the initial load, a cumulative todayVolume below the stored
                        // watermark for that symbol is taken as the count starting over. The
                        // watermark is reset to 0 so the tick passes the growth test below. For
                        // example, with m_volume 8000 and a tick whose todayVolume is 120, both
                        // times are logged, m_volume becomes 0, and 120 > 0 is then accepted.
                        if (isKDataReady && OriDataList.Count > 0 && _nData.Volume >= 0)
                        {
                            if (mt_symbol == m_symbol && _nData.todayVolume < m_volume)
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI-diffDay1:" + OriDataList.Last().utcDate + ":" + OriDataList.Last().utcTime);
                                Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI-diffDay2:" + _nData.utcDate + ":" + _nData.utcTime);
                                m_volume = 0;
                            }
                            else if (mt_symbol == m_symbol2 && _nData.todayVolume < m_volume2)
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI-diffDay3:" + OriDataList.Last().utcDate + ":" + OriDataList.Last().utcTime);
                                Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI-diffDay4:" + _nData.utcDate + ":" + _nData.utcTime);
                                m_volume2 = 0;
                            }
                        }
                        // Without both the session open list and the close list, a tick cannot be
                        // matched to a session, so nothing is stored.
                        if (m_iCloseTime.Count < 1 || m_iOpenTime.Count < 1)
                            return;

                        // Date becomes a yyyyMMdd integer (year × 10000 + month × 100 + day) and
                        // Time an HH:mm:ss string, both taken from the tick's local time.
                        DateTime currentTime = UtcToLocal(_nData.utcDate, _nData.utcTime);
                        _nData.Date = currentTime.Year * 10000 + currentTime.Month * 100 + currentTime.Day;
                        _nData.Time = String.Format("{0:00}:{1:00}:{2:00}", currentTime.Hour, currentTime.Minute, currentTime.Second);
                        DateTime tmpLocalTime = currentTime;
                        // openDT and closeDT hold the bounds of the last session examined. The
                        // check above guarantees at least one pass of the loop, so when the loop
                        // ends they hold a real session's bounds, and these are copied into the
                        // KData before it is stored.
                        int openDT = 0;
                        int closeDT = 240000;
                        bool isSet = false;
                        // Sessions are paired by index and tried in order, and the first one that
                        // accepts the tick wins. Times are HHmmss integers compared with utcTime,
                        // so 93000 lies inside a session from 90000 to 113000.
                        for (int p = 0; p < m_iOpenTime.Count && p < m_iCloseTime.Count; p++)
                        {
                            openDT = m_iOpenTime[p];
                            closeDT = m_iCloseTime[p];
                            Int64 currDT = _nData.utcTime;
                            // A tick strictly inside the session keeps its time unchanged.
                            if (currDT > m_iOpenTime[p] && currDT < m_iCloseTime[p])
                            {
                                isSet = true;
                                break;
                            }
                            else if (currDT == m_iOpenTime[p])
                            {
                                // A tick exactly at the session open is moved one second later so
                                // that it falls inside the session. The local time is rebuilt from
                                // utcTime's hour plus 8 and its minute, with seconds set to zero,
                                // and then one second is added. For example, utcTime 13000 gives
                                // 09:30:00 and then 09:30:01. Time is reformatted as HH:mm, and
                                // utcTime is recomputed from the new value through
                                // ToUniversalTime, which uses the machine's time zone.
                                tmpLocalTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, _nData.utcTime / 10000 + 8, _nData.utcTime / 100 % 100, 0);
                                tmpLocalTime = tmpLocalTime + new TimeSpan(0, 0, 0, 1);
                                _nData.Time = String.Format("{0:HH:mm}", tmpLocalTime);
                                DateTime tmpUtcTime = tmpLocalTime.ToUniversalTime();
                                _nData.utcTime = tmpUtcTime.Hour * 10000 + tmpUtcTime.Minute * 100 + tmpUtcTime.Second;
                                isSet = true;
                                break;
                            }
                            else if (currDT == m_iCloseTime[p])
                            {
                                // A tick exactly at the session close is moved one second earlier
                                // by the same rebuild. For example, utcTime 53000 becomes 13:29:59
                                // locally, and utcTime is recomputed from that.
                                tmpLocalTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, _nData.utcTime / 10000 + 8, _nData.utcTime / 100 % 100, 0);
                                tmpLocalTime = tmpLocalTime - new TimeSpan(0, 0, 0, 1);
                                _nData.Time = String.Format("{0:HH:mm}", tmpLocalTime);
                                DateTime tmpUtcTime = tmpLocalTime.ToUniversalTime();
                                _nData.utcTime = tmpUtcTime.Hour * 10000 + tmpUtcTime.Minute * 100 + tmpUtcTime.Second;
                                isSet = true;
                                break;
                            }
                            else if (m_iCloseTime[p] >= 160000)//23:59:59
                            {
                                // For sessions whose close is 160000 or higher, the tick time is
                                // shifted by 80000 and compared with open + 80000 and with the
                                // stored close. For example, a currDT of 150000 becomes 230000 and
                                // is accepted if it lies above the session's open + 80000 and
                                // below its close. Matches at the open or close again move the
                                // time one second inward, rebuilt from the unshifted utcTime.
                                currDT = currDT + 80000;
                                if (currDT > m_iOpenTime[p] + 80000 && currDT < m_iCloseTime[p])
                                {
                                    isSet = true;
                                    break;
                                }
                                else if (currDT == m_iOpenTime[p] + 80000)
                                {
                                    tmpLocalTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, _nData.utcTime / 10000 + 8, _nData.utcTime / 100 % 100, 0);
                                    tmpLocalTime = tmpLocalTime + new TimeSpan(0, 0, 0, 1);
                                    _nData.Time = String.Format("{0:HH:mm}", tmpLocalTime);
                                    DateTime tmpUtcTime = tmpLocalTime.ToUniversalTime();
                                    _nData.utcTime = tmpUtcTime.Hour * 10000 + tmpUtcTime.Minute * 100 + tmpUtcTime.Second;
                                    isSet = true;
                                    break;
                                }
                                else if (currDT == m_iCloseTime[p])
                                {
                                    tmpLocalTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, _nData.utcTime / 10000 + 8, _nData.utcTime / 100 % 100, 0);
                                    tmpLocalTime = tmpLocalTime - new TimeSpan(0, 0, 0, 1);
                                    _nData.Time = String.Format("{0:HH:mm}", tmpLocalTime);
                                    DateTime tmpUtcTime = tmpLocalTime.ToUniversalTime();
                                    _nData.utcTime = tmpUtcTime.Hour * 10000 + tmpUtcTime.Minute * 100 + tmpUtcTime.Second;
                                    isSet = true;
                                    break;
                                }
                            }
                        }
                        // A tick that matches no session is dropped without touching the stored
                        // lists or the OHLC columns of the summary row.
                        if (!isSet)
                        {
                            return;
                        }
                        // TIME in the summary row is set here, before the volume test, so the
                        // clock follows every in-session tick of the primary symbol even when that
                        // tick adds no volume.
                        if (mt_symbol == m_symbol)
                        {
                            todayData_db.Rows[0]["TIME"] = _nData.Time;
                        }
                        // A tick whose cumulative volume has not grown past the watermark is
                        // normally a repeat. It is dropped when todayVolume is a real nonzero
                        // value, or when its Close equals the last XDataList bar. Otherwise, for
                        // futures symbols (containing TC.F.) with a negative todayVolume and a
                        // default localDateTime, it is stored through setNowData with todayVolume
                        // forced to 0.
                        if ((mt_symbol == m_symbol && _nData.todayVolume <= m_volume) || (mt_symbol == m_symbol2 && _nData.todayVolume <= m_volume2))
                        {
                            if ((_nData.todayVolume != 0 && _nData.todayVolume != long.MinValue) || (XDataList.Count > 0 && _nData.Close == XDataList[XDataList.Count - 1].Close))
                            {
                                return;
                            }
                            else
                            {
                                if (mt_symbol.IndexOf("TC.F.") >= 0 && _nData.todayVolume < 0)
                                {
                                    if (_nData.localDateTime == default(DateTime))
                                    {
                                        _nData.todayVolume = 0;
                                        _nData.iOpenTime = openDT;
                                        _nData.iCloseTime = closeDT;
                                        _nData.localDateTime = tmpLocalTime;
                                        setNowData(_nData, OriDataList, XDataList, todayDataList);
                                    }
                                }
                            }
                        }
                        // A tick of the primary symbol is stored when its cumulative volume is 0
                        // or exceeds m_volume, and the watermark moves up to that value. For
                        // example, with m_volume 1000, a todayVolume of 1005 stores the tick and
                        // sets m_volume to 1005; an identical second tick is then dropped by the
                        // repeat test above. The session bounds and the adjusted local time are
                        // stored with the tick in the primary lists.
                        if (mt_symbol == m_symbol)//如果報價資料大於原本的Volume
                        {
                            if (_nData.todayVolume == 0 || _nData.todayVolume > m_volume)//第一個條件是為了確保過時間時Change可以被顯示
                            {
                                m_volume = _nData.todayVolume;
                                _nData.iOpenTime = openDT;
                                _nData.iCloseTime = closeDT;
                                _nData.localDateTime = tmpLocalTime;
                                setNowData(_nData, OriDataList, XDataList, todayDataList);
                            }
                        }
                        else if (mt_symbol == m_symbol2)
                        {
                            // The secondary symbol follows the same rule against m_volume2 and is
                            // written into the lists whose names end in 2.
                            if (_nData.todayVolume == 0 || _nData.todayVolume > m_volume2)//第一個條件是為了確保過時間時Change可以被顯示
                            {
                                m_volume2 = _nData.todayVolume;
                                _nData.iOpenTime = openDT;
                                _nData.iCloseTime = closeDT;
                                _nData.localDateTime = tmpLocalTime;
                                setNowData(_nData, OriDataList2, XDataList2, todayDataList2);
                            }
                        }

                        // The OHLC columns of the summary row are updated on the UI thread, for
                        // the primary symbol only. VOLUME is todayVolume + Volume, QTY is the last
                        // trade size, TIME appends :00 to Time, and UPDOWN is Close − Open. This
                        // update is queued for every tick that reaches this point, whether or not
                        // it was stored.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                if (mt_symbol == m_symbol)
                                {
                                    todayData_db.Rows[0]["OPEN"] = _nData.Open;
                                    todayData_db.Rows[0]["HIGH"] = _nData.High;
                                    todayData_db.Rows[0]["LOW"] = _nData.Low;
                                    todayData_db.Rows[0]["CLOSE"] = _nData.Close;
                                    todayData_db.Rows[0]["VOLUME"] = _nData.todayVolume + _nData.Volume; //總量
                                    todayData_db.Rows[0]["QTY"] = _nData.Volume; //單量
                                    DateTime _tmp = UtcToLocal(_nData.utcDate, _nData.utcTime);
                                    todayData_db.Rows[0]["DATE"] = _tmp.ToString("yyyy/MM/dd");
                                    todayData_db.Rows[0]["TIME"] = _nData.Time + ":00";
                                    todayData_db.Rows[0]["UPDOWN"] = _nData.Close - _nData.Open;
                                }
                            }
                            catch (Exception ec)
                            {
                                Func.SystemLogger(LogStatus.Error, this, ec.StackTrace);
                            }
                        }));
                    }
                    catch (Exception ec)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ec.StackTrace);
                    }
                    #endregion
                    break;
                case TCQuoteAPIEx.DATA_TYPE_HISTORY:
                    #region HISTORY_TYPE_HISTORY//線圖DK:Day1_K
                    // m_type records the chart kind of the data last received (0 here for day K),
                    // and TC_GetKData is passed this value when the connection comes back.
                    m_type = 0;
                    Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI_OnQuoteData 1DK-1");
                    TechanicalAnalysis _hisDataDK = (TechanicalAnalysis)QuoteData;
                    TechanicalAnalysisItem setHisDK = new TechanicalAnalysisItem();
                    if (_hisDataDK.Symbol != m_symbol && _hisDataDK.Symbol != m_symbol2)
                    {
                        return;
                    }
                    mt_symbol = _hisDataDK.Symbol;
                    // History is merged while holding the KDataList lock, so other code that locks
                    // the same list does not see a half-built series.
                    lock (KDataList)
                    {
                        if (_hisDataDK.Symbol == m_symbol)
                        {
                            // Before the first load completes, the data fills the primary lists
                            // and the matching query over m_startTime to m_endTime is cancelled.
                            // In recovery mode the data goes through the shorter setDKData
                            // overload, and the chart is rebuilt on the UI thread, which also
                            // reports FinishRecoverData. When neither condition holds, the data is
                            // not stored, but the redraw section still runs.
                            if (!isKDataReady)
                            {
                                setDKData(_hisDataDK, setHisDK, OriDataList, XDataList, todayDataList);
                                CancelOrder(m_symbol, m_startTime, m_endTime, 1);
                            }
                            else if (isRecoverData)
                            {
                                setDKData(_hisDataDK);
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    reGetKData();
                                    //要補的值接收完重畫
                                    Func.SendMessage(this, MessageType.Common, "FinishRecoverData", TC_StatusChange);
                                    //再移除一次重復的查詢
                                    CancelOrder(m_symbol, m_startTime2, m_endTime2, 1);
                                }));
                            }
                        }
                        else if (_hisDataDK.Symbol == m_symbol2)
                        {
                            // History for the secondary symbol resets m_volume2 so that the next
                            // tick with positive volume is accepted, fills the lists ending in 2,
                            // and cancels its query over m_OriStartTime to m_endTime.
                            m_volume2 = 0;
                            setDKData(_hisDataDK, setHisDK, OriDataList2, XDataList2, todayDataList2);
                            CancelOrder(m_symbol2, m_OriStartTime, m_endTime, 1);
                        }
                    }
                    #endregion
                    break;
                case TCQuoteAPIEx.DATA_TYPE_MK:
                    #region HISTORY_TYPE_1MK//線圖MK:Min1_K
                    // Minute K data sets m_type to 4 and follows the same three paths as day K. In
                    // recovery mode the cancel is issued here, before the UI-thread rebuild is
                    // queued.
                    m_type = 4;
                    TechanicalAnalysis _hisData1MK = (TechanicalAnalysis)QuoteData;
                    TechanicalAnalysisItem setHis1MK = new TechanicalAnalysisItem();
                    Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK Start");
                    if (_hisData1MK.Symbol != m_symbol && _hisData1MK.Symbol != m_symbol2)
                    {
                        return;
                    }
                    mt_symbol = _hisData1MK.Symbol;
                    lock (KDataList)
                    {
                        if (_hisData1MK.Symbol == m_symbol)
                        {
                            if (!isKDataReady)
                            {
                                setMKData(_hisData1MK, setHis1MK, OriDataList, XDataList, todayDataList);
                                CancelOrder(m_symbol, m_startTime, m_endTime, 1);
                            }
                            else if (isRecoverData)
                            {
                                setMKData(_hisData1MK, setHis1MK);
                                //再移除一次重復的查詢
                                CancelOrder(m_symbol, m_startTime2, m_endTime2, 1);
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    reGetKData();
                                    //要補的值接收完重畫
                                    Func.SendMessage(this, MessageType.Common, "FinishRecoverData", TC_StatusChange);
                                }));
                            }
                        }
                        else if (_hisData1MK.Symbol == m_symbol2)
                        {
                            setMKData(_hisData1MK, setHis1MK, OriDataList2, XDataList2, todayDataList2);
                            CancelOrder(m_symbol2, m_OriStartTime, m_endTime, 1);
                        }
                    }
                    #endregion
                    break;
                case TCQuoteAPIEx.DATA_TYPE_FTICK:
                    #region HISTORY_TYPE_FTICK//線圖TICK歷史訊息
                    // Tick history is merged under the same lock into the primary or secondary
                    // lists, and then the FTICK subscription for that symbol is removed.
                    // m_startTime and m_endTime must hold integer text for Int32.Parse.
                    TimeAndSales _hisTick = (TimeAndSales)QuoteData;
                    TimeAndSalesItem setHisTick = new TimeAndSalesItem();
                    if (_hisTick.Symbol != m_symbol && _hisTick.Symbol != m_symbol2)
                    {
                        return;
                    }
                    mt_symbol = _hisTick.Symbol;
                    Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI_OnQuoteData DATA_TYPE_Tick:" + _hisTick.Symbol);
                    lock (KDataList)
                    {
                        if (_hisTick.Symbol == m_symbol)
                        {
                            setTKData(_hisTick, setHisTick, OriDataList, XDataList, todayDataList);
                        }
                        else if (_hisTick.Symbol == m_symbol2)
                        {
                            setTKData(_hisTick, setHisTick, OriDataList2, XDataList2, todayDataList2);
                        }
                    }
                    DataParameters reqData = new DataParameters();
                    reqData.StartTime = Int32.Parse(m_startTime);
                    reqData.EndTime = Int32.Parse(m_endTime);
                    reqData.SecurityType = TCQuoteAPIEx.SECURITY_TYPE_QUERY;
                    reqData.Symbol = _hisTick.Symbol;
                    QuoteAPI.UnsubQuote(TCQuoteAPIEx.DATA_TYPE_FTICK, reqData);
                    #endregion
                    break;
                // Real-time K events leave right away and never reach the redraw logic; unknown
                // data types do the same.
                case TCQuoteAPIEx.DATA_TYPE_RTK:
                    return;
                case TCQuoteAPIEx.DATA_TYPE_OPTION:
                    // Option Greeks are parsed and then continue to the redraw section, where they
                    // are treated like real-time data.
                    ParseOptGreeksData((qdOptionGreeks)QuoteData);
                    break;
                default:
                    return;
            }
            // Once the control is closing, stored data is no longer drawn.
            if (isCloseing)
            {
                return;
            }
            try
            {
                // Live drawing is on only when the view is not shifted, that is when m_shift is 0.
                if (m_shift == 0)
                {
                    drawRealTime = true;
                }
                else
                {
                    drawRealTime = false;
                }
                // While K data is not ready, any event other than real-time or option Greeks
                // finishes the initial load. The end of the query is announced, the current bar
                // state is reset, the series are combined, and isKDataReady is set, so later
                // history events take the merge or recovery paths above.
                if (!isKDataReady && DataType != TCQuoteAPIEx.DATA_TYPE_RTD && DataType != TCQuoteAPIEx.DATA_TYPE_OPTION)
                {
                    Func.SendMessage(this, MessageType.Common, M_EndQueryKData, M_GroupName);
                    resetNowData();
                    CombineData();
                    if (TC_ContainerType == ContainerType.trend && !TC_isNormalType)
                    {
                        // For non-normal trend charts with fewer than 120 bars the offset is fixed
                        // at 60; otherwise m_KbarOffset is used. The real-time branch below
                        // switches to m_KbarOffset once the bar count reaches 120.
                        if (TC_TotalBarCount < 120)
                        {
                            TC_KbarOffset = 60;
                        }
                        else
                        {
                            TC_KbarOffset = m_KbarOffset;
                        }
                    }
                    isKDataReady = true;
                    // The rest of the load runs later on the UI thread. A plain reload calls
                    // reGetKData, while recovery calls ExtendRecoverData from m_RecoverTime over
                    // m_day_count_minK − 5 days, so 10 becomes 5. The order container is then
                    // switched to the symbol, and each registered real-time listener receives the
                    // last bar.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            if (!isRecoverData)
                            {
                                reGetKData();
                            }
                            else
                            {
                                ExtendRecoverData(m_RecoverTime, m_day_count_minK - 5);
                            }
                            if (TC_OrderContainer != null)
                            {
                                TC_OrderContainer.TC_changeSymbol(m_symbol);
                            }
                            if (KDataList.Count > 0)
                            {
                                foreach (RealTimeInterface realTime in RTList)
                                {
                                    realTime.TC_RealTimeData(KDataList.Last());
                                }
                            }
                        }
                        catch (Exception ec)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ec.StackTrace);
                        }
                    }));
                }
                if (isKDataReady)
                {
                    // When a secondary symbol name is set, the summary row is refilled on this
                    // thread from the last bar of KDataList instead of from the raw tick.
                    if (!string.IsNullOrWhiteSpace(SymbolName2) && KDataList.Count > 0)
                    {
                        todayData_db.Rows[0]["OPEN"] = KDataList.Last().Open;
                        todayData_db.Rows[0]["HIGH"] = KDataList.Last().High;
                        todayData_db.Rows[0]["LOW"] = KDataList.Last().Low;
                        todayData_db.Rows[0]["CLOSE"] = KDataList.Last().Close;
                        todayData_db.Rows[0]["VOLUME"] = KDataList.Last().todayVolume + KDataList.Last().Volume; //總量
                        todayData_db.Rows[0]["QTY"] = KDataList.Last().Volume; //單量
                        DateTime _lastTime = UtcToLocal(KDataList.Last().utcDate, KDataList.Last().utcTime);
                        todayData_db.Rows[0]["DATE"] = _lastTime.ToString("yyyy/MM/dd");
                        todayData_db.Rows[0]["TIME"] = KDataList.Last().Time + ":00";
                        todayData_db.Rows[0]["UPDOWN"] = KDataList.Last().Close - KDataList.Last().Open;
                    }
                    setViewIndex();
                    // Real-time and Greek events take the live path; history events take the full
                    // redraw path.
                    if (DataType == TCQuoteAPIEx.DATA_TYPE_RTD || DataType == TCQuoteAPIEx.DATA_TYPE_OPTION)
                    {
                        if (drawRealTime)
                        {
                            // A new bar needs the full sequence: view range, bar offset, list
                            // count, real-time and indicator data, drawing, strike items, and
                            // finally the info panel one index further on.
                            if (isAddData)
                            {
                                GetViewMaxMin();

                                if (TC_ContainerType == ContainerType.trend && !TC_isNormalType && TC_TotalBarCount >= 120 && TC_KbarOffset != m_KbarOffset)
                                {
                                    TC_KbarOffset = m_KbarOffset;
                                }
                                SendListCount();
                                SetRealTimeData(isAddData);
                                SetTechData(false);
                                DrawTechs(true, false);
                                if (TC_OrderContainer != null)
                                {
                                    TC_OrderContainer.TC_MoveStrikeItem(0);
                                }
                                TC_ShowInfo(m_mouseIndex + 1);
                            }
                            else
                            {
                                // When no bar was added, only the last bar changed. The view's
                                // price and volume extremes are widened to include it instead of
                                // being recomputed, and only the last bar is redrawn through
                                // updateRealTime.
                                if (KDataList.Last().High > max)
                                {
                                    max = KDataList.Last().High;
                                }
                                if (KDataList.Last().Low < min)
                                {
                                    min = KDataList.Last().Low;
                                }
                                if (KDataList.Last().Volume > max_volume)
                                {
                                    max_volume = KDataList.Last().Volume;
                                }
                                if (KDataList.Last().Volume < min_volume)
                                {
                                    min_volume = KDataList.Last().Volume;
                                }
                                updateRealTime();
                                TC_ShowInfo(m_mouseIndex);
                            }
                        }
                        else
                        {
                            // When the view is shifted away from the newest bars, a new bar only
                            // moves the slider on by one (m_shift + 1) and refreshes the time
                            // line, and the real-time data is still recorded.
                            if (isAddData)
                            {
                                SendListCount();
                                setSlider(m_shift + 1, m_viewDays);
                                if (timeLine != null)
                                {
                                    timeLine.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            timeLine.TC_SetRealTimeData(true);
                                        }
                                        catch (Exception ec)
                                        {
                                            Func.SystemLogger(LogStatus.Error, this, ec.StackTrace);
                                        }
                                    }));
                                }
                            }
                            SetRealTimeData(isAddData);
                        }
                    }
                    else
                    {
                        // History data recomputes the view range and all indicator data from
                        // scratch with SetTechData(true), redraws, and then has the time line
                        // redraw its lines on the UI thread.
                        GetViewMaxMin();

                        SendListCount();
                        SetTechData(true);
                        Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI_OnQuoteData SetTechData:" + m_symbol);
                        DrawTechs(true, true);
                        Func.SystemLogger(LogStatus.Debug, this, "QuoteAPI_OnQuoteData DrawTechs:" + m_symbol);
                        if (timeLine != null)
                        {
                            timeLine.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                try
                                {
                                    TC_putDrawLine();
                                }
                                catch (Exception ec)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ec.StackTrace);
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                // Any exception during the redraw is logged with its stack trace and the event is
                // then dropped; each queued UI delegate is wrapped in the same handling.
                Func.SystemLogger(LogStatus.Error, this, ec.StackTrace);
            }
        }
    }
}
