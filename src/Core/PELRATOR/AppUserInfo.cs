namespace Core.PELRATOR
{
    /// <summary>
    /// APP推播: 一個券商帳號的登入資訊 (PW 為密碼的雜湊值)
    /// </summary>
    public class AppUserInfo
    {
        public string BrokerID { get; set; }
        public string ConnectionID { get; set; }
        public string userID { get; set; }
        public string PW { get; set; }
        public string userAccount { get; set; }
        /// <summary> 下單機種類: OrderFenvivia 為 "0", 其他為 "1" </summary>
        public string Kind { get; set; }
    }
}
