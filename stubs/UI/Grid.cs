// Stand-in for the framework's grid state: rows, key column, selection, updates and deletions kept across requests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    public class GridState
    {
        public class GridCell
        {
            public string ColumnID { get; set; }
            public object Value { get; set; }
        }

        public class GridCellCollection : IEnumerable<GridCell>
        {
            readonly List<GridCell> cells = new List<GridCell>();
            public GridCell this[string columnId] { get { return cells.FirstOrDefault(c => c.ColumnID == columnId); } }
            public GridCell GetByInternalColumnID(string columnId) { return this[columnId]; }
            public void Add(GridCell c) { cells.Add(c); }
            public IEnumerator<GridCell> GetEnumerator() { return cells.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public class GridRow
        {
            public object Key { get; set; }
            public GridCellCollection Cells { get; } = new GridCellCollection();
        }

        public class GridRowCollection : IEnumerable<GridRow>
        {
            readonly List<GridRow> rows;
            public GridRowCollection(IEnumerable<GridRow> r) { rows = r.ToList(); }
            public int Count { get { return rows.Count; } }
            public GridRow this[int i] { get { return rows[i]; } }
            public IEnumerator<GridRow> GetEnumerator() { return rows.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        readonly ArrayList selected = new ArrayList();

        public string KeyColumn { get; set; }
        public DataView Data { get; private set; }
        public ArrayList DeletedKeys { get; } = new ArrayList();
        public List<GridRow> UpdatedRows { get; } = new List<GridRow>();
        public Func<DataTable> Source { get; set; }

        public object SelectedKey { get { return selected.Count == 0 ? null : selected[selected.Count - 1]; } }

        public GridRowCollection SelectedRows
        {
            get { return new GridRowCollection(Rows().Where(r => selected.Contains(r.Key))); }
        }

        public IEnumerable<GridRow> Rows()
        {
            if (Data == null)
                yield break;
            foreach (DataRowView v in Data)
                yield return ToGridRow(v.Row);
        }

        public GridRow ToGridRow(DataRow row)
        {
            GridRow g = new GridRow { Key = KeyOf(row) };
            foreach (DataColumn c in row.Table.Columns)
                g.Cells.Add(new GridCell { ColumnID = c.ColumnName, Value = row[c] });
            return g;
        }

        public object KeyOf(DataRow row)
        {
            string k = KeyColumn ?? row.Table.Columns[0].ColumnName;
            return row.Table.Columns.Contains(k) ? row[k] : null;
        }

        public DataRow FindRow(object key)
        {
            if (Data == null && Source != null)
                Refresh(true);
            if (Data == null || key == null)
                return null;
            return Data.Table.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && Equals(KeyOf(r)?.ToString(), key.ToString()));
        }

        public Hashtable GetSelectedList()
        {
            Hashtable h = new Hashtable();
            foreach (object k in selected)
                h[k] = FindRow(k);
            return h;
        }

        public Result AddData(DataTable table)
        {
            Data = table.DefaultView;
            selected.Clear();
            DeletedKeys.Clear();
            UpdatedRows.Clear();
            return Result.Success;
        }

        public void ClearData()
        {
            if (Data != null)
                Data.Table.Rows.Clear();
            selected.Clear();
        }

        public Result Refresh(bool fromServer)
        {
            if (fromServer && Source != null)
            {
                DataTable t = Source();
                if (t != null)
                    Data = t.DefaultView;
            }
            for (int i = selected.Count - 1; i >= 0; i--)
                if (FindRow(selected[i]) == null)
                    selected.RemoveAt(i);
            return Result.Success;
        }

        public void SynchronizeDataView(string filter)
        {
            if (Data != null)
                Data.RowFilter = filter;
        }

        public Result SelectRow(DataRow row, bool select)
        {
            return row == null ? new Result(-1L, ResultSeverity.Error, "No row") : SelectRowByKey(KeyOf(row), select);
        }

        public Result SelectRowByKey(object key, bool select)
        {
            DataRow row = FindRow(key);
            if (row == null && Source != null && Refresh(true).IsSuccess)
                row = FindRow(key);
            if (row == null)
                return new Result(-1L, ResultSeverity.Error, "No row with key " + key);
            key = KeyOf(row);
            selected.Remove(key);
            if (select)
                selected.Add(key);
            return Result.Success;
        }

        public void ClearSelection() { selected.Clear(); }
    }
}
