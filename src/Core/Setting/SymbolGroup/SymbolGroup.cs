/*
 * Keeps buy and sell-short symbol lists and converts them to and from one text line of "b:" or
 * "s:" entries separated by '|'.
 */
using System.Collections.Generic;

namespace Core.Setting.SymbolGroup
{
    public class SymbolGroup : ISettingItemSerializable
    {
        protected string setting;
        public string Setting { get { return setting; } }

        public List<SymbolSetting> BuySymbolGroup = new List<SymbolSetting>();
        public List<SymbolSetting> SellShortSymbolGroup = new List<SymbolSetting>();

        public SymbolGroup() { }


        public SymbolGroup(string txt)  { FromString(txt); }

        public void Clear()
        {
            BuySymbolGroup.Clear();
            SellShortSymbolGroup.Clear();
        }

        public override string ToString() { return ToSerialize();} 

       public void FromString(string txt)
        {
            // For example, "b:X|s:Y|" gives the segments "b:X", "s:Y" and "". The empty trailing
            // segment, any segment without exactly one ':', and any other tag are skipped.
            string[] groups = txt.Split('|');
            // Entries are appended to the current lists; nothing is cleared first.
            foreach (string str in groups)
            {
                string[] strs = str.Split(':');
                if (strs.Length == 2)
                {
                    if (strs[0] == "b")
                    {
                        SymbolSetting set = new SymbolSetting();
                        set.FromString(strs[1]);
                        BuySymbolGroup.Add(set);
                    }
                    else if (strs[0] == "s")
                    {
                        SymbolSetting set = new SymbolSetting();
                        set.FromString(strs[1]);
                        SellShortSymbolGroup.Add(set);
                    }
                }
            }
        }
        public string ToSerialize()
        {
            // All buy entries come before all sell-short entries, each followed by '|', so an
            // empty group yields an empty string.
            string txt = "";
            foreach (var i in BuySymbolGroup)
            {
                txt += "b:" + i.ToString() + "|";
            }
            foreach (var i in SellShortSymbolGroup)
            {
                txt += "s:" + i.ToString() + "|";
            }
            return txt;
        }
    }
}
