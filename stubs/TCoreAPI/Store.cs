// Stands in for the broker's quote and trade servers: reads the plain data files (see data/FORMAT.md) that the API stand-ins serve.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TCQuoteWrapperAPILib;
using TCTradeWrapperAPILib;

namespace TCoreAPI
{
	internal class Instrument
	{
		public string Symbol = "", Name = "", Exchange = "", Currency = "", TradableTime = "", OrderTypes = "", Underlying = "";
		public int SecurityType = 1, Decimals = -1;
		public decimal TickSize = 1, PointValue = 1;
	}

	// Raises events on the dispatcher of the thread that created the API object (or the application's).
	internal class Poster
	{
		readonly Dispatcher d = Dispatcher.FromThread(Thread.CurrentThread) ?? Application.Current?.Dispatcher;
		public void Post(Action a, int delay = 0)
		{
			if (delay > 0) Task.Delay(delay).ContinueWith(t => Post(a));
			else if (d != null) d.BeginInvoke(a);
			else a();
		}
	}

	internal static class Store
	{
		public static readonly string Dir = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TCOREAPI_DATA")) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data") : Environment.GetEnvironmentVariable("TCOREAPI_DATA");
		static List<Instrument> inst;
		static readonly Dictionary<string, List<string[]>> rows = new Dictionary<string, List<string[]>>();
		public static List<Instrument> Instruments => inst ?? (inst = Records("instruments.txt").Select(r => Fill(new Instrument(), r.Value)).ToList());
		public static Instrument Find(string symbol) => Instruments.FirstOrDefault(i => i.Symbol == symbol);

