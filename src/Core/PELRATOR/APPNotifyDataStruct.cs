/*
 * Carries one app notification: its type and the message text to send.
 */
using Core.BelveLia.Enums;

namespace Core.PELRATOR
{
    /// <summary>
    /// APP 推播工作佇列的一筆通知
    /// </summary>
    public struct APPNotifyDataStruct
    {
        public EAPPNotificationType type;
        public string msg;
    }
}
