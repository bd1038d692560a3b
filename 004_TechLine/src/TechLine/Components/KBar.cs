/*
 * Draws candlestick or open-high-low-close bars for the visible bar range of a price chart, and
 * fills the info panel for the bar under the cursor. TC_SetComponent reads a comma-separated
 * parameter string and the global settings to choose the bar style and the fill bindings.
 * TC_SetTechData and TC_SetRealTimeData keep TC_viewMax and TC_viewMin up to date. TC_DrawTech and
 * TC_RedrawLastBar call DrawData, which clears the three shared geometries (flat, up, down) and
 * calls drawKbar for each visible bar. drawKbar records each bar's screen y coordinates in
 * listPointY, and DrawData then places the max/min tags and the last-price scale item. TC_ShowInfo
 * reads listPointY to place the cursor, so it relies on DrawData having run for the current view.
 */
using I4Framework;
using TechLine.Components.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using static I4Framework.Define;
using TechLine.Controller;

namespace TechLine.Components
{
    public class KBar : BaseControl
    {
        /// <summary>
        /// Body width after removing BarGap on both sides, clamped to at least 0.5 by TC_DrawTech
        /// before each draw.
        /// </summary>
        private double realBarWidth;
        /// <summary>
        /// Divisor that turns the raw Int64 bar prices into the scaled values compared with
        /// TC_viewMax and TC_viewMin.
        /// </summary>
        const double TEN_BILLION = ClassLibrary.Quote.QuoteStaticInfo.DecFormatMutiple;
        /// <summary>
        /// Bar style: 0 binds the body fills to the up/down/flat colors, 2 draws open/close ticks
        /// instead of bodies, and any other value draws hollow bodies with a transparent fill.
        /// </summary>
        private int m_oldtype;
        /// <summary>
        /// Static, so every KBar instance shares whichever value was written last.
        /// </summary>
        private static bool m_showMinMax;
        private static bool m_isShowTag = false;
        /// <summary>
        /// Number of visible bars, copied from ViewBarCount at the start of TC_DrawTech.
        /// </summary>
        private int m_count;
        /// <summary>
        /// 比較 L_price 用
        /// </summary>
        private Int64 l_price;

        /// <summary>
        /// Reports true, so only one instance of this component is expected per chart.
        /// </summary>
        public override bool TC_IsOnlyOne
        {
            get { return true; }
        }

        /// <summary>
        /// Ignores idx and builds four "title : value" lines from the open, high, low and close
        /// info items, using whatever TC_ShowInfo last stored in them; the change item is left out.
        /// </summary>
        public override string TC_GetInfo(int idx)
        {
            string t = (infoItem2.text_title.Text + " : " + infoItem2.C0 + "\n");
            t += (infoItem3.text_title.Text + " : " + infoItem3.C0 + "\n");
            t += (infoItem4.text_title.Text + " : " + infoItem4.C0 + "\n");
            t += (infoItem5.text_title.Text + " : " + infoItem5.C0);
            return t;
        }

        /// <summary>
        /// Info panel entries; infoItem6 carries the change from the previous close and gets no
        /// title in the constructor.
        /// </summary>
        InfoItem infoItem2 = new InfoItem();//open
        InfoItem infoItem3 = new InfoItem();//high
        InfoItem infoItem4 = new InfoItem();//low
        InfoItem infoItem5 = new InfoItem();//close
        InfoItem infoItem6 = new InfoItem();//change
        /// <summary>
        /// drawPath1..3 and drawPathChange are never added to the canvas; they only carry the
        /// stroke color that ChangeInfoItemColor assigns to their info items.
        /// </summary>
        Path drawPath1 = new Path();
        Path drawPath2 = new Path();
        Path drawPath3 = new Path();
        /// <summary>
        /// These three paths sit on Tech_Canvas, and each one renders one of the geometries below.
        /// </summary>
        Path drawPathPar = new Path();
        Path drawPathUp = new Path();
        Path drawPathDn = new Path();
        Path drawPathChange = new Path();
        /// <summary>
        /// Rebuilt from scratch on every DrawData call, with one or two figures added per bar.
        /// </summary>
        PathGeometry myPathGeometryPar = new PathGeometry();
        PathGeometry myPathGeometryUp = new PathGeometry();
        PathGeometry myPathGeometryDn = new PathGeometry();
        /// <summary>
        /// One DataPoint of screen y values for each bar that drawKbar processes, in order from
        /// ViewBarIndex.
        /// </summary>
        List<DataPoint> listPointY = new List<DataPoint>();

