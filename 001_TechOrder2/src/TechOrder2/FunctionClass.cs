/*
 * Builds futures and options orders from an OrderParam and submits them through one of two trading
 * API objects held by the instance. Entry points that accept options check whether the symbol
 * contains ".O." at index 1 or later; if so they use the options builder and symbol type 10,
 * otherwise the futures builder and symbol type 9. The builders validate the parameters and fill a
 * NOPFutOpt. The entry point then sets order type, time in force, stop price or ExtCommands,
 * serializes the caller's UserKey2 JSON onto the order, and hands it to NewOrder,
 * NewOCOProtectOrder or NewAlertOrder. The builders and the two private send helpers yield 0 when
 * validation fails or the API throws.
 */
namespace TechOrder2 {
	using System;
	using System.Windows.Controls;
	using System.Windows;
	using System.Windows.Threading;
	using I4Framework;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using TCTradeWrapperAPILib;
	using TCoreAPI;
	using TCTradeAPILib;

	public class FunctionClass
  {
		/// <summary>
		/// Set by the first constructor. NewOrder uses it whenever it is non-null, ahead of
		/// TradeAPI.
		/// </summary>
		TCTradeWrapperAPILib.CTCTradeAPIEx TradeWrapperAPI;
		/// <summary>
		/// Set only by the second constructor.
		/// </summary>
		TCTradeAPILib.TradeAPI TradeAPI;
		/// <summary>
		/// Decides which API NewOCOProtectOrder and the alert calls use. It stays true unless the
		/// second constructor ran.
		/// </summary>
		bool isWrapper = true;
		
		public FunctionClass(TCTradeWrapperAPILib.CTCTradeAPIEx tradeAPI)
		{
			TradeWrapperAPI = tradeAPI;
		}
		/// <summary>
		/// The bool argument is never read. Calling this overload is what switches isWrapper to
		/// false.
		/// </summary>
		public FunctionClass(TCTradeAPILib.TradeAPI tradeAPI, bool isfalse)
		{
			TradeAPI = tradeAPI;
			isWrapper = false;
		}
		#region 共用
		
		/// <summary>
		/// Returns a new GUID as 32 hex digits with no hyphens or braces.
		/// </summary>
		public static string getUniCode() {
    	return Guid.NewGuid().ToString("N");
    }
    #endregion

    #region 一般IOC ROD FOK
    /// <summary>
    /// A symbol containing ".O." at index 1 or later takes the options path with type 0 (IOC). A
    /// symbol that starts with ".O." gives index 0 and is treated as futures. The options path
    /// sends an OCO protect order rather than a plain one.
    /// </summary>
    public int Place_Fut_IOC(OrderParam sparam) {
    	if (sparam.Symbol.IndexOf(".O.")>0) {
				return OcoPlaceOptOrder(sparam,0);
			} else {
				return PlaceOrder(sparam,0);
			}
    }
  
    /// <summary>
    /// Same routing as Place_Fut_IOC, but with type 1, which maps to ROD.
    /// </summary>
    public int Place_Fut_ROD(OrderParam sparam) {
    	if (sparam.Symbol.IndexOf(".O.")>0) {
				return OcoPlaceOptOrder(sparam,1);
			} else {
				return PlaceOrder(sparam,1);
			}
    }
    
