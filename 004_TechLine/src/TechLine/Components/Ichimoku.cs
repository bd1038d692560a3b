/*
 * Draws an Ichimoku-style overlay on the component's canvas. It has five lines and a translucent
 * filled band: a close line shifted back by the KS period, midpoint lines of the highest high and
 * lowest low over the TS and KS periods, and two lines shifted forward by KS with the band between
 * them. TC_SetComponent parses the colors and the three periods. TC_SetTechData(true) then
 * rebuilds the series lists and window max/min tables from bar data, and DrawData (through
 * TC_DrawTech) turns them into path segments for each visible bar slot. TC_SetRealTimeData appends
 * or patches the last entries of those lists and tables, and TC_RedrawLastBar rewrites only the
 * final segments, so both rely on an earlier full refresh and draw. TC_ShowInfo reads the lists
 * with the same index shifts as DrawData to fill five info items.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;
using TechLine.Components.Base;
using Path = System.Windows.Shapes.Path;

#endregion

namespace TechLine.Components
{
    public class Ichimoku : BaseControl
    {
        #region 全域變數
        /// <summary>
        /// Info items 1 to 5 show, in order, the close line, TS line, KS line, first forward line
        /// and SSB line values; TC_SetComponent binds each one's color to its path.
        /// </summary>
        private InfoItem infoItem1 = new InfoItem();
        private InfoItem infoItem2 = new InfoItem();
        private InfoItem infoItem3 = new InfoItem();
        private InfoItem infoItem4 = new InfoItem();
        private InfoItem infoItem5 = new InfoItem();

        /// <summary>
        /// Default brushes used until TC_SetComponent parses a parameter string; colorKumo fills
        /// the band and the others stroke the five lines.
        /// </summary>
        private SolidColorBrush colorK = Brushes.Green;
        private SolidColorBrush colorNH = Brushes.Blue;
        private SolidColorBrush colorAL = Brushes.Orange;
        private SolidColorBrush colorNL = Brushes.Red;
        private SolidColorBrush colorS2 = Brushes.LawnGreen;
        private SolidColorBrush colorKumo = Brushes.White;

        /// <summary>
        /// list_k[i] holds the close of bar i + KS. list_ts, list_ks and list_ssb hold, at index m,
        /// the midpoint of the highest High and lowest Low over bars m .. m+period-1.
        /// </summary>
        private readonly List<double> list_k = new List<double>();
        private readonly List<double> list_ts = new List<double>();
        private readonly List<double> list_ks = new List<double>();
        private readonly List<double> list_ssb = new List<double>();

        /// <summary>
        /// Window extremes from setDataList, keyed by period length, so equal periods share one
        /// entry; index m lines up with index m of the matching midpoint list.
        /// </summary>
        private readonly Dictionary<int, List<double>> map_MaxList = new Dictionary<int, List<double>>();
        private readonly Dictionary<int, List<double>> map_MinList = new Dictionary<int, List<double>>();

        /// <summary>
        /// Each line is one Path whose geometry holds a single PathFigure; DrawData and
        /// TC_RedrawLastBar edit that figure's Segments in place, reaching it either directly or as
        /// collection element 0.
        /// </summary>
        private readonly Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private readonly PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private readonly PathGeometry kPathGeometry = new PathGeometry();

        private readonly Path drawPathNH = new Path();
        private PathFigure nhPathFigure = new PathFigure();
        private readonly PathFigureCollection nhPathFigureCollection = new PathFigureCollection();
        private readonly PathGeometry nhPathGeometry = new PathGeometry();

        private readonly Path drawPathAL = new Path();
        private PathFigure alPathFigure = new PathFigure();
        private readonly PathFigureCollection alPathFigureCollection = new PathFigureCollection();
        private readonly PathGeometry alPathGeometry = new PathGeometry();

        private readonly Path drawPathNL = new Path();
        private PathFigure nlPathFigure = new PathFigure();
        private readonly PathFigureCollection nlPathFigureCollection = new PathFigureCollection();
        private readonly PathGeometry nlPathGeometry = new PathGeometry();

        private readonly Path drawPathS2 = new Path();
        private PathFigure s2PathFigure = new PathFigure();
        private readonly PathFigureCollection s2PathFigureCollection = new PathFigureCollection();
        private readonly PathGeometry s2PathGeometry = new PathGeometry();

        /// <summary>
        /// Band path: one closed figure filled with colorKumo, built in DrawData from the two
        /// forward lines.
        /// </summary>
        private readonly Path drawPathIchimoku = new Path();
        private PathFigure IchimokuPathFigure = new PathFigure();
        private readonly PathGeometry IchimokuPathGeometry = new PathGeometry();

        /// <summary>轉換線週期</summary>
        public readonly BaseProperty<int> i_TS = new BaseProperty<int>(0);

        /// <summary>基準線週期</summary>
        public readonly BaseProperty<int> i_KS = new BaseProperty<int>(0);

        /// <summary>先行帶B週期</summary>
        public readonly BaseProperty<int> i_SSB = new BaseProperty<int>(0);
        #endregion

        #region 建構式
        /// <summary>
        /// Wires each figure into its geometry and path once, so later code only swaps segments.
        /// Paths ignore hit testing so mouse input reaches the chart beneath them. The band is
        /// added last, so with equal z-index it paints over the lines at 0.4 opacity, and closing
        /// its figure lets the fill run between the two forward lines.
        /// </summary>
        public Ichimoku()
        {
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            drawPathK.IsHitTestVisible = false;

            drawPathNH.StrokeThickness = 1;
            nhPathFigureCollection.Add(nhPathFigure);
            nhPathGeometry.Figures = nhPathFigureCollection;
            drawPathNH.Data = nhPathGeometry;
            drawPathNH.IsHitTestVisible = false;

            drawPathAL.StrokeThickness = 1;
            alPathFigureCollection.Add(alPathFigure);
            alPathGeometry.Figures = alPathFigureCollection;
            drawPathAL.Data = alPathGeometry;
            drawPathAL.IsHitTestVisible = false;

            drawPathNL.StrokeThickness = 1.5;
            nlPathFigureCollection.Add(nlPathFigure);
            nlPathGeometry.Figures = nlPathFigureCollection;
            drawPathNL.Data = nlPathGeometry;
            drawPathNL.IsHitTestVisible = false;

            drawPathS2.StrokeThickness = 1.5;
            s2PathFigureCollection.Add(s2PathFigure);
            s2PathGeometry.Figures = s2PathFigureCollection;
            drawPathS2.Data = s2PathGeometry;
            drawPathS2.IsHitTestVisible = false;

            drawPathIchimoku.Opacity = 0.4;
            IchimokuPathFigure.IsClosed = true;
            IchimokuPathGeometry.Figures.Add(IchimokuPathFigure);
            drawPathIchimoku.Data = IchimokuPathGeometry;
            drawPathIchimoku.IsHitTestVisible = false;

            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathNH);
            Tech_Canvas.Children.Add(drawPathAL);
            Tech_Canvas.Children.Add(drawPathNL);
            Tech_Canvas.Children.Add(drawPathS2);
            Tech_Canvas.Children.Add(drawPathIchimoku);

            // Only the first item gets a title; items 1 to 4 get a right margin that spaces them
            // from the next value.
            infoItem1.text_title.Text = Func.GetResource("TechLine.Ichimoku.k01", "Ichimoku").ToString();
            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem3.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem4.text_value.Margin = new Thickness(0, 0, 3, 0);
        }
        #endregion

        #region 實作抽象方法
        /// <summary>給 Form Setting 讀資訊使用</summary>
        public override string TC_GetInfo(int idx)
        {
            // Joins the title and the five current values with spaces; idx is not used.
            return infoItem1.text_title.Text + " : " + infoItem1.C0 + " " + infoItem2.C0 + " " + infoItem3.C0 +
                   " " + infoItem4.C0 + " " + infoItem5.C0;
        }

        /// <summary>從Parent取得技術線的設定值</summary>
        public override void TC_SetComponent(string param)
        {
            // An empty string skips parsing, so only the current brushes are reapplied below.
            if (param != "")
            {
                var split_param = param.Split(',');
                // Expected format is six color strings (close, TS, KS, first forward line, SSB
                // line, band) followed by the integer periods TS, KS and SSB, the same order
                // TC_GetParameter writes. With fewer than nine fields nothing is parsed.
                if (split_param.Count() >= 9)
                    try
                    {
                        // Fields are assigned one at a time, so if a later color or period fails
                        // to parse, the earlier ones stay changed and the rest keep their old
                        // values.
                        colorK =
                            new SolidColorBrush(
                                (Color) ColorConverter.ConvertFromString(split_param[0]));
                        colorNH =
                            new SolidColorBrush(
                                (Color) ColorConverter.ConvertFromString(split_param[1]));
                        colorAL =
                            new SolidColorBrush(
                                (Color) ColorConverter.ConvertFromString(split_param[2]));
                        colorNL =
                            new SolidColorBrush(
                                (Color) ColorConverter.ConvertFromString(split_param[3]));
                        colorS2 =
                            new SolidColorBrush(
                                (Color) ColorConverter.ConvertFromString(split_param[4]));
                        colorKumo =
                            new SolidColorBrush(
                                (Color) ColorConverter.ConvertFromString(split_param[5]));
                        // Frozen brushes cannot be modified afterwards, so each path keeps exactly
                        // the parsed color.
                        colorK.Freeze();
                        colorNH.Freeze();
                        colorAL.Freeze();
                        colorNL.Freeze();
                        colorS2.Freeze();
                        colorKumo.Freeze();
                        i_TS.Value = int.Parse(split_param[6]);
                        i_KS.Value = int.Parse(split_param[7]);
                        i_SSB.Value = int.Parse(split_param[8]);
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is only logged with its stack trace, and the brushes
                        // below are still applied.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
                    }
            }
            // Applied whether or not parsing ran, so a first call with an empty string still
            // colors the paths with the defaults.
            drawPathK.Stroke = colorK;
            drawPathNH.Stroke = colorNH;
            drawPathAL.Stroke = colorAL;
            drawPathNL.Stroke = colorNL;
            drawPathS2.Stroke = colorS2;
            drawPathIchimoku.Fill = colorKumo;

            // Pairs items 1 to 5 with the close, TS, KS, first forward and SSB paths.
            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathNH);
            infoItem3.SetPathColorBinding(drawPathAL);
            infoItem4.SetPathColorBinding(drawPathNL);
            infoItem5.SetPathColorBinding(drawPathS2);
        }

        /// <summary>將component的設定值轉成string</summary>
        public override string TC_GetParameter()
        {
            // A SolidColorBrush's ToString gives its color string, which ColorConverter reads
            // back, so this output round-trips through TC_SetComponent in the same nine-field
            // order.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", drawPathK.Stroke, drawPathNH.Stroke,
                drawPathAL.Stroke, drawPathNL.Stroke, drawPathS2.Stroke, drawPathIchimoku.Fill,
                i_TS.Value, i_KS.Value, i_SSB.Value);
        }

        /// <summary>實作技術線的畫線功能</summary>
        public override void TC_DrawTech()
        {
            DrawData();
        }

        /// <summary>實作將畫面所見的內容清除</summary>
        public override void TC_ClearView()
        {
            // Empties every figure but keeps the lists, so DrawData can redraw later without a
            // data refresh.
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            s2PathFigure.Segments.Clear();
            IchimokuPathFigure.Segments.Clear();
        }

        /// <summary>實作判斷最大最小值的方式並存取數值</summary>
        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars the lists keep their old contents.
            if (TotalBarCount == 0) return;
            // A refresh rebuilds everything from bar data; otherwise only the data limits below
            // are recomputed from the existing lists.
            if (refreshData)
            {
                list_k.Clear();
                list_ts.Clear();
                list_ks.Clear();
                list_ssb.Clear();
                map_MaxList.Clear();
                map_MinList.Clear();

                // Example: 10 bars and KS 3 give 7 entries, list_k[0] being the close of bar 3;
                // the last KS bars get no entry.
                for (var i = 0; i < TotalBarCount - i_KS.Value; i++)
                {
                    var pK_t = GetBarData(i + i_KS.Value);
                    list_k.Add(pK_t.Close);
                }

                // Must run before the loops below, which index map_MaxList and map_MinList by
                // these periods.
                setDataList(i_TS.Value);
                setDataList(i_KS.Value);
                setDataList(i_SSB.Value);

                Double ar = 0;

                // With at least period bars, each list has TotalBarCount - period + 1 entries. For
                // example, 10 bars and TS 3 give 8 midpoints, the first covering bars 0..2; fewer
                // bars than the period give an empty list.
                for (var i = 0; i < map_MaxList[i_TS.Value].Count; i++)
                {
                    ar = (map_MaxList[i_TS.Value][i] + map_MinList[i_TS.Value][i])/2;
                    list_ts.Add(ar);
                }
                for (var i = 0; i < map_MaxList[i_KS.Value].Count; i++)
                {
                    ar = (map_MaxList[i_KS.Value][i] + map_MinList[i_KS.Value][i])/2;
                    list_ks.Add(ar);
                }
                for (var i = 0; i < map_MaxList[i_SSB.Value].Count; i++)
                {
                    ar = (map_MaxList[i_SSB.Value][i] + map_MinList[i_SSB.Value][i])/2;
                    list_ssb.Add(ar);
                }
            }
            // Each midpoint series is passed with the index shift DrawData applies to it: TS, KS,
            // and SSB + KS for the SSB line. The close list is passed with false and no shift.
            setDataLimit(list_k, CHART_TYPE.PRICE, false);
            setDataLimit(list_ts, CHART_TYPE.PRICE, true, i_TS.Value);
            setDataLimit(list_ks, CHART_TYPE.PRICE, true, i_KS.Value);
            setDataLimit(list_ssb, CHART_TYPE.PRICE, true, i_SSB.Value + i_KS.Value);
        }

        /// <summary>
        /// Rebuilds every figure from scratch. The main loop walks bar slots from ViewBarIndex and
        /// reads each series at the current bar index minus that series' shift, so a line starts
        /// only once enough bars lie behind it.
        /// </summary>
        private void DrawData()
        {
            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            s2PathFigure.Segments.Clear();
            IchimokuPathFigure.Segments.Clear();

            // An empty close list means TC_SetTechData has not filled the lists, so the figures
            // stay empty.
            if (list_k.Count < 1) return;

            var viewbarCount = ViewBarCount;
            if (viewbarCount == 0)
                return;

            var height = UnitHeight;
            // Half a bar width centres each point on its bar; pos_point_y holds this horizontal
            // coordinate.
            var j = BarWidth/2;
            var pos_t = ViewBarIndex;
            double pos_point_y = -1, ar_last = -1, ks_last = -1, ssb_last = -1;

            // ik_extra is the backward shift of the KS part of the first forward line, and
            // iH_extra is the total backward shift of the SSB line.
            int ik_extra = i_KS.Value*2, iH_extra = i_KS.Value + i_SSB.Value;
            double nH_last = -1, nL_last = -1;

            for (var i = 0; i < viewbarCount; i++)
            {
                if (pos_t < 0)
                    break;
                // Example with TS 9, KS 26, SSB 52 and pos_t 100. The close line uses list_k[100]
                // (close of bar 126), TS uses list_ts[91] (bars 91..99) and KS uses list_ks[74]
                // (bars 74..99). The first forward line averages list_ks[48] and list_ts[65], and
                // the SSB line uses list_ssb[22] (bars 22..73).
                pos_point_y = i*BarWidth + j;

                if (pos_t < list_k.Count)
                {
                    ar_last = GetTechLineY(list_k[pos_t], height);
                    // The first point of each figure becomes its StartPoint and is also added as a
                    // segment, so the figure begins exactly at that bar.
                    if (kPathFigure.Segments.Count == 0)
                        kPathFigure.StartPoint = new Point(pos_point_y, ar_last);
                    kPathFigure.Segments.Add(new LineSegment(new Point(pos_point_y, ar_last), true));
                }

                // The first check keeps the index non-negative and the second stops at the end of
                // the list near the newest bars.
                if (pos_t >= i_TS.Value && list_ts.Count > pos_t - i_TS.Value)
                {
                    nH_last = GetTechLineY(list_ts[pos_t - i_TS.Value], height);
                    if (nhPathFigure.Segments.Count == 0)
                        nhPathFigure.StartPoint = new Point(pos_point_y, nH_last);
                    nhPathFigure.Segments.Add(new LineSegment(new Point(pos_point_y, nH_last), true));
                }

                if (pos_t >= i_KS.Value && list_ks.Count > pos_t - i_KS.Value)
                {
                    ks_last = GetTechLineY(list_ks[pos_t - i_KS.Value], height);
                    if (alPathFigure.Segments.Count == 0)
                        alPathFigure.StartPoint = new Point(pos_point_y, ks_last);
                    alPathFigure.Segments.Add(new LineSegment(new Point(pos_point_y, ks_last), true));
                    // The first forward line is drawn only inside the KS block, so a KS value must
                    // exist at this bar, and both of its own shifted indexes must be non-negative.
                    if (pos_t >= ik_extra && pos_t >= i_TS.Value + i_KS.Value)
                    {
                        nL_last = GetTechLineY(
                            (list_ks[pos_t - ik_extra] + list_ts[pos_t - i_TS.Value - i_KS.Value])/2, height);
                        if (nlPathFigure.Segments.Count == 0)
                            nlPathFigure.StartPoint = new Point(pos_point_y, nL_last);
                        nlPathFigure.Segments.Add(new LineSegment(new Point(pos_point_y, nL_last), true));
                    }
                }

                if (pos_t >= iH_extra && list_ssb.Count > pos_t - iH_extra)
                {
                    ssb_last = GetTechLineY(list_ssb[pos_t - iH_extra], height);
                    if (s2PathFigure.Segments.Count == 0)
                        s2PathFigure.StartPoint = new Point(pos_point_y, ssb_last);
                    s2PathFigure.Segments.Add(new LineSegment(new Point(pos_point_y, ssb_last), true));
                }

                // pos_t advances with the screen slot, so slot i shows bar ViewBarIndex + i.
                pos_t++;
            }
            // 畫延伸線
            if (TC_mainCtrl.TC_ViewsCount > viewbarCount)
            {
                // When the view has more slots than the loop above filled, the two forward lines
                // continue into the remaining slots, because their values there come from bars
                // further back. The other lines stop at the last bar.
                int tempIndex = TC_mainCtrl.TC_ViewsCount;
                for (int i = viewbarCount; i < tempIndex; i++)
                {
                    if (pos_t < 0)
                        break;

                    pos_point_y = i*BarWidth + j;

                    // Unlike the main loop, this check tests both list lengths directly because
                    // there is no KS-line block around it.
                    if (pos_t >= ik_extra && pos_t >= i_TS.Value + i_KS.Value && list_ks.Count > pos_t - ik_extra &&
                        list_ts.Count > pos_t - i_TS.Value - i_KS.Value)
                    {
                        nL_last = GetTechLineY(
                            (list_ks[pos_t - ik_extra] + list_ts[pos_t - i_TS.Value - i_KS.Value])/2, height);
                        if (nlPathFigure.Segments.Count == 0)
                            nlPathFigure.StartPoint = new Point(pos_point_y, nL_last);
                        nlPathFigure.Segments.Add(new LineSegment(new Point(pos_point_y, nL_last), true));
                    }

                    if (pos_t >= iH_extra && list_ssb.Count > pos_t - iH_extra)
                    {
                        ssb_last = GetTechLineY(list_ssb[pos_t - iH_extra], height);
                        if (s2PathFigure.Segments.Count == 0)
                            s2PathFigure.StartPoint = new Point(pos_point_y, ssb_last);
                        s2PathFigure.Segments.Add(new LineSegment(new Point(pos_point_y, ssb_last), true));
                    }
                    pos_t++;
                }
            }

            // The band is the first forward line in order, followed by the SSB line's segments in
            // reverse, closed back to the start. Its fill therefore covers the area between the
            // two lines.
            IchimokuPathFigure.StartPoint = nlPathFigure.StartPoint;
            IchimokuPathFigure.Segments = nlPathFigure.Segments.Clone();
            for (var i = s2PathFigure.Segments.Count - 1; i >= 0; i--)
            {
                IchimokuPathFigure.Segments.Add(s2PathFigure.Segments[i]);
            }
        }

        // 計算最大值最小值
        private void setDataList(int iperiod, int istar = 0)
        {
            // Slides a window of iperiod bars over all bars and stores one highest High and lowest
            // Low per window ending at bar i >= iperiod-1; istar is not read.
            var tempMaxList = new List<double>();
            var tempMinList = new List<double>();
            double tempMax = 0;
            double tempMin = 0;
            for (var i = 0; i < TotalBarCount; i++)
            {
                if (i >= iperiod - 1)
                {
                    var dataBar = GetBarData(i); //要分析的項目棒
                    // If the bar that just left the window (i - iperiod) was below the stored max,
                    // only the new bar can raise it. If it equalled or exceeded the max, the
                    // extreme may have left, so the whole window is rescanned. Example with period
                    // 3 and highs 5,9,4,6: at i=3 the leaving high 5 is below 9, so only 6 is
                    // compared and the max stays 9. The Low side mirrors this.
                    if (i > iperiod - 1)
                    {
                        var preDataBar = GetBarData(i - iperiod); //更新高低點的棒
                        if (tempMax > preDataBar.High)
                        {
                            if (tempMax < dataBar.High)
                                tempMax = dataBar.High;
                        }
                        else
                            tempMax = getLimitValue(iperiod, i, 0);
                        tempMaxList.Add(tempMax);

                        if (tempMin < preDataBar.Low)
                        {
                            if (tempMin > dataBar.Low)
                                tempMin = dataBar.Low;
                        }
                        else
                            tempMin = getLimitValue(iperiod, i, 1);
                        tempMinList.Add(tempMin);
                    }
                    else if (i == iperiod - 1)
                    {
                        // The first full window has no earlier extreme, so it is scanned directly.
                        tempMax = getLimitValue(iperiod, i, 0);
                        tempMaxList.Add(tempMax);

                        tempMin = getLimitValue(iperiod, i, 1);
                        tempMinList.Add(tempMin);
                    }
                }
            }
            // Replaces any earlier lists stored for the same period length.
            map_MaxList[iperiod] = tempMaxList;
            map_MinList[iperiod] = tempMinList;
        }


        //取的期間內的最值高點
        //type = 0 最高價
        //type = 1 最低價
        private double getLimitValue(int period, int idx, int type)
        {
            // Scans back from idx over at most period bars, stopping at bar 0 for early indexes.
            // Type 0 returns the highest High and type 1 the lowest Low. A period of 0 or less
            // never enters the loop and returns 0.
            double lValue = 0;
            for (var j = idx; j >= 0 && j > idx - period; j--)
            {
                var bar = GetBarData(j);
                if (j == idx)
                {
                    if (type == 0)
                        lValue = bar.High;
                    else
                        lValue = bar.Low;
                }
                else
                {
                    if (type == 0 && lValue < bar.High)
                        lValue = bar.High;
                    else if (type == 1 && lValue > bar.Low)
                        lValue = bar.Low;
                }
            }
            return lValue;
        }

        /// <summary>
        /// Widens the view range using only the last value of each series. Per series, either max
        /// is raised or min is lowered, never both. The results are divided by the constant below
        /// before comparison, and TC_viewMin is checked only when TC_viewMax is left unchanged.
        /// </summary>
        private void setViewLimit()
        {
            if (list_k.Count > 0)
            {
                var max = list_k.Last();
                var min = list_k.Last();
                if (list_ts.Count > 0)
                {
                    if (list_ts.Last() > max)
                        max = list_ts.Last();
                    else if (list_ts.Last() < min)
                        min = list_ts.Last();
                }
                if (list_ks.Count > 0)
                {
                    if (list_ks.Last() > max)
                        max = list_ks.Last();
                    else if (list_ks.Last() < min)
                        min = list_ks.Last();
                }
                if (list_ssb.Count > 0)
                {
                    if (list_ssb.Last() > max)
                        max = list_ssb.Last();
                    else if (list_ssb.Last() < min)
                        min = list_ssb.Last();
                }
                if (TC_viewMax < max/10000000000)
                    TC_viewMax = max/10000000000;
                else if (TC_viewMin > min/10000000000)
                    TC_viewMin = min/10000000000;
            }
        }

        /// <summary>開始即時更新技術線資料</summary>
        /// <param name="isAdd">是否為新的一根K</param>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            // Requires TC_SetTechData(true) to have filled the maps for the current periods;
            // otherwise the Dictionary indexers throw KeyNotFoundException.
            if (TotalBarCount < 1) return;
            var dataBar = GetLastBarData(0);
            // A new bar appends one close, and for each period one window extreme pair and
            // midpoint, each window ending at the newest bar.
            if (isAdd)
            {
                list_k.Add(dataBar.Close);
                map_MaxList[i_TS.Value].Add(getLimitValue(i_TS.Value, TotalBarCount - 1, 0));
                map_MinList[i_TS.Value].Add(getLimitValue(i_TS.Value, TotalBarCount - 1, 1));
                list_ts.Add((map_MaxList[i_TS.Value].Last() + map_MinList[i_TS.Value].Last())/2);
                map_MaxList[i_KS.Value].Add(getLimitValue(i_KS.Value, TotalBarCount - 1, 0));
                map_MinList[i_KS.Value].Add(getLimitValue(i_KS.Value, TotalBarCount - 1, 1));
                list_ks.Add((map_MaxList[i_KS.Value].Last() + map_MinList[i_KS.Value].Last())/2);
                map_MaxList[i_SSB.Value].Add(getLimitValue(i_SSB.Value, TotalBarCount - 1, 0));
                map_MinList[i_SSB.Value].Add(getLimitValue(i_SSB.Value, TotalBarCount - 1, 1));
                list_ssb.Add((map_MaxList[i_SSB.Value].Last() + map_MinList[i_SSB.Value].Last())/2);
            }
            else
            {
                // An update to the last bar overwrites the last close. It widens a period's last
                // stored window only if the bar's High or Low now falls outside it, and only then
                // recomputes that midpoint.
                if (list_k.Count > 0)
                    list_k[list_k.Count - 1] = dataBar.Close;
                if (list_ts.Count > 0)
                {
                    if (dataBar.High > map_MaxList[i_TS.Value].Last() || dataBar.Low < map_MinList[i_TS.Value].Last())
                    {
                        // Map lists and midpoint lists are built together with equal lengths, so
                        // list_ts.Count - 1 is also the last map index.
                        map_MaxList[i_TS.Value][list_ts.Count - 1] = Math.Max(dataBar.High, map_MaxList[i_TS.Value][list_ts.Count - 1]);
                        map_MinList[i_TS.Value][list_ts.Count - 1] = Math.Min(dataBar.Low, map_MinList[i_TS.Value][list_ts.Count - 1]);
                        list_ts[list_ts.Count - 1] = (map_MaxList[i_TS.Value].Last() + map_MinList[i_TS.Value].Last())/
                                                     2;
                    }
                }
                if (list_ks.Count > 0)
                {
                    if (dataBar.High > map_MaxList[i_KS.Value].Last() || dataBar.Low < map_MinList[i_KS.Value].Last())
                    {
                        map_MaxList[i_KS.Value][list_ks.Count - 1] = Math.Max(dataBar.High, map_MaxList[i_KS.Value][list_ks.Count - 1]);
                        map_MinList[i_KS.Value][list_ks.Count - 1] = Math.Min(dataBar.Low, map_MinList[i_KS.Value][list_ks.Count - 1]);
                        list_ks[list_ks.Count - 1] = (map_MaxList[i_KS.Value].Last() + map_MinList[i_KS.Value].Last())/
                                                     2;
                    }
                }
                if (list_ssb.Count > 0)
                {
                    if (dataBar.High > map_MaxList[i_SSB.Value].Last() ||
                        dataBar.Low < map_MinList[i_SSB.Value].Last())
                    {
                        map_MaxList[i_SSB.Value][list_ssb.Count - 1] = Math.Max(dataBar.High, map_MaxList[i_SSB.Value][list_ssb.Count - 1]);
                        map_MinList[i_SSB.Value][list_ssb.Count - 1] = Math.Min(dataBar.Low, map_MinList[i_SSB.Value][list_ssb.Count - 1]);
                        list_ssb[list_ssb.Count - 1] =
                            (map_MaxList[i_SSB.Value].Last() + map_MinList[i_SSB.Value].Last())/2;
                    }
                }
            }
            // Runs after either path so the view range reflects the newest values.
            setViewLimit();
        }

        /// <summary>技術線最後一根改變時重新繪製線圖</summary>
        public override void TC_RedrawLastBar()
        {
            // Returns early on an inverted scale or when the SSB figure was never drawn, since the
            // segment indexes below need populated figures.
            if (TC_scaleMax < TC_scaleMin)
                return;

            if (s2PathFigureCollection[0].Segments.Count < 1 || list_ssb.Count == 0)
                return;

            // Only the y of each line's last segment is replaced; its x is kept, so the point
            // stays on the same bar slot.
            var height = UnitHeight;
            var pos_point_y = GetTechLineY(list_k.Last(), height);
            var ar_last = GetTechLineY(list_ts.Last(), height);
            var as_last = GetTechLineY(list_ks.Last(), height);
            var k = kPathFigureCollection[0].Segments.Count - 1;
            var x = ((LineSegment) kPathFigureCollection[0].Segments.Last()).Point.X;
            kPathFigureCollection[0].Segments[k] = new LineSegment(new Point(x, pos_point_y), true);

            x = ((LineSegment) nhPathFigureCollection[0].Segments.Last()).Point.X;
            k = nhPathFigureCollection[0].Segments.Count - 1;
            nhPathFigureCollection[0].Segments[k] = new LineSegment(new Point(x, ar_last), true);

            // The KS line reuses the x read from the TS figure's last segment.
            k = alPathFigureCollection[0].Segments.Count - 1;
            alPathFigureCollection[0].Segments[k] = new LineSegment(new Point(x, as_last), true);

            // The forward lines and band are patched only when the view holds more than KS slots
            // beyond ViewBarCount.
            if (TC_mainCtrl.TC_ViewsCount > ViewBarCount + i_KS.Value)
            {
                var hp_lastHeight = GetTechLineY((list_ks.Last() + list_ts.Last())/2, height);
                var ssb_lastHeight = GetTechLineY(list_ssb.Last(), height);

                x = ((LineSegment) nlPathFigureCollection[0].Segments.Last()).Point.X;
                k = nlPathFigureCollection[0].Segments.Count - 1;
                nlPathFigureCollection[0].Segments[k] = new LineSegment(new Point(x, hp_lastHeight), true);

                // In the band figure, the first forward line occupies indexes 0..k and the SSB
                // line follows in reverse, so k + 1 is the SSB line's last point. Both are set to
                // the new values.
                IchimokuPathFigure.Segments[k] = new LineSegment(new Point(x, hp_lastHeight), true);
                IchimokuPathFigure.Segments[k + 1] = new LineSegment(new Point(x, ssb_lastHeight), true);

                k = s2PathFigureCollection[0].Segments.Count - 1;
                s2PathFigureCollection[0].Segments[k] = new LineSegment(new Point(x, ssb_lastHeight), true);
            }
        }

        /// <summary>顯示技術線設定內容</summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            // Six color settings in TC_GetParameter order, then the periods TS, KS and SSB, each
            // limited to 1 .. int.MaxValue; the band color passes an extra argument 1.
            var tmpList = new List<ParamControl>
            {
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Ichimoku.k02", "Chikou").ToString()),
                SettingBindingColor(drawPathNH, Func.GetResource("TechLine.Ichimoku.k03", "Color").ToString()),
                SettingBindingColor(drawPathAL, Func.GetResource("TechLine.Ichimoku.k04", "Color").ToString()),
                SettingBindingColor(drawPathNL, Func.GetResource("TechLine.Ichimoku.k05", "Color").ToString()),
                SettingBindingColor(drawPathS2, Func.GetResource("TechLine.Ichimoku.k06", "Color").ToString()),
                SettingBindingColor(drawPathIchimoku, Func.GetResource("TechLine.Ichimoku.k08", "Color").ToString(), 1),
                SettingBindingInteger(i_TS, Func.GetResource("TechLine.MACD.k05", "Period").ToString(), 1, int.MaxValue),
                SettingBindingInteger(i_KS, Func.GetResource("TechLine.Ichimoku.k07", "Period").ToString(), 1, int.MaxValue),
                SettingBindingInteger(i_SSB, Func.GetResource("TechLine.MACD.k04", "Period").ToString(), 1, int.MaxValue)
            };
            return tmpList;
        }

        /// <summary>取得此技術線顯示在左上角的資訊項目</summary>
        public override List<InfoItem> TC_GetInfoItemList()
        {
            // Returns the same item instances each call, so values written by TC_ShowInfo appear
            // in whatever holds this list.
            var item = new List<InfoItem>
            {
                infoItem1,
                infoItem2,
                infoItem3,
                infoItem4,
                infoItem5
            };
            return item;
        }

        /// <summary>當滑鼠移到指定的BAR上時，會呼叫此RP，將此技術線於該BAR上的資訊顯示於視窗左上角的資訊窗格中</summary>
        /// <param name="idx">該BAR的index</param>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            // idx is a bar index, and each item reads its series with the same shifts DrawData
            // uses, so it shows the value drawn at that bar; a missing value shows as an empty
            // string.
            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                else
                    infoItem1.C0 = "";
                if (idx > i_TS.Value && idx - i_TS.Value < list_ts.Count)
                    infoItem2.C0 = TransValueFormat(list_ts[idx - i_TS.Value]);
                else
                    infoItem2.C0 = "";
                // Item 4 is the first forward line: the average of the TS midpoint shifted by TS +
                // KS and the KS midpoint shifted by 2 * KS.
                var ik_extra = i_KS.Value*2;
                if (idx > i_KS.Value && idx - i_KS.Value < list_ks.Count)
                {
                    infoItem3.C0 = TransValueFormat(list_ks[idx - i_KS.Value]);

                    if (idx - i_TS.Value < list_ts.Count && idx > ik_extra && idx >= i_TS.Value + i_KS.Value)
                        infoItem4.C0 =
                            TransValueFormat(
                                (list_ts[idx - i_TS.Value - i_KS.Value] + list_ks[idx - ik_extra])/2);
                    else
                        infoItem4.C0 = "";
                }
                else
                    infoItem3.C0 = "";
                // Item 5 reads the SSB line at the combined KS + SSB shift.
                var iH_extra = i_KS.Value + i_SSB.Value;
                if (idx > iH_extra && idx - i_SSB.Value < list_ssb.Count)
                    infoItem5.C0 = TransValueFormat(list_ssb[idx - iH_extra]);
                else
                    infoItem5.C0 = "";
            }
            else
            {
                clearInfo();
            }
        }

        /// <summary>把佔用的物件釋放</summary>
        public override void TC_Close()
        {
            // Afterwards the figures and info items are null, so the component cannot draw or show
            // info again.
            base.TC_Close();
            list_k.Clear();
            list_ts.Clear();
            list_ks.Clear();
            list_ssb.Clear();
            map_MaxList.Clear();
            map_MinList.Clear();
            infoItem1 = null;
            infoItem2 = null;
            infoItem3 = null;
            infoItem4 = null;
            infoItem5 = null;
            kPathFigure = null;
            nhPathFigure = null;
            alPathFigure = null;
            nlPathFigure = null;
            s2PathFigure = null;
            IchimokuPathFigure = null;
        }


        //清除所有資訊
        private void clearInfo()
        {
            infoItem1.C0 = "";
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            infoItem4.C0 = "";
            infoItem5.C0 = "";
            // The date info is cleared only when the control takes hit tests.
            if (IsHitTestVisible)
                setDateInfo("", "");
        }
        #endregion
    }
}
