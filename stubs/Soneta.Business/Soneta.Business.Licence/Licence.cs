// Stand-in for the host ERP's API (Soneta.Business.Licence): the licence data of a login. No
// licence is installed in this stand-in. Written from the add-on's callers; not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business.App;
using Soneta.Types;

namespace Soneta.Business.Licence
{
    public class LicenceException : Exception
    {
        public LicenceException(string message) : base(message) { }
    }

    public class LicenceData
    {
        public bool Demo { get; set; }
        public string SerialNumber { get; set; }
    }

    public interface ILicenceRowManager
    {
        IEnumerable<LicencjaRow> GetInstalledLicences(Database database);
    }

    /// <summary>Lists the licences installed in the database: none here.</summary>
    public class LicenceRowManager : ILicenceRowManager
    {
        public IEnumerable<LicencjaRow> GetInstalledLicences(Database database) => Enumerable.Empty<LicencjaRow>();
    }

    public class LicencjaRow
    {
        public string NumerSeryjny { get; set; }
        public IEnumerable<DodatekRow> GetAddinsLicences(Database database) => Enumerable.Empty<DodatekRow>();
    }

    public class DodatekRow
    {
        public string Nazwa { get; set; }
        public string Producent { get; set; }
        public Date Gwarancja { get; set; }
    }
}
