using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// 改價改量視窗
    /// </summary>
    public class EditOrderWindow : Window
    {
        ReportData report;
        TextBox txt_qty = new TextBox(), txt_price = new TextBox(), txt_stopPrice = new TextBox();

        /// <summary>
        /// Fields start from the report's current leaves qty, order price and stop price. The OK
        /// handler compares the texts against the report to decide what changed.
        /// </summary>
        public EditOrderWindow(ReportData report)
        {
            this.report = report;
            Title = report.ProductName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            txt_qty.Text = report.LeavesQty.ToString();
            txt_price.Text = report.OrderPrice;
            txt_stopPrice.Text = report.StopPrice;
            // Price is editable only for limit-style order types. For any other type the OK
            // handler sends 0 as the price.
            txt_price.IsEnabled = report.OrderType == (int)Common.OrderType.LIMIT || report.OrderType == (int)Common.OrderType.STOP_LIMIT || report.OrderType == (int)Common.OrderType.TRAILING_LIMIT;
            // This range test relies on the numeric order of Common.OrderType. Every value from
            // STOP to TRAILING_LIMIT gets an editable stop price, so reordering that enum changes
            // which orders send one.
            txt_stopPrice.IsEnabled = report.OrderType >= (int)Common.OrderType.STOP && report.OrderType <= (int)Common.OrderType.TRAILING_LIMIT;

            Grid grid = new Grid { Margin = new Thickness(12) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            string[] labels = { Func.GetResource("EditOrderWindow.k01", "Qty").ToString(), Func.GetResource("EditOrderWindow.k02", "Price").ToString(), Func.GetResource("EditOrderWindow.k03", "Stop Price").ToString() };
            TextBox[] boxes = { txt_qty, txt_price, txt_stopPrice };
            for (int i = 0; i < 3; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                TextBlock label = new TextBlock { Text = labels[i], Margin = new Thickness(0, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(label, i);
                Grid.SetRow(boxes[i], i);
                Grid.SetColumn(boxes[i], 1);
                boxes[i].Margin = new Thickness(0, 4, 0, 4);
                grid.Children.Add(label);
                grid.Children.Add(boxes[i]);
            }
            Button btn_ok = new Button { Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString(), IsDefault = true, MinWidth = 80, Margin = new Thickness(6) };
            Button btn_cancel = new Button { Content = Func.GetResource("OrderManager.DialogWindow.k03").ToString(), IsCancel = true, MinWidth = 80, Margin = new Thickness(6) };
            btn_ok.Click += btn_ok_Click;
            Content = new StackPanel { Children = { grid, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Children = { btn_ok, btn_cancel } } } };
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int qty;
                // A qty that is not an integer does nothing and shows no message, and the window
                // stays open.
                if (!int.TryParse(txt_qty.Text, out qty))
                    return;

                bool qtyChanged = report.LeavesQty != qty;
                // Prices are compared as raw text, so "100" against "100.0" counts as a change.
                bool priceChanged = report.OrderPrice != txt_price.Text || report.StopPrice != txt_stopPrice.Text;
                // -1 means nothing changed. No request is sent, but the window still closes with a
                // true result.
                int status = qtyChanged && priceChanged ? (int)Common.OrderStatus.BOTH : qtyChanged ? (int)Common.OrderStatus.QTYONLY : priceChanged ? (int)Common.OrderStatus.PRICEONLY : -1;
                long price = txt_price.IsEnabled ? Util.ConvertToTrade(report.Symbol, txt_price.Text) : 0;
                long stopPrice = txt_stopPrice.IsEnabled ? Util.ConvertToTrade(report.Symbol, txt_stopPrice.Text) : 0;
                if (status >= 0)
                {
                    // The API gets the reduction, not the new qty: leaves 10 edited to 7 sends 3.
                    int ret = ChangeOrderPriceVolume(status, report.ReportID, report.LeavesQty - qty, price, stopPrice);
                    // On a rejection the window stays open so the user can correct the input.
                    if (ret < 0)
                    {
                        // 改單被拒: 顯示原因, 列表維持原值
                        DialogWindow dw = new DialogWindow(DialogWindow.DialogType.Yes, true, "", "");
                        dw.Owner = this;
                        dw.text1.Text = Util.GetNewOrderErrorMsg(ret) + Environment.NewLine + "(" + report.ProductName + ")";
                        dw.ShowDialog();
                        return;
                    }
                    // Only ret == 1 stores the edits on the report. Any other non-negative result
                    // closes the window without storing them.
                    if (ret == 1)
                    {
                        report.OrderQty_Change = qty;
                        report.OrderPrice_Change = txt_price.Text;
                        report.StopPrice_Change = txt_stopPrice.Text;
                    }
                }
                // Setting DialogResult closes the window. It throws unless the window was opened
                // with ShowDialog, and that exception lands in the catch below.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and the window stays open with the user's input.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 改單 (status: Common.OrderStatus; qty: 減量); 回傳 API 結果 (1 = 接受, 負值 = Util.GetNewOrderErrorMsg 代碼)
        /// </summary>
        public static int ChangeOrderPriceVolume(int status, string reportID, int qty, long price, long stopPrice)
        {
            try
            {
                // A missing trade API returns -1, the same code as an exception, so the caller
                // shows the message for -1.
                if (ToggleButtons.TradeAPI == null)
                    return -1;
                NOPReplaceOrder nop = new NOPReplaceOrder();
                nop.ReportID = reportID;
                nop.ReplaceExecType = status;
                nop.OrderQty = qty;
                nop.Price = price;
                nop.StopPrice = stopPrice;
                int ret = ToggleButtons.TradeAPI.ReplaceOrder(nop);
                // Every call that reaches the API is logged with its arguments and result, whether
                // accepted or rejected.
                Func.SystemLogger(LogStatus.INFO, null, "[ChangeOrderPriceVolume] reportID=" + reportID + " status=" + status + " qty=" + qty + " price=" + price + " stopPrice=" + stopPrice + " return=" + ret);
                return ret;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
                return -1;
            }
        }
    }
}
