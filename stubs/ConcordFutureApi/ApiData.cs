// Stand-in for the data classes of the broker's futures trading API (Concord.API.Future.Client),
// which cannot be had: accounts, orders, fills and positions as ucClient hands them out.
namespace Concord.API.Future.Client
{
    /// <summary> 一個可交易帳號 </summary>
    public class AccountInfo
    {
        public AccountInfo(string branchNo, string accNo, string name)
        {
            BranchNo = branchNo;
            AccNo = accNo;
            Name = name;
        }

        public string BranchNo { get; private set; }
        public string AccNo { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>
    /// 一筆委託, as sent (Key, account, commodity, Side "B"/"S", PriceType "LMT"/"MKT", Price, Qty,
    /// Tif "ROD"/"IOC", OpenClose) and as the broker answers it (OrderNo, FilledQty, CanceledQty,
    /// Status "W" working / "F" filled / "C" cancelled / "R" rejected, Code "0000" or an error code,
    /// Message).
    /// </summary>
    public class OrderInfo
    {
        public string Key { get; set; }
        public string BranchNo { get; set; }
        public string AccNo { get; set; }
        public string Commodity { get; set; }
        public string Side { get; set; }
        public string PriceType { get; set; }
        public double Price { get; set; }
        public int Qty { get; set; }
        public string Tif { get; set; }
        public string OpenClose { get; set; }

        public string OrderNo { get; set; }
        public int FilledQty { get; set; }
        public int CanceledQty { get; set; }
        public string Status { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }

        internal OrderInfo Copy()
        {
            return (OrderInfo)MemberwiseClone();
        }
    }

    /// <summary> 一筆成交: Time is HHmmssfff </summary>
    public class DealInfo
    {
        public string OrderNo { get; set; }
        public string Key { get; set; }
        public string BranchNo { get; set; }
        public string AccNo { get; set; }
        public string Commodity { get; set; }
        public string Side { get; set; }
        public double Price { get; set; }
        public int Qty { get; set; }
        public string Time { get; set; }
    }

    /// <summary> 一筆未平倉部位 </summary>
    public class PositionInfo
    {
        public string BranchNo { get; set; }
        public string AccNo { get; set; }
        public string Commodity { get; set; }
        public string Side { get; set; }
        public int Qty { get; set; }
    }
}
