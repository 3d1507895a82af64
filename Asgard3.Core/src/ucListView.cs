using System.Drawing;
using System.Windows.Forms;

namespace Asgard3.Core
{
    /// <summary>
    /// A details ListView (lstView) filling the control under a one-line status label. Items are
    /// found by their Name, which callers set to the user name; it starts with two columns.
    /// </summary>
    public class ucListView : UserControl
    {
        public ListView lstView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, BorderStyle = BorderStyle.None };
        private readonly Label _status = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 18, TextAlign = ContentAlignment.MiddleLeft };

        public ucListView()
        {
            lstView.Columns.Add("Name", 150);
            lstView.Columns.Add("", 70);
            Controls.Add(lstView);
            Controls.Add(_status);
        }

        protected override void OnBackColorChanged(System.EventArgs e)
        {
            base.OnBackColorChanged(e);
            lstView.BackColor = _status.BackColor = BackColor;
        }

        protected override void OnForeColorChanged(System.EventArgs e)
        {
            base.OnForeColorChanged(e);
            lstView.ForeColor = _status.ForeColor = ForeColor;
        }

        public void AddItem(ListViewItem item)
        {
            lstView.Items.Add(item);
        }

        public void InsertItem(ListViewItem item, int index)
        {
            lstView.Items.Insert(System.Math.Min(index, lstView.Items.Count), item);
        }

        /// <summary>
        /// Replaces the item with the same Name in place, or adds it when there is none.
        /// </summary>
        public void UpdateItem(ListViewItem item)
        {
            ListViewItem old = FindItem(item.Name);
            if (old == null)
                AddItem(item);
            else
                lstView.Items[old.Index] = item;
        }

        /// <summary>
        /// Removes the item with the same Name and inserts the new one at index.
        /// </summary>
        public void UpdateItem(ListViewItem item, int index)
        {
            RemoveItem(item.Name);
            InsertItem(item, index);
        }

        public void RemoveItem(string key)
        {
            lstView.Items.RemoveByKey(key);
        }

        public ListViewItem FindItem(string key)
        {
            return lstView.Items[key];
        }

        public void ClearList()
        {
            lstView.Items.Clear();
        }

        public void SetStatus(string status)
        {
            _status.Text = status;
        }
    }
}
