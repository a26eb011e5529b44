// Stand-in for the host ERP's API (Soneta.Towary): goods, units, VAT rates, prices and group
// discounts. Written from the add-on's callers; not the host's code.
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Towary
{
    public enum TypTowaru { Towar, Usługa }

    public class Jednostka : GuidedRow
    {
        public string Kod { get; set; }
        public override string ToString() => Kod;
    }

    public class StawkaVat
    {
        public Percent Procent { get; set; }
    }

    public class DefinicjaStawkiVat : GuidedRow
    {
        public string Kod { get; set; }
        public StawkaVat Stawka { get; } = new StawkaVat();
        public override string ToString() => Kod;
    }

    public interface ICena
    {
        DoubleCy Netto { get; }
        DoubleCy Brutto { get; }
    }

    /// <summary>A price without a row, e.g. the last purchase price.</summary>
    public class CenaTowaru : ICena
    {
        public DoubleCy Netto { get; set; }
        public DoubleCy Brutto { get; set; }
    }

    public class DefinicjaCeny : GuidedRow
    {
        public string Nazwa { get; set; }
        public bool DodawanaDoTowaru { get; set; }
        public bool IsStandard { get; set; }
        public override string ToString() => Nazwa;
    }

    /// <summary>A price of goods by price definition; AccessRight 0 hides it.</summary>
    public class Cena : GuidedRow, ICena
    {
        public Towar Towar { get; set; }
        public DefinicjaCeny Definicja { get; set; }
        public DoubleCy Netto { get; set; }
        public DoubleCy Brutto { get; set; }
        public RightValueType AccessRight { get; set; } = RightValueType.Full;
    }

    /// <summary>A conversion of the goods' base unit to another unit.</summary>
    public class PrzelicznikTowaru : GuidedRow
    {
        public Towar Towar { get; set; }
        public Jednostka Wyliczana { get; set; }
        public double Przelicznik { get; set; }
    }

    public class Towar : GuidedRow
    {
        public string Kod { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public string Opis { get; set; } = "";
        public string EAN { get; set; } = "";
        public string NumerKatalogowy { get; set; } = "";
        public TypTowaru Typ { get; set; }
        public bool EdycjaNazwy { get; set; }
        public Jednostka Jednostka { get; set; }
        public DefinicjaStawkiVat DefinicjaStawki { get; set; }
        public ICena OstatniaCenaZakupu { get; set; } = new CenaTowaru();

        public IEnumerable<Cena> Ceny => TowaryModule.GetInstance(Session).Ceny.Where(c => c.Towar == this);
        public IEnumerable<PrzelicznikTowaru> PrzelicznikiTowaru => TowaryModule.GetInstance(Session).Przeliczniki.Where(p => p.Towar == this);

        public override string ToString() => Kod;
    }

    public class TowaryTable : Table<Towar>
    {
        public TowaryTable(Session session) : base(session, "Towary") { }
        public Key<Towar> WgKodu => Key("Kod");
    }

    public class DefinicjeCenTable : Table<DefinicjaCeny>
    {
        public DefinicjeCenTable(Session session) : base(session, "DefinicjeCen") { }
        public Key<DefinicjaCeny> WgNazwy => Key("Nazwa");
    }

    /// <summary>A discount of a contractor group on a goods group.</summary>
    public class CenaGrupowa : GuidedRow
    {
        public DictionaryValue Grupa { get; set; }
        public DictionaryValue GrupaTowarowa { get; set; }
        public Percent Rabat { get; set; }
    }

    /// <summary>A value chosen from a dictionary.</summary>
    public struct DictionaryValue
    {
        public DictionaryValue(string value) { Value = value; }
        public string Value { get; }
        public override string ToString() => Value;
    }

    public class CenyGrupoweTable : Table<CenaGrupowa>
    {
        public CenyGrupoweTable(Session session) : base(session, "CenyGrupowe") { }
        public Key<CenaGrupowa> WgGrupa => Key("Grupa", "GrupaTowarowa");
    }

    public class TowaryModule
    {
        private TowaryModule(Session session)
        {
            Towary = new TowaryTable(session);
            Jednostki = new Table<Jednostka>(session, "Jednostki");
            DefinicjeStawekVat = new Table<DefinicjaStawkiVat>(session, "DefinicjeStawekVat");
            DefinicjeCen = new DefinicjeCenTable(session);
            Ceny = new Table<Cena>(session, "Ceny");
            Przeliczniki = new Table<PrzelicznikTowaru>(session, "Przeliczniki");
            CenyGrupowe = new CenyGrupoweTable(session);
        }

        public static TowaryModule GetInstance(Session session) => session.Module(() => new TowaryModule(session));

        public TowaryTable Towary { get; }
        public Table<Jednostka> Jednostki { get; }
        public Table<DefinicjaStawkiVat> DefinicjeStawekVat { get; }
        public DefinicjeCenTable DefinicjeCen { get; }
        public Table<Cena> Ceny { get; }
        public Table<PrzelicznikTowaru> Przeliczniki { get; }
        public CenyGrupoweTable CenyGrupowe { get; }
    }
}
