// Stands in for the broker's trade API object (COM class TCTradeWrapperAPILib.CTCTradeAPIEx, and the older TCTradeAPILib.TradeAPI):
// accounts, margins and positions from data/accounts.txt; orders are kept in memory (shared by all instances) and reported back;
// a marketable order fills at once at the current price, moves the account's position and sends the symbol's quote again (see data/FORMAT.md).
using System;
using System.Collections.Generic;
using System.Linq;
using TCoreAPI;

namespace TCTradeWrapperAPILib
{
	public class CTCTradeAPIEx
	{
		public event _DCTCTradeAPIEvents_OnAccountUpdateEventHandler OnAccountUpdate;
		public event _DCTCTradeAPIEvents_OnExecutionReportEventHandler OnExecutionReport;
		public event _DCTCTradeAPIEvents_OnFilledReportEventHandler OnFilledReport;
		public event Action OnReportReady;
		public event Action<string> OnCancelReplaceError;
		public event _ICTCTradeAPIExEvents_OnReportResetEventHandler OnReportReset;
		public event _ICTCTradeAPIExEvents_OnInstrumentInfoUpdateEventHandler OnInstrumentInfoUpdate;
		public event _ICTCTradeAPIExEvents_OnExecTCReportEventHandler OnExecTCReport;

		internal const int OK = 1, Failed = 0, NoReport = -1, NoAccount = -2, NoSymbol = -3, BadQty = -4, BadPrice = -5;
		static readonly List<CTCTradeAPIEx> all = new List<CTCTradeAPIEx>();
		static readonly List<RPTExecutionReport> orders = new List<RPTExecutionReport>();
		static readonly List<RptFilledOrder> fills = new List<RptFilledOrder>();
		internal static readonly List<KeyValuePair<string, Dictionary<string, string>>> Data = Store.Records("accounts.txt");
		readonly Poster post = new Poster();

		public CTCTradeAPIEx()
		{
			lock (all) all.Add(this);
			post.Post(Login, 200);
		}

		void Login()
		{
			OnInstrumentInfoUpdate?.Invoke();
			Push(1, "");
			if (Items(2, "").Count > 0) Push(2, "");
			foreach (var a in Items(1, "")) foreach (int t in new[] { 5, 6, 7, 8, 9 }) if (Items(t, a["Account"]).Count > 0) Push(t, a["BrokerID"] + "-" + a["Account"]);
			OnReportReset?.Invoke();
			OnReportReady?.Invoke();
		}

		// The records of accounts.txt whose kind is the ACCOUNT_DATA_TYPE's name (REALTIME_POSITION serves the POSITION lines),
		// for an account named by its number or by the mask "BrokerID-Account" the updates carry.
		static List<Dictionary<string, string>> Items(int type, string acc)
		{
			string kind = Enum.GetName(typeof(ACCOUNT_DATA_TYPE), type == 7 ? 6 : type)?.Substring(18);
			return Data.Where(r => r.Key == kind && (acc == "" || r.Value.TryGetValue("Account", out var a) && (a == acc || r.Value.TryGetValue("BrokerID", out var b) && b + "-" + a == acc))).Select(r => r.Value).ToList();
		}
		void Push(int type, string acc) => OnAccountUpdate?.Invoke(type, acc, Items(type, acc).Count);

		public int GetAccountData(int type, int index, string acc, object data)
		{
			var l = Items(type, acc ?? "");
			if (index < 0 || index >= l.Count) return NoReport;
			Store.Fill(data, l[index]);
			return OK;
		}
		public int QueryAccountData(int type, string brokerID, string account)
		{
			if (Items(1, account).Count == 0) return NoAccount;
			post.Post(() => Push(type, brokerID + "-" + account));
			return OK;
		}

		public int GetReportData(int type, string reportID, object data)
		{
			lock (orders)
			{
				if (data is RPTReports l) { l.IDs = orders.Select(o => o.ReportID).ToList(); return OK; }
				var f = fills.FirstOrDefault(o => o.ReportID == reportID);
				if (f != null && data is RptFilledOrder fd) { Store.Copy(f, fd); return OK; }
				var r = orders.FirstOrDefault(o => o.ReportID == reportID);
				if (r == null || !(data is RPTExecutionReport d)) return NoReport;
				Store.Copy(r, d);
				return OK;
			}
		}
		public string GetOrderTypeMatrix(string brokerID, string account, string symbol, int type) => Store.Find(symbol)?.OrderTypes ?? "";
		public int DoSomething(int cmd, int param, string text, ref object result) => 0;

