/*
 * Models one account's margin and equity figures as bindable string properties and keeps a chain
 * of derived figures up to date as inputs arrive. Setting EndingBalance, GrossPL, OpenTradeEquity,
 * OpenTradeEquityFuture, OptionPremium, CashIn or Commission reruns CalcDynamic, which writes
 * Dynamic. The Dynamic setter then reruns UpdateRisk and CalcNetLiquidityValue, whose
 * NetLiquidityValue setter reruns UpdateRefRisk; CurrMargin and MVO feed the same chain from the
 * side. Each step parses its inputs with decimal.TryParse, so null, empty or unparsable text
 * counts as zero, and writes its result formatted for the current culture. Every setter stops on
 * an unchanged value, which also ends the chain early.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NewOrderBox;
using System.ComponentModel;

using I4Framework;

namespace Order
{
    public class MarginData : INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion PropertyChanged

        /// <summary>
        /// Stores each argument straight into its field, so none of the derivation chain runs here:
        /// Dynamic, NetLiquidityValue, Risk and RefRisk stay null until some input setter is used
        /// after construction. OpenTradeEquityFuture, DeliveryMargin, FutureTodayPL, MarketValue
        /// and CurrencyToSystem are not parameters and also start null, while every optional
        /// parameter defaults to an empty string.
        /// </summary>
        public MarginData(string accountName, string loginID, string brokerID, string account, string beginningBalance = "", string preCredit = "", string preMortgage = "", string mortgage = "", string deposit = "", string withdraw = "", string endingBalance = ""
            , string grossPL = "", string grossOptionPL = "", string openTradeEquity = "", string commission = "", string currMargin = "", string frozenMargin = "", string frozenCommission = "", string optionPremium = ""
            , string frozenCash = "", string credit = "", string excessEquity = "", string reserveBalance = "", string withdrawQuota = ""
            , string preMargin = "", string currencytoclient = "", string cashIn = "", string otenpl = "")
        {
            // MVO starts as zero formatted with "N", for example "0.00" under a culture with two
            // decimal places, so it parses back as zero when the first net liquidity value is
            // computed.
            _MVO = (0).ToString("N");
            _AccountName = accountName;
            _LoginID = loginID;
            _BrokerID = brokerID;
            _Account = account;
            _BeginningBalance = beginningBalance;
            _PreCredit = preCredit;
            _PreMortgage = preMortgage;
            _Mortgage = mortgage;
            _Deposit = deposit;
            _Withdraw = withdraw;
            _EndingBalance = endingBalance;
            _GrossPL = grossPL;
            _GrossOptionPL = grossOptionPL;
            _OpenTradeEquity = openTradeEquity;
            _Commission = commission;
            _CurrMargin = currMargin;
            _FrozenMargin = frozenMargin;
            _FrozenCommission = frozenCommission;
            _OptionPremium = optionPremium;
            _FrozenCash = frozenCash;
            _Credit = credit;
            _ExcessEquity = excessEquity;
            _ReserveBalance = reserveBalance;
            _WithdrawQuota = withdrawQuota;
            _PreMargin = preMargin;
            _CurrencyToClient = currencytoclient;
            _CashIn = cashIn;
            _OTEnPL = otenpl;
            _AccountType = "";
        }
        /// <summary>
        /// Dynamic is EndingBalance plus GrossPL plus OpenTradeEquityFuture plus OptionPremium plus
        /// CashIn minus Commission, each parsed separately, with failures counting as zero. For
        /// example, 1000 + 200 + 50 + (-30) + 0 - 20 = 1200, written as "1,200.00" under a culture
        /// that groups with commas. Writing through the Dynamic property, not its field, is what
        /// pushes the result on to Risk and NetLiquidityValue.
        /// </summary>
        private void CalcDynamic()
        {
            try
            {
                decimal endingBalanceDecimal = new decimal(0);
                decimal.TryParse(EndingBalance, out endingBalanceDecimal);
                decimal grossPLDecimal = new decimal(0);
                decimal.TryParse(GrossPL, out grossPLDecimal);
                decimal opentradeequityfutureDecimal = new decimal(0);
                decimal.TryParse(OpenTradeEquityFuture, out opentradeequityfutureDecimal);
                decimal optionpremiumDecimal = new decimal(0);
                decimal.TryParse(OptionPremium, out optionpremiumDecimal);
                decimal cashInDecimal = new decimal(0);
                decimal.TryParse(CashIn, out cashInDecimal);
                decimal feeDecimal = new decimal(0);
                decimal.TryParse(Commission, out feeDecimal);
                decimal calc = endingBalanceDecimal + grossPLDecimal + opentradeequityfutureDecimal + optionpremiumDecimal + cashInDecimal - feeDecimal;
                Dynamic = calc.ToString("N");
            }
            catch (System.Exception ex)
            {
                // Catches exceptions from an overflowing decimal sum or from PropertyChanged
                // handlers run by the Dynamic setter, and logs them at INFO level. A handler
                // failure happens after the setter has stored the new value, whereas an overflow
                // leaves Dynamic unchanged.
                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// OTEnPL is GrossPL plus OpenTradeEquityFuture; for example, "200" and "50" give "250.00".
        /// It runs from the GrossPL, OpenTradeEquity and OpenTradeEquityFuture setters, and the
        /// value passed to the constructor is replaced on the first such call.
        /// </summary>
        private void CalcOTEnPL()
        {
            try
            {
                decimal grossPLDecimal = new decimal(0);
                decimal.TryParse(GrossPL, out grossPLDecimal);
                decimal opentradeequityfutureDecimal = new decimal(0);
                decimal.TryParse(OpenTradeEquityFuture, out opentradeequityfutureDecimal);
                decimal calc = grossPLDecimal + opentradeequityfutureDecimal;
                OTEnPL = calc.ToString("N");
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// NetLiquidityValue is Dynamic plus MVO, both reparsed from their formatted strings; with
        /// Dynamic "1,200.00" and MVO "0.00" it becomes "1,200.00". Its setter then reruns
        /// UpdateRefRisk.
        /// </summary>
        private void CalcNetLiquidityValue()
        {
            try
            {
                decimal dynamic = new decimal(0);
                // decimal.TryParse with no style argument accepts thousands separators, so
                // "N"-formatted strings this class writes, such as "1,200.00", parse back to their
                // value instead of falling to zero.
                decimal.TryParse(Dynamic, out dynamic);
                decimal mvo = new decimal(0);
                decimal.TryParse(MVO, out mvo);
                // 超水模擬市值
                decimal calc = dynamic + mvo;
                NetLiquidityValue = calc.ToString("N");
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Risk is CurrMargin divided by Dynamic, rounded to four decimal places before multiplying
        /// by 100, so the percentage carries at most two decimals. For example, 300 / 1200 = 0.25
        /// gives "25.00%", and 1 / 3 rounds to 0.3333, giving "33.33%". Math.Round on a decimal
        /// rounds halves to even. A zero or unparsable Dynamic skips the division and shows
        /// "0.00%", and a negative Dynamic gives a negative percentage.
        /// </summary>
        private void UpdateRisk()
        {
            try
            {
                // 風險水位計算公式（原始保證金/客戶權益）
                // 原始保證金
                decimal currMargin = new decimal(0);
                decimal.TryParse(CurrMargin, out currMargin);
                // 浮動權益
                decimal dynamic = new decimal(0);
                decimal.TryParse(Dynamic, out dynamic);
                decimal calc = new decimal(0);

                // The guard is needed because decimal division by zero throws
                // DivideByZeroException; without it a zero equity would land in the catch block
                // and Risk would keep its previous text.
                if (dynamic != new decimal(0))
                {
                    calc = Math.Round(currMargin / dynamic, 4) * 100;
                }
                Risk = calc.ToString("F2") + "%";
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Works like UpdateRisk but divides by NetLiquidityValue; for example, CurrMargin 300 over
        /// NetLiquidityValue 1500 gives 0.2 and "20.00%". It runs both when CurrMargin changes and
        /// when NetLiquidityValue changes, so a single EndingBalance change reaches it through
        /// Dynamic and then NetLiquidityValue. A zero or unparsable NetLiquidityValue gives
        /// "0.00%".
        /// </summary>
        private void UpdateRefRisk()
        {
            try
            {
                // 參考風險水位計算公式（原始保證金/超水模擬市值）
                // 原始保證金
                decimal currMargin = new decimal(0);
                decimal.TryParse(CurrMargin, out currMargin);
                decimal netLiquidityValue = new decimal(0);
                decimal.TryParse(NetLiquidityValue, out netLiquidityValue);
                decimal calc = new decimal(0);

                if (netLiquidityValue != new decimal(0))
                {
                    calc = Math.Round(currMargin / netLiquidityValue, 4) * 100;
                }
                RefRisk = calc.ToString("F2") + "%";
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Always reads as an empty string; written values are dropped.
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
        /// <summary>
        /// Reads straight from Account and ignores writes. Because it has no field of its own, the
        /// Account and AccountName setters both raise its name so that views bound to it refresh.
        /// </summary>
        public string AccountString
        {
            get
            {
                return Account;
            }
            set
            {
            }
        }
        private string _AccountName;
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (value == _AccountName)
                    return;

                _AccountName = value;
                Notify("AccountName");
                Notify("AccountString");
            }
        }

        private string _LoginID;
        public string LoginID
        {
            get { return _LoginID; }
            set
            {
                if (value == _LoginID)
                    return;

                _LoginID = value;
                Notify("LoginID");
            }
        }

        private string _BrokerID;
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (value == _BrokerID)
                    return;

                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        private string _Account;
        public string Account
        {
            get { return _Account; }
            set
            {
                if (value == _Account)
                    return;

                _Account = value;
                Notify("Account");
                Notify("AccountString");
            }
        }

        private string _BeginningBalance;
        public string BeginningBalance
        {
            get { return _BeginningBalance; }
            set
            {
                if (value == _BeginningBalance)
                    return;

                _BeginningBalance = value;
                Notify("BeginningBalance");
            }
        }

        private string _PreCredit;
        public string PreCredit
        {
            get { return _PreCredit; }
            set
            {
                if (value == _PreCredit)
                    return;

                _PreCredit = value;
                Notify("PreCredit");
            }
        }

        private string _PreMortgage;
        public string PreMortgage
        {
            get { return _PreMortgage; }
            set
            {
                if (value == _PreMortgage)
                    return;

                _PreMortgage = value;
                Notify("PreMortgage");
            }
        }

        private string _Mortgage;
        public string Mortgage
        {
            get { return _Mortgage; }
            set
            {
                if (value == _Mortgage)
                    return;

                _Mortgage = value;
                Notify("Mortgage");
            }
        }

        private string _Deposit;
        public string Deposit
        {
            get { return _Deposit; }
            set
            {
                if (value == _Deposit)
                    return;

                _Deposit = value;
                Notify("Deposit");
            }
        }

        private string _Withdraw;
        public string Withdraw
        {
            get { return _Withdraw; }
            set
            {
                if (value == _Withdraw)
                    return;

                _Withdraw = value;
                Notify("Withdraw");
            }
        }

        private string _EndingBalance;
        public string EndingBalance
        {
            get { return _EndingBalance; }
            set
            {
                if (value == _EndingBalance)
                    return;

                _EndingBalance = value;
                Notify("EndingBalance");
                // Each input setter stores and notifies first and recalculates after, because
                // CalcDynamic reads the public properties and must see the new value.
                CalcDynamic();
            }
        }

        private string _GrossPL;
        public string GrossPL
        {
            get { return _GrossPL; }
            set
            {
                if (value == _GrossPL)
                    return;

                _GrossPL = value;
                Notify("GrossPL");
                CalcDynamic();
                CalcOTEnPL();
            }
        }

        private string _GrossOptionPL;
        public string GrossOptionPL
        {
            get { return _GrossOptionPL; }
            set
            {
                if (value == _GrossOptionPL)
                    return;

                _GrossOptionPL = value;
                Notify("GrossOptionPL");
            }
        }

        private string _OpenTradeEquity;
        public string OpenTradeEquity
        {
            get { return _OpenTradeEquity; }
            set
            {
                if (value == _OpenTradeEquity)
                    return;

                _OpenTradeEquity = value;
                Notify("OpenTradeEquity");
                // Neither calculation reads OpenTradeEquity; both use OpenTradeEquityFuture, so
                // these calls only refresh Dynamic and OTEnPL from values already set.
                CalcDynamic();
                CalcOTEnPL();
            }
        }

        private string _OpenTradeEquityFuture;
        public string OpenTradeEquityFuture
        {
            get { return _OpenTradeEquityFuture; }
            set
            {
                if (value == _OpenTradeEquityFuture)
                    return;

                _OpenTradeEquityFuture = value;
                Notify("OpenTradeEquityFuture");
                CalcDynamic();
                CalcOTEnPL();
            }
        }

        private string _Commission;
        public string Commission
        {
            get { return _Commission; }
            set
            {
                if (value == _Commission)
                    return;

                _Commission = value;
                Notify("Commission");
                CalcDynamic();
            }
        }

        private string _CurrMargin;
        public string CurrMargin
        {
            get { return _CurrMargin; }
            set
            {
                if (value == _CurrMargin)
                    return;

                _CurrMargin = value;
                Notify("CurrMargin");
                // Margin changes reach both ratios directly, because neither Dynamic nor
                // NetLiquidityValue moves when only CurrMargin does. ExcessEquity is not
                // recalculated here.
                UpdateRisk();
                UpdateRefRisk();
            }
        }

        private string _FrozenMargin;
        public string FrozenMargin
        {
            get { return _FrozenMargin; }
            set
            {
                if (value == _FrozenMargin)
                    return;

                _FrozenMargin = value;
                Notify("FrozenMargin");
            }
        }

        private string _FrozenCommission;
        public string FrozenCommission
        {
            get { return _FrozenCommission; }
            set
            {
                if (value == _FrozenCommission)
                    return;

                _FrozenCommission = value;
                Notify("FrozenCommission");
            }
        }

        private string _OptionPremium;
        public string OptionPremium
        {
            get { return _OptionPremium; }
            set
            {
                if (value == _OptionPremium)
                    return;

                _OptionPremium = value;
                Notify("OptionPremium");
                CalcDynamic();
            }
        }

        private string _FrozenCash;
        public string FrozenCash
        {
            get { return _FrozenCash; }
            set
            {
                if (value == _FrozenCash)
                    return;

                _FrozenCash = value;
                Notify("FrozenCash");
            }
        }

        private string _Credit;
        public string Credit
        {
            get { return _Credit; }
            set
            {
                if (value == _Credit)
                    return;

                _Credit = value;
                Notify("Credit");
            }
        }

        private string _ExcessEquity;
        public string ExcessEquity
        {
            get { return _ExcessEquity; }
            set
            {
                if (value == _ExcessEquity)
                    return;

                _ExcessEquity = value;
                Notify("ExcessEquity");
            }
        }

        /// <summary>
        /// DeliveryMargin, FutureTodayPL and MarketValue start null and trigger no recalculation;
        /// MarketValue is read only by CalExcessEquity.
        /// </summary>
        private string _DeliveryMargin;
        public string DeliveryMargin
        {
            get { return _DeliveryMargin; }
            set
            {
                if (value == _DeliveryMargin)
                    return;

                _DeliveryMargin = value;
                Notify("DeliveryMargin");
            }
        }

        private string _FutureTodayPL;
        public string FutureTodayPL
        {
            get { return _FutureTodayPL; }
            set
            {
                if (value == _FutureTodayPL)
                    return;

                _FutureTodayPL = value;
                Notify("FutureTodayPL");
            }
        }

        private string _MarketValue;
        public string MarketValue
        {
            get { return _MarketValue; }
            set
            {
                if (value == _MarketValue)
                    return;

                _MarketValue = value;
                Notify("MarketValue");
            }
        }

        /// <summary>
        /// ExcessEquity is MarketValue minus CurrMargin; for example, "5,000.00" less "300" gives
        /// "4,700.00". It is recomputed only when a caller invokes this method or sets the property
        /// directly, since neither the MarketValue nor the CurrMargin setter calls it. With no
        /// try/catch here, an exception from a PropertyChanged handler reaches the caller.
        /// </summary>
        public void CalExcessEquity()
        {
            // 超額保證金 = 權益總值 - 原始保證金
            decimal marketValue = new decimal(0);
            decimal.TryParse(MarketValue, out marketValue);
            decimal currMargin = new decimal(0);
            decimal.TryParse(CurrMargin, out currMargin);
            ExcessEquity = (marketValue - currMargin).ToString("N");
        }

        private string _ReserveBalance;
        public string ReserveBalance
        {
            get { return _ReserveBalance; }
            set
            {
                if (value == _ReserveBalance)
                    return;

                _ReserveBalance = value;
                Notify("ReserveBalance");
            }
        }

        private string _WithdrawQuota;
        public string WithdrawQuota
        {
            get { return _WithdrawQuota; }
            set
            {
                if (value == _WithdrawQuota)
                    return;

                _WithdrawQuota = value;
                Notify("WithdrawQuota");
            }
        }

        private string _PreMargin;
        public string PreMargin
        {
            get { return _PreMargin; }
            set
            {
                if (value == _PreMargin)
                    return;

                _PreMargin = value;
                Notify("PreMargin");
            }
        }

        private string _Dynamic;
        public string Dynamic
        {
            get { return _Dynamic; }
            set
            {
                if (value == _Dynamic)
                    return;

                // Risk is updated before NetLiquidityValue, but the two do not depend on each
                // other; RefRisk follows through the NetLiquidityValue setter.
                _Dynamic = value;
                Notify("Dynamic");
                UpdateRisk();
                CalcNetLiquidityValue();
            }
        }

        private string _Risk;
        public string Risk
        {
            get { return _Risk; }
            set
            {
                if (value == _Risk)
                    return;

                _Risk = value;
                Notify("Risk");
            }
        }

        private string _RefRisk;
        public string RefRisk
        {
            get { return _RefRisk; }
            set
            {
                if (value == _RefRisk)
                    return;

                _RefRisk = value;
                Notify("RefRisk");
            }
        }

        private string _CurrencyToClient;
        public string CurrencyToClient
        {
            get { return _CurrencyToClient; }
            set
            {
                if (value == _CurrencyToClient)
                    return;

                _CurrencyToClient = value;
                Notify("CurrencyToClient");
            }
        }

        private string _CurrencyToSystem;
        public string CurrencyToSystem
        {
            get { return _CurrencyToSystem; }
            set
            {
                if (value == _CurrencyToSystem)
                    return;

                _CurrencyToSystem = value;
                Notify("CurrencyToSystem");
            }
        }

        private string _AccountType;
        public string AccountType
        {
            get { return _AccountType; }
            set
            {
                if (value == _AccountType)
                    return;

                _AccountType = value;
                Notify("AccountType");
            }
        }

        private string _CashIn;
        public string CashIn
        {
            get { return _CashIn; }
            set
            {
                if (value == _CashIn)
                    return;

                _CashIn = value;
                Notify("CashIn");
                CalcDynamic();
            }
        }

        /// <summary>
        /// OTEnPL can be written directly, but the next change to GrossPL, OpenTradeEquity or
        /// OpenTradeEquityFuture overwrites it.
        /// </summary>
        private string _OTEnPL;
        public string OTEnPL
        {
            get { return _OTEnPL; }
            set
            {
                if (value == _OTEnPL)
                    return;

                _OTEnPL = value;
                Notify("OTEnPL");
            }
        }

        private string _NetLiquidityValue;
        public string NetLiquidityValue
        {
            get { return _NetLiquidityValue; }
            set
            {
                if (value == _NetLiquidityValue)
                    return;

                _NetLiquidityValue = value;
                Notify("NetLiquidityValue");
                UpdateRefRisk();
            }
        }

        private string _MVO;
        public string MVO
        {
            get { return _MVO; }
            set
            {
                if (value == _MVO)
                    return;

                _MVO = value;
                Notify("MVO");
                // Changing MVO moves NetLiquidityValue and then RefRisk, but leaves Dynamic and
                // Risk as they were.
                CalcNetLiquidityValue();
            }
        }

        /// <summary>
        /// Starts as an empty collection, so readers do not get null at first. The setter compares
        /// references, so assigning the same collection does nothing, and null is stored as given.
        /// Changes to the items are reported by the collection itself, not by this object.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<MarginData> _DetailData = new System.Collections.ObjectModel.ObservableCollection<MarginData>();
        public System.Collections.ObjectModel.ObservableCollection<MarginData> DetailData
        {
            get
            {
                return _DetailData;
            }
            set
            {
                if (_DetailData == value)
                    return;
                _DetailData = value;
                Notify("DetailData");
            }
        }
        
        /// <summary>
        /// A plain bool flag, false by default, that takes part in no calculation.
        /// </summary>
        private bool _ChkStatus;
        public bool ChkStatus
        {
            get { return _ChkStatus; }
            set
            {
                if (value == _ChkStatus)
                    return;

                _ChkStatus = value;
                Notify("ChkStatus");
            }
        }

    }
}
