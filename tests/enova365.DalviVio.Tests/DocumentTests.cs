using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using enova365.DalviVio.UI._config;
using enova365.DalviVio.UI.Models.Api;
using enova365.DalviVio.UI.Models.Body;
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Config;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using Xunit;

namespace enova365.DalviVio.Tests
{
    public class DocumentTests
    {
        /// <summary>A database with a warehouse, two goods, definitions (FV with its correction KFV, ZO copied
        /// into children, fiscal PA), two contractors and two countries.</summary>
        private sealed class Db
        {
            public readonly Session S = TestHost.NewSession();
            public readonly HandelModule Hm;
            public readonly Towar T1, T2;
            public readonly DefDokHandlowego FV, KFV, ZO, PA;
            public readonly Kontrahent Abc, Xyz;

            public Db()
            {
                Hm = HandelModule.GetInstance(S);
                var tm = TowaryModule.GetInstance(S);
                var szt = S.Add(tm.Jednostki, new Jednostka { Kod = "szt" });
                var vat = new DefinicjaStawkiVat { Kod = "23" };
                vat.Stawka.Procent = new Percent(0.23m);
                S.Add(tm.DefinicjeStawekVat, vat);
                T1 = S.Add(tm.Towary, new Towar { Kod = "T1", Nazwa = "Stół", Jednostka = szt, DefinicjaStawki = vat, OstatniaCenaZakupu = new CenaTowaru { Netto = new DoubleCy(40m) } });
                T2 = S.Add(tm.Towary, new Towar { Kod = "T2", Nazwa = "Krzesło", Jednostka = szt, DefinicjaStawki = vat, EdycjaNazwy = true });
                S.Add(Hm.Magazyny.Magazyny, new Magazyn { Symbol = "MG", Nazwa = "Firma" });
                KFV = S.Add(Hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "KFV", Kategoria = KategoriaHandlowa.KorektaSprzedaży });
                FV = S.Add(Hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "FV", Kategoria = KategoriaHandlowa.Sprzedaż, DefinicjaKorekty = KFV });
                var rel = S.Add(Hm.DefRelacjiHandlowych, new DefRelacjiHandlowej { Nazwa = "ZO-FV" });
                ZO = S.Add(Hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "ZO", Kategoria = KategoriaHandlowa.ZamówienieOdbiorcy, RelacjaKopiowaniaDefinicja = rel });
                PA = S.Add(Hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "PA", Kategoria = KategoriaHandlowa.Sprzedaż, Fiskalizowany = true });
                var crm = CRMModule.GetInstance(S);
                Abc = new Kontrahent { Kod = "ABC", NIP = "5260001246", Nazwa = "ABC" };
                Abc.Adres.Miejscowosc = "Poznań";
                S.Add(crm.Kontrahenci, Abc);
                Xyz = new Kontrahent { Kod = "XYZ", NIP = "7770001122", Nazwa = "XYZ" };
                Xyz.Adres.Miejscowosc = "Kraków";
                S.Add(crm.Kontrahenci, Xyz);
                var core = CoreModule.GetInstance(S);
                S.Add(core.KrajeTbl, new KrajTbl { Kod2 = "US", Nazwa = "USA" });
                S.Add(core.KrajeTbl, new KrajTbl { Kod2 = "DE", Nazwa = "Niemcy", UE = true });
            }

            /// <summary>A stored document with lines T1 2 x 100 and T2 1 x 50 less 10%.</summary>
            public DokumentHandlowy Doc(DefDokHandlowego def, string data, Kontrahent kh, Kontrahent odb = null, bool approved = false)
            {
                var d = new DokumentHandlowy { Definicja = def, Magazyn = Hm.Magazyny.Magazyny.WgNazwa["Firma"], Data = Date.Parse(data), DataOperacji = Date.Parse(data) };
                Hm.DokHandlowe.AddRow(d);
                d.Kontrahent = kh;
                d.Odbiorca = odb ?? kh;
                foreach (var (t, ilosc, cena, rabat) in new[] { (T1, 2.0, 100.0, 0m), (T2, 1.0, 50.0, 0.1m) })
                {
                    var p = new PozycjaDokHandlowego(d);
                    Hm.PozycjeDokHan.AddRow(p);
                    p.Towar = t;
                    p.Ilosc = new Quantity(ilosc, "szt");
                    p.Cena = new DoubleCy(cena, "PLN");
                    p.Rabat = new Percent(rabat);
                }
                d.Stan = approved ? StanDokumentuHandlowego.Zatwierdzony : StanDokumentuHandlowego.Bufor;
                S.Save();
                return d;
            }

            public void Feature(string table, string name, FeatureTypeNumber type) =>
                S.Add(BusinessModule.GetInstance(S).FeatureDefs, new FeatureDefinition { Name = name, TableName = table, TypeNumber = type });

            public OperationStatus Call(string method, object body) => TestHost.Service(S).Call<OperationStatus>(method, TestHost.Body(body));

            public DokumentHandlowy Stored(int id) => Hm.DokHandlowe[id];
        }

        /// <summary>A body line of the goods, with more fields if given.</summary>
        private static Dictionary<string, object> Line(Towar t, double ilosc, double cena, params (string k, object v)[] more) =>
            With(new Dictionary<string, object> { ["towar"] = new { id = t.ID }, ["ilosc"] = ilosc, ["cena"] = cena }, more);

        /// <summary>A body document: FV in "Firma" on 2024-05-06 with two lines, fields replaced or added as given.</summary>
        private static Dictionary<string, object> Dok(Db db, params (string k, object v)[] more) => With(new Dictionary<string, object>
        {
            ["definicja_symbol"] = "FV", ["magazyn_nazwa"] = "Firma", ["data"] = "2024-05-06",
            ["pozycje"] = new[] { Line(db.T1, 1, 10), Line(db.T2, 2, 20) },
        }, more);

        private static Dictionary<string, object> With(Dictionary<string, object> d, (string k, object v)[] more)
        {
            foreach (var (k, v) in more) d[k] = v;
            return d;
        }

        private static (string, double)[] Lines(DokumentHandlowy d) => d.Pozycje.Select(p => (p.Towar.Kod, p.Ilosc.Value)).ToArray();

        private static object[] Kanal(string value) => new object[] { new { name = "Kanal", should_set = true, value } };

        private const string Done = "Zakończono dodawanie/aktualizację dokumentów. Razem/Dodano/Zaktualizowano/Błędy: ";

        [Fact]
        public void GetDokHandlowe_FiltersSortsPagesAndCounts()
        {
            var db = new Db();
            db.Feature("DokHandlowe", "Kanal", FeatureTypeNumber.STRING);
            db.Doc(db.FV, "2024-01-10", db.Abc);
            var b = db.Doc(db.FV, "2024-02-10", db.Xyz, db.Abc);
            var c = db.Doc(db.ZO, "2024-03-01", db.Xyz);
            c.Features["Kanal"] = "www";
            var service = TestHost.Service(db.S);
            ApiListWithCount<ApiDokumentHandlowy> Get(object parameters) => service.Call<ApiListWithCount<ApiDokumentHandlowy>>("GetDokHandlowe", TestHost.Body(parameters));

            var page = Get(new object[] { new { property = "definicja_symbol", relation = "=", value = "FV" }, new { property = "take", value = 1 } });
            var byAddress = Get(new object[] { new { property = "dane_kontrahenta_adres", value = "%Kraków%" }, new { property = "with_positions", value = 0 } });
            var byFeature = Get(new object[] { new { property = "features.Kanal", relation = "=", value = "www" }, new { property = "with_features" } });

            Assert.Equal(2, page.count);
            var one = Assert.Single(page.list);
            Assert.Equal((b.ID, db.Xyz.ID, db.Abc.ID, 2), (one.id.Value, one.kontrahent.id.Value, one.odbiorca.id.Value, one.pozycje.Length));
            Assert.Equal(new int?[] { c.ID, b.ID }, byAddress.list.Select(d => d.id));
            Assert.All(byAddress.list, d => Assert.Empty(d.pozycje));
            Assert.Equal("www", Assert.Single(Assert.Single(byFeature.list).features).value);
        }

        [Fact]
        public void GetDokumentHandlowy_GivesLinesRelationsPaymentsMarginsAndFeatures()
        {
            var db = new Db();
            db.Feature("DokHandlowe", "Kanal", FeatureTypeNumber.STRING);
            var km = KasaModule.GetInstance(db.S);
            db.S.Add(km.SposobyZaplaty, new SposobZaplaty { Nazwa = "Gotówka" });
            var przelew = db.S.Add(km.SposobyZaplaty, new SposobZaplaty { Nazwa = "Przelew" });
            var a = db.Doc(db.ZO, "2024-01-10", db.Abc, approved: true);
            a.Features["Kanal"] = "www";
            db.S.Add(km.Platnosci, new Naleznosc(a) { Kwota = 245m, SposobZaplaty = przelew, Termin = new Date(2024, 1, 24), Rozliczono = 245m });
            var child = db.Doc(db.FV, "2024-01-11", db.Abc);
            db.S.Add(db.Hm.RelacjeHandlowe, new RelacjaHandlowa.Kopiowania(db.ZO.RelacjaKopiowaniaDefinicja, a, child));

            var d = TestHost.Service(db.S).Call<ApiDokumentHandlowy>("GetDokumentHandlowy", a.ID.ToString());

            Assert.Equal(new[] { 100.0, 50.0 }, d.pozycje.Select(p => p.cena));
            Assert.Equal(10, d.pozycje[1].rabat);
            Assert.Equal((245m, 1), (d.wartosc, d.stan.Value));
            Assert.Equal(przelew.ID, d.sposob_zaplaty_id);
            Assert.Equal((245m, true, "2024-01-24"), (d.w_platnosci_rozliczono, d.w_platnosci_czy_stan_rozliczenia_calkowicie, d.w_platnosci_termin_data));
            Assert.Equal((165m, 170m), (d.w_marza, d.w_marza_magazynu));
            Assert.Equal(child.ID, Assert.Single(d.podrzedne).id);
            Assert.Equal("www", Assert.Single(d.features).value);
        }
        [Fact]
        public void InsertUpdateDokHandlowe_AddsDocumentsWithTheirContractorsAndLines()
        {
            var db = new Db();
            db.Feature("DokHandlowe", "Kanal", FeatureTypeNumber.STRING);

            var status = db.Call("InsertUpdateDokHandlowe", new[]
            {
                Dok(db, ("kontrahent", new { nip = "526-000-12-46" }), ("waluta", "EUR"), ("obcy_numer", "ZEW/1"), ("opis", "a\nb\r\nc"), ("note", "x\ny"), ("rabat", 5),
                    ("dane_kontrahenta", new { adres = new { kod_kraju = "US" } }), ("features", Kanal("www")),
                    ("pozycje", new[] { Line(db.T1, 2, 100, ("rabat", 10), ("pelna_nazwa", "Inny")), Line(db.T2, 1, 50, ("kwota_rabatu", 5), ("pelna_nazwa", "Krzesło dębowe")) })),
                Dok(db, ("kontrahent", new { nip = "111-222-33-44", nazwa = "Nowy", kod = "NOWY" })),
                Dok(db, ("kontrahent", new { id = db.Xyz.ID }), ("odbiorca", new { id = db.Abc.ID }), ("data_operacji", "2024-05-01")),
                Dok(db, ("kontrahent", new { nazwa = "Jan" })),
            });

            Assert.Equal(Done + "4/4/0/0.", status.Msg);
            var docs = status.InsertedIds.Select(db.Stored).ToArray();
            var d1 = docs[0];
            Assert.Equal((db.Abc, db.Abc, "EUR", "ZEW/1"), (d1.Kontrahent, d1.Odbiorca, d1.BruttoCy.Symbol, d1.Obcy.Numer));
            Assert.Equal((new Date(2024, 5, 6), new Date(2024, 5, 6)), (d1.Data, d1.DataOperacji));
            Assert.Equal(("a\r\nb\r\nc", "x<BR>y", new Percent(0.05m), (object)"www"), (d1.Opis, d1.Note, d1.Rabat, d1.Features["Kanal"]));
            Assert.Equal((RodzajPodmiotu.Zagraniczny, RodzajPodmiotu.Zagraniczny), (d1.DaneKontrahenta.RodzajPodmiotu, d1.DaneOdbiorcy.RodzajPodmiotu));
            var p = d1.Pozycje.ToArray();
            Assert.Equal((new Quantity(2.0, "szt"), new Percent(0.1m), "Stół"), (p[0].Ilosc, p[0].Rabat, p[0].PełnaNazwa));
            Assert.Equal((new DoubleCy(45.0, "PLN"), "Krzesło dębowe"), (p[1].CenaBruttoPoRabacie, p[1].PełnaNazwa));
            Assert.Equal(("1112223344", "Nowy"), (docs[1].Kontrahent.NIP, docs[1].Kontrahent.Nazwa));
            Assert.Equal((db.Xyz, db.Abc, new Date(2024, 5, 1)), (docs[2].Kontrahent, docs[2].Odbiorca, docs[2].DataOperacji));
            Assert.Equal(Kontrahent.KodIncydentalny, docs[3].Kontrahent.Kod);
            Assert.All(docs, d => Assert.Equal(2, d.Pozycje.Count()));
        }

        [Fact]
        public void InsertUpdateDokHandlowe_UpdatesByGuidAndById_DeletingStoredLinesMissingFromTheBody()
        {
            var db = new Db();
            var a = db.Doc(db.FV, "2024-01-10", db.Abc);
            var b = db.Doc(db.FV, "2024-01-10", db.Abc);
            var kept = a.Pozycje.First();

            var status = db.Call("InsertUpdateDokHandlowe", new[]
            {
                Dok(db, ("guid", a.Guid.ToString()), ("kontrahent", new { id = db.Xyz.ID }), ("pozycje", new[] { Line(db.T1, 5, 100, ("id", kept.ID)), Line(db.T2, 3, 30) })),
                Dok(db, ("id", b.ID), ("waluta", "EUR"), ("opis", "zmieniony")),
            });

            Assert.Equal(Done + "2/0/2/0.", status.Msg);
            Assert.Equal(new[] { 0, 0 }, status.InsertedIds);
            Assert.Equal((db.Xyz, kept), (a.Kontrahent, a.Pozycje.First()));
            Assert.Equal(new[] { ("T1", 5.0), ("T2", 3.0) }, Lines(a));
            Assert.Equal(("PLN", "zmieniony"), (b.BruttoCy.Symbol, b.Opis));
            Assert.Equal(new[] { ("T1", 1.0), ("T2", 2.0) }, Lines(b));
        }

        [Fact]
        public void InsertUpdateDokHandlowe_OnAnApprovedDocument_SetsOnlyStateNoteAndFeatures()
        {
            var db = new Db();
            db.Feature("DokHandlowe", "Kanal", FeatureTypeNumber.STRING);
            var a = db.Doc(db.FV, "2024-01-10", db.Abc, approved: true);

            var status = db.Call("InsertUpdateDokHandlowe", new[] { Dok(db, ("id", a.ID), ("stan", 2), ("note", "n1\nn2"), ("opis", "zmieniony"), ("features", Kanal("x"))) });

            Assert.StartsWith(Done + "1/0/1/0.", status.Msg);
            Assert.Contains("jest zatwierdzony", status.Msg);
            Assert.Equal((StanDokumentuHandlowego.Zatwierdzony, "n1<BR>n2", "", (object)"x"), (a.Stan, a.Note, a.Opis, a.Features["Kanal"]));
            Assert.Equal(new[] { ("T1", 2.0), ("T2", 1.0) }, Lines(a));

            db.Call("InsertUpdateDokHandlowe", new[] { Dok(db, ("id", a.ID), ("stan", 0)) });

            Assert.Equal(StanDokumentuHandlowego.Bufor, a.Stan);
        }

        [Fact]
        public void InsertUpdateDokHandlowe_MakesACorrection_NotDatedBeforeTheCorrected_WithLinesMatchedByGoods()
        {
            var db = new Db();
            var a = db.Doc(db.FV, "2024-01-10", db.Abc, approved: true);
            var bufor = db.Doc(db.FV, "2024-01-10", db.Abc);
            db.S.Add(TowaryModule.GetInstance(db.S).Towary, new Towar { Kod = "T3" });
            var t3 = TowaryModule.GetInstance(db.S).Towary.WgKodu["T3"];
            (string, object) Kfv = ("definicja_symbol", "KFV"), K = ("korekta", true);

            var status = db.Call("InsertUpdateDokHandlowe", new[]
            {
                Dok(db, Kfv, K, ("dokument_korygowany_id", a.ID), ("data", "2024-01-05"), ("pozycje", new[] { Line(db.T1, 1, 100) })),
                Dok(db, Kfv, K, ("dokument_korygowany_id", bufor.ID)),
                Dok(db, Kfv, K, ("dokument_korygowany_id", a.ID), ("pozycje", new[] { Line(t3, 1, 100) })),
            });

            Assert.StartsWith(Done + "3/1/0/2.", status.Msg);
            Assert.Contains($"Dokument korygowany '{bufor}' nie jest zatwierdzony.", status.Msg);
            Assert.Contains("Nie udało się namierzyć pozycji na korekcie powiązanej z towarem 'T3'.", status.Msg);
            var k = db.Stored(Assert.Single(status.InsertedIds));
            Assert.Equal((a, db.KFV, new Date(2024, 1, 10), new Date(2024, 1, 10)), (k.DokumentKorygowany, k.Definicja, k.Data, k.DataOperacji));
            Assert.Equal(new[] { ("T1", 1.0), ("T2", 1.0) }, Lines(k));
            Assert.Equal(new[] { k }, a.Podrzędne);
            Assert.Single(db.Hm.DokHandlowe, d => d.Korekta);
        }

        [Fact]
        public void InsertUpdateDokHandlowe_MakesAChildOfAnApprovedParent_OrRelatesAnExistingDocument()
        {
            var db = new Db();
            var zo = db.Doc(db.ZO, "2024-01-10", db.Abc, approved: true);
            var open = db.Doc(db.ZO, "2024-01-10", db.Abc);
            var fv = db.Doc(db.FV, "2024-01-12", db.Abc);

            var status = db.Call("InsertUpdateDokHandlowe", new[]
            {
                Dok(db, ("dokument_nadrzedny_id", zo.ID), ("pozycje", new[] { Line(db.T2, 4, 20) })),
                Dok(db, ("id", fv.ID), ("dokument_nadrzedny_id", zo.ID), ("opis", "pominięty")),
                Dok(db, ("dokument_nadrzedny_id", open.ID)),
            });

            Assert.StartsWith(Done + "3/1/1/1.", status.Msg);
            Assert.Contains($"Dokument nadrzędny '{open}' nie jest zatwierdzony.", status.Msg);
            var child = db.Stored(status.InsertedIds[0]);
            Assert.Equal(db.FV, child.Definicja);
            Assert.Equal(new[] { ("T1", 2.0), ("T2", 1.0), ("T2", 4.0) }, Lines(child));
            Assert.Equal(new[] { child, fv }, zo.Podrzędne);
            Assert.Equal(("", 2), (fv.Opis, fv.Pozycje.Count()));
        }

        [Fact]
        public void InsertUpdateDokHandlowe_GivesThePaymentItsMethod_AndOnlyLogsAZeroValue()
        {
            var db = new Db();
            var folder = Path.Combine(Path.GetTempPath(), "dalvivio-doc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            _configDalviVio.SetValue(db.S, _configDalviVio.prefix + "LogiDirPath", folder, AttributeType.String);
            var km = KasaModule.GetInstance(db.S);
            db.S.Add(km.SposobyZaplaty, new SposobZaplaty { Nazwa = "Gotówka" });
            var przelew = db.S.Add(km.SposobyZaplaty, new SposobZaplaty { Nazwa = "Przelew" });

            var status = db.Call("InsertUpdateDokHandlowe", new[] { Dok(db, ("sposob_zaplaty_id", przelew.ID), ("wartosc", 50)), Dok(db, ("sposob_zaplaty_id", przelew.ID), ("wartosc", 0)) });

            Assert.Equal(Done + "2/2/0/0.", status.Msg);
            var platnosc = Assert.Single(db.Stored(status.InsertedIds[0]).Platnosci);
            Assert.Equal((new Currency(50m), przelew), (platnosc.Kwota, platnosc.SposobZaplaty));
            Assert.Equal(przelew.ID, TestHost.Service(db.S).Call<ApiDokumentHandlowy>("GetDokumentHandlowy", status.InsertedIds[0].ToString()).sposob_zaplaty_id);
            var zero = db.Stored(status.InsertedIds[1]);
            Assert.Empty(zero.Platnosci);
            Assert.Contains($"Dokument '{zero}' ma zerową wartość.", File.ReadAllText(Path.Combine(folder, $"enova365.DalviVio.Log-{DateTime.Now:yyyyMMdd}.txt")));
        }

        [Fact]
        public void InsertUpdateDokHandlowe_ApprovesAndPrintsTheReceiptOnlyOnce()
        {
            var db = new Db();
            db.S.Add(db.Hm.DrukarkiFiskalne, new DrukarkaFiskalna { Nazwa = "Kasa1" });
            (string, object) Pa = ("definicja_symbol", "PA"), Approve = ("stan", 1);

            var status = db.Call("InsertUpdateDokHandlowe", new[] { Dok(db, Pa, Approve, ("nazwa_drukarki_fiskalnej", "Kasa1")), Dok(db, Pa, Approve, ("nazwa_drukarki_fiskalnej", "Brak")) });

            Assert.StartsWith(Done + "2/1/0/1.", status.Msg);
            Assert.Contains("Nie znaleziono drukarki fiskalnej o nazwie 'Brak'.", status.Msg);
            var (a, b) = (db.Stored(status.InsertedIds[0]), db.Stored(status.InsertedIds[1]));
            Assert.Equal((StanDokumentuHandlowego.Zatwierdzony, true), (a.Stan, a.ParagonZostałWydrukowany));
            Assert.Equal((StanDokumentuHandlowego.Zatwierdzony, false), (b.Stan, b.ParagonZostałWydrukowany));

            // Back to the buffer and approved again: the printed receipt is not printed again, so the
            // unknown printer is never looked up.
            db.Call("InsertUpdateDokHandlowe", new[] { Dok(db, ("id", a.ID), ("stan", 0)) });
            Assert.Equal(StanDokumentuHandlowego.Bufor, a.Stan);
            status = db.Call("InsertUpdateDokHandlowe", new[] { Dok(db, Pa, ("id", a.ID), Approve, ("nazwa_drukarki_fiskalnej", "Brak")) });

            Assert.Equal(Done + "1/0/1/0.", status.Msg);
            Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, a.Stan);
        }

        [Fact]
        public void InsertUpdateDokHandlowe_RejectsMissingFields_AndCountsPerDocumentErrors()
        {
            var db = new Db();
            var service = TestHost.Service(db.S);
            string Error(params (string, object)[] f) => Assert.ThrowsAny<Exception>(() => service.Call<OperationStatus>("InsertUpdateDokHandlowe", TestHost.Body(new[] { Dok(db, f) }))).Message;

            Assert.Equal("Pole '*.definicja_symbol' jest wymagane.", Error(("definicja_symbol", "")));
            Assert.Equal("Pole '*.magazyn_nazwa' jest wymagane.", Error(("magazyn_nazwa", null)));
            Assert.Equal("Pole '*.data' jest wymagane.", Error(("data", "")));
            Assert.Equal("Pole '*.pozycje.*.towar.id' jest wymagane.", Error(("pozycje", new[] { new { towar = new { kod = "T1" } } })));
            Assert.Equal("Pole '*.dokument_korygowany_id' jest wymagane, jeśli zaznaczono pole 'korekta'.", Error(("korekta", true)));
            Assert.Empty(db.Hm.DokHandlowe);

            var status = db.Call("InsertUpdateDokHandlowe", new[] { Dok(db, ("definicja_symbol", "XX")), Dok(db, ("magazyn_nazwa", "Brak")), Dok(db) });

            Assert.StartsWith(Done + "3/1/0/2.", status.Msg);
            Assert.Contains("Nieznaleziona definicja dokumentu: 'XX'.", status.Msg);
            Assert.Contains("Nieznaleziony magazyn: 'Brak'.", status.Msg);
            Assert.Single(db.Hm.DokHandlowe);
        }

        [Fact]
        public void DeleteDokHandlowe_DeletesDocuments_AndReportsUnknownAndApprovedOnes()
        {
            var db = new Db();
            var a = db.Doc(db.FV, "2024-01-10", db.Abc);
            var approved = db.Doc(db.FV, "2024-01-10", db.Abc, approved: true);

            var status = db.Call("DeleteDokHandlowe", new[] { a.ID, approved.ID, 999 });

            Assert.StartsWith("Zakończono usuwanie dokumentów. Razem/Usunięto/Błędy: 3/1/2.", status.Msg);
            Assert.Contains($"Dokument o ID '{approved.ID}' został znaleziony, ale jest zatwierdzony", status.Msg);
            Assert.Contains("Dokument o ID '999' nie został znaleziony.", status.Msg);
            Assert.Equal(new[] { approved }, db.Hm.DokHandlowe);
            Assert.Equal(2, db.Hm.PozycjeDokHan.Count());
        }

        [Fact]
        public void UpdateDokumentHandlowyWaluta_KeepsPricesInAFeature_AndSetPozycjeDokHanCenaFromFeature_RestoresThem()
        {
            var db = new Db();
            db.Feature("PozycjeDokHan", "CenaPLN", FeatureTypeNumber.DOUBLECY);
            var a = db.Doc(db.FV, "2024-01-10", db.Abc);
            var service = TestHost.Service(db.S);
            double[] Ceny(Func<PozycjaDokHandlowego, DoubleCy> f, string symbol) => a.Pozycje.Select(f).Where(c => c.Symbol == symbol).Select(c => c.Value).ToArray();

            var changed = service.Call<OperationStatus>("UpdateDokumentHandlowyWaluta", $"{{\"id\": {a.ID}, \"waluta\": \"EUR\", \"cena_feature_name\": \"CenaPLN\"}}");

            Assert.Equal("Waluta dokumentu została zmieniona.", changed.Msg);
            Assert.Equal("EUR", a.BruttoCy.Symbol);
            Assert.Equal(new[] { 0.0, 0.0 }, Ceny(p => p.Cena, "EUR"));
            Assert.Equal(new[] { 100.0, 50.0 }, Ceny(p => p.Features.GetDoubleCy("CenaPLN"), "PLN"));

            var restored = service.Call<OperationStatus>("SetPozycjeDokHanCenaFromFeature", $"{{\"dokument_id\": {a.ID}, \"cena_feature_name\": \"CenaPLN\"}}");

            Assert.Equal("Cena na pozycjach dokumentu została przywrócona.", restored.Msg);
            Assert.Equal(("PLN", 245m), (a.BruttoCy.Symbol, a.BruttoCy.Value));
            Assert.Equal(new[] { 100.0, 50.0 }, Ceny(p => p.Cena, "PLN"));
            Assert.Equal(new[] { 0.0, 0.0 }, Ceny(p => p.Features.GetDoubleCy("CenaPLN"), "PLN"));
            Assert.StartsWith("Wystąpił błąd podczas aktualizacji waluty dokumentu: ", service.Call<OperationStatus>("UpdateDokumentHandlowyWaluta", "{\"id\": 999, \"waluta\": \"EUR\"}").Msg);
        }

        [Fact]
        public void InsertUpdatePozycjeDokHan_AddsAndUpdatesLines()
        {
            var db = new Db();
            var a = db.Doc(db.FV, "2024-01-10", db.Abc);
            var first = a.Pozycje.First();

            var status = db.Call("InsertUpdatePozycjeDokHan", new[]
            {
                With(Line(db.T2, 3, 20), new (string, object)[] { ("dokument_id", a.ID) }),
                With(Line(db.T1, 4, 90), new (string, object)[] { ("dokument_id", a.ID), ("id", first.ID), ("rabat", 10) }),
                With(Line(db.T1, 1, 1), new (string, object)[] { ("dokument_id", 999) }),
            });

            Assert.StartsWith("Zakończono dodawanie/aktualizację pozycji dokumentów. Razem/Dodano/Zaktualizowano/Błędy: 3/1/1/1.", status.Msg);
            Assert.Contains("Nie znaleziono dokumentu o ID '999'.", status.Msg);
            Assert.Equal(new[] { ("T1", 4.0), ("T2", 1.0), ("T2", 3.0) }, Lines(a));
            Assert.Equal(new[] { a.Pozycje.Last().ID, 0 }, status.InsertedIds);
            Assert.Equal((new DoubleCy(90.0, "PLN"), new Percent(0.1m)), (first.Cena, first.Rabat));
        }

        [Fact]
        public void DeletePozycjeDokHan_DeletesLines_AndReportsUnknownOnes()
        {
            var db = new Db();
            var a = db.Doc(db.FV, "2024-01-10", db.Abc);

            var status = db.Call("DeletePozycjeDokHan", new[] { a.Pozycje.First().ID, 999 });

            Assert.StartsWith("Zakończono usuwanie pozycji dokumentów. Razem/Usunięto/Błędy: 2/1/1.", status.Msg);
            Assert.Contains("Pozycja dokumentu o ID '999' nie została znaleziona.", status.Msg);
            Assert.Equal(new[] { ("T2", 1.0) }, Lines(a));
        }
    }
}
