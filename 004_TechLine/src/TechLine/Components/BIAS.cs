/*
 * Draws two BIAS lines on the chart canvas. Each line is the percentage gap between a bar's close
 * and the moving average of closes over its own period. TC_SetComponent reads the periods and
 * colours, TC_SetTechData fills list_avg1 and list_avg2 from the bar data, and TC_DrawTech turns
 * the visible part of each list into the two path figures. TC_SetRealTimeData and TC_RedrawLastBar
 * keep only the newest value and the newest segment current. Both lists are indexed like the bars,
 * so TC_ShowInfo reads them by bar index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

using I4Framework;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class BIAS : BaseControl
    {
        /// <summary>
        /// One value per bar, where index i matches GetBarData(i); list_avg1 follows avg_day1 and
        /// list_avg2 follows avg_day2.
        /// </summary>
        private List<double> list_avg1 = new List<double>();
        private List<double> list_avg2 = new List<double>();        

        /// <summary>
        /// Periods in bars. The defaults 6 and 12 hold until TC_SetComponent parses a parameter
        /// string or the setting panel, which bounds them from 1 upward, changes them.
        /// </summary>
        public BaseProperty<int> avg_day1 = new BaseProperty<int>(6);        
        public BaseProperty<int> avg_day2 = new BaseProperty<int>(12);

        private SolidColorBrush line_color = System.Windows.Media.Brushes.White;
        private SolidColorBrush line_color2 = System.Windows.Media.Brushes.Red;

        private System.Windows.Shapes.Path drawPath = new System.Windows.Shapes.Path();
        private System.Windows.Shapes.Path drawPath2 = new System.Windows.Shapes.Path();

        /// <summary>
        /// Each path owns one figure inside one geometry, wired once in the constructor, so drawing
        /// only resets the figure's StartPoint and Segments.
        /// </summary>
        PathFigure myPathFigure = new PathFigure();
        PathFigureCollection myPathFigureCollection = new PathFigureCollection();
        PathGeometry myPathGeometry = new PathGeometry();

        PathFigure myPathFigure2 = new PathFigure();
        PathFigureCollection myPathFigureCollection2 = new PathFigureCollection();
        PathGeometry myPathGeometry2 = new PathGeometry();

        InfoItem infoItem2 = new InfoItem();
        InfoItem infoItem3 = new InfoItem();

        /// <summary>
        /// Both paths join Tech_Canvas once here; redrawing only changes their figures and never
        /// adds or removes children.
        /// </summary>
        public BIAS()
        {            
            drawPath.StrokeThickness = 1;
            drawPath2.StrokeThickness = 1;
                        
            myPathFigureCollection.Add(myPathFigure);
            myPathGeometry.Figures = myPathFigureCollection;
            drawPath.Data = myPathGeometry;

            myPathFigureCollection2.Add(myPathFigure2);
            myPathGeometry2.Figures = myPathFigureCollection2;
            drawPath2.Data = myPathGeometry2;

            Tech_Canvas.Children.Add(drawPath);
            Tech_Canvas.Children.Add(drawPath2);

            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
        }

        /// <summary>
        /// Expects "period1,colour1,period2,colour2", the order TC_GetParameter writes. Any other
        /// part count, or an empty string, keeps the current periods and colours, and a period that
        /// fails to parse keeps only its own old value. If the first colour converts and the second
        /// throws, only line_color changes and the error is logged.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] split_param = param.Split(',');

                int tmp;

                if (split_param.Length == 4)
                {
                    if (int.TryParse(split_param[0], out tmp))
                        avg_day1.Value = tmp;

                    if (int.TryParse(split_param[2], out tmp))
                        avg_day2.Value = tmp;

                    try 
                    {
                        line_color = (SolidColorBrush)(new BrushConverter().ConvertFrom(split_param[1]));
                        line_color2 = (SolidColorBrush)(new BrushConverter().ConvertFrom(split_param[3]));
                    }
                    catch (Exception ex) 
                    {
                        Func.SystemLogger(Define.LogStatus.LOG_STATUS_ERROR, this, ex.StackTrace);
                    }                    
                }                
            }
            // Runs on every call, so the strokes and the info-item colour bindings are applied
            // even when the parameter string was rejected.
            line_color.Freeze();
            line_color2.Freeze();

            drawPath.Stroke = line_color;
            drawPath2.Stroke = line_color2;

            infoItem2.SetPathColorBinding(drawPath);
            infoItem3.SetPathColorBinding(drawPath2);
        }

        /// <summary>
        /// Writes the same four-part order that TC_SetComponent parses, with the two strokes in
        /// their text form.
        /// </summary>
        public override string TC_GetParameter()
        {
            return String.Format("{0},{1},{2},{3}", avg_day1.Value, drawPath.Stroke, avg_day2.Value, drawPath2.Stroke);
        }

          
        /// <summary>
        /// DrawData only appends, so both figures are cleared first. DrawData picks the figure by
        /// comparing its period with avg_day1.Value, so with equal periods a second call would land
        /// on the first figure; the first figure's start point and segments are copied into the
        /// second instead.
        /// </summary>
        public override void TC_DrawTech()
        {            
            myPathFigure.Segments.Clear();
            myPathFigure2.Segments.Clear();
            
            DrawData(list_avg1, avg_day1.Value);

            if (avg_day1.Value != avg_day2.Value)
            {                
                DrawData(list_avg2, avg_day2.Value);
            }
            else
            {
                // 기간이 같으면 라인 색맑 추가해준다.
                myPathFigure2.StartPoint = myPathFigure.StartPoint;
                for (int i = 0; i < myPathFigure.Segments.Count; i++)
                {
                    myPathFigure2.Segments.Add(myPathFigure.Segments[i]);
                }
            }
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();

            myPathFigure.Segments.Clear();
            myPathFigure2.Segments.Clear();  
        }

        /// <summary>
        /// For the first avg_day bars the average covers only the bars seen so far; after that a
        /// sliding sum is used. Example with avg_day 2 and closes 10, 12, 14: 10 against 10 gives
        /// 0, 12 against 11 gives about 9.09, then the sum becomes 12+14=26, the average 13 and the
        /// value about 7.69.
        /// </summary>
        private void SetData(int avg_day, List<double> list_avg)
        {
            // With no bars the list keeps its old content instead of being emptied.
            if (TotalBarCount == 0)            
                return;            

            list_avg.Clear();

            double ratio = 0, list_avg_val = 0, total_price = 0;

            // n 일 평균지표 값 초기 셋팅
            for (int i = 0; (i < avg_day) && (i < TotalBarCount); i++)
            {
                KData kd = GetBarData(i);
                total_price += kd.Close;
                list_avg_val = total_price / (i + 1);
                ratio = ((kd.Close / list_avg_val) - 1) * 100;
                list_avg.Add(ratio);                
            }

            // 평균 계산 후 리스트에 추가
            for (int i = avg_day; i < TotalBarCount; i++)
            {
                KData kdLast = GetBarData(i);
                KData kdFirst = GetBarData(i - avg_day);

                // Adding the new close and subtracting the close avg_day bars back keeps
                // total_price equal to the sum of exactly the last avg_day closes.
                total_price += kdLast.Close;
                total_price -= kdFirst.Close;

                list_avg_val = total_price / avg_day;
                ratio = ((kdLast.Close / list_avg_val) - 1) * 100;

                list_avg.Add(ratio);
            }
        }

        /// <summary>
        /// With refreshData the title and both lists are rebuilt. Without it, only setDataLimit
        /// runs on the existing lists: once per list, with the second call passing true as its
        /// third argument.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (refreshData)
            {
                TC_Period = "(" + avg_day1.Value.ToString() + "," + avg_day2.Value.ToString() + ")";
                infoItem2.text_title.Text = Func.GetResource("TechLine.BIAS.k01", "BIAS").ToString() + TC_Period;
                
                SetData(avg_day1.Value, list_avg1);
                SetData(avg_day2.Value, list_avg2);                
            }

            setDataLimit(list_avg1, ChartType);
            setDataLimit(list_avg2, ChartType, true);           
        }        

        /// <summary>
        /// Draws from ViewBarIndex for at most ViewBarCount bars, centring slot n at n*BarWidth +
        /// BarWidth/2, so BarWidth 8 puts the first points at x 4 and 12. The first point becomes
        /// the figure's StartPoint, since x1 is still -1 before it, and each later point becomes a
        /// LineSegment. A negative ViewBarIndex breaks out at once and nothing is drawn.
        /// </summary>
        private void DrawData( List<double> list_avg, int avg_day)
        {
            int baridx, viewbarcnt, maxbarcnt;

            viewbarcnt = ViewBarCount;
            if (viewbarcnt == 0) return;

            double x1 = -1, y1 = -1;
            double unitheight = UnitHeight;
            double x_offset = BarWidth / 2;

            for (baridx = ViewBarIndex, maxbarcnt = 0; maxbarcnt < viewbarcnt && baridx < list_avg.Count; ++baridx, ++maxbarcnt)
            {
                if (baridx < 0) break;
                
                double kdat = list_avg[baridx];

                double pre_x1 = x1, pre_y1 = y1;
                x1 = (maxbarcnt * BarWidth) + x_offset ;
                y1 = GetTechLineY(kdat, unitheight);

                if (Double.IsNaN(pre_y1)) pre_y1 = (Tech_Canvas.ActualHeight);
                // A NaN level is pinned to the canvas height, the bottom edge, so every slot still
                // gets a point.
                if (Double.IsNaN(y1)) y1 = Tech_Canvas.ActualHeight;

                if (pre_x1 >= 0 && x1 >= 0)
                {
                    // The figure is chosen by period value, not by which list was passed in.
                    if (avg_day == avg_day1.Value)
                    {
                        myPathFigure.Segments.Add(new LineSegment(new Point(x1, y1), true));
                    }
                    else
                    {
                        myPathFigure2.Segments.Add(new LineSegment(new Point(x1, y1), true));
                    }
                }
                else
                {
                    if (avg_day == avg_day1.Value)
                    {
                        myPathFigure.StartPoint = (new Point(x1, y1));
                    }
                    else
                    {
                        myPathFigure2.StartPoint = (new Point(x1, y1));
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes only the newest bar's values from the last min(period, TotalBarCount) closes.
        /// isAdd appends a value for a new bar; otherwise the last entry is overwritten, and an
        /// empty list is left as it is.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
            {
                return;                
            }

            long total_price = 0;
            double list_avg_val = 0, valu = 0;

            KData kd_Last = GetLastBarData();

            // With fewer bars than the period, the average uses every bar available; a period of 6
            // with 4 bars averages those 4.
            int cnt1 = Math.Min(avg_day1.Value, TotalBarCount);
            if (cnt1 > 0)
            {
                for (int i = 1; i < cnt1 + 1; i++)
                {
                    KData kd = GetBarData(TotalBarCount - i);
                    total_price += kd.Close;
                }

                list_avg_val = (double)total_price / (double)cnt1;
                valu = ((kd_Last.Close / list_avg_val) - 1) * 100;

                if (isAdd)
                    list_avg1.Add(valu);
                else
                {
                    if (list_avg1.Count > 0)
                    {
                        list_avg1[list_avg1.Count - 1] = valu;
                    }
                }

                // Only widens the view range. The minimum is checked only when the maximum was not
                // raised, and never for a VOLUME chart.
                if (TC_viewMax < valu)
                    TC_viewMax = valu;
                else
                {
                    if (ChartType != CHART_TYPE.VOLUME && TC_viewMin > valu)
                        TC_viewMin = valu;
                }
            }

            int cnt2 = Math.Min(avg_day2.Value, TotalBarCount);
            if (cnt2 > 0)
            {

                total_price = 0;

                for (int i = 1; i < cnt2 + 1; i++)
                {
                    KData kd = GetBarData(TotalBarCount - i);
                    total_price += kd.Close;
                }

                list_avg_val = (double)total_price / (double)cnt2;
                valu = ((kd_Last.Close / list_avg_val) - 1) * 100;

                if (isAdd)
                    list_avg2.Add(valu);
                else
                {
                    if (list_avg2.Count > 0)
                    {
                        list_avg2[list_avg2.Count - 1] = valu;
                    }
                }

                if (TC_viewMax < valu)
                {
                    TC_viewMax = valu;
                }
                else
                {
                    if (ChartType != CHART_TYPE.VOLUME && TC_viewMin > valu)
                    {
                        TC_viewMin = valu;
                    }
                }
            }
            
        }

        /// <summary>
        /// Moves only the last segment's Y to the newest value and keeps its X. It needs DrawData
        /// to have produced at least one segment, and it returns early when the scale range is
        /// inverted or the list is empty.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            if (drawPath.Data == null || TC_scaleMax < TC_scaleMin)
                return;

            PathFigureCollection pfc = ((PathGeometry)drawPath.Data).Figures;
            if (pfc[0].Segments.Count < 1 || list_avg1.Count == 0)
                return;



            double unitheight = UnitHeight;

            double y = GetTechLineY(list_avg1.Last(), unitheight);

            int segIdx1 = pfc[0].Segments.Count - 1;
            double xSeg = ((LineSegment)pfc[0].Segments.Last()).Point.X;
            pfc[0].Segments[segIdx1] = new LineSegment(new Point(xSeg, y), true);
            

            // The second figure is reached through myPathFigureCollection2, the collection held by
            // drawPath2's geometry.
            if (list_avg2.Count > 0)
            {
                double y2 = GetTechLineY(list_avg2.Last(), unitheight);

                int segIdx2 = myPathFigureCollection2[0].Segments.Count - 1;
                double xSeg2 = ((LineSegment)myPathFigureCollection2[0].Segments.Last()).Point.X;
                myPathFigureCollection2[0].Segments[segIdx2] = new LineSegment(new Point(xSeg2, y2), true);                
            }
        }


        /// <summary>
        /// infoItem2 carries the title with both periods; infoItem3 carries only a value.
        /// </summary>
        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem2, infoItem3 };
        }


        #region -- BIAS 설정창 t_BIAS
        /// <summary>
        /// The order matches TC_GetParameter: the period and colour of the first line, then those
        /// of the second, with periods bounded from 1 to int.MaxValue.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            var settingParameterBindings = new List<ParamControl>() {
                                                    SettingBindingInteger(avg_day1, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
                                                    SettingBindingColor(drawPath, Func.GetResource("TechLine.BIAS.k02", "Color").ToString()),
                                                    SettingBindingInteger(avg_day2, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
                                                    SettingBindingColor(drawPath2, Func.GetResource("TechLine.BIAS.k03", "Color").ToString())                                                    
                                                };

            return settingParameterBindings;
        }

        #endregion

        /// <summary>
        /// Indices below period-1 are blanked because their values come from a partial average.
        /// With period 6, bars 0 to 4 show nothing and bar 5 shows a value. An index beyond a
        /// list's length leaves that item's text unchanged.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            if (idx >= 0)
            {
                if (idx < list_avg1.Count)
                {
                    if (idx < avg_day1.Value - 1)
                        infoItem2.C0 = "";
                    else
                        infoItem2.C0 = TransValueFormat(list_avg1[idx]);
                }

                if (idx < list_avg2.Count)
                {
                    if (idx < avg_day2.Value - 1)
                        infoItem3.C0 = "";
                    else
                        infoItem3.C0 = TransValueFormat(list_avg2[idx]);
                }
            }
        }

        private void clearInfo()
        {
            infoItem2.C0 = "";
            infoItem3.C0 = "";

            // The date text is cleared only when the control takes hit tests.
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }
    }
}
