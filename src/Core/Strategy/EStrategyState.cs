using System.ComponentModel;

namespace Core.Strategy
{
    /// <summary>
    /// 策略狀態. Disable is 0, the state of a new item, in step with its first mode object. The
    /// number goes to the app as "state".
    /// </summary>
    public enum EStrategyState
    {
        [Description("停用")]
        Disable,
        [Description("未連線")]
        NoConnection,
        [Description("下架")]
        OffShelves,
        [Description("上架")]
        OnShelves,
        [Description("等待部位歸零")]
        WaittingForPosition,
        [Description("等待規則")]
        Waitting
    }
}