    /// <summary>
    /// Same routing with type 2, which maps to FOK. On the options path, OcoPlaceOptOrder then sets
    /// TimeInForce 3 and MSG "FOK".
    /// </summary>
    public int Place_Fut_FOK(OrderParam sparam) {
    	if (sparam.Symbol.IndexOf(".O.")>0) {
				return OcoPlaceOptOrder(sparam,2);
			} else {
				return PlaceOrder(sparam,2);
			}
    }
    /// <summary>
    /// type selects time in force using the codes listed in GetFutOrderObject. Type 0 gives IOC
    /// (2), sent as a market order (OrderType 1) when price is 0 and as a limit order otherwise.
    /// Type 1 gives a ROD limit order and type 2 an FOK limit order. Any other type leaves
    /// OrderType and TimeInForce unset by this method.
    /// </summary>
    private int PlaceOrder(OrderParam sparam, int type) {
    	TCTradeWrapperAPILib.NOPFutOpt pOrderObj = GetFutOrderObject(sparam);
    	if (pOrderObj == null){
				return 0;
			}
    	
    	if (type==0) {
    		if (sparam.price == 0) {
					pOrderObj.OrderType = 1;
				} else {
					pOrderObj.OrderType = 2;
				}
  			pOrderObj.TimeInForce = 2;
    	}else if (type==1) {
    		pOrderObj.OrderType = 2;
  			pOrderObj.TimeInForce = 1;
    	}else if (type==2) {
    		pOrderObj.OrderType = 2;
  			pOrderObj.TimeInForce = 3;
    	}
    	
			// Replaces the application name that the builder placed in UserKey2 with the caller's
			// JSON, serialized on one line.
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
    	return NewOrder(pOrderObj,9);
    }
    #endregion

    #region OCO IOC ROD
    public int Place_Fut_IOC_OCO(OrderParam sparam) {
    	if (sparam.Symbol.IndexOf(".O.")>0) {
				return OcoPlaceOptOrder(sparam,0);
			} else {
				return OcoPlaceOrder(sparam,0);
			}
    }
  
    public int Place_Fut_ROD_OCO(OrderParam sparam) {
    	if (sparam.Symbol.IndexOf(".O.")>0) {
				return OcoPlaceOptOrder(sparam,1);
			} else {
				return OcoPlaceOrder(sparam,1);
			}
    }
    
    /// <summary>
    /// Builds a futures order and writes the time-in-force label into the caller's UserKey2["MSG"],
    /// changing that object. It then logs the fields and sends an OCO protect order with
    /// sparam.StopPrice, sparam.ProfitPrice and 1 as ts.
    /// </summary>
    private int OcoPlaceOrder(OrderParam sparam, int type) {
    	TCTradeWrapperAPILib.NOPFutOpt pOrderObj = GetFutOrderObject(sparam);
    	if (pOrderObj == null){
				return 0;
			}
    	
    	// Price 0 means a market order (1) and any other price a limit order (2), whatever the
    	// type.
    	if (sparam.price == 0) {
  			pOrderObj.OrderType = 1;
			} else {
  			pOrderObj.OrderType = 2;
			}
    	
   		if (type==0) {
				pOrderObj.TimeInForce = 2;
				// MSG is set before serialization so that the label is carried in the order's
				// UserKey2.
				sparam.UserKey2["MSG"] = "IOC";
  		} else if (type==1) {
  			pOrderObj.TimeInForce = 1;
  			sparam.UserKey2["MSG"] = "ROD";
  		} else if (type==2) {
  			pOrderObj.TimeInForce = 3;
  			sparam.UserKey2["MSG"] = "FOK";
  		}
    
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
			
			// Logs the request before sending. The last two values mirror the ts argument and the
			// member id that the builder set as UserKey1.
			I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Normal, this,string.Format("Symbol=[{0}]:BrokerID=[{1}]:Account=[{2}]"+
			                                    				" Side=[{3}]:OrderQty={4}:Price={5}:StopPrice={6}:OrderType={7}"+
			                                    				":TimeInForce={8}:PositionEffect={9}:ExtCommands={10}"+
			                                    				":S.L.={11}:S.P.={12}:TickSize={13}:UsserKey1={14}", pOrderObj.Symbol, pOrderObj.BrokerID, pOrderObj.Account,
			                                    				pOrderObj.Side, pOrderObj.OrderQty, pOrderObj.Price, pOrderObj.StopPrice,
			                                              pOrderObj.OrderType, pOrderObj.TimeInForce, pOrderObj.PositionEffect, pOrderObj.ExtCommands, 
			                                              sparam.StopPrice,sparam.ProfitPrice, 1, Member.MemberID));
    	return NewOCOProtectOrder(pOrderObj,9,sparam.StopPrice,sparam.ProfitPrice,1);
    }
		        
