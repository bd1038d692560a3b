/*
 * Hosts one chart row: a Charts grid whose children are tech-line controls, plus side scale panels
 * and a strip of info-item headers. Init connects the row to the main, draw and tech-line
 * controllers and creates the background and foundation layers through CreateTechLine.
 * CreateTechLine parses a colon-separated descriptor, loads the named type by reflection, attaches
 * a matching scale and info items, registers the line with the main control and queues its first
 * draw. Lines come from drag-and-drop, from AddTechIndex, or from RestoreStatus, which replays the
 * per-row file that SaveStatus writes or falls back to default descriptors. Order tags dropped on
 * the chart go through CreateOrderTag, and the mouse handlers drive crosshair and info display in
 * trend mode. TC_Clear undoes the registrations and drops the controller references.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Controller;
using System.IO;

namespace TechLine.Container
{
    /// <summary>
    /// TechLineContainer.xaml 的互動邏輯
    /// </summary>
    public partial class TechLineContainer : UserControl
    {
        /// <summary>
        /// Base layers created in Init. The background's scale is registered as a main scale, and
        /// the first tech line added later reconfigures it. The foundation is redrawn with each new
        /// line when no change-view redraw is pending.
        /// </summary>
        public Foundation foundation;
        public Background background;
        /// <summary>
        /// Controllers supplied by Init and set to null again by TC_Clear. Nearly every handler
        /// reads them, so no member that uses them should run before Init or after TC_Clear.
        /// </summary>
        public TechLineControlInterface techcontrol;
        public MainControlInterface mainControl;
        public DrawControlInterface drawControl;

        /// <summary>
        /// Expose the XAML chart grid and hint label to callers outside the container.
        /// </summary>
        public Grid M_Charts { get { return Charts; } }
        public Label M_Label { get { return lblInfo;  } }

        /// <summary>
        /// Both fields are copied from the main control in Init. customFileName is part of the
        /// per-row save path. defaultTechline holds the fallback descriptors, which RestoreStatus
        /// splits on ';' and '`'.
        /// </summary>
        public string customFileName = "";
        public string defaultTechline = "";

        /// <summary>
        /// Stays -1 until assigned. Drag and mouse handlers compare it with the row stored on
        /// dragged order controls and use it to fetch this row's main scale.
        /// </summary>
        public int rowIndex = -1;
        /// <summary>
        /// The main control cast with as to MultiMainControl, so it is null for any other main
        /// control type. CreateTechLine and MouseMove read the technique map, the normal-type flag
        /// and the bar metrics through it.
        /// </summary>
        private MultiMainControl pMaminCtrl;
        /// <summary>
        /// Type code taken from the first info item's descriptor, refreshed each time an order drag
        /// enters the chart.
        /// </summary>
        private string techType1 = "";
        public bool m_isLeftScale;
        /// <summary>
        /// One entry per tech line that exposes info items. Each Tag holds the descriptor the line
        /// was created from. The drag checks, the only-one check and SaveStatus recover type and
        /// class name from it by splitting on ':'.
        /// </summary>
        public List<InfoItemContainer> techList = new List<InfoItemContainer>();
        /// <summary>
        /// Set before a line is created from a user drop or AddTechIndex. It makes CreateTechLine
        /// apply stored custom settings and show crosshair info, and the deferred draw callback
        /// resets it.
        /// </summary>
        private bool isDrop;
        /// <summary>
        /// MouseMove sets its Y to the snapped price position.
        /// </summary>
        public TranslateTransform ttH;

        public TechLineContainer()
        {
            InitializeComponent();
            
            // Default right scale width; Init replaces it with the configured width or zero.
            grid_R.Width = 65;
            // Mouse handlers are attached once here rather than in Init, and TC_Clear detaches
            // them.
            Charts.MouseMove += new MouseEventHandler(TechLineContainer_MouseMove);
            Charts.MouseLeave += new MouseEventHandler(TechLineContainer_MouseLeave);
            Charts.MouseEnter += new MouseEventHandler(TechLineContainer_MouseEnter);
            Charts.MouseLeftButtonUp += new MouseButtonEventHandler(TechLineContainer_MouseLeftButtonUp);
        }

        /// <summary>
        /// Must run before anything else touches the controllers. It also creates the two base
        /// layers, so the first line added afterwards finds exactly two children in Charts, which
        /// is the condition CreateTechLine uses to configure the background.
        /// </summary>
        public void Init(MainControlInterface mCtrl, DrawControlInterface dCtrl, TechLineControlInterface tCtrl)
        {
            mainControl = mCtrl;
            pMaminCtrl = mCtrl as MultiMainControl;
            drawControl = dCtrl;
            techcontrol = tCtrl;
            customFileName = mainControl.TC_customFileName;
            defaultTechline = mainControl.TC_defaultTechline;

            mainControl.TC_SetGlobalBinding(TechBorder, Border.BorderBrushProperty, GlobalSettingKey.ChartBorderColor);
           
            // Only one scale side is used. The chosen side gets the configured width and the
            // border-colour binding; the other gets zero width and is hidden or collapsed.
            if (!mainControl.TC_isLeftScalse)
            {
                mainControl.TC_SetGlobalBinding(ScaleBorder_R, Border.BorderBrushProperty, GlobalSettingKey.ChartBorderColor);
                grid_R.Width = mainControl.TC_ScalseWidth;
                grid_L.Width = 0;
                grid_L.Visibility = Visibility.Hidden;
            }
            else
            {
                m_isLeftScale = true;
                mainControl.TC_SetGlobalBinding(ScaleBorder_L, Border.BorderBrushProperty, GlobalSettingKey.ChartBorderColor);
                grid_R.Width = 0;
                grid_L.Width = mainControl.TC_ScalseWidth;
                grid_R.Visibility = Visibility.Collapsed;
            }

            // Worked example: '0:TechLine.Components.Base.Background' splits into two parts. Part
            // 1 contains a dot, so it becomes the class name. The assembly is loaded by its first
            // segment, 'TechLine', and the type is resolved by the full name. isInsert false
            // appends the control with Add.
            background = CreateTechLine("0:TechLine.Components.Base.Background", false) as Background;
            mainControl.TC_AddMainScale((BaseScale)background.TC_ScaleInterface);

            // Appended after the background and created hit-test visible. It is then the last
            // child, and later Insert calls keep it at the end.
            foundation = CreateTechLine("0:TechLine.Components.Base.Foundation", false, true) as Foundation;
            mainControl.TC_AddTechContainer(this);
            // Non-zero container types set the header row and the bottom row to the shifted
            // heights in all three grids. Type 0 keeps the XAML heights.
            if (techcontrol.itype != 0)
            {
                grid_M.RowDefinitions[0].Height = new GridLength(mainControl.TC_ShiftHeader);
                grid_R.RowDefinitions[0].Height = new GridLength(mainControl.TC_ShiftHeader);
                grid_L.RowDefinitions[0].Height = new GridLength(mainControl.TC_ShiftHeader);
                grid_M.RowDefinitions[2].Height = new GridLength(mainControl.TC_ShiftBottom);
                grid_R.RowDefinitions[2].Height = new GridLength(mainControl.TC_ShiftBottom);
                grid_L.RowDefinitions[2].Height = new GridLength(mainControl.TC_ShiftBottom);
            }
            // A line type above 0 switches to the pen cursor and -1 to the arrow. Any other value
            // leaves the cursor unchanged.
            foundation.TC_LineCommand(drawControl.TC_DrawLineType);
            if (drawControl.TC_DrawLineType > 0)
            {
                Charts.Cursor = Cursors.Pen;
            }
            else if (drawControl.TC_DrawLineType == -1)
            {
                Charts.Cursor = Cursors.Arrow;
            }
        }

        #region 移除技術線

        /// <summary>
        /// Tear-down runs in this order: detach the mouse handlers, unregister and close each line,
        /// clear the panels and info containers, then null the controller references. Init does not
        /// re-attach the mouse handlers, because the constructor is the only place that adds them.
        /// </summary>
        public void TC_Clear()
        {
            // Removing a newly created delegate works because delegates with the same target and
            // method compare equal.
            Charts.MouseMove -= new MouseEventHandler(TechLineContainer_MouseMove);
            Charts.MouseLeave -= new MouseEventHandler(TechLineContainer_MouseLeave);
            Charts.MouseEnter -= new MouseEventHandler(TechLineContainer_MouseEnter);
            Charts.MouseLeftButtonUp -= new MouseButtonEventHandler(TechLineContainer_MouseLeftButtonUp);
            // The foreach casts every child to BaseControl, so Charts must hold only BaseControl
            // children, the base layers included.
            foreach (BaseControl tech in Charts.Children)
            {
                Func.UnRegisterMessage(tech, mainControl.TC_GroupName);
                Func.UnRegisterMessage(tech, mainControl.TC_OrderMsg);
                tech.TC_ScaleInterface.TC_ClearView();
                mainControl.TC_RemoveComponent(tech);
                tech.TC_Close();
            }
            // Matches the TC_AddMainScale call made for the background in Init.
            mainControl.TC_RemoveMainScale((BaseScale)background.TC_ScaleInterface);
            Scales_R.Children.Clear();
            Scales_L.Children.Clear();
            Charts.Children.Clear();

            // Each info container is cleared before the list and the panel that shows them are
            // emptied.
            foreach (var item in techList)
            {
                item.TC_Clear();
            }
            techList.Clear();
            stackPanel_infoitem.Children.Clear();

            mainControl = null;
            drawControl = null;
            pMaminCtrl = null;
            techcontrol = null;
        }

        #endregion

        #region 增加技術線

        /// <summary>
        /// Acts only on order drags and only when an order control with a non-empty account exists.
        /// The type code comes from the first info item's descriptor. The crosshair and the
        /// main-scale info item appear only for type '0' on row 0; in every other case the
        /// crosshair is hidden.
        /// </summary>
        private void grid_line_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("OrderToCanvas"))//畫交易單時
            {
                if (mainControl.TC_OrderCtrl != null &&
                  mainControl.TC_OrderCtrl.TC_Account != "")
                {
                    ListBoxItem itmp = e.Data.GetData("OrderToCanvas") as ListBoxItem;
                    if (itmp.Tag != null)
                    {
                        if (techList.Count > 0)
                        {
                            InfoItemContainer tmpinfoItem = techList[0];
                            if (tmpinfoItem.Tag != null)
                            {
                                string sparam = tmpinfoItem.Tag.ToString();
                                techType1 = sparam.Split(':')[0];
                                if ((techType1 != "0")|| rowIndex != 0)
                                {
                                    techcontrol.showCross(false, false);
                                }
                                else {
                                    techcontrol.showCross(true, true);
                                    if (mainControl.TC_GetMainScale(rowIndex) != null)
                                    {
                                        mainControl.TC_GetMainScale(rowIndex).addInfoItem();
                                    }
                                }
                            }
                        }
                    }     
                }
            }
        }

        /// <summary>
        /// Reverses DragEnter for order drags. It refuses the drop, hides the crosshair, removes
        /// the scale info item and clears the time info by passing -1.
        /// </summary>
        private void grid_DragLeave(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("OrderToCanvas"))//畫交易單時
            {
                if (mainControl.TC_OrderCtrl != null &&
                    mainControl.TC_OrderCtrl.TC_Account != "")
                {
                    e.Effects = DragDropEffects.None;
                    techcontrol.showCross(false, false);
                    if (mainControl.TC_GetMainScale(rowIndex) != null)
                    {
                        mainControl.TC_GetMainScale(rowIndex).removeInfoItem();
                    }
                    mainControl.TC_ShowTimeInfo(-1);
                }
            }
        }

        /// <summary>
        /// Covers three cases. Indicator drags are accepted only when their type code matches the
        /// second info item. Order-item moves and other user-control drags are accepted only within
        /// their own row, and the dragged control follows the pointer vertically.
        /// </summary>
        private void grid_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AddToCanvas"))
            {
                ListBoxItem itmp = e.Data.GetData("AddToCanvas") as ListBoxItem;
                if (itmp.Tag != null)
                {
                    // Index 1 is compared, so the type check runs only when at least two lines
                    // have info items. Otherwise the effect stays as the drag system set it.
                    // Example: item tag '2:…' against a dragged '1:…' gives None.
                    if (techList.Count > 1)
                    {
                        InfoItemContainer tmpinfoItem = techList[1];
                        if (tmpinfoItem.Tag != null)
                        {
                            string stype = tmpinfoItem.Tag.ToString().Split(':')[0];
                            string sparam = itmp.Tag.ToString().Split(':')[0];
                            if (stype != sparam)
                            {
                                e.Effects = DragDropEffects.None;
                            }
                            else
                            {
                                e.Effects = DragDropEffects.Copy;
                            }
                        }
                    }
                }
            }
            else if (e.Data.GetDataPresent("OrderToMove"))
            {
                if (mainControl.TC_DragUserCtrl != null)
                {
                    // CreateOrderTag fills 'techline' and 'containerRow' on special order items.
                    // 'price' is read only when present, and the 'techline' entry is then used to
                    // reach its scale.
                    Dictionary<string, object> sparams = mainControl.TC_DragUserCtrl.Tag as Dictionary<string, object>;
                    if (sparams != null)
                    {
                        if (sparams.ContainsKey("containerRow"))
                        {
                            if ((int)sparams["containerRow"] != rowIndex)
                            {
                                e.Effects = DragDropEffects.None;
                            }
                            else
                            {
                                e.Effects = DragDropEffects.Copy;
                                Canvas.SetTop(mainControl.TC_DragUserCtrl, e.GetPosition(this).Y - 42);
                                // Price info is drawn at the pointer Y relative to this container,
                                // minus the header shift, so the value is in chart-area
                                // coordinates.
                                if (sparams.ContainsKey("price"))
                                {
                                    ((BaseControl)sparams["techline"]).TC_ScaleInterface.DrawInfo(e.GetPosition(this).Y - mainControl.TC_ShiftHeader, (TagItem)sparams["price"], true);
                                }
                            }
                        }

                    }
                }
            }
            else if (mainControl.TC_DragUserCtrl != null)
            {
                // In this branch the dragged control's Tag must itself be the row number, boxed as
                // an int.
                if ((int)mainControl.TC_DragUserCtrl.Tag != rowIndex)
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.Copy;
                    Canvas.SetTop(mainControl.TC_DragUserCtrl, e.GetPosition(this).Y - 48);
                }
            }
        }

        /// <summary>
        /// Indicator drops create a line with isDrop set. Order drops place an order tag at the
        /// drop point in Charts coordinates. After that the scale info and crosshair are cleared,
        /// even when the dragged item had no tag.
        /// </summary>
        private void grid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AddToCanvas"))
            {
                ListBoxItem itmp = e.Data.GetData("AddToCanvas") as ListBoxItem;
                if (itmp.Tag != null)
                {
                    isDrop = true;
                    CreateTechLine(itmp.Tag.ToString());
                }
            }
            else if (e.Data.GetDataPresent("OrderToCanvas"))//畫交易單時
            {
                if (mainControl.TC_OrderCtrl != null &&
                    mainControl.TC_OrderCtrl.TC_Account != "")
                {
                    ListBoxItem itmp = e.Data.GetData("OrderToCanvas") as ListBoxItem;
                    if (itmp.Tag != null)
                    {
                        isDrop = true;
                        CreateOrderTag(itmp.Tag.ToString(), e.GetPosition(Charts));
                        // Reset right away because an order tag never reaches the deferred draw
                        // callback that clears the flag for tech lines.
                        isDrop = false;
                    }   
                    if (mainControl.TC_GetMainScale(rowIndex) != null)
                    {
                        mainControl.TC_GetMainScale(rowIndex).DrawInfo(-1,null);
                    }
                    techcontrol.showCross(false, false);
                }
            }
        }

        /// <summary>
        /// Programmatic counterpart of an indicator drop. Marking the request as user-driven makes
        /// CreateTechLine apply stored custom settings.
        /// </summary>
        public void AddTechIndex(ListBoxItem item)
        {
            if (item != null)
            {
                if (item.Tag != null)
                {
                    isDrop = true;//指標通知
                    CreateTechLine(item.Tag.ToString());
                }
            }
        }

        #endregion
        
        #region 存取設定檔
        /// <summary>
        /// 儲存目前技術線狀態
        /// </summary>
        /// <param name="spath"></param>
        public void SaveStatus(string spath = "")
        {
            int srow = -1;
            // The row comes from the Grid.Row attached property, so the file name follows the
            // container's position. Row 2 with custom name 'A' gives spath + 'A2Tech.txt'.
            srow = Grid.GetRow(this);

            if (srow >= 0)
            {
                if(string.IsNullOrEmpty(spath))
                {
                    spath = Prop.AppUsersRootPath;
                }

                string path = string.Format("{0}{1}{2}{3}",
                    spath, 
                    customFileName,
                    srow,
                    "Tech.txt");

                if (path == "") { return; }

                try
                {
                    // The file is overwritten on each save. Only entries whose line exists are
                    // written, one descriptor per line.
                    using (StreamWriter file = new StreamWriter(path))
                    {
                        foreach (var item in techList)
                        {
                            string sparam = "";
                            if (item.m_techline != null)
                            {
                                sparam = item.m_techline.TC_GetParameter();
                                // Descriptors with more than three parts keep type, name and
                                // class, taking part 2 when it has a dot and part 3 otherwise,
                                // then append the current parameters. Shorter ones are rewritten
                                // as type:techName:part1:parameters. Both forms put the class in
                                // part 2, which CreateTechLine's third parsing branch reads when
                                // part 1 has no dot.
                                var tags = item.Tag.ToString().Split(':');
                                if (tags.Length > 3)
                                {
                                    string sname = tags[2];
                                    if (tags[2].IndexOf(".") < 0)
                                    {
                                        sname = tags[3];
                                    }
                                    string line = string.Format("{0}:{1}:{2}:{3}", tags[0],
                                                                                    tags[1],
                                                                                    sname,
                                                                                    sparam);
                                    file.WriteLine(line);
                                }
                                else//無額外參數設定
                                {
                                    string line = string.Format("{0}:{1}:{2}:{3}", tags[0], item.m_techline.TC_TechName, tags[1], sparam);
                                    file.WriteLine(line);
                                }
                            }
                        }

                        file.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Write failures are logged with the stack trace and not rethrown.
                    I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.StackTrace); 
                }
            }
        }

        /// <summary>
        /// 載入上一次開啟畫面的技術線狀態
        /// </summary>
        /// <param name="spath"></param>
        public void RestoreStatus(string spath = "")
        {
            int srow = -1;
            // Reads back the same file name SaveStatus produces for this row, so save and restore
            // must see the same spath and customFileName.
            srow = Grid.GetRow(this);
            if (srow >= 0)
            {
                //讀取名為"Tech.txt"的技術線
                if (string.IsNullOrEmpty(spath))
                {
                    spath = Prop.AppUsersRootPath;
                }

                string path = string.Format("{0}{1}{2}{3}",
                   spath,
                   customFileName,
                   srow,
                   "Tech.txt");
                if (path == "") { return; }
                bool isdef = true;
                
                // A saved file takes precedence. Each non-empty line is replayed through
                // CreateTechLine in file order.
                if (File.Exists(path))
                {
                    using (var reader = new StreamReader(path))
                    {
                        string line = null;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (!string.IsNullOrEmpty(line))
                            {
                                CreateTechLine(line);
                                isdef = false;
                            }
                        }
                        reader.Close();
                    }
                }
                else
                {
                    //讀取預設技術線
                    string[] arr = defaultTechline.Split(';');
                    // Default groups are split by ';' and the lines within a group by '`'. Rows
                    // above 0 use group row/2, so row 3 maps to group 1 and row 4 to group 2; row
                    // 0 uses group 0.
                    int cartrow = srow;
                    if (cartrow > 0)
                    {
                        cartrow = cartrow / 2;
                    }

                    // A group index beyond the list creates nothing and leaves isdef true. Inside
                    // range, isdef turns false even if every descriptor fails.
                    if (cartrow < arr.Count())
                    {
                        string[] arr2 = arr[cartrow].Split('`');
                        for (int i = 0; i < arr2.Count(); i++)
                        {
                            CreateTechLine(arr2[i]);
                        }
                        isdef = false;
                    }
                }

                // Row 0 falls back to group 0 when nothing was created. Splitting always yields at
                // least one group, and a missing file already used group 0, so this is reached
                // when the saved file exists but holds only empty lines.
                if (srow == 0 && isdef)
                {
                    string[] arr = defaultTechline.Split(';');
                    if (0 < arr.Count())
                    {
                        string[] arr2 = arr[0].Split('`');
                        for (int i = 0; i < arr2.Count(); i++)
                        {
                            CreateTechLine(arr2[i]);
                        }
                    }
                }
            }
            // The hint label is shown when no line produced an info item. It is hidden when the
            // first line reconfigures the background.
            if (techList.Count == 0)
            {
                lblInfo.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region 建立下單技術線
        /// <summary>
        /// sparam is 'button:type'. Without a main K-bar at index 0 nothing happens.
        /// </summary>
        public void CreateOrderTag(string sparam, Point putPoint)
        {
            string[] arr = sparam.Split(':');

            if (arr.Length < 2)
            {
                Func.SystemLogger(LogStatus.Debug, this, "CreateTechLine-Param Error!");
                return;
            }
            string btn = arr[0];
            string stype = arr[1];

            BaseControl techline = mainControl.TC_GetMainKBar(0);
            if (techline != null)
            {
                // Types other than '5' send a seven-part string to the order control: drop X and
                // Y, the K-bar's row, type, button, the main scale's order price, and the distance
                // from the drop point to the right edge of the K-bar canvas. Example: X = 300 on
                // an 800-wide canvas gives 500.
                if (stype != "5")//其他種類
                {
                    string tagsparam = string.Format("{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                                                    putPoint.X,
                                                    putPoint.Y,
                                                    techline.TC_row,
                                                    stype,
                                                    btn,
                                                    mainControl.TC_GetMainScale(techline.TC_row).TC_OrderPrice,//將K棒最後收盤價加入少傳送遠端查詢
                                                    (techline.Tech_Canvas.ActualWidth - putPoint.X));
                    mainControl.TC_OrderCtrl.TC_PlaceOrder(tagsparam, mainControl.TC_Symbol, 0);
                }
                else//特殊下單標籤
                {
                    // Type '5' builds an order item from the TechOrder2 assembly by reflection.
                    // Its Tag dictionary carries the K-bar and this row, and DragOver later uses
                    // these to confine moves to this row.
                    Type type = Assembly.Load("TechOrder2").GetType("TechOrder2.OrderItem");
                    if (type == null)
                    {
                        return;
                    }
                    try
                    {
                        UserControl userControl = Activator.CreateInstance(type) as UserControl;
                        Dictionary<string, object> dictParams = new Dictionary<string, object>();
                        dictParams.Add("techline", techline);
                        dictParams.Add("containerRow", rowIndex);

                        userControl.Tag = dictParams;

                        // Registration happens before the broadcast below, so the item is already
                        // registered under the group when 'Order:X:Y::type:button' is sent. That
                        // message leaves the third field empty where the other path puts the row.
                        Func.RegisterMessage(userControl, mainControl.TC_GroupName, false);
                        Func.RegisterMessage(userControl, mainControl.TC_OrderMsg, false);
                        string tagsparam = string.Format("Order:{0}:{1}:{2}:{3}:{4}",
                                                    putPoint.X,
                                                    putPoint.Y,
                                                    "",
                                                    stype,btn);
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Message, tagsparam, mainControl.TC_GroupName);//送去指標設定建立
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                    }
                }
            }
        }
        #endregion

        #region 建立技術線
        /// <summary>
        /// 建立指標
        /// </summary>
        /// <param name="line"></param>
        /// <param name="isInsert"></param>
        /// <param name="isHitVisible"></param>
        /// <returns></returns>
        public BaseControl CreateTechLine(string line, bool isInsert = true, bool isHitVisible = false)
        {
            // Returns null for a descriptor with fewer than two parts, an unresolved type, a type
            // that is not a BaseControl, or a line rejected by the type or only-one checks. After
            // a logged exception, whatever instance had already been created is returned.
            BaseControl techline = null;
            string[] arr = line.Split(':');

            if (arr.Length < 2)
            {
                Func.SystemLogger(LogStatus.Debug, this, "CreateTechLine-Param Error!");
                return techline;
            }

            try {


                string stype = arr[0];//0:基本 1:疊床架屋 2:趨勢 
                string sname = "";//名稱
                string setname = "";//是否名稱不同顯示
                string ssettings = "";//設定
                sname = arr[1];

                // Four descriptor layouts are recognised. With five parts, the name is part 1 and
                // the class is part 3, and settings are part 4 unless that part is the literal
                // 'null'.
                if (arr.Length == 5)
                {
                    setname = arr[3];
                    if (arr[4] != "null")
                    {
                        ssettings = arr[4];
                    }
                }
                else if (arr[1].IndexOf(".") > 0) {
                    setname = arr[1];
                    if (pMaminCtrl.TC_mapTechIndex.ContainsKey(stype + ":" + setname))
                    {
                        sname = pMaminCtrl.TC_mapTechIndex[stype + ":" + setname][1];
                    }
                    if (arr.Length > 2)
                    {
                        ssettings = arr[2];
                    }
                    
                }
                else if (arr[2].IndexOf(".") > 0)
                {
                    setname = arr[2];
                    if (arr.Length > 3)
                    {
                        ssettings = arr[3];
                    }
                }
                else
                {
                    // Otherwise the class is part 3, no settings are taken, and the display name
                    // is looked up in the map as above.
                    setname = arr[3];
                    if (pMaminCtrl.TC_mapTechIndex.ContainsKey(stype + ":" + setname))
                    {
                        sname = pMaminCtrl.TC_mapTechIndex[stype + ":" + setname][1];
                    }
                }
                // A backslash marks a file-loaded assembly. For 'Plugins\Lib.Comp.X', tmparr[0] is
                // 'Plugins\Lib', so Plugins\Lib.dll is loaded from the application root. setname2
                // becomes 'Lib.Comp.X' by cutting after the backslash and rejoining the remaining
                // segments. Names without a backslash load the assembly named by their first
                // segment.
                string[] tmparr = setname.Split('.');
                Assembly assem = null;
                string setname2 = setname;
                int findex = setname.IndexOf("\\");
                if (findex >= 0)
                {
                    Func.SystemLogger(LogStatus.Debug, this, "CreateTechLine-Param :" + Prop.AppRootPath + tmparr[0] + ".dll");
                    assem = Assembly.LoadFrom(Prop.AppRootPath + tmparr[0] + ".dll");
                    setname2 = tmparr[0].Substring(findex + 1);
                    for (int i = 1; i < tmparr.Count(); i++)
                    {
                        setname2 += "." + tmparr[i];
                    }
                }
                else
                {
                    assem = Assembly.Load(tmparr[0]);
                }
                Type thyType = null;
                //技術線參數
                if (isDrop)
                {
                    string stemp = stype+":"+sname+":"+setname2;
                    if (mainControl.TC_MapCustSetting.ContainsKey(stemp))
                    {
                        ssettings = mainControl.TC_MapCustSetting[stemp];
                    }
                }

                thyType = assem.GetType(setname2);

                if (thyType == null)
                {
                    return techline;
                }

               
                techline = Activator.CreateInstance(thyType) as BaseControl;

                if (techline != null)
                {
                    techline.TC_TechName = sname;
                    techline.ChartType = int.Parse(stype);
                    // Applies only when exactly two children exist, that is, for the first line
                    // after Init's base layers. The background takes the line's chart type and
                    // settings and hides the hint label. This runs before the rejection checks
                    // below.
                    if (Charts.Children.Count == 2)//根據技術線判斷圖表是否為百分比,預設格局為line指標則需為百分比
                    {
                        lblInfo.Visibility = Visibility.Hidden;
                        background.ChartType = techline.ChartType;
                        background.TC_ScaleInterface.TC_SetComponent(techline.ChartType, ssettings);
                        if (techline.ChartType < CHART_TYPE.INDICATOR && mainControl.TC_Symbol != "")
                        {
                            // Decimal places come from the tick value's text. For '0.05', 4 − 1 −
                            // 1 = 2. Price charts always take this count; other types below
                            // INDICATOR only raise it. A tick without a dot resets it to 0.
                            string s = string.Format("{0}",mainControl.TC_GetTickValue);
                            if (s.IndexOf(".") != -1)
                            {
                                int tp = s.Length - s.IndexOf(".") - 1;
                                if (techline.ChartType == CHART_TYPE.PRICE || tp > background.DecimalCnt)
                                {
                                    background.DecimalCnt = tp;
                                }
                            }
                            else
                            {
                                background.DecimalCnt = 0;
                            }
                        }
                    }

                    // Every line in a container must share the first info item's type code; a
                    // mismatch returns null. Lines flagged only-one are also rejected when their
                    // class name matches any existing entry. In both cases the instance is
                    // discarded before it gets a scale or is added to Charts.
                    if (techList.Count > 0)//如果為只能有一個指標,判斷是否為同型指標
                    {
                        string scharttype = techList[0].Tag.ToString().Split(':')[0];
                        if (stype != scharttype)
                        {
                            return null;
                        }
                        else if (techline.TC_IsOnlyOne)
                        {
                            // Existing class names are normalised before comparing. Part 2 is used
                            // when it has a dot. Otherwise part 3 is used for descriptors over
                            // four parts and part 1 for shorter ones. A dotted name lacking
                            // '.Components' gets it inserted before the first dot, so 'Lib.X'
                            // becomes 'Lib.Components.X'.
                            foreach (var item in techList)
                            {
                                string[] arr4 = item.Tag.ToString().Split(':');
                                string aname = arr4[2];
                                int findex2 = aname.IndexOf(".");
                                if (findex2 < 0)
                                {
                                    if (arr4.Length > 4)
                                    {
                                        aname = arr4[3];
                                    }
                                    else//國外版技術線
                                    {
                                        aname = arr4[1];
                                    }
                                }
                                else if (aname.IndexOf(".Components") < 0 && findex2 > 0)
                                {
                                    aname = aname.Insert(findex2, ".Components");
                                }
                                if (setname == aname)
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    // The row and the main control are set before the info items and scale are
                    // built, since both depend on them.
                    techline.TC_row = Grid.GetRow(this);
                    techline.SetMainControl(mainControl);
                    techline.IsHitTestVisible = isHitVisible;
                    // Non-single containers wrap the line's info items in an InfoItemContainer
                    // whose Tag keeps the original descriptor. That descriptor is what SaveStatus
                    // and the drag checks later parse.
                    if (techcontrol.itype != ContainerType.single)
                    {
                        var list = techline.TC_GetInfoItemList();
                        if (list != null)
                        {
                            InfoItemContainer cnter = new InfoItemContainer(this,techline);
                            cnter.Tag = line;
                            cnter.btn_close.Tag = techline;
                            cnter.btn_close.Style = Func.GetResource("InfoSettingButton") as Style;
                            cnter.btn_close.Width = mainControl.TC_ShiftBottom-1;
                            cnter.Height = 18;
                            cnter.btn_close.Height = 16;
                            //key盤下移除按鈕
                            if (techline is KBar || techcontrol.itype == ContainerType.trend && techline is Avg && !pMaminCtrl.TC_isNormalType)
                            {
                                cnter.btn_close.IsHitTestVisible = false;
                                stackPanel_infoitem.Children.Clear();
                                var list2 = techline.getDateInfoItem(0);
                                if (list2 != null)
                                {
                                    foreach (var item in list2)
                                    {
                                        item.text_title.Text = "";
                                        item.Height = 16;
                                        stackPanel_infoitem.Children.Add(item);
                                    }
                                }
                            }
                            foreach (var item in list)
                            {
                                // Kline containers and normal-type main controls bind item titles
                                // to the main control; other containers use the simple title
                                // style.
                                if (techcontrol.itype == ContainerType.kline || pMaminCtrl.TC_isNormalType)
                                {
                                    item.SetTitleBinding(mainControl);
                                }
                                else {
                                    item.SetTitleStyle("SimpleTitle");
                                }
                                cnter.item_panel.Children.Add(item);
                            }
                            stackPanel_infoitem.Children.Add(cnter);
                            techList.Add(cnter);
                        }
                    } else if (this.rowIndex == 0) {
                        techline.IsHitTestVisible = true;
                    }

                    // A companion type named class + '_Scale' in the same assembly supplies the
                    // scale. When it is absent, a plain BaseScale is used. The scale goes to the
                    // side panel chosen in Init.
                    thyType = assem.GetType(setname2 + "_Scale");
                    {


                        BaseScale scale = null;

                        if (thyType != null)
                        {
                            scale = Activator.CreateInstance(thyType) as BaseScale;
                        }
                        else
                        {
                            scale = new BaseScale();
                        }

                        if (scale != null)
                        {
                            scale.TC_row = Grid.GetRow(this);
                            scale.mainCtrl = this.mainControl as MultiMainControl;
                            scale.TC_SetComponent(int.Parse(stype), ssettings);
                            scale.IsHitTestVisible = false;
                            scale.TC_Container = techcontrol.itype;
                            if (!mainControl.TC_isLeftScalse)
                            {
                                Scales_R.Children.Add(scale);
                            }
                            else
                            {
                                Scales_L.Children.Add(scale);
                            }
                            techline.TC_ScaleInterface = scale;
                        }
                        //一般技術線不顯示 不需賦值TC_Container
                        if (pMaminCtrl.TC_isNormalType)
                        {
                            // Normal-type main controls force the kline container on every line,
                            // whatever this container's type.
                            techline.TC_Container = ContainerType.kline;
                        }
                        else {
                            techline.TC_Container = techcontrol.itype;
                        }
                        techline.TC_SetComponent(ssettings);
                        // Insert at Count − 1 keeps the current last child, the foundation after
                        // Init, above new lines. isInsert false appends instead.
                        if (isInsert)
                        {
                            Charts.Children.Insert(Charts.Children.Count - 1, techline);
                        }
                        else
                        {
                            Charts.Children.Add(techline);
                        }
                        this.mainControl.TC_AddComponent(techline);

                        //將每個techline獨立而不以grid做為控管，所以事件註冊加在這,下單通知由容器因為只有一個滑鼠事件來觸發
                        Func.RegisterMessage(techline, mainControl.TC_GroupName, false);

                        // K-bars are also registered as main K-bars, which CreateOrderTag later
                        // reads at index 0.
                        if (techline is KBar)
                        {
                            mainControl.TC_AddMainKBar(techline);
                        }
                        // Drawing is queued only when data exists. ContextIdle runs after pending
                        // layout and render work, so the inserted line is already measured when it
                        // draws. With no data, this callback and its isDrop reset do not run.
                        if (mainControl.TC_DataList_All.Count != 0)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                {
                                    mainControl.TC_SetTechData(techline, true);//重繪資料
                                    mainControl.TC_SetViewLimit(techline, true);
                                    //當要繪的線有改變時
                                    if (mainControl.TC_changeViews > 0)
                                    {
                                        // A pending change-view count triggers the main control's
                                        // redraw of changed views instead of drawing only this
                                        // line and the foundation.
                                        mainControl.TC_DrawChangeViews();
                                    }
                                    else
                                    {
                                        techline.TC_DrawTech();
                                        foundation.TC_DrawTech();
                                    }
                                    // isDrop is read when the callback runs, not when it was
                                    // queued, because the lambda reaches the field through this.
                                    if (isDrop)//叉線中心
                                    {
                                        if (this.techcontrol.itype == ContainerType.kline || pMaminCtrl.TC_isNormalType)
                                        {
                                            techline.TC_ShowInfo(techcontrol.GetMouseIdx);
                                        }
                                    }
                                    isDrop = false;
                                }));
                        }
                    }
                }
            }catch(Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }

            return techline;
        }

        #endregion

        #region 是否顯示options
        /// <summary>
        /// Hidden rather than Collapsed keeps the panel's layout space, so the chart does not shift
        /// when options toggle.
        /// </summary>
        public void showInfoItem(bool isVisible)
        {
            if (isVisible)
            {
                stackPanel_infoitem.Visibility = Visibility.Visible;
            }
            else
            {
                stackPanel_infoitem.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region 事件處理
        public void TechLineContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            techcontrol.canvas_MouseEnter();
            // Trend containers with line drawing off (-1) add the scale info item. They then
            // broadcast 1 under 'DAYTRENDMOUSEIN' plus the main control's hash code, which makes
            // the message name specific to that main control.
            if (techcontrol.itype == ContainerType.trend && drawControl.TC_DrawLineType == -1)
            {
                BaseScale scale = mainControl.TC_GetMainScale(rowIndex);
                if (scale != null)
                {
                    scale.addInfoItem();
                }
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Message, 1, "DAYTRENDMOUSEIN" + mainControl.TC_HashCode);
            }
        }

        public void TechLineContainer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A None cursor marks delete mode. Assigning TC_ViewsCount its own value runs its
            // setter again without changing the count.
            if (Charts.Cursor == Cursors.None && mainControl != null)//刪除技術線
            {
                mainControl.TC_ViewsCount = mainControl.TC_ViewsCount;
            }
        }

        public void TechLineContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            techcontrol.canvas_MouseLeave();
            // Mirrors MouseEnter. It removes the scale info item, clears info on the second chart
            // child with index -1, and broadcasts 0 under the same message name.
            if (techcontrol.itype == ContainerType.trend && drawControl.TC_DrawLineType == -1)
            {
                BaseScale scale = mainControl.TC_GetMainScale(rowIndex);
                if (scale != null)
                {
                    scale.removeInfoItem();
                }
                if (Charts.Children.Count > 1)
                {
                    TechInterface foundScale = Charts.Children[1] as TechInterface;
                    if (foundScale != null)
                    {
                        foundScale.TC_ShowInfo(-1);
                    }
                }
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Message, 0, "DAYTRENDMOUSEIN" + mainControl.TC_HashCode);
            }
        }

        public void TechLineContainer_MouseMove(object sender, MouseEventArgs e)
        {
            techcontrol.canvas_MouseMove();
            if (techcontrol.itype == ContainerType.trend && drawControl.TC_DrawLineType == -1)
            {
                #region show 交叉線資訊
                Point ptmp = Mouse.GetPosition(this);
                BaseScale scale = mainControl.TC_GetMainScale(rowIndex);
                if (scale != null)
                {
                    // Bar index is pointer X divided by bar width plus the first visible bar. X =
                    // 130 with width 10 and view index 100 gives 113. Indexes past the data fall
                    // back to drawing info at the raw pointer Y.
                    int idx = (int)(ptmp.X / pMaminCtrl.TC_BarWidth) + pMaminCtrl.TC_ViewBarIndex;
                    if (pMaminCtrl.TC_DataList_All.Count > idx)
                    {
                        string myReturnTag = "";
                        // The bar's open and close, each divided by 1e10, let the scale return a
                        // snapped Y and a tag string. NaN falls back to the pointer Y. Otherwise
                        // the header shift is added back before moving ttH and drawing info.
                        double yTop = scale.GetYcoordinate(
                            ptmp.Y - mainControl.TC_ShiftHeader,
                            pMaminCtrl.TC_DataList_All[idx].Open / 1e10,
                            pMaminCtrl.TC_DataList_All[idx].Close / 1e10,
                        ref myReturnTag);
                        yTop = double.IsNaN(yTop) ? ptmp.Y : yTop + mainControl.TC_ShiftHeader;
                        scale.DrawInfo(yTop - mainControl.TC_ShiftHeader, ref myReturnTag);
                        ttH.Y = yTop;
                    }
                    else {
                        scale.DrawInfo(ptmp.Y - mainControl.TC_ShiftHeader);
                    }
                }
                // Pointer X is broadcast on every move in trend mode, whether or not a bar was
                // found.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Message, ptmp.X, "DAYTRENDMOUSEMOVE");
                #endregion
            }
        }

        #endregion
    }
}
