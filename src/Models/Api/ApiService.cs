/*
 * Serves the add-on's API calls against an enova365 session. GetUstawienia returns a settings
 * object in which only the arrays named in the parameter list are filled, each one built from a
 * module's rows, mapped to Api* objects and sorted by name. GetPlik and GetAttachment return file
 * content from the login's storage provider or from a row's external attachment, as Base64 or as
 * text. InsertAttachment and DeleteAttachments write through their own sessions: each opens a
 * transaction, commits it and then saves the session. InvokeExternalDllAction uses reflection to
 * call a method in a DLL that the configuration allows.
 */
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Magazyny;
using Soneta.Tools;
using Soneta.Towary;
using Soneta.Waluty;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace enova365.DalviVio.UI.Models.Api
{
    /// <summary>
    /// Acts as a result container for GetUstawienia, where any property not requested stays null.
    /// All the other members are static helpers.
    /// </summary>
    public class ApiService
    {
        #region Properties

        public ApiMagazyn[] Magazyny { get; set; }
        public ApiDefDokHandlowego[] DefDokHandlowych { get; set; }
        public ApiWojewodztwo[] Wojewodztwa { get; set; }
        public ApiKrajTbl[] KrajeTbl { get; set; }
        public ApiWaluta[] Waluty { get; set; }
        public ApiDefinicjaCeny[] DefinicjeCen { get; set; }
        public Enova.EnovaConfig DllConfig { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The parameter list is used in two ways: each entry's property name picks which array to
        /// fill, and the whole list goes to ToolsModel.GetCondition and to every Api* constructor.
        /// Names that match no property are ignored, and an empty list returns an object with every
        /// property null. If the same name appears twice, that array is built again and replaces
        /// the first.
        /// </summary>
        public static ApiService GetUstawienia(Session session, Enova.EnovaConfig enovaConfig, List<ApiParameter> parameters)
        {
            ApiService service = new ApiService();

            foreach (var parameter in parameters)
            {
                if (parameter.property == nameof(service.Magazyny))
                {
                    MagazynyModule magazynyModule = MagazynyModule.GetInstance(session);
                    RowCondition rowCondition = ToolsModel.GetCondition(parameters, ApiMagazyn.GetCondPropertyName);
                    // The rows are taken from the WgSymbol key under the condition built from the
                    // whole parameter list, and only those that pass ToolsModel.IsRight are kept.
                    var magazyny = magazynyModule.Magazyny.WgSymbol[rowCondition].Where(m => ToolsModel.IsRight(m)).ToList();
                    List<ApiMagazyn> apiMagazyny = new List<ApiMagazyn>();
                    foreach (var magazyn in magazyny)
                    {
                        apiMagazyny.Add(new ApiMagazyn(magazyn, parameters));
                    }
                    // Sorting by the mapped nazwa replaces the symbol order of the key.
                    service.Magazyny = apiMagazyny.OrderBy(m => m.nazwa).ToArray();
                }
                else if (parameter.property == nameof(service.DefDokHandlowych))
                {
                    HandelModule handelModule = HandelModule.GetInstance(session);
                    RowCondition rowCondition = ToolsModel.GetCondition(parameters, ApiDefDokHandlowego.GetCondPropertyName);
                    var defDokHandlowe = handelModule.DefDokHandlowych.WgSymbolu[rowCondition];
                    List<ApiDefDokHandlowego> apiDefDokHandlowe = new List<ApiDefDokHandlowego>();
                    foreach (var defDokHandlowy in defDokHandlowe)
                    {
                        apiDefDokHandlowe.Add(new ApiDefDokHandlowego(defDokHandlowy, parameters));
                    }
                    service.DefDokHandlowych = apiDefDokHandlowe.OrderBy(d => d.nazwa).ToArray();
                }
                else if (parameter.property == nameof(service.Wojewodztwa))
                {
                    // Provinces come from the enum values rather than from the database, so this
                    // branch never touches the session. Each enum member produces one entry.
                    var wojewodztwa = (Wojewodztwa[])Enum.GetValues(typeof(Wojewodztwa));
                    service.Wojewodztwa = wojewodztwa.Select(w => new ApiWojewodztwo(w)).OrderBy(w => w.nazwa).ToArray();
                }
                else if (parameter.property == nameof(service.KrajeTbl))
                {
                    CoreModule coreModule = CoreModule.GetInstance(session);
                    // Unlike Magazyny, DefDokHandlowych and DefinicjeCen, the countries and
                    // currencies take no condition, so every row of the key is returned.
                    var kodKrajuKey = coreModule.KrajeTbl.WgKodu2;
                    List<ApiKrajTbl> apiKrajeTbl = new List<ApiKrajTbl>();
                    foreach (var krajTbl in kodKrajuKey)
                    {
                        apiKrajeTbl.Add(new ApiKrajTbl(krajTbl, parameters));
                    }
                    service.KrajeTbl = apiKrajeTbl.OrderBy(k => k.nazwa).ToArray();
                }
                else if (parameter.property == nameof(service.Waluty))
                {
                    HandelModule handelModule = HandelModule.GetInstance(session);
                    var walutaKey = handelModule.Waluty.Waluty.WgSymbolu;
                    List<ApiWaluta> apiWaluty = new List<ApiWaluta>();
                    foreach (var rawWaluta in walutaKey)
                    {
                        apiWaluty.Add(new ApiWaluta(rawWaluta, parameters));
                    }
                    service.Waluty = apiWaluty.OrderBy(w => w.nazwa).ToArray();
                }
                else if (parameter.property == nameof(service.DefinicjeCen))
                {
                    TowaryModule towaryModule = TowaryModule.GetInstance(session);
                    var condition = ToolsModel.GetCondition(parameters, ApiDefinicjaCeny.GetCondPropertyName);
                    var rawDefinicjeCen = towaryModule.DefinicjeCen.WgNazwy[condition];
                    List<ApiDefinicjaCeny> apiDefinicjaCeny = new List<ApiDefinicjaCeny>();
                    foreach (var rawDefinicjaCeny in rawDefinicjeCen)
                    {
                        apiDefinicjaCeny.Add(new ApiDefinicjaCeny(rawDefinicjaCeny, parameters));
                    }
                    service.DefinicjeCen = apiDefinicjaCeny.OrderBy(dc => dc.nazwa).ToArray();
                }
                else if (parameter.property == nameof(service.DllConfig))
                {
                    // The configuration passed by the caller is returned as it is.
                    service.DllConfig = enovaConfig;
                }
            }

            return service;
        }

        public static string GetPlik(Session session, ApiBodyGetPlik body)
        {
            IStorageProvider storageProvider = session.Login.StorageProvider;
            // The using declaration keeps the stream open until the method returns, whichever
            // branch runs.
            using var stream = storageProvider.GetStreamReader(body.path);
            if (body.asBase64)
            {
                // In Base64 mode the whole file is first copied into memory, because
                // Convert.ToBase64String needs a complete byte array.
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
            else
            {
                // In text mode StreamReader decodes as UTF-8 unless a byte order mark selects
                // another encoding.
                using (StreamReader sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        public static string GetAttachment(Session session, ApiBodyGetAttachment body)
        {
            // The table is matched by an exact, case-sensitive name, and the first match wins. An
            // unknown name throws an exception.
            var table = session.Tables.GetAllTables().Where(t => t.Name == body.tableName).FirstOrDefault() ?? throw new ExceptionWithoutStack($"Nie znaleziono tabeli o nazwie '{body.tableName}'.");
            Row? row = table[body.id];
            // The row must implement IGuidedRow, because attachments are looked up through their
            // parent row.
            if (row == null || row is not IGuidedRow) throw new ExceptionWithoutStack($"Nie znaleziono obiektu o ID '{body.id}' w tabeli o nazwie '{body.tableName}' lub nie jest on typu '{nameof(IGuidedRow)}'.");
            IGuidedRow guidedRow = (IGuidedRow)row;
            BusinessModule businessModule = BusinessModule.GetInstance(session);
            // The lookup needs all three keys to match: the parent row, the External type and the
            // file name. If no attachment matches, an exception follows.
            var attachment = businessModule.Attachments.WgParent[guidedRow, AttachmentType.External, body.fileName];
            if (attachment == null) throw new ExceptionWithoutStack($"Nie znaleziono załącznika o nazwie '{body.fileName}' przypisanego do obiektu '{guidedRow}'.");
            if (body.asBase64)
            {
                return Convert.ToBase64String(attachment.RawData);
            }
            else
            {
                // Text mode decodes with Encoding.Default and does no byte order mark detection,
                // unlike GetPlik.
                return System.Text.Encoding.Default.GetString(attachment.RawData);
            }
        }

        /// <summary>
        /// The work runs in a new session created from the caller's login, so the caller's session
        /// gains no pending changes. Unlike GetAttachment, the row must be a GuidedRow, not just an
        /// IGuidedRow.
        /// </summary>
        public static OperationStatus InsertAttachment(Session session, ApiBodyInsertAttachment body)
        {
            using (Session s = session.Login.CreateSession(false, false))
            {
                if (string.IsNullOrEmpty(body.rawDataBase64)) throw new ExceptionWithoutStack($"Pole '{nameof(body.rawDataBase64)}' jest wymagane.");
                var table = s.Tables.GetAllTables().Where(t => t.Name == body.tableName).FirstOrDefault() ?? throw new ExceptionWithoutStack($"Nie znaleziono tabeli o nazwie '{body.tableName}'.");
                Row? row = table[body.id];
                if (row == null || row is not GuidedRow) throw new ExceptionWithoutStack($"Nie znaleziono obiektu o ID '{body.id}' w tabeli o nazwie '{body.tableName}' lub nie jest on typu '{nameof(GuidedRow)}'.");
                GuidedRow guidedRow = (GuidedRow)row;
                BusinessModule businessModule = BusinessModule.GetInstance(s);
                // If anything throws before Commit, the transaction is disposed uncommitted and
                // s.Save is never reached, so the new attachment is not stored.
                using (var t = s.Logout(true))
                {
                    Attachment attachment = new Attachment(guidedRow, AttachmentType.External);
                    businessModule.Attachments.AddRow(attachment);
                    attachment.Name = body.fileName;
                    // Convert.FromBase64String throws on malformed input, which aborts the insert
                    // in the way just described.
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(body.rawDataBase64)))
                    {
                        attachment.LoadFromStream(ms);
                    }
                    t.Commit();
                }
                s.Save();
                return new OperationStatus(true, $"Załącznik '{body.fileName}' został dodany do obiektu '{guidedRow}'.");
            }
        }

        /// <summary>
        /// Each ID gets its own session, transaction and Save, so a failure on one ID does not undo
        /// earlier deletions. Failures are collected into the message instead of being thrown, and
        /// the status is success even when every ID fails. For example, for IDs 5, 7 and 9 where 7
        /// is missing, the message reads 3/2/1, followed by a line about ID 7.
        /// </summary>
        public static OperationStatus DeleteAttachments(Session session, int[] ids)
        {
            if (ids == null || ids.Length == 0) throw new ExceptionWithoutStack($"Pole '{nameof(ids)}' jest wymagane.");
            var allCnt = ids.Length;
            var okCnt = 0;
            var failCnt = 0;
            var addition = string.Empty;
            foreach (var id in ids)
            {
                // The variable is declared outside the try so that the error message can show the
                // attachment. It is still null if the failure happened before the lookup.
                Attachment? attachment = null;
                try
                {
                    using (Session s = session.Login.CreateSession(false, false))
                    {
                        BusinessModule businessModule = BusinessModule.GetInstance(s);
                        try
                        {
                            // Exceptions from the lookup are swallowed, so an unknown ID is
                            // reported as "not found" and not as an error.
                            attachment = businessModule.Attachments[id];
                        }
                        catch { }
                        if (attachment == null)
                        {
                            addition += $"{Environment.NewLine}Załącznik o ID '{id}' nie został znaleziony.";
                            failCnt++;
                            // The continue still disposes the session and counts the ID only in
                            // failCnt.
                            continue;
                        }
                        using (var t = s.Logout(true))
                        {
                            attachment.Delete();
                            t.Commit();
                        }
                        s.Save();
                        okCnt++;
                    }
                }
                catch (Exception ex)
                {
                    // Errors from creating the session, deleting, committing or saving end up here
                    // and count as failures.
                    addition += $"{Environment.NewLine}Wystąpił błąd podczas usuwania załącznika o ID '{id}' ('{attachment}'): {ex.Message}";
                    failCnt++;
                }
            }
            return new OperationStatus(true, $"Zakończono usuwanie załączników. Razem/Usunięto/Błędy: {allCnt}/{okCnt}/{failCnt}.{addition}");
        }

        public static OperationStatus InvokeExternalDllAction(Session session, Enova.EnovaConfig enovaConfig, ApiBodyInvokeExternalDllAction body)
        {
            // The null-conditional checks mean a null body also ends in this exception rather than
            // in a NullReferenceException.
            if (string.IsNullOrEmpty(body?.dllName) || string.IsNullOrEmpty(body?.serviceName) || string.IsNullOrEmpty(body?.methodName)) throw new ExceptionWithoutStack($"Pola '{nameof(body.dllName)}', '{nameof(body.serviceName)}' i '{nameof(body.methodName)}' są wymagane.");
            // Only the DLLs listed in the add-on's settings may be called.
            if (!enovaConfig.ZewnetrzneDll.Split(';', StringSplitOptions.TrimEntries).Contains(body.dllName)) throw new ExceptionWithoutStack($"Wywołanie metod DLL o nazwie '{body.dllName}' nie jest dozwolone w ustawieniach dodatku.");
            // The DLL must already be loaded, and ToolsModel.GetAssemblyByName returning null
            // raises an error.
            var assembly = ToolsModel.GetAssemblyByName(body.dllName) ?? throw new ExceptionWithoutStack($"Nie znaleziono załadowanej DLL o nazwie '{body.dllName}'.");
            var serviceType = assembly.GetType(body.serviceName) ?? throw new ExceptionWithoutStack($"W załadowanej DLL o nazwie '{body.dllName}' nie znaleziono serwisu o nazwie '{body.serviceName}'.");
            // The overload is chosen from the argument types in the order the body gives them, and
            // a missing methodArgs selects a parameterless overload. GetMethod compares the whole
            // signature, so the list needs one type for every parameter, Session parameters
            // included.
            var argsTypes = body.methodArgs?.Select(ma => ma.type)?.ToArray() ?? Type.EmptyTypes;
            var method = serviceType.GetMethod(body.methodName, argsTypes) ?? throw new ExceptionWithoutStack($"W serwisie o nazwie '{body.serviceName}' nie znaleziono metody o nazwie '{body.methodName}', która przyjmuje parametry o typach '{string.Join(", ", argsTypes?.Select(t => t.FullName).ToArray())}'.");
            var methodArgs = new List<object?>();
            var methodParameters = method.GetParameters();
            // The final arguments follow the method's declared parameter order and are matched to
            // the body's arguments by name, so the order in the body only matters for overload
            // selection.
            for (int i = 0; i < methodParameters.Length; i++)
            {
                var methodParameter = methodParameters[i];
                // Every Session parameter receives the caller's session, whatever value the body
                // sends for it.
                if (methodParameter.ParameterType == typeof(Session))
                {
                    methodArgs.Add(session);
                    continue;
                }
                var methodArg = body.methodArgs?.Where(ma => ma.name == methodParameter.Name)?.FirstOrDefault();
                if (methodArg != null)
                {
                    // Convert.ChangeType turns the value into the parameter's type, for example
                    // the string "5" into the int 5. It throws when the value cannot be converted.
                    methodArgs.Add(Convert.ChangeType(methodArg.value, methodParameter.ParameterType));
                }
                else
                {
                    // A parameter with no named argument takes its default value.
                    methodArgs.Add(Type.Missing);
                }
            }
            string msg = "Procedura została wywołana.";
            // An instance method needs a public parameterless constructor, and every call gets a
            // new service object. Exceptions thrown by the method come back wrapped in
            // TargetInvocationException.
            var result = method.Invoke(method.IsStatic ? null : Activator.CreateInstance(serviceType), methodArgs.ToArray());
            if (result != null)
            {
                // A public property of the result named msg or message, in any letter case,
                // replaces the default text. For example, a result whose Message is "OK" returns
                // "OK". A missing or null property keeps the default.
                msg = result.GetType().GetProperties().Where(p => p.Name.ToLower() == "msg" || p.Name.ToLower() == "message")?.FirstOrDefault()?.GetValue(result)?.ToString() ?? msg;
            }
            // The status is always success, and failures only reach the caller as exceptions.
            return new OperationStatus(true, msg);
        }

        #endregion Methods
    }
}
