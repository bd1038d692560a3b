/*
 * Shows order reports in a sorted, filtered grid and lets the user cancel or edit enabled orders
 * from it. On first load it builds a ListCollectionView over AccountManager.reportDataList, binds
 * it to myDataGrid, registers as the "Report" hotkey host, and adds the context menu, saved column
 * layout and filter. The filter combines the status group picked by the radio buttons (kept in
 * listType) with the selected account. Framework messages re-apply the filter on account change or
 * refresh the view. Keyboard handling moves the selection with Up/Down and sends hotkeys to the
 * same actions as the buttons, while cancel and edit requests go to AccountManager.TradeAPI;
 * column visibility, order and frozen count persist through app common properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using I4Framework;
using static I4Framework.Define;
using ReportData = Order.ReportData;

namespace KeyTrader.Trade
{
    public partial class OrderReport : UserControl, IHotkeyHost
    {
        /// <summary>
        /// Created once in UserControl_Loaded and null until then; SetFilter and the refresh
        /// message do nothing while it is null.
        /// </summary>
        private ListCollectionView view;
        /// <summary>
        /// Set through HostHotkeySection; while null, modifier key presses in OrderReport_KeyUp are
        /// ignored and HotkeyLoaded and HotkeyUpdate return at once.
        /// </summary>
        private HotkeySection m_HotkeySection;

        /// <summary>
        /// Display index of the column last right-clicked (header or cell), or -1 when none; the
        /// freeze menu item freezes every column up to and including it.
        /// </summary>
        private int frozenColumnIndex = -1; 
        /// <summary>
        /// Tag of the checked radio button, read by the filter predicate each time it runs; it is
        /// empty until a radio button is checked.
        /// </summary>
        private string listType = "";
        /// <summary>
        /// Message group specific to this instance, built in the constructor from its hash code, so
        /// a focus request can target one report among several.
        /// </summary>
        private string ucFocusGroup = "";

        public OrderReport()
        {
            InitializeComponent();

            // GotFocus and LostFocus bubble up from child elements, so the border follows focus
            // anywhere inside the control.
            this.GotFocus   += OrderReport_GotFocus;
            this.LostFocus  += OrderReport_LostFocus;
            this.KeyUp      += OrderReport_KeyUp;
            this.PreviewKeyDown += OrderReport_PreviewKeyDown;

            // Swallows every key at the grid; the control's own PreviewKeyDown tunnels before it,
            // so Up and Down still reach myDataGrid_Navigate.
            myDataGrid.PreviewKeyDown += myDataGrid_PreviewKeyDown;
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;
            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;
            myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

            // These two groups and the per-instance focus group are delivered to
            // OnFrameworkMessageEx.
            Func.RegisterMessage(this, "KeyTrader_ChangeAccount");
            Func.RegisterMessage(this, "KeyTrader_Report_RefreshData");

            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup);
        }

        /// <summary>
        /// Loaded can be raised more than once, for example when the control is re-added to the
        /// visual tree, so both blocks are guarded: the view is built only while null, and the
        /// menu, saved layout and filter are set only while the grid has no ContextMenu.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (view == null)
                {
                    // The view wraps the shared AccountManager.reportDataList, so this control
                    // only sorts and filters rows that live in that list.
                    view = new ListCollectionView(AccountManager.reportDataList);
                    // BtnEnable descending puts rows with true first; within each group the newest
                    // Date and Time come first.
                    view.SortDescriptions.Add(new System.ComponentModel.SortDescription("BtnEnable", System.ComponentModel.ListSortDirection.Descending));
                    view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Date", System.ComponentModel.ListSortDirection.Descending));
                    view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Time", System.ComponentModel.ListSortDirection.Descending));
                    myDataGrid.ItemsSource = view;
                    myDataGrid.UpdateLayout();

                    // Runs only on the first load; the registry key is m_strHostID.
                    MainControl.RegisterHotkeyHost(m_strHostID, this);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Runs even if building the view threw, in which case SetFilter does nothing because
            // view is still null.
            if (myDataGrid.ContextMenu == null)
            {
                myDataGrid.ContextMenu = CreateContentMenu();
                RestoreColumnSetting();
                SetFilter();
            }
        }

        #region UserControl Event

        private void OrderReport_GotFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border") as SolidColorBrush;
        }
        private void OrderReport_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Brushes.Transparent;
        }
        /// <summary>
        /// Without modifiers only Up and Down are marked handled, since navigation already happened
        /// in PreviewKeyDown. With any modifier, the key and the exact modifier set are matched
        /// against the hotkey section, and the first match is dispatched by HotkeyID, provided
        /// hotkeys are globally active.
        /// </summary>
        private void OrderReport_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    switch (e.Key)
                    {
                        case Key.Up:
                        case Key.Down:
                            {
                                e.Handled = true;
                            }
                            break;
                    }
                }
                else
                {
                    if (m_HotkeySection != null)
                    {
                        if (MainControl.hotkeySetting.Activate)
                        {
                            // While Alt is held WPF reports Key.System in e.Key and puts the real
                            // key in e.SystemKey.
                            Key key = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) ? e.SystemKey : e.Key;
                            // Modifiers must match exactly, so Ctrl+Shift+X does not trigger a
                            // hotkey defined as Ctrl+X.
                            HotkeyObject tData = m_HotkeySection.HotkeyList.FirstOrDefault(t => t.Hotkey.Equals(key) && Keyboard.Modifiers.Equals(t.ModifierKey));
                            if (tData != null)
                            {
                                switch (tData.HotkeyID)
                                {
                                    // Checking a radio button raises radioBtn_Checked, which
                                    // updates listType and re-applies the filter.
                                    case "Report.AllOrder":
                                        {
                                            radioBtn0.IsChecked = true;
                                        }
                                        break;
                                    case "Report.WorkingOrder":
                                        {
                                            radioBtn1.IsChecked = true;
                                        }
                                        break;
                                    case "Report.MatchedOrder":
                                        {
                                            radioBtn2.IsChecked = true;
                                        }
                                        break;
                                    case "Report.FailedOrder":
                                        {
                                            radioBtn3.IsChecked = true;
                                        }
                                        break;
                                    case "Report.CancelOrder":
                                        {
                                            // Only a selected row whose BtnEnable is true can be
                                            // cancelled, and only after the user confirms the
                                            // dialog.
                                            ReportData m = myDataGrid.SelectedItem as ReportData;
                                            if(m != null && m.BtnEnable)
                                            {
                                                if (MessageBoxEx.Show("", Func.GetResource("KeyTrader.DialogWindow.k08").ToString(), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                                                {
                                                    return;
                                                }
                                                CancelReport(m.ReportID);
                                            }
                                        }
                                        break;
                                    case "Report.CancelAllOrder":
                                        {
                                            // Reuses the button handler, so the hotkey shows the
                                            // same confirmation dialog as a click.
                                            btn_allcancel_Click(btn_allcancel, new RoutedEventArgs());
                                        }
                                        break;
                                    case "Report.EditOrder":
                                        {
                                            OnEditReport();
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void OrderReport_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down without modifiers move the selection by one row; modifier combinations
            // are left to the KeyUp hotkey handling.
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                switch (e.Key)
                {
                    case Key.Up:
                        {
                            myDataGrid_Navigate(-1);
                        }
                        break;
                    case Key.Down:
                        {
                            myDataGrid_Navigate(+1);
                        }
                        break;
                }
            }
        }
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
            {

            }
        }
        /// <summary>
        /// Called for every registered group; the instance's focus group is handled first and
        /// returns.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == ucFocusGroup)
            {
                // Deferred to ContextIdle so selection and focus happen after pending layout and
                // input work; with no selection, the first row is selected.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                new System.Threading.ThreadStart(() =>
                {
                    if (myDataGrid.SelectedIndex < 0)
                    {
                        myDataGrid.SelectedIndex = 0;
                    }
                    myDataGrid.Focus();
                }));
                return;
            }

            switch (Group.ToString())
            {
                case "KeyTrader_ChangeAccount":
                    {
                        // The predicate reads AccountManager.selectedAccount when it runs, so
                        // re-installing it with a refresh shows the new account's rows.
                        SetFilter();
                    }
                    break;
                case "KeyTrader_Report_RefreshData":
                    {
			if (view != null)
                        {
                            // Re-runs filter and sort over the current list contents.
                            view.Refresh();
                        }
                    }break;
            }
        }
        /// <summary>
        /// Installs a predicate that keeps a row when it passes the status group in listType and,
        /// if an account is selected, belongs to that account. The predicate reads listType and the
        /// selected account at evaluation time, so a later view.Refresh picks up changes without
        /// re-installing it. Items that are not ReportData are rejected.
        /// </summary>
        private void SetFilter(string symbol = "")
        {
            if (view != null)
            {
                view.Filter = item =>
                {
                    ReportData itm = item as ReportData;
                    if (itm != null)
                    {
                        bool result = false;
                        // "0" passes every row; any other value, including the initial empty
                        // string, starts from false and only a matching group below turns it true,
                        // so an unknown value hides all rows.
                        if (listType == "0")
                        {
                            result = true;
                        }
                        else
                        {
                            if (listType == "1")
                            {
                                // Group "1" needs one of the listed ExecType values and a
                                // remaining quantity; for example ExecType 1 with LeavesQty 0 is
                                // excluded.
                                if (itm.ExecType == 0 || itm.ExecType == 1 || itm.ExecType == 2 || itm.ExecType == 4
                                    || itm.ExecType == 6 || itm.ExecType == 13 || itm.ExecType == 14
                                    || itm.ExecType == 15 || itm.ExecType == 16)
                                {
                                    if (itm.LeavesQty > 0)
                                    {
                                        result = true;
                                    }
                                }
                            }
                            if (listType == "2")
                            {
                                // Group "2" needs one of these ExecType values and some cumulative
                                // quantity, so ExecType 3 with CumQty 5 passes while CumQty 0 does
                                // not.
                                if (itm.ExecType == 0 || itm.ExecType == 1 || itm.ExecType == 2 || itm.ExecType == 3
                                    || itm.ExecType == 4 || itm.ExecType == 6)
                                {
                                    if (itm.CumQty > 0)
                                    {
                                        result = true;
                                    }
                                }
                            }
                            if (listType == "3")
                            {
                                // Group "3" depends on ExecType alone, with no quantity check.
                                if (itm.ExecType == 8 || itm.ExecType == 10 || itm.ExecType == 12)
                                {
                                    result = true;
                                }
                            }
                        }
                        // With no selected account the status group alone decides; otherwise both
                        // conditions must hold.
                        if (AccountManager.selectedAccount != null)
                        {
                            result = itm.Account == AccountManager.selectedAccount.Account && result;
                        }
                        return result;
                    }
                    return false;
                };
                view.Refresh();
            }
        }
        /// <summary>
        /// Opens EditOrderWindow for the selected row when it is enabled and has a positive
        /// quantity, classifies what changed and sends it through EditReport. Closing the window
        /// with a false result or leaving both price and quantity unchanged sends nothing.
        /// </summary>
        private void OnEditReport()
        {
            ReportData tItem = myDataGrid.SelectedItem as ReportData;
            if (tItem != null)
            {
                if (tItem.BtnEnable)
                {
                    if (tItem.OrderQty > 0)
                    {
                        EditOrderWindow orderWindow = new EditOrderWindow();
                        orderWindow.Symbol = tItem.Symbol;
                        orderWindow.Contract = tItem.Product;
                        orderWindow.StrikePrice = tItem.StrikePrice;
                        // The label comes from a resource key built from the numeric order type,
                        // falling back to the number itself when the key is missing.
                        orderWindow.OrderType = Func.GetResource("KeyTrader.TradeReport.orderType" + tItem.OrderType, tItem.OrderType.ToString()).ToString();
                        orderWindow.TimeInForce = TCoreAPI.Util.GetTimeInForceText(tItem.TimeInForce);
                        orderWindow.Price = tItem.OrderPrice;
                        // Quantity is kept as text, and the change detection below compares the
                        // window's text with this string.
                        string OldOrderQty = string.Empty + tItem.OrderQty;
                        orderWindow.Qty = OldOrderQty;
                        if (orderWindow.ShowDialog() == false)
                        {
                            return;
                        }
                        int replaceExecType = -1;
                        // ReplaceExecType records what changed: 2 for price and quantity, 1 for
                        // quantity only, 0 for price only. For example, an unchanged price with
                        // quantity edited from "10" to "7" gives 1.
                        if (orderWindow.Price != tItem.OrderPrice && orderWindow.Qty != OldOrderQty)
                        {
                            replaceExecType = 2;
                        }
                        else if (orderWindow.Qty != OldOrderQty)
                        {
                            replaceExecType = 1;
                        }
                        else if (orderWindow.Price != tItem.OrderPrice)
                        {
                            replaceExecType = 0;
                        }
                        else
                        {
                            return;
                        }

                        // The value passed on is the original quantity minus the new one: 10
                        // edited to 7 gives 3, and 10 edited to 12 gives -2. Convert.ToInt32
                        // throws on text that is not an integer.
                        int replaceQty = tItem.OrderQty - Convert.ToInt32(orderWindow.Qty);
                        // The displayed price is converted into the trade API's integer form for
                        // this symbol before sending.
                        long price = TCoreAPI.Util.ConvertToTrade(tItem.Symbol, orderWindow.Price);
                        EditReport(replaceExecType, tItem.ReportID, price, replaceQty);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a NOPReplaceOrder with only the fields that match ReplaceExecType: quantity for 1
        /// or 2, and price with StopPrice zeroed for 0 or 2. When the API returns 0 the m05
        /// resource message is shown, and the call and its result are logged either way. Nothing is
        /// sent when TradeAPI is null.
        /// </summary>
        private void EditReport(int ReplaceExecType, string reportID, long price, int qty)
        {
            try
            {
                if (AccountManager.TradeAPI != null)
                {
                    TCTradeWrapperAPILib.NOPReplaceOrder order = new TCTradeWrapperAPILib.NOPReplaceOrder();
                    order.ReplaceExecType = ReplaceExecType;
                    order.ReportID = reportID;
                    if (order.ReplaceExecType == 1 || order.ReplaceExecType == 2)
                    {
                        order.OrderQty = qty;
                    }
                    if (order.ReplaceExecType == 0 || order.ReplaceExecType == 2)
                    {
                        order.Price = price;
                        order.StopPrice = 0;
                    }
                    int result = 0;
                    {
                        result = AccountManager.TradeAPI.ReplaceOrder(order);
                        if (result == 0)
                        {
                            MessageBoxEx.Show("", Func.GetResource("KeyTrader.OrderBox.m05").ToString(), MessageBoxButton.OK);
                        }
                    }
                    Func.SystemLogger(LogStatus.INFO, this, "[KeyTrader.EditReport] ReportID=" + order.ReportID + " ReplaceExecType=" + order.ReplaceExecType + " OrderQty=" + order.OrderQty + " Price=" + order.Price + " StopPrice=" + order.StopPrice + " OrderResult=" + result);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Cancels through TradeAPI when it exists, showing the m05 message when the call returns 0
        /// and logging the result. Without a TradeAPI the report ID is sent as a framework message
        /// to the Order.UserControl2.CancelReport group instead. Exceptions are logged and not
        /// rethrown, so a caller looping over rows carries on.
        /// </summary>
        private void CancelReport(string reportID)
        {
            try
            {
                if (AccountManager.TradeAPI != null)
                {
                    int result = AccountManager.TradeAPI.CancelOrder(reportID, "");
                    if (result == 0)
                    {
                        MessageBoxEx.Show("", Func.GetResource("KeyTrader.OrderBox.m05").ToString(), MessageBoxButton.OK);
                    }
                    Func.SystemLogger(LogStatus.INFO, this, "[CancelReport] reportID=" + reportID + " return=" + result);
                }
                else
                {
                    Func.SendMessage(this, MessageType.GeneralMessage, reportID, "Order.UserControl2.CancelReport");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The row's cancel button carries the report ID in its Tag; a button with no Tag does
        /// nothing.
        /// </summary>
        private void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null)
            {
                if (MessageBoxEx.Show("", Func.GetResource("KeyTrader.DialogWindow.k08").ToString(), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
                CancelReport(btn.Tag.ToString());
            }
        }
        /// <summary>
        /// Once the confirmation dialog returns true, cancels each enabled row in myDataGrid.Items.
        /// Items holds only rows passing the current filter, so rows hidden by the status group or
        /// account are left alone. Each CancelReport call may show its own message.
        /// </summary>
        private void btn_allcancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogWindow MsgBox = new DialogWindow(4, true);
                MsgBox.Owner = Application.Current.MainWindow;
                MsgBox.ShowDialog();
                if (MsgBox.DialogResult != null)
                {
                    if (MsgBox.DialogResult == true)
                    {
                        foreach (ReportData tItem in myDataGrid.Items)
                        {
                            if (tItem.BtnEnable)
                            {
                                CancelReport(tItem.ReportID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Marking the preview handled stops both it and the matching MouseDoubleClick from
        /// reaching later handlers.
        /// </summary>
        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Radio buttons carry the list type in their Tag; the new value takes effect at once
        /// through SetFilter.
        /// </summary>
        private void radioBtn_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                listType = rb.Tag.ToString();
                SetFilter();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region myDataGrid

        /// <summary>
        /// Stops the grid's own key handling, so it neither moves the selection nor edits by
        /// itself; navigation is done in OrderReport_PreviewKeyDown, which tunnels earlier.
        /// </summary>
        private void myDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Moves the selection by updown rows and clamps it to the list. With no selection, Up goes
        /// from 0 to -1 and is clamped back to 0; Down on the last row stays there. UpdateLayout
        /// before ScrollIntoView lets the grid catch up with the new selection before scrolling.
        /// </summary>
        private void myDataGrid_Navigate(int updown)
        {
            if (view.Count <= 0)
            {
                return;
            }
            try
            {
                int sel = myDataGrid.SelectedIndex < 0 ? 0 : myDataGrid.SelectedIndex;
                sel += updown;
                if (sel < 0) sel = 0;
                if (sel >= myDataGrid.Items.Count) sel = myDataGrid.Items.Count - 1;
                myDataGrid.SelectedIndex = sel;
                myDataGrid.UpdateLayout();
                if(myDataGrid.SelectedItem != null)
                {
                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each drag of a column header saves the new order immediately.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(Object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }
        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or header and
        /// records its display index for the freeze menu item. A click on neither keeps the
        /// previous value.
        /// </summary>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            while ((originalSource != null) && !(originalSource is DataGridCell) && !(originalSource is DataGridColumnHeader))
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }
            if (originalSource != null)
            {
                if (originalSource is DataGridColumnHeader)
                {
                    DataGridColumnHeader column = originalSource as DataGridColumnHeader;
                    frozenColumnIndex = column.DisplayIndex;
                }
                else if (originalSource is DataGridCell)
                {
                    DataGridCell cell = originalSource as DataGridCell;
                    frozenColumnIndex = cell.Column.DisplayIndex;
                }
            }
        }
        /// <summary>
        /// Item 0 is the freeze item, so its caption switches between release and freeze depending
        /// on whether any columns are frozen.
        /// </summary>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is DataGrid)
            {
                if (myDataGrid.FrozenColumnCount > 0)
                {
                    (myDataGrid.ContextMenu.Items[0] as MenuItem).Header = Func.GetResource("KeyTrader.ContextMenu.k02", "Release Column").ToString();
                }
                else
                {
                    (myDataGrid.ContextMenu.Items[0] as MenuItem).Header = Func.GetResource("KeyTrader.ContextMenu.k01", "Freeze Column").ToString();
                }
            }
        }
        #endregion

        #region ContextMenu
        /// <summary>
        /// Tag values 1 and 2 choose the action in MenuItem_Click. Item order matters because
        /// ContextMenuOpening addresses the freeze item as Items[0].
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu menu = new ContextMenu();
            MenuItem subMenu;

            subMenu = new MenuItem();
            subMenu.Header = Func.GetResource("KeyTrader.ContextMenu.k01", "").ToString();
            subMenu.Tag = 1;
            subMenu.FontSize = 14;
            subMenu.Click += MenuItem_Click;
            menu.Items.Add(subMenu);

            subMenu = new MenuItem();
            subMenu.Header = Func.GetResource("KeyTrader.ContextMenu.k03", "Column Setting").ToString();
            subMenu.Tag = 2;
            subMenu.FontSize = 14;
            subMenu.Click += MenuItem_Click;
            menu.Items.Add(subMenu);

            return menu;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem m = sender as MenuItem;
                int nData;
                nData = int.Parse(m.Tag.ToString());

                switch (nData)
                {
                    case 1:
                        // Works as a toggle: with columns frozen, -1 makes the count 0; otherwise
                        // the count is the recorded display index plus one. Right-clicking display
                        // column 2 freezes 3 columns, and with no recorded column the count is 0.
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = (frozenColumnIndex + 1);
                        // Stored under the shared key without the Tag suffix, which
                        // RestoreColumnSetting uses as the fallback.
                        Func.SetAppCommonProperty("KeyTrader.OrderReport.FrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        break;
                    case 2:
                        ShowSettingWindow();
                        break;
                    case 3:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies visibility choices to text columns only, matched by header text against the
        /// static ColumnSettingWindow.colDatas, where the first matching name wins. The layout is
        /// saved only when the dialog returns true.
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow win = new ColumnSettingWindow(myDataGrid);
                win.ShowDialog();
                if (win.DialogResult != null)
                {
                    if (win.DialogResult == true)
                    {
                        foreach (DataGridColumn dgc in myDataGrid.Columns)
                        {
                            DataGridTextColumn tText = dgc as DataGridTextColumn;
                            if (tText != null)
                            {
                                foreach (ColumnData cData in ColumnSettingWindow.colDatas)
                                {
                                    if (tText.Header.ToString() == cData.Name)
                                    {
                                        tText.Visibility = cData.Check ? Visibility.Visible : Visibility.Collapsed;
                                        break;
                                    }
                                }
                            }
                        }
                        SaveColumnSetting();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Writes two comma-separated lists in Columns collection order, covering text and template
        /// columns: visibility flags as 1 or 0, and display indexes. When the control's Tag is a
        /// non-empty string the keys get that suffix, so separate reports can keep separate
        /// layouts.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> isShow = new List<int>();
                List<int> showIndex = new List<int>();
                foreach (var col in myDataGrid.Columns)
                {
                    DataGridTextColumn tcol = col as DataGridTextColumn;
                    if (tcol != null)
                    {
                        isShow.Add(tcol.Visibility == Visibility.Visible ? 1 : 0);
                        showIndex.Add(tcol.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn tcol2 = col as DataGridTemplateColumn;
                        if (tcol2 != null)
                        {
                            isShow.Add(tcol2.Visibility == Visibility.Visible ? 1 : 0);
                            showIndex.Add(tcol2.DisplayIndex);
                        }
                    }
                }
                string keySuffix = string.IsNullOrEmpty(this.Tag as string) ? string.Empty : "." + this.Tag.ToString();
                Func.SetAppCommonProperty("KeyTrader.OrderReport.ColumnVisible" + keySuffix, string.Join<int>(",", isShow.ToArray()));
                Func.SetAppCommonProperty("KeyTrader.OrderReport.ColumnIndex" + keySuffix, string.Join<int>(",", showIndex.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Each setting is read from the Tag-suffixed key first, then the shared key, then empty;
        /// an empty value skips that step.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string keySuffix = string.IsNullOrEmpty(this.Tag as string) ? string.Empty : "." + this.Tag.ToString();
                string cVal1 = Func.GetAppCommonProperty("KeyTrader.OrderReport.FrozenColumn", "").ToString();
                string cVal11 = Func.GetAppCommonProperty("KeyTrader.OrderReport.FrozenColumn" + keySuffix, cVal1).ToString();
                if (cVal11 != "")
                {
                    // Convert.ToInt16 throws on a non-numeric value; the catch logs it and the
                    // rest of the restore is skipped.
                    myDataGrid.FrozenColumnCount = Convert.ToInt16(cVal11);
                }
                string cVal2 = Func.GetAppCommonProperty("KeyTrader.OrderReport.ColumnVisible", "").ToString();
                string cVal22 = Func.GetAppCommonProperty("KeyTrader.OrderReport.ColumnVisible" + keySuffix, cVal2).ToString();
                string cVal3 = Func.GetAppCommonProperty("KeyTrader.OrderReport.ColumnIndex", "").ToString();
                string cVal33 = Func.GetAppCommonProperty("KeyTrader.OrderReport.ColumnIndex" + keySuffix, cVal3).ToString();
                if (cVal22 != "")
                {
                    string[] s1 = cVal22.Split(',');
                    List<string> list = new List<string>(s1);

                    // Pads for columns added after the layout was saved, hiding them and appending
                    // them to the order list. For example, a saved "1,0,1" on a five-column grid
                    // becomes "1,0,1,0,0", and ",3,4" is appended to the index list.
                    if (list.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - s1.Length; i++)
                        {
                            list.Add("0");
                            cVal33 += "," + (s1.Length - 1 + i);
                        }
                    }
                    // Flags are applied by position in the Columns collection, the same order
                    // SaveColumnSetting wrote them in.
                    foreach (var col in myDataGrid.Columns)
                    {
                        DataGridTextColumn tcol = col as DataGridTextColumn;
                        if (tcol != null)
                        {
                            int idx = myDataGrid.Columns.IndexOf(tcol);
                            if (list.Count > idx)
                            {
                                if (list[idx] == "0")
                                {
                                    tcol.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    tcol.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        else
                        {
                            DataGridTemplateColumn tcol2 = col as DataGridTemplateColumn;
                            if (tcol2 != null)
                            {
                                int idx = myDataGrid.Columns.IndexOf(tcol2);
                                if (list.Count > idx)
                                {
                                    if (list[idx] == "0")
                                    {
                                        tcol2.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        tcol2.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                }
                // The stored list gives each column's display index. It is inverted so that
                // s2[display] holds the column, then display indexes are assigned from 0 upward,
                // so no assignment shifts a column already placed. Example: stored "2,0,1" gives
                // s2 = [1,2,0], so column 1 goes to 0, column 2 to 1 and column 0 to 2.
                if (cVal33 != "")
                {
                    string[] s1 = cVal33.Split(',');
                    int[] s2 = new int[s1.Length];
                    for (int i = 0; i < s1.Length; i++)
                    {
                        s2[int.Parse(s1[i])] = i;
                    }
                    for (int i = 0; i < s2.Length; i++)
                    {
                        myDataGrid.Columns[s2[i]].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion

        #region IHotkeyHost

        /// <summary>
        /// Identifies this control in MainControl's hotkey registry; UserControl_Loaded registers
        /// under this ID.
        /// </summary>
        private string m_strHostID = "Report";
        public string HostID
        {
            get { return m_strHostID; }
        }
        public HotkeySection HostHotkeySection
        {
            get
            {
                return m_HotkeySection;
            }
            set
            {
                // Assigning the same section again is ignored; a new section refreshes the button
                // captions at once through HotkeyLoaded.
                if (object.ReferenceEquals(value, m_HotkeySection)) return;
                m_HotkeySection = value;
                HotkeyLoaded();
            }
        }

        //IHotkeyHost Methods
        public void HotkeyLoaded()
        {
            // Passes every hotkey in the section through HotkeyUpdate to refresh the captions.
            if (m_HotkeySection == null) return;
            try
            {
                foreach (HotkeyObject item in m_HotkeySection.HotkeyList)
                {
                    HotkeyUpdate(item);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Updates the caption of the radio button or cancel-all button tied to a hotkey ID, adding
        /// the key display in parentheses while hotkeys are active. Updates are queued on the
        /// control's dispatcher at ContextIdle, so the text changes after pending work. IDs that
        /// have no caption here, such as cancel and edit, are ignored.
        /// </summary>
        public void HotkeyUpdate(HotkeyObject data)
        {
            if (m_HotkeySection == null || data == null) return;
            try
            {
                switch (data.HotkeyID)
                {
                    case "Report.AllOrder":
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                            new System.Threading.ThreadStart(() =>
                            {
                                radioBtn0.Content = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})",
                                        Func.GetResource("KeyTrader.TradeReport.k26").ToString(), data.KeyDisplay)
                                        : Func.GetResource("KeyTrader.TradeReport.k26").ToString();
                            }));
                        }
                        break;
                    case "Report.WorkingOrder":
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                            new System.Threading.ThreadStart(() =>
                            {
                                radioBtn1.Content = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})",
                                        Func.GetResource("KeyTrader.TradeReport.k27").ToString(), data.KeyDisplay)
                                        : Func.GetResource("KeyTrader.TradeReport.k27").ToString();
                            }));
                        }
                        break;
                    case "Report.MatchedOrder":
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                            new System.Threading.ThreadStart(() =>
                            {
                                radioBtn2.Content = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})",
                                        Func.GetResource("KeyTrader.TradeReport.k28").ToString(), data.KeyDisplay)
                                        : Func.GetResource("KeyTrader.TradeReport.k28").ToString();
                            }));
                        }
                        break;
                    case "Report.FailedOrder":
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                            new System.Threading.ThreadStart(() =>
                            {
                                radioBtn3.Content = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})",
                                        Func.GetResource("KeyTrader.TradeReport.k29").ToString(), data.KeyDisplay)
                                        : Func.GetResource("KeyTrader.TradeReport.k29").ToString();
                            }));
                        }
                        break;
                    case "Report.CancelAllOrder":
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                            new System.Threading.ThreadStart(() =>
                            {
                                btn_allcancel.Content = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})",
                                        Func.GetResource("KeyTrader.TradeReport.k24").ToString(), data.KeyDisplay)
                                        : Func.GetResource("KeyTrader.TradeReport.k24").ToString();
                            }));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
