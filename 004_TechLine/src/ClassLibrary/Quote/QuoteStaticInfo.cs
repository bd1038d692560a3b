namespace ClassLibrary.Quote
{
    /// <summary>
    /// 報價價格倍數 (價格以 Int64 乘 1e10 存放)
    /// </summary>
    public static class QuoteStaticInfo
    {
        /// <summary>
        /// At this scale 12.5 becomes 125,000,000,000, so an Int64 holds prices up to about
        /// 922,337,203.
        /// </summary>
        public const double DecFormatMutiple = 1e10;
    }
}
