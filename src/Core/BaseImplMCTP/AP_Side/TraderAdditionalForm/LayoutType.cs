/*
 * Layout variants with explicit values; None is 9 rather than 0, so a default value is CapitalOEM.
 */
namespace Core.BaseImplMCTP.AP_Side.TraderAdditionalForm
{
    public enum LayoutType
    {
        CapitalOEM = 0,
        ObberaOEM = 1,
        RenraRexOEM = 2,
        LansaBexOEM = 3,
        ValbeZa = 4,
        TallaLioOEM = 5,
        PSOEM = 6,
        Cubic = 7,
        CTA = 8,
        None = 9,
    }

}
