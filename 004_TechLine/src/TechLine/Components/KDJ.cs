/*
 * Computes the KDJ stochastic indicator from the chart's bars and draws its K, D and J lines as
 * WPF paths on Tech_Canvas. TC_SetTechData rebuilds the three value lists over every bar and sets
 * their data limits. DrawData, called from TC_DrawTech, turns the visible slice of those lists
 * into line segments. TC_SetRealTimeData and TC_RedrawLastBar then update only the newest value
 * and the last drawn segment, so they rely on the lists and figures already being filled by a full
 * compute and draw. Colors and periods travel as one comma string through TC_SetComponent and
 * TC_GetParameter, in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using I4Framework;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class KDJ : BaseControl
    {
        //下方資訊物件
        private InfoItem infoItem1 = new InfoItem();//項目1
        /// <summary>
        /// Shows the %D value, with its color bound to the D path.
        /// </summary>
        private InfoItem infoItem2 = new InfoItem();//項目2
        /// <summary>
        /// Shows the %J value; it is only handed out and cleared when isShowJ is set.
        /// </summary>
        private InfoItem infoItem3 = new InfoItem();//項目3

        #region 設定值變數宣告
        /// <summary>
        /// Default line colors, kept until TC_SetComponent parses new ones from its parameter
        /// string.
        /// </summary>
        private SolidColorBrush colorK = Brushes.Red;
        private SolidColorBrush colorD = Brushes.Green;
        private SolidColorBrush colorJ = Brushes.White;
        //實際值變數
        public BaseProperty<int> m_rsv = new BaseProperty<int>(0);
        /// <summary>
        /// Smoothing divisor for K, so each new K keeps (n-1)/n of the previous K. With the default
        /// 3, K takes two thirds of the old K plus one third of the RSV.
        /// </summary>
        public BaseProperty<int> m_k = new BaseProperty<int>(3);
        /// <summary>
        /// Smoothing divisor for D, applied to K the same way that m_k is applied to RSV.
        /// </summary>
        public BaseProperty<int> m_d = new BaseProperty<int>(3);
        #endregion
        #region 資料運算用變數宣告
        /// <summary>
        /// One entry per bar, with the same index as GetBarData. list_j only receives values while
        /// isShowJ is true.
        /// </summary>
        List<double> list_k = new List<double>();
        List<double> list_d = new List<double>();
        List<double> list_j = new List<double>();
        #endregion

        #region 繪製用
        Path drawPathK = new Path();
        Path drawPathD = new Path();
        Path drawPathJ = new Path();
        /// <summary>
        /// Each line owns a single figure whose segments are cleared and rebuilt on every draw.
        /// </summary>
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();
        PathFigure dPathFigure = new PathFigure();
        PathFigureCollection dPathFigureCollection = new PathFigureCollection();
        PathGeometry dPathGeometry = new PathGeometry();
        PathFigure jPathFigure = new PathFigure();
        PathFigureCollection jPathFigureCollection = new PathFigureCollection();
        PathGeometry jPathGeometry = new PathGeometry();

        #endregion


        private string m_name1 = "";
        private string m_name2 = "";
        private string m_name3 = "";

        /// <summary>
        /// Gates J's computation, drawing, info item and range checks all at once.
        /// </summary>
        private bool isShowJ = true;
        public KDJ()
        {
            drawPathK.Stroke = colorK;
            drawPathK.StrokeThickness = 1;

            drawPathD.Stroke = colorD;
            drawPathD.StrokeThickness = 1;

            drawPathJ.Stroke = colorJ;
            drawPathJ.StrokeThickness = 1;


            // Links figure, collection, geometry and path once, so later edits to a figure's
            // Segments show up on the canvas without reassigning Data.
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;

            dPathFigureCollection.Add(dPathFigure);
            dPathGeometry.Figures = dPathFigureCollection;
            drawPathD.Data = dPathGeometry;

            jPathFigureCollection.Add(jPathFigure);
            jPathGeometry.Figures = jPathFigureCollection;
            drawPathJ.Data = jPathGeometry;




            m_name1 = Func.GetResource("TechLine.KDJ.k01", "%K").ToString();
            m_name2 = Func.GetResource("TechLine.KDJ.k02", "%D").ToString();
            m_name3 = Func.GetResource("TechLine.KDJ.k03", "%J").ToString();
            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
            // The paths are added to the canvas a single time here; every later method only
            // changes their geometry or stroke.
            Tech_Canvas.Children.Add(drawPathK);
            Tech_Canvas.Children.Add(drawPathD);
            Tech_Canvas.Children.Add(drawPathJ);
        }

        /// <summary>
        /// 設定指標可變動的設定
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            try
            {
                // An empty string, or one with fewer than six comma parts, leaves the current
                // colors and periods unchanged.
                if (param != "")
                {
                    string[] group = param.Split(',');
                    // Expected order: K color, D color, J color, RSV window, K period, D period.
                    // TC_GetParameter writes the same order.
                    if (group.Count() >= 6)
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(group[0]));
                        colorD = new SolidColorBrush((Color)ColorConverter.ConvertFromString(group[1]));
                        colorJ = new SolidColorBrush((Color)ColorConverter.ConvertFromString(group[2]));

                        // These values are parsed after the three colors, so a bad number still
                        // leaves any colors already parsed in place.
                        m_rsv.Value = int.Parse(group[3]);
                        m_k.Value = int.Parse(group[4]);
                        m_d.Value = int.Parse(group[5]);
                        // The brushes are frozen, which makes them immutable once they are
                        // assigned as strokes.
                        colorK.Freeze();
                        colorD.Freeze();
                        colorJ.Freeze();
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse error is only logged, and the method still goes on to apply strokes and
                // bindings below.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
            // The strokes are reapplied in every case, so the paths match whatever brush fields
            // are current.
            drawPathK.Stroke = colorK;
            drawPathD.Stroke = colorD;
            drawPathJ.Stroke = colorJ;

            // Binds each info item's color to its path, so color changes made in settings also
            // reach the info labels.
            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathD);
            infoItem3.SetPathColorBinding(drawPathJ);
            //設定小數點位數
            DecimalCnt = 2;
        }

        /// <summary>
        /// 將指標客制化的參數格式字串傳遞出去
        /// </summary>
        public override string TC_GetParameter()
        {
            // A SolidColorBrush prints its color as a hex string, which ColorConverter in
            // TC_SetComponent can parse back.
            return string.Format("{0},{1},{2},{3},{4},{5}",
                  drawPathK.Stroke,
                  drawPathD.Stroke,
                  drawPathJ.Stroke,
                  m_rsv.Value,
                  m_k.Value,
                  m_d.Value);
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
            jPathFigure.Segments.Clear();
        }


        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars, the lists and limits are left as they were.
            if (TotalBarCount == 0)
            { return; }

            // When refreshData is false, the stored lists are reused and only their data limits
            // are reapplied below.
            if (refreshData)
            {
                TC_Period = string.Format("({0},{1},{2})", m_rsv.Value, m_k.Value, m_d.Value);
                infoItem1.text_title.Text = "KDJ" + TC_Period;

                list_k.Clear();
                list_d.Clear();
                list_j.Clear();

                double hh = 0; //過程中最大
                double ll = 0; //過程中最小
                double rsv = 0;
                double k = 0;
                double d = 0;

                // For each bar, the window is that bar plus up to m_rsv-1 earlier bars, cut short
                // near the start. With m_rsv 9 at i=3, only bars 0 to 3 are scanned.
                for (int i = 0; i < TotalBarCount; i++)
                {
                    KData d1 = GetBarData(i);
                    hh = d1.High;
                    ll = d1.Low;

                    for (int j = 1; j <= i && j < m_rsv.Value; j++)
                    {
                        KData bar_d = GetBarData(i - j);
                        if (bar_d.High > hh)
                            hh = bar_d.High;
                        if (bar_d.Low < ll)
                            ll = bar_d.Low;
                    }

                    // A flat window, where high equals low, would divide by zero, so RSV is fixed
                    // at the midpoint 50.
                    if (hh != ll)
                        rsv = (d1.Close - ll) / (hh - ll) * 100;
                    else
                        rsv = 50;

                    // K and D both start from 0 and carry over from bar to bar. Example with
                    // m_k=m_d=3 and RSV 90 on the first bar: K=30, D=10, J=3*30-2*10=70.
                    k = k * (m_k.Value - 1) / m_k.Value + rsv / m_k.Value;
                    d = d * (m_d.Value - 1) / m_d.Value + k / m_d.Value;
                    list_k.Add(k);
                    list_d.Add(d);

                    if (isShowJ)
                    {
                        list_j.Add(3 * k - 2 * d);
                    }
                }
            }
            //資料上下限
            setDataLimit(list_k, CHART_TYPE.INDICATOR, false, 0);
            // The limits are taken from K, D and, if shown, J, so the scale covers all the drawn
            // lines.
            setDataLimit(list_d, CHART_TYPE.INDICATOR, true, 0);
            if (isShowJ)
            {
                setDataLimit(list_j, CHART_TYPE.INDICATOR, true, 0);
            }
        }

        private void DrawData()
        {
            // Segments are rebuilt from scratch on each draw, so stale points from an earlier
            // scroll position never remain.
            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            jPathFigure.Segments.Clear();

            int drawBarCnt = ViewBarCount;//要繪製根數
            if (drawBarCnt == 0)
                return;
            double unit_height = UnitHeight;
            // Half a bar width centers each point on its bar.
            double bar_width = BarWidth / 2;

            int dataIdx = ViewBarIndex;

            double xVal;
            double yValK = -1;
            double yValD = -1;
            double yValJ = -1;
            // Walks the lists from the first visible bar, stopping after ViewBarCount points or at
            // the end of the data.
            for (int idx = dataIdx, screen_bar_idx = 0; screen_bar_idx < drawBarCnt && idx < list_k.Count; idx++, screen_bar_idx++)
            {
                // A negative start index ends the loop before anything is added.
                if (idx < 0)
                    break;
                // Example: with BarWidth 8, screen bar 0 sits at x=4 and screen bar 2 at x=20.
                xVal = screen_bar_idx * BarWidth + bar_width;
                yValK = GetTechLineY(list_k[idx], unit_height);
                yValD = GetTechLineY(list_d[idx], unit_height);
                if (isShowJ)
                {
                    yValJ = GetTechLineY(list_j[idx], unit_height);
                }

                // The first visible bar only sets StartPoint, so each figure holds one segment
                // fewer than the number of points drawn.
                if (screen_bar_idx == 0)
                {
                    kPathFigure.StartPoint = new Point(xVal, yValK);
                    dPathFigure.StartPoint = new Point(xVal, yValD);
                    if (isShowJ)
                    {
                        jPathFigure.StartPoint = new Point(xVal, yValJ);
                    }
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new Point(xVal, yValK), true));
                    dPathFigure.Segments.Add(new LineSegment(new Point(xVal, yValD), true));
                    if (isShowJ)
                    {
                        jPathFigure.Segments.Add(new LineSegment(new Point(xVal, yValJ), true));
                    }
                }
            }
        }



        /// <summary>
        /// 取即時資料
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
            { return; }

            double hh = 0; //過程中最大
            double ll = 0; //過程中最小
            double rsv = 0;
            double k = 0;
            double d = 0;
            // Only the newest bar is recomputed, using the same RSV window rule as TC_SetTechData.
            int idx = TotalBarCount - 1;

            KData d1 = GetBarData(idx);
            hh = d1.High;
            ll = d1.Low;

            for (int j = 1; j <= idx && j < m_rsv.Value; j++)
            {
                KData bar_d = GetBarData(idx - j);
                if (bar_d.High > hh)
                    hh = bar_d.High;
                if (bar_d.Low < ll)
                    ll = bar_d.Low;
            }

            if (hh != ll)
                rsv = (d1.Close - ll) / (hh - ll) * 100;
            else
                rsv = 50;

            // When isAdd is set, a new bar is appended and smoothed from the last stored K and D.
            // If the lists are empty, K and D stay 0.
            if (isAdd)
            {
                if (list_k.Count > 0)
                {
                    k = list_k[list_k.Count - 1] * (m_k.Value - 1) / m_k.Value + rsv / m_k.Value;
                    d = list_d[list_d.Count - 1] * (m_d.Value - 1) / m_d.Value + k / m_d.Value;
                }

                list_k.Add(k);
                list_d.Add(d);
                if (isShowJ)
                {
                    list_j.Add((3 * k - 2 * d));
                }
            }
            else
            {
                // Otherwise the newest bar changed in place, so it is resmoothed from the entry
                // before it and overwrites the last entry. With fewer than two entries nothing is
                // replaced, and k and d stay 0 for the checks below.
                if (list_k.Count > 1)
                {
                    k = list_k[list_k.Count - 2] * (m_k.Value - 1) / m_k.Value + rsv / m_k.Value;
                    d = list_d[list_d.Count - 2] * (m_d.Value - 1) / m_d.Value + k / m_d.Value;

                    list_k[list_k.Count - 1] = k;
                    list_d[list_d.Count - 1] = d;
                    if (isShowJ)
                    {
                        list_j[list_j.Count - 1] = (3 * k - 2 * d);
                    }
                }
            }

            // Widens the view range to include the new values, without going over every bar again.
            if (TC_viewMax < k)
            {
                TC_viewMax = k;
            }
            else if (TC_viewMin > k)
            {
                TC_viewMin = k;
            }

            if (TC_viewMax < d)
            {
                TC_viewMax = d;
            }
            else if (TC_viewMin > d)
            {
                TC_viewMin = d;
            }

            if (isShowJ)
            {
                // J is read back from the list rather than from k and d, because when no
                // replacement happened the list keeps its earlier value.
                double jData = list_j.Last();
                if (TC_viewMax < jData)
                {
                    TC_viewMax = jData;
                }
                else if (TC_viewMin > jData)
                {
                    TC_viewMin = jData;
                }
            }
        }


        public override void TC_RedrawLastBar()
        {
            // When the scale is invalid, the method leaves the drawing untouched.
            double max = TC_scaleMax;
            double min = TC_scaleMin;
            if (max < min)
                return;
            // At least one segment is needed, because the last bar is moved by replacing the last
            // segment; StartPoint is never changed here.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }
            double u_height = UnitHeight;


            double yK = GetTechLineY(list_k.Last(), u_height);
            double yD = GetTechLineY(list_d.Last(), u_height);

            // The x position of the old segment is kept, and only y is moved to the newest list
            // values. D and J use the same index as K.
            int idx = kPathFigureCollection[0].Segments.Count - 1;
            double x = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;
            kPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(x, yK), true);
            dPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(x, yD), true);

            if (isShowJ)
            {
                double yJ = GetTechLineY(list_j.Last(), u_height);
                jPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(x, yJ), true);
            }
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // A minimum of 1 for every period keeps m_k and m_d from being zero divisors in the
            // smoothing formula.
            return new List<ParamControl>{
                SettingBindingInteger(m_rsv,Func.GetResource("TechLine.KDJ.k04","RSV").ToString(), 1, int.MaxValue),//RSV
                SettingBindingInteger(m_k,Func.GetResource("TechLine.KDJ.k01","%K").ToString(), 1, int.MaxValue),//%K
                SettingBindingColor(drawPathK,Func.GetResource("TechLine.Avg.k02","Color").ToString(), 0),//顏色
                SettingBindingInteger(m_d,Func.GetResource("TechLine.KDJ.k02","%D").ToString(), 1, int.MaxValue),//%D
                SettingBindingColor(drawPathD,Func.GetResource("TechLine.Avg.k02","Color").ToString(), 0),//顏色
                SettingBindingColor(drawPathJ,Func.GetResource("TechLine.KDJ.k03","%J Color").ToString(), 0)//%J顏色
            };
        }

        //將下方顯示值的物件群組(List<InfoItem>)傳遞給上層
        public override List<InfoItem> TC_GetInfoItemList()
        {
            // K and D are always listed, and J only when isShowJ is set.
            List<InfoItem> show_list = new List<InfoItem>();

            show_list.Add(infoItem1);
            show_list.Add(infoItem2);
            if (isShowJ)
            {
                show_list.Add(infoItem3);
            }

            return show_list;
        }


        //顯示指定位置的值在介面下方
        public override void TC_ShowInfo(int idx)
        {
            //判斷idx是否在可取得資料的BAR區間中
            if (TotalBarCount == 0 || TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            // Each value is written only if its list reaches idx, so the labels stay blank-free
            // while the lists are shorter than the bar count.
            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                }
                if (idx < list_d.Count)
                {
                    infoItem2.C0 = TransValueFormat(list_d[idx]);
                }
                if (idx < list_k.Count)
                {
                    infoItem3.C0 = TransValueFormat(list_j[idx]);
                }
            }
            else
            {
                clearInfo();
            }
        }

        /// <summary>
        /// The date info is cleared only while the control takes hit tests.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";
            infoItem2.C0 = "";
            if (isShowJ)
            {
                infoItem3.C0 = "";
            }

            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
