/*
 * Tells the rule window whether it creates, edits or copies a rule.
 */
namespace Core.Strategy
{
    /// <summary>
    /// 上下架規則視窗的用途
    /// </summary>
    public enum EAutoShelvesSettingWindowUsageType
    {
        New,
        Edit,
        Copy
    }
}
