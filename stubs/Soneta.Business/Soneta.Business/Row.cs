// Stand-in for the host ERP's API (Soneta.Business): rows, tables and keys, kept in memory per
// database. Written from the add-on's callers; not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business.App;

namespace Soneta.Business
{
    public interface IRow
    {
        int ID { get; }
    }

    public interface IGuidedRow : IRow
    {
        Guid Guid { get; }
    }

    public interface IRightsSource : IRow
    {
        Session Session { get; }
    }

    public class LastChangeInfo
    {
        public DateTime Time { get; set; }
        public string User { get; set; }
    }

    /// <summary>A row of a table. Rows compare by ID.</summary>
    public abstract class Row : IRow, IComparable
    {
        private FeatureCollection _features;

        public int ID { get; internal set; }
        public Session Session { get; internal set; }
        public Table Table { get; internal set; }
        public LastChangeInfo LastChangeInfo { get; internal set; }
        public FeatureCollection Features => _features ??= new FeatureCollection(this);
        internal bool Hidden { get; set; }
        internal Database Store => Session?.Database;

        /// <summary>Hides the row; a session disposed without Save brings it back.</summary>
        public virtual void Delete()
        {
            if (Store == null) return;
            Hidden = true;
            (Store.CurrentSession ?? Session).Deleted.Add(this);
        }

        /// <summary>Runs when the row is added to its table.</summary>
        protected internal virtual void OnAdded() { }

        /// <summary>Runs when a session saves the row it added, after the row got its ID.</summary>
        protected internal virtual void OnSave() { }

        public int CompareTo(object obj) => obj is Row r ? ID.CompareTo(r.ID) : 1;

        public override string ToString() => $"{GetType().Name} {ID}";
    }

    public class GuidedRow : Row, IGuidedRow
    {
        public Guid Guid { get; set; }
    }

    /// <summary>A table of one session: all sessions of a database see the same rows.</summary>
    public class Table : IEnumerable
    {
        public Table(Session session, string name)
        {
            Session = session;
            Name = name;
            session.Tables.Register(this);
        }

        public Session Session { get; }
        public string Name { get; }
        public string TableName => Name;
        public Table Rows => this;

        internal IEnumerable<Row> AllRows => Session.Database.RowsOf(Name).Where(r => !r.Hidden);

        public Row this[int id] => AllRows.FirstOrDefault(r => r.ID == id);

        public Row FindByID(int id, bool throwIfMissing)
        {
            var row = this[id];
            if (row == null && throwIfMissing) throw new RowNotFoundException(Name, id);
            return row;
        }

        /// <summary>Gives the row a new Guid and a negative temporary ID and shows it at once.</summary>
        public void AddRow(Row row)
        {
            row.Session = Session;
            row.Table = this;
            row.ID = Session.Database.NextTemporaryID();
            if (row is GuidedRow g) g.Guid = Guid.NewGuid();
            Session.Database.RowsOf(Name).Add(row);
            Session.Added.Add(row);
            row.OnAdded();
        }

        IEnumerator IEnumerable.GetEnumerator() => AllRows.GetEnumerator();
    }

    public class Table<T> : Table, IEnumerable<T> where T : Row
    {
        public Table(Session session, string name) : base(session, name) { }

        public new T this[int id] => (T)base[id];
        public T this[Guid guid] => AllRows.OfType<T>().FirstOrDefault(r => r is GuidedRow g && g.Guid == guid);

        public Key<T> Key(params string[] fields) => new Key<T>(this, fields, RowCondition.Empty);

        public IEnumerator<T> GetEnumerator() => AllRows.OfType<T>().GetEnumerator();
    }

    public class RowNotFoundException : Exception
    {
        public RowNotFoundException(string table, int id) : base($"Nie znaleziono rekordu o ID {id} w tabeli '{table}'.") { }
    }

    /// <summary>A key lists its table's rows ordered by its fields; key[condition] filters.</summary>
    public class Key<T> : IEnumerable<T> where T : Row
    {
        private readonly Table<T> _table;
        private readonly string[] _fields;
        private readonly RowCondition _condition;

        public Key(Table<T> table, string[] fields, RowCondition condition)
        {
            _table = table;
            _fields = fields;
            _condition = condition;
        }

        public Key<T> this[RowCondition condition] => new Key<T>(_table, _fields, _condition & condition);

        /// <summary>The one row whose first key field equals the value, or null.</summary>
        public T this[object value] => this.FirstOrDefault(r => Same(FieldPath.Get(r, _fields[0]), value));

        /// <summary>The rows whose first two key fields equal the values.</summary>
        public IEnumerable<T> this[object value1, object value2] =>
            this.Where(r => Same(FieldPath.Get(r, _fields[0]), value1) && Same(FieldPath.Get(r, _fields[1]), value2));

        /// <summary>The one row whose three key fields equal the values, or null.</summary>
        public T this[object value1, object value2, object value3] =>
            this[value1, value2].FirstOrDefault(r => Same(FieldPath.Get(r, _fields[2]), value3));

        private static bool Same(object a, object b) => Equals(a, b) || (a is string s && b is string t && s == t);

        public IEnumerator<T> GetEnumerator()
        {
            IEnumerable<T> rows = _table.Where(r => _condition.Matches(r));
            IOrderedEnumerable<T> ordered = null;
            foreach (var field in _fields)
            {
                var f = field;
                ordered = ordered == null
                    ? rows.OrderBy(r => FieldPath.Get(r, f), FieldPath.Comparer)
                    : ordered.ThenBy(r => FieldPath.Get(r, f), FieldPath.Comparer);
            }
            return (ordered?.ThenBy(r => r.ID) ?? rows.OrderBy(r => r.ID)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The tables a session has opened, found by name.</summary>
    public class Tables
    {
        private readonly Session _session;
        private readonly List<Table> _tables = new List<Table>();

        internal Tables(Session session) { _session = session; }

        internal void Register(Table table) => _tables.Add(table);

        /// <summary>Opens every module of the host so that all of its tables are listed.</summary>
        public Table[] GetAllTables()
        {
            foreach (var type in typeof(Tables).Assembly.GetTypes().Where(t => t.Name.EndsWith("Module")))
                type.GetMethod("GetInstance", new[] { typeof(Session) })?.Invoke(null, new object[] { _session });
            return _tables.ToArray();
        }
    }
}
