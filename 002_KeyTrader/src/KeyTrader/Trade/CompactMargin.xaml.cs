/*
 * Shows the margin rows of the currently selected account in a grid. On the first Loaded event it
 * wraps AccountManager.marginDataList in a ListCollectionView, binds it to the grid and filters it
 * by the selected account. Framework messages then either rebuild the filter after an account
 * change or just re-run it after new data arrives. The refresh button only sends a query request
 * for the selected account and never touches the view. Messages that arrive before Loaded find no
 * view and are ignored, and the filter is applied once the view exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;
using MarginData = Order.MarginData;

namespace KeyTrader.Trade
{
    /// <summary>
    /// Interaction logic for CompactMargin.xaml
    /// </summary>
    public partial class CompactMargin : UserControl
    {
        /// <summary>
        /// Stays null until the first Loaded event, so the message handlers and SetFilter do
        /// nothing before then.
        /// </summary>
        ListCollectionView view;

        public CompactMargin()
        {
            InitializeComponent();

            Func.RegisterMessage(this, "KeyTrader_ChangeAccount", false);
            Func.RegisterMessage(this, "KeyTrader_Margin_RefreshData", false);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire more than once, for example when the control is re-added to the
                // visual tree, and the null check keeps a single view and filter.
                if (view == null)
                {
                    view = new ListCollectionView(AccountManager.marginDataList);
                    myDataGrid.ItemsSource = view;
                    myDataGrid.UpdateLayout();

                    SetFilter();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetFilter()
        {
            try
            {
                if (view != null)
                {
                    // The lambda reads AccountManager.strSelectedAccount each time an item is
                    // evaluated, so later account changes only need a Refresh. An item passes when
                    // "BrokerID-Account" equals it, e.g. BrokerID "B1" and Account "123" give
                    // "B1-123". Non-MarginData items, and items whose check throws, are hidden.
                    view.Filter = (item) =>
                    {
                        try
                        {
                            MarginData marginData = item as MarginData;
                            if (marginData != null)
                            {
                                if (AccountManager.strSelectedAccount == marginData.BrokerID + "-" + marginData.Account)
                                {
                                    return true;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        return false;
                    };
                    // Refresh re-runs the filter over the whole list, and clearing the selection
                    // drops cells that may belong to rows that are now hidden.
                    view.Refresh();
                    myDataGrid.UnselectAllCells();
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            try
            {
                if (Group.ToString() == "KeyTrader_ChangeAccount")
                {
                    SetFilter();
                }
                else if (Group.ToString() == "KeyTrader_Margin_RefreshData")
                {
                    if (view != null) view.Refresh();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The selected account key is passed as the message data of the query group.
            Func.SendMessage(this, Define.MessageType.Request, AccountManager.strSelectedAccount, "KeyTrader_QueryMarginData");
        }
    }
}
