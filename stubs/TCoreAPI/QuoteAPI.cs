// Stands in for the broker's quote API object (COM class TCQuoteWrapperAPILib.TCQuoteAPIEx): answers from the data folder, no live feed.
using System.Collections.Generic;
using System.Linq;
using TCoreAPI;

namespace TCQuoteWrapperAPILib
{
	public interface ITCQuoteAPIEx
	{
		string GetSymbolName(string symbol);
	}

	public class TCQuoteAPIEx : ITCQuoteAPIEx
	{
		public const int DATA_TYPE_RTD = 1, DATA_TYPE_HISTORY = 4, DATA_TYPE_MK = 5, DATA_TYPE_OPTION = 6, DATA_TYPE_FTICK = 7, DATA_TYPE_RTK = 8;
		public const int SECURITY_TYPE_STOCK = 1, SECURITY_TYPE_FUTURES = 2, SECURITY_TYPE_OPTIONS = 3, SECURITY_TYPE_QUERY = 9;

		public event _ITCQuoteAPIExEvents_OnCommandMsgEventHandler OnCommandMsg;
		public event _ITCQuoteAPIExEvents_OnQuoteDataEventHandler OnQuoteData;
		public event _ITCQuoteAPIExEvents_OnSymbolLookupUpdateEventHandler OnSymbolLookupUpdate;
		public event _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler OnSymbolClassificationsUpdate;
		public event _ITCQuoteAPIExEvents_OnSetTopicEventHandler OnSetTopic;
		public object QuoteAPIEvents_Event { get; set; }

		static readonly List<TCQuoteAPIEx> all = new List<TCQuoteAPIEx>();
		readonly HashSet<string> topics = new HashSet<string>();
		readonly HashSet<string> subs = new HashSet<string>();
		readonly Poster post = new Poster();
		static bool failLogged;

		// The API logs in by itself once created (callers subscribe right after `new`); TCoreAPI.Quote.Connect logs in again.
		public TCQuoteAPIEx()
		{
			lock (all) all.Add(this);
			post.Post(Login, 200);
		}

		// Without instruments the login fails (logged once; Failed is not 0, the code callers read as a dropped connection).
		internal void Login()
		{
			bool ok = Store.Instruments.Count > 0;
			if (!ok && !failLogged) { failLogged = true; I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "Quote login failed: no instruments in " + Store.Dir); }
			OnCommandMsg?.Invoke((int)RespondResult.CommandMsg_APILoginResultMsg, (int)(ok ? APILoginResult.Success : APILoginResult.Failed), ok ? "Login OK" : "No instruments in " + Store.Dir);
			if (!ok) return;
			OnSymbolLookupUpdate?.Invoke();
			OnSymbolClassificationsUpdate?.Invoke();
		}
		internal void Connect() => post.Post(Login);

		void Raise(string symbol, int dataType, object data)
		{
			var ins = Store.Find(symbol);
			if (ins != null && data != null) post.Post(() => OnQuoteData?.Invoke(ins.SecurityType, dataType, data));
		}

		public string GetSymbolName(string symbol) => Store.Find(symbol)?.Name ?? "";
		public int isUnderlying(string symbol) => Store.Instruments.Any(i => i.Underlying == symbol) ? 1 : 0;
		public List<string> SymbolLookup(int exchange, string text) => Store.Lookup(text);

		public string SubSymbol(int level, string symbol)
		{
			var q = Store.Quote(symbol);
			if (q == null) return null;
			lock (subs) subs.Add(symbol);
			Raise(symbol, DATA_TYPE_RTD, q);
			Raise(symbol, (int)QuoteDataType.BS_AskBid, q);
			Raise(symbol, (int)QuoteDataType.TimeAndSales, Store.Ticks(symbol, Store.LastDay(symbol)));
			return "";
		}
		public string UnSubSymbol(int level, string symbol) { lock (subs) subs.Remove(symbol); return ""; }
		// A trade sends the symbol's quote again to the quote API objects that subscribed it (posted after the trade's position pushes).
		internal static void Traded(string symbol)
		{
			lock (all) foreach (var a in all) lock (a.subs) if (a.subs.Contains(symbol)) a.Raise(symbol, DATA_TYPE_RTD, Store.Quote(symbol));
		}
		internal void SubGreeks(string symbol) => Raise(symbol, DATA_TYPE_OPTION, Store.Greeks(symbol));

		public string SubQuote(int level, DataParameters req)
		{
			bool day = level == (int)TCQuoteRecoverLevel.TC_REC_KLINE;
			var rows = Store.Range(Store.Rows(req.Symbol, day), req.StartTime, req.EndTime);
			if (level == (int)TCQuoteRecoverLevel.TC_REC_TICK) Raise(req.Symbol, DATA_TYPE_FTICK, Store.Ticks(req.Symbol, rows));
			else Raise(req.Symbol, day ? DATA_TYPE_HISTORY : DATA_TYPE_MK, new TechanicalAnalysis { Symbol = req.Symbol, Rows = rows.Select(r => string.Join("|", r)).ToList() });
			return "";
		}
		public string UnsubQuote(int level, DataParameters req) => "";

		// Levels are the dot-separated parts of the symbols after "TC"; below the third level the symbols are listed ("symbol,name|…").
		public string GetSymbolClassifications(string key1, string key2, string key3, string key4, string key5)
		{
			var keys = new[] { key1, key2, key3, key4, key5 }.TakeWhile(k => !string.IsNullOrEmpty(k)).ToArray();
			var found = Store.Instruments.Where(i => { var p = i.Symbol.Split('.'); return p.Length > keys.Length + (keys.Length >= 3 ? 0 : 1) && keys.Select((k, j) => p[j + 1] == k).All(b => b); }).ToList();
			if (keys.Length >= 3) return string.Join("|", found.Select(i => i.Symbol + "," + i.Name));
			return string.Join("|", found.Select(i => i.Symbol.Split('.')[keys.Length + 1]).Distinct());
		}

		public int DoSomething(int cmd, int param, string text, ref object result) => 0;
		// A published topic reaches every quote API object that subscribed it.
		public void TopicSub(string topic) { lock (topics) topics.Add(topic); }
		public void TopicPublish(string topic, int param, string text, ref object result)
		{
			object value = result;
			lock (all) foreach (var a in all.Where(a => a.topics.Contains(topic))) a.post.Post(() => { object v = value; a.OnSetTopic?.Invoke(topic, param, text, ref v); });
		}
	}
}
