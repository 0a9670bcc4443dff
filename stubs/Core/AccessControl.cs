// Stand-in for the suite's sign-in users (Welririx.Core.AccessControl): users, employees, rights and preferences kept in the store.
using System;
using System.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
    public interface IEmployee : IComponent
    {
        string EmployeeID { get; set; }
        string Name { get; set; }
    }

    public class Employee : Component, IEmployee
    {
        public int EmployeeKey { get; set; }
        public string EmployeeID { get; set; }
        public string Name { get; set; }
    }

    public interface IAccessUser : IComponent
    {
        string UserName { get; set; }
        int UserKey { get; set; }
        IEmployee Employee { get; }
        UserPreferences Preferences { get; }
        bool HasAccess(int accessId);
        bool HasAccess(string accessPath);
        bool HaveAccRight(string accessPath);
        bool HasLicense(string licenseName);
        Result ComparePassword(string password, ref bool isMatch);
        Result Load();
    }

    public class AccessUser : Component, IAccessUser
    {
        private UserPreferences preferences;
        protected override string KeyName { get { return "UserKey"; } }

        public int UserKey { get; set; }
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
        public IEmployee Employee { get { return GetRelated<IEmployee>("Employee"); } set { SetRelated("Employee", value); } }
        public override IAccessUser UserInfo { get { return base.UserInfo ?? this; } set { base.UserInfo = value; } }

        public UserPreferences Preferences
        {
            get { return preferences ?? (preferences = new UserPreferences(UserKey)); }
        }

        public override Result Load() { return LoadBy("UserName", UserName); }

        public bool HasAccess(int accessId) { return HasAccess(accessId.ToString()); }

        /// <summary>A right is granted by a row of the AccessRight table naming the user and the right's number or path.</summary>
        public bool HasAccess(string accessPath)
        {
            lock (DataStore.Sync)
            {
                DataTable t = DataStore.Table("AccessRight");
                if (t.Columns["UserKey"] == null || t.Columns["Right"] == null) return false;
                foreach (DataRow r in t.Rows)
                    if (Convert.ToString(r["UserKey"]) == UserKey.ToString()
                        && string.Equals(Convert.ToString(r["Right"]), accessPath, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public bool HaveAccRight(string accessPath) { return HasAccess(accessPath); }

        /// <summary>Licence check: this stand-in has no licence server, so no product is licensed.</summary>
        public bool HasLicense(string licenseName) { return false; }

        public Result ComparePassword(string password, ref bool isMatch)
        {
            isMatch = !string.IsNullOrEmpty(PasswordHash) && string.Equals(Security.PasswordHasher.Hash(password), PasswordHash, StringComparison.OrdinalIgnoreCase);
            return Result.Success;
        }
    }

    /// <summary>A user's preferences, rows of the UserPreference table.</summary>
    public class UserPreferences
    {
        private readonly int userKey;
        private readonly System.Collections.Hashtable pending = new System.Collections.Hashtable();

        public UserPreferences(int userKey) { this.userKey = userKey; }

        private static string Id(string app, string module, string key) { return app + "/" + module + "/" + key; }

        public object this[string app, string module, string key]
        {
            get
            {
                string id = Id(app, module, key);
                if (pending.ContainsKey(id)) return pending[id];
                DataRow r = Find(id);
                Type type = r == null ? null : Type.GetType(Convert.ToString(r["Type"]));
                return r == null ? null : type == null ? r["Value"] : DataStore.FromText(Convert.ToString(r["Value"]), type);
            }
        }

        public void Set(object value, string app, string module, string key) { pending[Id(app, module, key)] = value; }

        public Result Save()
        {
            lock (DataStore.Sync)
            {
                DataTable t = DataStore.Table("UserPreference");
                foreach (System.Collections.DictionaryEntry e in pending)
                {
                    DataRow r = Find((string)e.Key);
                    if (r == null)
                    {
                        r = t.NewRow();
                        t.Rows.Add(r);
                    }
                    r["UserKey"] = userKey.ToString();
                    r["Preference"] = e.Key;
                    r["Value"] = DataStore.ToText(e.Value);
                    r["Type"] = e.Value == null ? "" : e.Value.GetType().AssemblyQualifiedName;
                }
                DataStore.Save();
            }
            pending.Clear();
            return Result.Success;
        }

        private DataRow Find(string id)
        {
            DataTable t = DataStore.Table("UserPreference");
            DataStore.Column(t, "UserKey"); DataStore.Column(t, "Preference"); DataStore.Column(t, "Value"); DataStore.Column(t, "Type");
            foreach (DataRow r in t.Rows)
                if (Convert.ToString(r["UserKey"]) == userKey.ToString() && Convert.ToString(r["Preference"]) == id) return r;
            return null;
        }
    }
}

namespace Welririx.Core.Security
{
    public static class PasswordHasher
    {
        /// <summary>SHA-256 of the password's UTF-8 bytes, as lower-case hex.</summary>
        public static string Hash(string password)
        {
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password ?? string.Empty))).Replace("-", "").ToLowerInvariant();
        }
    }
}

namespace Welririx.Core.Audit { public static class AuditLog { } }
namespace Welririx.Core.GenericProvider { public static class ProviderInfo { } }
namespace Welririx.Core.Data.Comparison { public static class ComparisonText { } }
