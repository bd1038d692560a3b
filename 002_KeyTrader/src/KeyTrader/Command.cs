/*
 * Enums with explicit numeric values for buy/sell direction and dialog kinds, so casts to and from
 * int keep these numbers.
 */
namespace KeyTrader.Command
{
    public static class TC
    {
        public enum BSdefine { Buy = 1, Sell = 2 }
    }

    // DialogWindow 類型: 2 = 全部平倉確認
    public enum WndModel { Message = 2 }
}

namespace KeyTrader.Trade
{
    public class Resource
    {
        // DialogWindow 類型: 5 = 帳號未登入
        public enum DIALOG_MESSAGE_INDEX { ACCOUNT_LOGOUT = 5 }
    }
}
