namespace Core.Strategy.Properties {
    /// <summary>
    ///   一個強型別的資源類別 (此模組沒有資源).
    /// </summary>
    internal class Resources {
    }
}
