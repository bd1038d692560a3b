/*
 * Contract for the container that MainControlInterface exposes as TC_OrderContainer. It takes bars
 * through TC_SetNowPrice, exposes a view range and a Canvas, and holds line controls that are
 * added and removed in pairs.
 */
using System;
using TechLine.Components;
using System.Windows.Controls;
using TechLine.Container;
namespace TechLine.Controller
{
    public interface OrderContainerInterface
    {
        void TC_SetNowPrice(KData nData, bool isAdd);
        Int64 TC_NowPrice { get; }
        void TC_VisibleOrderPopup(bool visible);
        void TC_ClearOrderItem();
        double TC_viewMax { get; set; }
        double TC_viewMin { get; set; }
        void TC_AddViewList(object oitem, int type = 0);
        void TC_AddLineList(System.Windows.Controls.UserControl line);
        void TC_RemoveLineList(System.Windows.Controls.UserControl line);
        object TC_getViewsItem(string sid);
        Canvas TC_OrderCanvas { get; set; }
        void TC_MoveStrikeItem(int irow);
        void TC_changeSymbol(string symbol);
    }

}
