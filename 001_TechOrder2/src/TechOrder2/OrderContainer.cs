/*
 * Keeps one symbol's chart overlay of orders and fills in step with trade execution reports.
 * PutOrderItems rebuilds the overlay from a full report map, and TradeAPI_Report then applies each
 * new report, branching first on which key (OrderKey, BuySell or COVER) is present in the report's
 * UserKey2 JSON and then on ExecType. Reports become OrderItem and StrikeItem objects kept in
 * report-ID maps, and the items to draw go into viewItemlist and viewItemMap. TC_SetViewLimit and
 * TC_MoveStrikeItem then pick and redraw the items inside the visible bar range on TC_OrderCanvas.
 * Visual work is sent to the Dispatcher, and much of it is waited on before the report thread
 * continues. Position, today position and net value are kept in m_position from the parent control
 * and the latest prices.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using Order;
using TechLine.Controller;
using TechLine.Components.Base;
using TCTradeWrapperAPILib;
using TechOrder2.OrderLine;
namespace TechOrder2
{
    /// <summary>
    /// Per-symbol order layer owned by an OrderControl; setMainControl must be called after
    /// construction and before any report or price call, because nearly every method dereferences
    /// mainControl.
    /// </summary>
    public class OrderContainer : UserControl, OrderContainerInterface
    {
        /// <summary>
        /// One popup is shared by every container, so whichever container shows it last sets its
        /// price, line control and main control.
        /// </summary>
        private static OrderPopup m_orderPopup = new OrderPopup();
        /// <summary>
        /// Last close price taken from TC_SetNowPrice or TC_changeSymbol; like the report prices it
        /// is a long scaled by 1E10, as creatOrderBSItem divides it by 1E+10 before display.
        /// </summary>
        public long TC_NowPrice
        {
            get
            {
                return this.m_NowPrice;
            }
        }
        /// <summary>
        /// Canvas that TC_MoveStrikeItem clears and redraws; while it is null that method returns
        /// without drawing.
        /// </summary>
        public Canvas TC_OrderCanvas { get; set; }
        /// <summary>
        /// Highest positive price among the items in the visible bar range; TC_SetViewLimit resets
        /// it to 0 before scanning, so it stays 0 when nothing is in range.
        /// </summary>
        public double TC_viewMax { get; set; }
        /// <summary>
        /// Lowest positive price in the visible range; starts at double.MaxValue in TC_SetViewLimit
        /// and is set to 0 by TC_ClearOrderItem.
        /// </summary>
        public double TC_viewMin { get; set; }
        /// <summary>
        /// Supplies account, strategy, m_unicode, OCONameMap, the report map and the cancel/send
        /// calls; it is set to null by TC_Close.
        /// </summary>
        private OrderControl m_parent;
        /// <summary>
        /// Position snapshot filled by m_parent.SetPosition; the string fields start at "0" so they
        /// can be shown before the first update.
        /// </summary>
        public SymbolPosition m_position = new SymbolPosition { buyPosition = "0", sellPosition = "0", netPosition = "0", netValue = "0", avgPrice = "0", todayPosition = "0" };
        private Mutex m_OrderMutex = new Mutex();
        private MultiMainControl mainControl;
        /// <summary>
        /// Order items registered with type 0 by TC_AddItemMap, kept alongside OrderItemMap.
        /// </summary>
        private List<BaseItem> orderlist = new List<BaseItem>();
        /// <summary>
        /// Strike items registered with type 1; SetTodayPosition sums over this list.
        /// </summary>
        private List<BaseItem> strikelist = new List<BaseItem>();
        /// <summary>
        /// Drawable items keyed by report ID plus "-A" for non-strike items or "-B" for strike
        /// items, as TC_AddViewList builds the key.
        /// </summary>
        private Dictionary<string, BaseItem> viewItemMap = new Dictionary<string, BaseItem>();
        /// <summary>
        /// Drawable items in insertion order; i_start and i_end index into this list, and items
        /// removed from it shift those indexes until TC_SetViewLimit runs again.
        /// </summary>
        private List<BaseItem> viewItemlist = new List<BaseItem>();
        /// <summary>
        /// Line controls added and removed by TC_AddLineList and TC_RemoveLineList and emptied by
        /// TC_Close.
        /// </summary>
        private List<UserControl> LineItemlist = new List<UserControl>();
        /// <summary>
        /// Key of the last error dialog shown by ErrorMSG; a report producing the same key again is
        /// not shown twice in a row.
        /// </summary>
        private string errorMsg = string.Empty;
        /// <summary>
        /// Compared with IndexOf, so a report symbol is accepted whenever it occurs anywhere inside
        /// this string.
        /// </summary>
        public string m_symbol = "";
        /// <summary>
        /// Order items keyed by ReportID; DeleteAllOrder cancels each key, and the OCO linking in
        /// TradeAPI_Report looks partners up here.
        /// </summary>
        public Dictionary<string, BaseItem> OrderItemMap = new Dictionary<string, BaseItem>();
        /// <summary>
        /// Strike items keyed by ReportID; BuySell reports name their parent strike by this key in
        /// their "BuySell" value.
        /// </summary>
        public Dictionary<string, BaseItem> StrikeItemMap = new Dictionary<string, BaseItem>();

        /// <summary>
        /// Index range into viewItemlist that TC_MoveStrikeItem draws; -1 until TC_SetViewLimit
        /// first runs, and a non-positive i_end means no upper bound.
        /// </summary>
        public int i_start = -1;
        public int i_end = -1;
        /// <summary>
        /// Stores only the parent; symbol, main control and message registration come later from
        /// setMainControl.
        /// </summary>
        public OrderContainer(OrderControl obj)
        {
            this.m_parent = obj;
        }

        /// <summary>
        /// 目前報價
        /// </summary>
        private long m_NowPrice;

        /// <summary>
        /// ask
        /// </summary>
        public long l_ask;

        /// <summary>
        /// bid
        /// </summary>
        public long l_bid;

        /// <summary>
        /// open
        /// </summary>
        public long l_open;

        /// <summary>
        /// 掛單-線上價格
        /// </summary>
        public double m_LinePrice;

        /// <summary>
        /// 掛單-線上位置
        /// </summary>
        public BaseLineClass m_LineCtrl;

        /// <summary>
        /// OrderData的 Container,事件入口
        /// </summary>
        /// <param name="mainCtrl"></param>
        public void setMainControl(MultiMainControl mainCtrl)
        {
            // The symbol is copied once here; TC_changeSymbol updates it afterwards.
            this.mainControl = mainCtrl;
            this.m_symbol = this.mainControl.TC_Symbol;
            // Only the first container to be wired gives the shared popup its order control; later
            // containers leave it as set.
            if (OrderContainer.m_orderPopup.TC_OrderCtrl == null)
            {
                OrderContainer.m_orderPopup.TC_OrderCtrl = this.m_parent;
            }
            // Subscribes to the main control's order message group so OnFrameworkMessageEx
            // receives messages sent on that group.
            Func.RegisterMessage(this, this.m_parent.mainControl.TC_OrderMsg, new bool?(false));
        }

        /// <summary>
        /// close 
        /// </summary>
        public void TC_Close()
        {
            // Unregisters before m_parent is cleared, because the group name is read through
            // m_parent.
            Func.UnRegisterMessage(this, this.m_parent.mainControl.TC_OrderMsg);
            // Removes every drawn item and empties all item maps and lists before the references
            // are dropped.
            this.TC_ClearOrderItem();
            this.LineItemlist.Clear();
            this.m_parent = null;
            this.mainControl = null;
            m_LineCtrl = null;
        }
        

        /// <summary>
        /// Framework message handler; only messages in this container's order group whose text
        /// starts with "SetPosition" refresh the position, and only once a symbol is set. Any
        /// exception is logged, not rethrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            string groupName = Group as string;
            try
            {
                if (groupName == this.m_parent.mainControl.TC_OrderMsg)
                {
                    if (MsgData.ToString().StartsWith("SetPosition") && m_symbol != "")
                    {
                        this.SetPosition();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
				{
					ex.StackTrace
				});
            }            
        }

        /// <summary>
        /// Applies one execution report and returns false only when s_symbol does not occur in
        /// m_symbol; a matching report returns true even when it is ignored. Work on UI items goes
        /// through the Dispatcher, and where .Wait() is used the report thread blocks until the
        /// item exists, so the next report for the same ID finds it in the maps.
        /// </summary>
        public bool TradeAPI_Report(RPTExecutionReport report, string s_symbol)
        {
            if (this.m_symbol.IndexOf(s_symbol) < 0)
            {
                return false;
            }
            JObject jObject = null;
            try
            {
                // A UserKey2 that fails to parse is logged, leaves jObject null, and the report is
                // then dropped with a true result.
                jObject = JsonConvert.DeserializeObject(report.UserKey2) as JObject;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                {
                    ex.StackTrace
                });
            }
            if (jObject == null)
            {
                return true;
            }
            // OrderKey reports describe orders placed from the chart; ExecType selects whether an
            // order item is created, updated, filled into a strike item, removed or flagged.
            if (jObject["OrderKey"] != null)
            {
                int execType = report.ExecType;
                switch (execType)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 13:
                        {
                            // For these codes ExistsItem looks only in OrderItemMap, so a null
                            // result means no order item has been made for this ReportID yet.
                            OrderItem orderItem = (OrderItem)this.ExistsItem(report.ReportID, report.ExecType);
                            if (orderItem == null)
                            {
                                // OrderKey holds six colon-separated fields; creatOrderItem reads
                                // fields 0 and 1 as the start point, 3 as a fallback price and 4
                                // as m_Type, so any other field count drops the report.
                                string[] array = jObject["OrderKey"].ToString().Split(new char[]
								{
									':'
								});
                                if (array.Length != 6)
                                {
                                    return true;
                                }
                                int.Parse(array[2]);
                                // Without a main K bar control nothing is created and the report
                                // is only passed on to the ORDERLINE handling below.
                                TechLine.Components.Base.BaseControl bl_Ctrl = this.mainControl.TC_GetMainKBar(0);
                                if (bl_Ctrl != null)
                                {

                                    // Waiting here makes sure creatOrderItem has put the new item
                                    // in OrderItemMap before the report thread returns and the
                                    // next report arrives.
                                    base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        orderItem = creatOrderItem(report);
                                        if (orderItem != null)
                                        {
                                            TC_AddViewList(orderItem, 0);
                                            orderItem.setPosition();
                                            // For ExecType 13 with an OCOUID, the new item is
                                            // linked both ways with the first item whose
                                            // OCONameMap text contains that ID past its first
                                            // character, and this report's MSG is then stored
                                            // under its own ReportID so a later partner can find
                                            // it.
                                            if (report.ExecType == 13)
                                            {
                                              if (jObject["OCOUID"] != null)
                                              {
                                                orderItem.m_ocoUniqKey = jObject["OCOUID"].ToString();
                                                foreach (KeyValuePair<string,string> pair in this.m_parent.OCONameMap)
                                                {
                                                  if( pair.Value.IndexOf(orderItem.m_ocoUniqKey) > 0)
                                                  {
                                                    OrderItem pitem = (OrderItem)OrderItemMap[pair.Key];
                                                    orderItem.ocoItem = pitem;
                                                    pitem.ocoItem = orderItem;
                                                    break;
                                                  }
                                                }
                                                m_parent.OCONameMap[report.ReportID] = jObject["MSG"].ToString();
                                              }                                              
                                            }
                                        }

                                    })).Wait();
                                }
                            }
                            else
                            {
                                // Counts and status are written on the report thread; only
                                // LeavesQty and the redraw are sent to the UI thread, and only
                                // when LeavesQty actually changed.
                                orderItem.m_CumQty = report.CumQty;
                                orderItem.m_OrderQty = report.OrderQty;
                                orderItem.m_ExecType = report.ExecType;
                                orderItem.m_status = report.ExecType.ToString();
                                if (orderItem.m_LeavesQty != report.LeavesQty)
                                {
                                    base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                    {
                                        orderItem.m_LeavesQty = report.LeavesQty;
                                        orderItem.updateValue();
                                    }));
                                }
                                if (report.ExecType == 0)
                                {
                                    // Lets the item be moved again once a report with ExecType 0
                                    // arrives.
                                    orderItem.isNotMove = false; 
                                }
                            }
                        }
                        // For every report in this group that carries ORDERLINE, the value is
                        // forwarded on the order message group and the shared popup is hidden,
                        // whether or not an item was created.
                        if (jObject["ORDERLINE"] != null)
                        {
                            Func.SendMessage(this, I4Framework.Define.MessageType.CMD, jObject["ORDERLINE"], this.mainControl.TC_OrderMsg);
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                this.TC_VisibleOrderPopup(false);
                            }));
                        }                        
                        return true;
                    // Codes 3 to 7 carry executed quantity; reports with no average price or no
                    // cumulative quantity are ignored.
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        if (report.AvgPrice <= 0L || report.CumQty <= 0)
                        {
                            return true;
                        }
                        // A known strike item is only updated; otherwise a strike item is created
                        // only when the matching order item exists, and the order item's counts
                        // are then copied from the report.
                        if (this.StrikeItemMap.ContainsKey(report.ReportID))
                        {
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                try
                                {
                                    this.updateStrikeItem(report, this.StrikeItemMap[report.ReportID]);
                                    
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                                    {
                                        ex.StackTrace
                                    });

                                }
                            })).Wait();
                        }
                        else
                        {
                            if (this.OrderItemMap.ContainsKey(report.ReportID))
                            {
                                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    try
                                    {
                                        StrikeItem orderline = this.creatStrikeItem(report);
                                        this.TC_AddViewList(orderline, 0);
                                        orderline.setPosition();
                                        
                                        OrderItemMap[report.ReportID].m_CumQty = report.CumQty;
                                        OrderItemMap[report.ReportID].m_ExecType = report.ExecType;
                                        OrderItemMap[report.ReportID].m_LeavesQty = report.LeavesQty;
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                                        {
                                            ex.StackTrace
                                        });

                                    }
                                })).Wait();
                            }
                        }
                        // Without an order item for this ReportID, none of the removal or
                        // follow-up steps below apply.
                        if (!this.OrderItemMap.ContainsKey(report.ReportID))
                        {
                            return true;
                        }
                        // For codes other than 4 and 6 the order item is taken off the chart and
                        // out of every collection; for 4 and 6 it stays and keeps its remaining
                        // quantity. The collections are updated at once on the report thread,
                        // while the visual removal runs later on the UI thread.
                        if (report.ExecType != 4 && report.ExecType != 6)
                        {
                            OrderItem oitem = (OrderItem)this.OrderItemMap[report.ReportID];
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                oitem.removeItem();
                            }));
                            this.orderlist.Remove(oitem);
                            this.OrderItemMap.Remove(report.ReportID);
                            this.viewItemlist.Remove(oitem);
                        }
                        // When the report's UNICODE matches the parent's, follow-up orders are
                        // sent for the strike: mode 3 when both profit and stop-loss are set, 1
                        // for profit only, 2 for stop-loss only, and none when neither is set.
                        if (jObject["UNICODE"] != null && m_parent.m_unicode == jObject["UNICODE"].ToString())
                        {
                            BaseItem sitem = this.StrikeItemMap[report.ReportID];
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                if (sitem.isProfit && sitem.isStopLoss)
                                {
                                    m_parent.TC_sentBuySell(sitem, m_symbol, 3);
                                }
                                else if (sitem.isProfit)
                                {
                                    m_parent.TC_sentBuySell(sitem, m_symbol, 1);
                                }
                                else if (sitem.isStopLoss)
                                {
                                    m_parent.TC_sentBuySell(sitem, m_symbol, 2);
                                }
                            }));
                        }
                        break;
                    // ExecType 8 removes the order item; the view limits are recomputed and the
                    // chart redrawn on the UI thread after removeItem.
                    case 8:
                        if (this.OrderItemMap.ContainsKey(report.ReportID))
                        {
                            BaseItem orderline = this.OrderItemMap[report.ReportID];
                            orderline.m_ExecType = report.ExecType;
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                orderline.removeItem();
                                TC_SetViewLimit();
                                mainControl.TC_IsReDrawChart(0);
                            }));
                            
                            this.orderlist.Remove(orderline);
                            this.OrderItemMap.Remove(report.ReportID);
                            this.viewItemlist.Remove(orderline);
                        }
                        break;
                    // ExecType 9 keeps the item visible but disables it and shows the report's
                    // OrderResult as its tooltip.
                    case 9:
                        if (this.OrderItemMap.ContainsKey(report.ReportID))
                        {
                            OrderItemMap[report.ReportID].IsEnabled = false;
                            OrderItemMap[report.ReportID].ToolTip = report.OrderResult;
                        }
                        break;
                    // ExecType 10 hides the popup border for ORDERLINE reports, shows any error
                    // text, and removes the order item unless its stored ExecType is already 3 or
                    // higher.
                    case 10:
                        if (jObject["ORDERLINE"] != null)
                        {
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new ThreadStart(delegate
                                {
                                    m_orderPopup.setBorderHide();
                                }));
                        }
                        if (report.OrderResult.Length > 0)
                        {
                            this.ErrorMSG(report);
                        }
                        if (this.OrderItemMap.ContainsKey(report.ReportID))
                        {
                            BaseItem orderline = this.OrderItemMap[report.ReportID];
                            // An order that has already recorded an ExecType of 3 or higher is
                            // left on the chart; only its earlier state would be dropped.
                            if (orderline.m_ExecType >= 3)
                            {
                                break;
                            }
                            orderline.m_ExecType = report.ExecType;
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                orderline.removeItem();
                                TC_SetViewLimit();
                                mainControl.TC_IsReDrawChart(0);
                            }));
                            
                            this.orderlist.Remove(orderline);
                            this.OrderItemMap.Remove(report.ReportID);
                            this.viewItemlist.Remove(orderline);
                        }
                        break;
                    // ExecType 12 with an error text shows the error and restores the item's
                    // previous price.
                    case 12:
                        if (this.OrderItemMap.ContainsKey(report.ReportID) && report.OrderResult.Length > 0)
                        {
                            this.ErrorMSG(report);
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                BaseItem ritem;
                                // Looked up again inside the delegate because the item may have
                                // been removed between queueing and running.
                                if (this.OrderItemMap.TryGetValue(report.ReportID, out ritem))
                                {
                                    ritem.revertPrice();
                                }
                            }));
                        }
                        break;
                }
                return true;
            }
            // BuySell reports are follow-up orders of an existing strike item; sid is that
            // strike's ReportID, and markers for the follow-up use this report's ID with "-A" for
            // the order marker and "-B" for the fill marker.
            if (jObject["BuySell"] != null)
            {
                string sid = jObject["BuySell"].ToString();
                int execType = report.ExecType;
                switch (execType)
                {
                    case 0:
                    case 1:
                    case 2:
                        // Codes 0 to 2 add one order marker of item type 1, and only if the parent
                        // strike is known and no "-A" marker exists yet.
                        if (this.StrikeItemMap.ContainsKey(sid) && !this.viewItemMap.ContainsKey(report.ReportID + "-A"))
                        {
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                this.creatOrderBSItem(report, StrikeItemMap[sid].m_tech, sid, 1, "");
                            })).Wait();
                        }
                        break;
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        // For codes 3 to 7 with a price, the parent strike's quantity is updated,
                        // the "-A" marker is removed unless the code is 4 or 6, and the "-B" fill
                        // marker is updated or created.
                        if (this.StrikeItemMap.ContainsKey(sid) && report.AvgPrice > 0L)
                        {
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                ((StrikeItem)this.StrikeItemMap[sid]).updateQty(report.ReportID, report.CumQty);
                                string key = report.ReportID + "-A";
                                // On ExecType 3 the parent strike is refreshed and, when the
                                // follow-up is not conditional, both its profit and stop-loss
                                // orders are cancelled using the IDs recorded by creatOrderBSItem.
                                if (report.ExecType == 3)
                                {
                                    this.StrikeItemMap[sid].updateValue();
                                    if (jObject["COND"] == null)
                                    {
                                        m_parent.TC_CancelOrder(StrikeItemMap[sid].profitId);
                                        m_parent.TC_CancelOrder(StrikeItemMap[sid].stoplossId);
                                    }                                    
                                }
                                if (report.ExecType != 4 && report.ExecType != 6 && this.viewItemMap.ContainsKey(key))
                                {
                                    BaseItem bitem = this.viewItemMap[key];
                                    bitem.removeItem();
                                    this.viewItemMap.Remove(key);
                                    this.viewItemlist.Remove(bitem);
                                }
                                key = report.ReportID + "-B";
                                if (this.viewItemMap.ContainsKey(key))
                                {
                                    BaseItem bitem = this.viewItemMap[key];
                                    this.updateStrikeItem(report, bitem);
                                }
                                else
                                {
                                    StrikeItem msitem = this.creatBuySellItem(report, StrikeItemMap[sid].m_tech, sid);
                                    msitem.setPosition();
                                }

                            })).Wait();
                        }
                        break;
                    // ExecType 8 on a conditional follow-up removes its "-A" marker from the chart
                    // and from viewItemlist.
                    case 8:
                        {
                            string key = report.ReportID + "-A";
                            if (jObject["COND"] != null && this.viewItemMap.ContainsKey(key))
                            {
                                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    BaseItem bitem = this.viewItemMap[key];
                                    bitem.removeItem();
                                    this.viewItemlist.Remove(bitem);
                                }));
                            }
                            break;
                        }
                    // ExecType 10 only shows the error text, if any.
                    case 10:
                        if (report.OrderResult.Length > 0)
                        {
                            this.ErrorMSG(report);
                        }
                        break;
                    // A conditional follow-up with ExecType 13 gets a marker of item type 2 when
                    // COND mentions "Profit" or type 3 when it mentions "StopLoss", priced from
                    // the text after "= ".
                    case 13:
                        if (this.StrikeItemMap.ContainsKey(sid) && jObject["COND"] != null && !this.viewItemMap.ContainsKey(report.ReportID + "-A"))
                        {
                            string cond = jObject["COND"].ToString();
                            OrderItem bitem = null;
                            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                        new ThreadStart(() =>
                                                        {
                                                            if (cond.IndexOf("Profit") >= 0)
                                                            {
                                                                bitem = this.creatOrderBSItem(report, StrikeItemMap[sid].m_tech, sid, 2, getBSPrice(cond));
                                                            }
                                                            else if (cond.IndexOf("StopLoss") >= 0)
                                                            {
                                                                bitem = this.creatOrderBSItem(report, StrikeItemMap[sid].m_tech, sid, 3, getBSPrice(cond));
                                                            }
                                                        })).Wait();
                        }
                        break;
                }
                return true;
            }
            // COVER reports are used only to show rejection text for ExecType 10.
            if (jObject["COVER"] != null)
            {
                int execType = report.ExecType;
                if (execType == 10)
                {
                    if (report.OrderResult.Length > 0)
                    {
                        this.ErrorMSG(report);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a marker for a follow-up order of strike sid and adds it to the view list, but
        /// not to OrderItemMap. Types 2 and 3 take the given price and record this ReportID on the
        /// parent as profitId or stoplossId; other types use AvgPrice, or the current price when
        /// there is none, each divided by 1E10, so an AvgPrice of 175000000000 shows as "17.5". The
        /// item is returned even if a step threw and was logged.
        /// </summary>
        public OrderItem creatOrderBSItem(RPTExecutionReport report, TechLine.Components.Base.BaseControl techline, string sid, int itype, string sprice = "")
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
				{
					"creatOrderBSItem"
				});
            OrderItem orderline = new OrderItem();
            try
            {
                orderline.buysellId = sid;
                orderline.m_ItemType = itype;
                if (itype == 2 || itype == 3)
                {
                    orderline.m_price = sprice;
                    if (itype == 2)
                    {
                        StrikeItemMap[sid].profitId = report.ReportID;
                    }
                    else
                    {
                        StrikeItemMap[sid].stoplossId = report.ReportID;
                    }
                  orderline.IsEnabled = true;
                }
                else if (report.AvgPrice > 0)
                {
                    orderline.m_price = (report.AvgPrice / 1E+10).ToString();
                }
                else
                {
                    orderline.m_price = (TC_NowPrice / 1E+10).ToString();
                }
                orderline.creatItem(mainControl, techline, report);
                TC_AddViewList(orderline);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
				{
					ex.StackTrace
				});
            }
            return orderline;
        }
        /// <summary>
        /// Builds an order item, registers it in OrderItemMap and returns it; callers add it to the
        /// view list. When techline is null the OrderKey is parsed here, otherwise the caller's
        /// parsed array is used. It returns null when OrderKey does not have six fields, no K bar
        /// is available, OrderQty is not positive or a step throws.
        /// </summary>
        public OrderItem creatOrderItem(RPTExecutionReport report, TechLine.Components.Base.BaseControl techline = null, string[] tmpAry = null)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
				{
					"creatOrderItem"
				});
            try
            {
                JObject jObject = JsonConvert.DeserializeObject(report.UserKey2) as JObject;
                OrderItem orderline = new OrderItem();
                if (techline == null)
                {
                    tmpAry = jObject["OrderKey"].ToString().Split(new char[]
					{
						':'
					});
                    if (tmpAry.Length != 6)
                    {
                        return null;
                    }
                    int.Parse(tmpAry[2]);
                    techline = this.mainControl.TC_GetMainKBar(0);
                }
                if (techline != null && report.OrderQty > 0)
                {
                    orderline.startPoint.X = double.Parse(tmpAry[0]);
                    orderline.startPoint.Y = double.Parse(tmpAry[1]);
                    // Outside ExecType 13 a positive report price wins over OrderKey field 3; for
                    // 13 the price comes from Price, then StopPrice, and is otherwise left as set
                    // by the item's constructor.
                    if (report.ExecType != 13)
                    {
                        if (report.Price > 0)
                        {
                            orderline.m_price = mainControl.TC_ValueFormat(report.Price);
                        }
                        else
                        {
                            orderline.m_price = tmpAry[3];
                        }
                    }
                    else
                    {
                        if (report.Price > 0)
                        {
                            orderline.m_price = mainControl.TC_ValueFormat(report.Price);
                        }
                        else if (report.StopPrice > 0)
                        {
                            orderline.m_price = mainControl.TC_ValueFormat(report.StopPrice);
                        }
                    }
                    orderline.m_Type = tmpAry[4];

                    // Profit and stop-loss settings from the order JSON are passed on as
                    // parameters 1 and 2.
                    if (jObject["Profit"] != null)
                    {
                        orderline.setParam(jObject["Profit"].ToString(), 1);
                    }
                    if (jObject["StopLoss"] != null)
                    {
                        orderline.setParam(jObject["StopLoss"].ToString(), 2);
                    }
                    orderline.creatItem(this.mainControl, techline, report);
                    // An ExecType 11 item leaves IsEnabled as creatItem set it; every other code
                    // enables it, and code 0 also unlocks moving.
                    if (report.ExecType != 11)
                    {
                        orderline.IsEnabled = true;
                        
                        if (report.ExecType == 0)
                        {
                            orderline.isNotMove = false;
                        }
                    }
                    
                    this.TC_AddItemMap(report.ReportID, orderline, 0);
                    return orderline;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
				{
					ex.StackTrace
				});
            }
            return null;
        }

        /// <summary>
        /// Builds a strike item from a report and registers it in StrikeItemMap under the ReportID.
        /// Its price is OrderKey field 3, not AvgPrice, and PositionEffect 1 sets item type 1. It
        /// returns null for a malformed OrderKey, a missing techline or an exception.
        /// </summary>
        public StrikeItem creatStrikeItem(RPTExecutionReport report, TechLine.Components.Base.BaseControl techline = null, string[] tmpAry = null)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
				{
					"creatStrikeItem"
				});

            try
            {
                JObject jObject = JsonConvert.DeserializeObject(report.UserKey2) as JObject;
                StrikeItem strikeline = new StrikeItem();
                double num = 0.0;
                if (techline == null)
                {
                    tmpAry = jObject["OrderKey"].ToString().Split(new char[]
					{
						':'
					});
                    if (tmpAry.Length != 6)
                    {
                        return null;
                    }
                    int.Parse(tmpAry[2]);
                    techline = this.mainControl.TC_GetMainKBar(0);
                    // TC_Min and TC_Max are read only on this path, when the caller passed no
                    // techline.
                    num = techline.TC_ScaleInterface.TC_Min;
                    double num2 = TC_OrderCanvas.ActualHeight / (techline.TC_ScaleInterface.TC_Max - num);
                }
                if (techline != null)
                {
                    if (report.PositionEffect == 1)
                    {
                        strikeline.m_ItemType = 1;
                    }
                    strikeline.m_price = tmpAry[3];
                    strikeline.creatItem(this.mainControl, techline, report);
                    if (jObject["Profit"] != null)
                    {
                        strikeline.setParam(jObject["Profit"].ToString(), 1);
                    }
                    if (jObject["StopLoss"] != null)
                    {
                        strikeline.setParam(jObject["StopLoss"].ToString(), 2);
                    }
                    this.TC_AddItemMap(report.ReportID, strikeline, 1);
                    return strikeline;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
				{
					ex.StackTrace
				});
            }
            return null;
        }

        /// <summary>
        /// Builds the fill marker of a follow-up order: price "0", item type 1, linked to the
        /// parent strike's order ID. It goes only into the view list, so SetTodayPosition never
        /// counts it.
        /// </summary>
        public StrikeItem creatBuySellItem(RPTExecutionReport report, TechLine.Components.Base.BaseControl techline, string sid)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
				{
					"creatBuySellItem:" + report.ExecType
				});
            StrikeItem orderline = new StrikeItem();
            orderline.buysellId = sid;
            orderline.m_price = "0";
            orderline.buysellOId = StrikeItemMap[sid].m_orderId;
            orderline.m_ItemType = 1;
            orderline.creatItem(this.mainControl, techline, report);
            TC_AddViewList(orderline);

            return orderline;
        }

        /// <summary>
        /// Copies a report into an existing item; quantities and today position are refreshed only
        /// when CumQty changed, while ExecType is always copied.
        /// </summary>
        public void updateStrikeItem(RPTExecutionReport report, BaseItem bi)
        {
            if (bi.m_CumQty != report.CumQty)
            {
                bi.m_LeavesQty = report.LeavesQty;
                bi.m_CumQty = report.CumQty;
                bi.updateValue();
                SetTodayPosition();
            }
            bi.m_ExecType = report.ExecType;
            // The item is cast to StrikeItem here, so any item whose strike price differs from
            // AvgPrice must be a StrikeItem.
            if (bi.m_StrikePrice != report.AvgPrice)
            {
                StrikeItem si = (StrikeItem)bi;
                si.m_StrikePrice = report.AvgPrice;
                
            }
            // For 4 and 6 the order item with the same ReportID is updated too, since those codes
            // leave it on the chart.
            if (report.ExecType == 4 || report.ExecType == 6)
            {
                if (this.OrderItemMap.ContainsKey(report.ReportID))
                {

                    BaseItem bitem = this.OrderItemMap[report.ReportID];
                    bitem.m_LeavesQty = report.LeavesQty;
                    bitem.m_CumQty = report.CumQty;
                    bitem.m_ExecType = report.ExecType;
                    bitem.updateValue();
                }
            }
        }

        /// <summary>
        /// Returns the text after "= ", keeping the space that follows the "=": "Profit = 123.5"
        /// has "= " at index 7, so Substring(8) gives " 123.5". Text without "= " gives "".
        /// </summary>
        private static string getBSPrice(string cond)
        {
            string rStr = "";
            int index = cond.IndexOf("= ");
            if (index >= 0)
            {
                rStr = cond.Substring(index + 1);
            }
            return rStr;
        }

        /// <summary>
        /// Rebuilds the whole overlay from the parent's report map. A report is skipped when its
        /// account or strategy differs, its ExecType is 8, 10 or 12, UserKey2 is empty or
        /// unparsable, or its symbol does not occur in m_symbol. Follow-up reports are skipped when
        /// their parent strike has not already been added by this loop.
        /// </summary>
        public void PutOrderItems(Dictionary<string, RPTExecutionReport> reports)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
				{
					"PutOrderItem:" + m_symbol + ", " + reports.Count
				});
            try
            {
                // Clears the old items and their visuals first so the rebuild does not leave
                // duplicates.
                TC_ClearOrderItem();
                TechLine.Components.Base.BaseControl techline = mainControl.TC_GetMainKBar(0);

                foreach (var report in reports.Values)
                {
                    if (report.Account != m_parent.TC_Account)
                    {
                        continue;
                    }

                    if (report.ExecType == 10 || report.ExecType == 8 || report.ExecType == 12)
                    {
                        continue;
                    }

                    if (report.Strategy != m_parent.m_strategy)
                    {
                        continue;
                    }

                    if (report.UserKey2 == "")
                    {
                        continue;
                    }

                    string symbol = report.GetItemData("Symbol");
                    if (m_symbol.IndexOf(symbol) < 0)
                    {
                        continue;
                    }
                    JObject jObject = null;
                    try
                    {
                        jObject = JsonConvert.DeserializeObject(report.UserKey2) as JObject;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                        {
                            ex.StackTrace
                        });
                    }
                    if (jObject == null)
                    {
                        continue;
                    }

                    if (jObject["OrderKey"] != null)
                    {
                        string[] array = jObject["OrderKey"].ToString().Split(new char[]
                        {
                            ':'
                        });
                        if (array.Length == 6 && techline != null)
                        {
                            // Looked up before any creation; only the ExecType 13 branch uses it.
                            BaseItem bitem = ExistsItem(report.ReportID, report.ExecType);

                            // Codes 0, 1, 2 and 9 become drawn order items; 3, 5 and 7 become
                            // drawn strike items; 4 and 6 register an order item for the remaining
                            // quantity but draw only the strike item.
                            if (report.ExecType == 0 || report.ExecType == 1 || report.ExecType == 2 || report.ExecType == 9)
                            {
                              TC_AddViewList(creatOrderItem(report, techline, array));
                            }
                            else if (report.ExecType == 3 || report.ExecType == 5 || report.ExecType == 7)
                            {
                              TC_AddViewList(creatStrikeItem(report,techline,array));
                            }
                            else if (report.ExecType == 4 || report.ExecType == 6)
                            {
                              creatOrderItem(report, techline, array);
                              TC_AddViewList(creatStrikeItem(report, techline, array));
                            }
                            else if (report.ExecType == 13)
                            {
                                // An ExecType 13 report already known as an order item only has
                                // its visual rebuilt, instead of a second item being registered.
                                if (bitem == null)
                                {                                  
                                    array[3]=(report.Price / 1E+10).ToString();
                                    TC_AddViewList(creatOrderItem(report, techline, array));
                                }
                                else
                                {                                    
                                    bitem.creatItem(mainControl, techline, report);
                                }
                            }
                        }
                    }
                    else if (jObject["BuySell"] != null)
                    {
                        string sid = jObject["BuySell"].ToString();
                        if (this.StrikeItemMap.ContainsKey(sid))
                        {
                            // Conditional follow-ups add their CumQty to the parent's profit or
                            // stop-loss total; here COND must start with the word, and a marker is
                            // made only for ExecType 0 or 13.
                            int cumQty = report.CumQty;
                            if (jObject["COND"] != null)
                            {
                                string cond = jObject["COND"].ToString();
                                if (cond.IndexOf("Profit") == 0)
                                {
                                    StrikeItemMap[sid].m_ProfitQTY += cumQty;
                                    if (report.ExecType == 13 || report.ExecType == 0)
                                    {
                                        creatOrderBSItem(report, techline, sid, 2, getBSPrice(cond));
                                    }
                                }
                                else if (cond.IndexOf("StopLoss") == 0)
                                {
                                    StrikeItemMap[sid].m_StopLossQTY += cumQty;
                                    if (report.ExecType == 13 || report.ExecType == 0)
                                    {
                                        creatOrderBSItem(report, techline, sid, 3, getBSPrice(cond));
                                    }
                                }
                            }
                            // Codes 3 to 7 add to the parent's closed quantity, which
                            // SetTodayPosition subtracts, and get a fill marker.
                            if (report.ExecType > 2 && report.ExecType < 8)
                            {
                                StrikeItemMap[sid].m_buysellQTY += cumQty;
                                StrikeItemMap[sid].updateValue();
                                creatBuySellItem(report, techline, sid);
                            }

                        }
                    }
                }
                // Drawing waits until chart data is ready, since TC_SetViewLimit reads the bar
                // list.
                if (mainControl.TC_isDataReady)
                {
                    TC_MoveStrikeItem(0);
                }
                // Recounted after all strike items and closed quantities are loaded so the totals
                // match the rebuilt maps.
                SetTodayPosition();
                Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[]
				{
					"PutOrderItem-end"
				});
            }
            catch (Exception ex21)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
				{
					ex21.StackTrace
				});
            }
        }

        /// <summary>
        /// Recomputes the visible range on the calling thread, then on the UI thread clears the
        /// canvas and calls setPosition for items from i_start through i_end. With i_start 2 and
        /// i_end 4, items 2, 3 and 4 are drawn; items with ExecType 8 are skipped. Nothing happens
        /// without a canvas or account.
        /// </summary>
        public void TC_MoveStrikeItem(int irow)
        {
            if (TC_OrderCanvas == null || string.IsNullOrEmpty(mainControl.TC_OrderCtrl.TC_Account))
            {
                return;
            }

            TC_SetViewLimit();
            
            base.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                 new ThreadStart(delegate
                 {
                     
                     TC_OrderCanvas.Children.Clear();
                     // With no view items the canvas is left empty after the clear.
                     if (viewItemMap.Count < 1)
                     {
                         return;
                     }
                     try
                     {
                       for ( int i = i_start ; i < viewItemlist.Count ; i++ )
                       {
                         if (i_end > 0 && i > i_end)
                         {
                           break;
                         }
                         BaseItem bitem = viewItemlist[i];
                         if (bitem.m_ExecType != 8)
                         {
                           bitem.setPosition();
                         }
                       }
                     }
                     catch (Exception ex)
                     {
                         Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
                            {
                                ex.StackTrace
                            });
                     }

                 }));

            
        }

        /// <summary>
        /// Sends "BidAsk" on the order group when ask or bid changed, and recomputes net value only
        /// when the close differs from the stored price.
        /// </summary>
        public void TC_SetNowPrice(KData nData, bool isAdd)
        {
            if (GetLimitPrice())
            {
                Func.SendMessage(this, I4Framework.Define.MessageType.CMD, "BidAsk", mainControl.TC_OrderMsg);
            }
            if (this.m_NowPrice != nData.Close)
            {
                this.m_NowPrice = nData.Close;
                SetNetValue();
            }

        }

        /// <summary>
        /// Reads ASK and BID from row 0 of the real-time table, stores any change and returns true
        /// if either changed; the cast needs the cells to hold boxed longs.
        /// </summary>
        public bool GetLimitPrice()
        {
            bool b = false;
            long l = (long)this.mainControl.TC_RealTimeDB.Rows[0]["ASK"];
            if (this.l_ask != l)
            {
                this.l_ask = l;
                b = true;
            }
            l = (long)this.mainControl.TC_RealTimeDB.Rows[0]["BID"];
            if (this.l_bid != l)
            {
                this.l_bid = l;
                b = true;
            }
            return b;
        }

        /// <summary>
        /// Acts only when the symbol differs. OPEN and CLOSE are reparsed from row 0, and a failed
        /// parse leaves 0. Items and position are rebuilt only with a non-empty account and while
        /// the parent is not resetting.
        /// </summary>
        public void TC_changeSymbol(string symbol)
        {
            if (this.m_symbol != symbol)
            {
                m_symbol = symbol;

              long.TryParse(mainControl.TC_RealTimeDB.Rows[0]["OPEN"].ToString(), out l_open);
              long.TryParse(mainControl.TC_RealTimeDB.Rows[0]["CLOSE"].ToString(), out m_NowPrice);

                if (this.m_parent.TC_Account != null && this.m_parent.TC_Account != "" && !this.m_parent.isReset)
                {
                  PutOrderItems(m_parent.getReportMap);
                  SetPosition();
                }
            }
        }

        /// <summary>
        /// Registers an item for drawing when type is 0; other types and null are ignored. The map
        /// keeps the last item per key, but the list appends, so adding the same ID twice leaves
        /// two list entries.
        /// </summary>
        public void TC_AddViewList(object oitem, int type = 0)
        {
            BaseItem bitem = (BaseItem)oitem;
            if (bitem != null && type == 0)
            {
                string key = bitem.m_reportId;
                if (bitem.isStrike)
                {
                    key += "-B";
                }
                else
                {
                    key += "-A";
                }
                this.viewItemMap[key] = bitem;
                this.viewItemlist.Add(bitem);
            }
        }
        public void TC_AddLineList(UserControl line)
        {
            LineItemlist.Add(line);
        }
        public void TC_RemoveLineList(UserControl line)
        {
            LineItemlist.Remove(line);
        }

        /// <summary>
        /// Finds which view items fall between the first and last visible bars and the price range
        /// they span. Bar times are converted to UTC and packed as yyyymmdd and hhmmss integers, so
        /// 09:05 packs as 90500; seconds are 0 because the format has none. i_start is the first
        /// matching index and i_end the last, so unmatched items between them are still in the
        /// range.
        /// </summary>
        public void TC_SetViewLimit()
        {
            i_start = 0;
            i_end = -1;
            TC_viewMax = 0.0;
            TC_viewMin = double.MaxValue;
            // With no bars or no items, i_start stays 0 and i_end -1, and the price range stays at
            // its reset values.
            if (mainControl.TC_TotalBarCount > 0 && viewItemlist.Count > 0)
            {
                int startIndex = mainControl.TC_ViewBarIndex;
                int iCount = mainControl.TC_ViewBarCount;
                KData fkData = mainControl.TC_DataList_All[startIndex];
                KData ekData = mainControl.TC_DataList_All[startIndex + iCount - 1];
                KData tkData = mainControl.TC_DataList_All[mainControl.TC_TotalBarCount - 1];
                DateTime fd = MultiMainControl.LocalToUtc(fkData.Date.ToString() + fkData.Time, "yyyyMMddHH:mm");
                DateTime ed = MultiMainControl.LocalToUtc(ekData.Date.ToString() + ekData.Time, "yyyyMMddHH:mm");
                int fd8 = fd.Year * 10000 + fd.Month * 100 + fd.Day;
                int fd6 = fd.Hour * 10000 + fd.Minute * 100 + fd.Second;
                int ed8 = ed.Year * 10000 + ed.Month * 100 + ed.Day;
                int ed6 = ed.Hour * 10000 + ed.Minute * 100 + ed.Second;
                bool isStart = false;
                for (int i = 0; i < viewItemlist.Count; i++)
                {
                    BaseItem orderitem = viewItemlist[i];
                    if (orderitem.m_ExecType != 8)
                    {
                        if (orderitem.m_TransactDate > fd8 || (orderitem.m_TransactDate == fd8 && orderitem.m_TransactTime >= fd6))
                        {
                            if (orderitem.m_TransactDate < ed8 || (orderitem.m_TransactDate == ed8 && orderitem.m_TransactTime <= ed6))
                            {
                                if (!isStart)
                                {
                                    isStart = true;
                                    i_start = i;
                                }
                                i_end = i;
                                double price = 0;
                                // Codes 3 to 7 use the executed price scaled back by 1E10; all
                                // others parse m_price, which must hold a number.
                                if (orderitem.m_ExecType < 8 && orderitem.m_ExecType > 2)
                                {
                                    price = orderitem.m_StrikePrice / 1E10;
                                }
                                else
                                {
                                    price = double.Parse(orderitem.m_price);
                                }
                                // A zero price never widens the range, and only positive prices
                                // can lower the minimum.
                                if (price != 0)
                                {
                                    if (TC_viewMax < price)
                                    {
                                        TC_viewMax = price;
                                    }
                                    if (TC_viewMin > price && price > 0.0)
                                    {
                                        TC_viewMin = price;
                                    }
                                }
                            }
                        }
                    }
                }



            }
        }

        /// <summary>
        /// Prefers the fill marker ("-B") over the order marker ("-A") for the same ID and returns
        /// null when neither exists.
        /// </summary>
        public object TC_getViewsItem(string sid)
        {
            if (this.viewItemMap.ContainsKey(sid + "-B"))
            {
                return this.viewItemMap[sid + "-B"];
            }
            else if (this.viewItemMap.ContainsKey(sid + "-A"))
            {
                return this.viewItemMap[sid + "-A"];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Removes every drawn item before emptying the lists and maps; LineItemlist is left alone.
        /// </summary>
        public void TC_ClearOrderItem()
        {
            foreach (BaseItem dd in viewItemlist)
            {
              dd.removeItem();
            }
            
            TC_viewMax = 0;
            TC_viewMin = 0;
            viewItemlist.Clear();
            viewItemMap.Clear();
            orderlist.Clear();
            OrderItemMap.Clear();
            strikelist.Clear();
            StrikeItemMap.Clear();
        }

        /// <summary>
        /// Before showing, the popup gets this container's line price, line control and main
        /// control; its border is hidden whether it is shown or closed.
        /// </summary>
        public void TC_VisibleOrderPopup(bool visible)
        {
            if (visible)
            {
                OrderContainer.m_orderPopup.m_price = m_LinePrice;
                OrderContainer.m_orderPopup.blc = m_LineCtrl;
                OrderContainer.m_orderPopup.setMainControl(this.mainControl);
            }

            OrderContainer.m_orderPopup.IsOpen = visible;
            OrderContainer.m_orderPopup.setBorderHide();
        }

        /// <summary>
        /// Type 0 registers an order item and type 1 a strike item; other types do nothing. The map
        /// replaces an existing entry while the list appends, and a failed cast is logged.
        /// </summary>
        public void TC_AddItemMap(string reportid, object oitem, int type)
        {
            try
            {
                if (type == 0)
                {
                    this.orderlist.Add((BaseItem)oitem);
                    this.OrderItemMap[reportid] = (BaseItem)oitem;
                }
                else if (type == 1)
                {
                    this.strikelist.Add((BaseItem)oitem);
                    this.StrikeItemMap[reportid] = (BaseItem)oitem;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]
				{
					ex.StackTrace
				});
            }
        }

        /// <summary>
        /// Shows a report's error text in a modal dialog on the UI thread. Reports with
        /// TransactTime 0 are skipped. The text after the last ':' is used, so "E1:Rejected" shows
        /// "Rejected", and empty text is replaced by a resource string. A report whose time, ID and
        /// text match the last shown dialog is not shown again.
        /// </summary>
        private void ErrorMSG(RPTExecutionReport report)
        {
            if (report.TransactTime == 0)
            {
                return;
            }
            if (mainControl != null)
            {
                string emsg = report.OrderResult.Substring(report.OrderResult.LastIndexOf(":") + 1);
                string sErr = string.Format("{0}{1}{2}", report.TransactTime, report.ReportID, emsg);
                if (errorMsg != sErr)
                {
                    if (string.IsNullOrEmpty(emsg.Trim()))
                    {
                        emsg = Func.GetResource("TechApp.TechOrder.k55", null).ToString();
                    }

                    base.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new ThreadStart(delegate
                        {
                            // The dialog rows are the current time, account, report ID, symbol
                            // name and message, in that order.
                            var elist = new List<TechLine.Components.Base.ParamControl>();
                            TechLine.Components.Base.ParamControl x = new TechLine.Components.Base.ParamControl();
                            string str = Func.GetResource("InfoItem.k09", "Time") + "：" + string.Format("{0:HH:mm:ss}", DateTime.Now);
                            x.Title = str;
                            elist.Add(x);
                            x = new TechLine.Components.Base.ParamControl();
                            str = Func.GetResource("TechApp.TechOrder.k09", "Account") + "：" + report.Account;
                            x.Title = str;
                            elist.Add(x);
                            x = new TechLine.Components.Base.ParamControl();
                            str = Func.GetResource("TechApp.TechOrder.k15", "ReportID") + "：" + report.ReportID;
                            x.Title = str;
                            elist.Add(x);
                            x = new TechLine.Components.Base.ParamControl();
                            str = Func.GetResource("TechApp.TechOrder.k10", "Symbol") + "：" + mainControl.TC_SymbolName;
                            x.Title = str;
                            elist.Add(x);
                            x = new TechLine.Components.Base.ParamControl();
                            str = Func.GetResource("TechApp.TechOrder.k11", "Info") + "：" + emsg;
                            x.Title = str;
                            elist.Add(x);

                            // The key is recorded when the dialog is built, which is what
                            // suppresses the next identical report.
                            errorMsg = sErr;
                            System.Windows.Window window = new System.Windows.Window();
                            window.Style = (Func.GetResource("AppWindowStyle", null) as System.Windows.Style);
                            window.Owner = Prop.MainWindow;
                            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            window.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                            window.WindowStyle = System.Windows.WindowStyle.None;
                            window.Background = System.Windows.Media.Brushes.Transparent;
                            window.AllowsTransparency = true;
                            TechLine.Components.Base.BaseSetting setting = new TechLine.Components.Base.BaseSetting();
                            setting.Owner = window;
                            setting.CreateItems(elist);
                            setting.isMsgBox = true;
                            window.Content = setting;
                            window.ShowDialog();
                        }));
                }
            }
        }
        
        /// <summary>
        /// Asks the parent to fill m_position for this symbol. On success net value is recomputed
        /// and avgPrice comes from buyPrice, else sellPrice, else stays empty; on failure netValue
        /// is reset to "0".
        /// </summary>
        public void SetPosition()
        {
          try
          {
            if (this.m_parent != null && this.m_parent.SetPosition(this.m_position, m_symbol))
            {
                this.SetNetValue();
                if (m_position.buyPrice > 0)
                  m_position.avgPrice = mainControl.TC_ValueFormat(m_position.buyPrice);
                else if (m_position.sellPrice > 0)
                  m_position.avgPrice = mainControl.TC_ValueFormat(m_position.sellPrice);
                else
                  m_position.avgPrice = "";
            }
            else
            {
                this.m_position.netValue = "0";
            }

          }
          catch (Exception ex)
          {
              Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[]{ex.StackTrace});
          }
        }

        /// <summary>
        /// Sends a cancel for every order item key; the items stay in the map until later reports
        /// remove them.
        /// </summary>
        public void DeleteAllOrder()
        {
            foreach (KeyValuePair<string, BaseItem> dd in OrderItemMap)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "DeleteAllOrder:"+dd.Key });
                m_parent.TC_CancelOrder(dd.Key);
            }
        }

        /// <summary>
        /// Unrealised value of the position: buy quantity times (now minus buy price) plus sell
        /// quantity times (sell price minus now), unscaled by 1E10 and multiplied by the contract
        /// value when it is non-zero. With 2 bought at 100 and now at 105, the base is 10, and a
        /// contract value of 50 makes it 500. It is skipped without an account or a price.
        /// </summary>
        private void SetNetValue()
        {
          if(string.IsNullOrEmpty(m_parent.TC_Account))
            return;
          if (m_NowPrice > 0)
          {
              double dd = m_position.iBuyPosition * (m_NowPrice - m_position.buyPrice) / 1E10
                          + m_position.iSellPosition * (m_position.sellPrice - m_NowPrice) / 1E10;
              double size = this.mainControl.TC_GetContractValue;
              if(size != 0)
                dd*=size;
              m_position.netValue = mainControl.TC_ValueFormat(dd,2,2);
          }
        }

        /// <summary>
        /// Today position is the sum of buy strikes' open quantities minus that of sell strikes,
        /// each strike's open quantity being CumQty less what follow-ups have closed. A buy of 5
        /// with 2 closed and a sell of 1 give "2". Interlocked is needed because Parallel.ForEach
        /// runs the body on several threads.
        /// </summary>
        private void SetTodayPosition()
        {
            var buyPosition = 0;
            var sellPosition = 0;
            Parallel.ForEach(strikelist, ot =>
            {
                var strNum = ot.m_CumQty - ot.m_buysellQTY;
                if (strNum > 0)
                {
                    if (ot.m_Side == 1)
                    {
                        Interlocked.Add(ref buyPosition, strNum);
                    }
                    else if (ot.m_Side == 2)
                    {
                        Interlocked.Add(ref sellPosition, strNum);
                    }
                }
            });
            
            m_position.todayPosition = (buyPosition - sellPosition).ToString();
        }

        /// <summary>
        /// Codes 0, 1, 2, 9 and 13 look in OrderItemMap, and 3 to 7 look in StrikeItemMap; any
        /// other code returns null.
        /// </summary>
        private BaseItem ExistsItem(string sid, int ExecType)
        {
            switch (ExecType)
            {
                case 0:
                case 1:
                case 2:
                case 9:
                case 13: if (OrderItemMap.ContainsKey(sid))
                        return OrderItemMap[sid];
                    else
                        return null;
                case 3:
                case 4:
                case 5:
                case 6:
                case 7: if (StrikeItemMap.ContainsKey(sid))
                        return StrikeItemMap[sid];
                    else
                        return null;
                default:
                    return null;
            }

        }
        
    }
}
