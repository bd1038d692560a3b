/*
 * Represents one exercise-order record for display, built in one call from about two dozen string
 * fields and exposed as properties that raise PropertyChanged on change. The constructor writes
 * the backing fields directly, so no notifications fire during construction. It also derives three
 * values once: whether the row's button is enabled, from the action type and execution status; a
 * product display name; and a product name taken from a symbol lookup. Later assignments through
 * the setters only store and notify and never recompute BtnEnable, Product or ProductName.
 * ExecStatusString is built on every read, and dataobj hands back the instance itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NewOrderBox;
using System.ComponentModel;

using I4Framework;
using TCoreAPI;

namespace Order
{
    public class ExerciseData : INotifyPropertyChanged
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
        /// Every argument is stored as given, with no trimming, parsing or null check, so empty
        /// strings stay empty and nulls stay null. Because fields are assigned rather than
        /// properties, no PropertyChanged is raised here; no handler could be attached yet anyway.
        /// </summary>
        public ExerciseData(string loginID, string userName, string brokerID, string brokerName, string account, string accountName, string symbol
            , string volume, string offsetFlag, string hedgeFlag, string actionType, string posiDirection, string reservePositionFlag, string closeFlag
            , string requestID, string exchangeID, string exchangeInstID, string tradingDay, string settlementID, string insertDate, string insertTime
            , string cancelTime, string execResult, string statusMsg, string execOrderSysID, string execStatus)
        {
            // dataobj starts out pointing at this same object, so a consumer reading dataobj gets
            // the row itself unless something later replaces it through the setter.
            _dataobj = this;
            _LoginID = loginID;
            _UserName = userName;
            _BrokerID = brokerID;
            _BrokerName = brokerName;
            _Account = account;
            _AccountName = accountName;
            _Symbol = symbol;
            _Volume = volume;
            _OffsetFlag = offsetFlag;
            _HedgeFlag = hedgeFlag;
            _ActionType = actionType;
            _PosiDirection = posiDirection;
            _ReservePositionFlag = reservePositionFlag;
            _CloseFlag = closeFlag;
            _RequestID = requestID;
            _ExchangeID = exchangeID;
            _ExchangeInstID = exchangeInstID;
            _TradingDay = tradingDay;
            _SettlementID = settlementID;
            _InsertDate = insertDate;
            _InsertTime = insertTime;
            _CancelTime = cancelTime;
            _ExecResult = execResult;
            _StatusMsg = statusMsg;
            _ExecOrderSysID = execOrderSysID;
            _ExecStatus = execStatus;
            // BtnEnable is true only when ActionType is exactly "1" or "2" and ExecStatus is
            // neither "-1" nor "-2". For example, ActionType "2" with ExecStatus "0" enables it,
            // ActionType "1" with ExecStatus "-2" disables it, and ActionType "3" or null disables
            // it whatever the status. Comparisons are exact, so " 1" with a leading space does not
            // match.
            if (_ActionType == "1" || _ActionType == "2")
            {
                if (_ExecStatus != "-1" && _ExecStatus != "-2")
                {
                    _BtnEnable = true;
                }
                else
                {
                    _BtnEnable = false;
                }
            }
            else
            {
                _BtnEnable = false;
            }

            // This call sits outside the try block, so any exception it throws escapes the
            // constructor and no object is created.
            _Product = Util.GetProductShowName(_Symbol);

            try
            {
                // Any exception from the lookup or the parsing below, such as a first entry with
                // no comma making index 1 out of range, is caught and logged. ProductName is then
                // left null while the rest of the object is still built.
                List<string> lookupList = Util.SymbolLookup(0, _Symbol);
                // The first entry is used only if it exists and is not blank after trimming;
                // otherwise ProductName stays null. The entry is split on commas and its second
                // field is taken, so "X,Y,Z" yields "Y"; empty fields are kept, so "X,,Z" yields
                // an empty string.
                if (lookupList.Count > 0 && lookupList[0].Trim() != "")
                {
                    _ProductName = lookupList[0].Split(new string[] { ",", }, StringSplitOptions.None)[1];
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Always reads as an empty string, and values written to it are discarded.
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

        private string _LoginID;
        public string LoginID
        {
            get { return _LoginID; }
            set
            {
                // Each setter below compares by string value and returns early on an equal value,
                // so re-assigning the same text raises no event; only a change stores the new
                // value and notifies under the property's exact name.
                if (_LoginID == value)
                    return;

                _LoginID = value;
                Notify("LoginID");
            }
        }

        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (_UserName == value)
                    return;

                _UserName = value;
                Notify("UserName");
            }
        }

        private string _BrokerID;
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value)
                    return;

                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        private string _BrokerName;
        public string BrokerName
        {
            get { return _BrokerName; }
            set
            {
                if (_BrokerName == value)
                    return;

                _BrokerName = value;
                Notify("BrokerName");
            }
        }

        private string _Account;
        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value)
                    return;

                _Account = value;
                Notify("Account");
            }
        }

        private string _AccountName;
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value)
                    return;

                _AccountName = value;
                Notify("AccountName");
            }
        }

        private string _Symbol;
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                // Changing Symbol later does not refresh Product or ProductName, which come only
                // from the symbol passed to the constructor.
                if (_Symbol == value)
                    return;

                _Symbol = value;
                Notify("Symbol");
            }
        }

        private string _Product;
        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value)
                    return;

                _Product = value;
                Notify("Product");
            }
        }

        private string _ProductName;
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (_ProductName == value)
                    return;

                _ProductName = value;
                Notify("ProductName");
            }
        }

        private string _Volume;
        public string Volume
        {
            get { return _Volume; }
            set
            {
                if (_Volume == value)
                    return;

                _Volume = value;
                Notify("Volume");
            }
        }

        private string _OffsetFlag;
        public string OffsetFlag
        {
            get { return _OffsetFlag; }
            set
            {
                if (_OffsetFlag == value)
                    return;

                _OffsetFlag = value;
                Notify("OffsetFlag");
            }
        }

        private string _HedgeFlag;
        public string HedgeFlag
        {
            get { return _HedgeFlag; }
            set
            {
                if (_HedgeFlag == value)
                    return;

                _HedgeFlag = value;
                Notify("HedgeFlag");
            }
        }

        private string _ActionType;
        public string ActionType
        {
            get { return _ActionType; }
            set
            {
                // Changing ActionType here does not revisit BtnEnable; the button state decided in
                // the constructor stays as it was unless BtnEnable itself is set.
                if (_ActionType == value)
                    return;

                _ActionType = value;
                Notify("ActionType");
            }
        }

        private string _PosiDirection;
        public string PosiDirection
        {
            get { return _PosiDirection; }
            set
            {
                if (_PosiDirection == value)
                    return;

                _PosiDirection = value;
                Notify("PosiDirection");
            }
        }

        private string _ReservePositionFlag;
        public string ReservePositionFlag
        {
            get { return _ReservePositionFlag; }
            set
            {
                if (_ReservePositionFlag == value)
                    return;

                _ReservePositionFlag = value;
                Notify("ReservePositionFlag");
            }
        }

        private string _CloseFlag;
        public string CloseFlag
        {
            get { return _CloseFlag; }
            set
            {
                if (_CloseFlag == value)
                    return;

                _CloseFlag = value;
                Notify("CloseFlag");
            }
        }

        private string _RequestID;
        public string RequestID
        {
            get { return _RequestID; }
            set
            {
                if (_RequestID == value)
                    return;

                _RequestID = value;
                Notify("RequestID");
            }
        }

        private string _ExchangeID;
        public string ExchangeID
        {
            get { return _ExchangeID; }
            set
            {
                if (_ExchangeID == value)
                    return;

                _ExchangeID = value;
                Notify("ExchangeID");
            }
        }

        private string _ExchangeInstID;
        public string ExchangeInstID
        {
            get { return _ExchangeInstID; }
            set
            {
                if (_ExchangeInstID == value)
                    return;

                _ExchangeInstID = value;
                Notify("ExchangeInstID");
            }
        }

        private string _TradingDay;
        public string TradingDay
        {
            get { return _TradingDay; }
            set
            {
                if (_TradingDay == value)
                    return;

                _TradingDay = value;
                Notify("TradingDay");
            }
        }

        private string _SettlementID;
        public string SettlementID
        {
            get { return _SettlementID; }
            set
            {
                if (_SettlementID == value)
                    return;

                _SettlementID = value;
                Notify("SettlementID");
            }
        }

        private string _InsertDate;
        public string InsertDate
        {
            get { return _InsertDate; }
            set
            {
                if (_InsertDate == value)
                    return;

                _InsertDate = value;
                Notify("InsertDate");
            }
        }

        private string _InsertTime;
        public string InsertTime
        {
            get { return _InsertTime; }
            set
            {
                if (_InsertTime == value)
                    return;

                _InsertTime = value;
                Notify("InsertTime");
            }
        }

        private string _CancelTime;
        public string CancelTime
        {
            get { return _CancelTime; }
            set
            {
                if (_CancelTime == value)
                    return;

                _CancelTime = value;
                Notify("CancelTime");
            }
        }

        private string _ExecResult;
        public string ExecResult
        {
            get { return _ExecResult; }
            set
            {
                if (_ExecResult == value)
                    return;

                _ExecResult = value;
                Notify("ExecResult");
            }
        }

        private string _StatusMsg;
        public string StatusMsg
        {
            get { return _StatusMsg; }
            set
            {
                if (_StatusMsg == value)
                    return;

                _StatusMsg = value;
                Notify("StatusMsg");
            }
        }

        /// <summary>
        /// Starts from the constructor's rule but can be overridden by any caller; the setter
        /// raises "BtnEnable" only when the boolean actually flips.
        /// </summary>
        private bool _BtnEnable;
        public bool BtnEnable
        {
            get { return _BtnEnable; }

            set
            {
                if (_BtnEnable == value)
                    return;

                _BtnEnable = value;
                Notify("BtnEnable");
            }
        }

        private string _ExecOrderSysID;
        public string ExecOrderSysID
        {
            get { return _ExecOrderSysID; }
            set
            {
                if (value == _ExecOrderSysID)
                    return;

                _ExecOrderSysID = value;
                Notify("ExecOrderSysID");
            }
        }

        private string _ExecStatus;
        public string ExecStatus
        {
            get { return _ExecStatus; }
            set
            {
                // Only "ExecStatus" is raised here; ExecStatusString and BtnEnable, which are
                // derived from this value, get no notification of their own.
                if (value == _ExecStatus)
                    return;

                _ExecStatus = value;
                Notify("ExecStatus");
            }
        }

        /// <summary>
        /// Built fresh on each read as the status code, a colon, and the text returned by
        /// Func.GetResource for the key "ExecStatus." plus the code. For ExecStatus "0" the key is
        /// "ExecStatus.0" and the result starts with "0:". A null ExecStatus gives the key
        /// "ExecStatus." and a result beginning with ":". The setter ignores any value written.
        /// </summary>
        public string ExecStatusString
        {
            get { return ExecStatus + ":" + Func.GetResource("ExecStatus." + ExecStatus, "").ToString(); }
            set
            {

            }
        }

        /// <summary>
        /// Holds an arbitrary object, set to this instance by the constructor; the setter replaces
        /// it without raising PropertyChanged.
        /// </summary>
        private object _dataobj;
        public object dataobj
        {
            get
            {
                return _dataobj;
            }
            set
            {
                _dataobj = value;
            }
        }
    }
}
