// Stands in for the platform's shell window: one page per module; answers the messages addressed to the platform (I4_ExecApp).
using System.Windows;
using I4Framework;
using static I4Framework.Define;

namespace Host
{
    public partial class MainWindow : Window
    {
        readonly TechApp.DayTrendControl dayTrend;

        public MainWindow()
        {
            Prop.MainWindow = this;
            InitializeComponent();
            Prop.MainPage = OM_MainGrid;
            dayTrend = new TechApp.DayTrendControl();
            Func.RegisterMessage(this, "I4_ExecApp");
        }

        // The chart pages are built the first time they are shown and then stay loaded; the day-trend chart is made with the
        // window (so it hears the symbols chosen before) and put back on its page each time it is shown, once its Unloaded has
        // run (WPF cancels an Unloaded/Loaded pair within one pass), so that its Loaded catches up with the symbol.
        private void Page_Checked(object sender, RoutedEventArgs e)
        {
            if (sender == TechTraderPage && TechTraderHost.Content == null)
                TechTraderHost.Content = new TechTrader.UserControl1();
            else if (sender == TechAppPage && TechAppHost.Content == null)
                TechAppHost.Content = new TechApp.UserControl2();
            else if (sender == DayTrendPage)
            {
                DayTrendHost.Content = null;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => DayTrendHost.Content = dayTrend));
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            string[] app = MsgData.ToString().Split(new[] { '?' }, 2);
            if (app[0] == "A00007")
            {
                TechTraderPage.IsChecked = true;
                Func.SendMessage(this, MessageType.NORMAL, new string[] { app[0], "", "", app.Length > 1 ? app[1] : "" }, "I4_APP_RUN");
            }
            else
                Func.SystemLogger(LogStatus.INFO, this, "I4_ExecApp: module " + app[0] + " is not in this program", MsgData.ToString());
        }
    }
}
