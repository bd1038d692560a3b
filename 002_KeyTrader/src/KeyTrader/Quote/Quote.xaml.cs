/*
 * Shows live quotes in a WPF grid. The user picks symbols through up to five cascading
 * classification combo boxes or, when Tag is "WatchList", through a watch list shared by all
 * instances and saved in watchlist.ini. On first load a TCQuoteAPIEx is created on a worker
 * thread. Its classification, lookup and quote events fill the combo boxes, build the Data rows in
 * dataList, and copy each quote into the matching row. Rows are subscribed while the control is
 * visible and unsubscribed when it is hidden, with subscribeList holding the active symbols.
 * Clicks, keys and hotkeys publish the chosen symbol and price as framework messages, open the
 * shared order box or lookup window, and edit the watch list. Column layout and the last
 * classification path are kept as application properties.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using TCQuoteWrapperAPILib;
using TCoreAPI;
using System.Windows.Threading;

using I4Framework;
using static I4Framework.Define;
using I4Framework.Utilities;
using KeyTrader;
using KeyTrader.Trade;
using KeyTrader.Defines;

namespace KeyTrader.Quote
{
    /// <summary>
    /// Quote.xaml 的互動邏輯
    /// </summary>
    public partial class Quote : UserControl, IHotkeyHost
    {
        #region Variables
        /// <summary>
        /// Static, so every Quote instance in the process sees the same list. Only the watch-list
        /// instance adds, removes, loads and saves entries here. Other instances read it only to
        /// set each row's InWatchList mark.
        /// </summary>
        private static List<string> watchList;

        /// <summary>
        /// Assigned on the worker thread started in UserControl_Loaded, so it is null until that
        /// thread has run. DoSubSymbol and DoUnSubSymbol check for null first; the other callers
        /// call into it directly.
        /// </summary>
        private TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Rows bound to myDataGrid. Quote events update an existing row found by Symbol and never
        /// add rows, so a subscribed symbol with no row here shows nothing.
        /// </summary>
        private ObservableCollection<Data> dataList;
        /// <summary>
        /// Each combo box has its own collection, comboBox1Data being the top level. A level is
        /// cleared and refilled by UpdateComboBoxData whenever the level above it gets a new
        /// selection.
        /// </summary>
        private ObservableCollection<ClassificationData> comboBox1Data;
        private ObservableCollection<ClassificationData> comboBox2Data;
        private ObservableCollection<ClassificationData> comboBox3Data;
        private ObservableCollection<ClassificationData> comboBox4Data;
        private ObservableCollection<ClassificationData> comboBox5Data;
        /// <summary>
        /// Symbols passed to QuoteAPI.SubSymbol and not yet passed to UnSubSymbol. DoSubSymbol uses
        /// it to skip a symbol already subscribed, and UnsubscribeAll empties it while
        /// unsubscribing each entry.
        /// </summary>
        private List<string> subscribeList = new List<string>();
        /// <summary>
        /// Guards the one-time setup in UserControl_Loaded, because Loaded can be raised again each
        /// time the control is put back into the visual tree.
        /// </summary>
        private bool bFirstTime = true;
        /// <summary>
        /// Set when Tag is "WatchList". It routes the API's classification and lookup events to
        /// watch-list loading, makes ADD/DELETE messages edit rows, and is the only case in which
        /// SaveWatchList writes the file.
        /// </summary>
        private bool IsWatchList = false;
        /// <summary>
        /// Display index of the column under the last right-click. The freeze menu item sets
        /// FrozenColumnCount to this plus one, so -1 gives a count of 0, meaning nothing frozen.
        /// </summary>
        private int frozenColumnIndex = -1;
        /// <summary>
        /// Message group unique to this instance, built from its hash code in the constructor, so a
        /// focus request can be sent to this one control instead of every Quote.
        /// </summary>
        private string ucFocusGroup = "";
        /// <summary>
        /// Filter per classification level, index 0 for comboBox1 up to 4 for comboBox5. A
        /// non-empty entry keeps only the item whose ID equals it at that level.
        /// </summary>
        private List<string> classificationFilter;
        /// <summary>
        /// Selected IDs joined by commas with five slots, e.g. "A,B,,," after a level-two pick. It
        /// is saved to the application property on every pick and read back in the constructor.
        /// </summary>
        private string DefaultSymbolClassType = "";
        /// <summary>
        /// Last selected ID of each level. When UpdateComboBoxData refills a level it reselects the
        /// item with this ID, or the first item if none matches.
        /// </summary>
        private string m_strClassification = "";
        private string m_strCombo2Selected = "";
        private string m_strCombo3Selected = "";
        private string m_strCombo4Selected = "";
        private string m_strCombo5Selected = "";
        // 右鍵目標 Symbol
        private string m_strTargetSymbol = "";
        /// <summary>
        /// Set by a right-click on a cell and not cleared afterwards. The chart menu item uses it
        /// and falls back to the selected row only while it is still empty.
        /// </summary>
        private string m_strTargetName = "";
        // 現價交易 Setting
        private KeyConverter keyConverter = new KeyConverter();
        // HotKey
        private string m_strHostID = "Quote";
        /// <summary>
        /// Assigned through HostHotkeySection after the constructor's control registers with
        /// MainControl under m_strHostID. While null, Quote_KeyUp ignores modified keys and
        /// HotkeyUpdate does nothing.
        /// </summary>
        HotkeySection m_HotkeySection = null;
        /// <summary>
        /// Static, so all Quote instances share one order box window; ShowOrderBoxWindow creates it
        /// on first use and reuses it from then on.
        /// </summary>
        public static OrderBoxWindow win_OrderBox1;
        /// <summary>
        /// Static lookup window shared by all instances; it is created on first use and moved over
        /// whichever Quote opens it.
        /// </summary>
        private static Window win_SymbolLookup;
        #endregion

        #region Constructors
        public Quote()
        {
            InitializeComponent();

            // Each combo box binds once to its collection. Later refills clear and add to the same
            // collection, so the ItemsSource binding never needs to be reset.
            comboBox1Data = new ObservableCollection<ClassificationData>();
            comboBox1.ItemsSource = comboBox1Data;
            comboBox2Data = new ObservableCollection<ClassificationData>();
            comboBox2.ItemsSource = comboBox2Data;
            comboBox3Data = new ObservableCollection<ClassificationData>();
            comboBox3.ItemsSource = comboBox3Data;
            comboBox4Data = new ObservableCollection<ClassificationData>();
            comboBox4.ItemsSource = comboBox4Data;
            comboBox5Data = new ObservableCollection<ClassificationData>();
            comboBox5.ItemsSource = comboBox5Data;

            // The focus handlers repaint BorderFocus. PreviewKeyDown on the control sees keys
            // before the grid does and handles lookup typing and arrow movement. KeyUp handles
            // Enter and hotkeys.
            this.GotFocus += new RoutedEventHandler(Quote_GotFocus);
            this.LostFocus += new RoutedEventHandler(Quote_LostFocus);
            this.KeyUp += new System.Windows.Input.KeyEventHandler(Quote_KeyUp);
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(Quote_PreviewKeyDown);
            this.Unloaded += new RoutedEventHandler(Quote_Unloaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Quote_IsVisibleChanged);

            // The grid's own PreviewKeyDown marks keys handled so its built-in navigation does not
            // run. The mouse handlers cover selection, the Fav column, order entry and the context
            // menu target.
            myDataGrid.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(myDataGrid_PreviewKeyDown);
            myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
            myDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(myDataGrid_MouseRightButtonUp);
            myDataGrid.ContextMenuOpening += new ContextMenuEventHandler(myDataGrid_ContextMenuOpening);
            myDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(myDataGrid_MouseLeftButtonUp);
            myDataGrid.MouseDoubleClick += new MouseButtonEventHandler(myDataGrid_MouseDoubleClick);
            // Only the first Quote constructed creates the shared list; later instances keep
            // whatever is already in it.
            if (watchList == null)
            {
                watchList = new List<string>();
            }
            dataList = new ObservableCollection<Data>();
            myDataGrid.ItemsSource = dataList;
            // 設定 Quote 產品分類的COOKIE 上次選擇的分類
            try
            {
                // Restores the last selection path. For a saved "X,Y,Z,," this gives X, Y and Z to
                // levels one to three; levels four and five are not restored. A value with fewer
                // than three parts throws on indexing, which is caught and logged with the earlier
                // parts already set.
                DefaultSymbolClassType = Func.GetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", "").ToString();
                if (DefaultSymbolClassType != "")
                {
                    string[] strSplit = DefaultSymbolClassType.Split(new char[] { ',' });
                    m_strClassification = strSplit[0];
                    m_strCombo2Selected = strSplit[1];
                    m_strCombo3Selected = strSplit[2];
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // These registrations let watch-list edits and reload notices from any instance reach
            // this one through OnFrameworkMessageEx.
            Func.RegisterMessage(this, "KeyTrader_EditWatchList");
            Func.RegisterMessage(this, "KeyTrader_WatchListLoaded");
            // GetHashCode differs between instances here, so the group name lets another component
            // ask this particular grid to take focus.
            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode();
            Func.RegisterMessage(this, ucFocusGroup);
        }
        #endregion

        #region UserControl Events
        /// <summary>
        /// Runs the one-time setup on the first Loaded event, then makes sure the quote API,
        /// context menu and saved column layout exist on every load.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (bFirstTime)
                {
                    bFirstTime = false;
                    // The combo boxes' toggle buttons only exist once their templates are applied,
                    // which is why this waits until the control is loaded.
                    SetComboBoxOneTabStop();
                    // Registering as a hotkey host is what later leads to HostHotkeySection being
                    // assigned and the Buy/Sell column headers being relabelled.
                    MainControl.RegisterHotkeyHost(m_strHostID, this);
                    string strTag = "";
                    if (this.Tag != null)
                    {
                        strTag = this.Tag.ToString();
                    }
                    // In watch-list mode the classification combo boxes are hidden, because rows
                    // come from watchList instead of a selected classification.
                    if (strTag == "WatchList")
                    {
                        IsWatchList = true;
                        SelectionPanel.Visibility = Visibility.Collapsed;
                    }

                    // 讀取可以查詢的商品分類
                    string strFilter = Func.GetAppCommonProperty("KeyTrader.Quote.ClassificationFilter" + strTag, "").ToString();
                    if (strFilter != "")
                    {
                        // The property holds one filter per level separated by '.', so "A.B"
                        // limits level one to A and level two to B and leaves the rest unfiltered.
                        string[] s = strFilter.Split(new char[] { '.' });
                        classificationFilter = s.ToList();
                    }
                    else
                    {
                        // An empty list means no level is filtered; LoadSymbolClassification
                        // checks Count before indexing into it.
                        classificationFilter = new List<string>();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // The API object is made on a separate thread and its four events are hooked right
            // away. No data is requested here; the first classification or lookup event from the
            // API starts the first load.
            if (QuoteAPI == null)
            {
                new Thread(new ThreadStart(() =>
                {
                    QuoteAPI = new TCQuoteAPIEx();
                    QuoteAPI.OnCommandMsg += new _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(QuoteAPI_OnCommandMsg);
                    QuoteAPI.OnQuoteData += new _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(QuoteAPI_OnQuoteData);
                    QuoteAPI.OnSymbolLookupUpdate += new _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler(QuoteAPI_OnSymbolLookupUpdate);
                    QuoteAPI.OnSymbolClassificationsUpdate += new _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler(QuoteAPI_OnSymbolClassificationsUpdate);
                })).Start();
            }
            // A missing context menu doubles as the first-time marker for the menu and the column
            // layout. The layout is restored here because the grid's columns exist by now.
            if (myDataGrid.ContextMenu == null)
            {
                myDataGrid.ContextMenu = CreateContentMenu();
                RestoreColumnSetting();
            }
        }

        private void Quote_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Subscribes every row's symbol when the control becomes visible and drops all
        /// subscriptions when it is hidden, so a hidden tab stops receiving quotes. DoSubSymbol and
        /// SubscribeAll also refuse to subscribe while the control is hidden.
        /// </summary>
        private void Quote_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                if ((bool)e.NewValue == true)
                {
                    SubscribeAll();
                }
                else
                {
                    UnsubscribeAll();
                }
            }
        }

        /// <summary>
        /// 以 HotKey 實作取代
        /// </summary>
        private void SetComboBoxOneTabStop()
        {
            // Finds the ToggleButton inside each combo box template and takes it out of the tab
            // order, so Tab stops on each combo box once instead of also on its drop-down button.
            // A null result, when no template is applied, is skipped.
            ToggleButton tb = Common.FindVisualChild<ToggleButton>(comboBox1);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }
            tb = Common.FindVisualChild<ToggleButton>(comboBox2);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }
            tb = Common.FindVisualChild<ToggleButton>(comboBox3);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }
            tb = Common.FindVisualChild<ToggleButton>(comboBox4);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }
            tb = Common.FindVisualChild<ToggleButton>(comboBox5);
            if (tb != null)
            {
                tb.IsTabStop = false;
            }
        }

        /// <summary>
        /// 覆寫 Tab 按鍵事件.焦點前往上方下拉選單
        /// </summary>
        private void myDataGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tab from the grid jumps to comboBox2, the second classification level, and skips
            // comboBox1.
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                comboBox2.Focus();
            }
            // Every key is marked handled, not just Tab, so the grid's built-in arrow and Enter
            // handling never runs. Arrow movement comes from myDataGrid_Navigate, called by
            // Quote_PreviewKeyDown, which tunnels down to the control before the grid sees the
            // key.
            e.Handled = true;
        }

        /// <summary>
        /// Moves the selection by updown rows and clamps it to the grid. With nothing selected, an
        /// updown of -1 gives 0 - 1 = -1, clamped to 0; at the last of 10 rows, +1 gives 10,
        /// clamped to 9. An empty dataList returns before any change.
        /// </summary>
        private void myDataGrid_Navigate(int updown)
        {
            if (dataList.Count <= 0)
            {
                return;
            }
            try
            {
                int rowIndex = myDataGrid.SelectedIndex < 0 ? 0 : myDataGrid.SelectedIndex;
                rowIndex += updown;
                if (rowIndex < 0)
                {
                    rowIndex = 0;
                }
                if (rowIndex >= myDataGrid.Items.Count)
                {
                    rowIndex = myDataGrid.Items.Count - 1;
                }
                myDataGrid.SelectedIndex = rowIndex;
                // UpdateLayout makes the grid create the row container for the new selection, so
                // ScrollIntoView has a realized row to scroll to.
                myDataGrid.UpdateLayout();
                if (myDataGrid.SelectedItem != null)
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
        /// 曲線下單
        /// </summary>
        private void PlaceOrder(BuySell buysell)
        {
            try
            {
                // Needs a selected row. Places a one-lot ROD limit order with automatic position
                // effect: a buy at the row's displayed Ask, a sell at its displayed Bid. The price
                // is the display string, which is empty before any quote has filled the row.
                Data data = myDataGrid.SelectedItem as Data;
                if (data == null)
                {
                    return;
                }
                if (buysell == BuySell.Buy)
                {
                    AccountManager.PlaceFutureOptionOrder(data.Symbol, data.SecurityName
                        , data.Exchange, data.Ask, ""
                        , 1, buysell
                        , OrderType.Limit, TimeInForce.ROD, PositionEffect.Auto
                        , "KeyTrader QuoteToOrder", "QuickOrder");
                }
                else if (buysell == BuySell.Sell)
                {
                    AccountManager.PlaceFutureOptionOrder(data.Symbol, data.SecurityName
                        , data.Exchange, data.Bid, ""
                        , 1, buysell
                        , OrderType.Limit, TimeInForce.ROD, PositionEffect.Auto
                        , "KeyTrader QuoteToOrder", "QuickOrder");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Enter with no modifiers publishes the selected symbol. Up and Down are only marked
        /// handled, because PreviewKeyDown already moved the selection. With modifiers held and
        /// hotkeys active, the key is matched against this host's hotkey list.
        /// </summary>
        private void Quote_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    switch (e.Key)
                    {
                        case System.Windows.Input.Key.Enter:
                            // The key string passed to ChangeSymbol is used only in the debug log
                            // line.
                            ChangeSymbol("Quote_KeyUp");
                            break;
                        // Marking these handled stops the KeyUp from bubbling further after
                        // PreviewKeyDown has already done the row move.
                        case Key.Up:
                        case Key.Down:
                            e.Handled = true;
                            break;
                    }
                }
                // HotkeySetting
                else if (m_HotkeySection != null && MainControl.hotkeySetting.Activate)
                {
                    // While Alt is held, WPF reports the real key in SystemKey and e.Key is
                    // Key.System, so the key is taken from SystemKey to match bindings such as
                    // Alt+F.
                    Key currKey = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) ? e.SystemKey : e.Key;
                    // A binding matches only when both the key and the full set of held modifiers
                    // equal the binding's, so Ctrl+Shift+B does not trigger a Ctrl+B binding.
                    HotkeyObject hk = m_HotkeySection.HotkeyList.FirstOrDefault(t => t.Hotkey == currKey && Keyboard.Modifiers.Equals(t.ModifierKey));
                    if (hk != null)
                    {
                        switch (hk.HotkeyID)
                        {
                            case "Quote.AddWatchList":
                                EditWatchList(1);
                                break;
                            case "Quote.DelWatchList":
                                EditWatchList(2);
                                break;
                            case "Quote.SyncOrderBuy":
                                PlaceOrder(BuySell.Buy);
                                break;
                            case "Quote.SyncOrderSell":
                                PlaceOrder(BuySell.Sell);
                                break;
                            case "Quote.ShowSymbolLookup":
                                ShowSymbolLookupWindow();
                                break;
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
        /// 是否為文字/數字鍵盤
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool IsKeyEventAlphaNumeric(System.Windows.Input.KeyEventArgs e)
        {
            // Decides whether a key should start a symbol search. Letters count with no modifier
            // or with Shift only.
            if (e.Key >= Key.A && e.Key <= Key.Z)
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None) || Keyboard.Modifiers.Equals(ModifierKeys.Shift))
                {
                    return true;
                }
            }
            // Keys consumed by an input method arrive as ImeProcessed. They count as typing, but
            // KeyEventToChar turns them into an empty string, so the lookup window opens blank.
            if (e.Key == Key.ImeProcessed)
            {
                return true;
            }
            // Top-row digits count only with no modifier, so Shift+digit symbols and Ctrl/Alt
            // digit shortcuts do not open the lookup window.
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    return true;
                }
            }
            // Numeric-keypad digits count whatever modifiers are held.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 轉換 KeyEventArgs ToChar，詢價新視窗使用
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private string KeyEventToChar(System.Windows.Input.KeyEventArgs e)
        {
            // Turns a key into the character to seed the lookup window. With Caps Lock on, no
            // modifier gives upper case and Shift gives lower case; with it off, the reverse.
            // Other keys, or other modifiers, give an empty string.
            string retStr = "";
            if (e.Key >= Key.A && e.Key <= Key.Z)
            {
                // KeyConverter names letter keys in upper case, e.g. Key.A becomes "A", so each
                // branch only needs to decide whether to lower-case it.
                if (Keyboard.IsKeyToggled(Key.CapsLock))
                {
                    if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                    {
                        retStr = keyConverter.ConvertToString(e.Key);
                    }
                    else if (Keyboard.Modifiers.Equals(ModifierKeys.Shift))
                    {
                        retStr = keyConverter.ConvertToString(e.Key).ToLower();
                    }
                }
                else
                {
                    if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                    {
                        retStr = keyConverter.ConvertToString(e.Key).ToLower();
                    }
                    else if (Keyboard.Modifiers.Equals(ModifierKeys.Shift) || Keyboard.IsKeyToggled(Key.CapsLock))
                    {
                        retStr = keyConverter.ConvertToString(e.Key);
                    }
                }
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    retStr = keyConverter.ConvertToString(e.Key);
                }
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                // KeyConverter falls back to the enum name for keypad keys, e.g. "NumPad7".
                // Keeping the last character yields "7".
                retStr = keyConverter.ConvertToString(e.Key);
                retStr = retStr.Substring(retStr.Length - 1);
            }
            return retStr;
        }

        /// <summary>
        /// HotKey Preview 按鍵處理
        /// </summary>
        private void Quote_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Typing a letter or digit opens the lookup window with that character, so the
                // user can start entering a symbol directly from the grid.
                if (IsKeyEventAlphaNumeric(e))
                {
                    // Opens the window only when it is absent or hidden. Further typing while it
                    // is open goes to the window instead of resetting its text.
                    if (win_SymbolLookup == null || win_SymbolLookup != null && !win_SymbolLookup.IsVisible)
                    {
                        ShowSymbolLookupWindow(KeyEventToChar(e));
                    }
                }
                else if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    // Works out whether keyboard focus is in a combo box, either the box itself or
                    // an item in its open drop-down.
                    ComboBox cb = null;
                    var focusedObj = Keyboard.FocusedElement;
                    if (focusedObj is ComboBox)
                    {
                        cb = focusedObj as ComboBox;
                    }
                    else if (focusedObj is ComboBoxItem)
                    {
                        // With a drop-down open, focus sits on a ComboBoxItem;
                        // ItemsControlFromItemContainer finds the ComboBox that owns it.
                        cb = ItemsControl.ItemsControlFromItemContainer(focusedObj as ComboBoxItem) as ComboBox;
                    }
                    switch (e.Key)
                    {
                        // Arrow keys move the grid selection only when focus is outside a combo
                        // box, so combo boxes keep their own arrow behaviour.
                        case Key.Up:
                            if (cb == null)
                            {
                                myDataGrid_Navigate(-1);
                            }
                            break;
                        case Key.Down:
                            if (cb == null)
                            {
                                myDataGrid_Navigate(1);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取得DataGridCell
        /// </summary>
        /// <param name="cellInfo"></param>
        /// <returns></returns>
        private DataGridCell GetDataGridCell(DataGridCellInfo cellInfo)
        {
            // GetCellContent returns the element shown inside the cell, or null when the row is
            // not realized, e.g. scrolled out of view. The cell is then the content's parent.
            var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (cellContent != null)
            {
                // the cellContent is presented by a ContentPresenter, its Parent is the DataGridCell itself.
                return (DataGridCell)cellContent.Parent;
            }
            return null;
        }
        /// <summary>
        /// The border takes the resource focus brush while focus is inside the control. LostFocus
        /// sets Brushes.Transparent, and the watch-list ADD handling compares against that exact
        /// brush to tell whether the control has focus.
        /// </summary>
        private void Quote_GotFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border", null) as SolidColorBrush;
        }

        private void Quote_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Brushes.Transparent;
        }

        #endregion

        #region QuoteAPI Events
        /// <summary>
        /// Raised by the API when classifications change. The watch-list instance rebuilds its
        /// rows; the others clear every combo level and refill level one.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            if (IsWatchList)
            {
                ShowWatchListSymbols();
                return;
            }
            // The clear is queued at Normal priority before LoadSymbolClassification queues its
            // Normal-priority refill. Equal-priority dispatcher items run in order, so the old
            // items are removed before the new ones are added.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // 清除上次所有的集合和選擇，沒斷線前，此清除是無效的...
                    comboBox1Data.Clear();
                    comboBox2Data.Clear();
                    comboBox3Data.Clear();
                    comboBox4Data.Clear();
                    comboBox5Data.Clear();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
            // Empty keys ask for the top-level list. Selecting an item in it then cascades down
            // the levels through the SelectionChanged handlers.
            LoadSymbolClassification("", "", "", "", "");
        }

        /// <summary>
        /// In watch-list mode, a lookup update reloads the symbols from watchlist.ini and rebuilds
        /// the rows. Other instances ignore it.
        /// </summary>
        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            if (IsWatchList)
            {
                LoadWatchList();
                ShowWatchListSymbols();
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Handles quote updates only when DataType is 1, and by SecurityType casts to the stock,
        /// future or option quote type. The matching Data row is updated in place; quotes for
        /// symbols without a row are dropped. Any exception is logged and the update is abandoned.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 1)
                {
                    switch (SecurityType)
                    {
                        case 1: // stock
                            {
                                // Only Security and Exchange are checked. A quote with either
                                // blank is ignored.
                                QuoteDataStock qdata = (QuoteDataStock)QuoteData;
                                if (qdata.Exchange == "" || qdata.Security == "")
                                {
                                    return;
                                }
                                string symbol = qdata.Security;
                                // TradeDate is a number. Eight or more digits are cut into
                                // year/month/day, e.g. a yyyyMMdd value becomes yyyy/MM/dd, for
                                // DateTime.Parse.
                                string sDate = qdata.TradeDate.ToString();
                                string sTime = "";
                                try
                                {
                                    if (sDate.Length >= 8)
                                    {
                                        sDate = sDate.Substring(0, 4) + "/" + sDate.Substring(4, 2) + "/" + sDate.Substring(6, 2);
                                    }
                                    // FilledTime is read as hhmmss, e.g. 93015 gives 9, 30 and 15,
                                    // formatted "09:30:15".
                                    sTime = string.Format("{0:00}:{1:00}:{2:00}", qdata.FilledTime / 10000 % 100, qdata.FilledTime / 100 % 100, qdata.FilledTime % 100);
                                    // The combined date and time is taken as UTC and converted to
                                    // local time. Only the time of day is stored in the row. If
                                    // parsing fails the row's Time becomes empty.
                                    var tempDateTime = DateTime.SpecifyKind(DateTime.Parse(sDate + " " + sTime), DateTimeKind.Utc);
                                    tempDateTime = tempDateTime.ToLocalTime();
                                    sDate = tempDateTime.ToShortDateString();
                                    sTime = tempDateTime.TimeOfDay.ToString();
                                }
                                catch (Exception)
                                {
                                    sTime = "";
                                }
                                string desc = qdata.Symbol;
                                string strChange = "";
                                // long.MinValue marks a missing value. A drop is shown with "▼"
                                // before the absolute change, a rise with "▲", and no change as an
                                // empty string.
                                if (qdata.Change != long.MinValue)
                                {
                                    strChange = qdata.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(desc, Math.Abs(qdata.Change))) :
                                        qdata.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(desc, qdata.Change)) : "";
                                }
                                // Example: Change 50 over ReferencePrice 1000 gives 5.00%. A zero
                                // reference price shows "-", and a missing change or reference
                                // keeps "0.00%".
                                string strChange_Percent = "0.00%";
                                if (qdata.Change != long.MinValue && qdata.ReferencePrice != long.MinValue)
                                {
                                    if (qdata.ReferencePrice == 0)
                                    {
                                        strChange_Percent = "-";
                                    }
                                    else
                                    {
                                        strChange_Percent = string.Format("{0:0.00}%", (double)qdata.Change / (double)qdata.ReferencePrice * 100);
                                    }
                                }
                                // Buy_Pst is the bid share of bid plus ask size, e.g. 30 and 10
                                // give 30 / 40 = 0.75. It is -1 when both are zero, avoiding a
                                // division by zero, and is stored in C10.
                                double TV_Bid = qdata.BidSize;
                                double TV_Ask = qdata.AskSize;
                                double Buy_Pst = TV_Bid + TV_Ask == 0 ? -1 : TV_Bid / (TV_Bid + TV_Ask);
                                // For these two symbol codes the share is always stored as -1,
                                // whatever the sizes.
                                if (symbol == "1000" || symbol == "4000")
                                {
                                    Buy_Pst = -1;
                                }
                                // The row is found by Symbol, the field Data rows are keyed on,
                                // though the local symbol above holds Security.
                                var info = dataList.FirstOrDefault(s => s.Symbol == qdata.Symbol);
                                if (info != null)
                                {
                                    // Zero and long.MinValue both render as an empty cell. Other
                                    // prices go through Util.ConvertToDisplay with the symbol,
                                    // which formats the raw integer for display.
                                    info.Bid = qdata.Bid == 0 || qdata.Bid == long.MinValue ? "" : Util.ConvertToDisplay(desc, qdata.Bid);
                                    info.Ask = qdata.Ask == 0 || qdata.Ask == long.MinValue ? "" : Util.ConvertToDisplay(desc, qdata.Ask);
                                    info.TradingPrice = qdata.TradingPrice == 0 || qdata.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(desc, qdata.TradingPrice);
                                    // A zero change blanks both the change and the percentage; a
                                    // missing change leaves the percentage at "0.00%".
                                    info.Change = qdata.Change == 0 ? "" : strChange;
                                    info.ChangePercent = qdata.Change == 0 ? "" : strChange_Percent;
                                    // Negative quantities and volumes are shown as "0".
                                    if (qdata.TradeQuantity < 0)
                                    {
                                        info.TradeQuantity = "0";
                                    }
                                    else
                                    {
                                        info.TradeQuantity = qdata.TradeQuantity.ToString();
                                    }
                                    if (qdata.TradeVolume < 0)
                                    {
                                        info.TradeVolume = "0";
                                    }
                                    else
                                    {
                                        info.TradeVolume = qdata.TradeVolume.ToString();
                                    }
                                    info.Time = sTime;
                                    info.C10 = Buy_Pst;
                                    // K is rewritten only when open, high, low and last are all
                                    // non-zero, so a partial quote leaves the previous K in place.
                                    // It holds the raw unformatted integers.
                                    if (qdata.OpeningPrice != 0 && qdata.HighPrice != 0 && qdata.LowPrice != 0 && qdata.TradingPrice != 0)
                                    {
                                        info.K = string.Format("{0},{1},{2},{3}", qdata.OpeningPrice, qdata.HighPrice, qdata.LowPrice, qdata.TradingPrice);
                                    }
                                    // Each price colour comes from Common.getColorType against the
                                    // reference and limit prices. The first argument is 1 for
                                    // price cells and 0 for the change cell.
                                    info.Color_Bid = Common.getColorType(1, qdata.Bid, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_Ask = Common.getColorType(1, qdata.Ask, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_Trade = Common.getColorType(1, qdata.TradingPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_Change = Common.getColorType(0, qdata.TradingPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Security_Type = qdata.SecurityType;
                                    info.Security = qdata.Security;
                                    // Stock quotes have no month, settlement or open interest, so
                                    // those cells get "" or "-" and the settlement colour is 0.
                                    info.Month = "";
                                    info.Exchange = qdata.Exchange;
                                    info.Symbol = qdata.Symbol;
                                    info.BidVolume = qdata.BidVolume.ToString();
                                    info.AskVolume = qdata.AskVolume.ToString();
                                    info.OpeningPrice = Util.ConvertToDisplay(desc, qdata.OpeningPrice);
                                    info.ReferencePrice = Util.ConvertToDisplay(desc, qdata.ReferencePrice);
                                    info.HighPrice = Util.ConvertToDisplay(desc, qdata.HighPrice);
                                    info.LowPrice = Util.ConvertToDisplay(desc, qdata.LowPrice);
                                    info.UpperLimitPrice = Util.ConvertToDisplay(desc, qdata.UpperLimitPrice);
                                    info.LowerLimitPrice = Util.ConvertToDisplay(desc, qdata.LowerLimitPrice);
                                    info.SettlementPrice = "-";
                                    info.YClosedPrice = Util.ConvertToDisplay(desc, qdata.YClosedPrice);
                                    info.YTradeVolume = qdata.YTradeVolume == long.MinValue ? "0" : qdata.YTradeVolume.ToString();
                                    info.OpenInterest = "-";
                                    info.YOpenInterest = "-";
                                    info.Color_OpeningPrice = Common.getColorType(1, qdata.OpeningPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_HighPrice = Common.getColorType(1, qdata.HighPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_LowPrice = Common.getColorType(1, qdata.LowPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_UpperLimitPrice = Common.getColorType(1, qdata.UpperLimitPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_LowerLimitPrice = Common.getColorType(1, qdata.LowerLimitPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_SettlementPrice = 0;
                                    info.Color_YClosedPrice = Common.getColorType(1, qdata.YClosedPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                }
                            }
                            break;
                        // Futures follow the stock path with three differences: volume shares sum
                        // five book levels, colours use BestBid/BestAsk, and month, settlement and
                        // open interest are filled in.
                        case 2: // future
                            {
                                QuoteDataFuture qdata = (QuoteDataFuture)QuoteData;
                                if (qdata.Exchange == "" || qdata.Security == "")
                                {
                                    return;
                                }
                                string sDate = qdata.TradeDate.ToString();
                                string sTime = "";
                                try
                                {
                                    if (sDate.Length >= 8)
                                    {
                                        sDate = sDate.Substring(0, 4) + "/" + sDate.Substring(4, 2) + "/" + sDate.Substring(6, 2);
                                    }
                                    sTime = string.Format("{0:00}:{1:00}:{2:00}", qdata.FilledTime / 10000 % 100, qdata.FilledTime / 100 % 100, qdata.FilledTime % 100);
                                    var tempDateTime = DateTime.SpecifyKind(DateTime.Parse(sDate + " " + sTime), DateTimeKind.Utc);
                                    tempDateTime = tempDateTime.ToLocalTime();
                                    sDate = tempDateTime.ToShortDateString();
                                    sTime = tempDateTime.TimeOfDay.ToString();
                                }
                                catch (Exception)
                                {
                                    sTime = "";
                                }
                                string symbol = qdata.Symbol;
                                string strChange = "";
                                if (qdata.Change != long.MinValue)
                                {
                                    // Besides the arrow, a "0 " straight after it is removed, so a
                                    // ConvertToDisplay result beginning with "0 " loses that
                                    // prefix.
                                    strChange = qdata.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(qdata.Change))).Replace("▼0 ", "▼") :
                                        qdata.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(symbol, qdata.Change)).Replace("▲0 ", "▲") : "";
                                }
                                string strChange_Percent = "0.00%";
                                if (qdata.Change != long.MinValue && qdata.ReferencePrice != long.MinValue)
                                {
                                    if (qdata.ReferencePrice == 0)
                                    {
                                        strChange_Percent = "-";
                                    }
                                    else
                                    {
                                        strChange_Percent = string.Format("{0:0.00}%", (double)qdata.Change / (double)qdata.ReferencePrice * 100);
                                    }
                                }
                                // Unlike stocks, bid and ask totals add the best level and four
                                // further levels, e.g. bids 5, 3, 2, 0, 0 against asks 10 total
                                // gives 10 / 20 = 0.5.
                                double TV_Bid = qdata.BidVolume + qdata.BidVolume1 + qdata.BidVolume2 + qdata.BidVolume3 + qdata.BidVolume4;
                                double TV_Ask = qdata.AskVolume + qdata.AskVolume1 + qdata.AskVolume2 + qdata.AskVolume3 + qdata.AskVolume4;
                                double Buy_Pst = TV_Bid + TV_Ask == 0 ? -1 : TV_Bid / (TV_Bid + TV_Ask);
                                var info = dataList.FirstOrDefault(s => s.Symbol == qdata.Symbol);
                                if (info != null)
                                {
                                    info.Bid = qdata.Bid == 0 || qdata.Bid == long.MinValue ? "" : Util.ConvertToDisplay(symbol, qdata.Bid);
                                    info.Ask = qdata.Ask == 0 || qdata.Ask == long.MinValue ? "" : Util.ConvertToDisplay(symbol, qdata.Ask);
                                    info.TradingPrice = qdata.TradingPrice == 0 || qdata.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(symbol, qdata.TradingPrice);
                                    info.Change = qdata.Change == 0 ? "" : strChange;
                                    info.ChangePercent = qdata.Change == 0 ? "" : strChange_Percent;
                                    if (qdata.TradeQuantity < 0)
                                    {
                                        info.TradeQuantity = "0";
                                    }
                                    else
                                    {
                                        info.TradeQuantity = qdata.TradeQuantity.ToString();
                                    }
                                    if (qdata.TradeVolume < 0)
                                    {
                                        info.TradeVolume = "0";
                                    }
                                    else
                                    {
                                        info.TradeVolume = qdata.TradeVolume.ToString();
                                    }
                                    info.Time = sTime;
                                    info.C10 = Buy_Pst;
                                    if (qdata.OpeningPrice != 0 && qdata.HighPrice != 0 && qdata.LowPrice != 0 && qdata.TradingPrice != 0)
                                    {
                                        info.K = string.Format("{0},{1},{2},{3}", qdata.OpeningPrice, qdata.HighPrice, qdata.LowPrice, qdata.TradingPrice);
                                    }
                                    // The Bid and Ask text comes from Bid and Ask, while their
                                    // colours are computed from BestBid and BestAsk.
                                    info.Color_Bid = Common.getColorType(1, qdata.BestBid, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_Ask = Common.getColorType(1, qdata.BestAsk, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_Trade = Common.getColorType(1, qdata.TradingPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_Change = Common.getColorType(0, qdata.TradingPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Security_Type = qdata.SecurityType;
                                    info.Security = qdata.Security;
                                    info.Month = qdata.Month;
                                    info.Exchange = qdata.Exchange;
                                    info.Symbol = qdata.Symbol;
                                    // The displayed volumes are the best-level volumes.
                                    info.BidVolume = qdata.BestBidVolume.ToString();
                                    info.AskVolume = qdata.BestAskVolume.ToString();
                                    info.OpeningPrice = Util.ConvertToDisplay(symbol, qdata.OpeningPrice);
                                    info.ReferencePrice = Util.ConvertToDisplay(symbol, qdata.ReferencePrice);
                                    info.HighPrice = Util.ConvertToDisplay(symbol, qdata.HighPrice);
                                    info.LowPrice = Util.ConvertToDisplay(symbol, qdata.LowPrice);
                                    info.UpperLimitPrice = Util.ConvertToDisplay(symbol, qdata.UpperLimitPrice);
                                    info.LowerLimitPrice = Util.ConvertToDisplay(symbol, qdata.LowerLimitPrice);
                                    info.SettlementPrice = Util.ConvertToDisplay(symbol, qdata.SettlementPrice);
                                    info.YClosedPrice = Util.ConvertToDisplay(symbol, qdata.YClosedPrice);
                                    info.YTradeVolume = qdata.YTradeVolume == long.MinValue ? "0" : qdata.YTradeVolume.ToString();
                                    info.OpenInterest = qdata.OpenInterest.ToString();
                                    info.YOpenInterest = qdata.YOpenInterest.ToString();
                                    info.Color_OpeningPrice = Common.getColorType(1, qdata.OpeningPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_HighPrice = Common.getColorType(1, qdata.HighPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_LowPrice = Common.getColorType(1, qdata.LowPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_UpperLimitPrice = Common.getColorType(1, qdata.UpperLimitPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_LowerLimitPrice = Common.getColorType(1, qdata.LowerLimitPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_SettlementPrice = Common.getColorType(1, qdata.SettlementPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_YClosedPrice = Common.getColorType(1, qdata.YClosedPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                }
                            }
                            break;
                        // Options repeat the futures handling and also set CallPut and
                        // StrikePrice.
                        case 3: // option
                            {
                                QuoteDataOption qdata = (QuoteDataOption)QuoteData;
                                if (qdata.Exchange == "" || qdata.Security == "")
                                {
                                    return;
                                }
                                string symbol = qdata.Symbol;
                                string sDate = qdata.TradeDate.ToString();
                                string sTime = "";
                                try
                                {
                                    if (sDate.Length >= 8)
                                    {
                                        sDate = sDate.Substring(0, 4) + "/" + sDate.Substring(4, 2) + "/" + sDate.Substring(6, 2);
                                    }
                                    sTime = string.Format("{0:00}:{1:00}:{2:00}", qdata.FilledTime / 10000 % 100, qdata.FilledTime / 100 % 100, qdata.FilledTime % 100);
                                    var tempDateTime = DateTime.SpecifyKind(DateTime.Parse(sDate + " " + sTime), DateTimeKind.Utc);
                                    tempDateTime = tempDateTime.ToLocalTime();
                                    sDate = tempDateTime.ToShortDateString();
                                    sTime = tempDateTime.TimeOfDay.ToString();
                                }
                                catch (Exception)
                                {
                                    sTime = "";
                                }
                                string strChange = "";
                                if (qdata.Change != long.MinValue)
                                {
                                    strChange = qdata.Change < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(qdata.Symbol, Math.Abs(qdata.Change))) :
                                        qdata.Change > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(qdata.Symbol, qdata.Change)) : "";
                                }
                                string strChange_Percent = "0.00%";
                                if (qdata.Change != long.MinValue && qdata.ReferencePrice != long.MinValue)
                                {
                                    if (qdata.ReferencePrice == 0)
                                    {
                                        strChange_Percent = "-";
                                    }
                                    else
                                    {
                                        strChange_Percent = string.Format("{0:0.00}%", (double)qdata.Change / (double)qdata.ReferencePrice * 100);
                                    }
                                }
                                double TV_Bid = qdata.BidVolume + qdata.BidVolume1 + qdata.BidVolume2 + qdata.BidVolume3 + qdata.BidVolume4;
                                double TV_Ask = qdata.AskVolume + qdata.AskVolume1 + qdata.AskVolume2 + qdata.AskVolume3 + qdata.AskVolume4;
                                double Buy_Pst = TV_Bid + TV_Ask == 0 ? -1 : TV_Bid / (TV_Bid + TV_Ask);
                                var info = dataList.FirstOrDefault(s => s.Symbol == symbol);
                                if (info != null)
                                {
                                    info.Bid = qdata.Bid == 0 || qdata.Bid == long.MinValue ? "" : Util.ConvertToDisplay(symbol, qdata.Bid);
                                    info.Ask = qdata.Ask == 0 || qdata.Ask == long.MinValue ? "" : Util.ConvertToDisplay(symbol, qdata.Ask);
                                    info.TradingPrice = qdata.TradingPrice == 0 || qdata.TradingPrice == long.MinValue ? "" : Util.ConvertToDisplay(symbol, qdata.TradingPrice);
                                    info.Change = qdata.Change == 0 ? "" : strChange;
                                    info.ChangePercent = qdata.Change == 0 ? "" : strChange_Percent;
                                    if (qdata.TradeQuantity < 0)
                                    {
                                        info.TradeQuantity = "0";
                                    }
                                    else
                                    {
                                        info.TradeQuantity = qdata.TradeQuantity.ToString();
                                    }
                                    if (qdata.TradeVolume < 0)
                                    {
                                        info.TradeVolume = "0";
                                    }
                                    else
                                    {
                                        info.TradeVolume = qdata.TradeVolume.ToString();
                                    }
                                    info.Time = sTime;
                                    info.C10 = Buy_Pst;
                                    info.CallPut = qdata.CallPut;
                                    // A strike of 0 or long.MinValue is shown as empty.
                                    info.StrikePrice = qdata.StrikePrice == 0 || qdata.StrikePrice == long.MinValue ? "" : Util.ConvertToDisplay(qdata.Symbol, qdata.StrikePrice);
                                    if (qdata.OpeningPrice != 0 && qdata.HighPrice != 0 && qdata.LowPrice != 0 && qdata.TradingPrice != 0)
                                    {
                                        info.K = string.Format("{0},{1},{2},{3}", qdata.OpeningPrice, qdata.HighPrice, qdata.LowPrice, qdata.TradingPrice);
                                    }
                                    info.Color_Bid = Common.getColorType(1, qdata.BestBid, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_Ask = Common.getColorType(1, qdata.BestAsk, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_Trade = Common.getColorType(1, qdata.TradingPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_Change = Common.getColorType(0, qdata.TradingPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Security_Type = qdata.SecurityType;
                                    info.Security = qdata.Security;
                                    info.Month = qdata.Month;
                                    info.Exchange = qdata.Exchange;
                                    info.Symbol = qdata.Symbol;
                                    info.BidVolume = qdata.BestBidVolume.ToString();
                                    info.AskVolume = qdata.BestAskVolume.ToString();
                                    info.OpeningPrice = Util.ConvertToDisplay(symbol, qdata.OpeningPrice);
                                    info.ReferencePrice = Util.ConvertToDisplay(symbol, qdata.ReferencePrice);
                                    info.HighPrice = Util.ConvertToDisplay(symbol, qdata.HighPrice);
                                    info.LowPrice = Util.ConvertToDisplay(symbol, qdata.LowPrice);
                                    info.UpperLimitPrice = Util.ConvertToDisplay(symbol, qdata.UpperLimitPrice);
                                    info.LowerLimitPrice = Util.ConvertToDisplay(symbol, qdata.LowerLimitPrice);
                                    info.SettlementPrice = Util.ConvertToDisplay(symbol, qdata.SettlementPrice);
                                    info.YClosedPrice = Util.ConvertToDisplay(symbol, qdata.YClosedPrice);
                                    info.YTradeVolume = qdata.YTradeVolume == long.MinValue ? "0" : qdata.YTradeVolume.ToString();
                                    info.OpenInterest = qdata.OpenInterest.ToString();
                                    info.YOpenInterest = qdata.YOpenInterest.ToString();
                                    info.Color_OpeningPrice = Common.getColorType(1, qdata.OpeningPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_HighPrice = Common.getColorType(1, qdata.HighPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_LowPrice = Common.getColorType(1, qdata.LowPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_UpperLimitPrice = Common.getColorType(1, qdata.UpperLimitPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_LowerLimitPrice = Common.getColorType(1, qdata.LowerLimitPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_SettlementPrice = Common.getColorType(1, qdata.SettlementPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                    info.Color_YClosedPrice = Common.getColorType(1, qdata.YClosedPrice, qdata.ReferencePrice, qdata.UpperLimitPrice, qdata.LowerLimitPrice);
                                }
                            }
                            break;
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
        /// Key under which this control registered with MainControl as a hotkey host.
        /// </summary>
        public string HostID { get { return m_strHostID; } }
        /// <summary>
        /// Setting the same section again does nothing; a new section is stored and HotkeyLoaded
        /// reapplies its bindings to the column headers.
        /// </summary>
        public HotkeySection HostHotkeySection
        {
            get { return m_HotkeySection; }
            set
            {
                if (value == m_HotkeySection)
                {
                    return;
                }
                m_HotkeySection = value;
                HotkeyLoaded();
            }
        }
        /// <summary>
        /// Passes every binding in the section to HotkeyUpdate. An exception stops the loop and is
        /// logged, so later bindings are not applied.
        /// </summary>
        public void HotkeyLoaded()
        {
            if (m_HotkeySection == null)
            {
                return;
            }
            try
            {
                foreach (HotkeyObject hk in m_HotkeySection.HotkeyList)
                {
                    HotkeyUpdate(hk);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Only the buy and sell bindings matter here. They relabel columns 3 and 4, taken in
        /// collection order rather than display order, e.g. "Buy(F5)" while hotkeys are active and
        /// the plain resource text otherwise.
        /// </summary>
        public void HotkeyUpdate(HotkeyObject data)
        {
            if (m_HotkeySection == null || data == null)
            {
                return;
            }
            try
            {
                if (data.HotkeyID == "Quote.SyncOrderBuy")
                    myDataGrid.Columns[3].Header = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})", Func.GetResource("KeyTrader.Quote.k03", "Buy"), data.KeyDisplay) : Func.GetResource("KeyTrader.Quote.k03", "Buy").ToString();
                else if (data.HotkeyID == "Quote.SyncOrderSell")
                    myDataGrid.Columns[4].Header = MainControl.hotkeySetting.Activate ? string.Format("{0}({1})", Func.GetResource("KeyTrader.Quote.k04", "Sell"), data.KeyDisplay) : Func.GetResource("KeyTrader.Quote.k04", "Sell").ToString();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Framework Message Functions

        /// <summary>
        /// 接收並處理I4 Framework的控制函數
        /// </summary>
        /// <param name="sender">訊息發送者</param>
        /// <param name="MsgType">接收 訊息類別</param>
        /// <param name="MsgData">接收 訊息內容</param>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // A message on this instance's own group focuses the grid, selects row 0 if nothing is
            // selected, and publishes the symbol. ContextIdle lets pending layout and input finish
            // first.
            if (Group.ToString() == ucFocusGroup)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        if (myDataGrid.SelectedIndex < 0)
                        {
                            myDataGrid.SelectedIndex = 0;
                        }
                        myDataGrid.Focus();
                        ChangeSymbol(ucFocusGroup);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
                return;
            }
            switch (Group.ToString())
            {
                // Sent after LoadWatchList; instances that are not the watch list refresh every
                // row's mark from the shared list.
                case "KeyTrader_WatchListLoaded":
                    if (!IsWatchList)
                    {
                        try
                        {
                            foreach (var data in dataList)
                            {
                                data.InWatchList = watchList.Exists(p => p == data.Symbol);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    break;
                // Payload is "TYPE,symbol,name[,focus]", e.g. "ADD,ABC,Name,true". Missing fields
                // become "" or false; a null or empty payload is ignored.
                case "KeyTrader_EditWatchList":
                    try
                    {
                        if (MsgData == null)
                        {
                            break;
                        }
                        string strMsgData = MsgData.ToString();
                        if (strMsgData == "")
                        {
                            break;
                        }
                        string[] wlStrs = strMsgData.Split(new char[] { ',' });
                        string wlType = wlStrs.Length > 0 ? wlStrs[0] : "";
                        string symbol = wlStrs.Length > 1 ? wlStrs[1] : "";
                        string name = wlStrs.Length > 2 ? wlStrs[2] : "";
                        // Convert.ToBoolean accepts "true" or "false" in any case. Any other
                        // fourth field throws, and the whole message is logged and dropped.
                        bool bFocus = wlStrs.Length > 3 ? Convert.ToBoolean(wlStrs[3]) : false;
                        if (wlType == "ADD")
                        {
                            // ADD only does something in the watch-list instance; other instances
                            // leave their rows unchanged.
                            if (IsWatchList)
                            {
                                //下單明細.冷門查價 功能
                                if (!watchList.Exists(s => s == symbol))
                                {
                                    watchList.Add(symbol);
                                }
                                // The name from the message is replaced by the name from a symbol
                                // lookup when the lookup result has a second field.
                                string retStr = DoSymbolLookup(symbol);
                                if (retStr != null && retStr != string.Empty)
                                {
                                    string[] strs = retStr.Split(new char[] { ',' });
                                    if (strs.Length > 1)
                                    {
                                        name = strs[1];
                                    }
                                }
                                // When focus is requested: if the border shows the unfocused
                                // brush, the parent tab item is focused first. The main window's
                                // logical focus is then moved to this control, and the grid itself
                                // is focused from a queued call once that has settled.
                                if (bFocus)
                                {
                                    TabItem pTabItem = Func.TryFindLogicalParent<TabItem>(this);
                                    if (pTabItem != null)
                                    {
                                        if (BorderFocus.BorderBrush == Brushes.Transparent)
                                        {
                                            pTabItem.Focus();
                                        }
                                    }
                                    MainControl.m_TabSelected = null;
                                    FocusManager.SetFocusedElement(Application.Current.MainWindow, this);
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            if (myDataGrid.SelectedIndex < 0)
                                            {
                                                myDataGrid.SelectedIndex = 0;
                                            }
                                            myDataGrid.Focus();
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                                // A new row is added in a queued call. SaveWatchList runs right
                                // away, which is fine because it writes from watchList, already
                                // holding the symbol.
                                var data = dataList.FirstOrDefault(s => s.Symbol == symbol);
                                if (data == null)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            var dataitem = new Data(symbol, name, "", "", "", "", "", "", "", "", -1, "", "", "", IsWatchList, Visibility.Hidden);
                                            dataitem.dataobj = dataitem;    //for DataGrid DataTemplate
                                            dataitem.Symbol = symbol;       //for DataGrid DataTemplate
                                            dataList.Add(dataitem);
                                            DoSubSymbol(symbol);
                                            // The new row is selected so the user sees the symbol
                                            // just added.
                                            myDataGrid.SelectedIndex = dataList.Count - 1;
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                    SaveWatchList();
                                }
                                else
                                {
                                    // An existing symbol is only selected, so adding a duplicate
                                    // never creates a second row.
                                    int index = dataList.IndexOf(data);
                                    myDataGrid.SelectedIndex = index;
                                }
                                myDataGrid.UpdateLayout();
                                if (myDataGrid.SelectedItem != null)
                                {
                                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
                                }
                            }
                        }
                        else if (wlType == "DELETE")
                        {
                            // In the watch-list instance, DELETE removes the symbol from the
                            // shared list, then unsubscribes and removes its row in a queued call.
                            // The file is saved only when a row was found.
                            if (IsWatchList)
                            {
                                watchList.Remove(symbol);
                                var data = dataList.FirstOrDefault(s => s.Symbol == symbol);
                                if (data != null)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            DoUnSubSymbol(symbol);
                                            dataList.Remove(data);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                    SaveWatchList();
                                }
                            }
                            else
                            {
                                // Other instances only clear the watch-list mark on their matching
                                // row.
                                var data = dataList.FirstOrDefault(s => s.Symbol == symbol);
                                if (data != null)
                                {
                                    data.InWatchList = false;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    break;
            }
        }

        /// <summary>
        /// 商品查詢
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public string DoSymbolLookup(string symbol)
        {
            // Asks the API for matches; the first argument is passed as 0. An empty result, or a
            // first entry containing "(null)" in any case, returns string.Empty.
            var arrSymbols = QuoteAPI.SymbolLookup(0, symbol);
            Func.SystemLogger(LogStatus.DEBUG, this, "[Quote.DoSymbolLookup] SymbolLookup Symbol=" + symbol + " Result=" + string.Join(",", arrSymbols));
            if (arrSymbols.Count() == 0 || arrSymbols[0].ToLower().Contains("(null)"))
            {
                return string.Empty;
            }
            // Returns the first entry of the form "symbol,...", such as "ABC,Name". It is null
            // when no entry starts that way, and callers test for both null and empty.
            return arrSymbols.FirstOrDefault(t => t.StartsWith(symbol + ","));
        }
        #endregion

        #region Controls Events
        private void Bid_Btn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Ask_Btn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Stores the level-one ID, resets the saved path to it alone, and loads level two. Setting
        /// an item there raises comboBox2_SelectionChanged, which continues the cascade.
        /// </summary>
        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox1.SelectedItem as ClassificationData; 
                if (cd != null && cd.ID != "")
                {
                    m_strClassification = cd.ID;
                    // The four empty slots keep the saved path at five fields, so the constructor
                    // can still read three parts.
                    DefaultSymbolClassType = string.Format("{0},,,,", m_strClassification);
                    Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);
                    LoadSymbolClassification(m_strClassification, "", "", "", "");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the level-two ID, saves the path with levels three to five cleared, and loads
        /// level three.
        /// </summary>
        private void comboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox2.SelectedItem as ClassificationData;
                if (cd != null && cd.ID != "")
                {
                    m_strCombo2Selected = cd.ID;
                    DefaultSymbolClassType = string.Format("{0},{1},,,", m_strClassification, m_strCombo2Selected);
                    Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);
                    LoadSymbolClassification(m_strClassification, m_strCombo2Selected, "", "", "");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the level-three ID. A result starting "TC." is a symbol list, shown directly with
        /// levels four and five hidden; any other result is the next classification level.
        /// </summary>
        private void comboBox3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox3.SelectedItem as ClassificationData;
                if (cd != null && cd.ID != "")
                {
                    m_strCombo3Selected = cd.ID;
                    DefaultSymbolClassType = string.Format("{0},{1},{2},,", m_strClassification, m_strCombo2Selected, m_strCombo3Selected);
                    Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);
                    string ss = QuoteAPI.GetSymbolClassifications(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, "", "");
                    if (ss.StartsWith("TC."))
                    {
                        ShowSymbols(ss);
                        // With the symbols found at this level, the deeper combo boxes are emptied
                        // and collapsed.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            comboBox4Data.Clear();
                            comboBox4.Visibility = Visibility.Collapsed;
                            comboBox5Data.Clear();
                            comboBox5.Visibility = Visibility.Collapsed;
                        }));
                    }
                    else
                    {
                        // A further level exists, so comboBox4 is shown before its items arrive.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            comboBox4.Visibility = Visibility.Visible;
                        }));
                        LoadSymbolClassification(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, "", "");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Like level three, one level down: a "TC." result shows symbols and hides comboBox5;
        /// otherwise comboBox5 is shown and filled.
        /// </summary>
        private void comboBox4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox4.SelectedItem as ClassificationData;
                if (cd != null && cd.ID != "")
                {
                    m_strCombo4Selected = cd.ID;
                    DefaultSymbolClassType = string.Format("{0},{1},{2},{3},", m_strClassification, m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected);
                    Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);
                    string ss = QuoteAPI.GetSymbolClassifications(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected, "");
                    if (ss.StartsWith("TC."))
                    {
                        ShowSymbols(ss);
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            comboBox4.Visibility = Visibility.Visible;
                            comboBox5Data.Clear();
                            comboBox5.Visibility = Visibility.Collapsed;

                        }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            comboBox5.Visibility = Visibility.Visible;
                        }));
                        LoadSymbolClassification(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The deepest level. Only a "TC." result is acted on, by showing its symbols from a worker
        /// thread; ShowSymbols sends its grid work back through the Dispatcher.
        /// </summary>
        private void comboBox5_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ClassificationData cd = comboBox5.SelectedItem as ClassificationData;
                if (cd != null && cd.ID != "")
                {
                    m_strCombo5Selected = cd.ID;
                    DefaultSymbolClassType = string.Format("{0},{1},{2},{3},{4}", m_strClassification, m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected, m_strCombo5Selected);
                    Func.SetAppCommonProperty("KeyTrader.Quote.DefaultSymbolClassType", DefaultSymbolClassType);
                    string ss = QuoteAPI.GetSymbolClassifications(m_strClassification, m_strCombo2Selected, m_strCombo3Selected, m_strCombo4Selected, m_strCombo5Selected);
                    if (ss.StartsWith("TC."))
                    {
                        Thread th = new Thread(new ThreadStart(() =>
                        {
                            ShowSymbols(ss);
                        }));
                        th.SetApartmentState(ApartmentState.MTA);
                        th.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Subscription
        /// <summary>
        /// 搜尋/讀取 所有 SYMBOL
        /// </summary>
        private void LoadSymbolClassification(string strKey1, string strKey2, string strKey3, string strKey4, string strKey5)
        {
            // Fetches the items under the given path. The first empty key decides which combo box
            // is filled, e.g. ("X","","","","") fills comboBox2 using classificationFilter[1].
            // Nothing is filled when all five keys are set.
            string s = QuoteAPI.GetSymbolClassifications(strKey1, strKey2, strKey3, strKey4, strKey5);
            Func.SystemLogger(LogStatus.DEBUG, this, "GetSymbolClassifications return = " + s);
            // Entries are separated by '|'.
            string[] ss = s.Split(new char[] { '|' });
            try
            {
                string filter = "";
                if (strKey1 == "")
                {
                    if (classificationFilter.Count > 0)
                    {
                        filter = classificationFilter[0];
                    }
                    UpdateComboBoxData(ss, m_strClassification, filter, comboBox1, comboBox1Data);
                }
                else if (strKey2 == "")
                {
                    if (classificationFilter.Count > 1)
                    {
                        filter = classificationFilter[1];
                    }
                    UpdateComboBoxData(ss, m_strCombo2Selected, filter, comboBox2, comboBox2Data);
                }
                else if (strKey3 == "")
                {
                    if (classificationFilter.Count > 2)
                    {
                        filter = classificationFilter[2];
                    }
                    UpdateComboBoxData(ss, m_strCombo3Selected, filter, comboBox3, comboBox3Data);
                }
                else if (strKey4 == "")
                {
                    if (classificationFilter.Count > 3)
                    {
                        filter = classificationFilter[3];
                    }
                    UpdateComboBoxData(ss, m_strCombo4Selected, filter, comboBox4, comboBox4Data);
                }
                else if (strKey5 == "")
                {
                    if (classificationFilter.Count > 4)
                    {
                        filter = classificationFilter[4];
                    }
                    UpdateComboBoxData(ss, m_strCombo5Selected, filter, comboBox5, comboBox5Data);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds one combo box on the UI thread from "id,name" entries. It then selects the item
        /// with the last ID, or index 0. That selection raises the box's SelectionChanged, which
        /// loads the next level.
        /// </summary>
        private void UpdateComboBoxData(string[] ss, string strLastSelected, string strFilter, ComboBox comboBox, ObservableCollection<ClassificationData> comboData)
        {
            if (comboBox == null || comboData == null)
            {
                return;
            }
            // Callers can be on the API's event thread, so the change to the bound collection is
            // queued onto the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    comboData.Clear();
                    for (int i = 0; i < ss.Length; i++)
                    {
                        string s = ss[i];
                        // An entry without a comma uses the whole text as both ID and name; empty
                        // entries are skipped.
                        string[] sss = s.Split(new char[] { ',' });
                        if (s == "")
                        {
                            continue;
                        }
                        string id = "";
                        string name = "";
                        if (sss.Length > 1)
                        {
                            id = sss[0];
                            name = sss[1];
                        }
                        else
                        {
                            id = s;
                            name = s;
                        }
                        // With a filter set, only the item whose ID equals it is kept; if none
                        // matches the box stays empty.
                        if (strFilter == "" || (strFilter != "" && id == strFilter))
                        {
                            ClassificationData co;
                            // IDs "Call" and "Put", compared without case, get localized display
                            // names; the ID itself is kept for lookups.
                            if (string.Equals(id, "Call", StringComparison.CurrentCultureIgnoreCase))
                            {
                                co = new ClassificationData(id, Func.GetResource("KeyTrader.Quote.s01", "Call").ToString());
                            }
                            else if (string.Equals(id, "Put", StringComparison.CurrentCultureIgnoreCase))
                            {
                                co = new ClassificationData(id, Func.GetResource("KeyTrader.Quote.s02", "Put").ToString());
                            }
                            else
                            {
                                co = new ClassificationData(id, name);
                            }
                            comboData.Add(co);
                        }
                    }
                    // After Clear the selection is gone, so this assignment counts as a change and
                    // triggers the next level's load.
                    var last = comboData.Where(m => m.ID == strLastSelected).FirstOrDefault();
                    if (last == null)
                    {
                        comboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        comboBox.SelectedIndex = comboData.IndexOf(last);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Replaces every row with the symbols in a '|'-separated list and subscribes them. The
        /// first row is selected and published only when the control is visible.
        /// </summary>
        private void ShowSymbols(string s)
        {
            string[] symbol_lists = s.Split(new char[] { '|' });
            // Old subscriptions are dropped before the rows are cleared, since the quotes for
            // removed rows would have nowhere to go.
            UnsubscribeAll();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    dataList.Clear();
                    for (int i = 0; i < symbol_lists.Length; i++)
                    {
                        // Each entry needs at least "symbol,name". An entry without a comma throws
                        // on ss[1], which stops the rebuild with the rows added so far and skips
                        // SubscribeAll.
                        string[] ss = symbol_lists[i].Split(new char[] { ',' }); // Symbol, ShortName, LongName
                        string symbol = ss[0];
                        string name = ss[1];
                        // New rows show the watch-list mark when the shared list already holds the
                        // symbol.
                        bool bWatchList = watchList.Exists(p => p == symbol);
                        var data = new Data(symbol, name, "", "", "", "", "", "", "", "", -1, "", "", "", bWatchList, Visibility.Hidden);
                        // The row refers to itself through dataobj, and Symbol is set again, as
                        // the grid's data templates expect.
                        data.dataobj = data;    //for DataGrid DataTemplate
                        data.Symbol = symbol;   //for DataGrid DataTemplate
                        dataList.Add(data);
                    }
                    if (dataList.Count == 0)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "ShowSymbols: " + symbol_lists + "watchListCount=" + watchList.Count);
                    }
                    // Subscribing only after all rows exist means every quote has a row to land
                    // in.
                    SubscribeAll();
                    if (this.IsVisible && myDataGrid.Items.Count > 0)
                    {
                        myDataGrid.SelectedIndex = 0;
                        ChangeSymbol("ShowSymbols");
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// 自選商品檔
        /// </summary>
        private void ShowWatchListSymbols()
        {
            // Rebuilds the rows from the shared watch list. Each symbol is checked with
            // DoSymbolLookup on the UI thread, and only symbols the API returns are shown.
            UnsubscribeAll();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    dataList.Clear();
                    foreach (var symbol in watchList)
                    {
                        string retStr = DoSymbolLookup(symbol);
                        if (retStr != null && retStr != string.Empty)
                        {
                            string[] strs = retStr.Split(new char[] { ',' });
                            // The lookup result must start with the same symbol and carry a name;
                            // other symbols stay in the list but get no row.
                            if (strs.Length > 1 && strs[0] == symbol)
                            {
                                var name = strs.Length > 1 ? strs[1] : "";
                                var dataitem = new Data(symbol, name, "", "", "", "", "", "", "", "", -1, "", "", "", IsWatchList, Visibility.Hidden);
                                dataitem.dataobj = dataitem;    //for DataGrid DataTemplate
                                dataitem.Symbol = symbol;       //for DataGrid DataTemplate
                                dataList.Add(dataitem);
                            }
                        }
                    }
                    if (dataList.Count == 0)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "ShowWatchListSymbolswatchListCount=" + watchList.Count);
                    }
                    SubscribeAll();
                    // Unlike ShowSymbols, the first row is selected and published even when the
                    // control is hidden.
                    if (myDataGrid.Items.Count > 0)
                    {
                        myDataGrid.SelectedIndex = 0;
                        ChangeSymbol("ShowWatchListSymbols");
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Subscribes one symbol once. It does nothing for an empty symbol, before the API exists,
        /// or while the control is hidden.
        /// </summary>
        private void DoSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null || !this.IsVisible)
            {
                return;
            }
            if (subscribeList.Contains(symbol))
            {
                return;
            }
            subscribeList.Add(symbol);
            QuoteAPI.SubSymbol(1, symbol);
        }

        /// <summary>
        /// Unsubscribes only symbols this instance recorded as subscribed, so a symbol subscribed
        /// elsewhere is left alone.
        /// </summary>
        private void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
            {
                return;
            }
            if (!subscribeList.Contains(symbol))
            {
                return;
            }
            subscribeList.Remove(symbol);
            QuoteAPI.UnSubSymbol(1, symbol);
            Func.SystemLogger(LogStatus.DEBUG, this, "......UNSUB " + symbol);
        }

        /// <summary>
        /// While visible, collects the distinct non-empty row symbols on the UI thread. A worker
        /// thread then records and subscribes each one, keeping the calls off the UI thread.
        /// </summary>
        private void SubscribeAll()
        {
            if (!this.IsVisible)
            {
                return;
            }
            var tempList = new List<string>();
            foreach (var data in dataList)
            {
                if (data == null || data.Symbol == "")
                {
                    continue;
                }
                if (!tempList.Contains(data.Symbol))
                {
                    tempList.Add(data.Symbol);
                }
            }
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    foreach (var symbol in tempList)
                    {
                        subscribeList.Add(symbol);
                        Func.SystemLogger(LogStatus.DEBUG, this, "......ALLSUB " + symbol);
                        QuoteAPI.SubSymbol(1, symbol);
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            })).Start();
        }

        /// <summary>
        /// Works from a copy and clears the list first, so subscribeList is empty even if an API
        /// call throws midway.
        /// </summary>
        private void UnsubscribeAll()
        {
            var tempList = new List<string>(subscribeList);
            subscribeList.Clear();
            try
            {
                foreach (var symbol in tempList)
                {
                    if (symbol != null && symbol != "")
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "......ALLUNSUB " + symbol);
                        QuoteAPI.UnSubSymbol(1, symbol);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Context Menu
        /// <summary>
        /// 內容快顯功能表建構函式
        /// </summary>
        /// <returns></returns>
        public ContextMenu CreateContentMenu()
        {
            // Builds the grid's menu: freeze/release column, column settings and technical chart.
            // Their Tag values 1, 2 and 4 select the branch in MenuItem_Click.
            ContextMenu Menu = new ContextMenu();

            MenuItem menuItem = new MenuItem();
            // This header is set again each time the menu opens, switching between freeze and
            // release.
            menuItem.Header = Func.GetResource("KeyTrader.ContextMenu.k01", "").ToString();
            menuItem.Tag = 1;
            menuItem.FontSize = 14;
            menuItem.Click += new RoutedEventHandler(MenuItem_Click);
            Menu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = Func.GetResource("KeyTrader.ContextMenu.k03", "Column Setting").ToString();
            menuItem.Tag = 2;
            menuItem.FontSize = 14;
            menuItem.Click += new RoutedEventHandler(MenuItem_Click);
            Menu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = Func.GetResource("KeyTrader.ContextMenu.k05", "TechChart").ToString();
            menuItem.Tag = 4;
            menuItem.FontSize = 14;
            menuItem.Click += new RoutedEventHandler(MenuItem_Click);
            Menu.Items.Add(menuItem);

            return Menu;

        }

        /// <summary>
        /// 內容快顯功能表點擊之處理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The menu item's Tag picks the action; the values are set in CreateContentMenu.
                int itemIndex = int.Parse((sender as MenuItem).Tag.ToString());
                switch (itemIndex)
                {
                    case 1:
                        // Toggles freezing. With columns frozen, the index is reset so the count
                        // becomes 0. Otherwise a right-click on display index 2 freezes 3 columns,
                        // and with no right-clicked column the count is 0.
                        if (myDataGrid.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                        break;
                    case 2:
                        ShowSettingWindow();
                        break;
                    case 4:
                        // Uses the right-clicked row if one was recorded, otherwise the selected
                        // row.
                        if (m_strTargetSymbol == string.Empty)
                        {
                            var data = myDataGrid.SelectedItem as Data;
                            if (data != null)
                            {
                                m_strTargetName = data.SecurityName;
                                m_strTargetSymbol = data.Symbol;
                            }
                        }
                        ShowTechWindow(m_strTargetSymbol);
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 報價 欄位顯示 Setting
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                // Opens the modal column dialog. On OK, each text or template column is shown or
                // collapsed according to the checked entry whose name equals its header text, and
                // the layout is saved.
                ColumnSettingWindow columnSettingWindow = new ColumnSettingWindow(myDataGrid);
                columnSettingWindow.ShowDialog();
                if (columnSettingWindow.DialogResult != null && (bool)columnSettingWindow.DialogResult == true)
                {
                    foreach (var col in myDataGrid.Columns)
                    {
                        var tcol = col as DataGridTextColumn;
                        if (tcol != null)
                        {
                            foreach (var c in ColumnSettingWindow.colDatas)
                            {
                                if (tcol.Header.ToString() == c.Name)
                                {
                                    tcol.Visibility = c.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                else if (tcol.Header.ToString() == "" && c.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    // A column with an empty header is matched to the entry whose
                                    // name equals the localized "K-Bar" resource.
                                    tcol.Visibility = c.Check ? Visibility.Visible : Visibility.Collapsed; ;
                                    break;
                                }
                            }
                        }
                        var tcolt = col as DataGridTemplateColumn;
                        if (tcolt != null)
                        {
                            foreach (var c in ColumnSettingWindow.colDatas)
                            {
                                if (tcolt.Header.ToString() == c.Name)
                                {
                                    tcolt.Visibility = c.Check ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                                else if (tcolt.Header.ToString() == "" && c.Name == Func.GetResource("Quote.k19", "K-Bar").ToString())
                                {
                                    tcolt.Visibility = c.Check ? Visibility.Visible : Visibility.Collapsed; ;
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
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 報價 欄位設定 儲存
        /// </summary>
        private void SaveColumnSetting()
        {
            try
            {
                // Writes two comma lists in Columns collection order: 1 or 0 for visibility, and
                // each column's DisplayIndex. Three columns with the middle hidden and the first
                // two swapped give "1,0,1" and "1,0,2".
                List<int> colVisible = new List<int>();
                List<int> colIndex = new List<int>();
                foreach (var col in myDataGrid.Columns)
                {
                    var tcol = col as DataGridTextColumn;
                    if (tcol != null)
                    {
                        colVisible.Add(tcol.Visibility == Visibility.Visible ? 1 : 0);
                        colIndex.Add(tcol.DisplayIndex);
                    }
                    else
                    {
                        var tcolt = col as DataGridTemplateColumn;
                        if (tcolt != null)
                        {
                            colVisible.Add(tcolt.Visibility == Visibility.Visible ? 1 : 0);
                            colIndex.Add(tcolt.DisplayIndex);
                        }
                    }
                }
                // A Tag string adds "." and the tag to the property keys, so differently tagged
                // grids keep separate layouts.
                string sc = string.IsNullOrEmpty(Tag as string) ? string.Empty : "." + Tag.ToString();
                Func.SetAppCommonProperty("KeyTrader.Quote.ColumnVisible" + sc, string.Join(",", colVisible.ToArray()));
                Func.SetAppCommonProperty("KeyTrader.Quote.ColumnIndex" + sc, string.Join(",", colIndex.ToArray()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 報價 欄位設定 回復
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                // Reads the tagged keys, falling back to the untagged values when a tagged key is
                // missing.
                string sc = (Tag == null || Tag.ToString() == "") ? "" : "." + Tag.ToString();
                string props = Func.GetAppCommonProperty("KeyTrader.Quote.ColumnVisible", "").ToString();
                string scols = Func.GetAppCommonProperty("KeyTrader.Quote.ColumnVisible" + sc, props).ToString();
                string props9 = Func.GetAppCommonProperty("KeyTrader.Quote.ColumnIndex", "").ToString();
                string scols9 = Func.GetAppCommonProperty("KeyTrader.Quote.ColumnIndex" + sc, props9).ToString();
                if (scols != "")
                {
                    string[] aa = scols.Split(new char[] { ',' });
                    var bb = new List<string>(aa);
                    // A saved list shorter than the grid is padded. Saved "1,0,1" on a 5-column
                    // grid adds "0","0" to visibility and ",3,4" to the order, so new columns
                    // start hidden at the end.
                    if (bb.Count < myDataGrid.Columns.Count)
                    {
                        for (int i = 1; i <= myDataGrid.Columns.Count - aa.Length; i++)
                        {
                            bb.Add("0");
                            scols9 += "," + (aa.Length - 1 + i).ToString();
                        }
                    }
                    foreach (var col in myDataGrid.Columns)
                    {
                        var tcol = col as DataGridTextColumn;
                        if (tcol != null)
                        {
                            int index = myDataGrid.Columns.IndexOf(tcol);
                            if (bb.Count > index)
                            {
                                // "0" collapses a column and any other value shows it; columns
                                // beyond the list keep their XAML visibility.
                                if (bb[index] == "0")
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
                            var tcolt = col as DataGridTemplateColumn;
                            if (tcolt != null)
                            {
                                int index = myDataGrid.Columns.IndexOf(tcolt);
                                if (bb.Count > index)
                                {
                                    tcolt.Visibility = bb[index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                if (scols9 != "")
                {
                    // The saved list gives each column's display index; it is inverted into a
                    // column per display slot. Saved "2,0,1" gives slot 0 to column 1, slot 1 to
                    // column 2 and slot 2 to column 0.
                    string[] aa9 = scols9.Split(new char[] { ',' });
                    int[] nn9 = new int[aa9.Length];
                    for (int i = 0; i < aa9.Length; i++)
                    {
                        nn9[int.Parse(aa9[i])] = i;
                    }
                    // The change handler is detached while indexes are set; otherwise each
                    // assignment would save a half-restored layout over the stored one.
                    myDataGrid.ColumnDisplayIndexChanged -= new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                    for (int i = 0; i < nn9.Length; i++)
                    {
                        myDataGrid.Columns[nn9[i]].DisplayIndex = i;
                    }
                    myDataGrid.ColumnDisplayIndexChanged += new EventHandler<DataGridColumnEventArgs>(myDataGrid_ColumnDisplayIndexChanged);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 報價 欄位位置 儲存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnSetting();
        }

        /// <summary>
        /// 右鍵選單處理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to the nearest cell or column header; a click on
            // neither returns without change.
            DependencyObject source = (DependencyObject)e.OriginalSource;
            while (source != null && !(source is DataGridCell) && !(source is DataGridColumnHeader))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            if (source == null)
            {
                return;
            }
            if (source is DataGridColumnHeader)
            {
                var DataGridCol = source as DataGridColumnHeader;
                // On a header, only the freeze target is recorded.
                frozenColumnIndex = DataGridCol.DisplayIndex;
            }
            else if (source is DataGridCell)
            {
                var DataGridCell = source as DataGridCell;
                // On a cell, the column's display index becomes the freeze target and the row's
                // item becomes the target symbol.
                frozenColumnIndex = DataGridCell.Column.DisplayIndex;

                while (source != null && !(source is DataGridRow))
                {
                    source = VisualTreeHelper.GetParent(source);
                }
                DataGridRow row = source as DataGridRow;
                if (row != null)
                {
                    // The row's position in the grid is used as an index into dataList.
                    int index = FindRowIndex(row);
                    if (index >= 0 && index < dataList.Count)
                    {
                        var item = dataList[index];
                        if (item != null)
                        {
                            m_strTargetName = item.SecurityName;
                            m_strTargetSymbol = item.Symbol;
                        }
                    }
                }
            }
        }

        private int FindRowIndex(DataGridRow row)
        {
            // Asks the grid that generated the row for the row's item index.
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        /// <summary>
        /// 右鍵選單開啟
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Relabels the first menu item to match whether columns are frozen right now.
            if (sender is DataGrid)
            {
                if (myDataGrid.FrozenColumnCount > 0)
                    ((myDataGrid.ContextMenu.Items[0]) as MenuItem).Header = Func.GetResource("KeyTrader.ContextMenu.k02", "Release Column").ToString();
                else
                    ((myDataGrid.ContextMenu.Items[0]) as MenuItem).Header = Func.GetResource("KeyTrader.ContextMenu.k01", "Freeze Column").ToString();
            }
        }

        /// <summary>
        /// 傳送 Framework Message --> 異動相關聯的物件商品ID
        /// </summary>
        /// <param name="key"></param>
        /// <param name="side"></param>
        /// <param name="priceType"></param>
        private void ChangeSymbol(string key, string side = "1", string priceType = "TradingPrice")
        {
            // Publishes the selected row as an I4_ChangeSymbol message with symbol, name, side and
            // a price chosen by priceType. With no selection nothing is sent.
            Func.SystemLogger(LogStatus.DEBUG, this, "[" + Tag + "::ChangeSymbol] [" + key + "]");
            try
            {
                var data = myDataGrid.SelectedItem as Data;
                if (data != null)
                {
                    //送出至一個行情畫面
                    TCoreAPI.DataObject dataobj = new TCoreAPI.DataObject();
                    dataobj.Symbol = data.Symbol;
                    dataobj.SecurityName = data.SecurityName;
                    dataobj.Side = side;
                    // Fixed price types copy one displayed field. All calls in this control use
                    // the default, TradingPrice.
                    switch (priceType)
                    {
                        case "Bid":
                            dataobj.Price = data.Bid;
                            break;
                        case "Ask":
                            dataobj.Price = data.Ask;
                            break;
                        case "High":
                            dataobj.Price = data.HighPrice;
                            break;
                        case "Low":
                            dataobj.Price = data.LowPrice;
                            break;
                        case "UpperLimit":
                            dataobj.Price = data.UpperLimitPrice;
                            break;
                        case "LowerLimit":
                            dataobj.Price = data.LowerLimitPrice;
                            break;
                        case "TradingPrice":
                            try
                            {
                                string price = "";
                                bool bDone = false;

                                #region KeyUpValuePrice
                                double xValue;
                                var dgc = myDataGrid.CurrentCell;
                                var dgc2 = myDataGrid.CurrentCell;
                                // With no current cell, or a header containing 量, the price falls
                                // back to the row's TradingPrice.
                                if (dgc2.Column == null || !string.IsNullOrWhiteSpace(dgc2.Column.Header.ToString())
                                    && dgc2.Column.Header.ToString().IndexOf("量") > -1)
                                {
                                    bDone = true;
                                }
                                else if (dgc.Column is DataGridBoundColumn)
                                {
                                    // Reads the cell's bound value by applying the column's
                                    // binding to a throwaway element's Tag. Clicking a Bid cell
                                    // showing "101.5" sends 101.5.
                                    FrameworkElement feF13Value = new FrameworkElement() { DataContext = dgc.Item };
                                    BindingOperations.SetBinding(feF13Value, FrameworkElement.TagProperty, (dgc.Column as DataGridBoundColumn).Binding);
                                    price = feF13Value.Tag.ToString();
                                    if (!double.TryParse(price, out xValue))
                                    {
                                        price = "";
                                    }
                                }
                                #endregion

                                if (string.IsNullOrWhiteSpace(price))
                                {
                                    bDone = true;
                                }
                                // A non-numeric cell (such as the name) or a template column
                                // leaves price empty, so the last traded price is sent.
                                if (bDone)
                                {
                                    price = data.TradingPrice;
                                }
                                dataobj.Price = price;
                            }
                            catch (Exception ex)
                            {
                                // The log entry includes the line number from the exception's
                                // first stack frame, when debug symbols supply it.
                                int line = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + priceType + " " + line + " " + ex.StackTrace);
                            }
                            break;
                        default:
                            break;
                    }
                    // Other components that follow the current symbol receive it through the
                    // I4_ChangeSymbol group.
                    Func.SendMessage(this, MessageType.Data, dataobj, DispatcherPriority.Normal, "I4_ChangeSymbol");
                }
            }
            catch (Exception ex)
            {
                int line = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + priceType + " " + line + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// 欄位點擊之處理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Focuses the grid, then finds the cell under the pointer; a click outside any
                // cell does nothing.
                myDataGrid.Focus(); // Focus when mouse click
                var cell = TreeHelper.TryFindFromPoint<System.Windows.Controls.DataGridCell>((UIElement)sender, e.GetPosition(myDataGrid));
                if (cell == null)
                {
                    return;
                }
                #region Fav ToggleButton
                // The Fav column is recognized by its localized header text; clicking it toggles
                // the row's watch-list membership.
                if (cell.Column.Header.ToString() == Func.GetResource("KeyTrader.Quote.k34", null).ToString())    // Fav
                {
                    var row = TreeHelper.TryFindFromPoint<System.Windows.Controls.DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
                    if (row == null)
                    {
                        return;
                    }

                    var data = row.DataContext as Data;
                    if (data == null)
                    {
                        return;
                    }

                    // Type 0 means toggle, so a marked row is removed and an unmarked one added.
                    EditWatchList(0, data);
                }
                #endregion
                else
                {
                    // Clicking any other cell publishes the symbol, using the clicked cell's value
                    // as price when it is numeric.
                    ChangeSymbol("myDataGrid_MouseLeftButtonUp");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 欄位雙擊開快速新單
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the order box for the selected row, with the price picked as in
                // ChangeSymbol: the clicked cell's numeric value, or TradingPrice for headers
                // containing 量 or non-numeric cells.
                bool isNotAbovePrice = false;

                int rowIndex = myDataGrid.SelectedIndex;

                double xValue;
                var dgc = myDataGrid.CurrentCell;
                string price = "";
                #region 非成交量以外欄位取值
                if (myDataGrid.CurrentCell.Column.Header.ToString().IndexOf("量") <= -1)
                {
                    if (dgc.Column is DataGridBoundColumn)
                    {
                        System.Windows.FrameworkElement feF13Value = new System.Windows.FrameworkElement() { DataContext = dgc.Item };
                        System.Windows.Data.BindingOperations.SetBinding(feF13Value, System.Windows.FrameworkElement.TagProperty, (dgc.Column as System.Windows.Controls.DataGridBoundColumn).Binding);
                        price = feF13Value.Tag.ToString();
                        if (!double.TryParse(price, out xValue))
                        {
                            price = "";
                        }
                    }
                    if (string.IsNullOrWhiteSpace(price))
                    {
                        isNotAbovePrice = true;
                    }
                }
                else
                {
                    isNotAbovePrice = true;
                }
                #endregion

                // A negative index means no row is selected, and no window opens.
                if (rowIndex >= 0)
                {
                    var data = myDataGrid.SelectedItem as Data;
                    if (isNotAbovePrice)
                    {
                        price = data.TradingPrice;   // 現價交易
                    }
                    if (data == null)
                    {
                        return;
                    }
                    // Type 2, quantity 1 and side 1 are passed straight to KBOrderBox.SetData.
                    ShowOrderBoxWindow(2, data.Symbol, data.SecurityName, 1, 1, price);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Popup Window
        /// <summary>
        /// 快速新單視窗
        /// </summary>
        /// <param name="type"></param>
        /// <param name="symbol"></param>
        /// <param name="symbolName"></param>
        /// <param name="qty"></param>
        /// <param name="side"></param>
        /// <param name="price"></param>
        public void ShowOrderBoxWindow(int type, string symbol, string symbolName, int qty = 1, int side = 1, string price = "")
        {
            try
            {
                // Creates the shared window and its KBOrderBox on first use, owned by the main
                // window and centred on screen. Later calls reuse it, putting a new KBOrderBox in
                // if its content was replaced.
                KBOrderBox myOrderBox = null;
                if (win_OrderBox1 == null)
                {
                    myOrderBox = new KBOrderBox();
                    myOrderBox.bPopupOrderBox = true;
                    win_OrderBox1 = new OrderBoxWindow();
                    win_OrderBox1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win_OrderBox1.ShowInTaskbar = true;
                    win_OrderBox1.Icon = Application.Current.MainWindow.Icon;
                    win_OrderBox1.Content = myOrderBox;
                    win_OrderBox1.Owner = Application.Current.MainWindow;
                    myOrderBox.FontSize = this.FontSize;
                }
                else
                {
                    myOrderBox = win_OrderBox1.Content as KBOrderBox;
                    if (myOrderBox == null)
                    {
                        myOrderBox = new KBOrderBox();
                        win_OrderBox1.Content = myOrderBox;
                    }
                }
                myOrderBox.Background = Brushes.LightGray;
                win_OrderBox1.Owner = Application.Current.MainWindow;
                // Show also works on a window that was hidden, and a minimized window is restored
                // before activation.
                win_OrderBox1.Show();
                if (win_OrderBox1.WindowState == WindowState.Minimized)
                {
                    win_OrderBox1.WindowState = WindowState.Normal;
                }
                win_OrderBox1.Activate();
                // Turning Topmost on and then off brings the window to the front without leaving
                // it above every other window.
                win_OrderBox1.Topmost = true;
                if (symbol != "")
                {
                    // An empty symbol only brings the window up, leaving its current order data
                    // unchanged.
                    myOrderBox.SetData(true, type, symbol, symbolName, qty, side, price);
                }
                myOrderBox.IsPopupWindow(true);
                myOrderBox.SetDefaultFocus();
                win_OrderBox1.Topmost = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region WatchList
        private void LoadWatchList()
        {
            try
            {
                // Reads one symbol per line from watchlist.ini under the user root path. Symbols
                // the API recognizes, without duplicates, replace the shared list, and
                // WatchListLoaded is then broadcast to every instance.
                var strFile = Prop.AppUsersRootPath + "watchlist.ini";
                if (!File.Exists(strFile))
                {
                    return;
                }
                using (StreamReader sr = File.OpenText(strFile))
                {
                    // The list is cleared only once the file has opened; with no file, the
                    // existing entries are kept.
                    watchList.Clear();
                    string s = String.Empty;
                    while ((s = sr.ReadLine()) != null)
                    {
                        // The same "(null)" test as DoSymbolLookup drops symbols the API does not
                        // know.
                        var arrSymbols = QuoteAPI.SymbolLookup(0, s);
                        Func.SystemLogger(LogStatus.DEBUG, this, "[Quote.LoadWatchList] SymbolLookup Symbol=" + s + " Result=" + string.Join(",", arrSymbols));
                        if (arrSymbols.Count() != 0 && !arrSymbols[0].ToLower().Contains("(null)")
                            && !watchList.Contains(s))
                        {
                            watchList.Add(s);
                        }
                    }
                }
                Func.SendMessage(this, MessageType.Data, 0, "KeyTrader_WatchListLoaded");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SaveWatchList()
        {
            // Only the watch-list instance writes the file. File.CreateText replaces the old
            // contents with the current list, one symbol per line.
            if (IsWatchList)
            {
                try
                {
                    using (StreamWriter sw = File.CreateText(Prop.AppUsersRootPath + "watchlist.ini"))
                    {
                        sw.Write(string.Empty);
                        foreach (string s in watchList)
                        {
                            sw.WriteLine(s);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        private void EditWatchList(int type = 0, Data data = null)
        {
            // Uses the given row, or the selected row when none is passed. Type 1 only adds, type
            // 2 only removes and 0 toggles; a request matching the current state does nothing.
            if (data == null)
            {
                data = myDataGrid.SelectedItem as Data;
            }
            if (data != null)
            {
                try
                {
                    if ((type == 1 && data.InWatchList) || (type == 2 && !data.InWatchList))
                    {
                        return;
                    }
                    // The mark is flipped first, and the "ADD" or "DELETE" message is then built
                    // from the new state and broadcast to every instance.
                    data.InWatchList = !data.InWatchList;
                    string msgText = string.Format("{0},{1},{2}", data.InWatchList ? "ADD" : "DELETE", data.Symbol, data.SecurityName);
                    Func.SendMessage(this, MessageType.Text, msgText, "KeyTrader_EditWatchList");
                    // Removing in the watch-list instance also deletes the row. Selection moves
                    // one row up, e.g. from row 3 to row 2, or stays at 0.
                    if (IsWatchList && !data.InWatchList)
                    {
                        watchList.Remove(data.Symbol);
                        SaveWatchList();
                        int newIndex = myDataGrid.SelectedIndex > 0 ? myDataGrid.SelectedIndex - 1 : 0;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                DoUnSubSymbol(data.Symbol);
                                dataList.Remove(data);
                                myDataGrid.SelectedIndex = newIndex;
                                myDataGrid.UpdateLayout();
                                if (myDataGrid.SelectedItem != null)
                                {
                                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        #endregion

        #region Popup TechWindow
        public void ShowTechWindow(string symbol)
        {
            // Asks the framework to launch another app through I4_ExecApp, passing the symbol
            // inside the command string.
            Func.SendMessage(this, I4Framework.Define.MessageType.Data, "A00007?" + symbol + "&D&1", "I4_ExecApp");
        }
        #endregion

        #region SymbolLookupWindow
        private void ShowSymbolLookupWindow(string text = "")
        {
            // Creates the shared 300 by 60 lookup window on first use; later calls reuse it and
            // restore it if minimized.
            if (win_SymbolLookup == null)
            {
                win_SymbolLookup = new SymbolLookupWindow2();
                win_SymbolLookup.MinWidth = 300;
                win_SymbolLookup.MinHeight = 60;
                win_SymbolLookup.Width = 300;
                win_SymbolLookup.Height = 60;
            }
            if (win_SymbolLookup.WindowState == WindowState.Minimized)
            {
                win_SymbolLookup.WindowState = WindowState.Normal;
            }
            // Centres the 300-wide window horizontally over this control, at half its height, in
            // screen coordinates. On a 700-wide control it sits 200 pixels from the left edge.
            var pnt = this.PointToScreen(new Point((this.ActualWidth - 300) / 2, this.ActualHeight / 2));
            win_SymbolLookup.Left = pnt.X;
            win_SymbolLookup.Top = pnt.Y;
            // After showing, the search text is reset to the typed character, or to empty when
            // opened by hotkey.
            win_SymbolLookup.Show();
            (win_SymbolLookup as SymbolLookupWindow2).ResetSymbolLookup(text);
        }

        #endregion
    }
}
