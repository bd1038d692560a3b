/*
 * Draws an exponential moving average of close prices, or of volumes on a volume chart, as one
 * line with a triangle marker and an optional value tag on the scale. TC_SetComponent reads the
 * period, color and tag flag. TC_SetTechData rebuilds list_avg through TechFunc.EMA, and
 * TC_SetRealTimeData applies one EMA step to add or overwrite the last value. DrawData draws the
 * visible slice, and TC_RedrawLastBar moves only the last point. isShowPriceTag comes from a
 * global property keyed by "EMA" plus the chart type, and it decides whether showScaleItem passes
 * a value to TC_ScaleInterface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class EMA : BaseControl
    {
        private Boolean isLastPrice = false;
        /// <summary>
        /// Returns an empty string when infoItem2.line_type is 1, otherwise "title : value" from
        /// the legend item. idx is not used.
        /// </summary>
        public override String TC_GetInfo(int idx)
        {
            if (infoItem2.line_type == 1)
            {
                return "";
            }
            return infoItem2.text_title.Text + " : " + infoItem2.C0;
        }
        /// <summary>
        /// Triangle marker drawn by DrawData. It ignores hit tests so it does not block mouse input
        /// on the chart.
        /// </summary>
        private Path triangle = new Path();
        private PathGeometry trianglePathGeometry = new PathGeometry();
        private PathFigure triangleFigure = new PathFigure();

        /// <summary>
        /// One average per bar. Non-positive entries are skipped when drawing.
        /// </summary>
        private List<Double> list_avg = new List<Double>();
        public BaseProperty<int> m_EMA = new BaseProperty<int>(0);
        private SolidColorBrush line_color = Brushes.White;
        private InfoItem infoItem2 = new InfoItem();
       

        private Path drawPath = new Path();
        private PathFigure myPathFigure = new PathFigure();
        private PathFigureCollection myPathFigureCollection = new PathFigureCollection();
        private PathGeometry myPathGeometry = new PathGeometry();

        /// <summary>
        /// Connects the marker and the line paths to their geometries once and adds both to
        /// Tech_Canvas. Later drawing only edits their figures.
        /// </summary>
        public EMA()
        {
            trianglePathGeometry.Figures.Add(triangleFigure);
            triangle.Data = trianglePathGeometry;
            triangle.IsHitTestVisible = false;
            this.Tech_Canvas.Children.Add(triangle);

            myPathFigureCollection.Add(myPathFigure);
            myPathGeometry.Figures = myPathFigureCollection;
            drawPath.Data = myPathGeometry;
            drawPath.StrokeThickness = 1;
            this.Tech_Canvas.Children.Add(drawPath);
        }

        /// <summary>
        /// Expects "period,color[,flag]". A period that does not parse keeps the old value. The
        /// color goes through BrushConverter and is cast to SolidColorBrush. A third field of "1"
        /// sets isLastPrice. Errors are logged, and fields assigned before the failure keep their
        /// new values.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            try
            {
                if (param != "")
                {

                    string[] m_param = param.Split(',');
                    int intVal = 0;
                    if (int.TryParse(m_param[0], out intVal))
                    {
                        m_EMA.Value = intVal;
                    }

                    if (m_param.Length > 1)
                    {
                        line_color = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom(m_param[1]);
                        if (m_param.Length >= 3)
                        {
                            if (m_param[2] == "1")
                            {
                                isLastPrice = true;
                            }
                        }

                        line_color.Freeze();
                    }

                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR,this, e.StackTrace);
            }
           
            // Created only while null, so the flag from the first call seeds the global property's
            // default. Later calls do not read isLastPrice again.
            if(isShowPriceTag == null)
            {   
                isShowPriceTag = this.GetGlobalProperty(
                    GlobalSettingType.BooleanProperty,"EMA"+ChartType,isLastPrice) as BaseProperty<bool>;
            }

            drawPath.Stroke = line_color;
            triangle.Stroke = line_color;
            infoItem2.SetPathColorBinding( drawPath);
            // Volume charts show two decimals.
            if (ChartType == CHART_TYPE.VOLUME)
            {
                DecimalCnt = 2;
            }

            TC_ScaleInterface.SetPathColorBinding(drawPath);
        }

        /// <summary>
        /// Keeps the marker's stroke matched to the line after its color changes.
        /// </summary>
        public override void TC_ColorChanged()
        {
            triangle.Stroke = drawPath.Stroke;
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            myPathFigure.Segments.Clear();
        }

        /// <summary>
        /// Does nothing when there are no bars or the period is below 1, leaving list_avg as it
        /// was.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0 || (m_EMA.Value < 1))
            {
                return;
            }

            if (refreshData)
            {
                this.TC_Period = "(" + m_EMA.Value + ")";
                if (ChartType == CHART_TYPE.PRICE)
                {
                    infoItem2.text_title.Text = I4Framework.Func.GetResource("TechLine.EMA.k01", "Avg Price").ToString() + TC_Period;
                }
                else
                {
                    infoItem2.text_title.Text = I4Framework.Func.GetResource("TechLine.EMA.k02", "Avg Volume").ToString() + TC_Period;
                }

                list_avg.Clear();
                list_avg = TechFunc.EMA(m_EMA.Value, this, ChartType);
            }

            setDataLimit(list_avg, ChartType, false);
        }

        private void DrawData()
        {
            triangleFigure.Segments.Clear();
            // The marker appears once the visible window reaches bar TotalBarCount-period.
            // Example: with 100 bars, period 20 and a window of 70 plus 30 bars, 100 > 80, so the
            // marker sits in slot 10, which is bar 80.
            if (this.ViewBarIndex + this.ViewBarCount > this.TotalBarCount - m_EMA.Value)
            {

                double pathRTX = (TotalBarCount - m_EMA.Value - ViewBarIndex) * BarWidth + BarWidth / 2;
                // Y comes from TC_scaleMin passed through GetTechLineY with the same factor that
                // TC_SetRealTimeData divides by.
                double pathRTY = GetTechLineY(TC_scaleMin * 10000000000, UnitHeight);

                triangleFigure.StartPoint = new Point(pathRTX, pathRTY);
                // The apex is at the computed point, and the base lies 14 below, spanning 7 on
                // either side. The last segment closes the shape back at the apex.
                triangleFigure.Segments.Add(new LineSegment(new Point((pathRTX + 7), pathRTY + 14), true));
                triangleFigure.Segments.Add(new LineSegment(new Point((pathRTX - 7), pathRTY + 14), true));
                triangleFigure.Segments.Add(new LineSegment(new Point((pathRTX), pathRTY), true));

            }
            myPathFigure.Segments.Clear();
            // The line is skipped while there are fewer bars than the period, but the marker above
            // is still drawn.
            if (TotalBarCount < m_EMA.Value)
            {
                return;
            }
            int barCount = ViewBarCount;
            if (barCount == 0)
            {
                return;
            }
            double pathXPoint = -1;
            double pathYPoint = -1;
            double unit = UnitHeight;
            int sIdx = this.ViewBarIndex;
            double barHalfWidth = this.BarWidth / 2;



            // Walks from ViewBarIndex across at most ViewBarCount entries, stopping at the end of
            // list_avg or past the last bar.
            for (int idx = sIdx, m_cnt = 0; (m_cnt < barCount && idx < list_avg.Count); idx++, m_cnt++)
            {

                if (idx < 0 || idx > (TotalBarCount - 1))
                {
                    break;
                }

                var tmpVal = list_avg[idx];
                // Non-positive values get no point. preXPoint carries over from the last drawn
                // point, so the next drawn value joins across the gap.
                if (list_avg[idx] <= 0)
                {
                    continue;
                }

                double preXPoint = pathXPoint;

                pathXPoint = m_cnt * BarWidth + barHalfWidth;
                pathYPoint = GetTechLineY(tmpVal, unit);

                // A NaN Y is placed at the bottom of the canvas.
                if (double.IsNaN(pathYPoint))
                {
                    pathYPoint = Tech_Canvas.ActualHeight;
                }


                // pathXPoint starts at -1, so the first drawn value becomes StartPoint and later
                // values add segments.
                if (preXPoint >= 0 && pathXPoint >= 0)
                {
                    myPathFigure.Segments.Add(new LineSegment(new Point(pathXPoint, pathYPoint), true));

                }
                else
                {
                    myPathFigure.StartPoint = new Point(pathXPoint, pathYPoint);
                }

            }
            // Passes the visible count so the tag shows the last visible bar's value.
            showScaleItem(barCount);
        }

        /// <summary>
        /// When the tag is enabled, idx &gt; 0 selects bar ViewBarIndex+idx-1, so ViewBarIndex 70
        /// with idx 30 gives bar 99. The default of -1 selects the last value. An empty dictionary
        /// is still sent when the tag is off.
        /// </summary>
        private void showScaleItem(int idx=-1)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_avg.Count > 0)
            {
                if (idx > 0)
                {
                    int realIdx = ViewBarIndex + idx - 1;
                    if (realIdx < list_avg.Count)
                    {
                        data.Add("value", TransValueFormat(list_avg[realIdx]));
                    }
                }
                else
                {
                    data.Add("value", TransValueFormat(list_avg.Last()));
                }
            }

            TC_ScaleInterface.TC_DrawItem(data);
        }

        /// <summary>
        /// Skips the update while there are fewer bars than the period.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < m_EMA.Value)
            {
                return;
            }
            double lastVal = 0;
            double theVal = 0;
            if (list_avg.Count > 0)
            {
                KData cBar = GetLastBarData();

                if (ChartType == CHART_TYPE.PRICE)
                {
                    lastVal = cBar.Close;
                }
                else
                {
                    lastVal = (double)cBar.Volume;
                }

                if (isAdd)
                {
                    // One EMA step with weight 2/(n+1). Example: n 9, previous value 100 and close
                    // 110 give (220+800)/10 = 102.
                    theVal = ((lastVal * 2) + ((list_avg.Last()) * (m_EMA.Value - 1))) / (m_EMA.Value + 1);
                    list_avg.Add(theVal);
                }
                else if (list_avg.Count > 1)
                {
                    theVal = ((lastVal) * 2 + ((list_avg[list_avg.Count - 2]) * (m_EMA.Value - 1))) / (m_EMA.Value + 1);
                    list_avg[list_avg.Count - 1] = theVal;
                }
                // Price values are divided by the same factor that DrawData multiplies TC_scaleMin
                // by, before being compared with the view bounds.
                if (ChartType == CHART_TYPE.PRICE)
                {
                    theVal /= 10000000000;
                }
                // Raising the maximum returns early, so the minimum is not checked in that call.
                // Volume charts never lower the minimum.
                if (TC_viewMax < theVal)
                {
                    TC_viewMax = theVal;
                    return;
                }


                if (ChartType != CHART_TYPE.VOLUME && TC_viewMin > theVal)
                {
                    TC_viewMin = theVal;
                }

            }
        }

        /// <summary>
        /// Moves the last segment of the line to the newest average, keeping its X, then refreshes
        /// the tag with the last value. It returns when the scale is inverted, the figure has no
        /// segments or there is no data.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            //立即端價重繪最後一跟bar
            if ((this.drawPath.Data == null) || TC_scaleMax < TC_scaleMin)
            {
                return;
            }

            PathFigureCollection thisLine;
            thisLine = ((PathGeometry)(this.drawPath.Data)).Figures;
            if (thisLine[0].Segments.Count < 1 || list_avg.Count == 0)
            {
                return;
            }

            double unit = UnitHeight;
            double newLineYPoint = GetTechLineY(list_avg.Last(), unit);
            int lastIdx = thisLine[0].Segments.Count - 1;
            double newLineXPoint = (((LineSegment)thisLine[0].Segments.Last()).Point.X);
            thisLine[0].Segments[lastIdx] = new LineSegment(new Point(newLineXPoint, newLineYPoint), true);

            this.showScaleItem();
        }

        /// <summary>
        /// Writes period, color and tag flag in the order TC_SetComponent reads them.
        /// </summary>
        public override String TC_GetParameter()
        {
            return String.Format("{0},{1},{2}", m_EMA.Value, this.drawPath.Stroke,isShowPriceTag.Number);
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>
            {
                infoItem2
            };
        }

        /// <summary>
        /// Period control limited to 1 through int.MaxValue, plus a color control and a tag on/off
        /// control.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>
            {
                BaseControl.SettingBindingInteger(m_EMA, I4Framework.Func.GetResource("TechLine.Avg.k01", "Period").ToString(),
                    1, int.MaxValue),
                BaseControl.SettingBindingColor(drawPath, I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                BaseControl.SettingBindingBoolean(isShowPriceTag, I4Framework.Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()),
            };
        }

        /// <summary>
        /// Shows the average at bar idx with a trend arrow. Bars before the first full period clear
        /// the legend. An idx outside the data leaves the current text unchanged.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {

            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            if (idx < list_avg.Count && idx >= 0 && idx < TotalBarCount)
            {
                if (idx < (m_EMA.Value - 1))
                {
                    clearInfo();
                    return;
                }

                // ↑ only when the value rose from the previous bar. Equal values and bar 0 show ↓.
                String ss = "↓";
                if (idx > 0 && list_avg[idx] > list_avg[idx-1])
                {
                    ss = "↑";
                }

                infoItem2.C0 = TransValueFormat(list_avg[idx]) + ss;
            }
        }

        /// <summary>
        /// Empties the legend value. It clears the date text only while the control takes hit
        /// tests.
        /// </summary>
        private void clearInfo()
        {
            infoItem2.C0 = "";
            if ((this.IsHitTestVisible))
            {
                setDateInfo("", "");
            }
        }
    }
}
