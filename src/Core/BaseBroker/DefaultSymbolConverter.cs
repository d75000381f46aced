using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Core.BaseBroker
{
    /// <summary>
    /// 商品轉換表. The sheet is an XML file of entries
    /// &lt;Symbol M_Code="TXF.202406" O_Code="..." O_Exchange="..."/&gt; under any root element, keyed
    /// by the symbol's SymbolCode. A symbol that has no entry keeps its own code and exchange.
    /// </summary>
    public class DefaultSymbolConverter : ASymbolConverter
    {
        private readonly Dictionary<string, Tuple<string, string>> _sheet = new Dictionary<string, Tuple<string, string>>();

        /// <summary> 空的轉換表 </summary>
        public DefaultSymbolConverter()
        {
        }

        /// <summary>
        /// Throws when the file is missing or is not XML.
        /// </summary>
        public DefaultSymbolConverter(string xmlPath)
        {
            foreach (XElement e in XDocument.Load(xmlPath).Root.Elements("Symbol"))
            {
                _sheet[(string)e.Attribute("M_Code")] = Tuple.Create((string)e.Attribute("O_Code"), (string)e.Attribute("O_Exchange"));
            }
        }

        public override void Convert(Symbol symb)
        {
            Tuple<string, string> o;
            if (_sheet.TryGetValue(symb.SymbolCode, out o))
            {
                symb.O_Code = o.Item1;
                symb.O_Exchange = o.Item2;
            }
            else
            {
                symb.O_Code = symb.SymbolCode;
                symb.O_Exchange = symb.M_Exchange;
            }
        }
    }
}
