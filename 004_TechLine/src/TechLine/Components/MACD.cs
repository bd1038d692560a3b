/*
 * Computes and draws a MACD-style indicator. Two exponential averages of a weighted close are
 * differenced into a line, a third exponential average smooths that line into a second line, and
 * the difference between the two lines becomes a histogram. TC_SetComponent reads the periods and
 * colors, and TC_SetTechData rebuilds every series through SetData. TC_SetRealTimeData appends or
 * rewrites only the newest bar, and TC_DrawTech or TC_RedrawLastBar rebuild all path geometry
 * through DrawData. The three series lists and the two EMA lists are shared state, kept
 * index-aligned with the bars so the real-time step can extend them from their last entries.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TCoreAPI;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class MACD : BaseControl
    {
        #region 變數宣告

        /// <summary>
        /// Visible bar count captured by TC_DrawTech; DrawData, including when called from
        /// TC_RedrawLastBar, draws with the value from the last TC_DrawTech.
        /// </summary>
        int m_count = 0;
        /// <summary>
        /// Histogram column width, the bar slot minus a gap on each side, never below 0.5.
        /// </summary>
        private double realBarWidth;
        /// <summary>
        /// Per bar, the avg_day2 EMA minus the avg_day1 EMA, divided by 1e10; drawn with drawPath.
        /// </summary>
        private List<double> list_avg1 = new List<double>();
        /// <summary>
        /// EMA over avg_day3 of list_avg1; drawn with drawPath2.
        /// </summary>
        private List<double> list_avg2 = new List<double>();
        /// <summary>
        /// list_avg1 minus list_avg2 per bar; drawn as up or down columns.
        /// </summary>
        private List<double> list_avg3 = new List<double>();

        /// <summary>
        /// avg_day1 and avg_day2 set the two price EMAs and avg_day3 smooths their difference; all
        /// three are bound to the settings dialog.
        /// </summary>
        public BaseProperty<int> avg_day1 = new BaseProperty<int>(0);
        public BaseProperty<int> avg_day2 = new BaseProperty<int>(0);
        public BaseProperty<int> avg_day3 = new BaseProperty<int>(0);

        /// <summary>
        /// Line colors used when the parameter string is empty or fails before its colors are read.
        /// </summary>
        private SolidColorBrush line_color = Brushes.Yellow;
        private SolidColorBrush line_color2 = Brushes.Red;


        private Path drawPath = new Path();
        private Path drawPath2 = new Path();
        private Path drawPath3 = new Path();
        /// <summary>
        /// Positive histogram columns go to drawPathUp and negative ones to drawPathDn, whose
        /// stroke and fill follow the global chart up and down colors.
        /// </summary>
        private Path drawPathUp = new Path();
        private Path drawPathDn = new Path();
        //list
        private List<double> m_ema1 = new List<double>();
        /// <summary>
        /// Raw EMA series kept after SetData, so TC_SetRealTimeData can extend or rewrite the last
        /// entry without recomputing the whole history.
        /// </summary>
        private List<double> m_ema2 = new List<double>();
        //Path
        PathGeometry myPathGeometryUp = new PathGeometry();
        /// <summary>
        /// Each histogram column is added to one of these geometries as its own closed figure by
        /// DrawD_F.
        /// </summary>
        PathGeometry myPathGeometryDn = new PathGeometry();
        /// <summary>
        /// Each of the two lines is one figure whose StartPoint and segments DrawData rebuilds on
        /// every draw.
        /// </summary>
        PathFigure myPathFigure = new PathFigure();
        PathFigureCollection myPathFigureCollection = new PathFigureCollection();
        PathGeometry myPathGeometry = new PathGeometry();
        PathFigure myPathFigure2 = new PathFigure();
        PathFigureCollection myPathFigureCollection2 = new PathFigureCollection();
        PathGeometry myPathGeometry2 = new PathGeometry();

        private List<Rectangle> DFlist = new List<Rectangle>();

        /// <summary>
        /// Show list_avg1, list_avg2 and list_avg3 at the hovered bar, in that order.
        /// </summary>
        private InfoItem infoItem2 = new InfoItem();
        private InfoItem infoItem3 = new InfoItem();
        private InfoItem infoItem4 = new InfoItem();
        #endregion

        /// <summary>
        /// Attaches each geometry to its path once, so later code only clears and refills figures
        /// and the paths on Tech_Canvas never need replacing. Hit testing is off so the paths do
        /// not take mouse input over the chart.
        /// </summary>
        public MACD()
        {
            //Path
            myPathGeometry.Figures.Add(myPathFigure);
            drawPath.Data = myPathGeometry;

            myPathGeometry2.Figures.Add(myPathFigure2);
            drawPath2.Data = myPathGeometry2;

            drawPathUp.Data = myPathGeometryUp;
            drawPathDn.Data = myPathGeometryDn;

            drawPath.IsHitTestVisible = false;
            drawPath2.IsHitTestVisible = false;
            drawPathUp.IsHitTestVisible = false;
            drawPathDn.IsHitTestVisible = false;

            Tech_Canvas.Children.Add(drawPath);
            Tech_Canvas.Children.Add(drawPath2);
            Tech_Canvas.Children.Add(drawPathUp);
            Tech_Canvas.Children.Add(drawPathDn);

            infoItem3.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
        }

        /// <summary>
        /// Expects the layout TC_GetParameter writes: period1,color1,period2,color2,period3. A
        /// period that is not an integer keeps its earlier value. Fewer than five fields or an
        /// unreadable color throws; the exception is logged and fields already applied remain.
        /// Strokes, global bindings and info item colors are set afterwards whether or not parsing
        /// succeeded.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            Brush UpColor = Brushes.Red;
            Brush DnColor = Brushes.Green;
            try
            {

                if (param != "")
                {
                    string[] paramlist = param.Split(',');
                    int getValue = 0;
                    if (int.TryParse(paramlist[0], out getValue))
                    {
                        avg_day1.Value = getValue;
                    }

                    if (int.TryParse(paramlist[2], out getValue))
                    {
                        avg_day2.Value = getValue;
                    }

                    if (int.TryParse(paramlist[4], out getValue))
                    {
                        avg_day3.Value = getValue;
                    }

                    line_color = (SolidColorBrush)new BrushConverter().ConvertFrom(paramlist[1]);
                    line_color2 = (SolidColorBrush)new BrushConverter().ConvertFrom(paramlist[3]);
                    line_color.Freeze();
                    line_color2.Freeze();

                }
                UpColor = (Brush)Func.GetResource("TechLineLabel.KBar.Up", "Red");
                Brush bi = (Brush)Func.GetResource("TechLineLabel.KBar.Down", "Green");

                UpColor.Freeze();
                bi.Freeze();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Err, this, ex.StackTrace);
            }

            drawPath.Stroke = line_color;
            drawPath2.Stroke = line_color2;

            // Both outline and fill follow the global colors, so columns are drawn solid.
            SetGlobalBinding(drawPathUp, Shape.StrokeProperty, Components.GlobalSettingKey.ChartUpColor);
            SetGlobalBinding(drawPathDn, Shape.StrokeProperty, Components.GlobalSettingKey.ChartDnColor);
            SetGlobalBinding(drawPathUp, Shape.FillProperty, Components.GlobalSettingKey.ChartUpColor);
            SetGlobalBinding(drawPathDn, Shape.FillProperty, Components.GlobalSettingKey.ChartDnColor);
            // Each info item takes its color from the path it describes; infoItem4 follows
            // drawPath3, whose stroke TC_ShowInfo switches by histogram sign.
            infoItem2.SetPathColorBinding(drawPath);
            infoItem3.SetPathColorBinding(drawPath2);
            infoItem4.SetPathColorBinding(drawPath3);
        }

        public override string TC_GetParameter()
        {
            // Fields are written in the order TC_SetComponent reads them; a brush's text form,
            // such as #FFFFFF00 for yellow, is readable by BrushConverter.
            return $"{avg_day1.Value},{drawPath.Stroke},{avg_day2.Value},{drawPath2.Stroke},{avg_day3.Value}";
        }

        /// <summary>
        /// Only prepares sizes before drawing and returns with nothing drawn when no bars are
        /// visible. Example: BarWidth 8 and BarGap 1 give columns 6 wide; BarWidth 1 and BarGap 1
        /// give -1, raised to 0.5.
        /// </summary>
        public override void TC_DrawTech()
        {
            m_count = ViewBarCount;
            if (m_count == 0)
            {
                return;
            }

            realBarWidth = BarWidth - 2.0 * BarGap;
            if (realBarWidth < 0.5)
            {
                realBarWidth = 0.5;
            }
            DrawData();
        }


        public override void TC_ClearView()
        {
            base.TC_ClearView();
            myPathFigure.Segments.Clear();
            myPathFigure2.Segments.Clear();
            myPathGeometryUp.Clear();
            myPathGeometryDn.Clear();
        }

        /// <summary>
        /// With refreshData the title and all three series are rebuilt; otherwise the existing
        /// series are only passed on to setDataLimit.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (refreshData)
            {
                TC_Period = string.Format("({0},{1},{2})", avg_day1.Value, avg_day2.Value, avg_day3.Value);
                infoItem2.text_title.Text = Func.GetResource("TechLine.MACD.k02", "MACD").ToString() + TC_Period;
                SetData();
            }
            setDataLimit(list_avg1, this.ChartType, false, 0);
            setDataLimit(list_avg2, this.ChartType, true, 0);
            setDataLimit(list_avg3, this.ChartType, true, 0);
        }

        /// <summary>
        /// Rebuilds all series from scratch and returns without clearing anything when there are no
        /// bars. A bar gets a difference only while both EMA lists reach its index, so list_avg1
        /// can be shorter than TotalBarCount. list_avg2 is replaced by the list TechFunc.EMA
        /// returns, and list_avg3 is filled only where list_avg2 has a value.
        /// </summary>
        private void SetData()
        {
            if (TotalBarCount == 0)
            {
                return;
            }
            list_avg1.Clear();
            m_ema1.Clear();
            m_ema2.Clear();

            List<double> m_wclose = TechFunc.WeightedClose(this);

            m_ema2 = TechFunc.EMA(avg_day2.Value, m_wclose);
            m_ema1 = TechFunc.EMA(avg_day1.Value, m_wclose);

            for (int i = 0; i < TotalBarCount; i++)
            {
                if (i < m_ema1.Count && i < m_ema2.Count)
                {
                    // TC_SetRealTimeData applies the same 1e10 division, so live entries match the
                    // ones built here.
                    list_avg1.Add((m_ema2[i] - m_ema1[i]) / 1e10);
                }
            }
            list_avg2.Clear();
            list_avg2 = TechFunc.EMA(avg_day3.Value, list_avg1);

            list_avg3.Clear();
            for (int i = 0; i < list_avg1.Count; i++)
            {
                if (i < list_avg2.Count)
                {
                    list_avg3.Add((list_avg1[i]) - list_avg2[i]);
                }
            }

        }

        /// <summary>
        /// isAdd true appends one entry to every series for a new bar. False recomputes the newest
        /// entry from the previous bar's EMA state, so repeated ticks on one bar do not compound.
        /// Afterwards the view range is widened to take in the newest values.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
            {
                return;
            }
            KData lastBar = GetLastBarData(0);
            // Close counts twice: High 12, Low 8 and Close 10 give (12 + 8 + 20) / 4 = 10.
            double wclose = (lastBar.High + lastBar.Low + lastBar.Close * 2) / 4;
            if (isAdd)
            {
                double tmpema1 = 0;
                double tmpema2 = 0;
                // Until an EMA list holds more entries than its period, the new value is the
                // weighted close itself; after that the recurrence with factor 2 / (period + 1)
                // applies. Example: period 12, last EMA 100 and weighted close 113 give 100 + 13 *
                // 2 / 13 = 102.
                if (m_ema2.Count < avg_day2.Value + 1)
                {
                    tmpema2 = wclose;
                }
                else
                {
                    if (m_ema2.Count > 0)
                    {
                        tmpema2 = m_ema2.Last() + (wclose - m_ema2.Last()) * 2 / (1 + avg_day2.Value);
                    }
                }

                if (m_ema1.Count < avg_day1.Value + 1 )
                {
                    tmpema1 = wclose;
                }
                else
                {
                    if (m_ema1.Count > 0)
                    {
                        tmpema1 = m_ema1.Last() + (wclose - m_ema1.Last()) * 2 / (1 + avg_day1.Value);
                    }
                }

                list_avg1.Add((tmpema2 - tmpema1) / 1e10);
                m_ema2.Add(tmpema2);
                m_ema1.Add(tmpema1);
                // The signal line starts from the difference itself when it has no earlier value;
                // otherwise it follows the same recurrence using avg_day3.
                double avg2last_tmp = list_avg1.Last();

                if (list_avg2.Count > 0)
                {
                    avg2last_tmp = list_avg2.Last() + (list_avg1.Last() - list_avg2.Last() ) * 2 / (1 + avg_day3.Value);
                }
                list_avg2.Add(avg2last_tmp);
                list_avg3.Add(list_avg1.Last() - list_avg2.Last());
            }
            else
            {
                // Needs at least two entries, because the newest entry is rebuilt from the one
                // before it and the previous bar's values are left untouched.
                if (list_avg1.Count > 1)
                {
                    int lastIndex = list_avg1.Count - 2;
                    double tmpema2 = m_ema2[lastIndex] + (wclose - m_ema2[lastIndex]) * 2 / (1 + avg_day2.Value);
                    double tmpema1 = m_ema1[lastIndex] + (wclose - m_ema1[lastIndex]) * 2 / (1 + avg_day1.Value);
                    list_avg1[lastIndex + 1] = (tmpema2 - tmpema1) / 1e10;
                    m_ema2[lastIndex + 1] = tmpema2;
                    m_ema1[lastIndex + 1] = tmpema1;
                    list_avg2[lastIndex + 1] = list_avg2[lastIndex] + (list_avg1[lastIndex + 1] - list_avg2[lastIndex]) * 2 / (1 + avg_day3.Value);
                    // list_avg1.Last() and list_avg2.Last() are the entries just rewritten at
                    // lastIndex + 1.
                    list_avg3[lastIndex + 1] = list_avg1.Last() - list_avg2.Last();
                }
            }

            // Only one bound is checked per series: a value above TC_viewMax raises the maximum,
            // otherwise one below TC_viewMin lowers the minimum. The histogram can only lower the
            // minimum.
            if (list_avg1.Count > 1)
            {
                if (TC_viewMax < list_avg1.Last())
                {
                    TC_viewMax = list_avg1.Last();
                }
                else if (TC_viewMin > list_avg1.Last())
                {
                    TC_viewMin = list_avg1.Last();
                }
            }

            if (list_avg2.Count > 1)
            {
                if (TC_viewMax < list_avg2.Last())
                {
                    TC_viewMax = list_avg2.Last();
                }
                else if (TC_viewMin > list_avg2.Last())
                {
                    TC_viewMin = list_avg2.Last();
                }
            }

            if (list_avg3.Count > 1)
            {
                if (TC_viewMin > list_avg3.Last())
                {
                    TC_viewMin = list_avg3.Last();
                }
            }

        }

        /// <summary>
        /// Skips when the canvas is empty, there are no bars or the scale is inverted; otherwise
        /// every visible point and column is rebuilt, not only the last one.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            if (Tech_Canvas.Children.Count < 1 || TotalBarCount < 1 || TC_scaleMax < TC_scaleMin)
            {
                return;
            }

            DrawData();
        }

        /// <summary>
        /// Walks m_count bars from ViewBarIndex and stops at the first index outside the bar range.
        /// A bar's x is its slot start plus half a bar width, so slot 3 with BarWidth 8 sits at 28.
        /// The first drawn bar sets both figures' StartPoint, later bars add segments, and each bar
        /// with a histogram value adds one column.
        /// </summary>
        private void DrawData()
        {
            myPathFigure.Segments.Clear();
            myPathFigure2.Segments.Clear();
            myPathGeometryUp.Clear();
            myPathGeometryDn.Clear();

            double dx = -1;
            double dy = -1;

            double UnitHeight_last = UnitHeight;
            // y where a histogram value of zero lies; DrawD_F grows each column from here by value
            // times UnitHeight.
            double tmpMax = TC_scaleMax * UnitHeight_last;
            // Half a bar width, which centers line points in their slots.
            double tenthBarWidth = BarWidth / 2;

            double tmpy = 0;
            double tmpy2 = 0;
            int SIdx = ViewBarIndex;

            for (int i = 0; i < m_count; i++)
            {
                if (SIdx < 0 || SIdx > TotalBarCount - 1)
                {
                    break;
                }
                if (SIdx < list_avg1.Count)
                {
                    tmpy = list_avg1[SIdx];
                }
                if (SIdx < list_avg2.Count)
                {
                    tmpy2 = list_avg2[SIdx];
                }

                // Nothing is drawn for a bar unless both line series have entries, but SIdx still
                // advances.
                if (list_avg1.Count > 0 && list_avg2.Count > 0)
                {
                    double lastdx = dx;
                    dx = i * BarWidth + tenthBarWidth;
                    if (lastdx >= 0 && dx >= 0)
                    {
                        if (SIdx < list_avg1.Count)
                        {
                            dy = GetTechLineY(tmpy, UnitHeight_last);
                            myPathFigure.Segments.Add(new LineSegment(new Point(dx, dy), true));
                        }
                        if (SIdx < list_avg2.Count)
                        {
                            dy = GetTechLineY(tmpy2, UnitHeight_last);
                            myPathFigure2.Segments.Add(new LineSegment(new Point(dx, dy), true));
                        }
                    }
                    else
                    {
                        if (SIdx < list_avg1.Count)
                        {
                            dy = GetTechLineY(tmpy, UnitHeight_last);
                            myPathFigure.StartPoint = new Point(dx, dy);
                        }
                        if (SIdx < list_avg2.Count)
                        {
                            dy = GetTechLineY(tmpy2, UnitHeight_last);
                            myPathFigure2.StartPoint = new Point(dx, dy);
                        }

                    }

                    if (SIdx < list_avg3.Count)
                    {
                        DrawD_F(realBarWidth, tmpMax, BarWidth * i, list_avg3[SIdx] * UnitHeight_last);
                    }
                }
                SIdx += 1;
            }
        }

        /// <summary>
        /// Adds one closed rectangle, dwidth wide, spanning y = dh to y = dh - dy at x = dx.
        /// Example: dx 40, dh 200, dy 30 and width 6 give corners (40,200), (40,170), (46,170),
        /// (46,200). Positive dy goes to the up geometry, negative to the down one, and zero adds
        /// no figure. The first edge is not stroked, but the closed figure is still filled.
        /// </summary>
        private void DrawD_F(double dwidth, double dh, double dx, double dy)
        {
            PathFigure pthfigure = new PathFigure();
            if (dwidth < 0.5)
            {
                dwidth = 0.5;
            }

            pthfigure.StartPoint = new Point(dx, dh);
            pthfigure.Segments.Add(new LineSegment(new Point(dx, dh - dy), false));
            pthfigure.Segments.Add(new LineSegment(new Point(dx + dwidth, dh - dy), true));
            pthfigure.Segments.Add(new LineSegment(new Point(dx + dwidth, dh), true));

            pthfigure.IsClosed = true;
            if (dy > 0)
                myPathGeometryUp.Figures.Add(pthfigure);
            else if (dy < 0)
                myPathGeometryDn.Figures.Add(pthfigure);
        }


        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem2, infoItem3, infoItem4 };
        }

        /// <summary>
        /// Integer rows bind directly to avg_day1..3 with a minimum of 1 and color rows to the line
        /// paths, so edits reach TC_GetParameter.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>
            {   
                SettingLabelString(Func.GetResource("TechLine.MACD.k01", "DIF").ToString()),
                SettingBindingInteger(avg_day1, Func.GetResource("TechLine.MACD.k04", "LongPeriod").ToString(), 1, int.MaxValue),
                SettingBindingInteger(avg_day2, Func.GetResource("TechLine.MACD.k05", "ShortPeriod").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPath, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                SettingLabelString(Func.GetResource("TechLine.MACD.k02", "DIF").ToString()),
                SettingBindingInteger(avg_day3, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPath2, Func.GetResource("TechLine.Avg.k02", "Color").ToString())
            };
        }

        /// <summary>
        /// A value stays blank while idx is below its item's period minus one; a period of 26
        /// leaves bars 0 to 24 blank. drawPath3's stroke, and with it infoItem4's color, follows
        /// the histogram sign, and a zero keeps the previous color. An idx outside the bars changes
        /// nothing.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            if (0 <= idx && idx < TotalBarCount)
            {
                if (idx < list_avg1.Count)
                {
                    infoItem2.C0 = idx < avg_day1.Value - 1 ? "" : TransValueFormat(list_avg1[idx]);
                }
                if (idx < list_avg2.Count)
                {
                    infoItem3.C0 = idx < avg_day2.Value - 1 ? "" : TransValueFormat(list_avg2[idx]);
                }
                if (idx < list_avg3.Count)
                {
                    infoItem4.C0 = idx < avg_day3.Value - 1 ? "" : TransValueFormat(list_avg3[idx]);

                    if (list_avg3[idx] > 0)
                    {
                        drawPath3.Stroke = drawPathUp.Stroke;
                    }
                    else if (list_avg3[idx] < 0)
                    {
                        drawPath3.Stroke = drawPathDn.Stroke;
                    }
                }
            }
        }

        /// <summary>
        /// The date text is cleared only while this control takes hit testing.
        /// </summary>
        private void clearInfo()
        {
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            infoItem4.C0 = "";
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
