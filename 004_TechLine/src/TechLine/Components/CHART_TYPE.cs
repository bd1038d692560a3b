namespace TechLine.Components
{
    /// <summary>
    /// 技術線圖表型態 (BaseControl.ChartType)
    /// </summary>
    public static class CHART_TYPE
    {
        /// <summary>
        /// Passed as the chart type argument of setDataLimit.
        /// </summary>
        public const int PRICE = 0;
        public const int VOLUME = 1;
        public const int INDICATOR = 2;
    }
}
