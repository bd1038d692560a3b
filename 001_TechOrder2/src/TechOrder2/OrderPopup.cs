/*
 * Popup opened at the mouse over an order line, showing the line's price with Buy and Sell
 * buttons. m_price and blc must be set before setMainControl, which reads both. A button click
 * places a new order at that price and disables the popup until setBorderHide is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TechLine.Controller;
using TechLine.Components.Base;

namespace TechOrder2
{
    /// <summary>
    /// 下單線的下單視窗: 以線上價格買進/賣出 (委託帶 ORDERLINE)
    /// </summary>
    public class OrderPopup : Popup
    {
        public OrderControl TC_OrderCtrl = null;
        public double m_price;
        public BaseLineClass blc;
        MultiMainControl mainControl;
        TextBlock txt_price = new TextBlock { Margin = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
        Border bd = new Border { Background = SystemColors.ControlBrush, BorderBrush = Brushes.Gold };

        public OrderPopup()
        {
            // Clicking outside the popup closes it.
            StaysOpen = false;
            Placement = PlacementMode.MousePoint;
            bd.Child = new StackPanel { Orientation = Orientation.Horizontal, Children = { txt_price, CreateButton("Buy", 1), CreateButton("Sell", 2) } };
            Child = bd;
        }

        Button CreateButton(string text, int side)
        {
            Button btn = new Button { Content = text, MinWidth = 50, Margin = new Thickness(2) };
            btn.Click += (s, e) => sentOrder(side);
            return btn;
        }

        void sentOrder(int side)
        {
            // Clicks are ignored until the order controller has been set and setMainControl has
            // been called.
            if (TC_OrderCtrl == null || mainControl == null) return;
            // A thicker border and disabled buttons mark an order that is waiting for its report.
            bd.BorderThickness = new Thickness(2);
            bd.IsEnabled = false;
            // The line is handed to the controller before the order is placed.
            TC_OrderCtrl.TC_OrderItem = blc;
            // A non-positive controller order type falls back to ORDER_ROD.
            int orderType = TC_OrderCtrl.m_OrderType > 0 ? TC_OrderCtrl.m_OrderType : (int)OrderType.ORDER_ROD;
            TC_OrderCtrl.TC_NewPlaceOrder(orderType, side, m_price.ToString(), mainControl.TC_Symbol);
        }

        public void setMainControl(MultiMainControl mainCtrl)
        {
            mainControl = mainCtrl;
            PlacementTarget = blc;
            txt_price.Text = mainControl.TC_ValueFormat(m_price, 2, 4);
        }

        /// <summary>
        /// 結束等待回報的狀態
        /// </summary>
        public void setBorderHide()
        {
            bd.BorderThickness = new Thickness(0);
            bd.IsEnabled = true;
        }
    }
}
