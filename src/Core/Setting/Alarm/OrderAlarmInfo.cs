/*
 * Carries the order's id, group and quantity when AlarmManager refuses an order for being over the
 * quantity limit.
 */
namespace Core.Setting.Alarm
{
    /// <summary>
    /// 觸發警示的委託.
    /// </summary>
    public class OrderAlarmInfo
    {
        public int OrderID { get; set; }
        public string OrderGroupName { get; set; }
        public int Quantity { get; set; }
    }
}
