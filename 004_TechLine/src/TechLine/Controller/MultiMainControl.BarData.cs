/*
 * Keeps the bar series of a one- or two-symbol chart current. Raw bars are regrouped into the
 * period that m_type selects: 0 keeps one bar per raw date, 1 groups by week, 2 by month, 3 by
 * year and 4 by minute buckets of m_minute_interval. Live option Greeks are written onto the
 * newest bars, and the result is published into KDataList for drawing. setDaysData, setMinsData
 * and setTickData fill a target list from a source list, and the first two rebuild
 * timeScaleMonthList/timeScaleYearList, the bar indexes where axis labels change. With a second
 * symbol, CombineData pairs XDataList with XDataList2 through setMuiltiData, and UpdateMuiltiData
 * refreshes just the last combined bar. After KDataList changes, GetViewMaxMin recomputes the
 * visible window's price and volume extremes, then SendListCount, SetTechData and DrawTechs
 * follow.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static I4Framework.Define;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using Func = I4Framework.Func;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        #region private properties

        /// <summary>
        /// Applies one option Greeks quote to the newest stored bar. Returns false when the quote
        /// is for neither chart symbol, or, in minute mode, when the bar time is outside every
        /// trading session; otherwise it returns true. The realData field is shared state: it is
        /// overwritten here and read again on the next call.
        /// </summary>
        private bool ParseOptGreeksData(qdOptionGreeks qData)
        {
            // Quotes for either leg of a two-symbol chart pass this check, so both legs patch the
            // same lists.
            if (qData.Symbol != m_symbol && qData.Symbol != m_symbol2) // Symbol不同,return
            {
                return false;
            }

            var overDay = false; // 每天更新，當盤中

            string sSym = qData.Symbol;  //單腳與價差單，都有可能收到

            DateTime dt;
            // A TradingDay above 20140101 is taken as a full yyyymmdd date and converted to local
            // time. Otherwise today's local date is used, and TradingHours is split as HHMMSS:
            // 93015 gives 9:30:15.
            if (qData.TradingDay > 20140101)
            {
                dt = UtcToLocal(qData.TradingDay, qData.TradingHours);
            }
            else
            {
                dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, qData.TradingHours / 10000,
                    (qData.TradingHours % 10000) / 100, qData.TradingHours % 100);
            }

            // Builds the same yyyymmdd integer layout that KData.Date uses (year*10000 + month*100
            // + day), so the quote can be matched against stored bars.
            int nt = dt.Year * 10000 + dt.Month * 100 + dt.Day;

            // Reads realData before the switch overwrites it. When this is true, the last combined
            // bar is refreshed after the update.
            if (isKDataReady && realData.utcTime < 0) // 跨日、第一筆明細資料
            {
                overDay = true;
            }

            // Only 0 and 4 have branches. Any other m_type changes no bar here, and the call still
            // returns true.
            switch (m_type)
            {
                case 0:
                    // With history loaded, the raw last bar (OriDataList) and the converted last
                    // bar (XDataList) are each patched only if their Date equals the quote's day.
                    // A quote for another day leaves both unchanged.
                    if (isKDataReady)    //正常觸價
                    {
                        if (OriDataList.Count > 0 && OriDataList.Last().Date == nt)
                        {
                            // realData becomes a copy of the last raw bar. The Greeks are set on
                            // it and it is written back into the same slot. realData keeps this
                            // value after the method returns.
                            realData = OriDataList[OriDataList.Count - 1];
                            realData.utcTime = qData.TradingHours;
                            realData.UnchVolume = (int)qData.OI;

                            realData.ImpVol = qData.ImpVol;
                            realData.VIX = qData.VIX;
                            realData.Delta = qData.Delta;
                            realData.Gamma = qData.Gamma;
                            realData.Vega = qData.Vega;
                            realData.Theta = qData.Theta;
                            realData.Rho = qData.Rho;

                            // These extra values are fetched by name from the quote, not from
                            // fixed properties.
                            realData.CallOI = qData.GetGreeksValue("CallOI");
                            realData.CallVol = qData.GetGreeksValue("CallVol");
                            realData.PutOI = qData.GetGreeksValue("PutOI");
                            realData.PutVol = qData.GetGreeksValue("PutVol");
                            realData.VIX1 = qData.GetGreeksValue("VIX1");
                            realData.VIX2 = qData.GetGreeksValue("VIX2");

                            OriDataList[OriDataList.Count - 1] = realData;
                        }

                        if (XDataList.Count > 0 && XDataList.Last().Date == nt)
                        {
                            realData = XDataList[XDataList.Count - 1];
                            realData.utcTime = qData.TradingHours;
                            realData.UnchVolume = (int)qData.OI;
                            realData.ImpVol = qData.ImpVol;
                            realData.VIX = qData.VIX;
                            realData.Delta = qData.Delta;
                            realData.Gamma = qData.Gamma;
                            realData.Vega = qData.Vega;
                            realData.Theta = qData.Theta;
                            realData.Rho = qData.Rho;

                            realData.CallOI = qData.GetGreeksValue("CallOI");
                            realData.CallVol = qData.GetGreeksValue("CallVol");
                            realData.PutOI = qData.GetGreeksValue("PutOI");
                            realData.PutVol = qData.GetGreeksValue("PutVol");
                            realData.VIX1 = qData.GetGreeksValue("VIX1");
                            realData.VIX2 = qData.GetGreeksValue("VIX2");

                            XDataList[XDataList.Count - 1] = realData;
                        }
                    }
                    else    // 還沒確定有收到歷史K棒
                    {
                        // History not yet confirmed: only the last bar of todayDataList is
                        // patched. If that list is empty, nothing is stored.
                        if (todayDataList.Count != 0)
                        {
                            realData = todayDataList.Last();
                            realData.UnchVolume = (int)qData.OI;
                            realData.ImpVol = qData.ImpVol;
                            realData.VIX = qData.VIX;
                            realData.Delta = qData.Delta;
                            realData.Gamma = qData.Gamma;
                            realData.Vega = qData.Vega;
                            realData.Theta = qData.Theta;
                            realData.Rho = qData.Rho;

                            realData.CallOI = qData.GetGreeksValue("CallOI");
                            realData.CallVol = qData.GetGreeksValue("CallVol");
                            realData.PutOI = qData.GetGreeksValue("PutOI");
                            realData.PutVol = qData.GetGreeksValue("PutVol");
                            realData.VIX1 = qData.GetGreeksValue("VIX1");
                            realData.VIX2 = qData.GetGreeksValue("VIX2");

                            todayDataList[todayDataList.Count - 1] = realData;
                        }
                    }

                    break;

                case 4:

                    if (isKDataReady)
                    {
                        // A quote older than the newest raw bar's day is ignored, but the method
                        // still reports it as handled.
                        if (OriDataList.Count > 0 && OriDataList.Last().Date > nt)
                        {
                            return true;
                        }

                        // Compares the quote's local HH:mm with the newest raw bar's Time. If the
                        // minute differs or the list is empty, only realData's Greek fields are
                        // refreshed. Its Date and price fields keep their previous values, and
                        // nothing is added to OriDataList.
                        string ls_tmp = string.Format("{0:HH:mm}", dt);
                        string last_tmp = OriDataList.Count > 0 ? OriDataList.Last().Time : null;

                        if (OriDataList.Count == 0 || ls_tmp != last_tmp)
                        {
                            realData.utcTime = qData.TradingHours;
                            realData.UnchVolume = (int)qData.OI;
                            realData.ImpVol = qData.ImpVol;
                            realData.VIX = qData.VIX;
                            realData.Delta = qData.Delta;
                            realData.Gamma = qData.Gamma;
                            realData.Vega = qData.Vega;
                            realData.Theta = qData.Theta;
                            realData.Rho = qData.Rho;

                            realData.CallOI = qData.GetGreeksValue("CallOI");
                            realData.CallVol = qData.GetGreeksValue("CallVol");
                            realData.PutOI = qData.GetGreeksValue("PutOI");
                            realData.PutVol = qData.GetGreeksValue("PutVol");
                            realData.VIX1 = qData.GetGreeksValue("VIX1");
                            realData.VIX2 = qData.GetGreeksValue("VIX2");
                        }
                        else
                        {
                            // Same minute as the newest raw bar: that bar gets the Greeks and is
                            // written back.
                            realData = OriDataList.Last();
                            realData.utcTime = qData.TradingHours;
                            realData.UnchVolume = (int)qData.OI;
                            realData.ImpVol = qData.ImpVol;
                            realData.VIX = qData.VIX;
                            realData.Delta = qData.Delta;
                            realData.Gamma = qData.Gamma;
                            realData.Vega = qData.Vega;
                            realData.Theta = qData.Theta;
                            realData.Rho = qData.Rho;

                            realData.CallOI = qData.GetGreeksValue("CallOI");
                            realData.CallVol = qData.GetGreeksValue("CallVol");
                            realData.PutOI = qData.GetGreeksValue("PutOI");
                            realData.PutVol = qData.GetGreeksValue("PutVol");
                            realData.VIX1 = qData.GetGreeksValue("VIX1");

                            realData.VIX2 = qData.GetGreeksValue("VIX2");

                            OriDataList[OriDataList.Count - 1] = realData;
                        }

                        // 時間kbar的開盤時間可能跨日，要執行轉成local日期，避免星期一切成兩份
                        int totalMins = 0;
                        bool marketIntervalCorrect = false;

                        // realData.utcTime must fall inside one open/close pair, otherwise the
                        // method returns false. The totalMins set in this loop is replaced just
                        // below by the first session's open.
                        for (int i = 0; i < m_iOpenTime.Count && i < m_iCloseTime.Count; i++)
                        {
                            if (realData.utcTime >= m_iOpenTime[i] && realData.utcTime <= m_iCloseTime[i])
                            {
                                DateTime dtt = UtcToLocal(realData.Date, m_iOpenTime[i]);
                                totalMins = dtt.Hour * 60 + dtt.Minute;
                                marketIntervalCorrect = true;
                                break;
                            }
                        }

                        if (!marketIntervalCorrect)
                        {
                            return false;
                        }

                        // Reaching here means at least one pair matched, so m_iOpenTime[0] exists.
                        // Minutes are always counted from the first session's local open.
                        DateTime dtOpen = UtcToLocal(realData.Date, m_iOpenTime[0]);    // 使用第一個市場開盤時間，要軋平，例如加密貨幣24小時開盤
                        totalMins = dtOpen.Hour * 60 + dtOpen.Minute;

                        // Example: the first open at local 08:45 is 525 minutes and the quote at
                        // 10:07 is 607, giving 82. A quote at 00:10 gives 10 - 525 = -515, which
                        // the wrap below turns into 925.
                        var tmpTotalMins = (dt.Hour * 60 + dt.Minute) - totalMins;

                        if (tmpTotalMins < 0)
                        {
                            tmpTotalMins += 1440; // Local時間過了00:00有可能變成Utc時間的前一天
                        }

                        // Integer bucket index. With m_minute_interval 5, 82 minutes gives bucket
                        // 16.
                        var curTimeInterval = tmpTotalMins / m_minute_interval;

                        // XDataList's Greeks are patched only when its last bar holds this same
                        // bucket number in utcTime. A quote for a newer bucket leaves XDataList
                        // unchanged.
                        if (XDataList.Count != 0 && curTimeInterval == XDataList.Last().utcTime)
                        {
                            // 依照 interval 時間，更新 volume,Greek
                            realData = XDataList.Last();
                            realData.UnchVolume = (int)qData.OI;
                            realData.ImpVol = qData.ImpVol;
                            realData.VIX = qData.VIX;
                            realData.Delta = qData.Delta;
                            realData.Gamma = qData.Gamma;
                            realData.Vega = qData.Vega;
                            realData.Theta = qData.Theta;
                            realData.Rho = qData.Rho;

                            realData.CallOI = qData.GetGreeksValue("CallOI");
                            realData.CallVol = qData.GetGreeksValue("CallVol");
                            realData.PutOI = qData.GetGreeksValue("PutOI");
                            realData.PutVol = qData.GetGreeksValue("PutVol");
                            realData.VIX1 = qData.GetGreeksValue("VIX1");
                            realData.VIX2 = qData.GetGreeksValue("VIX2");

                            XDataList[XDataList.Count - 1] = realData;
                        }
                    }
                    else   // 還沒確定有收到歷史K棒
                    {
                        // History not yet confirmed: patch the last todayDataList bar if one
                        // exists.
                        if (todayDataList.Count != 0)
                        {
                            realData = todayDataList.Last();
                            realData.UnchVolume = (int)qData.OI;
                            realData.ImpVol = qData.ImpVol;
                            realData.VIX = qData.VIX;
                            realData.Delta = qData.Delta;
                            realData.Gamma = qData.Gamma;
                            realData.Vega = qData.Vega;
                            realData.Theta = qData.Theta;
                            realData.Rho = qData.Rho;

                            realData.CallOI = qData.GetGreeksValue("CallOI");
                            realData.CallVol = qData.GetGreeksValue("CallVol");
                            realData.PutOI = qData.GetGreeksValue("PutOI");
                            realData.PutVol = qData.GetGreeksValue("PutVol");
                            realData.VIX1 = qData.GetGreeksValue("VIX1");
                            realData.VIX2 = qData.GetGreeksValue("VIX2");

                            todayDataList[todayDataList.Count - 1] = realData;
                        }
                        else
                        {
                            // No bar to patch yet, so the Greeks are only kept in realData.
                            realData.UnchVolume = (int)qData.OI;
                            realData.ImpVol = qData.ImpVol;
                            realData.VIX = qData.VIX;
                            realData.Delta = qData.Delta;
                            realData.Gamma = qData.Gamma;
                            realData.Vega = qData.Vega;
                            realData.Theta = qData.Theta;
                            realData.Rho = qData.Rho;

                            realData.CallOI = qData.GetGreeksValue("CallOI");
                            realData.CallVol = qData.GetGreeksValue("CallVol");
                            realData.PutOI = qData.GetGreeksValue("PutOI");
                            realData.PutVol = qData.GetGreeksValue("PutVol");
                            realData.VIX1 = qData.GetGreeksValue("VIX1");
                            realData.VIX2 = qData.GetGreeksValue("VIX2");
                        }
                    }

                    break;
            }

            // On a day change or a first detail record, the last bar of KDataList is replaced, not
            // appended.
            if (overDay)
            {
                UpdateMuiltiData(false);
            }

            return true;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Returns null when not connected. Otherwise the lookup result is passed through, with 0
        /// as its second argument.
        /// </summary>
        public List<string> TC_SymbolLookup(string symbol)
        {
            if (isConnected)
            {
                return Quote.SymbolLookup(QuoteAPI, 0, symbol);
            }

            return null;
        }

        /// <summary>
        /// Unlike TC_SymbolLookup, this does not check isConnected before calling QuoteAPI.
        /// </summary>
        public string TC_GetSymbolName(string symbol)
        {
            {
                return QuoteAPI.GetSymbolName(symbol);
            }
        }

        #region 下半部 drag and mouse_move 相關函式

        /// <summary>
        /// Scans the visible window of KDataList, from TC_ViewBarIndex for TC_ViewBarCount bars. It
        /// fills max/min with their bar indexes, plus max_volume/min_volume, for scaling the price
        /// and volume panes.
        /// </summary>
        public void GetViewMaxMin()
        {
            int index = TC_ViewBarIndex;

            try
            {
                // If the start index is past the end of the list, every extreme and index is reset
                // to 0 instead.
                if (KDataList.Count > index)
                {
                    KData kd = KDataList[index];

                    int length = index + TC_ViewBarCount;

                    // Volume extremes are seeded from the first window bar and cover every bar,
                    // including bars skipped by the price filter below.
                    max_volume = kd.Volume;
                    min_volume = kd.Volume;

                    bool setFlag = true;

                    for (int i = index; i < length; i++)
                    {
                        KData kdi = KDataList[i];

                        // Volume Max、Min
                        if (kdi.Volume > max_volume)
                        {
                            max_volume = kdi.Volume;
                        }

                        if (kdi.Volume < min_volume)
                        {
                            min_volume = kdi.Volume;
                        }

                        // High、Low不能為0
                        if (m_symbol2 != "" || (kdi.High > 0 && kdi.Open > 0 && kdi.Low > 0)) // 為0 時這支K棒不要納入計算
                        {
                            // The first qualifying bar seeds max, min and both indexes. Later bars
                            // can only widen the range.
                            if (!setFlag) //第一次setFlag為true
                            {
                                // A non-negative m_viewDays also tracks where the extremes sit.
                                // The hold-bar mode below updates only the values and leaves
                                // max_index/min_index at the seeding bar.
                                if (m_viewDays >= 0) // 正常畫面
                                {
                                    // 高低價
                                    if (kdi.High > max)
                                    {
                                        max = kdi.High;
                                        max_index = i;
                                    }

                                    // A new low must be positive unless the chart is two-symbol.
                                    if (kdi.Low < min && (kdi.Low > 0 || m_symbol2 != "")) // 看的也需要考慮這個 
                                    {
                                        min = kdi.Low;
                                        min_index = i;
                                    }
                                }
                                else    // hold bar
                                {
                                    if (kdi.High > max)
                                    {
                                        max = kdi.High;
                                    }

                                    // In hold-bar mode a new low must be positive even on a
                                    // two-symbol chart.
                                    if (kdi.Low < min && kdi.Low > 0)
                                    {
                                        min = kdi.Low;
                                    }
                                }
                            }
                            else
                            {
                                // 第一筆資料進來時 index 設定為0
                                setFlag = false;

                                // Indexes are absolute positions in KDataList, not offsets within
                                // the window.
                                max_index = i;
                                min_index = i;

                                max = kdi.High;
                                min = kdi.Low;
                            }
                        }
                    }
                }
                else
                {
                    max = 0;
                    min = 0;

                    max_index = 0;
                    min_index = 0;

                    max_volume = 0;
                    min_volume = 0;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged with their stack trace and not rethrown. The fields keep
                // whatever values the scan had set before the failure.
                Func.SystemLogger(LogStatus.ERROR, this, e.StackTrace);
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Rebuilds xList from oriList for the m_type periods 0 to 3 and records month/year label
        /// positions. When history is ready it also publishes the result to KDataList and redraws.
        /// For m_type 4 or any other value, xList stays empty.
        /// </summary>
        private void setDaysData(List<KData> oriList, List<KData> xList)
        {
            // The output and both scale lists are cleared before the empty check, so an empty
            // source leaves them all empty.
            xList.Clear();

            timeScaleMonthList.Clear();
            timeScaleYearList.Clear();

            if (oriList.Count < 1) return;

            switch (m_type)
            {
                case 0:
                    // Date/100 keeps yyyymm and Date/10000 keeps yyyy. A bar whose yyyymm differs
                    // from the one before it starts a month, and its own index is recorded.
                    for (var i = 1; i < oriList.Count; i++)
                    {
                        if ((oriList[i - 1].Date / 100) != (oriList[i].Date / 100)) // 不同月
                        {
                            timeScaleMonthList.Add(i);

                            if ((oriList[i - 1].Date / 10000) != (oriList[i].Date / 10000)) // 不同年
                            {
                                timeScaleYearList.Add(i);
                            }
                        }
                    }

                    // Daily mode copies the source bars unchanged.
                    xList.AddRange(oriList.ToList());

                    break;

                case 1:
                    #region Weekly

                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());

                        // Weeks come from the current culture's calendar, week rule and first day
                        // of week, so the same data can group differently under another culture.
                        var usCi = DateTimeFormatInfo.CurrentInfo;
                        var cal = usCi.Calendar;
                        DateTime dt = new DateTime(xList.First().Date / 10000,
                            (xList.First().Date / 100 % 100), xList.First().Date % 100);
                        var weeknumber = cal.GetWeekOfYear(dt, usCi.CalendarWeekRule, usCi.FirstDayOfWeek);
                        for (var i = 1; i < oriList.Count; i++)
                        {
                            var kd = oriList[i];
                            dt = new DateTime(kd.Date / 10000, (kd.Date / 100 % 100),
                                kd.Date % 100);
                            var weeknumber2 = cal.GetWeekOfYear(dt, usCi.CalendarWeekRule, usCi.FirstDayOfWeek);

                            // Bars are merged into the previous weekly bar while the week number
                            // is unchanged. Open stays from the first bar, Date, Close, UnchVolume
                            // and the Greeks take the latest values, High and Low widen, and
                            // Volume adds up. Example: highs 10 and 12, lows 8 and 9, volumes 100
                            // and 50 give High 12, Low 8, Volume 150.
                            if (weeknumber == weeknumber2)
                            {
                                var lastKd = xList.Last();
                                lastKd.Date = kd.Date;
                                if (kd.High > lastKd.High) lastKd.High = kd.High;
                                if (kd.Low < lastKd.Low) lastKd.Low = kd.Low;
                                lastKd.Close = kd.Close;
                                lastKd.Volume += kd.Volume;
                                lastKd.UnchVolume = kd.UnchVolume;

                                //Greeks
                                lastKd.ImpVol = kd.ImpVol;
                                lastKd.VIX = kd.VIX;
                                lastKd.Delta = kd.Delta;
                                lastKd.Gamma = kd.Gamma;
                                lastKd.Vega = kd.Vega;
                                lastKd.Theta = kd.Theta;
                                lastKd.Rho = kd.Rho;

                                lastKd.CallOI = kd.CallOI;
                                lastKd.CallVol = kd.CallVol;
                                lastKd.PutOI = kd.PutOI;
                                lastKd.PutVol = kd.PutVol;
                                lastKd.VIX1 = kd.VIX1;
                                lastKd.VIX2 = kd.VIX2;

                                xList[xList.Count - 1] = lastKd;
                            }
                            else
                            {
                                // A new week starts. Month/year markers are compared against the
                                // previous weekly bar and stored at its index (xList.Count - 1),
                                // before the new bar is added.
                                weeknumber = weeknumber2;

                                if ((kd.Date / 100) != (xList.Last().Date / 100)) // 不同月
                                {
                                    timeScaleMonthList.Add(xList.Count - 1);

                                    if ((kd.Date / 10000) != (xList.Last().Date / 10000)) // 不同年
                                    {
                                        timeScaleYearList.Add(xList.Count - 1);
                                    }
                                }

                                xList.Add(kd);
                            }
                        }
                    }

                    #endregion

                    break;

                case 2:
                    #region Monthly

                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());

                        // Monthly grouping key is yyyymm. The merge rule is the same as for weeks.
                        var firstMonth = xList.Last().Date / 100;

                        for (var i = 1; i < oriList.Count; i++)
                        {
                            var kd = oriList[i];
                            var curMonth = kd.Date / 100;

                            if (firstMonth == curMonth)
                            {
                                var lastKd = xList.Last();
                                lastKd.Date = kd.Date;
                                if (kd.High > lastKd.High) lastKd.High = kd.High;
                                if (kd.Low < lastKd.Low) lastKd.Low = kd.Low;
                                lastKd.Close = kd.Close;
                                lastKd.Volume += kd.Volume;
                                lastKd.UnchVolume = kd.UnchVolume;

                                //Greeks
                                lastKd.ImpVol = kd.ImpVol;
                                lastKd.VIX = kd.VIX;
                                lastKd.Delta = kd.Delta;
                                lastKd.Gamma = kd.Gamma;
                                lastKd.Vega = kd.Vega;
                                lastKd.Theta = kd.Theta;
                                lastKd.Rho = kd.Rho;

                                lastKd.CallOI = kd.CallOI;
                                lastKd.CallVol = kd.CallVol;
                                lastKd.PutOI = kd.PutOI;
                                lastKd.PutVol = kd.PutVol;
                                lastKd.VIX1 = kd.VIX1;
                                lastKd.VIX2 = kd.VIX2;

                                xList[xList.Count - 1] = lastKd;
                            }
                            else
                            {
                                firstMonth = curMonth;

                                // Only year changes are marked for monthly bars, again at the
                                // index of the last bar of the previous year.
                                if ((kd.Date / 10000) != (xList.Last().Date / 10000)) // 不同年
                                {
                                    timeScaleYearList.Add(xList.Count - 1);
                                }

                                xList.Add(kd);
                            }
                        }
                    }

                    #endregion

                    break;

                case 3:
                    #region Yearly

                    if (oriList.Count > 0)
                    {
                        xList.Add(oriList.First());
                        // Yearly grouping key is yyyy. Unlike the weekly and monthly merges, Date
                        // is not advanced, so each yearly bar keeps its first day's date. No scale
                        // markers are recorded.
                        var firstYear = xList.Last().Date / 10000;
                        for (var i = 1; i < oriList.Count; i++)
                        {
                            var kd = oriList[i];
                            var curYear = kd.Date / 10000;

                            if (firstYear == curYear)
                            {
                                var lastKd = xList.Last();
                                if (kd.High > lastKd.High) lastKd.High = kd.High;
                                if (kd.Low < lastKd.Low) lastKd.Low = kd.Low;
                                lastKd.Close = kd.Close;
                                lastKd.Volume += kd.Volume;
                                lastKd.UnchVolume = kd.UnchVolume;

                                //Greeks
                                lastKd.ImpVol = kd.ImpVol;
                                lastKd.VIX = kd.VIX;
                                lastKd.Delta = kd.Delta;
                                lastKd.Gamma = kd.Gamma;
                                lastKd.Vega = kd.Vega;
                                lastKd.Theta = kd.Theta;
                                lastKd.Rho = kd.Rho;

                                lastKd.CallOI = kd.CallOI;
                                lastKd.CallVol = kd.CallVol;
                                lastKd.PutOI = kd.PutOI;
                                lastKd.PutVol = kd.PutVol;
                                lastKd.VIX1 = kd.VIX1;
                                lastKd.VIX2 = kd.VIX2;

                                xList[xList.Count - 1] = lastKd;
                            }
                            else
                            {
                                firstYear = curYear;
                                xList.Add(kd);
                            }
                        }
                    }

                    #endregion

                    break;
            }

            // Publishes a copy of xList as KDataList, then runs the view index, extremes, list
            // count, indicator data and drawing steps in this order.
            if (isKDataReady)
            {
                KDataList = xList.ToList();

                setViewIndex();
                GetViewMaxMin();
                SendListCount();
                SetTechData(true);
                DrawTechs(true, true);
            }
        }

        /// <summary>
        /// 主要作用是轉成分線
        /// </summary>
        /// <param name="oriList">輸入的明細資料</param>
        /// <param name="xList">轉換成分K資料</param>
        private void setMinsData(List<KData> oriList, List<KData> xList)
        {
            // Converts detail bars into minute bars of m_minute_interval, storing a bucket number
            // in utcTime. It also records date-change and month-change positions in
            // timeScaleMonthList.
            xList.Clear();
            timeScaleMonthList.Clear();
            timeScaleYearList.Clear();

            // An interval below 1 or an empty source leaves all three lists empty.
            if (m_minute_interval < 1 || oriList.Count == 0) return;  // 在DayConvert過程，此時的oriList明細資料

            var totalMins = 0;

            // One-minute path: every in-session source bar becomes its own output bar. Nothing is
            // merged.
            if (m_minute_interval == 1) // 1min與Ticks Converter一樣，但timestamp的秒數要 -1
            {
                KData tmp = oriList[0];

                // Finds the session that contains the bar's utcTime and takes its local open in
                // minutes. If no session matches, totalMins stays 0 and minutes are counted from
                // midnight.
                for (int i = 0; i < m_iOpenTime.Count && i < m_iCloseTime.Count; i++)
                {
                    if (tmp.utcTime >= m_iOpenTime[i] && tmp.utcTime <= m_iCloseTime[i])
                    {
                        DateTime dt = UtcToLocal(tmp.Date, m_iOpenTime[i]);
                        totalMins = dt.Hour * 60 + dt.Minute;
                        break;
                    }
                }

                // Time is parsed as hours:minutes around the first colon. Example: session open
                // 08:45 (525) and Time "08:46" (526) give 1, so utcTime becomes 0.
                int sRtn = tmp.Time.IndexOf(":");
                var tmpTotalMins = int.Parse(tmp.Time.Substring(0, sRtn)) * 60 + int.Parse(tmp.Time.Substring(sRtn + 1)) - totalMins;

                // A bar after local midnight can come out negative. Adding 1440 moves it to the
                // end of the same trading day: 00:05 against a 08:45 open becomes 800.
                if (tmpTotalMins < 0)
                {
                    tmpTotalMins += 1440; // Local時間過了00:00有可能變成Utc時間的前一天
                }

                tmp.utcTime = tmpTotalMins - 1;
                xList.Add(tmp);

                for (var i = 1; i < oriList.Count; i++)
                {
                    tmp = oriList[i];

                    bool marketIntervalCorrect = false;

                    // Later bars outside every session are dropped. Each kept bar measures from
                    // the open of its own matching session.
                    for (int j = 0; j < m_iOpenTime.Count && j < m_iCloseTime.Count; j++)
                    {
                        if (tmp.utcTime >= m_iOpenTime[j] && tmp.utcTime <= m_iCloseTime[j])
                        {
                            DateTime dt = UtcToLocal(tmp.Date, m_iOpenTime[j]);
                            totalMins = dt.Hour * 60 + dt.Minute;
                            marketIntervalCorrect = true;
                            break;
                        }
                    }

                    if (marketIntervalCorrect)
                    {
                        sRtn = tmp.Time.IndexOf(":");
                        tmpTotalMins = int.Parse(tmp.Time.Substring(0, sRtn)) * 60 + int.Parse(tmp.Time.Substring(sRtn + 1)) - totalMins;

                        if (tmpTotalMins < 0)
                        {
                            tmpTotalMins += 1440; // Local時間過了00:00有可能變成Utc時間的前一天
                        }

                        tmp.utcTime = tmpTotalMins - 1;
                        xList.Add(tmp);
                    }
                }

                return;
            }

            // The multi-minute path needs at least one open/close pair. Otherwise xList stays
            // empty.
            if (oriList.Count > 0 && m_iOpenTime.Count > 0 && m_iCloseTime.Count > 0) // m_iOpenTime是此商品的時間列表,有開始,有結束為一個pair
            {
                var kd = oriList.First(); // oriList處理跨越12:00的時間，轉換為 ticks
                // The first bar is not checked against the sessions. Its minutes count from the
                // first session's local open.
                DateTime dt = UtcToLocal(kd.Date, m_iOpenTime[0]); // 使用第一個市場開盤時間，要軋平，例如加密貨幣24小時開盤
                totalMins = dt.Hour * 60 + dt.Minute;

                int sRtn = kd.Time.IndexOf(":");
                var tmpTotalMins = int.Parse(kd.Time.Substring(0, sRtn)) * 60 + int.Parse(kd.Time.Substring(sRtn + 1)) - totalMins;
                if (tmpTotalMins < 0)
                {
                    tmpTotalMins += 1440; // Local時間過了00:00有可能變成Utc時間的前一天
                }

                // Buckets end on interval boundaries. With interval 5: minutes 1 to 5 give 0, 6 to
                // 10 give 1, 11 gives 2, so bucket n covers minutes 5n+1 to 5n+5.
                var time = tmpTotalMins / m_minute_interval;

                if (tmpTotalMins % m_minute_interval == 0)
                {
                    time--;
                }

                kd.utcTime = time;
                xList.Add(kd);

                // 時間kbar的開盤時間可能跨日，要執行轉成local日期，避免星期一切成兩份
                int oriDate = xList.First().Date;
                m_minute = kd.utcTime;

                for (var i = 1; i < oriList.Count; i++)
                {
                    kd = oriList[i];

                    bool marketIntervalCorrect = false;
                    // Bars whose utcTime is outside every session are skipped entirely.
                    for (int j = 0; j < m_iOpenTime.Count && j < m_iCloseTime.Count; j++)
                    {
                        if (kd.utcTime >= m_iOpenTime[j] && kd.utcTime <= m_iCloseTime[j])
                        {
                            marketIntervalCorrect = true;
                            break;
                        }
                    }

                    if (!marketIntervalCorrect)
                    {
                        continue;
                    }

                    dt = UtcToLocal(kd.Date, m_iOpenTime[0]); // 使用第一個市場開盤時間，要軋平，例如加密貨幣24小時開盤
                    totalMins = dt.Hour * 60 + dt.Minute;

                    // Reuses the colon position found in the first bar's Time, so every Time
                    // string must have the colon at that same position.
                    tmpTotalMins = int.Parse(kd.Time.Substring(0, sRtn)) * 60 + int.Parse(kd.Time.Substring(sRtn + 1)) - totalMins;
                    if (tmpTotalMins < 0)
                    {
                        tmpTotalMins += 1440; // Local時間過了00:00有可能變成Utc時間的前一天
                    }

                    time = tmpTotalMins / m_minute_interval;

                    if (tmpTotalMins % m_minute_interval == 0)
                    {
                        time--;
                    }

                    kd.utcTime = time;

                    m_minute = kd.utcTime;

                    // A bar merges only with the last output bar, and only when their bucket
                    // numbers match.
                    if (kd.utcTime == xList.Last().utcTime)
                    {
                        var lastKd = xList.Last();

                        //Date 不相同刻度量一樣以同樣時間間隔模式繪製
                        if (oriDate != kd.Date)
                        {
                            lastKd.utcDate = kd.utcDate;
                            lastKd.Date = kd.Date;

                            if (m_minute_interval > 15)
                            {
                                timeScaleMonthList.Add(xList.Count - 1);
                            }

                            oriDate = kd.Date;
                        }

                        // Merge rule: Open stays, Time, Close, UnchVolume and the Greeks take the
                        // latest values, High and Low widen, and Volume adds up.
                        lastKd.Time = kd.Time;

                        if (kd.High > lastKd.High)
                        {
                            lastKd.High = kd.High;
                        }

                        if (kd.Low < lastKd.Low)
                        {
                            lastKd.Low = kd.Low;
                        }

                        lastKd.Close = kd.Close;
                        lastKd.Volume += kd.Volume;
                        lastKd.UnchVolume = kd.UnchVolume;

                        //Greeks
                        lastKd.ImpVol = kd.ImpVol;
                        lastKd.VIX = kd.VIX;
                        lastKd.Delta = kd.Delta;
                        lastKd.Gamma = kd.Gamma;
                        lastKd.Vega = kd.Vega;
                        lastKd.Theta = kd.Theta;
                        lastKd.Rho = kd.Rho;

                        lastKd.CallOI = kd.CallOI;
                        lastKd.CallVol = kd.CallVol;
                        lastKd.PutOI = kd.PutOI;
                        lastKd.PutVol = kd.PutVol;
                        lastKd.VIX1 = kd.VIX1;
                        lastKd.VIX2 = kd.VIX2;

                        xList[xList.Count - 1] = lastKd;
                    }
                    else
                    {
                        //Date 不相同刻度量一樣以同樣時間間隔模式繪製
                        if (oriDate != kd.Date)
                        {
                            //Date 不相同刻度量一樣以同樣時間間隔模式繪製
                            if (m_minute_interval > 15)
                            {
                                // A new bar on a new date gets a marker at the index it is about
                                // to occupy, again only for intervals above 15 minutes.
                                timeScaleMonthList.Add((xList.Count));
                            }
                            oriDate = kd.Date;
                        }

                        xList.Add(kd);
                    }
                }

                // Adds a marker at every yyyymm change, so an index already added for a date
                // change can appear twice in timeScaleMonthList.
                for (var i = 1; i < xList.Count; i++)
                {
                    if ((xList[i].Date / 100) != (xList[i - 1].Date / 100)) // 不同月
                    {
                        timeScaleMonthList.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the output and hands the rest to SetShowTickData with offset argument 0. Unlike
        /// the day and minute converters, it does not clear the time-scale lists.
        /// </summary>
        private void setTickData(List<KData> oriList, List<KData> xList)
        {
            xList.Clear();
            if (oriList.Count == 0)
            {
                return;
            }

            SetShowTickData(oriList, xList, 0);
        }

        /// <summary>
        /// 設定轉換線別
        /// </summary>
        public void TC_setOprate(int ioprate, int inum, int inum2, string stick) // 設定輸出格式
        {
            // Stores the output line type and its two numeric settings. The stored values take
            // effect on the next combine and draw.
            Func.SystemLogger(LogStatus.DEBUG, this, "TC_setOprate:" + ioprate);

            m_oprate = ioprate; // 指定輸出線別

            m_NumVal1 = inum;

            m_NumVal2 = inum2;

            // A null or empty stick keeps the current decimal format strings.
            if (!string.IsNullOrEmpty(stick))
            {
                s_decimal = stick;
                sRealDecimal = stick;
            }

            // On a two-symbol chart, the combined series is rebuilt and redrawn right away. This
            // happens between a start message and an end message sent to M_GroupName. A one-symbol
            // chart only stores the settings.
            if (m_symbol2 != "")
            {
                Func.SendMessage(this, MessageType.START_QUERY_REQ, M_StartQueryKData, M_GroupName);

                CombineData();

                GetViewMaxMin();
                SendListCount();

                SetTechData(true);
                DrawTechs(true, true);

                Func.SendMessage(this, MessageType.START_QUERY_REQ, M_EndQueryKData, M_GroupName);
            }
        }

        /// <summary>
        /// Builds KDataList, either as a copy of XDataList or, on a two-symbol chart, as pairs of
        /// matching bars from XDataList and XDataList2 merged by setMuiltiData. It then sets
        /// m_index to the first bar of the default view.
        /// </summary>
        private void CombineData()
        {
            // 盤中可能來這邊
            lock (KDataList)
            {
                // KDataList is emptied first. On a two-symbol chart with m_isDifType set or an
                // empty XDataList, it stays empty and m_index is not touched.
                KDataList.Clear();

                Func.SystemLogger(LogStatus.DEBUG, this, "CombineData:" + XDataList2.Count);

                // A missing second symbol or an empty second list falls back to the first symbol's
                // bars alone.
                if (m_symbol2 == "" || XDataList2.Count == 0) // don't combine
                {
                    KDataList = XDataList.ToList();
                }
                else
                {
                    if (XDataList.Count > 0 && !m_isDifType)
                    {
                        int j = 0; //存放第二商品的j
                        if (m_type == 4)
                        {
                            // Minute mode walks both lists forward once. i covers the first symbol
                            // and j moves ahead in the second. The loop ends when either list runs
                            // out.
                            for (var i = 0; i < XDataList.Count && j < XDataList2.Count; i++)   // 依照 XDataList id (big symbol time-based),輪進 XDataList2 id (small symbol)
                            {
                                if (XDataList[i].Date == XDataList2[j].Date)
                                {
                                    // Advances j past second-symbol bars with a smaller bucket
                                    // number. It stops at the last element so j stays a valid
                                    // index.
                                    while (XDataList[i].utcTime > XDataList2[j].utcTime && j < XDataList2.Count - 1)
                                    {
                                        j++; //對數秒可能少一秒，讓j加速到有相等的時間為止
                                    }

                                    // Only bars with identical Time are paired, and j moves past
                                    // the used bar. If Time does not match, i advances and j stays
                                    // where it is.
                                    if (XDataList[i].Time == XDataList2[j].Time) //找時間相等
                                    {
                                        var newKd = setMuiltiData(XDataList[i], XDataList2[j]);
                                        KDataList.Add(newKd);
                                        j++;
                                    }
                                }
                            }
                        }
                        else if (m_type == 0)
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, "CombineData D:" + XDataList.Count);
                            // Daily mode advances j by utcDate, then pairs bars whose Date matches
                            // exactly.
                            for (var i = 0; i < XDataList.Count && j < XDataList2.Count; i++)
                            {
                                while (XDataList[i].utcDate > XDataList2[j].utcDate && j < XDataList2.Count - 1)
                                {
                                    j++; //對數秒可能少一秒，讓j加速到有相等的時間為止
                                }

                                if (XDataList[i].Date == XDataList2[j].Date)
                                {
                                    var newKd = setMuiltiData(XDataList[i], XDataList2[j]);
                                    KDataList.Add(newKd);
                                    j++;
                                }
                            }
                        }

                        Func.SystemLogger(LogStatus.DEBUG, this,
                            "Combine last High Data:" + XDataList.Last().High + " , " +
                            XDataList2.Last().High);

                        // Start index of the default view: bar count minus visible bars, minus any
                        // shift beyond TC_KbarOffset. Example: 300 bars, m_viewDays 100, m_shift
                        // 5, offset 2 gives 300 - 100 - 3 = 197. The result is clamped at 0.
                        m_index = KDataList.Count - m_viewDays - ((m_shift > TC_KbarOffset)
                            ? m_shift - TC_KbarOffset
                            : 0);

                        if (m_index < 0)
                        {
                            m_index = 0;
                        }
                    } // XDataList
                }
            }

            Func.SystemLogger(LogStatus.DEBUG, this, "CombineData:End");
        }

        /// <summary>
        /// 更新合併後資料的最後一根K棒
        /// </summary>
        /// <param name="isAddData">是否增加K棒</param>
        private void UpdateMuiltiData(bool isAddData)
        {
            // Refreshes the newest bar of KDataList from the newest converted bars, either
            // appending it or replacing the last bar. Does nothing before history is ready or
            // while XDataList is empty.
            if (!isKDataReady || XDataList.Count < 1) return;

            if (m_symbol2 == "")
            {
                lock (KDataList)
                {
                    // One-symbol chart: the newest XDataList bar is used as it is.
                    var newKd = XDataList.Last();

                    if (isAddData)
                    {
                        KDataList.Add(newKd);
                    }
                    else
                    {
                        // Replacement needs an existing bar. An empty KDataList stays empty.
                        if (KDataList.Count > 0)
                            KDataList[KDataList.Count - 1] = newKd;
                    }
                }
            }
            else if (XDataList.Count > 0 && XDataList2.Count > 0 && XDataList.Last().Date == XDataList2.Last().Date)
            {
                // Two-symbol chart: the combined bar is built only when both symbols' newest bars
                // share the same Date.
                var newKd = setMuiltiData(XDataList.Last(), XDataList2.Last());

                // A combined bar with zero volume is not published, so KDataList keeps its
                // previous last bar.
                if (newKd.Volume > 0)
                {
                    lock (KDataList)
                    {
                        if (isAddData)
                        {
                            KDataList.Add(newKd);
                        }
                        else
                        {
                            if (KDataList.Count > 0)
                                KDataList[KDataList.Count - 1] = newKd;
                        }
                    }
                }
            }
        }

        #endregion
        #endregion
    }
}
