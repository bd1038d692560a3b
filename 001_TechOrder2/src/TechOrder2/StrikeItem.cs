/*
 * Shows a trade as a small colored triangle on the chart, with an optional button that sends a
 * buy/sell request through the order control for the quantity still open. The constructor builds
 * the layout and an empty path figure. creatItem then draws the triangle, colors it from the side
 * and builds the hover table, which both the mouse-enter handler and the button's confirmation
 * dialog display. updateQty collects per-id quantities into m_buysellQTY, and updateValue uses
 * that total to relabel or hide the button.
 */
using static I4Framework.Define;
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using I4Framework;
using TechLine.Controller;
using TechLine.Components.Base;
using TCTradeWrapperAPILib;
using Order;
using System.Windows.Media.TextFormatting;
using System.Collections.Generic;
using Newtonsoft.Json;
using TCoreAPI;
using System.Data;
using TechLine;

namespace TechOrder2
{
    public class StrikeItem : BaseItem 
    {
        private Button btn_bs;
        /// <summary>
        /// Local trade hour and minute packed as HHmm, set by setToolTip; 14:35 becomes 1435.
        /// </summary>
        private int iHHmm = 0;
        /// <summary>
        /// Latest quantity seen for each id. updateQty adds to m_buysellQTY only the change against
        /// this value.
        /// </summary>
        private Dictionary<string, int> buysellQtyMap = new  Dictionary<string, int>();
        private PathFigure myPathFigure = new PathFigure(); 
        private DataTable popdata = null;

        /// <summary>
        /// The base drawTag goes onto the canvas here and gets the figure that creatItem fills
        /// later. The button starts hidden.
        /// </summary>
        public StrikeItem()
        {
            Grid _ctrl = new Grid();
            _ctrl.Height = 25;
            _ctrl.Width = 16;
            this.Content = _ctrl; 

            Canvas _cvs = new Canvas();
            _cvs.Background = Brushes.Transparent;
            _ctrl.Children.Add(_cvs);

            btn_bs = new Button();
            btn_bs.Height = 16;
            btn_bs.Width = 16;
            btn_bs.VerticalAlignment = VerticalAlignment.Bottom;
            btn_bs.HorizontalAlignment = HorizontalAlignment.Center;
            btn_bs.Style = Func.GetResource("buysellButton") as Style;
            _ctrl.Children.Add(btn_bs);
            btn_bs.Click += btn_bs_Click;
            PathGeometry myPathGeometry = new PathGeometry();

            myPathFigure.IsClosed = true;
            _cvs.Children.Add(drawTag);
            drawTag.Data = myPathGeometry;
            myPathGeometry.Figures.Add(myPathFigure);
        
            isStrike = true;
            this.MouseEnter += StrikeItem_MouseEnter;
            this.MouseLeave += StrikeItem_MouseLeave;
           btn_bs.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clears the popup content as well as closing it.
        /// </summary>
        private void StrikeItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (mainControl != null)
            {
                mainControl.TC_UserPopup.IsOpen = false;
                mainControl.TC_UserPopup.TC_Clear();
            }
        }

        /// <summary>
        /// Shows the setToolTip table in the shared popup below this item. Placement is reset only
        /// when the popup was last used with another m_type.
        /// </summary>
        private void StrikeItem_MouseEnter(object sender, MouseEventArgs e)
        {
            M_MSG.setPopData(popdata);
            mainControl.TC_UserPopup.PlacementTarget = this;
            mainControl.TC_UserPopup.StaysOpen = true;

            if (mainControl.TC_UserPopup.m_type != 2)
            {
                mainControl.TC_UserPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                mainControl.TC_UserPopup.m_type = 2;
            }

            mainControl.TC_UserPopup.changeContent(BaseItem.M_MSG);
            mainControl.TC_UserPopup.IsOpen = true;
        }
         
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (mainControl == null)
            {
                return;
            }
            string sGroup = Group as string;
            if (sGroup == mainControl.TC_OrderMsg)
            {

            }
        }

