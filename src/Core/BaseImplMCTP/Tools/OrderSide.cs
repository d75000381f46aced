/*
 * Buy is 0, so an unset OrderSide reads as Buy.
 */
namespace Core.BaseImplMCTP.Tools
{
    public enum OrderSide
    {
        Buy = 0,
        Sell = 1
    }
}
