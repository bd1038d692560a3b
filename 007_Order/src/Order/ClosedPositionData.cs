using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Order
{
    /// <summary>
    /// 平倉列 (明細與彙總, ToggleButtons建立, ClosedPosition/ClosedPositionDetail顯示)
    /// </summary>
    public class ClosedPositionData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when the value differs by Equals, so assigning the same text
        /// again does not refresh bindings. CallerMemberName puts the caller's name in the event,
        /// so Set must be called directly from the property's own setter.
        /// </summary>
        bool Set<T>(ref T field, T value, [CallerMemberName] string name = null) { if (Equals(field, value)) return false; field = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); return true; }

        string _Account, _AccountName, _BrokerID, _BrokerName, _ClosePrice, _CloseProfitByDate, _CloseProfitByTrade, _Fee, _Tax, _OpenPrice, _OrderID, _OrgOrderID, _Symbol, _TransactDate, _Index;
        int _Side, _CloseVolume, _LongLots, _ShortLots, _ColorCloseProfitByDate, _ColorCloseProfitByTrade, _BGColor;
        /// <summary>
        /// Copied from Common.ColsedPositionHeight when the row is built. Changing that static
        /// later leaves existing rows at their old height.
        /// </summary>
        double _RowDetailsMaxHeight = Common.ColsedPositionHeight;

        public string Account { get { return _Account; } set { Set(ref _Account, value); } }
        public string AccountName { get { return _AccountName; } set { Set(ref _AccountName, value); } }
        public string BrokerID { get { return _BrokerID; } set { Set(ref _BrokerID, value); } }
        public string BrokerName { get { return _BrokerName; } set { Set(ref _BrokerName, value); } }
        public string ClosePrice { get { return _ClosePrice; } set { Set(ref _ClosePrice, value); } }
        public string CloseProfitByDate { get { return _CloseProfitByDate; } set { Set(ref _CloseProfitByDate, value); } }
        public string CloseProfitByTrade { get { return _CloseProfitByTrade; } set { Set(ref _CloseProfitByTrade, value); } }
        public string Fee { get { return _Fee; } set { Set(ref _Fee, value); } }
        public string Tax { get { return _Tax; } set { Set(ref _Tax, value); } }
        public string OpenPrice { get { return _OpenPrice; } set { Set(ref _OpenPrice, value); } }
        public string OrderID { get { return _OrderID; } set { Set(ref _OrderID, value); } }
        public string OrgOrderID { get { return _OrgOrderID; } set { Set(ref _OrgOrderID, value); } }
        public string Symbol { get { return _Symbol; } set { Set(ref _Symbol, value); } }
        public string TransactDate { get { return _TransactDate; } set { Set(ref _TransactDate, value); } }
        public string Index { get { return _Index; } set { Set(ref _Index, value); } }
        public int Side { get { return _Side; } set { Set(ref _Side, value); } }
        public int CloseVolume { get { return _CloseVolume; } set { Set(ref _CloseVolume, value); } }
        public int LongLots { get { return _LongLots; } set { Set(ref _LongLots, value); } }
        public int ShortLots { get { return _ShortLots; } set { Set(ref _ShortLots, value); } }
        public int ColorCloseProfitByDate { get { return _ColorCloseProfitByDate; } set { Set(ref _ColorCloseProfitByDate, value); } }
        public int ColorCloseProfitByTrade { get { return _ColorCloseProfitByTrade; } set { Set(ref _ColorCloseProfitByTrade, value); } }
        public int BGColor { get { return _BGColor; } set { Set(ref _BGColor, value); } }
        public double RowDetailsMaxHeight { get { return _RowDetailsMaxHeight; } set { Set(ref _RowDetailsMaxHeight, value); } }

        /// <summary>
        /// This is get-only, so the collection instance stays fixed for anything bound to it. Rows
        /// of the same type nest here; fill or clear it rather than replacing it.
        /// </summary>
        public ObservableCollection<ClosedPositionData> DetailData { get; } = new ObservableCollection<ClosedPositionData>();
    }
}
