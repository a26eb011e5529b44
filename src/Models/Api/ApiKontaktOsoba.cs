/*
 * Exposes KontaktOsoba rows through an API model with list, single get, batch insert/update and
 * batch delete. Reading copies fields, the address (only when not empty) and the requested
 * features; GetList filters through a condition, then by kontrahent_id, then by
 * GetWithExtraParameters, and sorts by name. InsertUpdate validates the whole batch first, then
 * handles each item in its own session and transaction, so a failing item is counted and reported
 * without stopping the rest. Delete follows the same per-item pattern, and both report their
 * totals in an OperationStatus message.
 */
using enova365.DalviVio.UI.Models.Enova;
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using static enova365.DalviVio.UI.Models.Tools.ToolsModel;
using Enumerable = System.Linq.Enumerable;

namespace enova365.DalviVio.UI.Models.Api;

public class ApiKontaktOsoba : IApiHaveFeatures
{
    public int? id { get; set; }
    public string? guid { get; set; }
    public int? kontrahent_id { get; set; }
    public string? imie { get; set; }
    public string? nazwisko { get; set; }
    public string? stanowisko { get; set; }
    public string? email { get; set; }
    public ApiAdres? adres { get; set; }
    public string? last_change_info_time { get; set; }

    public ApiFeatureValue[]? features { get; set; }

    public ApiKontaktOsoba() { }

    public ApiKontaktOsoba(KontaktOsoba kontaktOsoba, List<ApiParameter>? parameters = null)
    {
        // A null input yields an object with every field left null.
        if (kontaktOsoba == null) return;
        id = kontaktOsoba.ID;
        guid = kontaktOsoba.Guid.ToString();
        kontrahent_id = kontaktOsoba.Kontrahent?.ID;
        imie = kontaktOsoba.Imie;
        nazwisko = kontaktOsoba.Nazwisko;
        stanowisko = kontaktOsoba.Stanowisko;
        email = kontaktOsoba.EMAIL;
        // Left null for an empty address so the JSON omits an address block with no data.
        if (!kontaktOsoba.Adres.IsEmpty())
            adres = new ApiAdres(kontaktOsoba.Adres);
        // Empty string when there is no change info, otherwise only the date part.
        last_change_info_time = kontaktOsoba.LastChangeInfo == null ? "" : kontaktOsoba.LastChangeInfo.Time.ToString("yyyy-MM-dd");
        features = ApiFeatureValue.GetAllByRow(kontaktOsoba, parameters);
    }

    /// <summary>
    /// Maps filter names to KontaktOsoba paths; a prefixed name such as "features.X" becomes
    /// "Features.X", and unknown names return null.
    /// </summary>
    static string? getCondPropertyName(string propertyName, out Type? enumType)
    {
        enumType = null;

        if (propertyName == "id") return nameof(KontaktOsoba.ID);
        else if (propertyName == "guid") return nameof(KontaktOsoba.Guid);
        else if (propertyName.StartsWith("features."))
        {
            string p = propertyName.Replace("features.", "");
            return $"{nameof(KontaktOsoba.Features)}.{p}";
        }
        else return null;
    }

    public static List<ApiKontaktOsoba> GetList(Session session, List<ApiParameter> parameters)
    {
        var cm = CRMModule.GetInstance(session);
        var condition = GetCondition(parameters, getCondPropertyName);
        var key = cm.KontaktyOsoby.WgKontrahent[condition];

        // kontrahent_id, before paging
        var kontaktyKontrahenta = key.Where(i => i.Kontrahent?.ID.ToString() == parameters.Where(p => p.property == "kontrahent_id").First().value.ToString());

        // The kontrahent_id filter above compares IDs as text against the parameter's value, and
        // it runs before GetWithExtraParameters.
        var qList = GetWithExtraParameters(kontaktyKontrahenta, parameters, getCondPropertyName);

        List<ApiKontaktOsoba> apiKontaktyOsoby = [];

        foreach (var kontaktOsoba in qList)
        {
            apiKontaktyOsoby.Add(new ApiKontaktOsoba(kontaktOsoba, parameters));
        }

        // Sorting runs on the converted list, by surname and then by first name.
        return apiKontaktyOsoby.OrderBy(i => i.nazwisko).ThenBy(i => i.imie).ToList();
    }

