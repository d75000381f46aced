/*
 * Holds one contract month switch and converts it to and from comma text. The text constructor
 * checks the field count, parses the time in one fixed invariant format and checks both months
 * through YYYYMM. A bad piece therefore throws FormatException while the group is being loaded
 * rather than at a later lookup.
 */
using System;
using System.Globalization;

namespace Core.Setting.Future.SwitchMonth
{
    /// <summary>
    /// 一次換月: at SwitchTime the contract month OldMonth rolls into NewMonth (both "YYYY/MM").
    /// Text form "yyyy/MM/dd HH:mm,YYYY/MM,YYYY/MM"; a bad text throws.
    /// </summary>
    public class SwitchMonth
    {
        /// <summary>
        /// The same format is used to parse and to write, so ToString's text reads back through the
        /// string constructor.
        /// </summary>
        private const string TIME_FORMAT = "yyyy/MM/dd HH:mm";

        /// <summary>
        /// Months given here are taken unchecked, unlike in the text constructor.
        /// </summary>
        public SwitchMonth(DateTime switchTime, string oldMonth, string newMonth)
        {
            SwitchTime = switchTime;
            OldMonth = oldMonth;
            NewMonth = newMonth;
        }

        public SwitchMonth(string txt)
        {
            string[] s = txt.Split(',');
            if (s.Length != 3) throw new FormatException("換月設定格式錯誤: " + txt);
            SwitchTime = DateTime.ParseExact(s[0], TIME_FORMAT, CultureInfo.InvariantCulture);
            OldMonth = s[1];
            NewMonth = s[2];
            // These calls only check the text. The result is discarded, and a malformed month
            // throws here.
            YYYYMM(OldMonth);
            YYYYMM(NewMonth);
        }

        public DateTime SwitchTime { get; private set; }
        public string OldMonth { get; private set; }
        public string NewMonth { get; private set; }

        /// <summary> "2024/06" → 202406 </summary>
        public static int YYYYMM(string month)
        {
            DateTime time = DateTime.ParseExact(month, "yyyy/MM", CultureInfo.InvariantCulture);
            // Months stay ordered as integers, so 2024/12 gives 202412, which sorts before 2025/01
            // at 202501.
            return time.Year * 100 + time.Month;
        }

        public override string ToString()
        {
            return SwitchTime.ToString(TIME_FORMAT, CultureInfo.InvariantCulture) + "," + OldMonth + "," + NewMonth;
        }
    }
}
