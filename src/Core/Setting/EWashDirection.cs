namespace Core.Setting
{
    /// <summary>
    /// 洗價方向: Up waits for the market to rise above the price, Down to fall below it.
    /// </summary>
    public enum EWashDirection
    {
        None,
        Up,
        Down
    }
}
