namespace Core.Setting.Future.SwitchInventory
{
    /// <summary>
    /// 轉倉模式: 一平一新 (close the old month, then open the new one), 跨月價差 (one calendar
    /// spread order) or 當日平倉 (close only).
    /// </summary>
    public enum SiSwitchMode
    {
        OneExitOntEntery,
        OverMonth,
        ThisDayExit
    }
}
