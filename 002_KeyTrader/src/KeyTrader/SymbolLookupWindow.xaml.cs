/*
 * Shows a movable lookup window in which text typed into TextContract is passed to
 * TCoreAPI.Quote.SymbolLookup, and the matches fill ListResult, where the user picks one symbol
 * with Enter or the mouse. The window keeps its own quote API handle, fetched and connected on a
 * background thread when the window loads. Keyboard handlers move focus between the edit box and
 * the list with Down and Up. Escape and the close button hide the window instead of closing it, so
 * it can be shown again. A picked symbol is sent through Func.SendMessage, either to the watch
 * list and trade view or to the group given in the constructor. With the edit box hidden, the
 * window acts as a bare result list, and its search text comes in through UpdateEditBox.
 */
namespace KeyTrader
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using System.Windows.Controls;
    using I4Framework;
    using static I4Framework.Define;
    using TCQuoteWrapperAPILib;
    using TCoreAPI;

    /// <summary>
    /// SymbolLookupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolLookupWindow : Window
    {
        /// <summary>
        /// Holds the selected index seen at the previous Up or Down key release in ListResult, and
        /// is -1 until the first one. ListResult_KeyUp compares it with the current index to tell a
        /// second Up at the top from the Up that first reached the top.
        /// </summary>
        private int listResult_selectedIndex = -1;

        // 搜尋筆數上限
        private int listResultCount = 20;
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI; //宣告 Quote API
        private bool showEditBox = true;

        /// <summary>
        /// Backing collection for ListResult. It is cleared and filled only inside Dispatcher
        /// callbacks, so every change happens on the UI thread.
        /// </summary>
        private ObservableCollection<SymbolLookupData> dataList;
        /// <summary>
        /// Message group for a picked symbol. An empty value makes ListResult_DoSelection send the
        /// default watch-list and trade-view messages instead.
        /// </summary>
        private string resultGroupName = "";

        public SymbolLookupWindow(bool bShowEditBox, string resultID = "")
        {
            InitializeComponent();

            // With the main window as owner, this window stays above the main window and is
            // minimized with it.
            this.Owner = Application.Current.MainWindow;

            this.Loaded += new RoutedEventHandler(SymbolLookupWindow_Loaded);
            this.KeyUp += new KeyEventHandler(SymbolLookupWindow_KeyUp);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(SymbolLookupWindow_MouseLeftButtonDown);
            ButtonClose.Click += new RoutedEventHandler(ButtonClose_Click);

            dataList = new ObservableCollection<SymbolLookupData>();
            // The list stays bound to this one collection instance for the window's life.
            // DoSymbolLookup clears and refills it and never replaces it.
            ListResult.ItemsSource = dataList;

            ListResult.MouseLeftButtonUp += new MouseButtonEventHandler(ListResult_MouseLeftButtonUp);
            ListResult.KeyUp += new KeyEventHandler(ListResult_KeyUp);

            TextContract.TextChanged += new TextChangedEventHandler(TextContract_TextChanged);
            TextContract.KeyUp += new KeyEventHandler(TextContract_KeyUp);
       
            // The result cap is read from the app property, with "20" passed as the default.
            // Convert.ToInt16 throws on text that is not a 16-bit integer, and that exception
            // leaves the constructor.
            string appProperty = Func.GetAppProperty("KeyTrader.SymbolLookup.ResultCount", "20").ToString();
            listResultCount = Convert.ToInt16(appProperty);

            this.resultGroupName = resultID;
            this.showEditBox = bShowEditBox;
            // Without the edit box, Border1 is hidden. Hidden, unlike Collapsed, keeps its layout
            // space.
            if (showEditBox == false)
            {
                this.Border1.Visibility = Visibility.Hidden;
            }
        }

        private void SymbolLookupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // add wrapper layer 
            if (QuoteAPI == null)
            {
                // The API is fetched and connected on a new thread, so the Loaded handler does not
                // wait for it. The field stays null until that thread assigns it. If GetQuoteAPI
                // returns null, the next Loaded event tries again.
                new Thread(() =>
                {
                    try
                    {
                        QuoteAPI = TCoreAPI.Quote.GetQuoteAPI();
                        if (QuoteAPI != null)
                            TCoreAPI.Quote.Connect(QuoteAPI);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }).Start();
            }
        }

        public void UpdateEditBox(string text)
        {
            // Queues the write on the UI thread, so callers on any thread may use this method. The
            // new text raises TextChanged, which runs a lookup.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background
                                    , (ThreadStart)delegate()
                                    {
                                        this.TextContract.Text = text;
                                    });
        }

        public void SetFocusTextContract()
        {
            Keyboard.Focus(TextContract);
            // Selecting all lets the next typed characters replace the previous search text.
            TextContract.SelectAll();
        }

        public void SetFocustResultList()
        {
            Keyboard.Focus(ListResult);
        }

        private void SymbolLookupWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape with Ctrl, Shift or Alt held does nothing. The list is collapsed only in
                // edit-box mode; without the edit box it is left as it is.
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    if (showEditBox == true)
                        ListResult.Visibility = Visibility.Collapsed;

                    // Hiding keeps the window object, its list and its quote handle for the next
                    // Show.
                    this.Hide();
                }
            }
        }

        private void SymbolLookupWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing the left button on it.
            this.DragMove();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void TextContract_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change runs a full lookup synchronously on the UI thread.
            DoSymbolLookup();
        }

        private void TextContract_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers.Equals(ModifierKeys.None))
                {
                    if (e.Key == Key.Down)
                    {
                        // Focus and the first selection are queued at ContextIdle, so they run
                        // after list updates already queued at the same priority by the lookup.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle
                                , (ThreadStart)delegate()
                                {
                                    ListResult.Focus();
                                    Keyboard.Focus(ListResult);
                                    ListResult.SelectedIndex = 0;
                                });

                    } else if (e.Key == Key.Return){
                        // Enter repeats the lookup for the current text.
                        DoSymbolLookup();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void DoSymbolLookup()
        {
            try
            {
                string symbol = TextContract.Text;
                List<string> strList = null;

                // Empty text skips the quote call and leaves strList null, which leads to the
                // cleared-list branch below.
                if (symbol != "")
                    strList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, (int)TCConst.eEXCHANGE.TFEX, symbol);

                // A lookup counts as having no result when the list is null, is empty, or has a
                // first entry containing "(null)" in any letter case. Then the list is emptied
                // and, in edit-box mode, collapsed.
                if (strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                    {
                        dataList.Clear();
                        if (showEditBox == true)
                            ListResult.Visibility = Visibility.Collapsed;
                    });

                }
                else
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                    {
                        dataList.Clear();
                        ListResult.Visibility = Visibility.Visible;
                        // Each entry is split on commas into ID and name, e.g. "A1,Alpha" gives ID
                        // "A1" and Name "Alpha". Extra fields are ignored, and entries without a
                        // comma are skipped. The cap counts raw entries, so with a cap of 20 and
                        // two commaless entries among the first 20, only 18 rows appear.
                        for (int i = 0; i < strList.Count && i < listResultCount; i++)
                        {
                            var parts = strList[i].Split(',');
                            if (parts.Length > 1)
                            {
                                var data = new SymbolLookupData(parts[0], parts[1]);
                                dataList.Add(data);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// With no selection, this only collapses the list in edit-box mode, or hides the window
        /// otherwise. With a selection, it hides the window and sends the symbol.
        /// </summary>
        private void ListResult_DoSelection()
        {
            SymbolLookupData data = ListResult.SelectedItem as SymbolLookupData;
            if (data == null)
            {
                if (showEditBox == true)
                    ListResult.Visibility = Visibility.Collapsed;
                else
                    this.Hide();
                return;
            }
            try
            {
                if (showEditBox == true)
                    ListResult.Visibility = Visibility.Collapsed;
                // The window is hidden before the messages go out, so a failure while sending
                // still leaves it hidden; the failure is only logged.
                this.Hide();

                if (resultGroupName == "")
                {
                    // 商品顯示至watchlist中
                    string args = string.Format("ADD,{0},{1},true", data.ID, data.Name);
                    Func.SendMessage(this, MessageType.Global, args, "KeyTrader_EditWatchList");

                    // 商品顯示至交易中
                    TCoreAPI.DataObject result = new TCoreAPI.DataObject();
                    result.Symbol = data.ID;
                    result.SecurityName = data.Name;
                    // Side is set to "1" only on this default path; the custom group path leaves
                    // it unset.
                    result.Side = "1";
                    Func.SendMessage(this, MessageType.Data, result, "I4_ChangeSymbol");
                }
                else
                {
                    TCoreAPI.DataObject result = new TCoreAPI.DataObject();
                    result.Symbol = data.ID;
                    result.SecurityName = data.Name;
                    // Only the symbol and name go to the custom group.
                    Func.SendMessage(this, MessageType.Data, result, resultGroupName);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ListResult_KeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                if (e.Key == Key.Return)
                {

                    this.ListResult_DoSelection();

                    return;
                }
                else if (e.Key == Key.Up)
                {
                    if (showEditBox == true)
                    {
                        // KeyUp fires after the selection has moved. Example: from index 1, the
                        // first Up lands on 0, but the stored index is still 1, so the edit box is
                        // not entered. A second Up finds both values at 0, collapses the list and
                        // returns focus to the edit box.
                        if (ListResult.SelectedIndex == 0 && listResult_selectedIndex == 0)
                        {
                            ListResult.Visibility = Visibility.Collapsed;
                            SetFocusTextContract();
                        }
                    }

                    // Recorded after the key has moved the selection, so this holds the index that
                    // the next key release compares against.
                    listResult_selectedIndex = ListResult.SelectedIndex;
                    return;
                } else if (e.Key == Key.Down)
                {
                    listResult_selectedIndex = ListResult.SelectedIndex;
                    return;
                }

                return;
            }
        }

        private void ListResult_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A mouse release anywhere over the list, including empty space, takes the current
            // selection or, if there is none, the no-selection path.
            this.ListResult_DoSelection();
        }
    }

    /// <summary>
    /// Plain holder for one lookup row, also used by SymbolLookupWindow2. It raises no change
    /// notification, so later edits to ID or Name are not shown by bindings.
    /// </summary>
    public class SymbolLookupData
    {
        private string _id;
        private string _name;

        public SymbolLookupData(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
