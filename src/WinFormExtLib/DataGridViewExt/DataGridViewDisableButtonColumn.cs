/*
 * A button column whose template is the cell that can be disabled, so each row added later gets a
 * cloned cell that starts with Enabled true.
 */
using System.Windows.Forms;

namespace WinFormExtLib.DataGridViewExt
{
    /// <summary>
    /// 按鈕欄位，其儲存格可個別停用 (見 DataGridViewDisableButtonCell.Enabled)
    /// </summary>
    public class DataGridViewDisableButtonColumn : DataGridViewButtonColumn
    {
        public DataGridViewDisableButtonColumn()
        {
            this.CellTemplate = new DataGridViewDisableButtonCell();
        }
    }
}