        /// <summary>
        /// Titles come from resources with single-letter fallbacks. The paths are not hit-testable,
        /// so mouse input passes through to the chart. Strokes and fills are bound later in
        /// TC_SetComponent.
        /// </summary>
        public KBar()
        {
            ChartType = CHART_TYPE.PRICE;
            infoItem2.text_title.Text = Func.GetResource("TechLine.KBar.Open", "O").ToString();//開盤價
            infoItem3.text_title.Text = Func.GetResource("TechLine.KBar.High", "H").ToString();//最高價
            infoItem4.text_title.Text = Func.GetResource("TechLine.KBar.Low", "L").ToString();//最低價
            infoItem5.text_title.Text = Func.GetResource("TechLine.KBar.Close", "C").ToString();//收盤價
            infoItem2.line_type = 0;
            infoItem3.line_type = 0;
            infoItem4.line_type = 0;
            infoItem5.line_type = 0;
            infoItem6.line_type = 0;

            drawPathPar.StrokeThickness = 1;
            drawPathUp.StrokeThickness = 1;
            drawPathDn.StrokeThickness = 1;

            drawPathPar.IsHitTestVisible = false;
            drawPathUp.IsHitTestVisible = false;
            drawPathDn.IsHitTestVisible = false;

            drawPathPar.Data = myPathGeometryPar;
            drawPathUp.Data = myPathGeometryUp;
            drawPathDn.Data = myPathGeometryDn;

            Tech_Canvas.Children.Add(drawPathPar);
            Tech_Canvas.Children.Add(drawPathUp);
            Tech_Canvas.Children.Add(drawPathDn);
        }

        /// <summary>
        /// Picks the up color when price1 is above price2, the down color when it is below, and the
        /// flat color when they are equal; for example, high 105 against open 100 gets the up
        /// color.
        /// </summary>
        private void ChangeInfoItemColor(Path infoPath, Int64 price1, Int64 price2)
        {
            if (price1 == price2)
            {
                base.SetGlobalBinding(infoPath, Shape.StrokeProperty, GlobalSettingKey.ChartParColor);
            }
            else
                if (price1 > price2)
                {
                    base.SetGlobalBinding(infoPath, Shape.StrokeProperty, GlobalSettingKey.ChartUpColor);
                }
                else
                    if (price1 < price2)
                    {
                        base.SetGlobalBinding(infoPath, Shape.StrokeProperty, GlobalSettingKey.ChartDnColor);
                    }
        }

