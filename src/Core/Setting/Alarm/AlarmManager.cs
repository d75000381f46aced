/*
 * Counts today's rejected orders per order-group/account key and checks new orders against the
 * owning setting's AlarmSetting, raising OnAlarmMsg when it refuses one. Every count read, update
 * and save first calls NewDay, which empties the counts once the local date has moved on, and all
 * access to the counts takes one lock. CheckOrder tests the quantity limit before the reject
 * limit, so a refusal reports a single cause. The counts round-trip through ToSerialize and
 * FromString, and FromString drops text stamped with any day other than today.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Core.Setting.Alarm
{
    /// <summary>
    /// 警示狀態: counts the rejected orders of each order group and account today and refuses an
    /// order past the limits of the setting's AlarmSetting. The counts are saved with the setting
    /// ("yyyyMMdd|group/acc=count|...") and start again on a new day.
    /// </summary>
    public class AlarmManager : ISettingItemSerializable
    {
        public delegate void AlarmMsgEvent(int tradeId, string[] orderAccts, BaseSetting setting, OrderAlarmInfo orderAlarm, AccountAlarmInfo[] accountAlarms, string alarmMessage);
        public event AlarmMsgEvent OnAlarmMsg;

        private BaseSetting _setting;
        private object _lock = new object();
        /// <summary>
        /// The day the counts belong to, compared against DateTime.Today (the local date).
        /// </summary>
        private DateTime _day = DateTime.Today;
        /// <summary>
        /// Keys join group and account with '/': group G1 and account A7 give "G1/A7".
        /// </summary>
        private Dictionary<string, int> _rejectCounts = new Dictionary<string, int>();

        public AlarmManager(BaseSetting setting)
        {
            _setting = setting;
        }

        private static string Key(string orderGroupName, string accKey)
        {
            return orderGroupName + "/" + accKey;
        }

        /// <summary>
        /// 今日退單次數 of the account in the order group.
        /// </summary>
        public int GetRejectCount(string orderGroupName, string accKey)
        {
            lock (_lock)
            {
                int count;
                NewDay();
                // A key with no reject today leaves count at 0.
                _rejectCounts.TryGetValue(Key(orderGroupName, accKey), out count);
                return count;
            }
        }

        public void UpdateRejectOrder(string orderGroupName, string accKey)
        {
            lock (_lock)
            {
                NewDay();
                // GetRejectCount takes the same lock again, which lock allows on the same thread.
                // A first reject stores 0 + 1 = 1.
                _rejectCounts[Key(orderGroupName, accKey)] = GetRejectCount(orderGroupName, accKey) + 1;
            }
        }

        public void ClearRejectCount()
        {
            lock (_lock)
            {
                // _day is left unchanged, so counting starts again from zero for the rest of the
                // day.
                _rejectCounts.Clear();
            }
        }

        /// <summary>
        /// False, with OnAlarmMsg raised, when the quantity is over the order limit or an account
        /// has reached the reject limit today.
        /// </summary>
        public bool CheckOrder(int orderId, string orderGroupName, string[] orderAccounts, int quantity)
        {
            AlarmSetting alarm = _setting.AlarmSetting;
            // With alarms disabled, every order passes and no event is raised.
            if (!alarm.Enable) return true;

            // A limit of 0 or below turns this check off. With a limit of 10, a quantity of 10
            // passes and 11 is refused.
            if (alarm.MaxOrderQuantity > 0 && quantity > alarm.MaxOrderQuantity)
            {
                var orderAlarm = new OrderAlarmInfo { OrderID = orderId, OrderGroupName = orderGroupName, Quantity = quantity };
                OnAlarmMsg?.Invoke(orderId, orderAccounts, _setting, orderAlarm, new AccountAlarmInfo[0],
                    string.Format("委託口數{0}超過警示上限{1}", quantity, alarm.MaxOrderQuantity));
                return false;
            }

            if (alarm.MaxRejectCount > 0)
            {
                // The reject limit is inclusive: with a limit of 3, an account that already has 3
                // rejects today blocks the order. Only the offending accounts are collected here,
                // while all order accounts are still passed to the event.
                var accountAlarms = orderAccounts
                    .Select(acc => new AccountAlarmInfo { AccKey = acc, RejectCount = GetRejectCount(orderGroupName, acc) })
                    .Where(o => o.RejectCount >= alarm.MaxRejectCount).ToArray();
                if (accountAlarms.Length > 0)
                {
                    // orderAlarm is null for a reject refusal and accountAlarms is empty for a
                    // quantity refusal, so handlers can tell the causes apart.
                    OnAlarmMsg?.Invoke(orderId, orderAccounts, _setting, null, accountAlarms,
                        string.Format("帳號今日退單次數已達警示上限{0}: {1}", alarm.MaxRejectCount, string.Join(", ", accountAlarms.Select(o => o.AccKey))));
                    return false;
                }
            }
            return true;
        }

        private void NewDay()
        {
            if (_day != DateTime.Today)
            {
                _day = DateTime.Today;
                _rejectCounts.Clear();
            }
        }

        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            lock (_lock)
            {
                _rejectCounts.Clear();
                // Split returns at least one element, so empty text fails the date parse below
                // instead of throwing.
                string[] items = str.Split('|');
                DateTime day;
                // Text from an earlier day leaves the map empty because of the Clear above.
                if (!DateTime.TryParseExact(items[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day) || day != DateTime.Today)
                    return;
                foreach (var item in items.Skip(1))
                {
                    var kv = item.Split('=');
                    int count;
                    // Entries without exactly one '=' or without an integer count are skipped.
                    // Keys are kept as written, in group/account form.
                    if (kv.Length == 2 && int.TryParse(kv[1], out count)) _rejectCounts[kv[0]] = count;
                }
            }
        }

        public string ToSerialize()
        {
            lock (_lock)
            {
                NewDay();
                // An empty map gives just the yyyyMMdd stamp; one entry gives stamp|G1/A7=2. Entry
                // order follows the dictionary.
                return _day.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + string.Concat(_rejectCounts.Select(o => "|" + o.Key + "=" + o.Value));
            }
        }
    }
}
