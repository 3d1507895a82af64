using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Asgard3.UserControls
{
    /// <summary>
    /// A combo box over the rows of a DataTable whose drop-down shows several columns of each row
    /// side by side; the box itself shows DisplayMember.
    /// </summary>
    public class MultiColumnComboBox : ComboBox
    {
        private const int ColumnWidth = 130;
        private string[] _columnsToDisplay = new string[0];

        public MultiColumnComboBox(IContainer container)
        {
            container?.Add(this);
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        /// <summary>
        /// The rows listed in the drop-down.
        /// </summary>
        public DataTable Table
        {
            get => DataSource as DataTable;
            set => DataSource = value;
        }

        /// <summary>
        /// The columns shown for each row of the drop-down, left to right.
        /// </summary>
        public string[] ColumnsToDisplay
        {
            get => _columnsToDisplay;
            set
            {
                _columnsToDisplay = value ?? new string[0];
                DropDownWidth = System.Math.Max(Width, _columnsToDisplay.Length * ColumnWidth);
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                var row = Items[e.Index] as DataRowView;
                var color = (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : ForeColor;
                if (row == null || _columnsToDisplay.Length == 0 || (e.State & DrawItemState.ComboBoxEdit) != 0)
                {
                    TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), Font, e.Bounds, color, TextFormatFlags.Left);
                }
                else
                {
                    for (int i = 0; i < _columnsToDisplay.Length; i++)
                    {
                        var cell = new Rectangle(e.Bounds.X + i * ColumnWidth, e.Bounds.Y, ColumnWidth - 4, e.Bounds.Height);
                        string text = row.Row.Table.Columns.Contains(_columnsToDisplay[i]) ? row[_columnsToDisplay[i]].ToString() : "";
                        TextRenderer.DrawText(e.Graphics, text, Font, cell, color, TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
                    }
                }
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