        /// <summary>
        /// The hover table doubles as the confirmation content. On OK the button is disabled before
        /// the request goes out, so another click cannot resend it.
        /// </summary>
        private void btn_bs_Click(object sender, RoutedEventArgs e)
        {
            mainControl.TC_UserPopup.TC_Clear();
            M_MSG.setPopData(popdata);

            if (BaseItem.chkWin == null)
            {
                BaseItem.chkWin = new UserWindow();
                BaseItem.chkWin.Owner = System.Windows.Application.Current.MainWindow;
            }

            BaseItem.chkWin.SetContent(BaseItem.M_MSG);
            BaseItem.chkWin.SetButtonText(Func.GetResource("TechApp.TechOrder.k40").ToString());
            BaseItem.chkWin.ShowDialog();
            if (BaseItem.chkWin.isOK)
            {
                btn_bs.IsEnabled = false;
                mainControl.TC_OrderCtrl.TC_sentBuySell(this, mainControl.TC_Symbol,  0);
            }
        }

        /// <summary>
        /// Base cleanup runs first, and the m_tech check lets only the first call clear the
        /// references.
        /// </summary>
        public override void removeItem()
        {
            base.removeItem();
            if (m_tech != null)
            {
                mainControl.TC_UserPopup.IsOpen = false;
                m_tech.isOrderDrag = false;
                drawTag = null;
                mainControl = null;
                m_tech = null;
            }
        }

        /// <summary>
        /// m_Side 2 gives green and any other side red. Item type 0 draws a downward triangle 16
        /// wide and 9 tall and shows the button; any other type draws an upward triangle and hides
        /// it. Segments are appended, not replaced, so this runs once per item.
        /// </summary>
        public override void creatItem(MainControlInterface mainctrl, BaseControl techline, RPTExecutionReport report)
        {
            base.creatItem(mainctrl,techline,report);
           
            SolidColorBrush scb = new SolidColorBrush(); 
            if (m_Side == 2)
            {
                scb.Color = Colors.Green;
            }
            else
            {
                scb.Color = Colors.Red;
            }

            if (m_ItemType == 0) //ASK
            {
                myPathFigure.StartPoint = new Point(0, 0);
                myPathFigure.Segments.Add(new LineSegment(new Point(0, 0), false));
                myPathFigure.Segments.Add(new LineSegment(new Point(8, 9), true));
                myPathFigure.Segments.Add(new LineSegment(new Point(16, 0), true));
                btn_bs.Visibility = Visibility.Visible;
            }
            else   //BID
            { 
                myPathFigure.StartPoint = new Point(8, 0);
                myPathFigure.Segments.Add(new LineSegment(new Point(8, 0), false));
                myPathFigure.Segments.Add(new LineSegment(new Point(0, 9), true));
                myPathFigure.Segments.Add(new LineSegment(new Point(16, 9), true));
                myPathFigure.Segments.Add(new LineSegment(new Point(8, 0), true));
                btn_bs.Visibility = Visibility.Hidden;
            }
            scb.Freeze();
            drawTag.Fill =  scb;

            // Stores the tick value in the same 1e10 fixed-point scale used for prices.
            m_TickValue = (long)(mainControl.TC_GetTickValue * 1e10);
            setToolTip();
        }

