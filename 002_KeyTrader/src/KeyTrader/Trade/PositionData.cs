/*
 * Account and position models for the trade view. PositionData stores every value in the
 * NotifyData dictionary. Its constructor assigns fields in a fixed order and ends with CalcCost. A
 * few setters derive display strings: AvgPriceValue refreshes AvgPrice, and PL is copied to
 * Profit_Loss and FloatingPL.
 */
using KeyTrader.Defines;

namespace KeyTrader.Trade
{
    public class AccountData
    {
        /// <summary>
        /// Plain auto-properties with no change notification.
        /// </summary>
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string BrokerID { get; set; }
        public string AccountType { get; set; }
        public AccountData(string account, string accountName, string brokerID, string accountType)
        {
            Account = account; AccountName = accountName; BrokerID = brokerID; AccountType = accountType;
        }
        /// <summary>
        /// Lists and combo boxes without a template show the account and its name, separated by a
        /// space.
        /// </summary>
        public override string ToString() { return Account + " " + AccountName; }
    }

    public class PositionData : NotifyData
    {
        /// <summary>
        /// Parameter order matters: many parameters are strings or ints, so swapped arguments
        /// compile. avgPrice is the raw scaled value, while the buy and sell averages arrive as
        /// strings.
        /// </summary>
        public PositionData(string account, string product, string side, int qty, int tqty, int yqty, int sumBuyQty, int sumSellQty, int current,
            long avgPrice, string buyAvgPrice, string sellAvgPrice, double pl, string brokerID, string symbol, string symbolA, string symbolB,
            string currency, string accountName, string usedMargin, string fee, string strikePrice, string callPut, string settlementPrice,
            string prevSettlementPrice, string future, string futureName, string month, int available, bool isShow)
        {
            int nSide;
            // A non-numeric side leaves nSide at 0, which matches neither buy (1) nor sell (2).
            int.TryParse(side, out nSide);
            Account = account; Product = product; Side = nSide; Qty = qty; TQty = tqty; YQty = yqty; SumBuyQty = sumBuyQty; SumSellQty = sumSellQty;
            // long.MinValue marks a missing P/L and shows as empty. Any other value uses "N"
            // format with group separators and two decimals, so 12345.6 becomes 12,345.60 under an
            // English culture.
            BuyAvgPrice = buyAvgPrice; SellAvgPrice = sellAvgPrice; PL = pl == long.MinValue ? "" : pl.ToString("N");
            // Symbol must be assigned before AvgPriceValue, because that setter formats AvgPrice
            // for the symbol.
            BrokerID = brokerID; Symbol = symbol; AvgPriceValue = avgPrice; SymbolA = symbolA; SymbolB = symbolB; Currency = currency; AccountName = accountName;
            UsedMargin = usedMargin; Fee = fee; StrikePrice = strikePrice; CallPut = callPut; SettlementPrice = settlementPrice;
            // Available arrives as an int and is stored as its string.
            PrevSettlementPrice = prevSettlementPrice; Future = future; FutureName = futureName; Month = month; Available = available.ToString(); IsShow = isShow;
            // CalcCost runs last because it reads Symbol, AvgPriceValue, Side and Qty.
            CalcCost();
        }

        // 部位成本 = 均價 x 口數 x 每點價值 (賣方為負)
        public void CalcCost()
        {
            decimal point;
            // If the instrument's point value does not parse, Cost keeps its old value, which is
            // null for a new object.
            if (!decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(Symbol).PointValue, out point))
                return;
            // Prices are scaled by 1e10, so an AvgPriceValue of 1,500,000,000,000 means 150. With
            // point value 50 and Qty 2, a buy gives 15,000.00 and a sell gives -15,000.00. The
            // Qty, Side and AvgPriceValue setters do not refresh Cost, so call this method again
            // after changing them.
            Cost = ((decimal)AvgPriceValue / 10000000000 * point * (Side == (int)BuySell.Sell ? -Qty : Qty)).ToString("N");
        }

        /// <summary>
        /// Computed on read, so changing SumBuyQty or SumSellQty raises no BtnEnable notification.
        /// </summary>
        public bool BtnEnable { get { return SumBuyQty > 0 || SumSellQty > 0; } }
        /// <summary>
        /// Same value as Side, with no notification of its own.
        /// </summary>
        public int LongShort { get { return Side; } }
        /// <summary>
        /// long.MinValue marks a missing average price and shows as empty.
        /// </summary>
        public string AvgPriceString { get { return AvgPriceValue == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(Symbol, AvgPriceValue); } }

