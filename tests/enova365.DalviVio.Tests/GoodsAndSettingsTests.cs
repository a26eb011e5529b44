/*
 * Exercises the service's read calls for goods, group prices, exchange rates, operators, feature
 * definitions, dictionary items and the combined settings list against a fresh TestHost session.
 * Each test seeds rows and sends a JSON list of filter objects with property, relation, value and
 * flags such as is_or_logic, is_clear_value and is_parse_to_int. It then checks the mapped API
 * objects and their order, and for paged calls the count taken before skip and take. SeedGoods and
 * SeedRates build shared fixtures. Their warehouse rights, price access rights and rate dates
 * decide what each call may return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using enova365.DalviVio.UI.Models.Api;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using Soneta.Waluty;
using Xunit;
using static System.FormattableString;

namespace enova365.DalviVio.Tests
{
    public class GoodsAndSettingsTests
    {
        /// <summary>Goods Cement, Gwozdz and Wkret with prices, units, stock and features; warehouses
        /// Glowny, Sklep and Zapas visible to Administrator, Brak denied, Obcy without a right.</summary>
        private static Dictionary<string, Row> SeedGoods(Session s)
        {
            var tm = TowaryModule.GetInstance(s);
            var mm = MagazynyModule.GetInstance(s);
            var bm = s.GetBusiness();
            var r = new Dictionary<string, Row>();
            // Adds a unit by code; szt is the base unit of every good.
            Jednostka J(string kod) => s.Add(tm.Jednostki, new Jednostka { Kod = kod });
            var szt = J("szt"); var kg = J("kg"); var opk = J("opk");
            // The VAT rate is stored as the fraction 0.23, which GetTowary returns unchanged as
            // definicja_stawki_stawka_procent.
            var vat = new DefinicjaStawkiVat { Kod = "23" };
            vat.Stawka.Procent = new Percent(0.23m);
            s.Add(tm.DefinicjeStawekVat, vat);
            // kolor, waga and data_dostawy are defined for goods, while grupa is defined for both
            // trade document definitions and price definitions so prefixed settings filters can be
            // told apart.
            foreach (var (name, table, type) in new[] { ("kolor", "Towary", FeatureTypeNumber.STRING), ("waga", "Towary", FeatureTypeNumber.REAL),
                ("data_dostawy", "Towary", FeatureTypeNumber.DATE), ("grupa", "DefDokHandlowych", FeatureTypeNumber.STRING), ("grupa", "DefinicjeCen", FeatureTypeNumber.STRING) })
                s.Add(bm.FeatureDefs, new FeatureDefinition { Name = name, TableName = table, TypeNumber = type });
            // Zakupu is the only price definition not added to goods, which the settings list
            // reports as dodawana_do_towaru False.
            foreach (var n in new[] { "Hurtowa", "Detaliczna", "Zakupu" })
                r[n] = s.Add(tm.DefinicjeCen, new DefinicjaCeny { Nazwa = n, DodawanaDoTowaru = n != "Zakupu" });
            var admin = s.Add(bm.Entitles, new Entitle { Name = "Administrator" });
            // Full on Glowny and Sklep, Read on Zapas, Deny on Brak and no right row at all for
            // Obcy; the tests expect only the first three warehouses to be visible.
            foreach (var (nazwa, symbol, right) in new[] { ("Glowny", "MG", (RightValueType?)RightValueType.Full), ("Zapas", "MA", RightValueType.Read),
                ("Sklep", "MS", RightValueType.Full), ("Brak", "MB", RightValueType.Deny), ("Obcy", "MO", null) })
            {
                // Kod is the first letter of the name, so Sklep gets S, which the settings filter
                // Magazyny.kod != S removes.
                var m = r[nazwa] = s.Add(mm.Magazyny, new Magazyn { Nazwa = nazwa, Symbol = symbol, Kod = nazwa.Substring(0, 1) });
                if (right != null) s.Add(bm.Rights, new Right { Source = m, Entitle = admin, AccessRight = right.Value });
            }
            // Gwozdz's EAN holds a space and a dash, giving the is_clear_value filters something
            // to strip.
            foreach (var (kod, nazwa, ean) in new[] { ("W1", "Wkret", "111"), ("G1", "Gwozdz", "590 123-45"), ("C1", "Cement", "222") })
                r[nazwa] = s.Add(tm.Towary, new Towar { Kod = kod, Nazwa = nazwa, EAN = ean, Jednostka = szt, DefinicjaStawki = vat });
            var g = (Towar)r["Gwozdz"];
            g.Typ = TypTowaru.Usługa;
            g.EdycjaNazwy = true;
            g.OstatniaCenaZakupu = new CenaTowaru { Netto = new DoubleCy(8m), Brutto = new DoubleCy(9.84m) };
            s.Add(tm.Ceny, new Cena { Towar = g, Definicja = (DefinicjaCeny)r["Hurtowa"], Netto = new DoubleCy(10m), Brutto = new DoubleCy(12.3m) });
            // The Zakupu price is denied and must not appear in Gwozdz's price list.
            s.Add(tm.Ceny, new Cena { Towar = g, Definicja = (DefinicjaCeny)r["Zakupu"], Netto = new DoubleCy(7m), Brutto = new DoubleCy(8.61m), AccessRight = RightValueType.Deny });
            // A price in EUR, so each price must carry its own currency symbol rather than PLN.
            s.Add(tm.Ceny, new Cena { Towar = g, Definicja = (DefinicjaCeny)r["Detaliczna"], Netto = new DoubleCy(20m, "EUR"), Brutto = new DoubleCy(24.6m, "EUR") });
            // opk is added twice; the unit list must still show it once, next to kg and the base
            // unit szt.
            foreach (var j in new[] { opk, kg, opk })
                s.Add(tm.Przeliczniki, new PrzelicznikTowaru { Towar = g, Wyliczana = j, Przelicznik = 10 });
            // Adds a stock row in szt; the tests expect availability to be physical minus customer
            // orders, e.g. 2 - 1 = 1 for Gwozdz in Glowny.
            void Stan(string towar, string magazyn, int fizyczny, int zamowienia) => s.Add(mm.Stany, new StanMagazynu
            { Towar = (Towar)r[towar], Magazyn = (Magazyn)r[magazyn], Fizyczny = new Quantity(fizyczny, "szt"), ZamowieniaOdbiorcy = new Quantity(zamowienia, "szt") });
            // Gwozdz has stock in visible Glowny and Zapas and in denied Brak; Wkret only in Brak
            // and Obcy, so none of its stock is visible.
            Stan("Gwozdz", "Glowny", 2, 1); Stan("Gwozdz", "Zapas", 50, 0); Stan("Gwozdz", "Brak", 70, 0);
            Stan("Cement", "Glowny", 10, 0); Stan("Wkret", "Brak", 100, 0); Stan("Wkret", "Obcy", 100, 0);
            // Cement and Gwozdz share kolor czerwony for feature filters; only Gwozdz has
            // data_dostawy, and waga stays unset on every good.
            r["Cement"].Features["kolor"] = "czerwony";
            g.Features["kolor"] = "czerwony";
            g.Features["data_dostawy"] = new Date(2024, 5, 6);
            r["Wkret"].Features["kolor"] = "zielony";
            return r;
        }

        [Fact]
        public void GetTowary_GivesAPageOfGoodsWithPricesUnitsVisibleStock_AndTheCountBeforePaging()
        {
            using var session = TestHost.NewSession();
            var r = SeedGoods(session);
            var service = TestHost.Service(session);

            // With no filters every good comes back ordered by name; the second call skips one and
            // takes one, yet count still reports all three.
            var all = service.Call<ApiListWithCount<ApiTowar>>("GetTowary", TestHost.Body(new object[0]));
            var page = service.Call<ApiListWithCount<ApiTowar>>("GetTowary", TestHost.Body(new object[] { new { property = "skip", value = 1 }, new { property = "take", value = 1 } }));

            Assert.Equal(new[] { "Cement", "Gwozdz", "Wkret" }, all.list.Select(t => t.nazwa));
            Assert.Equal(3, all.count);
            Assert.Equal(3, page.count);
            var t = Assert.Single(page.list);
            Assert.Equal((r["Gwozdz"].ID, "G1", "590 123-45"), (t.id.Value, t.kod, t.ean));
            // The denied Zakupu price is missing; the others come ordered by definition name, each
            // with its own currency.
            Assert.Equal(new[] { "Detaliczna 20/24.6 EUR", "Hurtowa 10/12.3 PLN" }, t.ceny.Select(c => Invariant($"{c.definicja_nazwa} {c.netto}/{c.brutto} {c.symbol}")));
            Assert.Equal("szt", t.jednostka_kod);
            // The base unit plus the conversion units, each once, sorted by code.
            Assert.Equal(new[] { "kg", "opk", "szt" }, t.jednostki.Select(j => j.kod));
            Assert.Equal(0.23m, t.definicja_stawki_stawka_procent);
            Assert.True(t.czy_typ_usluga && t.edycja_nazwy);
            Assert.Equal((8d, 9.84d, "PLN"), (t.ostatnia_cena_zakupu.netto, t.ostatnia_cena_zakupu.brutto, t.ostatnia_cena_zakupu.symbol));
            // One entry per visible warehouse, by name: Sklep has no stock row and reports zeros
            // with an empty unit, Zapas gives 50 - 0 = 50, and denied Brak is left out.
            Assert.Equal(new[] { "Glowny 2/1/1 szt", "Sklep 0/0/0 ", "Zapas 50/0/50 szt" },
                t.stany_magazynu.Select(m => Invariant($"{m.magazyn_nazwa} {m.stan_fizyczny}/{m.stan_zamowien_odbiorcy}/{m.stan_dostepnosc} {m.symbol}")));
            // Freshly seeded rows report today's date as their change time, formatted yyyy-MM-dd.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), t.last_change_info_time);
            // The list call returns no features unless a with_features option asks for them.
            Assert.Null(t.features);
        }

        [Fact]
        public void GetTowary_StanFizycznyFilter_ComparesTheFirstVisibleWarehouse()
        {
            using var session = TestHost.NewSession();
            SeedGoods(session);

            var result = TestHost.Service(session).Call<ApiListWithCount<ApiTowar>>("GetTowary",
                TestHost.Body(new[] { new { property = "stan_fizyczny", relation = ">", value = "5" } }));

            // Gwozdz has 50 in Zapas but 2 in Glowny, the first by name; Wkret's stock is in hidden warehouses.
            Assert.Equal("Cement", Assert.Single(result.list).nazwa);
            // The count matches the filtered list, so the filter is applied before counting.
            Assert.Equal(1, result.count);
        }

        [Fact]
        public void GetTowar_GivesOneGoodsItemWithAllItsFeatures()
        {
            using var session = TestHost.NewSession();
            var r = SeedGoods(session);
            var service = TestHost.Service(session);

            // GetTowar takes the bare ID as its body, not a filter list.
            var t = service.Call<ApiTowar>("GetTowar", r["Gwozdz"].ID.ToString());

            Assert.Equal(("G1", "Gwozdz"), (t.kod, t.nazwa));
            // Every goods feature in definition order, including unset waga reported as 0 and the
            // date as yyyy-MM-dd.
            Assert.Equal(new object[] { "kolor=czerwony", "waga=0", "data_dostawy=2024-05-06" }, t.features.Select(f => $"{f.name}={f.value}"));
            // An unknown ID gives an item with a null id instead of an error.
            Assert.Null(service.Call<ApiTowar>("GetTowar", "999").id);
        }

        [Fact]
        public void Parameters_OrGroupWithAnd_ClearValue_ParseToInt_AndAnUnmappedPropertyIsIgnored()
        {
            using var session = TestHost.NewSession();
            var r = SeedGoods(session);
            var service = TestHost.Service(session);
            string[] Names(object body) => service.Call<ApiListWithCount<ApiTowar>>("GetTowary", TestHost.Body(body)).list.Select(t => t.nazwa).ToArray();

            // The two is_or_logic entries form one OR group (C1 or W1), combined by AND with nazwa
            // != Wkret, which leaves Cement; nieznane maps to no column and is skipped without
            // failing.
            Assert.Equal(new[] { "Cement" }, Names(new object[] {
                new { property = "kod", relation = "=", value = "C1", is_or_logic = true },
                new { property = "kod", relation = "=", value = "W1", is_or_logic = true },
                new { property = "nazwa", relation = "!=", value = "Wkret" },
                new { property = "nieznane", relation = "=", value = "x" } }));
            // With is_clear_value, 590-12345 equals the stored 590 123-45, so spaces and dashes
            // are ignored on both sides.
            Assert.Equal(new[] { "Gwozdz" }, Names(new[] { new { property = "ean", relation = "=", value = "590-12345", is_clear_value = true } }));
            // An OR group of a LIKE on 0 12, which matches Gwozdz, and an equality on 1-11, which
            // becomes 111 and matches Wkret; Cement's 222 matches neither.
            Assert.Equal(new[] { "Gwozdz", "Wkret" }, Names(new[] {
                new { property = "ean", relation = "LIKE", value = "0 12", is_clear_value = true, is_or_logic = true },
                new { property = "ean", relation = "=", value = "1-11", is_clear_value = true, is_or_logic = true } }));
            // With is_parse_to_int the value, despite its leading dash and space, is read as
            // Wkret's ID.
            Assert.Equal(new[] { "Wkret" }, Names(new[] { new { property = "id", relation = "=", value = $"- {r["Wkret"].ID}", is_parse_to_int = true } }));
        }

        [Fact]
        public void FeatureFilters_OnGoodsAndPrefixedSettings_AndWithFeaturesNotNullByRowType()
        {
            using var session = TestHost.NewSession();
            var r = SeedGoods(session);
            var hm = HandelModule.GetInstance(session);
            var fv = session.Add(hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "FV", Nazwa = "Faktura" });
            session.Add(hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "PA", Nazwa = "Paragon" });
            fv.Features["grupa"] = "A";
            r["Hurtowa"].Features["grupa"] = "A";
            var service = TestHost.Service(session);

            // features.kolor filters on a feature value; with_featuresNotNull names, per row type,
            // the features to return, and only those with a value are listed.
            var goods = service.Call<ApiListWithCount<ApiTowar>>("GetTowary", TestHost.Body(new object[] {
                new { property = "features.kolor", relation = "=", value = "czerwony" },
                new { property = "with_featuresNotNull", value = new { Towar = new[] { "kolor", "data_dostawy" } } } }));
            // A bare property requests one settings list; a property prefixed with that list's
            // name filters only that list.
            var settings = service.Call<ApiService>("GetUstawienia", TestHost.Body(new object[] {
                new { property = "DefDokHandlowych" }, new { property = "DefDokHandlowych.features.grupa", relation = "=", value = "A" },
                new { property = "DefinicjeCen" }, new { property = "DefinicjeCen.features.grupa", relation = "=", value = "A" } }));

            // Cement has no data_dostawy, so only kolor is listed for it; waga was not requested
            // and does not appear.
            Assert.Equal(new[] { "Cement: kolor=czerwony", "Gwozdz: kolor=czerwony data_dostawy=2024-05-06" },
                goods.list.Select(t => $"{t.nazwa}: " + string.Join(" ", t.features.Select(f => $"{f.name}={f.value}"))));
            Assert.Equal("FV", Assert.Single(settings.DefDokHandlowych).symbol);
            Assert.Equal("Hurtowa", Assert.Single(settings.DefinicjeCen).nazwa);
            // Lists that were not requested stay null.
            Assert.Null(settings.Magazyny);
        }

        [Fact]
        public void GetCenyGrupowe_GivesGroupDiscountsInPercent()
        {
            using var session = TestHost.NewSession();
            var tm = TowaryModule.GetInstance(session);
            CenaGrupowa Add(string grupa, string towarowa, decimal rabat) => session.Add(tm.CenyGrupowe,
                new CenaGrupowa { Grupa = new DictionaryValue(grupa), GrupaTowarowa = new DictionaryValue(towarowa), Rabat = new Percent(rabat) });
            // Rabat is stored as a fraction; skip is kept so the filter can exclude Detal/Chemia
            // by its ID.
            Add("Hurt", "Narzedzia", 0.1m); var skip = Add("Detal", "Chemia", 0.05m); Add("Detal", "Narzedzia", 0.075m);

            var result = TestHost.Service(session).Call<List<ApiCenaGrupowa>>("GetCenyGrupowe",
                TestHost.Body(new[] { new { property = "id", relation = "!=", value = skip.ID } }));

            // Ordered by group, Detal before Hurt, with rabat scaled to percent: 0.075 gives 7.5
            // and 0.1 gives 10.
            Assert.Equal(new[] { "Detal/Narzedzia 7.5", "Hurt/Narzedzia 10" }, result.Select(c => Invariant($"{c.grupa}/{c.grupa_towarowa} {c.rabat:0.##}")));
        }

        [Fact]
        public void GetCenyGrupowe_AndGetDictionaryItems_GiveFeaturesWithFeatures()
        {
            using var session = TestHost.NewSession();
            var bm = session.GetBusiness();
            // opis is defined for both tables, so each list has exactly one feature to return.
            session.Add(bm.FeatureDefs, new FeatureDefinition { Name = "opis", TableName = "CenyGrupowe" });
            session.Add(bm.FeatureDefs, new FeatureDefinition { Name = "opis", TableName = "Dictionary" });
            var cena = session.Add(TowaryModule.GetInstance(session).CenyGrupowe, new CenaGrupowa { Grupa = new DictionaryValue("Hurt"), GrupaTowarowa = new DictionaryValue("Chemia") });
            var item = session.Add(bm.Dictionary, new DictionaryItem { Category = "Kolory", Path = "a", Value = "czerwony" });
            (cena.Features["opis"], item.Features["opis"]) = ("rabat", "kolor");
            var service = TestHost.Service(session);
            // The same with_features body serves both calls.
            var body = TestHost.Body(new[] { new { property = "with_features" } });

            var ceny = service.Call<List<ApiCenaGrupowa>>("GetCenyGrupowe", body);
            var items = service.Call<List<ApiDictionaryItem>>("GetDictionaryItems", body);

            Assert.Equal(("rabat", "kolor"), (Assert.Single(Assert.Single(ceny).features).value, Assert.Single(Assert.Single(items).features).value));
        }

        /// <summary>
        /// Four rates: NBP USD and NBP EUR on day 6, NBP EUR on day 7, Bank EUR on day 6, each
        /// announced one day before its date. Returns the NBP table and EUR.
        /// </summary>
        private static (TabelaKursowa, Waluta) SeedRates(Session s)
        {
            var wm = WalutyModule.GetInstance(s);
            var nbp = s.Add(wm.TabeleKursowe, new TabelaKursowa { Nazwa = "NBP" });
            var bank = s.Add(wm.TabeleKursowe, new TabelaKursowa { Nazwa = "Bank" });
            var usd = s.Add(wm.Waluty, new Waluta { Symbol = "USD", Nazwa = "Dolar", Kraj = "US" });
            var eur = s.Add(wm.Waluty, new Waluta { Symbol = "EUR", Nazwa = "Euro", Kraj = "EU" });
            foreach (var (t, w, day, kurs) in new[] { (nbp, usd, 6, 4.01), (nbp, eur, 7, 4.30), (nbp, eur, 6, 4.32), (bank, eur, 6, 4.35) })
                s.Add(wm.KursyWalut, new KursWaluty { Tabela = t, Waluta = w, Data = new Date(2024, 5, day), DataOgłoszenia = new Date(2024, 5, day - 1), Kurs = kurs });
            return (nbp, eur);
        }

        [Fact]
        public void GetKursyWalut_GivesRatesOfATable_PagedWithTheCount()
        {
            using var session = TestHost.NewSession();
            var (nbp, _) = SeedRates(session);

            // Filtering by NBP's Guid leaves three rates, the count; take 2 keeps the two day-6
            // rates, EUR before USD, and drops day 7.
            var result = TestHost.Service(session).Call<ApiListWithCount<ApiKursWaluty>>("GetKursyWalut", TestHost.Body(new object[] {
                new { property = "tabela_guid", relation = "=", value = nbp.Guid.ToString() },
                new { property = "take", value = 2 } }));

            Assert.Equal(3, result.count);
            Assert.Equal(new[] { "NBP EUR 2024-05-06 (2024-05-05) 4.32", "NBP USD 2024-05-06 (2024-05-05) 4.01" },
                result.list.Select(k => Invariant($"{k.tabela_nazwa} {k.waluta_symbol} {k.data} ({k.data_ogloszenia}) {k.kurs}")));
        }

        [Fact]
        public void GetKursyWalut_ADateWithoutRates_FallsBackUpToThreeDays()
        {
            using var session = TestHost.NewSession();
            SeedRates(session);
            var service = TestHost.Service(session);
            // Asks for EUR rates on one date across all tables.
            ApiListWithCount<ApiKursWaluty> Rates(string data) => service.Call<ApiListWithCount<ApiKursWaluty>>("GetKursyWalut", TestHost.Body(new[] {
                new { property = "waluta_symbol", relation = "=", value = "EUR" }, new { property = "data", relation = "=", value = data } }));

            // Day 10 has no rate, so the lookup steps back and finds NBP's day-7 rate three days
            // earlier. Bank has no EUR rate in that range, so the count is 1.
            var earlier = Rates("2024-05-10");
            // From day 11 the three-day step back reaches only day 8, where no rate exists, so the
            // result is empty instead of an error.
            var none = Rates("2024-05-11");

            Assert.Equal((1, 4.30), (earlier.count, Assert.Single(earlier.list).kurs));
            Assert.Equal(new Date(2024, 5, 7), earlier.list[0].data);
            Assert.Equal(0, none.count);
            Assert.Empty(none.list);
        }

        [Fact]
        public void GetOperators_GivesOperatorsByNazwa()
        {
            using var session = TestHost.NewSession();
            var bm = session.GetBusiness();
            // These join the session's existing Administrator operator, which the full list
            // includes with code ADM.
            session.Add(bm.Operators, new Soneta.Business.App.Operator { Name = "Anna", Nazwa = "Nowak Anna", Kod = "AN" });
            session.Add(bm.Operators, new Soneta.Business.App.Operator { Name = "Ewa", Nazwa = "Kowalska Ewa", Kod = "EK" });

            var all = TestHost.Service(session).Call<List<ApiOperator>>("GetOperators", TestHost.Body(new object[0]));
            var some = TestHost.Service(session).Call<List<ApiOperator>>("GetOperators", TestHost.Body(new[] { new { property = "kod", relation = "IN", value = new[] { "AN", "EK" } } }));

            // All operators ordered by nazwa.
            Assert.Equal(new[] { "Administrator ADM", "Kowalska Ewa EK", "Nowak Anna AN" }, all.Select(o => $"{o.nazwa} {o.kod}"));
            // The IN result follows nazwa order (Kowalska before Nowak), not the order of the IN
            // list.
            Assert.Equal(new[] { "EK", "AN" }, some.Select(o => o.kod));
        }

        [Fact]
        public void GetFeatureDefinitions_GivesTheDefinitionsOfATable()
        {
            using var session = TestHost.NewSession();
            var bm = session.GetBusiness();
            // A dictionary item that becomes the allowed value list of kolor.
            var czerwony = session.Add(bm.Dictionary, new DictionaryItem { Category = "Kolory", Path = "a", Value = "czerwony" });
            session.Add(bm.FeatureDefs, new FeatureDefinition { Name = "waga", TableName = "Towary", TypeNumber = FeatureTypeNumber.REAL });
            // kolor sets no type and is expected back as STRING.
            session.Add(bm.FeatureDefs, new FeatureDefinition { Name = "kolor", TableName = "Towary", DictionaryList = new[] { czerwony } });
            // A REFERENCE feature names its target table, returned as reference_table_name.
            session.Add(bm.FeatureDefs, new FeatureDefinition { Name = "dostawca", TableName = "Towary", TypeNumber = FeatureTypeNumber.REFERENCE, ReferenceTable = bm.Operators });
            // Defined on Magazyny, so the table_name filter must exclude it.
            session.Add(bm.FeatureDefs, new FeatureDefinition { Name = "inna", TableName = "Magazyny" });

            var result = TestHost.Service(session).Call<List<ApiFeatureValue>>("GetFeatureDefinitions",
                TestHost.Body(new[] { new { property = "table_name", relation = "=", value = "Towary" } }));

            // Ordered by name; only kolor has dictionary values.
            Assert.Equal(new[] { "dostawca REFERENCE Operators ", "kolor STRING  czerwony", "waga REAL  " },
                result.Select(f => $"{f.name} {f.type_number} {f.reference_table_name} {string.Join(",", f.dictionary ?? new string[0])}"));
            // feature_type gives the .NET type behind waga's REAL.
            Assert.Equal("System.Decimal", result[2].feature_type);
        }

        [Fact]
        public void GetDictionaryItems_GivesTheItemsOfACategoryByPath()
        {
            using var session = TestHost.NewSession();
            var bm = session.GetBusiness();
            // Added out of path order and with a second category, to show both the category filter
            // and sorting by path.
            foreach (var (category, path, value) in new[] { ("Kolory", "b", "zielony"), ("Inne", "a", "x"), ("Kolory", "a", "czerwony") })
                session.Add(bm.Dictionary, new DictionaryItem { Category = category, Path = path, Value = value });

            var result = TestHost.Service(session).Call<List<ApiDictionaryItem>>("GetDictionaryItems",
                TestHost.Body(new[] { new { property = "category", relation = "=", value = "Kolory" } }));

            Assert.Equal(new[] { "a czerwony", "b zielony" }, result.Select(d => $"{d.path} {d.value}"));
        }

        [Fact]
        public void GetUstawienia_GivesEachRequestedList_WithItsPrefixedFilters()
        {
            using var session = TestHost.NewSession();
            var r = SeedGoods(session);
            var hm = HandelModule.GetInstance(session);
            foreach (var (symbol, nazwa, kategoria) in new[] { ("FV", "Sprzedaz faktura", KategoriaHandlowa.Sprzedaż), ("FZ", "Faktura zakupu", KategoriaHandlowa.Zakup), ("ZO", "Zamowienie", KategoriaHandlowa.ZamówienieOdbiorcy) })
                session.Add(hm.DefDokHandlowych, new DefDokHandlowego { Symbol = symbol, Nazwa = nazwa, Kategoria = kategoria });
            var core = CoreModule.GetInstance(session);
            session.Add(core.KrajeTbl, new KrajTbl { Kod2 = "DE", Kod3 = "DEU", KodNum = "276", Nazwa = "Niemcy" });
            session.Add(core.KrajeTbl, new KrajTbl { Kod2 = "GB", Kod3 = "GBR", KodNum = "826", Nazwa = "Anglia" });
            SeedRates(session);

            // Magazyny.kod != S removes Sklep, and rights remove Brak and Obcy, leaving Glowny and
            // Zapas by name; the kategoria IN filter keeps FZ and FV but not ZO.
            var result = TestHost.Service(session).Call<ApiService>("GetUstawienia", TestHost.Body(new object[] {
                new { property = "Magazyny" }, new { property = "Magazyny.kod", relation = "!=", value = "S" },
                new { property = "DefDokHandlowych" }, new { property = "DefDokHandlowych.kategoria", relation = "IN", value = new[] { 2, 4 } },
                new { property = "Wojewodztwa" }, new { property = "KrajeTbl" }, new { property = "Waluty" }, new { property = "DefinicjeCen" }, new { property = "DllConfig" } }));

            Assert.Equal(new[] { "MG Glowny", "MA Zapas" }, result.Magazyny.Select(m => $"{m.symbol} {m.nazwa}"));
            // Ordered by nazwa: Faktura zakupu before Sprzedaz faktura.
            Assert.Equal(new[] { "FZ Zakup", "FV Sprzedaż" }, result.DefDokHandlowych.Select(d => $"{d.symbol} {d.kategoria}"));
            // Wojewodztwa needs no seeded rows; 17 entries with Polish display names are expected.
            Assert.Equal(17, result.Wojewodztwa.Length);
            Assert.Equal((Wojewodztwa.dolnoślaskie, "Dolnośląskie"), (result.Wojewodztwa[0].id, result.Wojewodztwa[0].nazwa));
            Assert.Contains(result.Wojewodztwa, w => w.id == Wojewodztwa.kujawskopomorskie && w.nazwa == "Kujawsko-pomorskie");
            // Countries ordered by name: Anglia before Niemcy.
            Assert.Equal(new[] { "GB GBR 826 Anglia", "DE DEU 276 Niemcy" }, result.KrajeTbl.Select(k => $"{k.kod2} {k.kod3} {k.kod_num} {k.nazwa}"));
            Assert.Equal(new[] { "USD Dolar US", "EUR Euro EU" }, result.Waluty.Select(w => $"{w.symbol} {w.nazwa} {w.kraj}"));
            // Price definitions ordered by name, each with its DodawanaDoTowaru flag.
            Assert.Equal(new[] { "Detaliczna True", "Hurtowa True", "Zakupu False" }, result.DefinicjeCen.Select(d => $"{d.nazwa} {d.dodawana_do_towaru}"));
            Assert.Equal("", result.DllConfig.LogiDirPath);
        }
    }
}
