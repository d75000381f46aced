using System.Collections.Generic;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 商品模組: a symbol text whose parts between two CHARACTER_SWITCH_MONTH name a month-switch
    /// group and between two CHARACTER_STRIKE_PRICE a strike-price mode ("ATM", "ATM+1"), for
    /// example "TXO.$預設轉倉$.#ATM+1#C"; the engine replaces each marked part. A group symbol's
    /// text is the name of its symbol group.
    /// </summary>
    public class SymbolMod
    {
        public const char CHARACTER_SWITCH_MONTH = '$';
        public const char CHARACTER_STRIKE_PRICE = '#';

        public SymbolMod(string text, bool isGroupSymbol)
        {
            Original = text ?? "";
            if (isGroupSymbol)
            {
                Modes[SymbolSettingType.GroupSymbol] = Original;
                return;
            }
            ReadModes(CHARACTER_SWITCH_MONTH, SymbolSettingType.SwitchMonth);
            ReadModes(CHARACTER_STRIKE_PRICE, SymbolSettingType.StrikePrice);
        }

        public string Original { get; private set; }

        public Dictionary<SymbolSettingType, string> Modes { get; } = new Dictionary<SymbolSettingType, string>();

        private void ReadModes(char mark, SymbolSettingType type)
        {
            // Odd parts lie between two marks; a last mark without its pair names nothing.
            string[] parts = Original.Split(mark);
            for (int i = 1; i < parts.Length - 1; i += 2)
            {
                Modes[type] = parts[i];
            }
        }

        public override string ToString()
        {
            return Original;
        }
    }
}