    #endregion 
    
    #region 一般選擇權 OCO IOC ROD
    /// <summary>
    /// Options counterpart of OcoPlaceOrder. It follows the same order-type and MSG rules, but does
    /// no logging and uses symbol type 10.
    /// </summary>
    private int OcoPlaceOptOrder(OrderParam sparam, int type) {
    	TCTradeWrapperAPILib.NOPFutOpt pOrderObj = GetOptOrderObject(sparam);
    	if (pOrderObj == null){
				return 0;
			}
    	
    	if (sparam.price == 0) {
  			pOrderObj.OrderType = 1;
			} else {
  			pOrderObj.OrderType = 2;
			}
    	
   		if (type==0) {
				pOrderObj.TimeInForce = 2;
				sparam.UserKey2["MSG"] = "IOC";
  		} else if (type==1) {
  			pOrderObj.TimeInForce = 1;
  			sparam.UserKey2["MSG"] = "ROD";
  		} else if (type==2) {
  			pOrderObj.TimeInForce = 3;
  			sparam.UserKey2["MSG"] = "FOK";
  		}
    
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
    	return NewOCOProtectOrder(pOrderObj,10,sparam.StopPrice,sparam.ProfitPrice,1);
    }		        
  #endregion
		
	#region 條件單
		/// <summary>
		///期貨交易--下條件單
		/// </summary>
		/// <param name="sparam">委託參數</param>
		/// <param name="condition">觸發條件</param>
		/// <param name="field">價格取向(1新價或2買價或3賣價或4多檔更新)</param>
		/// <returns>0（委託參數不足）或條件單委託結果</returns>
		public int Place_Order_Alert(OrderParam sparam, int condition, int field =1)
        {
        	// Both builders run with type 0 here, so this method never sets OrderType. Only
        	// TimeInForce is taken from sparam.
        	TCTradeWrapperAPILib.NOPFutOpt pOrderObj;
        	if (sparam.Symbol.IndexOf(".O.")>0) {
		    		pOrderObj = GetOptOrderObject(sparam,0);
						if (pOrderObj == null){
							return 0;
						}
						pOrderObj.TimeInForce = sparam.TimeInForce;
						pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
	        	// Unlike NewOrder, this call has no try/catch, so API exceptions reach the caller.
	        	// field, condition and sparam.price are forwarded in that order.
	        	return isWrapper ? TradeWrapperAPI.NewAlertOrder(10,pOrderObj,field,condition,sparam.price) : TradeAPI.NewAlertOrder(10,pOrderObj,field,condition,sparam.price);
		    	}
		    	
    		pOrderObj = GetFutOrderObject(sparam);
				if (pOrderObj == null){
					return 0;
				}
				pOrderObj.TimeInForce = sparam.TimeInForce;
				pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
	    		return isWrapper ? TradeWrapperAPI.NewAlertOrder(9,pOrderObj,field,condition,sparam.price) : TradeAPI.NewAlertOrder(9,pOrderObj,field,condition,sparam.price);
       }
		#endregion
		
		#region 停損停利
		
