/*
 * Maps a WPF scrollbar and arrow buttons onto the range of chart bars a multi-chart control
 * displays, and requests older data when the user scrolls past the oldest loaded bar. Keys,
 * buttons and user changes to the scrollbar value do not redraw directly: they add an integer to
 * the main control's TC_KeyRL queue, and a background thread started by setMainControl turns
 * queued entries into UI work on the dispatcher. An entry of 0 means redraw at the current value,
 * +1 or -1 means shift one bar, and any other value is a change to the number of visible bars.
 * Framework messages resize the scrollbar range whenever the data or zoom changes. While
 * isChangeFromMessage is set, value changes made in code are kept out of the queue. setMainControl
 * must run before any other member, and TC_Clear undoes its registrations.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using TechLine.Controller;
using TechLine.Container;
using I4Framework;

namespace TechTrader
{
    /// <summary>
    /// ScrollCtrl.xaml 的互動邏輯
    /// </summary>
	public partial class ScrollCtrl : UserControl
	{
        /// <summary>
        /// Supplies the bar list, key queue, message topic names and drawing callbacks; stays null
        /// until setMainControl runs and is set back to null by TC_Clear.
        /// </summary>
        private MultiMainControl m_mainCtrl;
        /// <summary>
        /// Number of bars in view. setMainControl sets it to at least 10, and setScroll sets it to
        /// the scrollbar's viewport size.
        /// </summary>
        public int m_views = 100;
        /// <summary>
        /// Bars shifted away from the scrollbar's zero position, copied from scrollbar.Value and
        /// never below 0; it is passed to TC_SetSlider.
        /// </summary>
        public int m_shift;
        /// <summary>
        /// When true, scrollbar_ValueChanged neither queues a redraw nor starts a data request, so
        /// code can move the scrollbar without feeding back into the queue.
        /// </summary>
        private bool isChangeFromMessage = false;
        /// <summary>
        /// Set when a request for older bars is sent and cleared by the FinishRecoverData status
        /// message, so only one request is outstanding from this control.
        /// </summary>
        private bool isRecoverData = false;

        /// <summary>
        /// Static, so every ScrollCtrl shares the thumb styles cached by the first setMainControl
        /// call, and a TC_Clear on any instance resets them.
        /// </summary>
        private static Style thumbNormal;
        private static Style thumbDrag;

        public ScrollCtrl()
		{
			this.InitializeComponent();
            this.scrollbar.PreviewKeyDown += new KeyEventHandler(scrollbar_PreviewKeyDown);
            this.SizeChanged +=new SizeChangedEventHandler(ScrollCtrl_SizeChanged);
        }


        void ScrollCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the thumb from becoming too small on long histories: with Maximum 8000 and 100
            // views, 100 < 200, so the track uses 200 as its viewport size.
            if (m_views < this.scrollbar.Maximum / 40)
            {
                this.scrollbar.Track.ViewportSize = this.scrollbar.Maximum / 40;
            }
        }

        void scrollbar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Left moves one bar toward older data (+1) and Right moves one bar back (-1). Marking
            // the key handled keeps the scrollbar's own arrow handling from moving it a second
            // time.
            if (e.Key == Key.Left)
            {
                m_mainCtrl.TC_KeyRL.Add(1);
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                m_mainCtrl.TC_KeyRL.Add(-1);
                e.Handled = true;
            }
        }

        public void setMainControl(object mainCtrl)
        {
            m_mainCtrl = mainCtrl as MultiMainControl;
            int views = m_mainCtrl.TC_defaultViews;
            // Any default of 10 or below becomes 10, the same lower limit the zoom path uses.
            if (views <= 10)
            {
                views = 10;
            }
            m_views = views;
            Func.RegisterMessage(this, m_mainCtrl.TC_ChangeSlider, false);
            Func.RegisterMessage(this, m_mainCtrl.TC_ZoomIn, false);
            Func.RegisterMessage(this, m_mainCtrl.TC_StatusChange, false);
            Func.RegisterMessage(this, "TopicForKBarSetting", false);
            // The normal style is read from the live thumb only once and reused for every
            // instance; the drag style comes from the styleTrackThumb resource.
            if (thumbNormal == null)
            {
                thumbNormal = this.scrollbar.Track.Thumb.Style;
            }
            if (thumbDrag == null)
            {
                thumbDrag = Func.GetResource("styleTrackThumb", null) as Style;
            }
            this.btn_first.Visibility = Visibility.Collapsed;

            // The worker runs as a background thread so it does not keep the process alive on
            // exit.
            Thread thread = new Thread(changeScrollView);
            thread.IsBackground = true;
            thread.Start();
        }
        public void TC_Clear()
        {
            Func.UnRegisterMessage(this, m_mainCtrl.TC_ChangeSlider);
            Func.UnRegisterMessage(this, m_mainCtrl.TC_ZoomIn);
            Func.UnRegisterMessage(this, m_mainCtrl.TC_StatusChange);
            Func.UnRegisterMessage(this, "TopicForKBarSetting");
            this.scrollbar.PreviewKeyDown -= scrollbar_PreviewKeyDown;
            this.scrollbar.ValueChanged -= scrollbar_ValueChanged;
            this.m_mainCtrl = null;
            thumbNormal = null;
            thumbDrag = null;

        }
        private void changeScrollView()
        {
            // The loop keeps its own reference to the main control, so it goes on reading the
            // queue even after TC_Clear sets m_mainCtrl to null.
            MultiMainControl keyCtrl = this.m_mainCtrl;
            while (true)
            {
                int idx = 0;
                // Take returns the next queued entry, and the loop keeps taking while more remain.
                // Only the last entry of a burst is applied, so ten quick key presses become one
                // update.
                do
                {
                    idx = keyCtrl.TC_KeyRL.Take();
                } while (keyCtrl.TC_KeyRL.Count > 0);
                // Runs on the UI thread, and Wait holds the worker until that work is done. With
                // the 33 ms sleep after it, updates happen at most about 30 times per second.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)delegate()
                {
                    try
                    {
                        if (idx == 0)
                        {
                            drawTech();
                        }
                        else if (idx == 1 || idx == -1)//左右
                        {
                            // The flag stops the value change below from queuing a 0, because
                            // drawTech is called directly afterwards.
                            isChangeFromMessage = true;
                            if (this.m_mainCtrl.TC_DrawLineType != -1)
                            {
                                this.scrollbar.Value += idx;
                            }
                            else
                            {
                                // In the drawing mode marked -1, the info readout follows the
                                // shifted bar, except when the mouse sits on the last visible bar
                                // and the shift is -1, or on the first bar and the shift is +1.
                                if (this.m_mainCtrl.TC_MouseIndex > 0 && (this.m_mainCtrl.TC_MouseIndex < this.m_mainCtrl.TC_ViewsCount - 1 || idx > 0)
                                    || this.m_mainCtrl.TC_MouseIndex == 0 && idx < 0)
                                {
                                    this.m_mainCtrl.TC_ShowInfo(m_mainCtrl.TC_ViewBarIndex + m_mainCtrl.TC_MouseIndex - idx);
                                }
                                this.scrollbar.Value += idx;
                            }
                            this.isChangeFromMessage = false;
                            drawTech();
                        }
                        else //views
                        {
                            // Any other entry is a change to the view count. For example, 100
                            // views and an entry of 20 give 120. When TC_ViewsCount exceeds
                            // TC_ViewBarCount, that count is used as the base instead.
                            int viewsChange = m_views + idx;
                            if (this.m_mainCtrl.TC_ViewsCount > this.m_mainCtrl.TC_ViewBarCount)
                            {
                                viewsChange = m_mainCtrl.TC_ViewsCount + idx;
                            }
                            if (viewsChange <= 10)
                            {
                                viewsChange = 10;
                            }
                            // The result must differ from the current views and be at most 600, so
                            // 595 + 10 = 605 is ignored. The mouse-move call refreshes the readout
                            // of the first chart container.
                            if (m_views != viewsChange && viewsChange < 601)
                            {
                                changView(viewsChange);
                                TechLineContainer container = m_mainCtrl.TC_GetTechContainer(0);
                                if (container != null)
                                {
                                    container.techcontrol.canvas_MouseMove();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged so the worker loop keeps running.
                        Func.SystemLogger(Define.LogStatus.INDICATE, this, ex.StackTrace);
                    }
                }).Wait();
                Thread.Sleep(33);
            }
        }

        public void changView(int views)
        {
            // TC_KbarOffset is added to the stored bar count to give the total range the scrollbar
            // covers.
            int itotal = this.m_mainCtrl.TC_DataList_All.Count + this.m_mainCtrl.TC_KbarOffset;

            setScroll(views, itotal);
            // setScroll may move the value to 0, so the previous shift is put back afterwards and
            // the position survives a zoom.
            this.scrollbar.Value = m_shift;

            //changeSlider
            if (m_mainCtrl.TC_ViewsCount > m_mainCtrl.TC_ViewBarCount)
            {
                this.m_mainCtrl.TC_SetSlider(m_shift, views);
            }
            else
            {
                this.m_mainCtrl.TC_SetSlider(m_shift, m_views);
            }
        }

        public void resetValue()
        {
            this.m_shift = 0;
            this.isChangeFromMessage = true;
            this.scrollbar.Value = 0;
            this.isChangeFromMessage = false;
            // Takes the default view count as it is, without the lower limit of 10 that
            // setMainControl applies.
            this.m_views = m_mainCtrl.TC_defaultViews;
        }

        public void OnFrameworkMessageEx(Object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            string groupName = Group as string;
            try
            {
                if (groupName == m_mainCtrl.TC_ZoomIn)
                {
                    string message = MsgData.ToString();
                    // The message format is "DataCount:<total>:<views>". Any other number of parts
                    // is ignored.
                    if (message.StartsWith("DataCount"))
                    {
                        this.isChangeFromMessage = true;
                        string[] strArr = message.Split(new char[] { ':' });
                        if (strArr.Length != 3)
                        {
                            return;
                        }
                        int itotal = int.Parse(strArr[1]);
                        this.m_views = int.Parse(strArr[2]);
                        if (itotal == 0)
                        {
                            return;
                        }
                        // The range comes from the stored bar count, not from the total in the
                        // message. For example, 500 bars and 100 views give Maximum 400, and a
                        // message total of 350 sets Value to 250. WPF keeps Value between the
                        // scrollbar's Minimum and Maximum.
                        int total = m_mainCtrl.TC_DataList_All.Count;
                        if (total > m_views)
                        {
                            this.scrollbar.Maximum = total - m_views;
                            this.scrollbar.ViewportSize = this.m_views;
                        }
                        else
                        {
                            this.scrollbar.Maximum = 0;
                            this.scrollbar.ViewportSize = total;
                        }
                        if (m_views < this.scrollbar.Maximum / 40)
                        {
                            this.scrollbar.Track.ViewportSize = this.scrollbar.Maximum / 40;
                        }
                        this.scrollbar.Value = itotal - m_views;
                        this.m_shift = (int)this.scrollbar.Value;
                        if (this.m_shift < 0)
                        {
                            this.m_shift = 0;
                        }
                        this.isChangeFromMessage = false;
                        drawTech();
                    }
                }
                else if (groupName == m_mainCtrl.TC_ChangeSlider)
                {
                    string message = MsgData.ToString();
                    if (message.StartsWith("DataCount"))
                    {
                        this.isChangeFromMessage = true;
                        string[] strArr = message.Split(new char[] { ':' });
                        // The same "DataCount:<total>:<views>" format is used here. The total has
                        // TC_KbarOffset added before the range is rebuilt.
                        int itotal = int.Parse(strArr[1]) + this.m_mainCtrl.TC_KbarOffset;
                        int vCount = int.Parse(strArr[2]);
                        
                        if (itotal == 0)
                        {
                            return;
                        }
                        setScroll(vCount, itotal);
                        this.isChangeFromMessage = false;
                    }
                }
                else if (groupName == m_mainCtrl.TC_StatusChange)
                {
                    string message = MsgData.ToString();
                    if (message.StartsWith("Command"))
                    {
                        resetValue();
                    }
                    else if (message.StartsWith("ChangMins"))
                    {
                        // Unlike resetValue, this returns to the start but keeps the current
                        // number of views.
                        this.m_shift = 0;
                        this.isChangeFromMessage = true;
                        this.scrollbar.Value = 0;
                        this.isChangeFromMessage = false;
                    }
                    else if (message.StartsWith("FinishRecoverData"))
                    {
                        isRecoverData = false;
                        // Tells the rest of the group that the query started in
                        // scrollbar_ValueChanged or btn_left_Click has ended.
                        Func.SendMessage(this, Define.MessageType.NORMAL_MESSAGE, m_mainCtrl.TC_EndQueryKData, m_mainCtrl.TC_GroupName);
                        Func.SystemLogger(Define.LogStatus.INFO, this, "FinishRecoverData");
                    }
                }
                else if (groupName == "TopicForKBarSetting")
                {
                    // The bar offset may have changed, so Maximum is recomputed from the count
                    // plus offset and is never below 0.
                    int itotal = this.m_mainCtrl.TC_DataList_All.Count + this.m_mainCtrl.TC_KbarOffset;
                    if (scrollbar.Maximum != itotal - m_views)
                    {
                        if (itotal > m_views)
                        {
                            this.scrollbar.Maximum = itotal - m_views;
                        }
                        else
                        {
                            this.scrollbar.Maximum = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INDICATE, this, ex.StackTrace);
            }
        }

        private void setScroll(int views, int itotal)
        {
            // The viewport is changed only when the view count changes. It is never larger than
            // the data, and the value goes back to 0. For example, 120 views and 80 bars give a
            // viewport of 80, Maximum 0 and m_views 80.
            if (this.scrollbar.ViewportSize != views)
            {
                if (itotal > views)
                {
                    this.scrollbar.ViewportSize = views;
                }
                else
                {
                    this.scrollbar.ViewportSize = itotal;
                }
                this.scrollbar.Value = 0;
            }
            if (this.scrollbar.Maximum != itotal - views)
            {
                if (itotal > views)
                {
                    this.scrollbar.Maximum = itotal - views;
                }
                else
                {
                    this.scrollbar.Maximum = 0;
                }
            }
            // m_views follows the viewport, so it can end up smaller than the views that were
            // requested.
            this.m_views = (int)this.scrollbar.ViewportSize;
            // The minimum thumb size is applied only while the control is visible. SizeChanged
            // applies it again later.
            if (!this.IsVisible)
            {
                return;
            }
            if (m_views < this.scrollbar.Maximum / 40)
            {
                this.scrollbar.Track.ViewportSize = this.scrollbar.Maximum / 40;
            }
        }

        private void drawTech()
        {
            // The scrollbar value becomes the chart offset, and the readout is refreshed for the
            // bar under the mouse unless TC_DrawLineType is above 0.
            m_shift = (int)this.scrollbar.Value;
            if (m_shift < 0)
            {
                m_shift = 0;
            }
            this.m_mainCtrl.TC_SetSlider(m_shift, m_views);
            if (m_mainCtrl.TC_DrawLineType <= 0)
            {
                this.m_mainCtrl.TC_ShowInfo(m_mainCtrl.TC_ViewBarIndex + m_mainCtrl.TC_MouseIndex - 1);
            }
        }

        //Drag Event
        private void scrollbar_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Hiding the cursor also marks a drag in progress, which stops scrollbar_ValueChanged
            // from toggling btn_first. That button is updated once, when the drag completes.
            this.Cursor = Cursors.None;
            this.scrollbar.Track.Thumb.Style = thumbDrag;
        }

        private void scrollbar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            this.scrollbar.Track.Thumb.Style = thumbNormal;
            if (this.scrollbar.Value == 0)
            {
                this.btn_first.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btn_first.Visibility = Visibility.Visible;
            }
        }

        private void scrollbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // btn_first is shown only when the scrollbar has left position 0.
            if (this.Cursor != Cursors.None)
            {
                if (e.NewValue == 0)
                {
                    this.btn_first.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.btn_first.Visibility = Visibility.Visible;
                }
            }
            if (!this.isChangeFromMessage)
            {
                // User-driven moves queue a 0 so the worker redraws. The request below fires when
                // the viewport reaches the far end of the range.
                m_mainCtrl.TC_KeyRL.Add(0);
                if (!isRecoverData && scrollbar.Maximum > 0 && !m_mainCtrl.TC_isRecoverData && !m_mainCtrl.TC_RecoverNoData 
                    && m_mainCtrl.TC_TimeType < 5 && e.NewValue + m_views >= scrollbar.Maximum && m_mainCtrl.TC_DataList_All.Count>0 && m_mainCtrl.TC_DataList_All[0].utcDate > 19110101)
                {
                    isRecoverData = true;
                    Func.SendMessage(this, Define.MessageType.NORMAL_MESSAGE, m_mainCtrl.TC_StartQueryKData, m_mainCtrl.TC_GroupName);
                    int date = m_mainCtrl.TC_DataList_All[0].utcDate;
                    // utcDate is a yyyyMMdd integer that is split into year, month and day. The
                    // oldest loaded bar's date becomes the point from which more bars are
                    // requested.
                    DateTime mindate = new DateTime(date / 10000, date % 10000 / 100, date % 100);
                    if (m_mainCtrl.TC_TimeType <= 4)
                    {
                        m_mainCtrl.ExtendRecoverData(mindate, m_mainCtrl.TC_day_count_minK);
                    }
                }
            }
        }
		private void btn_left_Click(object sender, RoutedEventArgs e)
		{
            // If there is room to move, one bar is queued. If all data already fits (Maximum 0),
            // older bars are requested instead, under the same conditions as in
            // scrollbar_ValueChanged.
            if (this.scrollbar.Maximum > this.scrollbar.Value)
            {
                m_mainCtrl.TC_KeyRL.Add(1);
            }
            else if (!isRecoverData && scrollbar.Maximum == 0 && !m_mainCtrl.TC_isRecoverData && !m_mainCtrl.TC_RecoverNoData
                && m_mainCtrl.TC_TimeType < 5 && m_mainCtrl.TC_DataList_All.Count > 0 && m_mainCtrl.TC_DataList_All[0].utcDate > 19110101)
            {
                isRecoverData = true;
                Func.SendMessage(this, Define.MessageType.NORMAL_MESSAGE, m_mainCtrl.TC_StartQueryKData, m_mainCtrl.TC_GroupName);
                int date = m_mainCtrl.TC_DataList_All[0].utcDate;
                if (date > 19110101)
                {
                    DateTime mindate = new DateTime(date / 10000, date % 10000 / 100, date % 100);
                    if (m_mainCtrl.TC_TimeType <= 4)
                    {
                        m_mainCtrl.ExtendRecoverData(mindate, m_mainCtrl.TC_day_count_minK);
                    }
                }
            }
		}
		private void btn_right_Click(object sender, RoutedEventArgs e)
		{
            // Moves only when not already at position 0.
            if (this.scrollbar.Value > 0)
            {
                m_mainCtrl.TC_KeyRL.Add(-1);
            }
		}
        private void btn_first_Click(object sender, RoutedEventArgs e)
        {
            // Setting the value raises scrollbar_ValueChanged, which queues the redraw and hides
            // this button.
            this.scrollbar.Value = 0;
        }
	}
}
