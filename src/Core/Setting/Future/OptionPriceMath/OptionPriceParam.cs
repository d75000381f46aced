namespace Core.Setting.Future.OptionPriceMath
{
    /// <summary>
    /// 選擇權價格參數 of one mode. Only loaded and saved: nothing reads its content, so the text is
    /// kept as it was stored.
    /// </summary>
    public class OptionPriceParam
    {
        private string _text;

        public OptionPriceParam(string txt)
        {
            _text = txt;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
