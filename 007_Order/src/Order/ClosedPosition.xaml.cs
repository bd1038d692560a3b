/*
 * Shows closed-position summaries from Common.closedPositionSummary in a sorted, filtered
 * DataGrid, and shows per-position detail either inline under a row or in a floating window. A
 * left click on a row either toggles an inline details area or sends the row by message to a
 * detail window keyed by groupID or winID. The inline list is filled from
 * Common.closedPositionDatas on a background thread. A right click records a column's display
 * index, which the context menu's freeze item turns into a frozen-column count. Column visibility
 * and order are saved to app properties whenever they change and read back on the first Loaded,
 * while framework messages refresh the view or rebuild its filter.
 */
using I4Framework;
using I4Framework.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Xceed.Wpf.Toolkit;
using System.Drawing.Imaging;

namespace Order
{
    public partial class ClosedPosition : UserControl
    {
        /// <summary>
        /// Sorted, filtered view over the shared summary collection; every refresh and filter
        /// change in this control goes through it rather than through the source list.
        /// </summary>
        ListCollectionView view;
        /// <summary>
        /// Lets the one-time setup in ClosedPosition_Loaded run only on the first Loaded event,
        /// since Loaded can fire again when the control is re-attached to the tree.
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// Floating detail window, created on first use by Image_MouseLeftButtonDown and reused on
        /// later clicks.
        /// </summary>
        public ClosedPositionDetailWindow detail_win;
        /// <summary>
        /// Image_MouseLeftButtonDown switches this to 1, and nothing in this class sets it back to
        /// 0.
        /// </summary>
        public int showDetailType = 0;//0:擴充顯示 1:浮動視窗。
        /// <summary>
        /// Row under the pointer at the last left-button press, set by the preview handler so the
        /// button-up handler can toggle that row's details.
        /// </summary>
        DataGridRow rowobj;
        /// <summary>
        /// When groupID is set, refresh messages are honoured only if their payload equals it, and
        /// the filter accepts only accounts listed for it in Common.dict_groupID_showAcc.
        /// </summary>
        public string groupID = "", winID = "";//實際上這個功能只在瀏覽器中有在用，因為其它交易端均只能有一個視窗

        #region 凍結欄位
        /// <summary>
        /// Holds a display index, not a Columns position, so freezing counts columns in the order
        /// the user currently sees them.
        /// </summary>
        int frozenColumnIndex = -1; //被點擊的欄位 -1表示未點過
        #endregion 

        /// <summary>
        /// Event hooks, the stored frozen-column count and the view are set up here; column
        /// visibility, column order and the filter wait until the first Loaded.
        /// </summary>
        public ClosedPosition()
        {
            this.InitializeComponent();

            this.Loaded += ClosedPosition_Loaded;

            // A drag that reorders columns is saved at once, so the stored order follows the grid.
            myDataGrid.ColumnDisplayIndexChanged += myDataGrid_ColumnDisplayIndexChanged;

            //讀取預設的已凍結欄位數
            myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("OrderManager_ClosedPositionFrozenColumn", "0").ToString());

            myDataGrid.MouseRightButtonUp += myDataGrid_MouseRightButtonUp;

            // The preview press tunnels before the bubbling button-up, so rowobj already names the
            // pressed row when myDataGrid_MouseLeftButtonUp runs.
            myDataGrid.MouseLeftButtonUp += myDataGrid_MouseLeftButtonUp;
            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;
            myDataGrid.SelectedCellsChanged += myDataGrid_SelectedCellsChanged;

            // Rows sort by AccountName, then by Symbol within the same account.
            view = new ListCollectionView(Common.closedPositionSummary);
            view.SortDescriptions.Add(new SortDescription("AccountName", ListSortDirection.Ascending));//預設排序
            view.SortDescriptions.Add(new SortDescription("Symbol", ListSortDirection.Ascending));//預設排序
            myDataGrid.ItemsSource = view;

            // Registration routes these three message names to OnFrameworkMessageEx.
            Func.RegisterMessage(this, "OrderManager_RefreshClosedPositionData", false);
            Func.RegisterMessage(this, "OrderManager_RefreshData", false);
            Func.RegisterMessage(this, "OrderManager_SetFilter", false);
        }

