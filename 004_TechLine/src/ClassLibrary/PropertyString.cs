/*
 * Property names that setting items bind to, kept as constants so every binding path is spelled
 * the same way.
 */
namespace ClassLibrary
{
    /// <summary>
    /// 設定項目綁定的屬性名稱
    /// </summary>
    public static class PropertyString
    {
        public const string VALUE = "Value";
        public const string FILL = "Fill";
        public const string STROKE = "Stroke";
        public const string STROKETHICKNESS = "StrokeThickness";
    }
}
