/*
 * Draws four price-scale lines derived from each bar's weighted close and range: an upper band
 * (list_k), a lower band (list_dn), and two inner lines kept in the open and close fields of
 * list_hilo. TC_SetTechData rebuilds all three lists from the full bar history, and
 * TC_SetRealTimeData appends or overwrites only the newest entry. DrawData and TC_RedrawLastBar
 * turn the visible slice of those lists into the four path figures. The lists stay index-aligned
 * with bar indices, which the drawing and info methods rely on. TC_SetComponent assigns each Path
 * its Stroke and binds the matching info item, so it must run before the lines appear in color.
 */
namespace TechLine.Components {
    using static I4Framework.Define;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using TechLine.Components.Base;
    using TechLine.Controller;

    public class CDP : BaseControl
    {
        // Methods
        public override string TC_GetInfo(int idx)
        {
            // Joins the title and the four values last set by TC_ShowInfo, separated by spaces.
            // idx is not used, so the text reflects whichever bar was shown last.
            return (((infoItem1.text_title.Text + " : " + this.infoItem1.C0) + " " + this.infoItem2.C0) + " " + this.infoItem3.C0) + " " + this.infoItem4.C0;
        }

        // Fields
        private SolidColorBrush colorAL = Brushes.Yellow;
        /// <summary>
        /// Together with colorAL above, these are the default strokes used until TC_SetComponent
        /// parses colors: red for the upper band, white and yellow for the inner lines, and green
        /// for the lower band.
        /// </summary>
        private SolidColorBrush colorK = Brushes.Red;
        private SolidColorBrush colorNH = Brushes.White;
        private SolidColorBrush colorNL = Brushes.Green;
        /// <summary>
        /// There is one Path per line. The constructor gives each Path a PathGeometry holding a
        /// single PathFigure, so drawing only touches the figures' StartPoint and Segments.
        /// </summary>
        private Path drawPathAL = new Path();
        private Path drawPathK = new Path();
        private Path drawPathNH = new Path();
        private Path drawPathNL = new Path();
        /// <summary>
        /// Info items are in line order: upper band, open-based line, close-based line, lower band.
        /// </summary>
        private InfoItem infoItem1 = new InfoItem();
        private InfoItem infoItem2 = new InfoItem();
        private InfoItem infoItem3 = new InfoItem();
        private InfoItem infoItem4 = new InfoItem();
        private PathFigure kPathFigure = new PathFigure();
        /// <summary>
        /// These per-bar results are indexed like the bars. list_hilo holds all four values, list_k
        /// repeats the high (upper band) and list_dn repeats the low (lower band).
        /// </summary>
        private List<DataPoint> list_hilo = new List<DataPoint>();
        private List<double> list_k = new List<double>();
        private PathGeometry nhPathGeometry = new PathGeometry();
        private PathFigure alPathFigure = new PathFigure();
        private PathGeometry alPathGeometry = new PathGeometry();
        private PathFigure nlPathFigure = new PathFigure();
        private PathGeometry nlPathGeometry = new PathGeometry();
        private List<double> list_dn = new List<double>();
        private PathFigure nhPathFigure = new PathFigure();
        private PathGeometry kPathGeometry = new PathGeometry();

        public CDP()
        {
            // Links each Path to its figure and adds all four to the canvas once. Later redraws
            // change the figures in place instead of creating new shapes.
            drawPathK.StrokeThickness = 1;
            kPathGeometry.Figures.Add(kPathFigure);
            drawPathK.Data = kPathGeometry;            
            drawPathNH.StrokeThickness = 1;
            nhPathGeometry.Figures.Add(nhPathFigure);
            drawPathNH.Data = nhPathGeometry;            
            drawPathAL.StrokeThickness = 1;
            alPathGeometry.Figures.Add(alPathFigure);
            drawPathAL.Data = alPathGeometry;
            drawPathNL.StrokeThickness = 1;
            nlPathGeometry.Figures.Add(nlPathFigure);
            drawPathNL.Data = nlPathGeometry;
            infoItem1.text_title.Text = "CDP";            
            this.Tech_Canvas.Children.Add(this.drawPathK);            
            this.Tech_Canvas.Children.Add(this.drawPathNH);
            Tech_Canvas.Children.Add(this.drawPathAL);
            Tech_Canvas.Children.Add(this.drawPathNL);
            // Puts 3 units of right space after each of the first three values. The fourth value,
            // last in the row, is left as is.
            infoItem1.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem2.text_value.Margin = new Thickness(0, 0, 3, 0);
            infoItem3.text_value.Margin = new Thickness(0, 0, 3, 0);
        }

