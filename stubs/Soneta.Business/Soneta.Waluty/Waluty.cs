// Stand-in for the host ERP's API (Soneta.Waluty): currencies, rate tables and exchange rates.
// Written from the add-on's callers; not the host's code.
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Waluty
{
    public class Waluta : GuidedRow
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public string Kraj { get; set; }
        public override string ToString() => Symbol;
    }

    public class WalutyTable : Table<Waluta>
    {
        public WalutyTable(Session session) : base(session, "Waluty") { }
        public Key<Waluta> WgSymbolu => Key("Symbol");
    }

    public class TabelaKursowa : GuidedRow
    {
        public string Nazwa { get; set; }
        public override string ToString() => Nazwa;
    }

    public class KursWaluty : GuidedRow
    {
        public TabelaKursowa Tabela { get; set; }
        public Waluta Waluta { get; set; }
        public Date Data { get; set; }
        public Date DataOgłoszenia { get; set; }
        public double Kurs { get; set; }
    }

    public class KursyWalutTable : Table<KursWaluty>
    {
        public KursyWalutTable(Session session) : base(session, "KursyWalut") { }
        public Key<KursWaluty> WgTabela => Key("Tabela", "Waluta", "Data");
    }

    public class WalutyModule
    {
        private WalutyModule(Session session)
        {
            Waluty = new WalutyTable(session);
            TabeleKursowe = new Table<TabelaKursowa>(session, "TabeleKursowe");
            KursyWalut = new KursyWalutTable(session);
        }

        public static WalutyModule GetInstance(Session session) => session.Module(() => new WalutyModule(session));

        public WalutyTable Waluty { get; }
        public Table<TabelaKursowa> TabeleKursowe { get; }
        public KursyWalutTable KursyWalut { get; }
    }
}
