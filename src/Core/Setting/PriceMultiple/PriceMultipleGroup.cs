namespace Core.Setting.PriceMultiple
{
    /// <summary>
    /// 價格倍數模組. Only loaded and saved: nothing reads its content, so the text is kept as
    /// it was stored.
    /// </summary>
    public class PriceMultipleGroup : ISettingItemSerializable
    {
        private string _text = "";

        public override string ToString()
        {
            return ToSerialize();
        }

        public void FromString(string str)
        {
            _text = str;
        }

        public string ToSerialize()
        {
            return _text;
        }
    }
}
