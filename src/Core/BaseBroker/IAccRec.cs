namespace Core.BaseBroker
{
    /// <summary>
    /// 交易帳號: AccKey identifies it, PersistentString stores it.
    /// </summary>
    public interface IAccRec
    {
        string AccKey { get; }
        string PersistentString { get; }
    }
}
