/*
 * Base for chart tags of orders and fills. creatItem copies an execution report's fields into the
 * item. setPosition then places the item, and its optional price tag, on the order canvas at the
 * matching price, and removeItem detaches both. setParam parses take-profit and stop-loss
 * settings, and getPlacePrice turns them into an order price. isStrike must be set before
 * creatItem, because it decides whether a price tag is created. It must also be set before
 * setPosition, where it selects the price source and the offsets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using TechLine.Controller;
using TechLine.Components.Base;
using TCTradeWrapperAPILib;

namespace TechOrder2
{
    /// <summary>
    /// 圖上委託/成交標籤的基底 (OrderItem, StrikeItem)
    /// </summary>
    public class BaseItem : UserControl
    {
        /// <summary>
        /// Static, so one confirmation window and one detail panel are shared by every item.
        /// </summary>
        public static UserWindow chkWin = null;
        public static MsgControl M_MSG = new MsgControl();

        public MainControlInterface mainControl = null;
        public BaseControl m_tech = null;
        public Path drawTag = new Path();
        public TagItem priceItem = null;

        public string m_price = "", m_reportId = "", m_orderId = "", m_Type = "";
        public string profitId = "", stoplossId = "", buysellId = "", buysellOId = "";
        public int m_ItemType, m_ExecType, m_CumQty, m_LeavesQty, m_OrderQty, m_Side, m_TransactDate, m_TransactTime;
        public int m_buysellQTY, m_ProfitQTY, m_StopLossQTY;
        public long l_Price, m_StrikePrice, m_TickValue;
        public bool isStrike, isProfit, isStopLoss;
        public int pointProfit, pointStopLoss;
        public double d_rightDis;
        string[] profitParam, stoplossParam;    //點數:類型(0市價,1滑價):滑價點數

        public virtual void creatItem(MainControlInterface mainctrl, BaseControl techline, RPTExecutionReport report)
        {
            mainControl = mainctrl;
            m_tech = techline;
            m_reportId = report.ReportID;
            m_orderId = report.OrderID;
            m_ExecType = report.ExecType;
            m_CumQty = report.CumQty;
            m_LeavesQty = report.LeavesQty;
            m_OrderQty = report.OrderQty;
            m_Side = report.Side;
            m_StrikePrice = report.AvgPrice;
            l_Price = report.Price;
            m_TransactDate = report.TransactDate;
            m_TransactTime = report.TransactTime;
            // Only order items get a price tag. Its text is whatever m_price holds at this point,
            // because the report does not set m_price.
            if (!isStrike)
            {
                if (priceItem == null) priceItem = new TagItem();
                priceItem.getValueTxt().Text = m_price;
            }
        }

        /// <summary>
        /// 依成交時間與價格放到委託圖層
        /// </summary>
        public virtual bool setPosition()
        {
            Canvas cvs = (mainControl == null || m_tech == null) ? null : mainControl.TC_OrderContainer.TC_OrderCanvas;
            // Fills use the report's average price, scaled by 1e10, so 1234500000000 becomes
            // 123.45. Orders replace this with m_price, parsed below; if the parse fails, false is
            // returned.
            double price = m_StrikePrice / 1e10;
            if (cvs == null || (!isStrike && !double.TryParse(m_price, out price))) return false;
            Point p = mainControl.TC_OrderCtrl.TC_getOrderItemPosition(this, price);
            // A negative Y is treated as not placeable: the item is not added to the canvas and
            // false is returned.
            if (p.Y < 0) return false;
            d_rightDis = Math.Max(p.X, 0);
            // The item is added only when missing, so setPosition can be called again just to move
            // it.
            if (!cvs.Children.Contains(this)) cvs.Children.Add(this);
            Canvas.SetRight(this, isStrike ? p.X : 0);
            // Vertical offsets: fills with m_ItemType 0 move up 9, other fills do not move, and
            // orders move up 8. The price tag sits 7 up.
            Canvas.SetTop(this, p.Y - (isStrike ? (m_ItemType == 0 ? 9 : 0) : 8));
            if (priceItem != null)
            {
                if (!cvs.Children.Contains(priceItem)) cvs.Children.Add(priceItem);
                Canvas.SetTop(priceItem, p.Y - 7);
            }
            return true;
        }

        public virtual void removeItem()
        {
            (Parent as Panel)?.Children.Remove(this);
            (priceItem?.Parent as Panel)?.Children.Remove(priceItem);
        }

        public virtual void updateValue() { }

        public virtual void revertPrice() { }

        /// <summary>
        /// 停利(1)/停損(2)設定, 格式 點數:類型:滑價點數
        /// </summary>
        public void setParam(string sparam, int type)
        {
            string[] sp = sparam.Split(':');
            // Split always yields at least one part, so sp[0] exists. A non-numeric point count
            // throws, and a fractional one is truncated, so 2.7 gives 2.
            int point = (int)double.Parse(sp[0]);
            if (type == 1)
            {
                isProfit = true; pointProfit = point; profitParam = sp;
            }
            else
            {
                isStopLoss = true; pointStopLoss = point; stoplossParam = sp;
            }
        }

        /// <summary>
        /// 停利/停損單的委託價 (0為市價)
        /// </summary>
        public long getPlacePrice(int type)
        {
            bool profit = type == (int)OrderType.PROFIT;
            string[] sp = profit ? profitParam : stoplossParam;
            // Anything other than a three-part setting whose type is "1" yields 0, the market
            // case.
            if (sp == null || sp.Length != 3 || sp[1] != "1") return 0;
            long ticks = (profit ? pointProfit : pointStopLoss) + int.Parse(sp[2]);
            // Take-profit on a buy (side 1) and stop-loss on a sell move the price up; the other
            // two cases move it down. Example: a buy with pointProfit 10, slippage 2 and tick 5
            // gives the fill price plus 60.
            return m_StrikePrice + ((m_Side == 1) == profit ? ticks : -ticks) * m_TickValue;
        }
    }
}
