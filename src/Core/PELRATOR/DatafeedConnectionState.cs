using System.ComponentModel;

namespace Core.PELRATOR
{
    /// <summary>
    /// 行情來源的連線狀態. 行情端以名稱或數值回報 (SetDataFeedConnectState 的 iState)
    /// </summary>
    public enum DatafeedConnectionState
    {
        [Description("斷線")]
        Disconnected,
        [Description("連線中")]
        Connecting,
        [Description("連線完成")]
        Complete
    }
}
