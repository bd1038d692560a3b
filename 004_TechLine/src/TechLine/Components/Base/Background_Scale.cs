/*
 * Draws a vertical value axis for one chart row: evenly spaced text labels plus a path of major
 * and half-step minor tick marks on a canvas placed behind the other children. TC_DrawScale gets
 * the incoming max and min. It rounds them out to tidy tick steps with nicenum, reports any
 * widened range back to mainCtrl, and derives the label count from the control height. It caches
 * height, range and count in fields, so later calls recompute only what changed. moveOrder reuses
 * the resulting m_max, m_min and m_height to turn prices into vertical positions for tag controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using TechLine.Controller;
using System.Windows.Data;

namespace TechLine.Components.Base
{
    /// <summary>
    /// Axis control whose labels and ticks are rebuilt on every TC_DrawScale call; TC_SetComponent
    /// needs mainCtrl to be set, and TC_DrawScale returns at once while it is null.
    /// </summary>
    public class Background_Scale : BaseScale
    {
        #region member variable

        /// <summary>
        /// Holds the labels and the tick path; inserted at child index 0 so it sits underneath
        /// anything else in the control.
        /// </summary>
        Canvas Scale_Canvas = new Canvas();

        /// <summary>
        /// path
        /// </summary>
        private Path drawPath = new Path();

        /// <summary>
        /// PathFigure
        /// </summary>
        private PathFigure myPathFigure = new PathFigure();

        private PathGeometry myPathGeometry = new PathGeometry();

        /// <summary>
        /// Label
        /// </summary>
        List<Label> infoList = new List<Label>();

        /// <summary>
        /// control
        /// </summary>
        List<UserControl> TagList = new List<UserControl>();
        /// <summary>
        /// Height used for the last label-count calculation; the count is recomputed from the
        /// height only when ActualHeight differs from this.
        /// </summary>
        private double m_oldH;
        /// <summary>
        /// Number of labels, which is one more than the number of intervals; every draw forces it
        /// to at least 2 so the interval divisions never divide by zero.
        /// </summary>
        private int m_count;

        #endregion
        #region member function

        /// <summary>
        /// Target pixel spacing between labels; a 300-pixel-high axis gives 300 / 25 = 12, made odd
        /// as 11.
        /// </summary>
        protected static int scale_interval = 25;

        /// <summary>
        /// Span max - min from the last range recalculation; a change here sets the flag that
        /// triggers re-rounding and recounting.
        /// </summary>
        double m_maxmin = 0;

        /// <summary>
        /// 建構函式
        /// </summary>
        public Background_Scale()
        {
            this.drawPath.StrokeThickness = 1;

            // The figure is attached once here, so TC_DrawScale only has to clear and refill its
            // segments.
            myPathGeometry.Figures.Add(myPathFigure);
            this.drawPath.Data = myPathGeometry;

            this.Children.Insert(0, Scale_Canvas);

            setCanvasBinding(Scale_Canvas);

            // Starting at zero makes the first real TC_DrawScale call see a changed range.
            m_max = 0;
            m_min = 0;
        }
        /// <summary>
        /// Label count from the most recent TC_DrawScale, 0 before the first draw.
        /// </summary>
        public override int TC_ScaleCount
        {
            get
            {                
                return m_count;
            }
        }

        /// <summary>
        /// 關閉技術圖
        /// </summary>
        public override void TC_Close()
        {
            // After the fields are set to null here, TC_DrawScale and TC_ClearView would
            // dereference them, so neither may run after closing.
            base.TC_Close();

            Scale_Canvas.Children.Clear();
            Scale_Canvas = null;

            myPathFigure.Segments.Clear();
            myPathFigure = null;
            myPathGeometry = null;
            drawPath = null;
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();

            Scale_Canvas.Children.Clear();
            // Resetting the cached range forces the next TC_DrawScale to take the range-changed
            // path.
            m_max = 0;
            m_min = 0;
        }

        /// <summary>
        /// 設定component
        /// </summary>
        /// <param name="type">line type</param>
        public override void TC_SetComponent(int type, string param)
        {
            this.line_type = type;

            // Ties the tick path colour to the global chart border colour, so it follows later
            // setting changes without a redraw.
            mainCtrl.TC_SetGlobalBinding(this.drawPath, Shape.StrokeProperty, GlobalSettingKey.ChartBorderColor, null);            
        }

        /// <summary>
        /// draw background
        /// </summary>
        public override void TC_DrawScale(double max, double min, int count)
        {
            if (this.mainCtrl == null)
            {
                return;
            }

            // Labels and ticks are rebuilt from scratch each call, so leftovers must be cleared
            // before any early return.
            Scale_Canvas.Children.Clear();
            myPathFigure.Segments.Clear();

            this.infoList.Clear();

            // An all-zero or inverted range draws nothing; this also keeps nicenum from receiving
            // a zero or negative span later.
            if ((max == 0 && min == 0)|| min > max)
            {
                return;
            }

            bool flag = false;

            //check scale height                   
            if (m_oldH != this.ActualHeight)
            {
                m_oldH = this.ActualHeight;

                // The cast binds to ActualHeight before dividing, so this is integer division.
                // Even results drop by one so the middle label can sit exactly halfway, and the
                // result is floored at 2. Example: a height of 40 gives 1, which becomes 2.
                int value = (int)this.ActualHeight / scale_interval;
                if (value % 2 == 0)
                {
                    value--;
                }

                if (value < 2)
                {
                    value = 2;
                }

                m_count = value;

                flag = true;
            }
            else if (m_count == 2)
            {
                m_count = (int)this.ActualHeight / scale_interval;
                flag = true;
            }

            //when max = min
            if (max == min)
            {
                // A flat range is widened by a quarter of its magnitude, for example 100/100 to
                // 125/75. The widened bounds are handed to mainCtrl with a redraw request, and
                // nothing is drawn here.
                max += Math.Abs(max) / 4;
                min -= Math.Abs(min) / 4;
                this.mainCtrl.TC_SetScaleMax(this.TC_row, max);
                this.mainCtrl.TC_SetScaleMin(this.TC_row, min);

                this.mainCtrl.ReDrawChart(this.TC_row);
                return;
            }


            decimal stepPrice = 0;

            //check max , min
            if (m_max != max || m_min != min)
            {
                m_max = max;
                m_min = min;

                if (m_maxmin != (max - min))
                {
                    m_maxmin = max - min;
                    flag = true;
                }

                // The range is rounded and recounted only when the span or the height changed and
                // there is room for more than two labels.
                if (flag && m_count > 2)
                {
                    // The value is scaled by 10^10 before TC_ValueFormat, the same scaling used
                    // for line_type 0 labels below. A "/" in the result selects the
                    // whole-plus-fraction branch.
                    double val = (double)((decimal)m_min * 10000000000);
                    var tmp_min = mainCtrl.TC_ValueFormat(val, this.line_type, TC_Decimal);
                    double tickspacing = 0;

                    //特殊畫法 NNN     
                    if (tmp_min.IndexOf("/") > 0)
                    {
                        //取得整數, 分數
                        int start = tmp_min.IndexOf(" ");
                        int end = tmp_min.IndexOf("/");
                        int valmin = 0;

                        if (start > 0)
                        {
                            int.TryParse(tmp_min.Substring(0, start), out valmin);
                        }
                        int valmin1 = int.Parse(tmp_min.Substring(start + 1, end - start - 1));
                        int valmin2 = int.Parse(tmp_min.Substring(end + 1));

                        //max取得整數, 分數
                        val = (double)((decimal)m_max * 10000000000);
                        var tmp_max = mainCtrl.TC_ValueFormat(val, this.line_type, TC_Decimal);
                        start = tmp_max.IndexOf(" ");
                        end = tmp_max.IndexOf("/");
                        int valmax = 0;

                        if (start > 0)
                        {
                            int.TryParse(tmp_max.Substring(0, start), out valmax);
                        }
                        int valmax1 = int.Parse(tmp_max.Substring(start + 1, end - start - 1));
                                                
                        // The span is measured in denominator units, and the min's denominator is
                        // used for both ends. Example: 12 3/8 to 13 1/8 gives (13 - 12) * 8 + (1 -
                        // 3) = 6 eighths, which rounds to a tick of 1 eighth.
                        m_maxmin = (valmax - valmin) * valmin2 + (valmax1 - valmin1);

                        double range = nicenum(m_maxmin, false);

                        tickspacing = nicenum(range / 8, true);

                        m_max = (double)(valmax) + Math.Ceiling((double)(valmax1) / tickspacing) * tickspacing / valmin2;
                        m_min = (double)(valmin) + Math.Floor((double)(valmin1) / tickspacing) * tickspacing / valmin2;

                        // The tick is converted back from denominator units to a plain value: 1
                        // eighth becomes 0.125.
                        tickspacing /= valmin2;
                        stepPrice = (decimal)tickspacing;
                    }
                    else
                    {
                        // Example: max 103.7 and min 98.2 give a span of 5.5. nicenum(5.5, false)
                        // is 10, and 10 / 8 = 1.25 rounds to a tick of 1, so the bounds snap
                        // outward to 104 and 98.
                        double range = nicenum(m_maxmin, false);
                        tickspacing = nicenum(range / 8, true);
                                                
                        stepPrice = (decimal)tickspacing;

                        //calculate new max/min
                        m_max = Math.Ceiling(max / tickspacing) * tickspacing;
                        m_min = Math.Floor(min / tickspacing) * tickspacing;
                    }

                    //set max/min
                    if (m_max > max)
                    {
                        this.mainCtrl.TC_SetScaleMax(this.TC_row, m_max);
                    }

                    if (m_min < min)
                    {
                        this.mainCtrl.TC_SetScaleMin(this.TC_row, m_min);
                    }

                    //calculate count
                    #region calculate count

                    m_maxmin = m_max - m_min;

                    m_count = 1;
                    // Bounds and tick are converted to integers at TC_Decimal places so repeated
                    // addition does not drift. A tick that rounds to 0 is forced to 1 unit so the
                    // loop ends. Example: 9800 to 10400 in steps of 100 gives m_count 7.
                    double tmp_dec = Math.Pow(10, TC_Decimal);
                    Int64 m_min_n, tickspacing_n, m_max_n;
                    m_min_n = Convert.ToInt64(m_min * tmp_dec);
                    tickspacing_n = Convert.ToInt64(tickspacing * tmp_dec);
                    if (tickspacing > 0 && tickspacing_n == 0)
                    {
                        tickspacing_n = 1;
                    }
                    m_max_n = Convert.ToInt64(m_max * tmp_dec);

                    while (true)
                    {
                        m_min_n += tickspacing_n;

                        if (m_min_n > m_max_n || tickspacing_n <= 0)
                        {
                            break;
                        }

                        m_count++;
                    }

                    #endregion

                }
            }

            if (m_count < 2)
            {
                m_count = 2;
            }

            #region draw scale

            // Both branches set the step to the cached span divided by the number of intervals,
            // for example 6 / (7 - 1) = 1.
            if (stepPrice == decimal.Zero)
            {
                stepPrice = (decimal)m_maxmin / (decimal)(m_count - 1);
            }
            else
            {
                stepPrice = (decimal)m_maxmin / (decimal)(m_count - 1);
            }

            m_height = this.ActualHeight;
            // Labels are spread over the full height, with label i sitting i * unitHeight pixels
            // above the bottom.
            double unitHeight = m_height / (double)(m_count - 1);

            Binding myBinding = new Binding(GlobalSettingKey.ChartFontColor.ToString());
            myBinding.Source = mainCtrl.TC_GlobalSetDB;

            for (int i = 0; i < m_count; i++)
            {
                Label itemInfo = new Label();

                itemInfo.SetBinding(Label.ForegroundProperty, myBinding);
                
                itemInfo.FontSize = 11;
                if (Scale_Canvas.ActualWidth > 5)
                    itemInfo.Width = Scale_Canvas.ActualWidth - 5;
                itemInfo.MinHeight = 25;
                itemInfo.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                // On a left-side axis the labels are right-aligned so they hug the chart edge.
                if (mainCtrl.TC_isLeftScalse)
                {
                    itemInfo.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;

                }

                if (this.line_type == 0)
                {
                    double val = (double)((((decimal)m_min) + stepPrice * i) * 10000000000);
                    itemInfo.Content = mainCtrl.TC_ValueFormat(val, this.line_type, TC_Decimal);
                }
                else
                {
                    // Non-zero line types choose decimals from the incoming span: above 4 gives 0
                    // decimals, above 0.4 gives 1, otherwise 2.
                    int dec = 0;
                    if (max - min > 4)
                    {
                        dec = 0;
                    }
                    else if ((max - min) > 0.4)
                    {
                        dec = 1;
                    }
                    else
                    {
                        dec = 2;
                    }

                    itemInfo.Content = mainCtrl.TC_ValueFormat((double)((decimal)m_min + stepPrice * i), this.line_type, dec);
                }

                double bottom = unitHeight * i;

                // The label is shifted down by about half its 25-pixel minimum height so its text
                // centres on the tick.
                Canvas.SetBottom(itemInfo, bottom - 12);

                // The first tick opens the figure. Later ones use unstroked segments as moves,
                // then draw a 2-pixel minor tick halfway down the interval and a 4-pixel major
                // tick. Everything is drawn from the edge facing the chart.
                if (i == 0)
                {
                    if (mainCtrl.TC_isLeftScalse)
                    {
                        myPathFigure.StartPoint = new Point(Scale_Canvas.ActualWidth, bottom);
                        myPathFigure.Segments.Add(new LineSegment(new Point(Scale_Canvas.ActualWidth - 4, bottom), true));                        
                    }
                    else
                    {
                        myPathFigure.StartPoint = new Point(0, bottom);
                        myPathFigure.Segments.Add(new LineSegment(new Point(4, bottom), true));
                    }
                }
                else
                {
                    if (!mainCtrl.TC_isLeftScalse)
                    {
                        myPathFigure.Segments.Add(new LineSegment(new Point(0, bottom - unitHeight / 2), false));
                        myPathFigure.Segments.Add(new LineSegment(new Point(2, bottom - unitHeight / 2), true));
                        myPathFigure.Segments.Add(new LineSegment(new Point(0, bottom), false));
                        myPathFigure.Segments.Add(new LineSegment(new Point(4, bottom), true));
                    }
                    else
                    {
                        myPathFigure.Segments.Add(new LineSegment(new Point(Scale_Canvas.ActualWidth, bottom - unitHeight / 2), false));
                        myPathFigure.Segments.Add(new LineSegment(new Point(Scale_Canvas.ActualWidth - 2, bottom - unitHeight / 2), true));
                        myPathFigure.Segments.Add(new LineSegment(new Point(Scale_Canvas.ActualWidth, bottom), false));
                        myPathFigure.Segments.Add(new LineSegment(new Point(Scale_Canvas.ActualWidth - 4, bottom), true));
                    }
                }

                Scale_Canvas.Children.Add(itemInfo);
                infoList.Add(itemInfo);
            }

            // Adding the path after the labels puts the ticks on top of them.
            Scale_Canvas.Children.Add(drawPath);            

            // tItem is placed by the linear mapping (value - min) / (max - min) * height, lifted 7
            // pixels.
            if (Item_Canvas.Children.Contains(tItem))
            {
                double canvasTop = this.m_height / (m_max - m_min) * (this.m_oldItemVal - m_min);
                Canvas.SetBottom(tItem, canvasTop + 7);
            }            

            #endregion
        }

        /// <summary>
        /// 移動Control
        /// </summary>
        public void moveOrder(int type = 0)
        {
            // Nothing is positioned without a main bar and an order control, or before a usable
            // non-flat range exists, because the mapping divides by m_max - m_min.
            if (mainCtrl.TC_GetMainKBar(0) == null)
            {
                return;
            }

            if (this.mainCtrl.TC_OrderCtrl == null)
            {
                return;
            }

            //更改委買委賣控制項的位置
            if (this.m_max == 0 && this.m_min == 0)
            {
                return;
            }

            if (m_max == m_min)
            {
                return;
            }

            for (int i = 0; i < TagList.Count; i++)
            {
                if (TagList[i].GetType() == typeof(TagItem))
                {
                    TagItem myTagItem = TagList[i] as TagItem;

                    //重畫前一根Lastprice
                    if (myTagItem != this.infoItem && myTagItem != tItem)
                    {
                        if (myTagItem.text_value.Text != "")
                        {
                            // The price converts to a top offset as ActualHeight - m_height *
                            // (price - min) / (max - min). Example: height 200, range 100 to 110,
                            // price 105 gives 100.
                            double m_price = myTagItem.TxtValue;
                            //重排x,y
                            double tmp_bottom = this.ActualHeight - this.m_height / (this.m_max - this.m_min) * (m_price - this.m_min);

                            //調整位置
                            if (Canvas.GetTop(myTagItem) != tmp_bottom - 7 && myTagItem.Tag != null)
                            {
                                Canvas.SetTop(myTagItem, tmp_bottom - 7);
                                Canvas.SetTop(myTagItem.Tag as UserControl, tmp_bottom - 8);
                            }
                        }
                    }
                }
                else
                {
                    //找出對應的順序
                    object obj = TagList[i].Tag;

                    if (obj != null)
                    {
                        // For other controls, Tag holds the price as text, which must parse as a
                        // double.
                        double order_value = double.Parse(obj.ToString());
                        double order_top = this.ActualHeight - this.m_height / (this.m_max - this.m_min) * (order_value - this.m_min);

                        if (Canvas.GetTop(TagList[i]) != order_top - 7)
                        {
                            //委買委賣Control超出邊界
                            if (order_top < 0)
                            {
                                Canvas.SetTop(TagList[i], -20);
                            }
                            else if (order_top > this.ActualHeight)
                            {
                                Canvas.SetTop(TagList[i], this.ActualHeight);
                            }
                            else
                            {
                                Canvas.SetTop(TagList[i], order_top - 7);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits x into a mantissa in [1, 10) and a power of ten, then picks 1, 2, 5 or 10. With
        /// round set it takes the nearest value using thresholds 1.5, 3 and 7; otherwise it takes
        /// the smallest value that is at least the mantissa. Example: 1.25 rounds to 1, while 5.5
        /// unrounded becomes 10. Callers pass positive spans.
        /// </summary>
        private double nicenum(double x, bool round)
        {
            double expv = Math.Floor(Math.Log10(x));
            double yval = x / Math.Pow(10, expv);
            double val;

            if (round)
            {
                //round to nearest 1,2,5 and 10
                if (yval < 1.5)
                {
                    val = 1;
                }
                else if (yval < 3)
                {
                    val = 2;
                }
                else if (yval < 7)
                {
                    val = 5;
                }
                else
                {
                    val = 10;
                }
            }
            else
            {
                // round to nearest 1,2,5 and 10
                if (yval <= 1.0)
                {
                    val = 1;
                }
                else if (yval <= 2.0)
                {
                    val = 2;
                }
                else if (yval <= 5.0)
                {
                    val = 5;
                }
                else
                {
                    val = 10;
                }
            }

            val *= Math.Pow(10, expv);

            return val;
        }

        /// <summary>
        /// Factors n by trial division into m_count, replacing m_count with a factor no larger than
        /// it. Example: with m_count 11 and n 12, the factor 2 repeats, giving fac 4 and leaving n
        /// at 3, so m_count becomes 4. A prime n not above m_count replaces it directly.
        /// </summary>
        private void trial_divisio_fac(int n)
        {
            int fac = m_count;
            bool flag = false;

            for (int i = 2; i < n; i++)
            {
                bool sign = false;

                // Divides out each factor i repeatedly; n shrinking also shortens the outer loop
                // bound.
                while (n != i)
                {
                    if (n % i != 0)
                    {
                        break;
                    }

                    // A repeated factor multiplies fac and a new larger one replaces it. A factor
                    // above m_count stops the search and keeps fac.
                    if (i <= m_count)
                    {
                        if (flag)
                        {
                            if (sign)
                            {
                                fac *= i;
                            }
                            else if (i > fac)
                            {
                                fac = i;
                            }
                        }
                        else
                        {
                            fac = i;
                            flag = true;
                        }
                    }
                    else
                    {
                        m_count = fac;
                        return;
                    }

                    sign = true;
                    n = n / i;
                }
            }

            // After the loop, fac is used if it beats the remaining cofactor; otherwise a
            // remaining n no larger than m_count is used.
            if (fac < m_count && fac > n)
            {
                m_count = fac;
            }
            else if (n <= m_count)
            {
                m_count = n;
            }
        }

        #endregion
    }
}
