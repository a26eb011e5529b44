// Stand-in for the host ERP's API (Soneta.Business): sessions, transactions, contexts and the
// add-on registration attributes. Written from the add-on's callers; not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business.App;
using Soneta.Business.Db;


namespace Soneta.Business
{
    /// <summary>
    /// Sessions keep their rows in memory per database and write nothing to disk, unlike the host,
    /// where Session.Save writes to the database. GetService picks the first concrete class of this
    /// assembly that fits the type and ignores ServiceAttribute registrations.
    /// </summary>
    public enum ServiceScope { Session, Login, Database }

    public enum RightValueType { Deny, Read, Full }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ServiceAttribute : Attribute
    {
        public ServiceAttribute(Type serviceType, Type implementationType, ServiceScope scope)
        {
            ServiceType = serviceType;
            ImplementationType = implementationType;
            Scope = scope;
        }

        public Type ServiceType { get; }
        public Type ImplementationType { get; }
        public ServiceScope Scope { get; }
        public bool Published { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ContextServiceProcessorAttribute : Attribute
    {
        public ContextServiceProcessorAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
        void CommitUI();
    }

    /// <summary>
    /// A unit of work on a database. Save gives the rows it added positive IDs; disposed without
    /// Save it removes the rows it added and brings back the ones it deleted.
    /// </summary>
    public class Session : IServiceProvider, IDisposable
    {
        internal readonly List<Row> Added = new List<Row>();
        internal readonly List<Row> Deleted = new List<Row>();
        internal readonly Dictionary<Type, object> Modules = new Dictionary<Type, object>();
        private bool _disposed;

        internal Session(Login login)
        {
            Login = login;
            Tables = new Tables(this);
            Database.OpenSessions.Add(this);
        }

        public Login Login { get; }
        public Database Database => Login.Database;
        public Tables Tables { get; }

        internal T Module<T>(Func<T> create) where T : class
        {
            if (!Modules.TryGetValue(typeof(T), out var module)) Modules[typeof(T)] = module = create();
            return (T)module;
        }

        public BusinessModule GetBusiness() => BusinessModule.GetInstance(this);

        /// <summary>
        /// Here editMode is ignored and the transaction does nothing: Commit and CommitUI apply
        /// nothing, and edits stay in the session whether they are called or not. In the host,
        /// edits made in the transaction take effect only on Commit.
        /// </summary>
        public ITransaction Logout(bool editMode) => new Transaction();

        public void Save()
        {
            foreach (var row in Added.Where(r => !r.Hidden && r.ID < 0).ToList())
            {
                row.ID = Database.NextID(row.Table.Name);
                row.LastChangeInfo = new LastChangeInfo { Time = DateTime.Now, User = Login.UserName };
                row.OnSave();
            }
            Added.Clear();
            Deleted.Clear();
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            foreach (var row in Added) Database.RowsOf(row.Table.Name).Remove(row);
            foreach (var row in Deleted) row.Hidden = false;
            Added.Clear();
            Deleted.Clear();
            Database.OpenSessions.Remove(this);
        }

        /// <summary>Host services: the class of this assembly that implements the type.</summary>
        public object GetService(Type serviceType) => Services.Create(serviceType, this);

        private sealed class Transaction : ITransaction
        {
            public void Commit() { }
            public void CommitUI() { }
            public void Dispose() { }
        }
    }

    internal static class Services
    {
        public static object Create(Type serviceType, params object[] candidates)
        {
            var type = serviceType.IsInterface
                ? typeof(Services).Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && serviceType.IsAssignableFrom(t))
                : serviceType;
            if (type == null) return null;
            foreach (var ctor in type.GetConstructors())
            {
                var ps = ctor.GetParameters();
                if (ps.Length == 0) return ctor.Invoke(null);
                var arg = candidates.FirstOrDefault(c => ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(c));
                if (arg != null) return ctor.Invoke(new[] { arg });
            }
            return null;
        }
    }

    /// <summary>Values of a call, found by type, and the session they belong to.</summary>
    public class Context
    {
        private readonly Dictionary<Type, object> _values = new Dictionary<Type, object>();

        private Context(Session session) { Session = session; }

        public static Context Empty => new Context(null);

        public Session Session { get; }
        public Login Login => Session?.Login;

        public Context Clone(Session session)
        {
            var clone = new Context(session);
            foreach (var pair in _values) clone._values[pair.Key] = pair.Value;
            return clone;
        }

        public void Set(object value) => _values[value.GetType()] = value;

        public void Remove(Type type) => _values.Remove(type);

        public object this[Type type] =>
            _values.TryGetValue(type, out var value) ? value : _values.Values.FirstOrDefault(type.IsInstanceOfType);

        public T Get<T>() => (T)this[typeof(T)];

        internal System.Collections.Generic.IEnumerable<object> Values => _values.Values;

        /// <summary>Creates a worker: its constructor takes this context, or nothing.</summary>
        public object CreateObject(object parent, Type type, object args = null) => Services.Create(type, this);
    }

    public abstract class ContextBase
    {
        protected ContextBase(Context context) { Context = context; }

        public Context Context { get; }
        public Session Session => Context.Session;
    }
}
