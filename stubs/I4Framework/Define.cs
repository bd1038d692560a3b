// Stands in for the platform framework (I4Framework.Define): the enums the modules pass to Func.
namespace I4Framework
{
    public static class Define
    {
        public enum LogStatus { ERROR, Error, DEBUG, Exception, Debug, EXCEPTION, INFO, LOG_ERROR, SYS, Message, Normal, ERR, EMERGENCY, Order, SYSTEM, Info, LOG_DEBUG, Fatal, ErrorStackTrace, FAULT, Log, INDICATE, FATAL, Low, LOG_WARN, Trace, LOG_STATUS_ERROR, Err, LS_DETAIL, wLOG, _Error, LOGERR, Warn, LS_ERROR, NORMAL }
        public enum MessageType { NORMAL, Message, Data, EXTERNAL, Normal, Common, NORMAL_MESSAGE, ObjectArgs, MT_MESSAGE, LOCAL, Received, MSG_SENDSTRING, INTERNAL, Global, ORD, CALLEE_CON, CMD, Command, Req, Window_All, Broadcast, START_QUERY_REQ, NOTIFY_CONTENT, Request, KeyCodeChanged, DataMessage, STOCK_CROSSLINE_MOVING, SAVE_CONFIG, NewStockOrder, Window_Account, SWITCH_CONTROLLER, WORKING_STATUS, CHANGE_SCREEN_MODE, Text, GeneralMessage, Tick, ChangeCursorY, TD }
        public enum ColorSchemeType { PriceColor }
    }
}
