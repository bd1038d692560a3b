/*
 * Builds the time axis under a chart: tick marks, a row of date or time labels, and a hover tag
 * for the bar under the cursor. setComponet must run first, because the other methods read the
 * main control it stores. TC_DrawTech either rebuilds all labels and ticks from the main control's
 * view index, bar width and bar count, or, when nothing affecting layout changed, only renumbers
 * and relabels the existing ones. Each label keeps its bar index as a string in Tag.
 * TC_SetRealTimeData and updateTimeValue shift those indices as bars arrive, and setTextValue
 * turns an index into text, extrapolating past the last bar.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using TechLine.Controller;
using TechLine.Components.Base;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Media;

namespace TechLine.Components
{
    /// <summary>
    /// Interaction logic for TimeScale.xaml
    /// </summary>
    public partial class TimeScale : Canvas
    {
        /// <summary>
        /// main control instance
        /// </summary>
        MultiMainControl mainCtrl;
        /// <summary>
        /// 找到的接近位置
        /// </summary>
        public List<double> posList = new List<double>();


        /// <summary>
        /// Labels on the axis in build order; each Tag holds its bar index as a string, which
        /// isDiffDay and the realtime shift parse back.
        /// </summary>
        List<TextBlock> infoList = new List<TextBlock>();
        /// <summary>
        /// One tick path reused across rebuilds; its figure is emptied and refilled each time.
        /// </summary>
        System.Windows.Shapes.Path drawPath = new System.Windows.Shapes.Path();
        private PathFigure myPathFigure = new PathFigure();
        PathGeometry myPathGeometry = new PathGeometry();
        /// <summary>
        /// Hover tag for TC_ShowInfo; its bindings and styling are applied once, on first use.
        /// </summary>
        TagItem infoItem = new TagItem(1);
        /// <summary>
        /// 資訊視窗是否已經建立
        /// </summary>
        bool isIniInfo = false;
        /// <summary>
        /// Bar index the hover tag last showed; -1 forces the next TC_ShowInfo to rebuild its text
        /// and position.
        /// </summary>
        int m_orderidx = -1;
        /// <summary>
        /// 顯示多少根
        /// </summary>
        int m_views = 0;
        /// <summary>
        /// View index at the last rebuild; month markers are placed only from here up to the
        /// rightmost slot.
        /// </summary>
        int m_oldViewIndex;
        /// <summary>
        /// Realtime index shift added to each Tag in isDiffDay and updateTimeValue; reset to 0 on
        /// every rebuild or renumber.
        /// </summary>
        int m_idxShiht = 0;
        /// <summary>
        /// Canvas width and bar width at the last rebuild; a change in either forces TC_DrawTech to
        /// rebuild.
        /// </summary>
        double m_oldwidth = 0;
        double m_width = 0;
        /// <summary>
        /// Width reserved for the value scale, replaced by the main control's value in setComponet.
        /// </summary>
        double m_vScaleWidth = 65;

        /// <summary>
        /// 初始化
        /// </summary>
        public TimeScale()
        {
            this.InitializeComponent();
            drawPath.StrokeThickness = 1;
            myPathGeometry.Figures.Add(myPathFigure);           
            drawPath.Data = myPathGeometry;
            this.SizeChanged += new SizeChangedEventHandler(TimeScale_SizeChanged);
        }

        private void TimeScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size size = new Size(this.ActualWidth, this.ActualHeight);
            // Clips the inner canvas to this control's bounds, so labels placed past either edge
            // are cut off.
            this.canvas.Clip = new RectangleGeometry(new Rect(new System.Windows.Point(0, 0), size));
        }

        /// <summary>
        /// 設定組件
        /// </summary>
        public void setComponet(MultiMainControl main)
        {
            mainCtrl = main;
            // Tick colour is bound to the global chart-border setting.
            mainCtrl.TC_SetGlobalBinding(drawPath, Shape.StrokeProperty, GlobalSettingKey.ChartBorderColor);
            m_vScaleWidth = mainCtrl.TC_ScalseWidth;
        }

        /// <summary>
        /// 設定時間文字格式
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="idx"></param>
        private void setTextValue(TextBlock tb,int idx)
        {
            if (mainCtrl.TC_TotalBarCount == 0)
            {
                tb.Text = "";
                return;
            }
            if (idx >= mainCtrl.TC_TotalBarCount)//待填的位置
            {
                // Index past the last bar: calc counts slots beyond it, starting at 1 for the
                // first empty slot; with 100 bars, index 101 gives 2.
                int calc = idx - mainCtrl.TC_TotalBarCount + 1;//與最後一個差幾個

                // Minute types add calc steps to the last bar's HH:mm; type 4 steps by
                // TC_MinuteType minutes, higher types by single minutes. A last time of 13:25 with
                // 5-minute bars and calc 2 gives 13:35; only hour and minute are shown.
                if (mainCtrl.TC_TimeType >= 4)//分線算法
                {
                    string[] hourMin = mainCtrl.TC_DataList_All.Last().Time.Split(':');
                    DateTime dt = new DateTime(2013, 9, 5, int.Parse(hourMin[0]), int.Parse(hourMin[1]), 0);
                    DateTime newTime = dt.AddMinutes(mainCtrl.TC_TimeType == 4 ? calc * mainCtrl.TC_MinuteType : calc);

                    tb.Text = String.Format("{0:HH:mm}", newTime);
                }
                else
                {
                    // Otherwise the last bar's yyyyMMdd integer is split by division into year,
                    // month and day, and calc calendar days are added.
                    DateTime dt = new DateTime(mainCtrl.TC_DataList_All.Last().Date / 10000, mainCtrl.TC_DataList_All.Last().Date / 100 % 100, mainCtrl.TC_DataList_All.Last().Date % 100);
                    DateTime newTime = dt.AddDays(calc);

                    tb.Text = String.Format("{0:yyyyMMdd}", newTime);
                }
            }
            else
            {
                if (mainCtrl.TC_TimeType == 4)
                {
                    // The formatted date is prefixed when the bar starts a new day, the label is
                    // last in infoList and the container is not a trend. During a rebuild each
                    // label is appended before its text is set, so every day-starting label
                    // qualifies; in updateTimeValue only the final label can.
                    if (isDiffDay(idx, tb) && infoList.IndexOf(tb) == infoList.Count - 1 && mainCtrl.TC_ContainerType != ContainerType.trend)
                    {
                        tb.Text = Controller.MultiMainControl.TC_GetTimeFormat(mainCtrl.TC_DataList_All[idx].Date.ToString(), 0) + " " + mainCtrl.TC_DataList_All[idx].Time;
                    }
                    else
                        tb.Text = mainCtrl.TC_DataList_All[idx].Time;
                }
                else if (mainCtrl.TC_TimeType > 4)
                    tb.Text = mainCtrl.TC_DataList_All[idx].Time;
                else
                    tb.Text = mainCtrl.TC_DataList_All[idx].Date.ToString();
            }
        }
        /// <summary>
        /// Compares the bar's date with the bar of the label before it: the previous infoList
        /// entry, or the last entry when tb is not listed yet. The stored Tag is adjusted by the
        /// shift value and m_idxShiht first. The first label, an empty list, an out-of-range index
        /// or a logged exception all return false.
        /// </summary>
        private bool isDiffDay(int idx, TextBlock tb)
        {
            if (infoList.Count > 0)//有資料才做檢查
            {
                int idxTag = infoList.IndexOf(tb);//目前index在第幾個
                try
                {
                    if (idxTag != 0)//目前不是第一個
                    {
                        int lastIdx = 0;
                        if (idxTag != -1)//已在清單中
                            lastIdx = int.Parse(infoList[idxTag - 1].Tag.ToString()) - mainCtrl.TC_ShiftValue + m_idxShiht;
                        else
                            lastIdx = int.Parse(infoList.Last().Tag.ToString()) - mainCtrl.TC_ShiftValue + m_idxShiht;

                        if (lastIdx > -1 && lastIdx < mainCtrl.TC_TotalBarCount)
                        {
                            if (mainCtrl.TC_DataList_All[idx].Date != mainCtrl.TC_DataList_All[lastIdx].Date)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
                }
            }

            return false;
        }

        /// <summary>
        /// Minute part of a bar's time, or -1 with no bars. Past the last bar on minute types it
        /// adds calc single minutes to the last time; within the data only type 4 parses the
        /// minute, and other cases return 0.
        /// </summary>
        private int getMins(int idx)
        {
            if (mainCtrl.TC_TotalBarCount == 0)
                return -1;

            int mins = 0;//分鐘
            if (idx >= mainCtrl.TC_TotalBarCount)
            {
                int calc = idx - mainCtrl.TC_TotalBarCount + 1;

                if (mainCtrl.TC_TimeType >= 4)//分線算法
                {
                    
                    string[] hourMin = mainCtrl.TC_DataList_All.Last().Time.Split(':');
                    DateTime dt = new DateTime(2013, 9, 5, int.Parse(hourMin[0]), int.Parse(hourMin[1]), 0);
                    DateTime newTime = dt.AddMinutes(calc);
                    mins = newTime.Minute;
                }
            }
            else if (mainCtrl.TC_TimeType == 4)
                int.TryParse(mainCtrl.TC_DataList_All[idx].Time.Split(':')[1], out mins);

            return mins;
        }

        /// <summary>
        /// 更新目前的數據
        /// </summary>
        private void updateTimeValue()
        {
            // Only a negative shitCalc is applied, moving every label back that many bars: tag 120
            // with shitCalc -3 relabels as bar 117, while a positive shitCalc leaves 120.
            int shitCalc = m_idxShiht + mainCtrl.TC_KbarOffset - mainCtrl.TC_ShiftValue;

            foreach (var l in infoList)
            {
                int idx = int.Parse(l.Tag.ToString()) + (shitCalc < 0 ? shitCalc : 0);

                // Labels whose resulting index is 0 or below keep their current text.
                if (idx > 0)
                {
                    setTextValue(l, idx);
                }
            }
        }

        /// <summary>
        /// 清除view
        /// </summary>
        public void TC_ClearView()
        {
            // Keeps the labels and their tags but blanks their text and empties the tick figure,
            // leaving drawPath in the canvas; resetting m_orderidx makes the next hover redraw the
            // tag.
            m_orderidx = -1;
            Item_Canvas.Children.Clear();
            foreach (var l in infoList)
            {
                l.Text = "";
            }
            myPathFigure.Segments.Clear();
        }

        /// <summary>
        /// 解決記憶體洩漏
        /// </summary>
        public void TC_Close()
        {
            // Releases labels and drawing objects; with mainCtrl null, TC_ShowInfo returns early
            // and the other methods must not be called.
            infoList.Clear();
            Item_Canvas.Children.Clear();
            canvas.Children.Clear();
            myPathFigure.Segments.Clear();
            myPathGeometry.Clear();
            infoItem = null;
            myPathFigure = null;
            myPathGeometry = null;
            drawPath = null;

            mainCtrl = null;

        }

        /// <summary>
        /// 設定realtime資料
        /// </summary>
        /// <param name="isAdd"></param>
        public void TC_SetRealTimeData(bool isAdd = false)
        {
            // Only the add case does work. With this shift, updateTimeValue's shitCalc reduces to
            // the rightmost visible bar minus the first label's tag: view index 50 and 40 bars
            // give 89, so a first tag of 92 moves every label back 3. An empty infoList throws at
            // infoList[0], which is logged, and nothing changes.
            if (isAdd)
            {
                int views = mainCtrl.TC_ViewBarCount;//目前視線內有幾根K線
                if (views == 0)
                    return;
                try
                {
                    m_idxShiht = mainCtrl.TC_ViewBarIndex + views - 1 - int.Parse(infoList[0].Tag.ToString()) + mainCtrl.TC_ShiftValue - mainCtrl.TC_KbarOffset;
                    updateTimeValue();
                }
                catch (Exception x)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, x.StackTrace);
                }
            }
        }

        /// <summary>
        /// 畫指標
        /// </summary>
        public void TC_DrawTech(bool refreshData)
        {
            if (mainCtrl.TC_TotalBarCount == 0)
            {
                TC_ClearView();
                return;
            }
            int views = mainCtrl.TC_ViewBarCount;//目前視線內有幾根K線
            if (views == 0)
            {
                TC_ClearView();
                return;
            }
            // -1 means normal mode, where all bars count as visible.
            if (views == -1)//正常模式
            {
                views = mainCtrl.TC_TotalBarCount;
            }

            int totalViews = mainCtrl.TC_ViewsCount;//一開始設定顯示幾根
            if (totalViews < 0)//顯示整段時,直接幫他
                totalViews = views;
            //畫刻度
            if (this.m_oldwidth != this.canvas.Width ||
                views != m_views ||
                m_width != mainCtrl.TC_BarWidth ||
                mainCtrl.TC_ContainerType != ContainerType.trend||
                 mainCtrl.TC_isNormalType  /*因為設定要更改的話一定要重畫才會有新設定的出來*/)
            {
                // Full rebuild when canvas width, visible count or bar width changed, and on every
                // call outside a trend container or in normal type; only trend containers in the
                // other type reuse the labels.
                canvas.Children.Clear();
                posList.Clear();
                infoList.Clear();
                myPathFigure.Segments.Clear();

                // orderIdx is the bar index of the rightmost slot, corrected for K-bar offset and
                // shift. With view index 100, 60 slots, 58 visible bars, shift 2 and offset 5,
                // dataOffset is 3, so orderIdx goes 159, then 157, then +3 to 160.
                int dataOffset = mainCtrl.TC_KbarOffset - mainCtrl.TC_ShiftValue;
                m_oldViewIndex = mainCtrl.TC_ViewBarIndex;
                int orderIdx = m_oldViewIndex + totalViews - 1;

                if (dataOffset > 0)
                {
                    orderIdx -= mainCtrl.TC_ShiftValue;
                    if (views + mainCtrl.TC_KbarOffset > totalViews)
                    {
                        orderIdx += mainCtrl.TC_KbarOffset - (totalViews - views);
                    }
                }
                else if (views != m_views)
                    orderIdx -= dataOffset;

                m_idxShiht = 0;
                m_views = views;
                m_oldwidth = this.canvas.Width;
                m_width = mainCtrl.TC_BarWidth;
                // x of the rightmost slot's centre, left of the value scale; bar i sits m_width ×
                // (orderIdx - i) to its left.
                double mainCanvasWidth = canvas.Width - mainCtrl.TC_BarWidth / 2 - m_vScaleWidth;
                int drawIndex = 0;
                // Bars per label, so labels are spaced just over 70 units apart: bar width 8 gives
                // 9 bars and 72-unit labels.
                int viewindex = (int)(70 / m_width) + 1;//70分鐘 一個單位
                double textWidth = m_width * viewindex;
                Binding bind = new Binding(GlobalSettingKey.ChartFontColor.ToString()) { Source = mainCtrl.TC_GlobalSetDB };



                // && binds tighter than ||: type 0 always takes this branch, type 4 only outside a
                // trend container or in normal type; other types get the evenly spaced labels
                // below.
                if (mainCtrl.TC_TimeType == 0 || mainCtrl.TC_TimeType == 4 && (mainCtrl.TC_ContainerType != ContainerType.trend || mainCtrl.TC_isNormalType))//有畫分鐘線的
                {
                    if (mainCtrl.TC_TimeType == 4 && mainCtrl.TC_MinuteType <= 15)//有畫分鐘線
                    {
                        // Walks bars from the view's left and labels roughly each hour boundary;
                        // bars in timeScaleMonthList are skipped because the next loop marks them.
                        for (int i = mainCtrl.TC_ViewBarIndex; i < mainCtrl.TC_TotalBarCount; i++)
                        {
                            if (!mainCtrl.timeScaleMonthList.Contains(i))
                            {
                                viewindex = 0;//重置
                                string t = mainCtrl.TC_DataList_All[i].Time;
                                int min = int.Parse(t.Substring(t.IndexOf(":") + 1));//找尋目前時間的分鐘為何
                                // viewindex is the bar count to the next full hour, rounded up:
                                // minute 46 on 5-minute bars gives 14/5 = 2 remainder 4, so 3. A
                                // bar already on the hour gives 0 and is labelled itself.
                                if (min > 0)
                                {
                                    viewindex = (60 - min) / mainCtrl.TC_MinuteType;//應該要跳幾根~14/5=2.8看起來會跳2根
                                    if ((60 - min) % mainCtrl.TC_MinuteType > 0)
                                        viewindex++;//餘數就真的要再加1
                                }

                                dataOffset = i + viewindex;//複寫成下一根K棒
                                if (dataOffset >= mainCtrl.TC_TotalBarCount)
                                    break;
                                string ts = mainCtrl.TC_DataList_All[dataOffset].Time;
                                // nowMin is the landed bar's minute divided by TC_MinuteType;
                                // while it exceeds TC_MinuteType and is below viewindex, viewindex
                                // steps back by it, and a final nonzero nowMin adds one bar.
                                int nowMin = int.Parse(ts.Substring(ts.IndexOf(":") + 1)) / mainCtrl.TC_MinuteType;//看跳到的訊號是不是整除的分鐘
                                while (nowMin > mainCtrl.TC_MinuteType)
                                {
                                    if (viewindex <= nowMin)
                                        break;
                                    viewindex -= nowMin;//上一個可能是這個
                                    dataOffset = i + viewindex;
                                    string tss = mainCtrl.TC_DataList_All[dataOffset].Time;
                                    nowMin = int.Parse(tss.Substring(tss.IndexOf(":") + 1)) / mainCtrl.TC_MinuteType;

                                }
                                if (nowMin > 0)
                                    viewindex++;
                                // i jumps to the labelled bar; the for-loop increment then moves
                                // past it.
                                i += viewindex;
                                //新增日期
                                TextBlock t1 = new TextBlock();
                                t1.SetBinding(TextBlock.ForegroundProperty, bind);
                                t1.FontSize = 11;
                                t1.MinWidth = textWidth;
                                t1.TextAlignment = TextAlignment.Center;
                                t1.HorizontalAlignment = HorizontalAlignment.Center;
                                double left = mainCanvasWidth - m_width * (orderIdx - i);
                                // posList keeps positions before the left-scale offset; the month
                                // loop checks these for crowding.
                                posList.Add(left);
                                if (mainCtrl.TC_isLeftScalse)
                                {
                                    left += mainCtrl.TC_ScalseWidth;
                                }
                                Canvas.SetLeft(t1, left - t1.MinWidth / 2);
                                Canvas.SetTop(t1, 5);
                                infoList.Add(t1);
                                setTextValue(t1, i);
                                t1.Tag = i.ToString();
                                // Without a top scale each label gets a 4-unit tick; the first
                                // sets the figure's start, and later ones begin with an unstroked
                                // move so ticks stay separate.
                                if (!mainCtrl.m_isTopScalse)
                                {
                                    if (drawIndex == 0)
                                    {
                                        myPathFigure.StartPoint = new Point(left, 0);
                                        myPathFigure.Segments.Add(new LineSegment(new Point(left, 4), true));
                                    }
                                    else
                                    {
                                        myPathFigure.Segments.Add(new LineSegment(new Point(left, 0), false));
                                        myPathFigure.Segments.Add(new LineSegment(new Point(left, 4), true));
                                    }
                                }

                                canvas.Children.Add(t1);
                                drawIndex++;
                            }
                        }
                    }

                    //畫月份之類的關鍵時間
                    foreach (var d in mainCtrl.timeScaleMonthList)
                    {

                        // Markers inside the drawn range always get a tick and a position, but
                        // their label is dropped when another position lies within 50 units.
                        if (d >= m_oldViewIndex && d <= orderIdx)
                        {
                            double left = mainCanvasWidth - m_width * (orderIdx - d);
                            bool isCone = false;
                            foreach (var p in posList)//是否有值在附近
                            {
                                if (p > left - 50 && p < left + 50)
                                {
                                    isCone = true;
                                    break;
                                }
                            }
                            posList.Add(left);
                            if (mainCtrl.TC_isLeftScalse)
                            {
                                left += mainCtrl.TC_ScalseWidth;
                            }
                            if (!isCone)
                            {
                                TextBlock t1 = new TextBlock();
                                t1.SetBinding(TextBlock.ForegroundProperty, bind);
                                t1.FontSize = 11;
                                t1.MinWidth = textWidth;
                                t1.TextAlignment = TextAlignment.Center;
                                t1.HorizontalAlignment = HorizontalAlignment.Center;
                                Canvas.SetLeft(t1, left - t1.MinWidth / 2);
                                Canvas.SetTop(t1, 5);
                                infoList.Add(t1);
                                setTextValue(t1, d);
                                t1.Tag = d.ToString();
                                canvas.Children.Add(t1);
                            }
                            if (!mainCtrl.m_isTopScalse)
                            {
                                if (drawIndex == 0)
                                {
                                    myPathFigure.StartPoint = new Point(left, 0);
                                    myPathFigure.Segments.Add(new LineSegment(new Point(left, 4), true));
                                }
                                else
                                {
                                    myPathFigure.Segments.Add(new LineSegment(new Point(left, 0), false));
                                    myPathFigure.Segments.Add(new LineSegment(new Point(left, 4), true));
                                }
                            }
                            drawIndex++;
                        }
                    }//結束迴圈
                }
                else
                {
                    // Labels every viewindex bars from the rightmost slot leftward, stopping below
                    // the view index or when a label would sit within 5 units of the left edge.
                    // Labels are added right to left, so infoList[0] holds the highest index.
                    while (orderIdx >= mainCtrl.TC_ViewBarIndex)
                    {
                        TextBlock t = new TextBlock();
                        t.SetBinding(TextBlock.ForegroundProperty, bind);

                        t.FontSize = 11;
                        t.MinWidth = textWidth;
                        t.TextAlignment = TextAlignment.Center;
                        t.HorizontalAlignment = HorizontalAlignment.Center;
                        double left = mainCanvasWidth - m_width * (drawIndex * viewindex);
                        if (left < 5)
                            break;
                        posList.Add(left);
                        if (mainCtrl.TC_isLeftScalse)
                        {
                            left += mainCtrl.TC_ScalseWidth;
                        }
                        Canvas.SetLeft(t, left - t.MinWidth / 2);
                        Canvas.SetTop(t, 5);
                        infoList.Add(t);
                        setTextValue(t, orderIdx);
                        t.Tag = orderIdx.ToString();
                        if (!mainCtrl.m_isTopScalse)
                        {
                            if (drawIndex == 0)
                            {
                                myPathFigure.StartPoint = new Point(left, 0);
                                myPathFigure.Segments.Add(new LineSegment(new Point(left, 4), true));
                            }
                            else
                            {
                                // A 2-unit tick half a label width to the right falls midway to
                                // the previous label, since labels are one textWidth apart.
                                myPathFigure.Segments.Add(new LineSegment(new Point(left + t.MinWidth / 2, 0), false));
                                myPathFigure.Segments.Add(new LineSegment(new Point(left + t.MinWidth / 2, 2), true));
                                myPathFigure.Segments.Add(new LineSegment(new Point(left, 0), false));
                                myPathFigure.Segments.Add(new LineSegment(new Point(left, 4), true));

                            }
                        }
                        canvas.Children.Add(t);
                        drawIndex++;

                        orderIdx -= viewindex;

                    }
                }
                // The path goes in last and the method returns, so a rebuild never reaches the
                // updateTimeValue call below.
                canvas.Children.Add(drawPath);
                return;
            }
            else if (refreshData)
            {//第一筆資料
                // No rebuild but fresh data: renumbers existing labels with the evenly spaced
                // branch's right-to-left spacing, without moving them.
                int index = 0;
                m_idxShiht = 0;
                int viewindex = (int)(70 / m_width) + 1;//70分鐘 一個單位
                int orderIdx = mainCtrl.TC_ViewBarIndex + totalViews - 1;
                while (index < infoList.Count)
                {
                    infoList[index].Tag = orderIdx.ToString();
                    index++;
                    orderIdx -= viewindex;
                }
            }
            // Text is refreshed only when visible bars plus offset fill the configured slot count.
            if (views + mainCtrl.TC_KbarOffset >= totalViews)
            {
                updateTimeValue();
            }

        }

        /// <summary>
        /// 顯示游標停頓時的info
        /// </summary>
        /// <param name="idx"></param>
        public void TC_ShowInfo(int idx)
        {
            // The tag is removed first, so an out-of-range index leaves none shown.
            if (mainCtrl == null || mainCtrl.TC_TotalBarCount == 0)
                return;
            if (Item_Canvas.Children.Contains(infoItem))
                Item_Canvas.Children.Remove(infoItem);
            if (idx < 0 || idx >= mainCtrl.TC_TotalBarCount)
                return;

            // Text and position are rebuilt only for a new index; the same index just re-adds the
            // tag where it was.
            if (idx != m_orderidx)//第一次不等於-1
            {
                //換日也要重畫
                infoItem.text_value.Text = mainCtrl.TC_DataList_All[idx].Time;
                if (mainCtrl.TC_ContainerType == ContainerType.trend)//日月週需要完整時間日期資訊
                {
                    infoItem.text_value.Text = Controller.MultiMainControl.TC_GetTimeFormat(mainCtrl.TC_DataList_All[idx].Date.ToString(), 0) + " " + infoItem.text_value.Text;
                }
                m_orderidx = idx;
                // Centres the tag on the bar, adding one unit for bars wider than 3: width 10 at
                // index 105 with view index 100 gives 50 + 6 = 56, minus half the tag's width from
                // its last layout.
                double halfWidth = m_width > 3 ? m_width / 2 + 1 : m_width / 2;
                double left = m_width * (idx - mainCtrl.TC_ViewBarIndex) + halfWidth - infoItem.ActualWidth / 2;
                Canvas.SetLeft(infoItem, left);
                // Bindings apply once; trend containers outside normal type get white text instead
                // of the bound background colour.
                if (!isIniInfo)//資訊窗第一次初始化
                {
                    mainCtrl.TC_SetGlobalBinding(infoItem.Bvalue, BackgroundProperty, GlobalSettingKey.ChartFontColor);
                    if (mainCtrl.TC_ContainerType != ContainerType.trend || mainCtrl.TC_isNormalType)
                    {
                        mainCtrl.TC_SetGlobalBinding(infoItem.text_value, TextBlock.ForegroundProperty, GlobalSettingKey.ChartBackground);
                    }
                    else//日月週要直接一定要白底
                    {
                        infoItem.text_value.Foreground = Brushes.White;
                    }

                    Canvas.SetTop(infoItem, 5);
                    Panel.SetZIndex(infoItem, 2);
                    if (mainCtrl.m_isTopScalse)
                        infoItem.Bvalue.CornerRadius = new CornerRadius(0);
                    infoItem.MaxWidth = 80;
                    isIniInfo = true;

                }
            }

            Item_Canvas.Children.Add(infoItem);
        }

    }
}
