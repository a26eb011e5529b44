/*
 * Maps enova Kontrahent rows to and from the API shape, and serves list reads, single-row reads
 * and batch insert/update. Reads go through ToolsModel, which builds a condition on the WgKodu
 * index from the API parameters and uses getCondPropertyName to translate their names. The row
 * constructor then wraps each result. When a list query by NIP finds nothing, the NIP constructor
 * asks the GUS-BIR worker instead. Writes call getKontrahent to find or create the row, then
 * SetKontrahent to fill it, and each item runs in its own session and Logout transaction.
 */
using enova365.DalviVio.UI.Models.Enova;
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.CRM.Workers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace enova365.DalviVio.UI.Models.Api;

/// <summary>
/// API transfer object for a contractor; filter parameters refer to its lower-case property names,
/// as translated in getCondPropertyName.
/// </summary>
public class ApiKontrahent : IApiHaveFeatures
{
    public int? id { get; set; }
    public string? guid { get; set; }
    public string? kod { get; set; }
    public string? nip { get; set; }
    public string? nazwa { get; set; }
    public ApiAdres? adres { get; set; }
    public ApiAdres? adres_do_korespondencji { get; set; }
    public string? email { get; set; }
    public string? note { get; set; }
    public bool blokada { get; set; }
    public string? last_change_info_time { get; set; }
    public ApiFeatureValue[]? features { get; set; }

    public ApiKontrahent()
    {
    }

    /// <summary>
    /// Copies the row's fields; a null row leaves every property at its default. An address stays
    /// null when enova reports it empty, so clients see no difference between a missing address and
    /// an empty one. parameters is passed on only to ApiFeatureValue.GetAllByRow to build the
    /// features array.
    /// </summary>
    public ApiKontrahent(Kontrahent? kontrahent, List<ApiParameter>? parameters = null)
    {
        if (kontrahent == null)
            return;

        id = kontrahent.ID;
        guid = kontrahent.Guid.ToString();
        kod = kontrahent.Kod;
        nip = kontrahent.NIP;
        nazwa = kontrahent.Nazwa;

        if (!kontrahent.Adres.IsEmpty())
            adres = new ApiAdres(kontrahent.Adres);

        if (!kontrahent.AdresDoKorespondencji.IsEmpty())
            adres_do_korespondencji = new ApiAdres(kontrahent.AdresDoKorespondencji);

        email = kontrahent.EMAIL;
        note = kontrahent.Note;
        blokada = kontrahent.Blokada;
        // With no change info this field is an empty string rather than null.
        last_change_info_time = kontrahent.LastChangeInfo?.Time == null ? "" : kontrahent.LastChangeInfo?.Time.ToString("yyyy-MM-dd");
        features = ApiFeatureValue.GetAllByRow(kontrahent, parameters);
    }

    /// <summary>
    /// Builds an object from GUS-BIR data for the given NIP without reading existing rows. A new
    /// Kontrahent is added in a separate session so the worker has its generic row parameter, and
    /// this constructor calls no Commit or Save on that session. If GUS returns an empty name,
    /// every property stays at its default, nip included.
    /// </summary>
    public ApiKontrahent(Soneta.Business.Session session, string nip)
    {
        using var logSession = session.Login.CreateSession(false, false); // jednoczesne tworzenei kontrahenta + pobieranie danych z GUS-BIR powodują problemy z Enova365 (komunikat: nie można wykonać zapisu w momencie zalogowania do systemu)
        // Both are declared with using, so the Logout scope and the session close when the
        // constructor ends.
        using var logout = logSession.Logout(true);

        var cm = CRMModule.GetInstance(logSession);
        var kontrahent = new Kontrahent();
        cm.Kontrahenci.AddRow(kontrahent);
        kontrahent.NIP = nip;
        var context = Context.Empty.Clone(logSession);
        var gusParams = new GusParams(context);
        gusParams.Nip = nip;
        context.Set(gusParams);
        context.Set(kontrahent); // generyczny parametr dla workera jest kontrahent
        // The worker is created from the context after both GusParams and the Kontrahent are set
        // on it, and DaneZGus runs only after that.
        var gus = (DaneZGusBirWorker)context.CreateObject(null, typeof(DaneZGusBirWorker), null);
        gus.DaneZGus();

        if (!string.IsNullOrEmpty(gus.GUSobj.Nazwa))
        {
            adres = new ApiAdres(gus.GUSobj.Adres);
            email = gus.GUSobj.EMAIL;
            nazwa = gus.GUSobj.Nazwa;
            this.nip = gus.GUSobj.NIP;
        }
    }

