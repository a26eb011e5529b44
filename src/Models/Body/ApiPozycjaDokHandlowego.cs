/*
 * Converts trade document lines to the API model and writes batches of them back. Insert/update
 * first checks the whole body, so a line missing dokument_id or towar.id rejects the batch before
 * anything is written. After that, each line, like each ID in delete, gets its own session and
 * transaction, so one failure does not undo the others. Errors are caught per item and gathered
 * into the message, and the returned OperationStatus reports success with the totals even when
 * every item failed.
 */
using enova365.DalviVio.UI.Models.Api;
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Handel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace enova365.DalviVio.UI.Models.Body
{
    /// <summary>
    /// API model of a trade document line, used both for reading (from PozycjaDokHandlowego) and as
    /// the body for insert and update.
    /// </summary>
    public class ApiPozycjaDokHandlowego : IApiHaveFeatures
    {
        public int? id { get; set; }
        public int? dokument_id { get; set; }
        public int? lp { get; set; }
        public ApiTowar towar { get; set; }
        public double ilosc { get; set; }
        public string jednostka { get; set; }
        public double cena { get; set; }
        public decimal definicja_stawki_stawka_procent { get; set; }
        public double? rabat { get; set; }
        public double kwota_rabatu { get; set; }
        public string pelna_nazwa { get; set; }
        public string waluta { get; set; }
        public ApiFeatureValue[] features { get; set; }

        public ApiPozycjaDokHandlowego() { }

        /// <summary>
        /// A null line leaves every property at its default.
        /// </summary>
        public ApiPozycjaDokHandlowego(PozycjaDokHandlowego pozycja, List<ApiParameter> parameters = null)
        {
            if (pozycja == null)
                return;

            this.id = pozycja.ID;
            // Null when the line has no document.
            this.dokument_id = pozycja.Dokument?.ID;
            this.lp = pozycja.Lp;
            this.towar = new ApiTowar(pozycja.Towar);
            // ilosc and jednostka split the one Ilosc into its number and its unit symbol.
            this.ilosc = pozycja.Ilosc.Value;
            this.jednostka = pozycja.Ilosc.Symbol;
            this.cena = (double)pozycja.Cena.Value;
            this.definicja_stawki_stawka_procent = (decimal)pozycja.DefinicjaStawki.Stawka.Procent;
            // Rabat is sent as a percent number, as on the document.
            this.rabat = (double)((decimal)pozycja.Rabat * 100);
            // The discount amount is the price less the discounted price, as it is written.
            this.kwota_rabatu = (double)(pozycja.Cena.Value - pozycja.CenaBruttoPoRabacie.Value);
            this.pelna_nazwa = pozycja.PełnaNazwa;
            // The currency is the symbol of the line's price.
            this.waluta = pozycja.Cena.Symbol;
            this.features = ApiFeatureValue.GetAllByRow(pozycja, parameters);
        }

        /// <summary>
        /// A null body throws ArgumentNullException from Any before any check runs.
        /// </summary>
        private static void validateBodyInsertUpdatePozycjeDokHan(List<ApiPozycjaDokHandlowego> body)
        {
            if (body.Any(p => p.dokument_id == null))
                throw new ExceptionWithoutStack("Pole '*.dokument_id' jest wymagane.");
            if (body.Any(p => p.towar == null || !p.towar.id.HasValue))
                throw new ExceptionWithoutStack("Pole '*.towar.id' jest wymagane.");
        }

        /// <summary>
        /// Each line is written in its own session; a line with a known id is updated, any other is
        /// added to the document given by dokument_id.
        /// </summary>
        public static OperationStatus InsertUpdatePozycjeDokHan(Soneta.Business.Session session, List<ApiPozycjaDokHandlowego> body)
        {
            validateBodyInsertUpdatePozycjeDokHan(body);

            int pozCountAll = body.Count;
            int pozCountAdd = 0;
            int pozCountUpd = 0;
            int pozCountErr = 0;
            string message = string.Empty;
            var pozycjeIds = new List<int>();

            foreach (var b in body)
            {
                try
                {
                    // Opened from the caller's login, so each line is saved on its own and a
                    // failure leaves the lines saved before it in place.
                    using (Soneta.Business.Session sessionNew = session.Login.CreateSession(false, false))
                    {
                        var hm = HandelModule.GetInstance(sessionNew);
                        // An unknown dokument_id throws here; the catch below counts it as an
                        // error and goes on to the next line.
                        var dokument = hm.DokHandlowe[(int)b.dokument_id] ?? throw new ExceptionWithoutStack($"Nie znaleziono dokumentu o ID '{b.dokument_id}'.");
                        // Decided before writing, so a body id that matches no existing line is
                        // counted as an add.
                        bool isUpdate = b.id != null && hm.PozycjeDokHan[(int)b.id] != null;
                        PozycjaDokHandlowego pozycja;

                        using (var t = sessionNew.Logout(true))
                        {
                            // setPozycja gets a throwaway ApiDokumentHandlowy that carries only
                            // the target document's korekta flag.
                            pozycja = ApiDokumentHandlowy.setPozycja(new ApiDokumentHandlowy() { korekta = dokument.Korekta }, b, hm, dokument);
                            t.Commit();
                        }
                        // Commit closes the edit inside the session, and Save then stores the
                        // session's changes; a line that throws before this point is not stored.
                        sessionNew.Save();

                        // One entry per successful line: 0 for an update and the new ID for an
                        // add. Failed lines add nothing, so an update, an add given ID 57 and a
                        // failing add give [0, 57], and positions need not match the body.
                        pozycjeIds.Add(isUpdate ? 0 : pozycja.ID);
                        pozCountAdd = isUpdate ? pozCountAdd : pozCountAdd + 1;
                        pozCountUpd = isUpdate ? pozCountUpd + 1 : pozCountUpd;
                    }
                }
                catch (Exception e)
                {
                    // Each error goes on its own line after the summary.
                    message += Environment.NewLine + "Wystąpił błąd podczas dodawania/aktualizacji pozycji dokumentu: " + e.Message;
                    pozCountErr++;
                }
            }
            // Always true; with the three lines above, the totals read 3/1/1/1.
            return new OperationStatus(true, $"Zakończono dodawanie/aktualizację pozycji dokumentów. Razem/Dodano/Zaktualizowano/Błędy: {pozCountAll}/{pozCountAdd}/{pozCountUpd}/{pozCountErr}." + message, pozycjeIds);
        }

        /// <summary>
        /// Each ID is deleted in its own session; unknown lines are counted as errors and skipped.
        /// </summary>
        public static OperationStatus DeletePozycjeDokHan(Soneta.Business.Session session, int[] ids)
        {
            ToolsModel.ValidateBodyDelete(ids);
            int pozCountAll = ids.Length;
            int pozCountDel = 0;
            int pozCountErr = 0;
            string message = string.Empty;

            foreach (int id in ids)
            {
                // Declared outside try so the catch can name the line; it is still null if the
                // lookup itself threw.
                PozycjaDokHandlowego pozycja = null;
                try
                {
                    using (Soneta.Business.Session sessionNew = session.Login.CreateSession(false, false))
                    {
                        var hm = HandelModule.GetInstance(sessionNew);
                        pozycja = hm.PozycjeDokHan[id];
                        if (pozycja == null)
                        {
                            // A missing line counts as an error too; continue leaves the using
                            // block, which disposes the new session.
                            message += $"{Environment.NewLine}Pozycja dokumentu o ID '{id}' nie została znaleziona.";
                            pozCountErr++;
                            continue;
                        }

                        using (var t = sessionNew.Logout(true))
                        {
                            // The delete runs inside its own editing transaction, and Save below
                            // stores it.
                            pozycja.Delete();
                            t.Commit();
                        }
                        sessionNew.Save();
                        pozCountDel++;
                    }
                }
                catch (Exception e)
                {
                    message += $"{Environment.NewLine}Wystąpił błąd podczas usuwania pozycji dokumentu o ID '{id}' ('{pozycja}'): {e.Message}";
                    pozCountErr++;
                }
            }
            // Like insert/update, it reports true whatever the error count.
            return new OperationStatus(true, $"Zakończono usuwanie pozycji dokumentów. Razem/Usunięto/Błędy: {pozCountAll}/{pozCountDel}/{pozCountErr}." + message);
        }
    }
}
