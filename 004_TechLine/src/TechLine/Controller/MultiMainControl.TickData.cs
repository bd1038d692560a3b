/*
 * Turns raw quote rows into chart bars and keeps the shared price and volume extremes up to date.
 * setMKData parses the text rows that Techanical returns into KData, trims them, passes them with
 * xList to setMinsData, seeds the todayData_db row, and recomputes TC_PriceMax_All,
 * TC_PriceMin_All, TC_VolumeMax_All and TC_VolumeMin_All over xList. SetShowTickData groups rows
 * into bars by a row count or a volume threshold. resetNowData folds the rows queued in
 * todayDataList and todayDataList2 into the stored and bar lists under a lock on KDataList.
 * setMuiltiData combines one bar from each of two series into one, and m_minute is shared state
 * that these methods set as they go.
 */
using I4Framework;
using static I4Framework.Define;
using DradaRen.AlgoStars.ByQuavevia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using TCQuoteWrapperAPILib;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Builds one bar from bar A (data1) and bar B (data2). Date and time come from A and the
        /// volumes are summed. Each price is A and B, scaled by m_NumVal1 and m_NumVal2, joined by
        /// the operation that m_oprate selects: 1 gives "A + B", 2 "A - B", 3 "A * B" and 4 "A /
        /// B". Any other m_oprate leaves the operation text empty.
        /// </summary>
        private KData setMuiltiData(KData data1, KData data2)
        {
            string AppPath = AppDomain.CurrentDomain.BaseDirectory;
            KData outdata = new KData();

            outdata.utcDate = data1.utcDate;
            outdata.utcTime = data1.utcTime;
            outdata.Date = data1.Date;
            outdata.Time = data1.Time;
            outdata.Volume = data1.Volume + data2.Volume;

            string operation = "";
            switch (m_oprate)
            {
                case 1:
                    operation = "A + B";
                    break;
                case 2:
                    operation = "A - B";
                    break;
                case 3:
                    operation = "A * B";
                    break;
                case 4:
                    operation = "A / B";
                    break;
            }
            outdata.todayVolume = data1.todayVolume + data2.todayVolume;

            // Prices are set only when sRealDecimal has text; otherwise they keep their default
            // values, which the clamping below then compares.
            if (!string.IsNullOrWhiteSpace(sRealDecimal))
            {
                // decimalCnt counts the digits after the point, but when the point sits at index 2
                // or later it is forced to 1. So "0.25" gives 2 and "12.25" gives 1, while a
                // string without a point gives its own length, so "100" gives 3.
                int decimalCnt = sRealDecimal.Length - sRealDecimal.IndexOf(".") - 1;
                if (decimalCnt < sRealDecimal.Length - 2)
                    decimalCnt = 1;
                // Each price is divided by 10000000000.0 before the formula. The result is rounded
                // to decimalCnt places with midpoints away from zero, then multiplied back and
                // truncated to long.
                outdata.Open = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", operation, m_NumVal1 * data1.Open / 10000000000.0, m_NumVal2 * data2.Open / 10000000000.0), decimalCnt, MidpointRounding.AwayFromZero
                    ) * 10000000000);
                outdata.High = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", operation, m_NumVal1 * data1.High / 10000000000.0, m_NumVal2 * data2.High / 10000000000.0), decimalCnt, MidpointRounding.AwayFromZero
                    ) * 10000000000);
                outdata.Low = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", operation, m_NumVal1 * data1.Low / 10000000000.0, m_NumVal2 * data2.Low / 10000000000.0), decimalCnt, MidpointRounding.AwayFromZero
                    ) * 10000000000);
                outdata.Close = (long)(Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", operation, m_NumVal1 * data1.Close / 10000000000.0, m_NumVal2 * data2.Close / 10000000000.0), decimalCnt, MidpointRounding.AwayFromZero
                    ) * 10000000000);
            }

            // Combining field by field can leave High below Low; A with high 10 and low 8 minus B
            // with high 5 and low 1 gives high 5 and low 7. These steps first raise High to at
            // least Open, Close and Low, then lower Low to at most Open and Close.
            if (outdata.High < outdata.Open)
                outdata.High = outdata.Open;
            if (outdata.High < outdata.Close)
                outdata.High = outdata.Close;
            if (outdata.High < outdata.Low)
                outdata.High = outdata.Low;
            if (outdata.Low > outdata.Open)
                outdata.Low = outdata.Open;
            if (outdata.Low > outdata.Close)
                outdata.Low = outdata.Close;
            if (outdata.Low > outdata.High)
                outdata.Low = outdata.High;

            return outdata;
        }
        /// <summary>
        /// Groups the rows of oriList from istart into bars appended to xList, seeding the four
        /// extremes from the first row and widening them as bars close. When m_type is 5, each row
        /// counts one step of m_minute, and a bar closes when m_minute reaches a multiple of
        /// m_minute_interval or the Date changes. When m_type is 6, rows merge until their summed
        /// volume passes m_minute_interval. With m_minute_interval at 0 or less, nothing is added.
        /// </summary>
        private void SetShowTickData(List<KData> oriList, List<KData> xList, int istart = 0)
        {
            Func.SystemLogger(LogStatus.INFO, this, "SetShowTickData-start:" + oriList.Count + ", interval:" + m_minute_interval);
            long mKo = 0;    //開
            long mKh = 0;    //高
            long mKl = 0;    //低
            long mKc = 0;    //收
            int mKd = 0;     //日
            long mKv = 0;    //量
            long mKt = 0;    //累計量
            int mUd = 0;     //WK EOD
            int mUt = 0;     //WK EOD
            string mKs = "";

            if (m_minute_interval > 0)
            {
                for (int i = istart; i < oriList.Count; i++)
                {
                    // A new utcDate resets the step counter m_minute and the running volume mKt.
                    if (mUd != oriList[i].utcDate)      //MK TICK
                    {
                        mUd = oriList[i].utcDate;
                        m_minute = 0;
                        mKt = 0;
                    }

                    // The first row opens the first bar and resets the shared extremes to its own
                    // values.
                    if (i == istart)
                    {
                        mUt = oriList[i].utcTime;
                        mKo = oriList[i].Open;
                        mKh = oriList[i].High;
                        mKl = oriList[i].Low;
                        mKc = oriList[i].Close;
                        mKd = oriList[i].Date;
                        mKv = oriList[i].Volume;
                        mKs = oriList[i].Time;

                        TC_PriceMax_All = mKh;
                        TC_PriceMin_All = mKl;
                        TC_VolumeMax_All = mKv;
                        TC_VolumeMin_All = mKv;

                    }
                    else if ((m_type == 6 || m_minute % m_minute_interval != 0) && mKd == oriList[i].Date)
                    {
                        // Merges the row into the open bar: High and Low widen, Close takes the
                        // latest value and the volume is added. Open and the time fields stay
                        // those of the bar's first row.
                        if (oriList[i].High > mKh)
                            mKh = oriList[i].High;
                        if (oriList[i].Low < mKl)
                            mKl = oriList[i].Low;
                        mKc = oriList[i].Close;
                        mKv += (oriList[i].Volume);
                    }
                    else
                    {
                        // Closes the open bar into xList, taking todayVolume from the previous
                        // row, then opens a new bar from the current row. Trace with m_type 5 and
                        // interval 3: row 0 opens a bar and m_minute becomes 1, and rows 1 and 2
                        // merge because 1 and 2 are not multiples of 3. At row 3, m_minute is 3,
                        // so rows 0 to 2 become one bar.
                        KData tempData = new KData();
                        tempData.Open = mKo;
                        tempData.High = mKh;
                        tempData.Low = mKl;
                        tempData.Close = mKc;
                        tempData.Date = mKd;
                        tempData.Volume = mKv;
                        tempData.todayVolume = oriList[i - 1].todayVolume;
                        tempData.Time = mKs;
                        tempData.utcTime = mUt;

                        xList.Add(tempData);

                        mKo = oriList[i].Open;
                        mKh = oriList[i].High;
                        mKl = oriList[i].Low;
                        mKc = oriList[i].Close;
                        mKd = oriList[i].Date;
                        mKv = (oriList[i].Volume);
                        mKs = oriList[i].Time;
                        mUt = oriList[i].utcTime;

                        if (mKh > TC_PriceMax_All)
                            TC_PriceMax_All = mKh;
                        if (mKl < TC_PriceMin_All)
                            TC_PriceMin_All = mKl;
                        if (mKv > TC_VolumeMax_All)
                            TC_VolumeMax_All = mKv;
                        if (mKv < TC_VolumeMin_All)
                            TC_VolumeMin_All = mKv;
                    }

                    if (m_type == 5)
                    {
                        m_minute++;
                    }
                    else if (m_type == 6)
                    {
                        // Volume threshold mode: once the summed volume mKt passes
                        // m_minute_interval, a bar with exactly that volume is emitted and the
                        // excess carries into the next bar as mKv. With a threshold of 100, rows
                        // of 60 and 70 reach 130, so a bar of volume 100 is emitted and 30 carries
                        // over.
                        mKt += (oriList[i].Volume);

                        if (mKt > m_minute_interval)
                        {
                            mKt = mKt - m_minute_interval;
                            if (oriList[i].High > mKh)
                                mKh = oriList[i].High;
                            if (oriList[i].Low < mKl)
                                mKl = oriList[i].Low;
                            mKv = mKt;

                            KData tempData = new KData();
                            tempData.Open = mKo;
                            tempData.High = mKh;
                            tempData.Low = mKl;
                            tempData.Close = mKc;
                            tempData.Date = mKd;
                            tempData.Volume = m_minute_interval;
                            // todayVolume subtracts the carried excess from the row's running
                            // total.
                            tempData.todayVolume = oriList[i].todayVolume - mKv;
                            tempData.Time = mKs;
                            tempData.utcTime = mUt;

                            xList.Add(tempData);

                            mKo = oriList[i].Open;
                            mKh = oriList[i].High;
                            mKl = oriList[i].Low;
                            mKd = oriList[i].Date;
                            mKs = oriList[i].Time;
                            mUt = oriList[i].utcTime;
                        }
                    }
                }
            }

            // Flushes the bar still open after the loop. It is skipped when its volume is 0, which
            // is also the case when no row was read.
            if (mKv > 0)
            {
                KData tempData = new KData();
                tempData.Open = mKo;
                tempData.High = mKh;
                tempData.Low = mKl;
                tempData.Close = mKc;
                tempData.Date = mKd;
                tempData.Volume = mKv;
                tempData.todayVolume = oriList.Last().todayVolume;
                tempData.Time = mKs;
                tempData.utcTime = mUt;

                xList.Add(tempData);

                if (mKh > TC_PriceMax_All)
                    TC_PriceMax_All = mKh;
                if (mKl < TC_PriceMin_All)
                    TC_PriceMin_All = mKl;
                if (mKv > TC_VolumeMax_All)
                    TC_VolumeMax_All = mKv;
                if (mKv < TC_VolumeMin_All)
                    TC_VolumeMin_All = mKv;
            }
        }
        /// <summary>
        /// Moves the rows queued in todayDataList and todayDataList2 into OriDataList/XDataList and
        /// OriDataList2/XDataList2, then empties both queues. The lock on KDataList serialises this
        /// with any other code that locks that list. An exception is logged and ends the merge
        /// before that queue is cleared.
        /// </summary>
        private void resetNowData()
        {
            lock (KDataList)
            {
                try
                {
                    if (todayDataList.Count > 0)
                    {
                        // For an m_type other than 5 or 6, rows are placed into buckets of
                        // m_minute_interval minutes, and only rows whose Time contains ':' are
                        // used.
                        if (m_type != 5 && m_type != 6)
                        {
                            KData data = todayDataList.Last();

                            long nowH = 0;
                            long nowL = 0;
                            string nowS = "";

                            foreach (KData tempData in todayDataList)
                            {
                                int findex = tempData.Time.IndexOf(":");
                                if (findex != -1)
                                {
                                    int iH = 0;
                                    int iM = 0;
                                    int.TryParse(tempData.Time.Substring(0, findex), out iH);
                                    int.TryParse(tempData.Time.Substring(findex + 1, 2), out iM);
                                    // MorQ is the bucket index counted from midnight, stepped back
                                    // by one on an exact boundary so that a bucket ends on its
                                    // label minute. With interval 5, "09:35" gives 575 minutes,
                                    // which is 115 with no remainder, so it falls in bucket 114
                                    // labelled 09:35. "09:36" falls in bucket 115, labelled 09:40.
                                    int iSum = iH * 60 + iM;
                                    int MorQ = iSum / m_minute_interval;
                                    if (iSum % m_minute_interval == 0)
                                        MorQ--;

                                    // A row with a later Date than the last stored row opens a new
                                    // bar. Its Time becomes the bucket's end label and its utcTime
                                    // the bucket index, which later rows compare with MorQ.
                                    if (OriDataList.Count == 0 || tempData.Date > OriDataList.Last().Date)
                                    {
                                        OriDataList.Add(tempData);

                                        nowH = tempData.High;
                                        nowL = tempData.Low;

                                        int iTime = (MorQ + 1) * m_minute_interval;
                                        nowS = string.Format("{0:00}:{1:00}", (iTime / 60), (iTime % 60));
                                        m_minute = MorQ;
                                        KData outdata = tempData;
                                        outdata.Time = nowS;
                                        outdata.utcTime = m_minute;
                                        XDataList.Add(outdata);
                                        if (nowH > TC_PriceMax_All)
                                            TC_PriceMax_All = nowH;
                                        if (nowL < TC_PriceMin_All)
                                            TC_PriceMin_All = nowL;
                                        if (tempData.Volume > TC_VolumeMax_All)
                                            TC_VolumeMax_All = tempData.Volume;
                                        if (tempData.Volume < TC_VolumeMin_All)
                                            TC_VolumeMin_All = tempData.Volume;
                                    }
                                    else
                                    {
                                        // A row with the same Date is used only when its utcTime,
                                        // with the last two digits dropped, is greater than the
                                        // last stored row's. Rows with an earlier Date, or that
                                        // are not newer, are skipped.
                                        if (tempData.Date == OriDataList.Last().Date)
                                        {
                                            int iTime_1 = OriDataList.Last().utcTime;
                                            KData kd = OriDataList.Last();
                                            if (tempData.utcTime / 100 > iTime_1 / 100)
                                            {
                                                KData data_1 = XDataList.Last();
                                                KData data_2 = XDataList.Last();
                                                int iCount = data_2.utcTime;

                                                int iTempDate = OriDataList.Last().Date;
                                                // Fills the buckets skipped since the last bar with
                                                // flat bars at the last Close and zero volume. This
                                                // happens only while the last stored time lies
                                                // inside the first session (up to m_iCloseTime[0])
                                                // or inside the second. A last bar in bucket 114 and
                                                // a row in bucket 117 add bars for 115 and 116.
                                                while (iCount < MorQ - 1)
                                                {
                                                    iCount += 1;
                                                    if (m_iOpenTime.Count > 0)
                                                    {
                                                        if (OriDataList.Last().utcTime <= m_iCloseTime[0] ||
                                                            (m_iCloseTime.Count > 1 && (OriDataList.Last().utcTime >= m_iOpenTime[1]) && (OriDataList.Last().utcTime < m_iCloseTime[1])))
                                                        {
                                                            KData tempK_1 = OriDataList.Last();
                                                            tempK_1.Open = OriDataList.Last().Close;
                                                            tempK_1.High = OriDataList.Last().Close;
                                                            tempK_1.Low = OriDataList.Last().Close;
                                                            tempK_1.Volume = 0;
                                                            // The date comes from the year, month and day digits
                                                            // of iTempDate, and the time is the end of bucket
                                                            // iCount. That local time is converted to UTC for
                                                            // utcTime in hour*10000 + minute*100 form, while the
                                                            // bar added to XDataList carries the bucket index
                                                            // instead.
                                                            DateTime tempTime = new DateTime(iTempDate / 10000, (iTempDate % 10000) / 100, iTempDate % 100, (((iCount + 1) * m_minute_interval) / 60), ((iCount + 1) * m_minute_interval) % 60, 0);
                                                            DateTime gmtT = tempTime.ToUniversalTime();
                                                            tempK_1.Time = string.Format("{0:HH:mm}", tempTime);
                                                            tempK_1.utcTime = gmtT.Hour * 10000 + gmtT.Minute * 100;
                                                            OriDataList.Add(tempK_1);

                                                            tempK_1.utcTime = iCount;
                                                            XDataList.Add(tempK_1);
                                                        }
                                                    }
                                                }
                                                OriDataList.Add(tempData);
                                                // A row in a new bucket starts a new bar; a row in
                                                // the same bucket as the last bar updates that bar
                                                // in place.
                                                if (XDataList.Last().utcTime != MorQ)
                                                {
                                                    m_minute = MorQ;
                                                    if (tempData.Volume < TC_VolumeMin_All)
                                                        TC_VolumeMin_All = tempData.Volume;
                                                    if (tempData.Volume > TC_VolumeMax_All)
                                                        TC_VolumeMax_All = tempData.Volume;
                                                    if (tempData.High > TC_PriceMax_All)
                                                        TC_PriceMax_All = tempData.High;
                                                    if (tempData.Low < TC_PriceMin_All)
                                                        TC_PriceMin_All = tempData.Low;

                                                    KData outdata = tempData;
                                                    outdata.utcTime = m_minute;
                                                    XDataList.Add(outdata);
                                                }
                                                else if (XDataList.Count > 0)
                                                {
                                                    // High and Low only widen, while Close and the
                                                    // option fields take the row's values. Volume is
                                                    // replaced with the row's volume rather than summed.
                                                    KData qd_last = XDataList.Last();
                                                    if (tempData.High > qd_last.High)
                                                    {
                                                        qd_last.High = tempData.High;
                                                        if (tempData.High > TC_PriceMax_All)
                                                            TC_PriceMax_All = qd_last.High;
                                                    }
                                                    if (tempData.Low < qd_last.Low)
                                                    {
                                                        qd_last.Low = tempData.Low;
                                                        if (tempData.Low < TC_PriceMin_All)
                                                            TC_PriceMin_All = qd_last.Low;
                                                    }

                                                    qd_last.Close = tempData.Close;
                                                    qd_last.Volume = tempData.Volume;
                                                    qd_last.todayVolume = tempData.todayVolume;
                                                    if (qd_last.Volume > TC_VolumeMax_All)
                                                        TC_VolumeMax_All = qd_last.Volume;

                                                    qd_last.UnchVolume = tempData.UnchVolume;
                                                    qd_last.VIX = tempData.VIX;
                                                    qd_last.ImpVol = tempData.ImpVol;
                                                    qd_last.Delta = tempData.Delta;
                                                    qd_last.Gamma = tempData.Gamma;
                                                    qd_last.Vega = tempData.Vega;
                                                    qd_last.Theta = tempData.Theta;
                                                    qd_last.Rho = tempData.Rho;
                                                    qd_last.CallOI = tempData.CallOI;
                                                    qd_last.CallVol = tempData.CallVol;
                                                    qd_last.PutOI = tempData.PutOI;
                                                    qd_last.PutVol = tempData.PutVol;

                                                    XDataList[XDataList.Count - 1] = qd_last;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For m_type 5 and 6, rows are only appended to OriDataList: when the
                            // Date changes, or on the same Date with a later utcTime. XDataList is
                            // not touched here.
                            foreach (KData tempData in todayDataList)
                            {
                                if (OriDataList.Count == 0 || tempData.Date != OriDataList.Last().Date)
                                {
                                    OriDataList.Add(tempData);
                                }
                                else
                                {
                                    if (tempData.utcTime > OriDataList.Last().utcTime)
                                    {
                                        OriDataList.Add(tempData);
                                    }
                                }
                            }
                        }
                        todayDataList.Clear();
                    }

                    // The second series uses the same buckets, but opens a new bar whenever the
                    // Date differs from the last stored one, earlier or later, and builds that bar
                    // from fresh fields.
                    if (todayDataList2.Count > 0)
                    {
                        KData data2 = todayDataList2.Last();
                        long nowH2 = 0;
                        long nowL2 = 0;

                        long mKo2 = 0;    //開
                        long mKc2 = 0;    //收
                        int mKd2 = 0;     //日
                        long mKv2 = 0;    //量

                        string nowS = "";

                        foreach (KData tempData in todayDataList2)
                        {
                            int findex = tempData.Time.IndexOf(":");
                            if (findex != -1)
                            {
                                int iH = 0;
                                int iM = 0;
                                int.TryParse(tempData.Time.Substring(0, findex), out iH);
                                int.TryParse(tempData.Time.Substring(findex + 1, 2), out iM);
                                int iSum = iH * 60 + iM;
                                int MorQ = iSum / m_minute_interval;
                                if (iSum % m_minute_interval == 0)
                                    MorQ--;

                                if (OriDataList2.Count == 0 || tempData.Date != OriDataList2.Last().Date)
                                {
                                    OriDataList2.Add(tempData);
                                    nowH2 = tempData.High;
                                    nowL2 = tempData.Low;
                                    mKv2 = tempData.Volume;
                                    int iTime = (MorQ + 1) * m_minute_interval;
                                    nowS = string.Format("{0:00}:{1:00}", (iTime / 60), (iTime % 60));
                                    m_minute = MorQ;
                                    mKo2 = tempData.Open;
                                    mKc2 = tempData.Close;
                                    mKd2 = tempData.Date;

                                    KData tempK = new KData();
                                    tempK.Open = mKo2;
                                    tempK.High = nowH2;
                                    tempK.Low = nowL2;
                                    tempK.Close = mKc2;
                                    tempK.Date = mKd2;
                                    tempK.Volume = mKv2;
                                    tempK.Time = nowS;
                                    tempK.utcTime = m_minute;
                                    XDataList2.Add(tempK);
                                    if (nowH2 > TC_PriceMax_All)
                                        TC_PriceMax_All = nowH2;
                                    if (nowL2 < TC_PriceMin_All)
                                        TC_PriceMin_All = nowL2;
                                    if (mKv2 > TC_VolumeMax_All)
                                        TC_VolumeMax_All = mKv2;
                                    if (mKv2 < TC_VolumeMin_All)
                                        TC_VolumeMin_All = mKv2;
                                }
                                else
                                {
                                    // A row with the same Date counts only when its utcTime, with
                                    // the last two digits dropped, is newer. Then a new bucket
                                    // adds a bar, and the current bucket updates the last bar as
                                    // in the first series.
                                    if (tempData.utcTime / 100 > OriDataList2.Last().utcTime / 100)
                                    {
                                        OriDataList2.Add(tempData);
                                        if (XDataList2.Count == 0 || XDataList2.Last().utcTime != MorQ)
                                        {
                                            m_minute = MorQ;
                                            if (tempData.Volume < TC_VolumeMin_All)
                                                TC_VolumeMin_All = tempData.Volume;

                                            KData outdata = tempData;
                                            outdata.utcTime = m_minute;
                                            XDataList2.Add(outdata);
                                        }
                                        else if (XDataList2.Count > 0)
                                        {
                                            KData qd_last = XDataList2.Last();
                                            if (tempData.High > qd_last.High)
                                            {
                                                qd_last.High = tempData.High;
                                                if (tempData.High > TC_PriceMax_All)
                                                    TC_PriceMax_All = qd_last.High;
                                            }
                                            if (tempData.Low < qd_last.Low)
                                            {
                                                qd_last.Low = tempData.Low;
                                                if (tempData.Low < TC_PriceMin_All)
                                                    TC_PriceMin_All = qd_last.Low;
                                            }

                                            qd_last.Close = tempData.Close;
                                            qd_last.Volume = tempData.Volume;
                                            qd_last.todayVolume = tempData.todayVolume;
                                            if (qd_last.Volume > TC_VolumeMax_All)
                                                TC_VolumeMax_All = qd_last.Volume;

                                            qd_last.UnchVolume = tempData.UnchVolume;
                                            qd_last.VIX = tempData.VIX;
                                            qd_last.ImpVol = tempData.ImpVol;
                                            qd_last.Delta = tempData.Delta;
                                            qd_last.Gamma = tempData.Gamma;
                                            qd_last.Vega = tempData.Vega;
                                            qd_last.Theta = tempData.Theta;
                                            qd_last.Rho = tempData.Rho;
                                            qd_last.CallOI = tempData.CallOI;
                                            qd_last.CallVol = tempData.CallVol;
                                            qd_last.PutOI = tempData.PutOI;
                                            qd_last.PutVol = tempData.PutVol;

                                            XDataList2[XDataList2.Count - 1] = qd_last;
                                        }

                                    }
                                }
                            }
                        }
                        todayDataList2.Clear();
                    }
                }
                catch (Exception err)
                {
                    Func.SystemLogger(LogStatus.Error, this, err.StackTrace);
                }
            }
        }
        /// <summary>
        /// Loads all rows that Techanical holds into oriList in chunks and trims them for the trend
        /// view. It then passes oriList and xList to setMinsData, seeds todayData_db and recomputes
        /// the extremes from xList. It returns early only when there are no new rows and no stored
        /// rows.
        /// </summary>
        private void setMKData(TechanicalAnalysis Techanical, TechanicalAnalysisItem item, List<KData> oriList, List<KData> xList, List<KData> nowList)
        {
            Func.SystemLogger(LogStatus.INFO, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK-count:" + Techanical.ItemCount);
            m_stopQuoteData.Stop();
            int oldCount = oriList.Count();

            if (Techanical.ItemCount == 0 && oldCount == 0)
                return;
            if (Techanical.ItemCount > 0)
            {
                List<KData> EvenOriList = new List<KData>();

                System.DateTime NowDT = System.DateTime.UtcNow;
                int icanceled = 0;
                int iDate = NowDT.Year * 10000 + NowDT.Month * 100 + NowDT.Day;
                m_minute = 0;

                if (oldCount > 0)
                {
                    // m_minute starts at the last stored row's Time as minutes since midnight, so
                    // "09:35" gives 9*60+35 = 575.
                    m_minute = int.Parse(oriList.Last().Time.Substring(0, 2)) * 60 + int.Parse(oriList.Last().Time.Substring(3));
                }

                // Volume divisor: 100 when the symbol contains "TC.S.SSE", otherwise 1.
                long tm = 1;
                if (Techanical.Symbol.IndexOf("TC.S.SSE") != -1)
                {
                    tm = 100;
                }
                //WK EOD -start
                int ib = 0;

                int speed = 1000;
                int j = 0;
                string[] str = new string[] { "\r\n" };

                try
                {
                    long v2 = 0;
                    // Each pass asks GetItemData for the range j to ib, then moves j on by speed,
                    // and the loop adds one more. With 2500 items, the ranges are 0-1000,
                    // 1001-2000 and 2002-2499.
                    for (j = 0; j < Techanical.ItemCount; j++)
                    {
                        ib += speed;
                        if (ib >= Techanical.ItemCount)
                            ib = Techanical.ItemCount - 1;
                        string realtimeKTop = Techanical.GetItemData(j, ib);

                        j += speed;
                        if (!string.IsNullOrEmpty(realtimeKTop))
                        {
                            // Rows are separated by CR LF and fields by '|'. A line is parsed only
                            // when '|' appears after its first character.
                            string[] strArr = realtimeKTop.Split(str, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < strArr.Length; i++)
                            {
                                if (strArr[i].IndexOf("|") > 0)
                                {
                                    string[] strA = strArr[i].Split('|');
                                    KData tempData = new KData();

                                    // Fields by position: 0 is the UTC date, 1 the UTC time, 2 the
                                    // volume and 3 to 6 open, high, low and close, followed by the
                                    // option fields up to index 28. Date and Time hold the local
                                    // date and HH:mm of the UTC pair. A bad number throws and ends
                                    // the whole load, but rows added before it are kept.
                                    int.TryParse(strA[0], out tempData.utcDate);
                                    DateTime tempDT;

                                    tempData.utcTime = int.Parse(strA[1]);
                                    tempDT = UtcToLocal(tempData.utcDate, tempData.utcTime);
                                    int date = tempDT.Year * 10000 + tempDT.Month * 100 + tempDT.Day;

                                    tempData.Open = long.Parse(strA[3]);
                                    tempData.High = long.Parse(strA[4]);
                                    tempData.Low = long.Parse(strA[5]);
                                    tempData.Close = long.Parse(strA[6]);
                                    tempData.Date = date;
                                    tempData.Volume = long.Parse(strA[2]) / tm;
                                    // todayVolume is a running total while rows share the UTC date
                                    // of the last stored row, and restarts from the row's own
                                    // volume otherwise. For example, rows of 5 and 7 on that date
                                    // give 5 and 12.
                                    if (oriList.Count > 0 && tempData.utcDate == oriList.Last().utcDate)
                                        v2 += tempData.Volume;
                                    else
                                        v2 = tempData.Volume;
                                    tempData.todayVolume = v2;
                                    tempData.Time = string.Format("{0:HH:mm}", tempDT);
                                    tempData.UnchVolume = int.Parse(strA[7]);
                                    tempData.ImpVol = long.Parse(strA[8]);
                                    tempData.VIX = long.Parse(strA[17]);
                                    tempData.BIV = long.Parse(strA[9]);
                                    tempData.SIV = long.Parse(strA[10]);
                                    tempData.Delta = long.Parse(strA[11]);
                                    tempData.Gamma = long.Parse(strA[12]);
                                    tempData.Vega = long.Parse(strA[13]);
                                    tempData.Theta = long.Parse(strA[14]);
                                    tempData.Rho = long.Parse(strA[15]);
                                    tempData.CallOI = long.Parse(strA[18]);
                                    tempData.CallVol = long.Parse(strA[19]);
                                    tempData.PutOI = long.Parse(strA[20]);
                                    tempData.PutVol = long.Parse(strA[21]);

                                    tempData.VIX1 = long.Parse(strA[27]);
                                    tempData.VIX2 = long.Parse(strA[28]);

                                    oriList.Add(tempData);
                                }
                            }
                            // After each chunk, the last row is dropped when it has no volume
                            // while the running total is positive.
                            if (v2 > 0 && oriList.Count > 0 && oriList.Last().Volume < 1)
                            {
                                oriList.RemoveAt(oriList.Count - 1);
                            }

                        }
                    }
                }
                catch (Exception err)
                {
                    Func.SystemLogger(LogStatus.INFO, this, err.StackTrace);
                }

                Func.SystemLogger(LogStatus.INFO, this, "setMKdata: GetData Finish");

                // Trend containers that are not of normal type keep only today's rows and the
                // latest earlier UTC date. Scanning from the end, icanceled takes the first date
                // before today, and speed takes the index of the last row before that date; rows 0
                // to speed are then removed. A match at index 0 leaves speed at 0, so nothing is
                // removed.
                if (TC_ContainerType == Components.ContainerType.trend && !TC_isNormalType)
                {
                    speed = 0;
                    for (int i = oriList.Count - 1; i >= 0; i--)
                    {
                        if (oriList[i].utcDate < iDate && icanceled == 0)
                        {
                            icanceled = oriList[i].utcDate;
                        }
                        else if (icanceled > 0 && oriList[i].utcDate < icanceled)
                        {
                            speed = i;
                            break;
                        }
                    }

                    if (speed > 0)
                    {
                        oriList.RemoveRange(0, speed + 1);
                    }
                }
            }
            //WK EOD -end

            setMinsData(oriList, xList);

            // Seeds the day's summary row from the last loaded row, only when its OPEN is "0",
            // rows exist and no second symbol is set. VOLUME adds the row's todayVolume and
            // Volume, and UPDOWN is Close minus Open.
            if (todayData_db.Rows[0]["OPEN"].ToString() == "0" && oriList.Count > 0 && string.IsNullOrWhiteSpace(SymbolName2))
            {
                todayData_db.Rows[0]["OPEN"] = oriList.Last().Open;
                todayData_db.Rows[0]["HIGH"] = oriList.Last().High;
                todayData_db.Rows[0]["LOW"] = oriList.Last().Low;
                todayData_db.Rows[0]["CLOSE"] = oriList.Last().Close;
                todayData_db.Rows[0]["VOLUME"] = oriList.Last().todayVolume + oriList.Last().Volume;
                todayData_db.Rows[0]["QTY"] = oriList.Last().Volume;

                DateTime localDT = UtcToLocal(oriList.Last().utcDate, oriList.Last().utcTime);

                todayData_db.Rows[0]["DATE"] = localDT.ToString("yyyy/MM/dd");
                todayData_db.Rows[0]["TIME"] = oriList.Last().Time + ":00";
                todayData_db.Rows[0]["UPDOWN"] = oriList.Last().Close - oriList.Last().Open;
            }

            // The extremes are rebuilt from scratch over xList, replacing whatever SetShowTickData
            // or resetNowData set before.
            TC_PriceMax_All = xList.First().High;
            TC_PriceMin_All = xList.First().Low;
            TC_VolumeMax_All = xList.First().Volume;
            TC_VolumeMin_All = xList.First().Volume;
            for (int i = 1; i < xList.Count; i++)
            {
                if (xList[i].High > TC_PriceMax_All)
                    TC_PriceMax_All = xList[i].High;
                if (xList[i].Low < TC_PriceMin_All)
                    TC_PriceMin_All = xList[i].Low;
                if (xList[i].Volume > TC_VolumeMax_All)
                    TC_VolumeMax_All = xList[i].Volume;
                if (xList[i].Volume < TC_VolumeMin_All)
                    TC_VolumeMin_All = xList[i].Volume;
            }

            Func.SystemLogger(LogStatus.INFO, this, "QuoteAPI_OnQuoteData DATA_TYPE_1MK-End");
        }
    }
}
