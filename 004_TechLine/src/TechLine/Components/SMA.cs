/*
 * Draws a simple moving average of either closing prices or volumes as one line on the indicator
 * canvas. A small triangle marks the bar where the last averaging window starts. TC_SetComponent
 * reads the period, the colour and the price-tag flag and must run before drawing. TC_SetTechData
 * rebuilds list_avg through TechFunc.SMA and sets the value limits. DrawData turns the visible
 * slice of list_avg into path segments. Live ticks go through TC_SetRealTimeData, which recomputes
 * the newest average, and then TC_RedrawLastBar, which moves only the final line point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TechLine.Controller;
using TechLine.Components.Base;
using I4Framework;

namespace TechLine.Components
{
    public class SMA : BaseControl
    {
        /// <summary>
        /// Gives the info text as "title : value", or an empty string when the info item's
        /// line_type is 1.
        /// </summary>
        public override string TC_GetInfo(int idx)
        {
            if (infoItem2.line_type == 1)
                return "";
            else
                return infoItem2.text_title.Text + " : " + infoItem2.C0;
        }

        /// <summary>
        /// Triangle marker that points at the first bar of the current averaging window; it has its
        /// own figure so clearing it leaves the average line alone.
        /// </summary>
        Path triangle = new Path();
        PathGeometry trianglePathGeometry = new PathGeometry();
        PathFigure triangleFigure = new PathFigure();
        bool isLastPrice = false;
        /// <summary>
        /// One average per bar, indexed like the bar data; values that are not positive are skipped
        /// when drawing.
        /// </summary>
        List<double> list_avg = new List<double>();
        public BaseProperty<int> avg_day = new BaseProperty<int>(10);
        SolidColorBrush line_color = Brushes.White;
        InfoItem infoItem2 = new InfoItem();

        Path drawPath = new Path();
        PathFigure myPathFigure = new PathFigure();
        PathFigureCollection myPathFigureCollection = new PathFigureCollection();
        PathGeometry myPathGeometry = new PathGeometry();
        /// <summary>
        /// Both paths are added to Tech_Canvas once here and reused; later draws only clear and
        /// refill their segments.
        /// </summary>
        public SMA()
        {
            trianglePathGeometry.Figures.Add(triangleFigure);
            triangle.Data = trianglePathGeometry;
            triangle.IsHitTestVisible = false;
            Tech_Canvas.Children.Add(triangle);

            myPathFigureCollection.Add(myPathFigure);
            myPathGeometry.Figures = myPathFigureCollection;
            drawPath.Data = myPathGeometry;
            drawPath.StrokeThickness = 1;
            Tech_Canvas.Children.Add(drawPath);
        }

        /// <summary>
        /// Expects "period,colour,showTag", e.g. "20,#FFFF0000,1" sets a 20-bar period, a red line
        /// and the tag flag; a period that does not parse keeps the current value.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            try
            {
                if (param != "")
                {
                    string[] parameterArray = param.Split(',');
                    int n;
                    if (int.TryParse(parameterArray[0], out n))
                    {
                        avg_day.Value = n;
                    }

                    if (parameterArray.Length > 1)
                    {
                        line_color = (SolidColorBrush)new BrushConverter().ConvertFrom(parameterArray[1]);
                        // Freezing the parsed brush makes it read-only so it can be shared by both
                        // paths.
                        line_color.Freeze();
                    }
                    if (parameterArray.Length >= 3 && parameterArray[2] == "1")
                        isLastPrice = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.StackTrace });
            }

            // The price-tag property is fetched only once, keyed by "SMA" plus the chart type;
            // isLastPrice is used only as its default.
            if (isShowPriceTag == null)
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "SMA" + ChartType.ToString(), isLastPrice) as BaseProperty<bool>;

            drawPath.Stroke = line_color;
            triangle.Stroke = line_color;
            infoItem2.SetPathColorBinding(drawPath);
            // Volume averages are shown with two decimals; price charts keep the inherited
            // setting.
            if (ChartType == CHART_TYPE.VOLUME)
                DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPath);
        }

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
        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars there is nothing to average, and the data limits stay as they were.
            if (TotalBarCount == 0)
                return;
            if (refreshData)
            {
                TC_Period = "(" + avg_day.Value.ToString() + ")";
                if (ChartType == CHART_TYPE.PRICE)
                    infoItem2.text_title.Text = Func.GetResource("TechLine.SMA.k01", "Avg Price").ToString() + TC_Period;
                else
                    infoItem2.text_title.Text = Func.GetResource("TechLine.SMA.k02", "Avg Volume").ToString() + TC_Period;
                // Only a refresh recomputes the series; otherwise the cached list_avg is reused
                // just to reset the value limits.
                list_avg = TechFunc.SMA(avg_day.Value, this, ChartType);
            }

            setDataLimit(list_avg, ChartType);
        }

        void DrawData()
        {
            triangleFigure.Segments.Clear();
            // The marker is drawn only when the visible range reaches past bar TotalBarCount -
            // avg_day. Example: 100 bars, period 10, ViewBarIndex 60 and ViewBarCount 50 give 110
            // > 90, so the marker sits in slot 30 at x = 30.5 * BarWidth.
            if (ViewBarIndex + ViewBarCount > TotalBarCount - avg_day.Value)
            {
                double triangleX = (TotalBarCount - avg_day.Value - ViewBarIndex) * BarWidth + (BarWidth / 2.0);
                // The tip is placed at the scale minimum; the minimum is multiplied by the same
                // factor that TC_SetRealTimeData divides price averages by.
                double triangleY = GetTechLineY(TC_scaleMin * 10000000000.0, UnitHeight);
                triangleFigure.StartPoint = new Point(triangleX, triangleY);
                triangleFigure.Segments.Add(new LineSegment(new Point(triangleX + 7, triangleY + 14), true));
                triangleFigure.Segments.Add(new LineSegment(new Point(triangleX - 7, triangleY + 14), true));
                triangleFigure.Segments.Add(new LineSegment(new Point(triangleX, triangleY), true));
            }

            myPathFigure.Segments.Clear();

            // With fewer bars than the period, no full average exists, so the line stays empty.
            if (TotalBarCount < avg_day.Value)
                return;

            int ViewCount = ViewBarCount;
            if (ViewCount == 0)
                return;

            double x = -1, y = -1;
            double height = UnitHeight;
            double unitX = BarWidth / 2;
            // i walks bar indices and j counts screen slots from 0, so x depends only on the
            // position inside the visible window.
            for (int i = ViewBarIndex, j = 0; i < ViewBarIndex + ViewCount && i < list_avg.Count; i++, j++)
            {
                if (i < 0 || i > TotalBarCount - 1)
                    break;
                double val = list_avg[i];

                // Non-positive entries, such as the -1 padding from TC_SetRealTimeData, are
                // skipped. The line carries on from the last drawn point to the next positive one.
                if (list_avg[i] > 0)
                {
                    double prev_x = x;
                    double prev_y = y;
                    x = (j * BarWidth) + unitX;
                    y = GetTechLineY(val, height);
                    if (Double.IsNaN(prev_y))
                        prev_y = Tech_Canvas.ActualHeight;
                    // A NaN y is pinned to the bottom edge of the canvas, so the path never gets
                    // an invalid point.
                    if (Double.IsNaN(y))
                        y = Tech_Canvas.ActualHeight;
                    // The first positive value becomes StartPoint, because x starts at -1; every
                    // later value adds a segment.
                    if (prev_x >= 0 && x >= 0)
                        myPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
                    else
                        myPathFigure.StartPoint = new Point(x, y);
                }
            }


            showScaleItem(ViewCount);
        }

        /// <summary>
        /// A positive idx shows the value at the last visible bar, e.g. ViewBarIndex 60 and idx 40
        /// give list_avg[99]; the default -1 shows the newest value.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> itemBuffer = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_avg.Count > 0)
            {
                if (idx > 0)
                {
                    int realIdx = ViewBarIndex + idx - 1;
                    if (realIdx < list_avg.Count)
                        itemBuffer.Add("value", TransValueFormat(list_avg[realIdx]));
                }
                else
                {
                    itemBuffer.Add("value", TransValueFormat(list_avg.Last()));
                }
            }
            // The buffer is still sent when it is empty, so a hidden tag clears the scale item.
            TC_ScaleInterface.TC_DrawItem(itemBuffer);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            // Until a full window exists, a new bar only gets a -1 placeholder, which keeps
            // list_avg aligned with the bar indices.
            if (TotalBarCount < avg_day.Value)
            {
                if (isAdd)
                    list_avg.Add(-1);
                return;
            }

            // The sum is built from the raw long Close or Volume values of the newest avg_day bars
            // and then divided by the period, e.g. closes 10, 12 and 14 with period 3 give 12.
            long sum = 0;
            for (int i = 0; i < avg_day.Value && i < TotalBarCount; i++)
            {
                long val;
                KData d = GetBarData(TotalBarCount - 1 - i);
                if (ChartType == CHART_TYPE.PRICE)
                    val = d.Close;
                else
                    val = d.Volume;
                sum += val;
            }
            double avg = (double)sum / avg_day.Value;

            // A new bar appends an average; a tick on the current bar overwrites the last one.
            if (isAdd)
                list_avg.Add(avg);
            else
            {
                if (list_avg.Count > 0)
                    list_avg[list_avg.Count - 1] = avg;
            }

            // Price averages are scaled down before the view limits are compared; the stored
            // list_avg value stays unscaled.
            if (ChartType == CHART_TYPE.PRICE)
                avg = avg / 10000000000.0;

            // The view range only widens. A new maximum returns at once, and volume charts never
            // lower their minimum here.
            if (TC_viewMax < avg)
            {
                TC_viewMax = avg;
                return;
            }
            else if (ChartType != CHART_TYPE.VOLUME && TC_viewMin > avg)
            {
                TC_viewMin = avg;
            }
        }


        public override void TC_RedrawLastBar()
        {
            // Only the y of the last segment is moved; its x is kept, so DrawData must already
            // have produced at least one segment.
            if (drawPath.Data == null || TC_scaleMax < TC_scaleMin)
                return;

            PathFigureCollection figures = ((PathGeometry)(drawPath.Data)).Figures;
            if (figures[0].Segments.Count < 1 || list_avg.Count == 0)
                return;

            double height = UnitHeight;
            double y = GetTechLineY(list_avg.Last(), height);
            int index = figures[0].Segments.Count - 1;
            double x = ((LineSegment)figures[0].Segments.Last()).Point.X;

            figures[0].Segments[index] = new LineSegment(new Point(x, y), true);

            showScaleItem();
        }

        public override string TC_GetParameter()
        {
            // Writes the fields in the order TC_SetComponent reads them. Using drawPath.Stroke
            // keeps a colour picked in the settings.
            return string.Format("{0},{1},{2}", avg_day.Value, drawPath.Stroke, isShowPriceTag.Number);
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            List<InfoItem> InfoItemList = new List<InfoItem>();
            InfoItemList.Add(infoItem2);


            return InfoItemList;
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {

            List<ParamControl> SettingItemList = new List<ParamControl>();

            // The colour control binds to drawPath, and TC_ColorChanged copies its stroke to the
            // triangle.
            SettingItemList.Add(SettingBindingInteger(avg_day, Func.GetResource("TechLine.Avg.k01", "Period").ToString())); //Period
            SettingItemList.Add(SettingBindingColor(drawPath, Func.GetResource("TechLine.Avg.k02", "Color").ToString()));  //Color
            SettingItemList.Add(SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())); //Show PriceTag
            return SettingItemList;
        }

        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            if (idx < list_avg.Count && idx >= 0 && idx < TotalBarCount)
            {
                // Bars before index avg_day - 1 have no full window, so their info is cleared;
                // with period 10, index 9 is the first bar shown.
                if (idx < avg_day.Value - 1)
                {
                    clearInfo();
                    return;
                }

                // A down arrow is the default, so an unchanged average also shows "↓".
                string tv = "↓";

                if (idx > 0 && list_avg[idx] > list_avg[idx - 1])
                    tv = "↑";
                infoItem2.C0 = TransValueFormat(list_avg[idx]) + tv;

            }
            else
            {
                clearInfo();
            }
        }

        /// <summary>
        /// The date text is cleared only while the control takes hit tests.
        /// </summary>
        void clearInfo()
        {
            infoItem2.C0 = "";
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }
    }
}
