namespace Core.BaseBroker
{
    /// <summary>
    /// Broker 連線狀態, 由 BaseBroker.OnConnectionState 回報. 只有 Connected 使 IsConnected 成立.
    /// </summary>
    public enum StateFlag
    {
        Disconnected,
        Connecting,
        /// <summary> 已登入, 正在取得帳號 </summary>
        WaitAccount,
        Connected,
        Disconnecting,
        /// <summary> 等待下單機權限驗證 </summary>
        Wait,
        /// <summary> 連線測試成功 </summary>
        Success,
        AllDisconnect,
        /// <summary> 同一帳號在他處登入, 原連線被踢除 </summary>
        DuplicationOrigin,
        ConnectTimeout,
        UnrecoverableError
    }
}
