/*
 * Static helpers that build settings forms in code. Panel fills a parent with a vertical,
 * scrolling flow panel. The other builders add to whatever panel they are given and return the new
 * control so the caller can keep a reference. Labelled inputs go through Row, which puts a
 * fixed-width label and the control on one line. Grid columns are named after setting keys, which
 * lets AddRow and RowTexts convert between a row and its "key=value,..." text. Enum choices are
 * shown by their description and stored as the integer text of the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ExtLib.Enum;

namespace Core.Setting
{
    /// <summary>
    /// 設定視窗的版面: rows of a label and a control from top to bottom, buttons in a row, and
    /// grids whose rows are read from and written to the "key=value,..." text form of an item
    /// (each column named after its key).
    /// </summary>
    internal static class FormLayout
    {
        public static FlowLayoutPanel Panel(Control parent)
        {
            // WrapContents false keeps all rows in one column; AutoScroll adds a scrollbar when
            // the rows overflow.
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            parent.Controls.Add(panel);
            return panel;
        }

        public static T Row<T>(Control panel, string label, T control) where T : Control
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            // Every label is 180 pixels wide, so controls line up across rows.
            row.Controls.Add(new Label { Text = label, Width = 180, TextAlign = System.Drawing.ContentAlignment.MiddleLeft });
            row.Controls.Add(control);
            panel.Controls.Add(row);
            return control;
        }

        public static CheckBox Check(Control panel, string name, string text)
        {
            var check = new CheckBox { Name = name, Text = text, AutoSize = true };
            panel.Controls.Add(check);
            return check;
        }

        public static NumericUpDown Number(Control panel, string name, string label, int max)
        {
            // Minimum stays at the NumericUpDown default of 0, so the range is 0 to max.
            return Row(panel, label, new NumericUpDown { Name = name, Maximum = max });
        }

        public static TextBox Text(Control panel, string name, string label, int width = 200)
        {
            return Row(panel, label, new TextBox { Name = name, Width = width });
        }

        public static Button Button(Control panel, string name, string text, EventHandler click)
        {
            var button = new Button { Name = name, Text = text, AutoSize = true };
            button.Click += click;
            panel.Controls.Add(button);
            return button;
        }

        public static FlowLayoutPanel Buttons(Control panel)
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            panel.Controls.Add(row);
            return row;
        }

        public static DataGridView Grid(Control panel, string name, int width, int height, params DataGridViewColumn[] columns)
        {
            var grid = new DataGridView { Name = name, Width = width, Height = height, AutoGenerateColumns = false };
            grid.Columns.AddRange(columns);
            // Cell value errors, such as a loaded value missing from a combo column's list, are
            // suppressed instead of thrown.
            grid.DataError += (s, e) => e.ThrowException = false;
            panel.Controls.Add(grid);
            return grid;
        }

        public static DataGridViewTextBoxColumn TextColumn(string name, string header)
        {
            return new DataGridViewTextBoxColumn { Name = name, HeaderText = header };
        }

        public static DataGridViewCheckBoxColumn CheckColumn(string name, string header)
        {
            // Checked state is stored as the text "True" or "False", which is what the setting
            // parsers compare against, so RowTexts writes it back in the same form.
            return new DataGridViewCheckBoxColumn { Name = name, HeaderText = header, TrueValue = "True", FalseValue = "False" };
        }

        /// <summary>
        /// A column of an enum's values, shown by their descriptions and kept as numbers.
        /// </summary>
        public static DataGridViewComboBoxColumn EnumColumn(string name, string header, Type enumType)
        {
            return ComboColumn(name, header, Items(enumType));
        }

        public static DataGridViewComboBoxColumn ComboColumn(string name, string header, IEnumerable<ComboBoxModelExt<string>> items)
        {
            // ToList turns the lazy sequence into a list that can be bound. Cells keep the Value
            // member, so a grid stores the value text, not the display text.
            return new DataGridViewComboBoxColumn { Name = name, HeaderText = header, DataSource = items.ToList(), DisplayMember = "Display", ValueMember = "Value" };
        }

        public static ComboBox EnumCombo(Control panel, string name, string label, Type enumType)
        {
            return Row(panel, label, new ComboBox { Name = name, DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Items(enumType).ToList(), DisplayMember = "Display", ValueMember = "Value", Width = 200 });
        }

        private static IEnumerable<ComboBoxModelExt<string>> Items(Type enumType)
        {
            // An enum value 2 with description D shows D and stores "2". Values without a
            // description show whatever GetEnumDescription returns for them.
            return System.Enum.GetValues(enumType).Cast<System.Enum>()
                .Select(o => new ComboBoxModelExt<string>(o.GetEnumDescription(), Convert.ToInt32(o).ToString()));
        }

        /// <summary>
        /// Adds a row whose cells take the values of the item text's keys.
        /// </summary>
        public static void AddRow(DataGridView grid, string text)
        {
            // Rows.Add() returns the new row's index, which is used here to fetch that row.
            var row = grid.Rows[grid.Rows.Add()];
            foreach (var pair in SettingText.Pairs(text))
            {
                // Keys with no column of that name are ignored, and columns with no matching key
                // stay empty.
                if (grid.Columns.Contains(pair.Key)) row.Cells[pair.Key].Value = pair.Value;
            }
        }

        /// <summary>
        /// The item texts of the grid's rows (the new row left out).
        /// </summary>
        public static IEnumerable<string> RowTexts(DataGridView grid)
        {
            // The uncommitted new row is skipped. Cells follow column order, and a null cell value
            // writes "key=" with nothing after it.
            return grid.Rows.Cast<DataGridViewRow>().Where(o => !o.IsNewRow)
                .Select(row => string.Join(",", row.Cells.Cast<DataGridViewCell>().Select(c => c.OwningColumn.Name + "=" + c.Value)));
        }
    }
}
