/*
 * Plots one per-bar series as a single polyline on the component canvas. An integer type code
 * picks the series: implied volatility, one of five greek fields, UnchVolume, or one of three VIX
 * fields. TC_SetComponent parses the color, type code and tag flag, then sets the title and binds
 * the path color. TC_SetTechData rebuilds list_k from every bar and passes it to setDataLimit, and
 * TC_DrawTech then draws the visible slice. Real-time updates append or overwrite the newest value
 * and push out the view bounds, and TC_RedrawLastBar moves only the final line segment.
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

    public class OptGreeks : BaseControl
    {
        /// <summary>
        /// Default passed for the "VR" global boolean property; it becomes true only when the third
        /// parameter field is exactly "1", and it matters only while isShowPriceTag is still null.
        /// </summary>
        bool isLastPrice = false;
        InfoItem infoItem1 = new InfoItem();
        SolidColorBrush colorK = Brushes.Orange;
        /// <summary>
        /// Compared against OptType values; a code that matches none of them leaves TC_Period
        /// unchanged and adds no values to list_k.
        /// </summary>
        int m_iOptTyep;
        /// <summary>
        /// Holds one value per bar, so index i matches GetBarData(i) and the idx passed to
        /// TC_ShowInfo.
        /// </summary>
        List<double> list_k = new List<double>();
        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();
        /// <summary>
        /// Chains path to geometry to collection to its only figure and adds the path to the canvas
        /// once; all later drawing just edits kPathFigure, so the on-screen path is reused rather
        /// than recreated.
        /// </summary>
        public OptGreeks()
        {
            drawPathK.StrokeThickness = 1;
            kPathFigureCollection.Add(kPathFigure);
            this.kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = this.kPathGeometry;
            this.Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// Expects "color,type[,flag]", e.g. "Orange,3,1" gives an orange line, type code 3 and the
        /// price tag turned on by default; an empty string keeps the current fields and only
        /// rebuilds the title and bindings.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] arr = param.Split(',');
                // With fewer than two fields the parse block is skipped, so color, type code and
                // flag keep their earlier values.
                if (arr.Count() >= 2)
                {
                    // A parse failure is only logged; fields set before the failing step keep
                    // their new values, e.g. a valid color with a bad type code still changes
                    // colorK.
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(arr[0]));
                        this.m_iOptTyep = int.Parse(arr[1]);
                        
                        if (arr.Length >= 3 && arr[2] == "1")
                        {
                            isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus._Error, this, ex.StackTrace);
                    }
                    // Runs whether or not parsing succeeded, freezing whatever brush colorK holds
                    // at this point.
                    colorK.Freeze();
                }
            }
            // The title follows the type code; the three VIX codes share one title even though
            // TC_SetTechData reads a different field for each.
            switch (this.m_iOptTyep)
            {
                case (int)OptType.OT_IV:
                    TC_Period = "ImpVol";
                    break;
                case (int)OptType.OT_Delta:
                    TC_Period = "Delta";
                    break;
                case (int)OptType.OT_Gamma:
                    TC_Period = "Gamma";
                    break;
                case (int)OptType.OT_Vega:
                    TC_Period = "Vega";
                    break;
                case (int)OptType.OT_Theta:
                    TC_Period = "Theta";
                    break;
                case (int)OptType.OT_Rho:
                    TC_Period = "Rho";
                    break;
                case (int)OptType.OT_FinDayOI:
                    TC_Period = "OI";
                    break;
                case (int)OptType.OT_VIX:
                case (int)OptType.OT_VIX1:
                case (int)OptType.OT_VIX2:
                    TC_Period = "VIX";
                    break;
            }
            
            infoItem1.text_title.Text = TC_Period;
            // Fetched only on the first call, so a different flag given in a later call does not
            // change the shared property.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = base.GetGlobalProperty(GlobalSettingType.BooleanProperty, "VR", isLastPrice) as BaseProperty<bool>;
            }

            // The stroke is set before the two bindings so the info item and the scale item follow
            // the line color.
            this.drawPathK.Stroke = colorK;

            infoItem1.SetPathColorBinding(this.drawPathK);
            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(this.drawPathK);
        }

        /// <summary>
        /// Writes the stroke, type code and tag number in the same order TC_SetComponent reads
        /// them.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2}"
                    , this.drawPathK.Stroke
                    , this.m_iOptTyep
                    , isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        /// <summary>
        /// Clearing the segments removes the drawn line; the StartPoint is left as is and is
        /// overwritten on the next draw.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            this.kPathFigure.Segments.Clear();
        }

        /// <summary>
        /// With refreshData false the list is kept and only the data limits are recomputed from it.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars, both list_k and the limits are left untouched.
            if (TotalBarCount == 0) { return; }
            if (refreshData)
            {
                list_k.Clear();
                for (int i = 0; i < TotalBarCount; i++)
                {
                    if (i < 0) { break; }
                    switch (m_iOptTyep)
                    {
                        case (int)OptType.OT_IV:
                            // Implied volatility is divided by 1e10 only, e.g. a raw 2.5e11
                            // becomes 25.
                            list_k.Add(GetBarData(i).ImpVol / 1e10);
                            break;
                        case (int)OptType.OT_Delta:
                            // Greek fields get an extra division by 100: a raw 5e11 becomes 50,
                            // then 0.5.
                            list_k.Add((GetBarData(i).Delta / 1e10) / 100);
                            break;
                        case (int)OptType.OT_Gamma:
                            list_k.Add((GetBarData(i).Gamma / 1e10) / 100);
                            break;
                        case (int)OptType.OT_Vega:
                            list_k.Add((GetBarData(i).Vega / 1e10) / 100);
                            break;
                        case (int)OptType.OT_Theta:
                            list_k.Add((GetBarData(i).Theta / 1e10) / 100);
                            break;
                        case (int)OptType.OT_Rho:
                            list_k.Add((GetBarData(i).Rho / 1e10) / 100);
                            break;
                        case (int)OptType.OT_FinDayOI:
                            // UnchVolume is added as it is, with no scaling.
                            list_k.Add(GetBarData(i).UnchVolume);
                            break;
                        case (int)OptType.OT_VIX:
                            list_k.Add(GetBarData(i).VIX / 1e10);
                            break;
                        case (int)OptType.OT_VIX1:
                            list_k.Add(GetBarData(i).VIX1 / 1e10);
                            break;
                        case (int)OptType.OT_VIX2:
                            list_k.Add(GetBarData(i).VIX2 / 1e10);
                            break;
                    }
                }
            }
            // The limits come from the whole list, not just the visible bars.
            setDataLimit(list_k, CHART_TYPE.INDICATOR);
        }

        /// <summary>
        /// Point j sits at j * BarWidth + BarWidth / 2, so a BarWidth of 10 puts points at x = 5,
        /// 15, 25. The first point becomes the figure's StartPoint and each later one a
        /// LineSegment, so n visible points make n - 1 segments.
        /// </summary>
        void DrawData()
        {
            kPathFigure.Segments.Clear();
            int barCnt = ViewBarCount;
            if (barCnt == 0) { return; }
            double skipYScale = UnitHeight;
            double skip = BarWidth / 2;
            int start = ViewBarIndex;
            double x1 = -1, y1 = -1;
            // Stops at whichever comes first, the visible bar count or the end of list_k.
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
            // Passing barCnt makes the tag show the value of the last visible bar rather than the
            // newest bar.
            showScaleItem(barCnt);
        }
    
        /// <summary>
        /// With idx &gt; 0 the tag uses index ViewBarIndex + idx - 1, e.g. ViewBarIndex 100 and idx
        /// 50 give 149, and adds nothing if that is past the list. With the default -1 it uses
        /// list_k.Last(). An empty dictionary is still passed on when the tag is off.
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
        /// isAdd true appends the newest bar's value (GetLastBarData(0)). isAdd false overwrites
        /// the last entry, and only when the list is not empty. Both paths use the same scaling as
        /// TC_SetTechData.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1) { return; }
            if (isAdd)
            {
                switch (m_iOptTyep)
                {
                    case (int)OptType.OT_IV:
                        list_k.Add(GetLastBarData(0).ImpVol / 1e10);
                        break;
                    case (int)OptType.OT_Delta:
                        list_k.Add((GetLastBarData(0).Delta / 1e10) / 100);
                        break;
                    case (int)OptType.OT_Gamma:
                        list_k.Add((GetLastBarData(0).Gamma / 1e10) / 100);
                        break;
                    case (int)OptType.OT_Vega:
                        list_k.Add((GetLastBarData(0).Vega / 1e10) / 100);
                        break;
                    case (int)OptType.OT_Theta:
                        list_k.Add((GetLastBarData(0).Theta / 1e10) / 100);
                        break;
                    case (int)OptType.OT_Rho:
                        list_k.Add((GetLastBarData(0).Rho / 1e10) / 100);
                        break;
                    case (int)OptType.OT_FinDayOI:
                        list_k.Add(GetLastBarData(0).UnchVolume);
                        break;
                    case (int)OptType.OT_VIX:
                        list_k.Add(GetLastBarData(0).VIX / 1e10);
                        break;
                    case (int)OptType.OT_VIX1:
                        list_k.Add(GetLastBarData(0).VIX1 / 1e10);
                        break;
                    case (int)OptType.OT_VIX2:
                        list_k.Add(GetLastBarData(0).VIX2 / 1e10);
                        break;
                }
            }
            else
            {
                if (list_k.Count > 0)
                {
                    switch (m_iOptTyep)
                    {
                        case (int)OptType.OT_IV:
                            list_k[list_k.Count - 1] = GetLastBarData(0).ImpVol / 1e10;
                            break;
                        case (int)OptType.OT_Delta:
                            list_k[list_k.Count - 1] = (GetLastBarData(0).Delta / 1e10) / 100;
                            break;
                        case (int)OptType.OT_Gamma:
                            list_k[list_k.Count - 1] = (GetLastBarData(0).Gamma / 1e10) / 100;
                            break;
                        case (int)OptType.OT_Vega:
                            list_k[list_k.Count - 1] = (GetLastBarData(0).Vega / 1e10) / 100;
                            break;
                        case (int)OptType.OT_Theta:
                            list_k[list_k.Count - 1] = (GetLastBarData(0).Theta / 1e10) / 100;
                            break;
                        case (int)OptType.OT_Rho:
                            list_k[list_k.Count - 1] = (GetLastBarData(0).Rho / 1e10) / 100;
                            break;
                        case (int)OptType.OT_FinDayOI:
                            list_k[list_k.Count - 1] = GetLastBarData(0).UnchVolume;
                            break;
                        case (int)OptType.OT_VIX:
                            list_k[list_k.Count - 1] = GetLastBarData(0).VIX / 1e10;
                            break;
                        case (int)OptType.OT_VIX1:
                            list_k[list_k.Count - 1] = GetLastBarData(0).VIX1 / 1e10;
                            break;
                        case (int)OptType.OT_VIX2:
                            list_k[list_k.Count - 1] = GetLastBarData(0).VIX2 / 1e10;
                            break;
                    }
                }
            }
            // Only one bound moves per update: a value above the max raises it; otherwise a value
            // below the min lowers it.
            if (TC_viewMax < list_k.Last())
            {
                TC_viewMax = list_k.Last();
            }
            else if (TC_viewMin > list_k.Last())
            {
                TC_viewMin = list_k.Last();
            }
        }

        /// <summary>
        /// Keeps the X of the last drawn segment and replaces only its Y with the value of
        /// list_k.Last(). Then showScaleItem() with no argument labels that same newest value.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double vmax = TC_scaleMax;
            double vmin = TC_scaleMin;
            // An inverted scale range means there is nothing valid to map a Y onto.
            if (vmax < vmin) 
            {
                return; 
            }
            // At least one segment is needed, which means two drawn points, because the first
            // point is the StartPoint and not a segment.
            if (this.kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }
            double skipYScale = UnitHeight;
            double highY = GetTechLineY(list_k.Last(), skipYScale);
            int lastIDX = this.kPathFigureCollection[0].Segments.Count - 1;
            double x = ((LineSegment)this.kPathFigureCollection[0].Segments.Last()).Point.X;
            this.kPathFigureCollection[0].Segments[lastIDX] = new LineSegment(new Point(x, highY), true);
            showScaleItem();
	    }

        /// <summary>
        /// The color setting edits the path stroke directly; the tag setting edits the shared
        /// isShowPriceTag property.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>() {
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
        /// idx is a bar index. If it is inside the bar range but past list_k, the previous text
        /// stays; if it is outside the range, the info is cleared.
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
        /// Date info is cleared only while the control is hit-test visible.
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
