/*
 * Presents a symbol search box whose drop-down suggestions come from TCoreAPI.Quote.SymbolLookup,
 * and sends the chosen symbol to the watch list and trade view. The TextContract control raises
 * Populating as its text changes. DoSymbolLookup then fills symbolList with the matches and opens
 * the drop-down, and closing the drop-down with an item selected triggers the send. Escape, the
 * close button and loss of activation all go through HideWindow, which hides the window and queues
 * a reset of the selection, list and text. The quote API handle is fetched on a background thread
 * on load, unless one was assigned to the public field beforehand.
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
    using System.Windows.Controls.Primitives;
    using I4Framework;
    using static I4Framework.Define;
    using TCQuoteWrapperAPILib;
    using TCoreAPI;

    /// <summary>
    /// SymbolLookupWindow2.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolLookupWindow2 : Window
    {
        // 搜尋筆數上限
        private int listResultCount = 20;
        /// <summary>
        /// Public, so other code can hand in a handle. Loaded creates one only while this field is
        /// null.
        /// </summary>
        public TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI; //宣告 Quote API

        private ObservableCollection<SymbolLookupData> symbolList;

        public SymbolLookupWindow2()
        {
            InitializeComponent();

            this.Owner = Application.Current.MainWindow;

            this.Loaded += new RoutedEventHandler(SymbolLookupWindow2_Loaded);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(SymbolLookupWindow2_MouseLeftButtonDown);
            this.PreviewKeyDown += new KeyEventHandler(SymbolLookupWindow2_PreviewKeyDown);
            this.LostFocus += new RoutedEventHandler(SymbolLookupWindow2_LostFocus);
            this.Deactivated += new EventHandler(SymbolLookupWindow2_Deactivated);

            symbolList = new ObservableCollection<SymbolLookupData>();
            // The control receives the collection as its DataContext. The list is refilled in
            // place and never replaced.
            TextContract.DataContext = symbolList;
            TextContract.Populating += new PopulatingEventHandler(TextContract_Populating);
            TextContract.DropDownClosing += new RoutedPropertyChangingEventHandler<bool>(TextContract_DropDownClosing);
            ButtonClose.Click += new RoutedEventHandler(ButtonClose_Click);

            string appProperty = Func.GetAppProperty("KeyTrader.SymbolLookup.ResultCount", "20").ToString();
            // Uses the same result-cap property and default as SymbolLookupWindow. Text that is
            // not a 16-bit integer makes Convert.ToInt16 throw here.
            listResultCount = Convert.ToInt16(appProperty);
        }

        private void SymbolLookupWindow2_Loaded(object sender, RoutedEventArgs e)
        {
            // add wrapper layer 
            if (QuoteAPI == null)
            {
                // The handle stays null until this thread assigns it. A null result from
                // GetQuoteAPI leaves it null for the next Loaded event to retry.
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

        private void SymbolLookupWindow2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// PreviewKeyDown sees Escape before the search box can handle it. The selection is cleared
        /// first, so TextContract_DropDownClosing, if the hide closes the drop-down, finds no item
        /// and sends nothing.
        /// </summary>
        private void SymbolLookupWindow2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                TextContract.SelectedItem = null;
                HideWindow();
            }
        }

        /// <summary>
        /// Activating another window hides this one and discards the search, the same as Escape
        /// does.
        /// </summary>
        private void SymbolLookupWindow2_Deactivated(object sender, EventArgs e)
        {
            this.HideWindow();
        }

        private void SymbolLookupWindow2_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void TextContract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            // If no item is selected, as after Escape or when the drop-down closes without a
            // choice, nothing is sent.
            if (TextContract.SelectedItem == null)
                return;

            // ID and name are copied before HideWindow, whose queued reset clears SelectedItem.
            var data = TextContract.SelectedItem as SymbolLookupData;
            var id = data.ID;
            var name = data.Name;
            HideWindow();
            // A null or empty ID still hides the window but sends nothing.
            if (id != null && id != "")
            {
                // 商品顯示至 watchlist中
                string args = string.Format("ADD,{0},{1},true", id, name);
                Func.SendMessage(this, MessageType.Global, args, "KeyTrader_EditWatchList");

                // 商品顯示至交易中
                TCoreAPI.DataObject result = new TCoreAPI.DataObject();
                result.Symbol = id;
                result.SecurityName = name;
                result.Side = "1";
                Func.SendMessage(this, MessageType.Data, result, "I4_ChangeSymbol");
            }
        }

        private void TextContract_Populating(object sender, PopulatingEventArgs e)
        {
            // Each time suggestions are requested, the control's current text is looked up.
            DoSymbolLookup(TextContract.Text);
        }

        private void DoSymbolLookup(string symbol)
        {
            try
            {
                List<string> strList = null;

                if (symbol != "")
                    strList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, (int)TCConst.eEXCHANGE.TFEX, symbol);

                // Logs the query with the whole result joined by commas, or "(null)" when no
                // lookup ran or the lookup returned null.
                Func.SystemLogger(LogStatus.DEBUG, this, "[SymbolLookupWindow2.DoSymbolLookup] SymbolLookup Symbol=" + symbol + " Result=" + (strList == null ? "(null)" : string.Join(",", strList)));

                if (strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)delegate
                    {
                        symbolList.Clear();
                        TextContract.IsDropDownOpen = false;
                    });

                }
                else
                {
                    // The inner try is needed because this delegate runs later, outside the outer
                    // try.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        try
                        {
                            symbolList.Clear();
                            for (int i = 0; i < strList.Count && i < this.listResultCount; i++)
                            {
                                var parts = strList[i].Split(',');
                                if (parts.Length > 1)
                                {
                                    var data = new SymbolLookupData(parts[0], parts[1]);
                                    symbolList.Add(data);
                                }
                            }

                            // The drop-down is opened only after the list is refilled, so it shows
                            // the new items.
                            if (TextContract.IsDropDownOpen == false)
                                TextContract.IsDropDownOpen = true;
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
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
        /// The window hides at once. Clearing the selection, list and text is queued to run
        /// afterwards on the UI thread, so the next Show starts empty.
        /// </summary>
        private void HideWindow()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                TextContract.SelectedItem = null;
                symbolList.Clear();
                TextContract.Text = "";
            });
            this.Hide();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            HideWindow();
        }

        public void ResetSymbolLookup(string text = "")
        {
            // Works on the TextBox inside the control's template; if none is found, nothing is
            // reset. The caret moves to the end so typing continues after the text, e.g. text "AB"
            // leaves the caret at index 2.
            TextBox tb = Common.FindVisualChild<TextBox>(TextContract);
            if (tb != null)
            {
                tb.Focus();
                Keyboard.Focus(tb);
                tb.Text = text;
                tb.CaretIndex = text.Length;
            }
       }
    }
}
