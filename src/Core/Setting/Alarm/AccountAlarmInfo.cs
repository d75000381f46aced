namespace Core.Setting.Alarm
{
    /// <summary>
    /// 觸發警示的帳號: its reject count today in the order group.
    /// </summary>
    public class AccountAlarmInfo
    {
        public string AccKey { get; set; }
        public int RejectCount { get; set; }
    }
}
