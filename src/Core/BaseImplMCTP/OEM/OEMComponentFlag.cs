/*
 * Undefined is -1, so Suggest, NeedNew and NeedOld take 0, 1 and 2.
 */
namespace Core.BaseImplMCTP.OEM
{
    public enum OEMComponentFlag
    {
        Undefined = -1,
        Suggest,
        NeedNew, 
        NeedOld
    }
}
