using System;
using System.Collections.Generic;
using System.Globalization;

namespace Core.Setting.Future.StrikePrice
{
    /// <summary>
    /// 履約價模組: the strikes are multiples of Step; Find takes the strike nearest the price and
    /// moves it by a number of strikes. Saved as "Step=50".
    /// </summary>
    public class StrikePriceMode : ISettingItemSerializable
    {
        public double Step { get; set; } = 50;

        public StrikePriceMode() { }
        public StrikePriceMode(string txt) { FromString(txt); }

        public bool Find(ref double price, int tickCount)
        {
            if (Step <= 0 || price <= 0) return false;
            double strike = (Math.Round(price / Step, MidpointRounding.AwayFromZero) + tickCount) * Step;
            if (strike <= 0) return false;
            price = strike;
            return true;
        }

        /// <summary>
        /// 台灣選擇權代碼的履約價寫法: the number without a decimal point unless it has one.
        /// </summary>
        public string ToTwNormal(double price)
        {
            return price.ToString("0.####", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            string v;
            double d;
            if (SettingText.Pairs(str).TryGetValue("Step", out v) && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) Step = d;
        }

        public string ToSerialize()
        {
            return "Step=" + Step.ToString(CultureInfo.InvariantCulture);
        }
    }
}