        public override void TC_SetComponent(string param) {
            // Expects at least four comma-separated color strings, ordered upper, open line, close
            // line, lower, as written by TC_GetParameter. An empty or shorter param keeps the
            // current colors.
            if (param != "")
            {
                string[] componentSet = param.Split(',');
                if (componentSet.Count() >= 4)
                {
                    try
                    {
                        // Colors are replaced one at a time. If the third string fails to parse,
                        // for example, the first two new brushes stay, the rest keep their
                        // previous values, and the stack trace is logged.
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(componentSet[0]));
                        colorNH = new SolidColorBrush((Color)ColorConverter.ConvertFromString(componentSet[1]));
                        colorAL = new SolidColorBrush((Color)ColorConverter.ConvertFromString(componentSet[2]));
                        colorNL = new SolidColorBrush((Color)ColorConverter.ConvertFromString(componentSet[3]));                        
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.LOGERR, this, new string[] { ex.StackTrace });
                    }                    
                    // Frozen brushes become unmodifiable, which WPF requires before a brush can be
                    // used across threads.
                    this.colorK.Freeze();
                    this.colorNH.Freeze();
                    this.colorAL.Freeze();
                    this.colorNL.Freeze();
                }
            }            
            // Strokes are assigned even when param is empty, so the defaults apply. Each info item
            // is then bound to its own line's stroke color.
            this.drawPathK.Stroke = this.colorK;
            this.drawPathNH.Stroke = this.colorNH;
            this.drawPathAL.Stroke = this.colorAL;
            this.drawPathNL.Stroke = this.colorNL;          
            infoItem1.SetPathColorBinding(drawPathK);
            infoItem2.SetPathColorBinding(drawPathNH);
            infoItem3.SetPathColorBinding(drawPathAL);
            infoItem4.SetPathColorBinding(drawPathNL);
        }

        public override string TC_GetParameter()
        {            
            // SolidColorBrush.ToString yields a hex color such as #FFFF0000, which ColorConverter
            // accepts, so this string round-trips through TC_SetComponent.
            return string.Format("{0},{1},{2},{3}", drawPathK.Stroke, drawPathNH.Stroke, drawPathAL.Stroke, drawPathNL.Stroke);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        /// <summary>
        /// Clears only the figures after the base clear. The data lists are kept, so a later draw
        /// can reuse them.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {            
            // With no bars there is nothing to compute, and the lists keep their previous
            // contents.
            if (TotalBarCount == 0)
            {
                return;
            }
            if (refreshData)
            {
                list_hilo.Clear();
                list_dn.Clear();
                list_k.Clear();                
                DataPoint hilo;
                hilo = new DataPoint();
                // Worked example for a bar with High 12, Low 8 and weighted close 10. The range of
                // 4 gives high 14 and low 6, open is 10 + (10 - 8) = 12, and close is 10 - (12 -
                // 10) = 8.
                List<double> weightdClose = TechFunc.WeightedClose(this, 0);
                // weightdClose is indexed with the same idx as GetBarData, so it must have one
                // entry per bar.
                for (int idx = 0; idx < TotalBarCount; idx++)
                {
                    KData bar = GetBarData(idx);
                    hilo = new DataPoint();
                    hilo.high = weightdClose[idx] + (bar.High - bar.Low);
                    hilo.open = weightdClose[idx] + (weightdClose[idx] - bar.Low);
                    hilo.close = weightdClose[idx] - (bar.High - weightdClose[idx]);
                    hilo.low = weightdClose[idx] - (bar.High - bar.Low);
                    list_hilo.Add(hilo);
                    list_dn.Add(hilo.low);
                    list_k.Add(hilo.high);
                }
            }
            
            // This runs whether or not data was rebuilt. The upper and lower bands are the
            // outermost of the four lines, and these two are the ones passed to setDataLimit.
            setDataLimit(list_k);
            setDataLimit(list_dn, CHART_TYPE.PRICE, true);            
        }

        private void DrawData()
        {           
            // Every call rebuilds all four figures from scratch for the current view.
            kPathFigure.Segments.Clear();
            nhPathFigure.Segments.Clear();
            alPathFigure.Segments.Clear();
            nlPathFigure.Segments.Clear();
            // When nothing is in view, the method returns with empty figures.
            int count = ViewBarCount;
            if (count == 0)
            {
                return;
            }            
            double unitheight = this.UnitHeight;
            double halfWidth = this.BarWidth / 2;
            int drawIdx = ViewBarIndex;
            double xTmp = -1;
            double kY = -1;
            double nhY = -1;
            double alY = -1;
            double nlY = -1;
            // j counts drawn points and idx is the bar index. The loop ends after ViewBarCount
            // points or at the end of the data, and a negative ViewBarIndex draws nothing because
            // the first idx breaks out.
            for (int idx = drawIdx, j = 0; j < count && idx < list_k.Count; idx++, j++)
            {
                if (idx < 0)
                {
                    break;
                }                
                // Points are centred in their bar slot: with BarWidth 8, j = 0 gives x = 4 and j =
                // 1 gives x = 12.
                xTmp = j * BarWidth + halfWidth;
                kY = GetTechLineY(list_k[idx], unitheight);
                nhY = GetTechLineY(list_hilo[idx].open, unitheight);
                alY = GetTechLineY(list_hilo[idx].close, unitheight);
                nlY = GetTechLineY(list_dn[idx], unitheight);
                // The first visible bar only sets each figure's start point, and every later bar
                // adds one LineSegment. A view of n bars therefore yields n - 1 segments per
                // figure.
                if (j == 0)
                {
                    kPathFigure.StartPoint = new System.Windows.Point(xTmp, kY);
                    nhPathFigure.StartPoint = new System.Windows.Point(xTmp, nhY);
                    alPathFigure.StartPoint = new System.Windows.Point(xTmp, alY);
                    nlPathFigure.StartPoint = new System.Windows.Point(xTmp, nlY);
                }
                else
                {
                    this.kPathFigure.Segments.Add(new LineSegment(new System.Windows.Point(xTmp, kY), true));
                    this.nhPathFigure.Segments.Add(new LineSegment(new System.Windows.Point(xTmp, nhY), true));
                    this.alPathFigure.Segments.Add(new LineSegment(new System.Windows.Point(xTmp, alY), true));
                    this.nlPathFigure.Segments.Add(new LineSegment(new System.Windows.Point(xTmp, nlY), true));
                }
            }
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {            
            if (TotalBarCount < 1)
            {
                return;
            }            
            // Recomputes only the newest bar. It uses tip = (High + Low + 2 * Close) / 4 as the
            // center, with the same four formulas as TC_SetTechData.
            KData lastBar = GetLastBarData(0);
            double tip = (lastBar.High + lastBar.Low + (lastBar.Close * 2)) / 4;
            DataPoint hilo;
            hilo = new DataPoint();            
            hilo.high = tip + (lastBar.High - lastBar.Low);
            hilo.open = tip + (tip - lastBar.Low);
            hilo.close = tip - (lastBar.High - tip);
            hilo.low = tip - (lastBar.High - lastBar.Low);
            // isAdd appends an entry for a new bar. Otherwise the last entry of each list is
            // overwritten, and nothing is stored while the lists are still empty.
            if (isAdd)
            {
                list_hilo.Add(hilo);
                list_dn.Add(hilo.low);
                list_k.Add(hilo.high);
            }
            else
            {
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = hilo.high;                                        
                    list_dn[list_dn.Count - 1] = hilo.low;                    
                    list_hilo[list_hilo.Count - 1] = hilo;
                }
            }
            if (TC_viewMax < hilo.high / 1e+10)
            {
                TC_viewMax = hilo.high / 1e+10;
            }
            else if (TC_viewMin > hilo.low / 1e+10)
            {
                TC_viewMin = hilo.low / 1e+10;
            }
        }

        public override void TC_RedrawLastBar()
        {            
            // Skips the redraw when the scale maximum is below the scale minimum.
            double nowMax = TC_scaleMax;
            double nowMin = TC_scaleMin;
            if (nowMax < nowMin)
            {
                return;
            }            
            // Needs data and at least one segment, meaning at least two drawn points. The last
            // segment is treated as the newest bar.
            if (kPathFigure.Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }            
            double unitheight = UnitHeight;
            double kY = GetTechLineY(list_k.Last(), unitheight);
            double nhY = GetTechLineY(list_hilo.Last().open, unitheight);
            double alY = GetTechLineY(list_hilo.Last().close, unitheight);
            double nlY = GetTechLineY(list_dn.Last(), unitheight);
            // All four figures are built in the same loop and have equal segment counts, so one
            // index serves them all. The X of the last point is kept and only the Y values change.
            int count = kPathFigure.Segments.Count - 1;
            double x = ((LineSegment)kPathFigure.Segments.Last()).Point.X;            
            kPathFigure.Segments[count] = new LineSegment(new System.Windows.Point(x, kY), true);
            nhPathFigure.Segments[count] = new LineSegment(new System.Windows.Point(x, nhY), true);
            alPathFigure.Segments[count] = new LineSegment(new System.Windows.Point(x, alY), true);
            nlPathFigure.Segments[count] = new LineSegment(new System.Windows.Point(x, nlY), true);
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // All four color settings use the same label resource.
            return new List<ParamControl> { 
                BaseControl.SettingBindingColor(this.drawPathK, I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                BaseControl.SettingBindingColor(this.drawPathNH, I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                BaseControl.SettingBindingColor(this.drawPathAL, I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),                
                BaseControl.SettingBindingColor(this.drawPathNL, I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0)
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { this.infoItem1, this.infoItem2, this.infoItem3, this.infoItem4 };
        }

        public override void TC_ShowInfo(int idx)
        {            
            // Clears when there are no bars or idx is outside the bar range. An index within range
            // but beyond the computed lists leaves the previous values shown.
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                {                    
                    this.infoItem1.C0 = TransValueFormat(list_k[idx]);
                    this.infoItem2.C0 = TransValueFormat(list_hilo[idx].open);
                    this.infoItem3.C0 = TransValueFormat(list_hilo[idx].close);                    
                    this.infoItem4.C0 = TransValueFormat(list_dn[idx]);
                }
            }
            else
            {
                clearInfo();
                return;
            }
        }

        /// <summary>
        /// 清除InfoItem
        /// </summary>
        private void clearInfo()
        {
            // The date info is only cleared while the control takes hit tests.
            infoItem2.C0 = "";
            infoItem3.C0 = "";            
            infoItem4.C0 = "";
            infoItem1.C0 = "";
            if (this.IsHitTestVisible == true)
            {
                setDateInfo("", "");
            }
        }
    }
}
