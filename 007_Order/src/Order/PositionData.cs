/*
 * Holds one row of a position report as a bindable WPF object. The constructor copies many broker
 * fields into backing fields, then derives several values: available quantity, button state,
 * underlying and month from the symbol, position and open cost, and the option exercise and
 * countdown indicators. Most properties raise PropertyChanged through Notify only when the value
 * really changes, and many setters cascade: Qty, Side and AvgPrice recompute costs and market
 * value, DayPL and Commission recompute NetPL, and PositionCost refreshes the percentage columns.
 * CalcMarketValue feeds CalcMVO, which totals the market value of shown "TC.O." positions in
 * Common.positionDatas per broker-account and currency, caches the result in Common.m_dict_AccMVO
 * and messages account windows when it changes. The Sort_ properties turn display strings into
 * decimals and yield 0 for null or unparseable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace Order
{
    /// <summary>
    /// Each ordinary setter has the same shape: return when the value is equal, write the backing
    /// field, then Notify. That equality check keeps a repeated feed value from raising change
    /// events or starting the recalculation chains that some setters run.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {
        #region 連動性 UI 介面背景Ex 產品損益月份

        /// <summary>
        /// Non-generic table, so its keys and values are untyped objects and readers must cast what
        /// they take out.
        /// </summary>
        public System.Collections.Hashtable hash_reportid_qty = new System.Collections.Hashtable();

        #endregion

        #region 選單

        #region 是否過濾 Symbol 倉位

        /// <summary>
        /// Backing flag for IsFilter. The constructor writes it directly as false, so building a
        /// row neither touches the shared filter list nor sends a message.
        /// </summary>
        private bool _IsFilter;
        /// <summary>
        /// Keeps Common.list_filter_position_symbol in step with this row. True adds Symbol once,
        /// because the Contains check prevents duplicates, and false removes it. Setting the
        /// current value again returns early, so neither the list nor the broadcast is touched.
        /// </summary>
        public bool IsFilter
        {
            get
            {
                return this._IsFilter;
            }
            set
            {
                if (this._IsFilter == value)
                    return;
                this._IsFilter = value;
                this.Notify("IsFilter");

                if (_IsFilter)
                {
                    if (!Common.list_filter_position_symbol.Contains(this.Symbol))
                        Common.list_filter_position_symbol.Add(this.Symbol);
                }
                else
                {
                    if (Common.list_filter_position_symbol.Contains(this.Symbol))
                        Common.list_filter_position_symbol.Remove(this.Symbol);
                }

                // The broadcast goes out after the shared list has been updated, so windows
                // reacting to OrderManager_FilterPositionSymbol see the new membership. The
                // payload is null, which means receivers have to read the list itself.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Window_All, null, "OrderManager_FilterPositionSymbol");
            }
        }

        private bool _IsAnalysis;
        public bool IsAnalysis
        {
            get
            {
                return this._IsAnalysis;
            }
            set
            {
                if (this._IsAnalysis == value)
                    return;
                this._IsAnalysis = value;
                this.Notify("IsAnalysis");
            }
        }

        private bool _EnableAnalysis;
        public bool EnableAnalysis
        {
            get
            {
                return this._EnableAnalysis;
            }
            set
            {
                if (this._EnableAnalysis == value)
                    return;
                this._EnableAnalysis = value;
                this.Notify("EnableAnalysis");
            }
        }

        /// <summary>
        /// Starts false in the constructor. Each real change broadcasts OrderManager_SetFilter to
        /// all windows with an empty-string payload, so the message carries no expanded state and
        /// receivers must query it.
        /// </summary>
        private bool _IsExpand;
        public bool IsExpand
        {
            get
            {
                return this._IsExpand;
            }
            set
            {
                if (this._IsExpand == value)
                    return;
                this._IsExpand = value;
                this.Notify("IsExpand");

                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Window_All, "", "OrderManager_SetFilter");
            }
        }
        #endregion

        #region Exercise 小計
        /// <summary>
        /// Four exercise indicators, of which UpdateExerciseVisibility makes exactly one Visible
        /// when it evaluates an option row. It shows 1 or 2 when the row is in the money (long or
        /// not) and 3 or 4 otherwise. The constructor collapses all four first, so rows it never
        /// evaluates keep them hidden.
        /// </summary>
        private Visibility _ExerciseVisibility1;
        public Visibility ExerciseVisibility1
        {
            get
            {
                return this._ExerciseVisibility1;
            }
            set
            {
                if (this._ExerciseVisibility1 == value)
                    return;
                this._ExerciseVisibility1 = value;
                this.Notify("ExerciseVisibility1");
            }
        }

        private Visibility _ExerciseVisibility2;
        public Visibility ExerciseVisibility2
        {
            get
            {
                return this._ExerciseVisibility2;
            }
            set
            {
                if (this._ExerciseVisibility2 == value)
                    return;
                this._ExerciseVisibility2 = value;
                this.Notify("ExerciseVisibility2");
            }
        }

        private Visibility _ExerciseVisibility3;
        public Visibility ExerciseVisibility3
        {
            get
            {
                return this._ExerciseVisibility3;
            }
            set
            {
                if (this._ExerciseVisibility3 == value)
                    return;
                this._ExerciseVisibility3 = value;
                this.Notify("ExerciseVisibility3");
            }
        }

        private Visibility _ExerciseVisibility4;
        public Visibility ExerciseVisibility4
        {
            get
            {
                return this._ExerciseVisibility4;
            }
            set
            {
                if (this._ExerciseVisibility4 == value)
                    return;
                this._ExerciseVisibility4 = value;
                this.Notify("ExerciseVisibility4");
            }
        }

        /// <summary>
        /// Made Visible by UpdateExerciseVisibility only when 1 to 7 days are left until EndDate.
        /// It stays collapsed for expired dates and for dates that fail to parse.
        /// </summary>
        private Visibility _TimeCloseVisibility;
        public Visibility TimeCloseVisibility
        {
            get
            {
                return this._TimeCloseVisibility;
            }
            set
            {
                if (this._TimeCloseVisibility == value)
                    return;
                this._TimeCloseVisibility = value;
                this.Notify("TimeCloseVisibility");
            }
        }
        #endregion

        #region 清算交易所代碼

        private string _SecurityName;
        public string SecurityName
        {
            get
            {
                return this._SecurityName;
            }
            set
            {
                if (this._SecurityName == value)
                    return;
                this._SecurityName = value;
                this.Notify("SecurityName");
            }
        }

        #endregion

        #region 剩餘天數

        /// <summary>
        /// Day count set by UpdateExerciseVisibility from EndDate. Today is counted as one day, so
        /// an EndDate equal to today gives 1 and the day after today gives 2.
        /// </summary>
        private int _LeftDay;
        public int LeftDay
        {
            get
            {
                return this._LeftDay;
            }
            set
            {
                if (this._LeftDay == value)
                    return;
                this._LeftDay = value;
                this.Notify("LeftDay");
            }
        }

        /// <summary>
        /// Built on every read from a localized resource, with fallback text "Left Day: ", followed
        /// by the raw _LeftDay number, for example "Left Day: 4". The setter discards writes.
        /// </summary>
        public string LeftDayString
        {
            get
            {
                return ((I4Framework.Func.GetResource("PositionReport.k46", "Left Day: ").ToString())) + this._LeftDay;

            }
            set
            {

            }
        }

        #endregion

        #region 凍結數量

        private int _FrozenAmount;
        /// <summary>
        /// Frozen quantity. AvailableAmount is computed from it on each read, so the setter also
        /// raises AvailableAmount to make bound views fetch the new difference.
        /// </summary>
        public int FrozenAmount
        {
            get
            {
                return this._FrozenAmount;
            }
            set
            {
                if (this._FrozenAmount == value)
                    return;
                this._FrozenAmount = value;

                this.Notify("FrozenAmount");
                this.Notify("AvailableAmount");
            }
        }

        /// <summary>
        /// Cache for the last computed available amount. The getter overwrites it on every read,
        /// and writes through the empty setter are discarded.
        /// </summary>
        private int _AvailableAmount;
        public int AvailableAmount
        {
            get
            {
                // Available equals |Qty| minus |FrozenAmount|, negated for side 2. For example,
                // Qty 10 and frozen 3 give 7 on side 1 and -7 on side 2. Taking absolute values
                // first makes the result's sign depend only on Side, not on how Qty or the frozen
                // amount were signed.
                _AvailableAmount = Math.Abs(this.Qty) - Math.Abs(this._FrozenAmount);

                if (this.Side == 2)
                {
                    _AvailableAmount = -_AvailableAmount;
                }

                // Reading this property changes state for symbols starting with "TC.S.": BtnEnable
                // becomes true only while the amount is positive. A side-2 row, which always
                // yields zero or less, or a fully frozen row therefore disables the button
                // whenever a binding reads this value.
                if (Symbol.StartsWith("TC.S."))
                {
                    if (_AvailableAmount > 0)
                        BtnEnable = true;
                    else
                        BtnEnable = false;
                }

                return this._AvailableAmount;
            }
            set
            {

            }
        }     

        #endregion

        #region 期权买方多头持仓冻结
        /// <summary>
        /// From here to OptionStyle the properties are plain bindable values filled once by the
        /// constructor. Their setters only compare, store and notify. The one exception is
        /// OpenCost, which CalcOpenCost writes and the OpenPL setter reads.
        /// </summary>
        private int _LongFrozen;
        public int LongFrozen
        {
            get
            {
                return this._LongFrozen;
            }
            set
            {
                if (this._LongFrozen == value)
                    return;
                this._LongFrozen = value;
                this.Notify("LongFrozen");
            }
        }
        #endregion

        #region 期权买方空头持仓冻结
        private int _ShortFrozen;
        public int ShortFrozen
        {
            get
            {
                return this._ShortFrozen;
            }
            set
            {
                if (this._ShortFrozen == value)
                    return;
                this._ShortFrozen = value;
                this.Notify("ShortFrozen");
            }
        }
        #endregion

        #region 多方冻结金额
        private int _LongFrozenAmount;
        public int LongFrozenAmount
        {
            get
            {
                return this._LongFrozenAmount;
            }
            set
            {
                if (this._LongFrozenAmount == value)
                    return;
                this._LongFrozenAmount = value;
                this.Notify("LongFrozenAmount");
            }
        }
        #endregion

        #region 空方冻结金额
        private int _ShortFrozenAmount;
        public int ShortFrozenAmount
        {
            get
            {
                return this._ShortFrozenAmount;
            }
            set
            {
                if (this._ShortFrozenAmount == value)
                    return;
                this._ShortFrozenAmount = value;
                this.Notify("ShortFrozenAmount");
            }
        }
        #endregion

        #region 今日成交合约数多
        private int _OpenVolume;
        public int OpenVolume
        {
            get
            {
                return this._OpenVolume;
            }
            set
            {
                if (this._OpenVolume == value)
                    return;
                this._OpenVolume = value;
                this.Notify("OpenVolume");
            }
        }
        #endregion

        #region 今日平仓合约数多
        private int _CloseVolume;
        public int CloseVolume
        {
            get
            {
                return this._CloseVolume;
            }
            set
            {
                if (this._CloseVolume == value)
                    return;
                this._CloseVolume = value;
                this.Notify("CloseVolume");
            }
        }
        #endregion

        #region 成交金额
        /// <summary>
        /// Amounts in this group arrive as strings and are stored exactly as given; nothing in this
        /// class parses or reformats them.
        /// </summary>
        private string _OpenAmount;
        public string OpenAmount
        {
            get
            {
                return this._OpenAmount;
            }
            set
            {
                if (this._OpenAmount == value)
                    return;
                this._OpenAmount = value;
                this.Notify("OpenAmount");
            }
        }
        #endregion

        #region 平仓金额
        private string _CloseAmount;
        public string CloseAmount
        {
            get
            {
                return this._CloseAmount;
            }
            set
            {
                if (this._CloseAmount == value)
                    return;
                this._CloseAmount = value;
                this.Notify("CloseAmount");
            }
        }
        #endregion

        #region 開倉成本
        /// <summary>
        /// Holds the formatted total from CalcOpenCost: "N" text, or "-" when no point value is
        /// available. The constructor's opencost argument is replaced by that call at the end of
        /// construction unless the call throws. The OpenPL setter parses this text back when
        /// computing OpenPLPercent.
        /// </summary>
        private string _OpenCost;
        public string OpenCost
        {
            get
            {
                return this._OpenCost;
            }
            set
            {
                if (this._OpenCost == value)
                    return;
                this._OpenCost = value;
                this.Notify("OpenCost");
            }
        }
        #endregion

        #region 			盯市平仓盈亏
        private string _CloseProfitByDate;
        public string CloseProfitByDate
        {
            get
            {
                return this._CloseProfitByDate;
            }
            set
            {
                if (this._CloseProfitByDate == value)
                    return;
                this._CloseProfitByDate = value;
                this.Notify("CloseProfitByDate");
            }
        }
        #endregion

        #region 逐笔平仓盈亏
        private string _CloseProfitByTrade;
        public string CloseProfitByTrade
        {
            get
            {
                return this._CloseProfitByTrade;
            }
            set
            {
                if (this._CloseProfitByTrade == value)
                    return;
                this._CloseProfitByTrade = value;
                this.Notify("CloseProfitByTrade");
            }
        }
        #endregion

        #region 			上次占用的保证金
        private string _PreMargin;
        public string PreMargin
        {
            get
            {
                return this._PreMargin;
            }
            set
            {
                if (this._PreMargin == value)
                    return;
                this._PreMargin = value;
                this.Notify("PreMargin");
            }
        }
        #endregion

        #region 			多头冻结的资金
        private string _FrozenCash;
        public string FrozenCash
        {
            get
            {
                return this._FrozenCash;
            }
            set
            {
                if (this._FrozenCash == value)
                    return;
                this._FrozenCash = value;
                this.Notify("FrozenCash");
            }
        }
        #endregion

        #region 权利金收支
        private string _CashIn;
        public string CashIn
        {
            get
            {
                return this._CashIn;
            }
            set
            {
                if (this._CashIn == value)
                    return;
                this._CashIn = value;
                this.Notify("CashIn");
            }
        }
        #endregion

        #region 			执行冻结的合约数目
        private int _StrikeFrozen;
        public int StrikeFrozen
        {
            get
            {
                return this._StrikeFrozen;
            }
            set
            {
                if (this._StrikeFrozen == value)
                    return;
                this._StrikeFrozen = value;
                this.Notify("StrikeFrozen");
            }
        }
        #endregion

        #region 			执行冻结的金额
        private string _StrikeFrozenAmount;
        public string StrikeFrozenAmount
        {
            get
            {
                return this._StrikeFrozenAmount;
            }
            set
            {
                if (this._StrikeFrozenAmount == value)
                    return;
                this._StrikeFrozenAmount = value;
                this.Notify("StrikeFrozenAmount");
            }
        }
        #endregion

        #region 			放弃执行冻结的合约数目
        private int _AbandonFrozen;
        public int AbandonFrozen
        {
            get
            {
                return this._AbandonFrozen;
            }
            set
            {
                if (this._AbandonFrozen == value)
                    return;
                this._AbandonFrozen = value;
                this.Notify("AbandonFrozen");
            }
        }
        #endregion

        #region 组合成交形成的持仓
        private int _CombPosition;
        public int CombPosition
        {
            get
            {
                return this._CombPosition;
            }
            set
            {
                if (this._CombPosition == value)
                    return;
                this._CombPosition = value;
                this.Notify("CombPosition");
            }
        }
        #endregion

        #region 组合多头冻结的合约数
        private int _CombLongFrozen;
        public int CombLongFrozen
        {
            get
            {
                return this._CombLongFrozen;
            }
            set
            {
                if (this._CombLongFrozen == value)
                    return;
                this._CombLongFrozen = value;
                this.Notify("CombLongFrozen");
            }
        }
        #endregion

        #region 组合空头冻结的合约数
        private int _CombShortFrozen;
        public int CombShortFrozen
        {
            get
            {
                return this._CombShortFrozen;
            }
            set
            {
                if (this._CombShortFrozen == value)
                    return;
                this._CombShortFrozen = value;
                this.Notify("CombShortFrozen");
            }
        }
        #endregion

        #region 备兑冻结
        private int _Covered;
        public int Covered
        {
            get
            {
                return this._Covered;
            }
            set
            {
                if (this._Covered == value)
                    return;
                this._Covered = value;
                this.Notify("Covered");
            }
        }
        #endregion

        #region 今多軍(合約數為單位)
        /// <summary>
        /// The four today/yesterday long and short counts are stored as passed to the constructor.
        /// Unlike SumLongQty and SumShortQty, none of them affects QtyString, BtnEnable or the
        /// calculations.
        /// </summary>
        private int _TodayLongQty;
        public int TodayLongQty
        {
            get
            {
                return this._TodayLongQty;
            }
            set
            {
                if (this._TodayLongQty == value)
                    return;
                this._TodayLongQty = value;
                this.Notify("TodayLongQty");
            }
        }
        #endregion

        #region 今空軍(合約數為單位)
        private int _TodayShortQty;
        public int TodayShortQty
        {
            get
            {
                return this._TodayShortQty;
            }
            set
            {
                if (this._TodayShortQty == value)
                    return;
                this._TodayShortQty = value;
                this.Notify("TodayShortQty");
            }
        }
        #endregion

        #region 昨多軍(合約數為單位)
        private int _YdLongQty;
        public int YdLongQty
        {
            get
            {
                return this._YdLongQty;
            }
            set
            {
                if (this._YdLongQty == value)
                    return;
                this._YdLongQty = value;
                this.Notify("YdLongQty");
            }
        }
        #endregion

        #region 昨空軍(合約數為單位)
        private int _YdShortQty;
        public int YdShortQty
        {
            get
            {
                return this._YdShortQty;
            }
            set
            {
                if (this._YdShortQty == value)
                    return;
                this._YdShortQty = value;
                this.Notify("YdShortQty");
            }
        }
        #endregion

        #region 多方均價
        /// <summary>
        /// Average prices per direction are kept as the text supplied; only the scaled AvgPrice
        /// feeds CalcPositionCost.
        /// </summary>
        private string _LongAvgPrice;
        public string LongAvgPrice
        {
            get
            {
                return this._LongAvgPrice;
            }
            set
            {
                if (this._LongAvgPrice == value)
                    return;
                this._LongAvgPrice = value;
                this.Notify("LongAvgPrice");
            }
        }
        #endregion

        #region 空方均價
        private string _ShortAvgPrice;
        public string ShortAvgPrice
        {
            get
            {
                return this._ShortAvgPrice;
            }
            set
            {
                if (this._ShortAvgPrice == value)
                    return;
                this._ShortAvgPrice = value;
                this.Notify("ShortAvgPrice");
            }
        }
        #endregion

        #region 可清多單量
        /// <summary>
        /// Stored as passed in; no calculation in this class reads these working quantities.
        /// </summary>
        private int _WorkingLong;
        public int WorkingLong
        {
            get
            {
                return this._WorkingLong;
            }
            set
            {
                if (this._WorkingLong == value)
                    return;
                this._WorkingLong = value;
                this.Notify("WorkingLong");
            }
        }
        #endregion

        #region 可清空單量
        private int _WorkingShort;
        public int WorkingShort
        {
            get
            {
                return this._WorkingShort;
            }
            set
            {
                if (this._WorkingShort == value)
                    return;
                this._WorkingShort = value;
                this.Notify("WorkingShort");
            }
        }
        #endregion

        #region 時間
        private string _Time;
        public string Time
        {
            get
            {
                return this._Time;
            }
            set
            {
                if (this._Time == value)
                    return;
                this._Time = value;
                this.Notify("Time");
            }
        }
        #endregion

        #region 執行凍結
        private int _Lock_ExecFrozen;
        public int Lock_ExecFrozen
        {
            get
            {
                return this._Lock_ExecFrozen;
            }
            set
            {
                if (this._Lock_ExecFrozen == value)
                    return;
                this._Lock_ExecFrozen = value;
                this.Notify("Lock_ExecFrozen");
            }
        }
        #endregion

        #region 最大多單
        /// <summary>
        /// Maximum long and short quantities are kept for display only and do not limit
        /// AvailableAmount, which is computed from Qty and FrozenAmount.
        /// </summary>
        private int _LongAvailable;
        public int LongAvailable
        {
            get
            {
                return this._LongAvailable;
            }
            set
            {
                if (this._LongAvailable == value)
                    return;
                this._LongAvailable = value;
                this.Notify("LongAvailable");
            }
        }
        #endregion

        #region 最大空單
        private int _ShortAvailable;
        public int ShortAvailable
        {
            get
            {
                return this._ShortAvailable;
            }
            set
            {
                if (this._ShortAvailable == value)
                    return;
                this._ShortAvailable = value;
                this.Notify("ShortAvailable");
            }
        }
        #endregion

        #region 多頭現貨數量
        private int _TodayBuyQty;
        public int TodayBuyQty
        {
            get
            {
                return this._TodayBuyQty;
            }
            set
            {
                if (this._TodayBuyQty == value)
                    return;
                this._TodayBuyQty = value;
                this.Notify("TodayBuyQty");
            }
        }
        #endregion

        #region 空頭現貨數量
        private int _TodaySellQty;
        public int TodaySellQty
        {
            get
            {
                return this._TodaySellQty;
            }
            set
            {
                if (this._TodaySellQty == value)
                    return;
                this._TodaySellQty = value;
                this.Notify("TodaySellQty");
            }
        }
        #endregion

        #region 現貨總數量
        private int _TodayTotalQty;
        public int TodayTotalQty
        {
            get
            {
                return this._TodayTotalQty;
            }
            set
            {
                if (this._TodayTotalQty == value)
                    return;
                this._TodayTotalQty = value;
                this.Notify("TodayTotalQty");
            }
        }
        #endregion

        #region 	OptionStyle(真實Call Put)
        /// <summary>
        /// The constructor always starts this at "0", whatever arguments it receives; only later
        /// sets change it.
        /// </summary>
        private string _OptionStyle;
        public string OptionStyle
        {
            get
            {
                return this._OptionStyle;
            }
            set
            {
                if (this._OptionStyle == value)
                    return;
                this._OptionStyle = value;
                this.Notify("OptionStyle");
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// side is numeric text ("1" or "2" elsewhere in this class) parsed with Int32.Parse, so
        /// non-numeric text throws out of the constructor. avgprice is a scaled long that
        /// CalcPositionCost divides by 10^10. A day_pl of Int64.MinValue becomes 0. symbol must not
        /// be null, because StartsWith is called on it before any null check.
        /// </summary>
        public PositionData(string account, string product, string side, int qty, int tqty, int yqty, int sumlongqty, int sumshortqty,
                            long avgprice, string longavgprice, string shortavgprice, decimal day_pl, string brokerid, string symbol, string currencytosystem, string accountname,
                            string usedmargin, string commission,
                            string strikeprice, string callput, string settlementprice, string prevsettlementprice,
                            string uid, string strategyno, string groupprice, int groupqty, bool isdetail, 
                            int frozenamount, int longfrozen, int shortfrozen, 
                            int longfrozenamount, int shortfrozenamount, 
                            int openvolume, int closevolume,
                            string positioncost, string opencost, string openamount, string closeamount,
                            string closeprofitbydate, string closeprofitbytrade, string premargin, string frozencash, string cashin,
                            int strikefrozen, string strikefrozenamount, int abandonfrozen,
                            int combposition, int comblongfrozen, int combshortfrozen, int covered,
                            int todaylongqty, int todayshortqty, int ydlongqty, int ydshortqty,
                            int workinglong, int workingshort,
                            string time, int lockexecfrozen, int longavailable, int shortavailable,
                            int todaybuyqty, int todaysellqty, int todaytotalqty, string openprice
           )
        {
            // The generic object slot refers back to the row itself, so code that holds the row
            // only as dataobj reaches this same instance.
            this.dataobj = this;

            // Assigned through the property, so it notifies, but no handler can be subscribed yet
            // and only the value "" matters.
            this.Future = "";

            // Backing fields are written directly instead of through setters. The Qty, Side and
            // AvgPrice setters would run CalcPositionCost, CalcOpenCost and CalcMarketValue,
            // including an account-total broadcast, before Symbol and the other inputs are
            // assigned. The explicit calls near the end run once every input is in place.
            this._Account = account;
            this._Product = product;
            this._LongShort = side;
            this._Qty = qty;
            this._TQty = tqty;
            this._YQty = yqty;
            this._SumLongQty = sumlongqty;
            this._SumShortQty = sumshortqty;
            this._AvgPrice = avgprice;
            _LongAvgPrice = longavgprice;
            _ShortAvgPrice = shortavgprice;
            this._AccountName = accountname;
            this._UsedMargin = usedmargin;
            this._Commission = commission;

            this._StrikePrice = strikeprice;
            this._CallPut = callput;
            this._SettlementPrice = settlementprice;
            this._PrevSettlementPrice = prevsettlementprice;

            this._FrozenAmount = frozenamount;
            this._LongFrozen = longfrozen;
            this._ShortFrozen = shortfrozen;
            this._LongFrozenAmount = longfrozenamount;
            this._ShortFrozenAmount = shortfrozenamount;
            this._OpenVolume = openvolume;
            this._CloseVolume = closevolume;
            // This value only lasts until CalcPositionCost below overwrites it with the computed
            // cost, unless that call throws.
            this._PositionCost = positioncost;
            this._OpenCost = opencost;
            this._OpenAmount = openamount;
            this._CloseAmount = closeamount;

            this._CloseProfitByDate = closeprofitbydate;
            this._CloseProfitByTrade = closeprofitbytrade;

            this._PreMargin = premargin;
            this._FrozenCash= frozencash;
            this._CashIn = cashin;
            this._StrikeFrozen= strikefrozen;
            this._StrikeFrozenAmount = strikefrozenamount;
            this._AbandonFrozen = abandonfrozen;
            this._CombPosition = combposition;
            this._CombLongFrozen = comblongfrozen;
            this._CombShortFrozen = combshortfrozen;
            this._Covered = covered;
            this._TodayLongQty = todaylongqty;
            this._TodayShortQty = todayshortqty;
            this._YdLongQty = ydlongqty;
            this._YdShortQty = ydshortqty;
            this._WorkingLong = workinglong;
            this._WorkingShort = workingshort;
            this._Time = time;
            this._Lock_ExecFrozen = lockexecfrozen;
            this._LongAvailable = longavailable;
            this._ShortAvailable = shortavailable;
            this._TodayBuyQty = todaybuyqty;
            this._TodaySellQty = todaysellqty;
            this._TodayTotalQty = todaytotalqty;
            this._OpenPrice = openprice;

            this._OptionStyle = "0";

            this._ProductName = "";

            // Computes the initial available quantity in decimal before casting back to int, for
            // example qty -5 and frozenamount 2 give 3. Math.Abs on an int throws
            // OverflowException for Int32.MinValue; the catch logs the message and stack trace and
            // leaves _AvailableAmount at 0.
            try
            {
                decimal decQty = (decimal)Math.Abs(this._Qty);
                decimal decFrozenAmount = Math.Abs((decimal)this._FrozenAmount);
                this._AvailableAmount = (int)(decQty - decFrozenAmount);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

            if (this.Side == 2)
            {
                this._AvailableAmount = -this._AvailableAmount;
            }

            // Side is parsed from the same string that backs LongShort, so side 1 corresponds to
            // the Buy label and side 2 to the Sell label.
            this._Side = Int32.Parse(side);
            this._IsExpand = false;
            this._IsDetail = isdetail;

            // Summary rows, which are not detail rows, get a visible expander. Detail rows use
            // Hidden, which in WPF keeps the space the expander would occupy, unlike Collapsed.
            if (!this._IsDetail)
            {
                this._ExpanderVisibility = Visibility.Visible;
            }
            else
            {
                this._ExpanderVisibility = Visibility.Hidden;
            }

            this._UID = uid;
            this._StrategyNo = strategyno;
            this._GroupPrice = groupprice;
            this._GroupQty = groupqty;

            // An empty StrategyNo gives an empty Strategy. Any other value is turned into a name
            // once, here, by ToggleButtons.GetStrategyName; later StrategyNo changes do not
            // refresh Strategy.
            if (this._StrategyNo != "")
                this._Strategy = ToggleButtons.GetStrategyName(this._StrategyNo);
            else
                this._Strategy = "";

            this._Symbol = symbol;

            // Int64.MinValue is the "no value" marker and is shown as zero profit. The same marker
            // in AvgPrice makes AvgPriceString empty and CalcPositionCost produce "-".
            if (day_pl == Int64.MinValue)
                this._DayPL = 0;
            else
                this._DayPL = day_pl;

            this._BrokerID = brokerid;

            // Sets the initial button state. "TC.S." symbols need a positive available amount, and
            // every other symbol needs a nonzero long or short total. For example, long 0 and
            // short 3 enable it, while both 0 disable it.
            if (this._Symbol.StartsWith("TC.S."))
            {
                if (this._AvailableAmount > 0)
                    this._BtnEnable = true;
                else
                    this._BtnEnable = false;
            }
            else
            {
                if (this._SumLongQty != 0 || this._SumShortQty != 0)
                    this._BtnEnable = true;
                else
                    this._BtnEnable = false;
            }

            this._CurrencyToSystem = currencytosystem;

            // Menu flags start off and IsShow starts on, so a new row counts in CalcMVO totals
            // until it is hidden.
            this._IsAnalysis = false;
            this._EnableAnalysis = false;
            this._IsFilter = false;
            this._ColorPositionCost = 0;
            this._IsShow = true;

            // Underlying and Month are the fourth and fifth dot-separated parts of the symbol:
            // "TC.O.A.B.C" gives Underlying "B" and Month "C". With fewer parts the fields stay
            // null.
            if (symbol != null && symbol != "")
            {
                string[] strSymbol = symbol.Split('.');

                if (strSymbol.Length >= 4)
                {
                    this._Underlying = strSymbol[3];
                }

                if (strSymbol.Length >= 5)
                {
                    this._Month = strSymbol[4];
                }
            }


            // Both costs are computed only after Symbol, Side, Qty, AvgPrice and OpenPrice are
            // set, because both methods read them and look up the instrument's point value by
            // Symbol. CalcMarketValue is not called here, so MarketValue stays null until a price,
            // quantity, side or visibility change triggers it.
            CalcPositionCost();
            CalcOpenCost();

            // Everything is collapsed first because UpdateExerciseVisibility returns at once for
            // symbols that don't start with "TC.O.", leaving these values as the final state.
            this._ExerciseVisibility1 = Visibility.Collapsed;
            this._ExerciseVisibility2 = Visibility.Collapsed;
            this._ExerciseVisibility3 = Visibility.Collapsed;
            this._ExerciseVisibility4 = Visibility.Collapsed;
            this._TimeCloseVisibility = Visibility.Collapsed;

            // EndDate and FutureTradingPrice are still null at this point.
            // Convert.ToDateTime(null) yields DateTime.MinValue, so the day count is negative and
            // the countdown stays collapsed. The zero future price puts a "C" or "P" option into
            // the not-in-the-money branch until real prices arrive.
            UpdateExerciseVisibility();
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Single multicast delegate holding all subscribers; add and remove replace it atomically
        /// instead of locking.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: combine the handler with the delegate last observed and install
            // the result only if the field still holds that observed delegate. If another thread
            // changed it in between, CompareExchange returns the newer delegate and the loop
            // retries from it, so concurrent subscriptions are not lost.
            add
            {
                PropertyChangedEventHandler expected;
                PropertyChangedEventHandler observed = this.propertyChanged;
                do
                {
                    expected = observed;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)System.Delegate.Combine(expected, value);
                    observed = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, updated, expected);
                }
                while (observed != expected);
            }
            // Uses the same compare-and-swap retry as add, but with Delegate.Remove. Removing a
            // handler that was never subscribed leaves the delegate unchanged and ends after one
            // pass.
            remove
            {
                PropertyChangedEventHandler expected;
                PropertyChangedEventHandler observed = this.propertyChanged;
                do
                {
                    expected = observed;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)System.Delegate.Remove(expected, value);
                    observed = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, updated, expected);
                }
                while (observed != expected);
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name. Setters pass their own name and often the
        /// names of derived views, such as string forms, Sort_ forms, Liquidation and
        /// AvailableAmount, so bindings re-read those too. Nothing is raised while no handler is
        /// subscribed, which is why setter calls made during construction have no visible effect.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.propertyChanged != null)
            {
                this.propertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion

        #region 計算

        /// <summary>
        /// Totals option market value for one "BrokerID-Account" key, per margin-row currency, and
        /// publishes changes. For each matching MarginData row it chooses a currency, sums that
        /// account's eligible positions converted into it, and stores the sum in
        /// Common.m_dict_AccMVO under broker_acc + "-" + currency.
        /// </summary>
        private void CalcMVO(string broker_acc)
        {
            try
            {
                // Counted first because the summing rule below depends on whether the account has
                // one margin row or several.
                int accountCount = 0;
                foreach (MarginData margin in Common.marginData)
                {
                    if (margin.BrokerID + "-" + margin.Account == broker_acc)
                        accountCount++;
                }

                foreach (MarginData margin in Common.marginData)
                {
                    if (margin.BrokerID + "-" + margin.Account != broker_acc)
                        continue;

                    // Reset for each margin row, so each currency gets its own total. A row that
                    // fails the condition below stores and publishes 0 for its key.
                    decimal totalValue = 0;
                    // CurrencyToSystem is preferred; an empty value falls back to the row's client
                    // currency.
                    string currency = margin.CurrencyToSystem;
                    if (currency == "")
                        currency = margin.CurrencyToClient;

                    // With one margin row the total is always summed. With several, only a row
                    // whose client currency equals Common.BaseCurrencyString gets a summed value,
                    // and the others keep 0.
                    if (accountCount <= 1 || margin.CurrencyToClient == Common.BaseCurrencyString)
                    {
                        // ToList iterates over a copy, so rows added to or removed from
                        // Common.positionDatas during the loop do not break the enumeration.
                        foreach (PositionData position in Common.positionDatas.ToList())
                        {
                            // Only positions whose symbol starts with "TC.O." and that belong to
                            // the same broker-account count; flat rows, with both totals zero, and
                            // hidden rows are skipped.
                            if (!position.Symbol.StartsWith("TC.O.") || position.BrokerID + "-" + position.Account != broker_acc)
                                continue;

                            if (position.SumLongQty == 0 && position.SumShortQty == 0)
                                continue;

                            if (!position.IsShow)
                                continue;

                            // MarketValue is "N" text such as "12,500.00". TryParse accepts the
                            // group separators, while "-" or null parse to 0, so unpriced rows add
                            // nothing.
                            decimal value = 0;
                            decimal.TryParse(position.MarketValue, out value);

                            // The rate is looked up as "FROM/TO" text, for example "USD/EUR" for a
                            // USD position summed into EUR, and applied only when the currencies
                            // differ. If the rate does not parse, the value is added unconverted.
                            string rate = TCoreAPI.Util.GetCurrencyExchangeRate(position.CurrencyToClient + "/" + currency);
                            if (currency != position.CurrencyToClient)
                            {
                                decimal dRate = 0;
                                if (decimal.TryParse(rate, out dRate))
                                    value *= dRate;
                            }

                            totalValue += value;
                        }
                    }

                    // Example: broker "B", account "7" and currency "USD" give the key "B-7-USD".
                    string key = broker_acc + "-" + currency;

                    // Only a new key or a different total updates the cache and sends a message,
                    // so repeated recalculations with unchanged prices stay silent.
                    bool changed = true;
                    if (Common.m_dict_AccMVO.ContainsKey(key))
                        changed = Common.m_dict_AccMVO[key] != totalValue;

                    if (changed)
                    {
                        Common.m_dict_AccMVO[key] = totalValue;

                        // The payload lists the cache key, the total as text and the
                        // broker-account, in that order.
                        List<string> message = new List<string>();
                        message.Add(key);
                        message.Add(totalValue.ToString());
                        message.Add(broker_acc);

                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Window_Account, message, "OrderManager_ChangeAccountMVO");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged here, without the exception message.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Market value is price × point value × Qty, negated for side 2, and 0 while the row is
        /// hidden. The price is TradingPrice, falling back to ReferencePrice when the trade price
        /// is missing, unparseable or not positive. For example, TradingPrice "12.5", point value
        /// 50, Qty 4 and side 2 give "-2,500.00". The account total is then refreshed with CalcMVO.
        /// </summary>
        public void CalcMarketValue()
        {
            try
            {
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(this.Symbol);
                decimal pointValue = 0;
                decimal marketValue = 0;

                // Without a parseable point value, MarketValue becomes "-" and CalcMVO is not run,
                // so the account total keeps its previous value.
                if (decimal.TryParse(info.PointValue, out pointValue))
                {
                    // A hidden row keeps marketValue at 0. CalcMVO skips hidden rows anyway, so
                    // the zero only affects this row's own display.
                    if (this.IsShow)
                    {
                        decimal price = 0;
                        decimal.TryParse(this.TradingPrice, out price);

                        if (price <= 0)
                            decimal.TryParse(this.ReferencePrice, out price);

                        marketValue = price * pointValue * this.Qty;
                    }

                    if (this.Side == 2)
                        marketValue = -marketValue;

                    // The value is converted to double before formatting; "N" uses the current
                    // culture's group separator and two decimals.
                    this.MarketValue = ((double)marketValue).ToString("N");

                    CalcMVO(this.BrokerID + "-" + this.Account);
                }
                else
                {
                    this.MarketValue = "-";
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// AvgPrice is a scaled integer: dividing by 10^10 turns 1234500000000 into 123.45. The
        /// cost is avg price × signed qty × point value, where side 1 keeps Qty and any other side
        /// negates it. For example, 123.45 × 2 × 50 gives "12,345.00" on side 1 and "-12,345.00" on
        /// side 2.
        /// </summary>
        public void CalcPositionCost()
        {
            try
            {
                decimal avgPrice = (decimal)this.AvgPrice / 10000000000m;

                // A negative average, which includes the Int64.MinValue marker, gives "-" instead
                // of a cost.
                if (avgPrice >= 0)
                {
                    decimal pointValue = 0;
                    string strPointValue = TCoreAPI.Util.GetInstrumentInfo(this.Symbol).PointValue;

                    if (decimal.TryParse(strPointValue, out pointValue))
                    {
                        int qty = this.Side == 1 ? this.Qty : -this.Qty;
                        this.PositionCost = (avgPrice * qty * pointValue).ToString("N");

                        // The "N" text is parsed back to choose the color; the default Number
                        // style accepts group separators such as "12,345.00". The color is 1 for
                        // positive and 2 for negative, and stays unchanged when the cost is zero.
                        decimal cost = decimal.Parse(this.PositionCost);
                        if (cost > 0)
                            this.ColorPositionCost = 1;
                        else if (cost < 0)
                            this.ColorPositionCost = 2;
                    }
                    else
                    {
                        this.PositionCost = "-";
                    }
                }
                else
                {
                    this.PositionCost = "-";
                }

                // Side colors are set even when the cost is "-". ColorSide is 3 for side 1 and 4
                // otherwise, and ColorQty is 1, 2 or 0 for side 1, side 2 or any other value.
                this.ColorSide = this.Side == 1 ? 3 : 4;

                if (this.Side == 1)
                    this.ColorQty = 1;
                else if (this.Side == 2)
                    this.ColorQty = 2;
                else
                    this.ColorQty = 0;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Uses the same formula as CalcPositionCost, but the OpenPrice text is used unscaled. For
        /// example, "100", Qty 3, point value 10 and side 2 give "-3,000.00". An unparseable
        /// OpenPrice becomes 0 and yields "0.00" rather than "-". ColorOpenCost follows the sign
        /// and is left as is at zero.
        /// </summary>
        public void CalcOpenCost()
        {
            try
            {
                decimal openPrice = 0;
                decimal.TryParse(this.OpenPrice, out openPrice);

                if (openPrice >= 0)
                {
                    decimal pointValue = 0;
                    string strPointValue = TCoreAPI.Util.GetInstrumentInfo(this.Symbol).PointValue;

                    if (decimal.TryParse(strPointValue, out pointValue))
                    {
                        int qty = this.Side == 1 ? this.Qty : -this.Qty;
                        this.OpenCost = (openPrice * qty * pointValue).ToString("N");

                        decimal cost = decimal.Parse(this.OpenCost);
                        if (cost > 0)
                            this.ColorOpenCost = 1;
                        else if (cost < 0)
                            this.ColorOpenCost = 2;
                    }
                    else
                    {
                        this.OpenCost = "-";
                    }
                }
                else
                {
                    this.OpenCost = "-";
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.StackTrace });
            }
        }

        /// <summary>
        /// Only for "TC.O." symbols: derives the day countdown from EndDate, and which exercise
        /// indicator to show from the future price compared with StrikePrice. Runs from the
        /// constructor and whenever EndDate or FutureTradingPrice changes.
        /// </summary>
        private void UpdateExerciseVisibility()
        {
            if (!this.Symbol.StartsWith("TC.O."))
                return;

            int leftDay = -1;

            try
            {
                // Formatting now as a date string and parsing it back gives today at midnight, so
                // the subtraction below counts whole days.
                DateTime today = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                DateTime endDate = Convert.ToDateTime(this.EndDate);
                // The +1 counts today: with EndDate three days ahead, Days is 3 and leftDay is 4.
                // A parse failure is swallowed, which leaves leftDay at -1 and LeftDay unchanged.
                leftDay = endDate.Subtract(today).Days + 1;
                this.LeftDay = leftDay;
            }
            catch (Exception)
            {
            }

            // A countdown of 1 to 7 shows the indicator. Dates already past, which give 0 or less,
            // and the -1 failure value hide it.
            if (leftDay > 0 && leftDay <= 7)
                this.TimeCloseVisibility = Visibility.Visible;
            else
                this.TimeCloseVisibility = Visibility.Collapsed;

            decimal futurePrice = 0;
            decimal strikePrice = 0;
            decimal.TryParse(this.FutureTradingPrice, out futurePrice);
            decimal.TryParse(this.StrikePrice, out strikePrice);

            // A call is in the money when the future price is above the strike, and a put when it
            // is below; for example, strike 100 and future 105 put a call in the money. A zero or
            // unparseable price on either side counts as not in the money. CallPut is matched
            // case-sensitively, so any value other than "C" or "P" returns here without touching
            // the indicators or ValueType.
            bool inTheMoney;
            if (futurePrice == 0 || strikePrice == 0)
                inTheMoney = false;
            else if (this.CallPut == "C")
                inTheMoney = futurePrice > strikePrice;
            else if (this.CallPut == "P")
                inTheMoney = futurePrice < strikePrice;
            else
                return;

            // Any long total makes the row count as long, even when it also holds a short total.
            bool isLong = this.SumLongQty > 0;

            // ValueType records the branch: 1 when in the money and 2 otherwise. Indicator 1 or 3
            // is shown for long rows and 2 or 4 for the rest, and the other three are collapsed.
            if (inTheMoney)
            {
                this.ValueType = 1;
                this.ExerciseVisibility3 = Visibility.Collapsed;
                this.ExerciseVisibility4 = Visibility.Collapsed;
                this.ExerciseVisibility1 = isLong ? Visibility.Visible : Visibility.Collapsed;
                this.ExerciseVisibility2 = isLong ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                this.ValueType = 2;
                this.ExerciseVisibility1 = Visibility.Collapsed;
                this.ExerciseVisibility2 = Visibility.Collapsed;
                this.ExerciseVisibility3 = isLong ? Visibility.Visible : Visibility.Collapsed;
                this.ExerciseVisibility4 = isLong ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        #endregion

        #region 連動UI 顯示區域

        /// <summary>
        /// Always empty; the setter discards writes.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        private bool _IsShow;
        /// <summary>
        /// Turning visibility off zeroes this row's market value and removes it from CalcMVO
        /// totals. A change in either direction recomputes market value and, through it, the
        /// account total.
        /// </summary>
        public bool IsShow
        {
            get
            {
                return this._IsShow;
            }
            set
            {
                if (this._IsShow == value)
                    return;
                this._IsShow = value;
                this.Notify("IsShow");

                CalcMarketValue();
            }
        }
        #endregion

        #region 倉位報表顯示欄位

        private string _Account;
        /// <summary>
        /// The setter raises "ShowAccount" rather than "Account", so only bindings to ShowAccount
        /// are told to refresh.
        /// </summary>
        public string Account
        {
            get
            {
                return this._Account;
            }
            set
            {
                if (this._Account == value)
                    return;
                this._Account = value;
                this.Notify("ShowAccount");
            }
        }

        private string _AccountName;
        /// <summary>
        /// Also raises "ShowAccount", although ShowAccount returns the account id rather than this
        /// name.
        /// </summary>
        public string AccountName
        {
            get
            {
                return this._AccountName;
            }
            set
            {
                if (this._AccountName == value)
                    return;
                this._AccountName = value;
                this.Notify("ShowAccount");
            }
        }

        public string ShowAccount
        {
            get
            {
                return this._Account;
            }
            set
            {
            }
        }

        private string _Product;
        public string Product
        {
            get
            {
                return this._Product;
            }
            set
            {
                if (this._Product == value)
                    return;
                this._Product = value;
                this.Notify("Product");
            }
        }

        private string _ProductName;
        public string ProductName
        {
            get
            {
                return this._ProductName;
            }
            set
            {
                if (this._ProductName == value)
                    return;
                this._ProductName = value;
                this.Notify("ProductName");
            }
        }

        /// <summary>
        /// Filled in the constructor from the fourth dot-separated part of the symbol.
        /// </summary>
        private string _Underlying;
        public string Underlying
        {
            get
            {
                return this._Underlying;
            }
            set
            {
                if (this._Underlying == value)
                    return;
                this._Underlying = value;
                this.Notify("Underlying");
            }
        }

        private string _LongShort;
        /// <summary>
        /// The getter turns the stored code into a localized label: "1" gives the Buy text followed
        /// by a full-width space, "2" gives a full-width space followed by the Sell text, and any
        /// other code shows empty. The setter stores the raw code and does not change Side.
        /// </summary>
        public string LongShort
        {
            get
            {
                if (this._LongShort == "1")
                    return I4Framework.Func.GetResource("TradeReport.k49", "Buy").ToString() + "　";
                else if (this._LongShort == "2")
                    return "　" + I4Framework.Func.GetResource("TradeReport.k50", "Sell").ToString();
                else
                    return "";
            }
            set
            {
                if (this._LongShort == value)
                    return;
                this._LongShort = value;
                this.Notify("LongShort");
            }
        }

        private int _SumLongQty;
        /// <summary>
        /// Raises its string form and QtyString/Sort_QtyString, which are computed from long minus
        /// short totals. For symbols not starting with "TC.S.", a positive total enables the
        /// button. This setter never disables it.
        /// </summary>
        public int SumLongQty
        {
            get
            {
                return this._SumLongQty;
            }
            set
            {
                if (this._SumLongQty == value)
                    return;
                this._SumLongQty = value;
                this.Notify("SumLongQty");
                this.Notify("SumLongQtyString");

                this.Notify("QtyString");
                this.Notify("Sort_QtyString");

                if (!Symbol.StartsWith("TC.S."))
                {
                    if (this._SumLongQty > 0)
                        this.BtnEnable = true;
                }
            }
        }

        public string SumLongQtyString
        {
            get
            {
                return this._SumLongQty.ToString();
            }
            set
            {

            }
        }

        private int _SumShortQty;
        /// <summary>
        /// Mirrors SumLongQty: notifies the same derived views and, for symbols that don't start
        /// with "TC.S.", enables the button when the short total becomes positive.
        /// </summary>
        public int SumShortQty
        {
            get
            {
                return this._SumShortQty;
            }
            set
            {
                if (this._SumShortQty == value)
                    return;
                this._SumShortQty = value;
                this.Notify("SumShortQty");
                this.Notify("SumShortQtyString");

                this.Notify("QtyString");
                this.Notify("Sort_QtyString");

                if (!Symbol.StartsWith("TC.S."))
                {
                    if (this._SumShortQty > 0)
                        this.BtnEnable = true;
                }
            }
        }

        public string SumShortQtyString
        {
            get
            {
                return this._SumShortQty.ToString();
            }
            set
            {

            }
        }

        private int _TQty;
        /// <summary>
        /// Raises both the string and decimal views so sorted and displayed columns refresh
        /// together.
        /// </summary>
        public int TQty
        {
            get
            {
                return this._TQty;
            }
            set
            {
                if (this._TQty == value)
                    return;
                this._TQty = value;

                this.Notify("TQty");
                this.Notify("TQtyString");
                this.Notify("Sort_TQtyString");
            }
        }

        public string TQtyString
        {
            get
            {
                return this._TQty.ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// Decimal view of TQtyString: "%" is stripped before parsing, and null or unparseable text
        /// yields 0. The other Sort_ properties below follow the same pattern.
        /// </summary>
        public decimal Sort_TQtyString
        {
            get
            {
                decimal TQtyString = 0;
                decimal.TryParse(this.TQtyString == null ? "" : this.TQtyString.Replace("%", ""), out TQtyString);
                return TQtyString;
            }
            set
            {

            }
        }

        private int _YQty;
        public int YQty
        {
            get
            {
                return this._YQty;
            }
            set
            {
                if (this._YQty == value)
                    return;
                this._YQty = value;

                this.Notify("YQty");
                this.Notify("YQtyString");
                this.Notify("Sort_YQtyString");
            }
        }

        public string YQtyString
        {
            get
            {
                return this._YQty.ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// Same parsing as Sort_TQtyString, applied to YQtyString.
        /// </summary>
        public decimal Sort_YQtyString
        {
            get
            {
                decimal YQtyString = 0;
                decimal.TryParse(this.YQtyString == null ? "" : this.YQtyString.Replace("%", ""), out YQtyString);
                return YQtyString;
            }
            set
            {

            }
        }

        private int _Qty;
        /// <summary>
        /// Quantity drives AvailableAmount and all three calculations. A change therefore
        /// recomputes position cost, open cost and market value, and the last of these also
        /// refreshes the account total.
        /// </summary>
        public int Qty
        {
            get
            {
                return this._Qty;
            }
            set
            {
                if (this._Qty == value)
                    return;
                this._Qty = value;

                this.Notify("Qty");
                this.Notify("AvailableAmount");

                CalcPositionCost();
                CalcOpenCost();
                CalcMarketValue();
            }
        }

        /// <summary>
        /// Shows the net of the long and short totals, not Qty itself, except that Qty 0 always
        /// shows "0". For example, Qty 7 with long 5 and short 2 shows "3".
        /// </summary>
        public string QtyString
        {
            get
            {
                if (this.Qty == 0)
                    return "0";
                else
                    return (this.SumLongQty - this.SumShortQty).ToString();
            }
            set
            {

            }
        }

        /// <summary>
        /// Parses QtyString, so it sorts by the net total and never sees "%" in practice.
        /// </summary>
        public decimal Sort_QtyString
        {
            get
            {
                decimal QtyString = 0;
                decimal.TryParse(this.QtyString == null ? "" : this.QtyString.Replace("%", ""), out QtyString);
                return QtyString;
            }
            set
            {

            }
        }

        private long _AvgPrice;
        /// <summary>
        /// Scaled long price; each change recomputes PositionCost and notifies Sort_AvgPrice.
        /// </summary>
        public long AvgPrice
        {
            get
            {
                return this._AvgPrice;
            }
            set
            {
                if (this._AvgPrice == value)
                    return;
                this._AvgPrice = value;

                this.Notify("AvgPrice");
                this.Notify("Sort_AvgPrice");

                CalcPositionCost();
            }
        }

        /// <summary>
        /// Int64.MinValue is the no-price marker and shows as empty. Any other value is formatted
        /// for this Symbol by TCoreAPI.Util.ConvertToDisplay.
        /// </summary>
        public string AvgPriceString
        {
            get
            {
                if (this._AvgPrice != Int64.MinValue)
                    return TCoreAPI.Util.ConvertToDisplay(Symbol, this._AvgPrice);
                else
                    return "";
            }
            set
            {

            }
        }

        /// <summary>
        /// Returns the raw scaled value. Because the scale is the same for every row, ordering by
        /// it matches ordering by the real price.
        /// </summary>
        public decimal Sort_AvgPrice
        {
            get
            {
                return (decimal)this._AvgPrice;
            }
            set
            {

            }
        }

        private string _OpenPL;
        /// <summary>
        /// Also derives OpenPLPercent, because that percentage depends only on OpenPL and OpenCost.
        /// </summary>
        public string OpenPL
        {
            get
            {
                return this._OpenPL;
            }
            set
            {
                if (this._OpenPL == value)
                    return;
                this._OpenPL = value;

                this.Notify("OpenPL");
                this.Notify("Sort_OpenPL");

                // The placeholders "-" or "" make the percentage "-".
                if (this._OpenPL == "-" || this._OpenPL == "")
                {
                    this.OpenPLPercent = "-";
                    return;
                }

                decimal dOpenPL = 0;

                decimal.TryParse(this._OpenPL, out dOpenPL);

                decimal dOpenCost = 0;

                decimal.TryParse(this.OpenCost, out dOpenCost);

                // A zero or unparseable OpenCost gives "0%" instead of dividing by zero.
                if (dOpenCost == 0)
                {
                    this.OpenPLPercent = "0%";
                    return;
                }

                // Divides by the absolute open cost so the percentage keeps the profit's sign even
                // for side-2 (negative) costs. For example, OpenPL 250 on OpenCost "-10,000.00"
                // gives "2.50%".
                this.OpenPLPercent = string.Format("{0:F2}%", ((dOpenPL / Math.Abs(dOpenCost)) * 100));
            }
        }

        public decimal Sort_OpenPL
        {
            get
            {
                decimal OpenPL = 0;
                decimal.TryParse(this.OpenPL == null ? "" : this.OpenPL.Replace("%", ""), out OpenPL);
                return OpenPL;
            }
            set
            {

            }
        }

        private string _OpenPLPercent;
        public string OpenPLPercent
        {
            get
            {
                return this._OpenPLPercent;
            }
            set
            {
                if (this._OpenPLPercent == value)
                    return;
                this._OpenPLPercent = value;

                this.Notify("OpenPLPercent");
                this.Notify("Sort_OpenPLPercent");
            }
        }

        public decimal Sort_OpenPLPercent
        {
            get
            {
                decimal OpenPLPercent = 0;
                decimal.TryParse(this.OpenPLPercent == null ? "" : this.OpenPLPercent.Replace("%", ""), out OpenPLPercent);
                return OpenPLPercent;
            }
            set
            {

            }
        }

        private decimal _DayPL;
        /// <summary>
        /// Each change rebuilds NetPL and DayPLPercent from the new value.
        /// </summary>
        public decimal DayPL
        {
            get
            {
                return this._DayPL;
            }
            set
            {
                if (this._DayPL == value)
                    return;
                this._DayPL = value;

                this.Notify("DayPL");
                this.Notify("DayPLString");
                this.Notify("Sort_DayPL");

                // NetPL is DayPL minus Commission, with Commission counted as 0 when unparseable.
                // For example, DayPL 1200 and Commission "200" give "1,000.00". Assigning NetPL
                // runs its setter, which recolors it and computes NetPLPercent.
                decimal dCommission = 0;
                decimal.TryParse(this.Commission, out dCommission);
                this.NetPL = (this._DayPL - dCommission).ToString("N");

                decimal dPositionCost = 0;
                decimal.TryParse(this.PositionCost, out dPositionCost);

                // A zero or unparseable PositionCost gives "0%". Otherwise DayPL is divided by
                // |PositionCost|: 1200 on "-50,000.00" gives "2.40%".
                if (dPositionCost == 0)
                {
                    this.DayPLPercent = "0%";
                    return;
                }

                this.DayPLPercent = string.Format("{0:F2}%", ((this._DayPL / Math.Abs(dPositionCost)) * 100));
            }
        }

        /// <summary>
        /// Two-decimal "N" text of DayPL, for example 1234.5 shows as "1,234.50".
        /// </summary>
        public string DayPLString
        {
            get
            {
                return this._DayPL.ToString("N");
            }
            set
            {

            }
        }

        /// <summary>
        /// Returns the decimal directly, with no text parsing.
        /// </summary>
        public decimal Sort_DayPL
        {
            get
            {
                return this.DayPL;
            }
            set
            {

            }
        }

        private string _DayPLPercent;
        public string DayPLPercent
        {
            get
            {
                return this._DayPLPercent;
            }
            set
            {
                if (this._DayPLPercent == value)
                    return;
                this._DayPLPercent = value;
                this.Notify("DayPLPercent");

                this.Notify("Sort_DayPLPercent");
            }
        }

        /// <summary>
        /// Strips "%" so "2.40%" sorts as 2.40.
        /// </summary>
        public decimal Sort_DayPLPercent
        {
            get
            {
                decimal DayPLPercent = 0;
                decimal.TryParse(this.DayPLPercent == null ? "" : this.DayPLPercent.Replace("%", ""), out DayPLPercent);
                return DayPLPercent;
            }
            set
            {

            }
        }

        private string _NetPL;
        /// <summary>
        /// Also sets ColorNetPL and NetPLPercent, since both come from the new NetPL text.
        /// </summary>
        public string NetPL
        {
            get
            {
                return this._NetPL;
            }
            set
            {
                if (this._NetPL == value)
                    return;
                this._NetPL = value;

                this.Notify("NetPL");
                this.Notify("Sort_NetPL");

                decimal dNetPL = 0;

                decimal.TryParse(this._NetPL, out dNetPL);

                // The color follows the parsed sign: 1 for positive, 2 for negative, and 0 for
                // zero or text that does not parse.
                if (dNetPL > 0)
                {
                    this.ColorNetPL = 1;
                }
                else if (dNetPL < 0)
                {
                    this.ColorNetPL = 2;
                }
                else
                {
                    this.ColorNetPL = 0;
                }

                // The placeholders "-" or "" make the percentage "-" and skip the division.
                if (this._NetPL == "-" || this._NetPL == "")
                {
                    this.NetPLPercent = "-";
                    return;
                }

                decimal dPositionCost = 0;

                decimal.TryParse(this.PositionCost, out dPositionCost);

                // A zero or unparseable PositionCost gives "0%". Otherwise NetPL is divided by
                // |PositionCost|: "1,000.00" on "50,000.00" gives "2.00%".
                if (dPositionCost == 0)
                {
                    this.NetPLPercent = "0%";
                    return;
                }

                this.NetPLPercent = string.Format("{0:F2}%", ((dNetPL / Math.Abs(dPositionCost)) * 100));
            }
        }

        /// <summary>
        /// Parses the "N" text, group separators included, so "1,000.00" sorts as 1000.
        /// </summary>
        public decimal Sort_NetPL
        {
            get
            {
                decimal NetPL = 0;
                decimal.TryParse(this.NetPL == null ? "" : this.NetPL.Replace("%", ""), out NetPL);
                return NetPL;
            }
            set
            {

            }
        }

        private string _NetPLPercent;
        public string NetPLPercent
        {
            get
            {
                return this._NetPLPercent;
            }
            set
            {
                if (this._NetPLPercent == value)
                    return;
                this._NetPLPercent = value;

                this.Notify("NetPLPercent");
                this.Notify("Sort_NetPLPercent");
            }
        }

        public decimal Sort_NetPLPercent
        {
            get
            {
                decimal NetPLPercent = 0;
                decimal.TryParse(this.NetPLPercent == null ? "" : this.NetPLPercent.Replace("%", ""), out NetPLPercent);
                return NetPLPercent;
            }
            set
            {

            }
        }

        private bool _BtnEnable;
        /// <summary>
        /// Written from several places: the constructor, the AvailableAmount getter for "TC.S."
        /// symbols, and the SumLongQty/SumShortQty setters for other symbols.
        /// </summary>
        public bool BtnEnable
        {
            get
            {
                return this._BtnEnable;
            }
            set
            {
                if (this._BtnEnable == value)
                    return;
                this._BtnEnable = value;
                this.Notify("BtnEnable");
            }
        }

        private string _BrokerID;
        public string BrokerID
        {
            get
            {
                return this._BrokerID;
            }
            set
            {
                if (this._BrokerID == value)
                    return;
                this._BrokerID = value;
                this.Notify("BrokerID");
            }
        }

        private int _Side;
        /// <summary>
        /// Side sets the sign used by all three calculations, so each one is recomputed when it
        /// changes.
        /// </summary>
        public int Side
        {
            get
            {
                return this._Side;
            }
            set
            {
                if (this._Side == value)
                    return;
                this._Side = value;
                this.Notify("Side");

                CalcPositionCost();
                CalcOpenCost();
                CalcMarketValue();
            }
        }

        private string _Symbol;
        /// <summary>
        /// Used by every calculation for the instrument lookup and for the "TC.S." and "TC.O."
        /// prefix checks.
        /// </summary>
        public string Symbol
        {
            get
            {
                return this._Symbol;
            }
            set
            {
                if (this._Symbol == value)
                    return;
                this._Symbol = value;
                this.Notify("Symbol");
            }
        }

        private string _CurrencyToSystem;
        public string CurrencyToSystem
        {
            get
            {
                return this._CurrencyToSystem;
            }
            set
            {
                if (this._CurrencyToSystem == value)
                    return;
                this._CurrencyToSystem = value;
                this.Notify("CurrencyToSystem");
            }
        }

        private string _PositionCost;
        /// <summary>
        /// Both percentage columns divide by |PositionCost|, so a new cost refreshes DayPLPercent
        /// from DayPL and NetPLPercent from NetPL. "-" parses to 0 and gives "0%".
        /// </summary>
        public string PositionCost
        {
            get
            {
                return this._PositionCost;
            }
            set
            {
                if (this._PositionCost == value)
                    return;
                this._PositionCost = value;
                this.Notify("PositionCost");
                this.Notify("Sort_PositionCost");

                //當持倉成本改變時要做調整

                //持倉損益 10.99%
                decimal dPositionCost = 0;
                decimal.TryParse(this.PositionCost, out dPositionCost);

                if (dPositionCost == 0)
                {
                    this.DayPLPercent = "0%";
                }
                else
                {
                    this.DayPLPercent = string.Format("{0:F2}%", ((this.DayPL / Math.Abs(dPositionCost)) * 100));
                }

                //應平倉損益 : 12.34%
                decimal dNetPL = 0;
                decimal.TryParse(this.NetPL, out dNetPL);

                if (dPositionCost == 0)
                {
                    this.NetPLPercent = "0%";
                    return;
                }

                this.NetPLPercent = string.Format("{0:F2}%", ((dNetPL / Math.Abs(dPositionCost)) * 100));
            }
        }

        public decimal Sort_PositionCost
        {
            get
            {
                decimal PositionCost = 0;
                decimal.TryParse(this.PositionCost == null ? "" : this.PositionCost.Replace("%", ""), out PositionCost);
                return PositionCost;
            }
            set
            {

            }
        }

        private string _TradingPrice;
        /// <summary>
        /// For rows with a strike, sets the intrinsic value: a call gives max(trade - strike, 0)
        /// and a put gives max(strike - trade, 0). For example, strike 100 and trade 103 give
        /// "3.00" for a call and "0.00" for a put. CallPut is lower-cased here, so "c" and "C" both
        /// match.
        /// </summary>
        public string TradingPrice
        {
            get
            {
                return this._TradingPrice;
            }
            set
            {
                if (this._TradingPrice == value)
                    return;
                this._TradingPrice = value;
                this.Notify("TradingPrice");
                this.Notify("Sort_TradingPrice");

                // A null or "-" strike leaves RealValue untouched.
                if (this.StrikePrice != null && this.StrikePrice != "-")
                {
                    decimal TradingPrice = 0;
                    decimal.TryParse(this.TradingPrice, out TradingPrice);
                    decimal StrikePrice = 0;
                    decimal.TryParse(this.StrikePrice, out StrikePrice);

                    if (this.CallPut.ToLower() == "c")
                    {
                        this.RealValue = (Math.Max(TradingPrice - StrikePrice, 0)).ToString("N");
                    }
                    else if (this.CallPut.ToLower() == "p")
                    {
                        this.RealValue = (Math.Max(StrikePrice - TradingPrice, 0)).ToString("N");
                    }
                }
                //計算預估市值

                CalcMarketValue();
            }
        }

        /// <summary>
        /// Parses the price directly; null or unparseable text gives 0.
        /// </summary>
        public decimal Sort_TradingPrice
        {
            get
            {
                decimal TradingPrice = 0;
                decimal.TryParse(this.TradingPrice, out TradingPrice);
                return TradingPrice;
            }
            set
            {

            }
        }

        private string _UpperLimitPrice;
        public string UpperLimitPrice
        {
            get
            {
                return this._UpperLimitPrice;
            }
            set
            {
                if (this._UpperLimitPrice == value)
                    return;
                this._UpperLimitPrice = value;
                this.Notify("UpperLimitPrice");
                this.Notify("Sort_UpperLimitPrice");
            }
        }

        /// <summary>
        /// Limit prices are also inputs to the Mid and Theory colors when they are set.
        /// </summary>
        public decimal Sort_UpperLimitPrice
        {
            get
            {
                decimal UpperLimitPrice = 0;
                decimal.TryParse(this.UpperLimitPrice == null ? "" : this.UpperLimitPrice.Replace("%", ""), out UpperLimitPrice);
                return UpperLimitPrice;
            }
            set
            {

            }
        }

        private string _LowerLimitPrice;
        public string LowerLimitPrice
        {
            get
            {
                return this._LowerLimitPrice;
            }
            set
            {
                if (this._LowerLimitPrice == value)
                    return;
                this._LowerLimitPrice = value;
                this.Notify("LowerLimitPrice");
                this.Notify("Sort_LowerLimitPrice");
            }
        }

        public decimal Sort_LowerLimitPrice
        {
            get
            {
                decimal LowerLimitPrice = 0;
                decimal.TryParse(this.LowerLimitPrice == null ? "" : this.LowerLimitPrice.Replace("%", ""), out LowerLimitPrice);
                return LowerLimitPrice;
            }
            set
            {

            }
        }

        private string _Change;
        public string Change
        {
            get
            {
                return this._Change;
            }
            set
            {
                if (this._Change == value)
                    return;
                this._Change = value;
                this.Notify("Change");
                this.Notify("Sort_Change");
            }
        }

        /// <summary>
        /// Change text may carry "▼" or "▲" marks and "%", and all of them are stripped before
        /// parsing, so "▲1.5" gives 1.5.
        /// </summary>
        public decimal Sort_Change
        {
            get
            {
                decimal Change = 0;
                decimal.TryParse(this.Change == null ? "" : this.Change.Replace("%", "").Replace("▼", "").Replace("▲", ""), out Change);
                return Change;
            }
            set
            {

            }
        }

        private string _MarketValue;
        /// <summary>
        /// Written by CalcMarketValue as "N" text or "-". CalcMVO parses it back for every row of
        /// the account.
        /// </summary>
        public string MarketValue
        {
            get
            {
                return this._MarketValue;
            }
            set
            {
                if (this._MarketValue == value)
                    return;
                this._MarketValue = value;
                this.Notify("MarketValue");
                this.Notify("Sort_MarketValue");
            }
        }

        /// <summary>
        /// Strips "%" and parses "N" text; "-" becomes 0.
        /// </summary>
        public decimal Sort_MarketValue
        {
            get
            {
                decimal MarketValue = 0;
                decimal.TryParse(this.MarketValue == null ? "" : this.MarketValue.Replace("%", ""), out MarketValue);
                return MarketValue;
            }
            set
            {

            }
        }

        private string _Bid;
        /// <summary>
        /// Also raises Liquidation, which shows Bid for side-1 rows.
        /// </summary>
        public string Bid
        {
            get
            {
                return this._Bid;
            }
            set
            {
                if (this._Bid == value)
                    return;
                this._Bid = value;
                this.Notify("Bid");
                this.Notify("Sort_Bid");

                this.Notify("Liquidation");
            }
        }

        public decimal Sort_Bid
        {
            get
            {
                decimal Bid = 0;
                decimal.TryParse(this.Bid == null ? "" : this.Bid.Replace("%", ""), out Bid);
                return Bid;
            }
            set
            {

            }
        }

        private string _Ask;
        /// <summary>
        /// Also raises Liquidation, which shows Ask for rows that are not side 1.
        /// </summary>
        public string Ask
        {
            get
            {
                return this._Ask;
            }
            set
            {
                if (this._Ask == value)
                    return;
                this._Ask = value;
                this.Notify("Ask");
                this.Notify("Sort_Ask");

                this.Notify("Liquidation");
            }
        }

        public decimal Sort_Ask
        {
            get
            {
                decimal Ask = 0;
                decimal.TryParse(this.Ask == null ? "" : this.Ask.Replace("%", ""), out Ask);
                return Ask;
            }
            set
            {

            }
        }

        private string _Mid;
        /// <summary>
        /// The getter ignores _Mid and recomputes from Bid and Ask on every read. For example, Bid
        /// "100" and Ask "101" give "100.5", and an unparseable side counts as 0.
        /// </summary>
        public string Mid
        {
            get
            {
                if (this.Bid != null && this.Ask != null)
                {
                    decimal bid = 0m;
                    decimal ask = 0m;

                    decimal.TryParse(this.Bid, out bid);
                    decimal.TryParse(this.Ask, out ask);

                    string mid = string.Format("{0}", (bid + ask) / 2);

                        #region 顏色

                        // When the reference and limit prices are known, the read also updates
                        // ColorMid. Common.getColorType compares the values after ConvertToTrade
                        // turns them into this instrument's scaled longs.
                        if (mid != null && this.ReferencePrice != null && this.UpperLimitPrice != null && this.LowerLimitPrice != null)
                        {
                            long mid_trade = TCoreAPI.Util.ConvertToTrade(this.Symbol, mid);
                            long ref_trade = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.ReferencePrice);
                            long up_trade = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.UpperLimitPrice);
                            long low_trade = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.LowerLimitPrice);

                            this.ColorMid = Common.getColorType(1, mid_trade, ref_trade, up_trade, low_trade);
                        }

                        #endregion

                    return mid;
                }
                else
                {
                    // With Bid or Ask missing, the column shows empty and its color is reset to 0.
                    this.ColorMid = 0;
                    return "";
                }
            }
            // Stores and notifies, but the getter never reads _Mid, so bindings re-read the
            // computed midpoint.
            set
            {
                if (this._Mid == value)
                    return;
                this._Mid = value;
                this.Notify("Mid");
                this.Notify("Sort_Mid");
            }
        }

        private string _Theory;
        /// <summary>
        /// The color is computed before the notifications, so a view re-reading Theory finds the
        /// matching ColorTheory. All four prices go through ConvertToTrade before
        /// Common.getColorType compares them.
        /// </summary>
        public string Theory
        {
            get
            {
                return this._Theory;
            }
            set
            {
                if (this._Theory == value)
                    return;
                this._Theory = value;

                #region 顏色 

                if (this._Theory != null && this.ReferencePrice != null && this.UpperLimitPrice != null && this.LowerLimitPrice != null)
                {
                    long theory_trade = TCoreAPI.Util.ConvertToTrade(this.Symbol, this._Theory);
                    long ref_trade = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.ReferencePrice);
                    long up_trade = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.UpperLimitPrice);
                    long low_trade = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.LowerLimitPrice);

                    this.ColorTheory = Common.getColorType(1, theory_trade, ref_trade, up_trade, low_trade);
                }

                #endregion

                this.Notify("Theory");
                this.Notify("Sort_Theory");
            }
        }

        public decimal Sort_Theory
        {
            get
            {
                decimal Theory = 0;
                decimal.TryParse(this.Theory == null ? "" : this.Theory.Replace("%", ""), out Theory);
                return Theory;
            }
            set
            {

            }
        }

        private string _Liquidation;
        /// <summary>
        /// The getter shows Bid for side 1 and Ask otherwise; the value stored by the setter is
        /// never returned.
        /// </summary>
        public string Liquidation
        {
            get
            {
                if (this.Side == 1)
                    return this.Bid;
                else
                    return this.Ask;
            }
            set
            {
                if (this._Liquidation == value)
                    return;
                this._Liquidation = value;
                this.Notify("Liquidation");
                this.Notify("Sort_Liquidation");
            }
        }

        private string _RealValue;
        /// <summary>
        /// Written by the TradingPrice setter as "N" text for option rows with a strike.
        /// </summary>
        public string RealValue
        {
            get
            {
                return this._RealValue;
            }
            set
            {
                if (this._RealValue == value)
                    return;
                this._RealValue = value;
                this.Notify("RealValue");
                this.Notify("Sort_RealValue");
            }
        }

        public decimal Sort_RealValue
        {
            get
            {
                decimal RealValue = 0;
                decimal.TryParse(this.RealValue == null ? "" : this.RealValue.Replace("%", ""), out RealValue);
                return RealValue;
            }
            set
            {

            }
        }

        private string _UsedMargin;
        /// <summary>
        /// Margin text as supplied; only its Sort_ view parses it.
        /// </summary>
        public string UsedMargin
        {
            get
            {
                return this._UsedMargin;
            }
            set
            {
                if (this._UsedMargin == value)
                    return;
                this._UsedMargin = value;
                this.Notify("UsedMargin");
                this.Notify("Sort_UsedMargin");
            }
        }

        public decimal Sort_UsedMargin
        {
            get
            {
                decimal UsedMargin = 0;
                decimal.TryParse(this.UsedMargin == null ? "" : this.UsedMargin.Replace("%", ""), out UsedMargin);
                return UsedMargin;
            }
            set
            {

            }
        }

        private string _Commission;
        /// <summary>
        /// NetPL is rebuilt from DayPL minus the new commission, and that setter in turn refreshes
        /// the NetPL color and percentage.
        /// </summary>
        public string Commission
        {
            get
            {
                return this._Commission;
            }
            set
            {
                if (this._Commission == value)
                    return;
                this._Commission = value;
                this.Notify("Commission");
                this.Notify("Sort_Commission");

                //預估平倉損益 = 賣賣權利金 - 手續費
                decimal dCommission = 0;
                decimal.TryParse(this.Commission, out dCommission);
                this.NetPL = (this.DayPL - dCommission).ToString("N");
            }
        }

        public decimal Sort_Commission
        {
            get
            {
                decimal Commission = 0;
                decimal.TryParse(this.Commission == null ? "" : this.Commission.Replace("%", ""), out Commission);
                return Commission;
            }
            set
            {

            }
        }

        private string _Future;
        /// <summary>
        /// Starts as "" from the constructor and is only stored and notified here.
        /// </summary>
        public string Future
        {
            get
            {
                return this._Future;
            }
            set
            {
                if (this._Future == value)
                    return;
                this._Future = value;
                this.Notify("Future");
            }
        }

        private string _FutureName;
        public string FutureName
        {
            get
            {
                return this._FutureName;
            }
            set
            {
                if (this._FutureName == value)
                    return;
                this._FutureName = value;
                this.Notify("FutureName");
            }
        }

        private string _FutureTradingPrice;
        /// <summary>
        /// Recomputes the exercise indicators from the new price before raising the notifications,
        /// so the indicator visibility is already updated when views re-read the price.
        /// </summary>
        public string FutureTradingPrice
        {
            get
            {
                return this._FutureTradingPrice;
            }
            set
            {
                if (this._FutureTradingPrice == value)
                    return;
                this._FutureTradingPrice = value;

                UpdateExerciseVisibility();

                this.Notify("FutureTradingPrice");
                this.Notify("Sort_FutureTradingPrice");
            }
        }

        public decimal Sort_FutureTradingPrice
        {
            get
            {
                decimal FutureTradingPrice = 0;
                decimal.TryParse(this.FutureTradingPrice == null ? "" : this.FutureTradingPrice.Replace("%", ""), out FutureTradingPrice);
                return FutureTradingPrice;
            }
            set
            {

            }
        }

        private string _FutureChange;
        public string FutureChange
        {
            get
            {
                return this._FutureChange;
            }
            set
            {
                if (this._FutureChange == value)
                    return;
                this._FutureChange = value;
                this.Notify("FutureChange");
                this.Notify("Sort_FutureChange");
            }
        }

        /// <summary>
        /// Arrow marks and "%" are stripped, as in Sort_Change.
        /// </summary>
        public decimal Sort_FutureChange
        {
            get
            {
                decimal FutureChange = 0;
                decimal.TryParse(this.FutureChange == null ? "" : this.FutureChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out FutureChange);
                return FutureChange;
            }
            set
            {

            }
        }

        private string _FutureChangePercent;
        public string FutureChangePercent
        {
            get
            {
                return this._FutureChangePercent;
            }
            set
            {
                if (this._FutureChangePercent == value)
                    return;
                this._FutureChangePercent = value;
                this.Notify("FutureChangePercent");
                this.Notify("Sort_FutureChangePercent");
            }
        }

        public decimal Sort_FutureChangePercent
        {
            get
            {
                decimal FutureChangePercent = 0;
                decimal.TryParse(this.FutureChangePercent == null ? "" : this.FutureChangePercent.Replace("%", ""), out FutureChangePercent);
                return FutureChangePercent;
            }
            set
            {

            }
        }

        private string _ReferencePrice;
        /// <summary>
        /// Fallback price for CalcMarketValue and a color input for Mid and Theory. A change here
        /// does not itself recompute market value; the next trigger picks it up.
        /// </summary>
        public string ReferencePrice
        {
            get
            {
                return this._ReferencePrice;
            }
            set
            {
                if (this._ReferencePrice == value)
                    return;
                this._ReferencePrice = value;
                this.Notify("ReferencePrice");
                this.Notify("Sort_ReferencePrice");
            }
        }

        public decimal Sort_ReferencePrice
        {
            get
            {
                decimal ReferencePrice = 0;
                decimal.TryParse(this.ReferencePrice == null ? "" : this.ReferencePrice.Replace("%", ""), out ReferencePrice);
                return ReferencePrice;
            }
            set
            {

            }
        }

        private string _PrevSettlementPrice;
        /// <summary>
        /// Each change recomputes market value and, through CalcMVO, the account total.
        /// </summary>
        public string PrevSettlementPrice
        {
            get
            {
                return this._PrevSettlementPrice;
            }
            set
            {
                if (this._PrevSettlementPrice == value)
                    return;

                this._PrevSettlementPrice = value;
                this.Notify("PrevSettlementPrice");
                this.Notify("Sort_PrevSettlementPrice");
                CalcMarketValue();
            }
        }

        public decimal Sort_PrevSettlementPrice
        {
            get
            {
                decimal PrevSettlementPrice = 0;
                decimal.TryParse(this.PrevSettlementPrice == null ? "" : this.PrevSettlementPrice.Replace("%", ""), out PrevSettlementPrice);
                return PrevSettlementPrice;
            }
            set
            {

            }
        }

        private string _SettlementPrice;
        public string SettlementPrice
        {
            get
            {
                return this._SettlementPrice;
            }
            set
            {
                if (this._SettlementPrice == value)
                    return;
                this._SettlementPrice = value;
                this.Notify("SettlementPrice");
                this.Notify("Sort_SettlementPrice");
            }
        }

        public decimal Sort_SettlementPrice
        {
            get
            {
                decimal SettlementPrice = 0;
                decimal.TryParse(this.SettlementPrice == null ? "" : this.SettlementPrice.Replace("%", ""), out SettlementPrice);
                return SettlementPrice;
            }
            set
            {

            }
        }

        private string _SettlementPriceChange;
        public string SettlementPriceChange
        {
            get
            {
                return this._SettlementPriceChange;
            }
            set
            {
                if (this._SettlementPriceChange == value)
                    return;
                this._SettlementPriceChange = value;
                this.Notify("SettlementPriceChange");
                this.Notify("Sort_SettlementPriceChange");
            }
        }

        /// <summary>
        /// Arrow marks and "%" are stripped before parsing, as in Sort_Change.
        /// </summary>
        public decimal Sort_SettlementPriceChange
        {
            get
            {
                decimal SettlementPriceChange = 0;
                decimal.TryParse(this.SettlementPriceChange == null ? "" : this.SettlementPriceChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out SettlementPriceChange);
                return SettlementPriceChange;
            }
            set
            {

            }
        }

        private string _SettlementPriceChangePercent;
        public string SettlementPriceChangePercent
        {
            get
            {
                return this._SettlementPriceChangePercent;
            }
            set
            {
                if (this._SettlementPriceChangePercent == value)
                    return;

                this._SettlementPriceChangePercent = value;
                this.Notify("SettlementPriceChangePercent");
                this.Notify("Sort_SettlementPriceChangePercent");
            }
        }

        public decimal Sort_SettlementPriceChangePercent
        {
            get
            {
                decimal SettlementPriceChangePercent = 0;
                decimal.TryParse(this.SettlementPriceChangePercent == null ? "" : this.SettlementPriceChangePercent.Replace("%", ""), out SettlementPriceChangePercent);
                return SettlementPriceChangePercent;
            }
            set
            {

            }
        }

        private string _OpenPrice;
        /// <summary>
        /// Unscaled price text, unlike AvgPrice; each change recomputes OpenCost through
        /// CalcOpenCost.
        /// </summary>
        public string OpenPrice
        {
            get
            {
                return _OpenPrice;
            }
            set
            {
                if (this._OpenPrice == value)
                    return;
                _OpenPrice = value;
                
                //顯示開倉成本
                this.Notify("OpenPrice");
                CalcOpenCost();
            }
        }

        #region 設定明細的損益顯示顏色

        /// <summary>
        /// Color codes are plain ints read by the bound view. Within this class the PositionCost,
        /// OpenCost and NetPL colors use 1 for positive and 2 for negative values.
        /// </summary>
        private int _ColorTrade;
        public int ColorTrade
        {
            get
            {
                return this._ColorTrade;
            }
            set
            {
                if (this._ColorTrade == value)
                    return;
                this._ColorTrade = value;
                this.Notify("ColorTrade");
            }
        }

        private int _ColorUpper;
        public int ColorUpper
        {
            get
            {
                return this._ColorUpper;
            }
            set
            {
                if (this._ColorUpper == value)
                    return;
                this._ColorUpper = value;
                this.Notify("ColorUpper");
            }
        }

        private int _ColorLower;
        public int ColorLower
        {
            get
            {
                return this._ColorLower;
            }
            set
            {
                if (this._ColorLower == value)
                    return;
                this._ColorLower = value;
                this.Notify("ColorLower");
            }
        }

        private int _ColorChange;
        public int ColorChange
        {
            get
            {
                return this._ColorChange;
            }
            set
            {
                if (this._ColorChange == value)
                    return;
                this._ColorChange = value;
                this.Notify("ColorChange");
            }
        }

        private int _ColorValue;
        public int ColorValue
        {
            get
            {
                return this._ColorValue;
            }
            set
            {
                if (this._ColorValue == value)
                    return;
                this._ColorValue = value;
                this.Notify("ColorValue");
            }
        }

        private int _ColorOpenPL;
        public int ColorOpenPL
        {
            get
            {
                return this._ColorOpenPL;
            }
            set
            {
                if (this._ColorOpenPL == value)
                    return;
                this._ColorOpenPL = value;
                this.Notify("ColorOpenPL");
            }
        }

        private int _ColorDayPL;
        public int ColorDayPL
        {
            get
            {
                return this._ColorDayPL;
            }
            set
            {
                if (this._ColorDayPL == value)
                    return;
                this._ColorDayPL = value;
                this.Notify("ColorDayPL");
            }
        }

        private int _ColorNetPL;
        public int ColorNetPL
        {
            get
            {
                return this._ColorNetPL;
            }
            set
            {
                if (this._ColorNetPL == value)
                    return;
                this._ColorNetPL = value;
                this.Notify("ColorNetPL");
            }
        }

        private int _ColorPositionCost;
        public int ColorPositionCost
        {
            get
            {
                return this._ColorPositionCost;
            }
            set
            {
                if (this._ColorPositionCost == value)
                    return;
                this._ColorPositionCost = value;
                this.Notify("ColorPositionCost");
            }
        }

        private int _ColorOpenCost;
        public int ColorOpenCost
        {
            get
            {
                return this._ColorOpenCost;
            }
            set
            {
                if (this._ColorOpenCost == value)
                    return;
                this._ColorOpenCost = value;
                this.Notify("ColorOpenCost");
            }
        }

        private int _ColorSide;
        public int ColorSide
        {
            get
            {
                return this._ColorSide;
            }
            set
            {
                if (this._ColorSide == value)
                    return;
                this._ColorSide = value;
                this.Notify("ColorSide");
            }
        }

        private int _ColorQty;
        public int ColorQty
        {
            get
            {
                return this._ColorQty;
            }
            set
            {
                if (this._ColorQty == value)
                    return;
                this._ColorQty = value;
                this.Notify("ColorQty");
            }
        }

        private int _ColorTheory;
        public int ColorTheory
        {
            get
            {
                return this._ColorTheory;
            }
            set
            {
                if (this._ColorTheory == value)
                    return;
                this._ColorTheory = value;
                this.Notify("ColorTheory");
            }
        }

        private int _ColorMid;
        public int ColorMid
        {
            get
            {
                return this._ColorMid;
            }
            set
            {
                if (this._ColorMid == value)
                    return;
                this._ColorMid = value;
                this.Notify("ColorMid");
            }
        }

        private int _ColorBid;
        /// <summary>
        /// Also raises ColorLiquidation, which returns this color for side-1 rows.
        /// </summary>
        public int ColorBid
        {
            get
            {
                return this._ColorBid;
            }
            set
            {
                if (this._ColorBid == value)
                    return;
                this._ColorBid = value;
                this.Notify("ColorBid");
                this.Notify("ColorLiquidation");
            }
        }

        private int _ColorAsk;
        /// <summary>
        /// Also raises ColorLiquidation, which returns this color for rows that are not side 1.
        /// </summary>
        public int ColorAsk
        {
            get
            {
                return this._ColorAsk;
            }
            set
            {
                if (this._ColorAsk == value)
                    return;
                this._ColorAsk = value;
                this.Notify("ColorAsk");
                this.Notify("ColorLiquidation");
            }
        }

        /// <summary>
        /// Mirrors Liquidation: the Bid color for side 1 and the Ask color otherwise; the setter
        /// discards writes.
        /// </summary>
        public int ColorLiquidation
        {
            get
            {
                if (this.Side == 1)
                    return this.ColorBid;
                else
                    return this.ColorAsk;
            }
            set
            {
            }
        }

        private int _ColorAvgPrice;
        public int ColorAvgPrice
        {
            get
            {
                return this._ColorAvgPrice;
            }
            set
            {
                if (this._ColorAvgPrice == value)
                    return;
                this._ColorAvgPrice = value;
                this.Notify("ColorAvgPrice");
            }
        }

        private int _ColorSettlementPrice;
        public int ColorSettlementPrice
        {
            get
            {
                return this._ColorSettlementPrice;
            }
            set
            {
                if (this._ColorSettlementPrice == value)
                    return;
                this._ColorSettlementPrice = value;
                this.Notify("ColorSettlementPrice");
            }
        }

        private int _ColorFuture;
        public int ColorFuture
        {
            get
            {
                return this._ColorFuture;
            }
            set
            {
                if (this._ColorFuture == value)
                    return;
                this._ColorFuture = value;
                this.Notify("ColorFuture");
            }
        }

        #endregion

        #endregion
        #region 倉位明細參考欄位

        private string _CallPut;
        /// <summary>
        /// Matched case-sensitively ("C" or "P") by UpdateExerciseVisibility but case-insensitively
        /// by the TradingPrice setter. A change does not rerun either of them.
        /// </summary>
        public string CallPut
        {
            get
            {
                return this._CallPut;
            }
            set
            {
                if (this._CallPut == value)
                    return;
                this._CallPut = value;
                this.Notify("CallPut");
            }
        }

        private string _EndDate;
        /// <summary>
        /// Date text parsed by Convert.ToDateTime with the current culture. Each change recomputes
        /// the countdown and the exercise indicators.
        /// </summary>
        public string EndDate
        {
            get
            {
                return this._EndDate;
            }
            set
            {
                if (this._EndDate == value)
                    return;
                this._EndDate = value;
                this.Notify("EndDate");

                UpdateExerciseVisibility();
            }
        }

        private string _HV20;
        public string HV20
        {
            get
            {
                return this._HV20;
            }
            set
            {
                if (this._HV20 == value)
                    return;
                this._HV20 = value;
                this.Notify("HV20");
            }
        }

        private string _IV;
        public string IV
        {
            get
            {
                return this._IV;
            }
            set
            {
                if (this._IV == value)
                    return;
                this._IV = value;
                this.Notify("IV");
                this.Notify("Sort_IV");
            }
        }

        /// <summary>
        /// Strips "%" so an IV shown as "25.3%" sorts as 25.3.
        /// </summary>
        public decimal Sort_IV
        {
            get
            {
                decimal IV = 0;
                decimal.TryParse(this.IV == null ? "" : this.IV.Replace("%", ""), out IV);
                return IV;
            }
            set
            {

            }
        }

        private string _BIV;
        public string BIV
        {
            get
            {
                return this._BIV;
            }
            set
            {
                if (this._BIV == value)
                    return;
                this._BIV = value;
                this.Notify("BIV");
            }
        }

        private string _SIV;
        public string SIV
        {
            get
            {
                return this._SIV;
            }
            set
            {
                if (this._SIV == value)
                    return;
                this._SIV = value;
                this.Notify("SIV");
            }
        }

        private string _PIV;
        public string PIV
        {
            get
            {
                return this._PIV;
            }
            set
            {
                if (this._PIV == value)
                    return;
                this._PIV = value;
                this.Notify("PIV");
            }
        }

        private string _Delta;
        public string Delta
        {
            get
            {
                return this._Delta;
            }
            set
            {
                if (this._Delta == value)
                    return;
                this._Delta = value;
                this.Notify("Delta");
                this.Notify("Sort_Delta");
            }
        }

        public decimal Sort_Delta
        {
            get
            {
                decimal Delta = 0;
                decimal.TryParse(this.Delta == null ? "" : this.Delta.Replace("%", ""), out Delta);
                return Delta;
            }
            set
            {

            }
        }

        private string _Gamma;
        public string Gamma
        {
            get
            {
                return this._Gamma;
            }
            set
            {
                if (this._Gamma == value)
                    return;
                this._Gamma = value;
                this.Notify("Gamma");
                this.Notify("Sort_Gamma");
            }
        }

        public decimal Sort_Gamma
        {
            get
            {
                decimal Gamma = 0;
                decimal.TryParse(this.Gamma == null ? "" : this.Gamma.Replace("%", ""), out Gamma);
                return Gamma;
            }
            set
            {

            }
        }

        private string _Theta;
        public string Theta
        {
            get
            {
                return this._Theta;
            }
            set
            {
                if (this._Theta == value)
                    return;
                this._Theta = value;
                this.Notify("Theta");
                this.Notify("Sort_Theta");
            }
        }

        public decimal Sort_Theta
        {
            get
            {
                decimal Theta = 0;
                decimal.TryParse(this.Theta == null ? "" : this.Theta.Replace("%", ""), out Theta);
                return Theta;
            }
            set
            {

            }
        }

        private string _Vega;
        public string Vega
        {
            get
            {
                return this._Vega;
            }
            set
            {
                if (this._Vega == value)
                    return;
                this._Vega = value;
                this.Notify("Vega");
                this.Notify("Sort_Vega");
            }
        }

        public decimal Sort_Vega
        {
            get
            {
                decimal Vega = 0;
                decimal.TryParse(this.Vega == null ? "" : this.Vega.Replace("%", ""), out Vega);
                return Vega;
            }
            set
            {

            }
        }

        private string _Rho;
        public string Rho
        {
            get
            {
                return this._Rho;
            }
            set
            {
                if (this._Rho == value)
                    return;
                this._Rho = value;
                this.Notify("Rho");
                this.Notify("Sort_Rho");
            }
        }

        public decimal Sort_Rho
        {
            get
            {
                decimal Rho = 0;
                decimal.TryParse(this.Rho == null ? "" : this.Rho.Replace("%", ""), out Rho);
                return Rho;
            }
            set
            {

            }
        }

        private int _BidVolume;
        public int BidVolume
        {
            get
            {
                return this._BidVolume;
            }
            set
            {
                if (this._BidVolume == value)
                    return;
                this._BidVolume = value;
                this.Notify("BidVolume");
            }
        }

        private int _AskVolume;
        public int AskVolume
        {
            get
            {
                return this._AskVolume;
            }
            set
            {
                if (this._AskVolume == value)
                    return;
                this._AskVolume = value;
                this.Notify("AskVolume");
            }
        }

        private string _StrikePrice;
        /// <summary>
        /// Read by the TradingPrice setter and by UpdateExerciseVisibility. A null or "-" value
        /// skips the intrinsic value, and zero counts as not in the money.
        /// </summary>
        public string StrikePrice
        {
            get
            {
                return this._StrikePrice;
            }
            set
            {
                if (this._StrikePrice == value)
                    return;
                this._StrikePrice = value;
                this.Notify("StrikePrice");
                this.Notify("Sort_StrikePrice");
            }
        }

        public decimal Sort_StrikePrice
        {
            get
            {
                decimal StrikePrice = 0;
                decimal.TryParse(this.StrikePrice == null ? "" : this.StrikePrice.Replace("%", ""), out StrikePrice);
                return StrikePrice;
            }
            set
            {

            }
        }

        private string _Month;
        /// <summary>
        /// Filled in the constructor from the fifth dot-separated part of the symbol.
        /// </summary>
        public string Month
        {
            get
            {
                return this._Month;
            }
            set
            {
                if (this._Month == value)
                    return;
                this._Month = value;
                this.Notify("Month");
            }
        }

        private string _PLMark;
        public string PLMark
        {
            get
            {
                return this._PLMark;
            }
            set
            {
                if (this._PLMark == value)
                    return;
                this._PLMark = value;
                this.Notify("PLMark");
            }
        }

        private string _PLTrading;
        public string PLTrading
        {
            get
            {
                return this._PLTrading;
            }
            set
            {
                if (this._PLTrading == value)
                    return;
                this._PLTrading = value;
                this.Notify("PLTrading");
            }
        }

        private string _MarksChg;
        public string MarksChg
        {
            get
            {
                return this._MarksChg;
            }
            set
            {
                if (this._MarksChg == value)
                    return;
                this._MarksChg = value;
                this.Notify("MarksChg");
            }
        }

        private string _MarksMargin;
        public string MarksMargin
        {
            get
            {
                return this._MarksMargin;
            }
            set
            {
                if (this._MarksMargin == value)
                    return;
                this._MarksMargin = value;
                this.Notify("MarksMargin");
            }
        }

        private string _IVChg;
        public string IVChg
        {
            get
            {
                return this._IVChg;
            }
            set
            {
                if (this._IVChg == value)
                    return;
                this._IVChg = value;
                this.Notify("IVChg");
            }
        }

        private string _SL;
        public string SL
        {
            get
            {
                return this._SL;
            }
            set
            {
                if (this._SL == value)
                    return;
                this._SL = value;
                this.Notify("SL");
            }
        }

        private string _TP;
        public string TP
        {
            get
            {
                return this._TP;
            }
            set
            {
                if (this._TP == value)
                    return;
                this._TP = value;
                this.Notify("TP");
            }
        }

        private string _CurrencyToClient;
        /// <summary>
        /// Currency of this row's values. CalcMVO converts MarketValue from it into the margin
        /// row's currency when the two differ.
        /// </summary>
        public string CurrencyToClient
        {
            get
            {
                return this._CurrencyToClient;
            }
            set
            {
                if (this._CurrencyToClient == value)
                    return;
                this._CurrencyToClient = value;
                this.Notify("CurrencyToClient");
            }
        }
        #endregion

        //倉位同一筆的?
        #region 倉位同一筆的?
        private bool _IsDetail;
        /// <summary>
        /// Read by the constructor to choose ExpanderVisibility; setting it later does not change
        /// the expander.
        /// </summary>
        public bool IsDetail
        {
            get
            {
                return this._IsDetail;
            }
            set
            {
                if (this._IsDetail == value)
                    return;
                this._IsDetail = value;
                this.Notify("IsDetail");
            }
        }

        private string _UID;
        public string UID
        {
            get
            {
                return this._UID;
            }
            set
            {
                if (this._UID == value)
                    return;
                this._UID = value;
                this.Notify("UID");
            }
        }

        private string _StrategyNo;
        /// <summary>
        /// Strategy is resolved from this number once, in the constructor.
        /// </summary>
        public string StrategyNo
        {
            get
            {
                return this._StrategyNo;
            }
            set
            {
                if (this._StrategyNo == value)
                    return;
                this._StrategyNo = value;
                this.Notify("StrategyNo");
            }
        }

        private string _Strategy;
        public string Strategy
        {
            get
            {
                return this._Strategy;
            }
            set
            {
                if (this._Strategy == value)
                    return;
                this._Strategy = value;
                this.Notify("Strategy");
            }
        }

        private string _GroupPrice;
        public string GroupPrice
        {
            get
            {
                return this._GroupPrice;
            }
            set
            {
                if (this._GroupPrice == value)
                    return;
                this._GroupPrice = value;
                this.Notify("GroupPrice");
            }
        }

        private int _GroupQty;
        public int GroupQty
        {
            get
            {
                return this._GroupQty;
            }
            set
            {
                if (this._GroupQty == value)
                    return;
                this._GroupQty = value;
                this.Notify("GroupQty");
            }
        }
        /// <summary>
        /// Visible for summary rows and Hidden for detail rows, as chosen by the constructor.
        /// </summary>
        private Visibility _ExpanderVisibility;
        public Visibility ExpanderVisibility
        {
            get
            {
                return this._ExpanderVisibility;
            }
            set
            {
                if (this._ExpanderVisibility == value)
                    return;
                this._ExpanderVisibility = value;
                this.Notify("ExpanderVisibility");
            }
        }
        #endregion

        #region 資料物件

        /// <summary>
        /// Public field set by UpdateExerciseVisibility: 1 when in the money and 2 otherwise. It
        /// stays 0 for symbols not starting with "TC.O." or whose CallPut is neither "C" nor "P",
        /// and as a field it raises no change notification.
        /// </summary>
        public int ValueType;

        /// <summary>
        /// Untyped slot that the constructor sets to the row itself; its setter neither compares
        /// nor notifies.
        /// </summary>
        private object _dataobj;
        public object dataobj
        {
            get
            {
                return this._dataobj;
            }
            set
            {
                this._dataobj = value;
            }
        }

        /// <summary>
        /// Untyped holder whose setter stores the value without comparing or notifying, so bindings
        /// are not told when it changes.
        /// </summary>
        private object _QuoteData;
        public object QuoteData
        {
            get
            {
                return this._QuoteData;
            }
            set
            {
                this._QuoteData = value;
            }
        }

        /// <summary>
        /// Untyped holder like QuoteData; writes raise no change notification.
        /// </summary>
        private object _QuoteDataGreeks;
        public object QuoteDataGreeks
        {
            get
            {
                return this._QuoteDataGreeks;
            }
            set
            {
                this._QuoteDataGreeks = value;
            }
        }

        #endregion
    }
}