        /// <summary>
        /// Expects the layout written by TC_GetParameter: three brushes, then style, min/max flag
        /// and tag flag. The three brush fields are ignored, and at least four fields are needed
        /// before anything is parsed.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            bool __minMax = false;
            bool __isShowTag = false;
            if (param != "")
            {
                string[] t_param = param.Split(',');
                if (t_param.Count() >= 4)
                {
                    try
                    {
                        // If this parse throws, the error is logged, m_oldtype keeps its previous
                        // value and both flags stay false.
                        m_oldtype = int.Parse(t_param[3]);
                        if (t_param.Count() > 4)
                        {
                            if (t_param[4] == "1")
                            {
                                __minMax = true;
                            }

                            if (t_param.Count() > 5 && t_param[5] == "1")
                            {
                                __isShowTag = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    }
                }
            }
            TC_TechName = "KBAR";
            // Stored global settings take priority; the parsed values are only the defaults passed
            // in for keys that have no stored value.
            m_showMinMax = (Boolean)base.GetGlobalValue(GlobalSettingType.BooleanProperty, GlobalSettingKey.KbarMinMax, __minMax);
            m_oldtype = (int)base.GetGlobalValue(GlobalSettingType.IntegerProperty, GlobalSettingKey.KbarType, m_oldtype);
            m_isShowTag = (Boolean)base.GetGlobalValue(GlobalSettingType.BooleanProperty, GlobalSettingKey.KbarLastPrice, __isShowTag);

            // Each info item takes its color from a path, so recoloring that path in
            // ChangeInfoItemColor recolors the item.
            infoItem2.SetPathColorBinding(drawPathPar);
            infoItem3.SetPathColorBinding(drawPath1);
            infoItem4.SetPathColorBinding(drawPath2);
            infoItem5.SetPathColorBinding(drawPath3);
            infoItem6.SetPathColorBinding(drawPathChange);

            SetGlobalBinding(drawPathPar, Shape.StrokeProperty, GlobalSettingKey.ChartParColor);
            SetGlobalBinding(drawPathUp, Shape.StrokeProperty, GlobalSettingKey.ChartUpColor);
            SetGlobalBinding(drawPathDn, Shape.StrokeProperty, GlobalSettingKey.ChartDnColor);

            // Style 0 fills bodies with the direction colors; every other style uses a transparent
            // fill, which leaves bodies hollow.
            if (m_oldtype == 0)
            {
                SetGlobalBinding(drawPathPar, Shape.FillProperty, GlobalSettingKey.ChartParColor);
                SetGlobalBinding(drawPathUp, Shape.FillProperty, GlobalSettingKey.ChartUpColor);
                SetGlobalBinding(drawPathDn, Shape.FillProperty, GlobalSettingKey.ChartDnColor);
            }
            else
            {
                drawPathPar.Fill = Brushes.Transparent;
                drawPathUp.Fill = Brushes.Transparent;
                drawPathDn.Fill = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Produces the six-field string that TC_SetComponent parses; the brushes are written out
        /// as text but are not read back.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2},{3},{4},{5}", drawPathPar.Stroke, drawPathUp.Stroke, drawPathDn.Stroke, m_oldtype, (m_showMinMax == true ? 1 : 0), (m_isShowTag == true ? 1 : 0));
        }

        /// <summary>
        /// Does nothing when no bars are visible. Example: BarWidth 7 and BarGap 1 give a body
        /// width of 5, while BarWidth 1.2 and BarGap 0.5 give 0.2, which is raised to 0.5.
        /// </summary>
        public override void TC_DrawTech()
        {
            m_count = ViewBarCount;
            if (m_count == 0)
                return;

            realBarWidth = BarWidth - 2 * BarGap;
            if (realBarWidth < 0.5)
                realBarWidth = 0.5;

            DrawData();
        }

        /// <summary>
        /// Nulls the drawing fields after base cleanup, and most members dereference them, so this
        /// has to be the last call on the instance.
        /// </summary>
        public override void TC_Close()
        {
            base.TC_Close();
            infoItem2 = null;
            infoItem3 = null;
            infoItem4 = null;
            infoItem5 = null;
            infoItem6 = null;
            drawPath1 = null;
            drawPath2 = null;
            drawPath3 = null;
            drawPathChange = null;
            listPointY.Clear();
            listPointY = null;

            myPathGeometryPar.Clear();
            myPathGeometryUp.Clear();
            myPathGeometryDn.Clear();

            myPathGeometryPar = null;
            myPathGeometryUp = null;
            myPathGeometryDn = null;

            drawPathPar = null;
            drawPathUp = null;
            drawPathDn = null;
        }

        /// <summary>
        /// Empties the geometries and removes the limit tags but leaves listPointY untouched.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            myPathGeometryPar.Clear();
            myPathGeometryUp.Clear();
            myPathGeometryDn.Clear();
            removeLimitTag();
        }

        /// <summary>
        /// Rebuilds all visible bars: it clears the geometries and listPointY, applies the current
        /// settings, draws each bar, then updates the scale item.
        /// </summary>
        private void DrawData()
        {
            myPathGeometryPar.Clear();
            myPathGeometryUp.Clear();
            myPathGeometryDn.Clear();
            listPointY.Clear();

            // The style is read again on every draw, so a settings change switches the fills
            // without another TC_SetComponent call.
            int __type = (int)base.GetGlobalValue(GlobalSettingType.IntegerProperty, GlobalSettingKey.KbarType, m_oldtype);
            if (m_oldtype != __type)
            {
                m_oldtype = __type;
                if (m_oldtype == 0)
                {
                    SetGlobalBinding(drawPathPar, Shape.FillProperty, GlobalSettingKey.ChartParColor);
                    SetGlobalBinding(drawPathUp, Shape.FillProperty, GlobalSettingKey.ChartUpColor);
                    SetGlobalBinding(drawPathDn, Shape.FillProperty, GlobalSettingKey.ChartDnColor);
                }
                else
                {
                    drawPathPar.Fill = Brushes.Transparent;
                    drawPathUp.Fill = Brushes.Transparent;
                    drawPathDn.Fill = Brushes.Transparent;
                }
            }
            // These defaults apply when no stored value exists, instead of the flags parsed in
            // TC_SetComponent.
            m_showMinMax = (Boolean)base.GetGlobalValue(GlobalSettingType.BooleanProperty, GlobalSettingKey.KbarMinMax, "TRUE");

            m_isShowTag = (Boolean)base.GetGlobalValue(GlobalSettingType.BooleanProperty, GlobalSettingKey.KbarLastPrice, "TRUE");

            // The max tag follows the up stroke color and the min tag follows the down stroke
            // color.
            VisibleLimitTag(m_showMinMax);
            setTagColor(drawPathUp.Stroke, LimitType.MAX);
            setTagColor(drawPathDn.Stroke, LimitType.MIN);

            // Each tag is placed once, on the first visible bar whose high or low equals the view
            // extreme.
            Boolean bmax = false;
            Boolean bmin = false;

            // A negative unit height falls back to 1.
            double unitY = this.UnitHeight;
            if (unitY < 0)
                unitY = 1;
            // Pixels per raw price unit, which drawKbar multiplies by raw Int64 price differences.
            double height_all = unitY / 10000000000;
            // Walks from ViewBarIndex over m_count bars and stops early at the first index outside
            // the loaded data.
            int __max = ViewBarIndex + m_count;
            int __idx = ViewBarIndex;
            int dx = 0;
            while (__idx < __max)
            {
                if (__idx < 0 || __idx > TotalBarCount - 1)
                    break;
                Int64 __open = GetBarData(__idx).Open;
                Int64 __high = GetBarData(__idx).High;
                Int64 __low = GetBarData(__idx).Low;
                Int64 __close = GetBarData(__idx).Close;
                double highY = GetTechLineY(__high, unitY);
                // The bar's left edge is BarWidth times its visible position, so bar 3 with
                // BarWidth 8 starts at x 24.
                drawKbar(realBarWidth, height_all, __open, __high, __low, __close, highY/*高低價y座標*/, BarWidth * dx);
                if (m_showMinMax)
                {
                    // This is an exact comparison of the scaled high with TC_viewMax, so no tag
                    // appears unless some visible bar matches it exactly.
                    if (bmax == false && __high / TEN_BILLION == TC_viewMax)
                    {
                        // The tag x is the bar center less BarGap; for example, dx 3, BarWidth 8
                        // and BarGap 1 give 8 × 3.5 − 1 = 27.
                        setMaxTag(TransValueFormat(__high), BarWidth * (dx + 0.5) - BarGap, highY);
                        bmax = true;
                    }
                    if (bmin == false && __low / TEN_BILLION == TC_viewMin)
                    {
                        setMinTag(TransValueFormat(__low), BarWidth * (dx + 0.5) - BarGap, GetTechLineY(__low, unitY));
                        bmin = true;
                    }
                }
                __idx++;
                dx++;
            }
            showScaleItem();
        }

        /// <summary>
        /// Adds a bar's figures to the flat, up or down geometry and appends its y coordinates to
        /// listPointY. highY is the screen y of the high, and dx is the bar's left x.
        /// </summary>
        private void drawKbar(double width, double height_all, Int64 open, Int64 high, Int64 low, Int64 close, double highY, double dx)
        {
            // When the four values sum to zero, nothing is drawn and no DataPoint is added.
            if (open + high + low + close == 0) return;
            //代入最高或最低做為OC
            if (open == 0)
            {
                open = Math.Max(high, close);
                if (open == 0)
                    open = Math.Max(high, low);
            }
            if (high == 0)
            {
                high = Math.Max(open, close);
                if (high == 0)
                    high = Math.Max(open, low);
            }
            if (low == 0)
            {
                low = Math.Max(high, close);
                if (low == 0)
                    low = Math.Max(high, open);
            }
            if (close == 0)
            {
                close = Math.Max(high, open);
                if (close == 0)
                    close = Math.Max(high, low);
            }
            // l_pfigure holds the wicks (or the vertical line in style 2), and l_pfigureT holds
            // the body outline or the open/close ticks.
            PathFigure l_pfigure = new PathFigure();//K棒
            PathFigure l_pfigureT = new PathFigure();//開收
            double l_height = (high - low) * height_all;//價B高度
            DataPoint l_dp = new DataPoint();

            // With high equal to low, a horizontal line the width of the bar is drawn at highY in
            // the flat geometry whatever the open and close, and every y in the DataPoint is
            // highY.
            if (high - low == 0)//這一天一字漲跌
            {
                l_dp.open = highY;
                l_dp.high = highY;
                l_dp.low = highY;
                l_dp.close = highY;
                l_pfigure.StartPoint = new Point(dx, highY);
                l_pfigure.Segments.Add(new LineSegment(new Point(dx + width, highY), true));
                myPathGeometryPar.Figures.Add(l_pfigure);
            }
            else
                if (high > low)//[注意] 有時會發生 high.low都是0的情形。
                {
                    // When the full range is taller than the canvas, the height is recomputed from
                    // the high down to the scale minimum plus CanvasBoundOffset.
                    if (l_height > this.Tech_Canvas.Height)
                    {
                        //高價在螢幕可見範圍外，重新計算高度
                        l_height = (high - (TC_scaleMin * TEN_BILLION)) * height_all + CanvasBoundOffset - 1;
                    }
                    // Example with l_height 50, high 110, low 100, open 102 and close 108: upper
                    // wick 50×2/10 = 10, body 50×6/10 = 30, lower wick 50×2/10 = 10. The close is
                    // then at highY+10, the open at highY+40 and the low at highY+50.
                    double offsetOC_H = l_height * (high - ((open > close) ? open : close)) / (high - low);
                    double offsetOC = l_height * Math.Abs(open - close) / (high - low);
                    double offsetOC_L = l_height * (((open < close) ? open : close) - low) / (high - low);
                    l_dp.high = highY;
                    if (open > close)//收低
                    {
                        l_dp.open = l_dp.high + offsetOC_H;
                        l_dp.close = l_dp.open + offsetOC;
                    }
                    else//收高
                    {
                        l_dp.close = l_dp.high + offsetOC_H;
                        l_dp.open = l_dp.close + offsetOC;
                    }
                    l_dp.low = l_dp.high + l_height;
                    // A zero-height body becomes 1, which the style-1 branch treats as "no body";
                    // a body that really is 1 pixel tall also takes that path.
                    if (offsetOC == 0)
                    {
                        offsetOC = 1;
                    }

                    // Style 2 draws a vertical high-low line with the open tick on the left and
                    // the close tick on the right. For a down bar the top of the body is the open,
                    // and for an up bar the top is the close.
                    if (m_oldtype == 2)
                    {
                        l_pfigure.StartPoint = new Point(dx + width / 2, highY);
                        l_pfigure.Segments.Add(new LineSegment(new Point(dx + width / 2, l_height + highY), true));
                        // An unstroked segment moves the pen back up to the top of the body
                        // without drawing.
                        l_pfigure.Segments.Add(new LineSegment(new Point(dx + width / 2, offsetOC_H + highY), false));

                        l_pfigureT.StartPoint = new Point(width / 2 + dx, offsetOC_H + offsetOC + highY);
                        if (open > close)
                        {
                            l_pfigure.Segments.Add(new LineSegment(new Point(dx, highY + offsetOC_H), true));
                            l_pfigureT.Segments.Add(new LineSegment(new Point(dx + width, highY + offsetOC_H + offsetOC), true));
                        }
                        else
                        {
                            l_pfigure.Segments.Add(new LineSegment(new Point(dx + width, highY + offsetOC_H), true));
                            l_pfigureT.Segments.Add(new LineSegment(new Point(dx, offsetOC_H + offsetOC + highY), true));
                        }
                    }
                    else
                    {
                        //上影線
                        if (offsetOC_H > 0)
                        {
                            l_pfigure.StartPoint = new Point(width / 2 + dx, highY);
                            l_pfigure.Segments.Add(new LineSegment(new Point(width / 2 + dx, highY + offsetOC_H), true));
                        }
                        // The body starts at its top-left corner and runs along its top edge, so a
                        // doji is left as this single line.
                        l_pfigureT.StartPoint = new Point(dx, offsetOC_H + highY);
                        l_pfigureT.Segments.Add(new LineSegment(new Point(dx, highY + offsetOC_H), false));
                        l_pfigureT.Segments.Add(new LineSegment(new Point(dx + width, highY + offsetOC_H), true));
                        //實體
                        if (offsetOC != 1)
                        {
                            l_pfigureT.Segments.Add(new LineSegment(new Point(dx + width, highY + l_height - offsetOC_L), true));
                            l_pfigureT.Segments.Add(new LineSegment(new Point(dx, l_height - offsetOC_L + highY), true));
                            l_pfigureT.IsClosed = true;
                        }
                        //下影線
                        if (offsetOC_L > 0)
                        {
                            if (offsetOC_H > 0)
                            {
                                l_pfigure.Segments.Add(new LineSegment(new Point(dx + width / 2, l_height - offsetOC_L + highY), false));
                            }
                            else
                            {
                                l_pfigure.StartPoint = new Point(width / 2 + dx, l_height - offsetOC_L + highY);
                            }
                            l_pfigure.Segments.Add(new LineSegment(new Point(width / 2 + dx, l_height + highY), true));
                        }
                    }

                    // The bar direction decides which geometry, and so which color binding,
                    // receives both figures.
                    if (open == close)
                    {
                        myPathGeometryPar.Figures.Add(l_pfigure);
                        myPathGeometryPar.Figures.Add(l_pfigureT);
                    }
                    else
                        if (open < close)
                        {
                            myPathGeometryUp.Figures.Add(l_pfigure);
                            myPathGeometryUp.Figures.Add(l_pfigureT);
                        }
                        else
                            if (open > close)
                            {
                                myPathGeometryDn.Figures.Add(l_pfigure);
                                myPathGeometryDn.Figures.Add(l_pfigureT);
                            }
                }
            listPointY.Add(l_dp);
        }

        /// <summary>
        /// Sends the last bar's close to the price scale as a "value" entry, with a "color" entry
        /// only when the close differs from the previous call. The colors are Green when the open
        /// is above the close, Red when it is below, and Gray when they are equal. An empty
        /// dictionary is sent when the tag is off or the last bar is out of view.
        /// </summary>
        private void showScaleItem()
        {
            Dictionary<string, string> items = new Dictionary<string, string>();
            if (m_isShowTag == true && TotalBarCount > 0 && IsLastBarInView)
            {
                KData bar = GetLastBarData(0);
                if (l_price != bar.Close)
                {
                    items.Add("value", TransValueFormat(bar.Close));
                    if (bar.Open > bar.Close)
                    {
                        items.Add("color", "Green");
                    }
                    else
                        if (bar.Open < bar.Close)
                        {
                            items.Add("color", "Red");
                        }
                        else
                        {
                            items.Add("color", "Gray");
                        }
                    l_price = bar.Close;
                }
                else
                {
                    items.Add("value", TransValueFormat(bar.Close));
                }
            }
            else
            {
                l_price = 0;
            }
            TC_ScaleInterface.TC_DrawItem(items);
        }

        /// <summary>
        /// Does nothing without bars. With isAdd the extremes are recomputed from MaxPrice and
        /// MinPrice; otherwise they are only widened by the last bar's high and low, never
        /// narrowed.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount == 0)
                return;

            if (isAdd)
            {
                TC_viewMax = MaxPrice / TEN_BILLION;
                TC_viewMin = MinPrice / TEN_BILLION;
            }
            else
            {
                KData bar = GetLastBarData(0);
                if (TC_viewMax < bar.High / TEN_BILLION)
                    TC_viewMax = bar.High / TEN_BILLION;
                if (TC_viewMin > bar.Low / TEN_BILLION)
                    TC_viewMin = bar.Low / TEN_BILLION;
            }
        }