		/// <summary>
		/// isLocal defaults to true, which adds ExtCommands "StopLocal"; when false, ExtCommands is
		/// left as the builder set it. Price 0 gives a market stop (3) with IOC. Any other price
		/// gives a limit stop (4) with ROD, keeping sparam.price as the price.
		/// </summary>
		public int Place_Fut_StopLoss(OrderParam sparam,bool isLocal= true)
    {
    	TCTradeWrapperAPILib.NOPFutOpt pOrderObj;
    	if (sparam.Symbol.IndexOf(".O.")>0) {
    		pOrderObj = GetOptOrderObject(sparam);
				if (pOrderObj == null){
					return 0;
				}
    		if (sparam.price == 0) {
  				pOrderObj.OrderType = 3;
  				pOrderObj.TimeInForce = 2;
				} else {
  				pOrderObj.OrderType = 4;
  				pOrderObj.TimeInForce = 1;
				}
			
			// Concatenating with "" turns the numeric stop price into text, e.g. 16850 becomes
			// "16850".
			pOrderObj.StopPrice = sparam.StopPrice+"";
			
			if (isLocal) {
				pOrderObj.ExtCommands = "StopLocal";
			}
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
	    return NewOrder(pOrderObj,10);
    	} else {	
				pOrderObj = GetFutOrderObject(sparam);
				if (pOrderObj == null){
					return 0;
				}
				if (sparam.price == 0) {
  				pOrderObj.OrderType = 3;
  				pOrderObj.TimeInForce = 2;
				} else {
  				pOrderObj.OrderType = 4;
  				pOrderObj.TimeInForce = 1;
				}
			
			pOrderObj.StopPrice = sparam.StopPrice+"";
			
			if (isLocal) {
				pOrderObj.ExtCommands = "StopLocal";
			}
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
	    	return NewOrder(pOrderObj,9);
    	}
    }
    
    /// <summary>
    /// Futures only, and always a limit order (2). With price 0, the limit becomes ProfitPrice and
    /// time in force is IOC. Otherwise the caller's price is kept, time in force is ROD, and
    /// ProfitPrice goes into ExtCommands as AlertPrice.
    /// </summary>
    public int Place_Fut_Profit(OrderParam sparam)
    {
			TCTradeWrapperAPILib.NOPFutOpt pOrderObj = GetFutOrderObject(sparam);
			if (pOrderObj == null){
				return 0;
			}
			if (sparam.price == 0) {
				pOrderObj.Price = sparam.ProfitPrice+"";
  			pOrderObj.TimeInForce = 2;
  			pOrderObj.ExtCommands = string.Format("LimitLocal;");
				
			} else {
  			pOrderObj.TimeInForce = 1;
  			pOrderObj.ExtCommands = string.Format("LimitLocal;AlertPrice={0};",sparam.ProfitPrice);
			}

			pOrderObj.OrderType = 2;
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
    	return NewOrder(pOrderObj,9);
    }
    
