/*
 * Integer codes that name the kind of control a setting item is built with. Code compares these
 * numbers, so each value must stay unique.
 */
namespace ClassLibrary
{
    /// <summary>
    /// 設定項目控制項型態 (ParamControl.type, BaseSetting)
    /// </summary>
    public static class ControlType
    {
        public const int LABEL = 1;
        public const int COLOR = 2;
        public const int COMBOBOX = 3;
        public const int CHECKBOX = 4;
        public const int INTEGERUPDOWN = 6;
    }
}
