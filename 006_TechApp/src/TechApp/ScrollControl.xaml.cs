/*
 * Manages a scrollbar and a view-count box that choose which window of bars a primary
 * MultiMainControl, and any controls added with addMainControl, draw. Arrow keys and user
 * scrollbar moves add codes to the primary control's TC_KeyRL queue. A background thread started
 * by setMainControl drains that queue and acts on the latest code on the UI dispatcher: 0 redraws
 * at the scroll position, ±1 steps the scrollbar or the info cursor, and any other value is added
 * to the view count. Framework messages on the zoom, slider and status groups resize or reset the
 * scrollbar, and isChangeFromMessage is raised during them so that ValueChanged does not queue
 * another redraw. setMainControl must run before any member that reads mainControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using I4Framework;
using static I4Framework.Define;
using TechLine.Components;
using TechLine.Controller;

namespace TechApp
{
    /// <summary>
    /// ScrollControl.xaml 的互動邏輯
    /// </summary>
    public partial class ScrollControl : UserControl
    {
        /// <summary>
        /// Number of bars shown at once; after setScroll it equals the scrollbar viewport, so it
        /// never exceeds the data count.
        /// </summary>
        public int m_views = 100; //可视区域数
        MultiMainControl mainControl;
        List<MultiMainControl> mainCtrlList = new List<MultiMainControl>();
        /// <summary>
        /// Index of the first visible bar, taken from scrollbar.Value and clamped at zero.
        /// </summary>
        public int m_shift; //滚动条位置
        /// <summary>
        /// True while code sets scrollbar values, so that scrollbar_ValueChanged does not queue a
        /// redraw for a change that is already handled.
        /// </summary>
        private bool isChangeFromMessage = false;
        private Style thumbNormal;
        private Style thumbDrag;
        public ScrollControl()
        {
            InitializeComponent();

            text_view.KeyDown += new KeyEventHandler(text_KeyDown);
            btn_plus.Click += new RoutedEventHandler(btn_plus_Click);
            btn_minus.Click += new RoutedEventHandler(btn_minus_Click);
            scrollbar.PreviewKeyDown += new KeyEventHandler(scrollbar_PreviewKeyDown);
        }
        /// <summary>
        /// Left queues +1 and Right queues -1. Marking the event handled stops the scrollbar's own
        /// arrow-key scrolling, so all movement goes through the queue.
        /// </summary>
        void scrollbar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                mainControl.TC_KeyRL.Add(1);
                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Right)
            {
                mainControl.TC_KeyRL.Add(-1);
                e.Handled = true;
            }
        }
        public void setMainControl(Object mainCtrl)
        {
            this.mainControl = mainCtrl as MultiMainControl;

            // The default view count is raised to at least 10; for example, 5 becomes 10.
            int defaultViews = mainControl.TC_defaultViews;
            if (defaultViews <= 10)
            {
                defaultViews = 10;
            }
            text_view.Text = defaultViews.ToString();
            m_views = defaultViews;

            // Containers with a positive type hide the view-count editing controls.
            if (mainControl.TC_ContainerType > 0)
            {
                text_view.Visibility = Visibility.Hidden;
                btn_minus.Visibility = Visibility.Hidden;
                btn_plus.Visibility = Visibility.Hidden;
            }

            // Subscribes to the three message groups that OnFrameworkMessageEx dispatches on;
            // TC_Clear removes them.
            Func.RegisterMessage(this, mainControl.TC_ChangeSlider, false);
            Func.RegisterMessage(this, mainControl.TC_ZoomIn, false);
            Func.RegisterMessage(this, mainControl.TC_StatusChange, false);
            // The normal thumb style is saved so that scrollbar_DragCompleted can restore it after
            // the drag style is applied.
            thumbNormal = scrollbar.Track.Thumb.Style;
            thumbDrag = Func.GetResource("styleTrackThumb", null) as Style;
            // A background thread does not keep the process alive; each call starts one more
            // consumer loop.
            new Thread(new ThreadStart(changeScrollView)) { IsBackground = true }.Start();
        }
        /// <summary>
        /// Linked controls receive the same slider window and info index as the primary control.
        /// </summary>
        public void addMainControl(MultiMainControl mainCtrl)
        {
            this.mainCtrlList.Add(mainCtrl);
        }

        public void TC_Clear()
        {
            Func.UnRegisterMessage(this, mainControl.TC_ChangeSlider);
            Func.UnRegisterMessage(this, mainControl.TC_ZoomIn);
            Func.UnRegisterMessage(this, mainControl.TC_StatusChange);
            this.mainControl = null;
        }

        /// <summary>
        /// Heights of 1 or less are ignored.
        /// </summary>
        public void setScrollHeight(double dh)
        {
            if (dh > 1)
            {
                scrollbar.Height = dh;
            }
        }

        /// <summary>
        /// Enter applies the typed count, and a non-positive or unparsable entry (for example "0")
        /// restores m_views. Digit keys pass through; every other key is suppressed.
        /// </summary>
        void text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int iViews = 0;
                int.TryParse(text_view.Text, out iViews);
                if (iViews < 1)
                {
                    text_view.Text = m_views.ToString();
                    return;
                }
                changView(iViews);
                return;
            }
            //Allow: 小键盘数字  and  大键盘数字   
            else if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9))
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Steps down by 10 with a floor of 10; for example, 15 becomes 5 and is raised to 10.
        /// Unparsable text falls back to m_views.
        /// </summary>
        void btn_minus_Click(object sender, RoutedEventArgs e)
        {
            int views;
            if (!int.TryParse(text_view.Text, out views)) views = m_views;
            views -= 10;
            if (views <= 10)
            {
                views = 10;
            }
            changView(views);
        }

        /// <summary>
        /// Steps up by 10. The floor check only matters when the starting value is very small or
        /// negative.
        /// </summary>
        void btn_plus_Click(object sender, RoutedEventArgs e)
        {
            int views;
            if (!int.TryParse(text_view.Text, out views)) views = m_views;
            views += 10;
            if (views <= 10)
            {
                views = 10;
            }
            changView(views);
        }

        /// <summary>
        /// Sizes the scrollbar for a total number of bars. For example, views 100 and total 250
        /// give viewport 100 and maximum 150; a total of 60 gives viewport 60 and maximum 0, so
        /// there is no scrolling. A viewport change also resets the position to 0.
        /// </summary>
        private void setScroll(int views, int itotal)
        {
            if (mainControl.TC_ContainerType == ContainerType.trend)
            { //所有均一样高度，在后面补空白
                // Trend containers pad the total with the offset so that blank space can follow
                // the last bar.
                itotal += mainControl.TC_KbarOffset; //偏移量
            }
            if (scrollbar.ViewportSize != views)
            {
                if (itotal > views) //数据小于views时不使用scroll
                {
                    scrollbar.ViewportSize = views;
                }
                else
                {
                    scrollbar.ViewportSize = itotal;
                }
                scrollbar.Value = 0;
            }
            if (scrollbar.Maximum != itotal - views)
            {
                if (itotal > views) //数据小于views时不使用scroll
                {
                    scrollbar.Maximum = itotal - views;
                }
                else
                {
                    scrollbar.Maximum = 0;
                }
            }
            m_views = (int)scrollbar.ViewportSize;
            // The track's viewport sets the thumb size. It is widened to one fortieth of the range
            // so the thumb stays usable; for example, maximum 8000 with 100 views gives 200.
            if (m_views < scrollbar.Maximum / 40)
            {
                scrollbar.Track.ViewportSize = scrollbar.Maximum / 40;
            }

        }

        /// <summary>
        /// Recomputes the scrollbar for the full data list, then jumps every control back to the
        /// first bar with the new count.
        /// </summary>
        public void changView(int views)
        {
            int itotal = mainControl.TC_DataList_All.Count;
            setScroll(views, itotal);

            m_shift = 0;
            text_view.Text = m_views.ToString();
            mainControl.TC_SetSlider(0, m_views);
            foreach (MultiMainControl ctrl in mainCtrlList)
            {
                ctrl.TC_SetSlider(0, m_views);
            }
            if (mainControl.TC_OrderContainer != null)
            {
                mainControl.TC_OrderContainer.TC_MoveStrikeItem(0);
            }
        }

        /// <summary>
        /// Returns to position 0 without queuing a redraw and restores the control's default view
        /// count as it is, without the floor of 10.
        /// </summary>
        public void resetValue()
        {
            m_shift = 0;
            isChangeFromMessage = true;
            scrollbar.Value = 0;
            isChangeFromMessage = false;
            m_views = mainControl.TC_defaultViews;
            text_view.Text = m_views.ToString();
        }

        /// <summary>
        /// Messages carry text such as "DataCount:total:views" or a status keyword; group names
        /// select the handler.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Scrollbar sizes computed while hidden would be wrong, so the message is dropped.
            if (!this.IsVisible)
            { //这个控件如果不可见不能计算滚动条
                return;
            }
            try
            {
                // 取得事件群組
                string groupName = Group != null ? Group as string : null;
                if (groupName == mainControl.TC_ZoomIn)
                {//放大缩小图表操作
                    String data = MsgData.ToString();
                    if (data.StartsWith("DataCount"))
                    {
                        isChangeFromMessage = true;
                        String[] send = data.Split(':');
                        if (send.Length != 3)
                        {
                            return;
                        }
                        int itotal = int.Parse(send[1]);
                        m_views = int.Parse(send[2]);
                        if (itotal == 0)
                        {
                            return;
                        }
                        // The range uses the full data list count, while the message's total only
                        // positions the thumb.
                        int total = mainControl.TC_DataList_All.Count;
                        if (total > m_views)
                        {
                            scrollbar.Maximum = total - m_views;
                            scrollbar.ViewportSize = m_views;
                        }
                        else
                        {
                            scrollbar.Maximum = 0;
                            scrollbar.ViewportSize = total;
                        }
                        if (m_views < scrollbar.Maximum / 40)
                        {
                            scrollbar.Track.ViewportSize = scrollbar.Maximum / 40;
                        }

                        // The thumb is placed so that the window ends at the message's total; for
                        // example, total 300 with 120 views gives a value of 180. A negative
                        // result is clamped to shift 0.
                        scrollbar.Value = itotal - m_views;
                        m_shift = (int)scrollbar.Value;
                        if (m_shift < 0)
                        {
                            m_shift = 0;
                        }
                        text_view.Text = m_views.ToString();
                        isChangeFromMessage = false;
                    }
                }
                else if (groupName == mainControl.TC_ChangeSlider)
                {
                    String data = MsgData.ToString();
                    if (data.StartsWith("DataCount"))
                    {
                        isChangeFromMessage = true;
                        String[] dd = data.Split(':');
                        int itotal = int.Parse(dd[1]); //总长度
                        int viewCount = int.Parse(dd[2]); //画面显示长度

                        if (itotal == 0)
                        {
                            return;
                        }
                        // Slider messages resize the scrollbar through setScroll, including its
                        // trend offset and thumb-size rule.
                        setScroll(viewCount, itotal);
                        isChangeFromMessage = false;
                    }
                }
                else if (groupName == mainControl.TC_StatusChange)
                {
                    String data = MsgData.ToString();
                    // "Command" performs a full reset including the view count; "ChangMins" only
                    // returns to the first bar.
                    if (data.StartsWith("Command"))
                    {
                        resetValue();
                    }
                    else if (data.StartsWith("ChangMins"))
                    {
                        m_shift = 0;
                        isChangeFromMessage = true;
                        scrollbar.Value = 0;
                        isChangeFromMessage = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse or format failures are logged with the stack trace and otherwise ignored.
                Func.SystemLogger(LogStatus.NORMAL, this, ex.StackTrace);
            }
        }

        private void changeScrollView()
        {
            MultiMainControl keyCtrl = mainControl;
            while (true)
            {
                int idx = 0;
                // Drains the queue and keeps only the last code, so a burst of key presses
                // collapses into one update.
                do
                {
                    idx = keyCtrl.TC_KeyRL.Take();
                } while (keyCtrl.TC_KeyRL.Count > 0);
                // Send priority runs this ahead of other pending dispatcher work.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(delegate
                {
                    switch (idx)
                    {
                        case 0:
                            drawTech();
                            break;
                        case 1:
                        case -1:
                            isChangeFromMessage = true; //先设为true，这样计算 移动时Value的计算就避免计算了
                            // With a drawing line type other than -1, arrow keys scroll.
                            // Otherwise, while the mouse index is inside the view, the info cursor
                            // moves by -idx instead, and scrolling happens only at the edges.
                            if (mainControl.TC_DrawLineType != -1)
                            {
                                scrollbar.Value += idx;
                            }
                            else if (mainControl.TC_MouseIndex > 0 && (mainControl.TC_MouseIndex < mainControl.TC_ViewsCount - 1 || (idx > 0))
                                || (mainControl.TC_MouseIndex == 0 && idx < 0))
                            {
                                mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_MouseIndex - idx);
                                foreach (MultiMainControl ctrl in mainCtrlList)
                                {
                                    ctrl.TC_ShowInfo(ctrl.TC_ViewBarIndex + ctrl.TC_MouseIndex - idx);
                                }
                            }
                            else
                            {
                                scrollbar.Value += idx;
                            }
                            isChangeFromMessage = false; //恢复成false，让scrollbar.ValueChanged使用变化后的值进行后续计算
                            drawTech();
                            break;
                        default:
                            // Other codes change the view count; for example, text "100" with code
                            // 20 gives 120. The result is floored at 10, and it is applied only
                            // when it differs from m_views and is below 601.
                            int iV;
                            if (!int.TryParse(text_view.Text, out iV)) iV = m_views;
                            iV += idx;
                            if (iV <= 10)
                            {
                                iV = 10;
                            }
                            if (m_views != iV && iV < 601)
                            {//当改变显示范围时才重画
                                changView(iV);
                            }
                            break;
                    }
                }));
                // Sleeping 33 ms limits handling to roughly 30 updates per second.
                Thread.Sleep(33);
            }
        }

        /// <summary>
        /// Pushes the current window to every control, moves order strike items, and for drawing
        /// line types of 0 or less shows info for the bar before the mouse index.
        /// </summary>
        private void drawTech()
        {
            m_shift = (int)scrollbar.Value;
            if (m_shift < 0)
            {
                m_shift = 0;
            }
            mainControl.TC_SetSlider(m_shift, m_views);
            foreach (MultiMainControl ctrl in mainCtrlList)
            {
                ctrl.TC_SetSlider(m_shift, m_views);
            }
            //客户订单委托
            if (mainControl.TC_OrderContainer != null)
            {
                mainControl.TC_OrderContainer.TC_MoveStrikeItem(0);
            }

            //向后兼容 旧模式 顶部显示 KBar信息 包括数据
            if (mainControl.TC_DrawLineType <= 0)
            {
                mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_MouseIndex - 1);
                foreach (MultiMainControl ctrl in mainCtrlList)
                {
                    ctrl.TC_ShowInfo(ctrl.TC_ViewBarIndex + ctrl.TC_MouseIndex - 1);
                }
            }
        }

        /// <summary>
        /// Restores the arrow cursor and the saved thumb style when a drag ends.
        /// </summary>
        private void scrollbar_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            scrollbar.Track.Thumb.Style = thumbNormal;
        }

        /// <summary>
        /// Hides the cursor and applies the drag thumb style loaded from resources.
        /// </summary>
        private void scrollbar_DragStarted(object sender, DragStartedEventArgs e)
        {
            this.Cursor = Cursors.None;
            scrollbar.Track.Thumb.Style = thumbDrag;
        }

        /// <summary>
        /// Only user-driven changes queue code 0; the background thread then redraws from the new
        /// value.
        /// </summary>
        private void scrollbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isChangeFromMessage)
            {
                mainControl.TC_KeyRL.Add(0);
            }
        }

    }
}