    /// <summary>
    /// Translates an API filter property name into an enova field path for ToolsModel, and returns
    /// null for names it does not know. enumType is non-null only for adres.wojewodztwo, where it
    /// is typeof(Wojewodztwa). Example: "adres.miejscowosc" becomes "Adres.Miejscowosc", and
    /// "features.Kolor" becomes "Features.Kolor".
    /// </summary>
    private static string? getCondPropertyName(string propertyName, out Type? enumType)
    {
        enumType = null;
        if (propertyName == nameof(id))
            return nameof(Kontrahent.ID);
        if (propertyName == nameof(guid))
            return nameof(Kontrahent.Guid);
        if (propertyName == nameof(kod))
            return nameof(Kontrahent.Kod);
        if (propertyName == nameof(nip))
            return nameof(Kontrahent.NIP);
        if (propertyName == nameof(nazwa))
            return nameof(Kontrahent.Nazwa);
        if (propertyName == $"{nameof(adres)}.{nameof(adres.kod_pocztowy)}")
            return $"{nameof(Kontrahent.Adres)}.{nameof(Adres.KodPocztowy)}";
        if (propertyName == $"{nameof(adres)}.{nameof(adres.miejscowosc)}")
            return $"{nameof(Kontrahent.Adres)}.{nameof(Adres.Miejscowosc)}";
        if (propertyName == $"{nameof(adres)}.{nameof(adres.wojewodztwo)}")
        {
            enumType = typeof(Wojewodztwa);
            return $"{nameof(Kontrahent.Adres)}.{nameof(Adres.Wojewodztwo)}";
        }
        if (propertyName == nameof(email))
            return nameof(Kontrahent.EMAIL);
        if (propertyName == nameof(note))
            return nameof(Kontrahent.Note);
        if (propertyName == nameof(blokada))
            return nameof(Kontrahent.Blokada);
        if (propertyName.StartsWith($"{nameof(features)}."))
        {
            var fieldName = propertyName.Replace($"{nameof(features)}.", "");
            return $"{nameof(Kontrahent.Features)}.{fieldName}";
        }
        return null;
    }

    /// <summary>
    /// Pobiera listę kontrahentów.
    /// </summary>
    public static List<ApiKontrahent> GetKontrahenci(Soneta.Business.Session session, List<ApiParameter> parameters, out int count)
    {
        // count is the size of the sequence from GetWithClearParameters, taken before
        // GetWithExtraParameters produces the returned rows, so it can differ from the list
        // length.
        var cm = CRMModule.GetInstance(session);
        var condition = ToolsModel.GetCondition(parameters, getCondPropertyName);
        var kontrahenci = cm.Kontrahenci.WgKodu[condition]
            .OrderBy(k => k.Nazwa);
        var kontrahenciClear = ToolsModel.GetWithClearParameters(kontrahenci, parameters, getCondPropertyName);
        count = kontrahenciClear.Count();
        var kontrahenciResult = ToolsModel.GetWithExtraParameters(kontrahenciClear, parameters, getCondPropertyName);

        var result = new List<ApiKontrahent>();
        // The GUS fallback runs only when nothing was found and exactly one parameter has a
        // relation. It also needs a nip parameter with relation "=" and a non-empty string
        // value_cleared. Example: a single filter nip = X with no match returns one GUS-built
        // object with id null, while count stays 0. If the fallback condition holds but no such
        // nip parameter exists, the result is empty.
        if (kontrahenciResult.Count == 0 && parameters.Where(p => !string.IsNullOrEmpty(p.relation)).Count() == 1)
        {
            // jeżeli jeden warunek z relacją i nie znaleziono to dodatkowo szukamy w GUS: wymaga to czasu, dlatego dodatkowa sprawdza
            var nipObj = (parameters.FirstOrDefault(p => p.property == nameof(ApiKontrahent.nip) && p.relation == "=" && p.value_cleared is string v && !string.IsNullOrEmpty(v))?.value_cleared);
            if (nipObj != null)
            {
                var nip = nipObj as string;
                if (!string.IsNullOrEmpty(nip))
                {
                    result.Add(new ApiKontrahent(session, nip));
                }
            }
        }
        else
        {
            foreach (var kontrahent in kontrahenciResult)
            {
                result.Add(new ApiKontrahent(kontrahent, parameters));
            }
        }
        // The rows are sorted again by nazwa after mapping, and the single GUS result goes through
        // the same sort; the default comparer puts null names first.
        return result.OrderBy(k => k.nazwa).ToList();
    }

