namespace KeyTrader.TcSocket
{
    // 行情事件轉接: 建立 TCQuoteAPIEx 並把其報價事件轉發給 OnQuoteData
    public class QuoteAPIEventSink2
    {
        public delegate void DelegateQuoteData(int SecurityType, int DataType, object QuoteData);
        public event DelegateQuoteData OnQuoteData;

        public object InitialCOMEventSink()
        {
            TCQuoteWrapperAPILib.TCQuoteAPIEx api = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
            api.QuoteAPIEvents_Event = this;
            // Events raised before anything subscribes to OnQuoteData are dropped. The null check
            // runs on each event, so later subscribers still get quotes.
            api.OnQuoteData += (securityType, dataType, quoteData) => { if (OnQuoteData != null) OnQuoteData(securityType, dataType, quoteData); };
            return api;
        }
    }
}