        private void setToolTip()
        {
            DateTime tempDT = MultiMainControl.UtcToLocal(m_TransactDate, m_TransactTime);

            iHHmm = tempDT.Hour * 100 + tempDT.Minute;

            // Filled quantity minus the quantity already counted by updateQty. The button label
            // changes only when this is positive.
            int leaveQTY = m_CumQty - m_buysellQTY;
            if (leaveQTY > 0)
            {
                btn_bs.Content = leaveQTY.ToString();
            } 

            // A zero order price is shown as the market label instead of a number.
            string price = (l_Price==0)? Func.GetResource("TechApp.TechOrder.k33", "Market").ToString():m_price;
            int s = 0;
            // s indexes the row being filled. A blank row is always added ahead of the next entry,
            // so the LeaveQty branch, which is skipped for item type 1, adds its own follow-up
            // row.
            popdata = mainControl.TC_OrderCtrl.CreatePopTable();
            popdata.Rows.Add("");
            popdata.Rows[s]["NAME"] = Func.GetResource("TechApp.TechOrder.k17", "IdNo");
            popdata.Rows[s]["VALUE"] = m_reportId;

            popdata.Rows.Add("");
            ++s;
            popdata.Rows[s]["NAME"] = Func.GetResource("TechApp.TechOrder.k41", "OrdId");
            popdata.Rows[s]["VALUE"] = m_orderId;


            popdata.Rows.Add("");
            ++s;
            popdata.Rows[s]["NAME"] = Func.GetResource("TechApp.TechOrder.k18", "TradeQty");
            popdata.Rows[s]["VALUE"] = m_CumQty.ToString() + Func.GetResource("TechApp.TechOrder.k30", "Qty:");

            popdata.Rows.Add("");
            if (m_ItemType!=0x01)
            {
                ++s;
                popdata.Rows[s]["NAME"] = Func.GetResource("TechApp.TechOrder.k19", "LeaveQty");
                popdata.Rows[s]["VALUE"] = leaveQTY.ToString() + Func.GetResource("TechApp.TechOrder.k30", "Qty:"); 

                popdata.Rows.Add(""); 
            }

            ++s;
            popdata.Rows[s]["NAME"] = Func.GetResource("TechApp.TechOrder.k31", "Order");
            popdata.Rows[s]["VALUE"] = price;


            popdata.Rows.Add("");
            ++s;
            popdata.Rows[s]["NAME"] = Func.GetResource("TechApp.TechOrder.k18", "Trade");
            // The trade price is stored scaled by 1e10 and divided back for display.
            popdata.Rows[s]["VALUE"] = (m_StrikePrice / 1e10).ToString();

            // The row is added when buysellId is non-empty, and it displays buysellOId.
            if (buysellId != "")
            {
            popdata.Rows.Add("");
            ++s;
            popdata.Rows[s]["NAME"] = Func.GetResource("TechApp.TechOrder.k32", "IdNo2");
            popdata.Rows[s]["VALUE"] = buysellOId;
            }

            popdata.Rows.Add("");
            ++s;
            popdata.Rows[s]["NAME"] = Func.GetResource("InfoItem.k06", "Date");
            popdata.Rows[s]["VALUE"] = MultiMainControl.TC_GetTimeFormat(m_TransactDate.ToString(), 1);

            popdata.Rows.Add("");
            ++s;
            popdata.Rows[s]["NAME"] = Func.GetResource("InfoItem.k09", "Time");
            popdata.Rows[s]["VALUE"] = tempDT.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Matches only the exact OrderItem type, so derived types also return null.
        /// </summary>
        private OrderItem getOItem(object obj)
        {
            if ((obj != null) && (obj.GetType() == typeof(OrderItem)))
            {
                return (OrderItem)obj;
            }

            return null;
        }


        /// <summary>
        /// Repeated reports for one id replace the earlier value rather than add to it. A first 3
        /// for id A adds 3, a later 5 adds 2, and another 5 changes nothing.
        /// </summary>
        public void updateQty(string sid,int qty)
        {
            if (buysellQtyMap.ContainsKey(sid))
            {
                if (buysellQtyMap[sid] == qty){
                    return;
                } 
            }
            else
            {
                buysellQtyMap[sid] = 0;
            }

            m_buysellQTY += qty - buysellQtyMap[sid];
            buysellQtyMap[sid] = qty;
            
        }

        /// <summary>
        /// Returns at once while the button is hidden, so once this hides it, later calls do
        /// nothing. The open quantity is filled minus counted minus remaining: 10 − 4 − 0 shows 6,
        /// and zero or less hides the button.
        /// </summary>
        public override void updateValue()
        {
            if (btn_bs.Visibility == Visibility.Hidden)
            {
                return;
            }

            int posQTY = m_CumQty - m_buysellQTY - m_LeavesQty;
            if (posQTY > 0)
            {
                btn_bs.Content = posQTY.ToString();
            }
            else
            {
                btn_bs.Visibility = Visibility.Hidden;
            }
        }
    }
}
