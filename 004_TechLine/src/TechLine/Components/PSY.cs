/*
 * Draws the PSY line: the percentage of recent bars that closed above the bar before them.
 * TC_SetTechData rebuilds the whole series in list_k from the bar data and keeps a running
 * up-count in nUp. TC_SetRealTimeData then updates that count and the last value as ticks arrive
 * or bars are added. DrawData turns the visible part of list_k into one WPF path, TC_RedrawLastBar
 * moves only its final point, and showScaleItem and TC_ShowInfo report values from the same list.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

#endregion

using I4Framework;

using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class PSY : BaseControl
    {
        /// <summary>
        /// Info line that shows the title and period and the value at the hovered bar.
        /// </summary>
        InfoItem infoItem1 = new InfoItem();

        SolidColorBrush colorK = Brushes.White;

        /// <summary>
        /// Look-back period in bars; it also sets the divisor once the series is past its warm-up.
        /// </summary>
        public BaseProperty<int> m_PSY = new BaseProperty<int>(12);

        /// <summary>
        /// One PSY value per bar, indexed the same as GetBarData, so list_k[i] belongs to bar i.
        /// </summary>
        List<double> list_k = new List<double>();

        /// <summary>
        /// Running count of up-closes in the current window, shared by the full rebuild and the
        /// real-time updates.
        /// </summary>
        double nUp;

        /// <summary>
        /// Whether the newest bar closed above the one before it. Real-time ticks use this to tell
        /// if the last bar's direction flipped.
        /// </summary>
        private bool isUp;

        /// <summary>
        /// Default for the show-value setting, taken from the third parameter field.
        /// </summary>
        private bool isLastPrice; 

        #region pathControl Init
        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();
        #endregion

        public PSY()
        {
            // Wires path, geometry, figure collection and figure once, and adds the path to the
            // canvas once. Later drawing only swaps the segments of kPathFigure.
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;

            Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// Parameters are "color,period[,flag]". A third field of exactly "1" turns on the value
        /// tag by default.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] v = param.Split(',');

                if (v.Count() >= 2)
                {
                    try
                    {
                        colorK = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(v[0]));
                        m_PSY.Value = int.Parse(v[1]);

                        if (v.Length >= 3 && v[2]=="1")
                        {
                            isLastPrice = true;
                        }

                    }
                    catch (Exception ex)
                    { Func.SystemLogger(default(I4Framework.Define.LogStatus), this, ex.StackTrace); }

                    // Runs even when parsing failed, so colorK is frozen whether or not it was
                    // replaced.
                    colorK.Freeze();
                }
            }


            // The global property is looked up only once, so isLastPrice affects only its first
            // creation.
            if (isShowPriceTag is null)
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "PSY", isLastPrice) as BaseProperty<bool>;

            drawPathK.Stroke = colorK;

            infoItem1.SetPathColorBinding(drawPathK);

            DecimalCnt = 2;

            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        public override string TC_GetParameter()
        {
            // Writes the stroke, period and show-tag setting back in the same order that
            // TC_SetComponent reads them.
            return string.Format("{0},{1},{2}",
                                drawPathK.Stroke,
                               m_PSY.Value,
                               isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
        }

        /// <summary>
        /// With refreshData false, the existing series is only handed to setDataLimit again and
        /// nothing is recomputed.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0)
                return;

            if (refreshData)
            {
                TC_Period = "(" + m_PSY.Value.ToString() + ")";
                infoItem1.text_title.Text = (string)Func.GetResource("TechLine.PSY.k01", "PSY") + TC_Period;

                list_k.Clear();

                nUp = 0;

                // Bar 0 has no earlier bar to compare with, so its value is fixed at 0.
                list_k.Add(0);

                // Warm-up: bar i divides the up-count by i + 1 bars seen so far. Example: period
                // 12, with bars 1 and 2 up: bar 2 gives 100 * 2 / 3 ≈ 66.67.
                for (int i = 1; i <= m_PSY.Value; ++i)
                {
                    if (i >= TotalBarCount)
                        break;

                    KData nowBar = GetBarData(i);
                    KData prevBar = GetBarData(i - 1);

                    if (nowBar.Close > prevBar.Close)
                        nUp++;

                    list_k.Add(100 * nUp / (double)(i + 1));
                }

                // Sliding window: add the new bar's comparison and drop the one that has just
                // left. At i = 13 with period 12, the bar 1 vs bar 0 comparison is removed.
                for (int i = m_PSY.Value + 1; i < TotalBarCount; ++i)
                {
                    KData now = GetBarData(i);
                    KData prevOne = GetBarData(i - 1);
                    KData prevPeriod = GetBarData(i - m_PSY.Value);
                    KData prevPeriod1 = GetBarData(i - 1 - m_PSY.Value);

                    if (now.Close > prevOne.Close)
                        nUp++;

                    if (prevPeriod.Close > prevPeriod1.Close)
                        nUp--;

                    list_k.Add(100 * nUp / (double)m_PSY.Value);
                }

                // Sets isUp from the last two bars so that later tick updates know the current
                // direction of the last bar.
                KData last = GetBarData(TotalBarCount - 1);
                KData secondLast = GetBarData(TotalBarCount - 2);
                if (last.Close > secondLast.Close)
                {
                    isUp = true;
                }
                else
                {
                    isUp = false;
                }

            }

            setDataLimit(list_k, CHART_TYPE.INDICATOR, false, 0);
        }

        void DrawData()
        {
            kPathFigure.Segments.Clear();

            int viewBarCount = ViewBarCount;
            if (viewBarCount == 0)
                return;

            double unitHeight = UnitHeight;
            double halfBarWidth = BarWidth / 2;
            int startIndex = ViewBarIndex;

            double x = -1;
            double y = -1;

            // Each visible bar gets the centre of its slot. With BarWidth 8, j = 0 gives x = 4 and
            // j = 1 gives x = 12. Drawing stops at the end of list_k or at a negative index.
            for (int i = startIndex, j = 0; j < viewBarCount && i < list_k.Count; ++i, ++j)
            {
                if (i < 0)
                    break;

                x = j * BarWidth + halfBarWidth;
                y = GetTechLineY(list_k[i], unitHeight);

                // The first visible point starts the figure, and each later point adds a line
                // segment to it.
                if (j == 0)
                    kPathFigure.StartPoint = new Point(x, y);
                else
                    kPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
            }

            // Passing the visible count makes the scale tag show the last visible bar's value, not
            // the newest one.
            showScaleItem(viewBarCount);
        }

        /// <summary>
        /// With idx &gt; 0, the tag value comes from the idx-th visible bar. Otherwise it comes
        /// from the newest value. If the tag is off, an empty dictionary is sent, so nothing is
        /// shown.
        /// </summary>
        void showScaleItem(int idx = -1)
        {

            Dictionary<string, string> scaleItem = new Dictionary<string, string>();

            //--設定TechScale要顯示的數值
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    // Example: ViewBarIndex 100 and 50 visible bars give index 149.
                    int real_idx = ViewBarIndex + idx - 1;

                    if (real_idx < list_k.Count)
                        scaleItem.Add("value", TransValueFormat(list_k[real_idx]));
                }
                else
                    scaleItem.Add("value", TransValueFormat(list_k.Last()));
            }
            TC_ScaleInterface.TC_DrawItem(scaleItem);
        }

        /// <summary>
        /// isAdd true means a new bar was appended and gets a new value. False means the last bar
        /// changed and its value is recomputed.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 2)
                return;

            int lastIndex = TotalBarCount - 1;

            KData now = GetBarData(lastIndex);
            KData prevOne = GetBarData(lastIndex - 1);

            if (isAdd)
            {
                // Still inside the warm-up, so it uses the same lastIndex + 1 divisor as the full
                // rebuild.
                if (lastIndex <= m_PSY.Value)
                {
                    if (now.Close > prevOne.Close)
                    {
                        nUp++;
                        isUp = true;
                    }
                    else
                    {
                        isUp = false;
                    }

                    list_k.Add(100 * nUp / (double)(lastIndex + 1));
                }
                else
                {
                    KData prevPeriod = GetBarData(lastIndex - m_PSY.Value);
                    KData prevPeriod1 = GetBarData(lastIndex - m_PSY.Value - 1);

                    if (now.Close > prevOne.Close)
                    {
                        nUp++;
                        isUp = true;
                    }
                    else
                    {
                        isUp = false;
                    }


                    if (prevPeriod.Close > prevPeriod1.Close)
                        nUp--;

                    list_k.Add(100 * nUp / (double)m_PSY.Value);
                }
            }
            else
            {
                // Changes nUp only when the last bar's direction flips, so repeated ticks in the
                // same direction are not counted twice.
                if (list_k.Count > 0)
                {
                    if (!isUp && now.Close > prevOne.Close)
                    {
                        nUp++;
                        isUp = true;
                    }
                    else if (isUp && now.Close <= prevOne.Close)
                    {
                        isUp = false;
                        nUp--;
                    }

                    if (lastIndex <= m_PSY.Value)
                        list_k[list_k.Count - 1] = 100 * nUp / (double)(lastIndex + 1);
                    else
                        list_k[list_k.Count - 1] = 100 * nUp / (double)m_PSY.Value;
                }
            }
            // Widens the view range with the newest value. Only one bound moves per call.
            if (TC_viewMax < list_k.Last())
                TC_viewMax = list_k.Last();
            else if (TC_viewMin > list_k.Last())
                TC_viewMin = list_k.Last();
        }

        /// <summary>
        /// Moves the last drawn point to the newest value and keeps its x, so nothing else is
        /// redrawn.
        /// </summary>
        public override void TC_RedrawLastBar()
        {

            double maxValue = TC_scaleMax;
            double minValue = TC_scaleMin;

            // A maximum below the minimum means no usable scale yet.
            if (maxValue < minValue)
                return;

            // Needs at least one segment, because the start point alone is not a LineSegment that
            // can be replaced.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
                return;

            double unitHeight = UnitHeight;

            double y = GetTechLineY(list_k.Last(), unitHeight);

            int index = kPathFigureCollection[0].Segments.Count - 1;
            double x = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;

            kPathFigureCollection[0].Segments[index] = new LineSegment(new Point(x, y), true);

            showScaleItem();
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>()
                    {
                       BaseControl.SettingBindingInteger(m_PSY, (string)Func.GetResource("TechLine.Avg.k01", "Period"), 1,Int32.MaxValue),
                       BaseControl.SettingBindingColor(drawPathK, (string)Func.GetResource("TechLine.PSY.k03", "Color"), 0),
                       BaseControl.SettingBindingBoolean(isShowPriceTag,(string)Func.GetResource("TechLine.Avg.k06", "ShowItem"))
                    };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem1 };
        }

        public override void TC_ShowInfo(int idx)
        {
            // An empty chart clears the info. An index past the computed values leaves the earlier
            // text in place.
            if (TotalBarCount == 0)
                clearInfo();

            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                }
            }
            else
            {
                clearInfo();
            }
        }
        /// <summary>
        /// Blanks the value. The date text is cleared only when the control takes hit tests.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";

            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }
    }
}
