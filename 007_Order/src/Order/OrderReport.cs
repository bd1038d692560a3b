/*
 * A report view limited to one account. The constructor records as visible every accountMap key
 * that equals the account or ends in "-" plus the account, then posts a local message to create
 * the view.
 */
using System.Linq;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// 單一帳號的委託回報 (UserControl2 只顯示該帳號, account 可為 "BrokerID-Account" 或帳號)
    /// </summary>
    public class OrderReport : UserControl2
    {
        public OrderReport(string account)
        {
            groupID = account;
            Common.dict_groupID_showAcc[account] = Common.accountMap.Keys.Where(k => k == account || k.EndsWith("-" + account)).ToList();
            OnFrameworkMessageEx(this, MessageType.LOCAL, null, "OrderManager_CreateView");
        }
    }
}
