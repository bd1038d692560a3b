/*
 * Turns quote-server history and live ticks into the raw and bar lists the chart draws from.
 * getItemData parses chunked, pipe-delimited rows into raw KData records. setMKData folds those
 * records into m_minute_interval-minute bars and puts both the raw rows and the bars ahead of
 * OriDataList and XDataList. The setDKData overloads hand raw daily rows to setDaysData, and
 * setTKData turns time-and-sales items into one flat bar per trade for SetShowTickData.
 * setNowDataToMK takes one live record: it extends the last raw entry and bar or opens a new bar,
 * padding skipped intervals with flat zero-volume bars, and the methods share the TC_*_All
 * extremes and the m_iOpenTime/m_iCloseTime session tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TCoreAPI;
using I4Framework;
using TCQuoteWrapperAPILib;
using System.Diagnostics;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Handles a recovered block of minute history that is older than what is already loaded,
        /// so both the raw rows and the grouped bars are placed in front of the existing lists.
        /// </summary>
        private void setMKData(TCQuoteWrapperAPILib.TechanicalAnalysis Techanical, TCQuoteWrapperAPILib.TechanicalAnalysisItem item)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DATA_TYPE_1MK-count2:" + Techanical.ItemCount);
            // An empty reply sets isRecoverNoData and returns before any list is touched.
            isRecoverData = false;
            if (Techanical.ItemCount == 0)
            {
                isRecoverNoData = true;
                return;
            }
            List<KData> oriNewList = new List<KData>();
            getItemData(Techanical, oriNewList);

            List<KData> nowList = new List<KData>();
            // Grouping needs a positive interval and at least one session; without them the raw
            // rows are still prepended but no bars are built.
            if (oriNewList.Count > 0 && m_minute_interval > 0 && m_iOpenTime.Count > 0 && m_iCloseTime.Count > 0)
            {
                KData newData = oriNewList.First();
                // The session-open local time for the row's date gives iTime in minutes after
                // midnight, and the row's "HH:mm" label is measured from it, adding 1440 when the
                // row falls after midnight.
                DateTime dt = UtcToLocal(newData.Date, m_iOpenTime[0]);
                int iTime = dt.Hour * 60 + dt.Minute;
                int iPos = newData.Time.IndexOf(":");
                int diffMinute = int.Parse(newData.Time.Substring(0, iPos)) * 60 + int.Parse(newData.Time.Substring(iPos + 1)) - iTime;
                if (diffMinute < 0)
                {
                    diffMinute += 1440;
                }
                // Bars are labelled by their end time, so a minute that lands exactly on a
                // boundary belongs to the bar before it: with a 5-minute interval and a 08:45
                // open, 08:50 gives diff 5, 5/5 = 1, exact, so index 0, while 08:51 gives diff 6
                // and index 1.
                int iMK = diffMinute / m_minute_interval;
                if (diffMinute % m_minute_interval == 0)
                {
                    iMK--;
                }
                // From here on utcTime holds the bar index rather than the raw time, and merging
                // later rows relies on that.
                newData.utcTime = iMK;
                nowList.Add(newData);

                // tempDate follows the date of the newest bar so that a bar reaching into a new
                // day can take on that day's date.
                int tempDate = nowList.First().Date;


                m_minute = newData.utcTime;
                for (int index = 1; index < oriNewList.Count; index++)
                {
                    newData = oriNewList[index];
                    
                    bool isValid = false;
                    // This test still sees the raw utcTime from getItemData, because the bar index
                    // is written later. Rows that fall outside every open/close pair are dropped.
                    for(int i=0;i< m_iOpenTime.Count && i<m_iCloseTime.Count;i++)
                    {
                        if (newData.utcTime >= m_iOpenTime[i] && newData.utcTime <= m_iCloseTime[i])
                        {
                            isValid = true;
                            break;
                        }
                    }
                    if (isValid)
                    {
                        dt = UtcToLocal(newData.Date, m_iOpenTime[0]);
                        iTime = dt.Hour * 60 + dt.Minute;
                        // iPos comes from the first row, so every row's Time is expected to have
                        // its colon in the same position.
                        diffMinute = int.Parse(newData.Time.Substring(0, iPos)) * 60 + int.Parse(newData.Time.Substring(iPos + 1)) - iTime;
                        if (diffMinute < 0)
                        {
                            diffMinute += 1440;
                        }

                        iMK = diffMinute / m_minute_interval;
                        if (diffMinute % m_minute_interval == 0)
                        {
                            iMK--;
                        }
                        newData.utcTime = iMK;
                        m_minute = newData.utcTime;

                        // A row with the same bar index as the last bar is merged into it: the
                        // high and low widen, close and the option figures take the newest values,
                        // and volume accumulates.
                        if (newData.utcTime == nowList.Last().utcTime)
                        {
                            KData lData = nowList.Last();
                            if (tempDate != newData.Date)
                            {
                                lData.utcDate = newData.utcDate;
                                lData.Date = newData.Date;
                                tempDate = newData.Date;
                            }
                            lData.Time = newData.Time;
                            if (newData.High > lData.High) lData.High = newData.High;
                            if (newData.Low < lData.Low) lData.Low = newData.Low;
                            lData.Close = newData.Close;
                            lData.Volume += newData.Volume;
                            lData.UnchVolume = newData.UnchVolume;
                            lData.ImpVol = newData.ImpVol;
                            lData.VIX = newData.VIX;
                            lData.Delta = newData.Delta;
                            lData.Gamma = newData.Gamma;
                            lData.Vega = newData.Vega;
                            lData.Theta = newData.Theta;
                            lData.Rho = newData.Rho;
                            lData.CallOI = newData.CallOI;
                            lData.CallVol = newData.CallVol;
                            lData.PutOI = newData.PutOI;
                            lData.PutVol = newData.PutVol;
                            lData.VIX1 = newData.VIX1;
                            lData.VIX2 = newData.VIX2;
                            // The updated copy is stored back into the last slot so the list holds
                            // the merged values.
                            nowList[nowList.Count - 1] = lData;
                        }
                        else
                        {
                            if (tempDate != newData.Date)
                            {
                                tempDate = newData.Date;
                            }
                            nowList.Add(newData);
                        }
                    }
                }
            }
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DATA_TYPE_1MK-count(1):" + oriNewList.Count);
            // The new, older rows go in front: the result is the new rows followed by the previous
            // OriDataList.
            oriNewList.AddRange(OriDataList);
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DATA_TYPE_1MK-count(2):" + OriDataList.Count);
            OriDataList = oriNewList.ToList();
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DATA_TYPE_1MK-count(3):" + OriDataList.Count);
            // The bars are prepended to XDataList in the same way.
            nowList.AddRange(XDataList);
            XDataList = nowList.ToList();
            timeScaleMonthList.Clear();
            timeScaleYearList.Clear();
            // Date is yyyymmdd, so Date/100 is yyyymm. Index i is recorded wherever the month
            // changes, e.g. 20240131 then 20240201 records that index.
            for (int i = 1; i < XDataList.Count; i++)
            {
                if (XDataList[i - 1].Date / 100 != XDataList[i].Date / 100)
                {
                    timeScaleMonthList.Add(i);
                }
            }
            KDataList = XDataList.ToList();
        }
        /// <summary>
        /// Rebuilds daily history from scratch into oriList, then appends or replaces with the live
        /// daily records buffered in nowList.
        /// </summary>
        private void setDKData(TCQuoteWrapperAPILib.TechanicalAnalysis Techanical, TCQuoteWrapperAPILib.TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList, List<KData> nowList)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK-start:" + Techanical.Symbol);
            if (Techanical.ItemCount == 0)
            {
                return;
            }
            // m_stopQuoteData is stopped only when there are rows to load.
            m_stopQuoteData.Stop();
            xList.Clear();
            oriList.Clear();
            
            getItemData(Techanical, oriList);
            // The all-time extremes are seeded from the first row and then widened over the rest:
            // High and Low bound the price, and Volume bounds both volume ends.
            TC_PriceMax_All = oriList.First().High;
            TC_PriceMin_All = oriList.First().Low;
            TC_VolumeMax_All = oriList.First().Volume;
            TC_VolumeMin_All = oriList.First().Volume;

            for (int i = 1; i < oriList.Count; i++)
            {
                if (oriList[i].High > TC_PriceMax_All) TC_PriceMax_All = oriList[i].High;
                if (oriList[i].Low < TC_PriceMin_All) TC_PriceMin_All = oriList[i].Low;
                if (oriList[i].Volume > TC_VolumeMax_All) TC_VolumeMax_All = oriList[i].Volume;
                if (oriList[i].Volume < TC_VolumeMin_All) TC_VolumeMin_All = oriList[i].Volume;
            }
            if (nowList.Count > 0)
            {
                foreach(KData nowData in nowList)
                {
                    // A live record for a new date is appended. One for the same date as the last
                    // history row replaces it, so today's bar comes from the live data.
                    if (oriList.Count == 0 || nowData.Date != oriList.Last().Date)
                    {
                        oriList.Add(nowData);
                    }else//更新當天資料
                    {
                        oriList[oriList.Count - 1] = nowData;
                    }
                }
            }
            // The buffer is emptied once merged so the same records are not applied twice.
            nowList.Clear();
            setDaysData(oriList, xList);
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "QuoteAPI_OnQuoteData DATA_TYPE_1DK-end:" + Techanical.ItemCount);
        }
        /// <summary>
        /// Recovery path for daily history: the fetched rows go in front of OriDataList and the
        /// whole list is passed to setDaysData with XDataList.
        /// </summary>
        private void setDKData(TCQuoteWrapperAPILib.TechanicalAnalysis Techanical)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DATA_TYPE_1DK-count2:" + Techanical.ItemCount);
            isRecoverData = false;
            if (Techanical.ItemCount == 0)
            {
                isRecoverNoData = true;
                return;
            }
            List<KData> oriNewList = new List<KData>();
            getItemData(Techanical, oriNewList);

            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DATA_TYPE_1DK-count(1):" + oriNewList.Count);
            // The new rows are prepended, because recovered days are older than the ones already
            // held.
            oriNewList.AddRange(OriDataList);
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DATA_TYPE_1DK-count(2):" + OriDataList.Count);
            OriDataList = oriNewList.ToList();
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DATA_TYPE_1DK-count(3):" + OriDataList.Count);
            setDaysData(OriDataList, XDataList);
        }
        #region tick
        /// <summary>
        /// 使用 U 結果 Last
        /// </summary>
        /// <param name="Techanical"></param>
        /// <param name="item"></param>
        /// <param name="oriList"></param>
        /// <param name="xList"></param>
        /// <param name="nowList"></param>
        private void setTKData(TCQuoteWrapperAPILib.TimeAndSales Techanical, TCQuoteWrapperAPILib.TimeAndSalesItem item, List<KData> oriList, List<KData> xList, List<KData> nowList)
        {
            // Each trade becomes a KData whose open, high, low and close all equal the trade
            // price. utcTime keeps the raw fill time, and Time is formatted as local HH:mm:ss.
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "setTKData-start:" + Techanical.ItemCount);
            if (Techanical.ItemCount == 0)
            {
                return;
            }
            // tempSize is the list length before this batch is added and is passed to
            // SetShowTickData.
            int tempSize = oriList.Count;

            for (int i = 0; i < Techanical.ItemCount; i++)
            {
                Techanical.GetItem(i, item);
                DateTime dt = UtcToLocal(item.Date, item.FilledTime);
                // Local date packed as yyyymmdd, e.g. 2024-03-05 gives 20240305.
                int date = dt.Year * 10000 + dt.Month * 100 + dt.Day;

                KData aTickData = new KData()
                {
                    Open = item.TradingPrice,
                    High = item.TradingPrice,
                    Low = item.TradingPrice,
                    Close = item.TradingPrice,
                    Date = date,
                    Volume = item.TradeQuantity,
                    todayVolume = item.TradeVolume,
                    utcTime = item.FilledTime,
                    Time = string.Format("{0:HH:mm:ss}", dt),
                    utcDate = item.Date
                };
                oriList.Add(aTickData);
            }
            if (nowList.Count > 0)
            {
                if(oriList.Count == 0)
                {
                    foreach (KData data in nowList)
                    {
                        oriList.Add(data);
                    }
                }
                else
                {
                    foreach (KData data in nowList)
                    {
                        // Buffered live ticks are kept only while their cumulative todayVolume
                        // rises past the last kept entry. With the last history at 1200 and
                        // buffered 1150, 1210, 1230, only 1210 and 1230 are appended.
                        if (data.todayVolume > oriList.Last().todayVolume)
                        {
                            oriList.Add(data);
                        }
                    }
                }
            }
            // Clearing the buffer keeps the same ticks from being appended again on the next call.
            nowList.Clear();
            SetShowTickData(oriList, xList, tempSize);
        }
        #endregion
        /// <summary>
        /// 使用一個UTC時間內的放在一起 Last
        /// </summary>
        /// <param name="Techanical"></param>
        /// <param name="oriList"></param>
        private void getItemData(TechanicalAnalysis Techanical, List<KData> oriList)
        {
            // Volume is divided by iCostDivi, which is 100 when the symbol contains "TC.S.SSE" and
            // 1 otherwise.
            long iCostDivi = 1;
            if (Techanical.Symbol.IndexOf("TC.S.SSE") != -1)
                iCostDivi = 100;
            int count = 0;
            int max = 1000;
            int i;
            long lTodayVol = 0;
            string[] spt = new string[] { "\r\n" };

            try
            {
                // Rows are requested in blocks. GetItemData is called with (0,1000), then
                // (1001,2000), and so on, because the loop adds max to i and then increments it.
                // The upper bound is clamped to ItemCount-1, so 500 items give a single call with
                // (0,499).
                for (i = 0; i < Techanical.ItemCount; i++)
                {
                    count = count + max;
                    if (count >= Techanical.ItemCount)
                        count = Techanical.ItemCount - 1;
                    string str = Techanical.GetItemData(i, count);
                    i = i + max;

                    if (!string.IsNullOrEmpty(str))
                    {
                        string[] sptArr = str.Split(spt, System.StringSplitOptions.None);
                        for (int j = 0; j < sptArr.Length; j++)
                        {
                            // Only lines with a '|' after the first character are parsed; blank
                            // trailing lines from the CRLF split are skipped.
                            if (sptArr[j].IndexOf("|") > 0)
                            {
                                string[] sp = sptArr[j].Split('|');
                                KData data = new KData() { };
                                // A failed TryParse leaves utcDate at 0. Every other field uses
                                // Parse, so any bad field throws.
                                int.TryParse(sp[0], out data.utcDate);

                                data.utcTime = int.Parse(sp[1]);
                                DateTime dt = UtcToLocal(data.utcDate, data.utcTime);
                                int date = dt.Year * 10000 + dt.Month * 100 + dt.Day;

                                data.Open = long.Parse(sp[3]);
                                data.High = long.Parse(sp[4]);
                                data.Low = long.Parse(sp[5]);
                                data.Close = long.Parse(sp[6]);
                                data.Date = date;
                                data.Volume = long.Parse(sp[2])/ iCostDivi;
                                // todayVolume is a running sum within one utcDate and restarts on
                                // a new date: volumes 10, 5, 7 on one day give 10, 15, 22.
                                if (oriList.Count > 0 && data.utcDate == oriList.Last().utcDate)//累加當天
                                {
                                    lTodayVol += data.Volume;
                                }
                                else
                                {
                                    lTodayVol = data.Volume;
                                }
                                data.todayVolume = lTodayVol;
                                // Time is local HH:mm, which is the format setMKData splits at the
                                // colon.
                                data.Time = string.Format("{0:HH:mm}", dt);
                                data.UnchVolume = int.Parse(sp[7]);
                                data.ImpVol = long.Parse(sp[8]);
                                // A row needs at least 29 fields, since indices up to 28 are read.
                                // A shorter row throws.
                                data.VIX = long.Parse(sp[17]);
                                data.BIV = long.Parse(sp[9]);
                                data.SIV = long.Parse(sp[10]);
                                data.Delta = long.Parse(sp[11]);
                                data.Gamma = long.Parse(sp[12]);
                                data.Vega = long.Parse(sp[13]);
                                data.Theta = long.Parse(sp[14]);
                                data.Rho = long.Parse(sp[15]);

                                data.CallOI = long.Parse(sp[18]);
                                data.CallVol = long.Parse(sp[19]);
                                data.PutOI = long.Parse(sp[20]);
                                data.PutVol = long.Parse(sp[21]);

                                data.VIX1 = long.Parse(sp[27]);
                                data.VIX2 = long.Parse(sp[28]);

                                oriList.Add(data);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends parsing of the rest of the reply. Rows already added stay in
                // oriList, and only the stack trace is logged.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Folds one live record into the raw minute list and the bar list. Returns true only when
        /// it extends an existing bar beyond TC_PriceMax or TC_PriceMin. Returns false for a new
        /// bar, a record from an older date, or a placeholder bar.
        /// </summary>
        private bool setNowDataToMK(KData pData, List<KData> oriList, List<KData> xList)
        {
            bool ret = false;
            if (oriList.Count > 0 && pData.utcDate < oriList.Last().utcDate) return false;
            if (pData.Close > TC_PriceMax_All) TC_PriceMax_All = pData.Close;
            if (pData.Close < TC_PriceMin_All) TC_PriceMin_All = pData.Close;
            // A raw entry is added for an empty list, a new date, or a later minute (utcTime/100
            // drops the seconds). Otherwise the last raw entry is merged.
            if (oriList.Count == 0 || oriList.Last().utcDate != pData.utcDate || oriList.Last().utcTime/ 100 < pData.utcTime / 100)
            {
                oriList.Add(pData);
            }
            else
            {
                KData lData = oriList[oriList.Count - 1];
                if (pData.Close > lData.High) lData.High = pData.Close;
                if (pData.Close < lData.Low) lData.Low = pData.Close;
                lData.Close = pData.Close;
                lData.Volume += pData.Volume;
                oriList[oriList.Count - 1] = lData;
            }
            // Bar index is the minutes from the session open to the record's local time divided by
            // the interval. Unlike setMKData, there is no decrement on an exact boundary.
            DateTime dt = UtcToLocal(pData.Date, pData.iOpenTime);
            int iTime = dt.Hour * 60 + dt.Minute;
            int diffMinute = pData.localDateTime.Hour * 60 + pData.localDateTime.Minute - iTime;
            if (diffMinute < 0)
            {
                diffMinute += 1440;
            }
            
            int iMK = diffMinute / m_minute_interval;
            int iLastUTC = xList.Count == 0 ? 0 : xList.Last().utcTime;
            // A new bar starts when the list is empty, the index advances, the date advances, or
            // the index drops below the last while the open minute exceeds the last index.
            if (xList.Count == 0 || iMK > iLastUTC ||
                pData.utcDate > xList.Last().utcDate || (iMK < iLastUTC && iTime > iLastUTC))//1分K不是同一分
            {
                //補足資料
                //計算時間
                int iNewMinutes = (iMK + 1) * m_minute_interval + iTime;
                if (iNewMinutes >= 1440)
                {
                    iNewMinutes -= 1440;
                }
                // Label is the bar's end time: with a 08:45 open (525), a 5-minute interval and a
                // tick at 08:47, iMK is 0 and 5+525 = 530 gives "08:50".
                string newTime = string.Format("{0:00}:{1:00}", iNewMinutes / 60, iNewMinutes % 60);
                pData.Time = newTime;

                if (xList.Count > 0)
                {
                    KData lData = xList[xList.Count - 1];
                    // The previous bar is complete at this point, so its volume can lower the
                    // all-time minimum.
                    if (lData.Volume < TC_VolumeMin_All) TC_VolumeMin_All = lData.Volume;

                    int lastMK = xList.Last().utcTime;


                    // The new bar starts with the option figures of the previous bar.
                    pData.UnchVolume = lData.UnchVolume;
                    pData.VIX = lData.VIX;
                    pData.ImpVol = lData.ImpVol;
                    pData.Delta = lData.Delta;
                    pData.Gamma = lData.Gamma;
                    pData.Vega = lData.Vega;
                    pData.Theta = lData.Theta;
                    pData.Rho = lData.Rho;
                    pData.CallOI = lData.CallOI;
                    pData.CallVol = lData.CallVol;
                    pData.PutOI = lData.PutOI;
                    pData.PutVol = lData.PutVol;

                    // Every skipped interval between the last bar and this one gets a filler bar.
                    // Filling stops at the first interval found outside the session.
                    while(lastMK< iMK-1)//補皆日
                    {
                        bool isValid = false;
                        lastMK++;
                        iNewMinutes = (lastMK + 1) * m_minute_interval;
                        // The offset from the open is packed as HHMM00 and added to
                        // m_iOpenTime[0]: 10 minutes after an 84500 open gives 1000 + 84500 =
                        // 85500.
                        int iNewMKMinutes = iNewMinutes / 60 * 10000 + iNewMinutes % 60 * 100 + m_iOpenTime[0];
                        // When close is later than open the session is within one day and one or
                        // two session windows are checked. Otherwise it runs past midnight, so the
                        // value wraps by 240000 and the gap between close and open is rejected.
                        if (pData.iCloseTime > pData.iOpenTime)
                        {
                            if((m_iCloseTime.Count==0 && iNewMKMinutes<= pData.iCloseTime)
                                || (m_iCloseTime.Count > 0 && iNewMKMinutes <= m_iCloseTime[0])
                                || (m_iCloseTime.Count > 1 && iNewMKMinutes >= m_iOpenTime[1] && iNewMKMinutes<= m_iCloseTime[1]))
                            {
                                isValid = true;
                            }
                            else
                            {
                                break;
                            }
                        }else
                        {
                            if (iNewMKMinutes > 240000)
                                iNewMKMinutes-= 240000;
                            if (iNewMKMinutes < pData.iOpenTime && iNewMKMinutes> pData.iCloseTime)
                            {
                                break;
                            }
                            isValid = true;
                        }
                        if (isValid)
                        {
                            // A filler copies the last bar but is flat at its close with zero
                            // volume.
                            KData nData = xList.Last();
                            nData.Open = xList.Last().Close;
                            nData.High = xList.Last().Close;
                            nData.Low = xList.Last().Close;
                            nData.Volume = 0;

                            // When the end minute passes midnight the filler takes the record's
                            // date.
                            iNewMinutes = (lastMK + 1) * m_minute_interval + iTime;
                            if (iNewMinutes >= 1440)
                            {
                                iNewMinutes -= 1440;
                                nData.Date = pData.Date;
                            }
                            newTime = string.Format("{0:00}:{1:00}", iNewMinutes / 60, iNewMinutes % 60);
                            nData.Time = newTime;
                            nData.utcTime = lastMK;
                            xList.Add(nData);
                            UpdateMuiltiData(true);
                        }
                    }
                }
                // The record becomes a bar only if its raw utcTime lies inside the session. Its
                // utcTime is then replaced by the bar index and isAddData is set.
                if (pData.iCloseTime > pData.iOpenTime)
                {
                    if ((m_iCloseTime.Count == 0 && pData.utcTime <= pData.iCloseTime)
                               || (m_iCloseTime.Count > 0 && pData.utcTime <= m_iCloseTime[0])
                               || (m_iCloseTime.Count > 1 && pData.utcTime >= m_iOpenTime[1] && pData.utcTime <= m_iCloseTime[1]))
                    {
                        pData.utcTime = iMK;
                        xList.Add(pData);
                        UpdateMuiltiData(true);
                        isAddData = true;
                    }
                }else
                {
                    if (pData.utcTime >= pData.iOpenTime || pData.utcTime <= pData.iCloseTime)
                    {
                        pData.utcTime = iMK;
                        xList.Add(pData);
                        UpdateMuiltiData(true);
                        isAddData = true;
                    }
                }
            }
            else
            {
                KData lData = xList.Last();
                // A last bar with a close of zero or less is a padding placeholder, so the record
                // is not merged into it.
                if (lData.Close <= 0)//補位時會產生0
                {
                    return false;
                }
                {

                    // The merged bar takes the record's Time, accumulates volume, and may raise
                    // TC_VolumeMax_All.
                    lData.Time = pData.Time;
                    if (pData.Close > lData.High) lData.High = pData.Close;
                    if (pData.Close < lData.Low) lData.Low = pData.Close;
                    lData.Close = pData.Close;
                    lData.Volume += pData.Volume;
                    if (lData.Volume > TC_VolumeMax_All) TC_VolumeMax_All = lData.Volume;
                    lData.UnchVolume = pData.UnchVolume;
                    // The option figures come from the realData field, not from pData.
                    lData.VIX = realData.VIX;
                    lData.ImpVol = realData.ImpVol;
                    lData.Delta = realData.Delta;
                    lData.Gamma = realData.Gamma;
                    lData.Vega = realData.Vega;
                    lData.Theta = realData.Theta;
                    lData.Rho = realData.Rho;
                    lData.CallOI = realData.CallOI;
                    lData.CallVol = realData.CallVol;
                    lData.PutOI = realData.PutOI;
                    lData.PutVol = realData.PutVol;
                    lData.localDateTime = pData.localDateTime;
                    xList[xList.Count - 1] = lData;
                    UpdateMuiltiData(false);

                    // A true result tells the caller that the updated bar now lies outside
                    // TC_PriceMax or TC_PriceMin.
                    if(lData.High>TC_PriceMax || lData.Low < TC_PriceMin)
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }
    }
}
