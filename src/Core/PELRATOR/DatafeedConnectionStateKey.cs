using System.ComponentModel;

namespace Core.PELRATOR
{
    /// <summary>
    /// 行情來源. 行情端以 Description 的文字回報來源 (SetDataFeedConnectState 的 source)
    /// </summary>
    public enum DatafeedConnectionStateKey
    {
        [Description("國內")]
        TW,
        [Description("國外")]
        FR,
        [Description("盤後")]
        AH
    }
}
