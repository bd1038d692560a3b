/*
 * Drives a chart's command bar: a symbol box with autocomplete, bar-period radio buttons (day,
 * week, month, year, minute), a minute-interval list, a lock checkbox and a find button. The
 * constructor applies defaults from app properties before it attaches the change handlers, so
 * building the control sends no load requests. A symbol change can come from the dropdown, the
 * Enter key or a framework message, and each one ends in a TC_GetKData request on mainControl. A
 * "TC.F2" spread symbol is split into legs A and B, which are loaded through TC_GetKData and
 * TC_GetKData2, and period changes reload both legs. setMainControl must run before any user
 * input, and TC_Clear undoes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using TechLine;
using I4Framework;
using System.Collections.ObjectModel;
using ProductSelector;

using TCoreAPI;
using TechLine.Controller;

namespace TechApp
{
    /// <summary>
    /// CommandControl.xaml 的互動邏輯
    /// </summary>
    public partial class CommandControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Null until setMainControl runs. Only changeSymbol checks it for null; every other
        /// handler dereferences it directly.
        /// </summary>
        public MainControlInterface mainControl;
        #region Variable
        /// <summary>
        /// Items source for the symbol autocomplete, rebuilt on every Populating event. TC_Clear
        /// sets it to null.
        /// </summary>
        ObservableCollection<BoxItem> boxitems = new ObservableCollection<BoxItem>();
        /// <summary>
        /// Bar period code passed to TC_GetKData: 0 day, 1 week, 2 month, 3 year, 4 minute,
        /// matching the radio buttons.
        /// </summary>
        public int m_type = 0;
        /// <summary>
        /// Mirrors chk_Lock and is written only by chk_Lock_Click.
        /// </summary>
        public bool m_isLock;
        string defaultType = "";
        /// <summary>
        /// Current symbol. For a spread it holds the full combined code, not either leg.
        /// </summary>
        public string m_symbol = "";
        public string m_symbolA = ""; //A商品
        /// <summary>
        /// A non-empty m_symbolB marks spread mode. Period changes then reload leg A and leg B
        /// instead of m_symbol.
        /// </summary>
        public string m_symbolB = ""; //B商品

        /// <summary>
        /// Minute bar interval. It is used only when m_type is 4 but is always passed to
        /// TC_GetKData.
        /// </summary>
        public int m_minute_interval = 1;
        #endregion

        #region 初始化
        public CommandControl()
        {
            InitializeComponent();

            text_symbol.DataContext = boxitems;
            this.text_symbol.Populating += text_symbol_Populating;
            this.text_symbol.DropDownClosing += new RoutedPropertyChangingEventHandler<bool>(text_symbol_DropDownClosing);
            this.text_symbol.PreviewKeyUp += text_KeyDown;

            // int.Parse throws on a non-numeric property value. Zero falls back to 1.
            m_minute_interval = int.Parse(Func.GetAppProperty("DefalutMinuteK", "1"));
            if (m_minute_interval == 0)
            {
                m_minute_interval = 1;
            }
            //新增分K選項
            string[] types = Func.GetAppProperty("MinuteK", "5,10,15,30,60,90").Split(',');
            // Entries are kept as strings. Later code matches and parses them as text, so
            // "5,10,15" gives the items "5", "10" and "15".
            for (int i = 0; i < types.Count(); i++)
            {
                combobox_minute.Items.Add(types[i]);
            }
            // This selection runs before SelectionChanged is attached, so it does not trigger a
            // reload.
            if (combobox_minute.Items.Count > 0) combobox_minute.SelectedIndex = 0;

            //預設日線
            defaultType = Func.GetAppProperty("DefalutType", "0");

            // An unrecognised value checks no radio and leaves m_type at 0.
            switch (defaultType)
            {
                case "0":
                    radio_day.IsChecked = true;
                    m_type = 0;
                    break;
                case "1":
                    radio_week.IsChecked = true;
                    m_type = 1;
                    break;
                case "2":
                    radio_month.IsChecked = true;
                    m_type = 2;
                    break;
                case "3":
                    radio_year.IsChecked = true;
                    m_type = 3;
                    break;
                case "4":
                    radio_minute.IsChecked = true;
                    m_type = 4;
                    combobox_minute.Visibility = System.Windows.Visibility.Visible;
                    // Matched by string against the list entries. For example, interval 15 selects
                    // the item "15".
                    if (combobox_minute.Items.Count > 0) combobox_minute.SelectedItem = m_minute_interval.ToString();
                    break;
            }

            // Each digit present in the property keeps one radio visible. For example, "123"
            // collapses only radio_year, and an empty value collapses all four. radio_minute is
            // never hidden here, and a hidden radio may still be the checked default.
            string show_list = Func.GetAppProperty("Tech_Bar_Type", "");

            if (show_list.IndexOf("1") < 0)
                this.radio_day.Visibility = System.Windows.Visibility.Collapsed;
            if (show_list.IndexOf("2") < 0)
                this.radio_week.Visibility = System.Windows.Visibility.Collapsed;
            if (show_list.IndexOf("3") < 0)
                this.radio_month.Visibility = System.Windows.Visibility.Collapsed;
            if (show_list.IndexOf("4") < 0)
                this.radio_year.Visibility = System.Windows.Visibility.Collapsed;
             

            // Attached only after the defaults above are set, so the initial IsChecked assignments
            // do not reach mainControl, which is still null at that point.
            radio_day.Checked += new RoutedEventHandler(radio_Checked);
            radio_week.Checked += new RoutedEventHandler(radio_Checked);
            radio_month.Checked += new RoutedEventHandler(radio_Checked);
            radio_year.Checked += new RoutedEventHandler(radio_Checked);
            radio_minute.Checked += new RoutedEventHandler(radio_Checked);
            combobox_minute.SelectionChanged += new SelectionChangedEventHandler(combobox_minute_SelectionChanged);

            chk_Lock.Click += new RoutedEventHandler(chk_Lock_Click);
            btn_find.Click += new RoutedEventHandler(btn_find_Click);
        }

        /// <summary>
        /// While locked the symbol box is disabled, which also blocks the Enter handler attached to
        /// it. Symbol changes from framework messages still go through.
        /// </summary>
        private void chk_Lock_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)chk_Lock.IsChecked)
            {
                m_isLock = true;
                text_symbol.IsEnabled = false;
            }
            else
            {
                m_isLock = false;
                text_symbol.IsEnabled = true;
            }
        }

        #endregion

        /// <summary>
        /// Only numeric-keypad digits pass through. Every other key, including top-row digits and
        /// Backspace, is marked handled and swallowed.
        /// </summary>
        private void intUpDown_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //允許輸入數字鍵
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
                return;
            }

            e.Handled = true;
        }

        #region 設定主ui
        /// <summary>
        /// mainCtrl must implement MainControlInterface, because the result of the cast is
        /// dereferenced right away. The two registrations route matching group messages to
        /// OnFrameworkMessageEx.
        /// </summary>
        public void setMainControl(object mainCtrl)
        {
            mainControl = mainCtrl as MainControlInterface;

            drawCtrl.setMainControl(mainCtrl);

            Func.RegisterMessage(this, mainControl.TC_OrderBox_FindSymbol, false);
            Func.RegisterMessage(this, mainControl.TC_StatusChange, false);
        }

        /// <summary>
        /// unregister message
        /// </summary>
        public void TC_Clear()
        {
            // Unregisters the same two groups registered in setMainControl. Afterwards,
            // mainControl and boxitems are null, so no event that touches them should arrive.
            Func.UnRegisterMessage(this, mainControl.TC_OrderBox_FindSymbol);
            Func.UnRegisterMessage(this, mainControl.TC_StatusChange);

            drawCtrl.TC_Clear();

            mainControl = null;
            boxitems = null;
        }
        #endregion

        #region 改變商品
        /// <summary>
        /// Only updates the display and the shared symbol name. Loading data is left to the caller.
        /// </summary>
        private void setSymbol(string symbol, string sname)
        {
            m_symbol = symbol;
            this.text_symbol.Text = MultiMainControl.TC_getShowSymbol(m_symbol);
            this.text_name.Text = sname;
            mainControl.TC_SymbolName = text_name.Text;
        }

        /// <summary>
        /// 外部改變商品呼叫的function
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="sname"></param>
        public void changeSymbol(string symbol, string sname)
        {
            // Does nothing if the symbol is unchanged or mainControl is not yet set.
            if (m_symbol != symbol)
            {
                if (mainControl != null)
                {
                    setSymbol(symbol, sname);
                    Func.SystemLogger(Define.LogStatus.LS_DETAIL, this, "changeSymbol");
                    Func.SendMessage(this, Define.MessageType.MT_MESSAGE, "Command:" + m_symbol, mainControl.TC_StatusChange);

                    // Runs whenever leg B was set, including a switch from one spread to another.
                    // The old B chart is cleared and an empty-symbol load is sent before the new
                    // legs are computed.
                    if (m_symbolB != "") //離開組合商品: 清除B商品, 重新載入
                    {
                        mainControl.TC_GetKData2("", "");
                        mainControl.TC_GetKData("", mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);
                        m_symbolB = "";
                    }

                    // A "TC.O2" symbol takes the same load path as an ordinary symbol and sets no
                    // legs.
                    if (m_symbol.StartsWith("TC.F2") || m_symbol.StartsWith("TC.O2"))
                    {
                        int instr = m_symbol.IndexOf("^");

                        if (m_symbol.StartsWith("TC.F2")) //期貨組合
                        {
                            // Example: "TC.F2.ABC.X1^X2" gives instr 12 and inA 9, so inAsymbol is
                            // "ABC", m_symbolA is "TC.F.ABC.X1" and m_symbolB is "TC.F.ABC.X2".
                            // The symbol needs a '.' after index 7 and a '^' after index 6, or
                            // Substring throws.
                            int inA = m_symbol.IndexOf(".", 7);
                            string inAsymbol = m_symbol.Substring(6, inA - 6);
                            m_symbolA = string.Format("TC.F.{0}", m_symbol.Substring(6, instr - 6));
                            m_symbolB = string.Format("TC.F.{0}.{1}", inAsymbol, m_symbol.Substring(instr + 1));

                            // Leg A is requested first, then the operation setting, then leg B.
                            mainControl.TC_GetKData(m_symbolA, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);//組合左邊
                            mainControl.TC_setOprate(2, 1, 1, "");//設定釘子
                            mainControl.TC_GetKData2(m_symbolB, mainControl.TC_GetSymbolName(m_symbolB));
                        }
                        else
                        {
                            //劃面換商品
                            mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);
                        }
                    }
                    else
                    {
                        //劃面換商品
                        mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);
                    }
                }
            }
        }

        /// <summary>
        /// （畫圖）取得某個畫圖工具的button
        /// </summary>
        /// <param name="isel"></param>
        /// <returns></returns>
        public ToggleButton TC_getDrawButton(int isel)
        {
            return drawCtrl.TC_getDrawButton(isel);
        }
        #endregion

        /// <summary>
        /// FindSymbol messages carry a string[] holding the symbol and the name. StatusChange
        /// messages are acted on only when the text starts with "FinishChangeSymbol". Any exception
        /// is logged by its stack trace and swallowed.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string group = Group as string;
                if (group == mainControl.TC_OrderBox_FindSymbol)
                {
                    //刷新現在的symbol
                    string[] items = (string[])MsgData;
                    string symbol = items[0];
                    string sname = items[1];
                    changeSymbol(symbol, sname);
                }
                else if (group == mainControl.TC_StatusChange &&
                    MsgData.ToString().StartsWith("FinishChangeSymbol"))
                {
                    //刷新現在symbol
                    this.text_name.Text = mainControl.TC_SymbolName;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.LS_ERROR, this, err.StackTrace);
            }
        }

        /// <summary>
        /// 改變商品
        /// </summary>
        void text_symbol_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            // A dropdown closed without a pick is ignored.
            if (text_symbol.SelectedItem == null)
            {
                return;
            }
            BoxItem item = text_symbol.SelectedItem as BoxItem;
            // Cleared before the change, so a later close with no new pick returns early instead
            // of re-applying this item.
            text_symbol.SelectedItem = null;
            changeSymbol(item.Symbol, item.Name);
        }

        /// <summary>
        /// 下面改變商品的光棒
        /// </summary>
        void text_symbol_Populating(object sender, PopulatingEventArgs e)
        {
            //select list to get all market
            boxitems.Clear();
            // Each lookup line is "symbol,name". The symbol must have at least four dot-separated
            // parts: parts[2] is the market and parts[3] is the code. A first line containing
            // "(null)" means no match.
            List<string> list = mainControl.TC_SymbolLookup(text_symbol.Text);
            if (list != null && list.Count() != 0 && !list[0].ToLower().Contains("(null)"))
            {
                // At most 20 results are used. Each one adds two items, "name code" and "code
                // name", so the list holds at most 40 entries.
                for (int i = 0; i < list.Count && i < 20; i++)
                {
                    string[] items = list[i].Split(',');
                    string symbol = items[0];
                    string sname = items[1];
                    string[] parts = symbol.Split('.');
                    string code = parts[3];
                    string mkt = parts[2];

                    boxitems.Add(new BoxItem(symbol, code, sname, mkt, string.Format("{0} {1}", sname, code)));
                    boxitems.Add(new BoxItem(symbol, code, sname, mkt, string.Format("{0} {1}", code, sname)));
                }
            }
        }

        /// <summary>
        /// 改變商品
        /// </summary>
        private void text_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter acts. Blank text restores the display of the current symbol, and the
            // current symbol typed again does nothing.
            if (e.Key == Key.Enter)
            {
                string Symbol = text_symbol.Text.Trim();
                if (Symbol != "")
                {

                    if (m_symbol != Symbol)
                    {
                        List<string> ret = mainControl.TC_SymbolLookup(Symbol);

                        if (Symbol == "" || ret == null || ret.Count == 0 || ret[0].ToLower().Contains("(null)"))
                        {
                            return;
                        }

                        Func.SystemLogger(Define.LogStatus.LS_DETAIL, this, "SymbolLookup-" + ret[0]);
                        string[] items = ret[0].Split(',');
                        // Lines without a comma are skipped.
                        if (items.Length >= 2) //避免txt沒有內容時的錯誤
                        {
                            if (items[0].StartsWith("TC.F2") || m_symbolB != "") // a spread is charted from its two legs; leaving one drops leg B
                            {
                                changeSymbol(items[0], items[1]);
                                return;
                            }
                            // The direct path for ordinary symbols. Unlike changeSymbol, it leaves
                            // text_symbol.Text as typed and sends "Command" without the symbol.
                            m_symbol = items[0];
                            text_name.Text = items[1];
                            mainControl.TC_SymbolName = text_name.Text;
                            Func.SendMessage(this, Define.MessageType.MT_MESSAGE, "Command", mainControl.TC_StatusChange);

                            //劃面換商品
                            mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);
                        }
                    }
                }
                else
                {
                    text_symbol.Text = MultiMainControl.TC_getShowSymbol(m_symbol);
                }
            }
        }
        /// <summary>
        /// 查詢按鈕
        /// </summary>
        private void btn_find_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowWindow(1, null, mainControl.TC_OwnerWindow,true);
        }

        private void combobox_minute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // TryParse leaves m_minute_interval at 0 on text that is not a number.
            Int32.TryParse(combobox_minute.SelectedItem.ToString(), out m_minute_interval);
            Func.SendMessage(this, Define.MessageType.MT_MESSAGE, "ChangMins", mainControl.TC_StatusChange);
            // Period changes pass TC_ViewsCount, while symbol changes pass TC_defaultViews. In
            // spread mode, leg A is loaded here and leg B on the next line.
            mainControl.TC_GetKData(m_symbolB != "" ? m_symbolA : m_symbol, mainControl.TC_start_date_k, mainControl.TC_ViewsCount, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);
            if (m_symbolB != "") mainControl.TC_GetKData2(m_symbolB, mainControl.TC_GetSymbolName(m_symbolB)); //組合商品: B商品也換週期
        }

        /// <summary>
        /// Runs once for each radio that becomes checked. The minute list is hidden first and shown
        /// again only when the minute radio is the checked one.
        /// </summary>
        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            combobox_minute.Visibility = System.Windows.Visibility.Collapsed;
            //UI上radio選項改變
            if (radio_day.IsChecked == true) { m_type = 0; }
            else if (radio_week.IsChecked == true) { m_type = 1; }
            else if (radio_month.IsChecked == true) { m_type = 2; }
            else if (radio_year.IsChecked == true) { m_type = 3; }
            else if (radio_minute.IsChecked == true)
            {
                m_type = 4;
                combobox_minute.Visibility = System.Windows.Visibility.Visible;
                // Re-reads the interval from the list, so a value changed while another period was
                // shown is picked up. For example, "30" gives 30.
                if (combobox_minute.SelectedIndex >= 0) m_minute_interval = Int32.Parse(combobox_minute.SelectedItem.ToString());
            }
            Func.SendMessage(this, Define.MessageType.MT_MESSAGE, "Command2", mainControl.TC_StatusChange);

            mainControl.TC_GetKData(m_symbolB != "" ? m_symbolA : m_symbol, mainControl.TC_start_date_k, mainControl.TC_ViewsCount, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);
            if (m_symbolB != "") mainControl.TC_GetKData2(m_symbolB, mainControl.TC_GetSymbolName(m_symbolB)); //組合商品: B商品也換週期
        }
    }
}
