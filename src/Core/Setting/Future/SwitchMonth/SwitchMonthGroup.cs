using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Setting.Future.SwitchMonth
{
    /// <summary>
    /// 換月模組: the month switches of one product line, saved as SwitchMonth texts joined by '|'.
    /// </summary>
    public class SwitchMonthGroup : List<SwitchMonth>
    {
        public SwitchMonthGroup() { }

        public SwitchMonthGroup(string text)
        {
            AddRange(text.Split('|').Where(o => o.Length > 0).Select(o => new SwitchMonth(o)));
        }

        /// <summary>
        /// 目前的換月: the latest switch whose time has come, null before the first.
        /// </summary>
        public SwitchMonth FindNowSwitchMonth()
        {
            return this.Where(o => o.SwitchTime <= DateTime.Now).OrderBy(o => o.SwitchTime).LastOrDefault();
        }

        /// <summary>
        /// The switch that rolls the month yyyymm out.
        /// </summary>
        public SwitchMonth FindSwitchMonth(int yyyymm)
        {
            return this.FirstOrDefault(o => SwitchMonth.YYYYMM(o.OldMonth) == yyyymm);
        }

        public override string ToString()
        {
            return string.Join("|", this.Select(o => o.ToString()));
        }
    }
}
