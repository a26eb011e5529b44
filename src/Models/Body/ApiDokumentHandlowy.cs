/*
 * Converts enova365 trade documents to and from a flat JSON shape and runs list, read, print,
 * insert/update, currency-switch and delete operations on them. Reading builds an
 * ApiDokumentHandlowy from a live document, with its lines, related documents, payment and margin
 * worker values and features. Listing turns request parameters into a row condition through
 * getCondPropertyName and addCustomConditions, then sorts newest first before the extra parameters
 * are applied. Writing handles the posted objects one at a time, each in its own session:
 * getDokument finds or creates the target, setDokument and the helper setters fill header, party
 * data and lines in one transaction, and only after that save do payment method, state and fiscal
 * printing run, each in a further session that reloads the document by ID. In the batch insert and
 * delete, a failure on one document is added to the status message and the loop moves on to the
 * next one.
 */
using enova365.DalviVio.UI.Models.Api;
using enova365.DalviVio.UI.Models.Enova;
using enova365.DalviVio.UI.Models.Tools;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Fiskal.API;
using Soneta.Handel;
using Soneta.Handel.RelacjeDokumentow.Api;
using Soneta.Kasa;
using Soneta.Magazyny;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace enova365.DalviVio.UI.Models.Body
{
    /// <summary>
    /// Property names are the JSON keys. The w_ fields and the relation arrays are filled only by
    /// the reading constructor; the write methods in this class do not read them.
    /// </summary>
    public class ApiDokumentHandlowy: IApiHaveFeatures
    {
        public int? id { get; set; }
        /// <summary>
        /// Used when creating a new document: it is parsed with Guid.Parse and assigned after the
        /// row is added, and it also serves as a lookup key when id is missing or matches nothing.
        /// </summary>
        public string guid { get; set; }
        public string definicja_symbol { get; set; }
        public string definicja_nazwa { get; set; }
        public string numer_pelny { get; set; }
        public string magazyn_nazwa { get; set; }
        public string magazyn_do_nazwa { get; set; }
        public ApiKontrahent kontrahent { get; set; }
        public ApiDaneKontrahenta dane_kontrahenta { get; set; }
        public ApiKontrahent odbiorca { get; set; }
        public ApiDaneKontrahenta dane_odbiorcy { get; set; }
        /// <summary>
        /// Dates travel as yyyy-MM-dd strings; on write they go through
        /// ToolsModel.ParseStringToDate, and an empty result for data_operacji or data_kursu means
        /// the field was not given.
        /// </summary>
        public string data { get; set; }
        public string data_operacji { get; set; }
        public string data_kursu { get; set; }
        public string obcy_numer { get; set; }
        public string osoba { get; set; }
        public string opis { get; set; }
        public string note { get; set; }
        public ApiPozycjaDokHandlowego[] pozycje { get; set; }
        public string waluta { get; set; }
        public bool od_brutto { get; set; }
        [JsonIgnore]
        public string waluta_or_pln => string.IsNullOrEmpty(this.waluta) ? "PLN" : this.waluta; 
        public decimal wartosc { get; set; }
        /// <summary>
        /// Percent as a whole number, for example 5 for five percent; the reading constructor
        /// multiplies the stored fraction by 100 and the write path divides by 100 again.
        /// </summary>
        public decimal? rabat { get; set; }
        public decimal? kwota_rabatu { get; set; }
        /// <summary>
        /// ID of a payment method in the cash module; on write it is applied to the document's
        /// first payment after the main save.
        /// </summary>
        public int? sposob_zaplaty_id { get; set; }
        /// <summary>
        /// Integer value of StanDokumentuHandlowego. On an approved document only 0 and 3 are
        /// applied; on other documents any value is cast and set in a separate session after the
        /// main save.
        /// </summary>
        public int? stan { get; set; }
        public string nazwa_drukarki_fiskalnej { get; set; }
        public bool korekta { get; set; }
        /// <summary>
        /// Required when korekta is true; the validation rejects the whole batch otherwise.
        /// </summary>
        public int? dokument_korygowany_id { get; set; }
        /// <summary>
        /// On a new document it makes the relation service create a child of that parent; on an
        /// existing one it only adds a copy relation from the parent.
        /// </summary>
        public int? dokument_nadrzedny_id { get; set; }
        public ApiDokumentHandlowyRelacja[] podrzedne { get; set; }
        public ApiDokumentHandlowyRelacja[] nadrzedne { get; set; }
        public string last_change_info_time { get; set; }
        public decimal w_platnosci_rozliczono { get; set; }
        public bool w_platnosci_czy_stan_rozliczenia_calkowicie { get; set; }
        public string w_platnosci_termin_data { get; set; }
        public decimal w_marza { get; set; }
        public decimal w_marza_magazynu { get; set; }
        public ApiDaneAdresowe wydruk_naglowek_dane_dane { get; set; }
        public ApiFeatureValue[] features { get; set; }


        /// <summary>
        /// Empty constructor for deserialized request bodies; every field keeps its default.
        /// </summary>
        public ApiDokumentHandlowy() { }

        /// <summary>
        /// A null document yields an object with all defaults. The parameters list is passed
        /// unchanged to the counterparty, line, relation and feature mappers, so one request shapes
        /// every nested part.
        /// </summary>
        public ApiDokumentHandlowy(DokumentHandlowy dokument, List<ApiParameter> parameters = null)
        {
            if (dokument == null) 
                return;

            this.id = dokument.ID;
            this.guid = dokument.Guid.ToString();
            this.definicja_symbol = dokument.Definicja?.Symbol;
            this.definicja_nazwa = dokument.Definicja?.Nazwa;
            this.numer_pelny = dokument.Numer.Pelny;
            this.magazyn_nazwa = dokument.Magazyn?.Nazwa;
            this.magazyn_do_nazwa = dokument.MagazynDo?.Nazwa;
            this.kontrahent = new ApiKontrahent(dokument.Kontrahent, parameters);
            this.dane_kontrahenta = new ApiDaneKontrahenta(dokument.DaneKontrahenta);
            this.odbiorca = new ApiKontrahent(dokument.Odbiorca, parameters);
            this.dane_odbiorcy = new ApiDaneKontrahenta(dokument.DaneOdbiorcy);
            this.data = dokument.Data.ToString("yyyy-MM-dd");
            this.data_operacji = dokument.DataOperacji.ToString("yyyy-MM-dd");
            this.data_kursu = dokument.DataKursu.ToString("yyyy-MM-dd");
            this.obcy_numer = dokument.Obcy?.Numer;
            this.osoba = dokument.Osoba;
            this.opis = dokument.Opis;
            this.note = dokument.Note;

            var positions = new List<ApiPozycjaDokHandlowego>();
            // Lines are skipped only when a with_positions parameter has a value whose string form
            // is exactly "0"; a value such as "false" still includes them. Skipped lines give an
            // empty array, not null.
            var withPositionsParameter = parameters != null ? parameters.Where(p => p.property == "with_positions" && p.value != null && p.value.ToString() == "0").FirstOrDefault() : null;
            if (withPositionsParameter == null)
            {
                foreach (PozycjaDokHandlowego pozycja in dokument.Pozycje)
                {
                    positions.Add(new ApiPozycjaDokHandlowego(pozycja, parameters));
                }
            }
            this.pozycje = positions.ToArray();

            // The currency and the gross value are both read from BruttoCy, so wartosc is in the
            // document's own currency.
            this.waluta = dokument.BruttoCy.Symbol;
            this.od_brutto = dokument.OdBrutto;
            this.wartosc = dokument.BruttoCy.Value;

            // Rabat holds a fraction; multiplying by 100 turns 0.05 into 5, the same scale the
            // write path divides back down.
            this.rabat = (decimal)dokument.Rabat * 100;
            this.kwota_rabatu = dokument.KwotaRabatu.Value;
            // Only the first payment's method ID is returned, as the insert reads it.
            this.sposob_zaplaty_id = dokument.Platnosci?.Cast<Platnosc>().FirstOrDefault()?.SposobZaplaty?.ID;
            // The enum is exposed as its integer value, which is what InsertUpdateDokHandlowe
            // casts back.
            this.stan = (int)dokument.Stan;

            this.korekta = dokument.Korekta;
            this.dokument_korygowany_id = dokument.DokumentKorygowany?.ID;

            var lastChangeInfo = dokument.LastChangeInfo;
            // Only the date part of the last change is kept; a document without change info gives
            // an empty string rather than null.
            this.last_change_info_time = lastChangeInfo != null ? lastChangeInfo.Time.ToString("yyyy-MM-dd") : "";


            var podrzedne = new List<ApiDokumentHandlowyRelacja>();
            // Only related documents that are trade documents are listed; other kinds of related
            // rows are dropped.
            foreach (var podrzedny in dokument.Podrzędne)
            {
                if (podrzedny is DokumentHandlowy)
                {
                    podrzedne.Add(new ApiDokumentHandlowyRelacja((DokumentHandlowy)podrzedny, parameters));
                }
            }
            this.podrzedne = podrzedne.ToArray();

            var nadrzedne = new List<ApiDokumentHandlowyRelacja>();
            foreach (var nadrzedny in dokument.Nadrzędne)
            {
                if (nadrzedny is DokumentHandlowy)
                {
                    nadrzedne.Add(new ApiDokumentHandlowyRelacja((DokumentHandlowy)nadrzedny, parameters));
                }
            }
            this.nadrzedne = nadrzedne.ToArray();

            // The payment worker is created through a context that holds just this document; its
            // settled amount, settlement state and due date fill the w_platnosci fields, and an
            // empty due date becomes null.
            var ctx = Context.Empty.Clone(dokument.Session);
            ctx.Set(dokument);
            var pw = (PłatnościDokumentuWorker)ctx.CreateObject(null, typeof(PłatnościDokumentuWorker));
            this.w_platnosci_rozliczono = pw.Rozliczono.Value;
            this.w_platnosci_czy_stan_rozliczenia_calkowicie = pw.StanRozliczenia == StanRozliczenia.Calkowicie;
            this.w_platnosci_termin_data = pw.TerminData != Soneta.Types.Date.Empty ? pw.TerminData.ToString("yyyy-MM-dd") : null;
            // A second context of the same kind feeds the turnover worker, which supplies the
            // document's margin and warehouse margin.
            var ctx2 = Context.Empty.Clone(dokument.Session);
            ctx2.Set(dokument);
            var owdw = (ObrotyDokumentuWorker)ctx2.CreateObject(null, typeof(ObrotyDokumentuWorker));
            this.w_marza = owdw.Marża;
            this.w_marza_magazynu = owdw.MarżaMagazynu;

            this.wydruk_naglowek_dane_dane = new ApiDaneAdresowe(dokument.Wydruk.Naglowek.Dane.Dane);

            // Feature values are read for the same row with the same parameters as everything else
            // above.
            this.features = ApiFeatureValue.GetAllByRow(dokument, parameters);
        }

        

        /// <summary>
        /// Maps an API filter name to the enova field path used in row conditions, for example
        /// "kontrahent.nip" to "Kontrahent.NIP", and returns null for any name it does not know. It
        /// is handed to ToolsModel for building the condition, the clear step and the extra step;
        /// enumType is always null here.
        /// </summary>
        private static string getCondPropertyName(string propertyName, out Type enumType)
        {
            enumType = null;

            if (propertyName == "id") return "ID";
            else if (propertyName == "guid") return "Guid";
            else if (propertyName == "definicja_symbol") return "Definicja.Symbol";
            else if (propertyName == "numer_pelny") return "Numer.Pelny";
            else if (propertyName == "magazyn_nazwa") return "Magazyn.Nazwa";
            else if (propertyName == "magazyn_do_nazwa") return "MagazynDo.Nazwa";

            else if (propertyName == "kontrahent.id") return "Kontrahent.ID";
            else if (propertyName == "kontrahent.nip") return "Kontrahent.NIP";
            else if (propertyName == "kontrahent.nazwa") return $"Kontrahent.Nazwa";

            else if (propertyName == "odbiorca.id") return "Odbiorca.ID";
            else if (propertyName == "odbiorca.nip") return "Odbiorca.NIP";
            else if (propertyName == "odbiorca.nazwa") return $"Odbiorca.Nazwa";

            else if (propertyName == "data") return "Data";
            else if (propertyName == "data_operacji") return "DataOperacji";

            else if (propertyName == "obcy_numer") return "Obcy.Numer";
            else if (propertyName == "osoba") return "Osoba";
            else if (propertyName == "opis") return "Opis";
            else if (propertyName == "note") return "Note";

            else if (propertyName == "waluta") return "BruttoCy.Symbol";
            else if (propertyName == "wartosc") return "BruttoCy.Value";

            else if (propertyName == "stan") return "Stan";
            else if (propertyName == "korekta") return "Korekta";
            else if (propertyName == "dokument_korygowany_id") return "DokumentKorygowany.ID";

            else if (propertyName.StartsWith("features."))
            {
                // Replace removes every "features." in the name, so "features.kolor" maps to
                // "Features.kolor".
                var feature = propertyName.Replace("features.", "");
                return "Features." + feature;
            }

            return null;
        }

        /// <summary>
        /// Handles the dane_kontrahenta_adres filter, which cannot be expressed as a field path on
        /// the document. It matches party data records whose Adres is Like the value and narrows
        /// the condition to the IDs of trade documents hosting them. Returns false when nothing
        /// matches so the caller answers with an empty list at once. parameters must not be null,
        /// since Where is called on it directly.
        /// </summary>
        private static bool addCustomConditions(Soneta.Business.Session session, List<ApiParameter> parameters, ref RowCondition cond)
        {
            var dkAdrParameter = parameters.Where(p => p.property == "dane_kontrahenta_adres" && p.value != null).FirstOrDefault();
            if (dkAdrParameter != null)
            {
                var dkAdrCondition = new FieldCondition.Like("Adres", dkAdrParameter.value.ToString());
                var dkOds = Soneta.Core.StaticsCoreModule.GetCore(session).DaneKontrahentow.WgHost[dkAdrCondition].ToList<DaneKontrahenta>();
                // IDs are turned into strings and deduplicated because one document can host more
                // than one matching record, such as both buyer and recipient data.
                var ids = dkOds.Where(dk => dk.Host is DokumentHandlowy).Select(dk => ((IRow)dk.Host).ID.ToString()).Distinct().ToArray();
                if (ids.Length == 0)
                    return false;
                cond = cond & new FieldCondition.In("ID", ids);
            }
            return true;
        }

        /// <summary>
        /// count is the number of documents left after the condition and the clear step, taken
        /// before the extra step, so it is not limited to the page returned. Sorting is by date,
        /// newest first, then by full number descending as text, so on one day "FV/9" comes before
        /// "FV/10".
        /// </summary>
        public static List<ApiDokumentHandlowy> GetDokHandlowe(Soneta.Business.Session session, List<ApiParameter> parameters, out int count)
        {
            var hm = HandelModule.GetInstance(session);
            var cond = ToolsModel.GetCondition(parameters, getCondPropertyName);
            bool validCustomConditions = addCustomConditions(session, parameters, ref cond);
            if (!validCustomConditions)
            {
                count = 0;
                return new List<ApiDokumentHandlowy>();
            }

            var sortedKeys = hm.DokHandlowe.NumerWgNumeruDokumentu[cond];
            var sortedKeysWithClear = ToolsModel.GetWithClearParameters(sortedKeys, parameters, getCondPropertyName);

            var sortedKeysWithSort = sortedKeysWithClear
                .OrderByDescending(d => d.Data)
                .ThenByDescending(d => d.Numer.Pelny);
            // Count enumerates the sorted sequence here; GetWithExtraParameters then receives the
            // same sorted sequence, so whatever that call trims is still counted.
            count = sortedKeysWithSort.Count();

            var sortedKeysWithSkipTake = ToolsModel.GetWithExtraParameters(sortedKeysWithSort, parameters, getCondPropertyName);

            var apiEntities = new List<ApiDokumentHandlowy>();
            foreach (var dokument in sortedKeysWithSkipTake)
            {
                apiEntities.Add(new ApiDokumentHandlowy(dokument, parameters));
            }
            return apiEntities;
        }

        /// <summary>
        /// Passes only a with_features parameter, so no with_positions of "0" is present and the
        /// lines are always included.
        /// </summary>
        public static ApiDokumentHandlowy GetDokumentHandlowy(Soneta.Business.Session session, int id)
        {
            var hm = HandelModule.GetInstance(session);
           
            var dokument = hm.DokHandlowe[id];
            var parameters = new List<ApiParameter>() { new ApiParameter() { property = "with_features" } };
            return new ApiDokumentHandlowy(dokument, parameters);
        }

        /// <summary>
        /// Renders one document through the report service and returns the output as a Base64
        /// string. templateType 0 uses a system template with the standard print parameters, 1 uses
        /// a custom template with its own parameters and an optional culture; any other value sets
        /// neither template source nor parameters. The document and parameter objects are removed
        /// from the context before returning.
        /// </summary>
        public static string GetDokumentHandlowyWydrukBase64(Soneta.Business.Session session, ApiBodyGetDokumentHandlowyWydrukBase64 body)
        {
            var hm = HandelModule.GetInstance(session);
            var dokument = hm.DokHandlowe[body.id];
            var ctx = Context.Empty.Clone(dokument.Session);
            ctx.Set(dokument);

            var result = new ReportResult
            {
                Context = ctx,
                OutputFormat = body.type,
                TemplateFileName = body.templateFileName,
                AskForParameters = false,
                OutputHandler = null
            };

            if (body.templateType == 0)
            {
                // standard template
                result.TemplateFileSource = AspxSource.System;
                var printParameters = new ParametryWydrukuDokumentu(ctx)
                {
                    Duplikat = body.paramDuplikat,
                    IloscKopii = body.paramIloscKopii,
                    Oryginał = body.paramOryginal,
                    Rabat = body.paramRabat
                };
                ctx.Set(printParameters);
            }
            else if (body.templateType == 1)
            {
                // custom template
                var cultureCodeTrimmed = body.cultureInfo?.Trim('\'', '"').Replace("null", "").Trim();
                if (!string.IsNullOrEmpty(cultureCodeTrimmed))
                {
                    var myReportCulture = CultureInfo.GetCultureInfo(cultureCodeTrimmed);
                    result.CultureInfo = myReportCulture;
                }
                result.DataType = typeof(DokumentHandlowy);
                var printParameters = new Soneta.Handel.Reports.SprzedazSnippet.MyParametryWydruku(ctx)
                {
                    Duplikat = body.paramDuplikat,
                    Rabat = body.paramRabat,
                    WgCen = body.paramWgCen
                };
                ctx.Set(printParameters);
            }

            string base64 = string.Empty;
            // The report stream is copied into memory first so its whole content can be encoded in
            // one call to ToBase64String.
            var reportService = dokument.Session.GetRequiredService<IReportService>();
            using (var streamReport = reportService.GenerateReport(result))
            {
                using (MemoryStream streamMemory = new MemoryStream())
                {
                    streamReport.CopyTo(streamMemory);
                    base64 = Convert.ToBase64String(streamMemory.ToArray());
                }
            }

            // A copy of the report is written to a new temp file with a .pdf name whatever the
            // output format, and deleted again.
            var bytes = Convert.FromBase64String(base64);
            var path = Path.GetTempPath() + Guid.NewGuid().ToString() + ".pdf";
            File.WriteAllBytes(path, bytes);
            File.Delete(path);

            // All three parameter types are removed whichever branch ran, because only one of them
            // was set.
            ctx.Remove(typeof(DokumentHandlowy));
            ctx.Remove(typeof(ParametryWydrukuDokumentu));
            ctx.Remove(typeof(Soneta.Handel.Reports.SprzedazSnippet.MyParametryWydruku));
            return base64;
        }

        /// <summary>
        /// Builds the standard print body from the template request with the session, then runs the
        /// same printing path.
        /// </summary>
        public static string GetDokumentHandlowyWydrukByTemplateBase64(Soneta.Business.Session session, ApiBodyGetDokumentHandlowyWydrukByTemplateBase64 body)
        {
            var b = new ApiBodyGetDokumentHandlowyWydrukBase64(session, body);
            return GetDokumentHandlowyWydrukBase64(session, b);
        }

        /// <summary>
        /// Validation runs on the whole list first and throws before any document is touched. Each
        /// document is then handled in one of three ways: an existing one with a parent ID only
        /// gets a copy relation, an approved existing one only gets note, features and state, and
        /// all others get the full write. documentIds holds the new ID for each insert and 0 for
        /// each update, and no entry for a failed item, so after an error its positions no longer
        /// match the body. The status is always successful; errors appear only in the counts and
        /// the message.
        /// </summary>
        public static OperationStatus InsertUpdateDokHandlowe(Soneta.Business.Session session, EnovaConfig enovaConfig, List<ApiDokumentHandlowy> body)
        {
            validateBodyInsertUpdateDokHandlowe(body);

            int dokCountAll = body.Count;
            int dokCountAdd = 0;
            int dokCountUpd = 0;
            int dokCountErr = 0;
            string message = string.Empty;
            var documentIds = new List<int>();

            foreach (var b in body)
            {
                HandelModule hm = null;
                DokumentHandlowy dokument = null;
                bool isUpdateDokument = false;
                bool isStorePositions = true;
                try
                {
                    using (Soneta.Business.Session sessionNew = session.Login.CreateSession(false, false))
                    {
                        hm = HandelModule.GetInstance(sessionNew);
                        dokument = getDokument(b, hm, out isUpdateDokument, out isStorePositions);

                        // In this branch none of the posted fields are written to the document;
                        // the parent must exist and be approved, otherwise the exception is caught
                        // below and the item counts as an error.
                        if (isUpdateDokument && dokument != null && b.dokument_nadrzedny_id != null)
                        {
                            DokumentHandlowy dokumentNadrzedny = null;
                            try
                            {
                                // A lookup that throws and one that returns null both end at the
                                // not-found message below.
                                dokumentNadrzedny = hm.DokHandlowe[(int)b.dokument_nadrzedny_id];
                            }
                            catch { }

                            if (dokumentNadrzedny == null)
                                throw new ExceptionWithoutStack($"Nie znaleziono dokumentu nadrzędnego o ID '{b.dokument_nadrzedny_id}'.");

                            else if (dokumentNadrzedny.Stan != StanDokumentuHandlowego.Zatwierdzony)
                                throw new ExceptionWithoutStack($"Dokument nadrzędny '{dokumentNadrzedny}' nie jest zatwierdzony.");

                            // Logout(true) opens the edit transaction; changes count only after
                            // Commit, and are stored by the Save that follows the branches.
                            using (var t = sessionNew.Logout(true))
                            {
                                var relacjaKopiowania = new Soneta.Handel.RelacjaHandlowa.Kopiowania(dokumentNadrzedny.Definicja.RelacjaKopiowaniaDefinicja, dokumentNadrzedny, dokument);
                                hm.RelacjeHandlowe.AddRow(relacjaKopiowania);
                                t.Commit();
                            }
                        }
                        else if (dokument != null && dokument.Stan == StanDokumentuHandlowego.Zatwierdzony)
                        {
                            using (var t = sessionNew.Logout(true))
                            {
                                // Line breaks in the note are stored as <BR>, here and in the full
                                // write.
                                dokument.Note = b.note?.Replace("\n", "<BR>");
                                ApiFeatureValue.SetValues(dokument, b);
                                // Only states 0 and 3 are applied to an approved document; any
                                // other posted state is ignored in this branch.
                                if (b.stan == 0 || b.stan == 3)
                                    dokument.Stan = (StanDokumentuHandlowego)b.stan;
                                t.Commit();
                            }
                            sessionNew.Save();

                            // This branch saves on its own and then continues, so it skips the
                            // shared Save below as well as the payment, state and fiscal steps,
                            // and it is counted as an update even when the document was found by
                            // ID.
                            documentIds.Add(0);
                            dokCountUpd++;
                            message += $"{Environment.NewLine}Dokument o podanym ID został znaleziony, ale jest zatwierdzony: '{dokument}'. Zaktualizowano tylko stan, notatkę i cechy dokumentu.";
                            continue;
                        }
                        else
                        {
                            using (var t = sessionNew.Logout(true))
                            {
                                // setDokument runs first because it sets the definition, adds a
                                // new document to its table and assigns warehouse and parties
                                // before party data and lines are written. Recipient data falls
                                // back to the buyer data when dane_odbiorcy is null.
                                setDokument(sessionNew, enovaConfig, b, hm, dokument, isUpdateDokument);
                                setDokumentDaneKontrahentaOdbiorcy(b, b.dane_kontrahenta, dokument, dokument.DaneKontrahenta);
                                setDokumentDaneKontrahentaOdbiorcy(b, b.dane_odbiorcy ?? b.dane_kontrahenta, dokument, dokument.DaneOdbiorcy);
                                // Bare \n becomes \r\n while existing \r\n pairs stay as they are,
                                // so "a\nb\r\nc" becomes "a\r\nb\r\nc"; a null description is
                                // stored as an empty string.
                                dokument.Opis = Regex.Replace(b.opis ?? "", @"(?<!\r)\n", "\r\n");
                                dokument.Note = b.note?.Replace("\n", "<BR>");
                                setDokumentPozycje(b, hm, dokument, isUpdateDokument, isStorePositions);


                                // Both discounts are applied only when positive; null or zero
                                // leaves the document's current values untouched.
                                if (b.rabat != null && b.rabat > 0)
                                    dokument.Rabat = new Soneta.Types.Percent((decimal)b.rabat / 100m);
                                if (b.kwota_rabatu != null && b.kwota_rabatu > 0)
                                    dokument.KwotaRabatu = new Currency((decimal)b.kwota_rabatu, b.waluta_or_pln);

                                t.Commit();
                            }
                        }
                        sessionNew.Save();

                        // The new document's ID is reported for inserts and 0 for updates.
                        documentIds.Add(isUpdateDokument ? 0 : dokument.ID);
                    }

                    // These steps run after the editing session is disposed; each opens its own
                    // session and reloads the document by ID. If one of them throws, the item
                    // counts as an error even though its main data is already saved and its entry
                    // is already in documentIds.
                    setDokumentSposobZaplaty(session, enovaConfig, b, dokument);
                    setDokumentStan(b, dokument);
                    fiskalizujDokument(b, dokument);

                    // Counters move only once every step above has succeeded.
                    dokCountAdd = isUpdateDokument ? dokCountAdd : dokCountAdd + 1;
                    dokCountUpd = isUpdateDokument ? dokCountUpd + 1 : dokCountUpd;
                }
                catch (Exception e)
                {
                    message += Environment.NewLine + "Wystąpił błąd podczas dodawania/aktualizacji dokumentu: " + e.Message;
                    dokCountErr++;
                }
            }
            // Totals are listed in the order all, added, updated, errors, followed by each
            // per-document message on its own line.
            return new OperationStatus(true, $"Zakończono dodawanie/aktualizację dokumentów. Razem/Dodano/Zaktualizowano/Błędy: {dokCountAll}/{dokCountAdd}/{dokCountUpd}/{dokCountErr}." + message, documentIds);
        }

        /// <summary>
        /// Switches a document to another currency in a single transaction. When cena_feature_name
        /// is given, each line's price is first saved into that feature, then the document value
        /// and every line price in a different currency are reset to zero in the new currency.
        /// SetPozycjeDokHanCenaFromFeature restores the saved prices. Any exception gives a failed
        /// status instead of propagating.
        /// </summary>
        public static OperationStatus UpdateDokumentHandlowyWaluta(Soneta.Business.Session session, ApiBodyUpdateDokumentHandlowyWaluta body)
        {
            try
            {
                using (Soneta.Business.Session sessionNew = session.Login.CreateSession(false, false))
                {                   
                    var hm = HandelModule.GetInstance(sessionNew);
                    var dokument = hm.DokHandlowe[body.id];
                    using (var t = sessionNew.Logout(true))
                    {
                        foreach (var pozycja in dokument.Pozycje)
                        {
                            // The price is saved only when the feature is still zero, so calling
                            // this a second time does not overwrite the price stored by the first
                            // call.
                            if(!string.IsNullOrEmpty(body.cena_feature_name) && pozycja.Features.GetDoubleCy(body.cena_feature_name) == DoubleCy.Zero)
                            {
                                pozycja.Features[body.cena_feature_name] = pozycja.Cena;
                            }
                        }

                        if (dokument.BruttoCy.Symbol != body.waluta)
                        {
                            // The amount is reset to zero and only the symbol changes; lines
                            // already in the target currency keep their prices.
                            dokument.BruttoCy = new Currency(0, body.waluta);
                        }

                        foreach (var pozycja in dokument.Pozycje)
                        {
                            if (pozycja.Cena.Symbol != body.waluta)
                            {
                                pozycja.Cena = new DoubleCy(0, body.waluta);
                            }
                        }

                        t.Commit();
                    }
                    sessionNew.Save();
                }
                return new OperationStatus(true, "Waluta dokumentu została zmieniona.");
            }
            catch (Exception e)
            {
                return new OperationStatus(false, "Wystąpił błąd podczas aktualizacji waluty dokumentu: " + e.Message);
            }
        }

        /// <summary>
        /// Copies each line's saved price back from the feature and resets the feature to zero, so
        /// a later currency switch saves prices again. The document currency is set to PLN
        /// regardless of the body, and a line whose feature is zero gets a zero price.
        /// </summary>
        public static OperationStatus SetPozycjeDokHanCenaFromFeature(Soneta.Business.Session session, ApiBodySetPozycjeDokHanCenaFromFeature body)
        {
            try
            {
                using (Soneta.Business.Session sessionNew = session.Login.CreateSession(false, false))
                {
                    var hm = HandelModule.GetInstance(sessionNew);
                    var dokument = hm.DokHandlowe[body.dokument_id];
                    using (var t = sessionNew.Logout(true))
                    {
                        dokument.BruttoCy = new Currency(0, "PLN");

                        foreach (var pozycja in dokument.Pozycje)
                        {
                            pozycja.Cena = pozycja.Features.GetDoubleCy(body.cena_feature_name);
                            pozycja.Features[body.cena_feature_name] = DoubleCy.Zero;
                        }

                        t.Commit();
                    }
                    sessionNew.Save();
                }
                return new OperationStatus(true, "Cena na pozycjach dokumentu została przywrócona.");
            }
            catch (Exception e)
            {
                return new OperationStatus(false, "Wystąpił błąd podczas przywracenia cen na pozycjach dokumentu: " + e.Message);
            }
        }

        /// <summary>
        /// Each ID is deleted in its own session, so one failure leaves the rest unaffected.
        /// Missing and approved documents are counted as errors without being deleted. The status
        /// is always successful.
        /// </summary>
        public static OperationStatus DeleteDokHandlowe(Soneta.Business.Session session, int[] ids)
        {
            ToolsModel.ValidateBodyDelete(ids);
            int dokCountAll = ids.Length;
            int dokCountDel = 0;
            int dokCountErr = 0;
            string message = string.Empty;

            foreach (int id in ids)
            {
                DokumentHandlowy dokument = null;
                try
                {
                    using (Soneta.Business.Session sessionNew = session.Login.CreateSession(false, false))
                    {
                        var hm = HandelModule.GetInstance(sessionNew);
                        try
                        {
                            dokument = hm.DokHandlowe[id];
                        }
                        catch { }
                        
                        if (dokument == null)
                        {
                            message += $"{Environment.NewLine}Dokument o ID '{id}' nie został znaleziony.";
                            dokCountErr++;
                            // continue inside the using disposes the session before the next ID.
                            continue;
                        }
                        else if (dokument.Stan == StanDokumentuHandlowego.Zatwierdzony)
                        {
                            message += $"{Environment.NewLine}Dokument o ID '{id}' został znaleziony, ale jest zatwierdzony: '{dokument}'. Usunięcie dokumentu jest niemożliwe.";
                            dokCountErr++;
                            continue;
                        }

                        using (var t = sessionNew.Logout(true))
                        {
                            dokument.Delete();
                            t.Commit();
                        }
                        sessionNew.Save();
                        dokCountDel++;
                    }
                }
                catch (Exception e)
                {
                    message += $"{Environment.NewLine}Wystąpił błąd podczas usuwania dokumentu o ID '{id}' ('{dokument}'): {e.Message}";
                    dokCountErr++;
                }
            }
            return new OperationStatus(true, $"Zakończono usuwanie dokumentów. Razem/Usunięto/Błędy: {dokCountAll}/{dokCountDel}/{dokCountErr}." + message);
        }



        //========== POMOCNICZE METODY PRYWATNE ==========

        private static void validateBodyInsertUpdateDokHandlowe(List<ApiDokumentHandlowy> body)
        {
            // Each rule scans the whole list and the first one that fails throws, so a single bad
            // document stops the batch before anything is written. Documents with null pozycje are
            // skipped by the line check.
            if (body.Any(d => string.IsNullOrEmpty(d.definicja_symbol)))
                throw new ExceptionWithoutStack("Pole '*.definicja_symbol' jest wymagane.");
            if (body.Any(d => string.IsNullOrEmpty(d.magazyn_nazwa)))
                throw new ExceptionWithoutStack("Pole '*.magazyn_nazwa' jest wymagane.");
            if (body.Any(d => string.IsNullOrEmpty(d.data)))
                throw new ExceptionWithoutStack("Pole '*.data' jest wymagane.");
            if (body.Where(d => d.pozycje != null).SelectMany(d => d.pozycje).Any(p => p.towar == null || !p.towar.id.HasValue))
                throw new ExceptionWithoutStack("Pole '*.pozycje.*.towar.id' jest wymagane.");
            if (body.Any(d => d.korekta && d.dokument_korygowany_id == null))
                throw new ExceptionWithoutStack("Pole '*.dokument_korygowany_id' jest wymagane, jeśli zaznaczono pole 'korekta'.");
        }

        /// <summary>
        /// Looks up the target in this order: by id, then by guid, then creates a correction of
        /// dokument_korygowany_id, then a child of dokument_nadrzedny_id, and otherwise returns a
        /// new document not yet added to any table. isUpdate is true only when the document was
        /// found by id or guid. isStorePositions turns false only for a child whose copy relation
        /// does not take all lines.
        /// </summary>
        private static DokumentHandlowy getDokument(ApiDokumentHandlowy body, HandelModule hm, out bool isUpdate, out bool isStorePositions)
        {
            DokumentHandlowy dokument = null;
            isUpdate = false;
            isStorePositions = true;

            // An id that matches no document falls back to the guid, and then to creating a new
            // one.
            if (body.id != null)
            {
                dokument = hm.DokHandlowe[(int)body.id];
                isUpdate = dokument != null;
            }
            if (dokument == null && !string.IsNullOrEmpty(body.guid))
            {
                // A guid that does not parse is caught here and treated like one that matches
                // nothing.
                try { dokument = hm.DokHandlowe[Guid.Parse(body.guid)]; }
                catch { }
                isUpdate = dokument != null;
            }

            // The corrected document must exist and be approved; the relation service creates the
            // correction and the first document it returns is used. isUpdate stays false, so
            // setDokument will not add it to the table again.
            if (dokument == null && body.korekta)
            {
                DokumentHandlowy dokumentKorygowany = null;
                try
                {
                    dokumentKorygowany = hm.DokHandlowe[body.dokument_korygowany_id.Value];
                }
                catch { }

                if (dokumentKorygowany == null)
                    throw new ExceptionWithoutStack($"Nie znaleziono dokumentu korygowanego o ID '{body.dokument_korygowany_id}'.");

                else if (dokumentKorygowany.Stan != StanDokumentuHandlowego.Zatwierdzony)
                    throw new ExceptionWithoutStack($"Dokument korygowany '{dokumentKorygowany}' nie jest zatwierdzony.");

                var srv = hm.Session.GetRequiredService<IRelacjeService>();
                dokument = srv.NowaKorekta(new DokumentHandlowy[] { dokumentKorygowany }).First();
            }
            else if (dokument == null && body.dokument_nadrzedny_id != null)
            {
                DokumentHandlowy dokumentNadrzedny = null;
                try
                {
                    dokumentNadrzedny = hm.DokHandlowe[(int)body.dokument_nadrzedny_id];
                }
                catch { }

                if (dokumentNadrzedny == null)
                    throw new ExceptionWithoutStack($"Nie znaleziono dokumentu nadrzędnego o ID '{body.dokument_nadrzedny_id}'.");

                else if (dokumentNadrzedny.Stan != StanDokumentuHandlowego.Zatwierdzony)
                    throw new ExceptionWithoutStack($"Dokument nadrzędny '{dokumentNadrzedny}' nie jest zatwierdzony.");

                var srv = hm.Session.GetRequiredService<IRelacjeService>();

                // The callbacks copy every line of the target and take its warehouse, so the child
                // is created without further input.
                var handlerSet = new HandlerSet();
                handlerSet.WybierzPozycjeCallback = kopiujPozycjeOrderInvoiceCallback;
                handlerSet.WybierzMagazynCallback = kopiujMagazynOrderInvoiceCallback;
                dokument = srv.NowyPodrzednyIndywidualny(new DokumentHandlowy[] { dokumentNadrzedny }, body.definicja_symbol, null, handlerSet).First();
                // Only when the relation copies all lines are the posted lines applied; otherwise
                // setDokumentPozycje skips them entirely.
                isStorePositions = dokumentNadrzedny.Definicja.RelacjaKopiowaniaDefinicja.Zachowanie.WyborPozycji == WyborPozycjiDlaRelacji.Wszystkie;
            }
            return dokument ?? new DokumentHandlowy();
        }

        /// <summary>
        /// One worker is reused for all lines; Pozycja is set before Kopiuj so each flag applies to
        /// the current line.
        /// </summary>
        private static void kopiujPozycjeOrderInvoiceCallback(DokumentDocelowy docelowy)
        {
            var worker = new RelacjaPozycjiWorker() { Docelowy = docelowy };
            foreach (var pozycja in docelowy.Pozycje.Cast<PozycjaDokHandlowego>())
            {
                worker.Pozycja = pozycja;
                worker.Kopiuj = true;
            }
        }

        /// <summary>
        /// The warehouse for the new document is read from the target document held in the context.
        /// </summary>
        private static Soneta.Magazyny.Magazyn kopiujMagazynOrderInvoiceCallback(Context context)
        {
            var docelowy = (DokumentDocelowy)context[typeof(DokumentDocelowy)];
            return docelowy.Magazyn;
        }

        /// <summary>
        /// Fills the header of the document inside the caller's transaction. The definition,
        /// warehouse, target warehouse when named, and counterparty must all be found, otherwise it
        /// throws with the missing name.
        /// </summary>
        private static void setDokument(Soneta.Business.Session session, EnovaConfig enovaConfig, ApiDokumentHandlowy body, HandelModule hm, DokumentHandlowy dokument, bool isUpdate)
        {
            var defDokHan = hm.DefDokHandlowych.WgSymbolu[body.definicja_symbol];
            dokument.Definicja = defDokHan ?? throw new ExceptionWithoutStack("Nieznaleziona definicja dokumentu: '" + body.definicja_symbol + "'.");

            // Only a brand-new document is added here; corrections and children are created by the
            // relation service, and found documents already have a row. The guid is assigned after
            // AddRow.
            if (!isUpdate && (string.IsNullOrEmpty(body.guid) || dokument.Guid == Guid.Empty) && !body.korekta && body.dokument_nadrzedny_id == null)
            {
                hm.DokHandlowe.AddRow(dokument);
                if (!string.IsNullOrEmpty(body.guid))
                {
                    dokument.Guid = Guid.Parse(body.guid);
                }
            }

            var magazyn = hm.Magazyny.Magazyny.WgNazwa[body.magazyn_nazwa];
            dokument.Magazyn = magazyn ?? throw new ExceptionWithoutStack("Nieznaleziony magazyn: '" + body.magazyn_nazwa + "'.");

            if (!string.IsNullOrEmpty(body.magazyn_do_nazwa))
            {
                var magazynDo = hm.Magazyny.Magazyny.WgNazwa[body.magazyn_do_nazwa];
                dokument.MagazynDo = magazynDo ?? throw new ExceptionWithoutStack("Nieznaleziony magazyn docelowy: '" + body.magazyn_do_nazwa + "'.");
            }

            // A missing recipient falls back to the buyer.
            var kh = getKontrahent(session, enovaConfig, body.kontrahent, false);
            var odb = getKontrahent(session, enovaConfig, body.odbiorca, true) ?? kh;
            dokument.Kontrahent = kh ?? throw new ExceptionWithoutStack("Nieznaleziony kontrahent (NIP: '" + body.kontrahent?.nip + "').");

            // The recipient is not set when the definition requires the company as counterparty.
            if (dokument.Definicja.KontrahentWymagany != WymaganieKontrahenta.Spółka)
            {
                dokument.Odbiorca = odb;
            }

            // Currency is changed only on new documents; the current value is kept and only the
            // symbol replaced.
            if (!isUpdate && body.waluta_or_pln != "PLN")
            {
                dokument.BruttoCy = new Currency(dokument.BruttoCy.Value, body.waluta_or_pln);
            }

            var dataDateType = ToolsModel.ParseStringToDate(body.data);
            // On a correction the date cannot be earlier than that of the corrected document; a
            // date five days before it is moved up to the corrected document's own date.
            dokument.Data = body.korekta && dataDateType < dokument.DokumentKorygowany.Data ? dokument.DokumentKorygowany.Data : dataDateType;

            var dataOperacjiDateType = ToolsModel.ParseStringToDate(body.data_operacji);
            // An empty operation date takes the document date and is then clamped the same way on
            // corrections.
            var dataOperacji = dataOperacjiDateType != Soneta.Types.Date.Empty ? dataOperacjiDateType : dokument.Data;
            dokument.DataOperacji = body.korekta && dataOperacji < dokument.DokumentKorygowany.DataOperacji ? dokument.DokumentKorygowany.DataOperacji : dataOperacji;

            var dataKursuDateType = ToolsModel.ParseStringToDate(body.data_kursu);
            // The exchange-rate date changes only when one is given; otherwise the document keeps
            // its current value.
            if (dataKursuDateType != Soneta.Types.Date.Empty)
            {
                dokument.DataKursu = dataKursuDateType;
            }

            // An empty foreign number leaves the current one in place.
            if (!string.IsNullOrEmpty(body.obcy_numer))
                dokument.Obcy.Numer = body.obcy_numer;

            ApiFeatureValue.SetValues(dokument, body);
        }

        /// <summary>
        /// Resolves the counterparty in this order: a null body gives null for the recipient and
        /// the incidental counterparty for the buyer; an id that matches is used; an empty NIP
        /// gives the incidental counterparty; otherwise the NIP decides. An id that matches nothing
        /// falls through to the NIP steps.
        /// </summary>
        private static Soneta.CRM.Kontrahent getKontrahent(Soneta.Business.Session session, EnovaConfig enovaConfig, ApiKontrahent bodyKontrahent, bool getOdbiorca)
        {
            var cm = CRMModule.GetInstance(session);
            if (bodyKontrahent == null)
            {
                return getOdbiorca ? null : cm.Kontrahenci.Incydentalny;
            }
            else
            {
                Soneta.CRM.Kontrahent kh = null;
                if (bodyKontrahent.id != null)
                {
                    kh = cm.Kontrahenci[(int)bodyKontrahent.id];
                }
                if (kh != null)
                {
                    return kh;
                }

                if (string.IsNullOrEmpty(bodyKontrahent.nip))
                {
                    return cm.Kontrahenci.Incydentalny;
                }

                var nip = ToolsModel.ClearNip(bodyKontrahent.nip);
                // Both sides pass through ClearNip so they are compared in the same form; the scan
                // goes over every counterparty on each call.
                var kontrahenciWithSameNip = cm.Kontrahenci.WgKodu.Cast<Kontrahent>().Where(k => ToolsModel.ClearNip(k.NIP) == nip).ToList();
                if (kontrahenciWithSameNip.Count == 0)
                {                    
                    // No match creates a new counterparty inside the caller's open transaction.
                    kh = storeKontrahent(bodyKontrahent, cm);
                }
                else
                {
                    // With several matches the first is used and a warning is written to the log
                    // file.
                    kh = kontrahenciWithSameNip.FirstOrDefault();
                    if (kontrahenciWithSameNip.Count() > 1)
                    {
                        ToolsModel.SaveLogToFile("Uwaga! W systemie enova365 istnieje więcej niż 1 kontrahent o numerze NIP: '" + nip + "'.", enovaConfig);
                    }
                }
                return kh;
            }
        }

        /// <summary>
        /// The new counterparty is filled from the body by ApiKontrahent.SetKontrahent, which also
        /// returns it.
        /// </summary>
        private static Soneta.CRM.Kontrahent storeKontrahent(ApiKontrahent bodyKontrahent, CRMModule cm)
        {
            var noweKh = new Soneta.CRM.Kontrahent();
            return ApiKontrahent.SetKontrahent(bodyKontrahent, cm, noweKh, false);
        }

        /// <summary>
        /// Called once for the buyer and once for the recipient, so osoba is set twice with the
        /// same value. Only non-empty posted fields overwrite the stored party data; empty ones
        /// keep what is already there.
        /// </summary>
        private static void setDokumentDaneKontrahentaOdbiorcy(ApiDokumentHandlowy body, ApiDaneKontrahenta bodyDaneKontrahenta, DokumentHandlowy dokument, DaneKontrahenta daneKontrahenta)
        {
            if (!string.IsNullOrEmpty(body.osoba))
            {
                // The person name is cut to 39 characters, so a 50-character name keeps its first
                // 39.
                dokument.Osoba = body.osoba.Substring(0, Math.Min(body.osoba.Length, 39));
            }

            if (daneKontrahenta != null && bodyDaneKontrahenta != null)
            {
                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.nazwa))
                {
                    daneKontrahenta.Nazwa = bodyDaneKontrahenta.nazwa;
                }
                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.nip))
                {
                    daneKontrahenta.NIP = ToolsModel.ClearNip(bodyDaneKontrahenta.nip);
                }

                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.adres?.kod_kraju))
                {
                    daneKontrahenta.Adres.KodKraju = bodyDaneKontrahenta.adres?.kod_kraju;
                }

                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.adres?.ulica))
                {
                    daneKontrahenta.Adres.Ulica = bodyDaneKontrahenta.adres?.ulica;
                }

                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.adres?.nr_domu))
                {
                    daneKontrahenta.Adres.NrDomu = bodyDaneKontrahenta.adres?.nr_domu;
                }

                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.adres?.nr_lokalu))
                {
                    daneKontrahenta.Adres.NrLokalu = bodyDaneKontrahenta.adres?.nr_lokalu;
                }

                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.adres?.kod_pocztowy))
                {
                    daneKontrahenta.Adres.KodPocztowyS = bodyDaneKontrahenta.adres?.kod_pocztowy;
                }

                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.adres?.miejscowosc))
                {
                    daneKontrahenta.Adres.Miejscowosc = bodyDaneKontrahenta.adres?.miejscowosc;
                }

                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.adres?.poczta))
                {
                    daneKontrahenta.Adres.Poczta = bodyDaneKontrahenta.adres?.poczta;
                }

                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.adres?.telefon_substr))
                {
                    daneKontrahenta.Adres.Telefon = bodyDaneKontrahenta.adres?.telefon_substr;
                }

                if (!string.IsNullOrEmpty(bodyDaneKontrahenta.adres?.wojewodztwo))
                {
                    // The text must be a name of the Wojewodztwa enum, matched with case, or a
                    // number; anything else makes Enum.Parse throw.
                    daneKontrahenta.Adres.Wojewodztwo = (Wojewodztwa)Enum.Parse(typeof(Wojewodztwa), bodyDaneKontrahenta.adres?.wojewodztwo);
                }

                // The check is on the stored NIP after the update, so party data that already had
                // a NIP keeps its status.
                if (string.IsNullOrEmpty(daneKontrahenta.NIP))
                {
                    daneKontrahenta.StatusPodmiotu = StatusPodmiotu.NieUżycia;
                }

                // The subject kind follows the country: an EU country gives a community subject,
                // any other known country a foreign one; an unknown code leaves it as it is.
                var krajKontrahenta = KontrahenciTools.GetEnovaKrajKontrahenta(daneKontrahenta.Session, bodyDaneKontrahenta.adres?.kod_kraju);
                if (krajKontrahenta != null)
                {
                    var dkRodzajPodmiotu = daneKontrahenta.RodzajPodmiotu;
                    var kszRodzajPodmiotu = krajKontrahenta.UE ? RodzajPodmiotu.Wspolnotowy : RodzajPodmiotu.Zagraniczny;
                    if (dkRodzajPodmiotu != kszRodzajPodmiotu)
                    {
                        daneKontrahenta.RodzajPodmiotu = kszRodzajPodmiotu;
                    }                  
                }
            }
        }

        /// <summary>
        /// When isStorePositions is false the posted lines are neither applied nor used to remove
        /// lines, so the copied lines stay as created.
        /// </summary>
        private static void setDokumentPozycje(ApiDokumentHandlowy body, HandelModule hm, DokumentHandlowy dokument, bool isUpdate, bool isStorePositions)
        {
            if (isStorePositions)
            {
                if (body.pozycje != null && body.pozycje.Length > 0)
                {
                    foreach (var bodyPozycja in body.pozycje)
                    {
                        setPozycja(body, bodyPozycja, hm, dokument);
                    }
                }
                removeDeletedPozycje(body, dokument, isUpdate);
            }
        }

        /// <summary>
        /// Resolves the line by id, then, on a correction, by product among the lines already on
        /// the document, and otherwise adds a new line. Quantity falls back to the product's unit
        /// when no unit is posted. A positive discount amount sets the discounted gross price to
        /// price minus amount, so price 100 with amount 15 gives 85.
        /// </summary>
        internal static PozycjaDokHandlowego setPozycja(ApiDokumentHandlowy body, ApiPozycjaDokHandlowego bodyPozycja, HandelModule hm, DokumentHandlowy dokument)
        {
            PozycjaDokHandlowego pozycja = null;
            var towar = ApiTowar.GetTowar(bodyPozycja.towar, hm);
            if (bodyPozycja != null && bodyPozycja.id != null)
            {
                pozycja = hm.PozycjeDokHan[(int)bodyPozycja.id];
            }
            if (pozycja == null)
            {
                if (body.korekta)
                {
                    // The first line with the same product is taken, so two posted lines for one
                    // product both write to the same line and the later one wins.
                    pozycja = dokument.Pozycje.Where(p => p.Towar.ID == towar.ID).FirstOrDefault();
                    if (pozycja == null)
                    {
                        throw new ExceptionWithoutStack($"Nie udało się namierzyć pozycji na korekcie powiązanej z towarem '{towar}'.");
                    }
                }
                else
                {
                    pozycja = new PozycjaDokHandlowego(dokument);
                    hm.PozycjeDokHan.AddRow(pozycja);
                    pozycja.Towar = towar;
                }
            }
            else
            {
                pozycja.Towar = towar;
            }

            if (bodyPozycja.lp != null)
            {
                pozycja.Lp = (int)bodyPozycja.lp;
            }

            pozycja.Ilosc = new Soneta.Towary.Quantity(bodyPozycja.ilosc, string.IsNullOrEmpty(bodyPozycja.jednostka) ? towar.Jednostka.Kod : bodyPozycja.jednostka);
            pozycja.Cena = new DoubleCy(bodyPozycja.cena, bodyPozycja.waluta);
            if (bodyPozycja.rabat != null)
            {
                pozycja.Rabat = new Soneta.Types.Percent( (decimal)bodyPozycja.rabat / 100m);
            }
            if (bodyPozycja.kwota_rabatu > 0)
            {
                pozycja.CenaBruttoPoRabacie = new DoubleCy((decimal)bodyPozycja.cena - (decimal)bodyPozycja.kwota_rabatu, bodyPozycja.waluta);
            }
            if (pozycja.Towar.EdycjaNazwy && !string.IsNullOrEmpty(bodyPozycja.pelna_nazwa))
            {
                // The full name is set only when the product allows name editing and a name is
                // posted.
                pozycja.PełnaNazwa = bodyPozycja.pelna_nazwa;
            }

            ApiFeatureValue.SetValues(pozycja, bodyPozycja);
            return pozycja;
        }

        /// <summary>
        /// On updates that are not corrections, every line with a positive ID that has no posted
        /// line of the same id is deleted. A null or empty pozycje therefore removes all such
        /// lines, including a body read with with_positions set to "0" and posted back.
        /// </summary>
        private static void removeDeletedPozycje(ApiDokumentHandlowy body, DokumentHandlowy dokument, bool isUpdateDokument)
        {
            if (isUpdateDokument && !body.korekta)
            {
                // Lines are collected first so the line collection is not changed while it is
                // being enumerated.
                var pozycjeToRemove = new List<PozycjaDokHandlowego>();
                foreach (var pozycja in dokument.Pozycje.Where(p => p.ID > 0))
                {
                    var pozycjaBody = body.pozycje?.Where(p => p.id == pozycja.ID).FirstOrDefault();
                    if (pozycjaBody == null)
                    {
                        pozycjeToRemove.Add(pozycja);
                    }
                }

                foreach (var pozycja in pozycjeToRemove)
                {
                    pozycja.Delete();
                }
            }
        }

        /// <summary>
        /// Does nothing when the payment method ID is null or matches nothing. Otherwise it reloads
        /// the document in a new session, adds a receivable for the posted value when the document
        /// has no payment, and sets the method on the first payment only.
        /// </summary>
        private static void setDokumentSposobZaplaty(Soneta.Business.Session session, EnovaConfig enovaConfig, ApiDokumentHandlowy body, DokumentHandlowy dokument)
        {
            using (Soneta.Business.Session sessionNew = session.Login.CreateSession(false, false))
            {
                var km = KasaModule.GetInstance(sessionNew);
                SposobZaplaty sposobZaplaty = null;
                if (body.sposob_zaplaty_id != null)
                {
                    sposobZaplaty = km.SposobyZaplaty[(int)body.sposob_zaplaty_id];
                }
                if (sposobZaplaty == null)
                {
                    return;
                }

                var hm = HandelModule.GetInstance(sessionNew);
                var dokumentNewSession = hm.DokHandlowe[dokument.ID];
                using (var t = sessionNew.Logout(true))
                {
                    var naleznosc = new Naleznosc(dokumentNewSession);
                    var platnosc = dokumentNewSession.Platnosci.Cast<Platnosc>().FirstOrDefault();
                    if (platnosc == null)
                    {
                        km.Platnosci.AddRow(naleznosc);
                        naleznosc.Kwota = body.wartosc;
                        platnosc = dokumentNewSession.Platnosci.Cast<Platnosc>().FirstOrDefault();
                    }

                    // A zero amount is logged and the method returns before Commit and Save, so
                    // nothing from this session is stored.
                    if (platnosc.Kwota.Value == 0)
                    {
                        ToolsModel.SaveLogToFile($"Dokument '{dokumentNewSession}' ma zerową wartość. Niemożliwe jest utworzenie płatności i przypisanie sposobu zapłaty.", enovaConfig);
                        return;
                    }

                    platnosc.SposobZaplaty = sposobZaplaty;
                    t.Commit();
                }
                sessionNew.Save();
            }
        }

        /// <summary>
        /// A null state leaves the document as it is. This runs after the payment step and before
        /// fiscal printing, which checks for the approved state.
        /// </summary>
        private static void setDokumentStan(ApiDokumentHandlowy body, DokumentHandlowy dokument)
        {
            if (body.stan == null)
                return;

            using (var sessionNew = dokument.Session.Login.CreateSession(false, false))
            {
                var hm = HandelModule.GetInstance(sessionNew);
                DokumentHandlowy dokumentNewSession = hm.DokHandlowe[dokument.ID];
                using (var t = sessionNew.Logout(true))
                {
                    // The posted integer is cast to the enum without a range check.
                    dokumentNewSession.Stan = (StanDokumentuHandlowego)body.stan;
                    t.Commit();
                }
                sessionNew.Save();
            }
        }

        /// <summary>
        /// Prints a receipt only when a printer name is posted, the reloaded document is approved,
        /// its definition is fiscal and no receipt was printed yet, so repeating the call does not
        /// print twice. A printer name that matches nothing throws, which in the batch counts the
        /// document as an error after it was saved.
        /// </summary>
        private static void fiskalizujDokument(ApiDokumentHandlowy body, DokumentHandlowy dokument)
        {
            if (string.IsNullOrEmpty(body.nazwa_drukarki_fiskalnej))
                return;

            using (var sessionNew = dokument.Session.Login.CreateSession(false, false))
            {
                var hm = HandelModule.GetInstance(sessionNew);
                var dokumentNewSession = hm.DokHandlowe[dokument.ID];
                if (dokumentNewSession.Stan != StanDokumentuHandlowego.Zatwierdzony || dokumentNewSession.Definicja.Fiskalizowany == false || dokumentNewSession.ParagonZostałWydrukowany)
                {
                    return;
                }

                // The printer is found by exact name through a scan of WgNazwy.
                var drukarkaFiskalna = hm.DrukarkiFiskalne.WgNazwy.Where(df => df.Nazwa == body.nazwa_drukarki_fiskalnej).FirstOrDefault();
                if (drukarkaFiskalna == null)
                {
                    throw new ExceptionWithoutStack("Nie znaleziono drukarki fiskalnej o nazwie '" + body.nazwa_drukarki_fiskalnej + "'.");
                }

                var fiscalPrinterApi = new FiscalPrinterAPI(sessionNew);
                fiscalPrinterApi.Fiskalizuj(dokumentNewSession, body.nazwa_drukarki_fiskalnej);
                sessionNew.Save();
            }
        }
    }
}
