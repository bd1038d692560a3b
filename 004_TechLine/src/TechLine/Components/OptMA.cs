/*
 * Plots a moving average of one option-derived series per chart bar as a single line. The series
 * is unchanged volume, put/call open interest minus one, or put/call volume minus one.
 * TC_SetComponent must run first; it reads the colour, period, series type and price-tag flag and
 * sets the title. TC_SetTechData then fills list_k from every bar, and DrawData turns the visible
 * slice into path segments. TC_SetRealTimeData and TC_RedrawLastBar update only the newest value
 * and the newest segment. TC_ShowInfo reads list_k by bar index.
 */
namespace TechLine.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Windows.Media.Effects;


    using TechLine.Components.Base;
    using I4Framework;
    using static I4Framework.Define;

    public class OptMA : BaseControl
    {
        string strTitle;
        bool isLastPrice = false;
        InfoItem infoItem1 = new InfoItem();
        SolidColorBrush colorK = Brushes.White;
        public BaseProperty<Int32> m_CR = new BaseProperty<int>(5);
        /// <summary>
        /// Chooses the series: 1 is unchanged volume, 2 is the open-interest ratio, 3 is the volume
        /// ratio; any other value, including the default 0, yields zeros.
        /// </summary>
        int m_Greektype;

        /// <summary>
        /// Raw per-bar series values; list_k holds the averages and is index-aligned with the bars.
        /// </summary>
        List<double> list_data = new List<double>();
        List<double> list_k = new List<double>();
        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();
        /// <summary>
        /// Links the figure, collection, geometry and path once, so later code only edits
        /// kPathFigure's start point and segments.
        /// </summary>
        public OptMA()
        {
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            this.kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = this.kPathGeometry;
            this.Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// Expects "colour,period,type,flag", the same order TC_GetParameter writes; fewer than
        /// four fields leaves the previous settings in place.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] arr = param.Split(',');
                if (arr.Count() >= 4)
                {
                    // A parse failure is logged, and the fields assigned before the failing one
                    // keep their new values.
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(arr[0]));
                        this.m_CR.Value = int.Parse(arr[1]);
                        this.m_Greektype = int.Parse(arr[2]);
                        // Only the text "1" turns the price tag on; any other text leaves
                        // isLastPrice unchanged.
                        if (arr[3] == "1")
                        {
                            isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus._Error, this, ex.StackTrace);
                    }
                    colorK.Freeze();
                }
            }
            if (m_Greektype == 1)
            {
                strTitle = Func.GetResource("InfoItem.k11", "UnchVolume").ToString();
            }
            else if (m_Greektype == 2)
            {
                strTitle = Func.GetResource("InfoItem.k12", "OI").ToString(); 
                this.TC_TechName = "OIRMA";
            }
            else if (m_Greektype == 3)
            {
                strTitle = Func.GetResource("InfoItem.k13", "Volume").ToString(); 
                this.TC_TechName = "VolRMA";
            }
           
            // The global property is fetched only while none is held, and isLastPrice is the value
            // passed to GetGlobalProperty.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = base.GetGlobalProperty(GlobalSettingType.BooleanProperty, "CR", isLastPrice) as BaseProperty<bool>;
            }

            this.drawPathK.Stroke = colorK;

            infoItem1.SetPathColorBinding(this.drawPathK);
            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(this.drawPathK);
        }

        public override string TC_GetParameter()
        {
            // Fields are written in the order TC_SetComponent reads them back: stroke brush,
            // period, series type, then the price-tag property's Number.
            return string.Format("{0},{1},{2},{3}"
                    , this.drawPathK.Stroke
                    , this.m_CR.Value
                    , this.m_Greektype
                    , isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            this.kPathFigure.Segments.Clear();
        }

        /// <summary>
        /// With refreshData false, the stored averages are kept and only the data limits are
        /// recomputed.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0) { return; }
            if (refreshData)
            {
                TC_Period = "(" + m_CR.Value + ")";
                infoItem1.text_title.Text = strTitle + TC_Period;

                // Rolling-sum average of period N; the first N-1 entries hold -1. For example, N=3
                // and data 2,4,6,8 give -1, -1, 12/3=4, then (20-2)/3=6.
                list_k.Clear();
                list_data.Clear();
                double sum = 0;
                for (int i = 0; i < TotalBarCount; i++)
                {
                    Controller.KData d = GetBarData(i);
                    switch (m_Greektype)
                    {
                        case 1:
                            list_data.Add(d.UnchVolume);
                            break;
                        case 2:
                            // The ratio is zero when there is no call value; for example, PutOI
                            // 150 and CallOI 100 give 150/100-1 = 0.5.
                            if (d.CallOI > 0)
                            {
                                list_data.Add((double)d.PutOI / (double)d.CallOI - 1);
                            }
                            else
                            {
                                list_data.Add(0);
                            }
                            break;
                        case 3:
                            if (d.CallVol > 0)
                            {
                                list_data.Add((double)d.PutVol / (double)d.CallVol - 1);
                            }
                            else
                            {
                                list_data.Add(0);
                            }
                            break;
                        default:
                            list_data.Add(0);
                            break;
                    }
                    if (i < m_CR.Value - 1)
                    {
                        list_k.Add(-1);
                        sum += list_data.Last();
                    }
                    else if (i != m_CR.Value - 1)
                    {
                        sum += list_data.Last();
                        sum -= list_data[i - m_CR.Value];
                        list_k.Add((double)sum / m_CR.Value);
                    }
                    else
                    {
                        sum += list_data.Last();
                        list_k.Add((double)sum / m_CR.Value);
                    }
                }
            }
            setDataLimit(list_k, CHART_TYPE.INDICATOR);
        }

        void DrawData()
        {
            kPathFigure.Segments.Clear();
            int barCnt = ViewBarCount;
            if (barCnt == 0) { return; }
            // The first visible point becomes the figure's start point, and each later point adds
            // a line segment.
            if (list_k.Count > 0)
            {
                double skipYScale = UnitHeight;
                // Each point is centred in its bar slot: with BarWidth 10, j=2 gives x = 20 + 5 =
                // 25.
                double skip = BarWidth / 2;
                int start = ViewBarIndex;
                double x1 = -1, y1 = -1;
                // The loop stops at the end of the view or at the end of list_k, whichever comes
                // first.
                for (int i = start, j = 0; j < barCnt && i < list_k.Count; i++, j++)
                {
                    if (i < 0) { break; }
                    x1 = (j * BarWidth) + skip;
                    y1 = GetTechLineY(list_k[i],skipYScale);
                    if (j == 0)
                    {
                        kPathFigure.StartPoint = new Point(x1, y1);
                    }
                    else
                    {
                        kPathFigure.Segments.Add(new LineSegment(new Point(x1, y1), true));
                    }
                }
                showScaleItem(barCnt);
            }
        }
    
        /// <summary>
        /// With idx &gt; 0, the tag shows the last visible bar (ViewBarIndex + idx - 1); otherwise
        /// it shows the newest average. An empty dictionary is passed when the tag is hidden or
        /// there is no data.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> scaleItem = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int index = ViewBarIndex + idx - 1;
                    if (index < list_k.Count)
                    {
                        scaleItem.Add("value", TransValueFormat(list_k[index]));
                    }
                }
                else
                {
                    scaleItem.Add("value", TransValueFormat(list_k.Last()));
                }
            }
            TC_ScaleInterface.TC_DrawItem(scaleItem);
        }

        /// <summary>
        /// Recomputes only the newest average from GetLastBarData offsets 0 to N-1. It returns
        /// without a change while fewer than N bars exist.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1 || TotalBarCount < m_CR.Value) { return; }

            double sum = 0;
            for (int i = 0; i < m_CR.Value && i < TotalBarCount;i++)
            {
                double value = 0;
                switch (m_Greektype)
                {
                    case 1:
                        value = GetLastBarData(i).UnchVolume;
                        break;
                    case 2:
                        if (GetLastBarData(i).CallOI > 0)
                        {
                            value = (double)GetLastBarData(i).PutOI / (double)GetLastBarData(i).CallOI - 1;
                        }
                        break;
                    case 3:
                        if (GetLastBarData(i).CallVol > 0)
                        {
                            value = (double)GetLastBarData(i).PutVol / (double)GetLastBarData(i).CallVol - 1;
                        }
                        break;
                }
                sum += value;
            }
            double result = (double)sum / m_CR.Value;

            // isAdd appends a value for a new bar; otherwise the value for the current last bar is
            // overwritten.
            if (isAdd)
            {
                list_k.Add(result);
            }
            else
            {
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = result;
                }
            }

            // The view range is widened only to take in the new value; it is never narrowed here.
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

        /// <summary>
        /// Moves the newest segment's end point to the new last average and keeps its x, so it
        /// needs at least one segment, which means two drawn points.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double vmax = TC_scaleMax;
            double vmin = TC_scaleMin;
            // A scale whose max is below its min is taken as not ready, and nothing is redrawn.
            if (vmax < vmin) 
            {
                return; 
            }
            if (this.kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }
            double skipYScale = UnitHeight;
            double highY = GetTechLineY(list_k.Last(), skipYScale);
            // A new LineSegment replaces the old one at the same index instead of the old one
            // being edited in place.
            int lastIDX = this.kPathFigureCollection[0].Segments.Count - 1;
            double x = ((LineSegment)this.kPathFigureCollection[0].Segments.Last()).Point.X;
            this.kPathFigureCollection[0].Segments[lastIDX] = new LineSegment(new Point(x, highY), true);
            showScaleItem();
	    }

        /// <summary>
        /// The period setting accepts values from 1 upward, so the average never divides by zero
        /// through this setting.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>() {
                   SettingBindingInteger(m_CR,Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue) ,
                   SettingBindingColor(this.drawPathK,Func.GetResource("TechLine.Avg.k02", "Color").ToString()) ,
                   SettingBindingBoolean(isShowPriceTag,Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() {
                this.infoItem1
            };
        }

        /// <summary>
        /// An idx outside the bar range clears the info. An idx inside the range but beyond list_k
        /// leaves the previous text shown.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0 || TotalBarCount == 0)
            {
                this.clearInfo();
            }
            else if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < this.list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
                }
            }
            else
            {
                this.clearInfo();
            }
        }
        /// <summary>
        /// The date info is cleared only while the control takes hit tests.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";
            if (this.IsHitTestVisible)
            {
                this.setDateInfo("", "");
            }
        }
    }
}