    public static ApiKontaktOsoba Get(Session session, int id)
    {
        var cm = CRMModule.GetInstance(session);
        var qItem = cm.KontaktyOsoby[id];
        // A with_features parameter without a value has no JObject, so every feature of the row is
        // returned.
        var parameters = new List<ApiParameter>() { new ApiParameter() { property = "with_features" } };
        return new ApiKontaktOsoba(qItem, parameters);
    }

    /// <summary>
    /// Checks the whole batch before any write, so one item missing a required field rejects the
    /// entire request with an exception.
    /// </summary>
    static void validateBodyInsertUpdate(List<ApiKontaktOsoba> body)
    {
        if (body.Any(i => !i.kontrahent_id.HasValue))
            throw new ExceptionWithoutStack("Pole '*.kontrahent_id' jest wymagane.");
        if (body.Any(i => string.IsNullOrEmpty(i.imie)))
            throw new ExceptionWithoutStack("Pole '*.imie' jest wymagane.");
        if (body.Any(i => string.IsNullOrEmpty(i.nazwisko)))
            throw new ExceptionWithoutStack("Pole '*.nazwisko' jest wymagane.");
    }

    /// <summary>
    /// An id takes precedence over a guid; when the lookup yields null, or the guid fails to parse
    /// or resolve, a new unattached KontaktOsoba is returned and isUpdate stays false.
    /// </summary>
    static KontaktOsoba getEnovaItem(ApiKontaktOsoba body, CRMModule cm, out bool isUpdate)
    {
        KontaktOsoba? eK = null;
        isUpdate = false;

        if (body.id.HasValue)
        {
            eK = cm.KontaktyOsoby[body.id.Value];
            isUpdate = eK != null;
        }
        else if (!string.IsNullOrEmpty(body.guid))
        {
            try { eK = cm.KontaktyOsoby[Guid.Parse(body.guid)]; } catch { }
            isUpdate = eK != null;
        }

        return eK ?? new KontaktOsoba();
    }

