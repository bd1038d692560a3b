/*
 * Enums with explicit numeric values for hotkey kinds, buy/sell, order type, time in force,
 * position effect and a few status codes, so int conversions yield these numbers.
 */
namespace KeyTrader.Defines
{
    public enum HotkeyType { SystemHotkey, FunctionHotkey, CustomHotkey }
    public enum BuySell { Buy = 1, Sell = 2 }
    public enum OrderType { Market = 1, Limit = 2, Stop = 3, StopLimit = 4 }
    public enum TimeInForce { ROD = 1, IOC = 2, FOK = 3 }
    public enum PositionEffect { Open = 0, Close = 4, Auto = 9 }
    public enum OrderBoxType { ClosePosition = 1, Data = 2 }
    public enum QuoteColor { UPPER_LIMIT = 3, LOWER_LIMIT = 4 }
    public enum SpExecType { RejectedOrReleased = 9 }
}
