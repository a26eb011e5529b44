// Stand-in for the host ERP's API (Soneta.Magazyny): warehouses and the stock of goods in them.
// Written from the add-on's callers; not the host's code.
using System.Linq;
using Soneta.Business;
using Soneta.Towary;

namespace Soneta.Magazyny
{
    public class Magazyn : GuidedRow, IRightsSource
    {
        public string Symbol { get; set; } = "";
        public string Kod { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public override string ToString() => Nazwa;
    }

    public class MagazynyTable : Table<Magazyn>
    {
        public MagazynyTable(Session session) : base(session, "Magazyny") { }
        public Key<Magazyn> WgSymbol => Key("Symbol");
        public Key<Magazyn> WgNazwa => Key("Nazwa");
    }

    /// <summary>The stock of goods in a warehouse, as the stand-in holds it.</summary>
    public class StanMagazynu : GuidedRow
    {
        public Towar Towar { get; set; }
        public Magazyn Magazyn { get; set; }
        public Quantity Fizyczny { get; set; }
        public Quantity ZamowieniaOdbiorcy { get; set; }
    }

    public class MagazynyModule
    {
        private MagazynyModule(Session session)
        {
            Magazyny = new MagazynyTable(session);
            Stany = new Table<StanMagazynu>(session, "StanyMagazynow");
        }

        public static MagazynyModule GetInstance(Session session) => session.Module(() => new MagazynyModule(session));

        public MagazynyTable Magazyny { get; }
        public Table<StanMagazynu> Stany { get; }
    }

    /// <summary>Sums the held stock of the goods in the warehouse.</summary>
    public class StanMagazynuWorker
    {
        public Towar Towar { get; set; }
        public Magazyn Magazyn { get; set; }

        private StanMagazynu[] Stany => MagazynyModule.GetInstance(Towar.Session).Stany
            .Where(s => s.Towar == Towar && s.Magazyn == Magazyn).ToArray();

        private Quantity Sum(System.Func<StanMagazynu, Quantity> field) =>
            Stany.Length == 0 ? Quantity.Empty : new Quantity(Stany.Sum(s => field(s).Value), Towar.Jednostka?.Kod);

        public Quantity StanFizyczny => Sum(s => s.Fizyczny);
        public Quantity StanZamówieńOdbiorcy => Sum(s => s.ZamowieniaOdbiorcy);
        public Quantity StanRazem => StanFizyczny;
    }
}