		// 1 = accepted, 0 = not sent (the callers' failure), negative = TCoreAPI.Util.GetNewOrderErrorMsg code.
		public int NewOrder2(int tradeType, object order) => Place(order as NOPStock, "");
		public int NewOrder(int tradeType, object order) => Place(order as NOPStock, "");
		public int NewAlertOrder(int tradeType, NOPFutOpt order, int field, int condition, long price) => Place(order, field + " " + condition + " " + Util.ConvertToDisplay(order.Symbol, price));
		public int NewOCOProtectOrder(int tradeType, object order, long stopPrice, long profitPrice, int trailing, int flag) => Place(order as NOPStock, "", stopPrice);

		int Place(NOPStock n, string touch, long stop = 0)
		{
			if (n == null) return BadQty;
			var acc = Items(1, n.Account);
			if (acc.Count == 0) return NoAccount;
			if (Store.Find(n.Symbol) == null) return NoSymbol;
			if (n.OrderQty <= 0) return BadQty;
			if (BadPrices(n.OrderType, Store.L(n.Price), stop != 0 ? stop : Store.L(n.StopPrice))) return BadPrice;
			var p = n.Symbol.Split('.');
			var f = n as NOPFutOpt;
			var r = new RPTExecutionReport
			{
				Symbol = n.Symbol, Account = n.Account, BrokerID = n.BrokerID != "" ? n.BrokerID : acc[0].TryGetValue("BrokerID", out var b) ? b : "",
				Side = n.Side, OrderType = n.OrderType, TimeInForce = n.TimeInForce, PositionEffect = f?.PositionEffect ?? 0,
				OrderQty = n.OrderQty, OriginalQty = n.OrderQty, LeavesQty = n.OrderQty, Price = Store.L(n.Price), StopPrice = stop != 0 ? stop : Store.L(n.StopPrice),
				UserKey1 = n.UserKey1 ?? "", UserKey2 = n.UserKey2 ?? "", UserKey3 = n.UserKey3 ?? "", Strategy = n.Strategy ?? "",
				TouchCondition = touch != "" ? touch : f?.TouchCondition ?? "",
				CallPut = p.Length > 5 ? p[5] : "", StrikePrice = p.Length > 6 ? Util.ConvertToTrade(n.Symbol, p[6]) : 0,
			};
			r.Items["SlicedType"] = (f?.SlicedType ?? 0).ToString();
			r.Items["ExtCommands"] = n.ExtCommands ?? "";
			if (r.TouchCondition == "" && (r.OrderType == 3 || r.OrderType == 4)) r.TouchCondition = Trigger(r);
			lock (orders)
			{
				r.ReportID = r.OrderID = (orders.Count + 1).ToString();
				Stamp(r, 0);
				orders.Add(r);
				Fill(r);
			}
			Report(r.ReportID);
			return OK;
		}

		public int CancelOrder(string reportID, string text) => Change(reportID, r => { r.LeavesQty = 0; return (int)LocalDef.enumExecType.execCancel; });
		public int ReplaceOrder(NOPReplaceOrder n) => Change(n.ReportID, r =>
		{
			if ((n.ReplaceExecType == 1 || n.ReplaceExecType == 2) && (n.OrderQty <= 0 || n.OrderQty >= r.LeavesQty)) return BadQty;
			if ((n.ReplaceExecType == 0 || n.ReplaceExecType == 2) && BadPrices(r.OrderType, n.Price, n.StopPrice != 0 ? n.StopPrice : r.StopPrice)) return BadPrice;
			if (n.ReplaceExecType == 1 || n.ReplaceExecType == 2) { r.OrderQty -= n.OrderQty; r.LeavesQty -= n.OrderQty; }
			if (n.ReplaceExecType == 0 || n.ReplaceExecType == 2) { r.Price = n.Price; if (n.StopPrice != 0) r.StopPrice = n.StopPrice; if (r.OrderType == 3 || r.OrderType == 4) r.TouchCondition = Trigger(r); }
			return (int)LocalDef.enumExecType.execReplace;
		});

		// Applies a change to a working order; the change returns the new ExecType or an error code.
		int Change(string reportID, Func<RPTExecutionReport, int> change)
		{
			lock (orders)
			{
				var r = orders.FirstOrDefault(o => o.ReportID == reportID);
				if (r == null || r.LeavesQty == 0) return Failed;
				int exec = change(r);
				if (exec < 0) return exec;
				Stamp(r, exec);
				if (exec == (int)LocalDef.enumExecType.execReplace) Fill(r);
			}
			Report(reportID);
			return OK;
		}

		// The broker refuses a limit price (limit and stop-limit orders) or a stop price (stop and stop-limit orders) of 0 or below.
		static bool BadPrices(int orderType, long price, long stop) => (orderType == 2 || orderType == 4) && price <= 0 || (orderType == 3 || orderType == 4) && stop <= 0;

