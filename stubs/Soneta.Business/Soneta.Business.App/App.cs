// Stand-in for the host ERP's API (Soneta.Business.App): in-memory databases, logins, operators
// and application tokens. Written from the add-on's callers; not the host's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Soneta.Business.Authentication.Exceptions;
using Soneta.Business.Db;
using Soneta.Business.Licence;
using Soneta.Tools;
using Soneta.Types;

namespace Soneta.Business.App
{
    public class BusApplication
    {
        public static readonly BusApplication Instance = new BusApplication();
        private readonly Dictionary<string, Database> _databases = new Dictionary<string, Database>();

        /// <summary>The database of that name, created empty on first use.</summary>
        public Database this[string name]
        {
            get
            {
                lock (_databases)
                {
                    if (!_databases.TryGetValue(name, out var db)) _databases[name] = db = new Database(name);
                    return db;
                }
            }
        }
    }

    /// <summary>An in-memory database: its rows, configuration and file store folder.</summary>
    public class Database
    {
        private readonly Dictionary<string, List<Row>> _rows = new Dictionary<string, List<Row>>();
        private int _temporaryID;
        internal readonly List<Session> OpenSessions = new List<Session>();

        internal Database(string name)
        {
            Name = name;
            StorageFolder = Path.Combine(Path.GetTempPath(), "enova365.DalviVio.Host", name);
            using var session = new Login(this, null).CreateSession(false, false);
            BusinessModule.GetInstance(session).Operators.AddRow(new Operator { Name = "Administrator", Nazwa = "Administrator", Kod = "ADM", Password = "" });
            Soneta.CRM.CRMModule.GetInstance(session).Kontrahenci.AddRow(new Soneta.CRM.Kontrahent { Kod = Soneta.CRM.Kontrahent.KodIncydentalny, Nazwa = "Incydentalny" });
            session.Save();
        }

        public string Name { get; }
        public string Driver => "InMemory";
        public string ServerVersion => "1.0";
        public string Version { get; set; } = "1.0";
        public string StorageFolder { get; set; }
        internal Soneta.Config.CfgNode ConfigRoot { get; } = new Soneta.Config.CfgNode("Root");

        internal Session CurrentSession => OpenSessions.LastOrDefault();

        internal List<Row> RowsOf(string table)
        {
            lock (_rows)
            {
                if (!_rows.TryGetValue(table, out var rows)) _rows[table] = rows = new List<Row>();
                return rows;
            }
        }

        internal int NextTemporaryID() => --_temporaryID;

        internal int NextID(string table) => RowsOf(table).Select(r => r.ID).Append(0).Max() + 1;

        /// <summary>Checks the operator and password.</summary>
        public Login Login(bool windowsAuthentication, string user, string password)
        {
            using var session = new Login(this, null).CreateSession(true, false);
            var op = BusinessModule.GetInstance(session).Operators.FirstOrDefault(o => o.Name == user)
                ?? throw new AuthenticationOperatorNotFoundException(user);
            if ((op.Password ?? "") != (password ?? ""))
                throw new AuthenticationIncorrectPasswordException(user);
            return new Login(this, op);
        }

        public override string ToString() => Name;
    }

    public class Login : IServiceProvider, IDisposable
    {
        internal Login(Database database, Operator op)
        {
            Database = database;
            Operator = op;
        }

        public Database Database { get; }
        public Operator Operator { get; }
        public string UserName => Operator?.Name;
        public IStorageProvider StorageProvider => new FolderStorageProvider(Database.StorageFolder);

        /// <summary>
        /// Both arguments are ignored in this stub, so every session can save; in the real host a
        /// session opened read-only cannot save changes.
        /// </summary>
        public Session CreateSession(bool readOnly, bool config) => new Session(this);

        /// <summary>The licence server of this stand-in: no licence is installed, so it always refuses.</summary>
        public bool CheckAddinLicence(string company, string dllName, byte[] publicKey, Date date, bool throwException) =>
            CheckAddinLicence(company, dllName, date, throwException);

        public bool CheckAddinLicence(string company, string dllName, Date date, bool throwException)
        {
            if (throwException)
                throw new LicenceException($"Niespełnione warunki licencyjne programu: brak licencji dodatku '{dllName}' firmy '{company}'.");
            return false;
        }

        public LicenceData GetLicenceData() => new LicenceData();

        public object GetService(Type serviceType) => Services.Create(serviceType, this);

        public void Dispose() { }
    }

    public class Operator : GuidedRow
    {
        public string Name { get; set; }
        public string Nazwa { get; set; }
        public string Kod { get; set; }
        public string Password { get; set; }
        public override string ToString() => Name;
    }

    public class AppToken : GuidedRow
    {
        public Operator Operator { get; set; }
        public AppTokenType Type { get; set; }
        public string Name { get; set; }
        public Guid Token { get; set; } = Guid.NewGuid();
        public override string ToString() => Name;
    }
}

namespace Soneta.Business.Authentication.Exceptions
{
    public class AuthenticationOperatorNotFoundException : Exception
    {
        public AuthenticationOperatorNotFoundException(string user) : base($"Nie znaleziono operatora '{user}'.") { }
    }

    public class AuthenticationIncorrectPasswordException : Exception
    {
        public AuthenticationIncorrectPasswordException(string user) : base($"Nieprawidłowe hasło operatora '{user}'.") { }
    }
}
