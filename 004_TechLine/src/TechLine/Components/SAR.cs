/*
 * Computes a parabolic stop-and-reverse line from bar highs and lows and draws it as a polyline on
 * the price scale, with an optional value tag. TC_SetTechData walks every bar once, carrying the
 * current side in position, the extreme point HILO and the acceleration factor AF; it stores each
 * bar's SAR in list_k and that bar's HILO and AF in list_hilo. TC_SetRealTimeData resumes from
 * those stored entries and from lastPosition to append a new bar or redo the newest one. DrawData
 * and TC_RedrawLastBar turn list_k into path points, and showScaleItem feeds the value tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;

using I4Framework;


using TechLine.Controller;
using TechLine.Components.Base;

namespace TechLine.Components
{
    public class SAR : BaseControl
    {
        int position = 0;               // 포지션 -1 일때 SHORT , 1일때 LONG 포지션
        /// <summary>
        /// Holds position as it was before the newest bar was processed, so rewriting that bar can
        /// start again from the same side.
        /// </summary>
        int lastPosition = 0;

        /// <summary>
        /// Only used as the default handed to the global price-tag property in TC_SetComponent.
        /// </summary>
        bool isLastPrice = false;

        /// <summary>
        /// Combines the title with whatever value TC_ShowInfo last put in C0.
        /// </summary>
        public override string TC_GetInfo(int idx)
        {
            return infoItem1.text_title.Text + " : " + infoItem1.C0;
        }

        private InfoItem infoItem1 = new InfoItem();
        private SolidColorBrush colorK = Brushes.White;
        private List<double> list_k = new List<double>();

        /// <summary>
        /// Per bar, DataPoint.high holds the extreme point HILO and DataPoint.low holds the
        /// acceleration factor AF, not the bar's prices.
        /// </summary>
        private List<DataPoint> list_hilo = new List<DataPoint>();
        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private System.Windows.Media.PathGeometry kPathGeometry = new System.Windows.Media.PathGeometry();

        public SAR()
        {
            drawPathK.StrokeThickness = 1d;

            kPathFigureCollection.Add(kPathFigure);

            kPathGeometry.Figures = kPathFigureCollection;

            drawPathK.Data = kPathGeometry;
            
            Tech_Canvas.Children.Add(drawPathK);

            infoItem1.text_title.Text = "SAR";
        }

        /// <summary>
        /// Expects "colour" with an optional second field "1" that makes the price tag default to
        /// on; a failed colour parse is logged and the old brush is kept.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] splitStr = param.Split(',');

                if (splitStr.Count() >= 1)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(splitStr[0]));

                        if (splitStr.Length >= 2 && splitStr[1] == "1")
                        {
                            this.isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this, ex.StackTrace);
                    }

                    this.colorK.Freeze();
                }
            }

            if (isShowPriceTag == null)
            {
                // 전역 설정 되어있으면 가져오기
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "SAR" + ChartType.ToString(), (object)isLastPrice) as BaseProperty<bool>;
            }

            drawPathK.Stroke = colorK;

            infoItem1.SetPathColorBinding(drawPathK);

            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        public override string TC_GetParameter()
        {
            // Writes the fields in the order TC_SetComponent reads them.
            return string.Format("{0},{1}", drawPathK.Stroke, isShowPriceTag.Number);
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

        /// <summary>
        /// With refreshData false only setDataLimit runs on the existing list_k.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0)
            {
                return;
            }

            if (refreshData)
            {
                list_k.Clear();
                list_hilo.Clear();
                // Resets the side so the rebuild always starts from the neutral state.
                position = 0;
                lastPosition = 0;

                double AF = 0.02;

                double HILO = 0;
                double SAR = 0;

                // Bar 0 is seeded with SAR 0, HILO at its high and AF 0.02.
                KData nStock = GetBarData(0);

                HILO = nStock.High;
                SAR = 0;

                DataPoint dataPointHilo = new DataPoint();
                dataPointHilo.high = HILO;
                dataPointHilo.low = AF;

                list_k.Add(SAR);
                list_hilo.Add(dataPointHilo);

                // With positive prices the first bar almost always flips long: bar 0 high 100, bar
                // 1 low 95 high 102 gives HILO 95, AF 0.04, SAR 3.8; 102 > 3.8, so position
                // becomes 1, SAR 100 and HILO 102.
                for (int i = 1; i < TotalBarCount; i++)
                {
                    nStock = GetBarData(i);
                    // Saved before this bar changes position, so after the loop it holds the side
                    // from before the last bar.
                    lastPosition = position;

                    if (position == 1)
                    {
                        if (nStock.High > HILO)
                        {
                            HILO = nStock.High;

                            // Each new extreme raises AF by 0.02 up to 0.2, e.g. 0.18 becomes 0.20
                            // and stays there.
                            if (AF < 0.2)
                            {
                                AF = AF + 0.02;
                            }

                            // Clamps any sum above 0.2 back to 0.2.
                            if (AF > 0.2)
                            {
                                AF = 0.2;
                            }
                        }
                    }
                    else
                    {
                        if (nStock.Low < HILO)
                        {
                            HILO = nStock.Low;

                            if (AF < 0.2)
                            {
                                AF = AF + 0.02;
                            }

                            if (AF > 0.2)
                            {
                                AF = 0.2;
                            }
                        }
                    }

                    // SAR moves toward the extreme by AF of the gap, e.g. SAR 100, HILO 110, AF
                    // 0.04 gives 100.4.
                    SAR = SAR + AF * (HILO - SAR);

                    if (position == 1)
                    {
                        // A long side reverses when the low crosses below SAR; the new SAR is the
                        // previous bar's stored extreme, and AF restarts at 0.02.
                        if (nStock.Low < SAR)
                        {
                            position = -1;
                            AF = 0.02;
                            SAR = list_hilo.Last().high;
                            HILO = nStock.Low;
                        }
                    }
                    else
                    {
                        if (nStock.High > SAR)
                        {
                            position = 1;
                            AF = 0.02;
                            SAR = list_hilo.Last().high;
                            HILO = nStock.High;
                        }
                    }

                    dataPointHilo = new DataPoint();
                    dataPointHilo.high = HILO;
                    dataPointHilo.low = AF;

                    list_k.Add(SAR);
                    list_hilo.Add(dataPointHilo);
                }
            }

            // Registers the values as a price series so they share the price scale.
            setDataLimit(list_k, CHART_TYPE.PRICE);
        }

        /// <summary>
        /// Rebuilds the whole figure from ViewBarIndex for up to ViewBarCount bars; a negative
        /// start index draws nothing.
        /// </summary>
        private void DrawData()
        {
            kPathFigure.Segments.Clear();

            int viewCount = this.ViewBarCount;

            if (viewCount == 0)
            {
                return;
            }

            double unitHeight = this.UnitHeight;
            double barHalfWidth = BarWidth / 2d;

            int startIdx = this.ViewBarIndex;

            double tmpX = 0;
            double tmpY = -1;

            double x = -1;
            double y = -1;

            for (int i = startIdx, j = 0; j < viewCount && i < list_k.Count; i++, j++)
            {
                if (i < 0)
                {
                    break;
                }

                tmpX = j * BarWidth + barHalfWidth;//Chart Icon의 중앙좌표를 지정하기위함.
                tmpY = GetTechLineY(list_k[i], unitHeight);

                x = tmpX;
                y = tmpY;

                // The first visible value becomes StartPoint and each later one a LineSegment.
                if (j == 0)
                {
                    kPathFigure.StartPoint = new System.Windows.Point(x, y);
                }
                else
                {
                    LineSegment segment = new LineSegment(new System.Windows.Point(x, y), true);
                    kPathFigure.Segments.Add(segment);
                }
            }

            // 프라이스 태그
            showScaleItem(viewCount);
        }
        
        //스케일에 맞추어 태그를 표시해준다.
        //idx = -1 일경우 마지막 데이터 기준, 
        //idx > 0 일경우 화면의 해당 index 기준 값을 보여줌
        private void showScaleItem(int idx = -1)
        {
            // Passed even when empty, so a hidden tag or empty data gives the scale no value.
            Dictionary<string, string> values = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    // With idx = ViewBarCount this is the last visible bar, e.g. ViewBarIndex 100
                    // and 50 visible bars give 149.
                    int findIdx = ViewBarIndex + idx - 1;

                    if (findIdx < list_k.Count)
                    {
                        values.Add("value", TransValueFormat(list_k[findIdx]));
                    }
                }
                else
                {
                    values.Add("value", TransValueFormat(list_k.Last()));
                }
            }

            TC_ScaleInterface.TC_DrawItem(values);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 1)
            {
                return;
            }

            int idx = TotalBarCount - 1;

            KData nStock = GetBarData(idx);

            // Appending continues from the newest stored entry; rewriting steps back one entry and
            // restores the side saved before the newest bar.
            int idxInPoint = list_hilo.Count - 1;

            if (!isAdd)
            {
                idxInPoint--;
                position = lastPosition;
            }
            else
            {
                lastPosition = position;
            }

            // With only bar 0 stored a rewrite has no earlier entry to start from, so bar 0 keeps
            // its seeded SAR.
            if (idxInPoint < 0)
            {
                return;
            }

            double AF = list_hilo[idxInPoint].low;
            double HILO = list_hilo[idxInPoint].high;
            double SAR = list_k[idxInPoint];

            if (position == 1)
            {
                if (nStock.High > HILO)
                {
                    HILO = nStock.High;

                    if (AF < 0.2)
                    {
                        AF = AF + 0.02;
                    }

                    if (AF > 0.2)
                    {
                        AF = 0.2;
                    }
                }
            }
            else
            {
                if (nStock.Low < HILO)
                {
                    HILO = nStock.Low;

                    if (AF < 0.2)
                    {
                        AF = AF + 0.02;
                    }

                    if (AF > 0.2)
                    {
                        AF = 0.2;
                    }
                }
            }

            SAR = SAR + AF * (HILO - SAR);

            if (position == 1)
            {
                if (nStock.Low < SAR)
                {
                    position = -1;
                    AF = 0.02;
                    // Uses the stored extreme of the entry being continued from, which is the same
                    // value the full rebuild takes from list_hilo.Last().
                    SAR = list_hilo[idxInPoint].high;
                    HILO = nStock.Low;
                }
            }
            else
            {
                if (nStock.High > SAR)
                {
                    position = 1;
                    AF = 0.02;
                    SAR = list_hilo[idxInPoint].high;
                    HILO = nStock.High;
                }
            }

            DataPoint dataPointHilo = new DataPoint();
            dataPointHilo.high = HILO;
            dataPointHilo.low = AF;

            // Appending grows both lists together; a rewrite replaces their last entries.
            if (isAdd)
            {
                list_k.Add(SAR);
                list_hilo.Add(dataPointHilo);
            }
            else
            {
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = SAR;
                    list_hilo[list_hilo.Count - 1] = dataPointHilo;
                }
            }

            // The view range is widened using this scaled value, and at most one bound moves per
            // call.
            double priceSAR = SAR / 10000000000d;

            if (TC_viewMax < priceSAR)
            {
                TC_viewMax = priceSAR;
            }
            else if (TC_viewMin > priceSAR)
            {
                TC_viewMin = priceSAR;
            }
        }

        /// <summary>
        /// Moves the end of the last segment to the newest SAR's height, keeping its x, instead of
        /// rebuilding the path.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            // 화면에 그리는 곳에서 제일 긴 point 좌표가 상단에 치우치는 현상 발생
            // 데이터 추가시 리스케일 부분을 강제로 그려주어 해결.
            double max = TC_scaleMax;
            double min = TC_scaleMin;

            // A maximum below the minimum means no usable scale yet.
            if (max < min)
            {
                return;
            }

            //크래시 방지
            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0)
            {
                return;
            }

            double unitHeight = this.UnitHeight;

            double tmpY = this.GetTechLineY(this.list_k.Last(), unitHeight);

            int segIdx1 = kPathFigureCollection[0].Segments.Count - 1;
            double tmpX1 = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;

            kPathFigureCollection[0].Segments[segIdx1] = new LineSegment(new System.Windows.Point(tmpX1, tmpY), true);

            // The default -1 makes the tag show the newest value.
            showScaleItem();
        }
        /// <summary>
        /// SAR has no period field; only the colour and the tag switch can be set.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl> { SettingBindingColor(this.drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                                            SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()),
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoItem1 };
        }

        /// <summary>
        /// Fills the info item with the SAR of bar idx, or clears it when there are no bars or idx
        /// is out of range; a valid bar not yet in list_k leaves the old text.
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

        private void clearInfo()
        {
            infoItem1.C0 = "";

            // The date text is cleared only while the control takes hit tests.
            if (this.IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
