/*
 * A WPF control that stacks chart containers (TechLineContainer) in the rows of a grid and draws a
 * crosshair of two lines on an overlay canvas, moving them through TranslateTransforms instead of
 * changing their coordinates. setMainControl must run first: it stores the MultiMainControl that
 * nearly every member uses, sizes the price-scale border and, for type 0, builds the rows through
 * loadTechLine. For kline or normal layouts, addRow adds a 3-pixel splitter row, then a chart row
 * with its container and close button, so chart rows and splitter rows alternate; btn_close_Click
 * removes a chart row with the splitter above it and renumbers the rest. Framework messages
 * registered through regMessage arrive in OnFrameworkMessageEx, which toggles the loading
 * indicator, hides or restores the crosshair and drawing mode, and refreshes bar info. The bar
 * under the pointer is oldX divided by the bar width plus the first visible bar index, and
 * TC_Clear unregisters messages and releases the shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using I4Framework;
using static I4Framework.Define;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Container;
using TechLine.Controller;

namespace TechApp
{
    /// <summary>
    /// TechLineControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechLineControl : UserControl, TechLineControlInterface
    {
        #region Variables

        /// <summary>
        /// Tooltip that ShowInfo fills while the left button is held over a trend chart; mouse
        /// leave, button release and non-trend moves close it.
        /// </summary>
        ToolTip InFoBox = new ToolTip();
        /// <summary>
        /// Assigned by setMainControl and set to null by TC_Clear; most members dereference it
        /// without a check, so they can only run between those two calls.
        /// </summary>
        public MultiMainControl mainControl;
        /// <summary>
        /// Passed to each container's RestoreStatus in loadTechLine; it stays empty unless a caller
        /// sets it first.
        /// </summary>
        public string s_loadPath="";

        /// <summary>
        /// lineV is the vertical crosshair line and lineH the horizontal one; both are positioned
        /// through ttV and ttH.
        /// </summary>
        private Line lineV = new Line();
        private Line lineH = new Line();

        /// <summary>
        /// Last pointer x on the crosshair canvas, truncated to whole pixels; the bar-index
        /// formulas divide it by the bar width. The resize and leave handlers set it to the canvas
        /// width so the index falls on the last visible bar.
        /// </summary>
        private long oldX;
        private long oldY;
        /// <summary>
        /// ttV moves the vertical line along x and ttH moves the horizontal line along y;
        /// addContainer hands the same ttH to every container and to the main control.
        /// </summary>
        private TranslateTransform ttV = new TranslateTransform(0.0, 0.0);
        private TranslateTransform ttH = new TranslateTransform(0.0, 0.0);
        /// <summary>
        /// Compared with each new size to skip repeats; only the branch for a collapse to 0 by 0
        /// writes them.
        /// </summary>
        private double old_width = 0.0, old_height = 0.0;
        /// <summary>
        /// Every group passed to regMessage, kept so TC_Clear can unregister each one.
        /// </summary>
        private List<string> regMsgList = new List<string>();
        /// <summary>
        /// Holds the drawing mode that "HideCrossLine" replaces with -100, so "ShowCrossLine" can
        /// put it back; starts at -2.
        /// </summary>
        private int lineType = -2;
        /// <summary>
        /// Container type set by simpleTechLine; it decides whether rows get splitters and close
        /// buttons and how the crosshair and info react to the mouse.
        /// </summary>
        public int itype { get; set; }
        /// <summary>
        /// Counts splitter rows too, so a kline layout with three charts reports 5.
        /// </summary>
        public int TC_GetRowCount
        {
            get
            {
                return grid.RowDefinitions.Count;
            }
        }

        /// <summary>
        /// Example: oldX 250, bar width 5 and first visible bar 100 give 250 / 5 = 50, plus 100 =
        /// bar 150; the quotient is truncated toward zero by the int cast.
        /// </summary>
        public int GetMouseIdx
        {
            get
            {
                return (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
            }
        }
        #endregion

        #region Constructor

        public TechLineControl()
        {
            this.InitializeComponent();

            // Default width for the right scale border; setMainControl later sets the real width
            // on whichever side is used.
            border_scalse_R.Width = 65;

            // x axis
            this.lineV.Stroke = System.Windows.Media.Brushes.LightGray;
            this.lineV.StrokeThickness = 1;
            this.lineV.RenderTransform = this.ttV;

            // y axis
            this.lineH.Stroke = System.Windows.Media.Brushes.LightGray;
            this.lineH.StrokeThickness = 1;
            this.lineH.RenderTransform = this.ttH;

            // The lines start at the canvas origin; the resize and mouse-enter handlers stretch
            // them across the canvas.
            this.canvas_crossLine.Children.Add(this.lineV);
            this.canvas_crossLine.Children.Add(this.lineH);
            // The indicator stays hidden until a start-query message or setLoadingStatus(true)
            // shows it.
            loadingIndicator.GifSource = "pack://siteoforigin:,,,/"+Prop.AppDictionariesRPath+"Images/loading2.gif";
            loadingIndicator.Visibility = Visibility.Hidden;

            this.SizeChanged += TechLineControl_SizeChanged;
            this.canvas_crossLine.SizeChanged += canvas_crossLine_SizeChanged;
            this.grid.MouseWheel += new MouseWheelEventHandler(grid_MouseWheel);
            
        }
        /// <summary>
        /// mainCtrl must be a MultiMainControl, because the result of the as cast is used at once.
        /// Only one scale border is kept: left or right according to TC_isLeftScalse, the other is
        /// collapsed to width 0.
        /// </summary>
        public void setMainControl(object mainCtrl, int type = 0)
        {
            mainControl = (mainCtrl as MultiMainControl);
            if (!mainControl.TC_isLeftScalse)
            {
                border_scalse_R.Width = mainControl.TC_ScalseWidth;
                border_scalse_L.Width = 0;
                border_scalse_L.Visibility = Visibility.Collapsed;
            }
            else
            {
                border_scalse_R.Width = 0;
                border_scalse_R.Visibility = Visibility.Collapsed;
                border_scalse_L.Width = mainControl.TC_ScalseWidth;
            }
            // Reports the current drawable width; before the first layout ActualWidth is 0, and
            // the resize handlers report it again once it is known.
            mainControl.TC_SetScaleWidth(canvas_crossLine.ActualWidth);
            // Type 0 rebuilds the saved row count; any other type leaves the grid empty for
            // simpleTechLine to fill.
            if (type == 0)
            {
                loadTechLine(mainControl.TC_TechLineRowCount);
            }
            // Binds the crosshair stroke and the grid background to global settings, so they
            // follow later changes to those settings.
            mainControl.TC_SetGlobalBinding(lineH, Shape.StrokeProperty, GlobalSettingKey.CrossLineColor, null);
            mainControl.TC_SetGlobalBinding(lineV, Shape.StrokeProperty, GlobalSettingKey.CrossLineColor, null);
            mainControl.TC_SetGlobalBinding(grid, Control.BackgroundProperty, GlobalSettingKey.ChartBackground, null);
        }
        /// <summary>
        /// Unregisters every recorded message group, lets each container clear itself, then empties
        /// the grid and drops the lines, transforms and main control. After this, the handlers and
        /// methods that use those fields would throw, so the control is not reused.
        /// </summary>
        public void TC_Clear(int type=0)
        {
            foreach (var v in regMsgList)
            {
                Func.UnRegisterMessage(this, v);
            }

            foreach (var uie in grid.Children)
            {
                TechLineContainer tc = uie as TechLineContainer;
                if (tc != null)
                {
                    tc.TC_Clear();
                }
            }
            grid.Children.Clear();

            lineV = null;
            lineH = null;
            ttV = null;
            ttH = null;
          
            mainControl = null;
        }
        #endregion

        #region event handler

        /// <summary>
        /// A size of 0 by 0 is recorded and ignored. Any other size reports the canvas width again
        /// and stretches the horizontal line to the canvas width and the vertical line to its
        /// height.
        /// </summary>
        void TechLineControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (old_width == e.NewSize.Width && old_height == e.NewSize.Height)
            {
                return;
            }
            if (e.NewSize.Width == 0 && e.NewSize.Height == 0)
            {
                old_width = e.NewSize.Width;
                old_height = e.NewSize.Height;
                return;
            }
            if (mainControl != null)
            {
                mainControl.TC_SetScaleWidth(canvas_crossLine.ActualWidth);
                this.lineH.X2 = canvas_crossLine.ActualWidth;
                this.lineV.Y2 = canvas_crossLine.ActualHeight;
            }
        }

        /// <summary>
        /// Sets oldX to the new canvas width so the info shows the last visible bar. Example: width
        /// 600, bar width 6, first visible bar 200 give 100 + 200 = bar 300. A zero width or an
        /// unchanged whole-pixel width is ignored, and info is only shown once the main control
        /// reports data ready.
        /// </summary>
        void canvas_crossLine_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            long temp = (long)e.NewSize.Width;
            if (oldX == temp)
                return;

            if (e.NewSize.Width > 0)
            {
                oldX = temp;
                if (mainControl != null && mainControl.TC_isDataReady)
                {
                    showInfo();
                }
            }
        }

        /// <summary>
        /// Only the sign of Delta counts: each wheel-up event adds -10 and each wheel-down event
        /// adds 10 to TC_KeyRL, whatever the wheel speed.
        /// </summary>
        void grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                mainControl.TC_KeyRL.Add(-10);
            }
            else
            {
                mainControl.TC_KeyRL.Add(10);
            }
            // Replays a mouse move on the first grid child after the queued dispatcher work, so
            // crosshair and info follow the new view; that child is the first container added.
            if (mainControl.TC_MOUSEIN)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    TechLineContainer tlc = (TechLineContainer)grid.Children[0];
                    tlc.TechLineContainer_MouseMove(null, null);
                })); 
            }
        }
        /// <summary>
        /// The button's Tag is the row index of its chart, either the string set at creation or an
        /// int after renumbering; ToString reads both. Example with rows 0 chart, 1 splitter, 2
        /// chart, 3 splitter, 4 chart: closing index 2 removes rows 1 and 2, and the elements of
        /// row 4 move to row 2.
        /// </summary>
        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                int idx = int.Parse(btn.Tag.ToString());
                // Removal is deferred to this list because changing grid.Children during the
                // foreach would throw.
                List<UIElement> delLst = new List<UIElement>();

                foreach (UIElement uie in grid.Children)
                {
                    // The splitter that belongs to a chart row always sits just above it, at idx -
                    // 1.
                    if (Grid.GetRow(uie) == idx || Grid.GetRow(uie) == idx - 1)
                    {
                        TechLineContainer tlc = uie as TechLineContainer;
                        if (tlc != null)
                        {
                            tlc.TC_Clear();
                        }
                        delLst.Add(uie);
                    }
                    else if (Grid.GetRow(uie) > idx)
                    {
                        // Each chart row takes two grid rows, its splitter and itself, so later
                        // rows move up by two.
                        int newrow = Grid.GetRow(uie) - 2;
                        Grid.SetRow(uie, newrow);
                        TechLineContainer tlc = uie as TechLineContainer;
                        if (tlc != null)
                        {
                            tlc.rowIndex = newrow;
                            // Every chart child is cast straight to BaseControl and used, so every
                            // child of M_Charts has to be one; its scale keeps the same row
                            // number.
                            foreach (var ctl in tlc.M_Charts.Children)
                            {
                                BaseControl bc = ctl as BaseControl;
                                bc.TC_row = newrow;
                                bc.TC_ScaleInterface.TC_row = newrow;
                            }
                        }
                        else
                        {
                            Button btn2 = uie as Button;
                            if (btn2 != null && btn2.Tag != null)
                            {
                                // Updates the Tag of the later row's close button so a later click
                                // removes the right rows.
                                btn2.Tag = newrow;
                            }
                        }
                    }
                }
                foreach (UIElement uie in delLst)
                {
                    grid.Children.Remove(uie);
                }

                // idx is removed before idx - 1 so that the second index still points at the
                // splitter; the reverse order would remove the wrong row.
                grid.RowDefinitions.RemoveAt(idx);
                grid.RowDefinitions.RemoveAt(idx - 1);
                // Tells the main control that two rows starting at idx are gone, then broadcasts
                // "DeleteRow:" plus the index on the status-change group.
                this.mainControl.TC_RemoveRow(idx, 2);
                Func.SendMessage(this, MessageType.TD, "DeleteRow:"+idx.ToString(), this.mainControl.TC_StatusChange);
            }
        }
        /// <summary>
        /// The button goes in column 1 at the top right of the chart row; its Tag records that row
        /// for btn_close_Click.
        /// </summary>
        private void addCloseBtn(int irow)
        {
            Button btn_close = new Button();
            btn_close.Style = Func.GetResource("CloseButton") as Style;
            btn_close.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            btn_close.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            btn_close.Tag = irow.ToString();
            btn_close.Click += new RoutedEventHandler(btn_close_Click);
            Grid.SetRow(btn_close, irow);
            Grid.SetColumn(btn_close, 1);
            grid.Children.Add(btn_close);
        }
        /// <summary>
        /// The container is placed in the last row definition, so the caller must add that row
        /// first; the grid must already hold a row before the first container is added. User-added
        /// rows (isLoad false) show the label and take the current drawing mode: 0 hides the cursor
        /// so the crosshair stands in for it, -1 and -2 use the arrow, other modes the pen. The
        /// mode is only sent to the foundation when the container has more than one chart child.
        /// </summary>
        private TechLineContainer addContainer(bool isLoad)
        {
            TechLineContainer tlc = new TechLineContainer();
            tlc.ttH=ttH;
            mainControl.ttH=ttH;
            Grid.SetRow(tlc, grid.RowDefinitions.Count - 1);
            tlc.rowIndex = grid.RowDefinitions.Count - 1;
            tlc.Init(mainControl, mainControl, this);
            if (!isLoad)
            {
                tlc.M_Label.Visibility = Visibility.Visible;
                if (mainControl.TC_DrawLineType == 0 || mainControl.TC_DrawLineType == -1)
                {
                    if (tlc.M_Charts.Children.Count > 1)
                    {
                        tlc.foundation.TC_LineCommand(mainControl.TC_DrawLineType);
                        if (mainControl.TC_DrawLineType == 0)
                        {
                            tlc.M_Charts.Cursor = Cursors.None;
                        }
                        else
                        {
                            tlc.M_Charts.Cursor = Cursors.Arrow;
                        }
                    }
                }
                else
                {
                    Cursor curse = Cursors.Pen;
                    if (mainControl.TC_DrawLineType == -2)
                    {
                        curse = Cursors.Arrow;
                    }
                    tlc.M_Charts.Cursor = curse;
                }
            }
            grid.Children.Add(tlc);
            return tlc;
        }

        /// <summary>
        /// The first container goes into the row that already exists, and each further one comes
        /// through addRow(true), which adds its splitter and close button. Example: rowcount 3
        /// gives one addContainer and two addRow calls; rowcount 0 adds no container but still
        /// registers the groups.
        /// </summary>
        public void loadTechLine(int rowcount)
        {
            if (mainControl == null)
            {
                return;
            }
            for (int i = 1; i <= rowcount; i++)
            {
                if (i > 1)
                {
                    addRow(true);
                }
                else
                {
                    addContainer(true);
                }
            }
            // Five groups are registered here; simpleTechLine registers only three, without zoom
            // and move-by-bar.
            regMessage(mainControl.TC_GroupName);
            regMessage(mainControl.TC_TechDataReady);
            regMessage(mainControl.TC_ZoomIn);
            regMessage(mainControl.TC_StatusChange);
            regMessage(mainControl.TC_MoveByBar);

            Action action = new Action(delegate()
            {
                foreach (UIElement uie in grid.Children)
                {
                    try
                    {
                        TechLineContainer tlc = uie as TechLineContainer;
                        if (tlc != null)
                        {
                            tlc.RestoreStatus(s_loadPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Each container's restore is caught on its own, so one failure is logged
                        // and the remaining containers still restore.
                        Func.SystemLogger(LogStatus.Low, this, new string[] { ex.StackTrace });
                    }
                }
            });
            // Wait blocks until the restore pass has run on the dispatcher, so the caller gets
            // back fully restored rows.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, action).Wait();
        }

        /// <summary>
        /// Rows in techLine are split by ';' and the tech lines within a row by '`'. Example:
        /// "A`B;C" creates A and B in row 0 and C in row 1. oldX starts at the canvas width so the
        /// first info shown is for the last visible bar.
        /// </summary>
        public void simpleTechLine(string techLine,int techType=ContainerType.single)
        {
            if (mainControl == null)
            {
                return;
            }
            itype = techType;

            oldX = (long)this.canvas_crossLine.ActualWidth;
            grid.Margin = new Thickness(0);
            regMessage(mainControl.TC_GroupName);
            regMessage(mainControl.TC_TechDataReady);
            regMessage(mainControl.TC_StatusChange);

            string[] lines = techLine.Split(';');
            for (int irow=0;irow<lines.Length;irow++)
            {
                try
                {
                    if (irow > 0)
                    {
                        // Rows after the first go through addRow; the container for this row is
                        // then looked up by position, and the as cast skips a child that is not a
                        // container.
                        addRow(true);
                        TechLineContainer tlc = grid.Children[irow] as TechLineContainer;
                        if (tlc != null)
                        {
                            string[] saTechLine = lines[irow].Split('`');
                            for (int i = 0; i < saTechLine.Count(); i++)
                            {
                                tlc.CreateTechLine(saTechLine[i],true,false);
                            }
                        }
                    }
                    else
                    {
                        // The first row uses the row that already exists in the grid, so it needs
                        // no addRow.
                        TechLineContainer tlc = addContainer(true);
                        if (tlc != null)
                        {
                            string[] saTechLine = lines[irow].Split('`');
                            for (int i = 0; i < saTechLine.Count(); i++)
                            {
                                tlc.CreateTechLine(saTechLine[i],true,false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Low, this, new string[] { ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// For kline or normal layouts the new chart row copies the height of the last row once two
        /// or more rows exist. With one row, a value of 3 (the unit is not checked) gives the new
        /// row 2*, any other value is copied; with none the row gets 3*. A 3-pixel splitter row is
        /// added before the chart row. Example: one 3* row leads to splitter row 1 and a 2* chart
        /// row 2 whose close button has Tag "2".
        /// </summary>
        public void addRow(bool isLoad, MultiMainControl mainControls = null)
        {
            if (mainControl.Equals(mainControls))
            {

            }
            RowDefinition RW1 = new RowDefinition();
            if (itype == ContainerType.kline || mainControl.TC_isNormalType)
            {
                if (grid.RowDefinitions.Count > 1)
                {
                    RW1.Height = grid.RowDefinitions.Last().Height;
                }
                else
                {
                    if (grid.RowDefinitions.Count > 0)
                    {
                        if (grid.RowDefinitions[0].Height.Value == 3)
                        {
                            RW1.Height = new GridLength(2, GridUnitType.Star);
                        }
                        else
                        {
                            RW1.Height = grid.RowDefinitions.Last().Height;
                        }
                    }
                    else
                    {
                        RW1.Height = new GridLength(3, GridUnitType.Star);
                    }
                }
                RowDefinition RW2 = new RowDefinition();
                RW2.Height = new GridLength(3);
                grid.RowDefinitions.Add(RW2);
                GridSplitter gridSplitter = new GridSplitter();
                gridSplitter.Height = 3;
                gridSplitter.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                gridSplitter.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                gridSplitter.Style = (Style)Func.GetResource("GridSplitterStyle");
                Grid.SetRow(gridSplitter, grid.RowDefinitions.Count - 1);
                grid.Children.Add(gridSplitter);
            }
            else
            {
                // Layouts without splitters give each row after the first 1.5*; the first keeps
                // the default height.
                if (grid.RowDefinitions.Count > 0)
                {
                    RW1.Height = new GridLength(1.5, GridUnitType.Star);
                }
                
            }
            // Keeps each chart row at least 20 pixels high when a splitter is dragged.
            RW1.MinHeight = 20;
            grid.RowDefinitions.Add(RW1);

            addContainer(isLoad);
            if (itype == ContainerType.kline || mainControl.TC_isNormalType)
            {
                addCloseBtn(grid.RowDefinitions.Count - 1);

                // Loaded rows are already part of TC_TechLineRowCount, so only user-added rows
                // increase it.
                if (!isLoad)
                {
                    mainControl.TC_TechLineRowCount++;
                }
            }
        }

        /// <summary>
        /// A Tag starting with "0" sends the index to the first container. Any other tag goes to
        /// the second-last grid child: in the kline layout the last child is the newest row's close
        /// button, so that child is the newest container. If the chosen child is not a container,
        /// nothing is added.
        /// </summary>
        public void AddTechIndex(ListBoxItem item)
        {
            if (grid.Children.Count > 0)
            {
                TechLineContainer tlc = null;
                if (item.Tag.ToString().Substring(0, 1) == "0")
                {
                    tlc = grid.Children[0] as TechLineContainer;
                }
                else
                {
                    tlc = grid.Children[grid.Children.Count - 2] as TechLineContainer;
                }

                if (tlc != null)
                {
                    tlc.AddTechIndex(item);
                }
            }
        }

        /// <summary>
        /// Registers this control for the group and records it so TC_Clear can unregister it later.
        /// </summary>
        public void regMessage(string strMsg)
        {
            Func.RegisterMessage(this, strMsg, false);
            regMsgList.Add(strMsg);
        }

        public void setLoadingStatus(bool isShow)
        {
            if (isShow)
                loadingIndicator.Visibility = System.Windows.Visibility.Visible;
            else
                loadingIndicator.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// Every container gets the main control's custom file name before it saves, so all rows
        /// save under the same name; spath is passed through as given.
        /// </summary>
        public void saveTechRow(string spath = "")
        {
            foreach (var uie in grid.Children)
            {
                TechLineContainer tc = uie as TechLineContainer;
                if (tc != null)
                {
                    tc.customFileName = mainControl.TC_customFileName;
                    tc.SaveStatus(spath);
                }
            }
        }
        #endregion

        #region framework event

        /// <summary>
        /// Groups are matched against names the main control provides, and messages that arrive
        /// before setMainControl or after TC_Clear are dropped. Move-by-bar data must be a list of
        /// exactly two doubles, x then y, or it is ignored. Any exception is logged instead of
        /// being passed to the sender.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (mainControl == null)
            {
                return;
            }
            try
            {
                string sGroup = Group as string;
                if (sGroup == mainControl.TC_MoveByBar)
                {
                    List<double> loc = MsgData as List<double>;
                    if (loc != null && loc.Count == 2)
                        cross_Move(loc);
                }
                else if (sGroup == mainControl.TC_GroupName)
                {
                    if (MsgData.ToString() == mainControl.TC_StartQueryKData)
                    {
                        loadingIndicator.Visibility = Visibility.Visible;
                    }
                    else if (MsgData.ToString() == mainControl.TC_EndQueryKData)
                    {
                        loadingIndicator.Visibility = Visibility.Hidden;
                    }
                    else if (MsgData.ToString() == "HideCrossLine")
                    {
                        // The guard keeps a second hide from overwriting the saved mode with -100,
                        // which would lose the mode for the next show.
                        if (mainControl.TC_DrawLineType != -100)
                        {
                            lineType = mainControl.TC_DrawLineType;
                            mainControl.TC_DrawLineType = -100;
                            changeMouse();
                        }
                    }
                    else if (MsgData.ToString() == "ShowCrossLine")
                    {
                        // Shows both lines and restores the saved mode; with no earlier hide the
                        // saved mode is still the initial -2.
                        showCross(true);
                        mainControl.TC_DrawLineType = lineType;
                        changeMouse();
                    }
                }
                else if (sGroup == mainControl.TC_ZoomIn)
                {
                    // Only messages whose text starts with "DataCount" change the scale width;
                    // other zoom messages are ignored here.
                    if (MsgData.ToString().StartsWith("DataCount"))
                    {
                        mainControl.TC_SetScaleWidth(canvas_crossLine.ActualWidth);
                    }
                }
                else if (sGroup == mainControl.TC_TechDataReady)
                {
                    mainControl.TC_SetScaleWidth(canvas_crossLine.ActualWidth);
                    // Trend charts show info from pointer movement instead, so data-ready
                    // refreshes it only for the other types.
                    if (itype != ContainerType.trend)
                    {
                        showInfo();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Low, this, new string[] { ex.StackTrace });
            }
        }
        /// <summary>
        /// Does nothing for single containers. The work is queued on the dispatcher. Modes 0 and -1
        /// keep the crosshair: 0 hides the pointer, -1 shows an arrow. Every other mode hides the
        /// crosshair and shows the pen for positive modes and the arrow for negative ones such as
        /// -2 or -100. Each container with at least one chart child receives the mode.
        /// </summary>
        private void changeMouse()
        {
            if (itype == ContainerType.single)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                if (mainControl.TC_DrawLineType == 0 || mainControl.TC_DrawLineType == -1)
                {
                    foreach (var uie in grid.Children)
                    {
                        TechLineContainer tlc = uie as TechLineContainer;
                        if (tlc != null && tlc.M_Charts.Children.Count > 0)
                        {
                            tlc.foundation.TC_LineCommand(mainControl.TC_DrawLineType);
                            if (mainControl.TC_DrawLineType == 0)
                            {
                                tlc.M_Charts.Cursor = Cursors.None;
                            }
                            else
                            {
                                tlc.M_Charts.Cursor = Cursors.Arrow;
                            }
                        }
                    }
                }
                else
                {
                    showCross(false);
                    Cursor curse = Cursors.Pen;
                    if (mainControl.TC_DrawLineType < 0)
                    {
                        curse = Cursors.Arrow;
                    }
                    foreach (var uie in grid.Children)
                    {
                        TechLineContainer tlc = uie as TechLineContainer;
                        if (tlc != null && tlc.M_Charts.Children.Count > 0)
                        {
                            tlc.foundation.TC_LineCommand(mainControl.TC_DrawLineType);

                            tlc.M_Charts.Cursor = curse;
                        }
                    }
                }
            })
            );
        }

        /// <summary>
        /// Uses the same oldX-to-bar formula as GetMouseIdx; trend charts also get time info except
        /// in mode -2.
        /// </summary>
        public void showInfo()
        {
            int idx = (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
            mainControl.TC_ShowInfo(idx);
            if (itype == ContainerType.trend && mainControl.TC_DrawLineType != -2)
            {
                mainControl.TC_ShowTimeInfo(idx);
            }
        }
        /// <summary>
        /// With isDrag set, the vertical line keeps whatever visibility it has and only the
        /// horizontal one is shown.
        /// </summary>
        public void showCross(bool m_visible, bool isDrag=false)
        {
            if (m_visible)
            {
                if (!isDrag)
                {
                    this.lineV.Visibility = System.Windows.Visibility.Visible;
                }
                this.lineH.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.lineV.Visibility = System.Windows.Visibility.Hidden;
                this.lineH.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Passes the flag to each container and skips splitters and buttons.
        /// </summary>
        public void showInfoItem(bool isvisible)
        {
            TechLineContainer tc;
            for (int i = 0; i < grid.Children.Count; i++)
            {
                tc = grid.Children[i] as TechLineContainer;
                if (tc != null)
                {
                    tc.showInfoItem(isvisible);
                }
            }
        }

        /// <summary>
        /// 游標移動處理
        /// </summary>
        /// <param name="lpoint"></param>
        public void cross_Move(List<double> lpoint)
        {
            // lpoint holds canvas x and y. x moves the vertical line and becomes the new oldX. y
            // moves the horizontal line only for kline charts, only when positive and changed,
            // offset by TC_ShiftHeader. Example: y 120 with a shift of 20 puts the line at 140.
            if (this.lineV.X1 != lpoint[0])
            {
                oldX = (long)lpoint[0];
                ttV.X = lpoint[0];
            }
            if (itype == ContainerType.kline && lpoint[1] > 0 && oldY != lpoint[1])
            {
                oldY = (long)lpoint[1];
                ttH.Y = lpoint[1] + mainControl.TC_ShiftHeader;
            }
        }

        /// <summary>
        /// Marks the pointer as inside and applies the drawing mode. In crosshair modes 0 and -1,
        /// or for single containers, both lines are stretched across the canvas and shown; trend
        /// charts also show time info for the bar under oldX and each row's info items.
        /// </summary>
        public void canvas_MouseEnter()
        {
            mainControl.TC_MOUSEIN = true;
            changeMouse();
            if (mainControl.TC_DrawLineType == 0 || mainControl.TC_DrawLineType == -1 || itype == ContainerType.single)
            {
                this.lineH.X1 = 0;
                this.lineH.X2 = canvas_crossLine.ActualWidth;
                this.lineH.Visibility = System.Windows.Visibility.Visible;

                this.lineV.Y1 = 0;
                this.lineV.Y2 = canvas_crossLine.ActualHeight;
                this.lineV.Visibility = System.Windows.Visibility.Visible;
                if (itype == ContainerType.trend)
                {
                    int idx = (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
                    mainControl.TC_ShowTimeInfo(idx);

                    showInfoItem(true);
                }
            }
        }

        /// <summary>
        /// Closes the tooltip and sets IsMoveView to true. Trend charts hide the crosshair. Normal
        /// types then point oldX at the right edge and show the last visible bar: first bar 100 and
        /// 50 visible bars give 149; other types mark the pointer as outside. Index -1 clears time
        /// info and, for non-normal types, the second chart child of the first container.
        /// </summary>
        public void canvas_MouseLeave()
        {
            InFoBox.IsOpen = false;
            mainControl.IsMoveView = true;
            if (itype == ContainerType.trend)
            {
                lineV.Visibility = System.Windows.Visibility.Hidden;
                lineH.Visibility = System.Windows.Visibility.Hidden;
                if (mainControl.TC_isNormalType)
                {
                    this.oldX = (long)canvas_crossLine.ActualWidth;
                    mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_ViewBarCount - 1);
                }
                else
                {
                    mainControl.TC_MOUSEIN = false;
                }
                mainControl.TC_ShowTimeInfo(-1);
                if (grid.Children.Count > 0 && !mainControl.TC_isNormalType)
                {
                    showInfoItem(false);
                    TechLineContainer tlc = grid.Children[0] as TechLineContainer;
                    if (tlc.M_Charts.Children.Count > 1)
                    {
                        TechInterface li = tlc.M_Charts.Children[1] as TechInterface;
                        if (li != null)
                        {
                            li.TC_ShowInfo(-1);
                        }
                    }
                }
            }
            else
            {
                // For other charts, mode 0 and single containers hide the crosshair and fall back
                // to the last visible bar, while mode -1 keeps the lines visible and only moves
                // the info to that bar.
                if (mainControl.TC_DrawLineType == 0 || itype == ContainerType.single)
                {

                    lineV.Visibility = System.Windows.Visibility.Hidden;
                    lineH.Visibility = System.Windows.Visibility.Hidden;
                    this.oldX = (long)canvas_crossLine.ActualWidth;
                    mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_ViewBarCount - 1);
                }
                else if (mainControl.TC_DrawLineType == -1)
                {
                    mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_ViewBarCount - 1);
                }
            }
        }

        /// <summary>
        /// Places the tooltip 10 pixels right of and below the pointer's screen position. Empty or
        /// whitespace text does not open it, and a tooltip that is already open stays open.
        /// </summary>
        void ShowInfo(string content)
        {
            if (InFoBox == null)
                InFoBox = new ToolTip();

            Point point = Mouse.GetPosition(this);
            Point point2 = this.PointToScreen(point);

            InFoBox.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            InFoBox.HorizontalOffset = point2.X + 10;
            InFoBox.VerticalOffset = point2.Y + 10;
            InFoBox.Content = content;
            if (!String.IsNullOrWhiteSpace(content))
                InFoBox.IsOpen = true;
        }

        /// <summary>
        /// Queued on the dispatcher; each container's foundation is cast to BaseControl, and a
        /// failed cast is logged for that container without stopping the others.
        /// </summary>
        private void setFoundation(bool isFoundation)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                foreach (UIElement uie in grid.Children)
                {
                    try
                    {
                        TechLineContainer tlc = uie as TechLineContainer;
                        if (tlc != null)
                        {
                            ((BaseControl)tlc.foundation).isFoundation = isFoundation;
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Low, this, new string[] { ex.StackTrace });
                    }
                }
            }));
        }

        /// <summary>
        /// The click handler is removed first so that, however many moves occur, it is attached at
        /// most once. In kline or normal layouts, positive modes and modes below -1 only set the
        /// foundation flag and leave the crosshair alone. Other non-trend charts move the
        /// horizontal line to the pointer, and the vertical line only in mode 0 or for single
        /// containers. Trend charts clear the foundation flag, enable the click tooltip, record the
        /// pointer index and refresh info.
        /// </summary>
        public void canvas_MouseMove()
        {
            this.MouseLeftButtonDown -= SetInfo_MouseLeftButtonDown;
            if (itype == ContainerType.kline || mainControl.TC_isNormalType)
            {
                if (mainControl.TC_DrawLineType > 0 || mainControl.TC_DrawLineType < -1)
                {
                    setFoundation(true);
                    return;
                }
            }
            Point point = Mouse.GetPosition(canvas_crossLine);
            if (itype != ContainerType.trend)
            {
                setFoundation(true);
                InFoBox.IsOpen = false;
                if (mainControl.TC_DrawLineType == 0 || itype == ContainerType.single)
                {
                    this.ttV.X = point.X;
                }
                this.ttH.Y = point.Y;
                return;
            }
            setFoundation(false);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(SetInfo_MouseLeftButtonDown);
            mainControl.IsMoveView = false;
            mainControl.ShowIdx = GetMouseIdx;
            this.ttH.Y = point.Y;
            oldX = (long)point.X;
            showInfo();
        }

        /// <summary>
        /// Shows the tooltip for the bar under oldX. While the button is held, each move refreshes
        /// it; releasing the button removes the move handler and closes it.
        /// </summary>
        void SetInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int idx = (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
            ShowInfo(mainControl.GetTechLineInfo(idx));
            this.MouseMove += new MouseEventHandler(SetInfo_MouseMoveButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(SetInfo_MouseLeftButtonUp);
        }

        void SetInfo_MouseMoveButtonDown(object sender, MouseEventArgs e)
        {
            int idx = (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
            ShowInfo(mainControl.GetTechLineInfo(idx));
        }


        void SetInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.MouseMove -= SetInfo_MouseMoveButtonDown;
            InFoBox.IsOpen = false;
        }

        /// <summary>
        /// Both crosshair lines always share one thickness.
        /// </summary>
        public void SetCrossThickness(double d)
        {
            lineV.StrokeThickness = d;
            lineH.StrokeThickness = d;
        }

        /// <summary>
        /// The first grid child is the first container, because it is added before any splitter or
        /// close button; an empty grid gives null.
        /// </summary>
        public TechLineContainer Get_techContainer()
        {
            if (grid.Children.Count > 0)
            {
                return (TechLineContainer)grid.Children[0];
            }
            return null;
        }
        #endregion

    }
}
