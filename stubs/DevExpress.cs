// Stand-in for the DevExpress controls (a commercial suite that no registry here serves), built on
// WinForms with only the members this client calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;

namespace DevExpress.XtraBars
{
    /// <summary>A command; a menu item, so it can stand on a ToolStrip or in a drop-down.</summary>
    public class BarItem : ToolStripMenuItem { }

    public class BarButtonItem : BarItem
    {
        public bool Down { get => Checked; set => Checked = value; }
    }

    public class BarCheckItem : BarItem
    {
        public BarCheckItem() { CheckOnClick = true; }
    }

    public class BarEditItem : BarItem
    {
        public RepositoryItem Edit { get; set; }
    }

    public class BarSubItem : BarItem
    {
        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value, int imageIndex) { Description = description; Value = value; ImageIndex = imageIndex; }
        public string Description { get; }
        public object Value { get; }
        public int ImageIndex { get; }
    }

    public class CheckedListBoxItem
    {
        public CheckedListBoxItem(object value, string description) { Value = value; Description = description; }
        public object Value { get; }
        public string Description { get; }
        public CheckState CheckState { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem { }

    public class RepositoryItemCheckedComboBoxEdit : RepositoryItem
    {
        public List<CheckedListBoxItem> GetItems() => Items;
        public List<CheckedListBoxItem> Items { get; } = new List<CheckedListBoxItem>();
    }
}

namespace DevExpress.XtraTreeList
{
    /// <summary>
    /// Unlike a DevExpress TreeListNode, which can hold child nodes, this is a flat DataGridView
    /// row, so the list shows no hierarchy.
    /// </summary>
    public class TreeListNode : DataGridViewRow { }

    public class CompareNodeValuesEventArgs : EventArgs
    {
        public CompareNodeValuesEventArgs(TreeListColumn column, TreeListNode node1, TreeListNode node2, int result)
        {
            Column = column; Node1 = node1; Node2 = node2; Result = result;
        }
        public TreeListColumn Column { get; }
        public TreeListNode Node1 { get; }
        public TreeListNode Node2 { get; }
        public int Result { get; set; }
    }

    public delegate void CompareNodeValuesEventHandler(object sender, CompareNodeValuesEventArgs e);

    /// <summary>Rows under named columns, with sorting and multi-row selection, on a DataGridView.</summary>
    public class TreeList : DataGridView
    {
        private static readonly Image s_blank = new Bitmap(1, 1);

        public TreeList()
        {
            ReadOnly = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            RowTemplate = new TreeListNode();
            Columns = new TreeListColumnCollection(this);
        }

        public event CompareNodeValuesEventHandler CompareNodeValues;

        public new TreeListColumnCollection Columns { get; }

        /// <summary>Sorts the rows again by the first column with a SortOrder.</summary>
        public void EndSort()
        {
            // In DevExpress, EndSort closes a BeginSort batch. Here it sorts at once by the first
            // column whose SortOrder isn't None, needs no BeginSort, and does nothing when no
            // column has an order.
            var column = base.Columns.Cast<TreeListColumn>().FirstOrDefault(c => c.SortOrder != SortOrder.None);
            if (column == null)
                return;
            Sort(Comparer<DataGridViewRow>.Create((row1, row2) => CompareNodes(column, row1, row2)));
            column.HeaderCell.SortGlyphDirection = column.SortOrder;
        }

        /// <summary>A click on a sortable column's header sorts by it, ascending first.</summary>
        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnColumnHeaderMouseClick(e);
            var column = (TreeListColumn)base.Columns[e.ColumnIndex];
            if (column.SortMode == DataGridViewColumnSortMode.NotSortable)
                return;
            var order = column.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            foreach (TreeListColumn c in base.Columns)
                c.SortOrder = SortOrder.None;
            column.SortOrder = order;
            EndSort();
        }

        /// <summary>An empty image cell shows nothing.</summary>
        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            if (e.Value == null && e.DesiredType == typeof(Image))
                e.Value = s_blank;
            base.OnCellFormatting(e);
        }

        private int CompareNodes(TreeListColumn column, DataGridViewRow row1, DataGridViewRow row2)
        {
            var args = new CompareNodeValuesEventArgs(column, row1 as TreeListNode, row2 as TreeListNode, Compare(row1.Cells[column.Index].Value, row2.Cells[column.Index].Value));
            CompareNodeValues?.Invoke(this, args);
            return column.SortOrder == SortOrder.Descending ? -args.Result : args.Result;
        }

        /// <summary>Empty cells first; values that can't be ordered, such as images, are equal.</summary>
        private static int Compare(object value1, object value2)
        {
            if (value1 == null || value1 is DBNull)
                return value2 == null || value2 is DBNull ? 0 : -1;
            if (value2 == null || value2 is DBNull)
                return 1;
            return value1 is IComparable ? Comparer.Default.Compare(value1, value2) : 0;
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListColumn : DataGridViewColumn
    {
        public TreeListColumn() : base(new DataGridViewTextBoxCell())
        {
            SortMode = DataGridViewColumnSortMode.Programmatic;
        }

        /// <summary>
        /// Here FieldName is read-only and is just the column's Name, which Add sets. In
        /// DevExpress, FieldName is a settable property that names the bound data field separately
        /// from the column's name.
        /// </summary>
        public string FieldName => Name;
        public string Caption { get => HeaderText; set => HeaderText = value; }
        public SortOrder SortOrder { get; set; }
        public TreeListOptionsColumn OptionsColumn => new TreeListOptionsColumn(this);
    }

    public class TreeListOptionsColumn
    {
        private readonly TreeListColumn m_column;

        public TreeListOptionsColumn(TreeListColumn column) { m_column = column; }

        public bool AllowSort
        {
            get => m_column.SortMode != DataGridViewColumnSortMode.NotSortable;
            set => m_column.SortMode = value ? DataGridViewColumnSortMode.Programmatic : DataGridViewColumnSortMode.NotSortable;
        }

        public bool AllowSize
        {
            get => m_column.Resizable != DataGridViewTriState.False;
            set => m_column.Resizable = value ? DataGridViewTriState.True : DataGridViewTriState.False;
        }
    }

    public class TreeListColumnCollection
    {
        private readonly DataGridView m_list;

        public TreeListColumnCollection(DataGridView list) { m_list = list; }

        public TreeListColumn this[string fieldName] => (TreeListColumn)m_list.Columns[fieldName];

        public TreeListColumn Add(string fieldName)
        {
            var column = new TreeListColumn { Name = fieldName, HeaderText = fieldName };
            m_list.Columns.Add(column);
            return column;
        }
    }
}
