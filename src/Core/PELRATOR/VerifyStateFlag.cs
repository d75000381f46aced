namespace Core.PELRATOR
{
    /// <summary>
    /// 下單機權限驗證狀態. 第一個值 (default) 為未驗證的 Disconnect: 尚無驗證紀錄的帳號不可視為驗證中
    /// </summary>
    public enum VerifyStateFlag
    {
        /// <summary> 未驗證或無法連線驗證伺服器 </summary>
        Disconnect,
        Verifying,
        Verifyed,
        /// <summary> 權限重複登入, 遭剔除 </summary>
        TickOut,
        NoPermission,
        ServiceError,
        Timeout
    }
}
