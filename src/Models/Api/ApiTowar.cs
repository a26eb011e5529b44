/*
 * Turns a Soneta Towar row into a flat API object and answers product list and lookup requests.
 * GetTowary builds a row condition from the request parameters, using getCondPropertyName to turn
 * API property names into row property names. It then narrows the query step by step: parameter
 * filters first, then an in-memory stock filter, then the count, then the extra parameters. Each
 * remaining row is mapped through the constructor, which also builds prices, units, stock levels
 * and feature values.
 */
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Towary;
using System.Collections.Generic;
using System.Linq;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiTowar
    {
        public int? id { get; set; }
        public string guid { get; set; }
        public string kod { get; set; }
        public string nazwa { get; set; }
        public string opis { get; set; }
        public string ean { get; set; }
        public string numer_katalogowy { get; set; }
        public ApiCena[] ceny { get; set; }
        public ApiStanMagazynu[] stany_magazynu { get; set; }
        public decimal definicja_stawki_stawka_procent { get; set; }
        public string jednostka_kod { get; set; }
        public ApiJednostka[] jednostki { get; set; }
        public bool edycja_nazwy { get; set; }
        public bool czy_typ_usluga { get; set; }
        public ApiCena ostatnia_cena_zakupu { get; set; }
        public string last_change_info_time { get; set; }
        public ApiFeatureValue[] features { get; set; }
        public ApiTowar() { }
        /// <summary>
        /// A null towar leaves every field at its default. Only prices with a nonzero AccessRight
        /// are kept, ordered by definicja_nazwa. The unit list starts with the base unit, adds each
        /// distinct computed unit from the product's conversions, and is ordered by kod.
        /// </summary>
        public ApiTowar(Towar towar, List<ApiParameter> parameters = null)
        {
            if (towar == null) return;
            this.id = towar.ID;
            this.guid = towar.Guid.ToString();
            this.kod = towar.Kod;
            this.nazwa = towar.Nazwa;
            this.opis = towar.Opis;
            this.ean = towar.EAN;
            this.numer_katalogowy = towar.NumerKatalogowy;
            List<ApiCena> ceny = new List<ApiCena>();
            foreach (Cena cena in towar.Ceny.Cast<Cena>().Where(c => c.AccessRight != 0))
                ceny.Add(new ApiCena(cena));
            this.ceny = ceny.OrderBy(c => c.definicja_nazwa).ToArray();
            this.definicja_stawki_stawka_procent = (decimal)towar.DefinicjaStawki.Stawka.Procent;
            this.jednostka_kod = towar.Jednostka.Kod;
            List<ApiJednostka> jednostki = new List<ApiJednostka>();
            jednostki.Add(new ApiJednostka(towar.Jednostka, null));
            foreach (Jednostka jednostka in towar.PrzelicznikiTowaru.Select(pt => pt.Wyliczana).Distinct())
                jednostki.Add(new ApiJednostka(jednostka, null));
            this.jednostki = jednostki.OrderBy(p => p.kod).ToArray();
            this.edycja_nazwy = towar.EdycjaNazwy;
            this.czy_typ_usluga = towar.Typ == TypTowaru.Usługa;
            // Gives a date such as "2024-03-07", or an empty string when there is no
            // LastChangeInfo.
            this.last_change_info_time = towar.LastChangeInfo?.Time != null ? towar.LastChangeInfo.Time.ToString("yyyy-MM-dd") : "";
            this.stany_magazynu = ApiStanMagazynu.GetByTowar(towar);
            this.ostatnia_cena_zakupu = new ApiCena(towar.OstatniaCenaZakupu);
            this.features = ApiFeatureValue.GetAllByRow(towar, parameters);
        }
        /// <summary>
        /// Turns an API property name into the row property name used in conditions, or returns
        /// null when the name is not mapped. For example "features.Kolor" becomes "Features.Kolor".
        /// enumType is always null here.
        /// </summary>
        private static string getCondPropertyName(string propertyName, out System.Type enumType)
        {
            enumType = null;
            switch (propertyName)
            {
                case "id":
                    return "ID";
                case "guid":
                    return "Guid";
                case "kod":
                    return "Kod";
                case "numer_katalogowy":
                    return "NumerKatalogowy";
                case "nazwa":
                    return "Nazwa";
                case "opis":
                    return "Opis";
                case "ean":
                    return "EAN";
                default:
                    if (propertyName.StartsWith("features."))
                    {
                        string nazwaCechy = propertyName.Replace("features.", "");
                        return "Features." + nazwaCechy;
                    }
                    break;
            }
            return null;
        }
        /// <summary>
        /// Handles a stock filter that runs in memory rather than in the row query. Only the first
        /// parameter with property stan_fizyczny, relation "&gt;" and a string value is used. A row
        /// is kept only if its first stock entry is strictly above the parsed value, so a value of
        /// "5" keeps 5.5 and drops 5. Rows with no stock entries are dropped.
        /// </summary>
        private static IEnumerable<Towar> getMemoryFilters(IEnumerable<Towar> towaryQuery, List<ApiParameter> parameters)
        {
            ApiParameter parameterStan = parameters.Where(p => p.property == "stan_fizyczny" && p.relation == ">")
                .FirstOrDefault();
            if (parameterStan != null && parameterStan.value is string)
            {
                double parameterStanMinValue = ToolsModel.ParseStringToDouble(parameterStan.value as string);
                // The query is lazy, so this predicate runs again on every enumeration of the
                // query.
                towaryQuery = towaryQuery.Where(t =>
                {
                    ApiStanMagazynu stan = ApiStanMagazynu.GetByTowar(t).FirstOrDefault();
                    return stan != null && stan.stan_fizyczny > parameterStanMinValue;
                });
            }
            return towaryQuery;
        }
        #region statics
        /// <summary>
        /// count holds the number of rows after the conditions and the memory filter, but before
        /// the extra parameters are applied. It can therefore differ from the length of the
        /// returned list.
        /// </summary>
        public static List<ApiTowar> GetTowary(Soneta.Business.Session session, List<ApiParameter> parameters, out int count)
        {
            TowaryModule towaryModule = TowaryModule.GetInstance(session);
            var condition = ToolsModel.GetCondition(parameters, getCondPropertyName);
            IEnumerable<Towar> towaryQuery = towaryModule.Towary.WgKodu[condition].OrderBy(t => t.Nazwa);
            towaryQuery = ToolsModel.GetWithClearParameters(towaryQuery, parameters, getCondPropertyName);

            //filterby that not supports IRowQueryFilter
            towaryQuery = getMemoryFilters(towaryQuery, parameters);

            count = towaryQuery.Count();
            var towary = ToolsModel.GetWithExtraParameters(towaryQuery, parameters, getCondPropertyName);
            List<ApiTowar> towaryReturn = new List<ApiTowar>();
            foreach (Towar t in towary)
                towaryReturn.Add(new ApiTowar(t, parameters));
            // The mapped results are ordered by nazwa again.
            return towaryReturn.OrderBy(t => t.nazwa).ToList();
        }
        public static ApiTowar GetTowar(Soneta.Business.Session session, int id)
        {
            TowaryModule towaryModule = TowaryModule.GetInstance(session);
            Towar towar = towaryModule.Towary[id];
            // The "with_features" parameter makes the single-product lookup always include feature
            // values.
            List<ApiParameter> parameters = new List<ApiParameter>() { new ApiParameter() { property = "with_features" } };
            return new ApiTowar(towar, parameters);
        }
        /// <summary>
        /// Throws ExceptionWithoutStack when bodyTowar or its id is null, or when the lookup yields
        /// null. The message shows an empty id when bodyTowar is null.
        /// </summary>
        public static Towar GetTowar(ApiTowar bodyTowar, Soneta.Handel.HandelModule hm)
        {
            Towar t = null;
            if (bodyTowar != null && bodyTowar.id != null)
                t = hm.Towary.Towary[(int)bodyTowar.id];
            if (t == null)
            {
                throw new ExceptionWithoutStack($"Nie znaleziono towaru o ID '{bodyTowar?.id}'.");
            }
            return t;
        }
        #endregion
    }
}
