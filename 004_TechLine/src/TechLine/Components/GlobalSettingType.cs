/*
 * Kinds of global setting value, numbered from 1.
 */
namespace TechLine.Components
{
    /// <summary>
    /// 全域設定型態
    /// </summary>
    public enum GlobalSettingType
    {
        IntegerProperty = 1,
        DoubleProperty,
        BooleanProperty,
        BrushProperty
    }
}
