/*
 * Carries the settings of one rolling order for display: order ID, symbol, side, quantity, trigger
 * price, rolling range and a hidden flag. Values come either from the full constructor or from
 * property setters. Without them, the defaults are ID -1, an empty symbol, unknown side and no
 * direction. WashPriceDisplay builds its label from WashDirection and Price each time it is read.
 */
using Core.BaseBroker;
using Core.BusinessLogic.OrderSplit;

namespace Core.Setting
{
    public class WashParamViewModel
    {

        public int OrderID { get; set; } = -1;

        public string Symbol { get; set; } = "";

        public OrderPType PType { get; set; } = OrderPType.Qty;

        public BuySell BuySell { get; set; } = BuySell.Unknow;

        public EWashDirection WashDirection { get; set; } = EWashDirection.None;

        public int Qty { get; set; }

        public double Price { get; set; }

        /// <summary>
        /// 滾動間距(與市價差異，追價當下判斷)
        /// </summary>
        public double WashRange { get; set; }

        /// <summary>
        /// 滾動價格(價格超過時，觸發滾動、追價)
        /// </summary>
        public string WashPriceDisplay
        {
            get
            {
                // None or any other direction yields null, so callers showing this label must
                // allow for no text.
                switch (WashDirection)
                {
                    case EWashDirection.Up:
                        // Price uses the default double formatting, so 100.5 gives "市價高於:100.5".
                        return $"市價高於:{Price}";
                    case EWashDirection.Down:
                        return $"市價低於:{Price}";
                    default:
                        return null;
                }
            }
        }
        public bool Hide { get; set; }

        public WashParamViewModel()
        {
        }

        public WashParamViewModel(int orderID, int qty, double price, double washRange, string symbol, OrderPType ptype, BuySell buySell, EWashDirection washDirection, bool hide = false)
        {
            OrderID = orderID;
            Qty = qty;
            Price = price;
            // The range is stored as given, with no check on its sign or size.
            WashRange = washRange; 
            Symbol = symbol;
            PType = ptype;
            BuySell = buySell;
            WashDirection = washDirection; 
            // Hide is false when the caller leaves it out.
            Hide = hide;
        }
    }
}
