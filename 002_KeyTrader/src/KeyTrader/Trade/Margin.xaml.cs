/*
 * Shows the margin rows for the selected account in a sortable, filterable grid and keeps the
 * user's column layout between sessions. On first load it wraps AccountManager.marginDataList in a
 * view sorted by LoginID, builds the context menu, restores saved column visibility, order and
 * frozen count, then applies the account filter. Account-change and refresh messages re-filter or
 * refresh that shared view. A right-click records which column was hit, so the freeze menu item
 * knows how many columns to freeze. Reordering columns, the settings dialog and freezing all write
 * the layout back through Func.SetAppProperty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using MarginData = Order.MarginData;

namespace KeyTrader.Trade
{
    /// <summary>
    /// Margin.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Margin : UserControl
    {
        /// <summary>
        /// Created once over the shared margin list. Null until the first Loaded, so SetFilter and
        /// the refresh message do nothing before then.
        /// </summary>
        private ListCollectionView view;
        /// <summary>
        /// Display index of the column last right-clicked, or -1. MenuItem_Click turns it into a
        /// frozen column count.
        /// </summary>
        private int frozenColumnIndex = -1;

        public Margin()
        {
            InitializeComponent();

            this.GotFocus += new RoutedEventHandler(Margin_GotFocus);
            this.LostFocus += new RoutedEventHandler(Margin_LostFocus);
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);

            myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            myDataGrid.ContextMenuOpening += new ContextMenuEventHandler(myDataGrid_ContextMenuOpening);

            // These two group names are the ones OnFrameworkMessageEx handles.
            Func.RegisterMessage(this, "KeyTrader_ChangeAccount");
            Func.RegisterMessage(this, "KeyTrader_Margin_RefreshData");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire again when the control re-enters the visual tree, so the view is
                // built only the first time.
                if (view == null)
                {
                    view = new ListCollectionView(AccountManager.marginDataList);
                    view.SortDescriptions.Add(new SortDescription("LoginID", ListSortDirection.Ascending));

                    this.myDataGrid.ItemsSource = view;
                    myDataGrid.UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAULT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // The context menu doubles as a first-run flag, so the menu, the restored layout and
            // the filter are set up once. If building the view threw, SetFilter finds view null
            // and skips.
            if (myDataGrid.ContextMenu == null)
            {
                myDataGrid.ContextMenu = CreateContentMenu();

                RestoreColumnSetting();
                SetFilter();
            }
        }

        private void Margin_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus and LostFocus are routed events, so focus moving into any child also lights
            // the border.
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border", null) as SolidColorBrush;
        }

        private void Margin_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Brushes.Transparent;
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // ChangeAccount re-applies the filter against the new selected account. RefreshData
            // only re-evaluates the existing filter and sort.
            if (Group.ToString() == "KeyTrader_ChangeAccount")
            {
                SetFilter();
            }
            else if (Group.ToString() == "KeyTrader_Margin_RefreshData")
            {
                if (view != null)
                    view.Refresh();
            }
        }

        private void SetFilter()
        {
            if (view != null)
            {
                // An item passes only if it is MarginData and its "BrokerID-Account" key equals
                // the selected account. For example, BrokerID "B1" and Account "100" pass only
                // when strSelectedAccount is "B1-100".
                view.Filter = item =>
                {
                    MarginData data = item as MarginData;
                    if (data != null)
                    {
                        if (AccountManager.strSelectedAccount == data.BrokerID + "-" + data.Account)
                            return true;
                    }
                    return false;
                };
                // Refresh is needed here because the filter compares against the current
                // strSelectedAccount.
                view.Refresh();
            }
        }

        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Dragging a column header to a new place saves the whole layout immediately.
            SaveColumnSetting();
        }

        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // Climbs from the clicked element up to the nearest cell or header. Clicks on neither
            // leave frozenColumnIndex unchanged.
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
                return;

            if (dep is DataGridColumnHeader)
            {
                DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;

                frozenColumnIndex = columnHeader.DisplayIndex;
            }
            else if (dep is DataGridCell)
            {
                DataGridCell cell = dep as DataGridCell;

                frozenColumnIndex = cell.Column.DisplayIndex;
            }
        }

        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is DataGrid)
            {
                // Items[0] is the freeze entry created first in CreateContentMenu. Its caption
                // toggles between release and freeze depending on whether any column is currently
                // frozen.
                if (myDataGrid.FrozenColumnCount > 0)
                    (myDataGrid.ContextMenu.Items[0] as MenuItem).Header = Func.GetResource("KeyTrader.ContextMenu.k02", "Release Column").ToString();
                else
                    (myDataGrid.ContextMenu.Items[0] as MenuItem).Header = Func.GetResource("KeyTrader.ContextMenu.k01", "Freeze Column").ToString();
            }
        }

        #region ContentMenu
        /// <summary>
        /// Item tags select the action in MenuItem_Click: 1 toggles freezing, 2 opens column
        /// settings.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu contextMenu = new ContextMenu();

            MenuItem menu = new MenuItem();
            menu.Header = Func.GetResource("KeyTrader.ContextMenu.k01", "").ToString(); // Freeze Column
            menu.Tag = 1;
            menu.FontSize = 14;
            menu.Click += new RoutedEventHandler(MenuItem_Click);
            contextMenu.Items.Add(menu);

            menu = new MenuItem();
            menu.Header = Func.GetResource("KeyTrader.ContextMenu.k03", "Column Setting").ToString(); // "Column Setting"
            menu.Tag = 2;
            menu.FontSize = 14;
            menu.Click += new RoutedEventHandler(MenuItem_Click);
            contextMenu.Items.Add(menu);

            return contextMenu;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int tagID = int.Parse((sender as MenuItem).Tag.ToString());

                switch (tagID)
                {
                    case 1:
                        {
                            // Acts as a toggle. If columns are already frozen, the index resets to
                            // -1, so the count becomes 0 and everything is released. Otherwise it
                            // freezes every column up to and including the right-clicked one. For
                            // example, a right-click on display index 2 gives FrozenColumnCount 3.
                            if (myDataGrid.FrozenColumnCount > 0)
                                frozenColumnIndex = -1;

                            myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                            // Only the frozen count is saved under this key. RestoreColumnSetting
                            // reads it back first.
                            Func.SetAppProperty("KeyTrader.Margin.FrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                        }
                        break;
                    case 2:
                        {
                            ShowSettingWindow();
                        }
                        break;
                    case 3:
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAULT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 컬럼세팅
        private void ShowSettingWindow()
        {
            try
            {
                ColumnSettingWindow window = new ColumnSettingWindow(this.myDataGrid);
                window.ShowDialog();

                // Cancelling the dialog leaves the grid and the saved settings untouched.
                if (window.DialogResult != null && window.DialogResult == true)
                {
                    foreach (DataGridColumn column in this.myDataGrid.Columns)
                    {
                        DataGridTextColumn c = column as DataGridTextColumn;
                        if (c != null)
                        {
                            // The dialog's choices are read back from the static colDatas list and
                            // matched to columns by header text. Only text columns are updated,
                            // and the first matching name wins.
                            foreach (ColumnData data in ColumnSettingWindow.colDatas)
                            {
                                if (c.Header.ToString() == data.Name)
                                {
                                    c.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }

                    SaveColumnSetting();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAULT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 컬럼 설정 저장
        private void SaveColumnSetting()
        {
            try
            {
                // Both lists follow the order of the Columns collection, not display order. Each
                // entry at position i describes column i. Only text and template columns are
                // recorded.
                List<int> visibles = new List<int>();
                List<int> indexes = new List<int>();

                foreach (DataGridColumn column in this.myDataGrid.Columns)
                {
                    if (column is DataGridTextColumn)
                    {
                        DataGridTextColumn c = column as DataGridTextColumn;
                        // For example, three columns with the second hidden and shown in reverse
                        // order save visible "1,0,1" and index "2,1,0".
                        visibles.Add(c.Visibility != Visibility.Visible ? 0 : 1);
                        indexes.Add(c.DisplayIndex);
                    }
                    else if (column is DataGridTemplateColumn)
                    {
                        DataGridTemplateColumn c = column as DataGridTemplateColumn;
                        visibles.Add(c.Visibility != Visibility.Visible ? 0 : 1);
                        indexes.Add(c.DisplayIndex);
                    }
                }

                // A non-empty string Tag adds a suffix to the keys, so separately tagged instances
                // can keep separate layouts.
                string strExView = string.IsNullOrEmpty(this.Tag as string) ? string.Empty : "." + this.Tag.ToString();

                Func.SetAppProperty("KeyTrader.Margin.ColumnVisible" + strExView, String.Join(",", visibles.ToArray()));
                Func.SetAppProperty("KeyTrader.Margin.ColumnIndex" + strExView, String.Join(",", indexes.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAULT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 컬럼 설정 복원
        private void RestoreColumnSetting()
        {
            // Any exception, such as a non-numeric saved value, is logged and skips the rest of
            // the restore.
            try
            {
                string frozen = Func.GetAppProperty("KeyTrader.Margin.FrozenColumn", "").ToString();
                if (frozen != "")
                    myDataGrid.FrozenColumnCount = Convert.ToInt16(frozen);

                string visible = Func.GetAppProperty("KeyTrader.Margin.ColumnVisible", "").ToString();
                string index = Func.GetAppProperty("KeyTrader.Margin.ColumnIndex", "").ToString();

                if (visible != "")
                {
                    string[] arr_visible = visible.Split(',');

                    List<string> arrVisible = new List<string>(arr_visible);
                    // Pads settings saved when the grid had fewer columns. For example, visible
                    // "1,0" with 4 columns adds two "0" entries and appends ",2,3" to index. The
                    // extra columns start hidden and placed after the saved ones.
                    if (arrVisible.Count < this.myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= this.myDataGrid.Columns.Count - arr_visible.Length; i++)
                        {
                            arrVisible.Add("0");
                            index += "," + (arr_visible.Length - 1 + i);
                        }
                    }

                    foreach (DataGridColumn column in this.myDataGrid.Columns)
                    {
                        if (column is DataGridTextColumn)
                        {
                            DataGridTextColumn c = column as DataGridTextColumn;
                            int iIndex = this.myDataGrid.Columns.IndexOf(c);
                            // Columns without a saved entry keep the visibility set in XAML.
                            if (arrVisible.Count > iIndex)
                            {
                                if (arrVisible[iIndex] == "0")
                                    c.Visibility = Visibility.Collapsed;
                                else
                                    c.Visibility = Visibility.Visible;
                            }
                        }
                        else if (column is DataGridTemplateColumn)
                        {
                            DataGridTemplateColumn c = column as DataGridTemplateColumn;
                            int iIndex = this.myDataGrid.Columns.IndexOf(c);
                            if (arrVisible.Count > iIndex)
                                c.Visibility = arrVisible[iIndex] == "0" ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }

                if (index != "")
                {
                    string[] arrIndex = index.Split(',');

                    int[] indexes = new int[arrIndex.Length];
                    for (int i = 0; i < arrIndex.Length; i++)
                    {
                        // Inverts the mapping. arrIndex[i] is column i's saved display position,
                        // so indexes[position] = column. For example, "2,0,1" gives indexes
                        // [1,2,0].
                        indexes[int.Parse(arrIndex[i])] = i;
                    }

                    for (int i = 0; i < indexes.Length; i++)
                    {
                        // Walks display positions from 0 upward and gives each its column. With
                        // [1,2,0], column 1 shows first, then column 2, then column 0.
                        this.myDataGrid.Columns[indexes[i]].DisplayIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAULT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
