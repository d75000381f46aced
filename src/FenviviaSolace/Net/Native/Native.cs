namespace FenviviaSolace.Net.Native
{
    /// <summary>
    /// 原生 API 呼叫的結果: Fail 為 API 回傳非 SOLCLIENT_OK, Exception 為 API 丟出例外 (已接住)
    /// </summary>
    public enum CatchedReturnCode
    {
        Success,
        Fail,
        Exception,
    }
}
