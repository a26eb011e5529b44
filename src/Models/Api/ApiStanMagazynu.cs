/*
 * Reports one product's stock in each warehouse. GetByTowar takes the product session's warehouses
 * that pass ToolsModel.IsRight, builds one entry for each through StanMagazynuWorker, and sorts
 * the entries by warehouse name.
 */
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Business;
using Soneta.Magazyny;
using Soneta.Towary;
using System.Collections.Generic;
using System.Linq;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiStanMagazynu
    {
        public int? magazyn_id { get; set; }
        public string magazyn_kod { get; set; }
        public string magazyn_nazwa { get; set; }
        public double stan_fizyczny { get; set; }
        public double stan_razem { get; set; }
        public double stan_zamowien_odbiorcy { get; set; }
        /// <summary>
        /// Availability is computed on every read as physical stock minus customer orders, for
        /// example 10 − 3 = 7.
        /// </summary>
        public double stan_dostepnosc => stan_fizyczny - stan_zamowien_odbiorcy;
        public string symbol { get; set; }

        public ApiStanMagazynu() { }

        public ApiStanMagazynu(Soneta.Magazyny.Magazyn magazyn, Towar towar)
        {
            magazyn_id = magazyn.ID;
            magazyn_kod = magazyn.Kod;
            magazyn_nazwa = magazyn.Nazwa;
            StanMagazynuWorker worker = new StanMagazynuWorker();
            worker.Towar = towar;
            worker.Magazyn = magazyn;
            stan_fizyczny = worker.StanFizyczny.Value;
            stan_razem = worker.StanRazem.Value;
            stan_zamowien_odbiorcy = worker.StanZamówieńOdbiorcy.Value;
            // The symbol is the unit of the total stock, and it is empty when the total equals
            // Quantity.Empty.
            symbol = worker.StanRazem == Quantity.Empty ? "" : worker.StanRazem.Symbol;
        }

        public static ApiStanMagazynu[] GetByTowar(Towar towar)
        {
            var apiStanyMagazynu = new List<ApiStanMagazynu>();
            MagazynyModule magazynyModule = MagazynyModule.GetInstance(towar.Session);
            // Unlike GetUstawienia, no condition is applied here: every warehouse in the WgSymbol
            // key is checked.
            var magazyny = magazynyModule.Magazyny.WgSymbol.Where(m => ToolsModel.IsRight(m)).ToList();
            foreach (var magazyn in magazyny)
            {
                apiStanyMagazynu.Add(new ApiStanMagazynu(magazyn, towar));
            }
            return apiStanyMagazynu.OrderBy(m => m.magazyn_nazwa).ToArray();
        }
    }
}
