/*
 * Lists the order states the app understands, from sending through fills to cancellation and
 * rejection.
 */
namespace Core.PELRATOR
{
    /// <summary>
    /// APP推播的委託狀態 (AppOrdData.ordstatus 為其名稱)
    /// </summary>
    public enum AppOrderStateEnum
    {
        Sending,
        PreSubmitted,
        Submitted,
        PartFilled,
        FullFilled,
        Canceled,
        Rejected
    }
}
