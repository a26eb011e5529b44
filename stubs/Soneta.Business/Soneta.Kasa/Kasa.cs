// Stand-in for the host ERP's API (Soneta.Kasa): payment methods, payments of documents and the
// payments worker. Written from the add-on's callers; not the host's code.
using System.Linq;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Types;

namespace Soneta.Kasa
{
    public enum StanRozliczenia { Nierozliczony, Częściowo, Calkowicie }

    public class SposobZaplaty : GuidedRow
    {
        public string Nazwa { get; set; }
        public override string ToString() => Nazwa;
    }

    /// <summary>A payment of a document: its amount, method, due date and what is settled of it.</summary>
    public class Platnosc : GuidedRow
    {
        public Platnosc(DokumentHandlowy dokument) { Dokument = dokument; }

        public DokumentHandlowy Dokument { get; }
        public Currency Kwota { get; set; }
        public SposobZaplaty SposobZaplaty { get; set; }
        public Date Termin { get; set; }
        public Currency Rozliczono { get; set; }
    }

    public class Naleznosc : Platnosc
    {
        public Naleznosc(DokumentHandlowy dokument) : base(dokument) { }
    }

    public class KasaModule
    {
        private KasaModule(Session session)
        {
            SposobyZaplaty = new Table<SposobZaplaty>(session, "SposobyZaplaty");
            Platnosci = new Table<Platnosc>(session, "Platnosci");
        }

        public static KasaModule GetInstance(Session session) => session.Module(() => new KasaModule(session));

        public Table<SposobZaplaty> SposobyZaplaty { get; }
        public Table<Platnosc> Platnosci { get; }
    }

    /// <summary>What is settled of the document in the context's payments, and their first due date.</summary>
    public class PłatnościDokumentuWorker
    {
        private readonly Platnosc[] _platnosci;

        public PłatnościDokumentuWorker(Context context)
        {
            _platnosci = context.Get<DokumentHandlowy>().Platnosci.ToArray();
        }

        public Currency Rozliczono => new Currency(_platnosci.Sum(p => p.Rozliczono.Value));

        public StanRozliczenia StanRozliczenia =>
            Rozliczono.Value == 0 ? StanRozliczenia.Nierozliczony
            : Rozliczono.Value >= _platnosci.Sum(p => p.Kwota.Value) ? StanRozliczenia.Calkowicie : StanRozliczenia.Częściowo;

        public Date TerminData => _platnosci.Select(p => p.Termin).Where(t => t != Date.Empty).DefaultIfEmpty(Date.Empty).Min();
    }
}
