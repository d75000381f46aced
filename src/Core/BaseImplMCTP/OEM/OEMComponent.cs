/*
 * Components, each carrying a Chinese Description attribute; Unknown is -1, so MC, BK and DF take
 * 0, 1 and 2.
 */
using System.ComponentModel;

namespace Core.BaseImplMCTP.OEM
{
    public enum OEMComponent
    {
        [Description("未知組件")]
        Unknown = -1,
        [Description("主程式")]
        MC,
        [Description("下單元件")]
        BK,
        [Description("行情元件")]
        DF,
    }
}
