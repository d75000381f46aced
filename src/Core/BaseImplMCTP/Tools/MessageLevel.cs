/*
 * Several names share values: ConnectMessage equals ConnectReady, ApMessage equals ApInformation,
 * and Error equals ApError, so these pairs compare equal.
 */
namespace Core.BaseImplMCTP.Tools
{
    public enum MessageLevel
    {
        Information = 0,
        Warning = 1,
        Error = 0x22,

        //連線訊息
        ConnectMessage = 0x10,
        ConnectReady = 0x10,
        ConnectBroken = 0x11,
        ConnectFail = 0x12,
        ConnectRetrying = 0x13,

        //下單訊息
        ApMessage = 0x20,
        ApInformation = 0x20,
        ApWarning = 0x21,
        ApError = 0x22,
    }
}
