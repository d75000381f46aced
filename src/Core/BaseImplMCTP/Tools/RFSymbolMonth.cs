/*
 * Month letters numbered in declaration order from F = 1 to Z = 12, with no member for 0.
 */
namespace Core.BaseImplMCTP.Tools
{
    public enum RFSymbolMonth
    {
        F = 1,
        G,
        H,
        J,
        K,
        M,
        N,
        Q,
        U,
        V,
        X,
        Z,
    }
}
