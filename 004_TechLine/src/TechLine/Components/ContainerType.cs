namespace TechLine.Components
{
    /// <summary>
    /// 圖表容器型態 (TC_ContainerType, TC_Container, itype)
    /// </summary>
    public static class ContainerType
    {
        /// <summary>
        /// Plain int constants rather than an enum, valued 0 to 2.
        /// </summary>
        public const int kline = 0;
        public const int single = 1;
        public const int trend = 2;
    }
}
