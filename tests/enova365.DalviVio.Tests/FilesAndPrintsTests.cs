/*
 * Exercises the service's print, file, attachment and external-DLL calls against a fresh TestHost
 * session, one test per call. Each test seeds rows or files, calls a service method by name with a
 * JSON body, and checks the result. The result is a Base64 print, file text, an OperationStatus
 * message, or a Polish error message for bad input. Dokument builds a two-line sales invoice and
 * Plik writes a file into the database storage folder. ExternalActions holds the methods
 * InvokeExternalDllAction must find inside this same test assembly, which the test's settings list
 * as an allowed DLL.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using enova365.DalviVio.UI._config;
using enova365.DalviVio.UI.Models.Tools;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Config;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Towary;
using Soneta.Types;
using Xunit;

namespace enova365.DalviVio.Tests
{
    /// <summary>Called by InvokeExternalDllAction from this (loaded) test assembly.</summary>
    public class ExternalActions
    {
        /// <summary>
        /// Static target taking two converted arguments: with 41 and "Wynik" it returns "Wynik:
        /// 42", the exact text the invocation test expects.
        /// </summary>
        public static object Razem(int a, string b) => new { Msg = $"{b}: {a + 1}" };

        /// <summary>
        /// Instance method, so the invocation path must handle non-static members too; "Wynik"
        /// yields "WynikWynik".
        /// </summary>
        public object Powtorz(string b) => new { Msg = b + b };

        /// <summary>
        /// Takes a Session first; the caller sends null for it, and the test checks the database
        /// name in the message and the renamed warehouse to show the service's own session was
        /// passed. The result uses Message rather than Msg, yet the test reads all three methods
        /// through OperationStatus.Msg.
        /// </summary>
        public static object ZmienNazweMagazynu(Session session, int id, string nazwa)
        {
            var magazyn = MagazynyModule.GetInstance(session).Magazyny[id];
            magazyn.Nazwa = nazwa;
            return new { Message = $"Magazyn {id} w bazie {session.Database.Name}: {nazwa}" };
        }
    }

    public class FilesAndPrintsTests
    {
        /// <summary>
        /// Decodes a Base64 result as UTF-8 text; the prints here are text bodies, so asserts can
        /// search them.
        /// </summary>
        private static string Text(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

        /// <summary>
        /// Writes content under the database storage folder and returns the name relative to it,
        /// the form the service calls take. Only the storage folder itself is created, so a name
        /// with a subfolder needs that folder made first.
        /// </summary>
        private static string Plik(Session session, string name, string content)
        {
            Directory.CreateDirectory(session.Database.StorageFolder);
            File.WriteAllText(Path.Combine(session.Database.StorageFolder, name), content);
            return name;
        }

        /// <summary>
        /// Builds an FV sales invoice in warehouse MG with two lines, 2 x 10.5 = 21 and 3 x 4 = 12,
        /// so the print test can look for the gross total of 33.
        /// </summary>
        private static DokumentHandlowy Dokument(Session session)
        {
            var hm = HandelModule.GetInstance(session);
            var definicja = session.Add(hm.DefDokHandlowych, new DefDokHandlowego { Symbol = "FV", Nazwa = "Faktura", Kategoria = KategoriaHandlowa.Sprzedaż });
            var magazyn = session.Add(MagazynyModule.GetInstance(session).Magazyny, new Magazyn { Symbol = "MG", Nazwa = "Główny" });
            var dokument = session.Add(hm.DokHandlowe, new DokumentHandlowy { Definicja = definicja, Magazyn = magazyn, Data = new Date(2026, 3, 5) });
            session.Add(hm.PozycjeDokHan, new PozycjaDokHandlowego(dokument) { PełnaNazwa = "Kabel", Ilosc = new Quantity(2, "szt"), Cena = new DoubleCy(10.5m) });
            session.Add(hm.PozycjeDokHan, new PozycjaDokHandlowego(dokument) { PełnaNazwa = "Wtyk", Ilosc = new Quantity(3, "szt"), Cena = new DoubleCy(4m) });
            return dokument;
        }

        /// <summary>
        /// Serializes one print request; type is fixed at 0 and paramOryginal is always the
        /// negation of duplikat, so a request is either original or duplicate.
        /// </summary>
        private static string Wydruk(int id, int templateType, string file, bool duplikat, int kopie, bool rabat, bool wgCen, string culture) =>
            JsonConvert.SerializeObject(new { id, type = 0, templateType, templateFileName = file, paramDuplikat = duplikat, paramIloscKopii = kopie, paramOryginal = !duplikat, paramRabat = rabat, paramWgCen = wgCen, cultureInfo = culture });

        [Fact]
        public void GetDokumentHandlowyWydrukBase64_RendersTheDocumentWithItsPrintParameters()
        {
            using var session = TestHost.NewSession();
            var dokument = Dokument(session);
            var service = TestHost.Service(session);
            // Snapshot of the PDFs already in the temp folder, so the last assert can prove the
            // three renders leave no new PDF behind.
            var pdfs = Directory.GetFiles(Path.GetTempPath(), "*.pdf");

            // Three renders of the same document: the aspx template with default parameters, the
            // same template as a two-copy duplicate with discount, and a repx template in en-US.
            var aspx = Text(service.Call<string>("GetDokumentHandlowyWydrukBase64", Wydruk(dokument.ID, 0, "handel\\sprzedaz.aspx", false, 0, false, false, "pl-PL")));
            var kopia = Text(service.Call<string>("GetDokumentHandlowyWydrukBase64", Wydruk(dokument.ID, 0, "handel\\sprzedaz.aspx", true, 2, true, false, "pl-PL")));
            var repx = Text(service.Call<string>("GetDokumentHandlowyWydrukBase64", Wydruk(dokument.ID, 1, "Sprzedaz.repx", true, 0, false, true, "en-US")));

            Assert.StartsWith("PDF System handel\\sprzedaz.aspx ", aspx);
            Assert.Contains("FV/000001/2026", aspx);
            Assert.Contains("BruttoCy=33", aspx);
            Assert.Contains("ParametryWydrukuDokumentu: Duplikat=False IloscKopii=0 Oryginał=True Rabat=False", aspx);
            Assert.Contains("ParametryWydrukuDokumentu: Duplikat=True IloscKopii=2 Oryginał=False Rabat=True", kopia);
            Assert.NotEqual(aspx, kopia);
            // The repx render carries its parameters as MyParametryWydruku, which has WgCen but no
            // copy count, and the aspx parameter set must not appear in it.
            Assert.StartsWith("PDF System Sprzedaz.repx en-US", repx);
            Assert.Contains("MyParametryWydruku: Duplikat=True Rabat=False WgCen=True", repx);
            Assert.DoesNotContain("ParametryWydrukuDokumentu", repx);
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*.pdf").Except(pdfs));
        }

        [Fact]
        public void GetDokumentHandlowyWydrukByTemplateBase64_TakesTheParametersFromTheTemplateFile_AndReportsAnUnknownTemplate()
        {
            using var session = TestHost.NewSession();
            var dokument = Dokument(session);
            // Template 7 holds every print setting, so the by-template call needs only the
            // document ID and the template ID.
            Plik(session, "api-document-templates.xml", "[{\"id\": 7, \"name\": \"FV\", \"type\": \"PDF\", \"pdf_type\": 1, \"pdf_template_file_name\": \"Sprzedaz.repx\", \"pdf_param_duplikat\": true, " +
                "\"pdf_param_ilosc_kopii\": 0, \"pdf_param_oryginal\": true, \"pdf_param_rabat\": true, \"pdf_param_wg_cen\": false, \"pdf_culture_info\": \"en-US\"}]");
            var service = TestHost.Service(session);

            var wydruk = service.Call<string>("GetDokumentHandlowyWydrukByTemplateBase64", $"{{\"id\": {dokument.ID}, \"template_id\": 7}}");

            // Template 7's fields map onto the direct call's arguments (type 1, Sprzedaz.repx,
            // duplicate, no copies, discount, no WgCen, en-US), so both calls must return
            // identical Base64.
            Assert.Equal(service.Call<string>("GetDokumentHandlowyWydrukBase64", Wydruk(dokument.ID, 1, "Sprzedaz.repx", true, 0, true, false, "en-US")), wydruk);
            Assert.Contains("MyParametryWydruku: Duplikat=True Rabat=True WgCen=False", Text(wydruk));
            // ID 9 is not in the template file and must raise an error naming that ID.
            var e = Assert.ThrowsAny<Exception>(() => service.Call<string>("GetDokumentHandlowyWydrukByTemplateBase64", $"{{\"id\": {dokument.ID}, \"template_id\": 9}}"));
            Assert.Equal("Nie znaleziono szablonu o ID '9'.", e.Message);
        }

        [Fact]
        public void GetPlik_GivesAFileAsTextOrBase64_AndAMissingFileIsAnError()
        {
            using var session = TestHost.NewSession();
            // Plik creates only the storage folder, so the subfolder is made here.
            Directory.CreateDirectory(Path.Combine(session.Database.StorageFolder, "pridarex"));
            Plik(session, "pridarex/example.json", "{\"zażółć\": 1}");
            var service = TestHost.Service(session);

            // The Polish letters show that text mode returns the content as written and Base64
            // mode encodes the same UTF-8 bytes.
            Assert.Equal("{\"zażółć\": 1}", service.Call<string>("GetPlik", "{\"path\": \"pridarex/example.json\", \"asBase64\": false}"));
            Assert.Equal("{\"zażółć\": 1}", Text(service.Call<string>("GetPlik", "{\"path\": \"pridarex/example.json\", \"asBase64\": true}")));
            // A missing file must surface as an error whose message names the file.
            Assert.Contains("missing.json", Assert.ThrowsAny<Exception>(() => service.Call<string>("GetPlik", "{\"path\": \"pridarex/missing.json\", \"asBase64\": false}")).Message);
        }

        [Fact]
        public void InsertAttachment_AddsItToTheRow_AndRefusesEmptyDataUnknownTableAndMissingObject()
        {
            using var session = TestHost.NewSession();
            var magazyn = session.Add(MagazynyModule.GetInstance(session).Magazyny, new Magazyn { Symbol = "MG", Nazwa = "Główny" });
            var service = TestHost.Service(session);
            // Sends one InsertAttachment request for a.txt to the given table and row, and returns
            // the status message.
            string Insert(string table, int id, string data) =>
                service.Call<OperationStatus>("InsertAttachment", JsonConvert.SerializeObject(new { tableName = table, id, fileName = "a.txt", rawDataBase64 = data })).Msg;
            var data = Convert.ToBase64String(Encoding.UTF8.GetBytes("treść"));

            Assert.Equal("Załącznik 'a.txt' został dodany do obiektu 'Główny'.", Insert("Magazyny", magazyn.ID, data));

            // Exactly one attachment, saved with an ID, hung on the warehouse row, typed External,
            // holding the decoded bytes.
            var attachment = Assert.Single(BusinessModule.GetInstance(session).Attachments);
            Assert.True(attachment.ID > 0);
            Assert.Same(magazyn, attachment.Parent);
            Assert.Equal(("a.txt", AttachmentType.External, "treść"), (attachment.Name, attachment.Type, Encoding.UTF8.GetString(attachment.RawData)));
            // Empty data, an unknown table and an unknown ID each throw; the final Single proves
            // none of them added a row.
            Assert.Equal("Pole 'rawDataBase64' jest wymagane.", Assert.ThrowsAny<Exception>(() => Insert("Magazyny", magazyn.ID, "")).Message);
            Assert.Equal("Nie znaleziono tabeli o nazwie 'Brak'.", Assert.ThrowsAny<Exception>(() => Insert("Brak", magazyn.ID, data)).Message);
            Assert.StartsWith("Nie znaleziono obiektu o ID '99' w tabeli o nazwie 'Magazyny'", Assert.ThrowsAny<Exception>(() => Insert("Magazyny", 99, data)).Message);
            Assert.Single(BusinessModule.GetInstance(session).Attachments);
        }

        [Fact]
        public void GetAttachment_ReadsItByObjectAndFileName_AsTextOrBase64()
        {
            using var session = TestHost.NewSession();
            var dokument = Dokument(session);
            var bm = BusinessModule.GetInstance(session);
            // The attachment joins its table before Name and RawData are set, then the session is
            // saved, so the service reads a stored row.
            var attachment = new Attachment(dokument, AttachmentType.External);
            bm.Attachments.AddRow(attachment);
            attachment.Name = "opis.txt";
            attachment.RawData = Encoding.UTF8.GetBytes("Zamówienie pilne");
            session.Save();
            var service = TestHost.Service(session);
            string Get(string file, bool asBase64) => service.Call<string>("GetAttachment", JsonConvert.SerializeObject(new { tableName = "DokHandlowe", id = dokument.ID, fileName = file, asBase64 }));

            Assert.Equal("Zamówienie pilne", Get("opis.txt", false));
            Assert.Equal(Convert.ToBase64String(attachment.RawData), Get("opis.txt", true));
            // The not-found message names the parent object by its document number.
            Assert.Equal("Nie znaleziono załącznika o nazwie 'inny.txt' przypisanego do obiektu 'FV/000001/2026'.", Assert.ThrowsAny<Exception>(() => Get("inny.txt", false)).Message);
        }

        [Fact]
        public void DeleteAttachments_DeletesThemById_AndReportsUnknownOnes()
        {
            using var session = TestHost.NewSession();
            var magazyn = session.Add(MagazynyModule.GetInstance(session).Magazyny, new Magazyn { Symbol = "MG", Nazwa = "Główny" });
            var bm = BusinessModule.GetInstance(session);
            var usuwany = session.Add(bm.Attachments, new Attachment(magazyn, AttachmentType.External) { Name = "a.txt" });
            var zostaje = session.Add(bm.Attachments, new Attachment(magazyn, AttachmentType.External) { Name = "b.txt" });

            // One existing ID and one unknown: the batch goes on past the unknown one and reports
            // 2 requested, 1 deleted, 1 error.
            var status = TestHost.Service(session).Call<OperationStatus>("DeleteAttachments", TestHost.Body(new[] { usuwany.ID, 99 }));

            Assert.Equal($"Zakończono usuwanie załączników. Razem/Usunięto/Błędy: 2/1/1.{Environment.NewLine}Załącznik o ID '99' nie został znaleziony.", status.Msg);
            // Only b.txt remains.
            Assert.Equal(new[] { zostaje }, bm.Attachments.ToArray());
        }

        [Fact]
        public void InvokeExternalDllAction_CallsAMethodOfAListedDllWithConvertedArguments_AndGivesItTheSession()
        {
            using var session = TestHost.NewSession();
            var magazyn = session.Add(MagazynyModule.GetInstance(session).Magazyny, new Magazyn { Symbol = "MG", Nazwa = "Główny" });
            // Only assemblies named in the semicolon-separated ZewnetrzneDll setting may be
            // called: this test assembly, and Brak, which is listed but never loaded.
            _configDalviVio.SetValue(session, _configDalviVio.prefix + "ZewnetrzneDll", "enova365.DalviVio.Tests; Brak", AttributeType.String);
            var service = TestHost.Service(session);
            string Invoke(string dll, string serviceName, string method, params object[] args) => service.Call<OperationStatus>("InvokeExternalDllAction",
                TestHost.Body(new { dllName = dll, serviceName, methodName = method, methodArgs = args })).Msg;
            const string Dll = "enova365.DalviVio.Tests", Service = "enova365.DalviVio.Tests.ExternalActions";
            // Each argument arrives as name, type name and value; the value is text here and must
            // be converted to the named type.
            var a = new { name = "a", typeName = "System.Int32", value = (object)"41" };
            var b = new { name = "b", typeName = "System.String", value = (object)"Wynik" };

            Assert.Equal("Wynik: 42", Invoke(Dll, Service, "Razem", a, b));
            // The session argument is sent as null and must be filled with the service's session,
            // as the message and the renamed warehouse show.
            Assert.Equal($"Magazyn {magazyn.ID} w bazie {session.Database.Name}: Boczny", Invoke(Dll, Service, "ZmienNazweMagazynu",
                new { name = "session", typeName = "Soneta.Business.Session", value = (object)null }, new { name = "id", typeName = "System.Int32", value = (object)magazyn.ID }, new { name = "nazwa", typeName = "System.String", value = (object)"Boczny" }));
            Assert.Equal("Boczny", magazyn.Nazwa);
            Assert.Equal("WynikWynik", Invoke(Dll, Service, "Powtorz", b));
            // System.Private.CoreLib is loaded but not listed in the setting, so the call is
            // refused.
            Assert.Equal("Wywołanie metod DLL o nazwie 'System.Private.CoreLib' nie jest dozwolone w ustawieniach dodatku.",
                Assert.ThrowsAny<Exception>(() => Invoke("System.Private.CoreLib", "System.Environment", "get_ProcessorCount")).Message);
            // The next three failures follow the lookup order: a listed but unloaded DLL, an
            // unknown type, then no method of that name whose parameter types match the arguments.
            Assert.Equal("Nie znaleziono załadowanej DLL o nazwie 'Brak'.", Assert.ThrowsAny<Exception>(() => Invoke("Brak", Service, "Razem", a, b)).Message);
            Assert.Equal($"W załadowanej DLL o nazwie '{Dll}' nie znaleziono serwisu o nazwie 'Brak'.", Assert.ThrowsAny<Exception>(() => Invoke(Dll, "Brak", "Razem", a, b)).Message);
            Assert.Equal($"W serwisie o nazwie '{Service}' nie znaleziono metody o nazwie 'Brak', która przyjmuje parametry o typach 'System.Int32, System.String'.",
                Assert.ThrowsAny<Exception>(() => Invoke(Dll, Service, "Brak", a, b)).Message);
        }
    }
}
