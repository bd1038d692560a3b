/*
 * Closes all or part of one position by sending orders on the opposite side. The constructor works
 * out the closable long and short quantities from the PositionData it receives, sets and bounds
 * the quantity controls, and wires every control to SetButton, which keeps the preview labels and
 * the tick and time-in-force controls in step with the current choices. Each of the three price
 * buttons calls ClosePosition with a button code and then closes the window. ClosePosition turns
 * that code into a price type, reads the chosen side, quantity and tick offset, and hands them to
 * CloseStockPosition for "TC.S." symbols or to CloseFutureOptionPosition for "TC.F." and "TC.O."
 * symbols. Both builders fill an order object, flip its side and submit it through TradeAPI,
 * showing a modal dialog when the call returns a negative code, while exceptions in every handler
 * are logged and not rethrown.
 */
using I4Framework;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using TCoreAPI;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TCTradeWrapperAPILib;
using Newtonsoft.Json.Linq;
using LogStatus = I4Framework.Define.LogStatus;

namespace Order
{
    /// <summary>
    /// Interaction logic for ClosePositionWindow.xaml
    /// </summary>
    public partial class ClosePositionWindow : Window
    {
        /// <summary>
        /// Taken from ToggleButtons when the window is built. When it is null, stock closes are
        /// posted as a NewStockOrder message instead of being submitted, and ClosePosition treats
        /// market orders as supported.
        /// </summary>
        private TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;
        /// <summary>
        /// Taken from UserControl4 and used only to look up the symbol's display name shown in
        /// error dialogs.
        /// </summary>
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        
        /// <summary>
        /// Maps an order-type key from the broker's order type matrix to its list of time-in-force
        /// names. Because it is static, every window instance shares it, and it is only written key
        /// by key in the market branch of CloseFutureOptionPosition and never cleared, so keys
        /// stored for an earlier symbol remain until overwritten.
        /// </summary>
        private static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        /// <summary>
        /// The position being closed, read for symbol, broker, account, quantities, side and the
        /// bid and ask that prices and labels are taken from.
        /// </summary>
        private PositionData pdata;

        /// <summary>
        /// Expects pdata with a non-null Symbol, because its prefix decides how the closable
        /// quantities are read.
        /// </summary>
        public ClosePositionWindow(PositionData pdata)
        {
            InitializeComponent();
            this.pdata = pdata;
            TradeAPI = ToggleButtons.TradeAPI;
            QuoteAPI = UserControl4.QuoteAPI;

            //證券依買賣別取可平量, 期權取多空倉
            bool isStock = pdata.Symbol.StartsWith("TC.S.");
            // For stocks only one side is closable and its size is the available amount: Side 1
            // puts it on the long side, Side 2 on the short side, and the other side gets 0.
            // Futures and options use the summed long and short quantities directly. For example,
            // a stock with Side 2 and AvailableAmount 300 gives longQty 0 and shortQty 300.
            int longQty = isStock ? (pdata.Side == 1 ? pdata.AvailableAmount : 0) : pdata.SumLongQty;
            int shortQty = isStock ? (pdata.Side == 2 ? pdata.AvailableAmount : 0) : pdata.SumShortQty;
            Title = pdata.ProductName;
            SizeToContent = SizeToContent.WidthAndHeight;
            textBox_product.Text = pdata.ProductName;
            textBox_product.IsReadOnly = true;
            text_longQty.Text = longQty.ToString();
            text_shortQty.Text = shortQty.ToString();
            // Each spinner is bounded from 0 to the closable amount and starts at the full amount,
            // so the default is to close everything on that side.
            intUpDown_longQty.Minimum = 0;
            intUpDown_longQty.Maximum = longQty;
            intUpDown_longQty.Value = longQty;
            intUpDown_shortQty.Minimum = 0;
            intUpDown_shortQty.Maximum = shortQty;
            intUpDown_shortQty.Value = shortQty;
            // A side with nothing to close is disabled, and the short radio is chosen whenever
            // longQty is 0, even when shortQty is also 0.
            stackPanel_long.IsEnabled = longQty > 0;
            stackPanel_short.IsEnabled = shortQty > 0;
            radioButton_long.IsChecked = longQty > 0;
            radioButton_short.IsChecked = longQty <= 0;
            checkBox_tick.IsChecked = false;
            intUpDown_tick.Value = 0;
            // The index in this list is later copied into TimeInForce, so ROD gives 1, IOC gives 2
            // and FOK gives 3, while the empty first entry at index 0 leaves the order's own
            // value. Keep this order if items are added.
            combobox_tif.ItemsSource = new string[] { "", "ROD", "IOC", "FOK" };
            combobox_tif.SelectedIndex = 1;

            // Handlers are attached only after the initial values are set, so setting those values
            // does not run SetButton; the explicit call below builds the labels once instead.
            btn_bid.Click += btn_bid_Click;
            btn_ask.Click += btn_ask_Click;
            btn_market.Click += btn_market_Click;
            checkBox_tick.Click += checkBox_tick_Click;
            radioButton_long.Checked += radioButton_long_Checked;
            radioButton_short.Checked += radioButton_short_Checked;
            intUpDown_longQty.ValueChanged += intUpDown_longQty_ValueChanged;
            intUpDown_shortQty.ValueChanged += intUpDown_shortQty_ValueChanged;
            intUpDown_tick.ValueChanged += intUpDown_tick_ValueChanged;
            SetButton();
        }