   /// <summary>
   /// Sends two linked futures orders that share one OCOID: a profit leg, then a stop leg priced at
   /// StopPrice, or at ocoPrice2 with AlertPrice=StopPrice. The second leg is built and sent only
   /// when the first NewOrder returns exactly 1. Otherwise the method returns 0 and nothing more is
   /// sent.
   /// </summary>
   public int Place_Fut_BothStop(OrderParam sparam)
    {
			TCTradeWrapperAPILib.NOPFutOpt pOrderObj = GetFutOrderObject(sparam);
			if (pOrderObj == null){
				return 0;
			}
			
			// The id is built from day of month, hour, minute, second and milliseconds, e.g. the
			// 7th at 09:05:03.042 gives "07090503042". It goes into ExtCommands and into OCOUID of
			// both UserKey2 objects.
			string uid = string.Format("{0:ddHHmmssfff}",DateTime.Now);
			pOrderObj.OrderType = 2;
			if (sparam.price == 0) {
  			pOrderObj.TimeInForce = 2;
				pOrderObj.Price = sparam.ProfitPrice+"";
  			pOrderObj.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};",uid,sparam.ocoTradePrice);
			} else {				
  			pOrderObj.TimeInForce = 1;
  			pOrderObj.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};",uid,sparam.ocoTradePrice,sparam.ProfitPrice);
			}


			sparam.UserKey2["OCOUID"] = uid;
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
		
    	if (NewOrder(pOrderObj,9) == 1) {
    		// Rebuilt from the same sparam, so symbol, side and quantity match the first leg.
    		TCTradeWrapperAPILib.NOPFutOpt pOrderObj2 = GetFutOrderObject(sparam);
				if (sparam.ocoPrice2 == 0) {
					pOrderObj2.TimeInForce = 2;
					pOrderObj2.Price = sparam.StopPrice+"";
  				pOrderObj2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};",uid,sparam.ocoTradePrice);
				} else {
					pOrderObj2.TimeInForce = 1;
					pOrderObj2.Price = sparam.ocoPrice2+"";
  				pOrderObj2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};",uid,sparam.ocoTradePrice,sparam.StopPrice);
				}

				pOrderObj2.OrderType = 2;
				// The second leg carries its own JSON from ocoUserKey2, tagged with the same
				// OCOUID.
				sparam.ocoUserKey2["OCOUID"] = uid;
				pOrderObj2.UserKey2 = sparam.ocoUserKey2.ToString(Formatting.None);
    		return NewOrder(pOrderObj2,9);
    	}
    	return 0;
    }
    #endregion
    
    #region OCO
    
    /// <summary>
    /// Works like Place_Fut_BothStop, with three differences. The second leg may take another side
    /// from ocoSide2, and MSG in both JSON objects gets the OCO id appended. A zero ProfitPrice or
    /// StopPrice falls back to that leg's own price as AlertPrice.
    /// </summary>
    public int Place_Fut_OCO(OrderParam sparam)
    {
			TCTradeWrapperAPILib.NOPFutOpt pOrderObj = GetFutOrderObject(sparam);
			if (pOrderObj == null){
				return 0;
			}
			
			string uid = string.Format("{0:ddHHmmssfff}",DateTime.Now);
			pOrderObj.OrderType = 2;
			if (sparam.price == 0) {
  			pOrderObj.TimeInForce = 2;
				pOrderObj.Price = sparam.ProfitPrice+"";
  			pOrderObj.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};",uid,sparam.ocoTradePrice);
			} else {
  			pOrderObj.TimeInForce = 1;
				// Example: price 15000 with ProfitPrice 0 gives AlertPrice=15000 in ExtCommands.
				if (sparam.ProfitPrice > 0) {
					pOrderObj.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};",uid,sparam.ocoTradePrice,sparam.ProfitPrice);
				} else {
					pOrderObj.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};",uid,sparam.ocoTradePrice,sparam.price);
				}
			}

			// If MSG is absent, concatenating null with the id leaves just the id. Otherwise the
			// id is appended, e.g. "Long" with id "07090503042" becomes "Long07090503042".
			sparam.UserKey2["MSG"] = sparam.UserKey2["MSG"]+uid;
			sparam.UserKey2["OCOUID"] = uid;
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
		
    	if (NewOrder(pOrderObj,9) == 1) {
    		TCTradeWrapperAPILib.NOPFutOpt pOrderObj2 = GetFutOrderObject(sparam);
				// Only the values 1 or 2 override the side. Any other value keeps the sparam.Side
				// copied by the builder.
				if (sparam.ocoSide2 > 0 && sparam.ocoSide2 < 3){
					pOrderObj2.Side = sparam.ocoSide2;		//多倉保護單為2（賣出）；空倉保護單為1（買進）；
				}
				
				if (sparam.ocoPrice2 == 0) {
					pOrderObj2.TimeInForce = 2;
					pOrderObj2.Price = sparam.StopPrice+"";
  				pOrderObj2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};",uid,sparam.ocoTradePrice);
				} else {
					pOrderObj2.TimeInForce = 1;
					pOrderObj2.Price = sparam.ocoPrice2+"";
					if (sparam.StopPrice > 0) {
						pOrderObj2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};",uid,sparam.ocoTradePrice,sparam.StopPrice);
					} else {
						pOrderObj2.ExtCommands = string.Format("LimitLocal;OCOID={0};TradePrice={1};AlertPrice={2};",uid,sparam.ocoTradePrice,sparam.ocoPrice2);
					}
				}

				pOrderObj2.OrderType = 2;
				sparam.ocoUserKey2["MSG"] = sparam.ocoUserKey2["MSG"]+uid;
				sparam.ocoUserKey2["OCOUID"] = uid;
				pOrderObj2.UserKey2 = sparam.ocoUserKey2.ToString(Formatting.None);
    		return NewOrder(pOrderObj2,9);
    	}
    	return 0;
    }
    #endregion
    
    #region OCO之外單式
    
		/// <summary>
		/// Plain futures order: price 0 sends a market IOC order, and any other price a limit ROD
		/// order.
		/// </summary>
		public int Place_Fut_BuySell(OrderParam sparam)
    {
			TCTradeWrapperAPILib.NOPFutOpt pOrderObj = GetFutOrderObject(sparam);
			if (pOrderObj == null){
				return 0;
			}
			
			if (sparam.price == 0) {
  			pOrderObj.OrderType = 1;
  			pOrderObj.TimeInForce = 2;
			} else {
  			pOrderObj.OrderType = 2;
  			pOrderObj.TimeInForce = 1;
			}
			
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
    	return NewOrder(pOrderObj,9);
    }
    #endregion
    
    #region 自行建立
    
		/// <summary>
		/// Passes type 1 to the builder, so OrderType, TimeInForce, PositionEffect, ExtCommands and
		/// StopPrice all come straight from sparam. Nothing is adjusted here.
		/// </summary>
		public int Place_Fut_Custom(OrderParam sparam)
    {
    	TCTradeWrapperAPILib.NOPFutOpt pOrderObj;
    	if (sparam.Symbol.IndexOf(".O.")>0) {
		    pOrderObj = GetOptOrderObject(sparam,1);		//非買權賣權
				if (pOrderObj == null){
					return 0;
				}
				pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
	    	return NewOrder(pOrderObj,10);
    	}
		    	
			pOrderObj = GetFutOrderObject(sparam,1);		//非買權賣權
			if (pOrderObj == null){
				return 0;
			}
			pOrderObj.UserKey2 = sparam.UserKey2.ToString(Formatting.None);
    	return NewOrder(pOrderObj,9);
    }
    #endregion
		
		/// <summary>
		/// Uses TradeWrapperAPI whenever it is set, regardless of isWrapper, and otherwise falls
		/// back to TradeAPI. Exceptions are logged with their stack trace and reported as 0, the
		/// same value used for rejected parameters.
		/// </summary>
		private int NewOrder(Object OrderObj, int symbolType) {
			int r = 0;
			try{
				if (TradeWrapperAPI != null) {
					r = TradeWrapperAPI.NewOrder(symbolType, OrderObj);
				} else if (isWrapper == false || TradeAPI != null) {
					r = TradeAPI.NewOrder(symbolType, OrderObj);
				}
			}catch(Exception e) {
				Func.SystemLogger(Define.LogStatus.Error, this, e.StackTrace);
			}
			
			return r;
    }
		
		/// <summary>
		/// sp, pp and ts are forwarded followed by a constant 1, and the API is picked by isWrapper
		/// alone. Exceptions are logged and yield 0.
		/// </summary>
		private int NewOCOProtectOrder(Object OrderObj, int symbolType,long sp,long pp,int ts) {
			int r=0;
			try{
				r = isWrapper ? TradeWrapperAPI.NewOCOProtectOrder(symbolType, OrderObj,sp,pp,ts,1) : TradeAPI.NewOCOProtectOrder(symbolType, OrderObj,sp,pp,ts,1);
			} catch(Exception e) {
				Func.SystemLogger(Define.LogStatus.Error, this, e.StackTrace);
			}
			return r;
    }
    #region 正常單式
    /// <summary>
    /// 設定期貨委託物件屬性值
    /// </summary>
    /// <param name="sparam">根據期貨購鍵值對傳參</param>
    /// <param name="type">0.完整設定 1.不設定權選最後四項</param>
    /// <returns>委託物件，參數不足時為null</returns>
    private TCTradeWrapperAPILib.NOPFutOpt GetFutOrderObject(OrderParam sparam, int type = 0)
    {
    	// Returns null for a non-positive quantity or an empty symbol, broker or account. Callers
    	// turn that null into a return of 0.
    	if (sparam.OrderQty<=0 || sparam.Symbol == "" || sparam.BrokerID == "" || sparam.Account == "") {
    		return null;
    	}

    	TCTradeWrapperAPILib.NOPFutOpt pOrderObj = new TCTradeWrapperAPILib.NOPFutOpt();        

			pOrderObj.Symbol = sparam.Symbol;
			pOrderObj.BrokerID  = sparam.BrokerID;
			pOrderObj.Account = sparam.Account;
			pOrderObj.Price = sparam.price+"";
			pOrderObj.OrderQty = sparam.OrderQty;
			pOrderObj.Strategy = sparam.Strategy;
			pOrderObj.UserKey1 = Member.MemberID;
			// Every caller in this class overwrites this with the serialized JSON before sending.
			pOrderObj.UserKey2 = I4Framework.Func.GetResource("App.Name").ToString();
			pOrderObj.Side = sparam.Side;

			// Type 0 sets only PositionEffect 4 and leaves order type, time in force, ExtCommands
			// and stop price to the caller. Type 1 copies all of them from sparam.
			if (type == 0) {
				pOrderObj.PositionEffect = 4;		//買賣權等略過不設定
			} else {
				pOrderObj.OrderType = sparam.OrderType;		//1市價單，2限價單，3市價停損，4限價停損單
				pOrderObj.TimeInForce = sparam.TimeInForce;		//1（ROD ），2（IOC），3（FOK），4（GTC）
				pOrderObj.PositionEffect = sparam.PositionEffect;	//倉別(0新倉，1平倉)
				pOrderObj.ExtCommands = sparam.ExtCommands;	//"LimitLocal;" 本都限價單設定
				pOrderObj.StopPrice = sparam.StopPrice+"";
			}
    	return pOrderObj;
    }
    
    /// <summary>
    /// 設定選擇權委託物件屬性值
    /// </summary>
    /// <param name="sparam">根據選擇權鍵值對傳參</param>
    /// <param name="type">0.完整設定 1.不設定權選最後四項</param>
    /// <returns>委託物件，參數不足時為null</returns>
    private TCTradeWrapperAPILib.NOPFutOpt GetOptOrderObject(OrderParam sparam, int type = 0)
    {
    	// Same checks and fields as GetFutOrderObject. The two builders differ only in which
    	// callers use them.
    	if (sparam.OrderQty<=0 || sparam.Symbol == "" || sparam.BrokerID == "" || sparam.Account == "") {
    		return null;
    	}

    	TCTradeWrapperAPILib.NOPFutOpt pOrderObj = new TCTradeWrapperAPILib.NOPFutOpt();        

			pOrderObj.Symbol = sparam.Symbol;
			pOrderObj.BrokerID  = sparam.BrokerID;
			pOrderObj.Account = sparam.Account;
			pOrderObj.Price = sparam.price+"";
			pOrderObj.OrderQty = sparam.OrderQty;
			pOrderObj.Strategy = sparam.Strategy;
			pOrderObj.UserKey1 = Member.MemberID;
			pOrderObj.UserKey2 = I4Framework.Func.GetResource("App.Name").ToString();
			pOrderObj.Side = sparam.Side;
			
			if (type == 0) {
				pOrderObj.PositionEffect = 4;
			} else {
				pOrderObj.OrderType = sparam.OrderType;		//1市價單，2限價單，3市價停損，4限價停損單
				pOrderObj.TimeInForce = sparam.TimeInForce;		//1（ROD ），2（IOC），3（FOK）
				pOrderObj.PositionEffect = sparam.PositionEffect;	//倉別(0新倉，1平倉)
				pOrderObj.ExtCommands = sparam.ExtCommands;	//"LimitLocal;" 本都限價單設定
				pOrderObj.StopPrice = sparam.StopPrice+"";
			}
    	return pOrderObj;
    }
    #endregion
  }
}
