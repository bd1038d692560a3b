/*
 * Connects a trading API wrapper to chart order items and follow-up exit orders. setMainControl
 * must run first: it creates the API object on a worker thread, wires its account, execution, fill
 * and reset events, and loads the order-line definitions. Account and position events rebuild
 * accountMap and positionMap. Execution reports update reportMap under m_reportMutex and go to the
 * registered OrderContainers; when no container claims a report, doProfitStopLoss may place
 * profit, stop-loss or OCO exit orders sized to the newly filled quantity. Every placement path
 * fills the single shared OrderParam sm under m_OrderMutex before calling FunctionClass, and the
 * chart helpers turn an order item's time and price into canvas coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

using Order;
using I4Framework;
using TechOrder2.OrderLine;

using TCoreAPI;
using TechLine.Controller;
using TechLine.Components.Base;

namespace TechOrder2 {
    /// <summary>
    /// Acts as the order side of the chart through OrderControlInterface, holding all trading state
    /// for one selected account in TC_Account.
    /// </summary>
    public class OrderControl : UserControl,OrderControlInterface {
        /// <summary>
        /// Null until the worker thread in setMainControl assigns it, so the report handlers return
        /// early while it is still null.
        /// </summary>
        TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;
        public MultiMainControl mainControl = null;
        /// <summary>
        /// Placement helper built around TradeAPI; every order path except replace and cancel goes
        /// through it.
        /// </summary>
        FunctionClass f_order = null;
        /// <summary>
        /// Created lazily the first time TC_ShowOrderDetail runs with an account selected.
        /// </summary>
        OrderReport orderReport = null;
        /// <summary>
        /// Source table for TC_DataBinding, which filters it on the BSTYPE column.
        /// </summary>
        DataTable lineTable = null;

        public string m_appName = "";
        /// <summary>
        /// Execution reports whose Strategy differs from this resource string are ignored after
        /// logging.
        /// </summary>
        public string m_strategy = "";
        /// <summary>
        /// Tag written as "UNICODE" into order JSON; doProfitStopLoss acts only on reports that
        /// carry this same value.
        /// </summary>
        public string m_unicode = "";
        /// <summary>
        /// The type2 and LMT-point values are written into line OCO orders as
        /// "points:type:lmtPoints" strings, the same three-part format PlaceOrder later splits.
        /// </summary>
        public string m_profitType1;
        public string m_profitType2;
        public string m_lossType1;
        public string m_lossType2;
        public int m_pLMTpoint = 1;
        public int m_mLMTpoint = 1;

        /// <summary>
        /// Single request object reused by every placement; each method overwrites only some of its
        /// fields, so it must be filled and sent while m_OrderMutex is held.
        /// </summary>
        OrderParam sm = new OrderParam();
        /// <summary>
        /// Hosts the order report; its close button hides it so the same window can be shown again.
        /// </summary>
        public Window winReport = new Window();
        #region **User Control ****************************
        public bool TC_isOrderOn { get; set; }
        public string TC_Account { get; set; }
        /// <summary>
        /// Quantity used by the manual placement paths, which take no quantity argument.
        /// </summary>
        public int TC_Quantity { get; set; }

        /// <summary>
        /// Item that last triggered a closing order; the numeric TC_PlaceOrder refuses to send
        /// while it is null, and BaseLineClass items add an ORDERLINE tag to new orders.
        /// </summary>
        public UserControl TC_OrderItem { get; set; }
        /// <summary>
        /// Returns a copy taken under m_reportMutex so callers can iterate it while handlers keep
        /// updating reportMap.
        /// </summary>
        public Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> getReportMap {
            get {
                m_reportMutex.WaitOne();
                try {
                    return new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>(reportMap);
                } finally {
                    m_reportMutex.ReleaseMutex();
                }
            }
        }
        /// <summary>
        /// Returns the live list, not a copy; each entry is "Account,AccountName,Status,BrokerID".
        /// </summary>
        public List<string> TC_getAccountList { get { return AccountList; } }
        #endregion

        /// <summary>
        /// System.Threading.Mutex is re-entrant for its owning thread, which matters because
        /// TC_sentBuySell holds this lock while TC_PlaceOrder takes m_OrderMutex.
        /// </summary>
        Mutex m_reportMutex = new Mutex();
        /// <summary>
        /// Serializes container dispatch and follow-up orders for execution reports.
        /// </summary>
        Mutex m_ExReportMutex = new Mutex();
        /// <summary>
        /// Guards the shared sm object across all placement methods.
        /// </summary>
        Mutex m_OrderMutex = new Mutex();
        /// <summary>
        /// Keyed by account number; rebuilt from scratch on each general account update.
        /// </summary>
        Dictionary<string, TCTradeWrapperAPILib.ADIAccount> accountMap = new Dictionary<string, TCTradeWrapperAPILib.ADIAccount>();
        /// <summary>
        /// Keyed by the report ID text before the first '-', so all reports of one order replace
        /// each other and only the latest non-cancel report is kept.
        /// </summary>
        Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> reportMap = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
        /// <summary>
        /// Account mask to position map; the inner key is "Symbol,Side", for example "TX202310,1".
        /// </summary>
        Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.ADIPosition>> positionMap = new Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.ADIPosition>>();
        /// <summary>
        /// Per-account position detail lists, replaced whenever detail data arrives.
        /// </summary>
        Dictionary<string, List<TCTradeWrapperAPILib.ADIPosition>> DTpositionMap = new Dictionary<string, List<TCTradeWrapperAPILib.ADIPosition>>();
        /// <summary>
        /// Report ID to the cumulative quantity already covered by closing orders, so repeated
        /// calls only send the new increment.
        /// </summary>
        Dictionary<string, int> bsCntMap = new Dictionary<string, int>();
        /// <summary>
        /// getOCO_No reads the character at index 4 of a stored name, so values need at least five
        /// characters, as in "OCO-B".
        /// </summary>
        public Dictionary<string, string> OCONameMap = new Dictionary<string, string>();

        #region ***LineClass***
        /// <summary>
        /// Order-line definition lines keyed by their numeric first field; Dictionary.Add throws if
        /// the same type appears twice.
        /// </summary>
        public Dictionary<int, string> mapOrdLineClass = new Dictionary<int, string>();
        /// <summary>
        /// Same five-field lines in file order.
        /// </summary>
        private List<string> ordParamlist = new List<string>();
        #endregion

        List<string> AccountList = new List<string>();
        /// <summary>
        /// Containers that receive execution reports and report snapshots; filled through
        /// TC_addOrderContainer.
        /// </summary>
        List<OrderContainer> ContainerList = new List<OrderContainer>();
        public List<UserControl> userCtrlList = new List<UserControl>();
        /// <summary>
        /// Creates the API on a new thread only when none exists, then reads resources and loads
        /// order-line definitions on the calling thread.
        /// </summary>
        public void setMainControl(object mainCtrl) {
            mainControl = mainCtrl as MultiMainControl;
            if (TradeAPI == null) {
                // The maps are cleared and all handlers attached right after the API object is
                // built, before any report can reach this control.
                new Thread(delegate () {
                    TradeAPI = new TCTradeWrapperAPILib.CTCTradeAPIEx();
                    f_order = new FunctionClass(TradeAPI);
                    accountMap.Clear();
                    reportMap.Clear();
                    positionMap.Clear();
                    DTpositionMap.Clear();
                    ContainerList.Clear();
                    TradeAPI.OnAccountUpdate += new TCTradeWrapperAPILib._DCTCTradeAPIEvents_OnAccountUpdateEventHandler(TradeAPI_OnAccountUpdate);
                    TradeAPI.OnExecutionReport += new TCTradeWrapperAPILib._DCTCTradeAPIEvents_OnExecutionReportEventHandler(TradeAPI_OnExecutionReport);
                    TradeAPI.OnFilledReport += new TCTradeWrapperAPILib._DCTCTradeAPIEvents_OnFilledReportEventHandler(TradeAPI_OnFilledReport);
                    TradeAPI.OnReportReady += () => {
                        Func.SystemLogger(Define.LogStatus.SYS, this, "OnReportReady");
                    };
                    // Logs after calling the handler, which has an empty body.
                    TradeAPI.OnCancelReplaceError += (recReportID) => {
                        TradeAPI_OnCancelReplaceError(recReportID);
                        Func.SystemLogger(Define.LogStatus.SYS, this, "OnCancelReplaceError"+recReportID);
                    };
                    // Logs the reset, then rebuilds reportMap through TradeAPI_OnReportReset.
                    TradeAPI.OnReportReset += () => {
                        Func.SystemLogger(Define.LogStatus.SYS, this, "OnReportReset");
                        TradeAPI_OnReportReset();
                    };
                }).Start();
            }

            // Resource lookups: the application name and the strategy text that filters incoming
            // reports.
            m_appName = Func.GetResource("App.Name").ToString();
            m_strategy = Func.GetResource("TechApp.TechOrder.k08").ToString();

            // Unique tag for this instance, placed in orders so their reports can be recognised
            // later.
            m_unicode = FunctionClass.getUniCode();

            List<string> lineList = TC_LoadLineList();
            for (int i = 0; i < lineList.Count; i++) {
                var astr = lineList[i].Split(',');
                // Only lines with exactly five comma-separated fields are kept; int.Parse throws
                // on a non-numeric first field.
                if (astr.Length == 5) {
                    int itype = int.Parse(astr[0]);
                    mapOrdLineClass.Add(itype, lineList[i]);
                    ordParamlist.Add( lineList[i]);
                }
            }
        }

        /// <summary>
        /// Fetches the fill record with report kind 0 and logs the matched quantity; no state
        /// changes.
        /// </summary>
        private void TradeAPI_OnFilledReport(string strReportID) {
            Func.SystemLogger(Define.LogStatus.SYS, this, "OnFilledReport:" + strReportID);
            var partreport = new TCTradeWrapperAPILib.RptFilledOrder();
            TradeAPI.GetReportData(0, strReportID, partreport);
            Func.SystemLogger(Define.LogStatus.SYS, this, "getFillReport:" + partreport.MatchedQty);
        }
        /// <summary>
        /// dataType selects the update: 1 rebuilds accounts, 10 replaces positions for one account
        /// mask, 11 replaces position details; other values do nothing.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount) {
            try {
                switch (dataType) {
                    case 1://一般資訊
                        // Both collections are rebuilt, so an account missing from this update
                        // disappears; a duplicate account number makes Add throw and ends the
                        // update at the outer catch.
                        accountMap.Clear();
                        AccountList.Clear();
                        for (int i = 0; i < itemCount; i++) {
                            TCTradeWrapperAPILib.ADIAccount account = new TCTradeWrapperAPILib.ADIAccount();
                            TradeAPI.GetAccountData(dataType, i, accMask, account);
                            accountMap.Add(account.Account, account);
                        }
                        // Clears the selection so the user must pick an account again after every
                        // general update.
                        TC_Account = "";//帳號重新設定
                        Func.SystemLogger(Define.LogStatus.SYS, this, "TradeAPI_OnAccountUpdate-Start");
                        foreach (TCTradeWrapperAPILib.ADIAccount v in accountMap.Values) {
                            AccountList.Add(string.Format("{0},{1},{2},{3}", v.Account, v.AccountName, v.Status, v.BrokerID));
                        }
                        // Tells the main control that the account list changed.
                        Func.SendMessage(this, Define.MessageType.ORD, "AccountUpdate", mainControl.TC_OrderMsg);
                        break;
                    case 10://持倉
                        Func.SystemLogger(Define.LogStatus.SYS, this, "TradeAPI_POSITION_realtime:" + accMask);
                        // Removing first means an update with zero items leaves no entry, so
                        // SetPosition then reports no data.
                        positionMap.Remove(accMask);
                        if (itemCount > 0)
                        {
                            Dictionary<string, TCTradeWrapperAPILib.ADIPosition> reportdata = new Dictionary<string, TCTradeWrapperAPILib.ADIPosition>();
                            for (int i = 0; i < itemCount; i++)
                            {
                                TCTradeWrapperAPILib.ADIPosition rpt = new TCTradeWrapperAPILib.ADIPosition();
                                TradeAPI.GetAccountData(dataType, i, accMask, rpt);
                                // Rows without an account are skipped; a later row with the same
                                // "Symbol,Side" key overwrites an earlier one.
                                if (!String.IsNullOrEmpty(rpt.Account))
                                {
                                    string key = rpt.Symbol;//ex:TX202310
                                    string mapkey = string.Format("{0},{1}", key, rpt.Side);//ex:TX202310,1
                                    reportdata[mapkey] = rpt;
                                }
                            }
                            positionMap[accMask] = reportdata;
                        }
                        // Position messages are sent only once an account is selected.
                        if (TC_Account != "")
                        {//2012-11-28-check, 因帳號需再TCTAPI_OnAccountUpdate時才設定, ACC為朦碼
                            Func.SendMessage(this, Define.MessageType.ORD, "SetPosition", mainControl.TC_OrderMsg);
                        }
                        break;
                    case 11:// Position detail
                        Func.SystemLogger(Define.LogStatus.SYS, this, "TradeAPI_POSITION_Detail:" + accMask);
                        // The detail entry is dropped and replaced only when items arrive.
                        DTpositionMap.Remove(accMask);
                        if (itemCount > 0) {
                            List<TCTradeWrapperAPILib.ADIPosition> reportdata = new List<TCTradeWrapperAPILib.ADIPosition>();
                            for (int i = 0; i < itemCount; i++) {
                                TCTradeWrapperAPILib.ADIPosition rpt = new TCTradeWrapperAPILib.ADIPosition();
                                TradeAPI.GetAccountData(dataType, i, accMask, rpt);
                                string account = rpt.Account;
                                string symbol = rpt.Symbol;
                                double openPrice = rpt.OpenPrice; int OpenVolume = rpt.OpenVolume;
                            }
                            DTpositionMap[accMask] = reportdata;
                        }
                        break;
                }
            } catch (Exception err) {
                // Only the stack trace is logged; the exception message is lost.
                Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
            }
        }
        /// <summary>
        /// Keeps reportMap current and routes each report for the selected strategy to containers
        /// or to the automatic exit logic.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string recReportID) {
            if (TradeAPI == null) {
                return;
            }
            Func.SystemLogger(Define.LogStatus.SYS, this, "OnExecutionReport:"+ recReportID);
            bool exLocked = false;
            try {
                // Example: "12345-3" gives "12345", so every report for one order lands on one
                // key.
                string rid = recReportID.Split('-')[0];
                TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                // GetReportData returns 1 for a live report and -1 for one being moved or cleared;
                // other values are ignored.
                int ret = TradeAPI.GetReportData(0, recReportID, report);
                if (ret == 1) {
                    int sentQty = 0;
                    m_reportMutex.WaitOne();
                    if (reportMap.ContainsKey(rid)) {
                        // sentQty is the fill increment since the previous report: a CumQty of 2
                        // followed by 5 gives 3, and a first report gives its full CumQty.
                        sentQty = report.CumQty - reportMap[rid].CumQty;
                    } else {//first sent
                        sentQty = report.CumQty;
                    }
                    // Cancel reports are not stored, so the map keeps the last report before the
                    // cancel.
                    if (report.ExecType!=(int)TCTradeWrapperAPILib.LocalDef.enumExecType.execCancel)
                        reportMap[rid] = report;
                    m_reportMutex.ReleaseMutex();	
                    string msg = $"OrderControl2:ID=[{report.ReportID}] UserKey2=[{report.UserKey2}] ExecType=[{report.ExecType}] LeavesQty=[{report.LeavesQty}]:OrderQty={report.OrderQty}:OriginalQty={report.OriginalQty}:CumQty={report.CumQty}:Price={report.Price}:TradePrice={report.StrikePrice}:AvgPrice={report.AvgPrice}:TransactTime={report.TransactTime}";
                    Func.SystemLogger(Define.LogStatus.SYS, this, msg);
                    // Calculated reports, reports arriving before an account is chosen, and
                    // reports from other strategies only update the map.
                    if (report.ExecType == (int)TCTradeWrapperAPILib.LocalDef.enumExecType.execCalculated || TC_Account == "" || report.Strategy != m_strategy) {
                        return;
                    }
                    string s_symbol = report.GetItemData("Symbol");
                    // Reports need JSON in UserKey2 and a known account before any order logic
                    // runs.
                    if (report.UserKey2 == "" || !accountMap.ContainsKey(report.Account))
                        return;
                    m_ExReportMutex.WaitOne();
                    // Records that m_ExReportMutex is held so the catch block releases it only
                    // when it was actually taken.
                    exLocked = true;
                    // A UserKey2 that is not a JSON object yields null here, and the later index
                    // access throws into the catch.
                    JObject jobj = JsonConvert.DeserializeObject(report.UserKey2) as JObject;
                    if (report.Account == TC_Account) {
                        bool orderItemFinished = false;
                        // Every container sees the report, with no early exit; if any returns
                        // true, it has consumed the fill and no exit order is placed.
                        foreach(OrderContainer container in ContainerList) {
                            if (container.TradeAPI_Report(report,s_symbol) == true) orderItemFinished = true;
                        }
                        if(orderItemFinished==false)
                            doProfitStopLoss(jobj, report, s_symbol, sentQty);
                    }else {
                        // Reports for accounts other than the selected one go straight to the
                        // automatic exit check.
                        doProfitStopLoss(jobj, report, s_symbol, sentQty);
                    }
                    m_ExReportMutex.ReleaseMutex();
                } else if (ret == -1) {//欲移轉或是清除的reporter
                    m_reportMutex.WaitOne();
                    if (reportMap.ContainsKey(rid)) reportMap.Remove(rid);
                    m_reportMutex.ReleaseMutex();
                }
            } catch (Exception err) {
                if (exLocked) m_ExReportMutex.ReleaseMutex();
                Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
            }
        }
        private void TradeAPI_OnCancelReplaceError(string ReportID) {
        }
        /// <summary>
        /// Rebuilds reportMap from the API's full report list, then redraws order items on the UI
        /// thread.
        /// </summary>
        private void TradeAPI_OnReportReset() {
            Func.SystemLogger(Define.LogStatus.SYS, this, $"TradeAPI_OnReportReset");
            if (TradeAPI == null) {
                return;
            }
            // isReset stays true for the whole rebuild and redraw.
            isReset = true;
            m_reportMutex.WaitOne();
            try {
                TCTradeWrapperAPILib.RPTReports reports = new TCTradeWrapperAPILib.RPTReports();
                // Report kind 3 returns the collection of all current report IDs.
                TradeAPI.GetReportData(3, "", reports);
                Func.SystemLogger(Define.LogStatus.SYS, this, $"TradeAPI_OnReportReset:{reports.Count}");
                reportMap.Clear();
                for (int i = 0; i < reports.Count; i++) {
                    string reportID = reports.GetReportID(i);
                    string rid = reportID.Split('-')[0];
                    TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                    Func.SystemLogger(Define.LogStatus.SYS, this, $"OnReportReset:ID=[{rid}] ");
                    int ret = TradeAPI.GetReportData(0, reportID, report);
                    // Exec type 10 and cancels are excluded, so only live orders are rebuilt.
                    if (ret == 1 && report.ExecType != 10 && report.ExecType != (int)TCTradeWrapperAPILib.LocalDef.enumExecType.execCancel) {
                        reportMap[rid] = report;
                    }
                }
            } catch (Exception err) {
                Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
            }
            // Released after the catch so a failure while rebuilding still frees the lock before
            // the UI call below needs it.
            m_reportMutex.ReleaseMutex();
            if (string.IsNullOrEmpty(TC_Account) == false) {
                // Wait blocks this thread until the dispatcher has run TC_PutOrderItem, so isReset
                // is cleared only after the redraw has been queued.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate {
                        TC_PutOrderItem();
                })).Wait();
            }
            isReset = false;
            Func.SystemLogger(Define.LogStatus.SYS, this, $"TradeAPI_OnReportReset-End");
        }
        public void TC_addOrderContainer(object obj) {
            ContainerList.Add(obj as OrderContainer);
        }
        /// <summary>
        /// Closes the container before removing it; objects that are not OrderContainer are
        /// ignored.
        /// </summary>
        public void TC_removeOrderContainer(object obj) {
            OrderContainer oc = obj as OrderContainer;
            if (oc != null) {
                oc.TC_Close();
                ContainerList.Remove(oc);
            }
        }

        //2013-01-08 check-不要存成Dictionary, 避免plit時因Undo讓Dictionary內的OrderItem太多筆
        public string getShowName(string stype) {
            if (stype=="1") return "IOC";
            if (stype == "2") return "ROD";
            if (stype == "3") return "FOK";
            if (stype == "Profit") return Func.GetResource("TechApp.TechOrder.k20", "Profit").ToString();
            if (stype == "StopLoss") return Func.GetResource("TechApp.TechOrder.k21", "StopLoss").ToString();
            return "OCO-"+getOCO_No("");
        }
        /// <summary>
        /// Known IDs return their stored letter; otherwise the counter advances and maps to
        /// 'A'..'Z', wrapping: count 1 gives 65 'A', 26 gives 'Z', 27 gives 91, which becomes 65
        /// 'A'.
        /// </summary>
        private string getOCO_No(string sid) {
            if (OCONameMap.ContainsKey(sid)) {
                return OCONameMap[sid].Substring(4, 1);
            }
            m_ococount++;
            int i = 64 + m_ococount;
            while (i > 90) {
                i -= 26;
            }
            return Char.ConvertFromUtf32(i);
        }

        #region ***非直接對TradeAPI下單-直接透過TradeAPI下單Async會讓TradeAPI有不同Thread於執行, 讓下單有不可預期的資料錯誤***
        /// <summary>
        /// Sends a replace request straight to TradeAPI without m_OrderMutex; StopPrice is always
        /// zeroed.
        /// </summary>
        public void TC_ReplaceOrder(int Etype, string rid, int qty,long price) {
            Func.SystemLogger(Define.LogStatus.SYS, this, $"TC_ReplaceOrder:{price}, {qty}");
            TCTradeWrapperAPILib.NOPReplaceOrder nop = new TCTradeWrapperAPILib.NOPReplaceOrder();
            nop.ReportID = rid;
            nop.ReplaceExecType = Etype;
            nop.Price = price;
            nop.OrderQty = qty;
            nop.StopPrice = 0;
            TradeAPI.ReplaceOrder(nop);
        }
        #endregion

        /// <summary>
        /// Holds m_reportMutex so report data cannot change while a closing order is built; the
        /// direct cast throws if bi is not a BaseItem.
        /// </summary>
        public void TC_sentBuySell(object bi, string symbol, int type = (int)OrderType.NONE) {
            Func.SystemLogger(Define.LogStatus.SYS, this, $"TC_sentBuySell:{symbol}, {type}");
            m_reportMutex.WaitOne();
            BaseItem item = (BaseItem)bi;
            if (item != null) {
                sentBuySell(item, symbol, type);
            }
            m_reportMutex.ReleaseMutex();
        }
        /// <summary>
        /// Closes only filled quantity not yet covered: with m_CumQty 3 and bsCntMap holding 1, two
        /// lots go out and the map becomes 3.
        /// </summary>
        private void sentBuySell(BaseItem bi, string symbol, int type = (int)OrderType.NONE) {
            // Nothing is sent unless the filled quantity exceeds the quantity already handled.
            if (bi.m_CumQty > bi.m_buysellQTY) {
                // TC_PlaceOrder reads this item and refuses to send while it is null, so it must
                // be set first.
                TC_OrderItem = bi;
                // The closing side is the opposite of the item's side: buys close with sells, and
                // anything else closes with a buy.
                int side = (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy;
                if (bi.m_Side == (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy)
                    side = (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideSell;
                int qty = bi.m_CumQty;
                if (bsCntMap.ContainsKey(bi.m_reportId))
                    qty -= bsCntMap[bi.m_reportId];
                if (qty > 0) {
                    bsCntMap[bi.m_reportId] = bi.m_CumQty;
                    if (type == (int)OrderType.NONE) {
                        // A plain close goes out at price 0.
                        TC_PlaceOrder(0, side, qty, symbol, (int)OrderType.NONE);
                    } else if (type == (int)OrderType.PROFIT) {
                        bi.m_ProfitQTY += qty;
                        TC_PlaceOrder(bi.getPlacePrice(type), side, qty, symbol, type);
                    } else if (type == (int)OrderType.STOPLOSS) {
                        bi.m_StopLossQTY += qty;
                        TC_PlaceOrder(bi.getPlacePrice(type), side, qty, symbol, type);
                    } else if (type == (int)OrderType.OCO) {
                        bi.m_ProfitQTY += qty;
                        TC_PlaceOrder(bi.getPlacePrice((int)OrderType.PROFIT), side, qty, symbol, type);
                    }
                }
            }
        }
        /// <summary>
        /// Price 0 sends OrderType 1 with TimeInForce 2, and any other price sends OrderType 2 with
        /// TimeInForce 1.
        /// </summary>
        public void sentBuySell(string symbol, int iqty, int iside, long price = 0) {
            Func.SystemLogger(Define.LogStatus.SYS, this, $"sentBuySell2:{symbol}, {iside}");
            m_OrderMutex.WaitOne();
            int ret = 0;
            JObject orj = new JObject();
            sm.price = price;
            if (sm.price == 0) {
                sm.OrderType = 1;
                sm.TimeInForce = 2;
            } else {
                sm.OrderType = 2;
                sm.TimeInForce = 1;
            }
            sm.Side = iside;
            sm.Symbol = symbol;
            sm.OrderQty = iqty;
            sm.PositionEffect = 1;
            try {
                // Throws KeyNotFoundException when no account is selected; the catch logs it and
                // no order is sent.
                TCTradeWrapperAPILib.ADIAccount adi = accountMap[TC_Account];
                sm.BrokerID = adi.BrokerID;
                sm.Account = adi.Account;
                sm.Strategy = Func.GetResource("TechApp.TechOrder.k08").ToString();
                // This JSON has no UNICODE tag, so reports for this order never pass the check in
                // doProfitStopLoss.
                orj["OrderKey"] = string.Format("0:0:0:0:{0}:0", 2);
                orj["MSG"] = "BuySell";
                orj["COVER"] = "BuySell";
                sm.UserKey2 = orj;
                // Only a return of 0 is logged here; the other placement paths treat any value
                // other than 1 as failure.
                ret = f_order.Place_Fut_Custom(sm);
                if (ret == 0)
                    Func.SystemLogger(Define.LogStatus.SYS, this, "Order3 Error:" + sm.UserKey2);
            } catch (Exception err) {
                Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
            }
            m_OrderMutex.ReleaseMutex();
        }

        /// <summary>
        /// Places exits only for fill reports of this instance's orders that carry an OrderKey, a
        /// positive average price and a positive increment.
        /// </summary>
        private void doProfitStopLoss(JObject jobj,TCTradeWrapperAPILib.RPTExecutionReport report, string s_symbol, int sentQty) {
            // The exec type must fall strictly between the trade and replace values of
            // enumExecType.
            if (jobj["OrderKey"] != null && report.ExecType > (int)TCTradeWrapperAPILib.LocalDef.enumExecType.execTrade &&
				report.ExecType < (int)TCTradeWrapperAPILib.LocalDef.enumExecType.execReplace && sentQty > 0 && report.AvgPrice > 0 &&
				report.CumQty > 0 && jobj["UNICODE"] != null && m_unicode == jobj["UNICODE"].ToString()) {
                bool isProfit = false, isStopLoss = false;
                string sProfit = "", sStopLoss = "";
                if (jobj["Profit"] != null) {
                    isProfit = true; sProfit = jobj["Profit"].ToString();
                }
                if (jobj["StopLoss"] != null) {
                    isStopLoss = true; sStopLoss = jobj["StopLoss"].ToString();
                }
                // Symbol and quantity are set under the lock because PlaceOrder fills the rest of
                // sm; the exit size is the new fill, so a fill going from 2 to 5 lots sends a
                // 3-lot exit.
                m_OrderMutex.WaitOne();
                sm.Symbol = s_symbol;
                sm.OrderQty = sentQty;
                // Profit and stop-loss together become one OCO pair; a single setting becomes a
                // single order.
                if (isProfit && (isStopLoss != false)) {
                    PlaceOrder(report, (int)OrderPlaceType.PLACE_PROFIT0STOPLOSS, sProfit, sStopLoss);
                } else if (isProfit) {
                    PlaceOrder(report, (int)OrderPlaceType.PLACE_PROFIT, sProfit);
                } else if (isStopLoss) {
                    PlaceOrder(report, (int)OrderPlaceType.PLACE_STOPLOSS, "", sStopLoss);
                }
                m_OrderMutex.ReleaseMutex();
            }
        }
        #region ***透過TradeAPI下單會發生ThreadInvoked的錯誤-所以直接使用TradeAPI***
        /// <summary>
        /// Builds the exit for a filled report from "points:mode:slip" strings: mode "0" sends
        /// price 0 and mode "1" adds the slip ticks to the trigger distance.
        /// </summary>
        private void PlaceOrder(TCTradeWrapperAPILib.RPTExecutionReport report, int type, string sparam1, string sparam2 = "") {
            sm.Account = report.Account;
            sm.BrokerID = report.BrokerID;
            sm.Strategy = report.Strategy;
            // The exit always takes the side opposite to the fill.
            if (report.Side == (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy) {
                sm.Side = (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideSell;
            } else {
                sm.Side = (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy;
            }

            int ret = 0;
            try {
                long ticksize = 0;
                // tsize scales the tick size by 1e10 to match the integer price scale; the
                // conditions below divide by 1e10 to print readable prices.
                long.TryParse(Util.GetInstrumentInfo(sm.Symbol).TickSize, out ticksize);
                // If TickSize is not integer text, TryParse leaves 0, and every trigger then
                // equals the average price.
                long tsize = ticksize * 10000000000;
                JObject orj = new JObject();
                orj["UNICODE"] = m_unicode;
                // BuySell ties the exit to the report that caused it.
                orj["BuySell"] = report.ReportID;
                if (type == (int)OrderPlaceType.PLACE_PROFIT) {//停利單-Profit
                    string[] sp = sparam1.Split(':');
                    // A parameter without exactly three parts returns quietly, without placing an
                    // order or logging it.
                    if (sp.Length != 3) return;
                    int nprice = int.Parse(sp[0]);
                    // A buy exit closes a short, so its profit trigger lies below the average
                    // price.
                    if (sm.Side == (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy) {
                        if (sp[1] == "0") {//市價(price=0)
                            sm.price = 0;
                        } else if (sp[1] == "1") {//滑價
                            sm.price = report.AvgPrice - (int.Parse(sp[2]) + nprice) * tsize;
                        }
                        sm.ProfitPrice = report.AvgPrice - nprice * tsize;
                        orj["COND"] = "Profit <= " + (sm.ProfitPrice /1e10).ToString();
                    } else {//sell
                        if (sp[1] == "0") {//市價(price=0)
                            sm.price = 0;
                        } else if (sp[1] == "1") {//滑價
                            // Sell exit example: AvgPrice 100e10, tick 1, nprice 5, slip 2 gives
                            // price 107e10, ProfitPrice 105e10 and COND "Profit >= 105".
                            sm.price = report.AvgPrice + (int.Parse(sp[2]) + nprice) * tsize;
                        }
                        sm.ProfitPrice = report.AvgPrice + nprice * tsize;
                        orj["COND"] = "Profit >= " + (sm.ProfitPrice / 1e10).ToString();
                    }
                    sm.UserKey2 = orj;
                    ret = f_order.Place_Fut_Profit(sm);
                } else if (type == (int)OrderPlaceType.PLACE_STOPLOSS) {//停損單-StopLoss
                    string[] sp = sparam2.Split(':');
                    if (sp.Length != 3) return;
                    int nprice = int.Parse(sp[0]);
                    // A buy exit closes a short, so its stop trigger lies above the average price.
                    if (sm.Side == (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy) {
                        if (sp[1] == "0") {//市價(price=0)
                            sm.price = 0;
                        } else if (sp[1] == "1") {//滑價
                            sm.price = report.AvgPrice + (int.Parse(sp[2]) + nprice) * tsize;
                        }
                        sm.StopPrice = report.AvgPrice + nprice * tsize;
                        orj["COND"] = "StopLoss >= " + (sm.StopPrice / 1e10).ToString();
                    } else {//sell
                        if (sp[1] == "0") {//市價(price=0)
                            sm.price = 0;
                        } else if (sp[1] == "1") {//滑價
                            sm.price = report.AvgPrice - (int.Parse(sp[2]) + nprice) * tsize;
                        }
                        // Sell exit stop: AvgPrice 100e10, nprice 3, tick 1 gives StopPrice 97e10
                        // and COND "StopLoss <= 97".
                        sm.StopPrice = report.AvgPrice - nprice * tsize;
                        orj["COND"] = "StopLoss <= " + (sm.StopPrice / 1e10).ToString();
                    }
                    sm.UserKey2 = orj;
                    ret = f_order.Place_Fut_StopLoss(sm, true);	//true代表為CheckPrice,進入交易系統的判斷是否最佳買賣價
                } else if (type == (int)OrderPlaceType.PLACE_PROFIT0STOPLOSS) {//OCO
                    string[] sp = sparam1.Split(':');
                    if (sp.Length != 3) return;
                    string[] sp2 = sparam2.Split(':');
                    if (sp2.Length != 3) return;
                    int nprice = int.Parse(sp[0]);
                    int nprice2 = int.Parse(sp2[0]);
                    // ocoTradePrice passes the fill's average price on to the OCO request.
                    sm.ocoTradePrice = report.AvgPrice;
                    JObject orj2 = new JObject();
                    orj2["BuySell"] = report.ReportID;
                    orj2["UNICODE"] = m_unicode;
                    if (sm.Side == (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy) {
                        if (sp[1] == "0") {//市價(price=0)
                            sm.price = 0;
                        } else if (sp[1] == "1") {//滑價
                            sm.price = report.AvgPrice - (int.Parse(sp[2]) + nprice) * tsize;
                        }

                        sm.ProfitPrice = report.AvgPrice - nprice * tsize;//停利
                        if (sp2[1] == "0") {//市價(price=0)
                            sm.ocoPrice2 = 0;
                        } else if (sp2[1] == "1") {//滑價
                            sm.ocoPrice2 = report.AvgPrice + (int.Parse(sp2[2]) + nprice2) * tsize;
                        }
                        sm.StopPrice = report.AvgPrice + nprice2 * tsize;//停損
                        orj["COND"] = "Profit <= " + (sm.ProfitPrice / 1e10).ToString();
                        orj2["COND"] = "StopLoss >= " + (sm.StopPrice / 1e10).ToString();
                    } else {
                        if (sp[1] == "0") {//市價(price=0)
                            sm.price = 0;
                        } else if (sp[1] == "1") {//滑價
                            sm.price = report.AvgPrice + (int.Parse(sp[2]) + nprice) * tsize;
                        }

                        sm.ProfitPrice = report.AvgPrice + nprice * tsize;//停利
                                                                          //ocoPrice2
                        if (sp2[1] == "0") {//市價(price=0)
                            sm.ocoPrice2 = 0;
                        } else if (sp2[1] == "1") {//滑價
                            sm.ocoPrice2 = report.AvgPrice - (int.Parse(sp2[2]) + nprice2) * tsize;
                        }

                        sm.StopPrice = report.AvgPrice - nprice2 * tsize;//停損
                        orj["COND"] = "Profit >= " + (sm.ProfitPrice / 1e10).ToString();
                        orj2["COND"] = "StopLoss <= " + (sm.StopPrice / 1e10).ToString();
                    }

                    sm.UserKey2 = orj;
                    sm.ocoUserKey2 = orj2;

                    ret = f_order.Place_Fut_BothStop(sm);
                }
                // A FormatException from int.Parse on a non-numeric part goes to the catch; only a
                // return of 0 is logged.
                if (ret == 0)
                    Func.SystemLogger(Define.LogStatus.SYS, this, "Order1 Error:" + sm.UserKey2);
            } catch (Exception err) {
                Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// Manual order from the order panel; empty price text becomes "0" before main control
        /// formats it.
        /// </summary>
        public void TC_NewPlaceOrder(int orderType, int iside, string price, string symbol) {
            if (String.IsNullOrEmpty(price))
                price = "0";
            long iprice = mainControl.TC_TradeFormat(price, symbol);
            m_OrderMutex.WaitOne();//避免（同Func.PlaceOrder.dll）發生ThreadInvoked 的Com Error 的發生 
            int ret = 0;
            JObject orj = new JObject();
            sm.price = iprice;
            sm.Side = iside;
            sm.Symbol = symbol;
            // Quantity comes from TC_Quantity, not from any argument.
            sm.OrderQty = TC_Quantity;
            try {
                TCTradeWrapperAPILib.ADIAccount adi = accountMap[TC_Account];
                sm.BrokerID = adi.BrokerID;
                sm.Account = adi.Account;
                sm.Strategy = Func.GetResource("TechApp.TechOrder.k08").ToString();
                orj["UNICODE"] = m_unicode;
                // Orders placed from an order line carry that line's tag so their reports can be
                // matched to it.
                if (TC_OrderItem != null && TC_OrderItem is BaseLineClass) orj["ORDERLINE"] = ((BaseLineClass)TC_OrderItem).m_unicode;
                // Example: price "17500" with orderType 2 gives "0:0:0:17500:2:0".
                orj["OrderKey"] = string.Format("0:0:0:{0}:{1}:0", price, orderType);
                // Profit and stop fields carry the point settings cast to long, so 2.5 points
                // becomes 2; 0 means the setting is off.
                sm.ProfitPrice = isProfit ? (long)pointProfit : 0;
                sm.StopPrice = isStopLoss ? (long)pointStopLoss : 0;
                sm.UserKey2 = orj;
                // ROD and IOC use OCO variants; an orderType outside these three leaves ret 0 and
                // takes the error path.
                if (orderType == (int)OrderType.ORDER_ROD) {
                    ret = f_order.Place_Fut_ROD_OCO(sm);
                } else if (orderType == (int)OrderType.ORDER_IOC) {
                    ret = f_order.Place_Fut_IOC_OCO(sm);
                } else if (orderType == (int)OrderType.ORDER_FOK) {
                    ret = f_order.Place_Fut_FOK(sm);
                }
                if (ret != 1) {
                    Func.SystemLogger(Define.LogStatus.SYS, this, "Order2 Error:" + sm.UserKey2);
                    string dbgStr = $"{sm.Symbol}:{sm.Account}:{sm.BrokerID}:{sm.Side}:{sm.price}:{sm.OrderQty}";
                    Func.SystemLogger(Define.LogStatus.SYS, this, "Order2 OrderInfo:" + dbgStr);
                    // The failure message box is shown on whatever thread called this method.
                    MessageBox.Show(Func.GetResource("TechApp.TechOrder.k54").ToString(), sm.Symbol); //2012-08-24-add-下單失敗提醒
                }
            } catch (Exception err) {
                Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
            }
            m_OrderMutex.ReleaseMutex();
        }
        /// <summary>
        /// Conditional order; orderType is sent as TimeInForce, and the condition text goes in
        /// COND.
        /// </summary>
        public void TC_NewAlertOrder(int orderType, int iside, string price, string symbol, int condition/*1:>, 2:>=, 3:==*/, int field = 1) {
            if (String.IsNullOrEmpty(price))
                price = "0";
            long iprice = mainControl.TC_TradeFormat(price, symbol);
            m_OrderMutex.WaitOne();//避免（同Func.PlaceOrder.dll）發生ThreadInvoked 的Com Error 的發生 
            int ret = 0;
            JObject orj = new JObject();
            sm.price = iprice;
            sm.Side = iside;
            sm.Symbol = symbol;
            sm.OrderQty = TC_Quantity;
            sm.TimeInForce = orderType;
            try {
                TCTradeWrapperAPILib.ADIAccount adi = accountMap[TC_Account];
                sm.BrokerID = adi.BrokerID;
                sm.Account = adi.Account;
                sm.Strategy = Func.GetResource("TechApp.TechOrder.k08").ToString();
                orj["UNICODE"] = m_unicode;
                if (TC_OrderItem != null && TC_OrderItem is BaseLineClass) orj["ORDERLINE"] = ((BaseLineClass)TC_OrderItem).m_unicode;
                
                orj["OrderKey"] = string.Format("0:0:0:{0}:{1}:0", price, orderType);
                string fieldName = "";
                string sign = "";
                // Field 2 and 3 select other resource labels; any other value uses the k50 label.
                switch (field) {
                    case 2: fieldName = Func.GetResource("TechApp.TechOrder.k51").ToString(); break;
                    case 3: fieldName = Func.GetResource("TechApp.TechOrder.k52").ToString(); break;
                    default: fieldName = Func.GetResource("TechApp.TechOrder.k50").ToString(); break;
                }
                // Codes 2 to 5 map to ＞＝, ＝, ＜＝ and ＜; any other value, 1 included, gives ＞.
                switch(condition) {
                    case 2: sign = "＞＝"; break;
                    case 3: sign = "＝"; break;
                    case 4: sign = "＜＝"; break;
                    case 5: sign = "＜"; break;
                    default: sign = "＞";break;
                }
                // Example: condition 4, price "17500" gives "<label> ＜＝ 17500" with the field
                // label chosen above.
                orj["COND"] = string.Format("{0} {1} {2}", fieldName, sign, price);
                sm.ProfitPrice = isProfit ? (long)pointProfit : 0;
                sm.StopPrice = isStopLoss ? (long)pointStopLoss : 0;
                sm.UserKey2 = orj;
                ret = f_order.Place_Order_Alert(sm, condition, field);
                if (ret != 1) {
                    Func.SystemLogger(Define.LogStatus.SYS, this, "NewAlertOrder Error:" + sm.UserKey2);
                    string dbgStr = $"{sm.Symbol}:{sm.Account}:{sm.BrokerID}:{sm.Side}:{sm.price}:{sm.OrderQty}";
                    Func.SystemLogger(Define.LogStatus.SYS, this, "NewAlertOrder OrderInfo:" + dbgStr);
                    MessageBox.Show(Func.GetResource("TechApp.TechOrder.k54").ToString(), sm.Symbol); //2012-08-24-add-下單失敗提醒
                }
            } catch (Exception err) {
                Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
            }
            m_OrderMutex.ReleaseMutex();
        }
        //下單未設定(停損,停利,OCO)
        public void TC_PlaceOrder(string sparam, string symbol, int type = (int)OrderType.DEFAULT) {//2012-9-21 add type for Alert
            // sparam needs at least seven colon-separated fields: field 3 is the code 1 IOC, 2 ROD
            // or 3 FOK, field 4 "S" means sell, field 5 is the price text, and an eighth field is
            // read as an alert condition.
            string[] s_param = sparam.Split(':');
            if (s_param.Length < 7) return;
            long iprice = 0;
            // IOC orders go out at price 0, so their price text is never formatted.
            if (s_param[3] != "1")
                iprice = mainControl.TC_TradeFormat(s_param[5], symbol);
			int side = (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy;
            if (s_param[4] == "S")
                side = (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideSell;
            // Side and price are worked out before locking because they only read the arguments.
            m_OrderMutex.WaitOne();//避免（同Func.PlaceOrder.dll）發生ThreadInvoked 的Com Error 的發生 

            int ret = 0;
            JObject orj = new JObject();
            sm.price = iprice;
            sm.Side = side;
            sm.Symbol = symbol;
            sm.OrderQty = TC_Quantity;
            try {
				TCTradeWrapperAPILib.ADIAccount adi = accountMap[TC_Account];
				sm.BrokerID = adi.BrokerID;
				sm.Account = adi.Account;
				sm.Strategy = Func.GetResource("TechApp.TechOrder.k08").ToString();
				if (type == (int)OrderType.DEFAULT||type==(int)OrderType.ALERT) {
                    orj["MSG"] = getShowName(s_param[3]);
                    orj["UNICODE"] = m_unicode;
                    // Example: "10:20:3:2:S:17500:0" sends a ROD sell with OrderKey
                    // "10:20:3:17500:2:0".
                    orj["OrderKey"] = string.Format("{0}:{1}:{2}:{3}:{4}:{5}",s_param[0], s_param[1], s_param[2], s_param[5], s_param[3], s_param[6]);
                    if (isProfit)
                        sm.ProfitPrice = (long)pointProfit;
                    if (isStopLoss)
                        sm.StopPrice = (long)pointStopLoss;
                    if(type==(int)OrderType.ALERT && s_param.Length > 7)
                        orj["COND"] = s_param[7];
                }
				// For types other than DEFAULT and ALERT, UserKey2 is an empty object with no
				// instance tag.
				sm.UserKey2 = orj;

                // A field 3 outside 1 to 3 leaves ret 0 and shows the failure message.
                if (s_param[3] == "1") {//IOC
                    ret = f_order.Place_Fut_IOC(sm);
                } else if (s_param[3] == "2") {//ROD
                    ret = f_order.Place_Fut_ROD(sm);
                } else if (s_param[3] == "3") {//FOK
                    ret = f_order.Place_Fut_FOK(sm);
                }
				if (ret != 1) {
					Func.SystemLogger(Define.LogStatus.SYS, this, "Order2 Error:" + sm.UserKey2);
					string dbgStr = $"{sm.Symbol}:{sm.Account}:{sm.BrokerID}:{sm.Side}:{sm.price}:{sm.OrderQty}";
					Func.SystemLogger(Define.LogStatus.SYS, this, "Order2 OrderInfo:" + dbgStr);
					MessageBox.Show(Func.GetResource("TechApp.TechOrder.k54").ToString(), sm.Symbol); //2012-08-24-add-下單失敗提醒
				}
            } catch (Exception err) {
                Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
            }
            m_OrderMutex.ReleaseMutex();
        }
        /// <summary>
        /// Places closing orders for TC_OrderItem; side is already the exit side, and quantities
        /// below 1 or a missing item return without logging.
        /// </summary>
        public void TC_PlaceOrder(long price,int side, int iqty, string symbol,int type = (int)OrderType.DEFAULT) {
			if(TC_OrderItem == null || iqty<1) return;
			Func.SystemLogger(Define.LogStatus.SYS, this, $"TC_PlaceOrder:{price}, {type}");
			m_OrderMutex.WaitOne();
            int ret = 0;
            JObject orj = new JObject();
            sm.price = price;
            sm.Side = side;
            sm.Symbol = symbol;
            sm.OrderQty = iqty;
            try {
				TCTradeWrapperAPILib.ADIAccount adi = accountMap[TC_Account];
				sm.BrokerID = adi.BrokerID;
				sm.Account = adi.Account;
				sm.Strategy = Func.GetResource("TechApp.TechOrder.k08").ToString();
				// bi is null when TC_OrderItem is not a BaseItem, and the first member access then
				// throws into the catch.
				BaseItem bi = TC_OrderItem as BaseItem;
				orj["UNICODE"] = m_unicode;
				if (type == (int)OrderType.PROFIT) {
					orj["BuySell"] = bi.m_reportId;
					if (side == (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy) {
						// Buy exit example: strike 100e10, pointProfit 5, tick value 1e10 gives
						// ProfitPrice 95e10 and COND "Profit <= 95".
						sm.ProfitPrice = bi.m_StrikePrice- bi.pointProfit * bi.m_TickValue;
						orj["COND"] = "Profit <= " + (sm.ProfitPrice / 1e10).ToString();
					} else {
						sm.ProfitPrice = bi.m_StrikePrice + bi.pointProfit * bi.m_TickValue;
						orj["COND"] = "Profit >= " + (sm.ProfitPrice / 1e10).ToString();
					}
					sm.UserKey2 = orj;
					ret = f_order.Place_Fut_Profit(sm);
				} else if (type == (int)OrderType.STOPLOSS) {
					orj["BuySell"] = bi.m_reportId;
					if (side == (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy) {
						sm.StopPrice = bi.m_StrikePrice + bi.pointStopLoss * bi.m_TickValue;
						orj["COND"] = "StopLoss >= " + (sm.StopPrice / 1e10).ToString();
					} else {
						sm.StopPrice = bi.m_StrikePrice - bi.pointStopLoss * bi.m_TickValue;
						orj["COND"] = "StopLoss <= " + (sm.StopPrice / 1e10).ToString();
					}
					sm.UserKey2 = orj;
					ret = f_order.Place_Fut_StopLoss(sm, true);
				} else if (type == (int)OrderType.OCO) {
					orj["BuySell"] = bi.m_reportId;
					// The stop leg's order price comes from the item's stop-loss place price,
					// while sm.price holds the profit place price passed in.
					sm.ocoTradePrice = bi.m_StrikePrice;
					JObject orj2 = new JObject();
					orj2["UNICODE"] = m_unicode;
					orj2["BuySell"] = bi.m_reportId;
					sm.ocoPrice2 = bi.getPlacePrice((int)OrderType.STOPLOSS);
					Func.SystemLogger(Define.LogStatus.SYS, this, "ocoPrice2:" + sm.ocoPrice2);
					if (side == (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy) {
						sm.ProfitPrice = bi.m_StrikePrice - bi.pointProfit * bi.m_TickValue;
						sm.StopPrice = bi.m_StrikePrice + bi.pointStopLoss * bi.m_TickValue;
						orj["COND"] = "Profit <= " + (sm.ProfitPrice / 1e10).ToString();
						orj2["COND"] = "StopLoss >= " + (sm.StopPrice / 1e10).ToString();
					} else {
						sm.ProfitPrice = bi.m_StrikePrice + bi.pointProfit * bi.m_TickValue;
						sm.StopPrice = bi.m_StrikePrice - bi.pointStopLoss * bi.m_TickValue;
						orj["COND"] = "Profit >= " + (sm.ProfitPrice / 1e10).ToString();
						orj2["COND"] = "StopLoss <= " + (sm.StopPrice / 1e10).ToString();
					}
					sm.UserKey2 = orj;
					sm.ocoUserKey2 = orj2;
					ret = f_order.Place_Fut_BothStop(sm);
				} else if (type == (int)OrderType.LINEOCO) {
					// The direct cast throws if the item is not an OrderItem; a pair is built only
					// when a linked OCO item exists.
					OrderItem oi = (OrderItem)bi;
					if (oi != null) {
						if (oi.ocoItem != null) {
							JObject orj2 = new JObject();
							// Each leg's OrderKey records its line's start point, chart row,
							// price, the fixed code 5 and its right distance.
							orj["OrderKey"] = string.Format("{0}:{1}:{2}:{3}:5:{4}", oi.startPoint.X, oi.startPoint.Y, bi.m_tech.TC_row, bi.m_price, oi.d_rightDis);
							if (isProfit) {
								// These three-part strings are what doProfitStopLoss reads back
								// from the fill report, so a filled line order triggers its own
								// exits.
								orj["Profit"] = string.Format("{0}:{1}:{2}", pointProfit, m_profitType2, m_pLMTpoint);
								orj2["Profit"] = string.Format("{0}:{1}:{2}", pointProfit, m_profitType2, m_pLMTpoint);
							}
							if (isStopLoss) {
								orj["StopLoss"] = string.Format("{0}:{1}:{2}", pointStopLoss, m_lossType2, m_mLMTpoint);
								orj2["StopLoss"] = string.Format("{0}:{1}:{2}", pointStopLoss, m_lossType2, m_mLMTpoint);
							}
							sm.UserKey2 = orj;
							orj2["OrderKey"] = string.Format("{0}:{1}:{2}:{3}:5:{4}", oi.ocoItem.startPoint.X, oi.ocoItem.startPoint.Y, bi.m_tech.TC_row,oi.ocoItem.m_price, oi.ocoItem.d_rightDis);
							orj2["UNICODE"] = m_unicode;
							sm.ocoUserKey2 = orj2;
							// The second leg's price is formatted from the linked item with an
							// empty symbol.
							sm.ocoPrice2 = mainControl.TC_TradeFormat(oi.ocoItem.m_price, "");
							ret = f_order.Place_Fut_OCO(sm);
						}
					}
				} else if (type == (int)OrderType.NONE) {
					orj["BuySell"] = bi.m_reportId;
					orj["MSG"] = "BuySell";
					sm.UserKey2 = orj;
					ret = f_order.Place_Fut_BuySell(sm);
				}
				// Any path that did not send, including a line OCO without a linked item, leaves
				// ret 0 and shows the failure message.
				if (ret != 1) {//非1都要通知使用者
					Func.SystemLogger(Define.LogStatus.SYS, this, "Order3 Error:" + sm.UserKey2);
					MessageBox.Show(Func.GetResource("TechApp.TechOrder.k54").ToString(), sm.Symbol); //2012-08-24-add-下單失敗提醒
				}
            } catch (Exception err) {
                Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
            }
            m_OrderMutex.ReleaseMutex();
        }
        public void queryAccountData(string sborker) {
            // Requests query kind 4 for the given broker and the selected account.
            TradeAPI.QueryAccountData(4, sborker, TC_Account);
        }
        /// <summary>
        /// Fills spos from positionMap for the selected account; it returns false without touching
        /// spos when no account is set.
        /// </summary>
        public bool SetPosition(SymbolPosition spos,string symbol) {
            if (string.IsNullOrEmpty(TC_Account)) return false;
            int iBuy = 0; int iSell = 0;
            long BuyAvgPrice = 0, SellAvgPrice = 0;
            TCTradeWrapperAPILib.ADIPosition ele = null;
            bool isDataExist = false;
            if (positionMap.ContainsKey(TC_Account)) {
                try {
                    // Keys follow the "Symbol,Side" form built in OnAccountUpdate, once for each
                    // side.
                    string key = string.Format("{0},{1}", symbol,(int)TCTradeWrapperAPILib.LocalDef.enumSide.sideBuy);
                    if (positionMap[TC_Account].ContainsKey(key)) {
                        ele = positionMap[TC_Account][key];
                        iBuy = ele.Quantity;
                        BuyAvgPrice = ele.AvgPrice; ;
                        isDataExist = true;
                    }
                    key = string.Format("{0},{1}",symbol, (int)TCTradeWrapperAPILib.LocalDef.enumSide.sideSell);
                    if (positionMap[TC_Account].ContainsKey(key)) {
                        ele = positionMap[TC_Account][key];
                        iSell = ele.Quantity;
                        SellAvgPrice = ele.AvgPrice; ;
                        isDataExist = true;
                    }
                } catch (Exception err) {
                    Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
                    // A failure while reading leaves spos unchanged and returns false.
                    return false;
                }
            }
            spos.iBuyPosition = iBuy;
            spos.buyPosition = iBuy.ToString();
            spos.buyPrice = BuyAvgPrice;
            spos.iSellPosition = iSell;
            spos.sellPosition = iSell.ToString();
            spos.sellPrice = SellAvgPrice;
            // Net is buy minus sell: 3 bought and 1 sold gives "2"; with no data, zeros are
            // written and false is returned.
            spos.netPosition = (iBuy - iSell).ToString();
            return isDataExist;
        }

        /// <summary>
        /// Counter behind the OCO letters in getOCO_No; it only grows.
        /// </summary>
        private int m_ococount = 0;
        public int m_OrderType = 0;
        /// <summary>
        /// True while OnReportReset rebuilds reportMap and redraws.
        /// </summary>
        public bool isReset = false;
        public bool isProfit = false;
        public bool isStopLoss = false;
		public double pointProfit = 0;
		public double pointStopLoss = 0;
		/// <summary>
		/// Redraws every container from reportMap, or clears all containers when there is no
		/// account, no main control or no report.
		/// </summary>
		public void TC_PutOrderItem() {
			Func.SystemLogger(Define.LogStatus.SYS, this, $"TC_PutOrderItem");
            if (TC_Account=="" || mainControl == null || reportMap.Count == 0) {
                // Clearing runs in parallel, without the report lock.
                Parallel.ForEach(ContainerList, (container) => {
                    container.TC_ClearOrderItem();
                });
                return;
            }
            m_reportMutex.WaitOne();
            // Parallel.ForEach only queues the dispatcher work; each callback later runs on the UI
            // thread and takes the lock itself, because the outer lock is released once queueing
            // ends.
            Parallel.ForEach(ContainerList, (container) => {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart( delegate {
                    m_reportMutex.WaitOne();
                    try {
                        // Containers receive the live map, not a copy, so they must not keep it
                        // after the call.
                        container.PutOrderItems(reportMap);
                    } finally {
                        m_reportMutex.ReleaseMutex();
                    }
                }));
            });
            m_reportMutex.ReleaseMutex();
        }
        /// <summary>
        /// Returns -1 for an empty ID or one not in reportMap; map keys are prefixes before '-', so
        /// full suffixed IDs do not match.
        /// </summary>
        public int TC_CancelOrder(string ReportID) {
            int ret = -1;
            if (ReportID == "") return ret;
            if (reportMap.ContainsKey(ReportID)) {
                ret = TradeAPI.CancelOrder(ReportID, "");
            }
            return ret;
        }

        #region ***Order Menu***
        /// <summary>
        /// Point, type and LMT values change only when dpoint is above 0, so unchecking with
        /// defaults keeps earlier settings; the flag always changes.
        /// </summary>
        public void TC_setProfit(bool isCheck, double dpoint=0, string type1="0", string type2 = "0",int dpoint2=1) {
            if (dpoint > 0) {
                pointProfit = dpoint;
                m_profitType1 = type1;
                m_profitType2 = type2;
                m_pLMTpoint = dpoint2;
            }
            isProfit = isCheck;//2012-11-01 add for Move Windows
        }
        /// <summary>
        /// Works the same way as TC_setProfit, but for the stop-loss settings.
        /// </summary>
        public void TC_setStopLoos(bool isCheck, double dpoint = 0,string type1="0", string type2="0",int dpoint2 = 1) {
            if (dpoint > 0) {
                pointStopLoss = dpoint;
                m_lossType1 = type1;
                m_lossType2 = type2;
                m_mLMTpoint = dpoint2;
            }
            isStopLoss = isCheck;//2012-11-01 add for Move Windows
        }
        /// <summary>
        /// Overwrites the file with two lines such as "Profit:True:5:0:1:2", in the order flag,
        /// points, type1, type2, LMT points.
        /// </summary>
        public void TC_SaveOrderSetting() {
            string orderlinesetpath = Prop.AppUsersPath + "TechAppOrderSetting.txt";
            using (StreamWriter rewriter = new StreamWriter(new FileStream(orderlinesetpath, FileMode.Create), System.Text.Encoding.UTF8)) {
                rewriter.WriteLine("Profit:" + isProfit.ToString() + ":" + pointProfit.ToString()+":"+m_profitType1+":"+m_profitType2+ ":" + m_pLMTpoint.ToString());
                rewriter.WriteLine("StopLoss:" + isStopLoss.ToString() + ":" + pointStopLoss.ToString() + ":" + m_lossType1 + ":" + m_lossType2 + ":" + m_mLMTpoint.ToString());
                rewriter.Close();
            }
        }
        #endregion
        #region ***OrderPosition***
        /// <summary>
        /// Returns canvas coordinates for an order item; (-8,-1) stays when the item is missing,
        /// the canvas is not laid out or there are no bars, and X stays -8 unless the time logic
        /// below places it.
        /// </summary>
        public Point TC_getOrderItemPosition(object oitem,double price) {
            Point obar_point = new Point(-8, -1);
            BaseItem bi = oitem as BaseItem;
            if(bi != null && bi.m_tech.Tech_Canvas.ActualHeight > 0 && bi.m_tech.Tech_Canvas.ActualWidth > 0 && bi.m_tech.TotalBarCount > 0) {
                int nViewIndex = bi.m_tech.ViewBarIndex;
                double value = 0;
                try {
                    int nviewbarcount = bi.m_tech.ViewBarCount;
                    int norderoffset = mainControl.TC_KbarOffset;
                    int ntechoffset = bi.mainControl.TC_ShiftValue;
                    // Extra right-side bars: order offset 5 with chart shift 2 gives 3; if the
                    // shift is larger, it gives 0.
                    int nrightOffset = (norderoffset > ntechoffset) ? norderoffset - ntechoffset : 0;
                    KData lastbar = bi.m_tech.GetBarData(nViewIndex);
                    //TC20130114-weekly or daily data may be not update when the specfied date is revised
                    if (lastbar.Date != bi.m_TransactDate && lastbar.Date < bi.m_TransactDate && bi.m_tech.GetBarData(nViewIndex + nviewbarcount - 1).Date == bi.m_TransactDate) {
                        while (nviewbarcount > 1) {
                            nViewIndex++;
                            nviewbarcount--;
                            if (bi.m_tech.GetBarData(nViewIndex).Date == bi.m_TransactDate) break;
                        }
                        lastbar = bi.m_tech.GetBarData(nViewIndex);
                    }

                    // X is computed only for time type 4 charts whose first visible bar is on the
                    // trade date; times are compared as minutes since midnight in local time.
                    if (lastbar.Date == bi.m_TransactDate && bi.m_tech.TimeType == 4) {
                        int ntech_tstart = getTotalMins(lastbar.Time);
                        DateTime locTime = MultiMainControl.UtcToLocal(bi.m_TransactDate, bi.m_TransactTime);
                        int ntransact_tstart = locTime.Hour*60+locTime.Minute;
                        if (ntransact_tstart >= ntech_tstart) {
                            int nlastbar_time = getTotalMins(bi.m_tech.GetLastBarData(0).Time);
                            if (ntransact_tstart >= nlastbar_time) {
                                // Trades at or after the series' last bar sit in the rightmost
                                // slot: BarWidth 20 with offset 3 gives 60 + 2 + 1 = 63.
                                value = bi.m_tech.BarWidth * nrightOffset + (bi.m_tech.BarWidth - 16) / 2 + 1;
                                obar_point.X = value;
                            } else {
                                int noffset = nViewIndex + nviewbarcount - 1;
                                nlastbar_time = getTotalMins(bi.m_tech.GetBarData(noffset).Time);
                                if (ntransact_tstart < nlastbar_time) {
                                    int nminutetype = bi.m_tech.MinuteType;
                                    // The bar offset is the rounded-up minute difference over the
                                    // bar length: 23 minutes with 5-minute bars gives 5.
                                    int noffsetbar = (ntransact_tstart - ntech_tstart) / nminutetype;
                                    if ((ntransact_tstart - ntech_tstart) % nminutetype > 0) noffsetbar++;
                                    // An offset past the last bar is clamped to the last visible
                                    // bar, then walked back to the bar holding the trade time.
                                    if (nViewIndex + noffsetbar > bi.m_tech.TotalBarCount - 1) {
                                        noffsetbar = nviewbarcount - 1;
                                        if (ntransact_tstart == nlastbar_time - 1) {
                                            value = bi.m_tech.BarWidth * nrightOffset + (bi.m_tech.BarWidth - 16) / 2 + 1;
                                            obar_point.X = value;
                                        } else {
                                            noffsetbar--;
                                            while (noffsetbar >= 0) {
                                                int nbar_time = getTotalMins(bi.m_tech.GetBarData(nViewIndex + noffsetbar).Time);
                                                if (nbar_time == ntransact_tstart || (nbar_time < ntransact_tstart && nlastbar_time > ntransact_tstart)) {
                                                    break;
                                                }
                                                nlastbar_time = nbar_time;
                                                noffsetbar--;
                                            }
                                            // X counts bars in from the right edge: BarWidth 20,
                                            // 50 visible bars, offset 47 and no right offset give
                                            // 40 - 18 + 1 = 23.
                                            value = bi.m_tech.BarWidth * (nviewbarcount - noffsetbar - 1+ nrightOffset) - (bi.m_tech.BarWidth + 16) / 2 + 1;
                                            obar_point.X = value;
                                        }
                                    } else {
                                        // Walks back until a bar starts at or before the trade
                                        // time.
                                        while (noffsetbar >= 0) {
                                            nlastbar_time = getTotalMins(bi.m_tech.GetBarData(nViewIndex + noffsetbar).Time);
                                            if (nlastbar_time == ntransact_tstart || (nlastbar_time < ntransact_tstart)) {
                                                break;
                                            }
                                            noffsetbar--;
                                        }
                                        value = bi.m_tech.BarWidth * (nviewbarcount- noffsetbar - 1 + nrightOffset)- (bi.m_tech.BarWidth + 16) / 2 + 1;
                                        obar_point.X = value;
                                    }
                                }
                            }
                        }
                    }
                }catch (Exception err) {
                    // A failure here is logged and only X is lost; Y is still computed.
                    Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
                }
                if (price >= bi.m_tech.TC_ScaleInterface.TC_Min && price <= bi.m_tech.TC_ScaleInterface.TC_Max) {
                    double dScaleH = bi.mainControl.TC_GetTechContainer(0).foundation.m_dh; ;//2012-09-07-getScale Height
                    // Y inverts the price scale: height 400, m_dh 2, min 100 and price 150 give
                    // 400 - 100 = 300.
                    obar_point.Y = bi.m_tech.Tech_Canvas.ActualHeight -dScaleH * (price - bi.m_tech.TC_ScaleInterface.TC_Min);
                } else {
                    // Prices outside the scale request a redraw and pin Y to the bottom edge below
                    // the minimum or the top edge above the maximum.
                    bi.m_tech.IsReDrawChart();
                    if (price < bi.m_tech.TC_ScaleInterface.TC_Min) {
                        obar_point.Y = bi.m_tech.Tech_Canvas.ActualHeight;
                    } else if (price > bi.m_tech.TC_ScaleInterface.TC_Max) {
                        obar_point.Y = 0;
                    }
                }
            }
            return obar_point;
        }
        /// <summary>
        /// Builds the report window once and then shows or reactivates it; without an account, the
        /// k44 message appears instead.
        /// </summary>
        public void TC_ShowOrderDetail() {
            if (TC_Account != "") {
                //*****精簡報告單主程內容******
                if (orderReport == null) {
                    try {
                        orderReport = new Order.OrderReport(TC_Account);
                        winReport.Style = Func.GetResource("DarkWindow") as Style;
                        winReport.Icon = Application.Current.MainWindow.Icon;
                        winReport.Content = orderReport;
                        winReport.ApplyTemplate();
                        // The template must provide PART_Close and PART_TITLEBAR, or a cast or a
                        // null access throws into the catch.
                        Button cmdClose = (Button)winReport.Template.FindName("PART_Close", winReport);
                        cmdClose.Click += new RoutedEventHandler(delegate (object s, RoutedEventArgs a) {
                            winReport.Visibility = Visibility.Hidden;
                        });
                        Border titleBorder = (Border)winReport.Template.FindName("PART_TITLEBAR", winReport);
                        titleBorder.MouseLeftButtonDown += new MouseButtonEventHandler(delegate (object s, MouseButtonEventArgs a) {
                            winReport.DragMove();
                        });
                    } catch (Exception err) {
                        Func.SystemLogger(Define.LogStatus.ERR, this, err.StackTrace);
                    }
                }
                winReport.Show();
                winReport.Activate();
            } else {
                MessageBox.Show(@Func.GetResource("TechApp.TechOrder.k44", "").ToString());
            }

        }
        /// <summary>
        /// "HH:mm" text becomes minutes since midnight, so "09:35" gives 575; any other shape gives
        /// 0, and non-numeric parts throw.
        /// </summary>
        private int getTotalMins(string stime) {
            string[] stime_array = stime.Split(':');
            if (stime_array.Length != 2) return 0;
            return int.Parse(stime_array[0]) * 60 + int.Parse(stime_array[1]);
        }
        #endregion


        #region ***Order Line***
        /// <summary>
        /// Returns a read-only three-column table of strings; its default view blocks adding,
        /// editing and deleting rows.
        /// </summary>
        public DataTable CreatePopTable() {
            DataTable table = new DataTable("POPDATA") {
                Columns = {
                    {"RowTitle", typeof(string) },
                    {"NAME", typeof(string) },
                    {"VALUE", typeof(string)}
                },
                DefaultView = {
                    AllowDelete = false,
                    AllowEdit = false,
                    AllowNew = false,
                    ApplyDefaultSort = false
                }
            };
            return table;
        }
        /// <summary>
        /// Returns every line of OrderLine.txt under the application root, or an empty list when
        /// the file is missing.
        /// </summary>
        public List<string> TC_LoadLineList() {
            List<string> orderParamList = new List<string>();
            string outputPath = Prop.AppRootPath+ "OrderLine.txt";
            if (outputPath == "") return orderParamList;
            if (System.IO.File.Exists(outputPath)) {
                using (StreamReader rdr = new StreamReader(outputPath)) {
                    string sLine = null;
                    for (; (sLine = rdr.ReadLine()) != null;) {
                        orderParamList.Add(sLine);
                    }
                    rdr.Close();
                }
            }
            return orderParamList;
        }
        /// <summary>
        /// Type 1 lists rows with BSTYPE 'B' and any other type lists rows with 'S'; the pathless
        /// Binding makes the DataView in DataContext the ItemsSource, shown by NAME with LINETYPE
        /// as the value.
        /// </summary>
        public void TC_DataBinding(ComboBox cbolist,int type) {
            if (type == 1) {
                cbolist.DataContext = new DataView(lineTable, "[BSTYPE] = 'B'", "", DataViewRowState.CurrentRows);
            } else {
                cbolist.DataContext = new DataView(lineTable, "[BSTYPE] = 'S'", "", DataViewRowState.CurrentRows);
            }
            Binding bd_list = new Binding();
            cbolist.SetBinding(ItemsControl.ItemsSourceProperty, bd_list);
            cbolist.DisplayMemberPath = "NAME";
            cbolist.SelectedValuePath = "LINETYPE";
        }
        #endregion

    }
}