        /// <summary>
        /// A quantity change only refreshes the preview labels; the order quantity is read again
        /// from the spinner when a price button is pressed.
        /// </summary>
        private void intUpDown_shortQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }

        private void intUpDown_longQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }

        /// <summary>
        /// Turns the pressed button into a price type and sends the close to the stock or the
        /// futures/options builder. type 0 comes from the bid button, 1 from the ask button and 2
        /// from the market button.
        /// </summary>
        private void ClosePosition(int type)
        {
            try
            {
                // Without TradeAPI the matrix is "MARKET", so a market close keeps price type 0.
                string matrix = TradeAPI != null ? TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, 0).ToUpper() : "MARKET";
                matrix = matrix.ToUpper();

                // The tick offset is used only while its check box is ticked. Otherwise it stays
                // 0, and the builders use their non-chase order types.
                int tick = 0;
                if (checkBox_tick.IsChecked.Value)
                {
                    tick = intUpDown_tick.Value.Value;
                }

                // The bid button (0) becomes price type 1, the ask button (1) becomes 2, and the
                // market button (2) becomes 0, which is refined below.
                int order_price_type = 0;
                if (type == 0) order_price_type = 1;
                else if (type == 1) order_price_type = 2;
                else if (type == 2) order_price_type = 0;

                if (order_price_type == 0)
                {
                    // Substring checks on the uppercased matrix, in this order: any "MARKET" keeps
                    // 0, otherwise "5LVLMKT" gives 3, otherwise "BST" gives 4. A matrix with only
                    // BST entries therefore yields 4, which both builders send with price "0" and
                    // TimeInForce 2. When none is found, the close is abandoned after a dialog and
                    // no order is sent.
                    if (matrix.Contains("MARKET"))
                        order_price_type = 0;
                    else if (matrix.Contains("5LVLMKT"))
                        order_price_type = 3;
                    else if (matrix.Contains("BST"))
                        order_price_type = 4;
                    else
                    {
                        Func.SystemLogger(LogStatus.Order, this, pdata.Symbol + " 平倉支援單別找不到 OrderTypeMatrix=" + matrix);
                        string symbolname = QuoteAPI.GetSymbolName(pdata.Symbol);
                        DialogWindow dw = new DialogWindow(DialogWindow.DialogType.Yes, true, "", "");
                        dw.Owner = Prop.MainWindow;
                        dw.text1.Text = Func.GetResource("CloseAllPosition.k11", "Order type not support") + Environment.NewLine + "(" + symbolname + ")";
                        dw.ShowDialog();
                        return;
                    }
                }

                int qty = 0;
                // The quantity follows the radio button, not the side stored in the position.
                if (radioButton_long.IsChecked.Value)
                {
                    qty = intUpDown_longQty.Value.Value;
                }
                else
                {
                    qty = intUpDown_shortQty.Value.Value;
                }


                // A stock is closed only when both Qty and AvailableAmount are positive; otherwise
                // only a log line is written. The side passed on is the position's own Side, not
                // the radio choice.
                if (pdata.Symbol.StartsWith("TC.S."))//證券
                {
                    if (pdata.Qty > 0 && pdata.AvailableAmount > 0)
                    {
                        int side = pdata.Side;
                        CloseStockPosition(pdata, qty, side, order_price_type, tick);
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.Order, this, (pdata.Symbol + " 不可平倉 Qty=" + pdata.Qty + " AvailableAmount=" + pdata.AvailableAmount));
                    }
                }
                else if (pdata.Symbol.StartsWith("TC.F.") || pdata.Symbol.StartsWith("TC.O."))//期貨或選擇
                {
                    // Futures and options take their side from the radio button: long gives side 1
                    // and short gives side 2, and the builder turns this into the opposite order
                    // side.
                    if (radioButton_long.IsChecked.Value)
                    {
                        int side = 1;
                        CloseFutureOptionPosition(pdata, qty, side, order_price_type, tick);
                    }
                    else
                    {
                        int side = 2; 
                        CloseFutureOptionPosition(pdata, qty, side, order_price_type, tick);
                    }
                }
                
            }//try
            catch (Exception ex)
            {
                // Any exception is only logged; the calling button handler still closes the window
                // afterwards.
                Func.SystemLogger(LogStatus.ErrorStackTrace, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds one NOPStock order for the whole quantity. It submits the order with NewOrder2(8,
        /// ...) when TradeAPI exists, or sends it as a NewStockOrder message otherwise. side is the
        /// position's side (1 or 2), and price_type (0 to 4) picks the branch below.
        /// </summary>
        private void CloseStockPosition(PositionData pdata, int qty, int side ,int price_type, int tick)
        {
            try
            {               
                string account =pdata.Account;                
                string product = pdata.Product;
                string brokerid = pdata.BrokerID;

                NOPStock order = new NOPStock();

                order.Symbol = pdata.Symbol;
                order.BrokerID = brokerid;
                order.Account = account;
                order.OrderQty = qty;
                // Strategy comes from the app property "CancelPositionStrategy", with an empty
                // string as the default, and UserKey3 "OrderTicket" tags where the order came
                // from.
                order.Strategy = Func.GetAppProperty("CancelPositionStrategy", "").ToString();
                order.UserKey1 = TCoreAPI.Member.MemberID;
                order.UserKey3 = "OrderTicket";
                
                // A price_type outside 0 to 4 matches no case, so order type, price and time in
                // force keep whatever the NOPStock constructor sets.
                switch (price_type)
                {
                    //市價 當市價單使用
                    case 0:
                        order.OrderType = 1;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;
                    //Bid 當限價單或追價單使用
                    case 1:
                        // The combobox index is copied straight into TimeInForce, and index 0 (the
                        // empty entry) leaves it unchanged.
                        if (combobox_tif.SelectedIndex > 0)
                        {
                            order.TimeInForce = combobox_tif.SelectedIndex;
                        }
                        // The limit price is the position's bid string, converted by
                        // ConvertToTrade into the trading format for this symbol.
                        order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();

                        // A non-zero tick on a long position (side 1) makes order type 2 with a
                        // ChasePrice built from the tick size. A short position with a tick gets
                        // type 11 at the bid price.
                        if (tick != 0)
                        {
                            if (side == 1)
                            {
                                order.OrderType = 2;
                                TCoreAPI.Util.InstrumentInfo instr_info = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tick_size = 0;
                                decimal.TryParse(instr_info.TickSize, out tick_size);
                                // The tick size is scaled by 10^10 into a long. For example,
                                // TickSize "0.05" gives 500000000, and with tick 3 the ChasePrice
                                // is "500000000|3|1|M". If TickSize does not parse, tick_size
                                // stays 0 and the string starts with "0".
                                long long_tick_size = (long)(tick_size * 10000000000);
                                order.ChasePrice = long_tick_size.ToString() + "|" + tick.ToString() + "|1|M";
                            }
                            else if (side == 2)
                            {
                                order.OrderType = 11;
                            }
                        }
                        else
                        {
                            // Without a tick, long positions use type 10 and short positions type
                            // 11 at the bid price. Unlike the ask branch, no Synthetic flag is set
                            // here.
                            if (side == 1)
                            {
                                order.OrderType = 10;
                            }
                            else
                            {
                                order.OrderType = 11;
                            }
                        }
                        break;
                    //Ask 當限價單或追價單使用
                    case 2:
                        if (combobox_tif.SelectedIndex > 0)
                        {
                            order.TimeInForce = combobox_tif.SelectedIndex;
                        }
                        // The ask branch mirrors the bid branch with the sides swapped: the chase
                        // order is built for short positions (side 2), while long positions get
                        // type 11 with Synthetic 1 whether or not a tick is set.
                        order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();

                        if (tick != 0)
                        {
                            if (side == 1)
                            {
                                order.OrderType = 11;
                                order.Synthetic = 1;
                            }
                            else if (side == 2)
                            {
                                order.OrderType = 2;
                                TCoreAPI.Util.InstrumentInfo instr_info = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tick_size = 0;
                                decimal.TryParse(instr_info.TickSize, out tick_size);
                                long long_tick_size = (long)(tick_size * 10000000000);
                                order.ChasePrice = long_tick_size.ToString() + "|" + tick.ToString() + "|1|M";
                            }
                        }
                        else
                        {
                            if (side == 1)
                            {
                                order.OrderType = 11;
                                order.Synthetic = 1;
                            }
                            else
                            {
                                // Without a tick, short positions get type 10, and both sides
                                // carry Synthetic 1.
                                order.OrderType = 10;
                                order.Synthetic = 1;
                            }
                        }
                        break;
                    //五檔轉限價
                    case 3:
                        // Both of these matrix-derived types ignore the chosen time in force and
                        // send price "0" with TimeInForce 2.
                        order.OrderType = 22;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;
                    //全部成交或轉限價
                    case 4:
                        order.OrderType = 20;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;
                }

                // The order side is the opposite of the position side: a long position (1) is
                // closed by a Sell (2) and a short position (2) by a Buy (1). Any other side value
                // leaves order.Side as constructed and the text without a verb.
                string content = "";
                if (side == 1)
                {
                    order.Side = 2;
                    content = "Sell";
                }
                else if (side == 2)
                {
                    order.Side = 1;
                    content = "Buy";
                }
                content = content + " Qty=" + qty;

                // UserKey2 carries a compact JSON note, for example {"MSG":"Sell Qty=300"} when
                // 300 long shares are closed.
                JObject uk2 = new JObject();
                uk2["MSG"] = content;
                order.UserKey2 = uk2.ToString(Formatting.None, null);
                if (TradeAPI != null)
                {
                    // A zero quantity sends nothing and shows nothing. A negative result code is
                    // turned into text by GetNewOrderErrorMsg, logged, and shown modally over the
                    // main window.
                    if (order.OrderQty > 0)
                    {
                        int result = TradeAPI.NewOrder2(8, order);
                        // Logs every order field after the call returns, whatever the result.
                        Func.SystemLogger(LogStatus.Order, this, "[New Order] ●[Exchange]" + order.Exchange.ToString() + " ●[Security]" + order.Security.ToString() + " ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString() + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString() + " ●[OrderType]" + order.OrderType.ToString() + " ●[Price]" + order.Price.ToString() + " ●[ChasePrice]" + order.ChasePrice.ToString() + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString() + " ●[Synthetic]" + order.Synthetic.ToString());
                        if (result < 0)
                        {
                            string symbolname = QuoteAPI.GetSymbolName(order.Symbol);
                            string errstr = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                            Func.SystemLogger(LogStatus.Order, this, "[New Order] error message = " + errstr + " symbol = " + order.Symbol);
                            DialogWindow dw = new DialogWindow(DialogWindow.DialogType.Yes, true, "", "");
                            dw.Owner = Prop.MainWindow;
                            dw.text1.Text = errstr + Environment.NewLine + "(" + symbolname + ")";
                            dw.ShowDialog();
                        }
                    }
                }
                else
                {
                    // With no TradeAPI the order is handed off as a message, with no quantity
                    // check and no result to report back.
                    Func.SendMessage(this, Define.MessageType.NewStockOrder, order, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ErrorStackTrace, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a NOPFutOpt order and submits it with NewOrder2(9, ...). When the requested
        /// quantity is more than can be closed, it reuses the same object to send two orders: one
        /// with PositionEffect 4 for the closable part and one with PositionEffect 11 for the rest.
        /// </summary>
        private void CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            try
            {
                string account = pdata.Account;
                string product = pdata.Product;
                string brokerid = pdata.BrokerID;

                TCoreAPI.Util.InstrumentInfo instr_info;
                decimal tick_size;
                long long_tick_size;

                TCTradeWrapperAPILib.NOPFutOpt order = new TCTradeWrapperAPILib.NOPFutOpt();

                order.Symbol = pdata.Symbol;
                order.BrokerID = brokerid;
                order.Account = account;

                // Strategy and the UserKey tags are filled the same way as in the stock builder.
                order.Strategy = Func.GetAppProperty("CancelPositionStrategy", "").ToString();
                order.UserKey1 = TCoreAPI.Member.MemberID;
                order.UserKey3 = "OrderTicket";
                                                
                switch (price_type)
                {
                    // A market close starts at order type 1 and picks its time in force from the
                    // MARKET entry of the broker's matrix.
                    case 0:
                        //預設市價單
                        order.OrderType = 1;
                        //取得下單支援的單別
                        string str_ordertypematrix = TradeAPI.GetOrderTypeMatrix(brokerid, account, order.Symbol, 0);
                        Func.SystemLogger(LogStatus.Order, this, "[CloseFutureOptionPosition] brokerid=" + brokerid + " account=" + account + " symbol=" + order.Symbol + " GetOrderTypeMatrix=" + str_ordertypematrix);

                        //將市價單支援的單別存入List
                        string[] arr1 = str_ordertypematrix.Split(new char[] { ';' });
                        foreach (string str in arr1)
                        {
                            if (str !="")
                            {
                                string[] arr2 = str.Split(new char[] { ':' });

                                List<string> ordertypematrix = arr2[1].Split(new char[] { ',' }).ToList();;
                                dict_orderTypeMatrix[arr2[0]] = ordertypematrix;                                  
                            }
                        }

                        //如果支援市價單,使用支援單別中的第一個,優先序為ROD > IOC > FOK
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> ordertypematrix = dict_orderTypeMatrix["MARKET"];                            
                            if (ordertypematrix.Contains("ROD"))
                            {
                                order.TimeInForce = 1;
                            }
                            else if (ordertypematrix.Contains("IOC"))
                            {
                                order.TimeInForce = 2;
                            }
                            else if (ordertypematrix.Contains("FOK"))
                            {
                                order.TimeInForce = 3;
                            }
                        }                        
                        order.Price = "0";
                        break;
                    //Bid 當限價單或追價單使用
                    case 1:
                        // Same combobox-index rule as in the stock builder: index 0 leaves
                        // TimeInForce unchanged.
                        if (combobox_tif.SelectedIndex > 0)
                        {
                            order.TimeInForce = combobox_tif.SelectedIndex;
                        }
                        order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        // Same pattern as the stock bid branch, except that the short-side tick
                        // case and both no-tick cases also set Synthetic 1.
                        if (tick !=0)
                        {
                            if (side == 1)
                            {
                                order.OrderType = 2;
                                instr_info = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                tick_size = 0;
                                decimal.TryParse(instr_info.TickSize, out tick_size);
                                // Same 10^10 scaling as in the stock builder: TickSize "0.2" with
                                // tick 1 gives "2000000000|1|1|M".
                                long_tick_size = (long)(tick_size * (decimal)10000000000);
                                order.ChasePrice = long_tick_size.ToString() + "|" + tick.ToString() + "|1|M";
                            }
                            else if (side == 2)
                            {
                                order.OrderType = 11;
                                order.Synthetic = 1;
                            }
                        }
                        else
                        {
                            if (side == 1)
                            {
                                order.OrderType = 10;
                                order.Synthetic = 1;
                            }
                            else
                            {
                                order.OrderType = 11;
                                order.Synthetic = 1;
                            }
                        }
                        break;
                    //Ask 當限價單或追價單使用
                    case 2:
                        // Mirrors the bid branch with the sides swapped: the chase order is for
                        // short positions, and long positions get type 11 with Synthetic 1.
                        if (combobox_tif.SelectedIndex > 0)
                        {
                            order.TimeInForce = combobox_tif.SelectedIndex;
                        }
                        order.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        if (tick != 0)
                        {
                            if (side == 1)
                            {
                                order.OrderType = 11;
                                order.Synthetic = 1;
                            }
                            else if (side == 2)
                            {
                                order.OrderType = 2;
                                instr_info = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                tick_size = 0;
                                decimal.TryParse(instr_info.TickSize, out tick_size);
                                long_tick_size = (long)(tick_size * 10000000000);
                                order.ChasePrice = long_tick_size.ToString() + "|" + tick.ToString() + "|1|M";
                            }
                        }
                        else
                        {
                            if (side == 1)
                            {
                                order.OrderType = 11;
                                order.Synthetic = 1;
                            }
                            else
                            {
                                order.OrderType = 10;
                                order.Synthetic = 1;
                            }
                        }
                        break;
                    //五檔轉限價
                    case 3:
                        // As in the stock builder, these types send price "0" with TimeInForce 2,
                        // whatever the combobox shows.
                        order.OrderType = 22;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;
                    //全部成交或轉限價
                    case 4:
                        order.OrderType = 20;
                        order.TimeInForce = 2;
                        order.Price = "0";
                        break;
                }

                // As in the stock builder, a long position is closed by a Sell and a short
                // position by a Buy.
                string content = "";
                if (side == 1)
                {
                    order.Side = 2;
                    content = "Sell";
                }
                else if (side == 2)
                {
                    order.Side = 1;
                    content = "Buy";
                }
                content = content + " Qty=" + qty;

                JObject uk2 = new JObject();
                uk2["MSG"] = content;
                order.UserKey2 = uk2.ToString(Formatting.None, null);
                
                // The closable amount is every long contract for side 1, and for side 2 the short
                // quantity minus Covered. For example, SumShortQty 5 and Covered 2 give 3.
                int closeqty = 0;
                if (side == 1)
                {
                    closeqty = pdata.SumLongQty;
                }
                else
                {
                    closeqty = pdata.SumShortQty - pdata.Covered;
                }

                // Continuing that example with qty 5: the first order goes out with PositionEffect
                // 4 and quantity 3. The same object is then changed to PositionEffect 11 and
                // quantity 2 and sent again, and this second send happens even if the first
                // returned an error code.
                if (qty > closeqty)
                {
                    order.PositionEffect = 4;
                    order.OrderQty = closeqty;

                    // Slicing is reset before each send because the object is reused. For
                    // "TC.O.SSE" symbols, bid or ask orders above 10 are sliced with DiscloseQty
                    // 10, and orders of price types 0, 3 and 4 above 5 are sliced with DiscloseQty
                    // 5. So a market close of 12 gets DiscloseQty 5, while a bid close of 8 is not
                    // sliced.
                    order.SlicedType = 0;
                    order.DiscloseQty = 0;
                    if (order.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if (order.OrderQty > 10)
                            {
                                order.SlicedType = 1;
                                order.DiscloseQty = 10;
                            }
                        }
                        else if (order.OrderQty > 5)
                        {
                            order.SlicedType = 1;
                            order.DiscloseQty = 5;
                        }
                    }
                    // Nothing is sent here without TradeAPI. A zero quantity, such as closeqty 0
                    // when Covered equals the short quantity, skips this order and goes straight
                    // to the remainder.
                    if (TradeAPI != null)
                    {
                        if (order.OrderQty > 0)
                        {
                            int result = TradeAPI.NewOrder2(9, order);
                            Func.SystemLogger(LogStatus.Order, this, "[New Order] ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString() + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString() + " ●[OrderType]" + order.OrderType.ToString() + " ●[PositionEffect]" + order.PositionEffect.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[Price]" + order.Price.ToString() + " ●[ChasePrice]" + order.ChasePrice.ToString() + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TouchPrice]" + order.TouchPrice.ToString() + " ●[TouchField]" + order.TouchField.ToString() + " ●[TouchCondition]" + order.TouchCondition.ToString() + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString() + " ●[Synthetic]" + order.Synthetic.ToString());
                           
                            if (result < 0)
                            {
                                string symbolname = QuoteAPI.GetSymbolName(order.Symbol);
                                string errstr = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                                Func.SystemLogger(LogStatus.Order, this, "[New Order] error message = " + errstr + " symbol = " + order.Symbol);
                                DialogWindow dw = new DialogWindow(DialogWindow.DialogType.Yes, true, "", "");
                                dw.Owner = Prop.MainWindow;
                                dw.text1.Text = errstr + Environment.NewLine + "(" + symbolname + ")";
                                dw.ShowDialog();
                            }
                        }
                    }
                    // The remainder beyond the closable amount goes out as a second order with
                    // PositionEffect 11 and the same slicing rules.
                    order.PositionEffect = 11;
                    order.OrderQty = qty - closeqty;

                    order.SlicedType = 0;
                    order.DiscloseQty = 0;
                    if (order.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if (order.OrderQty > 10)
                            {
                                order.SlicedType = 1;
                                order.DiscloseQty = 10;
                            }
                        }
                        else if (order.OrderQty > 5)
                        {
                            order.SlicedType = 1;
                            order.DiscloseQty = 5;
                        }
                    }
                    if (TradeAPI != null)
                    {
                        if (order.OrderQty > 0)
                        {
                            int result = TradeAPI.NewOrder2(9, order);
                            Func.SystemLogger(LogStatus.Order, this, "[New Order] ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString() + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString() + " ●[OrderType]" + order.OrderType.ToString() + " ●[PositionEffect]" + order.PositionEffect.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[Price]" + order.Price.ToString() + " ●[ChasePrice]" + order.ChasePrice.ToString() + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TouchPrice]" + order.TouchPrice.ToString() + " ●[TouchField]" + order.TouchField.ToString() + " ●[TouchCondition]" + order.TouchCondition.ToString() + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString() + " ●[Synthetic]" + order.Synthetic.ToString());

                            if (result < 0)
                            {
                                string symbolname = QuoteAPI.GetSymbolName(order.Symbol);
                                string errstr = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                                Func.SystemLogger(LogStatus.Order, this, "[New Order] error message = " + errstr + " symbol = " + order.Symbol);
                                DialogWindow dw = new DialogWindow(DialogWindow.DialogType.Yes, true, "", "");
                                dw.Owner = Prop.MainWindow;
                                dw.text1.Text = errstr + Environment.NewLine + "(" + symbolname + ")";
                                dw.ShowDialog();
                            }
                        }
                    }
                }
                else
                {
                    // When qty fits within the closable amount, a single PositionEffect 4 order
                    // covers all of it.
                    order.PositionEffect = 4;
                    order.OrderQty = qty;

                    order.SlicedType = 0;
                    order.DiscloseQty = 0;
                    if (order.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if (order.OrderQty > 10)
                            {
                                order.SlicedType = 1;
                                order.DiscloseQty = 10;
                            }
                        }
                        else if (order.OrderQty > 5)
                        {
                            order.SlicedType = 1;
                            order.DiscloseQty = 5;
                        }
                    }
                    if (TradeAPI != null)
                    {
                        if (order.OrderQty > 0)
                        {
                            int result = TradeAPI.NewOrder2(9, order);
                            Func.SystemLogger(LogStatus.Order, this, "[New Order] ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString() + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString() + " ●[OrderType]" + order.OrderType.ToString() + " ●[PositionEffect]" + order.PositionEffect.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[Price]" + order.Price.ToString() + " ●[ChasePrice]" + order.ChasePrice.ToString() + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TouchPrice]" + order.TouchPrice.ToString() + " ●[TouchField]" + order.TouchField.ToString() + " ●[TouchCondition]" + order.TouchCondition.ToString() + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString() + " ●[Synthetic]" + order.Synthetic.ToString());

                            if (result < 0)
                            {
                                string symbolname = QuoteAPI.GetSymbolName(order.Symbol);
                                string errstr = TCoreAPI.Util.GetNewOrderErrorMsg(result);
                                Func.SystemLogger(LogStatus.Order, this, "[New Order] error message = " + errstr + " symbol = " + order.Symbol);
                                DialogWindow dw = new DialogWindow(DialogWindow.DialogType.Yes, true, "", "");
                                dw.Owner = Prop.MainWindow;
                                dw.text1.Text = errstr + Environment.NewLine + "(" + symbolname + ")";
                                dw.ShowDialog();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a malformed matrix entry, is only logged; any order
                // already sent stays sent.
                Func.SystemLogger(LogStatus.ErrorStackTrace, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The market button's price type is settled from the matrix. The window closes after the
        /// attempt, whether or not an order went out or a dialog was shown.
        /// </summary>
        private void btn_market_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition(2);
            Close();
        }

        /// <summary>
        /// The ask button passes code 1, so the order is priced from pdata.Ask.
        /// </summary>
        private void btn_ask_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition(1);
            Close();
        }

        /// <summary>
        /// The bid button passes code 0, so the order is priced from pdata.Bid.
        /// </summary>
        private void btn_bid_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition(0);
            Close();
        }

        /// <summary>
        /// A tick change only updates the tick preview price; the value is read again when an order
        /// is built.
        /// </summary>
        private void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }

        /// <summary>
        /// Ticking or clearing the box switches the tick and TIF controls on or off through
        /// SetButton.
        /// </summary>
        private void checkBox_tick_Click(object sender, RoutedEventArgs e)
        {
            SetButton();
        }

        /// <summary>
        /// Only Checked is handled, but choosing one radio unchecks the other, so either handler
        /// covers a side change.
        /// </summary>
        private void radioButton_short_Checked(object sender, RoutedEventArgs e)
        {
            SetButton();
        }

        private void radioButton_long_Checked(object sender, RoutedEventArgs e)
        {
            SetButton();
        }

        /// <summary>
        /// Rebuilds the side-dependent labels and the tick preview from the current control values.
        /// It is called by the constructor and every control handler and never changes an order.
        /// </summary>
        private void SetButton()
        {
            try
            {
                int qty = 0;
                if (radioButton_long.IsChecked.Value)
                {
                    qty = intUpDown_longQty.Value.Value;
                }
                else
                {
                    qty = intUpDown_shortQty.Value.Value;
                }

                // Long positions are closed by selling, so both price rows read Sell with the
                // chosen quantity; short positions read Buy. The bid and ask shown are the values
                // held in pdata, and this window does not refresh them.
                if (radioButton_long.IsChecked.Value)
                {
                    text_bidQty.Text = ((string)Func.GetResource("ClosePositionWindow.k18", "Sell")).ToString() + " " + qty;
                    text_bid.Text = "@" + ((string)Func.GetResource("ClosePositionWindow.k15", "Bid ")).ToString() + " " + pdata.Bid;
                    text_askQty.Text = ((string)Func.GetResource("ClosePositionWindow.k18", "Sell")).ToString() + " " + qty;
                    text_ask.Text = "@" + ((string)Func.GetResource("ClosePositionWindow.k16", "Ask ")).ToString() + " " + pdata.Ask;
                    btn_market.Content = ((string)Func.GetResource("ClosePositionWindow.k14", "Sell")).ToString();
                }
                else
                {
                    text_bidQty.Text = ((string)Func.GetResource("ClosePositionWindow.k17", "Buy")).ToString() + " " + qty;
                    text_bid.Text = "@" + ((string)Func.GetResource("ClosePositionWindow.k15", "Bid ")).ToString() + " " + pdata.Bid;
                    text_askQty.Text = ((string)Func.GetResource("ClosePositionWindow.k17", "Buy")).ToString() + " " + qty;
                    text_ask.Text = "@" + ((string)Func.GetResource("ClosePositionWindow.k16", "Ask ")).ToString() + " " + pdata.Ask;
                    btn_market.Content = ((string)Func.GetResource("ClosePositionWindow.k13", "Buy")).ToString();
                }

                // The tick spinner and TIF box are enabled only while the tick check box is
                // ticked. When it is cleared, the last TIF selection stays and bid or ask orders
                // still use it.
                if (checkBox_tick.IsChecked.Value)
                {
                    intUpDown_tick.IsEnabled = true;
                    combobox_tif.IsEnabled = true;

                    // The preview follows pdata.Side, not the radio button. For Side 1 a positive
                    // tick moves below the bid: tick 2 gives "-2", and the label shows
                    // GetPriceByTick(symbol, bid, -2). A negative tick such as -3 gives "+3".
                    string tick_str = Math.Abs(intUpDown_tick.Value.Value).ToString();

                    if (pdata.Side == 1)
                    {
                        if (intUpDown_tick.Value.Value >= 0)
                        {
                            tick_str = "-" + tick_str;
                        }
                        else
                        {
                            tick_str = "+" + tick_str;
                        }
                        decimal bid = 0;
                        decimal.TryParse(pdata.Bid, out bid);
                        decimal bidTick = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, bid, int.Parse(tick_str));
                        text_bidTick.Text = ((string)Func.GetResource("ClosePositionWindow.k12", "")).ToString() + " " + bidTick;
                        text_bidTick.Visibility = Visibility.Visible;
                        text_askTick.Visibility = Visibility.Collapsed;
                    }
                    else if (pdata.Side == 2)
                    {
                        // For Side 2 the tick keeps its sign and moves from the ask: tick 2 gives
                        // "+2". Any other Side shows no preview. If Bid or Ask does not parse, the
                        // preview is computed from 0.
                        if (intUpDown_tick.Value.Value >= 0)
                        {
                            tick_str = "+" + tick_str;
                        }
                        else
                        {
                            tick_str = "-" + tick_str;
                        }
                        decimal ask = 0;
                        decimal.TryParse(pdata.Ask, out ask);
                        decimal askTick = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, ask, int.Parse(tick_str));
                        text_askTick.Text = ((string)Func.GetResource("ClosePositionWindow.k12", "")).ToString() + " " + askTick;
                        text_askTick.Visibility = Visibility.Visible;
                        text_bidTick.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    intUpDown_tick.IsEnabled = false;
                    combobox_tif.IsEnabled = false;
                    text_bidTick.Visibility = Visibility.Collapsed;
                    text_askTick.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ErrorStackTrace, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the template's close button and title bar by their part names. A template without
        /// either part just leaves out that behavior.
        /// </summary>
        public override void OnApplyTemplate()
        {
            //Closeボタンイベント
            try
            {
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                {
                    btnClose.Click += btn_close_Click;
                }

                Border bdrTitlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdrTitlebar != null)
                {
                    bdrTitlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ErrorStackTrace, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the custom title bar move the window. It runs only from MouseLeftButtonDown,
            // while the left button is pressed.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // The template's close button only closes the window; no order is sent.
            Close();
        }
    }
}
