/*
 * Computes and draws an RSI line from bar closing prices. TC_SetTechData rebuilds three
 * index-aligned lists: RSI per bar, plus the smoothed average gain and average loss it came from.
 * TC_SetRealTimeData then updates or appends only the last entry, starting from the stored
 * averages of the bar before it. DrawData turns the visible slice of the RSI list into one
 * polyline on Tech_Canvas. TC_RedrawLastBar moves just the final point when the scale changes.
 * TC_SetComponent and TC_GetParameter read and write the settings as a "color,period,tag" string.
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
    public class RSI : BaseControl
    {
        /// <summary>
        /// Default for the price-tag setting, set only when the third setting field is "1"; it is
        /// passed as the fallback when isShowPriceTag is first created.
        /// </summary>
        bool isLastPrice = false;

        private InfoItem infoItem1 = new InfoItem();
        private SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// Parallel per-bar lists: entry i of each belongs to bar i, so real-time updates can
        /// resume the smoothing from the previous bar's averages.
        /// </summary>
        private List<double> list_k = new List<double>();
        private List<double> list_up = new List<double>();
        private List<double> list_dn = new List<double>();
        /// <summary>
        /// Path, geometry, figure collection and figure are linked once in the constructor; drawing
        /// only replaces kPathFigure's start point and segments.
        /// </summary>
        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private System.Windows.Media.PathGeometry kPathGeometry = new System.Windows.Media.PathGeometry();

        /// <summary>
        /// Smoothing period N, default 14; the settings panel limits it to 1 or more.
        /// </summary>
        public BaseProperty<int> m_RSI = new BaseProperty<int>(14);

        public RSI()
        {
            drawPathK.StrokeThickness = 1d;

            kPathFigureCollection.Add(kPathFigure);

            kPathGeometry.Figures = kPathFigureCollection;

            drawPathK.Data = kPathGeometry;

            Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// Expects "color,period" with an optional third field "1" that turns the price tag on,
        /// e.g. "#FFFF0000,9,1". A parse failure is only logged, and fields read before the failure
        /// keep their new values.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] splitStr = param.Split(',');

                if (splitStr.Count() >= 2)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(splitStr[0]));

                        this.m_RSI.Value = int.Parse(splitStr[1]);

                        if (splitStr.Length >= 3 && splitStr[2] == "1")
                        {
                            this.isLastPrice = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Trace, this, ex.StackTrace);
                    }

                    // Runs even after a logged parse failure, freezing whichever brush colorK
                    // holds at that point.
                    this.colorK.Freeze();
                }
            }

            // The tag property is created once; later calls keep it even if the third field
            // changes.
            if (isShowPriceTag == null)
            {
                // 전역 설정 되어있으면 가져오기
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "RSI", (object)isLastPrice) as BaseProperty<bool>;
            }

            drawPathK.Stroke = colorK;

            infoItem1.SetPathColorBinding(drawPathK);

            DecimalCnt = 2;

            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        /// <summary>
        /// Writes fields in the order TC_SetComponent reads them; the color comes from the path's
        /// current Stroke, so a color picked in the settings panel is saved.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2}", drawPathK.Stroke, m_RSI.Value,isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        /// <summary>
        /// Clearing the segments leaves StartPoint in place, but with no segments only a single
        /// point remains.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();

            kPathFigure.Segments.Clear();
        }

        /// <summary>
        /// With refreshData false, the lists are kept as they are and only the data limits are
        /// recalculated.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            if (TotalBarCount == 0)
            {
                return;
            }

            if (refreshData)
            {
                TC_Period = "(" + m_RSI.Value.ToString() + ")";
                infoItem1.text_title.Text = Func.GetResource("TechLine.RSI.k01", "RSI") + this.TC_Period;

                list_k.Clear();
                list_up.Clear();
                list_dn.Clear();

                double dSUMUp = 0;
                double dSUMDn = 0;

                // Bar 0 has no previous close, so it is seeded with RSI 50 and zero averages; this
                // entry counts as one sample in the warm-up means below.
                list_k.Add(50.0);
                list_up.Add(0.0);
                list_dn.Add(0.0);

                int i = 1;

                // Warm-up for bars 1..N-1: each average becomes a plain mean over i+1 samples.
                // Example: closes 10, 12, 11. At i=1, up=(0*1+2)/2=1 and dn=0, so RSI is 50. At
                // i=2, up=1*2/3≈0.667 and dn=(0*2+1)/3≈0.333, so RSI=100-100/(1+2)≈66.67.
                for (; i < m_RSI.Value && i < TotalBarCount; i++)      
                {                    
                    KData nStock = GetBarData(i);

                    KData yStock = GetBarData(i - 1);

                    if (nStock.Close > yStock.Close)
                    {
                        dSUMUp = dSUMUp * i + nStock.Close - yStock.Close;
                        dSUMUp /= (i + 1);

                        dSUMDn = dSUMDn * i / (i + 1);
                    }
                    else if (nStock.Close < yStock.Close)
                    {
                        dSUMUp = dSUMUp * i / (i + 1);

                        dSUMDn = dSUMDn * i + yStock.Close - nStock.Close;
                        dSUMDn /= (i + 1);
                    }
                    else
                    {
                        dSUMUp = dSUMUp * i / (i + 1);

                        dSUMDn = dSUMDn * i / (i + 1);
                    }

                    double value;
                    // Zero average loss, including a run of only rising closes, gives 50 rather
                    // than 100, which also avoids dividing by zero.
                    if (dSUMDn > 0)
                    {
                        value = 100 - (100 / (1 + (dSUMUp / dSUMDn)));
                    }
                    else
                    {
                        value = 50.0;
                    }
                    
                    list_k.Add(value);
                    list_up.Add(dSUMUp);
                    list_dn.Add(dSUMDn);                    
                }

                // i carries over from the warm-up loop; if there are fewer bars than N, this loop
                // never runs. Each average becomes (avg*(N-1)+change)/N. Example: N=14, avg gain
                // 1.0 and a rise of 0.7 give (13+0.7)/14≈0.979. With N=1, only the latest change
                // counts.
                for (; i < TotalBarCount; i++)
                {
                    KData nStock = GetBarData(i);

                    KData yStock = GetBarData(i - 1);

                    if (nStock.Close > yStock.Close)
                    {
                        dSUMUp = dSUMUp * (m_RSI.Value - 1) + nStock.Close - yStock.Close;
                        dSUMUp /= m_RSI.Value;

                        dSUMDn = dSUMDn * (m_RSI.Value - 1) / m_RSI.Value;
                    }
                    else if (nStock.Close < yStock.Close)
                    {
                        dSUMUp = dSUMUp * (m_RSI.Value - 1) / m_RSI.Value;

                        dSUMDn = dSUMDn * (m_RSI.Value - 1) + yStock.Close - nStock.Close;
                        dSUMDn /= m_RSI.Value;
                    }
                    else
                    {
                        dSUMUp = dSUMUp * (m_RSI.Value - 1) / m_RSI.Value;

                        dSUMDn = dSUMDn * (m_RSI.Value - 1) / m_RSI.Value;
                    }

                    double value2;
                    if (dSUMDn > 0)
                    {
                        value2 = 100 - (100 / (1 + (dSUMUp / dSUMDn)));
                    }
                    else
                    {
                        value2 = 50.0;
                    }

                    list_k.Add(value2);
                    list_up.Add(dSUMUp);
                    list_dn.Add(dSUMDn);
                }
            }

            // Called with the whole RSI list on every call, whether or not the lists were rebuilt.
            setDataLimit(list_k, CHART_TYPE.INDICATOR);
        }

        /// <summary>
        /// Draws one point per visible bar, starting at ViewBarIndex. The line ends early if list_k
        /// runs out before viewCount points.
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

                // Column j is centered in its bar slot; with BarWidth 8, j=0 gives x=4 and j=1
                // gives x=12.
                tmpX = j * BarWidth + barHalfWidth;//Chart Icon의 중앙좌표를 지정하기위함.
                tmpY = GetTechLineY(list_k[i], unitHeight);

                x = tmpX;
                y = tmpY;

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
            Dictionary<string, string> values = new Dictionary<string, string>();

            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    // Maps a count of visible bars to the last visible bar: with ViewBarIndex 100
                    // and idx 50, the tag reads list_k[149]. If that index is past the list, no
                    // value is added.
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

        /// <summary>
        /// Recomputes only the newest bar. With isAdd, a new bar was appended, so smoothing resumes
        /// from the current last averages. Otherwise the last bar is being revised, so it restarts
        /// from the second-to-last averages, or from zero if only one entry exists. This assumes
        /// the lists already hold one entry per earlier bar.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount < 2)
            {
                return;
            }

            int idx = TotalBarCount - 1;

            double dSUMUp = 0;
            double dSUMDn = 0;

            if (list_up.Count > 0)
            {
                if (isAdd)
                {
                    dSUMUp = list_up.Last();
                    dSUMDn = list_dn.Last();
                }
                else if (list_up.Count > 1)
                {
                    dSUMUp = list_up[list_up.Count - 2];
                    dSUMDn = list_dn[list_dn.Count - 2];
                }
            }

            KData nStock = GetBarData(idx);
            KData yStock = GetBarData(idx - 1);

            // Same warm-up and smoothing formulas as TC_SetTechData, with idx in the role of i, so
            // a real-time result matches what a full rebuild would produce for that bar.
            if (idx < m_RSI.Value)
            {
                if (nStock.Close > yStock.Close)
                {
                    dSUMUp = dSUMUp * idx + nStock.Close - yStock.Close;
                    dSUMUp /= (idx + 1);

                    dSUMDn = dSUMDn * idx / (idx + 1);
                }
                else if (nStock.Close < yStock.Close)
                {
                    dSUMUp = dSUMUp * idx / (idx + 1);

                    dSUMDn = dSUMDn * idx + yStock.Close - nStock.Close;
                    dSUMDn /= (idx + 1);
                }
                else
                {
                    dSUMUp = dSUMUp * idx / (idx + 1);

                    dSUMDn = dSUMDn * idx / (idx + 1);
                }
            }
            else
            {
                if (nStock.Close > yStock.Close)
                {
                    dSUMUp = dSUMUp * (m_RSI.Value - 1) + nStock.Close - yStock.Close;
                    dSUMUp /= m_RSI.Value;

                    dSUMDn = dSUMDn * (m_RSI.Value - 1) / m_RSI.Value;
                }
                else if (nStock.Close < yStock.Close)
                {
                    dSUMUp = dSUMUp * (m_RSI.Value - 1) / m_RSI.Value;

                    dSUMDn = dSUMDn * (m_RSI.Value - 1) + yStock.Close - nStock.Close;
                    dSUMDn /= m_RSI.Value;
                }
                else
                {
                    dSUMUp = dSUMUp * (m_RSI.Value - 1) / m_RSI.Value;

                    dSUMDn = dSUMDn * (m_RSI.Value - 1) / m_RSI.Value;
                }
            }

            double value;

            if (dSUMDn > 0)
            {
                value = 100 - (100 / (1 + (dSUMUp / dSUMDn)));
            }
            else
            {
                value = 50.0;
            }

            // An update without isAdd overwrites the last entry of all three lists, keeping them
            // aligned with the bars.
            if (isAdd)
            {
                list_k.Add(value);
                list_up.Add(dSUMUp);
                list_dn.Add(dSUMDn);
            }
            else
            {
                if (list_k.Count > 0)
                {
                    list_k[list_k.Count - 1] = value;
                    list_up[list_up.Count - 1] = dSUMUp;
                    list_dn[list_dn.Count - 1] = dSUMDn;
                }
            }

            // Only widens the view range. A value above the max raises it; otherwise, a value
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
        /// Replaces only the final segment, at its existing X, with the last RSI value placed under
        /// the current scale, then refreshes the tag from the last value.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            // 화면에 그리는 곳에서 제일 긴 point 좌표가 상단에 치우치는 현상 발생
            // 데이터 추가시 리스케일 부분을 강제로 그려주어 해결.
            double max = TC_scaleMax;
            double min = TC_scaleMin;

            // max below min means no usable scale yet, so the point is not moved.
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

            showScaleItem();
        }
        /// <summary>
        /// The color setting binds to drawPathK directly, which is why TC_GetParameter reads the
        /// color back from its Stroke.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl> { SettingBindingInteger(m_RSI, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
                                            SettingBindingColor(this.drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                                            SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()),
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoItem1 };
        }

        /// <summary>
        /// idx is a bar index. Inside the bar range but past the end of list_k, the previous text
        /// stays on screen; outside the range, the info is cleared.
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
        /// The date text is cleared only while the control is hit-test visible.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";

            if (this.IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
