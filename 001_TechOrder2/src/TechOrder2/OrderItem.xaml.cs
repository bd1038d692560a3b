/*
 * Shows a working order as a marker on a chart line and turns user actions on it into order
 * requests. Dragging the marker re-prices the order from its new height, and clicking the quantity
 * opens a dialog that can change price and quantity. The close button cancels the order, and also
 * its linked partner when the order type is "5". creatItem fills the inherited state (report id,
 * price, quantities) and builds the hover table that the mouse-enter handler passes to the shared
 * popup. removeItem detaches the item and clears its references.
 */
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows;
using TechLine.Controller;
using TechLine.Components.Base;
using System.Windows.Media;
using I4Framework;
using TCTradeWrapperAPILib;
using System.Data;
using TechLine;

namespace TechOrder2
{
    /// <summary>
    /// OrderItem.xaml 的互動邏輯
    /// </summary> 
    public partial class OrderItem : BaseItem
    {
        /// <summary>
        /// Linked order whose report id appears in the hover table; it is cancelled or removed
        /// together with this one when m_Type is "5".
        /// </summary>
        public OrderItem ocoItem = null;
        private Path drawPathK = new Path();
        /// <summary>
        /// Rows for the hover popup, built once by setToolTip and still null before creatItem has
        /// run.
        /// </summary>
        private DataTable popdata = null;

        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();
        
        public string m_tradeDate;

        public string m_ocoUniqKey;
        public Point startPoint;
        public bool isBuySell = false;
        public string m_status = "";
        public string m_bsType = "";
        /// <summary>
        /// Canvas top and price are saved when a drag starts, so revertPrice can put the marker
        /// back when the drop leaves the price unchanged.
        /// </summary>
        private double m_oriY;
        /// <summary>
        /// While this is true the mouse-down handler returns at once and no drag starts.
        /// </summary>
        public bool isNotMove = true;

        private string m_oriPrice = "";

        public OrderItem()
        {
            InitializeComponent();
            this.MouseEnter += OrderItem_MouseEnter;
            this.MouseLeave += OrderItem_MouseLeave;
            this.MouseLeftButtonDown += OrderItem_MouseLeftButtonDown;
            
            txt_number.MouseLeftButtonUp += txt_number_MouseLeftButtonUp;
        }