        /// <summary>
        /// The message is sent with null data, so receivers get only the name and no row.
        /// </summary>
        void myDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            //選取到別的Row就把他收起來
            Func.SendMessage(this, Define.MessageType.Received, null, "OrderManager_ClearClosedPositionDetail");
        }

        void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hit-testing at the press point ties the toggle to the row actually clicked; the
            // result is null when the press lands outside any row, such as on a header.
            rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
        }

        void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            try
            {
                // SelectedItem supplies the data and rowobj the row container; both must be
                // present or nothing happens.
                ClosedPositionData data = myDataGrid.SelectedItem as ClosedPositionData;

                if (data != null)
                {
                    if (rowobj == null)
                    {
                        return;
                    }

                    if (showDetailType == 0)//永遠呈現子選項
                    {
                        // Clicking an open row collapses it without touching DetailData; reopening
                        // rebuilds the list from scratch.
                        if (rowobj.DetailsVisibility == Visibility.Visible)
                        {
                            rowobj.DetailsVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            rowobj.DetailsVisibility = Visibility.Visible;
                            // Cleared before the thread starts, so repeated opens do not pile up
                            // duplicate detail entries.
                            data.DetailData.Clear();
                            ThreadStart threadStart = delegate()
                            {
                                try
                                {
                                    // i is captured by every dispatched delegate and incremented
                                    // only inside them on the UI thread, in the order they were
                                    // queued.
                                    int i = 0;
                                    // The shared list is enumerated off the UI thread; only the
                                    // additions to DetailData are marshalled back through the
                                    // dispatcher.
                                    foreach (ClosedPositionData data_detail in Common.closedPositionDatas)
                                    {
                                        // A detail row belongs to this summary when broker,
                                        // account and symbol all match.
                                        if (data_detail.BrokerID == data.BrokerID && data_detail.Account == data.Account && data_detail.Symbol == data.Symbol)
                                        {
                                            // ContextIdle priority queues each addition behind
                                            // input and rendering work, so a long detail list
                                            // fills in gradually instead of stalling the grid.
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate()
                                            {
                                                try
                                                {
                                                    // Integer division pairs consecutive detail rows
                                                    // into colour bands: i values 0 and 1 give 0, 2 and
                                                    // 3 give 1, 4 and 5 give 2.
                                                    data_detail.BGColor = i++ / 2;
                                                    data.DetailData.Add(data_detail);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                }
                                            });
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            };
                            // A new thread is started for each open and nothing waits for it; an
                            // exception inside is logged, not raised to the caller.
                            new Thread(threadStart).Start();
                        }
                    }
                    else //開啟浮動視窗
                    {
                        // groupID takes precedence over winID, and the id is appended to the
                        // message name, so groupID "7" sends
                        // OrderManager_ShowClosedPositionDetail7. With both empty, no message is
                        // sent.
                        if (groupID != "")
                        {
                            Func.SendMessage(this, Define.MessageType.Received, data, "OrderManager_ShowClosedPositionDetail" + groupID);
                        }
                        else if (winID != "")
                        {
                            Func.SendMessage(this, Define.MessageType.Received, data, "OrderManager_ShowClosedPositionDetail" + winID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up the visual tree from the clicked element until it reaches a cell or a
                // column header, or runs out of parents.
                DependencyObject obj = (DependencyObject)e.OriginalSource;
                while (obj != null && !(obj is DataGridCell) && !(obj is DataGridColumnHeader))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }

                // A right click on empty grid space leaves frozenColumnIndex unchanged.
                if (obj == null)
                    return;

                // Headers and cells both record their column's display index, so the freeze item
                // acts on the column the menu was opened over.
                if (obj is DataGridColumnHeader)
                {
                    DataGridColumnHeader Header = obj as DataGridColumnHeader;
                    //記錄右鍵按下的欄位索引
                    frozenColumnIndex = Header.DisplayIndex;
                }
                else if (obj is DataGridCell)
                {
                    DataGridCell Cell = obj as DataGridCell;                    
                    //記錄右鍵按下的欄位索引
                    frozenColumnIndex = Cell.Column.DisplayIndex;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region 中
        /// <summary>
        /// Saves visibility and order together each time a column's display position changes.
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }
        #endregion

        /// <summary>
        /// Setup is guarded by isFirstLoad, while the view refresh at the end runs on every load.
        /// </summary>
        void ClosedPosition_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // TargetSymbolList uses the same comma-separated format the
                    // OrderManager_SetFilter message carries; an empty value means no symbol list.
                    string symbols = Func.GetAppCommonProperty("TargetSymbolList", "").ToString();
                    if (symbols == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> list_symbol = symbols.Split(',').ToList();
                        SetFilter(list_symbol);
                    }

                    #region Init from UI
                    try
                    {
                        //動態新增Column
                        if (this.Tag != null)
                        {
                            // Tag holds comma-separated Columns positions: "0,2,5" shows columns
                            // 0, 2 and 5 and collapses the rest. A null Tag leaves the XAML
                            // visibility as it is.
                            string[] showHeaderIndex = this.Tag.ToString().Split(',');
                            for (int i = 0; i < myDataGrid.Columns.Count; i++)
                            {
                                if (showHeaderIndex.Contains(i.ToString()))//顯示欄位
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Visible;
                                }
                                else//隱藏欄位
                                {
                                    myDataGrid.Columns[i].Visibility = Visibility.Collapsed;
                                }
                            }
                        }

                        //Grid Menu事件
                        myDataGrid.ContextMenu = CreateContentMenu();
                        myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;

                        // Runs after the Tag pass, so stored visibility overrides Tag for every
                        // text column that has a stored entry.
                        RestoreColumnSetting();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    #endregion
                }
                // Runs on every Loaded, so a re-shown control re-evaluates the filter against
                // current data.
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
        /// The predicate reads ToggleButtons.productType and groupID each time it runs, so changes
        /// to them take effect on the next view.Refresh. list_symbol stays fixed until SetFilter is
        /// called again.
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            if (view != null)
            {
                // Queued through the dispatcher so callers on any thread can use it; assigning
                // view.Filter refreshes the view.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate()
                {
                    try
                    {
                        view.Filter = delegate(object item)
                        {
                            ClosedPositionData data = item as ClosedPositionData;
                            // Rows are first limited to accounts listed for this groupID as
                            // "BrokerID-Account"; when groupID has no entry, every row is
                            // rejected.
                            if (data != null && Common.dict_groupID_showAcc.ContainsKey(groupID) && Common.dict_groupID_showAcc[groupID].Contains(data.BrokerID + "-" + data.Account))
                            {
                                // Product types 0, 1 and 2 are decided on the symbol prefix alone
                                // and never consult list_symbol.
                                if (ToggleButtons.productType == 0) //未選擇
                                {
                                    return true;
                                }
                                else if (ToggleButtons.productType == 1 && data.Symbol.Contains("TC.S.")) //現貨指數
                                {
                                    return true;
                                }
                                else if (ToggleButtons.productType == 2 && data.Symbol.Contains("TC.F.")) //期貨指數
                                {
                                    return true;
                                }
                                else if (list_symbol == null || list_symbol.Count == 0)
                                {
                                    // With no symbol list, only type 3 can still accept a row, for
                                    // option or futures prefixes. Type 4, and types 1 or 2 whose
                                    // prefix did not match, fall through to false.
                                    if (ToggleButtons.productType == 3)
                                    {
                                        if (data.Symbol.Contains("TC.O.") || data.Symbol.Contains("TC.F."))//第一層 選擇期權(看所有細項)
                                        {
                                            return true;
                                        }
                                    }
                                }
                                else
                                {
                                    // Symbols with fewer than four dot-separated parts never match
                                    // a list entry.
                                    string[] items = data.Symbol.Split('.');
                                    if (items.Length >= 4)
                                    {
                                        // For "A.B.C.D.E", symbol1 is "A.B.C.D" and symbol2 is
                                        // "A.B.C", so list entries may name a symbol at either
                                        // depth.
                                        string symbol1 = string.Format("{0}.{1}.{2}.{3}", items[0], items[1], items[2], items[3]);
                                        string symbol2 = string.Format("{0}.{1}.{2}", items[0], items[1], items[2]);
                                        if (ToggleButtons.productType == 3)
                                        {
                                            // Type 3 with a list accepts every option symbol, plus
                                            // any symbol whose three- or four-part root is listed;
                                            // a futures symbol now needs a list match.
                                            if (data.Symbol.Contains("TC.O.") || list_symbol.Contains(symbol1) || list_symbol.Contains(symbol2))//第一層 選擇期權(看所有細項)
                                            {
                                                return true;
                                            }
                                        }
                                        else if (ToggleButtons.productType == 4) //第二層 選擇特定細項
                                        {
                                            // Type 4 accepts only list matches, option symbols
                                            // included.
                                            if (list_symbol.Contains(symbol1) || list_symbol.Contains(symbol2))
                                            {
                                                return true;
                                            }
                                        }
                                    }

                                }
                            }
                            // Reached by every row that no branch accepted, including product
                            // types outside 0 to 4.
                            return false;
                        };
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
            }
        }

        #region Menu
        /// <summary>
        /// The three items carry Tag values 1, 2 and 3, which select the action in subitem_Click.
        /// The freeze item must stay at index 0 because myDataGrid_ContextMenuOpening relabels
        /// Items[0].
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu content = new ContextMenu();
            try
            {
                //凍結欄位
                MenuItem subMenuItem = new MenuItem();
                subMenuItem.Header = Func.GetResource("TradeReport.k60", "").ToString();
                subMenuItem.Tag = 1;
                subMenuItem.FontSize = 14;
                subMenuItem.Click += subitem_Click;

                Image imgFrozen = new Image();
                // Icon paths are relative to Prop.AppDictionariesRPath; each item loads its image
                // the same way.
                imgFrozen.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/column_lock.png", ImageFormat.Png, true);
                imgFrozen.Height = 18;
                imgFrozen.Width = 18;
                subMenuItem.Icon = imgFrozen;
                content.Items.Add(subMenuItem);

                //欄位設定
                subMenuItem = new MenuItem();
                subMenuItem.Header = Func.GetResource("ColumnSettingWindow.k0100", "Column Setting").ToString();
                subMenuItem.Tag = 2;
                subMenuItem.FontSize = 14;
                subMenuItem.Click += subitem_Click;

                imgFrozen = new Image();
                imgFrozen.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/tool.png", ImageFormat.Png, true);
                imgFrozen.Height = 18;
                imgFrozen.Width = 18;
                subMenuItem.Icon = imgFrozen;
                content.Items.Add(subMenuItem);

                //汇出
                subMenuItem = new MenuItem();
                subMenuItem.Header = Func.GetResource("TradeReport.k62", "Column Setting").ToString();
                subMenuItem.Tag = 3;
                subMenuItem.FontSize = 14;
                subMenuItem.Click += subitem_Click;

                imgFrozen = new Image();
                imgFrozen.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/csv.png", ImageFormat.Png, true);
                imgFrozen.Height = 18;
                imgFrozen.Width = 18;
                subMenuItem.Icon = imgFrozen;
                content.Items.Add(subMenuItem);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // If a step fails partway, the returned menu holds only the items added before the
            // failure.
            return content;
        }

        void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                // Tag is parsed from its string form; values other than 1, 2 and 3 match no case
                // and do nothing.
                switch (int.Parse(menuItem.Tag.ToString()))
                {
                    case 1: //凍結欄位
                        {
                            //凍結指定的欄數，解除凍結欄位
                            if (myDataGrid.FrozenColumnCount > 0)
                            {
                                // Resetting to -1 makes the count below 0, so the same item
                                // unfreezes when any column is already frozen.
                                frozenColumnIndex = -1;
                            }
                            // Freezes every column up to and including the right-clicked one: a
                            // right click at display index 2 gives a count of 3; with no right
                            // click yet, -1 gives 0.
                            myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                            // The stored value is what the constructor reads back at startup, and
                            // the broadcast passes the new count under the same name.
                            Func.SetAppCommonProperty("OrderManager_ClosedPositionFrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                            Func.SendMessage(this, Define.MessageType.Received, myDataGrid.FrozenColumnCount, "OrderManager_ClosedPositionFrozenColumn");
                            break;
                        }
                    case 2:
                        {
                            ShowSettingWindow();
                            break;
                        }
                    case 3:
                        {
                            // Exports the grid under a localized title; 2 is passed to
                            // Common.ExportCsv unchanged.
                            Common.ExportCsv(myDataGrid, Func.GetResource("OrderManagerPage.k10","Closed Positions").ToString(), 2);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void ShowSettingWindow()
        {
            try
            {
                // ShowDialog blocks until the window closes; the window receives this control,
                // whose public ModifyColumnSetting applies column choices.
                ColumnSettingWindow setting = new ColumnSettingWindow(this);
                setting.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    //若有已凍結欄位時，設定成解除凍結欄位，否則設定成凍結欄位
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        // Relabels Items[0] just before the menu shows, so its text and icon match
                        // what case 1 will do: release when any column is frozen, freeze
                        // otherwise.
                        MenuItem subMenuItem = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        subMenuItem.Header = Func.GetResource("TradeReport.k61", "Release Column").ToString();

                        Image imgFrozen = new Image();
                        imgFrozen.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/column_unlock.png", ImageFormat.Png, true);
                        imgFrozen.Height = 18;
                        imgFrozen.Width = 18;
                        subMenuItem.Icon = imgFrozen;
                    }
                    else
                    {
                        MenuItem subMenuItem = (MenuItem)myDataGrid.ContextMenu.Items[0];
                        subMenuItem.Header = Func.GetResource("TradeReport.k60", "Freeze Column").ToString();


                        Image imgFrozen = new Image();
                        imgFrozen.Source = Func.GetImageFromFile(this, Prop.AppDictionariesRPath + @"Images/column_lock.png", ImageFormat.Png, true);
                        imgFrozen.Height = 18;
                        imgFrozen.Width = 18;
                        subMenuItem.Icon = imgFrozen;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies check states from ColumnSettingWindow.colDatas to text columns by matching
        /// header text; template columns are not matched and keep their visibility. For each column
        /// the first matching entry wins.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                foreach (object col in myDataGrid.Columns)
                {
                    DataGridTextColumn grid_col = col as DataGridTextColumn;
                    if (grid_col != null)
                    {
                        foreach (ColumnData data in ColumnSettingWindow.colDatas)
                        {
                            if (grid_col.Header.ToString() == data.Name)
                            {
                                grid_col.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                            else if (grid_col.Header.ToString() == "" && data.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                            {
                                // A text column with an empty header is matched to the entry named
                                // by the localized K-Bar resource.
                                grid_col.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            }
                        }
                    }
                }
                // Saved straight away, so the next RestoreColumnSetting brings back the new
                // visibility.
                SaveColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes two parallel comma lists in Columns order: 1 or 0 for visibility, and each
        /// column's DisplayIndex. Three columns shown, hidden and shown at display positions 2, 0
        /// and 1 give "1,0,1" and "2,0,1". Columns that are neither text nor template columns are
        /// left out of both lists.
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                List<int> visibles = new List<int>();
                List<int> indexs = new List<int>();
                foreach (object col in myDataGrid.Columns)
                {
                    DataGridTextColumn text_col = col as DataGridTextColumn;
                    if (text_col != null)
                    {
                        visibles.Add(text_col.Visibility == Visibility.Visible ? 1 : 0);
                        indexs.Add(text_col.DisplayIndex);
                    }
                    else
                    {
                        DataGridTemplateColumn template_col = col as DataGridTemplateColumn;
                        if (template_col != null)
                        {
                            visibles.Add(template_col.Visibility == Visibility.Visible ? 1 : 0);
                            indexs.Add(template_col.DisplayIndex);
                        }
                    }
                }
                Func.SetAppCommonProperty("OrderManager_ClosedPositionColumnVisible", string.Join(",", visibles.ToArray()), false);
                Func.SetAppCommonProperty("OrderManager_ClosedPositionColumnIndex", string.Join(",", indexs.ToArray()), false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RestoreColumnSetting()
        {
            try
            {
                // Both strings are the ones SaveColumnSetting writes; an empty string means
                // nothing is stored, and that part is skipped.
                string str_visible = Func.GetAppCommonProperty("OrderManager_ClosedPositionColumnVisible", "").ToString();
                string str_index = Func.GetAppCommonProperty("OrderManager_ClosedPositionColumnIndex", "").ToString();
                if (str_visible != "")
                {
                    string[] datas = str_visible.Split(',');
                    #region 異常狀況：如t_app_setting資料[EX_XXX_ColumnVisible]長度不到[myDataGrid.Columns.Count]則存預設顯示
                    List<string> list = new List<string>(datas);
                    // A stored list shorter than the grid is padded: missing columns are hidden
                    // and appended to the index list in sequence. With 10 columns and 8 saved
                    // entries, two "0" values are added and str_index gains ",8,9", from
                    // datas.Length - 1 + i for i = 1 and 2.
                    if (list.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - datas.Length; i++)
                        {
                            list.Add("0");
                            str_index += "," + (datas.Length - 1 + i).ToString();
                        }
                    }
                    #endregion
                    foreach (object col in myDataGrid.Columns)
                    {
                        DataGridTextColumn grid_col = col as DataGridTextColumn;
                        if (grid_col != null)
                        {
                            // Visibility is looked up by Columns position, so entry i always
                            // applies to column i; template columns are skipped here.
                            int i = myDataGrid.Columns.IndexOf(grid_col);
                            if (list.Count > i)
                            {
                                if (list[i] == "0")
                                {
                                    grid_col.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    grid_col.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (str_index != "")
                {
                    // The stored list maps column position to display index; the loop below
                    // inverts it to map display index to column position.
                    string[] datas = str_index.Split(',');
                    int[] array_index = new int[datas.Length];
                    for (int i = 0; i < datas.Length; i++)
                    {
                        // With "2,0,1", array_index becomes [1,2,0]. A stored value at or beyond
                        // the list length throws, and the catch logs it.
                        array_index[int.Parse(datas[i])] = i;
                    }
                    #region 異常狀況：如t_app_setting資料[EX_XXX_ColumnIndex]長度不到[myDataGrid.Columns.Count]則存預設顯示
                    // Assigning display indexes in ascending order from 0 places each column where
                    // it was saved: with [1,2,0], column 1 goes to 0, column 2 to 1 and column 0
                    // to 2.
                    for (int i = 0; i < array_index.Length; i++)
                    {
                        // Entries naming a column position the grid no longer has are skipped.
                        if (myDataGrid.Columns.Count > array_index[i])
                        {
                            myDataGrid.Columns[array_index[i]].DisplayIndex = i;
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region MessageExCenter
        /// <summary>
        /// Handles the three messages registered in the constructor and ignores any other group
        /// name.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_RefreshClosedPositionData" || Group.ToString() == "OrderManager_RefreshData")
                {
                    // A grouped instance refreshes only when the payload names its own group, and
                    // ignores a null or empty payload. Without a groupID, every refresh message
                    // refreshes.
                    if (groupID != "")
                    {
                        if(MsgData == null || MsgData.ToString() == "")
                        {
                            return;
                        }
                        string group = MsgData.ToString();
                        if(group != groupID)
                        {
                            return;
                        }
                    }

                    if (view != null)
                    {
                        view.Refresh();
                    }
                }
                else if (Group.ToString() == "OrderManager_SetFilter")
                {
                    // Same format as TargetSymbolList on first load: an empty string removes the
                    // symbol list, otherwise the text is split on commas.
                    string symbols = MsgData.ToString();
                    if (symbols == "")
                    {
                        SetFilter();
                    }
                    else
                    {
                        List<string> list_symbol = symbols.Split(',').ToList();
                        SetFilter(list_symbol);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Moves detail display for this control to the floating window, opening it for the
        /// selected row.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ClosedPositionData data = myDataGrid.SelectedItem as ClosedPositionData;
                if (data != null)
                {
                    // Created once, owned by the hosting window, and reused on later clicks.
                    if (detail_win == null)
                    {
                        detail_win = new ClosedPositionDetailWindow();
                        detail_win.Owner = Window.GetWindow(this);
                    }

                    if (winID == "")
                    {
                        // Assigned once from the hosting window's hash code, so the id stays fixed
                        // and becomes the suffix later row clicks append to
                        // OrderManager_ShowClosedPositionDetail.
                        winID = Window.GetWindow(this).GetHashCode().ToString();
                    }

                    detail_win.closedPositionDetail.groupID = winID;
                    detail_win.parent = this;
                    // From here on, myDataGrid_MouseLeftButtonUp sends rows to the floating window
                    // instead of expanding them inline.
                    showDetailType = 1;
                    detail_win.Show();

                    // rowobj was set by the preview handler for this same press, so the clicked
                    // row loses its inline details.
                    rowobj.DetailsVisibility = Visibility.Collapsed;
                    foreach (ClosedPositionData dataData in Common.closedPositionSummary)
                    {
                        // Setting RowDetailsMaxHeight to 0 on every summary flattens the inline
                        // detail areas of the other rows too.
                        dataData.RowDetailsMaxHeight = 0;
                    }
                }
                // The press is marked handled even when no row is selected, so handlers further
                // along the route do not act on it.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
