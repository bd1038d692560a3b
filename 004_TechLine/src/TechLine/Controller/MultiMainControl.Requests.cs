/*
 * Loads and redraws quote data for a chart control and formats the values it shows. TC_GetKData
 * queues each request in m_chgSymbolList and throttles bursts with the m_stopQuoteData stopwatch.
 * OrderData then works out a yyMMddHH time window from the chart type and day count. If only the
 * period changed, it rebuilds the series from data already in memory. If the symbol changed, it
 * cancels the old subscription through CancelOrder, clears the view, may reload a local data file,
 * and subscribes again through RegistOrder. OrderData2 and ExtendRecoverData add a second symbol
 * or an earlier range, and the helpers format values, parse trading sessions, push decimal counts
 * to the chart components and store per-binding settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TCoreAPI;
using TechLine.Components;
using TechLine.Components.Base;
using I4Framework;
using static I4Framework.Define;
using System.Threading;

namespace TechLine.Controller
{
    /// <summary>
    /// MultiMainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MultiMainControl : System.Windows.Controls.UserControl, MainControlInterface, DrawControlInterface
    {
        #region TC functions

        /// <summary>
        /// 取消訂閱 QUOTE_DATA
        /// </summary>
        private void CancelOrder(string symbol, string stime, string etime, int type = 0) {
            // Builds a request from symbol and range, marking symbols that contain ".O." as Greeks
            // and all others as stock. With type 0 it also drops the real-time subscription, and
            // any Greeks subscription, before removing the recovery range. The range is removed at
            // the level chosen by the field m_type, not by the type parameter: 4 uses minutes, 5
            // sends nothing, and every other value uses K-lines.
            String strResult = "";
            TCQuoteWrapperAPILib.DataParameters req = new TCQuoteWrapperAPILib.DataParameters();
            // The same ".O." test appears in RegistOrder and ExtendRecoverData, so a symbol is
            // classified the same way when it is subscribed and when it is cancelled.
            if (symbol.IndexOf(".O.") < 0) {
                req.SecurityType = (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_STOCK;
            } else {
                req.SecurityType = (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_GREEKS;
            }
            req.Symbol = symbol;
            if (type == 0) {
                strResult = TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCQuoteWrapperAPILib.TCQuoteInfoLevel.TC_SUB_STOCK, symbol);
                // The Greeks unsubscription runs only when UnSubSymbol returns a non-null result.
                if (strResult != null) {
                    Func.SystemLogger(LogStatus.Debug, this, m_Name + ":GetKData 取消即時訂閱:" + symbol + ", " + strResult);
                    if (req.SecurityType == (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_GREEKS) {
                        req.GreeksType = TC_GreeksType;
                        TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, TC_GreeksType);
                    } else {
                        // In this branch SecurityType can only be STOCK, so whether Greeks are
                        // dropped depends only on isUnderlying returning 1.
                        if (req.SecurityType != (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_OPTION) {
                            if (QuoteAPI.isUnderlying(symbol) == 1) {
                                req.GreeksType = TC_GreeksType;
                                TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, TC_GreeksType);
                            }
                        }
                    }
                }
                // Clears the extended range that ExtendRecoverData stores, so a later extension
                // starts fresh after the symbol is released.
                m_startTime2 = "";
                m_endTime2 = "";
            }
            // stime and etime must be numeric strings, such as yyMMddHH values. The parse sits
            // outside the try block, so a bad string throws to the caller; OrderData and
            // OrderData2 are the callers in this file.
            if (m_type != 5) {
                req.StartTime = int.Parse(stime);
                req.EndTime = int.Parse(etime);
            }
            Func.SystemLogger(LogStatus.Debug, this, "GetKData 取消回補訂閱:" + symbol + "-" + stime + "~" + etime);
            try {
                // m_type is read at the time of the call, so CancelOrder must run before the field
                // is changed to the new type.
                if (m_type == 4) {
                    strResult = QuoteAPI.UnsubQuote((int)TCQuoteWrapperAPILib.TCQuoteRecoverLevel.TC_REC_MIN,req);
                } else if (m_type != 5) {
                    strResult = QuoteAPI.UnsubQuote((int)TCQuoteWrapperAPILib.TCQuoteRecoverLevel.TC_REC_KLINE,req);
                }
            } catch (Exception e) {
                Func.SystemLogger(LogStatus.Fatal, this, e.StackTrace);
            }
        }

        /// <summary>
        /// QUOTE - K線訂閱下單
        /// </summary>
        private void RegistOrder(string symbol, string stime, string etime, int type) {
            Func.SystemLogger(LogStatus.Debug, this, m_Name + ":GetKData 訂閱即時資料:" + symbol + ", sTime:" + stime);
            // Subscribes to real-time data on a new thread and, when TC_Greeks is set, to Greeks
            // on another thread. The recovery range is subscribed on the calling thread. The
            // recovery level comes from the type parameter: 4 uses minutes, 5 or 6 use ticks, and
            // any other value uses K-lines.
            TCQuoteWrapperAPILib.DataParameters req = new TCQuoteWrapperAPILib.DataParameters();
            if (symbol.IndexOf(".O.") < 0) {
                req.SecurityType = (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_STOCK;
            } else {
                req.SecurityType = (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_GREEKS;
            }
            req.Symbol = symbol;
            // SubSymbol runs on its own thread, so the recovery subscription below does not wait
            // for it, and the order of the two calls is not fixed.
            Thread thdsym = new Thread(() => {
                TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCQuoteWrapperAPILib.TCQuoteInfoLevel.TC_SUB_STOCK, symbol);
            });
            thdsym.Start();
            Func.SystemLogger(LogStatus.Debug, this, m_Name + ":GetKData 訂閱即時資料 End");
            if (TC_Greeks) {
                if (req.SecurityType == (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_GREEKS) {
                    req.GreeksType = TC_GreeksType;
                    Thread thdquote = new Thread(() => {
                        TCoreAPI.Quote.SubGreeks(QuoteAPI, symbol, TC_GreeksType);
                    });
                    thdquote.Start();
                } else {
                    // SecurityType is STOCK here, so the Greeks subscription depends only on
                    // isUnderlying returning 1.
                    if (req.SecurityType != (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_OPTION) {
                        if (QuoteAPI.isUnderlying(symbol) == 1) {
                            req.GreeksType = TC_GreeksType;
                            Thread thdquote = new Thread(() => {
                                TCoreAPI.Quote.SubGreeks(QuoteAPI, symbol, TC_GreeksType);
                            });
                            thdquote.Start();
                        }
                    }
                }
            }
            Func.SystemLogger(LogStatus.Debug, this, m_Name + ":GetKData 訂閱回補資料:" + symbol);
            // Unlike CancelOrder, both bounds are parsed for every type. In the trend case
            // OrderData passes the literal "2" for both, which parses to 2.
            req.StartTime = int.Parse(stime);
            req.EndTime = int.Parse(etime);
            if (type == 4) {
                QuoteAPI.SubQuote((int)TCQuoteWrapperAPILib.TCQuoteRecoverLevel.TC_REC_MIN, req);
            }else if (type == 5 || type == 6) {
                QuoteAPI.SubQuote((int)TCQuoteWrapperAPILib.TCQuoteRecoverLevel.TC_REC_TICK, req);
            } else {
                QuoteAPI.SubQuote((int)TCQuoteWrapperAPILib.TCQuoteRecoverLevel.TC_REC_KLINE,req);
            }
            Func.SystemLogger(LogStatus.Debug, this, m_Name + ":GetKData 回補區間:" + stime + "~" + etime);
            // Restart sets Elapsed back to zero. TC_GetKData compares it with one second to decide
            // whether a queued burst of requests may go through.
            m_stopQuoteData.Restart();
        }
        /// <summary>
        /// 訂閱商品資訊
        /// </summary>
        private void OrderData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK) {
            // Handles one request, in this order: record the day count, compute the window, then
            // choose among three paths. The first is an in-memory rebuild for a period change on
            // the same symbol. The second is a full resubscription for a new symbol, a moved end
            // time, or a change of type family. The third is a slider-only update. Every early
            // exit also empties m_chgSymbolList, except the empty-symbol exit, which removes one
            // entry.
            m_start_date_k = start_date_k;
            m_day_count_minK = day_count_minK;
            Func.SystemLogger(LogStatus.Debug, this, m_Name + ":OrderData count:" + m_day_count_minK);
            //宣告資料處理中
            isRecoverData = false;
            isRecoverNoData = false;
            // Without a connection nothing is subscribed. The requested settings are stored with
            // the minute interval raised to at least 1, and the queue is emptied so that the next
            // TC_GetKData call is not held back.
            if (!isConnected) {
                m_symbol = symbol;
                m_volume = 0;
                m_type = type;
                m_viewDays = views;
                m_oldViewDays = views;
                m_shift = shift;
                m_minute_interval = minute_interval;
                if (m_minute_interval < 1) {
                    m_minute_interval = 1;
                }
                SymbolOrder outKey;
                // Emptying the queue leaves its count at 0, so the next enqueue makes the count 1
                // and passes TC_GetKData's throttle check.
                while (m_chgSymbolList.IsEmpty == false) {
                    m_chgSymbolList.TryDequeue(out outKey);
                }
                return;
            }
            string startTime = "";
            string endTime = "";
            DateTime onDateNow = DateTime.Now;
            DateTime onDateBefore = new DateTime();
            m_isDifType = false;
            try {
                onDateNow = DateTime.Now;
                // Types 0 to 3 go back m_day_count_minK days. For example, a count of 3 gives a
                // start three days before now at hour 00 and an end of today at hour 23, both
                // written as yyMMddHH.
                if(type == 0 || type == 1 || type == 2 || type == 3) {
                    onDateBefore = onDateNow.AddDays((-1) * m_day_count_minK);
                    startTime = string.Format("{0:yyMMdd00}", onDateBefore);
                    endTime = string.Format("{0:yyMMdd23}", onDateNow);
                    // m_type still holds the previous type here. Moving from minute or tick data
                    // (4 to 6) to day or K-line types (0 to 3) sets m_isDifType, which forces a
                    // full reload even for the same symbol.
                    if (m_type == 4 || m_type == 5 || m_type == 6) {
                        m_isDifType = true;
                    }
                }else if (type == 4) {
                    // A day count of 0 asks for today only.
                    if (m_day_count_minK == 0) {
                        startTime = string.Format("{0:yyMMdd00}", onDateNow);
                        endTime = string.Format("{0:yyMMdd23}", onDateNow);
                    } else {
                        if (TC_ContainerType != ContainerType.trend|| TC_isNormalType) {
                            // The request covers at most five days: a count of 10 starts five days
                            // back. For counts of six or more, the later block sets isRecoverData
                            // and m_RecoverTime to mark that more was wanted than this window
                            // covers.
                            if (m_day_count_minK < 6) {
                                onDateBefore = onDateNow.AddDays((-1) * m_day_count_minK);
                            } else {
                                onDateBefore = onDateNow.AddDays(-5);
                            }
                            // Clamps the start to the first day of 2000 so that the two-digit yy
                            // in the window strings stays in range.
                            if (onDateBefore.Year < 2000) {
                                onDateBefore = new DateTime(2000, 1, 1);
                            }
                            startTime = string.Format("{0:yyMMdd00}", onDateBefore);
                            endTime = string.Format("{0:yyMMdd23}", onDateNow);
                        } else {
                            // In trend containers that are not in normal mode, the literal "2" is
                            // sent as both bounds instead of a date window.
                            startTime = "2";
                            endTime = startTime;
                        }
                    }
                    // Switching into minute data from any other type counts as a change of type
                    // family.
                    if (m_type != 4) {
                        m_isDifType = true;
                    }
                }else if (type == 5 || type == 6) {
                    // Tick types (5 and 6) always request from the start of yesterday to the end
                    // of today.
                    onDateBefore = onDateNow.AddDays(-1);
                    if (onDateBefore.Year < 2000) { onDateBefore = new DateTime(2000,1,1); }
                    startTime = string.Format("{0:yyMMdd00}", onDateBefore);
                    endTime = string.Format("{0:yyMMdd23}", onDateNow);
                    // Moving between 5 and 6, or staying in either, is not a family change; only
                    // moving into ticks from types 0 to 4 is.
                    if (m_type != type && m_type != 5 && m_type != 6) {
                        m_isDifType = true;
                    }
                }
                // Keeps the computed start before a local data file may move startTime forward.
                // OrderData2 uses this value to subscribe and cancel the second symbol.
                m_OriStartTime = startTime;
                // With the same symbol and the same type family, a new type or interval is handled
                // by resampling data already held. This happens only when isKDataReady; otherwise
                // the request falls through to the checks below.
                if (m_symbol == symbol && !m_isDifType) {
                    if(m_type!=type||m_minute_interval != minute_interval) {
                        if (isKDataReady) {
                            // The saved lines, the clear and the reset of m_lineFile all run
                            // before m_type and the interval change.
                            TC_SaveDrawLine(); TC_drawLineClear(); m_lineFile = "";//離開此週期前存畫線
                            m_type = type;
                            m_viewDays = views;
                            m_oldViewDays = views;
                            m_shift = shift;
                            m_minute_interval = minute_interval;
                            if (m_minute_interval < 1) {
                                m_minute_interval = 1;
                            }
                            // isKDataReady stays false while the lists are rebuilt and goes back
                            // to true only after CombineData.
                            isKDataReady = false;
                            // The resampler is chosen by the new m_type. The second series is
                            // rebuilt only when m_symbol2 is set, and resetNowData is called only
                            // for minute data.
                            if (m_type == 4) {
                                setMinsData(this.OriDataList,this.XDataList);
                                if (m_symbol2 != "") {
                                    setMinsData(this.OriDataList2, this.XDataList2);
                                }
                                resetNowData();
                            } else if (m_type == 5 || m_type == 6) {
                                setTickData(this.OriDataList,this.XDataList);
                                if (m_symbol2 != "") {
                                    setTickData(this.OriDataList2, this.XDataList2);
                                }
                            } else {
                                setDaysData(this.OriDataList,this.XDataList);
                                if (m_symbol2 != "") {
                                    setDaysData(this.OriDataList2, this.XDataList2);
                                }
                            }
                            // This refresh chain (combine, view index, max and min, count, tech
                            // data, draw) is the same one used after a local file load and in
                            // OrderData2.
                            CombineData();
                            isKDataReady = true;
                            setViewIndex();
                            GetViewMaxMin();
                            SendListCount();
                            SetTechData(true);
                            DrawTechs(true, true);
                            TC_putDrawLine();
                            SymbolOrder outKey;
                            while (m_chgSymbolList.IsEmpty == false) {
                                m_chgSymbolList.TryDequeue(out outKey);
                            }
                            return;
                        }
                    }
                }
                // A resubscription is needed when the symbol changes, when the end time moves (for
                // example, once the day rolls over), or when the type family changed. Otherwise
                // only the slider is updated.
                if (m_symbol != symbol || m_endTime != endTime || m_isDifType) { 
                    if (m_symbol != symbol && !string.IsNullOrEmpty(symbol)) {
                        // The display name is looked up only when TC_SymbolName is empty, falling
                        // back to TC_getShowSymbol when the first lookup returns nothing.
                        if (string.IsNullOrEmpty(TC_SymbolName)) {
                            TC_SymbolName = TC_GetSymbolName(symbol);
                            if (string.IsNullOrEmpty(TC_SymbolName)) {
                                TC_SymbolName = TC_getShowSymbol(symbol);
                            }
                        }                        
                    }
                    // When the new symbol equals a non-empty m_symbol2, this branch does nothing
                    // beyond the name lookup above.
                    if (m_symbol2 == "" || m_symbol2 != symbol) {
                        // The old subscription is cancelled with the stored m_startTime, which may
                        // be the later file date rather than the first window start.
                        if (m_symbol != "" && m_startTime != "" && m_endTime != "") {
                            CancelOrder(m_symbol, m_startTime, m_endTime);
                        }
                        TC_SaveDrawLine(); TC_drawLineClear(); m_lineFile = "";//換商品/週期前存畫線
                        m_type = type;
                        ClearView(symbol);
                        isKDataReady = false;
                        // An empty symbol clears the chart and removes one queued entry, not the
                        // whole queue.
                        if (symbol == "") {
                            m_symbol = "";
                            SymbolOrder outKey;
                            if (!m_chgSymbolList.IsEmpty) {
                                m_chgSymbolList.TryDequeue(out outKey);
                            }
                            return;
                        }
                        m_symbol = symbol;
                        m_volume = 0;
                        // Writes the display name into the first row of todayData_db, which must
                        // already have at least one row.
                        todayData_db.Rows[0]["SYMBOL"] = TC_SymbolName;
                        m_viewDays = views;
                        m_oldViewDays = views;
                        m_shift = shift;
                        m_minute_interval = minute_interval;
                        m_startTime = startTime;
                        m_endTime = endTime;
                        // The local file and extended recovery apply only to day counts above 1
                        // and types below 5; m_type equals type at this point.
                        if (m_day_count_minK > 1 && m_type<5) {
                            // For minute data over six or more days, only five days were requested
                            // above. m_RecoverTime keeps that window's start, and isRecoverData
                            // marks that more data is wanted.
                            if (m_day_count_minK >= 6 && m_type==4) {
                                isRecoverData = true;
                                m_RecoverTime = onDateBefore;
                            }
                            // readSymbolData fills OriDataList from the local file and returns the
                            // file's date. If that date is not earlier than startTime, the request
                            // starts at the file date and the cached bars are drawn at once.
                            // Otherwise the cache is dropped and the file deleted.
                            if (isSaveTechData) {
                                //回補本地資料
                                string filedate = readSymbolData(symbol, OriDataList);
                                Func.SystemLogger(LogStatus.Debug, this, "GetKData File日期:" + filedate);
                                if (filedate != "") {
                                    if (TC_ContainerType != ContainerType.trend|| TC_isNormalType) {
                                        // Both strings are compared as integers in the same
                                        // yyMMddHH layout, so a later date gives a larger number.
                                        // The file date must be numeric, or the parse throws into
                                        // the catch below.
                                        if (int.Parse(filedate) >= int.Parse(startTime)) {
                                            isRecoverData = false;
                                            startTime = filedate;
                                            m_startTime = startTime;
                                            CombineData();
                                            setViewIndex();
                                            GetViewMaxMin();
                                            SendListCount();
                                            SetTechData(true);
                                            DrawTechs(true, true);
                                        } else {
                                            OriDataList.Clear();
                                            deleteSymbolData(symbol);
                                        }
                                    }
                                }
                            }
                            Func.SystemLogger(LogStatus.Debug, this, "GetKData 回補日期2:" + startTime);
                        }                        
                        //訂閱該商品
                        RegistOrder(symbol, startTime, endTime, type);
                        Func.SendMessage(this, MessageType.Broadcast, M_StartQueryKData, M_GroupName);
                        TC_GetSymbolInfo(symbol);
                    }
                } else {
                    // Same symbol, same window and same family: only a change in shift or view
                    // count is applied, through TC_SetSlider.
                    if (m_shift != shift || m_viewDays != views) {
                        m_oldViewDays = views;
                        TC_SetSlider(shift, views);
                    }
                    SymbolOrder outKey;
                    while (m_chgSymbolList.IsEmpty == false) {
                        m_chgSymbolList.TryDequeue(out outKey);
                    }
                }
            }catch(Exception e) {
                // An exception is only logged. Entries already in m_chgSymbolList stay queued when
                // an exception ends the method.
                Func.SystemLogger(LogStatus.Fatal, this, e.StackTrace);
            }
        }

        /// <summary>
        /// 訂閱商品資訊
        /// </summary>
        private void OrderData2(string symbol2) {
            // If the second symbol equals the main one, the main lists are copied and redrawn with
            // no subscription. Otherwise, when the symbol changed or m_isDifType is set, the old
            // second symbol is cancelled and the new one is subscribed with the main window
            // (m_OriStartTime, m_endTime) and m_type. m_isDifType is cleared at the end, so a
            // type-family change is applied to the second symbol only once.
            isRecoverNoData = true;
            if (m_symbol == symbol2) {
                m_symbol2 = symbol2;
                m_volume2 = 0;
                // ToList makes new list objects, so later adds or removes on one list do not
                // change the other, but the items themselves are shared.
                OriDataList2 = OriDataList.ToList();
                XDataList2 = XDataList.ToList();
                CombineData();
                GetViewMaxMin();
                SendListCount();
                SetTechData(true);
                DrawTechs(true, true);
            } else {
                if (m_symbol2 != symbol2 || m_isDifType) {
                    if (symbol2 != "") {
                        Func.SendMessage(this, MessageType.Broadcast, M_StartQueryKData, M_GroupName);
                    }
                    if (m_symbol2 != "" && m_startTime != "" && m_endTime != "") {
                        // CancelOrder is called with its default type 0, so it also drops the
                        // real-time subscription and clears m_startTime2 and m_endTime2.
                        CancelOrder(m_symbol2, m_OriStartTime, m_endTime);
                    }
                    Func.SystemLogger(LogStatus.Debug, this, "GetKData 清除資料2");
                    ClearView(symbol2,1);
                    isKDataReady = false;
                    if (symbol2 == "") {
                        m_symbol2 = "";
                        SymbolOrder outKey;
                        // Removes one entry from the main m_chgSymbolList queue.
                        m_chgSymbolList.TryDequeue(out outKey);
                        return;
                    }
                    m_symbol2 = symbol2;
                    m_volume2 = 0;
                    //訂閱該商品
                    RegistOrder(symbol2, m_OriStartTime, m_endTime, m_type);
                    // Re-applies the decimal string stored in s_decimal so that the price scale
                    // keeps its current number of decimals after the second symbol is cleared and
                    // subscribed.
                    TC_setDecimalCnt(s_decimal);
                }
            }
            m_isDifType = false;
        }

        /// <summary>
        /// 延伸回補資料
        /// </summary>
        public void ExtendRecoverData(DateTime lastdate, int datelen) {
            // Asks for the days before lastdate. The end is the day before lastdate at hour 23,
            // and the start is datelen days before lastdate at hour 00. For example, datelen 5
            // covers five whole days and stops just before lastdate.
            m_endTime2 = string.Format("{0:yyMMdd23}", lastdate.AddDays(-1));
            DateTime tmpExtend = lastdate.AddDays(-datelen);
            m_startTime2 = string.Format("{0:yyMMdd00}", tmpExtend);
            TCQuoteWrapperAPILib.DataParameters req = new TCQuoteWrapperAPILib.DataParameters();
            if (m_symbol.IndexOf(".O.") < 0) {
                req.SecurityType = (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_STOCK;
                // Stock symbols get a GreeksType only when isUnderlying returns 1; ".O." symbols
                // always get one.
                if (QuoteAPI.isUnderlying(m_symbol) == 1) {
                    req.GreeksType = TC_GreeksType;
                }
            } else {
                req.SecurityType = (int)TCQuoteWrapperAPILib.TCQuoteSecurityType.SECTYPE_GREEKS;
                req.GreeksType = TC_GreeksType;
            }
            req.Symbol = m_symbol;
            req.StartTime = int.Parse(m_startTime2);
            req.EndTime = int.Parse(m_endTime2);
            //訂閱該商品回補資料
            Func.SystemLogger(LogStatus.Debug, this, "OrderData 訂閱分段回補資料");
            // isRecoverData is set before the request goes out. For m_type 5 or 6 no request is
            // sent, but the flag is still set.
            isRecoverData = true;
            if (m_type == 4) {
                QuoteAPI.SubQuote((int)TCQuoteWrapperAPILib.TCQuoteRecoverLevel.TC_REC_MIN, req);
            } else if (m_type<4){
                QuoteAPI.SubQuote((int)TCQuoteWrapperAPILib.TCQuoteRecoverLevel.TC_REC_KLINE, req);
            }
            Func.SystemLogger(LogStatus.Debug, this, "OrderData 分段回補區間:" + m_startTime2 + "~" + m_endTime2);
        }

        /// <summary>
        /// 訂閱資料
        /// </summary>
        public void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK)
        {
            Func.SystemLogger(LogStatus.Debug, this, m_Name + "-TC_GetKData:" + symbol);
            try {
                // Queues the request. When it is not the only entry and the symbol is not empty,
                // it goes through only if more than one second has passed since RegistOrder last
                // restarted the stopwatch. In that case the queue is cut down to one entry and
                // OrderData runs with this call's own arguments. Otherwise the call returns and
                // its entry waits in the queue. OrderData empties the queue on most of its exits.
                SymbolOrder symbolOrder = new SymbolOrder();
                symbolOrder.symbol = symbol;
                symbolOrder.start_date_k = start_date_k;
                symbolOrder.views = views;
                symbolOrder.type = type;
                symbolOrder.shift = shift;
                symbolOrder.minute_interval = minute_interval;
                symbolOrder.day_count_minK = day_count_minK;
                this.m_chgSymbolList.Enqueue(symbolOrder);
                if (this.m_chgSymbolList.Count != 1 && symbol!="") {
                    Func.SystemLogger(LogStatus.Debug, this, "TC_GetKData(2):" + symbol);
                    if (this.m_stopQuoteData.Elapsed.TotalSeconds > 1) {
                        Func.SystemLogger(LogStatus.Debug, this, m_Name+"-chgSymbolList-count:"+ this.m_chgSymbolList.Count);
                        while (this.m_chgSymbolList.Count>1) {
                            this.m_chgSymbolList.TryDequeue(out SymbolOrder outKey);
                        }
                        // Stop freezes Elapsed above one second, so later calls also pass this
                        // check until RegistOrder restarts the stopwatch.
                        this.m_stopQuoteData.Stop();
                    } else {
                        return;
                    }
                }
                OrderData(symbol, start_date_k, views, type, shift, minute_interval, day_count_minK);
            }catch(Exception e) {
                Func.SystemLogger(LogStatus.Fatal, this, e.StackTrace);
            }
        }

        /// <summary>
        /// Stores the display name and queues the second symbol. The queue is handled only when the
        /// main data is ready: it is then emptied and OrderData2 runs for this symbol. Otherwise
        /// the entry stays in m_chgSymbolList2.
        /// </summary>
        public void TC_GetKData2(string symbol,string stkName) {
            Func.SystemLogger(LogStatus.Debug, this, m_Name + "-TC_GetKData2:" + symbol);
            SymbolName2 = stkName;
            SymbolOrder symbolOrder = new SymbolOrder();
            symbolOrder.symbol = symbol;
            this.m_chgSymbolList2.Enqueue(symbolOrder);
            if (this.isKDataReady) {
                SymbolOrder outKey;
                while (!this.m_chgSymbolList2.IsEmpty) {
                    this.m_chgSymbolList2.TryDequeue(out outKey);
                }
                OrderData2(symbol);
            }
        }

        /// <summary>
        /// Returns early when neither value changed. A new view count recomputes the bar width. A
        /// new shift skips SendListCount, and real-time drawing stays on only when shift is 0.
        /// </summary>
        private void setSlider(int shift, int views) {
            bool isRecalBar = true;
            if (m_shift != shift) {
                isRecalBar = false;
            }
            if (m_shift == shift && m_viewDays == views) {
                return;
            }
            m_shift = shift;
            if (m_viewDays != views) {
                m_viewDays = views;
                SetBarWidth();
            }
            setViewIndex();
            GetViewMaxMin();
            if (isRecalBar) {
                SendListCount();
            }
            if (m_shift == 0) {
                drawRealTime = true;
            } else {
                drawRealTime = false;
            }
        }

        /// <summary>
        /// TC 設定Slider
        /// </summary>
        public void TC_SetSlider(int shift, int views)
        {
            // The tech indicators are recomputed and redrawn only when data is ready or KDataList
            // already holds bars.
            setSlider(shift, views);
            if(isKDataReady || KDataList.Count > 0) {
                SetTechData(false);
                DrawTechs(false, false);
            }
        }
        /// <summary>
        /// TC 設定時間軸
        /// </summary>
        public void TC_ShowTimeInfo(int idx)
        {
            if (timeLine != null)
            {
                timeLine.TC_ShowInfo(idx);
            }
        }
        /// <summary>
        /// TC 設定產品info帳
        /// </summary>
        public double GetK_high(int idx) {
            // Returns NaN for the bar under the mouse unless it is the last bar. Otherwise it
            // returns the stored High divided by 10^10; for example, 1234500000000 becomes 123.45.
            // idx must be a valid index into KDataList.
            if (idx == m_mouseIndex && idx != KDataList.Count - 1)
            {
                return double.NaN;
            }            
            return KDataList[idx].High / 10000000000;
        }
        /// <summary>
        /// TC 設定產品info帳
        /// </summary>
        public double GetK_low(int idx) {
            // Uses the same NaN rule and divisor as GetK_high, applied to Low.
            if (idx == m_mouseIndex && idx != KDataList.Count - 1)
            {
                return double.NaN;
            }
            return KDataList[idx].Low / 10000000000;
        }
        /// <summary>
        /// TC 設定產品info帳
        /// </summary>
        public void TC_ShowInfo(int idx)
        {
            // Ignores a repeat of the current index unless it is the last bar, and ignores
            // negative indexes or a view with no bars. Accepted indexes are stored and handed to
            // the getTechInfo loop.
            if (idx == m_mouseIndex && idx != KDataList.Count - 1) {
                return;
            }
            if (TC_ViewBarCount <= 0 || idx < 0) {
                return;
            }
            m_mouseIndex = idx;
            mouseMoveCollection.Add(idx);
        }

        /// <summary>
        /// An endless consumer loop: Take blocks until an index arrives, and the inner loop keeps
        /// only the newest index. For example, idx 105 with TC_ViewBarIndex 100 gives m_mouseShift
        /// 6. When the mouse is inside the chart, each tech's TC_ShowInfo is queued on that tech's
        /// own dispatcher, with errors logged per tech. The 20 ms sleep caps updates at about fifty
        /// per second.
        /// </summary>
        private void getTechInfo() {
            while (true) {
                int idx = 0;
                do {
                    idx = mouseMoveCollection.Take();
                } while (mouseMoveCollection.Count > 0);
                m_mouseShift = idx - TC_ViewBarIndex + 1;
                if (TC_MOUSEIN) {
                    // AsParallel only spreads out the BeginInvoke calls; each TC_ShowInfo still
                    // runs on the thread of its own tech's dispatcher.
                    techList.AsParallel().ForAll(tech => {
                        tech.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                            try {
                                tech.TC_ShowInfo(idx);
                            } catch (Exception e) {
                                Func.SystemLogger(LogStatus.Fatal, this, e.StackTrace);
                            }
                        }));
                    });
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// 取得畫面上顯示的總數
        /// </summary>
        public int TC_GetViewCount() {
            // Returns the smaller of m_count and the total number of data items, so the result
            // never exceeds the data actually held.
            return (m_count < TC_DataList_All.Count) ? m_count : TC_DataList_All.Count;
        }

        /// <summary>
        /// 轉換成 顯示的時間格式
        /// </summary>
        public static string TC_GetTimeFormat(string yyyyMMdd, int type=0)
        {
            // Accepts only eight-character yyyyMMdd strings. Type 0 gives a two-digit year and
            // type 1 a four-digit year, both without leading zeros in the month and day; any other
            // type returns an empty string. A parse failure is logged and also returns "". The "/"
            // in the format is replaced by the current culture's date separator.
            if (yyyyMMdd.Length != 8) return "";
            string moth = ""; 
            try {
                DateTime d = DateTime.ParseExact(yyyyMMdd, "yyyyMMdd", null);
                if (type == 0) {
                    moth = string.Format("{0:yy/M/d}", d);
                } else if (type == 1) {
                    moth = string.Format("{0:yyyy/M/d}", d);
                }
            }catch (Exception e) {
                Func.SystemLogger(LogStatus.Fatal, "MainCtrl", e.StackTrace);
            }
            return moth;
        }
        /// <summary>
        /// 轉換成 顯示的值格式
        /// </summary>
        public string TC_ValueFormat(double dval, int type = 2, int decimalCnt = 4)
        {
            // With type 0, a positive value is converted by ConvertToDisplay for the main symbol
            // when there is no second symbol; otherwise the value is divided by 10^10. Other types
            // use dval unchanged. If the display string does not parse, TryParse sets dno to 0 and
            // the display string is kept.
            string val = "";
            double dno = dval;
            if (type == 0) {
                if (m_symbol2 == "" && dval > 0) {
                    val = TCoreAPI.Util.ConvertToDisplay(m_symbol, (long)dval);
                    double.TryParse(val,out dno);
                } else {
                    dno = dval / 10000000000d;
                }
            }

            // Zero prints as "0" when nothing was produced or the display string is "-".
            if (dno == 0) {
                if (val == "" || val == "-") {
                    val = "0";
                }
            }
            if (dno != 0) {
                // With type 0 and a decimal count equal to m_DecimalCnt, fixed notation keeps
                // trailing zeros: 12.5 with 2 digits gives "12.50".
                if (type == 0 && m_DecimalCnt == decimalCnt) {
                    System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
                    nfi.NumberDecimalDigits = decimalCnt;
                    val = dno.ToString("F", nfi);
                } else if(dno>1||dno<-1){
                    val = Math.Round(dno, decimalCnt).ToString();
                } else if ((dno < 0.0001 && dno >0) || (dno > -0.0001 && dno < 0)) {
                    val = Math.Round(dno, 6).ToString("F6");
                } else {
                    val = Math.Round(dno, 6).ToString();
                }
                
            }
                       
            return val;
        }
        /// <summary>
        /// 轉換成 顯示的值格式
        /// </summary>
        public string TC_ValueFormat(long lval)
        {
            // Formats a raw value with the main symbol's display rules.
            return TCoreAPI.Util.ConvertToDisplay(m_symbol, lval);
        }
        /// <summary>
        /// 交易格式
        /// </summary>
        public long TC_TradeFormat(string sprice, string symbol="")
        {
            // A null or empty symbol falls back to the main symbol.
            if (string.IsNullOrEmpty(symbol)) {
                return TCoreAPI.Util.ConvertToTrade(m_symbol, sprice);
            } else {
                return TCoreAPI.Util.ConvertToTrade(symbol, sprice);
            }
            
        }
        /// <summary>
        /// 商品tick
        /// </summary>
        public string TC_TickValue(string sprice)
        {
            // Empty input gives "0". With no known tick size the input is returned unchanged,
            // which happens before the check for "-".
            if (sprice.Length == 0) return "0";
            if (m_tick == 0) { return sprice; }
            if (sprice == "-") return "0";
            decimal price=0;
            decimal.TryParse(sprice, out price);
            // With a positive price, or with a second symbol set, the tick size is fetched for
            // that price and overwrites m_tick. The price is then cut toward zero to a whole
            // number of ticks: "101.37" with tick 0.05 gives 2027 ticks, about 101.35. sprice must
            // parse as a double on this path.
            if (price > 0 || m_symbol2!="")
            {
                m_tick = (double)TCoreAPI.Util.GetPriceTickSize(m_symbol, price);
                return ((int)(double.Parse(sprice) / m_tick) * m_tick).ToString();
            }
            else return "0";
        }

        /// <summary>
        /// 取得商品合約資訊
        /// </summary>
        public void TC_GetSymbolInfo(string symbol)
        {
            // Reads the point value into m_contract and the tick size into m_tick; TryParse leaves
            // 0 on failure. The ';'-separated sessions are turned into HHmm00 integers taken from
            // the first two characters and from index 3 onward, so 08:45 becomes 84500.
            // m_iLocalOpenTime is cleared here but not filled.
            TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
            double.TryParse(instrumentInfo.PointValue, out m_contract);
            double.TryParse(instrumentInfo.TickSize, out m_tick);
            this.m_openclose = instrumentInfo.TradableTime;
            Func.SystemLogger(LogStatus.Debug, this, symbol + "-OpenCloseTime:" + this.m_openclose);
            this.m_iOpenTime.Clear();
            this.m_iCloseTime.Clear();
            this.m_iLocalOpenTime.Clear();
            string originalTime = "";
            string[] itimes = m_openclose.Split(';');
           
            foreach (string itime in itimes) {
                string[] iitime = itime.Split('~');
                if (iitime.Length == 2) {
                    int iOpen = int.Parse(iitime[0].Substring(0,2)) * 10000 + int.Parse(iitime[0].Substring(3)) * 100;
                    this.m_iOpenTime.Add(iOpen);

                    int iClose = int.Parse(iitime[1].Substring(0, 2)) * 10000 + int.Parse(iitime[1].Substring(3)) * 100;
                    // A session that crosses midnight is split into two. 15:00~05:00 adds open
                    // times 150000 and 0 and close times 240000 and 50000, so the open and close
                    // lists stay paired.
                    if (iOpen > iClose) {
                        this.m_iCloseTime.Add(240000);
                        this.m_iOpenTime.Add(0);
                    }
                    this.m_iCloseTime.Add(iClose);
                }
            }
            // Ticks below 0.0001 use F6 because the default ToString would use exponent notation,
            // such as 1E-05, which has no "." for TC_setDecimalCnt to count.
            if (m_tick < 0.0001) {
                originalTime = Math.Round(m_tick, 6).ToString("F6");
            } else {
                originalTime = Math.Round(m_tick, 6).ToString();
            }
            TC_setDecimalCnt(originalTime);
        }

        /// <summary>
        /// The decimal count is the number of characters after ".", so "0.05" gives 2 and "1" gives
        /// 0. The count is pushed to each price chart that is a Background or KBar in row 0, and
        /// the scale is redrawn on that tech's dispatcher.
        /// </summary>
        public void TC_setDecimalCnt(string stick) {
            s_decimal = stick;
            m_DecimalCnt = 0;
            if (stick.IndexOf(".") != -1) {
                m_DecimalCnt = stick.Length - stick.IndexOf(".") - 1;
            }
            techList.AsParallel().ForAll(tech => {
                tech.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                    if (tech.ChartType == CHART_TYPE.PRICE) {
                        if (tech is Background || tech is KBar) {
                            // The tech's m_quoteData mutex guards its scale while it is updated.
                            // WaitOne and ReleaseMutex run in the same dispatcher callback,
                            // because a mutex must be released by the thread that took it.
                            tech.m_quoteData.WaitOne();
                            try {
                                int irow = tech.TC_row;
                                if (irow == 0) {
                                    tech.DecimalCnt = m_DecimalCnt;
                                    tech.TC_ScaleInterface.TC_Decimal = m_DecimalCnt;
                                    tech.TC_ScaleInterface.TC_DrawScale(TC_GetScaleMax(irow),
                                        TC_GetScaleMin(irow), tech.TC_ScaleInterface.TC_ScaleCount);
                                }
                            } catch (Exception e) {
                                Func.SystemLogger(LogStatus.Fatal, this, e.StackTrace);
                            }
                            tech.m_quoteData.ReleaseMutex();
                        }
                    }
                }));
            });
        }
        /// <summary>
        /// 取得綁定物件
        /// </summary>
        public object TC_getGlobalBinding(GlobalSettingType type, string skey, string value) {
            // Keeps one dictionary per m_GlogbalBindingName, created on first use. The first
            // request for a key builds a BaseProperty from the value string and stores it. Later
            // requests return that same object and ignore type and value, so every caller with the
            // same key shares one instance. Unhandled types return null and store nothing.
            Dictionary<string, Object> mapObj = null;
            if (!mapGlobalBinding.ContainsKey(m_GlogbalBindingName)) {
                mapObj = new Dictionary<string, object>();
                mapGlobalBinding.Add(m_GlogbalBindingName, mapObj);
            } else {
                mapObj = mapGlobalBinding[m_GlogbalBindingName];
            }
            if (!mapObj.ContainsKey(skey)) {
                switch (type) {
                    case GlobalSettingType.BrushProperty:
                        // BrushConverter accepts a colour string, and an unreadable string throws.
                        // The as cast gives null when the converted object is not a Brush.
                        BaseProperty<Brush> itemValueBrush = new BaseProperty<Brush>((new BrushConverter().ConvertFromString(value) as Brush));
                        mapObj.Add(skey, itemValueBrush);
                        return itemValueBrush;
                    case GlobalSettingType.IntegerProperty:
                        BaseProperty<int> settingSize = new BaseProperty<int>(int.Parse(value));
                        mapObj.Add(skey, settingSize);
                        return settingSize;
                    case GlobalSettingType.BooleanProperty:
                        BaseProperty<bool> itemValueBool = new BaseProperty<bool>(Convert.ToBoolean(value));
                        mapObj.Add(skey, itemValueBool);
                        return itemValueBool;
                    default:
                        break;
                }
            } else {
                Object itmp;
                if (mapObj.TryGetValue(skey, out itmp)) {
                    return itmp;
                }
            }
            return null;
        }
        /// <summary>
        /// 宣告設定值型態及初始值
        /// </summary>
        public object TC_GetGlobalValue(GlobalSettingType type, string skey, string value) {
            // Keeps a one-row DataTable per binding name, in which each setting key becomes a
            // typed column. A new key gets a column holding the initial value parsed from value,
            // and later calls return the stored cell unchanged. A new key with an unhandled type
            // adds no column, so reading the cell throws.
            if (!GlobalSetting_db.ContainsKey(m_GlogbalBindingName)) {
                DataTable dt = new DataTable("SETTING");
                dt.Columns.Add("RowTitle", typeof(string));
                // These DefaultView flags block deleting, editing and adding rows through the
                // view, which keeps the table at its single settings row.
                dt.DefaultView.AllowDelete = false;
                dt.DefaultView.AllowEdit = false;
                dt.DefaultView.AllowNew = false;
                dt.DefaultView.ApplyDefaultSort = false;
                dt.Rows.Add(dt.NewRow());
                GlobalSetting_db.Add(m_GlogbalBindingName, dt);
            }

            if (!GlobalSetting_db[m_GlogbalBindingName].Columns.Contains(skey)) {
                BaseProperty<Boolean> itemValueBool;
                switch (type) {
                    case GlobalSettingType.BrushProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Columns.Add(skey, typeof(System.Windows.Media.Brush));
                        Brush itemValueBrush = (new BrushConverter().ConvertFromString(value) as Brush);
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = itemValueBrush;
                        break;
                    case GlobalSettingType.IntegerProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Columns.Add(skey, typeof(int));
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = int.Parse(value);
                        break;
                    case GlobalSettingType.BooleanProperty:
                        itemValueBool = new BaseProperty<bool>(Convert.ToBoolean(value));
                        GlobalSetting_db[m_GlogbalBindingName].Columns.Add(skey, typeof(bool));
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = Convert.ToBoolean(value);
                        break;
                    default:
                        break;
                }
            }
            return GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey];
        }
        /// <summary>
        /// 宣告設定值型態及初始值
        /// </summary>
        public void TC_SetGlobalValue(GlobalSettingType type, string skey, string value) {
            // Changes only keys that already have a column, and DoubleProperty values are ignored.
            // TC_GetGlobalValue must have created the table for this binding name first, or the
            // dictionary lookup throws.
            if (GlobalSetting_db[m_GlogbalBindingName].Columns.Contains(skey)) {
                switch (type) {
                    case GlobalSettingType.DoubleProperty:
                        break;
                    case GlobalSettingType.BrushProperty:
                        Brush itemValueBrush = (new BrushConverter().ConvertFromString(value) as Brush);
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = itemValueBrush;
                        break;
                    case GlobalSettingType.IntegerProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = int.Parse(value);
                        break;
                    case GlobalSettingType.BooleanProperty:
                        GlobalSetting_db[m_GlogbalBindingName].Rows[0][skey] = Convert.ToBoolean(value);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

    }
}
