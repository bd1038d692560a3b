/*
 * Draws Bollinger bands: a middle line that is the simple average of the last m_Bollinger closes,
 * and upper and lower lines two population standard deviations above and below it. TC_SetTechData
 * builds list_k, list_up and list_dn with one entry per bar, padding the first bars with zeros.
 * DrawData turns the visible part into three path figures, and TC_SetRealTimeData and
 * TC_RedrawLastBar keep the last entry and the last segment current. The three lists, and the
 * three figures, are always grown and cleared together, which later code relies on when it uses
 * one count for all three.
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
    public class Bollinger : BaseControl
    {
        /// <summary>
        /// Joins the title with the upper, middle and lower values held by the three info items, so
        /// it reflects whatever TC_ShowInfo last set.
        /// </summary>
        public override string TC_GetInfo(int idx)
        {
            string info = string.Format("{0} : {1}", infoItem1.text_title.Text, infoItem1.C0);
                
            info = string.Format("{0} {1}", info, infoItem2.C0);
            info = string.Format("{0} {1}", info, infoItem3.C0);

            return info;
        }              

        /// <summary>
        /// infoItem1 carries the title and the upper band, infoItem2 the middle line and infoItem3
        /// the lower band, matching the colour bindings set in TC_SetComponent.
        /// </summary>
        private InfoItem infoItem1 = new InfoItem();
        private InfoItem infoItem2 = new InfoItem();
        private InfoItem infoItem3 = new InfoItem();

        private SolidColorBrush colorK = System.Windows.Media.Brushes.White;
        private SolidColorBrush colorUp = System.Windows.Media.Brushes.Red;
        private SolidColorBrush colorDn = System.Windows.Media.Brushes.Green;

        List<double> list_k = new List<double>();
        List<double> list_up = new List<double>();
        List<double> list_dn = new List<double>();

        private System.Windows.Shapes.Path drawPathK = new System.Windows.Shapes.Path();
        PathFigure kPathFigure = new PathFigure();
        PathGeometry kPathGeometry = new PathGeometry();

        private System.Windows.Shapes.Path drawPathUp = new System.Windows.Shapes.Path();
        PathFigure uPathFigure = new PathFigure();
        PathGeometry uPathGeometry = new PathGeometry();

        private System.Windows.Shapes.Path drawPathDn = new System.Windows.Shapes.Path();
        PathFigure dPathFigure = new PathFigure();
        PathGeometry dPathGeometry = new PathGeometry();
                
        /// <summary>
        /// Window length in bars; the default is 20, and the setting panel bounds it from 1 upward.
        /// </summary>
        public BaseProperty<int> m_Bollinger = new BaseProperty<int>(20);
        
        /// <summary>
        /// Each path gets its own figure and geometry once here and joins Tech_Canvas; drawing
        /// later only rewrites the figures.
        /// </summary>
        public Bollinger()
        {
            drawPathK.StrokeThickness = 1;

            kPathGeometry.Figures.Add(kPathFigure);
            drawPathK.Data = kPathGeometry;

            drawPathUp.StrokeThickness = 1;        

            uPathGeometry.Figures.Add(uPathFigure);
            drawPathUp.Data = uPathGeometry;

            drawPathDn.StrokeThickness = 1;
            dPathGeometry.Figures.Add(dPathFigure);
            drawPathDn.Data = dPathGeometry;

            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathUp);
            Tech_Canvas.Children.Add(drawPathDn);

            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
        }

        /// <summary>
        /// Expects at least four comma parts in the order middle colour, upper colour, lower
        /// colour, period, as TC_GetParameter writes them. All four are read in one try block, so a
        /// failure part-way keeps whatever was set before it; a bad period, for example, leaves the
        /// three new colours in place. The strokes and bindings are reapplied either way.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] split_param = param.Split(',');

                if (split_param.Count() >= 4)
                {
                    try 
                    {
                        colorK =  new SolidColorBrush((Color)ColorConverter.ConvertFromString(split_param[0]));
                        colorUp =  new SolidColorBrush((Color)ColorConverter.ConvertFromString(split_param[1]));
                        colorDn =  new SolidColorBrush((Color)ColorConverter.ConvertFromString(split_param[2]));

                        colorK.Freeze();
                        colorUp.Freeze();
                        colorDn.Freeze();

                        m_Bollinger.Value = Int32.Parse(split_param[3]);
                    }
                    catch (Exception ex) 
                    {
                        Func.SystemLogger(Define.LogStatus.LOG_STATUS_ERROR, this, ex.StackTrace);
                    }                    
                }                
            }

            drawPathK.Stroke = colorK;
            drawPathUp.Stroke = colorUp;
            drawPathDn.Stroke = colorDn;

            infoItem1.SetPathColorBinding(drawPathUp);
            infoItem2.SetPathColorBinding(drawPathK);
            infoItem3.SetPathColorBinding(drawPathDn);
        }

        public override string TC_GetParameter()
        {
            return String.Format("{0},{1},{2},{3}", drawPathK.Stroke,
                                             drawPathUp.Stroke,
                                             drawPathDn.Stroke,
                                m_Bollinger.Value);
        }
                
        public override void TC_DrawTech()
        {            
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();

            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            uPathFigure.Segments.Clear();            
        }                

        #region -- s_Func_SetDatas(TC_SetTechData)
        /// <summary>
        /// Returns before refreshing when there are no bars, so the lists and limits keep their
        /// previous state.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0) return;

            if (refreshData)
            {
                TC_Period = "(" + m_Bollinger.Value.ToString() +")";
                infoItem1.text_title.Text = "Bollinger" + TC_Period;

                int baridx;

                list_k.Clear();
                list_up.Clear();
                list_dn.Clear();
                               

                double val_up = 0, val_dn = 0, val_k = 0;

                // m_Bollinger.Value 일 평균지표 값 초기 셋팅
                for (baridx = 0; baridx < m_Bollinger.Value && baridx < TotalBarCount; ++baridx)
                {
                    // Bars with an index below the period get zeros so that list index equals bar
                    // index; DrawData never draws these entries.
                    list_k.Add(val_k);
                    list_up.Add(val_up);
                    list_dn.Add(val_dn);
                }                

                // 볼린저 밴드 계산후 리스트에 추가
                for (baridx = m_Bollinger.Value; baridx < TotalBarCount; ++baridx)
                {
                    KData kd;
                    double sum_close = 0;
                    // The whole window of closes is summed again for every bar, so the cost is
                    // bars times period. Example with period 3 and closes 1, 2, 3, 4: bars 0 to 2
                    // hold zeros, and bar 3 averages 2, 3 and 4 to 3. The squared gaps sum to 2,
                    // sigma is the root of 2/3 (about 0.82), and the bands are about 4.63 and
                    // 1.37.
                    for (int i = 0; i < m_Bollinger.Value; i++)
                    {
                        kd = GetBarData(baridx - i);
                        sum_close += kd.Close;
                    }

                    val_k = sum_close / m_Bollinger.Value;

                    double sigma = 0;
                    for (int i = 0; i < m_Bollinger.Value; i++)
                    {
                        kd = GetBarData(baridx - i);
                        sigma += Math.Pow((kd.Close - val_k), 2);
                    }
                    // Dividing by the period rather than period minus one gives the population
                    // deviation.
                    sigma = Math.Sqrt(sigma / m_Bollinger.Value);                    
                    
                    list_k.Add(val_k);
                    list_up.Add(val_k + 2 * sigma);
                    list_dn.Add(val_k - 2 * sigma);
                }                
            }

            // The two band lists are passed with CHART_TYPE.PRICE and true; the middle line uses
            // the defaults.
            setDataLimit(list_k);
            setDataLimit(list_up, CHART_TYPE.PRICE, true);
            setDataLimit(list_dn, CHART_TYPE.PRICE, true);
        }        
        #endregion

        /// <summary>
        /// Clears and rebuilds all three figures on every call. The first bar at or past the period
        /// sets the StartPoints, since x_k is still -1 until then, and each later bar adds one
        /// segment to each figure. This keeps the three figures at the same segment count. Slot cnt
        /// is centred at cnt*BarWidth + BarWidth/2.
        /// </summary>
        private void DrawData()
        {
            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            uPathFigure.Segments.Clear();

            if (ViewBarCount < 0) return;

            double unitheight = UnitHeight;
            double x_offset = BarWidth / 2;

            int barOffset = ViewBarIndex;

            double x_k = -1, y_up = -1, y_k = -1, y_dn = -1;
            
            for (int baridx = barOffset, cnt = 0; cnt < ViewBarCount && baridx < list_k.Count; ++baridx, cnt++)
            {
                // A negative start index ends drawing at once.
                if (baridx < 0) break;

                if (baridx >= m_Bollinger.Value)
                {
                    bool isFirst = x_k < 0;
                    x_k = cnt * BarWidth + x_offset;
                    y_k = GetTechLineY(list_k[baridx], unitheight);

                    y_dn = GetTechLineY(list_dn[baridx], unitheight);
                    y_up = GetTechLineY(list_up[baridx], unitheight);

                    if (isFirst)
                    {
                        kPathFigure.StartPoint = (new Point(x_k, y_k));
                        uPathFigure.StartPoint = (new Point(x_k, y_up));
                        dPathFigure.StartPoint = (new Point(x_k, y_dn));
                    }
                    else
                    {
                        kPathFigure.Segments.Add(new LineSegment(new Point(x_k, y_k), true));
                        uPathFigure.Segments.Add(new LineSegment(new Point(x_k, y_up), true));
                        dPathFigure.Segments.Add(new LineSegment(new Point(x_k, y_dn), true));
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the band values from the closes of the last m_Bollinger bars ending at bar
        /// TotalBarCount-1. isAdd appends them for a new bar; otherwise the last entries are
        /// overwritten. While the lists are still shorter than the period, they are only padded
        /// with zeros up to TotalBarCount.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 0)
            {
                return;
            }
            int TotalBarCount_Realtime = TotalBarCount - 1;
            
            double val_up = 0, val_dn = 0, val_k = 0;                  

            if (list_k.Count >= m_Bollinger.Value)
            {                
                //// val_k 값은 n 일 평균가격임

                double total_price = 0;

                for (int i = 0; i < m_Bollinger.Value; i++)
                {
                    KData kd = GetBarData(TotalBarCount_Realtime - i);
                    total_price += kd.Close;
                }

                val_k = total_price / m_Bollinger.Value;

                double sigma = 0;

                for (int i = 0; i < m_Bollinger.Value; i++)
                {
                    KData kd = GetBarData(TotalBarCount_Realtime - i);
                    sigma += (kd.Close - val_k) * (kd.Close - val_k);
                }
                sigma = Math.Sqrt(sigma / m_Bollinger.Value);

                if (isAdd)
                {
                    list_k.Add(val_k);
                    list_up.Add(val_k + (2 * sigma));
                    list_dn.Add(val_k - (2 * sigma));
                }
                else
                {
                    list_k[list_k.Count - 1] = val_k;
                    list_up[list_up.Count - 1] = val_k + (2 * sigma);
                    list_dn[list_dn.Count - 1] = val_k - (2 * sigma);
                }
            }
            else
            {
                
                for (int i = list_k.Count; i < TotalBarCount; i++)
                {
                    list_k.Add(val_k);
                    list_up.Add(val_up);
                    list_dn.Add(val_dn);
                }
            }

            // Only one side is widened per call: the lower band is checked only when the upper one
            // did not raise TC_viewMax, and both are compared after dividing by 10000000000.
            if (TC_viewMax < list_up.Last() / 10000000000) TC_viewMax = list_up.Last() / 10000000000;
            else if (TC_viewMin > list_dn.Last() / 10000000000) TC_viewMin = list_dn.Last() / 10000000000;
        }

        /// <summary>
        /// Uses the index of the middle figure's last segment for all three figures, which holds
        /// because DrawData adds to all three together. Only Y changes; X stays at the last slot.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            var scaleMax = TC_scaleMax;
            var scaleMin = TC_scaleMin;

            if (scaleMax < scaleMin) return;
            if (kPathFigure.Segments.Count < 1 || list_k.Count == 0) return;

            double unitheight = UnitHeight;
            double y = GetTechLineY(list_k.Last(), unitheight);
            double y_down = GetTechLineY(list_dn.Last(), unitheight);
            double y_up = GetTechLineY(list_up.Last(), unitheight);

            int segIdx1 = kPathFigure.Segments.Count - 1;
            double xSeg = ((LineSegment)kPathFigure.Segments.Last()).Point.X;

            kPathFigure.Segments[segIdx1] = new LineSegment(new Point(xSeg, y), true);
            uPathFigure.Segments[segIdx1] = new LineSegment(new Point(xSeg, y_up), true);
            dPathFigure.Segments[segIdx1] = new LineSegment(new Point(xSeg, y_down), true);            
        }

        #region -- 볼린져 밴드 설정창 t_Bollinger
        /// <summary>
        /// The period comes first, then the upper, middle and lower colours, in the order the panel
        /// lists them.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            var settingParameterBindings = new List<ParamControl>() {
                                                    SettingBindingInteger(m_Bollinger, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, Int32.MaxValue),
                                                    SettingBindingColor(drawPathUp, Func.GetResource("TechLine.Bollinger.k02", "Color").ToString()),
                                                    SettingBindingColor(drawPathK, Func.GetResource("TechLine.Bollinger.k03", "Color").ToString()),
                                                    SettingBindingColor(drawPathDn, Func.GetResource("TechLine.Bollinger.k04", "Color").ToString())
                                                };

            return settingParameterBindings;
        }
        #endregion

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem1, infoItem2, infoItem3 };
        }

        /// <summary>
        /// Shows the three values at bar idx. An index outside 0 to TotalBarCount-1 clears them,
        /// and an index past list_k leaves them unchanged.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0 || TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_up[idx]);
                    infoItem2.C0 = TransValueFormat(list_k[idx]);
                    infoItem3.C0 = TransValueFormat(list_dn[idx]);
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

            // The date text is cleared only when the control takes hit tests.
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }

    }
}
