/*
 * Holds the alarm switch and the two limits that AlarmManager.CheckOrder applies, and converts
 * them to and from comma-separated key=value text read with SettingText.Pairs. FromString changes
 * only the keys it finds with valid values, so a missing or non-numeric key keeps its current
 * value.
 */
using System.Collections.Generic;

namespace Core.Setting.Alarm
{
    /// <summary>
    /// 警示設定: 單筆委託口數上限 and 帳號退單次數上限 (per order group and account, per day).
    /// A limit of 0 is not checked.
    /// </summary>
    public class AlarmSetting : ISettingItemSerializable
    {
        public bool Enable { get; set; }
        public int MaxOrderQuantity { get; set; }
        public int MaxRejectCount { get; set; }

        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            Dictionary<string, string> pairs = SettingText.Pairs(str);
            string v;
            int i;
            // Only the exact text "True", which is what ToSerialize writes, turns alarms on. Any
            // other value present turns them off.
            if (pairs.TryGetValue("Enable", out v)) Enable = v == "True";
            if (pairs.TryGetValue("MaxOrderQuantity", out v) && int.TryParse(v, out i)) MaxOrderQuantity = i;
            if (pairs.TryGetValue("MaxRejectCount", out v) && int.TryParse(v, out i)) MaxRejectCount = i;
        }

        public string ToSerialize()
        {
            return string.Format("Enable={0},MaxOrderQuantity={1},MaxRejectCount={2}", Enable, MaxOrderQuantity, MaxRejectCount);
        }
    }
}
