/*
 * Hosts a day-trend chart: a UserControl that builds a MultiMainControl2 trend container, wires it
 * into the XAML techControl on first load, and loads K data for the chosen symbol. Symbol changes
 * arrive through OnFrameworkMessageEx from the symbol group or "i3SendTopic". They are stored in
 * m_tmpSymbol/m_tmpName and loaded at once only while the control is visible; otherwise
 * UserControl_Loaded loads them later. A per-container mouse-event group toggles the info items,
 * and the row/index helpers read, write, show or hide the charts inside techControl's
 * TechLineContainer rows. TC_Close unregisters the three message groups and clears both controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using TechLine.Container;
using TechLine.Components.Base;
using TechLine.Components;
using TechLine.Controller;
using TechLine.DrawLine;
using TCoreAPI;
using I4Framework;


namespace TechApp
{
    public partial class DayTrendControl : UserControl
    {
        /// <summary>
        /// Chart container created in InitCtrl; TC_Close sets it to null, and the message and load
        /// paths check for null before fetching data.
        /// </summary>
        public MultiMainControl mainControl;
        public Window parentWindow;

        /// <summary>
        /// Set only by the custom constructor, before it calls InitCtrl, so that InitCtrl can copy
        /// the parsed scale width and left-scale flag into the new container.
        /// </summary>
        bool m_isCust;

        /// <summary>
        /// Chart line definition handed to techControl.simpleTechLine on first load.
        /// </summary>
        string t_param = "";
        /// <summary>
        /// Optional sixth field of the custom string; when non-empty it replaces the container's
        /// TC_HashCode as the suffix of m_MouseEvent.
        /// </summary>
        string m_strMainKey = "";

        /// <summary>
        /// Guards the one-time chart setup in UserControl_Loaded, since WPF can raise Loaded again
        /// when the control re-enters the visual tree.
        /// </summary>
        bool m_isInit;
        /// <summary>
        /// Flags parsed from fields 1 to 3 of the custom string, where only the text "1" sets them
        /// to true.
        /// </summary>
        bool m_isleftScale;
        bool m_timeHide;
        bool m_isHideInfoTitle;

        string m_ctrlName = "DayTrend";
        /// <summary>
        /// Symbol currently shown; compared with m_tmpSymbol to decide whether a reload is pending.
        /// </summary>
        public string m_symbol = "";
        /// <summary>
        /// Latest symbol received by message, possibly not yet loaded because the control was not
        /// visible at the time.
        /// </summary>
        public string m_tmpSymbol = "";
        public string m_symbolName = "";
        public string m_tmpName = "";
        public string m_GroupName = "";
        public string m_MouseEvent = "";

        /// <summary>
        /// These defaults stay unless the custom string has five or more fields; a field that fails
        /// double.TryParse sets the value to 0, not back to the default.
        /// </summary>
        double t_scaleWidth = 47;
        double t_crossThickness = 1;

        /// <summary>
        /// When true, the first load hides every chart through showContainer(false), and the
        /// mouse-in message never shows the info items.
        /// </summary>
        public bool m_hide;
        /// <summary>
        /// Reset to 0 by each GetData call before being passed to TC_GetKData.
        /// </summary>
        public int m_shift = 0;
        /// <summary>
        /// Stays -1 unless the DateCount_MinK_Simple property is above 0, in which case InitCtrl
        /// reads View_Simple (default 90).
        /// </summary>
        public int m_views = -1;
        public int m_type = 4;
        public int m_day_count_minK = 0;
        string m_start_date_k = "20000101";

        /// <summary>
        /// InitCtrl runs with m_isCust still false, so no custom scale settings apply; then an
        /// average-price line plus a volume chart are set and the control listens on
        /// "I4_ChangeSymbol".
        /// </summary>
        public DayTrendControl()
        {
            this.InitCtrl();
            t_param = "0:平均价:平均价:TechLine.Components.Avg:1,#FFFF00,1;1:TechLine.Components.Volume:Gray,#FF0000,#008000";
            m_GroupName = "I4_ChangeSymbol";
            Func.RegisterMessage(this, "I4_ChangeSymbol");
        }

        /// <summary>
        /// Example custom string "47,1,0,0,2,KEY" gives scale width 47, left scale on, time line
        /// shown, info title shown, cross thickness 2 and main key "KEY". Fewer than five
        /// comma-separated fields leave every custom default untouched.
        /// </summary>
        public DayTrendControl(string techline_param, string CtrlName, string strGroupName = "", bool isCustom = false, string strCustom = "")
        {

            m_isCust = isCustom;
            if (m_isCust)
            {
                // IndexOf must be above 0, so a string that starts with a comma is ignored
                // entirely.
                if (strCustom.IndexOf(",") > 0)
                {
                    string[] arrCust = strCustom.Split(',');
                    if (arrCust.Length > 4)
                    {
                        double.TryParse(arrCust[0], out t_scaleWidth);
                        if(arrCust[1]=="1")
                            m_isleftScale = true;
                        if (arrCust[2] == "1")
                            m_timeHide = true;
                        if (arrCust[3] == "1")
                            m_isHideInfoTitle = true;
                        double.TryParse(arrCust[4], out t_crossThickness);
                        if (arrCust.Length > 5)
                        {
                            m_strMainKey = arrCust[5];
                        }
                    }
                }
            }
            // Must be set before InitCtrl, which passes m_ctrlName to the MultiMainControl2
            // constructor.
            if (!string.IsNullOrEmpty(CtrlName))
                m_ctrlName = CtrlName;

            InitCtrl();
            // Only an empty string gets the default average line; null is stored as is.
            if (techline_param == "")
                techline_param = "0:平均价:平均价:TechLine.Components.Avg:5,#FFFF00,1";

            t_param = techline_param;
            // The default group here is "ChangeSymbol", unlike "I4_ChangeSymbol" in the
            // parameterless constructor.
            if (string.IsNullOrEmpty(strGroupName))
                m_GroupName = "ChangeSymbol";
            else
                m_GroupName = strGroupName;

            Func.RegisterMessage(this, m_GroupName);
        }
        /// <summary>
        /// Loads the XAML, reads the minute-K app properties and creates the container with its
        /// trend settings and message registrations.
        /// </summary>
        private void InitCtrl()
        {
            InitializeComponent();
            // The property must parse as an integer; int.Parse throws otherwise and the
            // constructor fails.
            m_day_count_minK = int.Parse(Func.GetAppProperty("DateCount_MinK_Simple", "0").ToString());
            if (m_day_count_minK > 0)
            {
                m_views = int.Parse(Func.GetAppProperty("View_Simple", "90").ToString());
            }

            // The mouse-event and "i3SendTopic" registrations happen only inside this branch,
            // together with the container creation.
            if (mainControl == null)
            {
                mainControl = new MultiMainControl2(m_ctrlName);

                if (m_isCust)
                {
					mainControl.m_scalseWidth=t_scaleWidth;
					mainControl.m_isLeftScalse=m_isleftScale;
                }

                this.mainControl.Name = "DayTrendcontainer";

                this.mainControl.m_Name = mainControl.Name;
                mainControl.TC_ShiftHeader = 16;
                mainControl.TC_ShiftBottom = 8;
                mainControl.m_isTopScalse = true;
                mainControl.TC_ContainerType = ContainerType.trend;
                mainControl.TC_DrawLineType = -1;
                // m_MouseEvent has to be fixed here, because TC_Close unregisters the same name
                // later.
                if (string.IsNullOrEmpty(m_strMainKey))
                {
                    m_MouseEvent = "DAYTRENDMOUSEIN" + mainControl.TC_HashCode;
                }
                else
                {
                    m_MouseEvent = "DAYTRENDMOUSEIN" + m_strMainKey;
                }
                Func.RegisterMessage(this, m_MouseEvent);
                Func.RegisterMessage(this, "i3SendTopic");
            }
        }

        /// <summary>
        /// lock(this) keeps closing from overlapping the locked data load in OnFrameworkMessageEx.
        /// Messages are unregistered first so none reach a half-cleared control; the container is
        /// then told it is closing, Loaded is detached, and techControl is cleared before the
        /// container. A second call only logs, since mainControl is already null. Exceptions are
        /// logged and swallowed.
        /// </summary>
        public void TC_Close()
        {
            lock (this)
            {
                try
                {
                    // Logged at ERROR level as a close trace, not because of a failure.
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "DayTrend_Close:" + m_ctrlName);
                    if (mainControl != null)
                    {
                        Func.UnRegisterMessage(this, m_MouseEvent);
                        Func.UnRegisterMessage(this, m_GroupName);
                        Func.UnRegisterMessage(this, "i3SendTopic");

                        mainControl.MainWindow_Closing(null, null);
                        this.Loaded -= new RoutedEventHandler(UserControl_Loaded);
                        techControl.TC_Clear(0);
                        techControl = null;
                        parentWindow = null;
                        mainControl.TC_Clear();
                        mainControl = null;
                    }

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FATAL, this, ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// The first load attaches the container to techControl, builds the lines, hooks bar
        /// movement and adds the optional time scale. Every load then focuses txtView and applies
        /// any symbol that arrived while the control was not visible.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_isInit == false)
            {
                m_isInit = true;
                techControl.setMainControl(mainControl, 1);
                techControl.simpleTechLine(t_param, ContainerType.trend);
                techControl.regMessage(mainControl.TC_MoveByBar);
                techControl.showInfoItem(false);

                if (!m_timeHide)
                {
                    Style style = Func.GetResource("TimeLine.Canvas", null) as Style;
                    this.mainControl.AddTimeScale(this.body_grid, style, 0);
                }
                techControl.SetCrossThickness(t_crossThickness);
                // Assumes simpleTechLine left at least one TechLineContainer in techControl.grid;
                // the second chart of that first row is switched to trend mode.
                TechLineContainer techlineContainer = techControl.grid.Children[0] as TechLineContainer;

                if (techlineContainer.M_Charts.Children.Count > 1)//成交量
                {
                    (techlineContainer.M_Charts.Children[1] as TechInterface).TC_Container = ContainerType.trend;
                }
                if (m_hide) showContainer(false);
            }
            this.txtView.Focus();

            // Applies the symbol held back by OnFrameworkMessageEx while the control was not
            // visible.
            if (m_symbol != m_tmpSymbol)
            {
                if (mainControl != null)
                {
                    m_symbolName = m_tmpName;
                    m_symbol = m_tmpSymbol;
                    GetData(m_symbol, m_symbolName);
                }
            }

        }
        /// <summary>
        /// Symbol messages always update the pending symbol, but data loads under the lock only
        /// when the symbol differs, the control is visible and the container still exists.
        /// Mouse-event messages show the info items only for the value "1" while m_hide is false;
        /// any other value hides them. Exceptions are logged and swallowed.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string strGroup = Group as string;
                if (strGroup == m_GroupName || strGroup == "i3SendTopic")
                {
                    TCoreAPI.DataObject pSec = MsgData as TCoreAPI.DataObject;
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "ChangeSymbol-Param :" + (pSec != null ? pSec.Symbol : ""));
                    if (pSec != null)
                    {
                        m_tmpSymbol = pSec.Symbol;
                        m_tmpName = pSec.SecurityName;
                        if (m_symbol != pSec.Symbol && this.IsVisible && mainControl != null)
                        {
                            lock (this)
                            {
                                m_symbolName = pSec.SecurityName;
                                m_symbol = pSec.Symbol;
                                GetData(m_symbol, m_symbolName);
                            }
                        }
                    }
                }
                else if (strGroup == m_MouseEvent)
                {
                    if (MsgData.ToString() == "1" && m_hide == false)
                        techControl.showInfoItem(true);
                    else
                        techControl.showInfoItem(false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.StackTrace);
            }
        }
        /// <summary>
        /// Does nothing for an empty symbol. It sets the display name, sends a status command,
        /// requests K data and updates the window title. The name and command use m_symbol while
        /// the request uses the parameter; both callers assign m_symbol = symbol first.
        /// </summary>
        private void GetData(string symbol, string symbolName = "")
        {
            m_shift = 0;
            if (symbol != "")
            {
                //系統通知狀態
                this.mainControl.TC_SymbolName = MultiMainControl.TC_getShowSymbol(m_symbol);
                // Sends "Command:<symbol>" to the group named by the container's TC_StatusChange.
                Func.SendMessage(this, I4Framework.Define.MessageType.Normal, "Command:" + m_symbol, mainControl.TC_StatusChange);
                mainControl.TC_GetKData(symbol, m_start_date_k, m_views, m_type, m_shift, 1,m_day_count_minK);
                ChangeTitle();
            }
        }
        /// <summary>
        /// Keeps the title up to one character past the first '-' and appends the symbol name.
        /// Example: "Day Trend - Old" has '-' at index 10, so Substring(0, 12) keeps "Day Trend - "
        /// and the new name follows. Only applies when the direct parent is a Window.
        /// </summary>
        private void ChangeTitle()
        {
            if (this.Parent is Window)
            {
                string title = (this.Parent as Window).Title;
                title = title.Substring(0, title.IndexOf("-") + 2) + mainControl.TC_SymbolName;
                (this.Parent as Window).Title = title;
            }
        }
        /// <summary>
        /// Forwards a brush setting to the container's global settings under the given key.
        /// </summary>
        public void SetBrushCustomProperty(string strKey, string strValue)
        {
            mainControl.TC_SetGlobalValue(GlobalSettingType.BrushProperty, strKey, strValue);
        }
        /// <summary>
        /// Returns null when the row is out of range. With a valid idx, only that chart's items are
        /// returned; with idx -1 or out of range, the non-empty lists of every chart in the row are
        /// concatenated.
        /// </summary>
        public List<InfoItem> getInfoItemList(int row, int idx = -1)
        {
            List<InfoItem> infoList = null;
            if (row > -1 && techControl.grid.Children.Count > row)
            {
                TechLineContainer tcontainer = techControl.grid.Children[row] as TechLineContainer;
                if (idx != -1 && tcontainer.M_Charts.Children.Count > idx)
                {
                    infoList = ((tcontainer.M_Charts.Children[idx]) as BaseControl).TC_GetInfoItemList();
                }
                else
                {
                    infoList = new List<InfoItem>();
                    for (int icnt = 0; icnt < tcontainer.M_Charts.Children.Count; icnt++)
                    {
                        List<InfoItem> tmpList = ((tcontainer.M_Charts.Children[icnt]) as BaseControl).TC_GetInfoItemList();
                        if (tmpList != null && tmpList.Count > 0)
                            infoList.AddRange(tmpList);
                    }
                }
            }
            return infoList;
        }

        /// <summary>
        /// With itype 1, items go only to the first InfoItemContainer in techList, and with idx set
        /// only the item at position idx-1 is applied. Example: idx 2 applies infoList[1] only. Any
        /// other itype applies every item to every container. Exceptions are logged.
        /// </summary>
        public void setInfoItemList(int row, List<InfoItem> infoList, int itype, int idx = -1)
        {

            if (row > -1 && techControl.grid.Children.Count > row && infoList != null)
            {
                TechLineContainer tcontainer = techControl.grid.Children[row] as TechLineContainer;
                if (tcontainer != null)
                {
                    try
                    {
                        for (int ll = 0; ll < infoList.Count; ll++)
                        {
                            InfoItem info = infoList[ll];
                            if (itype == 1)
                            {
                                if (idx == -1 || ll == idx - 1)
                                {
                                    tcontainer.techList.ElementAt(0).setInfoItem(info, itype);
                                }
                            }
                            else
                            {
                                foreach (InfoItemContainer item in tcontainer.techList)
                                    item.setInfoItem(info, itype);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, "setInfoItemList", ex.StackTrace);
                    }
                }
            }
        }
        /// <summary>
        /// A row of -1 or out of range affects every row, and an idx of -1 or out of range affects
        /// every chart in the row. The scale of chart 0 is shown or hidden with them. Only when one
        /// row and one chart are shown are that row's scale limits taken from the chart's view
        /// range and the row redrawn first. Info items are toggled only when a single row is given.
        /// Hidden, unlike Collapsed, keeps the layout space.
        /// </summary>
        public void showContainer(bool isShow = false, int row = -1, int idx = -1)
        {
            if (row != -1 && techControl.grid.Children.Count > row)
            {
                TechLineContainer tcontainer = techControl.grid.Children[row] as TechLineContainer;
                if (idx != -1 && tcontainer.M_Charts.Children.Count > idx)
                {
                    if (isShow)
                    {
                        BaseControl bc = tcontainer.M_Charts.Children[idx] as BaseControl;
                        mainControl.TC_SetScaleMax(row, bc.TC_viewMax);
                        mainControl.TC_SetScaleMin(row, bc.TC_viewMin);
                        mainControl.ReDrawChart(row);
                        bc.Visibility = System.Windows.Visibility.Visible;
                        (tcontainer.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Visible;
                        tcontainer.showInfoItem(true);
                    }
                    else
                    {
                        (tcontainer.M_Charts.Children[idx] as BaseControl).Visibility = System.Windows.Visibility.Hidden;
                        (tcontainer.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Hidden;
                        tcontainer.showInfoItem(false);
                    }
                }
                else
                {
                    if (isShow)
                    {
                        for (int i = 0; i < tcontainer.M_Charts.Children.Count; i++)
                        {
                            BaseControl bc = tcontainer.M_Charts.Children[i] as BaseControl;
                            bc.Visibility = System.Windows.Visibility.Visible;
                        }
                        (tcontainer.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Visible;
                        tcontainer.showInfoItem(true);
                    }
                    else
                    {
                        for (int i = 0; i < tcontainer.M_Charts.Children.Count; i++)
                        {
                            BaseControl bc = tcontainer.M_Charts.Children[i] as BaseControl;
                            bc.Visibility = System.Windows.Visibility.Hidden;
                        }
                        (tcontainer.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Hidden;
                        tcontainer.showInfoItem(false);
                    }
                }
            }
            else
            {
                for (int icnt = 0; icnt < techControl.grid.Children.Count; icnt++)
                {
                    TechLineContainer tcontainer = techControl.grid.Children[icnt] as TechLineContainer;

                    if (isShow)
                    {
                        if (idx != -1 && tcontainer.M_Charts.Children.Count > idx)
                        {
                            (tcontainer.M_Charts.Children[idx] as BaseControl).Visibility = System.Windows.Visibility.Visible;
                            (tcontainer.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            for (int i = 0; i < tcontainer.M_Charts.Children.Count; i++)
                            {
                                BaseControl bc = tcontainer.M_Charts.Children[i] as BaseControl;
                                bc.Visibility = System.Windows.Visibility.Visible;
                            }
                            (tcontainer.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        if (idx != -1 && tcontainer.M_Charts.Children.Count > idx)
                        {
                            (tcontainer.M_Charts.Children[idx] as BaseControl).Visibility = System.Windows.Visibility.Hidden;
                            (tcontainer.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Hidden;
                        }
                        else
                        {
                            for (int i = 0; i < tcontainer.M_Charts.Children.Count; i++)
                            {
                                BaseControl bc = tcontainer.M_Charts.Children[i] as BaseControl;
                                bc.Visibility = System.Windows.Visibility.Hidden;
                            }
                            (tcontainer.M_Charts.Children[0] as BaseControl).TC_ScaleInterface.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                }
            }
        }
    }
}
