// Stands in for the broker's trade API object (COM class TCTradeWrapperAPILib.CTCTradeAPIEx, and the older TCTradeAPILib.TradeAPI):
// accounts, margins and positions from data/accounts.txt; orders are kept in memory (shared by all instances) and reported back, never filled.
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

		internal const int OK = 1, Failed = 0, NoReport = -1, NoAccount = -2, NoSymbol = -3, BadQty = -4;
		static readonly List<CTCTradeAPIEx> all = new List<CTCTradeAPIEx>();
		static readonly List<RPTExecutionReport> orders = new List<RPTExecutionReport>();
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
			return 1;
		}
		public int QueryAccountData(int type, string brokerID, string account)
		{
			if (Items(1, account).Count == 0) return NoAccount;
			post.Post(() => Push(type, brokerID + "-" + account));
			return 1;
		}

		public int GetReportData(int type, string reportID, object data)
		{
			lock (orders)
			{
				if (data is RPTReports l) { l.IDs = orders.Select(o => o.ReportID).ToList(); return 1; }
				var r = orders.FirstOrDefault(o => o.ReportID == reportID);
				if (r == null || !(data is RPTExecutionReport d)) return NoReport;
				Store.Copy(r, d);
				return 1;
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
			lock (orders)
			{
				r.ReportID = r.OrderID = (orders.Count + 1).ToString();
				Stamp(r, 0);
				orders.Add(r);
			}
			Report(r.ReportID);
			return OK;
		}

		public int CancelOrder(string reportID, string text) => Change(reportID, r => { r.LeavesQty = 0; return (int)LocalDef.enumExecType.execCancel; });
		public int ReplaceOrder(NOPReplaceOrder n) => Change(n.ReportID, r =>
		{
			if ((n.ReplaceExecType == 1 || n.ReplaceExecType == 2) && (n.OrderQty <= 0 || n.OrderQty >= r.LeavesQty)) return BadQty;
			if (n.ReplaceExecType == 1 || n.ReplaceExecType == 2) { r.OrderQty -= n.OrderQty; r.LeavesQty -= n.OrderQty; }
			if (n.ReplaceExecType == 0 || n.ReplaceExecType == 2) { r.Price = n.Price; if (n.StopPrice != 0) r.StopPrice = n.StopPrice; }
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
			}
			Report(reportID);
			return OK;
		}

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