        /// <summary>
        /// Holds a PositionData reference in the same dictionary.
        /// </summary>
        public PositionData dataobj { get { return Get<PositionData>(); } set { Set(value); } }
        public bool IsShow { get { return Get<bool>(); } set { Set(value); } }
        public string Account { get { return Get<string>(); } set { Set(value); } }
        public string AccountName { get { return Get<string>(); } set { Set(value); } }
        public string BrokerID { get { return Get<string>(); } set { Set(value); } }
        public string Product { get { return Get<string>(); } set { Set(value); } }
        public string Symbol { get { return Get<string>(); } set { Set(value); } }
        public string SymbolA { get { return Get<string>(); } set { Set(value); } }
        public string SymbolB { get { return Get<string>(); } set { Set(value); } }
        public string Currency { get { return Get<string>(); } set { Set(value); } }
        public int Side { get { return Get<int>(); } set { Set(value); } }
        public int Qty { get { return Get<int>(); } set { Set(value); } }
        public int TQty { get { return Get<int>(); } set { Set(value); } }
        public int YQty { get { return Get<int>(); } set { Set(value); } }
        public int SumBuyQty { get { return Get<int>(); } set { Set(value); } }
        public int SumSellQty { get { return Get<int>(); } set { Set(value); } }
        /// <summary>
        /// Every assignment also rewrites the AvgPrice display string, raising two notifications.
        /// </summary>
        public long AvgPriceValue { get { return Get<long>(); } set { Set(value); AvgPrice = AvgPriceString; } }
        /// <summary>
        /// Private setter, so only the AvgPriceValue setter writes this value.
        /// </summary>
        public string AvgPrice { get { return Get<string>(); } private set { Set(value); } }
        public string BuyAvgPrice { get { return Get<string>(); } set { Set(value); } }
        public string SellAvgPrice { get { return Get<string>(); } set { Set(value); } }
        /// <summary>
        /// Stores one string under three keys and raises three notifications. Profit_Loss and
        /// FloatingPL have no setters, so they stay equal to PL.
        /// </summary>
        public string PL { get { return Get<string>(); } set { Set(value); Set(value, "Profit_Loss"); Set(value, "FloatingPL"); } }
        public string Profit_Loss { get { return Get<string>(); } }
        public string FloatingPL { get { return Get<string>(); } }
        /// <summary>
        /// DayPL, MarketValue, the quote prices and the Color properties are not set by the
        /// constructor and read as null or 0 until assigned.
        /// </summary>
        public string DayPL { get { return Get<string>(); } set { Set(value); } }
        public string Cost { get { return Get<string>(); } set { Set(value); } }
        public string Fee { get { return Get<string>(); } set { Set(value); } }
        public string Available { get { return Get<string>(); } set { Set(value); } }
        public string UsedMargin { get { return Get<string>(); } set { Set(value); } }
        public string MarketValue { get { return Get<string>(); } set { Set(value); } }
        public string StrikePrice { get { return Get<string>(); } set { Set(value); } }
        public string CallPut { get { return Get<string>(); } set { Set(value); } }
        public string Month { get { return Get<string>(); } set { Set(value); } }
        public string TradingPrice { get { return Get<string>(); } set { Set(value); } }
        public string Change { get { return Get<string>(); } set { Set(value); } }
        public string Bid { get { return Get<string>(); } set { Set(value); } }
        public string Ask { get { return Get<string>(); } set { Set(value); } }
        public int BidVolume { get { return Get<int>(); } set { Set(value); } }
        public int AskVolume { get { return Get<int>(); } set { Set(value); } }
        public string OpenPrice { get { return Get<string>(); } set { Set(value); } }
        public string ReferencePrice { get { return Get<string>(); } set { Set(value); } }
        public string UpperLimitPrice { get { return Get<string>(); } set { Set(value); } }
        public string LowerLimitPrice { get { return Get<string>(); } set { Set(value); } }
        public string SettlementPrice { get { return Get<string>(); } set { Set(value); } }
        public string PrevSettlementPrice { get { return Get<string>(); } set { Set(value); } }
        public string SettlementPriceChange { get { return Get<string>(); } set { Set(value); } }
        public string SettlementPriceChangePercent { get { return Get<string>(); } set { Set(value); } }
        public string Future { get { return Get<string>(); } set { Set(value); } }
        public string FutureName { get { return Get<string>(); } set { Set(value); } }
        public string FutureTradingPrice { get { return Get<string>(); } set { Set(value); } }
        public string FutureChange { get { return Get<string>(); } set { Set(value); } }
        public string FutureChangePercent { get { return Get<string>(); } set { Set(value); } }
        public int ColorPL { get { return Get<int>(); } set { Set(value); } }
        public int ColorSide { get { return Get<int>(); } set { Set(value); } }
        public int ColorQty { get { return Get<int>(); } set { Set(value); } }
        public int ColorAvgPrice { get { return Get<int>(); } set { Set(value); } }
        public int ColorBid { get { return Get<int>(); } set { Set(value); } }
        public int ColorAsk { get { return Get<int>(); } set { Set(value); } }
        public int ColorTrade { get { return Get<int>(); } set { Set(value); } }
        public int ColorUpper { get { return Get<int>(); } set { Set(value); } }
        public int ColorLower { get { return Get<int>(); } set { Set(value); } }
        public int ColorValue { get { return Get<int>(); } set { Set(value); } }
        public int ColorSettlementPrice { get { return Get<int>(); } set { Set(value); } }
        public int ColorFuture { get { return Get<int>(); } set { Set(value); } }
    }
}
