namespace TechLine.Components.Base
{
    /// <summary>
    /// 最大/最小值標籤
    /// </summary>
    public static class LimitType
    {
        /// <summary>
        /// Any value other than MIN is styled as the maximum label.
        /// </summary>
        public const int MAX = 0;
        public const int MIN = 1;
    }
}