		// A stop order's trigger, written as alert orders write theirs: field 1 (last price), condition 2 (>=, buy) or 4 (<=, sell), price.
		static string Trigger(RPTExecutionReport r) => "1 " + (r.Side == 1 ? 2 : 4) + " " + Util.ConvertToDisplay(r.Symbol, r.StopPrice);

		// A market order, or a limit order at or through the current price (the quote side's last price), fills at once in full at that price
		// (ExecType 3); orders with a touch condition (alert and stop orders) and other order types stay working.
		static void Fill(RPTExecutionReport r)
		{
			long price = Store.Quote(r.Symbol)?.TradingPrice ?? 0;
			if (price <= 0 || r.LeavesQty <= 0 || r.TouchCondition != "" || !(r.OrderType == 1 || r.OrderType == 2 && (r.Side == 1 ? r.Price >= price : r.Price <= price))) return;
			r.CumQty = r.LeavesQty; r.LeavesQty = 0; r.AvgPrice = price; r.FilledOrdersCount = 1;
			Stamp(r, 3);
			fills.Add(new RptFilledOrder
			{
				ReportID = r.GetFilledOrderReportID(0), OrderID = r.OrderID, Symbol = r.Symbol, UserKey1 = r.UserKey1, CallPut = r.CallPut, StrikePrice = r.StrikePrice,
				Side = r.Side, PositionEffect = r.PositionEffect, MatchedQty = r.CumQty, MatchedPrice = price, TransactDate = r.TransactDate, TransactTime = r.TransactTime,
			});
			Move(r, price);
		}

		// A fill moves the account's POSITION line of the symbol (side, quantities, average and open price; a position closed to zero is taken away,
		// one opened is added), the positions are reported again as at login, and then the symbol's quote is sent again to its subscribers.
		static void Move(RPTExecutionReport r, long price)
		{
			var p = Items(6, r.Account).FirstOrDefault(x => x.TryGetValue("Symbol", out var s) && s == r.Symbol);
			if (p == null) Data.Add(new KeyValuePair<string, Dictionary<string, string>>("POSITION", p = new Dictionary<string, string>
			{
				["BrokerID"] = r.BrokerID, ["Account"] = r.Account, ["AccountName"] = Items(1, r.Account)[0].TryGetValue("AccountName", out var n) ? n : "", ["Symbol"] = r.Symbol,
				["CallPut"] = r.CallPut, ["StrikePrice"] = r.StrikePrice.ToString(), ["CurrencyToSystem"] = Store.Find(r.Symbol).Currency,
			}));
			long q = V(p, "SumLongQty") - V(p, "SumShortQty"), f = r.Side == 1 ? r.CumQty : -r.CumQty, a = V(p, "AvgPrice");
			if (q * f >= 0) a = (Math.Abs(q) * a + Math.Abs(f) * price) / (Math.Abs(q) + Math.Abs(f));
			else if (Math.Abs(f) > Math.Abs(q)) a = price;
			q += f;
			if (q == 0) Data.RemoveAll(x => x.Value == p);
			p["Side"] = q >= 0 ? "1" : "2"; p["Quantity"] = Math.Abs(q).ToString(); p["AvgPrice"] = p["OpenPrice"] = a.ToString(); p["TransactTime"] = r.TransactTime.ToString();
			foreach (string s in new[] { "Long", "Short" })
			{
				long sum = Math.Max(s == "Long" ? q : -q, 0), yd = Math.Min(V(p, "Yd" + s + "Qty"), sum);
				p["Sum" + s + "Qty"] = sum.ToString(); p["Yd" + s + "Qty"] = yd.ToString(); p["Today" + s + "Qty"] = (sum - yd).ToString(); p[s + "AvgPrice"] = (sum > 0 ? a : 0).ToString();
			}
			string mask = r.BrokerID + "-" + r.Account;
			lock (all) foreach (var x in all) x.post.Post(() => { x.Push(6, mask); x.Push(7, mask); });
			TCQuoteWrapperAPILib.TCQuoteAPIEx.Traded(r.Symbol);
		}
		static long V(Dictionary<string, string> d, string key) => d.TryGetValue(key, out var v) ? Store.L(v) : 0;

		static void Stamp(RPTExecutionReport r, int exec)
		{
			var now = DateTime.UtcNow;
			r.ExecType = exec; r.ExecTypeText = Trade.GetExecTypeText(exec);
			r.TransactDate = int.Parse(now.ToString("yyyyMMdd")); r.TransactTime = int.Parse(now.ToString("HHmmss"));
		}
		// Every trade API object hears of every order, as they all stand for the same server.
		static void Report(string id)
		{
			lock (all) foreach (var a in all) a.post.Post(() => { a.OnExecutionReport?.Invoke(id); a.OnExecTCReport?.Invoke(id); });
		}
	}
}

namespace TCTradeAPILib
{
	public class TradeAPI : TCTradeWrapperAPILib.CTCTradeAPIEx { }
}
