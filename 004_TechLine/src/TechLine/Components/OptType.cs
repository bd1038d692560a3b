namespace TechLine.Components
{
    /// <summary>
    /// 選擇權指標資料類別 (OptGreeks)
    /// </summary>
    public enum OptType
    {
        /// <summary>
        /// Underlying values follow declaration order, so reordering changes any stored number.
        /// </summary>
        OT_IV,
        OT_Delta,
        OT_Gamma,
        OT_Vega,
        OT_Theta,
        OT_Rho,
        OT_FinDayOI,
        OT_VIX,
        OT_VIX1,
        OT_VIX2
    }
}
