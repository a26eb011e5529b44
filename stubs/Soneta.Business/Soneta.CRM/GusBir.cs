// Stand-in for the host ERP's API (Soneta.CRM.Workers): the business register (GUS-BIR) lookup.
// The register's server can't be reached here, so its entries are read from a JSON file named by
// the environment variable DALVIVIO_GUS_BIR_FILE: an array of
// { "NIP", "Nazwa", "EMAIL", "Adres": { "Ulica", "NrDomu", "NrLokalu", "KodPocztowyS", "Miejscowosc", "Poczta", "Wojewodztwo" } }.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Core;

namespace Soneta.CRM.Workers
{
    public class GusParams : ContextBase
    {
        public GusParams(Context context) : base(context) { }
        public string Nip { get; set; }
    }

    /// <summary>A register entry; an unknown NIP gives an empty one.</summary>
    public class GusObj
    {
        public string NIP { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public string EMAIL { get; set; } = "";
        public Adres Adres { get; set; } = new Adres();
    }

    /// <summary>Looks the NIP of the GusParams up and fills GUSobj and the contractor in the context.</summary>
    public class DaneZGusBirWorker
    {
        public const string FileVariable = "DALVIVIO_GUS_BIR_FILE";
        private readonly Context _context;

        public DaneZGusBirWorker(Context context) { _context = context; }

        public GusObj GUSobj { get; private set; } = new GusObj();

        public void DaneZGus()
        {
            var nip = new string((_context.Get<GusParams>()?.Nip ?? "").Where(char.IsDigit).ToArray());
            var file = Environment.GetEnvironmentVariable(FileVariable);
            var entries = string.IsNullOrEmpty(file) || !File.Exists(file)
                ? Array.Empty<GusObj>()
                : JsonConvert.DeserializeObject<GusObj[]>(File.ReadAllText(file));
            GUSobj = entries.FirstOrDefault(e => e.NIP == nip) ?? new GusObj();
            if (string.IsNullOrEmpty(GUSobj.Nazwa) || !(_context[typeof(Kontrahent)] is Kontrahent kontrahent)) return;
            kontrahent.NIP = GUSobj.NIP;
            kontrahent.Nazwa = GUSobj.Nazwa;
            kontrahent.EMAIL = GUSobj.EMAIL;
            kontrahent.Adres.CopyFrom(GUSobj.Adres);
        }
    }
}
