/*
 * Tests the add-on's trade-document service methods: listing and reading documents, and batch
 * insert or update, including plain, correction, child-of-parent, payment and approval with fiscal
 * printing. It also covers deletion, switching a document's currency and back, and editing lines.
 * Each test builds a Db, a fresh session seeded with goods, a warehouse, document definitions,
 * contractors and payment methods. It stores starting documents with Db.Doc and sends request
 * bodies built by Dok and Line through Db.Insert or Db.Call. Batch results come back as an
 * OperationStatus whose message starts with the Done totals and whose InsertedIds are read back
 * through Db.Stored.
 */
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

namespace enova365.DalviVio.Tests;

public class DocumentTests
{
    /// <summary>A warehouse, two goods, definitions FV (corrected by KFV), ZO (copied into children), fiscal PA,
    /// two contractors, a country outside the EU, two payment methods and the document feature Kanal.</summary>
    private sealed class Db
    {
        /// <summary>
        /// Every Db opens its own session, so tests share no rows.
        /// </summary>
        public readonly Session S = TestHost.NewSession();
        public readonly HandelModule Hm;
        public readonly Towar T1, T2;
        public readonly DefDokHandlowego FV, KFV, ZO;
        public readonly Kontrahent Abc, Xyz;
        public readonly SposobZaplaty Przelew;

