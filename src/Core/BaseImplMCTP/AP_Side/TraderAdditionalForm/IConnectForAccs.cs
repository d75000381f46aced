/*
 * Contract for an object whose connection can be opened, closed and queried.
 */
using System.Windows.Forms;

namespace Core.BaseImplMCTP.AP_Side.TraderAdditionalForm
{
    public interface IConnectForAccs
    {
        bool IsConnected { get; }
        void Connect();
        void Disconnect();
    }
}
