/*
 * Computes and draws a volume-ratio line. For each bar, the ratio is volume on bars that closed
 * above the previous close, plus half the volume on unchanged bars, divided by volume on bars that
 * closed lower, plus half the unchanged volume, over a window of the configured period.
 * TC_SetComponent reads the colour, period and price-tag default. TC_SetTechData rebuilds list_k
 * with one value per bar, and DrawData turns the visible part into a single polyline in
 * kPathFigure. Live ticks go through TC_SetRealTimeData, which appends or overwrites only the
 * newest value, then TC_RedrawLastBar moves the final line point; TC_ShowInfo reads the same list
 * for the hovered bar.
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
    /// <summary>
    /// defined the method to draw the volume ratio: volume on rising bars against volume on falling bars over a period.
    /// </summary>
    public class VR : BaseControl
    {
        private InfoItem infoItem1 = new InfoItem();
        /// <summary>
        /// Default for the shared show-price-tag setting, set by a third parameter field of "1"; it
        /// only matters the first time isShowPriceTag is looked up.
        /// </summary>
        private bool isLastPrice;
        private SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// One ratio per bar, indexed like GetBarData; entry 0 is always 0 because the first bar
        /// has no previous close to compare with.
        /// </summary>
        private List<double> list_k = new List<double>();
        /// <summary>
        /// One Path, figure, collection and geometry chain, wired together once in the constructor;
        /// drawing only edits kPathFigure's start point and segments, so these objects must stay
        /// the same instances.
        /// </summary>
        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();
        /// <summary>
        /// Look-back period in bars; with 0 every ratio comes out 0, because the window loop never
        /// runs and bottom stays 0.
        /// </summary>
        public BaseProperty<int> m_VR = new BaseProperty<int>(0);

        /// <summary>
        ///  object defination the the calculation based on VR.
        /// </summary>
        public VR()
        {

            drawPathK.StrokeThickness = 1;


            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;

            // Added here only once; later redraws change the geometry, not the canvas children.
            Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// customize the color for the graph. 
        /// </summary>
        /// <param name="param"></param>
        public override void TC_SetComponent(string param)
        {
            // Expected form is "colour,period" with an optional third field "1"; fewer than two
            // fields keeps the current colour and period.
            if (param != "")
            {
                string[] st1 = param.Split(',');
                if (st1.Count() >= 2)
                {
                    // A bad colour or period is logged and skipped; a colour parsed before a
                    // failing period stays applied, and the brush is frozen either way.
                    try
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(st1[0]));
                        m_VR.Value = int.Parse(st1[1]);

                        if (st1.Length >= 3 && st1[2] == "1")
                            isLastPrice = true;
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, err.StackTrace);
                    }
                    colorK.Freeze();
                }
            }

            // isShowPriceTag is fetched only while it is null, so isLastPrice seeds its default
            // once and later calls here do not change it.
            if (isShowPriceTag == null)
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty,"VR",isLastPrice) as BaseProperty<bool>;

            drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);
            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }


        /// <summary>
        /// return the string for the color codes. 
        /// </summary>
        /// <returns></returns>
        public override string TC_GetParameter()
        {
            // Writes the same comma order that TC_SetComponent reads: stroke brush, period, then
            // the price-tag flag's Number.
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_VR.Value, isShowPriceTag.Number);
        }
        /// <summary>
        /// helps to define the VR algorithm over the passed graph.  
        /// </summary>
        public override void TC_DrawTech()
        {
            DrawData();
        }


        /// <summary>
        /// clear the graph displayed from the previous trace.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            kPathFigure.Segments.Clear();
        }


        /// <summary>
        /// helps to update the graph based on the set of data. 
        /// </summary>
        /// <param name="refreshData"></param>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0) return;
            // With refreshData false, the existing list_k is reused and only its limits are passed
            // on again.
            if (refreshData)
            {
                TC_Period = "(" + m_VR.Value.ToString() + ")";
                infoItem1.text_title.Text = "VR" + TC_Period;
                list_k.Clear();                
                double up = 0;
                double down = 0;
                double same = 0;
                double bottom = 0;
                // Placeholder for bar 0 so that list_k[i] lines up with bar i.
                list_k.Add(0);
                for (int i = 1; i < TotalBarCount; i++)
                {
                    KData src_1 = GetBarData(i);
                    KData src_2 = GetBarData(i - 1);

                    // Warm-up: while the bar index is within the period, the sums keep growing, so
                    // bar i's value covers bars 1 to i.
                    if (i <= m_VR.Value)
                    {
                        if (src_1.Close > src_2.Close)
                        {
                            up = up + src_1.Volume;
                        }
                        else if (src_1.Close < src_2.Close)
                        {
                            down = down + src_1.Volume;
                        }
                        else
                        {
                            same = same + src_1.Volume;
                        }
                    }
                    else
                    {
                        // After warm-up, the window is summed from scratch over bars i-period+1 to
                        // i, each compared with its previous bar; period 3 at i=5 uses bars 5, 4
                        // and 3 against 4, 3 and 2.
                        up = 0d;
                        down = 0d;
                        same = 0d;
                        for (int j = 0; j < m_VR.Value; j++)
                        {
                            KData src_11 = GetBarData(i - j);
                            KData src_21 = GetBarData(i - j - 1);
                            if (src_11.Close > src_21.Close)
                            {
                                up = up + src_11.Volume;
                            }
                            else if (src_11.Close < src_21.Close)
                            {
                                down = down + src_11.Volume;
                            }
                            else
                            {
                                same = same + src_11.Volume;
                            }
                        }
                    }

                    // Unchanged-close volume is split evenly between both sides. Up 100, down 50
                    // and same 20 give bottom 60 and a ratio of (100+10)/60 ≈ 1.83. With no
                    // falling or unchanged volume, bottom is 0 and 0 is stored instead of
                    // dividing.
                    bottom = down + same / 2;
                    if (bottom > 0)
                        list_k.Add((up + same / 2) / bottom);
                    else
                        list_k.Add(0);
                    
                }
            }

            setDataLimit(list_k, CHART_TYPE.INDICATOR);
        }
        /// <summary>
        /// draw the VR in the graph.
        /// </summary>
        private void DrawData()
        {
            // The figure is rebuilt each draw: the first visible value becomes StartPoint and each
            // later one a LineSegment.
            kPathFigure.Segments.Clear();
            int showcount = ViewBarCount;
            if (showcount == 0) return;
            double ulh = UnitHeight;

            double line_width = BarWidth / 2;
            int Idx = this.ViewBarIndex;
            double tmpX = -1d;
            double tmpY = -1d;

            // Walks the visible bars from ViewBarIndex and stops early at the end of list_k; a
            // negative start index draws nothing.
            for (int i = Idx, j = 0; j < showcount && i < list_k.Count; i++, j++)
            {
                if (i < 0)
                    break;

                // Each point sits at the centre of its bar slot; BarWidth 8 puts the third visible
                // value (j=2) at x=20.
                tmpX = j * BarWidth + line_width;
                tmpY = GetTechLineY(list_k[i], ulh);

                if (j == 0)                
                    kPathFigure.StartPoint = new Point(tmpX, tmpY);
                else                
                    kPathFigure.Segments.Add(new LineSegment(new Point(tmpX, tmpY), true));

            }
            // Passing the visible count makes the price tag show the last visible bar's value.
            showScaleItem(showcount);
        }

        /// <summary>
        /// helps to scale the view based on the item.
        /// </summary>
        /// <param name="idx"></param>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();
            // When the tag is off or there is no data, an empty dictionary is still passed to
            // TC_DrawItem.
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                // A positive idx is a visible-bar count; the default -1, used by TC_RedrawLastBar,
                // shows the newest value in list_k instead.
                if (idx > 0)
                {
                    // Index of the last visible bar: ViewBarIndex 100 with 50 visible bars gives
                    // 149; if that lies beyond list_k, nothing is added.
                    int scaleIdx = ViewBarIndex + idx - 1;
                    if (scaleIdx < list_k.Count)
                        items.Add("value", TransValueFormat(list_k[scaleIdx]));
                }
                else
                    items.Add("value", TransValueFormat(list_k.Last()));
            }
            TC_ScaleInterface.TC_DrawItem(items);
        }

        /// <summary>
        /// append the last data to VR.
        /// </summary>
        /// <param name="isAdd"></param>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1) return;

            // Index of the newest bar. The same warm-up rule as TC_SetTechData applies: while it
            // is within the period, all bars from 1 are summed; otherwise only the last period
            // bars are.
            int tm_vr = TotalBarCount - 1;
            double up1 = 0;
            double down1 = 0;
            double same1 = 0;
            double bottom1 = 0;
            if (tm_vr <= m_VR.Value)
            {
                for (int m = 1; m < this.TotalBarCount; m++)
                {
                    KData src_1 = GetBarData(m);
                    KData src_2 = GetBarData(m - 1);
                    if (src_1.Close > src_2.Close)
                    {
                        up1 = up1 + src_1.Volume;
                    }
                    else if (src_1.Close < src_2.Close)
                    {
                        down1 = down1 + src_1.Volume;
                    }
                    else
                    {
                        same1 = same1 + src_1.Volume;
                    }
                }
            }
            else
            {
                for (int n = 0; n < m_VR.Value; n++)
                {
                    KData src_1 = GetBarData(tm_vr - n);
                    KData src_2 = GetBarData(tm_vr - n - 1);
                    if (src_1.Close > src_2.Close)
                    {
                        up1 = up1 + src_1.Volume;
                    }
                    else if (src_1.Close < src_2.Close)
                    {
                        down1 = down1 + src_1.Volume;
                    }
                    else
                    {
                        same1 = same1 + src_1.Volume;
                    }
                }
            }

            bottom1 = down1 + same1 / 2;
            // isAdd appends a value for a newly opened bar; otherwise the newest value is
            // overwritten in place, and an empty list is left unchanged.
            if (isAdd)
            {
                if (bottom1 > 0)
                    list_k.Add((up1 + same1 / 2) / bottom1);
                else
                    list_k.Add(0);
            }
            else
            {
                if (list_k.Count > 0)
                    if (bottom1 > 0)
                        list_k[list_k.Count - 1] = (up1 + same1 / 2) / bottom1;
                    else
                        list_k[list_k.Count - 1] = 0;
            }

            // The view range is only widened, and on one side per call, since the min check is
            // skipped when the max grows.
            if (TC_viewMax < list_k.Last())
                TC_viewMax = list_k.Last();
            else if (TC_viewMin > list_k.Last())
                TC_viewMin = list_k.Last();
        }

        /// <summary>
        /// action to redraw in the last frame of the graph. 
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double m_scaleMax = TC_scaleMax;
            double m_scaleMin = TC_scaleMin;
            // A scale whose max is below its min gives nothing to reposition against.
            if (m_scaleMax < m_scaleMin) return;

            // Needs at least one LineSegment; when only the StartPoint exists, that single point
            // is not moved.
            if (kPathFigureCollection[0].Segments.Count < 1 ||
                list_k.Count == 0) return;

            double ulh = UnitHeight;
            double tmpY = GetTechLineY(list_k.Last(), ulh);

            // Only the last segment is replaced: its X is kept and its Y is recomputed from the
            // newest value, which TC_SetRealTimeData updates.
            int idx = kPathFigureCollection[0].Segments.Count - 1;
            double tmpX = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;

            kPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(tmpX, tmpY), true);            

            showScaleItem();            
        }

        /// <summary>
        /// list of variables which can customizable by the user. 
        /// </summary>
        /// <returns></returns>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            // Each setting is bound to the field it controls, so edits change m_VR, the path's
            // stroke and isShowPriceTag directly.
            return new List<ParamControl>()
            {
                SettingBindingInteger(m_VR, Func.GetResource("TechLine.Avg.k01","Period").ToString(), 1),
                SettingBindingColor(drawPathK,Func.GetResource("TechLine.Avg.k02","Color").ToString()),
                SettingBindingBoolean(isShowPriceTag,Func.GetResource("TechLine.Avg.k06","ShowItem").ToString())
            };
        }

        /// <summary>
        /// helps to configure the indicator. 
        /// </summary>
        /// <returns></returns>
        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoItem1 };
        }

        /// <summary>
        /// show the information about the indicator.
        /// </summary>
        /// <param name="idx"></param>
        public override void TC_ShowInfo(int idx)
        {           

            if (TotalBarCount == 0 ||
                    TotalBarCount == 0)
            {
                clearInfo();
                return;
            }


            // An index outside the bars clears the text; an index inside the bars but beyond
            // list_k leaves the previous text in place.
            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                    infoItem1.C0 = TransValueFormat(list_k[idx]);
            }
            else
            {
                clearInfo();
            }
        }

        /// <summary>
        /// The date text is reset only when the control takes hit tests.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";
            if (this.IsHitTestVisible)
                setDateInfo("", "");

        }
       
    }
}
