/*
 * Shows margin rows from the shared Common.marginData collection in a DataGrid through a
 * ListCollectionView sorted by AccountString. The view's filter keeps only rows whose accounts are
 * listed for this control's groupID and, when set, the accounts and currencies picked in a popup
 * filter. Framework messages handled in OnFrameworkMessageEx drive refreshes, the loading overlay
 * and the end of a reload, while the reload button arms a ten-second one-shot timer that shows a
 * failure dialog if no completion message clears it first. A left click on a base-currency row
 * expands its details with that account's other-currency entries, and a click on any row sets
 * whether the settlement button is enabled from the account's broker type. Column visibility,
 * display order and the frozen column count are written to application common properties when the
 * user changes them through the grid, the menu or the settings window, and are read back when the
 * control loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using I4Framework.Utilities;
using System.Windows.Controls.Primitives;
using TCTradeWrapperAPILib;
using Newtonsoft.Json;
using System.Threading;
using System.Drawing.Printing;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;

namespace Order
{
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Set to the most recently constructed instance, so other code can reach this control
        /// without holding a reference to it.
        /// </summary>
        public static UserControl1 self;
        /// <summary>
        /// Wraps Common.marginData and is the DataGrid's ItemsSource, so sorting and every filter
        /// change go through it; it must exist before SetFilter or any Refresh call does anything.
        /// </summary>
        private ListCollectionView view;
        /// <summary>
        /// Key into Common.dict_groupID_showAcc; the filter shows a row only when this key is
        /// present and its entry contains the row's "BrokerID-Account", so without a matching entry
        /// the grid stays empty.
        /// </summary>
        public string groupID = "";
        /// <summary>
        /// One-shot reload timeout armed by btn_reload_Click; it is cleared either by ReloadTimeOut
        /// on a pool thread or by the "OrderManager_MarginReloadOK" message, whichever comes first.
        /// </summary>
        private Timer reloadTimer;

        /// <summary>
        /// Row found under the pointer at left-button press, read again on button release to toggle
        /// that row's details; it stays null when the press was not on a row.
        /// </summary>
        private DataGridRow rowobj;
        /// <summary>
        /// Display index of the column last right-clicked, or -1 when none is recorded; the freeze
        /// menu item sets FrozenColumnCount to this value plus one.
        /// </summary>
        private int frozenColumnIndex = -1;
        //轉倉╱轉倉歷史過濾
        private List<string> list_filter_brokerAcc = new List<string>();
        /// <summary>
        /// Has two roles: while the account popup is being built it holds the unchecked candidate
        /// accounts, and once the popup opens it is replaced by a copy of list_filter_brokerAcc so
        /// Cancel can restore it.
        /// </summary>
        private List<string> list_filter_brokerAcc_temp = new List<string>();
        /// <summary>
        /// Currencies the user checked; an empty list means rows are not filtered by currency at
        /// all.
        /// </summary>
        private List<string> list_filter_currency = new List<string>();
        /// <summary>
        /// Same two roles as list_filter_brokerAcc_temp, but for currency values: candidate list
        /// first, then the snapshot that Cancel restores.
        /// </summary>
        private List<string> list_filter_currency_temp = new List<string>();
        /// <summary>
        /// Set from the clicked filter image's Tag to "account" or "currency"; the checkbox, OK,
        /// Clear and Cancel handlers use it to decide which pair of lists they change.
        /// </summary>
        private string filter_type = "";
        /// <summary>
        /// Wires the buttons and grid mouse events, binds the grid to the sorted view, and
        /// registers for the six message groups that OnFrameworkMessageEx handles; filtering is
        /// installed later, in UserControl_Loaded.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();
            self = this;
            btn_reload.Click += btn_reload_Click;
            btn_clearFilter.Click += btn_clearFilter_Click;
            btn_dump.Click += btn_dump_Click;
            btn_settlement.Click += btn_settlement_Click;

            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            // Restores the frozen column count that item_Click saves; int.Parse throws on a stored
            // value that is not an integer, and that exception is not caught here.
            myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_MarginFrozenColumn", "0").ToString());
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;


            //將Datagrid與ListCollectionView連結
            view = new ListCollectionView(Common.marginData);
            // Rows are ordered by AccountString ascending no matter how Common.marginData is
            // ordered.
            view.SortDescriptions.Add(new SortDescription("AccountString", ListSortDirection.Ascending));
            myDataGrid.ItemsSource = view;
            // Message groups are later matched by exact string in OnFrameworkMessageEx, so these
            // names and the ones compared there must stay identical.
            Func.RegisterMessage(this, "OrderManager_SetAccountFilter");
            Func.RegisterMessage(this, "OrderManager_RefreshData");
            Func.RegisterMessage(this, "OrderManager_RefreshMarginData");

            Func.RegisterMessage(this, "OrderManager_MarginReloadOK");
            Func.RegisterMessage(this, "OrderManager_ShowLoadingMargin");
            Func.RegisterMessage(this, "OrderManager_ShowQueryMarginFailMsgWindow");

            CommonControl.MainControl mainControl = new CommonControl.MainControl(true, true);

            // The filter popup is centred on its PlacementTarget, which
            // image_filter_MouseLeftButtonDown sets to the filter image that was clicked.
            floatingFilter.Placement = PlacementMode.Center;

        }

        /// <summary>
        /// Captured on the preview press, before the click is processed, so the mouse-up handler
        /// toggles details on the row that was actually pressed.
        /// </summary>
        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }

        /// <summary>
        /// Finds what was clicked by walking up the visual tree from the original source until it
        /// reaches a DataGridCell, a DataGridColumnHeader or the root. Empty space or a header
        /// clears the selection and disables settlement. A cell sets the settlement button from
        /// account data and, for base-currency rows only, toggles the row details. Any exception is
        /// logged and swallowed.
        /// </summary>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {


                //點到這裡 會一直往上層去做比對，直到出現最上層或切換條件
                DependencyObject checkRowObject = (DependencyObject)e.OriginalSource;

                while (checkRowObject != null && !(checkRowObject is DataGridCell) && !(checkRowObject is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    checkRowObject = VisualTreeHelper.GetParent(checkRowObject);
                }

                // Reaching null means the click landed outside any cell or header, such as blank
                // grid area.
                if (checkRowObject == null) //對應綠色框框,可取消選中
                {
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;

                    return;
                }

                if (checkRowObject is DataGridColumnHeader)
                {

                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                    return;

                }

                if (checkRowObject is DataGridCell)
                {

                    // SelectedItem is read after the grid has processed the click, so it is the
                    // row just clicked; a null result skips all row handling.
                    MarginData d = myDataGrid.SelectedItem as MarginData;
                    if (d != null)
                    {
                        // Keys are matched by prefix, so "B1-123" matches any key starting with
                        // those characters; each match overwrites the button state, and the last
                        // matching key enumerated decides it.
                        foreach (string key in Common.accountMap.Keys.ToList())
                        {
                            //判斷使用者帳號
                            if (key.StartsWith(d.BrokerID + "-" + d.Account))
                            {
                                TCTradeWrapperAPILib.ADIAccount obj = Common.accountMap[key];
                                // The inline note maps "1" to domestic brokers and other values to
                                // foreign ones; only "1" enables settlement.
                                string _BrokerType = obj.GetStringItem("BrokerType");//1:國內券商2:國外券商
                                if (_BrokerType == "1")
                                {
                                    //可顯示交割明細
                                    btn_settlement.IsEnabled = true;
                                }
                                else
                                {
                                    btn_settlement.IsEnabled = false;

                                }



                            }
                        }

                        // Only rows in the base currency can expand; other currency rows return
                        // here after the settlement state is set.
                        if (d.CurrencyToClient != Common.BaseCurrencyString) return;
                        // With no row captured at press time there is nothing to expand, so the
                        // click only updates the settlement button.
                        if (rowobj == null) return;
                        if (rowobj.DetailsVisibility == Visibility.Visible)
                        {
                            rowobj.DetailsVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            rowobj.DetailsVisibility = Visibility.Visible;
                            // DetailData is emptied before each expand so repeated expand and
                            // collapse cycles do not pile up duplicate entries.
                            d.DetailData.Clear();

                            foreach (string key in Common.dict_marginData.Keys.ToList())
                            {
                                // Collects every per-currency entry of the same account (same
                                // prefix) except the base-currency one, which is the row itself;
                                // for prefix "B1-123" and base "TWD", a key containing "USD" is
                                // added and one containing "TWD" is skipped.
                                if (key.StartsWith(d.BrokerID + "-" + d.Account) && !key.Contains(Common.BaseCurrencyString))
                                {
                                    d.DetailData.Add(Common.dict_marginData[key]);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Drops both the account and currency filters together, including their snapshots, puts
        /// the default header styles back on the account column (index 1) and on the currency
        /// column (found by its resource header text), hides this button and refreshes the view so
        /// the filter runs again with empty lists.
        /// </summary>
        private void btn_clearFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               

                list_filter_brokerAcc.Clear();
                list_filter_brokerAcc_temp.Clear();

                if (list_filter_brokerAcc.Count > 0)
                {
                    Style s = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                    myDataGrid.Columns[1].HeaderStyle = s;
                }
                else
                {
                    Style s = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                    myDataGrid.Columns[1].HeaderStyle = s;
                }
                list_filter_currency.Clear();
                list_filter_currency_temp.Clear();
                if (list_filter_currency.Count > 0)
                {
                    foreach (var itm in myDataGrid.Columns)
                    {
                        DataGridTextColumn tc = itm as DataGridTextColumn;
                        if (tc != null && tc.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                        {
                            Style s = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                            tc.HeaderStyle = s;
                            break;
                        }

                    }
                }
                else
                {
                    foreach (var itm in myDataGrid.Columns)
                    {
                        DataGridTextColumn tc = itm as DataGridTextColumn;
                        if (tc != null && tc.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                        {
                            Style s = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                            tc.HeaderStyle = s;
                            break;
                        }

                    }
                }
                btn_clearFilter.Visibility = Visibility.Collapsed;

                if (view != null)
                {
                    view.Refresh();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Asks the framework to switch to the settlement controller for the selected row,
        /// identified by BrokerID and LoginID rather than Account; nothing happens when no row is
        /// selected.
        /// </summary>
        private void btn_settlement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarginData d = myDataGrid.SelectedItem as MarginData;
                if (d != null)
                {
                    Func.SendMessage(this, Define.MessageType.SWITCH_CONTROLLER, d.BrokerID + "-" + d.LoginID, "I4_ShowSettlement");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Every drag-reorder of a column is persisted at once, so the stored order matches the
        /// screen even if the control is later closed without another save.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }
        private void btn_dump_Click(object sender, RoutedEventArgs e)
        {
            object result = "";
            ToggleButtons.TradeAPI.DoSomething(31, 0, "", ref result);
        }
        /// <summary>
        /// Disables the button and starts a one-shot 10000 ms timer (period 0 means it fires once)
        /// before sending the reload request; the request's completion is expected as the
        /// "OrderManager_MarginReloadOK" message, which disposes the timer and re-enables the
        /// button.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {

            btn_reload.IsEnabled = false;
            btn_reload.Content = Func.GetResource("Margin.k29", "Reloading...").ToString();
            reloadTimer = new Timer(ReloadTimeOut, null, 10000, 0);
            Func.SendMessage(this, Define.MessageType.WORKING_STATUS, "", "ReloadMarginData");
        }
        /// <summary>
        /// Runs on a thread-pool thread. Interlocked.Exchange takes the timer out of the field so
        /// it is disposed once even if the completion message arrives at the same time, and the
        /// failure dialog is then queued to the UI thread.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            //re-load time out, no response.
            Timer timer = Interlocked.Exchange(ref reloadTimer, null);
            if (timer != null)
            {
                timer.Dispose();
            }
            ShowQueryFaileMessageWindow(7);
        }
        /// <summary>
        /// Marshals to the UI thread with BeginInvoke because callers include the timer thread.
        /// ShowDialog blocks inside the queued callback, so the reload button and loading overlay
        /// are reset only after the user closes the dialog.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
             {
                 try
                 {
                     DialogWindow dw = new DialogWindow(msg_type, true);
                     dw.Owner = Application.Current.MainWindow;
                     dw.ShowDialog();

                     btn_reload.IsEnabled = true;
                     btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                     border_loading.Visibility = Visibility.Collapsed;
                 }
                 catch (Exception e)
                 {
                     Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
                 }
             }));
           
        }
        /// <summary>
        /// Sends a screen-mode change naming the component "OM_UC2" and the grid "OM_MainGrid"
        /// under the "ChangeComponent" group.
        /// </summary>
        private void btn_view_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict["CName"] = "OM_UC2";
                dict["GName"] = "OM_MainGrid";
                Func.SendMessage(this, Define.MessageType.CHANGE_SCREEN_MODE, dict, "ChangeComponent");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The checkbox Tag carries the "BrokerID-Account" key; the matching toggle buttons in
        /// ToggleButtons are set to the same state, then report and position display for that
        /// account follow it, with an unset IsChecked treated as false.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                string brokerID_account = cb.Tag.ToString();
                //同步按鈕狀態
                if (ToggleButtons.self != null)
                {
                    foreach (ToggleButton tb in ToggleButtons.self.wrapPanel.Children)
                    {
                        if (brokerID_account == tb.Tag.ToString())
                        {
                            tb.IsChecked = cb.IsChecked;
                        }

                    }
                }

                //成交或委託於iOrder
                ToggleButtons.self.ShowReportData(cb.IsChecked == true ? true : false, brokerID_account);
                ToggleButtons.self.ShowPositionData(cb.IsChecked == true ? true : false, brokerID_account);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// When Tag is set, it is read as a comma-separated list of column indexes to show; for
        /// example "0,2,5" shows stackPanel and columns 0, 2 and 5 and collapses the rest. Saved
        /// column settings are restored afterwards and can override these visibilities for every
        /// column but 0. Finally the filter is installed.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Tag != null)
                {
                    string tag = this.Tag.ToString();
                    string[] ColumnDetailVisibleCol = tag.Split(',');
                    // The string entry "0" also controls the side stackPanel, so column 0 and that
                    // panel are shown or hidden together.
                    if (ColumnDetailVisibleCol.Contains("0"))
                    {
                        stackPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        stackPanel.Visibility = Visibility.Collapsed;
                    }

                    for (int i = 0; i < myDataGrid.Columns.Count; i++)
                    {
                        if (ColumnDetailVisibleCol.Contains(i.ToString()))
                        {
                            myDataGrid.Columns[i].Visibility = Visibility.Visible;
                        }
                        else
                        {
                            myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                        }
                    }
                }
                // The menu must be built before the opening handler is attached, because that
                // handler relabels Items[0] of this menu.
                myDataGrid.ContextMenu = CreateContentMenu();
                myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;


                RestoreColumnSetting();

                SetFilter();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Installs the single filter predicate used by the view. The predicate reads the filter
        /// lists and groupID each time it runs, so later list changes take effect on the next
        /// view.Refresh without reinstalling it. The account argument is not read by the filter.
        /// </summary>
        private void SetFilter(string account = "")
        {
            try
            {
                if (view != null)
                {
                    view.Filter = item =>
                    {
                        MarginData data = item as MarginData;
                        if (data != null)
                        {
                            
                            //account filter
                            if (list_filter_brokerAcc.Count > 0 && !list_filter_brokerAcc.Contains(data.BrokerID + "-" + data.Account))
                            {
                                return false;
                            }
                            if (list_filter_currency.Count > 0 && !list_filter_currency.Contains(data.CurrencyToClient))
                            {
                                return false;
                            }
                           
                            //account group filter
                            if (Common.dict_groupID_showAcc.ContainsKey(this.groupID) && Common.dict_groupID_showAcc[this.groupID].Contains(data.BrokerID + "-" + data.Account))
                            {
                                return true;
                            }
                            return false;
                        }
                        return false;
                    };
                    view.Refresh();
                    // The previous selection may now be filtered out, so it is cleared and
                    // settlement is disabled to match.
                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                }


            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Dispatches registered framework messages by comparing the Group string. It handles the
        /// failure dialog, the loading overlay, reload completion, filter reinstall and two refresh
        /// requests. A null Group or a non-numeric failure code throws, and the exception is logged
        /// here.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_ShowQueryMarginFailMsgWindow")
                {
                    // MsgData carries the dialog message type as text and is passed on unchanged
                    // to DialogWindow.
                    int msg_type = int.Parse(MsgData.ToString());
                    ShowQueryFaileMessageWindow(msg_type);
                }
                else if (Group.ToString() == "OrderManager_ShowLoadingMargin")
                {
                    border_loading.Visibility = Visibility.Visible;
                    // The loading GIF path is built relative to the application's site of origin
                    // from the dictionaries path.
                    image_loading.GifSource = "pack://siteoforigin:,,,/" + Prop.AppDictionariesRPath + "Images/loading.gif";
                }
                else if (Group.ToString() == "OrderManager_MarginReloadOK")
                {
                    // Disposes the pending timeout so ReloadTimeOut will not fire and show a
                    // failure dialog after a successful reload.
                    if (reloadTimer != null)
                    {
                        reloadTimer.Dispose();
                        reloadTimer = null;
                    }
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = Func.GetResource("Margin.k26", "Reload").ToString();
                    border_loading.Visibility = Visibility.Collapsed;

                }

                else if (Group.ToString() == "OrderManager_SetAccountFilter")
                {
                    
                    if (MsgData == null)
                    {
                        SetFilter();
                    }
                    else
                    {
                        SetFilter(MsgData.ToString());
                    }
                }
                else if (Group.ToString() == "OrderManager_RefreshData")
                {
                    // This group and "OrderManager_RefreshMarginData" are handled the same way:
                    // the filter is re-run over the current data and the selection and settlement
                    // state are cleared.
                    if (view != null)
                    {
                        view.Refresh();
                    }

                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                }

                else if (Group.ToString() == "OrderManager_RefreshMarginData")
                {
                    if (view != null)
                    {
                        view.Refresh();
                    }


                    myDataGrid.SelectedIndex = -1;
                    btn_settlement.IsEnabled = false;
                }



            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }

        }
        /// <summary>
        /// Relabels the first menu item according to the current state: "Release Column" with an
        /// unlock icon while any column is frozen, otherwise "Freeze Column" with a lock icon. It
        /// relies on CreateContentMenu having put the freeze item at index 0.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/column_unlock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        mi.Icon = image;
                    }
                    else
                    {
                        MenuItem mi = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        mi.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();
                        Image image = new Image();
                        image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                        image.Height = 18;
                        image.Width = 18;
                        mi.Icon = image;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Builds the grid menu with three items tagged "1" (freeze), "2" (column settings) and "3"
        /// (CSV export), all routed to item_Click by Tag. The freeze item must stay first, because
        /// the opening handler updates Items[0]. If loading an icon or resource throws, the
        /// exception is logged and the menu is returned with only the items added so far.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu cm = new ContextMenu();
            try
            {
                MenuItem mi = new MenuItem();
                mi.Header = Func.GetResource("TradeReport.k60", "").ToString();
                mi.Tag = "1";
                mi.FontSize = 14;
                mi.Click += item_Click;

                Image image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                mi.Icon = image;
                cm.Items.Add(mi);

                MenuItem mi2 = new MenuItem();
                mi2.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                mi2.Tag = "2";
                mi2.FontSize = 14;
                mi2.Click += item_Click;

                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/tool.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                mi2.Icon = image;
                cm.Items.Add(mi2);

                MenuItem mi3 = new MenuItem();
                mi3.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                mi3.Tag = "3";
                mi3.FontSize = 14;
                mi3.Click += item_Click;

                image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/csv.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 18;
                image.Width = 18;
                mi3.Icon = image;
                cm.Items.Add(mi3);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return cm;
        }
        /// <summary>
        /// Records the display index of the right-clicked column, from either its header or one of
        /// its cells, for the freeze menu item. A right-click outside any header or cell leaves the
        /// previous value in place.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //點到這裡 會一直往上層去做比對，直到出現最上層或切換條件
                DependencyObject checkRowObject = (DependencyObject)e.OriginalSource;
                while (checkRowObject != null && !(checkRowObject is DataGridCell) && !(checkRowObject is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    checkRowObject = VisualTreeHelper.GetParent(checkRowObject);
                }
                if (checkRowObject == null)
                {
                    return;
                }
                if (checkRowObject is DataGridColumnHeader)
                {
                    System.Windows.Controls.Primitives.DataGridColumnHeader header = checkRowObject as DataGridColumnHeader;
                    frozenColumnIndex = header.DisplayIndex;

                }
                else if (checkRowObject is DataGridCell)
                {
                    System.Windows.Controls.DataGridCell cell = checkRowObject as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Handles the menu item chosen by its Tag. "1" toggles freezing: when columns are already
        /// frozen the index is reset to -1, giving a count of 0. Otherwise columns up to the
        /// right-clicked one are frozen; for example, a right-click on display index 2 gives
        /// FrozenColumnCount 3, and with no column recorded the count becomes 0. The new count is
        /// persisted.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                switch (mi.Tag.ToString())
                {
                    case "1"://column freeze
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        Func.SetAppCommonProperty("OrderManager_MarginFrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        break;
                    case "2"://column setting


                        ShowSettingWindow();


                        break;
                    case "3"://csv

                        // Exports the grid's contents to CSV under a localized "Margin" name; the
                        // meaning of the trailing 0 is decided inside Common.ExportCsv.
                        Common.ExportCsv(myDataGrid, Func.GetResource("TradeReport.k621", "Margin").ToString(), 0);
                        break;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The settings window is modal and receives this control, so it can call back into
        /// ModifyColumnSetting before ShowDialog returns.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow window = new ColumnSettingWindow(this);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Applies the checkboxes from ColumnSettingWindow.colDatas to text columns whose header
        /// text equals an entry's Name. A text column with an empty header is matched to the entry
        /// named by the "Quote.k19" resource. Template columns and unmatched columns are left as
        /// they are. The result is then persisted.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (var itm in myDataGrid.Columns)
                {
                    DataGridTextColumn tc = itm as DataGridTextColumn;
                    if (tc != null)
                    {
                        foreach (ColumnData cd in ColumnSettingWindow.colDatas)
                        {
                            if (tc.Header.ToString() == cd.Name)
                            {
                                tc.Visibility = cd.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if (tc.Header.ToString() == "" && cd.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                tc.Visibility = cd.Check == true ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }

                }
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Writes two comma lists in Columns collection order, counting only text and template
        /// columns: visibility as 1/0 and the current DisplayIndex. For three columns where the
        /// second is hidden and the first two have been swapped, it stores "1,0,1" and "1,0,2".
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> visible_list = new List<int>();
                List<int> columnIndex_list = new List<int>();
                foreach (var itm in myDataGrid.Columns)
                {
                    DataGridTextColumn tc = itm as DataGridTextColumn;
                    if (tc != null)
                    {
                        visible_list.Add(tc.Visibility == Visibility.Visible ? 1 : 0);
                        columnIndex_list.Add(tc.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn tc2 = itm as DataGridTemplateColumn;
                        if (tc2 != null)
                        {
                            visible_list.Add(tc2.Visibility == Visibility.Visible ? 1 : 0);
                            columnIndex_list.Add(tc2.DisplayIndex);
                        }

                    }
                }
                Func.SetAppCommonProperty("OrderManager_MarginColumnVisibleNew", string.Join(",", visible_list.ToArray()));
                Func.SetAppCommonProperty("OrderManager_MarginColumnIndexNew", string.Join(",", columnIndex_list.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Reads the two lists SaveColumnSetting writes. It applies visibility by collection index,
        /// skipping column 0, and then rebuilds display order. Any exception, such as a stored
        /// index outside the list, is logged and leaves the columns partly restored.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string Visible_Str = Func.GetAppCommonProperty("OrderManager_MarginColumnVisibleNew", "").ToString();
                string Index_Str = Func.GetAppCommonProperty("OrderManager_MarginColumnIndexNew", "").ToString();
                if (Visible_Str != "")
                {
                    string[] Visible_Array = Visible_Str.Split(',');
                    List<string> Visible_list = new List<string>(Visible_Array);
                    // When the grid has more columns than were saved, each extra column is hidden
                    // and given an order entry at the end; with 10 saved entries and 12 columns,
                    // two "0" values are added and ",10,11" is appended to the order string.
                    if (Visible_list.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - Visible_Array.Length; i++)
                        {
                            Visible_list.Add("0");
                            Index_Str += "," + (Visible_Array.Length - 1 + i);
                        }

                    }
                    foreach (var itm in myDataGrid.Columns)
                    {
                        DataGridTextColumn tc = itm as DataGridTextColumn;
                        if (tc != null)
                        {
                            int index = myDataGrid.Columns.IndexOf(tc);
                            // Column 0 keeps its visibility from XAML or the Loaded Tag, and
                            // columns beyond the stored list are left unchanged.
                            if (index != 0 && Visible_list.Count > index)
                            {
                                if (Visible_list[index] == "0")
                                {
                                    tc.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    tc.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            DataGridTemplateColumn tc2 = itm as DataGridTemplateColumn;
                            if (tc2 != null)
                            {
                                int index = myDataGrid.Columns.IndexOf(tc2);
                                if (index != 0 && Visible_list.Count > index)//index==0 是detail
                                {
                                    if (Visible_list[index] == "0")
                                    {
                                        tc2.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        tc2.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                }

                if (Index_Str != "")
                {
                    // Inverts the stored list, which maps column to display position, into a map
                    // from display position to column; stored values must be distinct and below
                    // the list's length, or indexing throws.
                    string[] Index_Array = Index_Str.Split(',');
                    int[] index_list = new int[Index_Array.Length];
                    for (int i = 0; i < Index_Array.Length; i++)
                    {
                        // Example: stored "1,0,2" gives index_list[1]=0, index_list[0]=1 and
                        // index_list[2]=2, so column 1 is shown first and column 0 second.
                        index_list[int.Parse(Index_Array[i])] = i;
                    }
                    for (int i = 0; i < index_list.Length; i++)
                    {
                        // Positions whose column index is past the grid's last column are skipped,
                        // so an order list saved with more columns does not throw here.
                        if (myDataGrid.Columns.Count - 1 >= index_list[i])
                        {
                            myDataGrid.Columns[index_list[i]].DisplayIndex = i;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Rebuilds the popup's checkbox list for the clicked filter image. The committed values
        /// come first, sorted and checked, followed by other values found in Common.marginData for
        /// this group that are not yet chosen, sorted, deduplicated and unchecked. If the popup was
        /// closed, it is then opened and the committed list is copied into the temp list as the
        /// snapshot Cancel restores.
        /// </summary>
        private void image_filter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                floatingFilter.PlacementTarget = img;
                stackPanel_product.Children.Clear();
                if (img.Tag != null)
                {
                    filter_type = img.Tag.ToString();
                    if (filter_type == "account")
                    {

                        list_filter_brokerAcc.Sort();
                        
                        list_filter_brokerAcc_temp.Clear();
                        foreach (var itm in list_filter_brokerAcc)
                        {

                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();

                            cb.Tag = itm;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;

                            TextBlock tb = new TextBlock();
                            tb.Text = itm;

                            sp.Children.Add(cb);
                            sp.Children.Add(tb);
                            stackPanel_product.Children.Add(sp);

                        }
                        // Only accounts listed for this control's group are offered, so the popup
                        // never lists an account the group filter would hide anyway.
                        foreach (var itm in Common.marginData)
                        {
                            string brokerID_account = itm.BrokerID+"-"+ itm.Account;
                            if (!list_filter_brokerAcc.Contains(brokerID_account) && 
                                Common.dict_groupID_showAcc.ContainsKey(this.groupID) && Common.dict_groupID_showAcc[this.groupID].Contains(brokerID_account) &&
                                !list_filter_brokerAcc_temp.Contains(brokerID_account))
                            {
                                list_filter_brokerAcc_temp.Add(brokerID_account);
                            }

                        }
                        list_filter_brokerAcc_temp.Sort();
                        foreach (var itm in list_filter_brokerAcc_temp)
                        {

                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();

                            cb.Tag = itm;

                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;

                            TextBlock tb = new TextBlock();
                            tb.Text = itm;

                            sp.Children.Add(cb);
                            sp.Children.Add(tb);
                            stackPanel_product.Children.Add(sp);

                        }
                        // Copying after the candidate rows are built reuses the temp list as the
                        // Cancel snapshot; the candidate values are already held by the
                        // checkboxes' Tags.
                        if (floatingFilter.IsOpen == false)
                        {
                            floatingFilter.IsOpen = true;
                            list_filter_brokerAcc_temp.Clear();
                            foreach (var itm in list_filter_brokerAcc)
                            {
                                list_filter_brokerAcc_temp.Add(itm);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {

                        list_filter_currency.Sort();
                        list_filter_currency_temp.Clear();
                        foreach (var itm in list_filter_currency)
                        {

                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;
                            CheckBox cb = new CheckBox();

                            cb.Tag = itm;
                            cb.IsChecked = true;
                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;

                            TextBlock tb = new TextBlock();
                            tb.Text = itm;

                            sp.Children.Add(cb);
                            sp.Children.Add(tb);
                            stackPanel_product.Children.Add(sp);

                        }
                        // Currencies are offered only from rows whose account belongs to this
                        // group, and each currency appears once.
                        foreach (var itm in Common.marginData)
                        {
                            string currency = itm.CurrencyToClient;
                            if (!list_filter_currency.Contains(currency) &&
                                Common.dict_groupID_showAcc.ContainsKey(this.groupID) && Common.dict_groupID_showAcc[this.groupID].Contains(itm.BrokerID + "-" + itm.Account) &&
                                !list_filter_currency_temp.Contains(currency))
                            {
                                list_filter_currency_temp.Add(currency);
                            }

                        }
                        list_filter_currency_temp.Sort();
                        foreach (var itm in list_filter_currency_temp)
                        {

                            StackPanel sp = new StackPanel();
                            sp.Orientation = Orientation.Horizontal;

                            CheckBox cb = new CheckBox();

                            cb.Tag = itm;

                            cb.VerticalAlignment = VerticalAlignment.Center;
                            cb.Click += checkBox_Click;

                            TextBlock tb = new TextBlock();
                            tb.Text = itm;

                            sp.Children.Add(cb);
                            sp.Children.Add(tb);
                            stackPanel_product.Children.Add(sp);

                        }
                        if (floatingFilter.IsOpen == false)
                        {
                            floatingFilter.IsOpen = true;
                            list_filter_currency_temp.Clear();
                            foreach (var itm in list_filter_currency)
                            {
                                list_filter_currency_temp.Add(itm);
                            }
                        }
                    }
                }
                // Marks the press as handled so it does not travel further up the visual tree to
                // the elements containing the filter image.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Each checkbox toggle updates the committed list for the current filter type at once,
        /// with no duplicates and no removal of absent keys. The grid is not refreshed here; that
        /// waits for OK or Clear.
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb.Tag != null)
                {
                    if (filter_type == "account")
                    {
                        string key = cb.Tag.ToString();

                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_brokerAcc.Contains(key))
                            {
                                list_filter_brokerAcc.Add(key);
                            }
                        }
                        else
                        {
                            if (list_filter_brokerAcc.Contains(key))
                            {
                                list_filter_brokerAcc.Remove(key);
                            }
                        }
                    }
                    else if (filter_type == "currency")
                    {
                        string key = cb.Tag.ToString();

                        if (cb.IsChecked == true)
                        {
                            if (!list_filter_currency.Contains(key))
                            {
                                list_filter_currency.Add(key);
                            }
                        }
                        else
                        {
                            if (list_filter_currency.Contains(key))
                            {
                                list_filter_currency.Remove(key);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void floatingProductFilter_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }
        /// <summary>
        /// Confirms the popup by discarding the snapshot and switching the affected column header
        /// to its "2" style while that filter has entries, or to the default style when empty. The
        /// clear button is shown while either filter has entries, and the view is refreshed so the
        /// grid reflects the choices.
        /// </summary>
        private void btn_filter_ok_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                floatingFilter.IsOpen = false;
                if (filter_type == "account")
                {
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style s = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        myDataGrid.Columns[1].HeaderStyle = s;
                    }
                    else
                    {
                        Style s = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        myDataGrid.Columns[1].HeaderStyle = s;
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency_temp.Clear();

                    if (list_filter_currency.Count > 0)
                    {
                        foreach (var itm in myDataGrid.Columns)
                        {
                            DataGridTextColumn tc = itm as DataGridTextColumn;
                            if (tc != null && tc.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                Style s = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                tc.HeaderStyle = s;
                                break;
                            }

                        }
                    }
                    else
                    {
                        foreach (var itm in myDataGrid.Columns)
                        {
                            DataGridTextColumn tc = itm as DataGridTextColumn;
                            if (tc != null && tc.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                Style s = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                tc.HeaderStyle = s;
                                break;
                            }

                        }
                    }
                }
                if (list_filter_currency.Count == 0 && list_filter_brokerAcc.Count == 0)
                {
                    btn_clearFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_clearFilter.Visibility = Visibility.Visible;
                }
                if (view != null)
                {
                    view.Refresh();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Empties only the filter the popup was opened for, together with its snapshot, and leaves
        /// the other filter untouched. It resets that column header to its default style, hides or
        /// shows the clear button from whatever filter remains, and refreshes the view.
        /// </summary>
        private void btn_filter_clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                floatingFilter.IsOpen = false;
                if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    list_filter_brokerAcc_temp.Clear();
                    if (list_filter_brokerAcc.Count > 0)
                    {
                        Style s = this.Resources["ShowAccountColumnHeaderStyle2"] as Style;
                        myDataGrid.Columns[1].HeaderStyle = s;
                    }
                    else
                    {
                        Style s = this.Resources["ShowAccountColumnHeaderStyle"] as Style;
                        myDataGrid.Columns[1].HeaderStyle = s;
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    list_filter_currency_temp.Clear();
                    if (list_filter_currency.Count > 0)
                    {
                        foreach (var itm in myDataGrid.Columns)
                        {
                            DataGridTextColumn tc = itm as DataGridTextColumn;
                            if (tc != null && tc.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                Style s = this.Resources["CurrencyColumnHeaderStyle2"] as Style;
                                tc.HeaderStyle = s;
                                break;
                            }

                        }
                    }
                    else
                    {
                        foreach (var itm in myDataGrid.Columns)
                        {
                            DataGridTextColumn tc = itm as DataGridTextColumn;
                            if (tc != null && tc.Header.ToString() == Func.GetResource("Margin.k28", "").ToString())
                            {
                                Style s = this.Resources["CurrencyColumnHeaderStyle"] as Style;
                                tc.HeaderStyle = s;
                                break;
                            }

                        }
                    }
                    
                }
                if (list_filter_currency.Count == 0 && list_filter_brokerAcc.Count == 0)
                {
                    btn_clearFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_clearFilter.Visibility = Visibility.Visible;
                }
                if (view != null)
                {
                    view.Refresh();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Undoes the popup's checkbox clicks by copying the snapshot taken when it opened back
        /// into the committed list. Because those clicks never refreshed the view, the next refresh
        /// filters with the pre-popup selection.
        /// </summary>
        private void btn_filter_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (filter_type == "account")
                {
                    list_filter_brokerAcc.Clear();
                    foreach (var itm in list_filter_brokerAcc_temp)
                    {
                        list_filter_brokerAcc.Add(itm);
                    }
                }
                else if (filter_type == "currency")
                {
                    list_filter_currency.Clear();
                    foreach (var itm in list_filter_currency_temp)
                    {
                        list_filter_currency.Add(itm);
                    }
                }
                floatingFilter.IsOpen = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }


}
