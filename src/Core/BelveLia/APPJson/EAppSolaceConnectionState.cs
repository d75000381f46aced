namespace Core.BelveLia.APPJson
{
    /// <summary>
    /// APP的連線狀態數值: 1 = 連線, 2 = 斷線 (APPChangeConnectState_Request.state)
    /// </summary>
    public enum EAppSolaceConnectionState
    {
        Connected = 1,
        Disconnected = 2
    }
}
