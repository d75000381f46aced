/*
 * Groups the inventory rows from one broker connection with that connection's broker ID, user ID
 * and status text.
 */
using System.Collections.Generic;

namespace Core.PELRATOR
{
    /// <summary>
    /// APP推播: 一個券商連線查得的庫存
    /// </summary>
    public class AppInventories
    {
        public string brokerID { get; set; }
        public string status { get; set; }
        public string userID { get; set; }
        public List<AppInventoryData> inventories { get; set; }
    }
}
