/*
 * Implicit values run from NoNeed at 0 to Suggest at 3, so NoNeed is the default.
 */
namespace Core.BaseImplMCTP.OEM
{
    public enum OEMUpdatePolicy
    {
        NoNeed,
        Upgrade,
        Downgrade,
        Suggest,
    }
}
