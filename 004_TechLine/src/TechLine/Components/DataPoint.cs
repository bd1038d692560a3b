/*
 * One candlestick bar: high, open, low and close prices plus volume, all stored as doubles.
 */
namespace TechLine.Components
{
    /// <summary>
    /// K棒資料點
    /// </summary>
    public struct DataPoint
    {
        public double high;
        public double open;
        public double low;
        public double close;
        public double volume;
    }
}
