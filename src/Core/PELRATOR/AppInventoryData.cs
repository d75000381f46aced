namespace Core.PELRATOR
{
    /// <summary>
    /// APP推播: 一筆庫存 (bs 為 "B"/"S")
    /// </summary>
    public class AppInventoryData
    {
        public string accNo { get; set; }
        public string bs { get; set; }
        public string id { get; set; }
        public string kind { get; set; }
        public int qty { get; set; }
        public string symbol { get; set; }
    }
}
