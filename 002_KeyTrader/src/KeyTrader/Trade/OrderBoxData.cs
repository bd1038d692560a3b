/*
 * Backs the order box form. It carries the account, broker, symbol, contract, price, side and
 * quantity of an order, along with position and average-price figures and Visibility flags named
 * after order-type and time-in-force choices. Most setters skip equal values and then call Notify.
 * ShowAccount, SumBuyQtyString and SumSellQtyString have no storage of their own; they are rebuilt
 * from other fields on every read. For that reason, the setters of their source fields raise the
 * change under the derived names, so bound text refreshes.
 */
using System.Windows;

namespace KeyTrader.Trade
{
    /// <summary>
    /// Only SumBuyQty and SumSellQty raise a change for a second property name. Account and
    /// AccountName raise only "ShowAccount".
    /// </summary>
    public class OrderBoxData : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with none attached, the call is
        /// a no-op.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// String fields start as null until assigned, either by the second constructor or by a
        /// setter.
        /// </summary>
        string _Account;
        string _AccountName;
        string _BrokerID;
        string _Symbol;
        string _Price;
        string _Contract;
        /// <summary>
        /// Side and Qty are given a start value of 1 by the parameterless constructor. No range is
        /// enforced on any int here.
        /// </summary>
        int _Side;
        int _Qty;
        int _YQty;
        int _TQty;
        int _SumBuyQty;
        int _SumSellQty;
        string _AvgPrice;
        string _BuyAvgPrice;
        string _SellAvgPrice;

        /// <summary>
        /// Text fields, each with its own notification; nothing in this class ties them to Side or
        /// to the Visibility flags.
        /// </summary>
        string _Position;
        string _BuySell;
        string _TimeInForce;
        string _OrderType;
        string _PositionEffect;

        /// <summary>
        /// Starts at 0 and is exposed as Color_Position, under a name that differs from the field
        /// name.
        /// </summary>
        int _ColorPosition ;

        /// <summary>
        /// Visibility is an enum whose default is Visible. Every flag below therefore starts
        /// visible until something sets it to Hidden or Collapsed.
        /// </summary>
        Visibility _RODVisibility;
        Visibility _IOCVisibility;
        Visibility _FOKVisibility;
        Visibility _LimitFlagVisibility;
        Visibility _MarketFlagVisibility;
        Visibility _AdvanceItemVisibility;
        Visibility _StopFlagVisibility;
        Visibility _StopLimitFlagVisibility;

        /// <summary>
        /// Holds a reference exposed as dataobj. Both constructors point it at this instance
        /// itself.
        /// </summary>
        object _dataobj;

        /// <summary>
        /// Defaults for an empty form: side and quantity 1, everything else at its type default,
        /// and dataobj pointing at itself.
        /// </summary>
        public OrderBoxData()
        {
            _Side = 1;
            _Qty = 1;
            _dataobj = this;
        }

        /// <summary>
        /// symbolName is stored as Contract. Price, averages, sums and flags stay at defaults. Side
        /// and qty are taken as given, so 0 or negative values are kept.
        /// </summary>
        public OrderBoxData(string account, string accountname, string brokerid, string symbol, string symbolName, int side, int qty)
        {            
            _Account = account;
            _AccountName = accountname;
            _BrokerID = brokerid;
            _Symbol = symbol;
            _Contract = symbolName;
            _Side = side;
            _Qty = qty;
            _dataobj = this;
        }

