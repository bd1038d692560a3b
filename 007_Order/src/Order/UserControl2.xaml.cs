/*
 * Shows order reports for a set of accounts in a DataGrid bound to a ListCollectionView over the
 * shared Common report collections, and lets the user cancel an order, resend it as a market order
 * or edit it. The rows are filtered by list type, account group, product type and symbol lists.
 * Framework messages handled in OnFrameworkMessageEx drive the view's life cycle: DeleteView drops
 * the view, and CreateView builds it and applies grouping and the filter. The same messages keep
 * refreshes, frozen columns and column order in step across the lists registered for them.
 * RegisterUC parses the control's Tag once, to choose the per-account or group data source and the
 * toolbar parts and columns to show; grouping and filters requested before the view exists have no
 * effect until CreateView. Column visibility and order are saved as app properties and restored
 * with the display-index handler detached, and a filled row's details are queried on a worker
 * thread and added back on the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Drawing.Imaging;
using I4Framework;
using static I4Framework.Define;
using System.Diagnostics;
using TCTradeWrapperAPILib;
using System.Threading;
using TCoreService;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// 委成/委退/成交回報列表
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Set to true only in TradeAPI_OnCommandMsg, for message type 2 with code 1; nothing in
        /// this class sets it back to false.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// 列表過濾活集合物件
        /// </summary>
        private ListCollectionView view;
        
        /// <summary>
        /// 列表顯示方式
        /// </summary>
        private string listType;
        /// <summary>
        /// 群組
        /// </summary>
        public List<string> group_list = new List<string>();

        /// <summary>
        /// 可視
        /// </summary>
        private bool isVisible;
        /// <summary>
        /// 是否已送ready
        /// </summary>
        private bool havdSendReady;

        /// <summary>
        /// 0 selects the per-account sources (Common.reportDatas, Common.reportMap and the view
        /// messages without the Group suffix); 1 selects Common.groupReportDatas,
        /// Common.groupReportMap and the Group messages. It is parsed once from the first field of
        /// Tag in RegisterUC.
        /// </summary>
        private int reportType;

        /// <summary>
        /// 是否設定儀錶持倉過濾
        /// </summary>
        public bool enablePositionFilter;
        /// <summary>
        /// 報表編號(變更)
        /// </summary>
        private string reportID_old = "";
        /// <summary>
        /// 是否所屬設定群組
        /// </summary>
        public string groupID = "";
        /// <summary>
        /// 未與group合併之額外過濾報價列表
        /// </summary>
        public List<string> list_extra_symbol_filter = new List<string>();

        /// <summary>
        /// 當前選取Row
        /// </summary>
        private DataGridRow rowobj = null;
        /// <summary>
        /// Makes RegisterUC do its setup only once, whichever of the Loaded handler or the first
        /// visible notification calls it first; it is cleared before the setup runs, so a failed
        /// setup is not retried.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// Display position of the column that was last right-clicked, header or cell, and -1 when
        /// none was. The freeze menu item freezes every column up to and including this position.
        /// </summary>
        private int frozenColumnIndex = -1;


        #region =====[建構及銷毀]=====
        /// <summary>
        /// 建構元
        /// </summary>
        public UserControl2()
        {
            // Must run before the statements below, which use the named XAML elements such as
            // myDataGrid, the buttons and the radio buttons.
            InitializeComponent();
            // Restores the saved column info under the same key that the
            // OrderManager_ReportColumnIndex message later reapplies.
            Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_ReportColumnIndex", this);
            btn_group.Click += new RoutedEventHandler(btn_group_Click);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl2_IsVisibleChanged);
            // All five radio buttons share one handler, which takes the new list type from the
            // button's Tag.
            this.radioBtn0.Checked += new RoutedEventHandler(radioBtn_Checked);
            this.radioBtn1.Checked += new RoutedEventHandler(radioBtn_Checked);
            this.radioBtn2.Checked += new RoutedEventHandler(radioBtn_Checked);
            this.radioBtn3.Checked += new RoutedEventHandler(radioBtn_Checked);
            this.radioBtn4.Checked += new RoutedEventHandler(radioBtn_Checked);
            this.btn_allcancel.Click += new RoutedEventHandler(btn_allcancel_Click);
            this.btn_test.Click += new RoutedEventHandler(btn_test_Click);
            btn_test2.Click += new RoutedEventHandler(btn_test2_Click);

            // A right-click only records which column was hit; the menu itself is the ContextMenu
            // that RegisterUC builds.
            myDataGrid.MouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl2_IsVisibleChanged);
            //註冊全域訊息
            Func.RegisterMessage(this, "OrderManager_RefreshReportDataByGroupType", false);
            // These messages are handled in OnFrameworkMessageEx. The create, delete and loading
            // messages are registered later in RegisterUC, because their names depend on
            // reportType, which is read from Tag.
            Func.RegisterMessage(this, "OrderManager_RefreshReportData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_ChangeProductType", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);

            Func.RegisterMessage(this, "OrderManager_ReportFreezeColumn", false);
            Func.RegisterMessage(this, "OrderManager_ReportColumnIndex", false);
            Func.RegisterMessage(this, "OrderManager_BindingReportData", false);
            Func.RegisterMessage(this, "OrderManager_ChangeDisplayIndex", false);
            Func.RegisterMessage(this, "OrderManager_FilterPositionSymbol", false);
            Func.RegisterMessage(this, "OrderManager_UpdateExtraSymbolFilter", false);
            Func.RegisterMessage(this, "OrderManager_ChangeToMarket", false);
            
            

            // Each completed column move is saved and then broadcast, so the other lists reapply
            // the new order.
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

            // Restores the frozen-column count that the freeze menu item persisted, with 0
            // (nothing frozen) when no value is stored; a non-numeric stored value throws from the
            // constructor.
            myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_ReportFrozenColumn", "0").ToString());

            myDataGrid.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(myDataGrid_MouseDoubleClick);
            myDataGrid.SelectionChanged += myDataGrid_SelectionChanged;
            // PreviewMouseLeftButtonDown fires before MouseLeftButtonUp, so rowobj already holds
            // the row under the pointer when the up handler toggles that row's details.
            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
        }
        #endregion

        #region =====[toolkit DataGrid]=====
        /// <summary>
        /// Only one row at a time keeps its change-price and change-quantity buttons: selecting a
        /// row collapses them on every other item of Common.reportDatas. A null selection, such as
        /// after SelectedIndex = -1, changes nothing.
        /// </summary>
        void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try 
	        {	        
                ReportData report = myDataGrid.SelectedItem as ReportData;
                if (report != null)
                {
                    //收起其他列的改價改量按鈕
                    foreach (ReportData item in Common.reportDatas)
                    {
                        if (item != report)
                            item.ChangePriceQtyVisibility = Visibility.Collapsed;
                    }
                }
	        }
	        catch (Exception err)
	        {
		        Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
	        }
        }

        void myDataGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Walks from the clicked element up the visual tree to the enclosing cell or
                // column header. A click on neither clears the selection, and so does a click on a
                // header. A click on a cell toggles the details of a row that has a filled
                // quantity.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                //沒選取到
                if (dep == null)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
                //點到列表Header
                else if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
                else if (dep is DataGridCell)
                {
                    ReportData reportData = myDataGrid.SelectedItem as ReportData;

                    if (reportData != null)
                    {
                        // Rows with no filled quantity (CumQty 0 or less) have no fills to list,
                        // so their details never open.
                        if (reportData.CumQty <= 0)
                            return;
                        // rowobj comes from the preview handler; it is null when the press was not
                        // over a row.
                        if (rowobj == null)
                            return;

                        if (rowobj.DetailsVisibility == Visibility.Visible)
                            rowobj.DetailsVisibility = Visibility.Collapsed;
                        else
                        {
                            rowobj.DetailsVisibility = Visibility.Visible;
                            // reportType chooses the map in which the row's ReportID is looked up.
                            // A row that is missing from that map opens empty details without any
                            // query.
                            if (reportType == 0 ? Common.reportMap.ContainsKey(reportData.ReportID) : Common.groupReportMap.ContainsKey(reportData.ReportID))
                            {
                                RPTExecutionReport report = reportType == 0 ? Common.reportMap[reportData.ReportID] : Common.groupReportMap[reportData.ReportID];
                                // reportID_old holds the last report whose details were fetched,
                                // so collapsing and reopening that same row keeps its DetailData
                                // without a new query. Opening A, then B, then A again refetches
                                // A, because reportID_old is B by then.
                                if (reportID_old == report.ReportID)
                                    return;
                                reportID_old = report.ReportID;

                                // A report with sub-orders queries each sub-order by its report
                                // ID, and those results are not added to DetailData. A report
                                // without sub-orders has its fills queried and listed.
                                if (report.SubOrdersCount > 0)
                                {
                                    for (int i = 0; i < report.SubOrdersCount; i++)
                                    {
                                        string reportID = report.GetSubOrderReportID(i);
                                        RPTExecutionReport subReport = new RPTExecutionReport();
                                        int rc = ToggleButtons.TradeAPI.GetReportData(10, reportID, subReport);
                                    }
                                }
                                else
                                {
                                    //成交明細查詢
                                    int count2 = report.FilledOrdersCount;
                                    // Cleared here on the UI thread before the worker starts, so
                                    // after this query the list holds only the fills it adds.
                                    reportData.DetailData.Clear();
                                    // The TradeAPI and quote calls for each fill run on a separate
                                    // thread so the UI thread is not blocked. Each finished detail
                                    // row is handed back with Dispatcher.BeginInvoke, so that
                                    // DetailData is only changed on the UI thread, as the Clear
                                    // above is.
                                    Thread thread = new Thread(delegate()
                                    {
                                        try
                                        {
                                            // count2 is read from the report before the thread
                                            // starts. Any fill for which GetReportData does not
                                            // return 1 is skipped.
                                            for (int i = 0; i < count2; i++)
                                            {
                                                var filledOrder = new RptFilledOrder();                                        
                                                var reportID = report.GetFilledOrderReportID(i);
                                                var rc = ToggleButtons.TradeAPI.GetReportData(0, reportID, filledOrder);
                                                if (rc == 1)
                                                {
                                                    // TransactDate is read as yyyyMMdd and is
                                                    // reformatted to yyyy/MM/dd when it has at least 8
                                                    // characters. TransactTime is an HHmmss number:
                                                    // 143005 gives 14 (143005/10000%100), 30 (/100%100)
                                                    // and 05 (%100), that is 14:30:05.
                                                    string dateValue = filledOrder.TransactDate.ToString();
                                                    string timeValue = "";
                                                    try
                                                    {
                                                        //日期處理
                                                        if (dateValue.Length >= 8)
                                                            dateValue = dateValue.Substring(0, 4) + "/" + dateValue.Substring(4, 2) + "/" + dateValue.Substring(6, 2);
                                                        //時間處理
                                                        timeValue = string.Format("{0:00}:{1:00}:{2:00}",
                                                            filledOrder.TransactTime / 10000 % 100,
                                                            filledOrder.TransactTime / 100 % 100,
                                                            filledOrder.TransactTime % 100);
                                                        //將報價伺服器的UTC時間轉為本機時區時間
                                                        var serverDateTime = DateTime.SpecifyKind(DateTime.Parse(dateValue + " " + timeValue), DateTimeKind.Utc);
                                                        // The combined date and time are marked as UTC and
                                                        // converted to the local zone, so a fill near
                                                        // midnight can move to another calendar day. If
                                                        // parsing fails the time becomes empty, while the
                                                        // date keeps its yyyy/MM/dd text.
                                                        DateTime localDateTime = serverDateTime.ToLocalTime();
                                                        dateValue = localDateTime.ToString("yyyy/MM/dd");
                                                        timeValue = localDateTime.ToString("HH:mm:ss");
                                                    }
                                                    catch (Exception)
                                                    {
                                                        timeValue = "";
                                                    }

                                                    // For order types 5 and 6 the report's
                                                    // TrailingAmount goes into the detail's trailing
                                                    // field; for all other order types that field stays
                                                    // empty.
                                                    var tailing = "";
                                                    //追蹤單
                                                    if (report.OrderType == 5 || report.OrderType == 6)
                                                    {
                                                        if (tailing != "")
                                                            tailing += ",";
                                                        tailing += report.TrailingAmount.ToString();
                                                    }

                                                    int slicedType = 0;
                                                    // SlicedType comes from the report's item data; a
                                                    // missing or non-numeric value leaves it at 0.
                                                    int.TryParse(report.GetItemData("SlicedType"), out slicedType);
                                                    // The detail row takes date, time, report ID, side,
                                                    // position effect, quantity, price and symbol from
                                                    // the fill, and order type, time in force, exec
                                                    // type, touch condition and error code from the
                                                    // parent report. A negative MatchedPrice shows as an
                                                    // empty price. Strike and call/put are filled only
                                                    // for symbols that contain TC.O.
                                                    var reportDetail = new ReportData(dateValue, timeValue, report.BrokerID, report.Account, filledOrder.ReportID, "",
                                                        filledOrder.Side.ToString(), filledOrder.PositionEffect,
                                                        "", 0, filledOrder.MatchedQty, "",
                                                        filledOrder.MatchedPrice < 0 ? "" : Util.ConvertToDisplay(filledOrder.Symbol, filledOrder.MatchedPrice),
                                                        filledOrder.MatchedQty > 0 ? Util.ConvertToDisplay(filledOrder.Symbol, filledOrder.MatchedPrice) : "", "",
                                                        "",
                                                        filledOrder.UserKey1, report.OrderType,
                                                        report.TimeInForce,
                                                        filledOrder.OrderID,
                                                        tailing, filledOrder.GetItemData("ItsOdSeq"), report.ExecType, 0,
                                                        filledOrder.Symbol.Contains("TC.O.") ? (filledOrder.StrikePrice < 0 ? "" : Util.ConvertToDisplay(filledOrder.Symbol, report.StrikePrice)) : "",
                                                        filledOrder.Symbol.Contains("TC.O.") ? filledOrder.CallPut : "", filledOrder.Symbol,
                                                        "", report.TouchCondition, 0,
                                                        report.ErrorCode, slicedType);


                                                    string name = "";
                                                    try
                                                    {
                                                        // A failed name lookup is logged and leaves name
                                                        // empty, so the parent row's ProductName keeps its
                                                        // current value.
                                                        name = ((TCQuoteWrapperAPILib.ITCQuoteAPIEx)ConnectChecker.QuoteAPI).GetSymbolName(reportDetail.Symbol);
                                                    }
                                                    catch (Exception err)
                                                    {
                                                        Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                                                    }

                                                    if (name != "")
                                                        reportData.ProductName = name;
                                                    //加入成交明細
                                                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                                                    {
                                                        // The adds are queued at ContextIdle, behind normal
                                                        // UI work, and run in the order they were queued,
                                                        // which keeps the fills in query order.
                                                        reportData.DetailData.Add(reportDetail);
                                                    });
                                                }

                                            }

                                        }
                                        catch (Exception err)
                                        {
                                            // This catch is needed on the worker itself, because
                                            // the outer catch only covers code that runs on the UI
                                            // thread.
                                            Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                                        }
                                    });
                                    thread.Start();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        

        

        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Finds the DataGridRow under the pointer at the moment of the press; it is null when
            // the press is outside any row.
            rowobj = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }


        private void myDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // In list type 2, the list of rows with filled quantity, a double-click never
                // opens the edit window.
                if (listType == "2")
                {
                    return;

                }

                // Double-clicks on headers, on empty space or on anything other than a cell are
                // ignored.
                DataGridCell cell = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridCell>((UIElement)sender, e.GetPosition(myDataGrid));
                if (cell == null)
                    return;                

                ShowChangeQtyPriceWindow();

            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private void ShowChangeQtyPriceWindow()
        {
            try
            {
                if (myDataGrid.SelectedItem != null)
                {
                    ReportData report = myDataGrid.SelectedItem as ReportData;
                    // The edit window opens only for a ReportData whose ChangeBtnEnable is true.
                    // It is modal and owned by the window that hosts this control.
                    if (report != null && report.ChangeBtnEnable)
                    {
                        EditOrderWindow window = new EditOrderWindow(report);
                        window.Owner = Window.GetWindow(this);
                        window.ShowDialog();                        
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 欄位順序改變
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // SaveColumnSetting returns false when two columns report the same DisplayIndex,
                // and then nothing is saved or broadcast. On success
                // OrderManager_ChangeDisplayIndex makes each registered list, this one included,
                // reapply the saved order through RestoreColumnSetting.
                bool check = SaveColumnSetting();
                if (check)
                    Func.SendMessage(this, MessageType.LOCAL, null, "OrderManager_ChangeDisplayIndex");
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }            
        }

        /// <summary>
        /// 點選滑鼠右鍵
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Uses the same visual-tree walk as the left-click handler. A right-click on
                // neither a header nor a cell leaves frozenColumnIndex unchanged.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                if (dep == null)
                    return;

                if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
                {
                    System.Windows.Controls.Primitives.DataGridColumnHeader dgch = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;
                    // Header and cell clicks both store the column's display position, not its
                    // index in Columns, because FrozenColumnCount counts columns from the left in
                    // display order.
                    frozenColumnIndex = dgch.DisplayIndex;
                }
                else if (dep is DataGridCell)
                {
                    DataGridCell dgCell = dep as DataGridCell;
                    frozenColumnIndex = dgCell.Column.DisplayIndex;
                }
                
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        #region =====[測試用 - button]=====
        /// <summary>
        /// 測試用
        /// </summary>
        private void btn_test2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends a fixed account string as an OrderManager_ChangeAccount message; this
                // control does not register for that message.
                Func.SendMessage(this, MessageType.LOCAL, "0000_0-0000001", "OrderManager_ChangeAccount");
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 測試用
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Puts an OrderReport for a fixed account into a new modeless window owned by the
                // main window.
                OrderReport window = new OrderReport("0000_0-0000002");
                Window w = new Window();
                w.Owner = Application.Current.MainWindow;
                w.Content = window;
                w.Show();
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        #region =====[事件]=====
        /// <summary>
        /// 當Grid可視狀態改變時
        /// </summary>
        private void UserControl2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // isVisible mirrors the last visibility value seen. Only a change from false to
                // true runs RegisterUC, and a repeated notification with the same value does
                // nothing.
                if (!isVisible)
                {
                    if ((bool)e.NewValue == true)
                    {
                        isVisible = true;
                        RegisterUC();
                        if (!havdSendReady)
                        {
                            havdSendReady = true;
                        }
                    }
                }
                else
                {
                    if ((bool)e.NewValue == false)
                    {
                        isVisible = false;
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 載入事件
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // RegisterUC is also called from the visibility handler; isFirstLoad stops the
                // setup from running twice.
                RegisterUC();
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private void RegisterUC()
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;
                    // Clears any grouping left on an existing view before the default grouping
                    // below is applied.
                    if (view != null)
                        view.GroupDescriptions.Clear();
                    string tag = "";
                    if (this.Tag != null)
                    {
                        tag = this.Tag.ToString();
                    }
                    else
                    {
                        // Tag has the form types:panelFlags[:columnFlags]. The default 0,0:1,1,0
                        // gives reportType 0 and list type 0, shows the cancel-all button and the
                        // type panel, hides the group button and text, and hides no columns.
                        tag = "0,0:1,1,0";
                    }

                    string[] tags = tag.Split(':');                    
                    string[] sTypes = tags[0].Split(',');
                    // A non-numeric first field makes int.Parse throw; the catch below logs it,
                    // and because isFirstLoad is already false the setup is not tried again.
                    reportType = int.Parse(sTypes[0]);
                    listType = sTypes[1];

                    //依畫面分類進行註冊訊息
                    if (this.reportType == 0)
                    {                        
                        // Only the create, delete and loading messages that match reportType are
                        // registered, so per-account lists and group lists each react only to
                        // their own view life cycle.
                        Func.RegisterMessage(this, "OrderManager_CreateView", false);
                        Func.RegisterMessage(this, "OrderManager_DeleteView", false);
                        Func.RegisterMessage(this, "OrderManager_ShowLoadingReport", false);
                    }
                    else if (this.reportType == 1)
                    {
                        Func.RegisterMessage(this, "OrderManager_CreateViewGroup", false);
                        Func.RegisterMessage(this, "OrderManager_DeleteViewGroup", false);
                        Func.RegisterMessage(this, "OrderManager_ShowLoadingReportGroup", false);
                    }
                    //設定預設排序
                    List<string> grouppath = new List<string>();
                    grouppath.Add("ShowAccount");
                    List<string> parameter = new List<string>();
                    parameter.Add(Func.GetResource("TradeReport.k14", "Account").ToString());
                    // SetGroup returns at once while view is null, and view stays null until a
                    // CreateView message arrives. CreateView then sets grouping again, but only
                    // when the group shows more than one account.
                    SetGroup(grouppath, parameter);
                    //設定預設過濾报价
                    string list_symbol = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    // TargetSymbolList is a comma-separated list, and an empty value means
                    // filtering without a symbol list. SetFilter, like SetGroup, does nothing
                    // while view is null; CreateView applies the filter later.
                    if (list_symbol == "")
                        SetFilter();
                    else
                    {
                        List<string> list = list_symbol.Split(',').ToList();
                        SetFilter(list);
                    }
                    //是否有限制
                    if (tags.Count() > 2)
                    {
                        //是否隱藏columns
                        string[] _tShows = tags[2].Split(',');
                        // Each 0 at position i of the third Tag field hides grid column i, counted
                        // in Columns order, when that column exists; a 0 at position 0 also hides
                        // the cancel-all button. For example, 1,0,1 hides only column 1.
                        for (int i = 0; i < _tShows.Count(); i++)
                        {
                            if (_tShows[i] == "0")
                            {
                                if (i < myDataGrid.Columns.Count)
                                    myDataGrid.Columns[i].Visibility = System.Windows.Visibility.Collapsed;

                                if (i == 0)
                                    btn_allcancel.Visibility = System.Windows.Visibility.Collapsed;                                
                            }
                        }
                    }

                    if (tags.Count() > 1)
                    {
                        // A second field with commas holds up to three flags: the cancel-all
                        // button, the list-type panel, and the group button with its text; a 0
                        // hides that part. A second field without a comma is a single flag, and 0
                        // collapses the grid's second row to zero height.
                        if (tags[1].IndexOf(',') >= 0)
                        {
                            string[] _tShows = tags[1].Split(',');
                            if (_tShows.Length > 0)
                            {
                                if (_tShows[0] == "0")
                                    btn_allcancel.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            if (_tShows.Length > 1)
                            {
                                if (_tShows[1] == "0")
                                    statkPanel_type.Visibility = System.Windows.Visibility.Collapsed;
                            }

                            if (_tShows.Length > 2)
                            {
                                if (_tShows[2] == "0")
                                {
                                    btn_group.Visibility = System.Windows.Visibility.Collapsed;
                                    txt_group.Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }
                        else
                        {
                            if (tags[1] == "0")
                                myGrid.RowDefinitions[1].Height = new GridLength(0);
                        }
                    }

                    // When the type panel is shown, the first radio button is checked and its Tag
                    // becomes the list type, replacing the type taken from Tag. When the panel is
                    // hidden, the type from Tag stays.
                    if (statkPanel_type.Visibility == Visibility.Visible)
                    {
                        radioBtn0.IsChecked = true;

                        listType = radioBtn0.Tag.ToString();
                        SetFilter();
                    }

                    // The menu is built once; myDataGrid_ContextMenuOpening retitles its first
                    // item each time it opens.
                    myDataGrid.ContextMenu = CreateContentMenu();
                    myDataGrid.ContextMenuOpening += new ContextMenuEventHandler(myDataGrid_ContextMenuOpening);
                    // Column settings are restored only after listType is final, because list type
                    // 2 reads a separate saved layout.
                    RestoreColumnSetting();              
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 連線狀態
        /// </summary>
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Only message type 2 with code 1 changes state; every other type or code is
                // ignored.
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 1:
                            isConnected = true;                            
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// radiobutton check
        /// </summary>
        private void radioBtn_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton btn = sender as RadioButton;
                // The filter delegate reads listType each time it runs, so a Refresh applies the
                // new type without building a new filter. The selection is cleared before the
                // refresh.
                listType = btn.Tag.ToString();
                myDataGrid.SelectedIndex = -1;
                if (view != null) {
                    view.Refresh();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 過濾設定
        /// </summary>
        /// <param name="list_symbol"></param>
        private void SetFilter(List<string> list_symbol = null)
        {
            // Builds the filter delegate and assigns it on the dispatcher. When view is null
            // nothing is queued and the call has no effect. list_symbol is captured by the closure
            // and stays in use until the next SetFilter call replaces the filter.
            ThreadStart threadStart = delegate()
            {
                try
                {
                    // A row passes only when all of these hold: it matches the current list type,
                    // it passes the position and extra symbol filters, its BrokerID-Account is
                    // among the accounts of this control's groupID, and it fits the product type.
                    // Any item that is not a ReportData is rejected.
                    view.Filter = delegate(object item)
                    {
                        ReportData row = item as ReportData;
                        if (row != null)
                        {
                            //過濾委成退Lisitview
                            bool check = false;
                            // The list types are: 0 every row; 1 exec types in list_execType1 with
                            // quantity left; 2 rows with filled quantity; 3, 4, 7, 8 and 9 exec
                            // types in the matching ToggleButtons list; 5 exec types 3 to 7 with
                            // filled quantity; 6 rows with BtnEnable set. An unknown type leaves
                            // check false, so every row is hidden.
                            if (listType == "0")
                                check = true;
                            else if (listType == "1" && ToggleButtons.list_execType1.Contains(row.ExecType) && row.LeavesQty > 0)
                                check = true;
                            else if (listType == "2" && row.CumQty > 0)
                                check = true;
                            else if (listType == "3" && ToggleButtons.list_execType3.Contains(row.ExecType))
                                check = true;
                            else if (listType == "4" && ToggleButtons.list_execType4.Contains(row.ExecType))
                                check = true;
                            else if (listType == "5" && (row.ExecType == 3
                                    || row.ExecType == 4
                                    || row.ExecType == 5
                                    || row.ExecType == 6
                                    || row.ExecType == 7)
                                && row.CumQty > 0)
                                check = true;
                            else if (listType == "6" && row.BtnEnable)
                                check = true;
                            else if (listType == "7" && ToggleButtons.list_execType7.Contains(row.ExecType))
                                check = true;
                            else if (listType == "8" && ToggleButtons.list_execType8.Contains(row.ExecType))
                                check = true;
                            else if (listType == "9" && ToggleButtons.list_execType9.Contains(row.ExecType))
                                check = true;

                            //部位+標的過濾
                            if (enablePositionFilter && Common.list_filter_position_symbol.Count > 0 && !Common.list_filter_position_symbol.Contains(row.Symbol))
                                return false;

                            // The position filter (only when enablePositionFilter is set) and the
                            // extra symbol list each apply only when they are non-empty. A row's
                            // Symbol must then appear in them exactly, and a row that fails either
                            // is rejected even when it matches the list type.
                            if (list_extra_symbol_filter.Count > 0 && !list_extra_symbol_filter.Contains(row.Symbol))
                                return false;

                            //過濾帳號
                            if (Common.dict_groupID_showAcc.ContainsKey(groupID) && Common.dict_groupID_showAcc[groupID].Contains(row.BrokerID + "-" + row.Account))
                            {
                                //所有帳號
                                if (ToggleButtons.productType == (int)Common.ProductType.ALL)
                                {
                                    // Product type ALL accepts every row of a group account. A row
                                    // whose account is not in the group, or a groupID missing from
                                    // Common.dict_groupID_showAcc, falls through to the final
                                    // return false.
                                    return check;
                                }
                                //股票
                                else if (ToggleButtons.productType == (int)Common.ProductType.STOCK && row.Symbol.Contains("TC.S."))
                                {
                                    // STOCK and FUTURE match by TC.S. or TC.F. appearing anywhere
                                    // in Symbol, because Contains is used and not StartsWith.
                                    return check;
                                }
                                //期貨
                                else if (ToggleButtons.productType == (int)Common.ProductType.FUTURE && row.Symbol.Contains("TC.F."))
                                {
                                    return check;
                                }
                                //選擇權、期貨、股票，需判斷是否在符合合約內
                                else
                                {
                                    // With no symbol list, only ALL_IN_LISTSYMBOL accepts rows,
                                    // and then only TC.O., TC.F. or TC.S. symbols. Any other
                                    // product type that gets here rejects the row.
                                    if (list_symbol == null || list_symbol.Count == 0)
                                    {
                                        if(ToggleButtons.productType == (int)Common.ProductType.ALL_IN_LISTSYMBOL && (row.Symbol.Contains("TC.O.") || row.Symbol.Contains("TC.F.") || row.Symbol.Contains("TC.S.")))
                                            return check;
                                    }
                                    else
                                    {
                                        // Symbols are matched by their first four or first three
                                        // dot-separated parts: for TC.F.A.B.C the keys are
                                        // TC.F.A.B and TC.F.A. A symbol with fewer than four parts
                                        // is rejected outright.
                                        string[] symbol = row.Symbol.Split('.');
                                        if (symbol.Length < 4)
                                            return false;
                                        string key = string.Format("{0}.{1}.{2}.{3}", symbol[0], symbol[1], symbol[2], symbol[3]);
                                        string key2 = string.Format("{0}.{1}.{2}", symbol[0], symbol[1], symbol[2]);
                                        //選擇權不需判斷，期貨、股票需判斷是否在合約內
                                        if (ToggleButtons.productType == (int)Common.ProductType.ALL_IN_LISTSYMBOL)
                                        {
                                            // ALL_IN_LISTSYMBOL accepts any TC.O. symbol without
                                            // checking the list, while FUTURE_STOCK_IN_LISTSYMBOL
                                            // requires a key match for every symbol.
                                            if (row.Symbol.Contains("TC.O.") || list_symbol.Contains(key) || list_symbol.Contains(key2))
                                                return check;
                                        }
                                        //期貨、股票，需判斷是否在合約內
                                        else if (ToggleButtons.productType == (int)Common.ProductType.FUTURE_STOCK_IN_LISTSYMBOL)
                                        {
                                            if (list_symbol.Contains(key) || list_symbol.Contains(key2))
                                                return check;
                                        }
                                    }
                                }

                            }
                        }

                        return false;
                    };
                    view.Refresh();

                }
                catch (Exception err)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
                }
            };
            if (view != null)
            {
                // Normal priority queues the filter assignment and the refresh on the UI thread
                // instead of running them inline.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, threadStart);
            }
        }

        

        /// <summary>
        /// OrderManager所有使用者註冊的全域性訊息接收的處理函式
        /// 於Framework.FormMain.vb (FrameworkAPI.Func.vb)中FW中有呼叫本函式
        /// </summary>
        /// <param name="sender">送出端</param>
        /// <param name="MsgType">送出的MsgType, 由Func.SendMessage的第2個參數定義</param>
        /// <param name="MsgData">送出的MsgData, 由Func.SendMessage的第3個參數定義</param>
        /// <param name="Group">送出的Group, 由Func.SendMessage的第4個參數定義</param>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Dispatches on the Group string, which is the message name registered in the
            // constructor or in RegisterUC. How MsgData is read depends on the message.
            try
            {
                if (Group.ToString() == "OrderManager_FilterPositionSymbol")
                {
                    // The filter reads Common.list_filter_position_symbol each time it runs, so a
                    // refresh applies the new position list. Lists without the position filter
                    // skip the refresh.
                    if (enablePositionFilter && view != null)
                        view.Refresh();
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingReport" || Group.ToString() == "OrderManager_ShowLoadingReportGroup")
                {
                    // Shown by the ShowLoadingReport messages and hidden again at the end of
                    // CreateView.
                    this.stackPanel_loading.Visibility = System.Windows.Visibility.Visible;
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + Prop.AppDictionariesRPath + "Images/loading.gif";
                }
                else if (Group.ToString() == "OrderManager_DeleteView" || Group.ToString() == "OrderManager_DeleteViewGroup")
                {                    
                    //移除列表連結(執行Dispatcher的作業集合)
                    this.myDataGrid.ItemsSource = null;
                    // ItemsSource is detached first so the grid no longer uses the view. Clearing
                    // Filter and view then lets the next CreateView build a fresh view over the
                    // current collection.
                    if (view != null)
                    {
                        view.Filter = null;
                        view = null;
                    }
                }
                else if (Group.ToString() == "OrderManager_CreateView" || Group.ToString() == "OrderManager_CreateViewGroup")
                {
                    //避免畫面重新顯示時 重複建立
                    if (view == null)
                    {
                        Func.SystemLogger(LogStatus.INFO, this, "create view start " + this.GetHashCode());
                        //觀察者模式
                        if (this.reportType == 0)
                        {
                            // The view wraps the shared collection that reportType selects, so
                            // every control with the same reportType filters the same data.
                            view = new ListCollectionView(Common.reportDatas);                            
                        }
                        else if (this.reportType == 1)
                        {
                            view = new ListCollectionView(Common.groupReportDatas);
                        }
                        //集合化
                        if (Common.dict_groupID_showAcc.ContainsKey(groupID) && Common.dict_groupID_showAcc[groupID].Count>1)
                        {                            
                            //設定預設排序
                            List<string> grouppath = new List<string>();
                            // Grouping by ShowAccount is added only when this control's group
                            // shows more than one account; a list for a single account stays
                            // ungrouped.
                            grouppath.Add("ShowAccount");
                            List<string> parameter = new List<string>();
                            parameter.Add(Func.GetResource("TradeReport.k14", "Account").ToString());
                            SetGroup(grouppath, parameter);
                        }

                        //第一次初始化
                        if (this.myDataGrid.ItemsSource == null)
                            //將資料來源設為view，讓view過濾成不同顯示方式
                            this.myDataGrid.ItemsSource = view;
                        //群組模式下有可能會加速多次，需加入檢查
                        if(view.Filter == null)
                        {
                            //設定預設過濾报价
                            string list_symbol = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                            // A filter is set only when none exists yet, so a repeated CreateView
                            // keeps the current filter and its symbol list.
                            if (list_symbol == "")
                                SetFilter();
                            else
                            {
                                List<string> list = list_symbol.Split(',').ToList();
                                SetFilter(list);
                            }
                        }
                        this.stackPanel_loading.Visibility = System.Windows.Visibility.Collapsed;
                        Func.SystemLogger(LogStatus.INFO, this, "end view start");
                    }
                }
                else if (Group.ToString() == "OrderManager_ChangeDisplayIndex")
                {
                    // Another list saved a new column order, so it is reapplied here.
                    RestoreColumnSetting();
                }
                else if (Group.ToString() == "OrderManager_BindingReportData")
                {
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // MsgData is a comma-separated symbol list, and an empty string removes symbol
                    // matching. A null MsgData throws on ToString and is logged.
                    string list_symbol = MsgData.ToString();
                    if (list_symbol == "")
                        SetFilter();
                    else
                    {
                        List<string> list = list_symbol.Split(',').ToList();
                        SetFilter(list);
                    }

                }
                else if (Group.ToString() == "OrderManager_RefreshReportDataByGroupType")
                {
                    // Refreshes only when the current list type is among the comma-separated
                    // types. For example, MsgData 1,3 refreshes a list that shows type 3 once and
                    // leaves a type 0 list alone; empty entries never match.
                    string[] groupTypes = MsgData.ToString().Split(',');
                    for (int i = 0; i < groupTypes.Length; i++)
                    {
                        if (groupTypes[i] != "" && listType == groupTypes[i])
                        {
                            if (view != null)
                                view.Refresh();
                            break;
                        }
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshReportData"
                    || Group.ToString() == "OrderManager_RefreshData"
                    || Group.ToString() == "OrderManager_UpdateExtraSymbolFilter")
                {
                    // A control with a groupID refreshes only for messages whose MsgData names
                    // that same group, and an empty or null MsgData is ignored. A control without
                    // a groupID refreshes on every one of these messages.
                    if (groupID != "")
                    {
                        if (MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        string _groupID = MsgData.ToString();
                        if (_groupID != groupID)
                            return;
                    }
                    if (view != null)
                        view.Refresh();
                }
                else if (Group.ToString() == "OrderManager_ChangeProductType")
                {
                    // productType is a static field of ToggleButtons, so this changes the product
                    // filter for every list. The change shows at the next refresh, not here.
                    ToggleButtons.productType = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_ReportFreezeColumn")
                {
                    // Applies a frozen-column count broadcast by any list's freeze menu item, this
                    // one included.
                    myDataGrid.FrozenColumnCount = int.Parse(MsgData.ToString());
                }
                else if (Group.ToString() == "OrderManager_ReportColumnIndex")
                {
                    // The display-index handler is detached while restoring, so the restore does
                    // not save and broadcast the order again and loop back through
                    // OrderManager_ChangeDisplayIndex.
                    myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
                    Common.RestoreDataGridColumnInfo(this.myDataGrid, "OrderManager_ReportColumnIndex", this);
                    myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion
        #region =====[其他]=====
        /// <summary>
        /// 設定群組排序
        /// </summary>
        public void SetGroup(List<string> list, List<string> grouplist)
        {
            // list and grouplist are parallel: list holds ReportData property paths for
            // PropertyGroupDescription, and grouplist the names shown in txt_group and kept in
            // group_list. While view is null nothing changes, including group_list.
            try
            {
                if (view == null)
                    return;
                // Old descriptions are cleared so the new paths replace the grouping instead of
                // extending it. Their order sets the nesting, from the outer level to the inner
                // one.
                view.GroupDescriptions.Clear();

                for (int i = 0; i < list.Count; i++)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription(list[i]));
                }

                group_list.Clear();

                // An empty name list shows resource text k43 and leaves group_list empty, whatever
                // paths were added from list.
                if (grouplist.Count == 0)
                    this.txt_group.Text = Func.GetResource("TradeReport.k43", null).ToString();
                else
                {
                    // The GroupStyle that renders group headers is added once and reused by later
                    // calls.
                    if (this.myDataGrid.GroupStyle.Count == 0)
                    {
                        GroupStyle groupStyle = new GroupStyle();
                        groupStyle.ContainerStyleSelector = this.FindResource("groupItemStyleSelector") as GroupItemStyleSelector;
                        myDataGrid.GroupStyle.Add(groupStyle);
                    }

                    // Builds text such as （A） or, for two levels, （A > B） inside full-width
                    // brackets.
                    this.txt_group.Text = "（";
                    for (int j = 0; j < grouplist.Count; j++)
                    {
                        if (j > 0)
                            this.txt_group.Text += " > ";
                        this.txt_group.Text += grouplist[j];

                        group_list.Add(grouplist[j]);
                    }
                    this.txt_group.Text += "）";
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 全部刪單
        /// </summary>
        void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancels every cancellable row currently shown. myDataGrid.Items holds only the
                // rows that pass the view filter, so hidden rows are left alone, and a ReportID
                // that appears twice is cancelled once.
                List<string> rptids = new List<string>();
                foreach (ReportData row in myDataGrid.Items)
                {
                    if (row.BtnEnable && !rptids.Contains(row.ReportID))
                    {
                        //拆單的委託需要優先刪單
                        if (row.SlicedType > 0)
                        {
                            // Sliced orders (SlicedType above 0) are inserted at the front, so
                            // they are cancelled first and in reverse of their grid order: rows A,
                            // sliced B, C and sliced D give D, B, A, C.
                            rptids.Insert(0, row.ReportID);                            
                        }
                        else
                            rptids.Add(row.ReportID);
                    }
                }

                foreach (string rpt in rptids)
                {
                    // Each cancel is sent without waiting for the previous one's result; any
                    // failure is only logged inside CancelReport.
                    CancelReport(rpt);
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 點委託單上刪單按鈕
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's Tag holds the row's ReportID; a button without a Tag does nothing.
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    CancelReport(btn.Tag.ToString());
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 點委託單上搓合按鈕
        /// </summary>
        private void btn_market_Click(object sender, RoutedEventArgs e)
        {
            // Replaces a working order with a market order: it cancels the order, then sends a new
            // MARKET order for its LeavesQty with the same side, account and symbol. Only reports
            // in Common.reportMap are handled, and one with no quantity left is skipped.
            try
            {
                Button btn = sender as Button;
                if (btn.Tag != null)
                {
                    string rptID = btn.Tag.ToString();
                    if (Common.reportMap.ContainsKey(rptID))
                    {
                        RPTExecutionReport report = Common.reportMap[rptID];
                        if (report.LeavesQty > 0)
                        {
                            //先刪單
                            CancelReport(rptID);
                            //市價
                            int orderType = (int)Common.OrderType.MARKET;
                            // The cancel is sent before the new order, and neither waits on the
                            // other's result. closePosMode and marketLevel stay 0, and timeInForce
                            // stays 0 unless the matrix below names a MARKET entry.
                            int timeInForce = 0;
                            int positionEffect = report.PositionEffect;
                            int closePosMode = 0;
                            int marketLevel = 0;

                            //股票不可下此價格/ 報價檔位
                            Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
                            // The matrix string is a semicolon-separated list of TYPE:TIF,TIF
                            // entries, parsed into a dictionary. For example,
                            // MARKET:IOC,FOK;LIMIT:ROD maps MARKET to IOC and FOK.
                            string matrix = ToggleButtons.TradeAPI.GetOrderTypeMatrix(report.BrokerID, report.Account, report.Symbol, 0);
                            string[] array = matrix.Split(';');
                            foreach (string s in array)
                            {
                                if (s != "")
                                {
                                    string[] item = s.Split(':');
                                    List<string> list_item = item[1].Split(',').ToList();
                                    dict[item[0]] = list_item;
                                }
                            }

                            // The time in force is chosen in order of preference: ROD gives 1,
                            // then IOC gives 2, then FOK gives 3. With the example above it
                            // becomes 2; without a MARKET entry it stays 0.
                            if (dict.ContainsKey("MARKET"))
                            {
                                List<string> marketitem = dict["MARKET"];
                                //ROD
                                if (marketitem.Contains("ROD"))
                                    timeInForce = 1;
                                //IOC
                                else if (marketitem.Contains("IOC"))
                                    timeInForce = 2;
                                //FOK
                                else if (marketitem.Contains("FOK"))
                                    timeInForce = 3;
                            }

                            // Stock symbols use the stock order call; futures and options also
                            // pass the original report's position effect. Symbols with any other
                            // prefix get no new order.
                            if (report.Symbol.StartsWith("TC.S."))
                            {
                                Common.NewOrderStock(report.BrokerID, report.Account, report.Symbol, report.Side, report.LeavesQty, "0", "0", orderType, timeInForce);
                            }
                            else if (report.Symbol.StartsWith("TC.F.") || report.Symbol.StartsWith("TC.O."))
                            {
                                Common.NewOrderFutureOption(report.BrokerID, report.Account, report.Symbol, report.Side, report.LeavesQty, "0", "0",
                                    orderType, timeInForce, positionEffect, closePosMode, marketLevel);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        

        /// <summary>
        /// 點DataGrid欄位設定群組
        /// </summary>
        void btn_group_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SetGroupWindow.self is one shared dialog that is created once and reused after
                // that. parent is set to this control before each showing.
                if (SetGroupWindow.self == null)
                {
                    SetGroupWindow window = new SetGroupWindow();
                    window.Owner = Prop.MainWindow;
                    window.parent = this;
                    window.ShowDialog();
                }
                else
                {
                    SetGroupWindow.self.parent = this;
                    SetGroupWindow.self.ShowDialog();
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 刪單
        /// </summary>
        /// <param name="reportID"></param>
        private void CancelReport(string reportID)
        {
            try
            {
                // When a TradeAPI instance exists, the cancel goes straight to it and its return
                // code is logged. Without one, the ReportID is sent as an
                // Order.UserControl2.CancelReport local message.
                if (ToggleButtons.TradeAPI != null)
                {
                    int result = ToggleButtons.TradeAPI.CancelOrder(reportID, "");
                    Func.SystemLogger(LogStatus.INFO, this, "[CancelReport] reportID=" + reportID + " return=" + result);
                }
                else
                {
                    Func.SendMessage(this, I4Framework.Define.MessageType.LOCAL, reportID, "Order.UserControl2.CancelReport");
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 創建物件右鍵選單
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();
            // The item Tags 1, 2 and 3 are the keys that subitem_Click switches on. Item 0 must
            // stay the freeze item, because myDataGrid_ContextMenuOpening retitles Items[0]. If an
            // error occurs, the menu built so far is returned.
            try 
	        {
                //column column(指定第幾列設定固定)
                MenuItem subitem4 = new MenuItem();
                subitem4.Header = Func.GetResource("TradeReport.k60", "").ToString();
                subitem4.Tag = 1;
                subitem4.FontSize = 14;

                subitem4.Click += new RoutedEventHandler(subitem_Click);
                Image img4 = new Image();
                img4.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", ImageFormat.Png, true);
                img4.Height = 18;
                img4.Width = 18;
                subitem4.Icon = img4;
                menu.Items.Add(subitem4);

                //show layer
                MenuItem subitem3 = new MenuItem();
                subitem3.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                subitem3.Tag = 2;
                subitem3.FontSize = 14;

                subitem3.Click += new RoutedEventHandler(subitem_Click);
                Image img3 = new Image();
                img3.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/tool.png", ImageFormat.Png, true);
                img3.Height = 18;
                img3.Width = 18;
                subitem3.Icon = img3;
                menu.Items.Add(subitem3);

                //export csv
                MenuItem subitem2 = new MenuItem();
                subitem2.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                subitem2.Tag = 3;
                subitem2.FontSize = 14;

                subitem2.Click += new RoutedEventHandler(subitem_Click);
                Image img2 = new Image();
                img2.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/csv.png", ImageFormat.Png, true);
                img2.Height = 18;
                img2.Width = 18;
                subitem2.Icon = img2;
                menu.Items.Add(subitem2);
	        }
	        catch (Exception err)
	        {
		        Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
	        } 
            return menu;
        }

        /// <summary>
        /// 右鍵選項設定
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                switch (int.Parse(item.Tag.ToString()))
                {
                    case 1:
                        // Freezing works as a toggle: when columns are already frozen,
                        // frozenColumnIndex is reset to -1 so the count becomes 0. Otherwise the
                        // count is the right-clicked display position plus one, so right-clicking
                        // display column 2 freezes 3 columns, and with no right-click recorded it
                        // is 0.
                        if (myDataGrid.FrozenColumnCount > 0)
                            //還原
                            frozenColumnIndex = -1;                            

                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        // The count is persisted for the next start and broadcast, so every list,
                        // this one included, applies it through OrderManager_ReportFreezeColumn.
                        Func.SetAppCommonProperty("OrderManager_ReportFrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        Func.SendMessage(this, MessageType.LOCAL, myDataGrid.FrozenColumnCount, "OrderManager_ReportFreezeColumn");
                        break;
                    case 2:
                        ShowSettingWindow();
                        break;
                    case 3:                        
                        // Exports the grid's content to CSV under a localized report title.
                        Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k622", "Report").ToString(), 1);
                        break;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 自訂回報欄位群組
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow window = new ColumnSettingWindow(this);
                window.ShowDialog();
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        /// <summary>
        /// 自訂欄位設定
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                // Applies the check states from ColumnSettingWindow.colDatas by matching each
                // column's header text to a setting name; a column without a matching name keeps
                // its visibility. A text column with an empty header is matched to the localized
                // K-bar name.
                foreach (var item in this.myDataGrid.Columns)
                {
                    var row = item as DataGridTextColumn;
                    if (row != null && row.Header != null)
                    {
                        foreach (ColumnData data in ColumnSettingWindow.colDatas)
                        {
                            if (row.Header.ToString() == data.Name)
                            {
                                row.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            //K棒欄
                            else if (row.Header.ToString() == "" && data.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                row.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                        // Text columns stop here; only the remaining columns are tried as template
                        // columns.
                        continue;
                    }
                    var row2 = item as DataGridTemplateColumn;
                    if (row2 != null && row2.Header != null)
                    {
                        foreach (ColumnData data in ColumnSettingWindow.colDatas)
                        {
                            if (row2.Header.ToString() == data.Name)
                            {
                                row2.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
                // Saves under the layout key of the current list type and, unlike a column move,
                // broadcasts nothing.
                SaveColumnSetting();
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 儲存欄位顯示狀態與順序
        /// </summary>
        private bool SaveColumnSetting()
        {
            try
            {
                // colshow and colindex are parallel lists in Columns order: 1 or 0 for visibility,
                // and the column's DisplayIndex. For three columns shown at positions 2, 0 and 1
                // with the middle one hidden, they are 1,0,1 and 2,0,1. Only text and template
                // columns are recorded.
                List<int> colshow = new List<int>();                
                List<int> colindex = new List<int>();                
                foreach (var item in myDataGrid.Columns)
                {
                    var row = item as DataGridTextColumn;
                    if (row != null)
                    {
                        colshow.Add(row.Visibility == Visibility.Visible ? 1 : 0);
                        // A repeated DisplayIndex stops the save with false, and the stored layout
                        // stays unchanged.
                        if (colindex.Contains(row.DisplayIndex))
                            return false;
                        colindex.Add(row.DisplayIndex);
                        continue;
                    }
                    var row2 = item as DataGridTemplateColumn;
                    if (row2 != null)
                    {
                        colshow.Add(row2.Visibility == Visibility.Visible ? 1 : 0);
                        if (colindex.Contains(row2.DisplayIndex))
                            return false;
                        colindex.Add(row2.DisplayIndex);
                    }
                }

                //描述委成退/委託/成交/非受價
                if (listType == "2")
                {
                    // List type 2 keeps its own Cum layout, and every other list type shares the
                    // New layout.
                    Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleCum", string.Join<int>(",", colshow.ToArray()), false);
                    Func.SetAppCommonProperty("OrderManager_ReportColumnIndexCum", string.Join<int>(",", colindex.ToArray()), false);
                }
                else
                {
                    Func.SetAppCommonProperty("OrderManager_ReportColumnVisibleNew", string.Join<int>(",", colshow.ToArray()), false);
                    Func.SetAppCommonProperty("OrderManager_ReportColumnIndexNew", string.Join<int>(",", colindex.ToArray()), false);
                }

                return true;
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }

            return true;
        }

        /// <summary>
        /// 還原之前儲存de欄位顯示座標
        /// </summary>
        private void RestoreColumnSetting()
        {
            // Detached for the whole restore, so setting DisplayIndex below does not trigger a
            // save and broadcast partway through. It is attached again at the end, even after an
            // error.
            myDataGrid.ColumnDisplayIndexChanged -= myDataGrid_ColumnDisplayIndexChanged;
            try
            {
                string values_visible = Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleNew", "").ToString();
                string values_index = Func.GetAppCommonProperty("OrderManager_ReportColumnIndexNew", "").ToString();

                // Reads the Cum layout for list type 2 and the New layout otherwise, the same
                // split that SaveColumnSetting writes.
                if (listType == "2")
                {
                    values_visible = Func.GetAppCommonProperty("OrderManager_ReportColumnVisibleCum", "").ToString();
                    values_index = Func.GetAppCommonProperty("OrderManager_ReportColumnIndexCum", "").ToString();
                }
                

                if (values_visible != "")
                {
                    string[] cols = values_visible.Split(',');
                    var list = new List<string>(cols);

                    // When the grid has more columns than were saved, each missing column is added
                    // as hidden and appended to the index list at the next position. With 3 saved
                    // entries and 5 columns, 0,0 is added to visibility and ,3,4 to the indexes.
                    // The index list is padded only when a visibility list exists.
                    if (list.Count < myDataGrid.Columns.Count)
                    {
                        //若長度不夠以0補滿
                        for (int i = 1; i <= myDataGrid.Columns.Count -cols.Length; i++)
                        {
                            list.Add("0");
                            //更改index辭典中缺少的欄位
                            values_index += "," + (cols.Length - 1 + i).ToString();
                        }
                    }

                    foreach (var item in myDataGrid.Columns)
                    {
                        var row = item as DataGridTextColumn;
                        if (row != null)
                        {
                            // Visibility is matched by position in Columns, the same order
                            // SaveColumnSetting used. A column beyond the end of the list keeps
                            // its visibility.
                            int index = myDataGrid.Columns.IndexOf(row);
                            if (list.Count > index)
                            {
                                if (list[index] == "0")
                                    row.Visibility = Visibility.Collapsed;
                                else
                                    row.Visibility = Visibility.Visible;
                            }
                            continue;
                        }
                        var row2 = item as DataGridTemplateColumn;
                        if (row2 != null)
                        {
                            int index = myDataGrid.Columns.IndexOf(row2);
                            if (list.Count > index)
                            {
                                row2.Visibility = list[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                    }
                }

                if (values_index != "")
                {
                    string[] indexs = values_index.Split(',');
                    var indexArray = new int[indexs.Length];

                    for (int i = 0; i < indexs.Length; i++)
                    {
                        // Inverts the saved list from column-to-position into position-to-column.
                        // For 2,0,1 this sets indexArray[2]=0, [0]=1 and [1]=2, giving 1,2,0. A
                        // non-numeric entry or an index outside 0..count-1 throws and is logged.
                        indexArray[int.Parse(indexs[i])] = i;
                    }

                    //先改index
                    for (int i = 0; i < indexArray.Length; i++)
                    {
                        // Positions are assigned from 0 upward, so with 1,2,0 column 1 goes to
                        // position 0, column 2 to 1 and column 0 to 2. More saved entries than
                        // grid columns throws on the Columns lookup.
                        myDataGrid.Columns[indexArray[i]].DisplayIndex = i;
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
        }


        /// <summary>
        /// 開啟右鍵選單之前的判定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // Item 0 is retitled before each opening to match what subitem_Click case 1 will
                // do: it offers release when columns are frozen and freeze otherwise.
                DataGrid db = sender as DataGrid;
                if (db != null)
                {
                    //有做column固定
                    if (myDataGrid.FrozenColumnCount > 0)
                    {                        
                        var mitem = (MenuItem)myDataGrid.ContextMenu.Items[0];
                            mitem.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                            Image img = new Image();
                            img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_unlock.png", ImageFormat.Png, true);
                            img.Height = 18;
                            img.Width = 18;
                            mitem.Icon = img;
                    }
                    //沒做column固定
                    else
                    {
                        var mitem = (MenuItem)myDataGrid.ContextMenu.Items[0];                        
                        mitem.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image img = new Image();
                        img.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + "Images/column_lock.png", ImageFormat.Png, true);
                        img.Height = 18;
                        img.Width = 18;
                        mitem.Icon = img;
                    }
                        
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// 阻隔DataGrid細項button的點兩下事件
        /// </summary>
        private void Button_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 修改委託價格
        /// </summary>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same edit window as a grid double-click, for the selected row and not
            // necessarily the button's row, and only when that row's ChangeBtnEnable is set.
            ShowChangeQtyPriceWindow();
        }

        /// <summary>
        /// DataGrid細項TextBlock的滑鼠左鍵事件
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// 委託變更List
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Submits the inline price and quantity change of the row whose ReportID is in the
                // button's Tag, found by scanning Common.reportDatas. Nothing is sent when the
                // button is not visible or no row matches.
                var btn = sender as Button;
                ReportData report = null;
                if (btn.Visibility == Visibility.Visible)
                {
                    string reportID = btn.Tag.ToString();
                    foreach (var row in Common.reportDatas)
                    {
                        if (row.ReportID == reportID)
                        {
                            report = row;
                            break;
                        }
                    }
                }

                if (report != null)
                {
                    int status = -1;
                    // orderQty is LeavesQty minus OrderQty_Change, so 5 left and 3 entered gives
                    // 2. It is passed unchanged whatever status is chosen.
                    int orderQty = report.LeavesQty - report.OrderQty_Change;
                    long orderPrice = 0;
                    long stopPrice = 0;

                    // status records what differs from the row's current values: BOTH, QTYONLY or
                    // PRICEONLY. It stays -1 when nothing changed or the order type is not listed,
                    // and then no change is sent. Only the prices the order type uses are
                    // converted with Util.ConvertToTrade; the others are sent as 0.
                    switch (report.OrderType)
                    {
                        case (int)Common.OrderType.MARKET:
                            // Market orders can only change quantity.
                            if (report.LeavesQty != report.OrderQty_Change)
                                status = (int)Common.OrderStatus.QTYONLY;
                            break;
                        case (int)Common.OrderType.LIMIT:
                            orderPrice = Util.ConvertToTrade(report.Symbol, report.OrderPrice_Change);
                            //both chagen
                            if (report.OrderPrice != report.OrderPrice_Change && report.LeavesQty != report.OrderQty_Change)
                                status = (int)Common.OrderStatus.BOTH;
                            //qty changed
                            else if (report.LeavesQty != report.OrderQty_Change)
                                status = (int)Common.OrderStatus.QTYONLY;
                            //price changed
                            else if (report.OrderPrice != report.OrderPrice_Change)
                                status = (int)Common.OrderStatus.PRICEONLY;
                            break;
                        case (int)Common.OrderType.STOP:
                        case (int)Common.OrderType.TRAILING_MARKET:
                            stopPrice = Util.ConvertToTrade(report.Symbol, report.StopPrice_Change);
                            //both chagen
                            if (report.StopPrice != report.StopPrice_Change && report.LeavesQty != report.OrderQty_Change)
                                status = (int)Common.OrderStatus.BOTH;
                            //qty changed
                            else if (report.LeavesQty != report.OrderQty_Change)
                                status = (int)Common.OrderStatus.QTYONLY;
                            //price changed
                            else if (report.StopPrice != report.StopPrice_Change)
                                status = (int)Common.OrderStatus.PRICEONLY;
                            break;
                        case (int)Common.OrderType.STOP_LIMIT:
                        case (int)Common.OrderType.TRAILING_LIMIT:
                            orderPrice = Util.ConvertToTrade(report.Symbol, report.OrderPrice_Change);
                            stopPrice = Util.ConvertToTrade(report.Symbol, report.StopPrice_Change);
                            // For stop-limit and trailing-limit orders, a change to either price
                            // counts as a price change.
                            if ((report.OrderPrice != report.OrderPrice_Change || report.StopPrice != report.StopPrice_Change)
                                && report.LeavesQty != report.OrderQty_Change)
                                status = (int)Common.OrderStatus.BOTH;
                            else if (report.LeavesQty != report.OrderQty_Change)
                                status = (int)Common.OrderStatus.QTYONLY;
                            else if (report.OrderPrice != report.OrderPrice_Change || report.StopPrice != report.StopPrice_Change)
                                status = (int)Common.OrderStatus.PRICEONLY;
                            break;
                    }

                    if (status >= 0)
                        EditOrderWindow.ChangeOrderPriceVolume(status, report.ReportID, orderQty, orderPrice, stopPrice);

                    // The inline buttons are collapsed whether or not a change was sent.
                    report.ChangePriceQtyVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// 依日期、時間、回報編號由新到舊排序
        /// </summary>
        public class CustomerSorter : IComparer
        {
            /// <summary>
            /// Puts the newest rows first by comparing Date, then Time, then ReportID, each as y
            /// against x so that larger values sort earlier. For equal dates where x has the
            /// smaller Time, timeCompare is positive and x sorts after y. All three comparisons are
            /// computed before any is used.
            /// </summary>
            public int Compare(object x, object y)
            {
                ReportData reportX = x as ReportData;
                ReportData reportY = y as ReportData;
                int dateCompare = reportY.Date.CompareTo(reportX.Date);
                int timeCompare = reportY.Time.CompareTo(reportX.Time);
                int idCompare = reportY.ReportID.CompareTo(reportX.ReportID);
                if (dateCompare == 0)
                {
                    if (timeCompare == 0)
                        return idCompare;
                    return timeCompare;
                }
                return dateCompare;
            }
        }
    }
}
