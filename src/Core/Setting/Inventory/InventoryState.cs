using System;
using Core.BaseBroker;
using Core.Setting.Future.SwitchInventory;
using Core.Setting.Future.SwitchMonth;

namespace Core.Setting.Inventory
{
    /// <summary>
    /// 一筆庫存部位 of an account, symbol and kind, with its rollover: BeginSwitchInventory books
    /// the quantity to close (BookingQuantity, as a signed order quantity) and, in one-close-one-open,
    /// the quantity to open in the new month (NewQuantity); fills bring both back to 0.
    /// </summary>
    public class InventoryState
    {
        private BaseSetting _setting;

        public InventoryState(BaseSetting setting, AccRec acct, Symbol symbol, InventoryKind kind, int qty)
        {
            _setting = setting;
            Account = acct;
            Symbol = symbol;
            Kind = kind;
            RealQuantity = qty;
        }

        public static string MakeKey(string accKey, string symbolCode, InventoryKind kind)
        {
            return accKey + "/" + symbolCode + "/" + (int)kind;
        }

        public AccRec Account { get; internal set; }
        public Symbol Symbol { get; set; }
        public InventoryKind Kind { get; internal set; }

        public string SymbolCode
        {
            get { return Symbol.SymbolCode; }
        }

        public string Key
        {
            get { return MakeKey(Account.AccKey, SymbolCode, Kind); }
        }

        public int RealQuantity { get; private set; }
        public int BookingQuantity { get; private set; }
        public int NewQuantity { get; private set; }
        public EProcessState ProcessState { get; private set; }

        /// <summary> 轉倉設定 of this account and product, null if it is not rolled over </summary>
        public SwitchInventory SwitchInventory
        {
            get { return _setting.GetSwitchtInventory(Account.AccKey, Symbol.SymbolID); }
        }

        /// <summary> 換月模組 of the rollover </summary>
        public string MonthModel
        {
            get { return SwitchInventory?.MonthModel; }
        }

        /// <summary>
        /// 需自動轉倉: a rolled-over position, not in a rollover, whose month's switch time in its
        /// month model has come.
        /// </summary>
        public bool NeedAutoSwitch
        {
            get
            {
                if (ProcessState != EProcessState.Ready || RealQuantity == 0 || SwitchInventory == null) return false;
                SwitchMonth switchMonth = _setting.SwitchMonthGroupList.FindSymbolSwitchMonth(MonthModel, Symbol.YYYYMM);
                return switchMonth != null && switchMonth.SwitchTime <= DateTime.Now;
            }
        }

        public void SetQuantity(int qty)
        {
            RealQuantity = qty;
        }

        public void AddQuantity(int qty, bool isRollingCloseFill)
        {
            RealQuantity += qty;
            if (isRollingCloseFill) BookingQuantity -= qty;
        }

        public void BeginSwitchInventory()
        {
            ProcessState = EProcessState.Processing;
            BookingQuantity = -RealQuantity;
            NewQuantity = SwitchInventory?.SwitchMode == SiSwitchMode.OneExitOntEntery ? RealQuantity : 0;
        }

        /// <summary>
        /// 平舊倉結束, 開始下新倉.
        /// </summary>
        public void BeginNewInventory()
        {
            BookingQuantity = 0;
        }

        public void AlreadySwitchNew(int qty)
        {
            NewQuantity -= qty;
        }

        public void EndSwitchInventory()
        {
            ProcessState = EProcessState.Ready;
            BookingQuantity = 0;
            NewQuantity = 0;
        }
    }
}
