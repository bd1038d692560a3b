namespace TechOrder2
{
    /// <summary>
    /// 下單種類: TC_sentBuySell/TC_PlaceOrder 的 type (NONE 平倉, PROFIT 停利, STOPLOSS 停損, OCO 二擇一),
    /// TC_NewPlaceOrder 的 orderType (下單面板 ROD/IOC/FOK = 1/2/3)
    /// </summary>
    public enum OrderType
    {
        /// <summary>
        /// Names share values, so NONE equals DEFAULT, and ORDER_ROD/IOC/FOK equal
        /// PROFIT/STOPLOSS/OCO. A switch on the value cannot tell them apart.
        /// </summary>
        NONE = 0, DEFAULT = 0, PROFIT = 1, STOPLOSS = 2, OCO = 3, ALERT = 4, LINEOCO = 5,
        ORDER_ROD = 1, ORDER_IOC = 2, ORDER_FOK = 3
    }

    /// <summary>
    /// 成交後自動下的保護單
    /// </summary>
    public enum OrderPlaceType
    {
        PLACE_PROFIT = 1, PLACE_STOPLOSS = 2, PLACE_PROFIT0STOPLOSS = 3
    }
}
