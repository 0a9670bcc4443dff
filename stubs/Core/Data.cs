// Stand-in for the suite platform's data layer (Welririx.Core.Data): query operatives and an in-memory store kept in App_Data/cashiering.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Welririx.Core.Data
{
    public enum ComparisonOperator { Equal, EqualTo, NotEqual, NotEqualTo, GreaterThan, Null, StartsWith, NotStartsWith }
    public enum OrderByDirection { Ascending, Descending }

    public interface IDOperative { }

    public class DBOperativeCollection : IEnumerable
    {
        private readonly ArrayList list = new ArrayList();
        public int Add(IDOperative op) { return list.Add(op); }
        public int Count { get { return list.Count; } }
        public IDOperative this[int index] { get { return (IDOperative)list[index]; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class ProductFamilyAndTable
    {
        public string sProductFamily;
        public string sTable;
    }

    public class IDOperativeByCommonID : IDOperative
    {
        public string QualifiedCommonID;
        public ComparisonOperator Operator;
        public OrderByDirection Direction;
        public object Value;
        public ProductFamilyAndTable[] ProductFamilyAndTableArray;

        public IDOperativeByCommonID(string family, string commonId, ComparisonOperator op, object value)
        {
            QualifiedCommonID = commonId; Operator = op; Value = value;
            ProductFamilyAndTableArray = new[] { new ProductFamilyAndTable { sProductFamily = family, sTable = commonId.Split('.')[0] } };
        }
        public IDOperativeByCommonID(string family, string commonId, OrderByDirection direction)
            : this(family, commonId, ComparisonOperator.Equal, null)
        {
            Direction = direction;
        }

        /// <summary>The property path below the table: "RegisterLog.Cashier.EmployeeID" gives "Cashier.EmployeeID".</summary>
        public string PropertyPath
        {
            get { int i = QualifiedCommonID.IndexOf('.'); return i < 0 ? QualifiedCommonID : QualifiedCommonID.Substring(i + 1); }
        }

        public bool Matches(object item)
        {
            return Compare(DataStore.GetPath(item, PropertyPath), Operator, Value);
        }

        public static bool IsNull(object v)
        {
            if (v == null || v is DBNull) return true;
            if (v is string) return ((string)v).Length == 0;
            if (v is DateTime) return (DateTime)v == DateTime.MinValue;
            return false;
        }

        public static bool Compare(object actual, ComparisonOperator op, object value)
        {
            switch (op)
            {
                case ComparisonOperator.Null: return IsNull(actual);
                case ComparisonOperator.StartsWith:
                case ComparisonOperator.NotStartsWith:
                    string pattern = Convert.ToString(value);
                    if (!pattern.EndsWith("%")) pattern += "%";
                    bool like = Regex.IsMatch(DataStore.ToText(actual), "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
                    return op == ComparisonOperator.NotStartsWith ? !like : like;
            }
            int c = CompareValues(actual, value);
            switch (op)
            {
                case ComparisonOperator.NotEqual:
                case ComparisonOperator.NotEqualTo: return c != 0;
                case ComparisonOperator.GreaterThan: return c > 0;
                default: return c == 0;
            }
        }

        /// <summary>Compares a property value with a query value of another type: enums by name or one-letter code, bools as Y/N, numbers and dates by value.</summary>
        public static int CompareValues(object actual, object value)
        {
            if (actual is Business.IComponent) actual = ((Business.IComponent)actual).PrimaryKey;
            if (value is Business.IComponent) value = ((Business.IComponent)value).PrimaryKey;
            if (actual is Enum && value is string)
            {
                string s = (string)value;
                string text = s.Length == 1 ? DataStore.EnumCode((Enum)actual) : actual.ToString();
                return string.Compare(text, s, StringComparison.OrdinalIgnoreCase);
            }
            if (actual is bool && value is string)
            {
                string s = ((string)value).ToUpperInvariant();
                return ((bool)actual == (s == "Y" || s == "TRUE" || s == "1")) ? 0 : 1;
            }
            if (actual == null || value == null) return (actual == null ? 0 : 1) - (value == null ? 0 : 1);
            try
            {
                if (actual is DateTime || value is DateTime)
                    return Convert.ToDateTime(actual, CultureInfo.InvariantCulture).CompareTo(Convert.ToDateTime(value, CultureInfo.InvariantCulture));
                if (IsNumber(actual) || IsNumber(value))
                    return Convert.ToDecimal(actual, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
            }
            catch (FormatException) { }
            catch (InvalidCastException) { }
            return string.Compare(DataStore.ToText(actual), DataStore.ToText(value), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNumber(object v)
        {
            return v is int || v is short || v is long || v is decimal || v is double || v is float || v is Enum;
        }
    }

    /// <summary>A free-form condition: "AND (TABLE.COLUMN IN (1,2))" or "AND TABLE.[COLUMN]<>'Y'".</summary>
    public class IDOpFreeForm : IDOperative
    {
        public string Text;
        public IDOpFreeForm(string text) { Text = text; }

        public bool Matches(object item)
        {
            Match m = Regex.Match(Text, @"(\w+)\.\[?(\w+)\]?\s*(<>|=|\bIN\b)\s*(.+)$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new ResultException(new Result(32000, ResultSeverity.Error, "Unsupported condition: " + Text));
            object actual = DataStore.GetColumn(item, m.Groups[1].Value, m.Groups[2].Value);
            string rest = m.Groups[4].Value.Trim().TrimEnd(')').Trim().TrimStart('(');
            if (m.Groups[3].Value.ToUpperInvariant() == "IN")
            {
                foreach (string v in rest.Split(','))
                    if (IDOperativeByCommonID.CompareValues(actual, v.Trim().Trim('\'')) == 0) return true;
                return false;
            }
            bool equal = IDOperativeByCommonID.CompareValues(actual, rest.Trim('\'')) == 0;
            return m.Groups[3].Value == "=" ? equal : !equal;
        }
    }

    public class IDOpNestCollection : IDOperative
    {
        public DBOperativeCollection Collection = new DBOperativeCollection();
    }

    public class SchemaColumn
    {
        public string Name;
        public string CommonId;
        public string DataType;
    }

    public class SchemaColumnCollection : IEnumerable
    {
        private readonly List<SchemaColumn> columns = new List<SchemaColumn>();
        public void Add(SchemaColumn c) { columns.Add(c); }
        public SchemaColumn GetByCommonId(string commonId)
        {
            return columns.Find(c => string.Equals(c.CommonId, commonId, StringComparison.OrdinalIgnoreCase));
        }
        public IEnumerator GetEnumerator() { return columns.GetEnumerator(); }
    }

    public class SchemaTable
    {
        public string Name;
        public SchemaColumnCollection Columns = new SchemaColumnCollection();

        public static SchemaTable ForType(Type type)
        {
            SchemaTable t = new SchemaTable { Name = type.Name };
            foreach (PropertyInfo p in DataStore.StoredProperties(type))
            {
                Type pt = DataStore.IsRelated(p) ? typeof(int) : p.PropertyType;
                t.Columns.Add(new SchemaColumn { Name = p.Name, CommonId = p.Name, DataType = pt == typeof(string) ? "VARCHAR" : pt.Name.ToUpperInvariant() });
            }
            return t;
        }
    }

    public class SchemaLoader
    {
        /// <summary>Gives the schema of the table a bind such as "Charge.ChargeSetup.ChargeType" ends in.</summary>
        public Result GetTableFromBind(string moniker, string qualifiedBind, ref SchemaTable table)
        {
            Type type = ServerApplication.FindType(moniker);
            if (type == null) return new Result(32019, ResultSeverity.Error, "Unknown component " + moniker);
            string[] parts = qualifiedBind.Split('.');
            for (int i = 1; i < parts.Length - 1 && type != null; i++)
            {
                PropertyInfo p = type.GetProperty(parts[i]);
                type = p == null ? null : ServerApplication.FindClass(p.PropertyType);
            }
            if (type == null) return new Result(32020, ResultSeverity.Error, "Unknown bind " + qualifiedBind);
            table = SchemaTable.ForType(type);
            return Result.Success;
        }
    }

    /// <summary>The one store of every component: a DataSet read from App_Data/cashiering.xml and written back after each change.</summary>
    public static class DataStore
    {
        private static DataSet data;
        public static readonly object Sync = new object();

        public static string FilePath { get { return Path.Combine(ServerApplication.DataDirectory, "cashiering.xml"); } }

        public static DataSet Data
        {
            get
            {
                lock (Sync)
                {
                    if (data == null)
                    {
                        data = new DataSet("Cashiering");
                        if (File.Exists(FilePath)) data.ReadXml(FilePath, XmlReadMode.InferSchema);
                    }
                    return data;
                }
            }
        }

        /// <summary>Drops the loaded data so that the next use reads the file again.</summary>
        public static void Reset() { lock (Sync) data = null; }

        public static void Save() { lock (Sync) Data.WriteXml(FilePath); }

        public static DataTable Table(string name)
        {
            lock (Sync)
            {
                DataTable t = Data.Tables[name];
                if (t == null) t = Data.Tables.Add(name);
                return t;
            }
        }

        public static DataColumn Column(DataTable t, string name)
        {
            return t.Columns[name] ?? t.Columns.Add(name, typeof(string));
        }

        public static IEnumerable<PropertyInfo> StoredProperties(Type type)
        {
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanWrite || p.GetSetMethod() == null || p.GetIndexParameters().Length > 0) continue;
                if (Attribute.IsDefined(p, typeof(Business.NotStoredAttribute), true)) continue;
                if (IsSimple(p.PropertyType) || IsRelated(p)) yield return p;
            }
        }

        public static bool IsRelated(PropertyInfo p)
        {
            return typeof(Business.IComponent).IsAssignableFrom(p.PropertyType) && !typeof(Business.IComponentCollection).IsAssignableFrom(p.PropertyType);
        }

        public static bool IsSimple(Type t)
        {
            return t == typeof(string) || t == typeof(int) || t == typeof(short) || t == typeof(long) || t == typeof(decimal)
                || t == typeof(double) || t == typeof(bool) || t == typeof(DateTime) || t.IsEnum;
        }

        public static string ToText(object v)
        {
            if (v == null || v is DBNull) return string.Empty;
            if (v is DateTime) return (DateTime)v == DateTime.MinValue ? string.Empty : ((DateTime)v).ToString("s", CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? "true" : "false";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public static object FromText(string s, Type t)
        {
            if (t == typeof(string)) return s ?? string.Empty;
            if (string.IsNullOrEmpty(s)) return t == typeof(DateTime) ? DateTime.MinValue : Activator.CreateInstance(t);
            if (t.IsEnum)
            {
                foreach (object v in Enum.GetValues(t))
                    if (string.Equals(v.ToString(), s, StringComparison.OrdinalIgnoreCase) || (s.Length == 1 && EnumCode((Enum)v) == s)) return v;
                return Enum.Parse(t, s, true);
            }
            if (t == typeof(bool)) { string u = s.ToUpperInvariant(); return u == "TRUE" || u == "Y" || u == "1"; }
            if (t == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        /// <summary>The one-letter code of an enum value: its int value when that is a capital letter ('A'), else the first letter of its name.</summary>
        public static string EnumCode(Enum value)
        {
            long n = Convert.ToInt64(value);
            if (n >= 'A' && n <= 'Z') return ((char)n).ToString();
            string name = value.ToString();
            return name.Length > 0 ? name.Substring(0, 1) : string.Empty;
        }

        /// <summary>Follows a property path ("Cashier.EmployeeID") from an object; null when a step is missing.</summary>
        public static object GetPath(object item, string path)
        {
            foreach (string part in path.Split('.'))
            {
                if (item == null) return null;
                PropertyInfo p = item.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null) throw new ResultException(new Result(32009, ResultSeverity.Error, "Unknown property " + part + " of " + item.GetType().Name));
                item = p.GetValue(item, null);
            }
            return item;
        }

        /// <summary>Reads TABLE.COLUMN of a free-form condition from an item of that table, or from its related component of that table.</summary>
        public static object GetColumn(object item, string table, string column)
        {
            if (!string.Equals(item.GetType().Name, table, StringComparison.OrdinalIgnoreCase))
            {
                foreach (PropertyInfo p in item.GetType().GetProperties())
                {
                    object related = IsRelated(p) ? p.GetValue(item, null) : null;
                    if (related != null && string.Equals(related.GetType().Name, table, StringComparison.OrdinalIgnoreCase))
                        return GetColumn(related, table, column);
                }
                throw new ResultException(new Result(32021, ResultSeverity.Error, "No " + table + " on " + item.GetType().Name));
            }
            foreach (PropertyInfo p in item.GetType().GetProperties())
            {
                ColumnAttribute a = (ColumnAttribute)Attribute.GetCustomAttribute(p, typeof(ColumnAttribute));
                if (string.Equals(p.Name, column, StringComparison.OrdinalIgnoreCase) || (a != null && string.Equals(a.Name, column, StringComparison.OrdinalIgnoreCase)))
                    return p.GetValue(item, null);
            }
            throw new ResultException(new Result(32021, ResultSeverity.Error, "No column " + column + " on " + table));
        }
    }

    /// <summary>Names the database column of a property whose name differs from it (read by free-form conditions).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public string Name;
        public ColumnAttribute(string name) { Name = name; }
    }
}
