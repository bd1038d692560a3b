/*
 * Computes and plots a directional movement indicator over the chart's bars as three lines. The
 * lines are a smoothed ADX line (list_k), a plus-directional line (list_d) and a minus-directional
 * line (list_j), each stored multiplied by 100. TC_SetTechData rebuilds every series from bar 0
 * and keeps the running smoothed movements and true range in list_pos, list_neg and list_tr, so
 * that TC_SetRealTimeData can recompute only the newest bar from the previous entry; it must
 * therefore run first. DrawData turns the visible slice into three path figures attached to
 * Tech_Canvas in the constructor, and TC_RedrawLastBar moves only the final segment for live
 * ticks. TC_SetComponent and TC_GetParameter exchange a comma-separated
 * "colorK,colorD,colorJ,period" string.
 */
using I4Framework;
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
    public class DMI : BaseControl
    {
        /// <summary>
        /// Legend entries, one per line: infoItem1 shows the ADX value, infoItem2 the plus line and
        /// infoItem3 the minus line, filled by TC_ShowInfo through C0.
        /// </summary>
        private InfoItem infoItem1 = new InfoItem();
        private InfoItem infoItem2 = new InfoItem();
        private InfoItem infoItem3 = new InfoItem();

        /// <summary>
        /// Default strokes for the three lines, replaced by TC_SetComponent when it receives a
        /// parameter string with at least four fields.
        /// </summary>
        private SolidColorBrush colorK = Brushes.Red;
        private SolidColorBrush colorD = Brushes.Green;
        private SolidColorBrush colorJ = Brushes.White;

        /// <summary>
        /// Parallel per-bar series: list_k holds ADX×100, list_d plus-DI×100 and list_j
        /// minus-DI×100, one entry per bar index.
        /// </summary>
        private List<double> list_k = new List<double>();
        private List<double> list_d = new List<double>();
        private List<double> list_j = new List<double>();
        /// <summary>
        /// Running smoothed plus movement, minus movement and true range per bar, so a real-time
        /// update can continue the smoothing without replaying the history.
        /// </summary>
        private List<double> list_pos = new List<double>();
        private List<double> list_neg = new List<double>();
        private List<double> list_tr = new List<double>();

        private Path drawPathK = new Path();
        private Path drawPathD = new Path();
        private Path drawPathJ = new Path();

        /// <summary>
        /// Each line is a single PathFigure inside a PathGeometry set as its Path's Data, so
        /// editing the figure's segments is enough to change what the Path draws.
        /// </summary>
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();

        private PathFigure dPathFigure = new PathFigure();
        private PathFigureCollection dPathFigureCollection = new PathFigureCollection();
        private PathGeometry dPathGeometry = new PathGeometry();

        private PathFigure jPathFigure = new PathFigure();
        private PathFigureCollection jPathFigureCollection = new PathFigureCollection();
        private PathGeometry jPathGeometry = new PathGeometry();

        private String m_name1 = "";
        private String m_name2 = "";
        private String m_name3 = "";

        /// <summary>
        /// Smoothing period, default 14; each smoothing step weights the old value by
        /// (period-1)/period and the new input by 1/period.
        /// </summary>
        public BaseProperty<int> m_DMI = new BaseProperty<int>(14);

        public DMI()
        {
            drawPathK.StrokeThickness = 1;
            drawPathD.StrokeThickness = 1;
            drawPathJ.StrokeThickness = 1;

            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;

            dPathFigureCollection.Add(dPathFigure);
            dPathGeometry.Figures = dPathFigureCollection;
            drawPathD.Data = dPathGeometry;

            jPathFigureCollection.Add(jPathFigure);
            jPathGeometry.Figures = jPathFigureCollection;
            drawPathJ.Data = jPathGeometry;

            // Legend titles come from resources with fallback text; m_name1 later gets the period
            // appended in parentheses.
            m_name1 = Func.GetResource("TechLine.DMI.k01", "DMI").ToString();
            m_name2 = Func.GetResource("TechLine.DMI.k02", "DM").ToString();
            m_name3 = Func.GetResource("TechLine.DMI.k03", "DI").ToString();
            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);

            // The three paths are added to the canvas once here; later drawing only rewrites their
            // figures.
            this.Tech_Canvas.Children.Add(drawPathK);
            this.Tech_Canvas.Children.Add(drawPathD);
            this.Tech_Canvas.Children.Add(drawPathJ);
        }

        public override void TC_SetComponent(string param)
        {
            // An empty string keeps the current colors and period, but the strokes, legend title
            // and bindings below are still applied.
            if (param != "")
            {
                string[] m_param = param.Split(',');
                // A string with fewer than four fields is ignored entirely.
                if (m_param.Count() >= 4)
                {
                    try
                    {
                        // Fields are applied one after another, so a bad value leaves the earlier
                        // fields already applied and the later ones unchanged; the exception is
                        // only logged.
                        colorK = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(m_param[0]));
                        colorD = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(m_param[1]));
                        colorJ = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(m_param[2]));
                        m_DMI.Value = int.Parse(m_param[3]);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger( I4Framework.Define.LogStatus.ERROR, this, ex.StackTrace);
                    }
                    
                    // Freezing makes the brushes read-only before they are shared with the paths
                    // and legend bindings.
                    colorK.Freeze();
                    colorD.Freeze();
                    colorJ.Freeze();
                }

            }

            drawPathK.Stroke = colorK;
            drawPathD.Stroke = colorD;
            drawPathJ.Stroke = colorJ;
            // Uses TC_Period as it currently stands; TC_SetTechData(true) rewrites it from the
            // current period.
            infoItem1.text_title.Text = m_name1 + TC_Period;

            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathD);
            infoItem3.SetPathColorBinding(drawPathJ);
            DecimalCnt = 2;
        }

        public override String TC_GetParameter()
        {
            // SolidColorBrush.ToString yields "#AARRGGBB" text, which ColorConverter in
            // TC_SetComponent reads back, e.g. the defaults give
            // "#FFFF0000,#FF008000,#FFFFFFFF,14".
            return String.Format("{0},{1},{2},{3}", drawPathK.Stroke, drawPathD.Stroke, drawPathJ.Stroke, m_DMI.Value);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            // Only the segments are removed; each figure's StartPoint stays until DrawData sets it
            // again.
            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            jPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars nothing is computed and the series keep their previous contents.
            if (TotalBarCount == 0 || (TotalBarCount == 0))
            {
                return;
            }

            // With refreshData false only the display limits at the end are recomputed from the
            // existing series.
            if (refreshData)
            {
                TC_Period = "(" + m_DMI.Value + ")";
                infoItem1.text_title.Text = m_name1 + TC_Period;

                list_k.Clear();
                list_d.Clear();
                list_j.Clear();

                // Both DI values and the ADX seed start at 0.5, which is also the fallback used
                // when the range or the DI sum is zero.
                double PDI = 0.5, MDI = 0.5, DX = 0, ADX = 0.5;
                double tempTR = 0, tempPDM = 0, tempMDM = 0;
                double tempP = 0, tempM = 0, tempT = 0;

                //-- 第一筆數據特別處理--
                ADX = (ADX * (m_DMI.Value - 1) + DX) / m_DMI.Value;
                // Bar 0 has no previous bar, so its ADX comes from smoothing the 0.5 seed with DX
                // 0: with period 14, (0.5×13+0)/14 ≈ 0.464, stored as 46.4; both DI lines start at
                // 50 and the running values at 0.
                list_k.Add(ADX * 100);
                list_d.Add(50);
                list_j.Add(50);

                list_pos.Add(tempP);
                list_neg.Add(tempM);
                list_tr.Add(tempT);

                // Every later bar is compared with the bar before it.
                for (int m_idx = 1; m_idx < TotalBarCount; m_idx++)
                {
                    KData curr_bar = GetBarData(m_idx);
                    tempTR = curr_bar.High - curr_bar.Low;
                    KData pre_bar = GetBarData(m_idx - 1);

                    // Plus movement is the rise of the high and minus movement the fall of the
                    // low, each clamped at 0; high 12 after 11 gives 1, low 10 after 10.5 gives
                    // 0.5, and both may be positive on one bar.
                    tempPDM = curr_bar.High - pre_bar.High;
                    if (tempPDM < 0) tempPDM = 0;
 

                    tempMDM = pre_bar.Low - curr_bar.Low;
                    if (tempMDM < 0) tempMDM = 0;

                    double highLow, highClose, LowClose;
                    // True range is the largest of high-low, |high-prevClose| and |low-prevClose|;
                    // with prev close 10, high 12 and low 11 these are 1, 2 and 1, so TR is 2.
                    highLow = curr_bar.High - curr_bar.Low;
                    double TrV = highLow;
                    highClose = (curr_bar.High - pre_bar.Close);
                    if (highClose >= 0)
                    {
                        if (highClose > highLow) TrV = highClose;
                    }
                    else if ((-highClose) > highLow)
                        TrV = (-highClose);
                    LowClose = (curr_bar.Low - pre_bar.Close);
                    if (LowClose >= 0)
                    {
                        if (LowClose > TrV) TrV = LowClose;
                    }
                    else if ((-LowClose) > TrV)
                        TrV = (-LowClose);
                    tempTR = TrV;
                    // Wilder-style smoothing: previous 1.3, new movement 2, period 14 gives
                    // (1.3×13+2)/14 = 1.35.
                    tempP = (tempP * (m_DMI.Value - 1) + tempPDM) / m_DMI.Value;
                    tempM = (tempM * (m_DMI.Value - 1) + tempMDM) / m_DMI.Value;
                    tempT = (tempT * (m_DMI.Value - 1) + tempTR) / m_DMI.Value;

                    // When the smoothed true range is 0, as with flat bars from the start, both DI
                    // values fall back to 0.5 instead of dividing by zero.
                    if (tempT > 0)
                    {
                        PDI = (double)tempP / tempT;
                        MDI = (double)tempM / tempT;
                    }
                    else
                    {
                        PDI = 0.5;
                        MDI = 0.5;
                    }
                    // DX is |PDI-MDI|/(PDI+MDI); PDI 0.3 and MDI 0.1 give 0.2/0.4 = 0.5, and a
                    // zero sum gives 0.5.
                    if (((PDI + MDI) == 0))
                        DX = 0.5;
                    else
                    {
                        DX = (PDI - MDI) / (PDI + MDI);
                        if (DX < 0) DX = -DX;
                    }
                    
                    // ADX is DX smoothed with the same period as the movements.
                    ADX = (ADX * (m_DMI.Value - 1) + DX) / m_DMI.Value;
                    list_k.Add(ADX * 100);
                    list_d.Add(PDI * 100);
                    list_j.Add(MDI * 100);
                    list_pos.Add(tempP);
                    list_neg.Add(tempM);
                    list_tr.Add(tempT);
                }
 
            }
            // The ADX call passes false while the two DI calls use setDataLimit's default for that
            // argument.
            setDataLimit(list_k, CHART_TYPE.INDICATOR, false);
            setDataLimit(list_d, CHART_TYPE.INDICATOR);
            setDataLimit(list_j, CHART_TYPE.INDICATOR);
        }

        private void DrawData()
        {
            // Every draw rebuilds the three figures from scratch.
            kPathFigure.Segments.Clear();
            dPathFigure.Segments.Clear();
            jPathFigure.Segments.Clear();

            int barCount = ViewBarCount;
            if (barCount == 0)
            {
                return;
            }
            
            double unit = UnitHeight;
            double barHalfWidth = BarWidth / 2;
            double pathXPont = -1;
            double pathkYPont = -1, pathdYPont = -1, pathjYPont = -1;
            
            int m_idx = -1;
            int m_cnt = 0;
            // Walks from ViewBarIndex for at most ViewBarCount bars and stops at the end of
            // list_k; list_d and list_j are read at the same index, so they must be at least as
            // long.
            for (int idx = ViewBarIndex; (m_cnt < barCount && idx < list_k.Count); idx++, m_cnt++)
            {
                m_idx = idx;
                // A negative start index draws nothing.
                if (m_idx < 0)
                {
                    break;
                }
          
                // The x value is the centre of the m_cnt-th visible slot: BarWidth 8 and m_cnt 2
                // give 2×8+4 = 20.
                pathXPont = m_cnt * BarWidth + barHalfWidth;
                pathkYPont = GetTechLineY(list_k[m_idx], unit);
                pathdYPont = GetTechLineY(list_d[m_idx], unit);
                pathjYPont = GetTechLineY(list_j[m_idx], unit);

                // The first visible bar becomes the start point and each later one adds a segment,
                // so there is one fewer segment than drawn points, the layout TC_RedrawLastBar
                // relies on.
                if (m_cnt == 0)
                {
                    kPathFigure.StartPoint = new System.Windows.Point(pathXPont, pathkYPont);
                    dPathFigure.StartPoint = new System.Windows.Point(pathXPont, pathdYPont);
                    jPathFigure.StartPoint = new System.Windows.Point(pathXPont, pathjYPont);
                }
                else
                {
                    kPathFigure.Segments.Add(new LineSegment(new System.Windows.Point(pathXPont, pathkYPont), true));
                    dPathFigure.Segments.Add(new LineSegment(new System.Windows.Point(pathXPont, pathdYPont), true));
                    jPathFigure.Segments.Add(new LineSegment(new System.Windows.Point(pathXPont, pathjYPont), true));

                }
            }
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            // The update needs both the newest bar and the bar before it.
            if (TotalBarCount < 2)
            {
                return;
            }

            double PDI = 0.5, MDI = 0.5, DX = 0.5;
            double tempTR = 0, tempPDM = 0, tempMDM = 0;
            double tempP = 0, tempM = 0, tempT = 0;

            // Only the newest bar is recomputed, using the same movement and true-range rules as
            // the full rebuild.
            int m_idx = TotalBarCount - 1;
            KData curr_bar = GetBarData(m_idx);
            tempTR = curr_bar.High - curr_bar.Low;
            KData pre_bar = GetBarData(m_idx - 1);

            tempPDM = curr_bar.High - pre_bar.High;
            if (tempPDM < 0) tempPDM = 0;


            tempMDM = pre_bar.Low - curr_bar.Low;
            if (tempMDM < 0) tempMDM = 0;

            double highLow, highClose, LowClose;
            highLow = curr_bar.High - curr_bar.Low;
            double TrV = highLow;
            highClose = (curr_bar.High - pre_bar.Close);
            if (highClose >= 0)
            {
                if (highClose > highLow) TrV = highClose;
            }
            else if ((-highClose) > highLow)
                TrV = (-highClose);
            LowClose = (curr_bar.Low - pre_bar.Close);
            if (LowClose >= 0)
            {
                if (LowClose > TrV) TrV = LowClose;
            }
            else if ((-LowClose) > TrV)
                TrV = (-LowClose);
            tempTR = TrV;
            // When isAdd is true a new bar was appended, so the last stored entry (Count-1) is the
            // previous bar and a new entry is appended. Otherwise the last bar is being updated,
            // so the entry before it (Count-2) is the previous bar and the last entry is
            // overwritten; that case needs at least two stored entries.
            tempP = (list_pos[list_pos.Count - (isAdd ? 1 : 2)] * (m_DMI.Value - 1) + tempPDM) / m_DMI.Value;
            tempM = (list_neg[list_neg.Count - (isAdd ? 1 : 2)] * (m_DMI.Value - 1) + tempMDM) / m_DMI.Value;
            tempT = (list_tr[list_tr.Count - (isAdd ? 1 : 2)] * (m_DMI.Value - 1) + tempTR) / m_DMI.Value;

            if (tempT > 0)
            {
                PDI = (double)tempP / tempT;
                MDI = (double)tempM / tempT;
            }
            else
            {
                PDI = 0.5;
                MDI = 0.5;
            }
            if (((PDI + MDI) == 0))
                DX = 0.5;
            else
            {
                DX = (PDI - MDI) / (PDI + MDI);
                if (DX < 0) DX = -DX;
            }

            // DX is reused to hold the new ADX as a fraction, smoothed from the previous stored
            // ADX divided by 100.
            DX = ((list_k[list_k.Count - (isAdd ? 1 : 2)] / 100) * (m_DMI.Value - 1) + DX) / m_DMI.Value;
            if (isAdd)
            {
                list_k.Add(DX * 100);
                list_d.Add(PDI * 100);
                list_j.Add(MDI * 100);
                list_pos.Add(tempP);
                list_neg.Add(tempM);
                list_tr.Add(tempT);
            }
            else if (list_k.Count > 0)
            {
                list_k[list_k.Count - 1] = DX * 100;
                list_d[list_d.Count - 1] = PDI * 100;
                list_j[list_j.Count - 1] = MDI * 100;
                list_pos[list_pos.Count - 1] = tempP;
                list_neg[list_neg.Count - 1] = tempM;
                list_tr[list_tr.Count - 1] = tempT;
            }

            // Widens TC_viewMax and TC_viewMin to include the newest value of each line; because
            // of else-if, a value is compared with the minimum only when it does not exceed the
            // maximum.
            if (TC_viewMax < list_k.Last())
            {
                TC_viewMax = list_k.Last();
            }
            else if (TC_viewMin > list_k.Last())
            {
                TC_viewMin = list_k.Last();
            }
            if (TC_viewMax < list_d.Last())
            {
                TC_viewMax = list_d.Last();
            }
            else if (TC_viewMin > list_d.Last())
            {
                TC_viewMin = list_d.Last();
            }

            if (TC_viewMax < list_j.Last())
            {
                TC_viewMax = list_j.Last();
            }
            else if (TC_viewMin > list_j.Last())
            {
                TC_viewMin = list_j.Last();
            }
        }

        public override void TC_RedrawLastBar()
        {
            //立即端價重繪最後一跟bar
            double scaleMax = TC_scaleMax;
            double scaleMin = TC_scaleMin;
            // A minimum above the maximum means there is no usable scale, so nothing is redrawn.
            if (scaleMax < scaleMin)
            {
                return;
            }
            // At least one segment, meaning two drawn points, must exist to replace.
            if (kPathFigureCollection[0].Segments.Count < 1 || (list_k.Count == 0))
            {
                return;
            }

            double unit = UnitHeight;
            double newKY = GetTechLineY(list_k.Last(), unit);
            double newDY = GetTechLineY(list_d.Last(), unit);
            double newJY = GetTechLineY(list_j.Last(), unit);
            // The last segment keeps its x and gets new y values from the newest entry of each
            // series, so only the end of each line moves.
            int lastIdx = kPathFigureCollection[0].Segments.Count - 1;
            double newX = (((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X);

            // The three figures are filled together by DrawData, so they share the same segment
            // count and lastIdx is valid for all of them.
            kPathFigureCollection[0].Segments[lastIdx] = new LineSegment(new System.Windows.Point(newX, newKY), true);
            dPathFigureCollection[0].Segments[lastIdx] = new LineSegment(new System.Windows.Point(newX, newDY), true);
            jPathFigureCollection[0].Segments[lastIdx] = new LineSegment(new System.Windows.Point(newX, newJY), true);
            
        }


        public override List<ParamControl> TC_ShowSettingItem()
        {
            // The settings dialog accepts periods from 1 to int.MaxValue; the period entry reuses
            // resource key k01, shared with the legend title, with a different fallback.
            return new List<ParamControl>
            {
                BaseControl.SettingBindingInteger(m_DMI,Func.GetResource("TechLine.DMI.k01", "Period").ToString(),
                    1,int.MaxValue),
               
                BaseControl.SettingBindingColor(drawPathK,Func.GetResource("TechLine.DMI.k04", "Color").ToString()),
                BaseControl.SettingBindingColor(drawPathD,Func.GetResource("TechLine.DMI.k05", "Color").ToString()),
                BaseControl.SettingBindingColor(drawPathJ,Func.GetResource("TechLine.DMI.k06", "Color").ToString())
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            // The order matches the lines: ADX, plus line, minus line.
            return new List<InfoItem>
            {
                infoItem1,
                infoItem2,
                infoItem3
            };
        }

        public override void TC_ShowInfo(int idx)
        {
            // With no bars the legend values are cleared.
            if (TotalBarCount == 0 || (TotalBarCount == 0))
            {
                clearInfo();
                return;
            }
            // An index outside the bar range clears the legend; an index inside it but past a
            // series' end leaves that item's previous text.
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
        /// All three values are blanked, and the date text is reset only when the control is
        /// hit-test visible.
        /// </summary>
        private void clearInfo()
        {
            infoItem2.C0 = "";
            infoItem3.C0 = "";
            infoItem1.C0 = "";
            if ((this.IsHitTestVisible))
            {
                setDateInfo("", "");
            }
        }
    }
}
