/*
 * Draws a grid button cell either normally or, when its Enabled flag is off, as a grayed push
 * button with gray text. Clone carries the flag, so cells made from a column's template keep it,
 * and Paint chooses the path per cell on every repaint.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace WinFormExtLib.DataGridViewExt
{
    /// <summary>
    /// 可停用的按鈕儲存格: Enabled 為 false 時畫成灰色的停用按鈕。
    /// 只改變外觀, 點擊事件照常觸發, 由使用端自行判斷是否處理。
    /// </summary>
    public class DataGridViewDisableButtonCell : DataGridViewButtonCell
    {
        /// <summary>
        /// Setting it does not trigger a repaint; the new look shows on the cell's next paint.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// 欄位以 CellTemplate 複製出每一列的儲存格, 複製時一併帶上 Enabled
        /// </summary>
        public override object Clone()
        {
            // base.Clone returns an instance of this runtime type, so the cast holds; it does not
            // know about Enabled, so the flag is copied next.
            DataGridViewDisableButtonCell cell = (DataGridViewDisableButtonCell)base.Clone();
            cell.Enabled = this.Enabled;
            return cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if (this.Enabled)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue,
                    errorText, cellStyle, advancedBorderStyle, paintParts);
                return;
            }

            // 停用: 自行畫背景、框線與灰色按鈕
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {
                // Fills with the cell style's BackColor whatever the selection state, since
                // elementState is not consulted here.
                using (SolidBrush cellBackground = new SolidBrush(cellStyle.BackColor))
                {
                    graphics.FillRectangle(cellBackground, cellBounds);
                }
            }

            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
            {
                PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }

            Rectangle buttonArea = cellBounds;
            // BorderWidths gives the left and top border widths in X and Y, and the right and
            // bottom widths in Width and Height.
            Rectangle buttonAdjustment = this.BorderWidths(advancedBorderStyle);
            buttonArea.X += buttonAdjustment.X;
            buttonArea.Y += buttonAdjustment.Y;
            buttonArea.Height -= buttonAdjustment.Height;
            buttonArea.Width -= buttonAdjustment.Width;
            // The button and its text are drawn whatever paintParts asks for; only the background
            // and the border honor it.
            ButtonRenderer.DrawButton(graphics, buttonArea, PushButtonState.Disabled);

            // A formatted value that is not a string draws no caption.
            string text = formattedValue as string;
            if (text != null)
            {
                TextRenderer.DrawText(graphics, text, cellStyle.Font, buttonArea, SystemColors.GrayText);
            }
        }
    }
}