    /// <summary>
    /// Pobiera kontrahenta z bazy danych wg key.
    /// </summary>
    public static ApiKontrahent GetKontrahent(Soneta.Business.Session session, int id)
    {
        var cm = CRMModule.GetInstance(session);
        // The row is fetched by numeric ID; if the indexer yields null, the constructor returns an
        // object with every property at its default.
        var kontrahent = cm.Kontrahenci[id];
        var parameters = new List<ApiParameter>()
        {
            new ApiParameter() { property = "with_features" }, // chcemy dostać listę cech
        };
        return new ApiKontrahent(kontrahent, parameters);
    }

    private static void validateBodyInsertUpdateKontrahenci(List<ApiKontrahent> body)
    {
    }

    /// <summary>
    /// Finds the row the body refers to: first by id, then by guid if the id finds nothing. The
    /// empty catch swallows exceptions from Guid.Parse or the lookup. isUpdate is true only when an
    /// existing row was found. Otherwise a new Kontrahent is returned that is not yet in any table,
    /// and SetKontrahent adds it. Example: id 7 not found plus the guid of an existing row gives
    /// that row with isUpdate true.
    /// </summary>
    private static Kontrahent getKontrahent(ApiKontrahent body, CRMModule cm, out bool isUpdate)
    {
        Kontrahent? kontrahent = null;
        isUpdate = false;
        if (body.id.HasValue)
        {
            kontrahent = cm.Kontrahenci[body.id.Value];
            isUpdate = kontrahent != null;
        }
        if (kontrahent == null && !string.IsNullOrEmpty(body.guid))
        {
            try
            {
                kontrahent = cm.Kontrahenci[Guid.Parse(body.guid)];
            }
            catch { }
            isUpdate = kontrahent != null;
        }
        return kontrahent == null ? new Kontrahent() : kontrahent;
    }

