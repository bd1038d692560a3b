// Stands in for the platform framework's data package (I4Data): the option greek kinds.
namespace I4Data
{
    public enum OptType { OT_IV, OT_Delta, OT_Gamma, OT_Vega, OT_Theta, OT_Rho, OT_FinDayOI, OT_VIX, OT_VIX1, OT_VIX2 }
}
