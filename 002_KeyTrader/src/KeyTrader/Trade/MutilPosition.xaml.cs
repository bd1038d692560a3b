/*
 * A position grid filtered to the selected account, which also registers as a hotkey host. The
 * constructor builds a ListCollectionView over AccountManager.mutilpositionDataList, registers the
 * host, and listens on three message groups: a focus group of its own plus change-account and
 * refresh groups. It then applies the account filter. A focus message selects the first row if
 * none is selected and focuses the grid. Account and refresh messages re-filter or refresh the
 * view. GotFocus and LostFocus show or clear a highlight border.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Threading;
using I4Framework;

namespace KeyTrader.Trade
{
    /// <summary>
    /// Interaction logic for MutilPosition.xaml
    /// </summary>
    public partial class MutilPosition : UserControl, IHotkeyHost
    {
        /// <summary>
        /// GotFocus and LostFocus are routed events, so focus moving to any child inside the
        /// control also toggles the border.
        /// </summary>
        private void Position_GotFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Func.GetResource("KeyTrader.Focus.Border") as SolidColorBrush;
        }

        private void Position_LostFocus(object sender, RoutedEventArgs e)
        {
            BorderFocus.BorderBrush = Brushes.Transparent;
        }

        ListCollectionView view;

        string listType;

        string ucFocusGroup = "";

        int frozenColumnIndex = -1;

        /// <summary>
        /// The key under which the control registers with MainControl, also returned by HostID.
        /// </summary>
        string m_strHostID = "MutilPosition";

        public MutilPosition()
        {
            InitializeComponent();

            this.GotFocus += Position_GotFocus;
            this.LostFocus += Position_LostFocus;

            try
            {
                if (view == null)
                {
                    view = new ListCollectionView(AccountManager.mutilpositionDataList);
                    myDataGrid.ItemsSource = view;
                    myDataGrid.UpdateLayout();

                    // Registration happens only after the view is built and bound, so a failure
                    // there leaves the control without a hotkey host.
                    MainControl.RegisterHotkeyHost(m_strHostID, this);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // The focus group name is built from this instance's hash code, so a focus request can
            // address this control separately from others.
            ucFocusGroup = "KeyTrader_Focus" + this.GetHashCode().ToString();
            Func.RegisterMessage(this, ucFocusGroup, false);

            Func.RegisterMessage(this, "KeyTrader_MutilPosition_ChangeAccount", false);
            Func.RegisterMessage(this, "KeyTrader_MutilPosition_RefreshData", false);
            SetFilter();
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            try
            {
                if (Group.ToString() == ucFocusGroup)
                {
                    // ContextIdle defers selection and focus until pending layout and input work
                    // is done, so the grid can take focus.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {
                        if (myDataGrid.SelectedIndex < 0) myDataGrid.SelectedIndex = 0;
                        myDataGrid.Focus();
                    }));
                    return;
                }

                switch (Group.ToString())
                {
                    case "KeyTrader_MutilPosition_ChangeAccount":
                        SetFilter();
                        break;

                    case "KeyTrader_MutilPosition_RefreshData":
                        if (view != null)
                        {
                            view.Refresh();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetFilter(string symbol = "")
        {
            if (view != null)
            {
                // A row passes only when its "BrokerID-Account" key equals
                // AccountManager.strSelectedAccount, which is read at filter time. Other item
                // types are hidden.
                view.Filter = (item) =>
                {
                    PositionData data = item as PositionData;
                    if (data != null)
                    {
                        if (data.BrokerID + "-" + data.Account == AccountManager.strSelectedAccount) return true;
                    }
                    return false;
                };

                if (view != null) view.Refresh();
            }
        }

        private HotkeySection m_HotkeySection;

        public string HostID
        {
            get { return m_strHostID; }
        }

        /// <summary>
        /// Assigning the same section object does nothing. A different one triggers HotkeyLoaded to
        /// apply its hotkeys.
        /// </summary>
        public HotkeySection HostHotkeySection
        {
            get
            {
                return m_HotkeySection;
            }
            set
            {
                if (value == m_HotkeySection) return;
                m_HotkeySection = value;
                HotkeyLoaded();
            }
        }

        /// <summary>
        /// Applies each hotkey in the section through HotkeyUpdate. An exception is logged and
        /// stops the loop at that item.
        /// </summary>
        public void HotkeyLoaded()
        {
            if (m_HotkeySection == null) return;
            try
            {
                foreach (var item in m_HotkeySection.HotkeyList)
                {
                    HotkeyUpdate(item);
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void HotkeyUpdate(HotkeyObject data)
        {
            if (m_HotkeySection == null) return;
        }
    }
}