    public static OperationStatus InsertUpdate(Session session, EnovaConfig enovaConfig, List<ApiKontaktOsoba> body)
    {
        validateBodyInsertUpdate(body);

        int rowsCount = body.Count;
        int sumOkInsert = 0;
        int sumOkUpdate = 0;
        int sumErr = 0;
        string sumMessage = string.Empty;
        List<int> ids = [];

        foreach (var iBody in body)
        {
            KontaktOsoba? eK = null;
            bool isUpdate = false;

            try
            {
                // A separate session per item lets each item be committed and saved on its own, so
                // earlier successes stay saved when a later item fails.
                using (var logS = session.Login.CreateSession(false, false))
                {
                    var cm = CRMModule.GetInstance(logS);

                    eK = getEnovaItem(iBody, cm, out isUpdate);

                    using (var tr = logS.Logout(true))
                    {
                        if (!isUpdate)
                        {
                            // New rows are added to the table before the body's guid is applied;
                            // the guid is set only on insert.
                            cm.KontaktyOsoby.AddRow(eK);
                            if (!string.IsNullOrEmpty(iBody.guid))
                                eK.Guid = Guid.Parse(iBody.guid);
                        }

                        eK.Kontrahent = cm.Kontrahenci[iBody.kontrahent_id.Value];

                        eK.Imie = iBody.imie;
                        eK.Nazwisko = iBody.nazwisko;
                        eK.Stanowisko = iBody.stanowisko ?? "";

                        // Every address field is overwritten, so omitting adres in the body blanks
                        // the stored address.
                        eK.Adres.KodKraju = iBody.adres?.kod_kraju ?? "";
                        eK.Adres.Ulica = iBody.adres?.ulica ?? "";
                        eK.Adres.NrDomu = iBody.adres?.nr_domu ?? "";
                        eK.Adres.NrLokalu = iBody.adres?.nr_lokalu ?? "";
                        eK.Adres.KodPocztowyS = iBody.adres?.kod_pocztowy ?? "";
                        eK.Adres.Miejscowosc = iBody.adres?.miejscowosc ?? "";
                        // Poczta falls back to miejscowosc when poczta is empty.
                        eK.Adres.Poczta = (string.IsNullOrEmpty(iBody.adres?.poczta) ? iBody.adres?.miejscowosc : iBody.adres?.poczta) ?? "";
                        eK.Adres.Telefon = iBody.adres?.telefon_substr ?? "";
                        // The region is parsed by enum member name; an empty value resets it to
                        // the enum default, and an unknown name throws and fails only this item.
                        eK.Adres.Wojewodztwo = string.IsNullOrEmpty(iBody.adres?.wojewodztwo) ? default(Wojewodztwa) : (Wojewodztwa)Enum.Parse(typeof(Wojewodztwa), iBody.adres.wojewodztwo);

                        eK.EMAIL = iBody.email ?? "";
                        eK.ZgodnoscGIODOPotwierdzona = true;

                        // Features are written after the fixed fields, inside the same
                        // transaction, so a feature conversion error rolls back this item.
                        ApiFeatureValue.SetValues(eK, iBody);

                        tr.Commit();
                    }

                    // Commit and then Save run in this order, once per item.
                    logS.Save();

                    // Inserts report the new ID and updates report 0, giving one entry per
                    // successful item in body order.
                    ids.Add(isUpdate ? 0 : eK.ID);
                }
                sumOkInsert = isUpdate ? sumOkInsert : sumOkInsert + 1;
                sumOkUpdate = isUpdate ? sumOkUpdate + 1 : sumOkUpdate;
            }
            catch (Exception ex)
            {
                // The failing item adds its message and counts as an error; the loop continues
                // with the next item.
                sumMessage += Environment.NewLine + "Wystąpił błąd podczas dodawania/aktualizacji osoby kontaktowej: " + ex.Message;
                sumErr++;
            }
        }

        // The status flag is true whenever the loop completes, even with per-item errors; only a
        // validation failure escapes as an exception.
        return new OperationStatus(true, $"Zakończono dodawanie/aktualizację osób kontaktowych. Razem/Dodano/Zaktualizowano/Błędy: {rowsCount}/{sumOkInsert}/{sumOkUpdate}/{sumErr}.{sumMessage}", ids);
    }

    public static OperationStatus Delete(Session session, int[] ids)
    {
        ValidateBodyDelete(ids);
        int rowsCount = ids.Length;
        int sumOk = 0;
        int sumErr = 0;
        string sumMessage = string.Empty;

        foreach (var id in ids)
        {
            KontaktOsoba? eK = null;

            try
            {
                using (var logS = session.Login.CreateSession(false, false))
                {
                    var cm = CRMModule.GetInstance(logS);

                    // A failed lookup is treated like a missing row: it is reported and skipped,
                    // and continue leaves the using block so the session is disposed.
                    try { eK = cm.KontaktyOsoby[id]; } catch { }
                    if (eK == null)
                    {
                        sumMessage += $"{Environment.NewLine}Osoba kontaktowa o ID '{id}' nie została znaleziona.";
                        sumErr++;
                        continue;
                    }

                    using (var tr = logS.Logout(true))
                    {
                        eK.Delete();

                        tr.Commit();
                    }
                    logS.Save();

                    sumOk++;
                }
            }
            catch (Exception ex)
            {
                // eK is still null if the failure happened before the lookup, leaving the quoted
                // name empty.
                sumMessage += $"{Environment.NewLine}Wystąpił błąd podczas usuwania osoby kontaktowej o ID '{id}' ('{eK}'): {ex.Message}";
                sumErr++;
            }
        }

        // No ID list is returned for deletions.
        return new OperationStatus(true, $"Zakończono usuwanie osób kontaktowych. Razem/Usunięto/Błędy: {rowsCount}/{sumOk}/{sumErr}.{sumMessage}", null);
    }
}
