/*
 * Computes a ratio line on an indicator scale. For each bar it divides the sum over the last m_CR
 * bars of (High - weighted close) by the sum of (weighted close - Low), and uses 0 when the lower
 * sum is 0. TC_SetTechData builds both sums with a sliding window and keeps them in list_sm, so
 * TC_SetRealTimeData can append or recompute the newest bar without rescanning history. DrawData
 * and TC_RedrawLastBar render the visible values as one polyline and, through showScaleItem, pass
 * a value to the scale interface when the price tag option is on. TC_SetComponent creates
 * isShowPriceTag, which other methods read directly, so it must run first.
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

    public class CR : BaseControl
    {
        // Methods
        public CR()
        {
            // The single figure is wrapped in a collection on the geometry. TC_RedrawLastBar
            // reaches the same figure as kPathFigureCollection[0].
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;            
            Tech_Canvas.Children.Add(drawPathK);
        }

        // Fields
        private SolidColorBrush colorK = Brushes.White;
        private Path drawPathK = new Path();
        private InfoItem infoItem1 = new InfoItem();        
        /// <summary>
        /// Set from the optional third parameter field and passed to GetGlobalProperty when
        /// isShowPriceTag is first created.
        /// </summary>
        private bool isLastPrice;
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();
        private List<double> list_k = new List<double>();
        /// <summary>
        /// For each bar, list_sm keeps the running upper sum in high and the lower sum in low, and
        /// list_k holds their ratio. Both lists are indexed like the bars.
        /// </summary>
        private List<DataPoint> list_sm = new List<DataPoint>();
        /// <summary>
        /// Window length in bars. While it is 0, each bar adds and then subtracts its own terms, so
        /// all sums and ratios are 0.
        /// </summary>
        public BaseProperty<int> m_CR = new BaseProperty<int>(0);

        public override void TC_SetComponent(string param)
        {
            // Reads "color,period[,1]". A third field of exactly "1" turns isLastPrice on, and
            // nothing here turns it off. A bad color leaves the period unchanged, a bad period
            // keeps the new color, and either failure is logged.
            if (param != "")
            {
                string[] componentSet = param.Split(new char[] { ',' });
                if (componentSet.Count() >= 2)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(componentSet[0]));
                        this.m_CR.Value = int.Parse(componentSet[1]);
                        if (componentSet.Length >= 3 && componentSet[2] == "1")
                        {
                            isLastPrice = true;
                        }                        
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.LOGERR, this, new string[] { ex.StackTrace });
                    }                    
                    colorK.Freeze();
                }
            }
            // isShowPriceTag is fetched only once, and later calls keep the same property even if
            // isLastPrice changes.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "CR", isLastPrice) as BaseProperty<bool>;
            }
            drawPathK.Stroke = this.colorK;                        
            infoItem1.SetPathColorBinding(drawPathK);
            // Ratio values are shown with two decimals, and the scale interface follows the line's
            // stroke color.
            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }        

        public override string TC_GetParameter()
        {            
            // Writes the same three-field layout TC_SetComponent reads: color, period and the
            // price tag flag.
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_CR.Value, isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            // Only the figure is cleared. list_k and list_sm survive for the next draw.
            kPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0)
            {
                return;
            }
            if (refreshData)
            {
                // For example, m_CR of 26 gives the title "CR(26)".
                TC_Period = "(" + m_CR.Value.ToString() + ")";
                infoItem1.text_title.Text = "CR" + TC_Period;
                list_k.Clear();
                list_sm.Clear();                
                double tmp_hi = 0;
                double tmp_lo = 0;
                DataPoint temp;
                List<double> weightdClose = TechFunc.WeightedClose(this, 0);
                // Sliding window: the first m_CR bars only add their terms, and after that each
                // bar adds its own terms and subtracts those of bar i - m_CR. With period 2 and
                // bars (High, Low, weighted close) of (11, 9, 10), (12, 10, 11) and (13, 9, 12),
                // the sums go 1/1, 2/2, then 2/4, giving ratios 1, 1 and 0.5.
                for (int i = 0; i < TotalBarCount; i++)
                {
                    KData todayBar = GetBarData(i);
                    if (i < m_CR.Value)
                    {
                        tmp_hi = tmp_hi + todayBar.High - weightdClose[i];
                        tmp_lo = tmp_lo + weightdClose[i] - todayBar.Low;
                    }
                    else
                    {
                        KData beforeBar = GetBarData(i - m_CR.Value);
                        tmp_hi = tmp_hi + todayBar.High - weightdClose[i] - (beforeBar.High - weightdClose[i - m_CR.Value]);
                        tmp_lo = tmp_lo + weightdClose[i] - todayBar.Low - (weightdClose[i - m_CR.Value] - beforeBar.Low);
                    }                    
                    temp = new DataPoint();
                    temp.high = tmp_hi;
                    temp.low = tmp_lo;                    
                    // A zero lower sum would divide by zero, so the ratio is recorded as 0.
                    if (tmp_lo == 0)
                    {
                        list_k.Add(0);
                    }
                    else
                    {
                        list_k.Add(tmp_hi / tmp_lo);
                    }
                    list_sm.Add(temp);
                }
            }
            setDataLimit(list_k, CHART_TYPE.INDICATOR);
        }

        private void DrawData()
        {
            kPathFigure.Segments.Clear();
            int count = ViewBarCount;
            if (count == 0)
            {
                return;
            }            
            if (list_k.Count > 0)
            {
                double unitheight = UnitHeight;
                double halfWidth = BarWidth / 2;
                int drawIdx = ViewBarIndex;
                double xTmp = -1;
                double kY = -1;
                // Stops after ViewBarCount points, at the end of list_k, or at once when
                // ViewBarIndex is negative. The first point becomes the start point and each later
                // one becomes a segment.
                for (int idx = drawIdx, j = 0; j < count && idx < list_k.Count; idx++, j++)
                {
                    if (idx < 0)
                    {
                        break;
                    }                    
                    xTmp = j * BarWidth + halfWidth;
                    kY = GetTechLineY(list_k[idx], unitheight);
                    if (j == 0)
                    {
                        kPathFigure.StartPoint = new System.Windows.Point(xTmp, kY);
                    }
                    else
                    {
                        kPathFigure.Segments.Add(new LineSegment(new System.Windows.Point(xTmp, kY), true));
                    }
                }                
                // Passing the view count makes the tag show the last visible bar rather than the
                // last bar of the data.
                showScaleItem(count);
            }
        }

        /// <summary>
        /// With idx &gt; 0 the value is taken at ViewBarIndex + idx - 1, the last visible bar;
        /// ViewBarIndex 100 and idx 50 give index 149. With idx of 0 or less it is the newest
        /// value. The dictionary is still passed on, empty, when the tag is off, there is no data,
        /// or the index is past the data.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {   
            Dictionary<string, string> itemInfo = new Dictionary<string, string>();
            if (isShowPriceTag.Value == true)
            {
                if (list_k.Count > 0)
                {
                    if (idx > 0)
                    {
                        int nowIdx = ViewBarIndex + idx - 1;
                        if (nowIdx < list_k.Count)
                        {
                            itemInfo.Add("value", TransValueFormat(list_k[nowIdx]));
                        }
                    }
                    else
                    {
                        itemInfo.Add("value", TransValueFormat(list_k.Last()));
                    }
                }
            }
            TC_ScaleInterface.TC_DrawItem(itemInfo);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
            {
                return;
            }            
            // Uses tip = (High + Low + 2 * Close) / 4 as the weighted close for the newest bar and
            // for the bar m_CR back that leaves the window. Math.Max keeps that lookup at 0 or
            // above, and beforeBar only matters once lastIdx reaches m_CR.
            int lastIdx = TotalBarCount - 1;
            KData todayBar = GetBarData(lastIdx);
            KData beforeBar = GetBarData(Math.Max(lastIdx - m_CR.Value, 0));
            double now_hi = 0;
            double now_lo = 0;
            double tip = (todayBar.High + todayBar.Low + (todayBar.Close * 2)) / 4;
            DataPoint temp;
            // Appending continues from the sums of the previous bar, so list_sm must already have
            // an entry.
            if (isAdd)
            {
                now_hi = list_sm.Last().high;
                now_lo = list_sm.Last().low;                
                if (lastIdx < m_CR.Value)
                {                    
                    now_hi = now_hi + todayBar.High - tip;
                    now_lo = now_lo + tip - todayBar.Low;
                }
                else
                {
                    double now_tip = (beforeBar.High + beforeBar.Low + (beforeBar.Close * 2)) / 4;
                    now_hi = now_hi + todayBar.High - tip - (beforeBar.High - now_tip);
                    now_lo = now_lo + tip - todayBar.Low - (now_tip - beforeBar.Low);
                }
                temp = new DataPoint();
                temp.high = now_hi;
                temp.low = now_lo;                
                if (now_lo == 0)
                {
                    list_k.Add(0);
                }
                else
                {
                    list_k.Add(now_hi / now_lo);
                }
                list_sm.Add(temp);
            }
            else
            {
                // Updating recomputes the newest bar from the sums before it: the second-to-last
                // entry, or 0 when only one entry exists. Repeated ticks therefore replace the
                // value rather than add to it.
                if (list_k.Count > 0)
                {
                    if (list_sm.Count > 1)
                    {
                        now_hi = list_sm[list_sm.Count - 2].high;
                        now_lo = list_sm[list_sm.Count - 2].low;
                    }
                    if (lastIdx < m_CR.Value)
                    {
                        now_hi = now_hi + todayBar.High - tip;
                        now_lo = now_lo + tip - todayBar.Low;
                    }
                    else
                    {
                        double now_tip = (beforeBar.High + beforeBar.Low + (beforeBar.Close * 2)) / 4;
                        now_hi = now_hi + todayBar.High - tip - (beforeBar.High - now_tip);
                        now_lo = now_lo + tip - todayBar.Low - (now_tip - beforeBar.Low);
                    }
                    if (now_lo == 0)
                    {
                        list_k[list_k.Count - 1] = 0;
                    }
                    else
                    {
                        list_k[list_k.Count - 1] = now_hi / now_lo;
                    }                    
                    temp = new DataPoint();
                    temp.high = now_hi;
                    temp.low = now_lo;
                    list_sm[list_sm.Count - 1] = temp;
                }
            }
            // Widens the view range by the newest ratio. Because of the else, only one side
            // changes per call.
            if (list_k.Count > 0)
            {
                if (TC_viewMax < list_k.Last())
                {
                    TC_viewMax = list_k.Last();
                }
                else if (TC_viewMin > list_k.Last())
                {
                    TC_viewMin = list_k.Last();
                }
            }
        }

        public override void TC_RedrawLastBar()
        {
            double nowMax = TC_scaleMax;
            double nowMin = TC_scaleMin;
            if (nowMax < nowMin)
            {
                return;
            }
            // Needs at least two drawn points. Only the newest point's Y changes while its X is
            // kept, and the scale tag is refreshed with the newest value.
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }            
            double unitheight = UnitHeight;
            double kY = GetTechLineY(list_k.Last(), unitheight);
            int count = kPathFigureCollection[0].Segments.Count - 1;
            double x = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;            
            kPathFigureCollection[0].Segments[count] = new LineSegment(new System.Windows.Point(x, kY), true);
            showScaleItem(-1);
        }

        public override List<ParamControl> TC_ShowSettingItem()
        {
            // The period setting accepts values from 1 to int.MaxValue.
            return new List<ParamControl> {                                 
                BaseControl.SettingBindingInteger(this.m_CR, I4Framework.Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
                BaseControl.SettingBindingColor(this.drawPathK, I4Framework.Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                BaseControl.SettingBindingBoolean(this.isShowPriceTag, I4Framework.Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { this.infoItem1  };
        }

        public override void TC_ShowInfo(int idx)
        {            
            if (TotalBarCount == 0 || TotalBarCount == 0)
            {
                clearInfo();         
                return;
            }
            // An index past the computed values keeps the previous text, and an index outside the
            // bar range clears it.
            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);                    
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
            infoItem1.C0 = "";            
            if (this.IsHitTestVisible == true)
            {
                setDateInfo("", "");
            }
        }        
    }
}
