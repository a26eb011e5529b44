// Stand-in for the host ERP's API (Soneta.CRM): contractors and contact persons. Written from the
// add-on's callers; not the host's code.
using System.Linq;
using Soneta.Business;
using Soneta.Core;

namespace Soneta.CRM
{
    /// <summary>
    /// Contractors and contact persons live in the session's in-memory tables. Incydentalny is
    /// found only if some caller adds a row with that code and gives null otherwise, unlike the
    /// host, where every database has that contractor.
    /// </summary>
    public class Kontrahent : GuidedRow
    {
        /// <summary>The code of the one-off contractor every database has.</summary>
        public const string KodIncydentalny = "!INCYDENTALNY";

        public string Kod { get; set; } = "";
        public string NIP { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public Adres Adres { get; } = new Adres();
        public Adres AdresDoKorespondencji { get; } = new Adres();
        public string EMAIL { get; set; } = "";
        public string Note { get; set; }
        public bool Blokada { get; set; }
        public StatusPodmiotu StatusPodmiotu { get; set; }
        public RodzajPodmiotu RodzajPodmiotu { get; set; }
        public bool ZgodnoscGIODOPotwierdzona { get; set; }
        public override string ToString() => Kod;
    }

    public class KontrahenciTable : Table<Kontrahent>
    {
        public KontrahenciTable(Session session) : base(session, "Kontrahenci") { }
        public Key<Kontrahent> WgKodu => Key("Kod");
        public Kontrahent Incydentalny => WgKodu[Kontrahent.KodIncydentalny];
    }

    public class KontaktOsoba : GuidedRow
    {
        public Kontrahent Kontrahent { get; set; }
        public string Imie { get; set; } = "";
        public string Nazwisko { get; set; } = "";
        public string Stanowisko { get; set; } = "";
        public string EMAIL { get; set; } = "";
        public Adres Adres { get; } = new Adres();
        public bool ZgodnoscGIODOPotwierdzona { get; set; }
        public override string ToString() => $"{Imie} {Nazwisko}";
    }

    public class KontaktyOsobyTable : Table<KontaktOsoba>
    {
        public KontaktyOsobyTable(Session session) : base(session, "KontaktyOsoby") { }
        public Key<KontaktOsoba> WgKontrahent => Key("Kontrahent", "Nazwisko");
    }

    public class CRMModule
    {
        private CRMModule(Session session)
        {
            Session = session;
            Kontrahenci = new KontrahenciTable(session);
            KontaktyOsoby = new KontaktyOsobyTable(session);
        }

        public static CRMModule GetInstance(Session session) => session.Module(() => new CRMModule(session));

        public Session Session { get; }
        public KontrahenciTable Kontrahenci { get; }
        public KontaktyOsobyTable KontaktyOsoby { get; }
    }
}
