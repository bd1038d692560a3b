/*
 * Quote row models. ClassificationData is an id/name pair shown by its name. Data is a bindable
 * quote whose properties all live in the NotifyData dictionary, so every assignment raises
 * PropertyChanged. Prices, volumes and changes are held as strings, and the Color_ properties hold
 * integer codes.
 */
using System.Windows;

namespace KeyTrader.Quote
{
    public class ClassificationData
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public ClassificationData(string id, string name) { ID = id; Name = name; }
        /// <summary>
        /// Controls that display items through ToString, such as a ComboBox without a template,
        /// show Name.
        /// </summary>
        public override string ToString() { return Name; }
    }

    public class Data : NotifyData
    {
        /// <summary>
        /// Most parameters are strings, so swapped arguments still compile; keep call sites in this
        /// order.
        /// </summary>
        public Data(string symbol, string securityName, string bid, string ask, string tradingPrice, string change, string changePercent,
            string tradeQuantity, string tradeVolume, string time, double c10, string k, string security, string exchange, bool inWatchList, Visibility visibility)
        {
            // Each assignment goes through Set. No one is listening yet at construction, so these
            // calls only fill the dictionary.
            Symbol = symbol; SecurityName = securityName; Bid = bid; Ask = ask; TradingPrice = tradingPrice; Change = change; ChangePercent = changePercent;
            TradeQuantity = tradeQuantity; TradeVolume = tradeVolume; Time = time; C10 = c10; K = k; Security = security; Exchange = exchange; InWatchList = inWatchList;
        }

        /// <summary>
        /// Holds another Data reference in the same dictionary, under the key dataobj.
        /// </summary>
        public Data dataobj { get { return Get<Data>(); } set { Set(value); } }
        /// <summary>
        /// The bool is stored boxed, and Get&lt;bool&gt; unboxes it.
        /// </summary>
        public bool InWatchList { get { return Get<bool>(); } set { Set(value); } }
        public string Symbol { get { return Get<string>(); } set { Set(value); } }
        public string SecurityName { get { return Get<string>(); } set { Set(value); } }
        public string Security { get { return Get<string>(); } set { Set(value); } }
        /// <summary>
        /// Properties the constructor does not assign read as null or 0 until a setter runs. These
        /// include Security_Type, Month, the bid/ask volumes and the opening, high and low prices.
        /// </summary>
        public int Security_Type { get { return Get<int>(); } set { Set(value); } }
        public string Exchange { get { return Get<string>(); } set { Set(value); } }
        public string Month { get { return Get<string>(); } set { Set(value); } }
        public string StrikePrice { get { return Get<string>(); } set { Set(value); } }
        public string CallPut { get { return Get<string>(); } set { Set(value); } }
        public string Bid { get { return Get<string>(); } set { Set(value); } }
        public string Ask { get { return Get<string>(); } set { Set(value); } }
        public string BidVolume { get { return Get<string>(); } set { Set(value); } }
        public string AskVolume { get { return Get<string>(); } set { Set(value); } }
        /// <summary>
        /// Setting TradingPrice notifies only TradingPrice. Change, ChangePercent and the colors
        /// are not derived here and must be set separately.
        /// </summary>
        public string TradingPrice { get { return Get<string>(); } set { Set(value); } }
        public string Change { get { return Get<string>(); } set { Set(value); } }
        public string ChangePercent { get { return Get<string>(); } set { Set(value); } }
        public string TradeQuantity { get { return Get<string>(); } set { Set(value); } }
        public string TradeVolume { get { return Get<string>(); } set { Set(value); } }
        public string Time { get { return Get<string>(); } set { Set(value); } }
        public double C10 { get { return Get<double>(); } set { Set(value); } }
        public string K { get { return Get<string>(); } set { Set(value); } }
        public string OpeningPrice { get { return Get<string>(); } set { Set(value); } }
        public string HighPrice { get { return Get<string>(); } set { Set(value); } }
        public string LowPrice { get { return Get<string>(); } set { Set(value); } }
        public string ReferencePrice { get { return Get<string>(); } set { Set(value); } }
        public string UpperLimitPrice { get { return Get<string>(); } set { Set(value); } }
        public string LowerLimitPrice { get { return Get<string>(); } set { Set(value); } }
        public string SettlementPrice { get { return Get<string>(); } set { Set(value); } }
        public string YClosedPrice { get { return Get<string>(); } set { Set(value); } }
        public string YTradeVolume { get { return Get<string>(); } set { Set(value); } }
        public string OpenInterest { get { return Get<string>(); } set { Set(value); } }
        public string YOpenInterest { get { return Get<string>(); } set { Set(value); } }
        /// <summary>
        /// Color codes start at 0, change only when assigned and raise the same notifications as
        /// the values.
        /// </summary>
        public int Color_Bid { get { return Get<int>(); } set { Set(value); } }
        public int Color_Ask { get { return Get<int>(); } set { Set(value); } }
        public int Color_Trade { get { return Get<int>(); } set { Set(value); } }
        public int Color_Change { get { return Get<int>(); } set { Set(value); } }
        public int Color_OpeningPrice { get { return Get<int>(); } set { Set(value); } }
        public int Color_HighPrice { get { return Get<int>(); } set { Set(value); } }
        public int Color_LowPrice { get { return Get<int>(); } set { Set(value); } }
        public int Color_UpperLimitPrice { get { return Get<int>(); } set { Set(value); } }
        public int Color_LowerLimitPrice { get { return Get<int>(); } set { Set(value); } }
        public int Color_SettlementPrice { get { return Get<int>(); } set { Set(value); } }
        public int Color_YClosedPrice { get { return Get<int>(); } set { Set(value); } }
    }
}
