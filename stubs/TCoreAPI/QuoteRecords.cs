// Stands in for the broker's quote API records and enums (COM library TCQuoteWrapperAPILib): plain classes filled by TCQuoteAPIEx.
using System;
using System.Collections.Generic;

namespace TCQuoteWrapperAPILib
{
	public class QuoteDataBase
	{
		public string Exchange = "", Security = "", Symbol = "";
		public int SecurityType, TradeDate, FilledTime, BidVolume, AskVolume, TradeQuantity;
		public long TradingPrice, ReferencePrice, UpperLimitPrice = long.MinValue, LowerLimitPrice = long.MinValue, Bid, Ask, Change, TradeVolume, OpeningPrice, HighPrice, LowPrice, YClosedPrice, YTradeVolume;
		public long Bid1, Bid2, Bid3, Bid4, Bid5, Bid6, Bid7, Bid8, Bid9, Ask1, Ask2, Ask3, Ask4, Ask5, Ask6, Ask7, Ask8, Ask9;
		public int BidVolume1, BidVolume2, BidVolume3, BidVolume4, BidVolume5, BidVolume6, BidVolume7, BidVolume8, BidVolume9;
		public int AskVolume1, AskVolume2, AskVolume3, AskVolume4, AskVolume5, AskVolume6, AskVolume7, AskVolume8, AskVolume9;
	}
	public class QuoteDataStock : QuoteDataBase { public double BidSize, AskSize; }
	public class QuoteDataFuture : QuoteDataBase
	{
		public string Month = "";
		public int EndDate, OpenInterest, YOpenInterest, BestBidVolume, BestAskVolume;
		public long SettlementPrice, BestBid, BestAsk;
	}
	public class QuoteDataOption : QuoteDataFuture { public string CallPut = "", Future = ""; public long StrikePrice; }

	public class TimeAndSalesItem { public long TradingPrice, Ask, Bid, TradeQuantity, TradeVolume; public int Date, FilledTime; }
	public class TimeAndSales
	{
		public string Symbol = "";
		internal List<TimeAndSalesItem> Items = new List<TimeAndSalesItem>();
		public int ItemCount => Items.Count;
		public void GetItem(int i, TimeAndSalesItem item)
		{
			var s = Items[i];
			item.TradingPrice = s.TradingPrice; item.Ask = s.Ask; item.Bid = s.Bid; item.TradeQuantity = s.TradeQuantity; item.TradeVolume = s.TradeVolume; item.Date = s.Date; item.FilledTime = s.FilledTime;
		}
	}
	public class TechanicalAnalysisItem { }
	public class TechanicalAnalysis
	{
		public string Symbol = "";
		internal List<string> Rows = new List<string>();
		public int ItemCount => Rows.Count;
		public string GetItemData(int from, int to) => from >= Rows.Count ? "" : string.Join("\r\n", Rows.GetRange(from, Math.Min(to, Rows.Count - 1) - from + 1));
	}
	public class DataParameters { public string Symbol = "", GreeksType = ""; public int SecurityType, StartTime, EndTime; }

	public class OptionGreeks : qdOptionGreeks
	{
		public string Symbol { get; set; } = "";
		public int TradingDay { get; set; }
		public int TradingHours { get; set; }
		public long ImpVol { get; set; }
		public long Delta { get; set; }
		public long Gamma { get; set; }
		public long Vega { get; set; }
		public long Theta { get; set; }
		public long Rho { get; set; }
		public long OI { get; set; }
		public long VIX { get; set; }
		public long HV_W4 = long.MinValue, BIV, SIV, PreImpVol = long.MinValue, TheoVal = long.MinValue;
		internal Dictionary<string, long> Values = new Dictionary<string, long>();
		public long GetGreeksValue(string key) => Values.TryGetValue(key, out var v) ? v : long.MinValue;
	}

	public enum TCQuoteSecurityType { SECTYPE_STOCK = 1, SECTYPE_OPTION = 3, SECTYPE_GREEKS = 4 }
	public enum TCQuoteRecoverLevel { TC_REC_KLINE = 1, TC_REC_MIN = 2, TC_REC_TICK = 3 }
	public enum TCQuoteInfoLevel { TC_SUB_STOCK = 1 }

	public delegate void _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
	// 002 BidAskList subscribes the same events with the non-Ex delegate names; these wrap a handler and convert to the event's delegate.
	public sealed class _ITCQuoteAPIEvents_OnCommandMsgEventHandler
	{
		readonly _ITCQuoteAPIExEvents_OnCommandMsgEventHandler h;
		public _ITCQuoteAPIEvents_OnCommandMsgEventHandler(_ITCQuoteAPIExEvents_OnCommandMsgEventHandler h) { this.h = h; }
		public static implicit operator _ITCQuoteAPIExEvents_OnCommandMsgEventHandler(_ITCQuoteAPIEvents_OnCommandMsgEventHandler x) => x.h;
	}
	public sealed class _ITCQuoteAPIEvents_OnQuoteDataEventHandler
	{
		readonly _ITCQuoteAPIExEvents_OnQuoteDataEventHandler h;
		public _ITCQuoteAPIEvents_OnQuoteDataEventHandler(_ITCQuoteAPIExEvents_OnQuoteDataEventHandler h) { this.h = h; }
		public static implicit operator _ITCQuoteAPIExEvents_OnQuoteDataEventHandler(_ITCQuoteAPIEvents_OnQuoteDataEventHandler x) => x.h;
	}
}
