namespace TechOrder2 {
  using Newtonsoft.Json.Linq;

  /// <summary>
  /// Unset strings stay null except ExtCommands, which starts empty.
  /// </summary>
  public class OrderParam
  {
		public long price;
		public int OrderQty;
		public int Side;	//1（買進），2（賣出）
		/// <summary>
		/// Default 0 matches neither listed order type, so it must be set.
		/// </summary>
		public int OrderType = 0;		//1（市價），2（限價）
		/// <summary>
		/// Default -1 is outside side codes 1 and 2.
		/// </summary>
		public int ocoSide2 = -1;
		/// <summary>
		/// 1（ROD ），2（IOC），3（FOK），4（GTC）
		/// </summary>
		public int TimeInForce = 1;		//1（ROD ），2（IOC），3（FOK）
		/// <summary>
		/// 倉別(0新倉，1平倉，2當沖，3清當天當沖部位，4自動) 
		/// </summary>
		public int PositionEffect = 4;	//倉別(0新倉，1平倉，2當沖，3清當天當沖部位，4自動，僅Wrapper)
		/// <summary>
		///   "LimitLocal
		///   ;AlertPrice=120
		///   ;OCOID=12080629580
		///   ;TradePrice=120
		/// </summary>
		public string ExtCommands = "";	//O:"LimitLocal;"本都限價單設定  F:"LimitLocal;AlertPrice=120;OCOID=12080629580;TICK=174980968#5_5;TradePrice=120"
		public string Symbol;
		public string BrokerID;
		public string Account;
		public string Strategy;
		public JObject UserKey2;
		public long StopPrice;
		public long ProfitPrice;
		public long ocoTradePrice;
		public long ocoPrice2;
		public JObject ocoUserKey2;
		public OrderParam()
		{
		}
	}
}