    /// <summary>
    /// Fills a Kontrahent from the body. For a new row it first adds the row to cm.Kontrahenci and
    /// keeps the sent guid, if any. InsertUpdateKontrahenci calls it inside a Logout transaction.
    /// </summary>
    public static Kontrahent SetKontrahent(ApiKontrahent body, CRMModule cm, Kontrahent kontrahent, bool isUpdate)
    {
        if (!isUpdate)
        {
            cm.Kontrahenci.AddRow(kontrahent);
            if (!string.IsNullOrEmpty(body.guid))
            {
                kontrahent.Guid = Guid.Parse(body.guid);
            }
        }

        // ClearNip normalises the NIP. A missing NIP, or one cleared to null, is stored as an
        // empty string, and a missing kod is stored as "?".
        var nipCleared = ToolsModel.ClearNip(body.nip);
        kontrahent.NIP = ToolsModel.ClearNip(body.nip) ?? "";
        kontrahent.Kod = body.kod ?? "?";
        // The GUS branch runs only when a NIP is given and both nazwa and adres are absent; a body
        // with a name but no address, or an address but no name, takes the API branch. In the GUS
        // branch no name, address or e-mail is copied from the body. The row goes to the worker
        // through the context, and an empty GUS name throws, which the caller records as an item
        // error.
        if (!string.IsNullOrEmpty(nipCleared) && string.IsNullOrEmpty(body.nazwa) && body.adres == null)
        {
            // nie podano nazwy i adresu więc wykorzystajemy dane z GUS-BIR
            var context = Context.Empty.Clone(cm.Session);
            var gusParams = new GusParams(context);
            gusParams.Nip = kontrahent.NIP;
            context.Set(gusParams);
            context.Set(kontrahent); // generyczny parametr dla workera jest kontrahent
            var gus = (DaneZGusBirWorker)context.CreateObject(null, typeof(DaneZGusBirWorker), null);
            gus.DaneZGus();
            if (string.IsNullOrEmpty(gus.GUSobj.Nazwa))
                throw new ExceptionWithoutStack($"Nie znaleziono kontrahenta o NIPie '{nipCleared}' w bazie GUS-BIR.");
        }
        else
        {
            // dane kontrahenta są wysłane tu przez API
            kontrahent.Nazwa = body.nazwa;
            // Each address field falls back to an empty string, so omitting adres on an update
            // overwrites the stored address with empty values.
            kontrahent.Adres.KodKraju = body.adres?.kod_kraju ?? "";
            kontrahent.Adres.Ulica = body.adres?.ulica ?? "";
            kontrahent.Adres.NrDomu = body.adres?.nr_domu ?? "";
            kontrahent.Adres.NrLokalu = body.adres?.nr_lokalu ?? "";
            kontrahent.Adres.KodPocztowyS = body.adres?.kod_pocztowy ?? "";
            kontrahent.Adres.Miejscowosc = body.adres?.miejscowosc ?? "";
            // Poczta falls back to miejscowosc when poczta is null or empty, and then to an empty
            // string.
            kontrahent.Adres.Poczta = (string.IsNullOrEmpty(body.adres?.poczta) ? body.adres?.miejscowosc : body.adres?.poczta) ?? "";
            kontrahent.Adres.Telefon = body.adres?.telefon_substr ?? "";
            // An empty voivodeship becomes Wojewodztwa.dolnoślaskie. Any other text goes to
            // Enum.Parse, which is case-sensitive and throws on an unknown name, so the item ends
            // as an error.
            kontrahent.Adres.Wojewodztwo = string.IsNullOrEmpty(body.adres?.wojewodztwo) ? Wojewodztwa.dolnoślaskie : (Wojewodztwa)Enum.Parse(typeof(Wojewodztwa), body.adres?.wojewodztwo!);
            kontrahent.AdresDoKorespondencji.KodKraju = body.adres_do_korespondencji?.kod_kraju ?? "";
            kontrahent.AdresDoKorespondencji.Ulica = body.adres_do_korespondencji?.ulica ?? "";
            kontrahent.AdresDoKorespondencji.NrDomu = body.adres_do_korespondencji?.nr_domu ?? "";
            kontrahent.AdresDoKorespondencji.NrLokalu = body.adres_do_korespondencji?.nr_lokalu ?? "";
            kontrahent.AdresDoKorespondencji.KodPocztowyS = body.adres_do_korespondencji?.kod_pocztowy ?? "";
            kontrahent.AdresDoKorespondencji.Miejscowosc = body.adres_do_korespondencji?.miejscowosc ?? "";
            kontrahent.AdresDoKorespondencji.Poczta = (string.IsNullOrEmpty(body.adres_do_korespondencji?.poczta) ? body.adres_do_korespondencji?.miejscowosc : body.adres_do_korespondencji?.poczta) ?? "";
            kontrahent.AdresDoKorespondencji.Telefon = body.adres_do_korespondencji?.telefon_substr ?? "";
            kontrahent.AdresDoKorespondencji.Wojewodztwo = string.IsNullOrEmpty(body.adres_do_korespondencji?.wojewodztwo) ? Wojewodztwa.dolnoślaskie : (Wojewodztwa)Enum.Parse(typeof(Wojewodztwa), body.adres_do_korespondencji?.wojewodztwo!);
            kontrahent.EMAIL = body.email ?? "";
        }
        // Line breaks in the note are stored as <BR>; a null note stays null.
        kontrahent.Note = body.note?.Replace("\n", "<BR>");
        kontrahent.Blokada = body.blokada;
        // The check reads the stored value, so it sees the cleared NIP, not body.nip.
        if (string.IsNullOrEmpty(kontrahent.NIP))
        {
            // jeżeli nie podano NIP to podmiot muszi być prywatny (tak ma nie validator enova dla zgody GIODO -> http://jira.enova.pl/browse/EOD2-8059)
            kontrahent.StatusPodmiotu = StatusPodmiotu.OsobaPrywatna;
            kontrahent.ZgodnoscGIODOPotwierdzona = true;
        }
        // The country code comes from body.adres even in the GUS branch, so a body without adres
        // passes null here. When a country row is found, RodzajPodmiotu becomes Unijny for an EU
        // country and Zagraniczny otherwise, and it is written only if it differs from the current
        // value.
        var krajTbl = KontrahenciTools.GetEnovaKrajKontrahenta(cm.Session, body.adres?.kod_kraju);
        if (krajTbl != null)
        {
            var rodzajPodmiotu = kontrahent.RodzajPodmiotu; // ustawia się na podstawie RodzajPodmiotu z definicji kraju w enova + NIP
            var rodzajPodmiotuTemp = krajTbl.UE ? RodzajPodmiotu.Unijny : RodzajPodmiotu.Zagraniczny;
            if (rodzajPodmiotu != rodzajPodmiotuTemp)
            {
                // safe update
                kontrahent.RodzajPodmiotu = rodzajPodmiotuTemp;
            }
        }

        // cechy
        ApiFeatureValue.SetValues(kontrahent, body);

        return kontrahent;
    }

