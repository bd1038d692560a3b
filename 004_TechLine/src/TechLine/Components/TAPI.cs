/*
 * Computes and draws a smoothed series of volume divided by close. Each value is the running
 * average (previous * (n - 1) + ratio) / n with period n. TC_SetComponent reads the colour, the
 * period and the price-tag flag and must run first. TC_SetTechData rebuilds list_k from bar 0.
 * DrawData maps the visible slice to one path. Live ticks update only the newest value through
 * TC_SetRealTimeData, and TC_RedrawLastBar then moves the final path point and refreshes the scale
 * tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TechLine.Controller;
using TechLine.Components.Base;
using I4Framework;

namespace TechLine.Components
{
    public class TAPI : BaseControl
    {
        bool isLastPrice = false;
        InfoItem infoItem1 = new InfoItem();
        SolidColorBrush colorK = Brushes.Yellow;
        /// <summary>
        /// One smoothed value per bar, indexed like the bar data.
        /// </summary>
        List<double> list_k = new List<double>();
        Path drawPathK = new Path();

        PathFigure kPathFigure = new PathFigure();



        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();

        public BaseProperty<int> m_TAPI = new BaseProperty<int>(10);

        

        public TAPI()
        {
            drawPathK.StrokeThickness = 1;
            

            kPathFigureCollection.Add(kPathFigure);
           

            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
           

            Tech_Canvas.Children.Add(drawPathK);
            
        }

        /// <summary>
        /// Expects "colour,period,showTag", with the colour first, e.g. "#FFFFFF00,10,1". Fewer
        /// than two fields leaves the colour and period unchanged. A period that fails to parse
        /// stops before the colour is read, and the exception is logged.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                // 넘어온 설정값을 확인

                string[] parameterArray = param.Split(',');
                if (parameterArray.Count() >= 2)
                {
                    try
                    {
                        m_TAPI.Value = int.Parse(parameterArray[1]);

                        colorK = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(parameterArray[0])));

                        if (parameterArray.Length >= 3 && parameterArray[2] == "1")
                            isLastPrice = true;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, new string[] { ex.StackTrace });
                    }
                    colorK.Freeze();

                }
            }

            // Fetched once per instance, keyed by "TAPI" plus the chart type, with isLastPrice as
            // the default.
            if (isShowPriceTag == null)
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "TAPI" + ChartType.ToString(), isLastPrice) as BaseProperty<bool>;

            drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);
            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        public override string TC_GetParameter()
        {
            // Writes colour, period and tag flag in the order TC_SetComponent reads them.
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_TAPI.Value, isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();

            kPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0)
                return;

            if (refreshData)
            {
                TC_Period = "(" + m_TAPI.Value.ToString() + ")";
                infoItem1.text_title.Text = "TAPI" + TC_Period;
                list_k.Clear();
                double prevV = 0;
                // The series is seeded with the first bar's ratio, or with 0 when its close is not
                // positive.
                KData d = GetBarData(0);
                if (d.Close > 0)
                    prevV = ((double)d.Volume * 10000000000) / d.Close;
                
                
                list_k.Add(prevV);
                for (int i = 1; i < TotalBarCount; i++)
                {
                    KData now = GetBarData(i);
                    
                    
                    
                    // Each step blends the previous value and the new ratio. Example: with period
                    // 10, previous 5 and ratio 16, the result is (5 * 9 + 16) / 10 = 6.1. A bar
                    // whose close is not positive adds 0 but still decays the value by (n - 1) /
                    // n.
                    prevV *= (m_TAPI.Value - 1);
                    if (now.Close > 0)
                        prevV += ((double)now.Volume * 10000000000) / now.Close;
                    
                    prevV /= m_TAPI.Value;

                    list_k.Add(prevV);
                    
                }
            }
            // The limits come from the whole list as indicator data, not from price or volume
            // scaling.
            setDataLimit(list_k, CHART_TYPE.INDICATOR);
        }

        private void DrawData()
        {

            kPathFigure.Segments.Clear();




            int ViewCount = ViewBarCount;
            if (ViewCount == 0)
                return;

            double height = UnitHeight;
            double unitX = BarWidth / 2;
            double x = -1, y = -1;

            // Unlike SMA, every value is drawn; the first visible slot becomes StartPoint and each
            // later slot adds a segment.
            for (int i = ViewBarIndex, j = 0; i < ViewBarIndex + ViewCount && i < list_k.Count; i++, j++)
            {
                // A negative start index stops the loop, so nothing is drawn.
                if (i < 0)
                    break;

                x = (j * BarWidth) + unitX;
                y = GetTechLineY(list_k[i], height);
                if (j == 0)
                    kPathFigure.StartPoint = new Point(x, y);
                else
                    kPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
            }
            
            showScaleItem(ViewCount);
        }

        /// <summary>
        /// A positive idx shows the value at the last visible bar, ViewBarIndex + idx - 1; the
        /// default -1 shows the newest value.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> itemBuffer = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int realIdx = ViewBarIndex + idx - 1;
                    if (realIdx < list_k.Count)
                        itemBuffer.Add("value", TransValueFormat(list_k[realIdx]));
                }
                else
                {
                    itemBuffer.Add("value", TransValueFormat(list_k.Last()));
                }
            }
            TC_ScaleInterface.TC_DrawItem(itemBuffer);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
                return;

            int lastIdx = TotalBarCount - 1;

            double prevV = 0;

            // A new bar builds on the current last value. An update to the current bar builds on
            // the second-to-last value, because the last one is being replaced; with fewer than
            // two values that base is 0.
            if (isAdd)
            {
                if (list_k.Count > 0)
                    prevV = list_k.Last();
            }
            else
            {
                if (list_k.Count > 1)
                    prevV = list_k[list_k.Count - 2];
            }

            prevV *= (m_TAPI.Value - 1);

            KData kd = GetBarData(lastIdx);
            if (kd.Close > 0)
                prevV += ((double)kd.Volume * 10000000000) / kd.Close;
            
            // Same blend as in TC_SetTechData, e.g. base 6.1, period 10 and ratio 20 give (6.1 * 9
            // + 20) / 10 = 7.49.
            prevV /= m_TAPI.Value;

            if (isAdd)
                list_k.Add(prevV);
            else
            {
                if (list_k.Count > 0)
                    list_k[list_k.Count - 1] = prevV;
            }

            // The view range only widens, and the value is compared without rescaling; a new
            // maximum returns without checking the minimum.
            if (TC_viewMax < prevV)
            {
                TC_viewMax = prevV;
                return;
            }
            else if (TC_viewMin > prevV)
            {
                TC_viewMin = prevV;
            }
        }

       

        #region //드로잉 함수들

        /// <summary>
        /// Moves the y of the last segment to the newest value and keeps its x; at least one
        /// segment from DrawData is needed.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double max = TC_scaleMax;
            double min = TC_scaleMin;
            if (max < min)
                return;

            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
                return;

            double height = UnitHeight;
            double y = GetTechLineY(list_k.Last(), height);
            int index = kPathFigureCollection[0].Segments.Count - 1;
            double x = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;

            kPathFigureCollection[0].Segments[index] = new LineSegment(new Point(x, y), true);

            showScaleItem();
        }

        #endregion



        public override List<ParamControl> TC_ShowSettingItem()
        {

            List<ParamControl> SettingItemList = new List<ParamControl>();
            SettingItemList.Add(SettingBindingInteger(m_TAPI, Func.GetResource("TechLine.Avg.k01", "Period").ToString())); //Period
            SettingItemList.Add(SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString()));  //Color
            SettingItemList.Add(SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())); //Show PriceTag
            return SettingItemList;
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            List<InfoItem> InfoItemList = new List<InfoItem>();
            InfoItemList.Add(infoItem1);
            
            
            return InfoItemList;
        }

        /// <summary>
        /// Shows the value for a bar index without a trend arrow; an index outside the bar range
        /// clears the info.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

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
            }


        }



        /// <summary>
        /// The date text is cleared only while the control takes hit tests.
        /// </summary>
        void clearInfo()
        {
            infoItem1.C0 = "";
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }

        
    }
}