        /// <summary>
        /// Redraws every visible bar, not just the last one, and skips the redraw when the canvas
        /// is empty, there is no data, or the scale is inverted.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            if (Tech_Canvas.Children.Count < 1 || TotalBarCount < 1 || TC_scaleMax < TC_scaleMin)
                return;
            DrawData();
        }

        /// <summary>
        /// refreshData is ignored, and the view extremes are always reset from MaxPrice and
        /// MinPrice.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            TC_viewMax = MaxPrice / TEN_BILLION;
            TC_viewMin = MinPrice / TEN_BILLION;
        }

        /// <summary>
        /// Offers six settings: three colors (labeled through the Volume resource keys), bar style,
        /// min/max tags and the last-price item.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>(
            new ParamControl[]{
                SettingBindingBrush(GlobalSettingKey.ChartUpColor, Func.GetResource("TechLine.Volume.k01", "Color").ToString()),
                SettingBindingBrush(GlobalSettingKey.ChartDnColor, Func.GetResource("TechLine.Volume.k02", "Color").ToString()),
                SettingBindingBrush(GlobalSettingKey.ChartParColor, Func.GetResource("TechLine.Volume.k03", "Color").ToString()),
                SettingBindingComboBox(GlobalSettingKey.KbarType, Func.GetResource("TechLine.KBar.k01", "BarType").ToString(), Func.GetResource("TechLine.KBar.k02", "").ToString()),
                //ShowMinMax
                SettingBindingBoolean(GlobalSettingKey.KbarMinMax, Func.GetResource("TechLine.KBar.k03", "ShowMinMax").ToString()),
                SettingBindingBoolean(GlobalSettingKey.KbarLastPrice, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            });
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>(new InfoItem[] { infoItem2, infoItem3, infoItem4, infoItem5, infoItem6 });
        }

        /// <summary>
        /// idx is an absolute bar index. The change is the close minus the previous close, or the
        /// close minus the open at index 0.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            if (idx < TotalBarCount && idx >= 0)
            {
                KData bar = GetBarData(idx);
                KData lastBar = idx == 0 ? GetBarData(idx) : GetBarData(idx - 1);
                if (TC_row == 0)
                {
                    List<Double> vs = new List<double>();
                    // __dx is the bar's visible position, which matches its listPointY index. The
                    // close y is sent only when no drawing line type is active (-1); 0.0 is sent
                    // past the end of the list, and a bar left of the view sends only x.
                    int __dx = idx - ViewBarIndex;
                    vs.Add(BarWidth * (__dx + 0.5) - BarGap);
                    if (TC_drawCtrl.TC_DrawLineType == -1)
                    {
                        if (__dx >= 0)
                        {
                            if (listPointY.Count > __dx)
                            {
                                vs.Add(listPointY[__dx].close);
                            }
                            else
                            {
                                vs.Add(0.0);
                            }
                        }
                    }
                    Func.SendMessage(this, MessageType.ChangeCursorY, vs, TC_mainCtrl.TC_MoveByBar);
                }
                infoItem2.C0 = TransValueFormat(bar.Open);
                infoItem3.C0 = TransValueFormat(bar.High);
                infoItem4.C0 = TransValueFormat(bar.Low);
                infoItem5.C0 = TransValueFormat(bar.Close);
                infoItem6.C0 = TransValueFormat(idx == 0 ? (bar.Close - bar.Open) : (bar.Close - lastBar.Close));
                // Parses the formatted change back to a number to choose the arrow; a zero change
                // gets no arrow.
                if (Convert.ToDouble(infoItem6.C0) > 0)
                    infoItem6.C0 = "▲" + infoItem6.C0;
                else
                    if (Convert.ToDouble(infoItem6.C0) < 0)
                        infoItem6.C0 = "▼" + infoItem6.C0;

                setDateInfo(bar.Date.ToString(), bar.Time);
                // Each OHLC color compares against the bar's open, while the change color compares
                // the close with the previous close, or with the open at index 0.
                ChangeInfoItemColor(drawPathChange, bar.Close, (idx == 0) ? bar.Open : lastBar.Close);
                ChangeInfoItemColor(drawPath1, bar.High, bar.Open);//最高
                ChangeInfoItemColor(drawPath2, bar.Low, bar.Open);//最低
                ChangeInfoItemColor(drawPath3, bar.Close, bar.Open);//收盤
                return;
            }
            clearInfo();
        }

        /// <summary>
        /// Blanks all five values; the date line is cleared only while the control is hit-test
        /// visible.
        /// </summary>
        private void clearInfo()
        {
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            infoItem4.C0 = "";
            infoItem5.C0 = "";
            infoItem6.C0 = "";
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
