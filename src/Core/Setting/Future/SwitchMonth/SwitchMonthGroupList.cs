using System.Collections.Generic;

namespace Core.Setting.Future.SwitchMonth
{
    /// <summary>
    /// 換月模組清單 by name. Each group is its own registry value; FromString reads the older
    /// single value "name[group]name2[group]". FromString refills the list holding the list
    /// itself as the lock, under which FutureSetting's month refresh copies it.
    /// </summary>
    public class SwitchMonthGroupList : Dictionary<string, SwitchMonthGroup>
    {
        public void FromString(string str)
        {
            lock (this)
            {
                Clear();
                foreach (var g in SettingText.Groups(str)) this[g.Key] = new SwitchMonthGroup(g.Value);
            }
        }

        public override string ToString()
        {
            return SettingText.Groups(this);
        }

        /// <summary>
        /// 換月後的商品代碼 of a product held in month yyyymm ("TXF", 202406 → "TXF.202407"), null
        /// when the month model has no switch for that month.
        /// </summary>
        public string SwitchSymbol(string symbolID, int yyyymm, string monthModel)
        {
            SwitchMonth switchMonth = FindSymbolSwitchMonth(monthModel, yyyymm);
            if (switchMonth == null) return null;
            return symbolID + "." + SwitchMonth.YYYYMM(switchMonth.NewMonth);
        }

        public SwitchMonth FindSymbolSwitchMonth(string monthModel, int yyyymm)
        {
            SwitchMonthGroup group;
            if (monthModel == null || !TryGetValue(monthModel, out group)) return null;
            return group.FindSwitchMonth(yyyymm);
        }
    }
}
