// Stand-in for the suite platform's application services (Welririx.Core): components by moniker, local strings, events, conversions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core
{
    /// <summary>
    /// Resolves types by full name across the loaded assemblies and creates components from them,
    /// mapping an interface N.IX to the class N.X and handing each new component or collection the
    /// given user. Message texts are read from strings.xml in DataDirectory on first use and
    /// cached; setting DataDirectory clears that cache and resets DataStore. Event handlers come
    /// from the EventHandler table and are called by reflection, with the arguments cut or padded
    /// with nulls to the method's parameter count. InvokeAllAgencyEvents adds each handler's result
    /// with Result's + operator. Converter gives 0 or an empty string for null, DBNull and
    /// unparsable input.
    /// </summary>
    public static class ServerApplication
    {
        private static string dataDirectory;
        private static readonly LocalStrings strings = new LocalStrings();
        private static readonly SysConfiguration sysConfig = new SysConfiguration();

        /// <summary>The App_Data folder: the site's under ASP.NET, else beside the assemblies; tests set it.</summary>
        public static string DataDirectory
        {
            get
            {
                if (dataDirectory == null)
                {
                    string mapped = System.Web.Hosting.HostingEnvironment.MapPath("~/App_Data");
                    dataDirectory = mapped ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
                }
                return dataDirectory;
            }
            set { dataDirectory = value; DataStore.Reset(); strings.Reset(); }
        }

        public static LocalStrings Strings { get { return strings; } }
        public static SysConfiguration SysConfig { get { return sysConfig; } }

        public static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(fullName, false);
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>The class behind a type: an interface N.IX gives the class N.X.</summary>
        public static Type FindClass(Type type)
        {
            if (!type.IsInterface) return type;
            return FindType(type.Namespace + "." + type.Name.Substring(1));
        }

        public static object CreateInstance(string fullTypeName)
        {
            Type t = FindType(fullTypeName);
            return t == null || t.IsAbstract ? null : Activator.CreateInstance(t);
        }

        public static IComponent NewComponent(string moniker, IAccessUser user)
        {
            return NewComponent(moniker, (IComponent)null, user) as IComponent;
        }

        public static object NewComponent(string moniker, IComponent parent, IAccessUser user)
        {
            object c = CreateInstance(moniker);
            SetUser(c, user);
            return c;
        }

        public static Result NewComponent(string moniker, IAccessUser user, object parent, ref IComponent comp)
        {
            comp = NewComponent(moniker, user) as IComponent;
            return comp == null ? new Result(32000, ResultSeverity.Error, "Unknown component " + moniker) : Result.Success;
        }

        public static T NewComponent<T>() { return NewComponent<T>(null); }

        public static T NewComponent<T>(IAccessUser user)
        {
            Type t = FindClass(typeof(T));
            if (t == null) return default(T);
            object c = Activator.CreateInstance(t);
            SetUser(c, user);
            return (T)c;
        }

        private static void SetUser(object c, IAccessUser user)
        {
            if (c is IComponent) ((IComponent)c).UserInfo = user;
            else if (c is IComponentCollection) ((IComponentCollection)c).UserInfo = user;
        }

        public static object NewEnhancedComponent(string moniker, object component, IAccessUser user) { return NewComponent(moniker, user); }

        public static Result NewUserComponent(object provider, out IAccessUser user)
        {
            user = new AccessUser();
            return Result.Success;
        }

        public static SchemaLoader GetSchemaLoader(object provider) { return new SchemaLoader(); }
        public static string GetEnhancementDirectory() { return "Agency"; }
        public static DateTime GetDateNow() { return DateTime.Now; }

        /// <summary>Calls the handler of that key (a row of the EventHandler table naming a class and a public method) with the arguments.</summary>
        public static Result InvokeSpecificEvent(int handlerKey, IAccessUser user, out object returnValue, params object[] args)
        {
            returnValue = null;
            foreach (EventHandlerRow h in EventHandlerRow.All())
                if (h.HandlerKey == handlerKey) return h.Invoke(user, out returnValue, args);
            return new Result(32000, ResultSeverity.Error, "No event handler " + handlerKey);
        }

        /// <summary>Calls every active handler of the agency for this component and event; none is a success.</summary>
        public static Result InvokeAllAgencyEvents(string moniker, string eventName, IAccessUser user, ref object custom, IComponent component)
        {
            Result res = Result.Success;
            foreach (EventHandlerRow h in EventHandlerRow.All())
            {
                if (!h.Active || h.Component != moniker || h.Event != eventName) continue;
                object ret;
                res += h.Invoke(user, out ret, component, custom);
                if (ret is Result) res += (Result)ret;
            }
            return res;
        }
    }

    public class SysConfiguration
    {
        public string GetConfigurationFileName(string name) { return name + ".config"; }
    }

    /// <summary>Message texts by id from App_Data/strings.xml, with {0} placeholders.</summary>
    public class LocalStrings
    {
        private Dictionary<string, string> texts;

        internal void Reset() { texts = null; }

        private Dictionary<string, string> Texts
        {
            get
            {
                if (texts == null)
                {
                    Dictionary<string, string> d = new Dictionary<string, string>();
                    string path = Path.Combine(ServerApplication.DataDirectory, "strings.xml");
                    if (File.Exists(path))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(path);
                        foreach (XmlElement e in doc.DocumentElement.SelectNodes("string")) d[e.GetAttribute("id")] = e.InnerText;
                    }
                    texts = d;
                }
                return texts;
            }
        }

        public string LoadLocalString(string id, object owner, params string[] args)
        {
            string text = string.Empty;
            LoadLocalString(ref text, owner, id, args);
            return text;
        }

        public Result LoadLocalString(ref string text, object owner, string id, params string[] args)
        {
            string format;
            if (!Texts.TryGetValue(id, out format))
            {
                text = id;
                return new Result(32000, ResultSeverity.Warning, "No local string " + id);
            }
            text = args == null || args.Length == 0 ? format : string.Format(format, args);
            return Result.Success;
        }
    }

    public static class Converter
    {
        public static int CastToInt(object v)
        {
            if (v == null || v is DBNull) return 0;
            if (v is Enum) return Convert.ToInt32(v);
            int i;
            if (v is string) return int.TryParse((string)v, NumberStyles.Any, CultureInfo.InvariantCulture, out i) ? i : 0;
            try { return Convert.ToInt32(v, CultureInfo.InvariantCulture); } catch (Exception) { return 0; }
        }

        public static string CastToString(object v)
        {
            return v == null || v is DBNull ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }

    public static class NullDefault
    {
        public static string StringDefault { get { return string.Empty; } }
        public static DateTime DateTimeDefault { get { return DateTime.MinValue; } }
        public static decimal DecimalDefault { get { return 0m; } }
    }

    public interface IEventHandler
    {
        bool Active { get; }
        int HandlerKey { get; }
    }

    public interface IWelririxEvent
    {
        string ProductFamilyName { set; }
        string BusinessObjectName { set; }
        string Name { set; }
        Result Load();
        bool IsLoaded { get; }
        IEnumerable AssociatedEvents { get; }
    }

    /// <summary>A named event of a component ("Cashiering"/"Charge"/"ConversionFormula") and the handlers that the EventHandler table attaches to it.</summary>
    public class WelririxEvent : IWelririxEvent
    {
        private readonly ArrayList handlers = new ArrayList();
        public string ProductFamilyName { get; set; }
        public string BusinessObjectName { get; set; }
        public string Name { get; set; }
        public bool IsLoaded { get; private set; }
        public IEnumerable AssociatedEvents { get { return handlers; } }

        public Result Load()
        {
            handlers.Clear();
            string component = "Welririx." + ProductFamilyName + "." + BusinessObjectName;
            foreach (EventHandlerRow h in EventHandlerRow.All())
                if (h.Component == component && h.Event == Name) handlers.Add(h);
            IsLoaded = handlers.Count > 0;
            return IsLoaded ? Result.Success : Result.NoDataFound;
        }
    }

    /// <summary>A row of the EventHandler table: HandlerKey, Component, Event, ClassName, Method, Active.</summary>
    public class EventHandlerRow : IEventHandler
    {
        public int HandlerKey { get; set; }
        public string Component { get; set; }
        public string Event { get; set; }
        public string ClassName { get; set; }
        public string Method { get; set; }
        public bool Active { get; set; }

        public static List<EventHandlerRow> All()
        {
            List<EventHandlerRow> list = new List<EventHandlerRow>();
            lock (DataStore.Sync)
            {
                DataTable t = DataStore.Table("EventHandler");
                foreach (DataRow r in t.Rows)
                {
                    Func<string, string> col = n => t.Columns[n] == null ? string.Empty : Convert.ToString(r[n]);
                    list.Add(new EventHandlerRow
                    {
                        HandlerKey = Converter.CastToInt(col("HandlerKey")), Component = col("Component"), Event = col("Event"),
                        ClassName = col("ClassName"), Method = col("Method"), Active = col("Active") != "false"
                    });
                }
            }
            return list;
        }

        /// <summary>Calls the public method of the handler class whose parameters take the arguments.</summary>
        public Result Invoke(IAccessUser user, out object returnValue, params object[] args)
        {
            returnValue = null;
            Type t = ServerApplication.FindType(ClassName);
            MethodInfo m = t == null ? null : t.GetMethod(Method);
            if (m == null) return new Result(32000, ResultSeverity.Error, "No handler method " + ClassName + "." + Method);
            object target = m.IsStatic ? null : Activator.CreateInstance(t);
            object[] callArgs = new object[m.GetParameters().Length];
            Array.Copy(args, callArgs, Math.Min(args.Length, callArgs.Length));
            returnValue = m.Invoke(target, callArgs);
            return returnValue as Result ?? Result.Success;
        }
    }
}

namespace Welririx.Core.AgencyUtils
{
    /// <summary>The agency configuration, App_Data/Agency.config: ExtClass elements with moniker, component, name and rootpath attributes.</summary>
    public static class AgencyConfig
    {
        public static string PhysicalConfigPath { get { return ServerApplication.DataDirectory + Path.DirectorySeparatorChar; } }

        public static XmlDocument OpenDocToRead()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(PhysicalConfigPath + ServerApplication.SysConfig.GetConfigurationFileName("Agency"));
            return doc;
        }

        public static XmlNode GetExtClassNode(XmlDocument doc, string moniker, string componentName)
        {
            foreach (XmlElement e in doc.GetElementsByTagName("ExtClass"))
                if (e.GetAttribute("moniker") == moniker && e.GetAttribute("component") == componentName) return e;
            return null;
        }
    }
}
