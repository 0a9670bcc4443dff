// Stand-in for the suite platform's business-component base (Welririx.Core.Business): components mapped to the tables of the in-memory store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    public interface IComponent
    {
        object PrimaryKey { get; set; }
        bool IsLoaded { get; }
        IAccessUser UserInfo { get; set; }
        Result LoadByKey();
        Result Update();
        Result Delete();
        Result Clear();
        object GetProperty(string name);
        SchemaTable GetTheSchemaTable();
    }

    public interface IReadOnlyComponent
    {
        Result Load();
        object GetProvider();
        string MonikerName { get; }
    }

    /// <summary>Marks a public settable property that is not a column of the component's table.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotStoredAttribute : Attribute { }

    public abstract class Component : IComponent, IReadOnlyComponent
    {
        private readonly Dictionary<string, object> relatedKeys = new Dictionary<string, object>();
        private readonly Dictionary<string, IComponent> related = new Dictionary<string, IComponent>();
        private bool isLoaded;

        /// <summary>A new component's strings are empty, as those of a row read from the store.</summary>
        protected Component()
        {
            foreach (PropertyInfo p in DataStore.StoredProperties(GetType()))
                if (p.PropertyType == typeof(string) && p.GetValue(this, null) == null) p.SetValue(this, string.Empty, null);
        }

        protected virtual string KeyName { get { return GetType().Name + "Key"; } }
        public virtual string MonikerName { get { return GetType().FullName; } }

        [NotStored]
        public virtual IAccessUser UserInfo { get; set; }

        [NotStored]
        public object PrimaryKey
        {
            get { return GetType().GetProperty(KeyName).GetValue(this, null); }
            set
            {
                PropertyInfo p = GetType().GetProperty(KeyName);
                p.SetValue(this, value == null ? null : Convert.ChangeType(value, p.PropertyType), null);
            }
        }

        public bool IsLoaded { get { return isLoaded; } }
        protected bool HasKey { get { return Converter.CastToInt(PrimaryKey) > 1; } }
        public object GetProvider() { return DataStore.Data; }
        public SchemaTable GetTheSchemaTable() { return SchemaTable.ForType(GetType()); }

        public object GetProperty(string name)
        {
            PropertyInfo p = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return p == null ? null : p.GetValue(this, null);
        }

        /// <summary>The related component held by key in the column of that name; a new empty one when the key is none.</summary>
        protected T GetRelated<T>(string name) where T : class
        {
            IComponent c;
            if (!related.TryGetValue(name, out c) || c == null)
            {
                c = ServerApplication.NewComponent<T>(UserInfo) as IComponent;
                object key;
                if (c != null && relatedKeys.TryGetValue(name, out key) && Converter.CastToInt(key) > 1)
                {
                    c.PrimaryKey = key;
                    if (c is Component) ((Component)c).LoadRow(); else c.LoadByKey();
                }
                related[name] = c;
            }
            return c as T;
        }

        protected void SetRelated(string name, object value)
        {
            related[name] = value as IComponent;
            relatedKeys.Remove(name);
        }

        private object RelatedKey(string name)
        {
            IComponent c;
            if (related.TryGetValue(name, out c)) return c == null ? null : c.PrimaryKey;
            object key;
            return relatedKeys.TryGetValue(name, out key) ? key : null;
        }

        private DataRow FindRow(DataTable t, object key)
        {
            if (t.Columns[KeyName] == null) return null;
            string k = DataStore.ToText(key);
            foreach (DataRow r in t.Rows)
                if (Convert.ToString(r[KeyName]) == k) return r;
            return null;
        }

        internal void ReadRow(DataRow row)
        {
            related.Clear();
            relatedKeys.Clear();
            foreach (PropertyInfo p in DataStore.StoredProperties(GetType()))
            {
                string text = row.Table.Columns[p.Name] == null || row.IsNull(p.Name) ? null : Convert.ToString(row[p.Name]);
                if (DataStore.IsRelated(p)) relatedKeys[p.Name] = text == null ? 0 : Converter.CastToInt(text);
                else p.SetValue(this, DataStore.FromText(text, p.PropertyType), null);
            }
            isLoaded = true;
        }

        private void WriteRow(DataRow row)
        {
            foreach (PropertyInfo p in DataStore.StoredProperties(GetType()))
            {
                DataStore.Column(row.Table, p.Name);
                object v = DataStore.IsRelated(p) ? RelatedKey(p.Name) : p.GetValue(this, null);
                row[p.Name] = DataStore.ToText(v);
            }
        }

        /// <summary>Loads the row of the primary key.</summary>
        protected internal Result LoadRow()
        {
            lock (DataStore.Sync)
            {
                DataRow row = FindRow(DataStore.Table(GetType().Name), PrimaryKey);
                if (row == null) { isLoaded = false; return Result.NoDataFound; }
                ReadRow(row);
            }
            return Result.Success;
        }

        public virtual Result Load() { return LoadByKey(); }
        public virtual Result LoadByKey() { return LoadRow(); }

        /// <summary>Loads the first row whose column equals the value.</summary>
        protected Result LoadBy(string property, object value)
        {
            lock (DataStore.Sync)
            {
                DataTable t = DataStore.Table(GetType().Name);
                PropertyInfo p = GetType().GetProperty(property);
                if (t.Columns[property] != null)
                    foreach (DataRow r in t.Rows)
                    {
                        object v = DataStore.FromText(r.IsNull(property) ? null : Convert.ToString(r[property]), DataStore.IsRelated(p) ? typeof(int) : p.PropertyType);
                        if (IDOperativeByCommonID.CompareValues(v, value) == 0) { ReadRow(r); return Result.Success; }
                    }
            }
            isLoaded = false;
            return Result.NoDataFound;
        }

        public virtual Result Update()
        {
            lock (DataStore.Sync)
            {
                DataTable t = DataStore.Table(GetType().Name);
                DataRow row = HasKey ? FindRow(t, PrimaryKey) : null;
                if (row == null)
                {
                    if (!HasKey) PrimaryKey = NextKey(t);
                    row = t.NewRow();
                    t.Rows.Add(row);
                }
                WriteRow(row);
                DataStore.Save();
            }
            isLoaded = true;
            return Result.Success;
        }

        private int NextKey(DataTable t)
        {
            int max = 999;
            if (t.Columns[KeyName] != null)
                foreach (DataRow r in t.Rows) max = Math.Max(max, Converter.CastToInt(r[KeyName]));
            return max + 1;
        }

        public virtual Result Delete()
        {
            lock (DataStore.Sync)
            {
                DataRow row = FindRow(DataStore.Table(GetType().Name), PrimaryKey);
                if (row == null) return Result.NoDataFound;
                row.Table.Rows.Remove(row);
                DataStore.Save();
            }
            isLoaded = false;
            return Result.Success;
        }

        public virtual Result Clear()
        {
            object fresh = Activator.CreateInstance(GetType());
            foreach (PropertyInfo p in DataStore.StoredProperties(GetType()))
                if (!DataStore.IsRelated(p)) p.SetValue(this, p.GetValue(fresh, null), null);
            related.Clear();
            relatedKeys.Clear();
            isLoaded = false;
            return Result.Success;
        }

        /// <summary>Copies the stored and related properties of the same names, the key excepted.</summary>
        public virtual Result CopyFrom(IComponent source)
        {
            if (source == null) return Result.Success;
            foreach (PropertyInfo p in DataStore.StoredProperties(GetType()))
            {
                if (p.Name == KeyName) continue;
                PropertyInfo s = source.GetType().GetProperty(p.Name);
                if (s == null || !s.CanRead || !p.PropertyType.IsAssignableFrom(s.PropertyType)) continue;
                p.SetValue(this, s.GetValue(source, null), null);
            }
            return Result.Success;
        }
    }

    public interface IComponentCollection : IEnumerable
    {
        int Count { get; }
        object this[int index] { get; }
        IAccessUser UserInfo { get; set; }
        Result Clear();
        Result Load();
        Result Load(DBOperativeCollection where);
        Result FindByKey(object key, ref IComponent item);
        Result FindByKey<TI>(object key, out TI item);
        Result RemoveByKey(object key);
    }

    public abstract class ComponentCollection : IComponentCollection, IComponent
    {
        object IComponent.PrimaryKey { get { return null; } set { } }
        bool IComponent.IsLoaded { get { return List.Count > 0; } }
        Result IComponent.LoadByKey() { return Load(); }
        Result IComponent.Delete() { return Result.Success; }
        object IComponent.GetProperty(string name) { return GetType().GetProperty(name) == null ? null : GetType().GetProperty(name).GetValue(this, null); }
        SchemaTable IComponent.GetTheSchemaTable() { return SchemaTable.ForType(ServerApplication.FindType(ChildListCompMoniker)); }

        public virtual Result Update()
        {
            Result res = Result.Success;
            foreach (IComponent c in List) res += c.Update();
            return res;
        }

        protected readonly ArrayList List = new ArrayList();
        public IAccessUser UserInfo { get; set; }
        public abstract string ChildListCompMoniker { get; }
        public int Count { get { return List.Count; } }
        public object this[int index] { get { return List[index]; } }
        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }

        public Result Add(IComponent item)
        {
            if (item.UserInfo == null) item.UserInfo = UserInfo;
            List.Add(item);
            return Result.Success;
        }

        public Result AddUnique(IComponent item)
        {
            IComponent found = null;
            if (Converter.CastToInt(item.PrimaryKey) > 1 && FindByKey(item.PrimaryKey, ref found).IsSuccess && found != null) return Result.Success;
            return Add(item);
        }

        public Result FindByKey(object key, ref IComponent item)
        {
            foreach (IComponent c in List)
                if (IDOperativeByCommonID.CompareValues(c.PrimaryKey, key) == 0) { item = c; return Result.Success; }
            item = null;
            return Result.NoDataFound;
        }

        public Result FindByKey<TI>(object key, out TI item)
        {
            IComponent c = null;
            Result res = FindByKey(key, ref c);
            item = c is TI ? (TI)c : default(TI);
            return res;
        }

        public Result RemoveByKey(object key)
        {
            IComponent c = null;
            Result res = FindByKey(key, ref c);
            if (c != null) List.Remove(c);
            return res;
        }

        public virtual Result Clear() { List.Clear(); return Result.Success; }
        public abstract Result Load();
        public abstract Result Load(DBOperativeCollection where);
    }

    public class ComponentCollection<T> : ComponentCollection where T : Component, new()
    {
        public override string ChildListCompMoniker { get { return typeof(T).FullName; } }
        protected IEnumerable<T> Items { get { return List.Cast<T>(); } }

        /// <summary>Loads every row of the item table that the predicate keeps.</summary>
        protected Result LoadWhere(Func<T, bool> predicate)
        {
            List.Clear();
            List<DataRow> rows;
            lock (DataStore.Sync) rows = DataStore.Table(typeof(T).Name).Rows.Cast<DataRow>().ToList();
            foreach (DataRow r in rows)
            {
                T item = new T();
                item.UserInfo = UserInfo;
                item.ReadRow(r);
                if (predicate == null || predicate(item)) List.Add(item);
            }
            return List.Count == 0 ? Result.NoDataFound : Result.Success;
        }

        public override Result Load() { return LoadWhere(null); }
        public override Result Load(DBOperativeCollection where) { return Load(where, null); }

        public Result Load(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection sort, bool distinct, bool useCache)
        {
            return Load(where, sort);
        }

        public virtual Result Load(DBOperativeCollection where, DBOperativeCollection sort)
        {
            Result res;
            try
            {
                res = LoadWhere(item => Matches(item, where));
            }
            catch (ResultException ex)
            {
                List.Clear();
                return ex.Result;
            }
            if (sort != null)
                for (int i = sort.Count - 1; i >= 0; i--)
                {
                    IDOperativeByCommonID op = (IDOperativeByCommonID)sort[i];
                    List<object> sorted = List.Cast<object>().ToList();
                    sorted = (op.Direction == OrderByDirection.Descending
                        ? sorted.OrderByDescending(x => DataStore.GetPath(x, op.PropertyPath), Comparer<object>.Create(IDOperativeByCommonID.CompareValues))
                        : sorted.OrderBy(x => DataStore.GetPath(x, op.PropertyPath), Comparer<object>.Create(IDOperativeByCommonID.CompareValues))).ToList();
                    List.Clear();
                    List.AddRange(sorted);
                }
            return res;
        }

        private static bool Matches(object item, IEnumerable ops)
        {
            if (ops == null) return true;
            foreach (IDOperative op in ops)
            {
                if (op is IDOperativeByCommonID && !((IDOperativeByCommonID)op).Matches(item)) return false;
                if (op is IDOpFreeForm && !((IDOpFreeForm)op).Matches(item)) return false;
                if (op is IDOpNestCollection && !Matches(item, ((IDOpNestCollection)op).Collection)) return false;
            }
            return true;
        }
    }

    /// <summary>The components an applet holds, by id.</summary>
    public class ComponentList : IEnumerable
    {
        private readonly Hashtable items = new Hashtable();
        public IAccessUser UserInfo { get; set; }

        public Result Add(string moniker, string id)
        {
            object c = ServerApplication.NewComponent(moniker, UserInfo);
            if (c == null) return new Result(-1, ResultSeverity.Error, "Unknown component " + moniker);
            items[id] = c;
            return Result.Success;
        }

        public Result Add(object component, string id)
        {
            items[id] = component;
            return Result.Success;
        }

        public IComponent GetByID(string id) { return items[id] as IComponent; }
        public T GetById<T>(string id) { return items[id] is T ? (T)items[id] : default(T); }
        public void Remove(string id) { items.Remove(id); }
        public void Clear() { items.Clear(); }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public static class Moniker
    {
        /// <summary>"Welririx.Cashiering.Charge" gives "Cashiering".</summary>
        public static string GetFamilyName(string moniker)
        {
            string[] parts = moniker.Split('.');
            return parts.Length > 2 ? parts[parts.Length - 2] : string.Empty;
        }

        public static string GetCompName(string moniker)
        {
            return moniker.Substring(moniker.LastIndexOf('.') + 1);
        }
    }
}
