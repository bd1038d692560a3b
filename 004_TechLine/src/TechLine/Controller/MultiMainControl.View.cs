/*
 * Merges each incoming quote into the chart's bar lists according to the chart type in m_type,
 * then recomputes the visible window and per-row scale limits and redraws the technical panels.
 * setNowData either updates the display list directly or, before isKDataReady, buffers bars in
 * nowList; once a bar is added or a limit changes it runs the redraw chain setViewIndex,
 * GetViewMaxMin, SendListCount, SetRealTimeData, SetTechData and DrawTechs in that order. Per-row
 * scale ranges live in mapScaleMaxList and mapScaleMinList, and m_chgLimitList collects the rows
 * whose range changed so that TC_DrawChangeViews or updateRealTime can redraw only those rows.
 * Every per-tech update holds that tech's m_quoteData mutex and runs on the tech's own dispatcher.
 * reGetKData and ClearView handle symbol changes by draining the request queues and wiping all
 * lists, limits and panels.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Container;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;

namespace TechLine.Controller
{
    /// <summary>
    /// MultiMainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Applies one quote to the lists: oriList holds the raw bars, xList the bars shown for the
        /// current type, and nowList buffers bars that arrive before isKDataReady. Dates are
        /// yyyymmdd integers. KData is a value type, so every bar read from a list is a copy and
        /// must be written back by index.
        /// </summary>
        public virtual void setNowData(KData nowData, List<KData> oriList, List<KData> xList, List<KData> nowList)
        {
            // Set when setNowDataToMK reports a changed limit in the one-minute case; it forces
            // the redraw chain at the end even if no bar was added.
            bool isRedrawLimit = false;
            bool isRedrawToday = false;
            // Only the main OriDataList refreshes the today summary row, so updates to secondary
            // lists leave that row alone.
            if (oriList == OriDataList)
            {
                isRedrawToday = true;
            }

            switch (m_type)
            {
                case 0:
                    // Up/down is close minus open; for example open 100 and close 103 gives 3.
                    todayData_db.Rows[0]["UPDOWN"] = nowData.Close - nowData.Open;
                    // A non-positive real-time unchanged volume keeps the value already carried by
                    // nowData.
                    if (realData.UnchVolume > 0)
                    {
                        nowData.UnchVolume = realData.UnchVolume;
                    }
                    nowData.VIX = realData.VIX;
                    nowData.ImpVol = realData.ImpVol;
                    nowData.Delta = realData.Delta;
                    nowData.Gamma = realData.Gamma;
                    nowData.Vega = realData.Vega;
                    nowData.Theta = realData.Theta;
                    nowData.Rho = realData.Rho;
                    nowData.CallOI = realData.CallOI;
                    nowData.CallVol = realData.CallVol;
                    nowData.PutOI = realData.PutOI;
                    nowData.PutVol = realData.PutVol;
                    // The bar's Volume becomes the cumulative day volume, because in this case one
                    // bar spans a whole Date.
                    nowData.Volume = nowData.todayVolume;

                    // Until the historical bars are ready, updates only go into nowList and
                    // nothing is redrawn.
                    if (isKDataReady)
                    {
                        // A quote with the same Date replaces the last bar and can only widen the
                        // stored price and volume extremes.
                        if (oriList.Count > 0 && oriList.Last().Date == nowData.Date)
                        {
                            oriList[oriList.Count - 1] = nowData;
                            if (nowData.High > TC_PriceMax_All) TC_PriceMax_All = nowData.High;
                            if (nowData.Low < TC_PriceMin_All) TC_PriceMin_All = nowData.Low;
                            if (nowData.Volume > TC_VolumeMax_All) TC_VolumeMax_All = nowData.Volume;
                            if (nowData.Volume < TC_VolumeMin_All) TC_VolumeMin_All = nowData.Volume;
                        }
                        else
                        {
                            // A new Date resets all four extremes to this single bar, so they
                            // describe only the newest bar until later updates widen them.
                            oriList.Add(nowData);
                            TC_PriceMax_All = nowData.High;
                            TC_PriceMin_All = nowData.Low;
                            TC_VolumeMax_All = nowData.Volume;
                            TC_VolumeMin_All = nowData.Volume;
                        }
                        // The display list is matched on Date separately from oriList. A new entry
                        // sets isAddData, which triggers the full redraw chain at the end.
                        if (xList.Count > 0 && xList.Last().Date == nowData.Date)
                        {
                            xList[xList.Count - 1] = nowData;
                        }
                        else
                        {
                            xList.Add(nowData);
                            UpdateMuiltiData(true);
                            isAddData = true;
                        }
                    }
                    else
                    {
                        // Buffered path: replace the buffered bar for the same Date, otherwise
                        // append.
                        if (nowList.Count > 0 && nowList.Last().Date == nowData.Date)
                        {
                            nowList[nowList.Count - 1] = nowData;
                        }
                        else
                        {
                            nowList.Add(nowData);
                        }
                    }

                    break;
                case 1:
                case 2:
                case 3:
                    // Week, month and year charts ignore quotes that arrive before the data is
                    // ready; nothing is buffered for them.
                    if (isKDataReady)
                    {
                        // An empty display list takes the quote unchanged as its first bar.
                        if (xList.Count < 1)
                        {
                            if (xList == null)
                                xList = new List<KData>() { nowData };
                            else
                                xList.Add(nowData);
                            UpdateMuiltiData(true);
                            isAddData = true;
                        }
                        else
                        {
                            // temp is a copy of the last bar, stored back at the end of the
                            // same-period branch.
                            KData temp = xList.Last();
                            DateTimeFormatInfo myDTFI = DateTimeFormatInfo.CurrentInfo;
                            System.Globalization.Calendar myCal = myDTFI.Calendar;
                            int pre_timeDiff = 0, timeDiff = 0;
                            // Each type reduces a Date to a period key: type 1 uses the current
                            // culture's week of year, type 2 uses yyyymmdd/100 = yyyymm, and type
                            // 3 uses yyyymmdd/10000 = yyyy. Equal keys mean the quote belongs to
                            // the last bar.
                            if (m_type == 1)
                            {
                                // Splits the yyyymmdd integer into year, month and day to build a
                                // DateTime.
                                DateTime dt = new DateTime(temp.Date / 10000, (temp.Date / 100) % 100, temp.Date % 100);
                                pre_timeDiff = myCal.GetWeekOfYear(dt, myDTFI.CalendarWeekRule, myDTFI.FirstDayOfWeek);
                                dt = new DateTime(nowData.Date / 10000, (nowData.Date / 100) % 100, nowData.Date % 100);
                                timeDiff = myCal.GetWeekOfYear(dt, myDTFI.CalendarWeekRule, myDTFI.FirstDayOfWeek);
                            }
                            else if (m_type == 2)
                            {
                                pre_timeDiff = (temp.Date / 100);
                                timeDiff = (nowData.Date / 100);
                            }
                            else if (m_type == 3)
                            {
                                pre_timeDiff = (temp.Date / 10000);
                                timeDiff = (nowData.Date / 10000);
                            }
                            // Same period: widen the high or low with the close, move the close,
                            // and add this quote's volume to the bar.
                            if (pre_timeDiff == timeDiff)
                            {
                                if (nowData.Close > temp.High) temp.High = nowData.Close;
                                if (nowData.Close < temp.Low) temp.Low = nowData.Close;
                                temp.Close = nowData.Close;
                                // Volume accumulates on each call, so the same quote delivered
                                // twice adds its volume twice.
                                temp.Volume += nowData.Volume;
                                temp.UnchVolume = realData.UnchVolume;
                                temp.VIX = realData.VIX;
                                temp.ImpVol = realData.ImpVol;
                                temp.Delta = realData.Delta;
                                temp.Gamma = realData.Gamma;
                                temp.Vega = realData.Vega;
                                temp.Theta = realData.Theta;
                                temp.Rho = realData.Rho;
                                temp.CallOI = realData.CallOI;
                                temp.CallVol = realData.CallVol;
                                temp.PutOI = realData.PutOI;
                                temp.PutVol = realData.PutVol;
                                xList[xList.Count - 1] = temp;
                            }
                            else
                            {
                                // A new period starts a fresh bar whose volume is the day's
                                // cumulative volume, matching case 0.
                                if (realData.UnchVolume > 0)
                                {
                                    nowData.UnchVolume = realData.UnchVolume;
                                }
                                nowData.VIX = realData.VIX;
                                nowData.ImpVol = realData.ImpVol;
                                nowData.Delta = realData.Delta;
                                nowData.Gamma = realData.Gamma;
                                nowData.Vega = realData.Vega;
                                nowData.Theta = realData.Theta;
                                nowData.Rho = realData.Rho;
                                nowData.CallOI = realData.CallOI;
                                nowData.CallVol = realData.CallVol;
                                nowData.PutOI = realData.PutOI;
                                nowData.PutVol = realData.PutVol;
                                nowData.Volume = nowData.todayVolume;
                                xList.Add(nowData);
                            }
                        }
                    }
                    break;
                case 4:
                    //1分K
                    KData item = default(KData);
                    // Builds a one-minute bar from the tick, with open, high, low and close all
                    // set to the tick's close.
                    item.Open = nowData.Close; item.High = nowData.Close; item.Low = nowData.Close; item.Close = nowData.Close;
                    item.Date = nowData.Date;
                    item.utcTime = nowData.utcTime;
                    item.utcDate = nowData.utcDate;
                    item.Volume = nowData.Volume;
                    item.todayVolume = nowData.todayVolume;
                    // A tick exactly on the minute is labelled with that minute, and any later
                    // second is labelled with the next minute. For example 09:00:00 gives "09:00"
                    // and 09:00:15 gives "09:01".
                    if (nowData.localDateTime.Second == 0)
                        item.Time = string.Format("{0:HH:mm}", nowData.localDateTime);
                    else
                        item.Time = string.Format("{0:HH:mm}", nowData.localDateTime.AddMinutes(1));
                    // Prefers the real-time unchanged volume when it is positive, otherwise keeps
                    // the tick's own value.
                    if (realData.UnchVolume > 0){
                        item.UnchVolume = realData.UnchVolume;
                    }else{
                        item.UnchVolume = nowData.UnchVolume;
                    }
                    item.VIX = realData.VIX;
                    item.VIX1 = realData.VIX1;
                    item.VIX2 = realData.VIX2;
                    item.ImpVol = realData.ImpVol;
                    item.Delta = realData.Delta;
                    item.Gamma = realData.Gamma;
                    item.Vega = realData.Vega;
                    item.Theta = realData.Theta;
                    item.Rho = realData.Rho;
                    item.CallOI = realData.CallOI;
                    item.CallVol = realData.CallVol;
                    item.PutOI = realData.PutOI;
                    item.PutVol = realData.PutVol;


                    item.iOpenTime = nowData.iOpenTime;
                    item.iCloseTime = nowData.iCloseTime;
                    item.localDateTime = nowData.localDateTime;

                    // Once data is ready, the buffered bars are replayed in order through
                    // setNowDataToMK before the current bar, then the buffer is cleared so they
                    // are never replayed again. Any true result requests a redraw.
                    if (isKDataReady)
                    {
                        if (nowList.Count > 0)
                        {
                            foreach (KData cp in nowList)
                            {
                                if (setNowDataToMK(cp, oriList, xList)) isRedrawLimit = true;
                            }
                            nowList.Clear();
                        }
                        if (setNowDataToMK(item, oriList, xList)) isRedrawLimit = true;
                    }
                    else //未準備好KData前 依序填到List<KData> nowList=> 
                    {
                        /*原則:
                         *   -防止連線重啟, 後送的Kbar的DateTime會比前面的舊
                         *   -可能前面有資料，一樣防止後送的DateTime會比前面的舊
                        */
                        if (nowList.Count <= 0 || item.utcDate >= nowList.Last().utcDate)
                        {
                            if (nowList.Count == 0 || item.Time != nowList.Last().Time)//第一筆 時間與上一筆不同時 新增
                            {
                                // A new minute label starts a new buffered bar.
                                nowList.Add(item);
                            }
                            else//第一筆 時間與上一筆相同時 更新
                            {
                                // prei is a copy of the last buffered bar. It is merged with the
                                // tick's close and volume and then written back.
                                KData prei = nowList[nowList.Count - 1];
                                if (item.Close > prei.High) prei.High = item.Close;
                                if (item.Close < prei.Low) prei.Low = item.Close;
                                prei.Close = item.Close;
                                // Volumes add up within the minute; for example buffered 5 plus
                                // tick 3 gives 7.
                                prei.Volume += item.Volume;
                                prei.UnchVolume = item.UnchVolume;
                                prei.VIX = item.VIX;
                                prei.VIX1 = item.VIX1;
                                prei.VIX2 = item.VIX2;
                                prei.ImpVol = item.ImpVol;
                                prei.Delta = item.Delta;
                                prei.Gamma = item.Gamma;
                                prei.Vega = item.Vega;
                                prei.Theta = item.Theta;
                                prei.Rho = item.Rho;
                                prei.CallOI = item.CallOI;
                                prei.CallVol = item.CallVol;
                                prei.PutOI = item.PutOI;
                                prei.PutVol = item.PutVol;
                                nowList[nowList.Count - 1] = prei;
                            }
                        }
                    }
                    break;
                case 5:
                case 6:
                    // Tick charts: type 5 groups a fixed number of ticks per bar, and type 6
                    // groups a fixed volume per bar, both sized by m_minute_interval.
                    KData cp2 = default(KData);
                    cp2.Open = nowData.Close; cp2.High = nowData.Close; cp2.Low = nowData.Close; cp2.Close = nowData.Close;
                    cp2.Date = nowData.Date;
                    cp2.utcTime = nowData.utcTime;
                    cp2.utcDate = nowData.utcDate;
                    cp2.Volume = nowData.Volume;
                    cp2.todayVolume = nowData.todayVolume;
                    // Tick bars carry seconds in their label, unlike minute bars.
                    cp2.Time = string.Format("{0:HH:mm:ss}", nowData.localDateTime);
                    //處理tick
                    if (isKDataReady)
                    {
                        // Each tick's close can widen the overall price extremes; volume extremes
                        // are handled below.
                        if (cp2.Close > TC_PriceMax_All) TC_PriceMax_All = cp2.Close;
                        if (cp2.Close < TC_PriceMin_All) TC_PriceMin_All = cp2.Close;

                        // Every tick is appended to oriList, so oriList.Count is the tick count
                        // that type 5 tests.
                        oriList.Add(cp2);


                        // A new bar starts when none exists. For type 5 it also starts when the
                        // tick count is a multiple of the interval; with interval 5 that is at
                        // counts 5, 10 and so on. For type 6 it starts when the last bar's volume
                        // plus this tick's volume would exceed the interval.
                        if (xList.Count == 0 || (((oriList.Count % m_minute_interval == 0) && m_type == 5) || ((xList.Last().Volume + cp2.Volume) > m_minute_interval && m_type == 6)))
                        {
                            if (xList.Count > 0)
                            {
                                // The bar being closed may set a new minimum volume.
                                KData ori_volume = xList[xList.Count - 1];
                                if (ori_volume.Volume < TC_VolumeMin_All) TC_VolumeMin_All = ori_volume.Volume;

                                // For volume bars the overflow is split. With interval 100, last
                                // bar volume 80 and tick volume 30: the new bar gets 80+30-100 =
                                // 10, the old bar is topped up to 100, and its todayVolume rises
                                // by 100-80 = 20.
                                if (m_type == 6 && ori_volume.Volume < m_minute_interval)
                                {
                                    long left_count = ori_volume.Volume + cp2.Volume - m_minute_interval;
                                    cp2.Volume = left_count;
                                    left_count = m_minute_interval - ori_volume.Volume;
                                    ori_volume.Volume = m_minute_interval;
                                    ori_volume.todayVolume += left_count;
                                    xList[xList.Count - 1] = ori_volume;
                                }
                            }

                            // Appending a bar refreshes the derived data and sets isAddData so
                            // that the full redraw chain runs.
                            xList.Add(cp2);
                            UpdateMuiltiData(true);
                            isAddData = true;
                        }
                        else
                        {
                            // Extends the last bar with the tick; bars with a non-positive close
                            // are left unchanged.
                            KData tx = xList[xList.Count - 1];
                            if (tx.Close > 0)
                            {
                                if (cp2.Close > tx.High) tx.High = cp2.Close;
                                if (cp2.Close < tx.Low) tx.Low = cp2.Close;
                                tx.Close = cp2.Close;

                                // Volume is added only when the cumulative day volume grows, so a
                                // repeated tick with the same cumulative volume is not counted
                                // twice.
                                if (cp2.todayVolume > tx.todayVolume)
                                {
                                    tx.Volume += cp2.Volume;
                                    tx.todayVolume = cp2.todayVolume;
                                }
                                // Only the maximum volume is widened here; the minimum is checked
                                // when a bar is closed.
                                if (tx.Volume > TC_VolumeMax_All) TC_VolumeMax_All = tx.Volume;

                                xList[xList.Count - 1] = tx;
                            }
                        }
                    }
                    else
                    {
                        //未準備好KData前 依序填到List<KData> nowList=> 
                        if (nowList.Count == 0 || cp2.todayVolume > nowList.Last().todayVolume)
                        {
                            // Before data is ready, a tick is buffered only if its cumulative
                            // volume exceeds the last buffered one, which drops repeated or older
                            // ticks.
                            nowList.Add(cp2);
                        }
                    }

                    break;
            }

            // Runs on every quote, including those that only updated an existing bar.
            UpdateMuiltiData(false);
            // The today row mirrors the newest displayed bar. VOLUME is todayVolume plus the bar's
            // Volume, and QTY is the bar's Volume alone.
            if(isRedrawToday && KDataList.Count > 0)
            {
                todayData_db.Rows[0]["OPEN"] = KDataList.Last().Open;
                todayData_db.Rows[0]["HIGH"] = KDataList.Last().High;
                todayData_db.Rows[0]["LOW"] = KDataList.Last().Low;
                todayData_db.Rows[0]["CLOSE"] = KDataList.Last().Close;
                todayData_db.Rows[0]["VOLUME"] = KDataList.Last().todayVolume + KDataList.Last().Volume;
                todayData_db.Rows[0]["QTY"] = KDataList.Last().Volume;
                todayData_db.Rows[0]["DATE"] = KDataList.Last().localDateTime.ToString("yyyy/MM/dd");
                todayData_db.Rows[0]["UPDOWN"] = KDataList.Last().Close - KDataList.Last().Open;
            }
            
            // The redraw order matters: the view window is recomputed first, then the extremes,
            // the counts sent to the slider, real-time values, technical data, and finally the
            // drawing.
            if(isKDataReady && (isAddData || isRedrawLimit))
            {
                setViewIndex();
                GetViewMaxMin();

                SendListCount();
                SetRealTimeData(isAddData);
                SetTechData(true);
                DrawTechs(true, true);
            }
        }

        /// <summary>
        /// A non-negative m_viewDays shows the newest m_viewDays bars, moved back by however far
        /// m_shift exceeds TC_KbarOffset. For example, 500 bars with viewDays 100, shift 10 and
        /// offset 4 gives index 500-100-6 = 394, clamped to 0 when negative. A negative value shows
        /// all bars, and the bar width is recomputed only when the count changes.
        /// </summary>
        private void setViewIndex()
        {
            if (m_viewDays >= 0)
            {
                m_oldIndex = m_index;
                m_index = KDataList.Count - m_viewDays - (m_shift > TC_KbarOffset ? m_shift - TC_KbarOffset : 0);
                if (m_index < 0) m_index = 0;
                m_count = m_viewDays;
            }
            else
            {
                m_index = 0;
                if (m_count != KDataList.Count)
                {
                    m_count = KDataList.Count;
                    SetBarWidth();
                }
            }
        }
        /// <summary>
        /// A full pass (isReal false) clears the max map before rebuilding it from every tech. A
        /// real-time pass keeps the maps and clears m_chgLimitList, so TC_SetViewLimit records only
        /// the rows whose range widens.
        /// </summary>
        private void SetViewDataList(bool isReal)
        {
            if (!isReal) mapScaleMaxList.Clear();
            else m_chgLimitList.Clear();

            foreach (BaseControl pr in techList)
            {
                TC_SetViewLimit(pr, isReal);
            }
            // Row 0 is widened to include the order container's range; its minimum is applied only
            // when that minimum is positive.
            if(TC_OrderContainer != null)
            {
                if(mapScaleMaxList[0] < TC_OrderContainer.TC_viewMax)
                {
                    mapScaleMaxList[0] = TC_OrderContainer.TC_viewMax;
                }
                if (mapScaleMinList[0] > TC_OrderContainer.TC_viewMin && TC_OrderContainer.TC_viewMin > 0)
                {
                    mapScaleMinList[0] = TC_OrderContainer.TC_viewMin;
                }
            }
        }

        /// <summary>
        /// Rebuilds the range of one row from its techs. With isAdd false the old range is saved,
        /// and the row is queued in m_chgLimitList only if the rebuilt range differs. With isAdd
        /// true, TC_SetViewLimit queues the row as soon as its range is recreated.
        /// </summary>
        public void TC_SetRowViewLimit(int irow, bool isAdd)
        {
            double oldMax = 0;
            double oldMin = 0;
            if (!isAdd)
            {
                oldMax = mapScaleMaxList[irow];
                oldMin = mapScaleMinList[irow];
            }
            // Removing the row's keys lets the first visible tech seed a fresh range, instead of
            // only widening the stale one.
            mapScaleMaxList.Remove(irow);
            mapScaleMinList.Remove(irow);
            m_chgLimitList.Clear();

            foreach (BaseControl pr in techList)
            {
                if (irow == pr.TC_row) TC_SetViewLimit(pr, isAdd);
            }
            // The order container can widen row 0, as in SetViewDataList; with isAdd the row is
            // queued once.
            if (irow == 0 && TC_OrderContainer != null)
            {
                if (mapScaleMaxList[0] < TC_OrderContainer.TC_viewMax)
                {
                    mapScaleMaxList[0] = TC_OrderContainer.TC_viewMax;
                    if (isAdd && !m_chgLimitList.Contains(irow)) m_chgLimitList.Add(irow);
                }
                if (mapScaleMinList[0] > TC_OrderContainer.TC_viewMin && TC_OrderContainer.TC_viewMin > 0)
                {
                    mapScaleMinList[0] = TC_OrderContainer.TC_viewMin;
                    if (isAdd && !m_chgLimitList.Contains(irow)) m_chgLimitList.Add(irow);
                }
            }
            if (!isAdd)
            {
                // Any change in either bound marks the row for redraw.
                if (oldMax != mapScaleMaxList[irow] || oldMin != mapScaleMinList[irow])
                {
                    m_chgLimitList.Add(irow);
                }
            }
        }

        /// <summary>
        /// Widens a row's range with one tech's range. Techs whose range is 0/0 and techs that are
        /// not visible are ignored. For example, row range 90..120 and tech range 95..130 give
        /// 90..130. With isAdd, the row is queued at most once per change.
        /// </summary>
        public void TC_SetViewLimit(BaseControl tech, bool isAdd)
        {
            if (tech.TC_viewMax == 0 && tech.TC_viewMin == 0) return;
            if (tech.Visibility != System.Windows.Visibility.Visible) return;

            if (!mapScaleMaxList.ContainsKey(tech.TC_row))
            {
                mapScaleMaxList[tech.TC_row] = tech.TC_viewMax;
                mapScaleMinList[tech.TC_row] = tech.TC_viewMin;
                if (isAdd) m_chgLimitList.Add(tech.TC_row);
            }
            else
            {
                if (mapScaleMaxList[tech.TC_row] < tech.TC_viewMax)
                {
                    mapScaleMaxList[tech.TC_row] = tech.TC_viewMax;
                    if (isAdd && !m_chgLimitList.Contains(tech.TC_row)) m_chgLimitList.Add(tech.TC_row);
                }
                if (mapScaleMinList[tech.TC_row] > tech.TC_viewMin)
                {
                    mapScaleMinList[tech.TC_row] = tech.TC_viewMin;
                    if (isAdd && !m_chgLimitList.Contains(tech.TC_row)) m_chgLimitList.Add(tech.TC_row);
                }
            }
        }

        /// <summary>
        /// Returns false when the changed rows were redrawn here, which happens when TC_changeViews
        /// is positive. Returns true otherwise, including after a logged exception, so the caller
        /// does the redraw.
        /// </summary>
        public bool TC_IsReDrawChart(int irow)
        {
            try
            {
                TC_SetRowViewLimit(irow, false);
                if (TC_changeViews > 0)
                {
                    TC_DrawChangeViews();
                    return false;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EMERGENCY, this, ex.StackTrace);
            }
            return true;
        }

        /// <summary>
        /// A row already pending in m_chgLimitList is not queued or redrawn again.
        /// </summary>
        public void ReDrawChart(int irow)
        {
            if (!m_chgLimitList.Contains(irow))
            {
                m_chgLimitList.Add(irow);
                TC_DrawChangeViews();
            }
        }

        /// <summary>
        /// Redraws changed rows in two phases. First, each row's background draws its scale and
        /// content synchronously with Wait, so it finishes before the rest. Then every other tech
        /// in a changed row is posted asynchronously to its dispatcher under its mutex.
        /// </summary>
        public void TC_DrawChangeViews()
        {
            foreach (int irow in m_chgLimitList)
            {
                var techContainer = TC_GetTechContainer(irow);
                // The bounds are read before posting, so the background draws with the values
                // current at this point.
                double dmax = TC_GetScaleMax(irow);
                double dmin = TC_GetScaleMin(irow);

                techContainer.background.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        techContainer.background.TC_ScaleInterface.TC_DrawScale(dmax, dmin, techContainer.background.TC_ScaleInterface.TC_ScaleCount);
                        techContainer.background.TC_DrawTech();
                    }
                    catch(Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.EMERGENCY, this, e.StackTrace);
                    }
                })).Wait();
            }

            System.Threading.Tasks.Parallel.ForEach(techList, p =>
            {
                int irow = p.TC_row;
                // Membership is checked while Parallel.ForEach runs, before m_chgLimitList is
                // cleared below; only the row number is captured by the posted delegate.
                if (m_chgLimitList.Contains(irow) && !(p is Background))
                {
                    p.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        p.m_quoteData.WaitOne();
                        double dmax = TC_GetScaleMax(irow);
                        double dmin = TC_GetScaleMin(irow);
                        try
                        {
                            p.TC_ScaleInterface.TC_DrawScale(dmax, dmin, p.TC_ScaleInterface.TC_ScaleCount);
                            p.TC_DrawTech();
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.EMERGENCY, this, e.StackTrace);
                        }
                        p.m_quoteData.ReleaseMutex(); 
                    }));
                }
            });
            // Clearing here means the next change starts an empty pending set.
            m_chgLimitList.Clear();
            if (TC_OrderContainer != null)
                TC_OrderContainer.TC_MoveStrikeItem(0);
        }
        public double TC_GetScaleMax(int irow)
        {
            // A row with no range yet reports 0.
            if (mapScaleMaxList.ContainsKey(irow))
            {
                return mapScaleMaxList[irow];
            }
            return 0;
        }

        public double TC_GetScaleMin(int irow)
        {
            if (mapScaleMinList.ContainsKey(irow))
            {
                return mapScaleMinList[irow];
            }
            return 0;
        }
        /// <summary>
        /// The MinValue default lets the first real maximum compared in TC_SetViewLimit replace it.
        /// </summary>
        public void TC_SetScaleMax(int irow, double value = Double.MinValue)
        {
            mapScaleMaxList[irow] = value;
        }

        /// <summary>
        /// The MaxValue default lets the first real minimum compared in TC_SetViewLimit replace it.
        /// </summary>
        public void TC_SetScaleMin(int irow, double value = Double.MaxValue)
        {
            mapScaleMinList[irow] = value;
        }

        /// <summary>
        /// Sends the bar count and view width to the slider, for example "DataCount:500:100".
        /// </summary>
        private void SendListCount()
        {
            int kViewCount = KDataList.Count;
            int kViewIndex = m_viewDays;
            string msg = string.Format("DataCount:{0}:{1}", kViewCount, kViewIndex);
            Func.SendMessage(this, Define.MessageType.MSG_SENDSTRING, msg, M_ChangeSlider);
        }
        /// <summary>
        /// Holds the tech's mutex while its data is refreshed; the exception is logged rather than
        /// rethrown, so the mutex is released on the same thread that took it.
        /// </summary>
        public void TC_SetTechData(BaseControl tech, bool refreshData = false)
        {
            tech.m_quoteData.WaitOne();
            try
            {
                tech.TC_SetTechData(refreshData);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EMERGENCY, this, ex.StackTrace);
            }
            tech.m_quoteData.ReleaseMutex(); //解開TechLC的 m_quoteData 
        }

        /// <summary>
        /// Refreshes the data of every tech except Background and Foundation on this control's
        /// dispatcher and waits for it to finish. Only then are the row ranges rebuilt from the new
        /// data, followed by the ready notice when refreshData is set.
        /// </summary>
        public void SetTechData(bool refreshData)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    foreach (BaseControl pr in techList)
                    {
                        if (pr is Background || pr is Foundation) continue;
                        TC_SetTechData(pr, refreshData);
                    }
                }
                catch(Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.EMERGENCY, this, ex.StackTrace);
                }
            })).Wait();
            SetViewDataList(false);
            if (refreshData) Func.SendMessage(this, Define.MessageType.MSG_SENDSTRING, null, M_TechDataReady);
        }

        /// <summary>
        /// Nothing is drawn while the parent is hidden. The time line and every tech are posted
        /// without waiting, so this returns before any drawing is done.
        /// </summary>
        public void DrawTechs(bool refreshData, bool redrawline = false)
        {
            if (m_parent != null && !m_parent.IsVisible) return;
            if (timeLine != null)
            {
                timeLine.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        timeLine.TC_DrawTech(refreshData);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EMERGENCY, this, ex.StackTrace);
                    }
                }));
            }

            System.Threading.Tasks.Parallel.ForEach(techList, p =>
            {
                p.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    p.m_quoteData.WaitOne(); 
                    try
                    {
                        int irow = p.TC_row;
                        //KBar比ScaleBar先Draw完，但Scale的*Pixel沒變更，KData正拿Pixel在去Draw K-Bar在Canvas
                        p.TC_ScaleInterface.TC_DrawScale(TC_GetScaleMax(irow), TC_GetScaleMin(irow), p.TC_ScaleInterface.TC_ScaleCount);
                        p.TC_DrawTech();
                        // Keeps the line slider in step with the redrawn tech.
                        TC_drawLineSlider(p, false);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EMERGENCY, this, ex.StackTrace);
                    }
                        p.m_quoteData.ReleaseMutex(); 
                }));
            });
        }

        /// <summary>
        /// Pushes real-time values to every tech on the UI dispatcher and blocks until all have
        /// run, each tech under its own mutex.
        /// </summary>
        private void SetRealTimeData(bool tflag)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (techList == null) return;
                foreach (BaseControl t in techList)
                {
                    t.m_quoteData.WaitOne();
                    try
                    {
                        t.TC_SetRealTimeData(tflag);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EMERGENCY, this, ex.StackTrace);
                    }
                    t.m_quoteData.ReleaseMutex();
                }
            })).Wait();
        }

        /// <summary>
        /// Lighter real-time redraw path. After new values are applied, SetViewDataList(true)
        /// collects the rows whose range widened. Their backgrounds redraw the scale synchronously,
        /// then each other tech redraws fully if its row changed and only the last bar otherwise.
        /// </summary>
        private void updateRealTime()
        {
            SetRealTimeData(false);
            SetViewDataList(true);

            foreach (int irow in m_chgLimitList)
            {
                var techContainer = TC_GetTechContainer(irow);
                double dmax = TC_GetScaleMax(irow);
                double dmin = TC_GetScaleMin(irow);

                techContainer.background.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        techContainer.background.TC_ScaleInterface.TC_DrawScale(dmax, dmin, techContainer.background.TC_ScaleInterface.TC_ScaleCount);
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.EMERGENCY, this, e.StackTrace);
                    }
                })).Wait();
            }

            System.Threading.Tasks.Parallel.ForEach(techList, p =>
            {
                if (!(p is Background))
                {
                    p.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        p.m_quoteData.WaitOne(); 
                        try
                        {
                            int irow = p.TC_row;
                            if (m_chgLimitList.Contains(irow))
                                p.TC_DrawTech();
                            else
                                p.TC_RedrawLastBar();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.EMERGENCY, this, ex.StackTrace);
                        }
                            p.m_quoteData.ReleaseMutex(); 
                    }));
                }
            });
            if (TC_OrderContainer != null)
                TC_OrderContainer.TC_MoveStrikeItem(0);
        }
        /// <summary>
        /// Drains the pending symbol-change queues. When several main requests are queued, every
        /// entry is removed and only the last one is loaded through OrderData. A single queued
        /// entry is only removed, followed by the FinishChangeSymbol notice. For the second queue,
        /// any backlog is reduced to its last entry, which is loaded through OrderData2.
        /// </summary>
        private void reGetKData()
        {
            SymbolOrder data = new SymbolOrder();
            if (m_chgSymbolList.Count > 1)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "chgSymbolList-count:" + m_chgSymbolList.Count);
                bool success = false;
                while (!m_chgSymbolList.IsEmpty)
                {
                    success = m_chgSymbolList.TryDequeue(out data);
                }
                if (success)
                {
                    OrderData(data.symbol, data.start_date_k, data.views, data.type, data.shift, data.minute_interval, data.day_count_minK);
                }
            }
            else if (m_chgSymbolList.Count == 1)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "reGetKData TryDequeue:" + data.symbol);
                m_chgSymbolList.TryDequeue(out data);
                Func.SendMessage(this, Define.MessageType.MSG_SENDSTRING, "FinishChangeSymbol", TC_StatusChange);
            }

            if (m_chgSymbolList2.Count >= 1)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "chgSymbolList2-count:" + m_chgSymbolList2.Count);
                //取最後一個，其他都拿掉，如果底圖資料拿取中會馬上跳回來
                bool success = false;
                while (m_chgSymbolList2.Count > 0)
                {
                    success = m_chgSymbolList2.TryDequeue(out data);
                }
                if (success)
                {
                    OrderData2(data.symbol);
                }
            }
            // Logs the symbol of the last entry removed, if any.
            Func.SystemLogger(Define.LogStatus.INFO, this, "reGetKData end " + data.symbol);
        }

        /// <summary>
        /// Wipes the chart for a symbol change. Type 0 clears the main lists and resets
        /// realData.utcTime to -1, and type 1 clears the secondary lists. KDataList and both range
        /// maps are always cleared, under the KDataList lock.
        /// </summary>
        private void ClearView(string symbol, int type = 0)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "ClearView 清除資料:" + symbol);
            lock (KDataList)
            {
                KDataList.Clear();
                if (type == 0)
                {
                    OriDataList.Clear();
                    XDataList.Clear();
                    todayDataList.Clear();
                    realData.utcTime = -1;
                }
                else if (type == 1)
                {
                    OriDataList2.Clear();
                    XDataList2.Clear();
                }
                mapScaleMaxList.Clear();
                mapScaleMinList.Clear();
            }
            m_symbolMonth = "";
            // Each tech is cleared asynchronously on its dispatcher under its mutex, while the
            // time line is cleared directly on the calling thread.
            System.Threading.Tasks.Parallel.ForEach(techList, p =>
            {
                p.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    p.m_quoteData.WaitOne(); 
                    try
                    {
                        p.TC_ClearView();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EMERGENCY, this, ex.StackTrace);
                    }
                    p.m_quoteData.ReleaseMutex(); 
                }));
            });
            if(timeLine != null)
            {
                timeLine.TC_ClearView();
            }
            if (TC_OrderContainer != null)
            {
                // Order items are cleared only when the symbol of the matching type actually
                // changes; this step waits for the dispatcher.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        //Set Order
                        if (m_symbol != symbol && type == 0)
                        {
                            TC_OrderContainer.TC_ClearOrderItem();
                        }
                        else if (m_symbol2 != symbol && type == 1)
                        {
                            TC_OrderContainer.TC_ClearOrderItem();
                        }
                    }
                    catch(Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.EMERGENCY, this, ex.StackTrace);
                    }
                })).Wait();
            }
            // Zeroes today-row columns 1 through 8; column 0 is left untouched.
            for (int k = 1; k < 9; k++)
            {
                todayData_db.Rows[0][k] = 0;
            }

            Func.SystemLogger(Define.LogStatus.INFO, this, "ClearView 清除資料-End");
        }
    }
}
