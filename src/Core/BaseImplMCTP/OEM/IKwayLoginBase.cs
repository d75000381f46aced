using System.Runtime.InteropServices;

namespace Core.BaseImplMCTP.OEM
{
    /// <summary>
    /// 登入元件的 COM 基底介面
    /// </summary>
    [ComVisible(true)]
    public interface IKwayLoginBase
    {
    }
}
