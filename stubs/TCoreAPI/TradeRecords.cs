// Stands in for the broker's trade API records and enums (COM library TCTradeWrapperAPILib): plain classes filled by CTCTradeAPIEx.
using System;
using System.Collections.Generic;

namespace TCTradeWrapperAPILib
{
	public class RecordBase
	{
		internal Dictionary<string, string> Items = new Dictionary<string, string>();
		public string GetItemData(string key) => Items.TryGetValue(key, out var v) ? v : GetType().GetField(key)?.GetValue(this)?.ToString() ?? "";
	}

	public class NOPStock
	{
		public string BrokerID = "", Account = "", Symbol = "", Price = "0", StopPrice = "0", ChasePrice = "", UserKey1 = "", UserKey2 = "", UserKey3 = "", ExtCommands = "", Strategy = "", Exchange = "", Security = "";
		public int Side, OrderQty, OrderType, TimeInForce, Synthetic;
	}
	public class NOPFutOpt : NOPStock
	{
		public string TouchPrice = "", TouchCondition = "", GroupID = "";
		public int PositionEffect, SlicedType, DiscloseQty, GroupType, TouchField;
	}
	public class NOPReplaceOrder
	{
		public string ReportID = "";
		public int ReplaceExecType, OrderQty;
		public long Price, StopPrice;
	}

	public class RPTExecutionReport : RecordBase
	{
		public string ReportID = "", OrderID = "", Symbol = "", Account = "", BrokerID = "", Strategy = "", UserKey1 = "", UserKey2 = "", UserKey3 = "", OrderResult = "", TouchCondition = "", TrailingAmount = "", CallPut = "", Group = "", ExecTypeText = "";
		public int ExecType, Side, OrderType, TimeInForce, PositionEffect, OrderQty, CumQty, LeavesQty, OriginalQty, ErrorCode, TransactDate, TransactTime, SubOrdersCount, FilledOrdersCount;
		public long Price, AvgPrice, StopPrice, StrikePrice;
		public string GetSubOrderReportID(int i) => "";
		public string GetFilledOrderReportID(int i) => i < FilledOrdersCount ? ReportID + "-" + (i + 1) : "";
	}
	public class RPTExecutionReportClass : RPTExecutionReport { }
	public class RptFilledOrder : RecordBase
	{
		public string ReportID = "", OrderID = "", Symbol = "", UserKey1 = "", CallPut = "";
		public int MatchedQty, TransactDate, TransactTime, Side, PositionEffect;
		public long MatchedPrice, StrikePrice;
	}
	public class RPTReports
	{
		internal List<string> IDs = new List<string>();
		public int Count => IDs.Count;
		public string GetReportID(int i) => IDs[i];
	}
	public class RPTReportsClass : RPTReports { }

	public class ADIAccount : RecordBase
	{
		public string Account = "", AccountName = "", BrokerID = "", BrokerName = "", LoginID = "", AccountType = "";
		public int Status;
		public string GetStringItem(string key) => GetItemData(key);
		string[] Subs => GetItemData("SubAccounts").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		public int GetSubAccountCount() => Subs.Length;
		public string GetSubAccountData(int i) => Subs[i];
	}
	public class ADIAccountClass : ADIAccount { }
	public class ADIMargin : RecordBase
	{
		public string Account = "", AccountName = "", BrokerID = "", LoginID = "", CurrencyToClient = "", CurrencyToSystem = "";
		public long BeginningBalance, EndingBalance, PreCredit, PreMortgage, Mortgage, Deposit, Withdraw, GrossPL, OpenTradeEquity, Commissions, CurrMargin, FrozenMargin, FrozenCommission, FrozenCash, Credit, ExcessEquity, ReserveBalance, WithdrawQuota, PreMargin, OptionPremium, CashIn, DeliveryMargin, TotalEquity;
	}
	public class ADIMarginClass : ADIMargin { }
	public class ADIPosition : RecordBase
	{
		public string Account = "", AccountName = "", BrokerID = "", Symbol = "", SymbolA = "", SymbolB = "", CallPut = "", CurrencyToSystem = "", Security = "", Month = "";
		public int Side, Quantity, TodayLongQty, TodayShortQty, YdLongQty, YdShortQty, SumLongQty, SumShortQty, OpenVolume, CloseVolume, TransactTime, LongFrozen, ShortFrozen, StrikeFrozen, AbandonFrozen, CombPosition, CombLongFrozen, CombShortFrozen, Covered, WorkingLong, WorkingShort, Lock_ExecFrozen, LongAvailable, ShortAvailable, TdBuyQty, TdSellQty, TdTotalQty;
		public long AvgPrice, LongAvgPrice, ShortAvgPrice, OpenPrice, StrikePrice, SettlementPrice, PrevSettlementPrice, UnrealizedPL, UsedMargin, Commission, LongFrozenAmount, ShortFrozenAmount, PositionCost, OpenCost, OpenAmount, CloseAmount, CloseProfitByDate, CloseProfitByTrade, PreMargin, FrozenCash, CashIn, StrikeFrozenAmount;
	}
	public class ADIPositionClass : ADIPosition { }
	public class ADIFutureClosedPosition : RecordBase
	{
		public string Account = "", AccountName = "", BrokerID = "", BrokerName = "", Symbol = "", OrderID = "", OrgOrderID = "";
		public int Side, CloseQuantity, OpenDate, TradingDay, TransactDate, TransactTime;
		public long ClosePrice, OpenPrice, CloseProfitByDate, CloseProfitByTrade, Fee, Tax;
	}
	public class ADIFutureClosedPositionClass : ADIFutureClosedPosition { }
	public class ADIExerciseStatus : RecordBase { }
	public class ADIExerciseStatusClass : ADIExerciseStatus { }

	public delegate void _DCTCTradeAPIEvents_OnAccountUpdateEventHandler(int dataType, string accMask, int itemCount);
	public delegate void _DCTCTradeAPIEvents_OnExecutionReportEventHandler(string strReportID);
	public delegate void _DCTCTradeAPIEvents_OnFilledReportEventHandler(string strReportID);

	public static class LocalDef
	{
		public enum enumSide { sideBuy = 1, sideSell = 2 }
		public enum enumExecType { execTrade = 2, execCancel = 10, execCalculated = 11, execReplace = 13 }
	}
	public enum EXEC_TYPE { EXEC_TYPE_REJECTED = 8 }
	public enum BS_DEF { BS_Buy = 1, BS_Sell = 2 }
	public enum NOPOrdType { Market = 1, Limit = 2 }
	public enum NOPTimeInForce { ROD = 1, IOC = 2 }
	public enum ORDER_TYPE { TRAILING_STOP = 5, TRAILING_STOP_LIMIT = 6 }
	public enum TradeType { Stock = 8, Future = 9, Option = 10 }
	public enum TCOpenCloseType { Close = 4 }
	public enum ACCOUNT_DATA_TYPE { ACCOUNT_DATA_TYPE_ACCOUNT = 1, ACCOUNT_DATA_TYPE_GROUP_ACCOUNT = 2, ACCOUNT_DATA_TYPE_MARGIN = 5, ACCOUNT_DATA_TYPE_POSITION = 6, ACCOUNT_DATA_TYPE_REALTIME_POSITION = 7, ACCOUNT_DATA_TYPE_EXERCISE_STATUS = 8, ACCOUNT_DATA_TYPE_FUTURE_CLOSED = 9 }
	public enum QueryAccountData { OdrPosition = 6 }
	public enum REPORT_TYPE { REPORT_TYPE_ORDER = 0 }
}
