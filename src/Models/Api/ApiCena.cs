/*
 * Maps enova prices to a flat object holding net and gross values and the symbol of the gross
 * amount.
 */
using Soneta.Towary;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiCena
    {
        public int id { get; set; }
        public int? definicja_id { get; set; }
        public string definicja_nazwa { get; set; }
        public double netto { get; set; }
        public double brutto { get; set; }
        public string symbol { get; set; }

        public ApiCena()
        {

        }

        public ApiCena(Cena cena)
        {
            id = cena.ID;

            definicja_id = cena.Definicja.ID;
            definicja_nazwa = cena.Definicja.Nazwa;
            netto = cena.Netto.Value;
            brutto = cena.Brutto.Value;
            symbol = cena.Brutto.Symbol;
        }

        /// <summary>
        /// Built from an ICena, only the amounts and the symbol are set; id stays 0 and the
        /// definition fields stay null.
        /// </summary>
        public ApiCena(ICena cena)
        {
            netto = cena.Netto.Value;
            brutto = cena.Brutto.Value;
            symbol = cena.Brutto.Symbol;
        }
    }
}
