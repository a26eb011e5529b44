// Stand-in for the host ERP's API (Soneta.Core): addresses, voivodeships, countries and the
// contractor data of documents. Written from the add-on's callers; not the host's code.
using System.Linq;
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Core
{
    /// <summary>
    /// Addresses here are plain objects held by their rows, not rows of their own. The countries
    /// table starts empty, unlike the host, where it comes filled with countries, so WgKodu2
    /// lookups give null until a caller adds rows.
    /// </summary>
    public enum Wojewodztwa
    {
        [Caption("Nieokreślone")] nieokreślone,
        [Caption("Dolnośląskie")] dolnoślaskie,
        [Caption("Kujawsko-pomorskie")] kujawskopomorskie,
        [Caption("Lubelskie")] lubelskie,
        [Caption("Lubuskie")] lubuskie,
        [Caption("Łódzkie")] łódzkie,
        [Caption("Małopolskie")] małopolskie,
        [Caption("Mazowieckie")] mazowieckie,
        [Caption("Opolskie")] opolskie,
        [Caption("Podkarpackie")] podkarpackie,
        [Caption("Podlaskie")] podlaskie,
        [Caption("Pomorskie")] pomorskie,
        [Caption("Śląskie")] śląskie,
        [Caption("Świętokrzyskie")] świętokrzyskie,
        [Caption("Warmińsko-mazurskie")] warmińskomazurskie,
        [Caption("Wielkopolskie")] wielkopolskie,
        [Caption("Zachodniopomorskie")] zachodniopomorskie,
    }

    public enum StatusPodmiotu { Firma, OsobaPrywatna, NieUżycia }

    public enum RodzajPodmiotu { Krajowy, Wspolnotowy, Unijny, Zagraniczny }

    public interface IAdres
    {
        string Linia1 { get; }
        string Linia2 { get; }
    }

    public class Adres : IAdres
    {
        public string KodKraju { get; set; } = "";
        public string Ulica { get; set; } = "";
        public string NrDomu { get; set; } = "";
        public string NrLokalu { get; set; } = "";
        public int KodPocztowy { get; set; }
        /// <summary>The postal code as text, e.g. "00-950"; KodPocztowy holds its digits.</summary>
        public string KodPocztowyS
        {
            get => KodPocztowy == 0 ? "" : KodPocztowy.ToString("00000").Insert(2, "-");
            set => KodPocztowy = int.TryParse(new string((value ?? "").Where(char.IsDigit).ToArray()), out var k) ? k : 0;
        }
        public string Miejscowosc { get; set; } = "";
        public string Poczta { get; set; } = "";
        public string Telefon { get; set; } = "";
        public Wojewodztwa Wojewodztwo { get; set; }

        public string Linia1 => (Ulica + " " + NrDomu + (string.IsNullOrEmpty(NrLokalu) ? "" : "/" + NrLokalu)).Trim();
        public string Linia2 => (KodPocztowyS + " " + Miejscowosc).Trim();

        public bool IsEmpty() => string.IsNullOrEmpty(Ulica) && string.IsNullOrEmpty(NrDomu) && string.IsNullOrEmpty(Miejscowosc)
            && string.IsNullOrEmpty(Poczta) && KodPocztowy == 0 && string.IsNullOrEmpty(Telefon);

        internal void CopyFrom(Adres a)
        {
            KodKraju = a.KodKraju; Ulica = a.Ulica; NrDomu = a.NrDomu; NrLokalu = a.NrLokalu; KodPocztowy = a.KodPocztowy;
            Miejscowosc = a.Miejscowosc; Poczta = a.Poczta; Telefon = a.Telefon; Wojewodztwo = a.Wojewodztwo;
        }

        public override string ToString() => string.Join(", ", new[] { Linia1, Linia2 }.Where(l => l.Length > 0));
    }

    public class KrajTbl : GuidedRow
    {
        public string Kod2 { get; set; }
        public string Kod3 { get; set; }
        public string KodNum { get; set; }
        public string Nazwa { get; set; }
        /// <summary>A member of the European Union.</summary>
        public bool UE { get; set; }
        public override string ToString() => Nazwa;
    }

    public class KrajeTblTable : Table<KrajTbl>
    {
        public KrajeTblTable(Session session) : base(session, "KrajeTbl") { }
        public Key<KrajTbl> WgKodu2 => Key("Kod2");
    }

    /// <summary>The contractor or recipient data of a document (its host).</summary>
    public class DaneKontrahenta : Row
    {
        public Row Host { get; set; }
        public string Nazwa { get; set; } = "";
        public string NIP { get; set; } = "";
        public Adres Adres { get; } = new Adres();
        public StatusPodmiotu StatusPodmiotu { get; set; }
        public RodzajPodmiotu RodzajPodmiotu { get; set; }
        public override string ToString() => Nazwa;
    }

    public class DaneKontrahentowTable : Table<DaneKontrahenta>
    {
        public DaneKontrahentowTable(Session session) : base(session, "DaneKontrahentow") { }
        public Key<DaneKontrahenta> WgHost => Key("Host");
    }

    public class CoreModule
    {
        private CoreModule(Session session)
        {
            KrajeTbl = new KrajeTblTable(session);
            DaneKontrahentow = new DaneKontrahentowTable(session);
        }

        public static CoreModule GetInstance(Session session) => session.Module(() => new CoreModule(session));

        public KrajeTblTable KrajeTbl { get; }
        public DaneKontrahentowTable DaneKontrahentow { get; }
    }

    public static class StaticsCoreModule
    {
        public static CoreModule GetCore(Session session) => CoreModule.GetInstance(session);
    }
}
