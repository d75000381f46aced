/*
 * Decodes order IDs of the form MMdd followed by a six-digit serial, where the day code may carry
 * an extra 31 or 62. TrySplit strips that extra amount. IsValidOrderID limits how large the day
 * code may be. TryGetOrderIDDateTime places the month and day in a concrete year. IsActiveOrderID
 * compares that date with a keep window counted back from today.
 */
using System;

namespace Core.PELRATOR.OrderID
{
    /// <summary>
    /// 委託序號: MMdd 加六碼流水號的整數 (例 0305000001). 流水號用完時日期碼加 31 或 62 (0336/0367) 另起一段,
    /// 仍屬同一天的委託
    /// </summary>
    public static class OrderIDSystem
    {
        /// <summary>
        /// 取出月份與 (去掉加碼後的) 日期; 不是合法的月日時回傳 false
        /// </summary>
        private static bool TrySplit(int orderId, out int month, out int day)
        {
            month = orderId / 100000000;
            day = orderId / 1000000 % 100;
            // 日期碼加過 31 或 62 的段落
            while (day > 31)
            {
                // Example: 0336000003 gives month 3 and day code 36, which becomes day 5. A code
                // of 67 becomes 36 and then 5.
                day -= 31;
            }
            // 2000 為閏年, 2/29 亦為合法日期
            return orderId >= 0 && month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(2000, month);
        }

        /// <summary>
        /// 序號的月日 (含加碼段落) 是否合法
        /// </summary>
        public static bool IsValidOrderID(int orderId)
        {
            // A day code above 93 would exceed 62 plus the longest month, so it is rejected even
            // when subtracting 31 leaves a legal day.
            return TrySplit(orderId, out _, out _) && orderId / 1000000 % 100 <= 93;
        }

        /// <summary>
        /// 取得序號所屬的日期: 晚於今天的月日視為去年 (同委託資料夾的判斷)
        /// </summary>
        public static bool TryGetOrderIDDateTime(int orderId, out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;
            if (!IsValidOrderID(orderId))
            {
                return false;
            }
            TrySplit(orderId, out int month, out int day);
            DateTime today = DateTime.Today;
            // Checks this year and up to seven earlier ones. A month and day later than today
            // falls back a year, and 0229 lands on the latest leap year whose February 29 is not
            // after today.
            for (int year = today.Year; year > today.Year - 8; year--)
            {
                if (day <= DateTime.DaysInMonth(year, month) && new DateTime(year, month, day) <= today)
                {
                    dateTime = new DateTime(year, month, day);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 序號的日期是否仍在保留天數內 (keepDays 天前的委託仍保留)
        /// </summary>
        public static bool IsActiveOrderID(int orderId, int keepDays)
        {
            return TryGetOrderIDDateTime(orderId, out DateTime dateTime) && dateTime >= DateTime.Today.AddDays(-keepDays);
        }
    }
}