        /// <summary>
        /// Rows are added after the rows they refer to: the unit and VAT rate come before the
        /// goods, and KFV comes before FV, which names it as its correction definition. T2 has
        /// EdycjaNazwy set, which is why only T2 takes the pelna_nazwa sent in the insert test.
        /// </summary>
        public Db()
        {
            Hm = HandelModule.GetInstance(S);
            var tm = TowaryModule.GetInstance(S);
            var szt = S.Add(tm.Jednostki, new Jednostka { Kod = "szt" });
            var vat = S.Add(tm.DefinicjeStawekVat, new DefinicjaStawkiVat { Kod = "23" });
            T1 = S.Add(tm.Towary, new Towar { Kod = "T1", Nazwa = "Stół", Jednostka = szt, DefinicjaStawki = vat, OstatniaCenaZakupu = new CenaTowaru { Netto = new DoubleCy(40m) } });
            T2 = S.Add(tm.Towary, new Towar { Kod = "T2", Nazwa = "Krzesło", Jednostka = szt, DefinicjaStawki = vat, EdycjaNazwy = true });
            S.Add(Hm.Magazyny.Magazyny, new Magazyn { Nazwa = "Firma" });
            KFV = S.Add(Hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "KFV" });
            FV = S.Add(Hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "FV", DefinicjaKorekty = KFV });
            // ZO gets a copy-relation definition, which the tests use to link a ZO to a child
            // through RelacjaHandlowa.Kopiowania.
            ZO = S.Add(Hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "ZO", RelacjaKopiowaniaDefinicja = S.Add(Hm.DefRelacjiHandlowych, new DefRelacjiHandlowej()) });
            // PA is the fiscal definition that the printing test approves.
            S.Add(Hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "PA", Fiskalizowany = true });
            (Abc, Xyz) = (new Kontrahent { Kod = "ABC", NIP = "5260001246" }, new Kontrahent { Kod = "XYZ", NIP = "7770001122" });
            Abc.Adres.Miejscowosc = "Poznań";
            Xyz.Adres.Miejscowosc = "Kraków";
            S.Add(CRMModule.GetInstance(S).Kontrahenci, Abc);
            S.Add(CRMModule.GetInstance(S).Kontrahenci, Xyz);
            // US is the only country added, and UE is not set on it, so an address with it makes a
            // party Zagraniczny.
            S.Add(CoreModule.GetInstance(S).KrajeTbl, new KrajTbl { Kod2 = "US" });
            S.Add(KasaModule.GetInstance(S).SposobyZaplaty, new SposobZaplaty { Nazwa = "Gotówka" });
            Przelew = S.Add(KasaModule.GetInstance(S).SposobyZaplaty, new SposobZaplaty { Nazwa = "Przelew" });
            // This is the string feature on DokHandlowe that the Kanal helper and the filter tests
            // use.
            Feature("DokHandlowe", "Kanal", FeatureTypeNumber.STRING);
        }

        /// <summary>A stored document (FV of ABC on 2024-01-10 unless given) with lines T1 2 x 100 and T2 1 x 50 less 10%.</summary>
        public DokumentHandlowy Doc(DefDokHandlowego def = null, string data = "2024-01-10", Kontrahent kh = null, Kontrahent odb = null, bool approved = false)
        {
            // Without kh the contractor is Abc, and without odb the receiver is the contractor.
            // The one date string is parsed for both the document date and the operation date.
            kh ??= Abc;
            var d = new DokumentHandlowy { Definicja = def ?? FV, Magazyn = Hm.Magazyny.Magazyny.WgNazwa["Firma"], Data = Date.Parse(data), DataOperacji = Date.Parse(data) };
            Hm.DokHandlowe.AddRow(d);
            (d.Kontrahent, d.Odbiorca) = (kh, odb ?? kh);
            // The lines come to 2 x 100 = 200 and 50 less 10% = 45, so 245 in all. This is the
            // value the read test expects for wartosc and the restore test expects for BruttoCy.
            foreach (var (t, ilosc, cena, rabat) in new[] { (T1, 2.0, 100.0, 0m), (T2, 1.0, 50.0, 0.1m) })
            {
                var p = new PozycjaDokHandlowego(d);
                Hm.PozycjeDokHan.AddRow(p);
                (p.Towar, p.Ilosc, p.Cena, p.Rabat) = (t, new Quantity(ilosc, "szt"), new DoubleCy(cena, "PLN"), new Percent(rabat));
            }
            // The state is set only after both lines are in, so an approved document already
            // carries its lines when the session is saved.
            d.Stan = approved ? StanDokumentuHandlowego.Zatwierdzony : StanDokumentuHandlowego.Bufor;
            S.Save();
            return d;
        }

        public void Feature(string table, string name, FeatureTypeNumber type) =>
            S.Add(BusinessModule.GetInstance(S).FeatureDefs, new FeatureDefinition { Name = name, TableName = table, TypeNumber = type });

        /// <summary>
        /// TestHost.Body serializes the body. Every batch and delete call goes through here and
        /// reads an OperationStatus.
        /// </summary>
        public OperationStatus Call(string method, object body) => TestHost.Service(S).Call<OperationStatus>(method, TestHost.Body(body));

        /// <summary>
        /// Looks up a stored document by ID, for example each entry of InsertedIds.
        /// </summary>
        public DokumentHandlowy Stored(int id) => Hm.DokHandlowe[id];

        /// <summary>A body document: FV in "Firma" on 2024-05-06 with two lines, fields replaced or added as given.</summary>
        public Dictionary<string, object> Dok(params (string k, object v)[] more) => With(new Dictionary<string, object>
        {
            ["definicja_symbol"] = "FV", ["magazyn_nazwa"] = "Firma", ["data"] = "2024-05-06", ["pozycje"] = new[] { Line(T1, 1, 10), Line(T2, 2, 20) },
        }, more);

        /// <summary>
        /// Sends all given body documents as one InsertUpdateDokHandlowe batch.
        /// </summary>
        public OperationStatus Insert(params object[] docs) => Call("InsertUpdateDokHandlowe", docs);
    }

    /// <summary>A body line of the goods, with more fields if given.</summary>
    private static Dictionary<string, object> Line(Towar t, double ilosc, double cena, params (string k, object v)[] more) =>
        With(new Dictionary<string, object> { ["towar"] = new { id = t.ID }, ["ilosc"] = ilosc, ["cena"] = cena }, more);

    /// <summary>
    /// Writes each pair into the dictionary, replacing a default under the same key, and returns
    /// that same dictionary, so the caller's pairs override the Dok and Line defaults. A null value
    /// is kept as a key with null, which the validation test uses for magazyn_nazwa.
    /// </summary>
    private static Dictionary<string, object> With(Dictionary<string, object> d, (string k, object v)[] more)
    {
        foreach (var (k, v) in more) d[k] = v;
        return d;
    }

    /// <summary>
    /// Gives goods code and quantity of each line in the document's line order, so whole line sets
    /// can be compared.
    /// </summary>
    private static (string, double)[] Lines(DokumentHandlowy d) => d.Pozycje.Select(p => (p.Towar.Kod, p.Ilosc.Value)).ToArray();

    /// <summary>
    /// A one-entry features array that sets Kanal with should_set true.
    /// </summary>
    private static object[] Kanal(string value) => new object[] { new { name = "Kanal", should_set = true, value } };

    /// <summary>
    /// Summary prefix. The counts that follow read as all/added/updated/errors, for example
    /// 5/5/0/0.
    /// </summary>
    private const string Done = "Zakończono dodawanie/aktualizację dokumentów. Razem/Dodano/Zaktualizowano/Błędy: ";

    [Fact]
    public void GetDokHandlowe_FiltersSortsPagesAndCounts()
    {
        var db = new Db();
        db.Doc();
        var b = db.Doc(db.FV, "2024-02-10", db.Xyz, db.Abc);
        var c = db.Doc(db.ZO, "2024-03-01", db.Xyz);
        c.Features["Kanal"] = "www";
        b.MagazynDo = b.Magazyn;
        var service = TestHost.Service(db.S);
        ApiListWithCount<ApiDokumentHandlowy> Get(object parameters) => service.Call<ApiListWithCount<ApiDokumentHandlowy>>("GetDokHandlowe", TestHost.Body(parameters));

        // Two FV documents match, so count is 2. take 1 returns b, the later-dated and later-added
        // one, so newer documents come first. The default output includes both lines.
        var page = Get(new object[] { new { property = "definicja_symbol", relation = "=", value = "FV" }, new { property = "take", value = 1 } });
        // A value with % and no relation matches the contractor-data address. Only Xyz's documents
        // b and c are in Kraków, and they come back c then b. with_positions 0 leaves their line
        // arrays empty.
        var byAddress = Get(new object[] { new { property = "dane_kontrahenta_adres", value = "%Kraków%" }, new { property = "with_positions", value = 0 } });
        // features.Kanal filters by the feature. with_features, sent with no value, makes the
        // response carry the features.
        var byFeature = Get(new object[] { new { property = "features.Kanal", relation = "=", value = "www" }, new { property = "with_features" } });
        // Only b has a target warehouse, and the lowercase value with is_clear_value still matches
        // its Firma.
        var byTarget = Get(new[] { new { property = "magazyn_do_nazwa", relation = "=", value = "firma", is_clear_value = true } });

        Assert.Equal(2, page.count);
        var one = Assert.Single(page.list);
        Assert.Equal((b.ID, db.Xyz.ID, db.Abc.ID, 2), (one.id.Value, one.kontrahent.id.Value, one.odbiorca.id.Value, one.pozycje.Length));
        Assert.Equal(new int?[] { c.ID, b.ID }, byAddress.list.Select(d => d.id));
        Assert.All(byAddress.list, d => Assert.Empty(d.pozycje));
        Assert.Equal("www", Assert.Single(Assert.Single(byFeature.list).features).value);
        Assert.Equal(b.ID, Assert.Single(byTarget.list).id);
    }

    [Fact]
    public void GetDokumentHandlowy_GivesLinesRelationsPaymentsMarginsFeatures()
    {
        var db = new Db();
        var a = db.Doc(db.ZO, approved: true);
        a.Features["Kanal"] = "www";
        // The receivable covers the whole 245 and is fully settled. The read reports it as settled
        // in full, with the due date as yyyy-MM-dd text.
        db.S.Add(KasaModule.GetInstance(db.S).Platnosci, new Naleznosc(a) { Kwota = 245m, SposobZaplaty = db.Przelew, Termin = new Date(2024, 1, 24), Rozliczono = 245m });
        var child = db.Doc(data: "2024-01-11");
        // The copy relation makes child a subordinate of a.
        db.S.Add(db.Hm.RelacjeHandlowe, new RelacjaHandlowa.Kopiowania(db.ZO.RelacjaKopiowaniaDefinicja, a, child));

        var d = TestHost.Service(db.S).Call<ApiDokumentHandlowy>("GetDokumentHandlowy", a.ID.ToString());

        // Line prices come back as plain numbers, the 10% discount comes back as 10 rather than
        // 0.1, and stan 1 is the approved state.
        Assert.Equal(new[] { 100.0, 50.0 }, d.pozycje.Select(p => p.cena));
        Assert.Equal(10, d.pozycje[1].rabat);
        Assert.Equal((245m, 1), (d.wartosc, d.stan.Value));
        Assert.Equal(db.Przelew.ID, d.sposob_zaplaty_id);
        Assert.Equal((245m, true, "2024-01-24"), (d.w_platnosci_rozliczono, d.w_platnosci_czy_stan_rozliczenia_calkowicie, d.w_platnosci_termin_data));
        Assert.Equal((165m, 170m), (d.w_marza, d.w_marza_magazynu));
        Assert.Equal(child.ID, Assert.Single(d.podrzedne).id);
        Assert.Equal("www", Assert.Single(d.features).value);
    }
    [Fact]
    public void InsertUpdateDokHandlowe_AddsDocuments()
    {
        var db = new Db();

        // All five bodies are added (5/5/0/0). They are: a contractor found by a NIP written with
        // dashes; an unknown NIP with name and code, which creates a contractor; explicit ids for
        // contractor and receiver; a name only; and id 999, which matches nothing and is added
        // rather than failing.
        var status = db.Insert(
            db.Dok(("kontrahent", new { nip = "526-000-12-46" }), ("waluta", "EUR"), ("obcy_numer", "ZEW/1"), ("opis", "a\nb\r\nc"), ("note", "x\ny"), ("rabat", 5),
                ("dane_kontrahenta", new { adres = new { kod_kraju = "US" } }), ("features", Kanal("www")),
                ("pozycje", new[] { Line(db.T1, 2, 100, ("rabat", 10), ("pelna_nazwa", "Inny")), Line(db.T2, 1, 50, ("kwota_rabatu", 5), ("pelna_nazwa", "Krzesło dębowe")) })),
            db.Dok(("kontrahent", new { nip = "111-222-33-44", nazwa = "Nowy", kod = "NOWY" })),
            db.Dok(("kontrahent", new { id = db.Xyz.ID }), ("odbiorca", new { id = db.Abc.ID }), ("data_operacji", "2024-05-01")),
            db.Dok(("kontrahent", new { nazwa = "Jan" })),
            db.Dok(("id", 999)));

        Assert.Equal(Done + "5/5/0/0.", status.Msg);
        var docs = status.InsertedIds.Select(db.Stored).ToArray();
        var d1 = docs[0];
        // The receiver defaults to the contractor, EUR becomes the document currency, and
        // obcy_numer lands in Obcy.Numer.
        Assert.Equal((db.Abc, db.Abc, "EUR", "ZEW/1"), (d1.Kontrahent, d1.Odbiorca, d1.BruttoCy.Symbol, d1.Obcy.Numer));
        // data_operacji is not sent, so the operation date equals the document date.
        Assert.Equal("2024-05-06 2024-05-06", $"{d1.Data} {d1.DataOperacji}");
        // Line breaks in opis become \r\n whatever form was sent, breaks in the note become <BR>,
        // and a document rabat of 5 means 5%.
        Assert.Equal(("a\r\nb\r\nc", "x<BR>y", new Percent(0.05m), (object)"www"), (d1.Opis, d1.Note, d1.Rabat, d1.Features["Kanal"]));
        // The US address in dane_kontrahenta makes both the contractor data and the receiver data
        // Zagraniczny.
        Assert.Equal((RodzajPodmiotu.Zagraniczny, RodzajPodmiotu.Zagraniczny), (d1.DaneKontrahenta.RodzajPodmiotu, d1.DaneOdbiorcy.RodzajPodmiotu));
        var p = d1.Pozycje.ToArray();
        // Line rabat 10 is stored as 10%. T1 keeps its own name despite the pelna_nazwa sent,
        // because its name is not editable.
        Assert.Equal((new Quantity(2.0, "szt"), new Percent(0.1m), "Stół"), (p[0].Ilosc, p[0].Rabat, p[0].PełnaNazwa));
        // kwota_rabatu 5 on a price of 50 gives 45 after the discount.
        Assert.Equal((new DoubleCy(45.0, "PLN"), "Krzesło dębowe"), (p[1].CenaBruttoPoRabacie, p[1].PełnaNazwa));
        // The new contractor's NIP is stored as digits only.
        Assert.Equal(("1112223344", "Nowy"), (docs[1].Kontrahent.NIP, docs[1].Kontrahent.Nazwa));
        Assert.Equal((db.Xyz, db.Abc, new Date(2024, 5, 1)), (docs[2].Kontrahent, docs[2].Odbiorca, docs[2].DataOperacji));
        // A body that gives only a name gets the incidental contractor.
        Assert.Equal(Kontrahent.KodIncydentalny, docs[3].Kontrahent.Kod);
        Assert.All(docs, d => Assert.Equal(2, d.Pozycje.Count()));
    }

    [Fact]
    public void InsertUpdateDokHandlowe_UpdatesByGuidAndId_DeletingLinesNotSent()
    {
        var db = new Db();
        var a = db.Doc();
        var b = db.Doc();
        var kept = a.Pozycje.First();

        // a is matched by guid and b by id. For a, the first line keeps its id and takes quantity
        // 5, T2 x 3 is new, and a's original T2 line, not sent, is deleted. b is sent the default
        // Dok lines, which replace its own.
        var status = db.Insert(
            db.Dok(("guid", a.Guid.ToString()), ("kontrahent", new { id = db.Xyz.ID }), ("pozycje", new[] { Line(db.T1, 5, 100, ("id", kept.ID)), Line(db.T2, 3, 30) })),
            db.Dok(("id", b.ID), ("waluta", "EUR"), ("opis", "zmieniony")));

        Assert.Equal(Done + "2/0/2/0.", status.Msg);
        // The kept line is the same row object, so an update by id edits the line rather than
        // recreating it.
        Assert.Equal((db.Xyz, kept), (a.Kontrahent, a.Pozycje.First()));
        Assert.Equal(new[] { ("T1", 5.0), ("T2", 3.0) }, Lines(a));
        // The currency stays PLN on an update although EUR was sent, while opis does change.
        Assert.Equal(("PLN", "zmieniony"), (b.BruttoCy.Symbol, b.Opis));
        Assert.Equal(new[] { ("T1", 1.0), ("T2", 2.0) }, Lines(b));
    }

    [Fact]
    public void InsertUpdateDokHandlowe_ApprovedDocument_GetsOnlyStateNoteFeatures()
    {
        var db = new Db();
        var a = db.Doc(approved: true);

        // On an approved document the note and features are applied, but opis and lines are not.
        // stan 2 leaves it approved, and the message says it is approved, yet the item still
        // counts as updated.
        var status = db.Insert(db.Dok(("id", a.ID), ("stan", 2), ("note", "n1\nn2"), ("opis", "zmieniony"), ("features", Kanal("x"))));

        Assert.StartsWith(Done + "1/0/1/0.", status.Msg);
        Assert.Contains("jest zatwierdzony", status.Msg);
        Assert.Equal((StanDokumentuHandlowego.Zatwierdzony, "n1<BR>n2", "", (object)"x"), (a.Stan, a.Note, a.Opis, a.Features["Kanal"]));
        Assert.Equal(new[] { ("T1", 2.0), ("T2", 1.0) }, Lines(a));

        // stan 0 moves the approved document back to the buffer.
        db.Insert(db.Dok(("id", a.ID), ("stan", 0)));

        Assert.Equal(StanDokumentuHandlowego.Bufor, a.Stan);
    }

    [Fact]
    public void InsertUpdateDokHandlowe_Correction()
    {
        var db = new Db();
        var a = db.Doc(approved: true);
        var bufor = db.Doc();
        var t3 = db.S.Add(TowaryModule.GetInstance(db.S).Towary, new Towar { Kod = "T3" });
        (string, object) Kfv = ("definicja_symbol", "KFV"), K = ("korekta", true);

        // The three KFV corrections are: one of approved a, changing T1 to 1; one of the buffered
        // document, rejected as not approved; and one of a with T3, which a has no line for, also
        // rejected.
        var status = db.Insert(
            db.Dok(Kfv, K, ("dokument_korygowany_id", a.ID), ("data", "2024-01-05"), ("pozycje", new[] { Line(db.T1, 1, 100) })),
            db.Dok(Kfv, K, ("dokument_korygowany_id", bufor.ID)),
            db.Dok(Kfv, K, ("dokument_korygowany_id", a.ID), ("pozycje", new[] { Line(t3, 1, 100) })));

        Assert.StartsWith(Done + "3/1/0/2.", status.Msg);
        Assert.Contains($"Dokument korygowany '{bufor}' nie jest zatwierdzony.", status.Msg);
        Assert.Contains("powiązanej z towarem 'T3'", status.Msg);
        var k = db.Stored(Assert.Single(status.InsertedIds));
        // The correction takes the corrected document's date for both dates and ignores the date
        // sent.
        Assert.Equal((a, db.KFV, new Date(2024, 1, 10), new Date(2024, 1, 10)), (k.DokumentKorygowany, k.Definicja, k.Data, k.DataOperacji));
        // a's lines are copied and the sent line changes T1 from 2 to 1, while T2, which is not
        // sent, keeps 1.
        Assert.Equal(new[] { ("T1", 1.0), ("T2", 1.0) }, Lines(k));
        // The correction becomes a's subordinate. It is the only document marked Korekta, so the
        // failed items saved nothing.
        Assert.Equal(new[] { k }, a.Podrzędne);
        Assert.Single(db.Hm.DokHandlowe, d => d.Korekta);
    }

    [Fact]
    public void InsertUpdateDokHandlowe_ChildOfAnApprovedParent()
    {
        var db = new Db();
        var zo = db.Doc(db.ZO, approved: true);
        var open = db.Doc(db.ZO);
        var fv = db.Doc(data: "2024-01-12");

        // A new child of the approved ZO gets the default FV definition, the parent's lines and
        // then the sent line. The existing fv, given a parent, is linked, but its opis and lines
        // are left alone. An unapproved parent is an error.
        var status = db.Insert(
            db.Dok(("dokument_nadrzedny_id", zo.ID), ("pozycje", new[] { Line(db.T2, 4, 20) })),
            db.Dok(("id", fv.ID), ("dokument_nadrzedny_id", zo.ID), ("opis", "pominięty")),
            db.Dok(("dokument_nadrzedny_id", open.ID)));

        Assert.StartsWith(Done + "3/1/1/1.", status.Msg);
        Assert.Contains($"Dokument nadrzędny '{open}' nie jest zatwierdzony.", status.Msg);
        var child = db.Stored(status.InsertedIds[0]);
        Assert.Equal(db.FV, child.Definicja);
        Assert.Equal(new[] { ("T1", 2.0), ("T2", 1.0), ("T2", 4.0) }, Lines(child));
        // zo's subordinates are the new child and then fv.
        Assert.Equal(new[] { child, fv }, zo.Podrzędne);
        Assert.Equal(("", 2), (fv.Opis, fv.Pozycje.Count()));
    }

    [Fact]
    public void InsertUpdateDokHandlowe_PaymentMethod_ZeroValueOnlyLogged()
    {
        var db = new Db();
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Points the add-on's log folder at an empty temp folder, so the one file found afterwards
        // is the log this call wrote.
        _configDalviVio.SetValue(db.S, _configDalviVio.prefix + "LogiDirPath", folder, AttributeType.String);

        // A payment method with value 50 creates one payment of 50. With value 0 the document is
        // still added, but it gets no payment, only a log line.
        var status = db.Insert(db.Dok(("sposob_zaplaty_id", db.Przelew.ID), ("wartosc", 50)), db.Dok(("sposob_zaplaty_id", db.Przelew.ID), ("wartosc", 0)));

        Assert.Equal(Done + "2/2/0/0.", status.Msg);
        var platnosc = Assert.Single(db.Stored(status.InsertedIds[0]).Platnosci);
        Assert.Equal((new Currency(50m), db.Przelew), (platnosc.Kwota, platnosc.SposobZaplaty));
        // The read gives the method back as sposob_zaplaty_id.
        Assert.Equal(db.Przelew.ID, TestHost.Service(db.S).Call<ApiDokumentHandlowy>("GetDokumentHandlowy", status.InsertedIds[0].ToString()).sposob_zaplaty_id);
        var zero = db.Stored(status.InsertedIds[1]);
        Assert.Empty(zero.Platnosci);
        // Single fails if the call wrote no log file or more than one.
        Assert.Contains($"Dokument '{zero}' ma zerową wartość.", File.ReadAllText(Directory.GetFiles(folder).Single()));
    }

    [Fact]
    public void InsertUpdateDokHandlowe_ApprovesAndPrintsOnlyOnce()
    {
        var db = new Db();
        db.S.Add(db.Hm.DrukarkiFiskalne, new DrukarkaFiskalna { Nazwa = "Kasa1" });
        (string, object) Pa = ("definicja_symbol", "PA"), Approve = ("stan", 1);

        // Both PA bodies are approved. With printer Kasa1 the receipt prints. With the unknown
        // printer Brak the document is stored and approved but not printed, and it counts as an
        // error while still appearing in InsertedIds.
        var status = db.Insert(db.Dok(Pa, Approve, ("nazwa_drukarki_fiskalnej", "Kasa1")), db.Dok(Pa, Approve, ("nazwa_drukarki_fiskalnej", "Brak")));

        Assert.StartsWith(Done + "2/1/0/1.", status.Msg);
        Assert.Contains("drukarki fiskalnej o nazwie 'Brak'", status.Msg);
        var (a, b) = (db.Stored(status.InsertedIds[0]), db.Stored(status.InsertedIds[1]));
        Assert.Equal((StanDokumentuHandlowego.Zatwierdzony, true), (a.Stan, a.ParagonZostałWydrukowany));
        Assert.Equal((StanDokumentuHandlowego.Zatwierdzony, false), (b.Stan, b.ParagonZostałWydrukowany));

        // Back to the buffer and approved again: the receipt is printed already, so no printer is looked up.
        db.Insert(db.Dok(("id", a.ID), ("stan", 0)));
        Assert.Equal(StanDokumentuHandlowego.Bufor, a.Stan);
        status = db.Insert(db.Dok(Pa, ("id", a.ID), Approve, ("nazwa_drukarki_fiskalnej", "Brak")));

        Assert.Equal(Done + "1/0/1/0.", status.Msg);
        Assert.Equal(StanDokumentuHandlowego.Zatwierdzony, a.Stan);
    }

    [Fact]
    public void InsertUpdateDokHandlowe_ValidationMessages_PerDocumentErrors()
    {
        var db = new Db();
        var service = TestHost.Service(db.S);
        // Sends one document and returns the message of the thrown exception. These required-field
        // checks reject the whole call rather than a single item.
        string Error(params (string, object)[] f) => Assert.ThrowsAny<Exception>(() => service.Call<OperationStatus>("InsertUpdateDokHandlowe", TestHost.Body(new[] { db.Dok(f) }))).Message;

        Assert.Equal("Pole '*.definicja_symbol' jest wymagane.", Error(("definicja_symbol", "")));
        Assert.Equal("Pole '*.magazyn_nazwa' jest wymagane.", Error(("magazyn_nazwa", null)));
        Assert.Equal("Pole '*.data' jest wymagane.", Error(("data", "")));
        // A line's goods must be given by id, so a code alone fails with the field path
        // *.pozycje.*.towar.id.
        Assert.Equal("Pole '*.pozycje.*.towar.id' jest wymagane.", Error(("pozycje", new[] { new { towar = new { kod = "T1" } } })));
        Assert.Equal("Pole '*.dokument_korygowany_id' jest wymagane, jeśli zaznaczono pole 'korekta'.", Error(("korekta", true)));

        // An unknown definition and an unknown warehouse fail only their own items, so the third,
        // valid body is added and the session holds one document.
        var status = db.Insert(db.Dok(("definicja_symbol", "XX")), db.Dok(("magazyn_nazwa", "Brak")), db.Dok());

        Assert.StartsWith(Done + "3/1/0/2.", status.Msg);
        Assert.Contains("Nieznaleziona definicja dokumentu: 'XX'.", status.Msg);
        Assert.Contains("Nieznaleziony magazyn: 'Brak'.", status.Msg);
        Assert.Single(db.Hm.DokHandlowe);
    }

    [Fact]
    public void DeleteDokHandlowe_ReportsUnknownAndApproved()
    {
        var db = new Db();
        var a = db.Doc();
        var approved = db.Doc(db.ZO, approved: true);
        // approved becomes the parent of a through a copy relation.
        db.S.Add(db.Hm.RelacjeHandlowe, new RelacjaHandlowa.Kopiowania(db.ZO.RelacjaKopiowaniaDefinicja, approved, a));

        // a is deleted, approved is found but refused, and 999 is not found.
        var status = db.Call("DeleteDokHandlowe", new[] { a.ID, approved.ID, 999 });

        Assert.StartsWith("Zakończono usuwanie dokumentów. Razem/Usunięto/Błędy: 3/1/2.", status.Msg);
        Assert.Contains($"ID '{approved.ID}' został znaleziony, ale jest zatwierdzony", status.Msg);
        Assert.Contains("Dokument o ID '999' nie został znaleziony.", status.Msg);
        Assert.Equal(new[] { approved }, db.Hm.DokHandlowe);
        // Deleting the child also removes its relation, so the parent reads back with no
        // subordinates.
        Assert.Empty(TestHost.Service(db.S).Call<ApiDokumentHandlowy>("GetDokumentHandlowy", approved.ID.ToString()).podrzedne);
    }

    [Fact]
    public void UpdateDokumentHandlowyWaluta_AndSetPozycjeDokHanCenaFromFeature_RoundTrip()
    {
        var db = new Db();
        db.Feature("PozycjeDokHan", "CenaPLN", FeatureTypeNumber.DOUBLECY);
        var a = db.Doc();
        var service = TestHost.Service(db.S);
        // Lists each line as its price, a slash, and its CenaPLN feature value.
        string Prices() => string.Join(" ", a.Pozycje.Select(p => $"{p.Cena}/{p.Features.GetDoubleCy("CenaPLN")}"));

        // Switching to EUR zeroes the line prices in EUR and keeps each old PLN price, 100 and 50,
        // in the line's CenaPLN feature.
        var changed = service.Call<OperationStatus>("UpdateDokumentHandlowyWaluta", $"{{\"id\": {a.ID}, \"waluta\": \"EUR\", \"cena_feature_name\": \"CenaPLN\"}}");

        Assert.Equal("Waluta dokumentu została zmieniona.", changed.Msg);
        Assert.Equal("EUR", a.BruttoCy.Symbol);
        Assert.Equal("0,00 EUR/100,00 PLN 0,00 EUR/50,00 PLN", Prices());

        // Restoring puts the saved PLN prices back and clears the feature to 0, so the document
        // total returns to 245 PLN.
        var restored = service.Call<OperationStatus>("SetPozycjeDokHanCenaFromFeature", $"{{\"dokument_id\": {a.ID}, \"cena_feature_name\": \"CenaPLN\"}}");

        Assert.Equal("Cena na pozycjach dokumentu została przywrócona.", restored.Msg);
        Assert.Equal(("PLN", 245m), (a.BruttoCy.Symbol, a.BruttoCy.Value));
        Assert.Equal("100,00 PLN/0,00 PLN 50,00 PLN/0,00 PLN", Prices());
        // An unknown document id gives Status false instead of throwing.
        Assert.False(service.Call<OperationStatus>("UpdateDokumentHandlowyWaluta", "{\"id\": 999, \"waluta\": \"EUR\", \"cena_feature_name\": \"CenaPLN\"}").Status);
        Assert.False(service.Call<OperationStatus>("SetPozycjeDokHanCenaFromFeature", "{\"dokument_id\": 999, \"cena_feature_name\": \"CenaPLN\"}").Status);
    }

    [Fact]
    public void InsertUpdatePozycjeDokHan_AddsAndUpdatesLines()
    {
        var db = new Db();
        var a = db.Doc();
        var first = a.Pozycje.First();

        // Adds T2 x 3 to a, updates a's first line to T1 x 4 at 90 less 10%, and fails on document
        // 999 without stopping the other items.
        var status = db.Call("InsertUpdatePozycjeDokHan", new[]
        {
            Line(db.T2, 3, 20, ("dokument_id", a.ID)), Line(db.T1, 4, 90, ("dokument_id", a.ID), ("id", first.ID), ("rabat", 10)), Line(db.T1, 1, 1, ("dokument_id", 999)),
        });

        Assert.StartsWith("Zakończono dodawanie/aktualizację pozycji dokumentów. Razem/Dodano/Zaktualizowano/Błędy: 3/1/1/1.", status.Msg);
        Assert.Contains("Nie znaleziono dokumentu o ID '999'.", status.Msg);
        // The new line comes after a's two existing lines.
        Assert.Equal(new[] { ("T1", 4.0), ("T2", 1.0), ("T2", 3.0) }, Lines(a));
        // The added line's id comes first, then 0 for the update, and the failed item has no
        // entry.
        Assert.Equal(new[] { a.Pozycje.Last().ID, 0 }, status.InsertedIds);
        Assert.Equal((new DoubleCy(90.0, "PLN"), new Percent(0.1m)), (first.Cena, first.Rabat));
    }

    [Fact]
    public void DeletePozycjeDokHan_DeletesLines()
    {
        var db = new Db();
        var a = db.Doc();

        // One existing line and the unknown id 999: the line is deleted, 999 is reported, and a
        // keeps only its T2 line.
        var status = db.Call("DeletePozycjeDokHan", new[] { a.Pozycje.First().ID, 999 });

        Assert.StartsWith("Zakończono usuwanie pozycji dokumentów. Razem/Usunięto/Błędy: 2/1/1.", status.Msg);
        Assert.Contains("Pozycja dokumentu o ID '999' nie została znaleziona.", status.Msg);
        Assert.Equal(new[] { ("T2", 1.0) }, Lines(a));
    }
}