        /// <summary>
        /// The dialog works on the remaining quantity. The entered volume is subtracted from
        /// m_LeavesQty, and that difference, not the new quantity, goes to TC_ReplaceOrder. Mode 2
        /// is sent when both the difference and the price change, mode 1 when only the difference
        /// is nonzero, and mode 0 when only the price changes. If neither changes, nothing is sent.
        /// Example: 5 left, 3 entered and the same price send mode 1 with 2.
        /// </summary>
        void txt_number_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_LeavesQty > 0)
            {
                mainControl.TC_UserPopup.IsOpen = false;
                // The confirmation window is shared through a static field. It is created only
                // once and is owned by the main window.
                if (BaseItem.chkWin == null)
                {
                    BaseItem.chkWin = new UserWindow();
                    BaseItem.chkWin.Owner = System.Windows.Application.Current.MainWindow;
                }

                OrderChange askVersion = new OrderChange();
                askVersion.txt_pirce.Text = m_price;
                askVersion.txt_volume.Text = m_LeavesQty.ToString();
                BaseItem.chkWin.SetButtonText(Func.GetResource("TechLine.Avg.k03").ToString());
                BaseItem.chkWin.SetContent(askVersion);
                BaseItem.chkWin.ShowDialog();
                if (BaseItem.chkWin.isOK)
                {
                    int volume;
                    // Text that cannot be parsed counts as zero, which skips every request.
                    if (!Int32.TryParse(askVersion.txt_volume.Text, out volume)) volume = 0;
                    if (volume > 0)
                    {
                        volume = m_LeavesQty - volume;
                        long price = mainControl.TC_TradeFormat(askVersion.txt_pirce.Text, "");
                        if (volume!=0 && l_Price !=  price)
                        {
                             
                            mainControl.TC_OrderCtrl.TC_ReplaceOrder(2, m_reportId, volume, price);
                        }
                        else
                        {
                            if (volume != 0)
                            {
                                mainControl.TC_OrderCtrl.TC_ReplaceOrder(1, m_reportId, volume, price);
                            }
                            else
                            {
                                if (l_Price != price)
                                {
                                    mainControl.TC_OrderCtrl.TC_ReplaceOrder(0, m_reportId, volume, price);
                                }
                            }
                        }
                        
                    } 
                } 
            }
        } 

        /// <summary>
        /// DoDragDrop blocks until the drop finishes, so the code after it reads the marker's final
        /// Canvas top. The +8 is the y of the order line inside the item. It is turned into a chart
        /// value, passed through TC_TickValue and formatted. A changed price sends a price-only
        /// replace (mode 0, volume 0); otherwise the saved position is restored. The drag flags are
        /// cleared in both cases.
        /// </summary>
        private void OrderItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isNotMove || btn_close.IsMouseOver || txt_number.IsMouseOver) return;
            m_oriY = Canvas.GetTop(this);
            m_oriPrice = m_price;
            m_tech.isOrderDrag = true;
            mainControl.TC_DragUserCtrl = this;
            // Tag carries the row, chart and price label for the drop target that handles the
            // "OrderToMove" data.
            this.Tag = new Dictionary<string, object> { { "containerRow", m_tech.TC_row }, { "techline", m_tech }, { "price", priceItem } };
            DragDrop.DoDragDrop(this, new DataObject("OrderToMove", this), DragDropEffects.Copy | DragDropEffects.Move);
            long price = mainControl.TC_TradeFormat(mainControl.TC_TickValue(m_tech.GetValueFromHeight(Canvas.GetTop(this) + 8).ToString()), "");
            // The shown price is updated before the comparison, so revertPrice sees m_price differ
            // from m_oriPrice and restores it.
            changePrice(price);
            if (price != mainControl.TC_TradeFormat(m_oriPrice, ""))
                mainControl.TC_OrderCtrl.TC_ReplaceOrder(0, m_reportId, 0, price);
            else
                revertPrice();
            m_tech.isOrderDrag = false;
            mainControl.TC_DragUserCtrl = null;
        }

        private void OrderItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (mainControl != null)
            {
                mainControl.TC_UserPopup.IsOpen = false; 
            }
        }

        private void OrderItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Fills the shared message control with the table from setToolTip and opens the popup
            // below this item.
            M_MSG.setPopData(popdata);
            mainControl.TC_UserPopup.PlacementTarget = this;
            mainControl.TC_UserPopup.StaysOpen = true;

            // Placement is reset only when the popup was last set up for another m_type.
            if (mainControl.TC_UserPopup.m_type != 2)
            {
                mainControl.TC_UserPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                mainControl.TC_UserPopup.m_type = 2;
            }
             
            mainControl.TC_UserPopup.changeContent(BaseItem.M_MSG);
            mainControl.TC_UserPopup.IsOpen = true; 
        }

        /// <summary>
        /// Restores the price text, the line start point and both Canvas positions saved at drag
        /// start. The price label sits one unit below the item's top.
        /// </summary>
        public override void revertPrice()
        {
            if (m_price != m_oriPrice)
            {
                m_price = m_oriPrice;
                startPoint.Y = m_oriY + 8;
                priceItem.getValueTxt().Text = m_price;
                Canvas.SetTop(this, m_oriY);
                Canvas.SetTop(priceItem, (m_oriY + 1));
            }
        }

        /// <summary>
        /// The quantity label shows the remaining quantity, and it is refreshed only when
        /// m_ExecType is 0, 1 or 2.
        /// </summary>
        public override void updateValue()
        {
            int totalQTY = m_CumQty + m_buysellQTY + m_LeavesQty; 
            
            if (m_ExecType == 0 || m_ExecType == 1 || m_ExecType == 2)
            {
                txt_number.Content = m_LeavesQty.ToString();
            }
        }  
         
        /// <summary>
        /// Expects a price scaled by 1e10, the scale the drag handler gets from TC_TradeFormat. For
        /// example, 1234500000000 becomes "123.45".
        /// </summary>
        public void changePrice(double price)
        {                         
            m_price = (price / 1e10).ToString();
            priceItem.getValueTxt().Text = m_price; 
        }
         
        /// <summary>
        /// Base cleanup runs first. The m_tech check lets only the first call run the rest, and the
        /// popup is closed while mainControl is still set.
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

                ocoItem = null;
            }
        }

        /// <summary>
        /// updateValue must run before setToolTip, because the Volume row copies txt_number's
        /// content.
        /// </summary>
        public override void creatItem(MainControlInterface mainctrl, BaseControl techline, RPTExecutionReport report)
        {
            base.creatItem(mainctrl, techline, report);
            updateValue();
            setToolTip();
     
        }

        /// <summary>
        /// The order line is redrawn only when the base placement succeeds.
        /// </summary>
        public override bool setPosition()
        {
            bool result = base.setPosition();
            if (result)
            {
                drawLine();
            }
            return result;
        }

        /// <summary>
        /// With an order control and a non-empty report id, cancel requests are sent for this order
        /// and, for type "5", its partner; the marker is not removed here. Otherwise the item and
        /// its partner are only removed locally.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            if (mainControl.TC_OrderCtrl != null && this.m_reportId != "")
            {
                mainControl.TC_OrderCtrl.TC_CancelOrder(m_reportId);
                if (m_Type == "5")
                {
                    if (ocoItem != null)
                    {
                        mainControl.TC_OrderCtrl.TC_CancelOrder(ocoItem.m_reportId);
                    }
                }
            }
            else
            {
                if (m_Type == "5")
                {
                    if (ocoItem != null)
                    {
                        ocoItem.removeItem();
                    }
                }
                removeItem();
            }
        }
        
        /// <summary>
        /// Acts only when the canvas width differs from d_rightDis. Zero clears the line, a
        /// positive value draws a horizontal line at y 8 across the new width, and a negative value
        /// changes nothing.
        /// </summary>
        public void drawLine()
        {
            if (Line_Canvas.Width != d_rightDis)
            {
                if (d_rightDis == 0)
                {
                    Line_Canvas.Width = 0;
                    kPathFigure.Segments.Clear(); 
                }
                else
                {
                    if (d_rightDis > 0)
                    {
                        Line_Canvas.Width = d_rightDis;
                        kPathFigure.Segments.Clear();
                        kPathFigure.StartPoint = new Point(0, 8);
                        kPathFigure.Segments.Add(new LineSegment(new Point(Line_Canvas.Width, 8), true)); 
                    }
                } 
            }
        } 
        /// <summary>
        /// e is the index of the row added last; each entry adds a row, moves e forward and fills
        /// NAME and VALUE. The IdNo2 row appears only if ocoItem is already set when this runs.
        /// </summary>
        private void setToolTip()
        {
            popdata = mainControl.TC_OrderCtrl.CreatePopTable();
            int e = 0;
            popdata.Rows.Add("");
            popdata.Rows[e]["NAME"] = Func.GetResource("TechApp.TechOrder.k17", "IdNo");
            popdata.Rows[e]["VALUE"] = m_reportId;

            popdata.Rows.Add("");
            ++e;
            popdata.Rows[e]["NAME"] = Func.GetResource("TechApp.TechOrder.k41", "OrdId");
            popdata.Rows[e]["VALUE"] = m_orderId;

            popdata.Rows.Add("");
            ++e;
            popdata.Rows[e]["NAME"] = Func.GetResource("TechApp.UserControl1.k07", "Price");
            popdata.Rows[e]["VALUE"] = m_price;

            popdata.Rows.Add("");
            ++e;
            popdata.Rows[e]["NAME"] = Func.GetResource("TechApp.UserControl1.k08", "Volume");
            popdata.Rows[e]["VALUE"] = txt_number.Content;

            popdata.Rows.Add("");
            ++e;

            DateTime tempDT = MultiMainControl.UtcToLocal(m_TransactDate, m_TransactTime);

            popdata.Rows[e]["NAME"] = Func.GetResource("InfoItem.k09", "Time");
            popdata.Rows[e]["VALUE"] = tempDT.ToString("HH:mm:ss");
            if (ocoItem != null)
            {
                popdata.Rows.Add("");
                ++e;
                popdata.Rows[e]["NAME"] = Func.GetResource("TechApp.TechOrder.k32", "IdNo2");
                popdata.Rows[e]["VALUE"] = ocoItem.m_reportId;
            }

            // An empty or unparsable price leaves the base at 0 for the target rows.
            double basePrice = 0.0;
            if (!String.IsNullOrEmpty(m_price))
            {
                double.TryParse(m_price, out basePrice);
            }


            // Each target is the order price moved by a point count times the tick value. When
            // m_Side is 1, profit moves up and stop loss moves down; on the other side the
            // directions are reversed. Example: price 100, pointProfit 5 and tick 0.5 on side 1
            // give ">= 102.5".
            if (isProfit)
            {
                popdata.Rows.Add("");
                ++e;
                popdata.Rows[e]["NAME"] = Func.GetResource("TechApp.TechOrder.k20", "Profit");

                double tarPrice = basePrice;
                if (base.m_Side == 1) //B 
                {
                    tarPrice += pointProfit * mainControl.TC_GetTickValue;
                    popdata.Rows[e]["VALUE"] = ">= " + tarPrice;
                }
                else
                {
                    tarPrice -= pointProfit * mainControl.TC_GetTickValue;
                    popdata.Rows[e]["VALUE"] = "<= " + tarPrice;
                }
            }
            if (isStopLoss)
            {
                popdata.Rows.Add("");
                ++e;
                popdata.Rows[e]["NAME"] = Func.GetResource("TechApp.TechOrder.k21", "StopLoss");
                double tarPrice = basePrice;
                if (base.m_Side == 1) // B 
                {
                    tarPrice -= pointStopLoss * mainControl.TC_GetTickValue;
                    popdata.Rows[e]["VALUE"] = "<= " + tarPrice;
                }
                else
                {
                    tarPrice += pointStopLoss * mainControl.TC_GetTickValue;
                    popdata.Rows[e]["VALUE"] = ">= " + tarPrice;
                }
            }

        }
    }
}
