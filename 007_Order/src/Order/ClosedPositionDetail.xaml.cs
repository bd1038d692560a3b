/*
 * Shows, in a data grid, the closed-position rows that match a chosen broker, account and symbol,
 * plus a window that resets its owner's state when it closes. Once loaded, the control registers
 * for a show message keyed by its groupID and for a shared clear message. A show message clears
 * the grid, then scans Common.closedPositionDatas on a background thread and posts each match back
 * to the UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace Order
{
    public partial class ClosedPositionDetail : System.Windows.Controls.UserControl
    {
        public string groupID = "";
        private ObservableCollection<ClosedPositionData> DetailData = new ObservableCollection<ClosedPositionData>();

        public ClosedPositionDetail()
        {
            InitializeComponent();
            this.Loaded += ClosedPositionDetail_Loaded;
            // Binding once to the observable collection lets later Add and Clear calls refresh the
            // grid without rebinding.
            myDataGrid.ItemsSource = DetailData;
        }

        private void ClosedPositionDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // groupID is read when Loaded fires, so it must be set before then; the suffix lets
            // each detail control receive only its own show message.
            I4Framework.Func.RegisterMessage(this, "OrderManager_ShowClosedPositionDetail" + groupID, false);
            I4Framework.Func.RegisterMessage(this, "OrderManager_ClearClosedPositionDetail", false);
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
			try
			{
                if (Group.ToString() == "OrderManager_ClearClosedPositionDetail")
                {
                    DetailData.Clear();
                }
                else if (Group.ToString() == "OrderManager_ShowClosedPositionDetail" + groupID)
                {
                    // The grid is cleared before the payload type is checked, so a show message
                    // without a ClosedPositionData still empties it.
                    DetailData.Clear();
                    ClosedPositionData ClosedPositionData_new = MsgData as ClosedPositionData;
                    if (ClosedPositionData_new != null)
                    {
                        // The scan runs off the UI thread, so every change to the bound collection
                        // is posted through the Dispatcher.
                        new Thread(() =>
                        {
                            try
                            {
                                foreach (ClosedPositionData data in Common.closedPositionDatas)
                                {
                                    // All three fields must be equal; a row with the same BrokerID
                                    // and Account but another Symbol is skipped.
                                    if (data.BrokerID == ClosedPositionData_new.BrokerID && data.Account == ClosedPositionData_new.Account && data.Symbol == ClosedPositionData_new.Symbol)
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                        {
                                            DetailData.Add(data);
                                        }));
                                }
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.wLOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }).Start();
                    }
                }
            }
			catch(Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.wLOG, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    public partial class ClosedPositionDetailWindow : System.Windows.Window
    {
        public ClosedPosition parent;
        
        public ClosedPositionDetailWindow()
        {
            InitializeComponent();
            Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.Closed += ClosedPositionDetailWindow_Closed;
        }

        private void ClosedPositionDetailWindow_Closed(object sender, EventArgs e)
        {
            // parent must be assigned before the window closes; nulling detail_win and zeroing
            // showDetailType tell it no detail window is open.
            parent.detail_win = null;
            parent.showDetailType = 0;
            // Each summary row's detail height goes back to Common.ColsedPositionHeight.
            foreach (ClosedPositionData data in Common.closedPositionSummary)
            {
                data.RowDetailsMaxHeight = Order.Common.ColsedPositionHeight;
            }
        }
    }
}
