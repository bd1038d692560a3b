/*
 * Computes a weighted moving average of bar closes, or of volumes on a volume chart, and draws it
 * as one polyline on the technical canvas. TC_SetComponent applies the period, colour and
 * price-tag settings, TC_SetTechData rebuilds list_avg for every bar, and TC_DrawTech then draws
 * only the visible window from that list. Live ticks go through TC_SetRealTimeData, which appends
 * or overwrites the last average, and then TC_RedrawLastBar, which moves the final line segment.
 * list_avg is indexed by bar number and holds -1 for bars without enough history; drawing, info
 * text and the price tag all read it.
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
using I4Framework;

namespace TechLine.Components
{
    /// <summary>
    /// 技術線-移動平均線
    /// </summary>
    public class WMA : BaseControl
    {
        /// <summary>
        /// Default for the price-tag setting, set by the third parameter field; used only when
        /// isShowPriceTag is first created.
        /// </summary>
        bool isLastPrice = false;
        const double OnePixel = 1;

        public override String TC_GetInfo(int idx)
        {
            // A line_type of 1 yields no info text at all.
            if (infoItem2.line_type == 1)
            {
                return "";
            }
            return infoItem2.text_title.Text + " : " + infoItem2.C0;
        }
        #region Variable
        /// <summary>
        /// Small triangle drawn at bar index TotalBarCount minus the period when that bar is in
        /// view.
        /// </summary>
        Path triangle = new Path(); //全域最高點標記線 
        PathGeometry trianglePathGeometry = new PathGeometry();
        PathFigure triangleFigure = new PathFigure();

        /// <summary>
        /// One entry per bar in bar order; -1 marks bars with too few earlier bars to average.
        /// </summary>
        List<double> list_avg = new List<double>();
        public BaseProperty<int> avg_day = new BaseProperty<int>(10);
        
        private SolidColorBrush line_color = Brushes.White;

        /// <summary>
        /// 繪製MA的軌跡
        /// </summary>
        Path drawPath = new Path();

        PathFigure myPathFigure = new PathFigure();
        PathFigureCollection myPathFigureCollection = new PathFigureCollection();
        PathGeometry myPathGeometry = new PathGeometry();

        /// <summary>
        /// Info-panel entry whose title is set in TC_SetTechData and whose value text C0 is set in
        /// TC_ShowInfo.
        /// </summary>
        InfoItem infoItem2 = new InfoItem(); 
        #endregion

        public WMA()
            : base()
        {
            // The triangle and the MA path share Tech_Canvas; both reuse one figure each that is
            // cleared and refilled on every draw.
            trianglePathGeometry.Figures.Add(triangleFigure);
            triangle.Data = trianglePathGeometry;
            triangle.IsHitTestVisible = false;
            Tech_Canvas.Children.Add(triangle);

            //將姿態線加入Path裡頭
            myPathFigureCollection.Add(myPathFigure);

            //將Path加入PathGeometry
            myPathGeometry.Figures = myPathFigureCollection;

            //將PathGeometry加入Path的Data屬性
            drawPath.StrokeThickness = OnePixel;
            drawPath.Data = myPathGeometry;

            Tech_Canvas.Children.Add(drawPath);
        }

        public override void TC_SetComponent(String param)
        {
            try
            {
                // Expected format is "period,color,flag", the same layout TC_GetParameter writes
                // back; an empty string keeps the defaults.
                if (param != "")
                {
                    String[] str_ary = param.Split(',');

                    int t_int = 0;

                    //MA_days,color,show_price_tag
                    if (Int32.TryParse(str_ary[0], out t_int))
                    {
                        avg_day.Value = t_int;
                    }
                    if (str_ary.Length > 1)
                    {
                        // Any conversion or parse failure jumps to the catch, so later fields are
                        // skipped but the default colour is still applied below.
                        line_color = (SolidColorBrush)new BrushConverter().ConvertFrom(str_ary[1]);
                        line_color.Freeze();
                    }
                    if (str_ary.Length >= 3 && str_ary[2] == "1")
                    {
                        isLastPrice = true;
                    }
                }
            }
            catch (Exception e1)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e1.StackTrace);
            }
            // The global property is fetched only once, so later calls do not replace an existing
            // setting.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "WMA", isLastPrice) as BaseProperty<Boolean>;
            }
            drawPath.Stroke = line_color;
            triangle.Stroke = line_color;

            infoItem2.SetPathColorBinding(drawPath);
            if (ChartType == CHART_TYPE.VOLUME)
            {
                // Volume averages are fractional, so two decimals are shown.
                DecimalCnt = 2;
            }
            TC_ScaleInterface.SetPathColorBinding(drawPath);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            //清空MA軌跡
            myPathFigure.Segments.Clear();            
        }
        /// <summary>
        /// 計算MA技術線
        /// </summary>
        public override void TC_SetTechData(Boolean refreshData)
        {
            #region K線圖的移動平均
            // 中文：移動平均線（Moving Average） 是用統計分析的方法，進行同一資料系列前後N項的移動平均運算，以取得趨勢值。
            if (TotalBarCount == 0)
            {
                return;
            }
            if (refreshData)
            {
                // The period in brackets is appended to the title, e.g. "Avg Price(10)".
                TC_Period = "(" + avg_day.Value.ToString() + ")";// 已經用參數取代
                if (ChartType == CHART_TYPE.PRICE)
                {
                    infoItem2.text_title.Text = Func.GetResource("TechLine.WMA.k01", "Avg Price") + TC_Period;
                }
                else
                {
                    infoItem2.text_title.Text = Func.GetResource("TechLine.WMA.k02", "Avg Volume") + TC_Period;
                }
                list_avg.Clear();
                //初始化資料
                long Total_price_day = 0;
                int demonitor_sum = 0;
                // Denominator is 1+2+...+N, the sum of all weights; for N = 10 it is 55.
                for (int i = 1; i <= avg_day.Value; i++)
                {
                    demonitor_sum += i;
                }
                // Walks from the newest bar to the oldest and inserts at the front, so list_avg
                // ends up in ascending bar order.
                for (int index = TotalBarCount - 1; index >= 0; index--)
                {
                    //小於N日要給-1
                    if (index < avg_day.Value)
                    {
                        // Bars before index N get the -1 placeholder that drawing and price tags
                        // skip.
                        list_avg.Insert(0, -1);
                    }
                    else
                    {
                        Total_price_day = 0;
                        // 依照 AVG DAY 日期計算權重
                        for (int b = 0; b < avg_day.Value; b++)
                        {
                            long k_data = 0;
                            // MA FORMULA
                            KData item = GetBarData(index - b);
                            if (ChartType == CHART_TYPE.PRICE)
                            {
                                k_data = item.Close;
                            }
                            else
                            {
                                k_data = item.Volume;
                            }
                            // Bar index-b gets weight N-b, so the newest bar weighs N and the
                            // oldest 1. With N = 3 and closes 10, 20, 30 (oldest to newest): 30*3
                            // + 20*2 + 10*1 = 140, divided by 6 gives about 23.33.
                            Total_price_day += (k_data * (avg_day.Value - b));
                        }
                        // 加上移動平均
                        list_avg.Insert(0, ((double)Total_price_day) / ((double)demonitor_sum));
                    }
                }
            }
            #endregion
            // Runs even when refreshData is false, so the value range is recomputed from the
            // existing list.
            setDataLimit(list_avg, ChartType);
        }
        private void DrawData()
        {
            #region 基本參數

            triangleFigure.Segments.Clear();
            //畫出全域標記
            if (ViewBarIndex + ViewBarCount > TotalBarCount - avg_day.Value)
            {
                // x is relative to the first visible bar and centred in that bar.
                double t_x = (TotalBarCount - avg_day.Value - ViewBarIndex) * BarWidth + (BarWidth / 2.0);
                // The triangle sits at the bottom of the current scale, pointing up, with a
                // 14-pixel-wide base 14 pixels below its tip.
                double t_y = GetTechLineY(TC_scaleMin * 10000000000.0, UnitHeight);
                triangleFigure.StartPoint = new Point(t_x, t_y);  //起始點 
                triangleFigure.Segments.Add(new LineSegment(new Point(t_x + 7, t_y + 14), true));
                triangleFigure.Segments.Add(new LineSegment(new Point(t_x - 7, t_y + 14), true));
                triangleFigure.Segments.Add(new LineSegment(new Point(t_x, t_y), true));
            }

            //清空MA軌跡
            myPathFigure.Segments.Clear();

            // The triangle above is already handled, so a short history still shows it while the
            // line stays empty.
            if (TotalBarCount < avg_day.Value)
            {
                return;//小於N日直接結束
            }
            //計算總共要畫幾個BAR
            int barCnt = ViewBarCount;

            //沒有東西要畫，就直接結束
            if (barCnt == 0)
            {
                return;
            }
            // -1 means no point has been placed yet, so the first valid value becomes the figure's
            // start point.
            double previous_x = -1;

            double previous_y = -1;
            double t_Height = UnitHeight;
            double half_bar = BarWidth / 2.0;
            #endregion

            #region 加入新的path segment
            //開始畫圖
            for (int index = ViewBarIndex, drawIndex = 0; drawIndex < barCnt && index < list_avg.Count; index++, drawIndex++)
            {
                // Stops at the end of the data even if the view extends beyond it.
                if (index < 0 || index > TotalBarCount - 1)
                {
                    break;//小於零，直接跳出
                }
                //取得index位置的均價
                double item = list_avg[index];

                //-1的話就不 要畫
                if (list_avg[index] > 0)
                {
                    // Values of zero or below, including the -1 placeholders, leave no point and
                    // do not break the line; the next valid value joins the last placed one.
                    double old_x = previous_x;
                    //計算出此點的xy座標數值
                    previous_x = drawIndex * BarWidth + half_bar;
                    previous_y = GetTechLineY(item, t_Height);

                    // A non-numeric y is pinned to the canvas bottom so the segment still has a
                    // valid point.
                    if (double.IsNaN(previous_y))
                    {
                        previous_y = Tech_Canvas.ActualHeight;
                    }

                    if (old_x < 0 || previous_x < 0)
                    {
                        myPathFigure.StartPoint = new Point(previous_x, previous_y);
                    }
                    else
                    {
                        myPathFigure.Segments.Add(new LineSegment(new Point(previous_x, previous_y), true));
                    }
                }
            }
            #endregion
            //v3.1.1.19 修改顯示overlay Item
            showScaleItem(barCnt);
        }
        /// <summary>
        /// With a positive idx the tag shows the value of the last visible bar; otherwise it shows
        /// the newest average. When the tag is turned off an empty dictionary is still sent, which
        /// clears the item.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> drawData = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_avg.Count > 0)
            {
                if (idx > 0)
                {
                    // For ViewBarIndex 100 and 50 visible bars this reads list_avg[149].
                    int i = ViewBarIndex + idx - 1;
                    if (i < list_avg.Count)
                    {
                        drawData.Add("value", TransValueFormat(list_avg[i]));
                    }
                }
                else
                {
                    drawData.Add("value", TransValueFormat(list_avg.Last()));
                }
            }
            TC_ScaleInterface.TC_DrawItem(drawData);
        }
        public override void TC_SetRealTimeData(Boolean isAdd = false)
        {
            //設定值域
            if (TotalBarCount < avg_day.Value)
            {
                // Keeps list_avg aligned with the bars while history is still shorter than the
                // period.
                if (isAdd)
                {
                    list_avg.Add(-1);
                }
                return;
            }

            //計算畫面中最後一天與之前Avg Day天的交易價量

            // 初始化週期
            int t_sum = 0;
            long two_price = 0;
            for (int i = 1; i <= avg_day.Value; i++)
            {
                t_sum += i;
            }
            two_price = 0;

            // 寫入
            for (int t_j = 0; t_j < avg_day.Value; t_j++)
            {
                long k_data = 0;
                // MA FORMULA
                KData item = GetBarData((TotalBarCount - 1) - t_j);
                if (ChartType == CHART_TYPE.PRICE)
                {
                    k_data = item.Close;
                }
                else
                {
                    k_data = item.Volume;
                }
                two_price += (k_data * (avg_day.Value - t_j));
            }

            double avg_value = ((double)two_price) / ((double)t_sum);

            // isAdd means a new bar was opened; otherwise the newest bar changed and its average
            // is replaced in place.
            if (isAdd)
            {
                list_avg.Add(avg_value);
            }
            else if (list_avg.Count > 0)
            {
                list_avg[list_avg.Count - 1] = avg_value;
            }

            if (ChartType == CHART_TYPE.PRICE)
            {
                // Price averages are divided by this factor before being compared with the view
                // limits; volumes are compared unscaled.
                avg_value = avg_value / 10000000000.0;
            }
            //加入目前最高與最低的檢查
            if (TC_viewMax < avg_value)
            {
                // Only widens the view range; a higher value never lowers the minimum, and volume
                // charts never move their minimum.
                TC_viewMax = avg_value;
            }
            else if (ChartType != CHART_TYPE.VOLUME && TC_viewMin > avg_value)
            {
                TC_viewMin = avg_value;
            }
        }
        #region DrawRealTime
        public override void TC_RedrawLastBar()
        {
            //最大與最小值不能為零
            if (drawPath.Data == null)
            {
                return;
            }

            //繪製的列表
            PathFigureCollection pathfigurecollecttion = ((PathGeometry)drawPath.Data).Figures;

            //如果超過最大與最小值就結束
            if (TC_scaleMax < TC_scaleMin)
            {
                // An inverted scale means nothing valid has been drawn, so the line is left as it
                // is.
                return;
            }

            //如果大於0的話
            else if (pathfigurecollecttion[0].Segments.Count >= 1 && list_avg.Count > 0)
            {
                double t_Height = UnitHeight;

                // 依照目前數值進行規劃
                double y = GetTechLineY(list_avg.Last(), t_Height);

                //取代最後一個線段
                int t_idx = pathfigurecollecttion[0].Segments.Count - 1;

                // Keeps the last point's x and only moves it vertically, so the path needs at
                // least one segment, which is checked above.
                double t_x = ((LineSegment)pathfigurecollecttion[0].Segments.Last()).Point.X;

                pathfigurecollecttion[0].Segments[t_idx] = new LineSegment(new Point(t_x, y), true);
            }
            //v3.1.1.19 顯示overlay item
            showScaleItem();
        }
        #endregion

        #region parameter
        public override String TC_GetParameter()
        {
            // Writes the same "period,color,flag" layout that TC_SetComponent reads.
            return String.Format("{0},{1},{2}", avg_day.Value, drawPath.Stroke, isShowPriceTag.Number);
        }
        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>(){infoItem2};
        }
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>()
            {
                SettingBindingInteger(avg_day, Func.GetResource("TechLine.Avg.k01", "Period").ToString(),1),
                SettingBindingColor(drawPath, Func.GetResource("TechLine.Avg.k02", "Color").ToString(),0),
                SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };

        }

        public override void TC_ColorChanged()
        {
            // Keeps the triangle in step when the line colour is changed from the settings.
            triangle.Stroke = drawPath.Stroke;
        }
        #endregion

        #region Show Info
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            if (idx < list_avg.Count && idx >= 0 && idx < TotalBarCount)
            {
                // Bars too early for a full average show an empty value.
                if (idx < avg_day.Value - 1)
                {
                    infoItem2.C0 = "";
                    return;
                }
                string t_str = "↓";

                // An up arrow means the average rose from the previous bar; equal values and bar 0
                // show a down arrow.
                if (idx > 0 && list_avg[idx] > list_avg[idx - 1])
                {
                    t_str = "↑";
                }
                infoItem2.C0 = TransValueFormat(list_avg[idx]) + t_str;
            }
        }

        //發生滑入滑出時
        private void clearInfo()
        {
            infoItem2.C0 = "";
            // Date info is cleared only while the control takes part in hit testing.
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
        #endregion
    }
}
