/*
 * Bindable position summary for one symbol. The six string properties raise PropertyChanged
 * through Set, while the numeric fields are plain fields.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TechOrder2
{
    /// <summary>
    /// 商品部位 (OrderContainer.m_position, TechTrader 下單面板的 DataContext)
    /// </summary>
    public class SymbolPosition : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Assigning these fields raises no change notification.
        /// </summary>
        public int iBuyPosition, iSellPosition;
        public long buyPrice, sellPrice;
        string _buy, _sell, _net, _value, _avg, _today;

        public string buyPosition { get { return _buy; } set { Set(ref _buy, value); } }
        public string sellPosition { get { return _sell; } set { Set(ref _sell, value); } }
        public string netPosition { get { return _net; } set { Set(ref _net, value); } }
        public string netValue { get { return _value; } set { Set(ref _value, value); } }
        public string avgPrice { get { return _avg; } set { Set(ref _avg, value); } }
        public string todayPosition { get { return _today; } set { Set(ref _today, value); } }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter announces itself.
        /// The event fires even when the value is unchanged.
        /// </summary>
        void Set(ref string field, string value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
