// Stands in for the platform's shell window: one page per module; answers the messages addressed to the platform (I4_ExecApp).
using System.Windows;
using I4Framework;
using static I4Framework.Define;

namespace Host
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            Prop.MainWindow = this;
            InitializeComponent();
            Prop.MainPage = OM_MainGrid;
            Func.RegisterMessage(this, "I4_ExecApp");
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
