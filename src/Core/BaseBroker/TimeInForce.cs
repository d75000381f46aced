namespace Core.BaseBroker
{
    /// <summary>
    /// 委託效期. Stored as an int by MasterOrder (IMCOrder.TimeInForce).
    /// </summary>
    public enum TimeInForce
    {
        Rod = 0,
        IOC = 1
    }
}
