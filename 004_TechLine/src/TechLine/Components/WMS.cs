/*
 * Computes Williams %R for every bar and draws it as one polyline. For each bar it takes the
 * highest high and lowest low over the last N bars, including the bar itself, or over all bars
 * from 0 while fewer than N exist. It stores -(high - close)/(high - low)*100 in list_k, which
 * lies between -100 and 0 when the close lies between the low and the high. TC_SetTechData fills
 * list_k for all bars and DrawData plots the visible slice. Live updates go through
 * TC_SetRealTimeData, which recomputes only the last value, and then TC_RedrawLastBar, which moves
 * the final segment's end point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using TechLine.Controller;
using I4Framework;
using TechLine;

namespace TechLine.Components
{
    /// <summary>
    /// 技術線-WR威廉指數
    /// </summary>
    public class WMS : BaseControl
    {
        /// <summary>
        /// Default for the show-price-tag global setting; it is read only when isShowPriceTag is
        /// first created.
        /// </summary>
        bool isLastPrice = false;
        const double OnePixel = 1;
        InfoItem infoItem1 = new InfoItem(); 

        SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// One %R value per bar, in bar order; every entry is plotted, including the early ones.
        /// </summary>
        List<double> list_k = new List<double>();

        /// <summary>
        /// 繪製K軌跡
        /// </summary>
        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();
        /// <summary>
        /// Window length N; the settings panel edits it.
        /// </summary>
        public BaseProperty<int> m_WMS = new BaseProperty<int>(0);        //WR移動K數
        /// <summary>
        /// The path and its single figure are built once, and later drawing only refills the
        /// figure's segments.
        /// </summary>
        public WMS() : base()
        {
            drawPathK.StrokeThickness = OnePixel;
            kPathFigureCollection.Add(kPathFigure);
            kPathGeometry.Figures = kPathFigureCollection;
            drawPathK.Data = kPathGeometry;
            Tech_Canvas.Children.Add(drawPathK);
        }

        /// <summary>
        /// Parses "color,period,flag", for example "#FF00FF00,14,1", and needs at least two fields
        /// to change anything. The color is read first, so a bad color throws before the period is
        /// read: the period keeps its old value, the flag is skipped and the error is logged.
        /// </summary>
        public override void TC_SetComponent(String param)
        {
            if (param != "")
            {
                String[] str_aray = param.Split(',');
                if (str_aray.Count() >= 2)
                {
                    try
                    {
                        colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(str_aray[0]));
                        m_WMS.Value = int.Parse(str_aray[1]);
                        if (str_aray.Length >= 3 && str_aray[2] == "1")
                        {
                            isLastPrice = true;
                        }
                    }
                    catch (Exception e1)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, e1.StackTrace);
                    }
                    colorK.Freeze();
                }
            }
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "WMS", isLastPrice) as BaseProperty<Boolean>;
            }
            drawPathK.Stroke = colorK;
            infoItem1.SetPathColorBinding(drawPathK);
            // %R values are always shown with two decimals.
            DecimalCnt = 2;
            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }
        /// <summary>
        /// Field order matches the order TC_SetComponent parses.
        /// </summary>
        public override string TC_GetParameter()
        {
            return String.Format("{0},{1},{2}", drawPathK.Stroke, m_WMS.Value,isShowPriceTag.Number);
        }
        public override void TC_DrawTech()
        {
            DrawData();
        }
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            //清空計算資料
            this.kPathFigure.Segments.Clear();
        }
        public override void TC_SetTechData(Boolean refreshData)
        {
            #region 計算WR數值
            if (TotalBarCount == 0)
            {
                return;
            }
            if (refreshData)
            {
                #region 初始化
                TC_Period = "(" + m_WMS.Value.ToString() + ")"; // 已經用參數取代
                infoItem1.text_title.Text = Func.GetResource("TechLine.WMS.k01", "WR") + TC_Period;
                list_k.Clear();
                //初始化資料
                double high, low;
                high = 0;
                low = 0;
                for (int index = 0; index < TotalBarCount; index++)
                {
                    //小於WMS.value就直接表示揚此時間點未滿15日
                    if (index < m_WMS.Value)
                    {
                        // 初始最高點與最低點
                        KData item = GetBarData(index);
                        // While index < N the window starts at bar 0, so with N=14 bar 3 uses bars
                        // 0 to 3.
                        high = item.High;
                        low = item.Low;
                        //抓取時間往前<X>天內的最大值與最小值
                        for (int j = 0; j < index; j++)
                        {
                            KData two_item = GetBarData(j);
                            // 判斷最高
                            if (high < two_item.High)
                            {
                                high = two_item.High;
                            }
                            // 判斷最低
                            if (low > two_item.Low)
                            {
                                low = two_item.Low;
                            }
                        }
                        // 轉換  =>  <WMS> 高低必須有一定的區間，如果目前最高與目前最低點相同則會有 "NotANumberException" 的事件條件產生
                        double distance = 0;
                        // Guards the division. A flat window gives -100. Example: high 50, low 40,
                        // close 45 gives -(5/10*100) = -50; a close at the high gives 0 and a
                        // close at the low gives -100.
                        if (low != high)
                        {
                            // 一般式
                            distance = ((0) - ((high - item.Close) / (high - low) * 100));
                        }
                        else
                        {
                            // 如果高低且 == 0 直接設定為 -100
                            distance = -1*100;
                        }
                        // 建立list
                        list_k.Add(distance);
                    }
                    //計算X日以上的資料
                    else
                    {
                        // 初始最高點與最低點
                        KData item = GetBarData(index);
                        // From index N on, the window is bars index-N+1 to index; N=14 and index
                        // 20 give bars 7 to 20.
                        high = item.High;
                        low = item.Low;
                        //抓取時間往前<X>天內的最大值與最小值
                        for (int j = (index - m_WMS.Value) + 1; j < index; j++)
                        {
                            KData two_item = GetBarData(j);
                            // 判斷最高
                            if (high < two_item.High)
                            {
                                high = two_item.High;
                            }
                            // 判斷最低
                            if (low > two_item.Low)
                            {
                                low = two_item.Low;
                            }
                        }
                        // 轉換  =>  <WMS> 高低必須有一定的區間，如果目前最高與目前最低點相同則會有 "NotANumberException" 的事件條件產生
                        double distance = 0;
                        if (low != high)
                        {
                            // 一般式
                            distance = ((0) - ((high - item.Close) / (high - low) * 100));
                        }
                        else
                        {
                            // 如果高低且 == 0 直接設定為 -100
                            distance = -1*100;
                        }
                        // 建立list
                        list_k.Add(distance);
                    }
                }
                #endregion
            }
            #endregion
            //設定最大最小值
            setDataLimit(list_k,CHART_TYPE.INDICATOR);
        }
        /// <summary>
        /// Rebuilds the line from the visible slice of list_k. The first visible entry becomes the
        /// StartPoint and each later entry adds a segment, with no values skipped.
        /// </summary>
        private void DrawData()
        {
            //清空計算資料
            kPathFigure.Segments.Clear();

            // 計算WR 移動天數
            int barCnt = ViewBarCount;
            //沒有東西要畫，就直接結束
            if (barCnt==0)
            {
                return;
            }

            double t_Height = UnitHeight;
            //修正K線中心點
            double half_bar = BarWidth / 2.0;
            int drawIndex;
            int index = ViewBarIndex; // 開始點 ex: 2008/1/2

            //設定預設值
            double previous_x = -1;
            double previous_y = -1;
            //開始畫圖
            for (drawIndex = 0; (drawIndex < barCnt) && (index < list_k.Count); index++, drawIndex++)
            {
                if (index < 0)
                {
                    // A negative start index ends drawing at once.
                    break; //小於零，直接跳出
                }
                //計算出此點的xy座標數值
                previous_x = (drawIndex * BarWidth) + half_bar; // 取得x位置數值
                previous_y = GetTechLineY(list_k[index], t_Height);
                //第一個點，先標示
                if (drawIndex == 0)
                {
                    kPathFigure.StartPoint = new Point(previous_x, previous_y);
                }
                else
                {
                    //加入新的path segment
                    kPathFigure.Segments.Add(new LineSegment(new Point(previous_x, previous_y), true));
                }
            }
            //v3.1.1.19修改顯示overlay Item中的折線值
            showScaleItem(barCnt);
        }
        /// <summary>
        /// Same tag rule as the moving average: a positive idx picks the last visible bar, and
        /// otherwise the list's last value is used. An empty dictionary is passed when the tag is
        /// off or the list is empty.
        /// </summary>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> drawData = new Dictionary<string, string>();
            if (isShowPriceTag.Value && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int i = ViewBarIndex + idx - 1;
                    if (i < list_k.Count)
                    {
                        drawData.Add("value", TransValueFormat(list_k[i]));
                    }
                }
                else
                {
                    drawData.Add("value", TransValueFormat(list_k.Last()));
                }
            }
            TC_ScaleInterface.TC_DrawItem(drawData);
        }
        public override void TC_SetRealTimeData(Boolean isAdd = false)
        {
            if (TotalBarCount < 1)
            {
                return;
            }

            //設定初始最高點與最低點
            int index = TotalBarCount - 1;
            KData item = GetBarData(index);
            double high = 0;
            double low = 0;

            high = item.High;
            low = item.Low;

            //抓取時間往前<X>天內的最大值與最小值
            int lastindex = index < m_WMS.Value ? 0 : index - m_WMS.Value + 1;
            for (int j = lastindex; j < index; j++)
            {
                KData two_item = GetBarData(j);
                if (high < two_item.High)
                {
                    high = two_item.High;
                }
                if (low > two_item.Low)
                {
                    low = two_item.Low;
                }
            }
            double distance = 0;
            // 一般式
            if (low != high)
            {
                distance = (0 - ((high - item.Close) / (high - low) * 100));
            }
            else
            {
                // 如果高低且 == 0 直接設定為 -100
                distance = -1*100;
            }
            // isAdd appends for a new bar; otherwise the latest value is overwritten.
            if (isAdd)
            {
                list_k.Add(distance);
            }
            else if (list_k.Count > 0)
            {
                list_k[list_k.Count - 1] = distance;
            }
            //加入目前最高與最低的檢查
            if (TC_viewMax < list_k.Last())
            {
                // Widens the view range to include the newest value, one bound per call.
                TC_viewMax = list_k.Last();
            }
            else if (TC_viewMin > list_k.Last())
            {
                TC_viewMin = list_k.Last();
            }
        }
        #region DrawRealTime
        /// <summary>
        /// Returns when the scale max is below the min. Otherwise it moves the end point of the
        /// last segment to the newest %R value, keeping its x; a figure with no segments is left
        /// unchanged.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double maxtechvalue = TC_scaleMax;
            double mintechvalue = TC_scaleMin;
            //最大與最小值不能為零
            if (maxtechvalue < mintechvalue)
            {
                return;
            }
            PathFigureCollection pathfigurecollecttion = kPathFigureCollection;
            //如果大於0的話
            if (pathfigurecollecttion[0].Segments.Count >= 1 && list_k.Count>0)
            {
                double t_Height = UnitHeight;
                // 依照目前數值進行規劃
                double y = GetTechLineY(list_k.Last(), t_Height);
                //取代最後一個線段
                int t_idx = pathfigurecollecttion[0].Segments.Count - 1;

                double t_x = ((LineSegment)pathfigurecollecttion[0].Segments.Last()).Point.X;

                pathfigurecollecttion[0].Segments[t_idx] = new LineSegment(new Point(t_x, y), true);
            }
            showScaleItem();
        }
        #endregion

        #region Parameter
        /// <summary>
        /// Period, color and tag controls, bound directly to m_WMS, drawPathK and isShowPriceTag.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> list_setting = new List<ParamControl>();
            string str1 = Func.GetResource("TechLine.WMS.k01", "WR").ToString();
            list_setting.Add(SettingBindingInteger(m_WMS, str1 + Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1));
            list_setting.Add(SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0));
            list_setting.Add(SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()));
            return list_setting;
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem1 };
        }
        #endregion       

        #region Show Info
        /// <summary>
        /// An index outside the bar range clears the info. An index within range but beyond list_k
        /// keeps the previous text.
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
                //v3.1.1.33 limit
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
            // The date text is reset only while the control takes mouse input.
            if (IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        } 
        #endregion
    }
}