        public string Account
        {
            get
            {
                return this._Account;
            }
            set
            {
                if (this._Account == value)
                {
                    return;
                }
                this._Account = value;
                // The notification goes out under "ShowAccount", the combined text built from
                // Account and AccountName.
                this.Notify("ShowAccount");
            }
        }
        public string AccountName
        {
            get
            {
                return this._AccountName;
            }
            set
            {
                if (this._AccountName == value)
                {
                    return;
                }
                this._AccountName = value;
                this.Notify("ShowAccount");
            }
        }
        public string BrokerID
        {
            get
            {
                return this._BrokerID;
            }
            set
            {
                if (this._BrokerID == value)
                {
                    return;
                }
                this._BrokerID = value;
                this.Notify("BrokerID");
            }
        }
        /// <summary>
        /// Read-only in effect: the empty setter lets a two-way binding write without error, but
        /// the value is discarded.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                // Example: Account "A1" and AccountName "Main" give "A1 (Main)". Null parts join
                // as empty text, so with both unset the result is " ()".
                return this.Account + " (" + this.AccountName + ")";
            }
            set
            { }
        }

        public string Symbol
        {
            get
            {
                return this._Symbol;
            }
            set
            {
                if (this._Symbol == value)
                {
                    return;
                }
                this._Symbol = value;
                this.Notify("Symbol");
            }
        }


        public string Price
        {
            get
            {
                return this._Price;
            }
            set
            {
                if (this._Price == value)
                {
                    return;
                }
                this._Price = value;
                this.Notify("Price");
            }
        }
        public string Contract
        {
            get
            {
                return this._Contract;
            }
            set
            {
                // With no equality check, every assignment raises "Contract", even when the value
                // is unchanged.
                this._Contract = value;
                this.Notify("Contract");
            }
        }
        /// <summary>
        /// Side is a plain int. Which value means which side is not defined in this class.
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
                {
                    return;
                }
                this._Side = value;
                this.Notify("Side");
            }
        }

        /// <summary>
        /// Raises both the int and the text names, because SumBuyQtyString is derived from this
        /// field and has nothing of its own to notify from.
        /// </summary>
        public int SumBuyQty
        {
            get
            {
                return this._SumBuyQty;
            }
            set
            {
                if (this._SumBuyQty == value)
                {
                    return;
                }
                this._SumBuyQty = value;
                this.Notify("SumBuyQty");
                this.Notify("SumBuyQtyString");
            }
        }
        public string SumBuyQtyString
        {
            get
            {
                // Zero shows as blank instead of "0". For example, 0 gives "" and 12 gives "12".
                if (_SumBuyQty != 0) return _SumBuyQty.ToString();
                else return "";
            }
            // The empty setter discards writes, so the text cannot change the stored sum.
            set
            { }
        }

        public int SumSellQty
        {
            get
            {
                return this._SumSellQty;
            }
            set
            {
                if (this._SumSellQty == value)
                {
                    return;
                }
                this._SumSellQty = value;
                this.Notify("SumSellQty");
                // As with buying, the string form is refreshed together with the int.
                this.Notify("SumSellQtyString");
            }
        }
        public string SumSellQtyString
        {
            get
            {
                // Same zero-to-blank rule as SumBuyQtyString: 0 gives "" and -3 gives "-3".
                if (_SumSellQty != 0) return _SumSellQty.ToString();
                else return "";
            }
            set
            { }
        }

        public int TQty
        {
            get
            {
                return this._TQty;
            }
            set
            {
                if (this._TQty == value)
                {
                    return;
                }
                this._TQty = value;
                this.Notify("TQty");
            }
        }

        public int YQty
        {
            get
            {
                return this._YQty;
            }
            set
            {
                if (this._YQty == value)
                {
                    return;
                }
                this._YQty = value;
                this.Notify("YQty");
            }
        }

        /// <summary>
        /// Nothing links Qty to YQty, TQty or the sums; each is set and notified on its own.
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
                {
                    return;
                }
                this._Qty = value;
                this.Notify("Qty");
            }
        }

        public string AvgPrice
        {
            get
            {
                return this._AvgPrice;
            }
            set
            {
                if (this._AvgPrice == value)
                {
                    return;
                }
                this._AvgPrice = value;
                this.Notify("AvgPrice");
            }
        }

        public string BuyAvgPrice
        {
            get
            {
                return _BuyAvgPrice;
            }
            set
            {
                // Same skip-if-equal rule as the other setters, written without braces.
                if (this._BuyAvgPrice == value)
                    return;
                this._BuyAvgPrice = value;
                Notify("BuyAvgPrice");
            }
        }

        public string SellAvgPrice
        {
            get
            {
                return this._SellAvgPrice;
            }
            set
            {
                if (this._SellAvgPrice == value)
                {
                    return;
                }
                this._SellAvgPrice = value;
                this.Notify("SellAvgPrice");
            }
        }

        public string Position
        {
            get
            {
                return this._Position;
            }
            set
            {
                if (this._Position == value)
                {
                    return;
                }
                this._Position = value;
                this.Notify("Position");
            }
        }

        public string BuySell
        {
            get
            {
                return this._BuySell;
            }
            set
            {
                if (this._BuySell == value)
                {
                    return;
                }
                this._BuySell = value;
                this.Notify("BuySell");
            }
        }

        public string TimeInForce
        {
            get
            {
                return this._TimeInForce;
            }
            set
            {
                if (this._TimeInForce == value)
                {
                    return;
                }
                this._TimeInForce = value;
                this.Notify("TimeInForce");
            }
        }

        public string OrderType
        {
            get
            {
                return this._OrderType;
            }
            set
            {
                if (this._OrderType == value)
                {
                    return;
                }
                this._OrderType = value;
                this.Notify("OrderType");
            }
        }

        public string PositionEffect
        {
            get
            {
                return this._PositionEffect;
            }
            set
            {
                if (this._PositionEffect == value)
                {
                    return;
                }
                this._PositionEffect = value;
                this.Notify("PositionEffect");
            }
        }

        /// <summary>
        /// Bindings must use the name Color_Position, which is also the name sent to Notify.
        /// </summary>
        public int Color_Position
        {
            get
            {
                return _ColorPosition;
            }
            set
            {
                if (_ColorPosition == value) return;
                _ColorPosition = value;
                this.Notify("Color_Position");
            }
        }

        /// <summary>
        /// Each Visibility property compares enum values and notifies under its own name. Hiding or
        /// showing one flag never changes another.
        /// </summary>
        public Visibility RODVisibility
        {
            get
            {
                return this._RODVisibility;
            }
            set
            {
                if (this._RODVisibility == value)
                {
                    return;
                }
                this._RODVisibility = value;
                this.Notify("RODVisibility");
            }
        }

        public Visibility IOCVisibility
        {
            get
            {
                return this._IOCVisibility;
            }
            set
            {
                if (this._IOCVisibility == value)
                {
                    return;
                }
                this._IOCVisibility = value;
                this.Notify("IOCVisibility");
            }
        }

        public Visibility FOKVisibility
        {
            get
            {
                return this._FOKVisibility;
            }
            set
            {
                if (this._FOKVisibility == value)
                {
                    return;
                }
                this._FOKVisibility = value;
                this.Notify("FOKVisibility");
            }
        }

        public Visibility LimitFlagVisibility
        {
            get
            {
                return this._LimitFlagVisibility;
            }
            set
            {
                if (this._LimitFlagVisibility == value)
                {
                    return;
                }
                this._LimitFlagVisibility = value;
                this.Notify("LimitFlagVisibility");
            }
        }

        public Visibility MarketFlagVisibility
        {
            get
            {
                return this._MarketFlagVisibility;
            }
            set
            {
                if (this._MarketFlagVisibility == value)
                {
                    return;
                }
                this._MarketFlagVisibility = value;
                this.Notify("MarketFlagVisibility");
            }
        }

        public Visibility AdvanceItemVisibility
        {
            get
            {
                return this._AdvanceItemVisibility;
            }
            set
            {
                if (this._AdvanceItemVisibility == value) 
                {
                    return;
                }
                this._AdvanceItemVisibility = value;
                this.Notify("AdvanceItemVisibility");
            }
        }

        public Visibility StopFlagVisibility
        {
            get 
            {
                return this._StopFlagVisibility;
            }
            set
            {
                if (this._StopFlagVisibility == value)
                {
                    return;
                }
                this._StopFlagVisibility = value;
                this.Notify("StopFlagVisibility");
            }
        }

        public Visibility StopLimitFlagVisibility
        {
            get
            {
                return this._StopLimitFlagVisibility;
            }
            set
            {
                if (this._StopLimitFlagVisibility == value)
                {
                    return;
                }
                this._StopLimitFlagVisibility = value;
                this.Notify("StopLimitFlagVisibility");
            }
        }
        /// <summary>
        /// Unlike the other properties, assigning here raises no change notification.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                // Replaces the self-reference set by both constructors. Null is accepted.
                _dataobj = value;
            }
        }
    }
}
