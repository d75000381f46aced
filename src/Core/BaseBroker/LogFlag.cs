namespace Core.BaseBroker
{
    /// <summary>
    /// Kind of a BaseBroker.OnLog message. No broker raises OnLog and no member is named yet.
    /// </summary>
    public enum LogFlag
    {
    }
}
