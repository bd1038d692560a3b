/*
 * Holds the editable fields of a single order as bindable properties, raising PropertyChanged
 * whenever one of them actually changes so a WPF view stays in step with it. Prices, stop price,
 * strike price and contract are kept as raw strings with no parsing, while order type, time in
 * force and quantity are integers. Each integer code has a separate string property, and nothing
 * in this class keeps a code and its text in agreement, so callers must set both. No property
 * depends on another, so they can be set in any order.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using I4Framework;

namespace Order
{
    public class EditOrderData : INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name only when at least one handler is attached;
        /// with none, the call does nothing. The name must match the property's exact spelling,
        /// because a mismatch raises an event no binding listens for and the view silently stops
        /// updating.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion PropertyChanged

        public EditOrderData()
        {
        }

        private string _StrikePrice;
        public string StrikePrice
        {
            get { return _StrikePrice; }
            set
            {
                // Strings compare by value here, so assigning an equal string (or null over null)
                // returns early and raises no event; only a real change reaches Notify.
                if (_StrikePrice == value)
                {
                    return;
                }
                else
                {
                    _StrikePrice = value;
                    Notify("StrikePrice");
                }
            }
        }

        private string _Contract;
        public string Contract
        {
            get { return _Contract; }
            set
            {
                if (_Contract == value)
                {
                    return;
                }
                else
                {
                    _Contract = value;
                    Notify("Contract");
                }
            }
        }

        private int _OrderType;
        public int OrderType
        {
            get { return _OrderType; }
            set
            {
                // An int field starts at zero, so setting OrderType to 0 on a fresh instance
                // counts as no change and raises no notification; the same holds for TimeInForce
                // and Qty.
                if (_OrderType == value)
                {
                    return;
                }
                else
                {
                    _OrderType = value;
                    Notify("OrderType");
                }
            }
        }

        private string _OrderTypeString;
        public string OrderTypeString
        {
            get { return _OrderTypeString; }
            set
            {
                if (_OrderTypeString == value)
                {
                    return;
                }
                else
                {
                    _OrderTypeString = value;
                    Notify("OrderTypeString");
                }
            }
        }

        private int _TimeInForce;
        public int TimeInForce
        {
            get { return _TimeInForce; }
            set
            {
                if (_TimeInForce == value)
                {
                    return;
                }
                else
                {
                    _TimeInForce = value;
                    Notify("TimeInForce");
                }
            }
        }

        private string _TimeInForceString;
        public string TimeInForceString
        {
            get { return _TimeInForceString; }
            set
            {
                if (_TimeInForceString == value)
                {
                    return;
                }
                else
                {
                    _TimeInForceString = value;
                    Notify("TimeInForceString");
                }
            }
        }

        private string _Price;
        public string Price
        {
            get { return _Price; }
            set
            {
                if (_Price == value)
                {
                    return;
                }
                else
                {
                    _Price = value;
                    Notify("Price");
                }
            }
        }

        private string _StopPrice;
        public string StopPrice
        {
            get { return _StopPrice; }
            set
            {
                if (_StopPrice == value)
                {
                    return;
                }
                else
                {
                    _StopPrice = value;
                    Notify("StopPrice");
                }
            }
        }

        /// <summary>
        /// Qty accepts any int, including zero and negatives; no range check happens here.
        /// </summary>
        private int _Qty;
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value)
                {
                    return;
                }
                else
                {
                    _Qty = value;
                    Notify("Qty");
                }
            }
        }
    }
}
