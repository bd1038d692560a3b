// Stands in for the platform's NewOrderBox module (order entry from a position): the order box, the window that holds it, and the order manager's view flags.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NewOrderBox
{
    public class OrderBox : UserControl
    {
        readonly TextBlock text = new TextBlock { Margin = new Thickness(8) };
        public OrderBox(int type, string account, string brokerID, string symbol, int qty, int side) { Content = text; SetData(type, account, brokerID, symbol, qty, side); }
        public void SetData(int type, string account, string brokerID, string symbol, int qty, int side) => text.Text = $"{brokerID} {account}\n{symbol}\ntype {type}  side {side}  qty {qty}";
    }

    public class OrderBoxWindow : Window
    {
        public OrderBoxWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            Closing += (s, e) => { Hide(); e.Cancel = true; };
        }
    }

    public class SOData : INotifyPropertyChanged
    {
        bool isAnalysisAll, enableAnalysisAll;
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsAnalysisAll { get => isAnalysisAll; set { isAnalysisAll = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAnalysisAll))); } }
        public bool EnableAnalysisAll { get => enableAnalysisAll; set { enableAnalysisAll = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnableAnalysisAll))); } }
    }
}
