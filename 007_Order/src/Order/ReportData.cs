/*
 * One order-report row for data binding. The constructor copies every field, and each setter goes
 * through Set, which stores the value and raises PropertyChanged only on a real change. Some
 * setters fan out: Account, COND, ExecType and LeavesQty also notify the read-only properties that
 * depend on them. New prices and leaves quantity are copied into the _Change fields that hold the
 * amended values. DetailData holds the fill rows under this report.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Order
{
    /// <summary>
    /// 委託回報列 (ToggleButtons建立, UserControl2顯示)
    /// </summary>
    public class ReportData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for any name, including computed properties that have no field of
        /// their own.
        /// </summary>
        protected void Notify(string propName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        /// <summary>
        /// CallerMemberName supplies the calling property's name. Equals compares by value, so
        /// setting the same string or number again raises nothing and returns false.
        /// </summary>
        bool Set<T>(ref T field, T value, [CallerMemberName] string name = null) { if (Equals(field, value)) return false; field = value; Notify(name); return true; }

        public ReportData(string date, string time, string brokerID, string account, string reportID, string product, string side, int positionEffect,
            string status, int orderQty, int cumQty, string stopPrice, string orderPrice, string avgPrice, string c13, string execTypeText, string trader,
            int orderType, int timeInForce, string orderID, string cond, string itsOdSeq, int execType, int leavesQty, string strikePrice, string callPut,
            string symbol, string group, string touchCondition, int originalQty, int errorCode, int slicedType)
        {
            // Assigning through the setters also seeds OrderPrice_Change, StopPrice_Change and
            // OrderQty_Change from the initial prices and leaves quantity. ProductName starts out
            // equal to the product.
            Date = date; Time = time; BrokerID = brokerID; Account = account; ReportID = reportID; Product = product; ProductName = product; Side = side;
            PositionEffect = positionEffect; Status = status; OrderQty = orderQty; CumQty = cumQty; StopPrice = stopPrice; OrderPrice = orderPrice;
            AvgPrice = avgPrice; C13 = c13; ExecTypeText = execTypeText; Trader = trader; OrderType = orderType; TimeInForce = timeInForce; OrderID = orderID;
            COND = cond; ItsOdSeq = itsOdSeq; ExecType = execType; LeavesQty = leavesQty; StrikePrice = strikePrice; CallPut = callPut; Symbol = symbol;
            Group = group; TouchCondition = touchCondition; OriginalQty = originalQty; ErrorCode = errorCode; SlicedType = slicedType;
            // The price and quantity edit area starts hidden.
            ChangePriceQtyVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Backing fields; assignments must go through Set so that bindings are notified.
        /// </summary>
        string _Date, _Time, _BrokerID, _Account, _ReportID, _Product, _ProductName, _Side, _Status, _StopPrice, _OrderPrice, _AvgPrice, _C13, _ExecTypeText,
            _Trader, _OrderID, _COND, _ItsOdSeq, _StrikePrice, _CallPut, _Symbol, _Group, _TouchCondition, _OrderPrice_Change, _StopPrice_Change;
        int _PositionEffect, _OrderQty, _CumQty, _OrderType, _TimeInForce, _ExecType, _LeavesQty, _OriginalQty, _ErrorCode, _SlicedType, _OrderQty_Change;
        Visibility _ChangePriceQtyVisibility;

        public string Date { get { return _Date; } set { Set(ref _Date, value); } }
        public string Time { get { return _Time; } set { Set(ref _Time, value); } }
        public string BrokerID { get { return _BrokerID; } set { Set(ref _BrokerID, value); } }
        /// <summary>
        /// ShowAccount reads the same field, so its binding has to be notified separately.
        /// </summary>
        public string Account { get { return _Account; } set { if (Set(ref _Account, value)) Notify("ShowAccount"); } }
        public string ShowAccount { get { return _Account; } }
        public string ReportID { get { return _ReportID; } set { Set(ref _ReportID, value); } }
        public string Product { get { return _Product; } set { Set(ref _Product, value); } }
        public string ProductName { get { return _ProductName; } set { Set(ref _ProductName, value); } }
        public string Side { get { return _Side; } set { Set(ref _Side, value); } }
        public int PositionEffect { get { return _PositionEffect; } set { Set(ref _PositionEffect, value); } }
        public string Status { get { return _Status; } set { Set(ref _Status, value); } }
        public int OrderQty { get { return _OrderQty; } set { Set(ref _OrderQty, value); } }
        public int CumQty { get { return _CumQty; } set { Set(ref _CumQty, value); } }
        /// <summary>
        /// Setting a new stop or order price resets the matching _Change copy to that price,
        /// replacing whatever amended value it held.
        /// </summary>
        public string StopPrice { get { return _StopPrice; } set { if (Set(ref _StopPrice, value)) StopPrice_Change = value; } }
        public string OrderPrice { get { return _OrderPrice; } set { if (Set(ref _OrderPrice, value)) OrderPrice_Change = value; } }
        public string AvgPrice { get { return _AvgPrice; } set { Set(ref _AvgPrice, value); } }
        public string C13 { get { return _C13; } set { Set(ref _C13, value); } }
        public string ExecTypeText { get { return _ExecTypeText; } set { Set(ref _ExecTypeText, value); } }
        public string Trader { get { return _Trader; } set { Set(ref _Trader, value); } }
        public int OrderType { get { return _OrderType; } set { Set(ref _OrderType, value); } }
        public int TimeInForce { get { return _TimeInForce; } set { Set(ref _TimeInForce, value); } }
        public string OrderID { get { return _OrderID; } set { Set(ref _OrderID, value); } }
        /// <summary>
        /// TrailingAmount is an alias of COND, so its binding has to be notified here too.
        /// </summary>
        public string COND { get { return _COND; } set { if (Set(ref _COND, value)) Notify("TrailingAmount"); } }
        public string TrailingAmount { get { return _COND; } }
        public string ItsOdSeq { get { return _ItsOdSeq; } set { Set(ref _ItsOdSeq, value); } }
        /// <summary>
        /// BtnEnable and ChangeBtnEnable are computed from ExecType and LeavesQty, so both of those
        /// setters notify them.
        /// </summary>
        public int ExecType { get { return _ExecType; } set { if (Set(ref _ExecType, value)) { Notify("BtnEnable"); Notify("ChangeBtnEnable"); } } }
        /// <summary>
        /// A new leaves quantity also becomes the default amended quantity. Example: LeavesQty
        /// dropping from 5 to 0 sets OrderQty_Change to 0 and turns BtnEnable false.
        /// </summary>
        public int LeavesQty { get { return _LeavesQty; } set { if (Set(ref _LeavesQty, value)) { OrderQty_Change = value; Notify("BtnEnable"); Notify("ChangeBtnEnable"); } } }
        public string StrikePrice { get { return _StrikePrice; } set { Set(ref _StrikePrice, value); } }
        public string CallPut { get { return _CallPut; } set { Set(ref _CallPut, value); } }
        public string Symbol { get { return _Symbol; } set { Set(ref _Symbol, value); } }
        public string Group { get { return _Group; } set { Set(ref _Group, value); } }
        public string TouchCondition { get { return _TouchCondition; } set { Set(ref _TouchCondition, value); } }
        public int OriginalQty { get { return _OriginalQty; } set { Set(ref _OriginalQty, value); } }
        public int ErrorCode { get { return _ErrorCode; } set { Set(ref _ErrorCode, value); } }
        public int SlicedType { get { return _SlicedType; } set { Set(ref _SlicedType, value); } }

        //改價改量
        public int OrderQty_Change { get { return _OrderQty_Change; } set { Set(ref _OrderQty_Change, value); } }
        public string OrderPrice_Change { get { return _OrderPrice_Change; } set { Set(ref _OrderPrice_Change, value); } }
        public string StopPrice_Change { get { return _StopPrice_Change; } set { Set(ref _StopPrice_Change, value); } }
        public Visibility ChangePriceQtyVisibility { get { return _ChangePriceQtyVisibility; } set { Set(ref _ChangePriceQtyVisibility, value); } }
        //可刪單(委託中且有未成交量)
        public bool BtnEnable { get { return ToggleButtons.list_execType1.Contains(_ExecType) && _LeavesQty > 0; } }
        /// <summary>
        /// Follows the same rule as BtnEnable, exposed under a second name so another binding can
        /// use it.
        /// </summary>
        public bool ChangeBtnEnable { get { return BtnEnable; } }

        //成交明細
        public ObservableCollection<ReportData> DetailData { get; } = new ObservableCollection<ReportData>();
    }
}
