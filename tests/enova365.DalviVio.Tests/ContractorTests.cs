/*
 * Exercises the add-on's contractor and contact-person service methods through TestHost. Each test
 * opens a fresh session, seeds rows with the helpers below, calls a method by name with a JSON
 * body, and checks both the returned object and the rows left in the session. Filters go as a list
 * of property/relation/value objects built by P, with skip and take as extra entries. The static
 * constructor points the business-register lookup at a temporary JSON file holding one company,
 * and the NIP lookups rely on that file. Batch writes return an OperationStatus whose message
 * starts with a totals line followed by one line per failed item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using enova365.DalviVio.UI.Models.Api;
using enova365.DalviVio.UI.Models.Tools;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.CRM;
using Soneta.CRM.Workers;
using Soneta.Types;
using Xunit;

namespace enova365.DalviVio.Tests
{
    /// <summary>
    /// Contractors and contact persons. All tests that use the business register stay in this class
    /// (tests of one class run one after another), with the register file set once for all of them.
    /// </summary>
    public class ContractorTests
    {
        /// <summary>
        /// Runs once before the first test of the class, so every test sees the same register file,
        /// and the random part of the name keeps files of separate runs apart. The file is a JSON
        /// array with one entry whose NIP is the one the register tests ask for. The environment
        /// variable named by DaneZGusBirWorker.FileVariable carries the file's path to the lookup.
        /// </summary>
        static ContractorTests()
        {
            var file = Path.Combine(Path.GetTempPath(), "dalvivio-gus-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, JsonConvert.SerializeObject(new[]
            {
                new { NIP = "5260250995", Nazwa = "Rejestr Sp. z o.o.", EMAIL = "biuro@rejestr.pl",
                      Adres = new { Ulica = "Prosta", NrDomu = "5", KodPocztowyS = "00-950", Miejscowosc = "Warszawa", Poczta = "Warszawa", Wojewodztwo = "mazowieckie" } },
            }));
            Environment.SetEnvironmentVariable(DaneZGusBirWorker.FileVariable, file);
        }

        /// <summary>
        /// Sets only code, name, NIP and town, and NIP defaults to an empty string rather than
        /// null. The town is written through a nested object initializer, which sets Miejscowosc on
        /// the contractor's existing Adres object instead of replacing it.
        /// </summary>
        private static Kontrahent AddKontrahent(Session session, string kod, string nazwa, string nip = "", string miejscowosc = "") =>
            session.Add(CRMModule.GetInstance(session).Kontrahenci, new Kontrahent { Kod = kod, Nazwa = nazwa, NIP = nip, Adres = { Miejscowosc = miejscowosc } });

        /// <summary>
        /// reference is used only by REFERENCE features. history makes the feature keep a value per
        /// date, which the HISTORY checks below read back.
        /// </summary>
        private static FeatureDefinition AddFeature(Session session, string table, string name, FeatureTypeNumber type, Table reference = null, bool history = false) =>
            session.Add(BusinessModule.GetInstance(session).FeatureDefs, new FeatureDefinition { Name = name, TableName = table, TypeNumber = type, ReferenceTable = reference, History = history });

        /// <summary>
        /// The anonymous object's property names become the JSON keys property, relation and value.
        /// skip and take are sent with no relation.
        /// </summary>
        private static object P(string property, string relation = null, object value = null) => new { property, relation, value };

        /// <summary>
        /// Three of the four contractors are in Poznań, so count is 3, which is the total before
        /// paging. They are added as C, A, B, so insertion order would put Alfa on the page after
        /// skipping one. Getting Beta shows they are sorted, and sorting by code or by name gives
        /// the same order here.
        /// </summary>
        [Fact]
        public void GetKontrahenci_FiltersSortsPagesAndCounts()
        {
            using var session = TestHost.NewSession();
            AddKontrahent(session, "C", "Cezar", miejscowosc: "Poznań");
            AddKontrahent(session, "A", "Alfa", miejscowosc: "Poznań");
            AddKontrahent(session, "B", "Beta", miejscowosc: "Poznań");
            AddKontrahent(session, "D", "Delta", miejscowosc: "Gniezno");

            var result = TestHost.Service(session).Call<ApiListWithCount<ApiKontrahent>>("GetKontrahenci",
                TestHost.Body(new[] { P("adres.miejscowosc", "=", "Poznań"), P("skip", value: 1), P("take", value: 1) }));

            Assert.Equal(3, result.count);
            Assert.Equal(new[] { "Beta" }, result.list.Select(k => k.nazwa));
            Assert.Equal("Poznań", result.list[0].adres.miejscowosc);
        }

        /// <summary>
        /// When the only filter is a NIP and no stored contractor has it, the service builds an
        /// unsaved contractor from the register instead. count stays 0 because it counts stored
        /// matches, while list holds one entry with a null id. A NIP the register lacks still
        /// yields one entry, with a null name. Neither lookup adds a row, so the table holds just A
        /// and !INCYDENTALNY, which the test does not add itself.
        /// </summary>
        [Fact]
        public void GetKontrahenci_ALoneNipFilterFindingNothing_AsksTheRegisterWithoutSaving()
        {
            using var session = TestHost.NewSession();
            AddKontrahent(session, "A", "Alfa", nip: "1111111111");
            var service = TestHost.Service(session);

            var hit = service.Call<ApiListWithCount<ApiKontrahent>>("GetKontrahenci", TestHost.Body(new[] { P("nip", "=", "5260250995") }));
            var miss = service.Call<ApiListWithCount<ApiKontrahent>>("GetKontrahenci", TestHost.Body(new[] { P("nip", "=", "9999999999") }));

            Assert.Equal(0, hit.count);
            var found = Assert.Single(hit.list);
            Assert.Equal(("Rejestr Sp. z o.o.", "5260250995", "biuro@rejestr.pl"), (found.nazwa, found.nip, found.email));
            Assert.Equal(("Prosta", "00-950", "Warszawa", "mazowieckie"), (found.adres.ulica, found.adres.kod_pocztowy, found.adres.miejscowosc, found.adres.wojewodztwo));
            Assert.Null(found.id);
            Assert.Null(Assert.Single(miss.list).nazwa);
            Assert.Equal(new[] { "!INCYDENTALNY", "A" }, CRMModule.GetInstance(session).Kontrahenci.Select(k => k.Kod));
        }

        /// <summary>
        /// The id goes as the raw request body, a plain number string rather than a filter list.
        /// Contractor A is there so the lookup has to pick the right row.
        /// </summary>
        [Fact]
        public void GetKontrahent_GivesOneContractorWithFeatures()
        {
            using var session = TestHost.NewSession();
            AddFeature(session, "Kontrahenci", "Segment", FeatureTypeNumber.STRING);
            AddKontrahent(session, "A", "Alfa");
            var k = AddKontrahent(session, "B", "Beta", nip: "2222222222");
            k.Features["Segment"] = "VIP";

            var result = TestHost.Service(session).Call<ApiKontrahent>("GetKontrahent", k.ID.ToString());

            Assert.Equal((k.ID, k.Guid.ToString(), "B", "Beta", "2222222222"), (result.id.Value, result.guid, result.kod, result.nazwa, result.nip));
            Assert.Equal("VIP", Assert.Single(result.features, f => f.name == "Segment").value);
        }

        [Fact]
        public void InsertUpdateKontrahenci_AddsAndUpdatesByIdOrGuid_WithAddressesPersonKindAndNote()
        {
            using var session = TestHost.NewSession();
            var core = CoreModule.GetInstance(session);
            // DE is marked as an EU country and US is not. This decides RodzajPodmiotu for the
            // items whose address carries those codes.
            session.Add(core.KrajeTbl, new KrajTbl { Kod2 = "DE", Nazwa = "Niemcy", UE = true });
            session.Add(core.KrajeTbl, new KrajTbl { Kod2 = "US", Nazwa = "USA", UE = false });
            var byId = AddKontrahent(session, "A", "Alfa", nip: "1111111111");
            var byGuid = AddKontrahent(session, "B", "Beta", nip: "2222222222");

            // The item with neither id nor guid is added, one is matched by id and one by guid.
            // Matched rows are changed in place, so the held references byId and byGuid show the
            // new values.
            var status = TestHost.Service(session).Call<OperationStatus>("InsertUpdateKontrahenci", TestHost.Body(new object[]
            {
                new { kod = "N", nazwa = "Nowy", note = "a\nb",
                      adres = new { kod_kraju = "DE", ulica = "Lange", nr_domu = "1", kod_pocztowy = "12-345", miejscowosc = "Berlin", wojewodztwo = "wielkopolskie" },
                      adres_do_korespondencji = new { ulica = "Krótka", miejscowosc = "Kalisz", poczta = "Kalisz 1" } },
                new { id = byId.ID, kod = "A2", nip = "111-111-11-11", nazwa = "Alfa 2", adres = new { kod_kraju = "US", miejscowosc = "Boston" } },
                new { guid = byGuid.Guid.ToString(), kod = "B2", nip = "2222222222", nazwa = "Beta 2", blokada = true },
            }));

            // Totals read as all/added/updated/errors: 3 items, 1 added, 2 updated, 0 errors.
            Assert.Equal("Zakończono dodawanie/aktualizację kontrahentów. Razem/Dodano/Zaktualizowano/Błędy: 3/1/2/0.", status.Msg);
            var cm = CRMModule.GetInstance(session);
            var added = cm.Kontrahenci.WgKodu["N"];
            // Here InsertedIds has one entry per item in body order, with 0 for an item that
            // updated a row.
            Assert.Equal(new[] { added.ID, 0, 0 }, status.InsertedIds);
            Assert.True(added.ID > 0);
            // The \n in the note is stored as <BR>. The new item, sent without a NIP, gets
            // StatusPodmiotu OsobaPrywatna, while byId, which has a NIP, ends as Firma. The new
            // item's DE address, an EU country, makes it Unijny.
            Assert.Equal(("Nowy", "a<BR>b", StatusPodmiotu.OsobaPrywatna, true, RodzajPodmiotu.Unijny),
                (added.Nazwa, added.Note, added.StatusPodmiotu, added.ZgodnoscGIODOPotwierdzona, added.RodzajPodmiotu));
            // Linia1 joins street and house number, and Linia2 joins postal code and town. Poczta
            // is not sent, so it takes the town.
            Assert.Equal(("Lange 1", "12-345 Berlin", "Berlin", Wojewodztwa.wielkopolskie), (added.Adres.Linia1, added.Adres.Linia2, added.Adres.Poczta, added.Adres.Wojewodztwo));
            // The correspondence address keeps the Poczta that was sent, and its province comes
            // out dolnoślaskie although none is sent.
            Assert.Equal(("Krótka", "Kalisz", "Kalisz 1", Wojewodztwa.dolnoślaskie),
                (added.AdresDoKorespondencji.Ulica, added.AdresDoKorespondencji.Miejscowosc, added.AdresDoKorespondencji.Poczta, added.AdresDoKorespondencji.Wojewodztwo));
            // The NIP sent with dashes is stored as ten digits, and the US address, outside the
            // EU, makes byId Zagraniczny.
            Assert.Equal(("A2", "Alfa 2", "1111111111", RodzajPodmiotu.Zagraniczny, StatusPodmiotu.Firma), (byId.Kod, byId.Nazwa, byId.NIP, byId.RodzajPodmiotu, byId.StatusPodmiotu));
            Assert.Equal(("B2", "Beta 2", true), (byGuid.Kod, byGuid.Nazwa, byGuid.Blokada));
            // The four rows are the two seeded contractors, the new one and !INCYDENTALNY, so
            // neither update created a row.
            Assert.Equal(4, cm.Kontrahenci.Count());
        }

        [Fact]
        public void InsertUpdateKontrahenci_FillsANipOnlyItemFromTheRegister_AndFailsOnlyTheBadItems()
        {
            using var session = TestHost.NewSession();

            // The four items are: a NIP-only item whose NIP, dashes included, is in the register
            // file; a NIP the register lacks; a province that does not exist; and a plain valid
            // item. Failures count per item, so the two good items are still added.
            var status = TestHost.Service(session).Call<OperationStatus>("InsertUpdateKontrahenci", TestHost.Body(new object[]
            {
                new { nip = "526-025-09-95", kod = "R" },
                new { nip = "9999999999", kod = "X" },
                new { kod = "W", nazwa = "Zła", adres = new { miejscowosc = "Ełk", wojewodztwo = "nieznane" } },
                new { kod = "OK", nazwa = "Dobra" },
            }));

            // The message is the totals line plus one line per error, which gives 3 lines for 2
            // errors.
            var lines = status.Msg.Split(Environment.NewLine);
            // 4 items, 2 added, 0 updated, 2 failed.
            Assert.Equal("Zakończono dodawanie/aktualizację kontrahentów. Razem/Dodano/Zaktualizowano/Błędy: 4/2/0/2.", lines[0]);
            Assert.Equal("Wystąpił błąd podczas dodawania/aktualizacji kontrahenta: Nie znaleziono kontrahenta o NIPie '9999999999' w bazie GUS-BIR.", lines[1]);
            Assert.Equal(3, lines.Length);
            Assert.Contains("'nieznane'", lines[2]);
            var cm = CRMModule.GetInstance(session);
            // Neither failed item left a row behind, since W and X are absent.
            Assert.Equal(new[] { "!INCYDENTALNY", "OK", "R" }, cm.Kontrahenci.WgKodu.Select(k => k.Kod));
            var r = cm.Kontrahenci.WgKodu["R"];
            // Name, NIP, e-mail, street and province all come from the register entry, and Linia1
            // joins its street and house number.
            Assert.Equal(("Rejestr Sp. z o.o.", "5260250995", "biuro@rejestr.pl", "Prosta 5", Wojewodztwa.mazowieckie), (r.Nazwa, r.NIP, r.EMAIL, r.Adres.Linia1, r.Adres.Wojewodztwo));
            // Updates appear as 0, but failed items get no entry at all, so four items give two
            // ids.
            Assert.Equal(new[] { r.ID, cm.Kontrahenci.WgKodu["OK"].ID }, status.InsertedIds);
        }

        /// <summary>
        /// Writes one feature of each listed type on an existing contractor, then reads each back
        /// as the host type the sent string or number was converted to. INT is sent with should_set
        /// false and keeps its seeded 1, so only flagged features are written.
        /// </summary>
        [Fact]
        public void InsertUpdateKontrahenci_WritesFeaturesFlaggedShouldSet_EachTypeAsConverted()
        {
            using var session = TestHost.NewSession();
            var cm = CRMModule.GetInstance(session);
            var other = AddKontrahent(session, "O", "Inny");
            var k = AddKontrahent(session, "K", "Kontrahent");
            var types = new[] { FeatureTypeNumber.STRING, FeatureTypeNumber.INT, FeatureTypeNumber.REAL, FeatureTypeNumber.DATE, FeatureTypeNumber.BOOL, FeatureTypeNumber.TIME,
                FeatureTypeNumber.FROMTO, FeatureTypeNumber.FRACTION, FeatureTypeNumber.CURRENCY, FeatureTypeNumber.PERCENT, FeatureTypeNumber.DOUBLECY,
                FeatureTypeNumber.YEARMONTH, FeatureTypeNumber.STRINGS, FeatureTypeNumber.TIMESEC, FeatureTypeNumber.AMOUNT };
            foreach (var t in types) AddFeature(session, "Kontrahenci", t.ToString(), t);
            AddFeature(session, "Kontrahenci", "REFERENCE", FeatureTypeNumber.REFERENCE, cm.Kontrahenci);
            AddFeature(session, "Kontrahenci", "HISTORY", FeatureTypeNumber.STRING, history: true);
            k.Features["INT"] = 1;

            object F(string name, object value, bool set = true) => new { name, value, should_set = set };
            var status = TestHost.Service(session).Call<OperationStatus>("InsertUpdateKontrahenci", TestHost.Body(new[]
            {
                new { id = k.ID, kod = "K", nazwa = "Kontrahent", features = new[]
                {
                    F("STRING", "tekst"), F("INT", 7, false), F("REAL", 2.5), F("DATE", "2024-03-05"), F("BOOL", true), F("TIME", 90),
                    F("FROMTO", "2024-01-01..2024-01-31"), F("FRACTION", "1/3"), F("CURRENCY", "12.50"), F("PERCENT", "15"), F("DOUBLECY", "3,25"),
                    F("YEARMONTH", "2024-02"), F("STRINGS", new[] { "a", "b" }), F("TIMESEC", "01:02:03"), F("AMOUNT", "4,5"),
                    F("REFERENCE", new { id = other.ID }), F("HISTORY", "dziś"),
                } },
            }));

            // One item, matched by id, so the totals end with 1 item, 0 added, 1 updated, 0
            // errors.
            Assert.EndsWith("1/0/1/0.", status.Msg);
            var f = k.Features;
            // REAL 2.5 comes back as the decimal 2.5m, not a double, and the plain number 90 for
            // TIME equals new Time(90).
            Assert.Equal(("tekst", 1, 2.5m, new Date(2024, 3, 5), true, new Time(90)), (f["STRING"], f["INT"], f["REAL"], f["DATE"], f["BOOL"], f["TIME"]));
            // CURRENCY is sent as 12.50 with a dot, yet equals Currency.Parse of 12,50 with a
            // comma, so the conversion accepts the dot. The other types equal their own Parse of
            // the same text.
            Assert.Equal((FromTo.Parse("2024-01-01..2024-01-31"), new Fraction(1, 3), Currency.Parse("12,50"), Percent.Parse("15"), DoubleCy.Parse("3,25")),
                (f["FROMTO"], f["FRACTION"], f["CURRENCY"], f["PERCENT"], f["DOUBLECY"]));
            Assert.Equal((new YearMonth(2024, 2), TimeSec.Parse("01:02:03"), Amount.Parse("4,5")), (f["YEARMONTH"], f["TIMESEC"], f["AMOUNT"]));
            Assert.Equal(new[] { "a", "b" }, (string[])f["STRINGS"]);
            // A REFERENCE value given as an object with an id resolves to the stored row itself,
            // the same instance.
            Assert.Same(other, f["REFERENCE"]);
            // The history value is dated today only, and the day before still reads as empty.
            Assert.Equal("dziś", f.GetHistory("HISTORY")[Date.Today]);
            Assert.Equal("", f["HISTORY", Date.Today.AddDays(-1)]);
        }

        /// <summary>
        /// A whole JSON number 2 for a REAL feature still converts, giving 2m, just as the
        /// fractional 2.5 gives 2.5m.
        /// </summary>
        [Fact]
        public void InsertUpdateKontrahenci_ConvertsAWholeJsonNumberForARealFeature()
        {
            using var session = TestHost.NewSession();
            var k = AddKontrahent(session, "K", "Kontrahent");
            AddFeature(session, "Kontrahenci", "Waga", FeatureTypeNumber.REAL);
            AddFeature(session, "Kontrahenci", "Cena", FeatureTypeNumber.REAL);

            var status = TestHost.Service(session).Call<OperationStatus>("InsertUpdateKontrahenci", TestHost.Body(new[] { new { id = k.ID, kod = "K", nazwa = "Kontrahent",
                features = new object[] { new { name = "Waga", value = 2, should_set = true }, new { name = "Cena", value = 2.5, should_set = true } } } }));

            Assert.EndsWith("1/0/1/0.", status.Msg);
            Assert.Equal((2m, 2.5m), (k.Features["Waga"], k.Features["Cena"]));
        }

        /// <summary>
        /// Only A's persons come back, ordered by surname: Adamska comes before Zięba although it
        /// was added after it.
        /// </summary>
        [Fact]
        public void GetKontaktyOsoby_ListsTheContractorsPersonsBySurname()
        {
            using var session = TestHost.NewSession();
            var cm = CRMModule.GetInstance(session);
            var a = AddKontrahent(session, "A", "Alfa");
            var b = AddKontrahent(session, "B", "Beta");
            session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = a, Imie = "Jan", Nazwisko = "Zięba", Stanowisko = "Prezes" });
            session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = a, Imie = "Ewa", Nazwisko = "Adamska", EMAIL = "ewa@alfa.pl" });
            session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = b, Imie = "Olga", Nazwisko = "Bąk" });

            var result = TestHost.Service(session).Call<List<ApiKontaktOsoba>>("GetKontaktyOsoby", TestHost.Body(new[] { P("kontrahent_id", "=", a.ID) }));

            Assert.Equal(new[] { "Adamska", "Zięba" }, result.Select(o => o.nazwisko));
            Assert.Equal(("Ewa", "ewa@alfa.pl", a.ID), (result[0].imie, result[0].email, result[0].kontrahent_id.Value));
        }

        /// <summary>
        /// B's persons are Bąk and Cichy, so skip 1, take 1 gives Cichy when the contractor filter
        /// runs first. Paging all three persons by surname first (Adamski, Bąk, Cichy) would pick
        /// Bąk instead.
        /// </summary>
        [Fact]
        public void GetKontaktyOsoby_FiltersByContractorBeforePaging()
        {
            using var session = TestHost.NewSession();
            var cm = CRMModule.GetInstance(session);
            var a = AddKontrahent(session, "A", "Alfa");
            var b = AddKontrahent(session, "B", "Beta");
            session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = a, Imie = "Jan", Nazwisko = "Adamski" });
            session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = b, Imie = "Olga", Nazwisko = "Bąk" });
            session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = b, Imie = "Ewa", Nazwisko = "Cichy" });

            var result = TestHost.Service(session).Call<List<ApiKontaktOsoba>>("GetKontaktyOsoby", TestHost.Body(new[] { P("kontrahent_id", "=", b.ID), P("skip", value: 1), P("take", value: 1) }));

            Assert.Equal("Cichy", Assert.Single(result).nazwisko);
        }

        /// <summary>
        /// The second person on the same contractor makes the id lookup matter. The feature list
        /// holds just the one defined feature.
        /// </summary>
        [Fact]
        public void GetKontaktOsoba_GivesOnePersonWithFeatures()
        {
            using var session = TestHost.NewSession();
            var cm = CRMModule.GetInstance(session);
            AddFeature(session, "KontaktyOsoby", "Rola", FeatureTypeNumber.STRING);
            var k = AddKontrahent(session, "A", "Alfa");
            session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = k, Imie = "Jan", Nazwisko = "Nowak" });
            var o = session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = k, Imie = "Ewa", Nazwisko = "Adamska", Stanowisko = "Księgowa" });
            o.Features["Rola"] = "decydent";

            var result = TestHost.Service(session).Call<ApiKontaktOsoba>("GetKontaktOsoba", o.ID.ToString());

            Assert.Equal((o.ID, "Ewa", "Adamska", "Księgowa", k.ID), (result.id.Value, result.imie, result.nazwisko, result.stanowisko, result.kontrahent_id.Value));
            Assert.Equal("decydent", Assert.Single(result.features).value);
        }

        /// <summary>
        /// The first call mixes an add, an update by id and an item with an unknown province, and
        /// the failure counts per item (3/1/1/1). The second call has an item with no imie, which
        /// rejects the whole call: it throws, and even its valid first item is not saved.
        /// </summary>
        [Fact]
        public void InsertUpdateKontaktyOsoby_AddsAndUpdates_AndAMissingImieRejectsTheBatch()
        {
            using var session = TestHost.NewSession();
            var cm = CRMModule.GetInstance(session);
            var k = AddKontrahent(session, "A", "Alfa");
            var old = session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = k, Imie = "Jan", Nazwisko = "Nowak" });
            var service = TestHost.Service(session);

            var status = service.Call<OperationStatus>("InsertUpdateKontaktyOsoby", TestHost.Body(new object[]
            {
                new { kontrahent_id = k.ID, imie = "Ewa", nazwisko = "Adamska", email = "ewa@alfa.pl", adres = new { miejscowosc = "Poznań", wojewodztwo = "wielkopolskie" } },
                new { id = old.ID, kontrahent_id = k.ID, imie = "Jan", nazwisko = "Nowicki", stanowisko = "Prezes" },
                new { kontrahent_id = k.ID, imie = "Zła", nazwisko = "Osoba", adres = new { wojewodztwo = "nieznane" } },
            }));
            var e = Assert.ThrowsAny<Exception>(() => service.Call<OperationStatus>("InsertUpdateKontaktyOsoby", TestHost.Body(new object[]
            {
                new { kontrahent_id = k.ID, imie = "Adam", nazwisko = "Mały" },
                new { kontrahent_id = k.ID, nazwisko = "Bezimienny" },
            })));

            Assert.StartsWith("Zakończono dodawanie/aktualizację osób kontaktowych. Razem/Dodano/Zaktualizowano/Błędy: 3/1/1/1.", status.Msg);
            var added = cm.KontaktyOsoby.Single(o => o.Nazwisko == "Adamska");
            // Three items give two entries, the added id and a 0 for the update, so the failed
            // item gets none.
            Assert.Equal(new[] { added.ID, 0 }, status.InsertedIds);
            // The added person takes Poczta from the town sent, and has ZgodnoscGIODOPotwierdzona
            // set although the body does not send it.
            Assert.Equal((k, "ewa@alfa.pl", "Poznań", Wojewodztwa.wielkopolskie, true), (added.Kontrahent, added.EMAIL, added.Adres.Poczta, added.Adres.Wojewodztwo, added.ZgodnoscGIODOPotwierdzona));
            Assert.Equal(("Nowicki", "Prezes"), (old.Nazwisko, old.Stanowisko));
            // The field path uses * in place of the item index.
            Assert.Equal("Pole '*.imie' jest wymagane.", e.Message);
            // Only Adamska and the renamed Nowicki remain, so neither the failed item of the first
            // call nor anything from the rejected second call was stored.
            Assert.Equal(new[] { "Adamska", "Nowicki" }, cm.KontaktyOsoby.WgKontrahent.Select(o => o.Nazwisko));
        }

        [Fact]
        public void DeleteKontaktyOsoby_DeletesAndReportsUnknownIds()
        {
            using var session = TestHost.NewSession();
            var cm = CRMModule.GetInstance(session);
            var k = AddKontrahent(session, "A", "Alfa");
            var o1 = session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = k, Imie = "Jan", Nazwisko = "Nowak" });
            var o2 = session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = k, Imie = "Ewa", Nazwisko = "Adamska" });
            var o3 = session.Add(cm.KontaktyOsoby, new KontaktOsoba { Kontrahent = k, Imie = "Olga", Nazwisko = "Bąk" });

            // 999 matches no person. It is reported but does not stop o3 from being deleted, so
            // the totals are 3/2/1 and only o2 is left.
            var status = TestHost.Service(session).Call<OperationStatus>("DeleteKontaktyOsoby", TestHost.Body(new[] { o1.ID, 999, o3.ID }));

            Assert.Equal($"Zakończono usuwanie osób kontaktowych. Razem/Usunięto/Błędy: 3/2/1.{Environment.NewLine}Osoba kontaktowa o ID '999' nie została znaleziona.", status.Msg);
            Assert.Equal(new[] { o2 }, cm.KontaktyOsoby.ToArray());
        }
    }
}
