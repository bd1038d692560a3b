/*
 * Hosts one user control in a templated window that works either as a hideable dialog or as a
 * resizable pop-up window, depending on m_isDialog. OnApplyTemplate finds named template parts: it
 * wires the close button and title bar, hides minimize and maximize, and in pop-up mode shows the
 * resize thumbs. The resize thumbs resize the hosted content rather than the window. Closing a
 * pop-up window detaches its chart control and announces it on the TopicForPopWindow topic.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using I4Framework;
using TechLine;


namespace TechTrader
{
	/// <summary>
	/// myWindow.xaml 的互動邏輯
	/// </summary>
	public partial class myWindow : Window
	{
        /// <summary>
        /// Control set by changeContent; Thumb_DragDelta sizes it.
        /// </summary>
        private UserControl contentUCtrl;
        /// <summary>
        /// Read in OnApplyTemplate, so it must be set before the template is applied to take effect
        /// on the thumbs and minimum size.
        /// </summary>
        public bool m_isDialog = true;

        private Thumb thumb_L;
        private Thumb thumb_T;
        private Thumb thumb_B;
        private Thumb thumb_R;
        private Thumb thumb_TL;
        private Thumb thumb_TR;
        private Thumb thumb_BL;
        private Thumb thumb_BR;

		public myWindow()
		{
			this.InitializeComponent();
            this.Closing += new CancelEventHandler(myWindow_Closing);
		}

        /// <summary>
        /// Each template part is looked up by name and skipped if it is absent or of another type.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button closeBtn = this.Template.FindName("I4F_MainWindowClose", this) as Button;
            if (closeBtn != null)
            {
                closeBtn.Click += new RoutedEventHandler(btn_Exit_Click);
            }
            Border bor_title = this.Template.FindName("PART_TITLEBAR", this) as Border;
            if (bor_title != null)
            {
                bor_title.MouseLeftButtonDown += new MouseButtonEventHandler(bor_title_MouseLeftButtonDown);
            }
            Button minimize = this.GetTemplateChild("I4F_MainWindowMinimize") as Button;
            if (minimize != null)
            {
                minimize.Visibility = Visibility.Collapsed;
            }
            Button maximize = this.GetTemplateChild("I4F_MainWindowMaximize") as Button;
            if (maximize!=null)
            {
                maximize.Visibility = Visibility.Collapsed;
            }
            
            // Pop-up mode only: sets a minimum size and makes the eight edge and corner thumbs
            // visible and draggable.
            if (!m_isDialog)
            {
                this.MinHeight = 360;
                this.MinWidth = 512;

                thumb_L = this.GetTemplateChild("ResizeLeft") as Thumb;
                thumb_T = this.GetTemplateChild("ResizeTop") as Thumb;
                thumb_R = this.GetTemplateChild("ResizeRight") as Thumb;
                thumb_B = this.GetTemplateChild("ResizeBottom") as Thumb;

                thumb_TL = this.GetTemplateChild("ResizeTopLeft") as Thumb;
                thumb_TR = this.GetTemplateChild("ResizeTopRight") as Thumb;
                thumb_BR = this.GetTemplateChild("ResizeBottomRight") as Thumb;
                thumb_BL = this.GetTemplateChild("ResizeBottomLeft") as Thumb;

                if (thumb_L != null)
                {
                    thumb_L.Visibility = Visibility.Visible;
                    thumb_L.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_T != null)
                {
                    thumb_T.Visibility = Visibility.Visible;
                    thumb_T.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_R != null)
                {
                    thumb_R.Visibility = Visibility.Visible;
                    thumb_R.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_B != null)
                {
                    thumb_B.Visibility = Visibility.Visible;
                    thumb_B.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }

                if (thumb_TL != null)
                {
                    thumb_TL.Visibility = Visibility.Visible;
                    thumb_TL.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_TR != null)
                {
                    thumb_TR.Visibility = Visibility.Visible;
                    thumb_TR.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_BR != null)
                {
                    thumb_BR.Visibility = Visibility.Visible;
                    thumb_BR.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_BL != null)
                {
                    thumb_BL.Visibility = Visibility.Visible;
                    thumb_BL.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
            }
        }

        /// <summary>
        /// A single click drags the window. A double click closes a pop-up window and does nothing
        /// in dialog mode.
        /// </summary>
        private void bor_title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                DragMove();
            }
            else
            {
                if (!m_isDialog)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// A dialog is only hidden, so it can be shown again. In pop-up mode, Ctrl+click asks every
        /// pop-up window to close through the CloseAll message, and a plain click closes this one.
        /// </summary>
        private void btn_Exit_Click(object sender, RoutedEventArgs e)
        {
            if (m_isDialog)
            {
                this.Visibility = Visibility.Hidden;
                return;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "Close All PopWindows");
                Func.SendMessage(this, Define.MessageType.NORMAL_MESSAGE, "CloseAll", "TopicForPopWindow");
            }
            else
            {
                Close();
            }
        }
        /// <summary>
        /// In pop-up mode, if the first child is a myPopTechControl with a chart, the grid is
        /// emptied and the control closed. The chart is then sent on TopicForPopWindow so a
        /// listener can take it back. Failures are logged, and the close is never cancelled.
        /// </summary>
        private void myWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!m_isDialog)
            {
                try
                {
                    myPopTechControl ctrl = this.main_grid.Children[0] as myPopTechControl;
                    if (ctrl != null)
                    {
                        TechControl technical = ctrl.getTechControl;
                        if (technical != null)
                        {
                            this.main_grid.Children.Clear();
                            contentUCtrl = null;
                            ctrl.TC_Close();
                            Func.SendMessage(this, Define.MessageType.NORMAL_MESSAGE, technical, "TopicForPopWindow");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.INDICATE, this, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Replaces whatever is shown. The cast throws unless uc is a UserControl, in which case
        /// the grid already holds uc.
        /// </summary>
        public void changeContent(UIElement uc)
        {
            this.main_grid.Children.Clear();
            this.main_grid.Children.Add(uc);
            contentUCtrl = (UserControl)uc;
        }

        /// <summary>
        /// The thumb's Tag names the edges it moves, such as T, L, B, R or a mix like TL. Each size
        /// is clamped between the window's Min and Max values.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                Thumb thumb = (Thumb)sender;
                string tag = (string)thumb.Tag;

                double oldHeight, height;
                double oldWidth, width;
                // Dragging the top edge grows the content by the upward movement and moves the
                // window up by the same amount, so the bottom edge stays put. For example, a
                // height of 400 and a change of -30 give 430, and Top drops by 30.
                if (tag.Contains("T"))
                {
                    oldHeight = this.contentUCtrl.ActualHeight;
                    height = Math.Min(Math.Max(this.MinHeight, this.contentUCtrl.ActualHeight - e.VerticalChange), this.MaxHeight);
                    this.Top += (oldHeight - height);
                    this.contentUCtrl.Height = height;
                }
                // Same as the top edge, horizontally: Left shifts by the width gained, so the
                // right edge stays fixed.
                if (tag.Contains("L"))
                {
                    oldWidth = this.contentUCtrl.ActualWidth;
                    width = Math.Min(Math.Max(this.MinWidth, this.contentUCtrl.ActualWidth - e.HorizontalChange), this.MaxWidth);
                    this.Left += (oldWidth - width);
                    this.contentUCtrl.Width = width;
                }
                // The bottom and right edges only change the content size; the window position
                // stays the same.
                if (tag.Contains("B"))
                {
                    height = Math.Min(Math.Max(this.MinHeight, this.contentUCtrl.ActualHeight + e.VerticalChange), this.MaxHeight);
                    this.contentUCtrl.Height = height;
                }
                if (tag.Contains("R"))
                {
                    width = Math.Min(Math.Max(this.MinWidth, this.contentUCtrl.ActualWidth + e.HorizontalChange), this.MaxWidth);
                    this.contentUCtrl.Width = width;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INDICATE, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
	}
}
