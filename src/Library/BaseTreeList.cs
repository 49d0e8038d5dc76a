/*
 * Holds the rows of a log panel and the NewEventArgs behind them. Each item's args are kept in a
 * dictionary under their UID, and each row stores that UID in a hidden cell. A row finds its args
 * through that cell, and args find their row by searching the rows by reference. Rows are filled
 * through the panel's GetDataTable and GetDataRow, with per-column image functions applied to the
 * values, and shown or hidden by the panel's IsArgsVisible.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Library.BasePanels;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BaseTreeList
{
    /// <summary>The list of a log panel: a row an item, built with the panel's GetDataRow.</summary>
    public class LogTreeList<T> : TreeList where T : EntityBase
    {
        /// <summary>
        /// These columns stay in each row so ArgsOf can read the UID, but the user doesn't see
        /// them.
        /// </summary>
        private static readonly string[] s_hiddenColumns = { "UID", "ParentID", "ImageIndex" };
        private readonly BaseLogPanel<T> m_panel;
        private readonly DataTable m_table;
        private readonly Dictionary<string, NewEventArgs<T>> m_args = new Dictionary<string, NewEventArgs<T>>();
        private readonly Dictionary<string, Func<object, object>> m_images = new Dictionary<string, Func<object, object>>();

        public LogTreeList(BaseLogPanel<T> panel)
        {
            m_panel = panel;
            m_table = panel.GetDataTable();
            foreach (DataColumn column in m_table.Columns)
                Columns.Add(column.ColumnName).Visible = !s_hiddenColumns.Contains(column.ColumnName);
        }

        /// <summary>
        /// Sorted by row index, so the selection follows the list's order rather than the order in
        /// which the rows were picked.
        /// </summary>
        public List<NewEventArgs<T>> SelectionArgs => SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(ArgsOf).ToList();

        /// <summary>
        /// A null or unknown UID gives null.
        /// </summary>
        public NewEventArgs<T> FindArgs(string uid) => uid != null && m_args.TryGetValue(uid, out var args) ? args : null;

        public NewEventArgs<T> FindArgs(TreeListNode node) => ArgsOf(node);

        private NewEventArgs<T> ArgsOf(DataGridViewRow row) => FindArgs(row.Cells["UID"].Value as string);

        /// <summary>
        /// Matches by reference and throws InvalidOperationException when no row holds these args,
        /// so the args passed in must be the object in the list, not a copy with the same UID.
        /// </summary>
        private DataGridViewRow RowOf(NewEventArgs<T> args) => Rows.Cast<DataGridViewRow>().First(r => ArgsOf(r) == args);

        /// <summary>Adds a row, shown or hidden by the panel's IsArgsVisible; EndSort puts it in its place.</summary>
        public void AddArgs(NewEventArgs<T> args)
        {
            // The same UID again replaces the dictionary entry but still adds a second row, so
            // callers check FindArgs first.
            m_args[args.UID] = args;
            var row = Rows[Rows.Add()];
            Fill(row, args);
            row.Visible = m_panel.IsArgsVisible(args);
        }

        /// <summary>reload: reads the item again from the panel's db; refresh: shows the item in its row again.</summary>
        public void UpdateArgs(NewEventArgs<T> args, bool reload, bool refresh) => UpdateArgsRange(new[] { args }, reload, refresh);

        public void UpdateArgsRange(IEnumerable<NewEventArgs<T>> args, bool reload, bool refresh)
        {
            foreach (var a in args)
            {
                // reload replaces Item with what Db.Read returns for its Id. EndSort runs once
                // after the whole range, not once per row.
                if (reload)
                    a.Item = m_panel.Db.Read(a.Item.Id);
                if (refresh)
                    Fill(RowOf(a), a);
            }
            if (refresh)
                EndSort();
        }

        public void RemoveArgs(IEnumerable<NewEventArgs<T>> args)
        {
            foreach (var a in args)
            {
                // Every args object must have a row, since RowOf throws otherwise.
                Rows.Remove(RowOf(a));
                m_args.Remove(a.UID);
            }
        }

        public void ClearArgs()
        {
            Rows.Clear();
            m_args.Clear();
        }

        /// <summary>Shows or hides each row again by the panel's IsArgsVisible.</summary>
        public void RefreshFilter()
        {
            // Needed after anything changes what IsArgsVisible decides, since rows take their
            // visibility only when they are added or here.
            foreach (DataGridViewRow row in Rows)
                row.Visible = m_panel.IsArgsVisible(ArgsOf(row));
        }

        /// <summary>The cells of the column show the image that the function gives for their value.</summary>
        public void SetImages(string fieldName, Func<object, object> image) => m_images[fieldName] = image;

        private void Fill(DataGridViewRow row, NewEventArgs<T> args)
        {
            // The new DataRow only collects GetDataRow's values and is never added to the table.
            // DBNull becomes null, and a column with an image function shows the function's result
            // instead of the raw value.
            var data = m_table.NewRow();
            m_panel.GetDataRow(args, data);
            foreach (DataColumn column in m_table.Columns)
            {
                var value = data[column] is DBNull ? null : data[column];
                row.Cells[column.ColumnName].Value = m_images.TryGetValue(column.ColumnName, out var image) ? image(value) : value;
            }
        }
    }
}
