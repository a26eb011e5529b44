// Stand-in for the host ERP's API (Soneta.Fiskal.API): the fiscal printer, a device, so it only
// marks the document's receipt as printed. Written from the add-on's callers; not the host's code.
using Soneta.Business;
using Soneta.Handel;

namespace Soneta.Fiskal.API
{
    public class FiscalPrinterAPI
    {
        public FiscalPrinterAPI(Session session) { Session = session; }

        public Session Session { get; }

        public void Fiskalizuj(DokumentHandlowy dokument, string nazwaDrukarki)
        {
            dokument.ParagonZostałWydrukowany = true;
        }
    }
}
