// Stand-in for the host ERP's API (Soneta.Handel): trade documents, their lines, definitions,
// relations and fiscal printers. Written from the add-on's callers; not the host's code.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel.Naglowek.DaneNaglowka;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Waluty;

namespace Soneta.Handel
{
    public enum KategoriaHandlowa { Nieokreślona, ZamówienieOdbiorcy, Sprzedaż, ZamówienieDostawcy, Zakup, KorektaSprzedaży, KorektaZakupu, Magazynowy }

    public enum StanDokumentuHandlowego { Bufor, Zatwierdzony, Zablokowany, Anulowany }

    public enum WymaganieKontrahenta { Dowolny, Wymagany, Spółka }

    public enum WyborPozycjiDlaRelacji { Wszystkie, Wybrane, Brak }

    public class ZachowanieRelacji
    {
        public WyborPozycjiDlaRelacji WyborPozycji { get; set; }
    }

    /// <summary>How documents of one definition are made from documents of another.</summary>
    public class DefRelacjiHandlowej : GuidedRow
    {
        public string Nazwa { get; set; }
        public ZachowanieRelacji Zachowanie { get; } = new ZachowanieRelacji();
        public override string ToString() => Nazwa;
    }

    public class DefDokHandlowego : GuidedRow
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public KategoriaHandlowa Kategoria { get; set; }
        public WymaganieKontrahenta KontrahentWymagany { get; set; }
        public bool Fiskalizowany { get; set; }
        /// <summary>The definition of the corrections of these documents.</summary>
        public DefDokHandlowego DefinicjaKorekty { get; set; }
        public DefRelacjiHandlowej RelacjaKopiowaniaDefinicja { get; set; }
        public override string ToString() => Symbol;
    }

    public class DefDokHandlowychTable : Table<DefDokHandlowego>
    {
        public DefDokHandlowychTable(Session session) : base(session, "DefDokHandlowych") { }
        public Key<DefDokHandlowego> WgSymbolu => Key("Symbol");
    }

    public class NumerDokumentu
    {
        public string Pelny { get; set; } = "";
        public override string ToString() => Pelny;
    }

    public class ObcyDokumentu
    {
        public string Numer { get; set; } = "";
    }

    public class DokumentHandlowy : GuidedRow
    {
        private Kontrahent _kontrahent, _odbiorca;
        private DaneKontrahenta _daneKontrahenta, _daneOdbiorcy;

        public DefDokHandlowego Definicja { get; set; }
        public NumerDokumentu Numer { get; } = new NumerDokumentu();
        public ObcyDokumentu Obcy { get; } = new ObcyDokumentu();
        public Magazyn Magazyn { get; set; }
        public Magazyn MagazynDo { get; set; }
        public Date Data { get; set; }
        public Date DataOperacji { get; set; }
        public Date DataKursu { get; set; }
        public string Osoba { get; set; } = "";
        public string Opis { get; set; } = "";
        public string Note { get; set; }
        public bool OdBrutto { get; set; }
        public Percent Rabat { get; set; }
        public Currency KwotaRabatu { get; set; }
        public StanDokumentuHandlowego Stan { get; set; }
        public bool Korekta => DokumentKorygowany != null;
        public DokumentHandlowy DokumentKorygowany { get; set; }
        public bool ParagonZostałWydrukowany { get; set; }

        /// <summary>Setting the contractor copies its name, NIP and address into DaneKontrahenta.</summary>
        public Kontrahent Kontrahent
        {
            get => _kontrahent;
            set { _kontrahent = value; Kopiuj(value, DaneKontrahenta); }
        }

        public Kontrahent Odbiorca
        {
            get => _odbiorca;
            set { _odbiorca = value; Kopiuj(value, DaneOdbiorcy); }
        }

        public DaneKontrahenta DaneKontrahenta => _daneKontrahenta ??= NoweDane();
        public DaneKontrahenta DaneOdbiorcy => _daneOdbiorcy ??= NoweDane();

        private DaneKontrahenta NoweDane()
        {
            var dane = new DaneKontrahenta { Host = this };
            if (Session != null) CoreModule.GetInstance(Session).DaneKontrahentow.AddRow(dane);
            return dane;
        }

        /// <summary>The contractor and recipient data are rows of their own.</summary>
        protected internal override void OnAdded()
        {
            foreach (var dane in new[] { _daneKontrahenta, _daneOdbiorcy })
                if (dane != null && dane.Session == null) CoreModule.GetInstance(Session).DaneKontrahentow.AddRow(dane);
        }

        private static void Kopiuj(Kontrahent kontrahent, DaneKontrahenta dane)
        {
            if (kontrahent == null) return;
            dane.Nazwa = kontrahent.Nazwa;
            dane.NIP = kontrahent.NIP;
            dane.Adres.CopyFrom(kontrahent.Adres);
        }

        public IEnumerable<PozycjaDokHandlowego> Pozycje =>
            HandelModule.GetInstance(Session).PozycjeDokHan.Where(p => p.Dokument == this).OrderBy(p => p.Lp);

        public IEnumerable<Platnosc> Platnosci => KasaModule.GetInstance(Session).Platnosci.Where(p => p.Dokument == this);

        /// <summary>The total of the lines in the document's currency; setting it sets the currency.</summary>
        public Currency BruttoCy
        {
            get => new Currency(Session == null ? 0m : Pozycje.Sum(p => p.WartoscCy), Waluta);
            set => Waluta = value.Symbol;
        }

        public string Waluta { get; private set; } = "PLN";

        public IEnumerable<DokumentHandlowy> Podrzędne =>
            HandelModule.GetInstance(Session).RelacjeHandlowe.Where(r => r.Nadrzedny == this).Select(r => r.Podrzedny);

        public IEnumerable<DokumentHandlowy> Nadrzędne =>
            HandelModule.GetInstance(Session).RelacjeHandlowe.Where(r => r.Podrzedny == this).Select(r => r.Nadrzedny);

        public WydrukDokumentu Wydruk => new WydrukDokumentu(this);

        /// <summary>The document's lines and relations go with it.</summary>
        public override void Delete()
        {
            foreach (var pozycja in Pozycje.ToList()) pozycja.Delete();
            foreach (var relacja in HandelModule.GetInstance(Session).RelacjeHandlowe.Where(r => r.Nadrzedny == this || r.Podrzedny == this).ToList()) relacja.Delete();
            base.Delete();
        }

        /// <summary>A new document gets a number from its definition's symbol.</summary>
        protected internal override void OnSave()
        {
            if (Numer.Pelny.Length > 0) return;
            var numer = HandelModule.GetInstance(Session).DokHandlowe.Count(d => d.Definicja == Definicja && d.Numer.Pelny.Length > 0) + 1;
            Numer.Pelny = $"{Definicja?.Symbol}/{numer:000000}/{Data.Year:0000}";
        }

        public override string ToString() => Numer.Pelny;
    }

    public class DokHandloweTable : Table<DokumentHandlowy>
    {
        public DokHandloweTable(Session session) : base(session, "DokHandlowe") { }
        public Key<DokumentHandlowy> NumerWgNumeruDokumentu => Key("Numer.Pelny");
    }

    public class PozycjaDokHandlowego : GuidedRow
    {
        private Towar _towar;

        public PozycjaDokHandlowego(DokumentHandlowy dokument)
        {
            Dokument = dokument;
            Lp = dokument.Pozycje.Select(p => p.Lp).DefaultIfEmpty(0).Max() + 1;
        }

        public DokumentHandlowy Dokument { get; }
        public int Lp { get; set; }

        /// <summary>Setting the goods takes its name and VAT rate.</summary>
        public Towar Towar
        {
            get => _towar;
            set { _towar = value; PełnaNazwa = value?.Nazwa ?? ""; DefinicjaStawki = value?.DefinicjaStawki; }
        }

        public DefinicjaStawkiVat DefinicjaStawki { get; set; }
        public Quantity Ilosc { get; set; }
        public DoubleCy Cena { get; set; }
        public Percent Rabat { get; set; }
        private DoubleCy? _cenaPoRabacie;

        /// <summary>The price less the discount, unless set.</summary>
        public DoubleCy CenaBruttoPoRabacie
        {
            get => _cenaPoRabacie ?? new DoubleCy(Cena.Value * (1 - (double)(decimal)Rabat), Cena.Symbol);
            set => _cenaPoRabacie = value;
        }

        public string PełnaNazwa { get; set; } = "";

        internal decimal WartoscCy => (decimal)CenaBruttoPoRabacie.Value * (decimal)Ilosc.Value;

        public override string ToString() => $"{Lp}. {PełnaNazwa}";
    }

    public class DrukarkaFiskalna : GuidedRow
    {
        public string Nazwa { get; set; }
        public override string ToString() => Nazwa;
    }

    public class DrukarkiFiskalneTable : Table<DrukarkaFiskalna>
    {
        public DrukarkiFiskalneTable(Session session) : base(session, "DrukarkiFiskalne") { }
        public Key<DrukarkaFiskalna> WgNazwy => Key("Nazwa");
    }

    /// <summary>A relation between a parent and a child document.</summary>
    public class RelacjaHandlowa : GuidedRow
    {
        public RelacjaHandlowa(DefRelacjiHandlowej definicja, DokumentHandlowy nadrzedny, DokumentHandlowy podrzedny)
        {
            Definicja = definicja;
            Nadrzedny = nadrzedny;
            Podrzedny = podrzedny;
        }

        public DefRelacjiHandlowej Definicja { get; }
        public DokumentHandlowy Nadrzedny { get; }
        public DokumentHandlowy Podrzedny { get; }

        public class Kopiowania : RelacjaHandlowa
        {
            public Kopiowania(DefRelacjiHandlowej definicja, DokumentHandlowy nadrzedny, DokumentHandlowy podrzedny)
                : base(definicja, nadrzedny, podrzedny) { }
        }

        public class Korekty : RelacjaHandlowa
        {
            public Korekty(DokumentHandlowy nadrzedny, DokumentHandlowy podrzedny) : base(null, nadrzedny, podrzedny) { }
        }
    }

    public class HandelModule
    {
        private HandelModule(Session session)
        {
            Session = session;
            DokHandlowe = new DokHandloweTable(session);
            PozycjeDokHan = new Table<PozycjaDokHandlowego>(session, "PozycjeDokHan");
            DefDokHandlowych = new DefDokHandlowychTable(session);
            DefRelacjiHandlowych = new Table<DefRelacjiHandlowej>(session, "DefRelacjiHandlowych");
            RelacjeHandlowe = new Table<RelacjaHandlowa>(session, "RelacjeHandlowe");
            DrukarkiFiskalne = new DrukarkiFiskalneTable(session);
        }

        public static HandelModule GetInstance(Session session) => session.Module(() => new HandelModule(session));

        public Session Session { get; }
        public DokHandloweTable DokHandlowe { get; }
        public Table<PozycjaDokHandlowego> PozycjeDokHan { get; }
        public DefDokHandlowychTable DefDokHandlowych { get; }
        public Table<DefRelacjiHandlowej> DefRelacjiHandlowych { get; }
        public Table<RelacjaHandlowa> RelacjeHandlowe { get; }
        public DrukarkiFiskalneTable DrukarkiFiskalne { get; }
        public MagazynyModule Magazyny => MagazynyModule.GetInstance(Session);
        public TowaryModule Towary => TowaryModule.GetInstance(Session);
        public WalutyModule Waluty => WalutyModule.GetInstance(Session);
    }

    /// <summary>What a document's printout shows in its header.</summary>
    public class WydrukDokumentu
    {
        internal WydrukDokumentu(DokumentHandlowy dokument) { Naglowek = new NaglowekWydruku(dokument); }
        public NaglowekWydruku Naglowek { get; }
    }

    public class NaglowekWydruku
    {
        internal NaglowekWydruku(DokumentHandlowy dokument) { Dane = new DaneNaglowka(dokument.DaneKontrahenta); }
        public DaneNaglowka Dane { get; }
    }
}

namespace Soneta.Handel.Naglowek.DaneNaglowka
{
    public class DaneNaglowka
    {
        internal DaneNaglowka(DaneKontrahenta dane) { Dane = new DaneAdresowe { Nazwa = dane.Nazwa, Nip = dane.NIP, Adres = dane.Adres }; }
        public DaneAdresowe Dane { get; }
    }

    public class DaneAdresowe
    {
        public string Nazwa { get; set; }
        public string Nip { get; set; }
        public IAdres Adres { get; set; }
    }
}