		// Lines "KIND|Name=Value|Name=Value"; the kind is optional, '#' starts a comment line.
		public static List<KeyValuePair<string, Dictionary<string, string>>> Records(string file)
		{
			var list = new List<KeyValuePair<string, Dictionary<string, string>>>();
			string path = Path.Combine(Dir, file);
			if (!File.Exists(path)) return list;
			foreach (string line in File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#")))
			{
				string kind = "";
				var d = new Dictionary<string, string>();
				foreach (string part in line.Split('|'))
				{
					int e = part.IndexOf('=');
					if (e < 0) kind = part.Trim(); else d[part.Substring(0, e).Trim()] = part.Substring(e + 1).Trim();
				}
				list.Add(new KeyValuePair<string, Dictionary<string, string>>(kind, d));
			}
			return list;
		}

		public static T Fill<T>(T o, Dictionary<string, string> d)
		{
			foreach (var kv in d)
			{
				var f = o.GetType().GetField(kv.Key);
				if (f != null) f.SetValue(o, Convert.ChangeType(kv.Value, f.FieldType, CultureInfo.InvariantCulture));
				else if (o is RecordBase r) r.Items[kv.Key] = kv.Value;
			}
			return o;
		}

		public static void Copy(RecordBase src, RecordBase dst)
		{
			foreach (var f in src.GetType().GetFields()) if (f.DeclaringType.IsAssignableFrom(dst.GetType())) f.SetValue(dst, f.GetValue(src));
			dst.Items = new Dictionary<string, string>(src.Items);
		}

		public static long L(string s) => long.TryParse(s, out long v) ? v : 0;
		static DateTime D(int yyyymmdd) => DateTime.ParseExact(yyyymmdd.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);

		// History rows "utcDate|utcTime|Volume|Open|High|Low|Close|…" of <symbol>.day.txt / <symbol>.min.txt, padded to the 29 fields 004 reads;
		// a calendar spread TC.F2.<exchange>.<A>^<B> has no file of its own: its rows are made from its legs' (Spread).
		public static List<string[]> Rows(string symbol, bool day)
		{
			string file = symbol + (day ? ".day.txt" : ".min.txt");
			lock (rows)
			{
				if (!rows.TryGetValue(file, out var r))
				{
					string path = Path.Combine(Dir, file);
					rows[file] = r = symbol.StartsWith("TC.F2.") && symbol.Contains("^") ? Spread(symbol, day) : !File.Exists(path) ? new List<string[]>() : File.ReadAllLines(path).Where(l => l.Contains("|") && !l.StartsWith("#"))
						.Select(l => l.Trim().Split('|').Concat(Enumerable.Repeat("0", 29)).Take(Math.Max(29, l.Split('|').Length)).ToArray()).ToList();
				}
				return r;
			}
		}

		// A bar of the spread for each date and time both legs (TC.F.<exchange>.<A>, TC.F.<exchange>.<B>) have a bar of: open and close
		// leg A's less leg B's, high and low bounding them, the smaller of the legs' volumes.
		static List<string[]> Spread(string symbol, bool day)
		{
			string[] ab = symbol.Split('^');
			var legB = new Dictionary<string, string[]>();
			foreach (var x in Rows("TC.F." + symbol.Split('.')[2] + "." + ab[1], day)) legB[x[0] + "|" + x[1]] = x;
			return Rows(ab[0].Replace("TC.F2.", "TC.F."), day).Where(x => legB.ContainsKey(x[0] + "|" + x[1])).Select(x =>
			{
				var y = legB[x[0] + "|" + x[1]];
				long o = L(x[3]) - L(y[3]), c = L(x[6]) - L(y[6]);
				return new[] { x[0], x[1], Math.Min(L(x[2]), L(y[2])).ToString(), o.ToString(), Math.Max(o, c).ToString(), Math.Min(o, c).ToString(), c.ToString() }.Concat(Enumerable.Repeat("0", 22)).ToArray();
			}).ToList();
		}

		// Rows in the requested range (StartTime/EndTime as yyMMddHH), the newest row's day standing for today: a range reaching past
		// the newest row is counted from today and moved back by the days between them (one offset for all); a range within the rows
		// is in the dates the rows carry (a chart asking for the bars before its oldest one) and is served as it is.
		public static List<string[]> Range(List<string[]> r, int start, int end)
		{
			if (r.Count == 0 || start < 1000000 || end < 1000000) return r;
			DateTime s = D(20000000 + start / 100), e = D(20000000 + end / 100), last = D((int)L(r[r.Count - 1][0]));
			if (e > last) { TimeSpan off = DateTime.Today - last; s -= off; e -= off; }
			return r.Where(x => { var t = D((int)L(x[0])); return t >= s && t <= e; }).ToList();
		}

		public static TimeAndSales Ticks(string symbol, List<string[]> r)
		{
			var ts = new TimeAndSales { Symbol = symbol };
			long vol = 0;
			for (int i = 0; i < r.Count; i++)
			{
				vol = (i > 0 && r[i][0] == r[i - 1][0] ? vol : 0) + L(r[i][2]);
				ts.Items.Add(new TimeAndSalesItem { Date = (int)L(r[i][0]), FilledTime = (int)L(r[i][1]), TradingPrice = L(r[i][6]), Ask = L(r[i][4]), Bid = L(r[i][5]), TradeQuantity = L(r[i][2]), TradeVolume = vol });
			}
			return ts;
		}

		static List<string[]> Latest(string symbol) => Rows(symbol, false).Count > 0 ? Rows(symbol, false) : Rows(symbol, true);
		public static List<string[]> LastDay(string symbol) { var r = Latest(symbol); return r.Where(x => x[0] == r[r.Count - 1][0]).ToList(); }

		// The current quote, built from the newest row (and the day it belongs to); the reference price is the previous day's close.
		public static QuoteDataBase Quote(string symbol)
		{
			var ins = Find(symbol);
			if (ins == null || Latest(symbol).Count == 0) return null;
			var day = LastDay(symbol);
			var last = day[day.Count - 1];
			var prev = Rows(symbol, true).Where(x => L(x[0]) < L(last[0])).LastOrDefault();
			var p = symbol.Split('.');
			QuoteDataBase q = ins.SecurityType == TCQuoteAPIEx.SECURITY_TYPE_OPTIONS ? new QuoteDataOption() : ins.SecurityType == TCQuoteAPIEx.SECURITY_TYPE_FUTURES ? (QuoteDataBase)new QuoteDataFuture() : new QuoteDataStock();
			q.Symbol = symbol; q.Exchange = ins.Exchange; q.Security = p.Length > 3 ? p[3] : symbol; q.SecurityType = ins.SecurityType;
			q.TradeDate = (int)L(last[0]); q.FilledTime = (int)L(last[1]);
			q.TradingPrice = L(last[6]); q.TradeQuantity = (int)L(last[2]); q.TradeVolume = day.Sum(x => L(x[2]));
			q.OpeningPrice = L(day[0][3]); q.HighPrice = day.Max(x => L(x[4])); q.LowPrice = day.Min(x => L(x[5]));
			q.ReferencePrice = q.YClosedPrice = prev != null ? L(prev[6]) : q.OpeningPrice;
			q.YTradeVolume = prev != null ? L(prev[2]) : 0;
			q.Change = q.TradingPrice - q.ReferencePrice;
			long tick = (long)(ins.TickSize * 10000000000m);
			for (int k = 0; k < 10; k++)
			{
				string n = k == 0 ? "" : k.ToString();
				typeof(QuoteDataBase).GetField("Bid" + n).SetValue(q, q.TradingPrice - (k + 1) * tick);
				typeof(QuoteDataBase).GetField("Ask" + n).SetValue(q, q.TradingPrice + (k + 1) * tick);
				typeof(QuoteDataBase).GetField("BidVolume" + n).SetValue(q, q.TradeQuantity);
				typeof(QuoteDataBase).GetField("AskVolume" + n).SetValue(q, q.TradeQuantity);
			}
			if (q is QuoteDataStock s) { s.BidSize = s.BidVolume; s.AskSize = s.AskVolume; }
			if (q is QuoteDataFuture f)
			{
				f.Month = p.Length > 4 ? p[4] : ""; f.SettlementPrice = f.ReferencePrice; f.OpenInterest = (int)L(last[7]);
				f.BestBid = f.Bid; f.BestAsk = f.Ask; f.BestBidVolume = f.BidVolume; f.BestAskVolume = f.AskVolume;
			}
			if (q is QuoteDataOption o)
			{
				o.CallPut = p.Length > 5 ? p[5] : ""; o.Future = ins.Underlying;
				o.StrikePrice = p.Length > 6 && decimal.TryParse(p[6], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal k) ? (long)(k * 10000000000m) : 0;
			}
			return q;
		}

		static readonly string[] greekFields = { null, null, null, null, null, null, null, "OI", "ImpVol", "BIV", "SIV", "Delta", "Gamma", "Vega", "Theta", "Rho", null, "VIX", "CallOI", "CallVol", "PutOI", "PutVol", null, null, null, null, null, "VIX1", "VIX2" };
		// Greeks from the fields of the newest row.
		public static OptionGreeks Greeks(string symbol)
		{
			var r = Latest(symbol);
			if (r.Count == 0) return null;
			var g = new OptionGreeks { Symbol = symbol, TradingDay = (int)L(r[r.Count - 1][0]), TradingHours = (int)L(r[r.Count - 1][1]) };
			for (int i = 0; i < greekFields.Length; i++)
			{
				if (greekFields[i] == null) continue;
				long v = L(r[r.Count - 1][i]);
				g.Values[greekFields[i]] = v;
				var pr = typeof(OptionGreeks).GetProperty(greekFields[i]);
				if (pr != null) pr.SetValue(g, v); else typeof(OptionGreeks).GetField(greekFields[i])?.SetValue(g, v);
			}
			return g;
		}

		public static List<string> Lookup(string text) => Instruments.Where(i => i.Symbol.IndexOf(text ?? "", StringComparison.OrdinalIgnoreCase) >= 0 || i.Name.IndexOf(text ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
			.OrderBy(i => i.Symbol == text ? 0 : 1).Select(i => i.Symbol + "," + i.Name).ToList();
	}
}
