/*
 * Contract for the controller that MainControlInterface exposes as TC_OrderCtrl. It covers
 * placing, replacing and cancelling orders, the account and quantity used, profit and stop-loss
 * settings, and registering order containers in add and remove pairs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
namespace TechLine.Controller
{
    public interface OrderControlInterface
    {
        void TC_NewPlaceOrder(int orderType, int iside, string price, string symbol);
        void TC_PlaceOrder(string sparam, string symbol, int type = 0);
        void TC_PlaceOrder(Int64 price, int side, int iqty, string symbol,int type=0);        // 0:Chart 1:Hotkey 3:newOrder
        void TC_ReplaceOrder(int Etype,string rid, int qty,Int64 price);           // 0:Default 1:Drag
        void TC_sentBuySell(object bi, string symbol,int type = 0);
        string TC_Account { get; set; }
        int TC_Quantity { get; set; }
        List<string> TC_getAccountList { get; }                         // 取得下單使用得得帳號
        UserControl TC_OrderItem { get; set; }
        DataTable CreatePopTable();
        void TC_PutOrderItem();
        /// <summary>
        /// TC_setStopLoos has this same parameter list and the same defaults, so a caller can
        /// switch between the two without changing arguments. When omitted, dpoint is 0, type1 and
        /// type2 are "0", and dpoint2 is 1.
        /// </summary>
        void TC_setProfit(bool isCheck, double dpoint=0, string type1="0", string type2="0", int dpoint2=1);
        void TC_setStopLoos(bool isCheck, double dpoint=0, string type1 = "0", string type2 = "0", int dpoint2 = 1);
        void TC_SaveOrderSetting();
        Point TC_getOrderItemPosition(object oitem, double price);
        string getShowName(string stype);
        /// <summary>
        /// Unlike the place and replace methods, this returns an int.
        /// </summary>
        int TC_CancelOrder(string ReportID);
        bool TC_isOrderOn { get; set; }
        void TC_addOrderContainer(object obj);
        void TC_removeOrderContainer(object obj);
        void TC_DataBinding(ComboBox cbolist, int type);
    }

}
