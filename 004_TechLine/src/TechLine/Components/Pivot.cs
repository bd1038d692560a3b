/*
 * Computes five price levels for each bar from the previous bar's high, low and close, and draws
 * each level as its own line. For a previous bar with typical price P = (H+L+C)/3, the levels are
 * P, R1 = 2P−L, S1 = 2P−H, R2 = P+(H−L) and S2 = P−(H−L). For example, H = 12, L = 8, C = 10 gives
 * 10, 12, 8, 14 and 6. TC_SetTechData fills the lists for all bars, TC_SetRealTimeData appends or
 * rewrites the last entry, and DrawData and TC_RedrawLastBar turn them into five path figures that
 * always hold the same number of segments. Parameters carry only the five colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

using I4Framework;

using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class Pivot : BaseControl
    {
        System.Windows.Media.SolidColorBrush colorK = System.Windows.Media.Brushes.White;
        System.Windows.Media.SolidColorBrush colorNH = System.Windows.Media.Brushes.Cyan;
        System.Windows.Media.SolidColorBrush colorAL = System.Windows.Media.Brushes.Yellow;
        System.Windows.Media.SolidColorBrush colorNL = System.Windows.Media.Brushes.Red;
        System.Windows.Media.SolidColorBrush colorS2 = System.Windows.Media.Brushes.Green;

        InfoItem infoItem1 = new InfoItem();
        InfoItem infoItem2 = new InfoItem();
        InfoItem infoItem3 = new InfoItem();
        InfoItem infoItem4 = new InfoItem();
        InfoItem infoItem5 = new InfoItem();

        /// <summary>
        /// R2 per bar. Because P never exceeds H, R2 is the highest of the five levels, so this
        /// list sets the upper range limit.
        /// </summary>
        List<double> list_k = new List<double>();
        /// <summary>
        /// S2 per bar, the lowest of the five levels, so this list sets the lower range limit.
        /// </summary>
        List<double> list_dn = new List<double>();

        /// <summary>
        /// All levels per bar, packed into DataPoint fields: volume holds P, open holds R1, close
        /// holds S1, high holds R2 and low holds S2.
        /// </summary>
        List<DataPoint> list_hilo = new List<DataPoint>();

        #region pathControl Init

        System.Windows.Shapes.Path drawPathK = new System.Windows.Shapes.Path();
        PathFigure kPathFigure = new PathFigure();
        PathGeometry kPathGeometry = new PathGeometry();

        System.Windows.Shapes.Path drawPathNH = new System.Windows.Shapes.Path();
        PathFigure nhPathFigure = new PathFigure();
        PathGeometry nhPathGeometry = new PathGeometry();

        System.Windows.Shapes.Path drawPathAL = new System.Windows.Shapes.Path();
        PathFigure alPathFigure = new PathFigure();
        PathGeometry alPathGeometry = new PathGeometry();

        System.Windows.Shapes.Path drawPathNL = new System.Windows.Shapes.Path();
        PathFigure nlPathFigure = new PathFigure();
        PathGeometry nlPathGeometry = new PathGeometry();

        System.Windows.Shapes.Path drawPathS2 = new System.Windows.Shapes.Path();
        PathFigure s2PathFigure = new PathFigure();
        PathGeometry s2PathGeometry = new PathGeometry();
        #endregion

        /// <summary>
        /// Each path gets its default brush and its own figure and geometry here. Later code only
        /// changes strokes, start points and segments.
        /// </summary>
        public Pivot()
        {
            drawPathK.Stroke = colorK;
            drawPathK.StrokeThickness = 1;

            kPathGeometry.Figures.Add(kPathFigure);
            drawPathK.Data = kPathGeometry;

            drawPathNH.Stroke = colorNH;
            drawPathNH.StrokeThickness = 1;

            nhPathGeometry.Figures.Add(nhPathFigure);
            drawPathNH.Data = nhPathGeometry;

            drawPathAL.Stroke = colorAL;
            drawPathAL.StrokeThickness = 1;

            alPathGeometry.Figures.Add(alPathFigure);
            drawPathAL.Data = alPathGeometry;

            drawPathNL.Stroke = colorNL;
            drawPathNL.StrokeThickness = 1;

            nlPathGeometry.Figures.Add(nlPathFigure);
            drawPathNL.Data = nlPathGeometry;

            drawPathS2.Stroke = colorS2;
            drawPathS2.StrokeThickness = 1;

            s2PathGeometry.Figures.Add(s2PathFigure);
            drawPathS2.Data = s2PathGeometry;

            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathNH);
            Tech_Canvas.Children.Add(drawPathAL);
            Tech_Canvas.Children.Add(drawPathNL);
            Tech_Canvas.Children.Add(drawPathS2);

            infoItem1.text_title.Text = "Pivot";
            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem3.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem4.text_value.Margin = new Thickness(0, 0, 3, 0);
        }

        /// <summary>
        /// Expects five comma-separated colours in the order P, R1, S1, R2, S2. With fewer fields
        /// the current brushes stay. If a conversion throws, the error is logged and colours
        /// converted before the failure are kept.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] v = param.Split(',');

                if (v.Count() >= 5)
                {
                    try
                    {
                        colorK = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(v[0]));
                        colorNH = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(v[1]));
                        colorAL = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(v[2]));
                        colorNL = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(v[3]));
                        colorS2 = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(v[4]));

                    }
                    catch (Exception ex)
                    { Func.SystemLogger(default(I4Framework.Define.LogStatus), this, ex.StackTrace); }

                    colorK.Freeze();
                    colorNH.Freeze();
                    colorAL.Freeze();
                    colorNL.Freeze();
                    colorS2.Freeze();
                }
            }

            // Strokes are applied even when the parameter is empty, so the info items bind to the
            // current colours either way.
            drawPathK.Stroke = colorK;
            drawPathNH.Stroke = colorNH;
            drawPathAL.Stroke = colorAL;
            drawPathNL.Stroke = colorNL;
            drawPathS2.Stroke = colorS2;

            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathNH);
            infoItem3.SetPathColorBinding(drawPathAL);
            infoItem4.SetPathColorBinding(drawPathNL);
            infoItem5.SetPathColorBinding(drawPathS2);
        }

        public override string TC_GetParameter()
        {
            // Colours are written in the same order that TC_SetComponent reads them.
            return string.Format("{0},{1},{2},{3},{4}", 
                                 drawPathK.Stroke, 
                                 drawPathNH.Stroke, 
                                 drawPathAL.Stroke, 
                                 drawPathNL.Stroke, 
                                 drawPathS2.Stroke);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            s2PathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0)
                return;

            if (refreshData)
            {
                // All three lists are cleared together and filled in lockstep, so one index refers
                // to the same bar in each.
                list_hilo.Clear();
                list_dn.Clear();
                list_k.Clear();

                // Bar 0 has no previous bar, so its entry is a default DataPoint and zeros.
                DataPoint temp = new DataPoint();
                list_hilo.Add(temp);
                list_dn.Add(0);
                list_k.Add(0);

                // Typical price of every bar. Entry i - 1 feeds the levels of bar i.
                List<double> MedPrice = TechFunc.TypicalPrice(this, 0);

                for (int i = 1; i < TotalBarCount; ++i)
                {
                    // Levels for bar i come from bar i - 1, so each bar shows the levels derived
                    // from the bar before it.
                    KData k = GetBarData(i - 1);
                    temp = new DataPoint();
                    temp.high = MedPrice[i - 1] + (k.High - k.Low);
                    temp.open = (MedPrice[i - 1] * 2) - (k.Low);
                    temp.close = (MedPrice[i - 1] * 2) - (k.High);
                    temp.low = MedPrice[i - 1] - (k.High - k.Low);
                    temp.volume = MedPrice[i - 1];

                    list_hilo.Add(temp);
                    list_dn.Add(temp.low);
                    list_k.Add(temp.high);
                }
            }

            // Only R2 and S2 feed the range limits, since together they bound every level.
            setDataLimit(list_k, CHART_TYPE.PRICE, false, 0);
            setDataLimit(list_dn, CHART_TYPE.PRICE, true, 0);
        }

        void DrawData()
        {
            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            s2PathFigure.Segments.Clear();

            int viewBarCount = ViewBarCount;
            if (viewBarCount == 0)
                return;

            double unitHeight = UnitHeight;
            double halfBarWidth = BarWidth / 2;
            int startIndex = ViewBarIndex;

            double x = -1;
            double yK = -1;
            double yH = -1;
            double yL = -1;
            double yNH = -1;
            double yNL = -1;

            // Figure and source do not match by name: nhPathFigure draws R1, alPathFigure draws
            // S1, nlPathFigure draws R2 from list_k, and s2PathFigure draws S2 from list_dn.
            for (int i = startIndex, j = 0; j < viewBarCount && i < list_k.Count; ++i, ++j)
            {
                // A negative start index ends the loop, so no line is drawn.
                if (i < 0)
                    break;

                x = j * BarWidth + halfBarWidth;

                yK = GetTechLineY(list_hilo[i].volume, unitHeight);
                yH = GetTechLineY(list_hilo[i].open, unitHeight);
                yL = GetTechLineY(list_hilo[i].close, unitHeight);
                yNH = GetTechLineY(list_k[i], unitHeight);
                yNL = GetTechLineY(list_dn[i], unitHeight);

                // All five figures start and grow in the same step, which keeps their segment
                // counts equal for TC_RedrawLastBar.
                if (j == 0)
                {
                    kPathFigure.StartPoint = new Point(x, yK);
                    nhPathFigure.StartPoint = new Point(x, yH);
                    alPathFigure.StartPoint = new Point(x, yL);
                    nlPathFigure.StartPoint = new Point(x, yNH);
                    s2PathFigure.StartPoint = new Point(x, yNL);
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new Point(x, yK), true));
                    nhPathFigure.Segments.Add(new LineSegment(new Point(x, yH), true));
                    alPathFigure.Segments.Add(new LineSegment(new Point(x, yL), true));
                    nlPathFigure.Segments.Add(new LineSegment(new Point(x, yNH), true));
                    s2PathFigure.Segments.Add(new LineSegment(new Point(x, yNL), true));
                }
            }
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
                return;

            // Levels come from the bar returned by GetLastBarData(1). The typical price is
            // computed inline with the same (H+L+C)/3 form.
            KData k = GetLastBarData(1);

            double MedPrice = (k.High + k.Low + k.Close) / 3;

            DataPoint temp = new DataPoint();

            temp.high = MedPrice + (k.High - k.Low);
            temp.open = (MedPrice * 2) - (k.Low);
            temp.close = (MedPrice * 2) - (k.High);
            temp.low = MedPrice - (k.High - k.Low);
            temp.volume = MedPrice;

            // isAdd appends a new entry to all three lists. Otherwise the last entry of each is
            // overwritten, but only when list_k holds any data.
            if (isAdd)
            {
                list_hilo.Add(temp);
                list_dn.Add(temp.low);
                list_k.Add(temp.high);
            }
            else
            {
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = temp.high;
                    list_dn[list_dn.Count - 1] = temp.low;
                    list_hilo[list_hilo.Count - 1] = temp;
                }
            }
            // Because of the else-if, at most one bound of the view range changes per call, and
            // both comparisons use the value divided by the same constant.
            if (TC_viewMax < temp.high / (double)10000000000)
                TC_viewMax = temp.high / (double)10000000000;
            else if (TC_viewMin > temp.low / (double)10000000000)
                TC_viewMin = temp.low / (double)10000000000;
        }

        public override void TC_RedrawLastBar()
        {
            double maxValue = TC_scaleMax;
            double minValue = TC_scaleMin;

            if (maxValue < minValue)
                return;

            // Only kPathFigure's segment count is checked. The other four figures have the same
            // count because DrawData builds them together.
            if (kPathFigure.Segments.Count < 1 || list_k.Count == 0)
                return;

            double unitHeight = UnitHeight;

            double yK = GetTechLineY(list_hilo.Last().volume, unitHeight);
            double yH = GetTechLineY(list_hilo.Last().open, unitHeight);
            double yL = GetTechLineY(list_hilo.Last().close, unitHeight);
            double yNH = GetTechLineY(list_k.Last(), unitHeight);
            double yNL = GetTechLineY(list_dn.Last(), unitHeight);

            int index = kPathFigure.Segments.Count - 1;
            // The x of the last drawn point is reused for all five lines; only the heights change.
            double x = ((LineSegment)kPathFigure.Segments.Last<PathSegment>()).Point.X;

            kPathFigure.Segments[index] = new LineSegment(new Point(x, yK), true);
            nhPathFigure.Segments[index] = new LineSegment(new Point(x, yH), true);
            alPathFigure.Segments[index] = new LineSegment(new Point(x, yL), true);
            nlPathFigure.Segments[index] = new LineSegment(new Point(x, yNH), true);
            s2PathFigure.Segments[index] = new LineSegment(new Point(x, yNL), true);
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // Labels follow what each path draws: PIV for P, R1, S1, R2, then S2.
            return new List<ParamControl>()
                    {
                        BaseControl.SettingBindingColor(drawPathK, "PIV" + (string)Func.GetResource("TechLine.Avg.k02", "Color"), 0),
                        BaseControl.SettingBindingColor(drawPathNH, "R1" + (string)Func.GetResource("TechLine.Avg.k02", "Color"), 0),
                        BaseControl.SettingBindingColor(drawPathAL, "S1" + (string)Func.GetResource("TechLine.Avg.k02", "Color"), 0),
                        BaseControl.SettingBindingColor(drawPathNL, "R2" + (string)Func.GetResource("TechLine.Avg.k02", "Color"), 0),
                        BaseControl.SettingBindingColor(drawPathS2, "S2" + (string)Func.GetResource("TechLine.Avg.k02", "Color"), 0)
                    };
        }

        public override string TC_GetInfo(int idx)
        {
            // Joins the title and the five current info values, separated by spaces, in the order
            // P, R1, S1, R2, S2.
            return (infoItem1.text_title.Text + " : " +
                    infoItem1.C0 + " " +
                    infoItem2.C0 + " " +
                    infoItem3.C0 + " " +
                    infoItem4.C0 + " " +
                    infoItem5.C0);
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem1, infoItem2, infoItem3, infoItem4, infoItem5 };
        }

        public override void TC_ShowInfo(int idx)
        {
            // With no bars the info is cleared and the method returns before any list is read.
            if (TotalBarCount == 0 || TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            if (idx >= 0 && idx < TotalBarCount)
            {
                // An index inside the bar range but beyond the lists leaves the previous text
                // unchanged.
                if (idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_hilo[idx].volume);
                    infoItem2.C0 = TransValueFormat(list_hilo[idx].open);
                    infoItem3.C0 = TransValueFormat(list_hilo[idx].close);
                    infoItem4.C0 = TransValueFormat(list_k[idx]);
                    infoItem5.C0 = TransValueFormat(list_dn[idx]);
                }
            }
            else
            {
                clearInfo();
            }
        }

        private void clearInfo()
        {
            infoItem1.C0 = "";
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            infoItem4.C0 = "";
            infoItem5.C0 = "";

            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }
    }
}