    /// <summary>
    /// Dodaje lub aktualizuje listę kontrahentów na podstawie operacji insert/update.
    /// </summary>
    public static OperationStatus InsertUpdateKontrahenci(Soneta.Business.Session session, EnovaConfig enovaConfig, List<ApiKontrahent> body)
    {
        validateBodyInsertUpdateKontrahenci(body);

        var countAll = body.Count;
        var countInsert = 0;
        var countUpdate = 0;
        var countError = 0;
        var msg = string.Empty;
        var ids = new List<int>();

        // Counts and messages accumulate over all items, and a failing item does not stop the
        // loop.
        foreach (var o in body)
        {
            Kontrahent? k = null;
            var isUpdate = false;
            try
            {
                // Each item gets its own session and is saved before the next item starts.
                using (Soneta.Business.Session logSession = session.Login.CreateSession(false, false)) // ze względu na GUS-BIR i gdy powstanie nowy NIP muszi być ten przełacznik
                {
                    var cm = CRMModule.GetInstance(logSession);
                    // getKontrahent runs before the Logout transaction opens. SetKontrahent, which
                    // adds and edits the row, runs inside the transaction, followed by Commit and
                    // then Save.
                    k = getKontrahent(o, cm, out isUpdate);
                    using (var work = logSession.Logout(true))
                    {
                        SetKontrahent(o, cm, k, isUpdate);
                        work.Commit();
                    }
                    logSession.Save();
                    // ids gets the new ID for an insert and 0 for an update; failed items add
                    // nothing. Example: body [update, insert, failure] gives ids [0, newId] and
                    // counts 3/1/1/1.
                    ids.Add(isUpdate ? 0 : k.ID);
                }
                countInsert = isUpdate ? countInsert : countInsert + 1;
                countUpdate = isUpdate ? countUpdate + 1 : countUpdate;
            }
            catch (Exception e)
            {
                // Each error is appended on a new line, and the returned status is still built
                // with true.
                msg += Environment.NewLine + "Wystąpił błąd podczas dodawania/aktualizacji kontrahenta: " + e.Message;
                countError++;
            }
        }
        return new OperationStatus(true, msg: $"Zakończono dodawanie/aktualizację kontrahentów. Razem/Dodano/Zaktualizowano/Błędy: {countAll}/{countInsert}/{countUpdate}/{countError}." + msg,
            insertedIds: ids);
    }




}
