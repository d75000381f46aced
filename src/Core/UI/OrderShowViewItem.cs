/*
 * Bindable row model for one order. Each settable display property stores its value in a private
 * field and raises PropertyChanged. Several setters also announce a derived read-only text:
 * OrderType from OriginalPriceType, BSstring from BS, and OrderState from State, so grid columns
 * bound to either one refresh. Times are kept as strings in a fixed format with Chinese year,
 * month and day markers, and are parsed back into DateTime on read. The copy constructor fills a
 * new item from any IMCOrder by reflecting over the interface's public instance properties.
 */
using ExtLib.Enum;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Core.UI
{
    /// <summary>
    /// 委託單顯示物件
    /// </summary>
    public class OrderShowViewItem : INotifyPropertyChanged, MCOrderInterface.IMCOrder
    {
        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OrderID"/>
        public int OrderID
        {
            get
            {
                return _orderID;
            }
            set
            {
                _orderID = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrderID)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.MC_SymbolName"/>
        public string MC_SymbolName
        {
            get
            {
                return _masterSymbol;
            }
            set
            {
                _masterSymbol = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MC_SymbolName)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.Account"/>
        public string Account
        {
            get
            {
                return _account;
            }
            set
            {
                _account = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Account)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OriginalPriceType"/>
        public int OriginalPriceType
        {
            get
            {
                return _originalPriceType;
            }
            set
            {
                _originalPriceType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OriginalPriceType)));
                // OrderType has no setter and is computed from this value, so its change is raised
                // here as well.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrderType)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OriginalPriceType"/>
        public string OrderType
        {
            get
            {
                // Any value that matches none of the four price-type constants shows the unknown
                // label.
                switch (OriginalPriceType)
                {
                    case (int)MCOrderInterface.SrcPriceType.PRICE_TYPE_MARKET: return "市價";
                    case (int)MCOrderInterface.SrcPriceType.PRICE_TYPE_LIMIT: return "限價";
                    case (int)MCOrderInterface.SrcPriceType.PRICE_TYPE_STOP: return "停止";
                    case (int)MCOrderInterface.SrcPriceType.PRICE_TYPE_STOP_LIMIT: return "停限";
                    default: return "未知";
                }
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.BS"/>
        public int BS
        {
            get
            {
                return _bs;
            }
            set
            {
                _bs = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BS)));
                // BSstring is derived from BS and has no setter, so it is announced alongside it.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BSstring)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.BS"/>
        public string BSstring
        {
            get
            {
                // There is no unknown case: every value other than Buy, including an unset one,
                // displays as sell.
                return BS == (int)MCOrderInterface.BS.Buy ? "買" : "賣";
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OrigOrderPrice"/>
        public double OrigOrderPrice
        {
            get
            {
                return _orderPrice;
            }
            set
            {
                _orderPrice = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrigOrderPrice)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OrigOrderTriggerPrice"/>
        public double OrigOrderTriggerPrice
        {
            get
            {
                return _triggerPrice;
            }
            set
            {
                _triggerPrice = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrigOrderTriggerPrice)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OrigQty"/>
        public double OrigQty
        {
            get
            {
                return _orderQty;
            }
            set
            {
                _orderQty = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrigQty)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OrigFilledQty"/>
        public double OrigFilledQty
        {
            get
            {
                return _dealQty;
            }
            set
            {
                _dealQty = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrigFilledQty)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OrderTime"/>
        public string OrderTime
        {
            get
            {
                return _orderTime;
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OrderTime"/>
        public DateTime OrderGenerateTime
        {
            get
            {
                // A failed parse is ignored and leaves result at default(DateTime), which is
                // DateTime.MinValue; an empty or differently formatted string therefore reads as
                // MinValue. The null provider means the current culture is used, the same as the
                // setter's ToString, so ':' is that culture's time separator in both directions.
                DateTime.TryParseExact(_orderTime,"yyyy年MM月dd日HH:mm:ss", null, DateTimeStyles.None, out DateTime result);
                return result;
            }
            set
            {
                // The format stops at whole seconds, so milliseconds set here are lost: a time
                // ending in 14:05:09.750 reads back as 14:05:09. Only OrderTime is announced; no
                // event names OrderGenerateTime itself.
                _orderTime = value.ToString("yyyy年MM月dd日HH:mm:ss");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrderTime)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.LastUpdateTime"/>
        public string LastUpdateTimeString
        {
            get
            {
                return _lastUpdateTime;
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.LastUpdateTime"/>
        public DateTime LastUpdateTime
        {
            get
            {
                DateTime.TryParseExact(_lastUpdateTime, "yyyy年MM月dd日HH:mm:ss", null, DateTimeStyles.None, out DateTime result);
                return result;
            }
            set
            {
                // Uses the same format and truncation to seconds as OrderGenerateTime. Both the
                // string and the DateTime view are announced, because both read this one field.
                _lastUpdateTime = value.ToString("yyyy年MM月dd日HH:mm:ss");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LastUpdateTimeString)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LastUpdateTime)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.IsAutoOrder"/>
        public bool IsAutoOrder
        {
            get
            {
                return _auto;
            }
            set
            {
                _auto = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAutoOrder)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.State"/>
        public MCOrderInterface.MasterOrderState State
        {
            get
            {
                return _orderState;
            }
            set
            {
                _orderState = value;
                // Raises OrderState, the description text used for display; no event names State
                // itself.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrderState)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.LinkedStrategyName"/>
        public string LinkedStrategyName
        {
            get
            {
                return _linkedStrategyName;
            }
            set
            {
                _linkedStrategyName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LinkedStrategyName)));
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.State"/>
        public string OrderState
        {
            get
            {
                // The display text is whatever description GetEnumDescription gives for the
                // current state.
                return _orderState.GetEnumDescription();
            }
        }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.TradeID"/>
        public int TradeID { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.Exchange"/>
        public string Exchange { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OriginalEntryType"/>
        public int OriginalEntryType { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.TimeInForce"/>
        public int TimeInForce { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.MultiplePrice"/>
        public double MultiplePrice { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.OrigCanceledQty"/>
        public double OrigCanceledQty { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.DoWash"/>
        public bool DoWash { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.DoAllowance"/>
        public bool DoAllowance { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.IsGroupSymbol"/>
        public bool IsGroupSymbol { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.IsAccountGroup"/>
        public bool IsAccountGroup { get; set; }

        /// <inheritdoc cref="MCOrderInterface.IMCOrder.IsStrategyOffShelves"/>
        public bool IsStrategyOffShelves { get; set; }

        /// <inheritdoc cref="OrderShowViewItem"/>
        public OrderShowViewItem() { }

        /// <inheritdoc cref="OrderShowViewItem"/>
        /// <param name="source">來源物件</param>
        public OrderShowViewItem(MCOrderInterface.IMCOrder source)
        {
            // A null source leaves every field at its declared default, for example OrderID at -1
            // and the strings empty.
            if (source == null) return;
            Type type = typeof(MCOrderInterface.IMCOrder);
            // Properties are taken from the interface type, so only the members that IMCOrder
            // declares are copied. Each value passes through this class's own implementation, so
            // any PropertyChanged logic in a setter runs just as for a normal assignment.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < properties.Length; i++)
            {
                object value = properties[i].GetValue(source);
                properties[i].SetValue(this, value);
            }
        }

        /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged"/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new or null-sourced item keeps -1 for its id and price type until a value is set.
        /// </summary>
        private int _orderID = -1;
        private string _masterSymbol = "";
        private string _account = "";
        private int _originalPriceType = -1;
        private int _bs;
        private double _orderPrice;
        private double _triggerPrice;
        private double _orderQty;
        private double _dealQty;
        /// <summary>
        /// The two time strings start empty, so the DateTime views read DateTime.MinValue until
        /// they are set.
        /// </summary>
        private string _orderTime = "";
        private string _lastUpdateTime = "";
        private bool _auto;
        private MCOrderInterface.MasterOrderState _orderState;
        private string _linkedStrategyName = "";
    }
}
