using System;
using System.Collections.Generic;
using System.Globalization;


namespace Core.Setting.SymbolGroup
{
    /// <summary>
    /// Maps a name to a SymbolGroup and stores the whole map as one string of entries shaped like
    /// name[group], placed one after another.
    /// </summary>
    public class SymbolGroupList : Dictionary<string, SymbolGroup>, IMode, ISettingItemSerializable
    {
        public SymbolGroupList()
        {
        }

        public void FromString(string txt)
        {
            // Clearing first makes parsing replace the contents instead of merging. A repeated
            // name in the text makes Add throw.
            this.Clear();
            string[] gs = txt.Split(']');

            foreach (string g in gs)
            {
                // For "A[x]B[y]", the split on ']' gives "A[x", "B[y" and "". The two pieces with
                // exactly one '[' become entries, and the trailing empty piece is skipped, so
                // names and group text must not contain brackets.
                var s = g.Split('[');
                if (s.Length == 2)
                {
                    var gl = new SymbolGroup(s[1]);
                    this.Add(s[0], gl);
                }
            }
        }

        public string ToSerialize()
        {
            string txt = "";
            foreach (var g in this)
            {
                txt += g.Key + "[" + g.Value.ToString() + "]";
            }
            return txt;
        }

        public void Add(string modeName)
        {
            // Starts the name with an empty group. Like Dictionary.Add, it throws if the name
            // already exists.
            Add(modeName, new SymbolGroup());
        }
        public void Delete(string modeName)
        {
            // Deleting a missing name does nothing.
            Remove(modeName);
        }
        public override string ToString()
        {
            return ToSerialize();
        }
    }

    public class SymbolSetting : ISettingItemSerializable
    {
        public Setting.OrderGroupList.SymbolMod SymbolMod;
        public int OrderQuantity;
        /// <summary>
        /// Defaults to 1 and keeps that value when the text has no MultiplePrice or it cannot be
        /// parsed.
        /// </summary>
        public double MultiplePrice = 1;
        public Core.BaseBroker.MarketType Market;
        public Core.BaseBroker.CommodityCategory Cate;
        public SymbolSetting()
        {

        }
        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string txt)
        {
            string[] vals = txt.Split(',');

            foreach (var v in vals)
            {
                // Pairs without exactly one '=' and unknown keys are ignored, so their fields keep
                // their previous values.
                var kv = v.Split('=');
                if (kv.Length == 2)
                {
                    switch (kv[0])
                    {
                        case "Symbol":
                        case "SymbolMod":
                            SymbolMod = new Core.Setting.OrderGroupList.SymbolMod(kv[1], false);
                            break;
                        case "Quantity":
                            // A failed parse still writes the out value, so a bad Quantity resets
                            // OrderQuantity to 0.
                            int.TryParse(kv[1], out OrderQuantity);
                            break;
                        case "Market":
                            int imk = -1;
                            if (int.TryParse(kv[1], out imk))
                            {
                                // The cast does not check that the number is a defined MarketType
                                // value.
                                this.Market = (BaseBroker.MarketType)imk;
                            }
                            break;
                        case "Cate":
                            int icate = -1;
                            if (int.TryParse(kv[1], out icate))
                            {
                                this.Cate = (BaseBroker.CommodityCategory)icate;
                            }
                            break;
                        case "MultiplePrice":
                            double d;
                            // This parses with the invariant culture so it reads the values that
                            // ToSerialize writes.
                            if (double.TryParse(kv[1], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                                this.MultiplePrice = d;

                            break;
                    }
                }
            }
        }
        /// <summary>
        /// SymbolMod must be set before calling, because its Original text is read.
        /// </summary>
        public string ToSerialize()
        {
            // The numbers use the invariant culture, so a locale with a decimal comma cannot break
            // the ',' split for MultiplePrice.
            return string.Format(CultureInfo.InvariantCulture, "SymbolMod={0},Quantity={1},Market={2},Cate={3},MultiplePrice={4}",
               this.SymbolMod.Original,
               this.OrderQuantity,
               (int)this.Market,
               (int)this.Cate,
               this.MultiplePrice
                );
        }

    }
}
