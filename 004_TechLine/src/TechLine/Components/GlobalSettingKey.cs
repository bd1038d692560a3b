/*
 * Names of chart-wide settings, from bar colors to the cross-line color; InfoItem passes
 * ChartFontColor and TitleColor to TC_SetGlobalBinding.
 */
namespace TechLine.Components
{
    /// <summary>
    /// 全域設定項目
    /// </summary>
    public enum GlobalSettingKey
    {
        ChartUpColor,
        ChartDnColor,
        ChartParColor,
        ChartBackground,
        ChartBorderColor,
        ChartFontColor,
        TitleColor,
        FontSize,
        GridLineColor,
        KbarType,
        KbarMinMax,
        KbarLastPrice,
        DrawLineColor,
        CrossLineColor
    }
}
