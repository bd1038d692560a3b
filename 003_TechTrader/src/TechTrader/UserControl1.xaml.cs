/*
 * Manages a tabbed set of chart controls (TechControl), one per symbol or symbol pair, together
 * with the toolbar actions around them: period choice, drawing tools, colours, saving and loading
 * layouts, popping charts out into windows, and an order panel. Framework messages arrive in
 * OnFrameworkMessageEx. A symbol request there either selects the tab already mapped in
 * symbolTabMap or builds a new one through addTabItem or subMultiSymbol. techlist is kept
 * index-for-index with TechTab.Items, and the last tab item is always the "add" tab. Every insert,
 * removal or reorder updates both collections together, and isAddTab is raised while the code
 * changes the selection itself so the selection handlers stay quiet. Layout is written by
 * saveParam as comma lists in app common properties, read back in InitCtrl, and rebuilt by
 * LoadTabInfo when the control loads. Requests that arrive before loading and the quote connection
 * finish are held in s_tmpSymbol or m_msglist and replayed later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;
using TCoreAPI;
using TechLine;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Controller;
using TechLine.DrawLine;
using TechOrder2;
using TechOrder2.OrderLine;
using static I4Framework.Define;
using I4Framework.Utilities;
using ProductSelector2;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.MessageBox;
using Binding = System.Windows.Data.Binding;
using ComboBox = System.Windows.Controls.ComboBox;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using ValueToPriceConverter = TechLine.Components.Base.ValueToPriceConverter;
using DataTable = System.Data.DataTable;
using Label = System.Windows.Controls.Label;
using MessageBoxImage = System.Windows.MessageBoxImage;
using System.Windows.Threading;
using I4Framework;
using DradaRen.AlgoStars.ByQuavevia;
namespace TechTrader
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Created in InitCtrl before anything else uses it. It supplies the message topic names,
        /// symbol name lookup, the global settings table and the shared drawing state that the
        /// toolbar handlers read and write.
        /// </summary>
        private TechLine.Controller.MultiMainControl mainControl;            //主控制Controller
        /// <summary>
        /// Stays null unless main_usercontrol_Loaded creates it. Most order handlers return early
        /// when it is null.
        /// </summary>
        private TechOrder2.OrderControl orderCtrl;                         //下單Controller
        /// <summary>
        /// Set in main_usercontrol_Loaded to the parent Window, or to Prop.MainWindow when this
        /// control is hosted inside something else. Dialogs use it as their owner, and ChangeTitle
        /// and popTechWindow read its Title.
        /// </summary>
        private System.Windows.Window mainWindow;

        /// <summary>
        /// One popup shared by the tick and volume period pickers and the colour pad. Its m_type
        /// records which of them was set up last, so placement is only reset when the popup
        /// switches purpose.
        /// </summary>
        private myPopup m_Popup = new myPopup();
        /// <summary>
        /// Settings dialog, created on first use in btn_setting_Click. Its Deactivated event runs
        /// saveParam, which keeps chart settings saved whenever the dialog loses focus.
        /// </summary>
        private myWindow m_window;

        private TechPeriodControl m_Period;                                          //歷史週期下拉選單 
        private TechSettingControl m_setting;                                        //商品圖表設定下拉選單
        /// <summary>
        /// Period picker embedded in the add/edit symbol dialog. After the dialog closes, its
        /// m_type, m_minute_interval and m_day_count_minK decide the period of the new or edited
        /// chart.
        /// </summary>
        private TechTypeControl m_typeCtrl;
        private MainWindow m_newChar;                                                //商品新增下拉選單
        /// <summary>
        /// Maps a chart key (a symbol, or "symbol1;symbol2" for pair charts) to its tab, so a
        /// repeated request selects the existing tab instead of opening a duplicate. Entries are
        /// removed when a tab closes and re-keyed when a tab's symbol is edited.
        /// </summary>
        private Dictionary<string, TabItem> symbolTabMap = new Dictionary<string, TabItem>();
        /// <summary>
        /// Maps each drawing-tool type number from TC_LoadLineList to a type name string.
        /// btn_drawLine_Click uses the name to create the drawing class by reflection the first
        /// time a chart needs it.
        /// </summary>
        private Dictionary<int, string> mapLine = new Dictionary<int, string>();
        /// <summary>
        /// Docked charts in tab order. Index i here is the chart shown by TechTab.Items[i]; the
        /// trailing add tab has no entry.
        /// </summary>
        private List<TechControl> techlist = new List<TechControl>();
        /// <summary>
        /// Charts moved out into their own windows by popTechWindow. saveParam still saves them,
        /// numbered after the docked charts.
        /// </summary>
        private List<TechControl> poptechlist = new List<TechControl>();
        private ColorCanvas colorpad = new ColorCanvas();
        private FormulaTool formulaTool;

        /// <summary>
        /// Bound two-way through a Binding to the orderVisible toggle in main_usercontrol_Loaded,
        /// taken from the global "Order_Canvas" boolean setting.
        /// </summary>
        private TechLine.Components.Base.BaseProperty<bool> m_visible;
        /// <summary>
        /// Created at the end of main_usercontrol_Loaded with a 3 second interval. btn_reload_Click
        /// starts it and timer_Tick re-enables the reload button.
        /// </summary>
        DispatcherTimer timer = null;
        /// <summary>
        /// Tab that popTechWindow will detach. Set by the drag handler and by the double-click
        /// handler.
        /// </summary>
        TabItem m_DragTabItem = null;
        /// <summary>
        /// Cursor built from a snapshot of the dragged chart. DragSource_GiveFeedback shows it
        /// during the drag.
        /// </summary>
        private Cursor my_cursor = null;
        /// <summary>
        /// Number of saved tabs, from "TechLineTabCount" or from the first line of a loaded layout
        /// file. LoadTabInfo rebuilds this many entries.
        /// </summary>
        private int m_count = 0;
        /// <summary>
        /// Tab index to select after LoadTabInfo has rebuilt the tabs.
        /// </summary>
        private int m_tabIdx = 0;
        /// <summary>
        /// Message group this instance listens to for symbol changes. MainWindow_Closing
        /// unregisters it.
        /// </summary>
        private string m_GroupName = "";

        /// <summary>
        /// Current mouse mode: -1 crosshair, -2 plain mouse, and positive values are drawing-tool
        /// types. Saved as "TechTradeMouseType" and restored to a chart after the freehand tool
        /// (type 7) ends.
        /// </summary>
        public int m_lineType = -1;
        /// <summary>
        /// Period type shared by the symbol and period handlers: 4 minutes, 0 day, 1 week, 2 month,
        /// matching getDefaultDays and the order of cboMinsType.
        /// </summary>
        private int m_type = 4;
        /// <summary>
        /// Minute interval used when m_type is 4. changeSymbol and subMultiSymbol set it from
        /// message fields.
        /// </summary>
        private int m_interval = 1;
        /// <summary>
        /// This field and the strings below hold comma lists saved per tab, read in InitCtrl or
        /// from a layout file. LoadTabInfo splits them and applies entry i to tab i.
        /// </summary>
        private string m_time_interval = "";
        private string m_multi_symbol = "";

        private string m_symbol = "";
        private string m_symbolList = "";//當初儲存商品代碼+價格檔行數
        private string m_rowcountList = "";//當初儲存商品代碼+視窗大小
        private string m_datacount = "";
        private string m_symbolKind = "";
        private string m_exchange = "";
        private string m_timeType = "";
        /// <summary>
        /// Minute choices for cboMinsType. Combo index i below its Count picks minsList[i] minutes.
        /// Indexes 8, 9 and 10 are day, week and month, which is period type index minus 8.
        /// </summary>
        private List<int> minsList = new List<int>();
        /// <summary>
        /// Parameters of an I4_APP_RUN request that arrived before the control was loaded and
        /// connected. Replayed on QuoteConnect or in main_usercontrol_Loaded.
        /// </summary>
        private string[] m_msglist = null;
        /// <summary>
        /// Raised while code adds, moves or re-periods tabs, so TechTab_SelectionChanged,
        /// cboMinsType_SelectionChanged and changePerid do not act on those programmatic selection
        /// changes.
        /// </summary>
        private bool isAddTab = false;
        /// <summary>
        /// True for the constructor that takes a group name, and set again in
        /// main_usercontrol_Loaded. While true, order account updates and isActiveTab are ignored.
        /// </summary>
        private bool isHideOrder = false;
        /// <summary>
        /// Set at the end of the main try block in main_usercontrol_Loaded. QuoteConnect only
        /// replays pending requests once this is true.
        /// </summary>
        private bool isLoad = false;
        /// <summary>
        /// Set on the first "QuoteConnect" status message. Symbol name lookups are only attempted
        /// after this.
        /// </summary>
        private bool isConnect = false;
        /// <summary>
        /// Blocks a second drag from starting while DoDragDrop is still running.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// Set by TabItem_Drop when the drag ends on a tab of this control. If it stays false, the
        /// dragged chart is popped out into a window.
        /// </summary>
        private bool dropInSelf = false;

        /// <summary>
        /// Folder prefix given to charts created while LoadChart_Click rebuilds a saved layout.
        /// Empty at all other times.
        /// </summary>
        private string s_loadPath = "";
        /// <summary>
        /// Symbol that arrived before it could be opened. Cleared only after its name resolves and
        /// the tab is added.
        /// </summary>
        private string s_tmpSymbol = "";
        /// <summary>
        /// Localised prefix for the order report window title. The account number and name are
        /// appended to it.
        /// </summary>
        private string s_reportTitle = "";

        /// <summary>
        /// Default constructor. Besides the symbol-change group, it subscribes to the pop-window
        /// topic and to quote status changes. InitCtrl must run first because the status topic name
        /// comes from mainControl.
        /// </summary>
        public UserControl1()
        {
            InitCtrl();

            // formulaTool is created here once. UserControl1_Deactivated disposes it.
            if(formulaTool == null)
            {
                formulaTool = new FormulaTool();
            }

            m_GroupName = "I4_ChangeSymbol";
            Func.RegisterMessage(this, m_GroupName);
            Func.RegisterMessage(this, "TopicForPopWindow");
            Func.RegisterMessage(this, mainControl.TC_StatusChange);
            mainControl.subTopic();
        }

        /// <summary>
        /// Constructor for use without the order panel. It registers only the given group, or
        /// "ChangeSymbol" when that is empty, in addition to what InitCtrl registers. The
        /// status-change and pop-window topics are not registered by this constructor.
        /// </summary>
        public UserControl1(string strGroupName)
        {
            this.isHideOrder = true;
            InitCtrl();
            OrderPanel.Visibility = Visibility.Collapsed;
            if (string.IsNullOrEmpty(strGroupName))
            {
                m_GroupName = "ChangeSymbol";                
            }
            else
            { 
                m_GroupName = strGroupName; 
            }
            Func.RegisterMessage(this, m_GroupName);
        }

        /// <summary>
        /// Shared setup for both constructors. InitializeComponent has to come first so the named
        /// controls exist, and mainControl has to exist before its order topic name is registered.
        /// It reads every saved per-tab list, and fills cboMinsType with 8 minute entries followed
        /// by Day, Week and Month, 11 items in all.
        /// </summary>
        private void InitCtrl()
        {
            InitializeComponent();
            Func.RegisterMessage(this, "I4_APP_RUN");

            mainControl = new MultiMainControl("Chart");
            PreviewKeyDown += UserControl1_PreviewKeyDown;
            MouseMove += mouse_move;
            // Closing the main window runs MainWindow_Closing, which saves the layout and
            // unregisters the message groups.
            Prop.MainWindow.Closing += MainWindow_Closing;

            IsVisibleChanged += UserControl1_IsVisibleChanged;

            // A missing or non-numeric tab count leaves m_count at 0, so LoadTabInfo restores
            // nothing.
            int.TryParse(Func.GetAppCommonProperty("TechLineTabCount", "0").ToString(), out m_count);
            m_symbolList = Func.GetAppCommonProperty("TechTradeSymbolList", "").ToString();
            m_rowcountList = Func.GetAppCommonProperty("TechTradeRowCountList", "").ToString();
            m_datacount = Func.GetAppCommonProperty("TechTradeDataCount", "").ToString();
            m_symbolKind = Func.GetAppCommonProperty("TechTradeSymbolKind", "").ToString();
            m_exchange = Func.GetAppCommonProperty("TechTradeExchange", "").ToString();
            m_timeType = Func.GetAppCommonProperty("TechTradeTimeType", "").ToString();
            m_time_interval = Func.GetAppCommonProperty("TechTradeTimeInterval", "").ToString();
            // Unlike the tab count, this uses int.Parse, so a stored value that is not an integer
            // throws here.
            m_tabIdx = int.Parse(Func.GetAppCommonProperty("TechTradeTabIndex", "0").ToString());
            m_multi_symbol = Func.GetAppCommonProperty("TechTradeMultiSymbol", "").ToString();

            Func.RegisterMessage(this, mainControl.TC_OrderMsg);
            
            m_Popup.m_parent = this;
            cboAccount.cboAccount.SelectionChanged += cboAccount_SelectionChanged;
            TechTab.Drop += TabItem_Drop;
            s_reportTitle = Func.GetResource("TechTrader.k45").ToString() + " - ";

            // The order here fixes the combo indexes: 1 minute is index 0 and 60 minutes is index
            // 7.
            minsList = new List<int>() { 1, 2, 3, 5, 10, 15, 30, 60 };
            var minName = Func.GetResource("TechTrader.k17", "Mins");
            foreach(var item in minsList)
            {
                cboMinsType.Items.Add(string.Format("{0} {1}", item, minName));
            }
            var name = Func.GetResource("TechTrader.k18", "Day");
            cboMinsType.Items.Add(string.Format("{0} {1}", 1, name));
            minName = Func.GetResource("TechApp.UserControl1.k04", "Week");
            cboMinsType.Items.Add(string.Format("{0} {1}", 1, minName));
            minName = Func.GetResource("TechApp.UserControl1.k05", "Month");
            cboMinsType.Items.Add(string.Format("{0} {1}", 1, minName));

            //加號
            tabItem_add.ApplyTemplate();
            // ApplyTemplate above makes the add tab's template exist, so FindName can return its
            // button. Clicking that button opens the new-symbol dialog.
            var addButton = tabItem_add.Template.FindName("AddButton", tabItem_add) as Button;
            addButton.Click += btn_find_Click;

            colorPicker.SelectedColorChanged += colorPicker_SelectedColorChanged;
            colorPicker.AvailableColors = TempColors.GetAvailableColorList();
            colorPicker.StandardColors = TempColors.GetStandardColorList();
            // Chart grid and the optional period buttons start hidden. AddTechLine_Click toggles
            // the grid, and the tick button is shown in main_usercontrol_Loaded when "ShowTick" is
            // "1".
            gridChart.Visibility = Visibility.Collapsed;
            btn_VolumeType.Visibility = Visibility.Collapsed;
            btn_TickType.Visibility = Visibility.Collapsed;
            btn_weekType.Visibility = Visibility.Collapsed;
            btn_dayType.Visibility = Visibility.Collapsed;
            btn_Detail.Visibility = Visibility.Collapsed;
        }

        #region change event
        /// <summary>
        /// Runs when the settings dialog loses focus: saves the whole layout, then disposes the
        /// formula tool.
        /// </summary>
        private void UserControl1_Deactivated(object sender, EventArgs e)
        {
            saveParam();
            if(formulaTool != null)
            {
                formulaTool.Dispose();
            }
        }

        /// <summary>
        /// When this control is hidden, the shared popup is closed and the symbol and settings
        /// dialogs are hidden, so they do not stay on screen without their host.
        /// </summary>
        private void UserControl1_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                if (m_Popup.IsOpen)
                    m_Popup.IsOpen = false;
                if (m_newChar != null)
                    m_newChar.Visibility = Visibility.Hidden;
                if (m_window != null)
                    m_window.Visibility = Visibility.Hidden;
            }
        }

        #region I4QuoteChanged
        /// <summary>
        /// Single entry point for framework messages; it branches on the group name. Symbol
        /// requests are only applied when the control is ready, otherwise they are stored for
        /// later.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string GroupName = Group as string;
            if (GroupName == mainControl.TC_OrderMsg)
            {
                // Account lists are refreshed only when the order panel is in use and the message
                // text starts with "AccountUpdate".
                if (!this.isHideOrder && MsgData.ToString().StartsWith("AccountUpdate"))
                {
                    var accList = orderCtrl.TC_getAccountList;
                    cboAccount.setAccount(accList);
                }
            }
            else if (Group.ToString() == "I4_APP_RUN")//從外部開啟協助控制
            {
                // Parameters from an external launch. Until the control has loaded and the quote
                // connection is up, they are kept in m_msglist instead of being applied.
                string[] paramAry = MsgData as string[];
                Func.SystemLogger(LogStatus.Normal, this, new string[] { "run-" + string.Join(":", paramAry) });
                if (!isLoad || !isConnect)
                {
                    m_msglist = paramAry;
                }
                else
                {
                    changeSymbol(paramAry);
                }
            }
            else if (GroupName == mainControl.TC_StatusChange)
            {
                // On the first quote connection, the control publishes the ready topic if it has
                // already loaded. A pending symbol is opened only once its name resolves;
                // otherwise it stays in s_tmpSymbol. Any held launch parameters are then replayed.
                if (MsgData.ToString().StartsWith("QuoteConnect"))//QUOTE連線建立
                {
                    Func.SystemLogger(LogStatus.Normal, this, new string[] { "QuoteConnect:" + s_tmpSymbol });
                    isConnect = true;
                    if (isLoad)
                    {
                        var ready = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                        mainControl.PublicTopic(ready, 0, "Ready");
                        if (!string.IsNullOrEmpty(s_tmpSymbol))
                        {
                            string reval = FindSymbolName(s_tmpSymbol);
                            if (!string.IsNullOrEmpty(reval))
                            {
                                m_symbol = s_tmpSymbol;
                                s_tmpSymbol = "";
                                // m_type still holds the value from the last changeSymbol or
                                // period choice, so the new tab uses that period.
                                addSymbol(reval, m_type);
                            }
                        }
                        if(m_msglist != null && m_msglist.Length > 0)
                        {
                            changeSymbol(m_msglist);
                        }
                    }
                }
            }
            else if ((!string.IsNullOrEmpty(m_GroupName) && GroupName == m_GroupName) 
                || GroupName == "i3SendTopic")//商品異動
            {
                // Symbol broadcasts are ignored while this control is not visible.
                if (!IsVisible) return;

                try
                {
                    TCoreAPI.DataObject sd_send = MsgData as TCoreAPI.DataObject;
                    Func.SystemLogger(LogStatus.Normal, this, new string[] { m_GroupName + ":" + sd_send.Symbol });
                    // A message for the symbol already shown is skipped. Before the control has
                    // loaded, the symbol is only stored in s_tmpSymbol.
                    if (sd_send != null && m_symbol != sd_send.Symbol)
                    {
                        if (IsLoaded)
                        {
                            m_symbol = sd_send.Symbol;
                            // itype is left at -1, so addSymbol opens a new tab at 1 minute or
                            // just selects the existing one.
                            addSymbol(sd_send.SecurityName);
                        }
                        else
                        {
                            s_tmpSymbol = sd_send.Symbol;
                        }
                    }
                    
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                }
            }
            else if (GroupName == "TopicForPopWindow")//跨視窗呼叫
            {
                // "CloseAll" closes every myWindow whose m_isDialog is false. popTechWindow
                // creates pop-out windows that way, while the settings dialog keeps its flag.
                if (MsgData.ToString().Equals("CloseAll"))
                {
                    //關閉所有彈出視窗
                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w is myWindow)
                        {
                            var w1 = w as myWindow;
                            if (!w1.m_isDialog)
                            { 
                                w.Close(); 
                            }
                        }
                    }
                }
                else
                {
                    // Any other payload that is a TechControl is a popped-out chart being docked
                    // again. It goes back into techlist through addTabItem. Its symbolTabMap entry
                    // was kept while it was popped out, so addTabItem does not add it again.
                    TechControl tctrl = MsgData as TechControl;
                    if (tctrl != null)
                    {
                        addTabItem(tctrl.m_symbol, tctrl);
                        poptechlist.Remove(tctrl);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// True only when the order panel is in use and tc is the chart on the selected tab. As a
        /// side effect, DataContext is rebound to that chart's position data.
        /// </summary>
        public bool isActiveTab(TechControl tc)
        {
            if (!this.isHideOrder && techlist.IndexOf(tc) == TechTab.SelectedIndex)
            {
                DataContext = techlist[TechTab.SelectedIndex].m_orderContainer.m_position;
                return true;
            }
            return false;
        }
        public void HidePopup()
        {
            m_Popup.IsOpen = false;
        }

        /// <summary>
        /// Forwards a period change to the selected chart. Ignored while isAddTab is set, because
        /// code that raises the flag applies the period itself.
        /// </summary>
        public void changePerid(int type, int typeCnt = 0, int dayCnt = 0)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0
                && !isAddTab)
                techlist[TechTab.SelectedIndex].changePerid(type, typeCnt, dayCnt);
        }
        #endregion

        #region keydown event
        /// <summary>
        /// Up, numpad plus and the plus key zoom in (-10); Down and the minus keys zoom out (+10).
        /// Delete, Right and Left go to the selected chart. Each handled key is marked handled even
        /// when there is no chart, so it never reaches other controls.
        /// </summary>
        private void UserControl1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                    techlist[TechTab.SelectedIndex].SetZoomInOut(-10);
                e.Handled = true;
            }
            else if (e.Key == Key.Down || e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                    techlist[TechTab.SelectedIndex].SetZoomInOut(10);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                    techlist[TechTab.SelectedIndex].SetDelete();
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                    techlist[TechTab.SelectedIndex].SetRight();
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                    techlist[TechTab.SelectedIndex].SetLeft();
                e.Handled = true;
            }
        }
        #endregion

        #region closing event
        /// <summary>
        /// Saves and unregisters when the main window is really closing. A null or cancelled e
        /// returns before doing any work.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (e == null || e.Cancel) return;
            Func.SystemLogger(LogStatus.Normal, this, new string[] { "MainWindow_Closing" });
            if (m_window != null)
            {
                // Detaching Deactivated first stops the settings window from running saveParam a
                // second time while the window is closing.
                m_window.Deactivated -= UserControl1_Deactivated;
            }
            saveParam();
            Func.UnRegisterMessage(this, mainControl.TC_OrderMsg);
            Func.UnRegisterMessage(this, "I4_APP_RUN");
            if (!string.IsNullOrEmpty(m_GroupName))
            {
                Func.UnRegisterMessage(this, m_GroupName);
            }
            else
            {
                Func.UnRegisterMessage(this, "i3SendTopic");
                Func.UnRegisterMessage(this, mainControl.TC_StatusChange);
            }
            Func.SystemLogger(LogStatus.Normal, this, new string[] { "MainWindow_Closing-save-End" });
        }

        /// <summary>
        /// Writes the layout as comma lists, with docked tabs first and popped-out charts after
        /// them. Each entry ends with a comma, so a later Split gives one extra empty element.
        /// Per-chart state files matching "{index}TechTrader?Tech.txt" in the user folder are
        /// deleted before SaveAppStatus runs for that index. Any exception is logged and the rest
        /// of the save is skipped.
        /// </summary>
        private void saveParam()
        {
            try
            {
                // Total chart count excludes the add tab. Example: three docked charts plus the
                // add tab (4 items) and one popped-out chart gives 1 + 4 - 1 = 4.
                int cnt = poptechlist.Count + TechTab.Items.Count - 1;
                Func.SetAppCommonProperty("TechLineTabCount", cnt.ToString());
                Func.SetAppCommonProperty("TechTradeMouseType", m_lineType.ToString(), false);
                DirectoryInfo info = new DirectoryInfo(Prop.AppUsersRootPath);
                StringBuilder pathBuilder = new StringBuilder();
                StringBuilder rowcntBuilder = new StringBuilder();
                StringBuilder cntBuilder = new StringBuilder();
                StringBuilder kindBuilder = new StringBuilder();
                StringBuilder exchangeBuilder = new StringBuilder();
                StringBuilder typeBuilder = new StringBuilder();
                StringBuilder timeBuilder = new StringBuilder();
                StringBuilder multiBuilder = new StringBuilder();
                // With only the add tab left, every chart state file matching the single-character
                // wildcard pattern is removed, so no stale chart comes back on the next start.
                if (TechTab.Items.Count <= 1)
                {
                    foreach (FileInfo f in info.GetFiles("?TechTrader?Tech.txt"))
                    {
                        f.Delete();
                    }
                }
                foreach (TabItem t in TechTab.Items)
                {
                    if (t != null && t != tabItem_add)
                    {
                        cnt = TechTab.Items.IndexOf(t);
                        // A chart whose main control does not exist yet gets one through
                        // SetMainControl(true) and keeps its files; the other charts have their
                        // old file cleared first.
                        if (techlist[cnt].GetMainCtrl == null) techlist[cnt].SetMainControl(true);
                        else
                        {
                            foreach (FileInfo f in info.GetFiles(cnt + "TechTrader?Tech.txt"))
                            {
                                f.Delete();
                            }
                        }
                        pathBuilder.AppendFormat("{0},", techlist[cnt].getSymbolKey());
                        rowcntBuilder.AppendFormat("{0},", techlist[cnt].getRowCnt());
                        cntBuilder.AppendFormat("{0},", techlist[cnt].m_day_count_minK);
                        kindBuilder.AppendFormat("{0},", techlist[cnt].m_symbolKind);
                        exchangeBuilder.AppendFormat("{0},", techlist[cnt].m_exchange);
                        typeBuilder.AppendFormat("{0},", techlist[cnt].m_type);
                        timeBuilder.AppendFormat("{0},", techlist[cnt].m_minute_interval);
                        if(techlist[cnt].m_isMultiSymbol)
                        multiBuilder.AppendFormat("{0}:{1},", cnt, techlist[cnt].GetMultiParam());
                        techlist[cnt].SaveAppStatus(cnt, "");
                        Func.SystemLogger(LogStatus.Normal, this, new string[] { "MainWindow_Closing-save:" + techlist[cnt].getSymbolKey() });
                    }
                }
                // Popped-out charts continue the numbering after the docked ones. Example: three
                // docked charts give popped charts the indexes 3, 4 and so on.
                cnt = TechTab.Items.Count - 1;
                foreach (TechControl t in poptechlist)
                {
                    if (t != null)
                    {
                        if (t.GetMainCtrl == null) t.SetMainControl(true);
                        else
                        {
                            foreach (FileInfo f in info.GetFiles(cnt + "TechTrader?Tech.txt"))
                            {
                                f.Delete();
                            }
                        }
                        pathBuilder.AppendFormat("{0},", t.getSymbolKey());
                        rowcntBuilder.AppendFormat("{0},", t.getRowCnt());
                        cntBuilder.AppendFormat("{0},", t.m_day_count_minK);
                        kindBuilder.AppendFormat("{0},", t.m_symbolKind);
                        exchangeBuilder.AppendFormat("{0},", t.m_exchange);
                        typeBuilder.AppendFormat("{0},", t.m_type);
                        timeBuilder.AppendFormat("{0},", t.m_minute_interval);
                        if(t.m_isMultiSymbol)
                            multiBuilder.AppendFormat("{0}:{1},", cnt, t.GetMultiParam());
                        t.SaveAppStatus(cnt, "");
                        cnt++;
                        Func.SystemLogger(LogStatus.Normal, this, new string[] { "MainWindow_Closing-save2:" + t.getSymbolKey() });
                    }
                }
                Func.SetAppCommonProperty("TechTradeSymbolList", pathBuilder.ToString());
                Func.SetAppCommonProperty("TechTradeRowCountList", rowcntBuilder.ToString());
                Func.SetAppCommonProperty("TechTradeDataCount", cntBuilder.ToString());
                Func.SetAppCommonProperty("TechTradeSymbolKind", kindBuilder.ToString());
                Func.SetAppCommonProperty("TechTradeExchange", exchangeBuilder.ToString());
                Func.SetAppCommonProperty("TechTradeTimeType", typeBuilder.ToString());
                Func.SetAppCommonProperty("TechTradeTimeInterval", timeBuilder.ToString());
                Func.SetAppCommonProperty("TechTradeTabIndex", TechTab.SelectedIndex.ToString());
                Func.SetAppCommonProperty("TechTradeMultiSymbol", multiBuilder.ToString());
                // Draw colour is stored with a "4:" prefix before the colour text.
                var drawcolor = string.Format("4:{0}", colorPicker.SelectedColor.ToString());
                Func.SetAppCommonProperty("DrawLineColor", drawcolor);
                //儲存上次下拉選單設定內容(其它商品也會一起套用)
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    // The selected chart's settings are loaded into the settings control and saved
                    // from there, so the last choices carry over to charts created later.
                    if (m_setting == null) m_setting = new TechSettingControl();
                    if(techlist.Count > TechTab.SelectedIndex)
                    {
                        m_setting.loadValue(techlist[TechTab.SelectedIndex]);
                        m_setting.saveValue();
                    }                    
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
            Func.SystemLogger(LogStatus.Normal, this, new string[] { "saveParam-End" });
        }
        #endregion

        #region create tab
        /// <summary>
        /// Opens or selects a chart for two symbols. slist is the '&amp;'-split request: [1]
        /// density, [2] first symbol, [3] price type, [4] ratio, [5] second symbol, [6] passed on
        /// to SetOprate, [8] "m" or "D", [9] minutes. Fewer than 10 fields, or an empty symbol,
        /// does nothing.
        /// </summary>
        private void subMultiSymbol(string[] slist)
        {
            if (slist.Length < 10) return;
            Func.SystemLogger(LogStatus.Normal, this, new string[] { "subMultiSymbol" });
            string symbol_1 = slist[2];
            string symbol_2 = slist[5];
            if (symbol_1 == "" || symbol_2 == "")
            {
                return;
            }
            int density = 1;
            int ratio = 1;
            int priceType = 2;
            // int.TryParse always assigns its out argument, so a field that does not parse gives 0
            // rather than the value set just above.
            int.TryParse(slist[1], out density);
            int.TryParse(slist[4], out ratio);
            int.TryParse(slist[3], out priceType);
            string showName = TechLine.Controller.MultiMainControl.TC_getShowSymbol(symbol_1) + " - " +
                TechLine.Controller.MultiMainControl.TC_getShowSymbol(symbol_2);
            // "m" sets minute bars with the interval from [9]. "D" sets daily bars. Any other
            // letter keeps the current m_type and m_interval.
            if(slist[8].Equals("m"))
            {
                m_type = 4;
                int.TryParse(slist[9], out m_interval);
            }
            else if(slist[8].Equals("D"))
            {
                m_type = 0;
            }
            string key = symbol_1 + ";" + symbol_2;
            // Key "symbol1;symbol2" matches the key stored for the new tab from getSymbolKey, so a
            // repeated request selects the existing pair chart. Selecting it only changes the
            // period when type or minute interval differ.
            if (symbolTabMap.ContainsKey(key))
            {
                TechTab.SelectedItem = symbolTabMap[key];
                if (m_type != -1 && (techlist[TechTab.SelectedIndex].m_type != m_type
                    || (m_type == 4 && techlist[TechTab.SelectedIndex].m_minute_interval != m_interval)))
                {
                    setPeriodType(m_type);
                }
            }
            else
            {
                // isAddTab stays raised until the period and combo box are set, so none of the
                // selection handlers act on the new tab halfway through.
                isAddTab = true;
                TabItem ti = new TabItem();
                System.Windows.Controls.TextBlock tcControl = new TextBlock();
                tcControl.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
                tcControl.Text = showName;
                tcControl.ToolTip = tcControl.Text;
                ti.Header = tcControl;
                ti.AllowDrop = true;
                ti.PreviewMouseMove += TabItem_PreviewMouseMove;
                ti.MouseDoubleClick += tabItem_MouseDoubleClick;
                TechControl tctrl = new TechControl();
                tctrl.m_isMultiSymbol = true;
                tctrl.m_symbol = symbol_1;
                tctrl.m_symbol2 = symbol_2;
                tctrl.m_symbolNmae2 = FindSymbolName(symbol_2);
                tctrl.SetOprate(priceType, density, ratio, slist[6]);
                tctrl.m_Fileindex = TechTab.Items.Count;
                tctrl.s_loadPath = s_loadPath;
                techlist.Add(tctrl);
                TechTab.Items.Insert(TechTab.Items.Count - 1, ti);
                symbolTabMap.Add(tctrl.getSymbolKey(), ti);
                m_symbol = symbol_1;
                tctrl.m_symbolname = showName;

                // Content, style and close button are set up on a later dispatcher pass at
                // Background priority. Until then the tab has a header but no content and no close
                // button tag.
                base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {//UI thread
                    try
                    {
                        tctrl.orderCtrl = orderCtrl;
                        tctrl.m_parent = this;
                        ti.Content = tctrl;
                        ti.Style = Func.GetResource("CloseTabItemStyle") as System.Windows.Style;
                        ti.ApplyTemplate();
                        var closeButton = ti.Template.FindName("CloseButton", ti) as Button;
                        if (closeButton != null)
                        {
                            closeButton.Click += btn_close_Click;
                            // Tab and close button point at each other through Tag:
                            // btn_close_Click finds the tab from the button, and LoadChart_Click
                            // finds the button from the tab.
                            ti.Tag = closeButton;
                            closeButton.Tag = ti;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                    }
                }));
                //建立圖表
                int cnt = getDefaultDays(m_type);
                tctrl.changePerid(m_type, m_interval, cnt);
                if (m_type == 4)
                {
                    // An interval not in minsList gives IndexOf -1 and clears the combo. With
                    // isAddTab raised, none of these combo changes re-trigger a period change.
                    cboMinsType.SelectedIndex = minsList.IndexOf(m_interval);     
                }
                else if(m_type == 0)
                {
                    // minsList.Count is 8, the "Day" entry.
                    cboMinsType.SelectedIndex = minsList.Count;
                }
                // Count - 2 is the tab just inserted in front of the add tab.
                TechTab.SelectedIndex = TechTab.Items.Count - 2;
                ChangeTitle();
                isAddTab = false;
            }
        }

        /// <summary>
        /// Inserts a tab before the add tab and appends its chart to techlist, which keeps the two
        /// aligned. When tctrl is null, a new chart is created and its symbol registered in
        /// symbolTabMap. A chart passed in (one being docked again) keeps its existing map entry.
        /// </summary>
        private TechControl addTabItem(string symbol, TechControl tctrl = null)
        {
            TabItem ti = new TabItem();
            TextBlock tcControl = new TextBlock();
            tcControl.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
            tcControl.Text = TechLine.Controller.MultiMainControl.TC_getShowSymbol(symbol);
            tcControl.ToolTip = tcControl.Text;
            ti.Header = tcControl;
            ti.AllowDrop = true;
            ti.PreviewMouseMove += TabItem_PreviewMouseMove;
            // Header text receives MouseLeftButtonDown, and tabItem_MouseDoubleClick checks
            // ClickCount to act only on double clicks. The Tag below lets that handler find the
            // tab from the text.
            tcControl.MouseLeftButtonDown += tabItem_MouseDoubleClick;
            tcControl.Tag = ti;
            if (tctrl == null)
            {
                tctrl = new TechControl();
                tctrl.m_symbol = symbol;
                // Count - 1 is the position the new tab takes in front of the add tab.
                tctrl.m_Fileindex = TechTab.Items.Count - 1;
                tctrl.s_loadPath = s_loadPath;
                symbolTabMap.Add(symbol, ti);
            }
            techlist.Add(tctrl);
            TechTab.Items.Insert(TechTab.Items.Count - 1, ti);
            base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {//UI thread
                try
                {
                    tctrl.orderCtrl = orderCtrl;
                    tctrl.m_parent = this;
                    ti.Content = tctrl;
                    ti.Style = Func.GetResource("CloseTabItemStyle") as System.Windows.Style;
                    ti.ApplyTemplate();
                    var closeButton = ti.Template.FindName("CloseButton", ti) as Button;
                    if (closeButton != null)
                    {
                        closeButton.Click += btn_close_Click;
                        ti.Tag = closeButton;
                        closeButton.Tag = ti;
                    }
                }
                catch (System.Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                }
            }));
            return tctrl;
        }
        #endregion

        #region change periold
        /// <summary>
        /// Selects the combo entry for a period type. Minutes use the index of m_interval in
        /// minsList; other types use 8 + type, so 0 is Day (8), 1 Week (9), 2 Month (10). Unless
        /// isAddTab is set, the change raises cboMinsType_SelectionChanged, which applies the
        /// period to the selected chart.
        /// </summary>
        private void setPeriodType(int itype)
        {
            if (itype == 4)
            {
                cboMinsType.SelectedIndex = minsList.IndexOf(m_interval); 
            }
            else
            {
                cboMinsType.SelectedIndex = minsList.Count + itype;
            }
        }
        
        /// <summary>
        /// Opens the chart for m_symbol, which callers set first; sName is only used as the display
        /// name. With an existing tab, it selects it and, when itype is given and differs from the
        /// chart's period, switches through the combo. A new tab starts at 1 minute when itype is
        /// -1, otherwise at m_type with its default depth.
        /// </summary>
        private void addSymbol(string sName, int itype = -1)
        {
            if (m_symbol != "")
            {
                Func.SystemLogger(LogStatus.Normal, this, new string[] { "addSymbol-type:" + itype});
                if (symbolTabMap.ContainsKey(m_symbol))
                {
                    TechTab.SelectedItem = symbolTabMap[m_symbol];
                    // Because isAddTab is false here, setPeriodType goes through
                    // cboMinsType_SelectionChanged, which applies the period to the tab just
                    // selected.
                    if (itype != -1 && (techlist[TechTab.SelectedIndex].m_type != itype
                    || (itype == 4 && techlist[TechTab.SelectedIndex].m_minute_interval != m_interval)))
                    {
                        setPeriodType(itype);
                    }
                }
                else
                {
                    isAddTab = true;
                    TechControl tctrl = addTabItem(m_symbol);
                    tctrl.m_symbolname = sName;
                    // Uses m_type, not itype; callers that pass a type pass m_type.
                    int cnt = getDefaultDays(m_type);
                    if (itype == -1)
                    {
                        tctrl.changePerid(4, 1, 0);
                        cboMinsType.SelectedIndex = 0;
                    }
                    else
                    {
                        tctrl.changePerid(m_type, m_interval, cnt);
                        setPeriodType(m_type);
                    }
                    TechTab.SelectedIndex = TechTab.Items.Count - 2;
                    ChangeTitle();
                    isAddTab = false;
                    TechTab.Focus();
                }
            }
        }

        /// <summary>
        /// Applies an external launch request. paramAry[3] holds "symbol&amp;type&amp;minutes".
        /// Example: "XYZ&amp;m&amp;5" opens XYZ on 5-minute bars, and "XYZ&amp;D" on daily bars. A
        /// symbol of "#1" hands the whole field list to subMultiSymbol. A request without a type
        /// field is ignored.
        /// </summary>
        private void changeSymbol(string[] paramAry)
        {
            if (paramAry.Length > 3)
            {
                var infomation = paramAry[3].Split('&');
                var symbol = infomation[0];
                m_type = 4;
                m_interval = 1;
                if (symbol == "#1")
                {//連續走勢圖
                    subMultiSymbol(infomation);
                    return;
                }
                else if (infomation.Length > 1)
                {                    
                    var infotype = infomation[1];
                    int itype = -1;
                    // Any letter other than "m" or "D" leaves itype at -1, so m_type becomes -1
                    // and addSymbol falls back to 1-minute bars for a new tab.
                    if (infotype.Equals("m"))
                    {
                        itype = 4;
                    }
                    else if (infotype.Equals("D"))
                    {
                        itype = 0;
                    }
                    if (itype != -1)
                    {
                        m_interval = 1;
                        if (infomation.Length == 3)
                        {
                            // Only a three-field request carries minutes. A value that does not
                            // parse gives 0.
                            int.TryParse(infomation[2], out m_interval);
                        }
                    }
                    m_type = itype;
                    if (symbol != "")
                    {
                        // Loaded: the symbol is opened now, provided its name resolves. Connected
                        // but not loaded: it is kept only if its name resolves. Neither: it is
                        // kept as is and checked when the quote connection comes up.
                        if (IsLoaded)
                        {
                            m_symbol = symbol;
                            string reval = FindSymbolName(symbol);
                            if (!string.IsNullOrEmpty(reval))
                            {
                                addSymbol(reval, m_type);
                            }
                        }
                        else if(isConnect)
                        {                            
                            if (!string.IsNullOrEmpty(FindSymbolName(symbol)))
                            {
                                s_tmpSymbol = symbol;
                            }
                            Func.SystemLogger(LogStatus.Normal, this, new string[] { "changeSymbol:" + s_tmpSymbol });
                        }
                        else
                        {
                            s_tmpSymbol = symbol;                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the saved tabs. Entry i of every split list belongs to tab i. Example: m_count
        /// 2 with "A:Alpha,B," splits into 3 elements because of the trailing comma: "A:Alpha"
        /// opens A named Alpha, and "B" looks its name up. Optional fields apply only when their
        /// list has at least m_count entries and entry i is not empty.
        /// </summary>
        private void LoadTabInfo()
        {
            Func.SystemLogger(LogStatus.Normal, this, new string[] { "Do LoadTabInfo" });

            var symbolAry = m_symbolList.Split(',');
            var rowAry = m_rowcountList.Split(',');
            var cntAry = m_datacount.Split(',');
            var kindAry = m_symbolKind.Split(',');
            var builderExchange = m_exchange.Split(',');
            var typeAry = m_timeType.Split(',');
            var timeAry = m_time_interval.Split(',');
            var builderMultiSymbol = m_multi_symbol.Split(',');

            if (m_count > 0)
            {
                isAddTab = true;
                Dictionary<string, string> tmpSymbols = new Dictionary<string, string>();
                // Pair-chart parameters are saved as "index:params", and this dictionary maps the
                // tab index back to its parameter string.
                for(int i = 0 ; i < builderMultiSymbol.Length; i++)
                {
                    var tmp = builderMultiSymbol[i].Split(':');
                    if (tmp.Length == 2)
                    {
                        tmpSymbols.Add(tmp[0], tmp[1]);
                    }
                }
                try
                {
                    for (int i = 0; i < m_count; i++)
                    {
                        if (i < symbolAry.Length)
                        {
                            TechControl tempCtrl = null;
                            var sname = symbolAry[i].Split(':');
                            Func.SystemLogger(LogStatus.Normal, this, new string[] { "TabInfo:" + sname[0] });
                            if (!symbolTabMap.ContainsKey(sname[0]))
                            {
                                //判斷是連續走勢圖
                                if (symbolAry[i].Split(';').Length > 1)
                                {
                                    string tmpVal;
                                    tmpSymbols.TryGetValue(i.ToString(), out tmpVal);
                                    var mList = tmpVal.Split('&');
                                    subMultiSymbol(mList);
                                    tempCtrl = techlist[techlist.Count - 1];
                                }
                                else if (sname.Length > 1)
                                {
                                    tempCtrl = addTabItem(sname[0]);
                                    tempCtrl.changeSymbol(sname[0], sname[1]);
                                }
                                else
                                {
                                    tempCtrl = addTabItem(symbolAry[i]);
                                    tempCtrl.changeSymbol(symbolAry[i], FindSymbolName(symbolAry[i]));
                                }
                            }
                            else
                            {
                                // A duplicate key selects the tab already built and applies the
                                // remaining saved fields to it.
                                TechTab.SelectedItem = symbolTabMap[sname[0]];
                                tempCtrl = techlist[TechTab.SelectedIndex];
                            }
                            //還原資料筆數
                            if (cntAry.Length >= m_count && !string.IsNullOrEmpty(cntAry[i]))
                            {
                                tempCtrl.m_day_count_minK = int.Parse(cntAry[i]);
                            }
                            if (kindAry.Length >= m_count && !string.IsNullOrEmpty(kindAry[i]))
                            {
                                tempCtrl.m_symbolKind = kindAry[i];
                            }
                            if (builderExchange.Length >= m_count && !string.IsNullOrEmpty(builderExchange[i]))
                            {
                                tempCtrl.m_exchange = builderExchange[i];
                            }
                            if (typeAry.Length >= m_count && !string.IsNullOrEmpty(typeAry[i]))
                            {
                                tempCtrl.m_type = int.Parse(typeAry[i]);
                            }
                            if (timeAry.Length >= m_count && !string.IsNullOrEmpty(timeAry[i])
                                && tempCtrl.m_type == 4)
                            {
                                // Minute interval is restored only for minute charts (type 4).
                                tempCtrl.m_minute_interval = int.Parse(timeAry[i]);
                            }
                            if (tempCtrl != null)
                            {
                                // Row count is parsed without a check. Any exception ends the
                                // loop, is logged, and leaves the tabs built so far in place.
                                tempCtrl.m_rowcnt = int.Parse(rowAry[i]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message });
                }
                isAddTab = false;
                // If the saved index is already selected, TechTab_SelectionChanged will not run,
                // so the period combo is synced to that chart here instead.
                if (TechTab.SelectedIndex != m_tabIdx)
                    TechTab.SelectedIndex = m_tabIdx;
                else
                {
                    if (m_tabIdx != -1)
                    {
                        if (techlist[m_tabIdx].m_type == 4)
                        {
                            cboMinsType.SelectedIndex = minsList.IndexOf(techlist[m_tabIdx].m_minute_interval);
                        }
                        else
                        {
                            setPeriodType(techlist[m_tabIdx].m_type);
                        }
                    }
                }
            }
        }
        #endregion

        #region help function

        /// <summary>
        /// Returns "" for a null or empty symbol without asking mainControl.
        /// </summary>
        private string FindSymbolName(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                return mainControl.TC_GetSymbolName(symbol);
            }
            return "";
        }


        private void setEnableOrder(bool isEnableOrder)
        {
            OrderGroup1.IsEnabled = isEnableOrder;
            OrderGroup2.IsEnabled = isEnableOrder;
            OrderGroup3.IsEnabled = isEnableOrder;
        }

        /// <summary>
        /// Replaces the source of the element named "Image" in the radio button's template, if the
        /// template has one.
        /// </summary>
        private void ChangeImage(RadioButton ctrl, string imageName)
        {
            var img = ctrl.Template.FindName("Image", ctrl) as System.Windows.Controls.Image;
            if (img != null)
            {
                img.Source = Func.GetBitmapImage(ctrl, imageName);
            }
        }

        /// <summary>
        /// Runs only when this control sits directly in a Window. Everything up to and including
        /// the first "-" plus one more character is kept, and the selected tab's header text is
        /// appended. Example: "Chart - OLD" becomes "Chart - " followed by the header.
        /// </summary>
        private void ChangeTitle()
        {
            if (Parent is Window)
            {
                TabItem ti = (TabItem)TechTab.SelectedItem;
                //取得原主題及重設 
                string s = mainWindow.Title;
                s = s.Substring(0, s.IndexOf("-") + 2) + ti.Header.ToString().Trim();
                //設定視窗名稱為指向的商品代碼 
                mainWindow.Title = s;
            }
        }

        /// <summary>
        /// Refreshes the selected chart's position data, makes it the DataContext, and binds the
        /// ask and bid text to the chart's real-time data through the price converter. Requires a
        /// valid selected tab.
        /// </summary>
        public void SetPosition()
        {
            TechControl ctrl = techlist[TechTab.SelectedIndex];
            if (ctrl.m_orderContainer != null)
            {
                ctrl.m_orderContainer.SetPosition();
                DataContext = ctrl.m_orderContainer.m_position;
                TextBinding(txt_ask, "ASK", new ValueToPriceConverter());
                TextBinding(txt_bid, "BID", new ValueToPriceConverter());
            }
        }

        /// <summary>
        /// Colours the ask and bid text by comparing each price with the open price of the selected
        /// chart.
        /// </summary>
        public void setButtonText()
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0
                && techlist[TechTab.SelectedIndex].m_orderContainer != null)
            {
                txt_ask.SetBinding(TextBlock.ForegroundProperty, GetUpDnColor(techlist[TechTab.SelectedIndex].m_orderContainer.l_open, techlist[TechTab.SelectedIndex].m_orderContainer.l_ask));
                txt_bid.SetBinding(TextBlock.ForegroundProperty, GetUpDnColor(techlist[TechTab.SelectedIndex].m_orderContainer.l_open, techlist[TechTab.SelectedIndex].m_orderContainer.l_bid));
            }
        }

        /// <summary>
        /// Builds a binding to the global up, down or unchanged colour. Example: open 100 and value
        /// 101 picks the up colour, 99 the down colour, and 100 the unchanged colour.
        /// </summary>
        private Binding GetUpDnColor(long open, long val)
        {
            Binding bnd = new Binding();
            bnd.Source = mainControl.TC_GlobalSetDB;
            if (val > open)
                bnd.Path = new PropertyPath(GlobalSettingKey.ChartUpColor.ToString());
            else if (val < open)
                bnd.Path = new PropertyPath(GlobalSettingKey.ChartDnColor.ToString());
            else
                bnd.Path = new PropertyPath(GlobalSettingKey.ChartParColor.ToString());
            return bnd;
        }

        /// <summary>
        /// The converter parameter is the selected chart's main control, so prices are formatted
        /// for that chart's symbol.
        /// </summary>
        private void TextBinding(System.Windows.Controls.TextBlock tb, string strName, IValueConverter conver = null)
        {
            Binding bind = new Binding(strName);
            bind.Source = techlist[TechTab.SelectedIndex].GetMainCtrl.TC_RealTimeDB;
            if (conver != null)
            {
                bind.Converter = conver;
                bind.ConverterParameter = techlist[TechTab.SelectedIndex].GetMainCtrl;
            }
            tb.SetBinding(System.Windows.Controls.TextBlock.TextProperty, bind);
        }

        /// <summary>
        /// content is one "type;image;className;tooltipKey" entry from TC_LoadLineList. A type of 0
        /// or less adds no button. Every button shares the group "groupMouse", so checking one
        /// unchecks the others.
        /// </summary>
        private void AddDrawButton(string[] content)
        {
            RadioButton ctrl = new RadioButton();
            int iType = int.Parse(content[0]);
            if (iType > 0)
            {
                ctrl.Tag = iType;
                ctrl.Style = Func.GetResource("TechTrader.CommandToggleButton") as System.Windows.Style;
                ctrl.Click += btn_drawLine_Click;
                ControlTemplate ct = new ControlTemplate();
                FrameworkElementFactory topDockPanel = new FrameworkElementFactory(typeof(Grid));
                FrameworkElementFactory image = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
                image.Name = "Image";
                image.SetValue(Image.WidthProperty, 30d);
                image.SetValue(Image.HeightProperty, 30d);
                image.SetValue(Image.SourceProperty, Func.GetBitmapImage(this, content[1]));
                image.SetValue(Image.CursorProperty, System.Windows.Input.Cursors.Hand);
                topDockPanel.AppendChild(image);
                //Trigger
                Trigger imgTrigger = new Trigger();
                imgTrigger.Property = ToggleButton.IsCheckedProperty;
                imgTrigger.Value = true;
                Setter st = new Setter();
                st.TargetName = "Image";
                st.Property = Image.SourceProperty;

                // Checked state shows the image with "2" inserted before the extension, so
                // "line.png" becomes "line2.png". A name with more than one dot keeps the same
                // image.
                var pngAry = content[1].Split('.');
                if (pngAry.Length == 2)
                    st.Value = Func.GetBitmapImage(this, pngAry[0] + "2." + pngAry[1]);
                else
                    st.Value = Func.GetBitmapImage(this, content[1]);
                imgTrigger.Setters.Add(st);
                ct.Triggers.Add(imgTrigger);
                ct.TargetType = typeof(RadioButton);
                ct.VisualTree = topDockPanel;
                ctrl.Template = ct;
                ctrl.ToolTip = Func.GetResource(content[3]).ToString();
                ctrl.GroupName = "groupMouse";
                ctrl.Margin = new Thickness(0, 0, 3, 0);
                // Dictionary.Add throws if two entries carry the same type number.
                mapLine.Add(iType, content[2]);
                drawPanel.Children.Add(ctrl);
            }
        }
        #endregion

        #region TabItem
        /// <summary>
        /// Closes a tab given its close button, whose Tag is the tab. A docked tab is removed from
        /// both techlist and TechTab at the same index, and the first tab is selected. A tab in
        /// another TabControl is treated as a popped-out chart: it leaves poptechlist, and the
        /// window stored in that TabControl's Tag is closed.
        /// </summary>
        internal void btn_close_Click(object sender, RoutedEventArgs e)
        {
            var o = sender as Button;
            if (o == null)
                return;
            var ti = o.Tag as TabItem;
            if (ti != null)
            {
                var index = TechTab.Items.IndexOf(ti);
                if (index != -1)
                {
                    TechControl tc = techlist[index];
                    // Clearing m_symbol when its chart closes lets a later request for the same
                    // symbol open a fresh tab.
                    if (m_symbol == tc.m_symbol) m_symbol = "";
                    symbolTabMap.Remove(tc.getSymbolKey());
                    tc.TC_Close();
                    techlist.Remove(tc);
                    ti.Visibility = Visibility.Hidden;
                    ti.Content = null;
                    TechTab.Items.Remove(ti);
                    if (techlist.Count > 0) TechTab.SelectedIndex = 0;
                }
                else
                {
                    TabControl tb = ti.Parent as TabControl;
                    if (tb != null)
                    {
                        TechControl tc = ti.Content as TechControl;
                        if(tc != null)
                        {
                            poptechlist.Remove(tc);
                            symbolTabMap.Remove(tc.getSymbolKey());
                            tc.TC_Close();
                            ti.Visibility = Visibility.Hidden;
                            ti.Content = null;
                            tb.Items.Remove(ti);
                            var tmpWindow = tb.Tag as Window;
                            if (tmpWindow != null)
                            {
                                tmpWindow.Close();
                            }
                        }
                    }

                }
            }
        }

        private void btn_minus_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                techlist[TechTab.SelectedIndex].SetZoomInOut(10);
        }

        private void btn_plus_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                techlist[TechTab.SelectedIndex].SetZoomInOut(-10);
        }

        /// <summary>
        /// Reloads the selected chart with the current symbol, unless tabs are being changed by
        /// code.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0
                && !isAddTab)
                techlist[TechTab.SelectedIndex].changeSymbol(m_symbol);
        }
        #endregion

        #region 工具列:新商品        
        private void m_newChar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_newChar.DragMove();
        }
        //新加商品
        private void btn_find_Click(object sender, RoutedEventArgs e)
        {
            //新加視窗
            if (m_newChar == null)
            {
                // Dialog is created once and reused by btn_update_Click. Default exchange and
                // symbol kind come from the app properties that are written back at the end of
                // this handler.
                m_newChar = new MainWindow();
                m_newChar.Owner = mainWindow;
                m_newChar.MouseLeftButtonDown += m_newChar_MouseLeftButtonDown;
                m_typeCtrl = new TechTypeControl();
                m_newChar.setCustControl(m_typeCtrl);
                m_newChar.m_exchange = Func.GetAppProperty("DefaultExchange", "").ToString();
                m_newChar.m_symbolKind = Func.GetAppProperty("DefaultSymbolKind", "").ToString();
            }
            // isOK is reset so that closing the dialog without confirming leaves it false. dlgType
            // 0 marks a new-symbol request.
            m_newChar.isOK = false;
            m_newChar.m_dlgType = 0;
            m_newChar.Title = Func.GetResource("TechTrader.k10").ToString();
            m_newChar.Icon = Func.GetBitmapImage(m_window, "new2.png");
            m_newChar.ShowDialog();
            if (m_newChar.isOK)
            {
                m_symbol = m_newChar.m_symbol;
                if (m_symbol != "")
                {
                    //判斷是否已經有此Chart
                    if (symbolTabMap.ContainsKey(m_symbol))
                    {
                        // Symbol already open: its tab is just selected.
                        TechTab.SelectedItem = symbolTabMap[m_symbol];
                    }
                    else
                    {
                        // isAddTab keeps the selection and combo changes below from re-applying
                        // the period, since changePerid has already been called with the dialog's
                        // choice.
                        isAddTab = true;
                        TechControl tctrl = addTabItem(m_symbol);
                        // New charts start with a row count of 2.
                        tctrl.m_rowcnt = 2;
                        tctrl.m_symbolname = m_newChar.m_symbolName;
                        tctrl.m_symbol = m_symbol;                        
                        tctrl.m_symbolKind = m_newChar.m_symbolKind;
                        tctrl.m_exchange = m_newChar.m_exchange;

                        tctrl.changePerid(m_typeCtrl.m_type, m_typeCtrl.m_minute_interval, m_typeCtrl.m_day_count_minK);
                        TechTab.SelectedIndex = TechTab.Items.Count - 2;
                        if (m_typeCtrl.m_type == 4)
                        {
                            cboMinsType.SelectedIndex = minsList.IndexOf(m_typeCtrl.m_minute_interval);
                        }
                        else
                        {
                            setPeriodType(m_typeCtrl.m_type);
                        }
                        isAddTab = false;
                        ChangeTitle();
                    }
                }
            }
            // Exchange and symbol kind are saved even when the dialog was cancelled.
            Func.SetAppProperty("DefaultExchange", m_newChar.m_exchange);
            Func.SetAppProperty("DefaultSymbolKind", m_newChar.m_symbolKind);
        }
        #endregion

        #region 工具列:修改商品
        //編輯商品 
        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            //判斷目前是否有商品
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0) return;
            // Edits the selected chart. The dialog is prefilled with its exchange, kind, depth and
            // the current symbol, and dlgType 1 marks an edit.
            if (m_newChar == null)
            {
                m_newChar = new MainWindow();
                m_newChar.Owner = mainWindow;
                m_newChar.MouseLeftButtonDown += m_newChar_MouseLeftButtonDown;
                m_typeCtrl = new TechTypeControl();
                m_newChar.setCustControl(m_typeCtrl);
                m_newChar.m_exchange = Func.GetAppProperty("DefaultExchange", "").ToString();
                m_newChar.m_symbolKind = Func.GetAppProperty("DefaultSymbolKind", "").ToString();
            }
            m_newChar.isOK = false;
            //宣告傳遞類型為編輯商品 
            m_newChar.m_dlgType = 1;
            m_newChar.Title = Func.GetResource("TechTrader.k27").ToString();
            m_newChar.Icon = Func.GetBitmapImage(m_window, "edit2.png");
            m_newChar.u_exchange = techlist[TechTab.SelectedIndex].m_exchange;


            m_newChar.m_symbol = m_symbol;
            m_newChar.u_symbolKind = techlist[TechTab.SelectedIndex].m_symbolKind;
            m_typeCtrl.m_day_count_minK = techlist[TechTab.SelectedIndex].m_day_count_minK;

            m_newChar.ShowDialog();
            
            if (m_newChar.isOK)
            {
                // New symbol not open anywhere: the tab is re-keyed in symbolTabMap and the
                // chart's fields and header updated. If the new symbol already has a tab, nothing
                // changes. Same symbol: only the period changes.
                if (m_symbol != m_newChar.m_symbol)
                {
                    //判斷是否已經有此Chart
                    if (!symbolTabMap.ContainsKey(m_newChar.m_symbol))
                    {
                        symbolTabMap.Remove(m_symbol);
                        m_symbol = m_newChar.m_symbol;
                        var ti = (TabItem)TechTab.SelectedItem;
                        symbolTabMap.Add(m_symbol, ti);
                        techlist[TechTab.SelectedIndex].m_symbol = m_symbol;
                        techlist[TechTab.SelectedIndex].m_exchange = m_newChar.u_exchange;
                        techlist[TechTab.SelectedIndex].m_symbolKind = m_newChar.m_symbolKind;
                        techlist[TechTab.SelectedIndex].m_symbolname = FindSymbolName(m_symbol);
                        techlist[TechTab.SelectedIndex].m_day_count_minK = m_typeCtrl.m_day_count_minK;
                        var tbhead = ti.Header as System.Windows.Controls.TextBlock;
                        if (tbhead != null)
                        {
                            tbhead.Text = MultiMainControl.TC_getShowSymbol(m_symbol);
                            tbhead.ToolTip = tbhead.Text;
                        }
                        // isAddTab keeps the combo sync from applying a period, because
                        // changePerid is called explicitly after this with the dialog's depth.
                        isAddTab = true;
                        if (m_typeCtrl.m_type == 4)
                        {
                            cboMinsType.SelectedIndex = minsList.IndexOf(m_typeCtrl.m_minute_interval);
                        }
                        else
                        {
                            setPeriodType(m_typeCtrl.m_type);
                        }
                        isAddTab = false;
                        ChangeTitle();
                    }else
                    {
                        return;
                    }
                    if (m_symbol != "")
                        techlist[TechTab.SelectedIndex].changePerid(m_typeCtrl.m_type, m_typeCtrl.m_minute_interval, m_typeCtrl.m_day_count_minK);
                }else
                {//就只是修改週期
                    // Period is applied only through the combo change handler, which uses
                    // getDefaultDays rather than the depth chosen in the dialog. If the combo
                    // already shows that entry, no change event fires.
                    if (m_typeCtrl.m_type == 4)
                    {
                        cboMinsType.SelectedIndex = minsList.IndexOf(m_typeCtrl.m_minute_interval);
                    }
                    else
                    {
                        setPeriodType(m_typeCtrl.m_type);
                    }
                }
            }
        }
        #endregion

        #region 工具列:儲存/開啟
        private void SaveChart_Click(object sender, RoutedEventArgs e)
        {
            FloderDialogControl folderDialog = new FloderDialogControl();
            folderDialog.Title = Func.GetResource("TechTrader.k29", "0").ToString();
            folderDialog.Owner = mainWindow;
            folderDialog.Icon = Func.GetBitmapImage(m_window, "save2.png");
            folderDialog.ShowDialog();
            if (folderDialog.IsOk)
            {
                try
                {
                    // FileMode.OpenOrCreate opens an existing file without truncating it.
                    FileStream mySaveFile = new FileStream(folderDialog.SelectedPath + "\\ChartTrader.txt",
                        FileMode.OpenOrCreate);
                    using (StreamWriter mySaveFileSW = new StreamWriter(mySaveFile, Encoding.UTF8))
                    {
                        string result = string.Format("{0},{1}", TechTab.Items.Count - 1, TechTab.SelectedIndex);
                            mySaveFileSW.WriteLine(result);
                        StringBuilder builder = new StringBuilder();
                        StringBuilder builderRowCnt = new StringBuilder();
                        StringBuilder builderCnt = new StringBuilder();
                        StringBuilder builderKind = new StringBuilder();
                        StringBuilder builderExchange = new StringBuilder();
                        StringBuilder builderType = new StringBuilder();
                        StringBuilder builderTime = new StringBuilder();
                        StringBuilder builderMultiSymbol = new StringBuilder();
                        foreach (TabItem t in TechTab.Items)
                        {
                            if (t != null && t != tabItem_add)
                            {
                                var index = TechTab.Items.IndexOf(t);
                                // Unlike saveParam, a chart without a main control gets
                                // SetMainControl(false).
                                if (techlist[index].GetMainCtrl == null) techlist[index].SetMainControl(false);
                                builder.AppendFormat("{0}:{1},", techlist[index].m_symbol, techlist[index].m_symbolname);
                                builderRowCnt.AppendFormat("{0},", techlist[index].getRowCnt());
                                builderCnt.AppendFormat("{0},", techlist[index].m_day_count_minK);
                                builderKind.AppendFormat("{0},", techlist[index].m_symbolKind);
                                builderExchange.AppendFormat("{0},", techlist[index].m_exchange);
                                builderType.AppendFormat("{0},", techlist[index].m_type);
                                builderTime.AppendFormat("{0},", techlist[index].m_minute_interval);
                                if (techlist[index].m_isMultiSymbol)
                                    builderMultiSymbol.AppendFormat("{0}:{1},", index, techlist[index].GetMultiParam());
                                techlist[index].SaveAppStatus(index, folderDialog.SelectedPath + "\\");
                            }
                        }
                        mySaveFileSW.WriteLine(builder);
                        mySaveFileSW.WriteLine(builderRowCnt);
                        mySaveFileSW.WriteLine(builderCnt);
                        mySaveFileSW.WriteLine(builderKind);
                        mySaveFileSW.WriteLine(builderExchange);
                        mySaveFileSW.WriteLine(builderType);
                        mySaveFileSW.WriteLine(builderTime);
                        mySaveFileSW.WriteLine(builderMultiSymbol);                        
                        mySaveFileSW.Close();
                    }
                    mySaveFile.Close();
                    mySaveFile = null;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// Loads a layout written by SaveChart_Click. Every docked tab is closed, each line is read
        /// into the fields InitCtrl normally fills, and LoadTabInfo rebuilds the tabs from them.
        /// </summary>
        private void LoadChart_Click(object sender, RoutedEventArgs e)
        {
            FloderDialogControl folderDialog = new FloderDialogControl();
            folderDialog.Title = Func.GetResource("TechTrader.k28", "0").ToString();
            folderDialog.ShowNewFolder = false;
            folderDialog.Owner = mainWindow;
            folderDialog.Icon = Func.GetBitmapImage(m_window, "open2.png");
            folderDialog.ShowDialog();
            if (folderDialog.IsOk)
            {
                var filePath = folderDialog.SelectedPath + "\\ChartTrader.txt";
                if (File.Exists(filePath))
                {
                    try
                    {
                        //先關閉視窗
                        for (int i = TechTab.Items.Count - 2; i >= 0; i--)
                        {
                            // Closes from the last chart back to the first, so removals do not
                            // shift the indexes still to be visited. The tab's Tag is its close
                            // button, which btn_close_Click expects as sender.
                            btn_close_Click((TechTab.Items[i] as TabItem).Tag, null);
                        }
                        using (StreamReader mySaveFileSR = new StreamReader(filePath))
                        {
                            var i = 0;
                            string line = null;
                            while ((line = mySaveFileSR.ReadLine()) != null)
                            {
                                if (i == 1)
                                {
                                    m_symbolList = line;
                                }
                                else if (i == 2)
                                    m_rowcountList = line;
                                else if (i == 3)
                                    m_datacount = line;
                                else if (i == 4)
                                    m_symbolKind = line;
                                else if (i == 5)
                                    m_exchange = line;
                                else if (i == 6)
                                    m_timeType = line;
                                else if (i == 7)
                                    m_time_interval = line;
                                else if (i == 8)
                                    m_multi_symbol = line;
                                else if (i == 0)
                                {
                                    var tabInfo = line.Split(',');
                                    if (tabInfo.Length == 2)
                                    {
                                        int.TryParse(tabInfo[0], out m_count);
                                        int.TryParse(tabInfo[1], out m_tabIdx);
                                    }
                                }
                                i++;
                            }
                            mySaveFileSR.Close();
                        }
                        // New charts created by LoadTabInfo pick up this folder, so their state
                        // comes from the layout folder. It is cleared afterwards so later charts
                        // use the default location.
                        s_loadPath = folderDialog.SelectedPath + "\\";
                        LoadTabInfo();
                        s_loadPath = "";
                        MainWindow_Closing(null, null);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
                    }
                }
            }
        }        
        #endregion

        #region 工具列:設定商品
        /// <summary>
        /// Opens the settings dialog for the selected chart. Values are loaded from that chart
        /// first, and the dialog is created once and reused.
        /// </summary>
        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0) return;
            if (m_setting == null) m_setting = new TechSettingControl();
            m_setting.loadValue(techlist[TechTab.SelectedIndex]);
            if (m_window == null)
            {
                m_window = new myWindow();
                m_window.Owner = mainWindow;
                m_window.Deactivated += UserControl1_Deactivated;
                m_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            m_window.Icon = Func.GetBitmapImage(m_window, "setting.png");
            m_window.Title = Func.GetResource("TechTrader.k12").ToString();
            m_window.changeContent(m_setting);
            m_window.ShowDialog();
        }
        #endregion

        #region 工具列:週期

        /// <summary>
        /// Type 0 is daily bars and type 1 weekly bars, as in getDefaultDays.
        /// </summary>
        private void btn_dayType_Click(object sender, RoutedEventArgs e)
        {
            changePerid(0);            
        }

        private void btn_weekType_Click(object sender, RoutedEventArgs e)
        {
            changePerid(1);            
        }

        /// <summary>
        /// Popup type 3 shows the period picker in mode 5; the volume button below uses popup type
        /// 4 and mode 6. Placement and mode are set only when the popup last showed something else.
        /// The picker is given the selected chart's interval and type.
        /// </summary>
        private void btn_TickType_Click(object sender, RoutedEventArgs e)
        {
            if (m_Period == null)
            {
                m_Period = new TechPeriodControl();
                m_Period.m_parent = this;
            }
            if (m_Popup.m_type != 3)
            {
                m_Popup.Placement = PlacementMode.Bottom;
                m_Popup.PlacementTarget = sender as Button;
                m_Popup.m_type = 3;
                m_Period.m_type = 5;
            }
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                m_Period.m_minute_interval = techlist[TechTab.SelectedIndex].m_minute_interval;
                m_Period.m_TechType = techlist[TechTab.SelectedIndex].m_type;
            }
            m_Popup.StaysOpen = false;
            m_Popup.changeContent(m_Period);
            m_Popup.IsOpen = true;
        }

        private void btn_VolumeType_Click(object sender, RoutedEventArgs e)
        {
            if (m_Period == null)
            {
                m_Period = new TechPeriodControl();
                m_Period.m_parent = this;
            }
            if (m_Popup.m_type != 4)
            {
                m_Popup.Placement = PlacementMode.Bottom;
                m_Popup.PlacementTarget = sender as Button;
                m_Popup.m_type = 4;
                m_Period.m_type = 6;
            }
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                m_Period.m_minute_interval = techlist[TechTab.SelectedIndex].m_minute_interval;
                m_Period.m_TechType = techlist[TechTab.SelectedIndex].m_type;
            }
            m_Popup.StaysOpen = false;
            m_Popup.changeContent(m_Period);
            m_Popup.IsOpen = true;
        }
        #endregion

        #region 工具列 成交回報
        /// <summary>
        /// Shows the order detail report and titles it with the current account number and name.
        /// </summary>
        private void btn_ShowReport_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null) return;
            orderCtrl.TC_ShowOrderDetail();
            orderCtrl.winReport.Title = string.Format("{0}{1} {2}", s_reportTitle, orderCtrl.TC_Account, cboAccount.m_accName);
        }
        #endregion

        #region target changed
        /// <summary>
        /// Runs only for user-driven tab changes with a matching chart. It updates m_symbol, the
        /// title, the position bindings and the price colours, then syncs the period combo.
        /// </summary>
        private void TechTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //切換畫面//switch to the other symbol
            try
            {
                //人為操作切換才有效
                if (TechTab.SelectedIndex != -1 && !isAddTab && techlist.Count > TechTab.SelectedIndex)
                {
                    m_symbol = techlist[TechTab.SelectedIndex].m_symbol;
                    ChangeTitle();
                    SetPosition();
                    setButtonText();
                    // Resetting to -1 first makes the next assignment a real change even when the
                    // new chart uses the same combo entry. The change handler then calls
                    // changePerid with that chart's own type; with the type unchanged, it passes a
                    // depth of 0.
                    cboMinsType.SelectedIndex = -1;
                    if(techlist[TechTab.SelectedIndex].m_type == 4)
                    {
                        cboMinsType.SelectedIndex = minsList.IndexOf(techlist[TechTab.SelectedIndex].m_minute_interval);
                    }
                    else
                    {
                        setPeriodType(techlist[TechTab.SelectedIndex].m_type);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }


        /// <summary>
        /// Starts a drag when the left button is held over a chart tab and at least two charts are
        /// docked (three items counting the add tab). Presses over a button, such as the close
        /// button, are skipped. A snapshot of the chart becomes the drag cursor. DoDragDrop blocks
        /// until the drop ends; if the drop was not on one of this control's tabs, the chart pops
        /// out into its own window.
        /// </summary>
        private void TabItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.PrimaryDevice.LeftButton != MouseButtonState.Pressed)
                return;
            if (TechTab.Items.Count < 3 || isDragging) return;
            TabItem tabItem = e.Source as TabItem;
            if (tabItem == null || tabItem == tabItem_add) return;
            if (TreeHelper.TryFindFromPoint<Button>((UIElement)sender, e.GetPosition(tabItem)) != null)
            {
                return;
            }
            isDragging = true;
            dropInSelf = false;
            m_DragTabItem = tabItem;
            var item = (UserControl)tabItem.Content;
            if (item.ActualHeight == 0 || item.ActualWidth == 0) return;
            Func.SystemLogger(LogStatus.Normal, this, new string[] { "drag item start" });
            // Snapshot is rendered at 96 DPI at the chart's actual size. The image is then set to
            // 100 high before the cursor is built from it.
            RenderTargetBitmap rtb = new RenderTargetBitmap(
            (int)item.ActualWidth,
            (int)item.ActualHeight,
            96,
            96,
            PixelFormats.Pbgra32);
            rtb.Render((UserControl)tabItem.Content);
            System.Windows.Controls.Image temp = new System.Windows.Controls.Image();
            temp.Source = rtb;
            temp.Height = 100;
            my_cursor = CursorHelper.CreateCursor(temp, 0, 0, 96, 96);

            GiveFeedbackEventHandler feedback = new System.Windows.GiveFeedbackEventHandler(DragSource_GiveFeedback);
            this.GiveFeedback += feedback;

            DragDrop.DoDragDrop(tabItem, tabItem, System.Windows.DragDropEffects.All);

            isDragging = false;
            this.GiveFeedback -= feedback;
            Func.SystemLogger(LogStatus.Normal, this, new string[] { "drag item end" });
            if (dropInSelf)
                return;
            popTechWindow();
        }

        /// <summary>
        /// Double-clicking a tab's header text pops the chart out. At least two charts must be
        /// docked so one stays behind.
        /// </summary>
        private void tabItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (TechTab.Items.Count < 3 || e.ClickCount < 2) return;
            System.Windows.Controls.TextBlock obj = e.Source as System.Windows.Controls.TextBlock;
            if (obj == null)
                return;
            TabItem tabItem = obj.Tag as TabItem;
            if (tabItem == null || tabItem == tabItem_add) return;
            m_DragTabItem = tabItem;
            popTechWindow();
        }

        /// <summary>
        /// Handles a drop on a tab or on its header text. Any drop here marks dropInSelf, which
        /// stops the pop-out. Dropping onto another chart tab moves the dragged tab and its chart
        /// to that index. Example: dragging index 0 onto index 2 removes it, reinserts it at 2, and
        /// the old items 1 and 2 shift to 0 and 1.
        /// </summary>
        private void TabItem_Drop(object sender, DragEventArgs e)
        {
            Func.SystemLogger(LogStatus.Normal, this, new string[] { "drag item drop" });
            TabItem tabItem = e.Source as TabItem;
            TabItem dropped = e.Data.GetData(typeof(TabItem)) as TabItem;
            if ((tabItem == null && !(e.Source is System.Windows.Controls.TextBlock)) || dropped == null)
                return;
            if (tabItem == null)
            {
                tabItem = (e.Source as System.Windows.Controls.TextBlock).Parent as TabItem;
                if (tabItem == null)
                {
                    return;
                }
            }
            dropInSelf = true;
            if (!tabItem.Equals(dropped) && tabItem != tabItem_add)
            {
                isAddTab = true;
                int drgidx = TechTab.Items.IndexOf(dropped);
                int idx = TechTab.Items.IndexOf(tabItem);

                var tech = techlist[drgidx];
                TechTab.Items.Remove(dropped);
                TechTab.Items.Insert(idx, dropped);
                techlist.RemoveAt(drgidx);
                techlist.Insert(idx, tech);
                TechTab.SelectedIndex = idx;
                isAddTab = false;
            }
        }

        

        /// <summary>
        /// Replaces the standard drag cursors with the snapshot cursor for the whole drag.
        /// </summary>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                Mouse.SetCursor(my_cursor);

                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Moves m_DragTabItem's chart from techlist to poptechlist and removes its tab. The chart
        /// is detached from the tab before being placed in a myPopTechControl, because an element
        /// can have only one visual parent. The window is non-dialog, so "CloseAll" closes it. It
        /// is placed 50 pixels up and left of the cursor's screen position.
        /// </summary>
        private void popTechWindow()
        {
            try
            {
                myWindow win = new myWindow();
                win.Icon = mainWindow.Icon;
                win.m_isDialog = false;
                win.ShowInTaskbar = true;
                var index = TechTab.Items.IndexOf(m_DragTabItem);
                poptechlist.Add(techlist[index]);
                techlist.RemoveAt(index);
                TechTab.Items.Remove(m_DragTabItem);

                TechControl tmp = m_DragTabItem.Content as TechControl;
                m_DragTabItem.Content = null;
                win.Title = mainWindow.Title + " - " + MultiMainControl.TC_getShowSymbol(tmp.m_symbol);
                tmp.FontSize = FontSize;
                TechTab.SelectedIndex = 0;
                tmp.Tag = win;
                myPopTechControl mpc = new myPopTechControl(tmp.GetMainCtrl);
                // 40 pixels of extra height leave room for the wrapper's own content above the
                // chart.
                mpc.Height = tmp.ActualHeight + 40;
                mpc.Width = tmp.ActualWidth;
                mpc.changeContent(tmp);
                win.changeContent(mpc);
                win.Show();
                win.Left = System.Windows.Forms.Cursor.Position.X - 50;
                win.Top = System.Windows.Forms.Cursor.Position.Y - 50;
                win.Activate();
                Func.SystemLogger(LogStatus.Normal, this, new string[] { "pop window" });
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }

        }
        #endregion

        #region coborder selectionchanged
        /// <summary>
        /// Applies a newly chosen account. Orders are enabled, order items are re-sent unless the
        /// order control is resetting, the selected chart's position refreshes, and other listeners
        /// are told through "OrderManager_ChangeAccount".
        /// </summary>
        private void cboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (orderCtrl == null) return;
            try
            {
                if (!string.IsNullOrEmpty(cboAccount.m_account))
                {
                    orderCtrl.TC_Account = cboAccount.m_account;
                    setEnableOrder(true);
                    if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                    {
                        if (!orderCtrl.isReset)
                            orderCtrl.TC_PutOrderItem();
                        techlist[TechTab.SelectedIndex].m_orderContainer.SetPosition();
                        Func.SendMessage(this, MessageType.Global, orderCtrl.TC_Account, "OrderManager_ChangeAccount");
                        orderCtrl.winReport.Title = s_reportTitle + orderCtrl.TC_Account;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }
        #endregion

        #region order item

        /// <summary>
        /// Attaches an order line to the selected chart's main bar chart using the global draw
        /// colour, and switches order sending off. If the freehand tool (type 7) was active, the
        /// chart returns to the previous mouse mode.
        /// </summary>
        private void OrderLineButton_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.GetMainCtrl.TC_DrawCursorType = 0;
                BaseControl ctrl = tc.GetMainKBarChart();
                if (ctrl != null && tc.m_orderContainer != null)
                {
                    BaseLineClass myclass = new OrderLine();
                    myclass.setComponent(ctrl, tc.GetMainCtrl, mainControl.TC_GlobalSetDB.Rows[0][GlobalSettingKey.DrawLineColor.ToString()] as SolidColorBrush);
                    btn_status.IsChecked = false;
                    orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;
                }
                if(tc.GetMainCtrl.TC_DrawLineType == 7)
                {
                    tc.setLineType(m_lineType);
                }
            }
        }

        /// <summary>
        /// Keeps the toolbar in step with the shared drawing state on every mouse move. -1 checks
        /// the crosshair button, -2 the mouse button, and any other value checks the drawing button
        /// whose Tag equals that type.
        /// </summary>
        private void mouse_move(object sender, MouseEventArgs e)
        {
            if (mainControl.TC_DrawLineType == -1)
            {
                if (btn_cross.IsChecked != true)
                {
                    btn_cross.IsChecked = true;
                    Keyboard.Focus(btn_cross);
                }
            }
            else if (mainControl.TC_DrawLineType == -2)
            {
                if (btn_mouse.IsChecked != true)
                {
                    btn_mouse.IsChecked = true;
                    Keyboard.Focus(btn_mouse);
                }
            }
            else
            {
                btn_cross.IsChecked = false;
                btn_mouse.IsChecked = false;
                foreach (object o in drawPanel.Children)
                {
                    if (o is RadioButton)
                    {
                        (o as RadioButton).IsChecked = false;
                        if ((o as RadioButton).Tag.ToString() == mainControl.TC_DrawLineType.ToString())
                        {
                            (o as RadioButton).IsChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as OrderLineButton_Click, but attaches a trend line.
        /// </summary>
        private void TrendLineButton_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.GetMainCtrl.TC_DrawCursorType = 0;
                BaseControl ctrl = tc.GetMainKBarChart();
                if (ctrl != null && tc.m_orderContainer != null)
                {
                    BaseLineClass myclass = new TrendLine();
                    myclass.setComponent(ctrl, tc.GetMainCtrl, mainControl.TC_GlobalSetDB.Rows[0][GlobalSettingKey.DrawLineColor.ToString()] as SolidColorBrush);
                    btn_status.IsChecked = false;
                    orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;
                }
                if (tc.GetMainCtrl.TC_DrawLineType == 7)
                {
                    tc.setLineType(m_lineType);
                }
            }
        }

        /// <summary>
        /// Same steps as OrderLineButton_Click, but attaches a golden-section line.
        /// </summary>
        private void GoldenLineButton_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.GetMainCtrl.TC_DrawCursorType = 0;
                BaseControl ctrl = tc.GetMainKBarChart();
                if (ctrl != null && tc.m_orderContainer != null)
                {
                    BaseLineClass myclass = new GoldenLine();
                    myclass.setComponent(ctrl, tc.GetMainCtrl, mainControl.TC_GlobalSetDB.Rows[0][GlobalSettingKey.DrawLineColor.ToString()] as SolidColorBrush);
                    btn_status.IsChecked = false;
                    orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;

                }
                if (tc.GetMainCtrl.TC_DrawLineType == 7)
                {
                    tc.setLineType(m_lineType);
                }
            }
        }

        /// <summary>
        /// Switches the selected chart to freehand drawing (type 7). The first time, the chart
        /// receives the class that main_usercontrol_Loaded registered on mainControl, with line
        /// width 2. The current global draw colour is applied on every click.
        /// </summary>
        private void CustomDrawButton_Click(object sender, RoutedEventArgs e)
        {
            
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.setLineType(7);
                tc.GetMainCtrl.TC_DrawCursorType = 0;
                if (tc.GetMainCtrl.TC_DrawLineClass(7) == null)
                {
                    tc.GetMainCtrl.TC_AddLineClass(7, mainControl.TC_DrawLineClass(7));
                    tc.GetMainCtrl.TC_DrawLineWidth = 2;
                }
                tc.GetMainCtrl.TC_DrawLineColor = (SolidColorBrush)mainControl.TC_GlobalSetDB.Rows[0][GlobalSettingKey.DrawLineColor.ToString()];
            }
            
        }

        /// <summary>
        /// Selects a drawing tool for the selected chart. The first time a chart needs that type,
        /// the class named in mapLine is created by reflection. Example:
        /// "TechLine.DrawLine.DrawPath" loads assembly "TechLine", and the loop rejoins the parts
        /// into the full type name.
        /// </summary>
        private void btn_drawLine_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0) return;
            var ctrl = sender as RadioButton;
            if (ctrl == null) return;
            var iType = int.Parse(ctrl.Tag.ToString());
            ctrl.IsChecked = true;
            TechControl tc = techlist[TechTab.SelectedIndex];
            mainControl.TC_DrawLineType = iType;
            m_lineType = iType;
            tc.GetMainCtrl.TC_DrawCursorType = 0;
            if(tc.GetMainCtrl.TC_DrawLineClass(iType) == null)
            { 
                if (mapLine.ContainsKey(iType))
                { 
                    string[] test = mapLine[iType].Split('.');
                    Assembly ass = Assembly.Load(test[0]);
                    Type ptype = null;
                    string typeName = test[0];
                    for (int i = 1; i < test.Length; i++)
                        typeName = typeName + "." + test[i];
                    ptype = ass.GetType(typeName);
                    // An unknown type name leaves the chart without that drawing class.
                    if (ptype == null)
                        return;
                    var dl = Activator.CreateInstance(ptype) as BaseDrawLine;
                    if (dl != null)
                    {
                        tc.GetMainCtrl.TC_AddLineClass(iType, dl);
                    }
                    tc.GetMainCtrl.TC_DrawLineWidth = 2;
                }
            }
        }

        /// <summary>
        /// Colour picker changes apply to the shared draw colour.
        /// </summary>
        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if(mainControl != null)
                mainControl.TC_DrawLineColor = new SolidColorBrush(colorPicker.SelectedColor);
        }

        private void btn_Redo_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0) return;
            techlist[TechTab.SelectedIndex].GetMainCtrl.TC_drawLineReverse();
        }

        private void btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0) return;
            techlist[TechTab.SelectedIndex].GetMainCtrl.TC_drawLineClear();
        }

        private void AddTechLine_Click(object sender, RoutedEventArgs e)
        {
            if (gridChart.Visibility == System.Windows.Visibility.Collapsed)
            {
                gridChart.Visibility = System.Windows.Visibility.Visible;
            }
            else
                gridChart.Visibility = System.Windows.Visibility.Collapsed;

        }

        /// <summary>
        /// Reloads the selected chart and keeps the reload button disabled for the 3 second timer
        /// interval.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                btn_reload.IsEnabled = false;
                techlist[TechTab.SelectedIndex].TechReload();
                timer.Start();
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            btn_reload.IsEnabled = true;
        }

        /// <summary>
        /// Mode -2 is the plain mouse pointer. It is stored in m_lineType even when no chart is
        /// open.
        /// </summary>
        private void MouseButton_Click(object sender, RoutedEventArgs e)
        {
            m_lineType = -2;
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                btn_mouse.IsChecked = true;
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.setLineType(-2);
                tc.GetMainCtrl.TC_DrawCursorType = 0;
            }
        }

        /// <summary>
        /// Mode -1 is the crosshair.
        /// </summary>
        private void CrossButton_Click(object sender, RoutedEventArgs e)
        {
            m_lineType = -1;
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                btn_cross.IsChecked = true;
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.setLineType(-1);
                tc.GetMainCtrl.TC_DrawCursorType = 0;
            }
        }


        /// <summary>
        /// Cursor type -9 puts the selected chart into erase mode. Order sending is switched off as
        /// with the other drawing tools.
        /// </summary>
        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                TechControl tc = techlist[TechTab.SelectedIndex];
                tc.GetMainCtrl.TC_DrawCursorType = -9;
                btn_status.IsChecked = false;
                if(orderCtrl != null)
                    orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;
                if (tc.GetMainCtrl.TC_DrawLineType == 7)
                {
                    tc.setLineType(m_lineType);
                }
            }
        }
        #endregion

        #region 色盤工具列
        /// <summary>
        /// Shows the colour pad centred over the tabs. It is given the current line type of the
        /// selected chart.
        /// </summary>
        private void ColorPad_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                if (m_Popup.m_type != 5)
                {
                    m_Popup.PlacementTarget = TechTab;
                    m_Popup.Placement = PlacementMode.Center;
                    m_Popup.m_type = 5;
                }
                TechControl tc = techlist[TechTab.SelectedIndex];
                m_Popup.m_linetype = tc.GetMainCtrl.TC_DrawLineType;
                m_Popup.StaysOpen = false;

                m_Popup.changeContent(colorpad);
                m_Popup.IsOpen = true;
            }
        }

        #endregion

        #region order Action

        /// <summary>
        /// Order quantity follows the up-down control directly.
        /// </summary>
        private void intUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (orderCtrl == null) return;
            orderCtrl.TC_Quantity = intUpDown.Value.Value;
        }

        /// <summary>
        /// Order type is the combo index plus one, so the first entry is 1.
        /// </summary>
        private void cbo_ordertype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (orderCtrl == null) return;
            orderCtrl.m_OrderType = cbo_ordertype.SelectedIndex + 1;
        }

        /// <summary>
        /// Maps the combo choice to a period and applies it to the selected chart. Example: index 3
        /// gives minutes with minsList[3] = 5, and index 9 gives type 1 (week). Depth comes from
        /// getDefaultDays only when the type differs from the chart's current one; otherwise 0 is
        /// passed.
        /// </summary>
        private void cboMinsType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboMinsType.SelectedIndex != -1 && !isAddTab)
            { 
                int cnt = 0;
                int interval = 0;
                if (cboMinsType.SelectedIndex < minsList.Count)
                {
                    m_type = 4;
                    interval = minsList[cboMinsType.SelectedIndex];
                }
                else
                {
                    m_type = cboMinsType.SelectedIndex - minsList.Count;
                }
                if(techlist.Count > 0 && TechTab.SelectedIndex < techlist.Count
                    && techlist[TechTab.SelectedIndex].m_type != m_type)
                {
                    cnt = getDefaultDays(m_type);
                }
                changePerid(m_type, interval, cnt);
            }
        }

        /// <summary>
        /// Side 1 is buy and 2 is sell. The price "0" sends a market order, and the order type
        /// comes from cbo_ordertype.
        /// </summary>
        private void BuyMarket_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                techlist[TechTab.SelectedIndex].sentPlaceOrder(cbo_ordertype.SelectedIndex + 1, 1, "0");                
            }
        }

        private void SellMarket_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                techlist[TechTab.SelectedIndex].sentPlaceOrder(cbo_ordertype.SelectedIndex + 1, 2, "0");                
            }
        }

        private void BuyLimit_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                // Buy limit uses the displayed ask text as its price; sell limit uses the
                // displayed bid text.
                techlist[TechTab.SelectedIndex].sentPlaceOrder(cbo_ordertype.SelectedIndex + 1, 1, txt_ask.Text);
                
            }
        }

        private void SellLimit_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                techlist[TechTab.SelectedIndex].sentPlaceOrder(cbo_ordertype.SelectedIndex + 1, 2, txt_bid.Text);                
            }
        }

        /// <summary>
        /// Closes a long position by sending side 2 for the full buy quantity. ClosePut below does
        /// the reverse with side 1.
        /// </summary>
        private void CloseCall_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null) return;
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                int count = int.Parse(techlist[TechTab.SelectedIndex].m_orderContainer.m_position.buyPosition);
                if (count > 0)
                {
                    orderCtrl.sentBuySell(m_symbol, count, 2, 0);
                }
            }
        }

        private void ClosePut_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null) return;
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                int count = int.Parse(techlist[TechTab.SelectedIndex].m_orderContainer.m_position.sellPosition);
                if (count > 0)
                {
                    orderCtrl.sentBuySell(m_symbol, count, 1, 0);
                }
            }
        }

        /// <summary>
        /// Closes both sides of the selected chart's position, each only when its quantity is
        /// positive.
        /// </summary>
        private void CloseAll_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null) return;
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                int sellcount = int.Parse(techlist[TechTab.SelectedIndex].m_orderContainer.m_position.sellPosition);
                int buycount = int.Parse(techlist[TechTab.SelectedIndex].m_orderContainer.m_position.buyPosition);
                if (sellcount > 0)
                {
                    orderCtrl.sentBuySell(m_symbol, sellcount, 1, 0);
                }
                if (buycount > 0)
                {
                    orderCtrl.sentBuySell(m_symbol, buycount, 2, 0);
                }
            }
        }

        private void DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                techlist[TechTab.SelectedIndex].m_orderContainer.DeleteAllOrder();
            }
        }

        /// <summary>
        /// Order sending can only be switched on once an account is chosen; otherwise the switch is
        /// reset and a message is shown.
        /// </summary>
        private void OrderStatus_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(cboAccount.m_account))
            {
                orderCtrl.TC_isOrderOn = btn_status.IsChecked.Value;
            }
            else
            {
                btn_status.IsChecked = false;
                MessageBox.Show(Func.GetResource("TechApp.TechOrder.k44", "").ToString());
            }
        }

        /// <summary>
        /// Take-profit and stop-loss checkboxes pass their state and amount to the order control.
        /// </summary>
        private void Profit_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null) return;
            orderCtrl.TC_setProfit((sender as CheckBox).IsChecked.Value, (double)txt_profit.Value.Value, "0", "0", 1);
        }

        private void StopLoss_Click(object sender, RoutedEventArgs e)
        {
            if (orderCtrl == null) return;
            orderCtrl.TC_setStopLoos((sender as CheckBox).IsChecked.Value, (double)txt_stoploss.Value.Value, "0", "0", 1);
        }
        #endregion

        #region 啟動時執行動作
        /// <summary>
        /// Finishes setup once the control is in the visual tree. It restores saved tabs, resolves
        /// the host window, sets isLoad, binds the colour and order toggles, builds the drawing
        /// buttons, and then handles any pending startup request. The reload timer is created after
        /// the try block.
        /// </summary>
        private void main_usercontrol_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                base.Background = System.Windows.Media.Brushes.WhiteSmoke;
                OrderPanel.Visibility = Visibility.Collapsed;
                isHideOrder = true;
                if (!isHideOrder)
                {
                    orderCtrl = new OrderControl();
                    orderCtrl.setMainControl(mainControl);
                    orderCtrl.TC_isOrderOn = false; //預設為關閉
                }

                LoadTabInfo();
                cboAccount.setMainControl(mainControl);
                // Any stored mouse type other than "0", including "-1", switches to the plain
                // mouse mode.
                if (Func.GetAppCommonProperty("TechTradeMouseType", "0").ToString() != "0")
                {
                    MouseButton_Click(null, null);
                }
                if (Func.GetAppCommonProperty("ShowTick", "0").ToString() == "1")
                {
                    btn_TickType.Visibility = System.Windows.Visibility.Visible;
                }
                setEnableOrder(false);
                
                if (Parent is Window)
                {
                    mainWindow = Parent as Window;                    
                }else
                {
                    mainWindow = Prop.MainWindow;
                }
                isLoad = true;

                mainControl.TC_SetGlobalBinding(colorPicker, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty,
                                        GlobalSettingKey.DrawLineColor, new TechLine.Components.Base.BrushToColorValueConverter());
                mainControl.TC_DrawLineColor = (SolidColorBrush)mainControl.TC_GlobalSetDB.Rows[0][GlobalSettingKey.DrawLineColor.ToString()];
                colorPicker.SelectedColor = mainControl.TC_DrawLineColor.Color;

                
                m_visible = mainControl.TC_getGlobalBinding(GlobalSettingType.BooleanProperty, "Order_Canvas", "true") as TechLine.Components.Base.BaseProperty<bool>;
                Binding bind = new Binding("Value");
                bind.Source = m_visible;
                orderVisible.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, bind);

                var drawlist = mainControl.TC_LoadLineList();
                for (int i = 0; i < drawlist.Count; i++)
                {
                    var content = drawlist[i].Split(';');
                    // Only entries with exactly four ';'-separated fields become toolbar buttons.
                    if (content.Length == 4)
                    {
                        AddDrawButton(content);
                    }
                }

                //先加入手繪線，避免原來儲存的手繪無法顯示
                if (mainControl.TC_DrawLineClass(7) == null)
                {
                    string[] test = "TechLine.DrawLine.DrawPath".Split('.');
                    Assembly ass = Assembly.Load(test[0]);
                    Type ptype = null;
                    string typeName = test[0];
                    for (int i = 1; i < test.Length; i++)
                        typeName = typeName + "." + test[i];
                    ptype = ass.GetType(typeName);
                    if (ptype == null)
                        return;
                    var dl = Activator.CreateInstance(ptype) as BaseDrawLine;
                    if (dl != null)
                    {
                        mainControl.TC_AddLineClass(7, dl);
                    }
                }
                // If the quote connection came up before loading finished, the ready topic is
                // published here instead of in the QuoteConnect branch.
                if (isConnect)
                {
                    var ready = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                    mainControl.PublicTopic(ready, 0, "Ready");
                }
                Func.SystemLogger(LogStatus.Normal, this, new string[] { "load:" + s_tmpSymbol });
                // Startup priority: a pending symbol first, then held launch parameters, and only
                // when nothing was saved and no symbol is open, the new-symbol dialog.
                if (!string.IsNullOrEmpty(s_tmpSymbol))
                {//啟動時有指定商品
                    if (isConnect)
                    {
                        string reval = FindSymbolName(s_tmpSymbol);
                        if (!string.IsNullOrEmpty(reval))
                        {
                            m_symbol = s_tmpSymbol;
                            s_tmpSymbol = "";
                            addSymbol(reval, m_type);
                        }
                    }
                }
                else if(m_msglist != null && m_msglist.Length > 0)
                {
                    if (isConnect)
                    {
                        changeSymbol(m_msglist);
                    }
                }
                else if(string.IsNullOrEmpty(m_symbolList) 
                    && string.IsNullOrEmpty(m_symbol))
                {//沒有上次資料
                    //產生商品視窗 
                    base.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            // Dialog is opened through the dispatcher so it appears after the
                            // Loaded handler has returned.
                            btn_find_Click(btn_find, null);                                                        
                        }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.StackTrace });
            }
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(3);
            timer.Tick += timer_Tick;
        }

        /// <summary>
        /// Default history depth for a period type: 5 for minutes (4), 360 for days (0), 700 for
        /// weeks (1), 1200 for months (2), and 30 for any other type.
        /// </summary>
        private int getDefaultDays(int type)
        {
            var cnt = 30;
            switch (type)
            {
                case 4/*Min*/:
                    cnt = 5;
                    break;
                case 0/*Day*/:
                    cnt = 360;
                    break;
                case 1/*Week*/:
                    cnt = 700;
                    break;
                case 2/*Month*/:
                    cnt = 1200;
                    break;
            }
            return cnt;
        }

        private void TechListCtrl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion
    }
}
