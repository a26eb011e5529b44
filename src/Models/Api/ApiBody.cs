/*
 * Request-body objects for the API endpoints: external DLL calls with typed arguments, file and
 * attachment reads or inserts, document printouts, and currency or price updates. Most are plain
 * property bags. The argument class resolves its type from a name, and the printout class fills
 * itself from a stored template chosen by ID.
 */
using Newtonsoft.Json;
using Soneta.Tools;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using enova365.DalviVio.UI.Models.Tools;
using enova365.DalviVio.UI.Models.Enova;
using Soneta.Business.UI;
using Soneta.Business;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiBodyInvokeExternalDllAction
    {
        public string dllName { get; set; }
        public string serviceName { get; set; }
        public string methodName { get; set; }
        public List<ApiBodyInvokeExternalDllActionMethodArg> methodArgs { get; set; }
    }

    public class ApiBodyInvokeExternalDllActionMethodArg
    {
        public string name { get; set; }
        public string typeName { get; set; }
        public object value { get; set; }

        /// <summary>
        /// Resolves typeName to a Type. Session is looked up in the Soneta.Business assembly
        /// directly, because Type.GetType with a name that has no assembly qualifier only searches
        /// the calling assembly and the core library. Type.GetType returns null for any other name
        /// it cannot resolve that way.
        /// </summary>
        public Type type
        {
            get
            {
                if (typeName == "Soneta.Business.Session")
                {
                    var assembly = ToolsModel.GetAssemblyByName("Soneta.Business");
                    return assembly.GetType("Soneta.Business.Session");
                }

                return Type.GetType(typeName);
            }
        }
    }

    public class ApiBody
    {
        public string body { get; set; }
    }

    public class ApiBodyGetPlik
    {
        public string path { get; set; }
        public bool asBase64 { get; set; }
    }

    public class ApiBodyGetAttachment
    {
        public string tableName { get; set; }
        public int id { get; set; }
        public string fileName { get; set; }
        public bool asBase64 { get; set; }
    }

    public class ApiBodyInsertAttachment
    {
        public string tableName { get; set; }
        public int id { get; set; }
        public string fileName { get; set; }
        public string rawDataBase64 { get; set; }
    }

    public class ApiBodyGetDokumentHandlowyWydrukBase64
    {
        public ApiBodyGetDokumentHandlowyWydrukBase64() { }

        /// <summary>
        /// Fills the print settings from the template whose id equals body.template_id. A null body
        /// leaves every property at its default and does not touch storage. An unknown template ID
        /// raises an exception that names the ID.
        /// </summary>
        public ApiBodyGetDokumentHandlowyWydrukBase64(Session session, ApiBodyGetDokumentHandlowyWydrukByTemplateBase64 body)
        {
            if (body is null)
                return;

            // pobieranie szablonu
            IStorageProvider storageProvider = session.Login.StorageProvider;
            // The storage entry is read whole and then parsed as a JSON array of DocumentTemplate.
            Stream sr = storageProvider.GetStreamReader("api-document-templates.xml");
            string content = string.Empty;

            using (var reader = new StreamReader(sr))
            {
                content = reader.ReadToEnd();
            }

            var templates = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DocumentTemplate>>(content);
            // When several templates share an ID, the first one wins.
            var template = templates.Where(t => t.id == body.template_id).FirstOrDefault();

            if (template is null)
            {
                throw new ExceptionWithoutStack($"Nie znaleziono szablonu o ID '{body.template_id}'.");
            }

            id = body.id;

            // An empty or unrecognised template type leaves the default ReportFormats value,
            // because TryParse sets its output to default on failure and its result is not
            // checked.
            ReportFormats reportFormat = default;
            if (!string.IsNullOrEmpty(template.type))
                Enum.TryParse(template.type, out reportFormat);
            type = reportFormat;

            templateType = template.pdf_type;
            templateFileName = template.pdf_template_file_name;

            // The print flags and the copy count come straight from the template's pdf_param_
            // fields.
            paramDuplikat = template.pdf_param_duplikat;
            paramIloscKopii = template.pdf_param_ilosc_kopii;
            paramOryginal = template.pdf_param_oryginal;
            paramRabat = template.pdf_param_rabat;
            paramWgCen = template.pdf_param_wg_cen;

           
            cultureInfo = template.pdf_culture_info;
        }

        public int id { get; set; }
        public ReportFormats type { get; set; }
        public int templateType { get; set; }
        public string templateFileName { get; set; }
        public bool paramDuplikat { get; set; }
        public int paramIloscKopii { get; set; }
        public bool paramOryginal { get; set; }
        public bool paramRabat { get; set; }
        public bool paramWgCen { get; set; }
        public string cultureInfo { get; set; }
    }

    public class ApiBodyGetDokumentHandlowyWydrukByTemplateBase64
    {
        public int id { get; set; }
        public int template_id { get; set; }
    }

    public class ApiBodyUpdateDokumentHandlowyWaluta
    {
        public int id { get; set; }
        public string waluta { get; set; }
        public string cena_feature_name { get; set; }
    }

    public class ApiBodySetPozycjeDokHanCenaFromFeature
    {
        public int dokument_id { get; set; }
        public string cena_feature_name { get; set; }
    }

}
