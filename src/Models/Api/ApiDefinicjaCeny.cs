/*
 * Presents price definitions to the API, including whether each one is added to goods and whether
 * it is standard. Also maps filter names prefixed with DefinicjeCen. to their columns.
 */
using Soneta.Towary;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using enova365.DalviVio.UI.Models.Enova;
using Soneta.Core;
using Soneta.Tools;
using enova365.DalviVio.UI.Models.Tools;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiDefinicjaCeny
    {
        public int? id { get; set; }
        public string guid { get; set; }
        public bool dodawana_do_towaru { get; set; }
        public bool is_standard { get; set; }
        public string nazwa { get; set; }
        public string last_change_info_time { get; set; }
        public ApiFeatureValue[] features { get; set; }


        public ApiDefinicjaCeny()  {
        }

        public ApiDefinicjaCeny(DefinicjaCeny definicjaCeny, List<ApiParameter> parameters = null)
        {
            if (definicjaCeny is null)
                return;

            id = definicjaCeny.ID;
            guid = definicjaCeny.Guid.ToString();
            dodawana_do_towaru = definicjaCeny.DodawanaDoTowaru;
            is_standard = definicjaCeny.IsStandard;
            nazwa = definicjaCeny.Nazwa;
            // The last change time is sent as yyyy-MM-dd, or as an empty string when
            // LastChangeInfo is null or its time is DateTime.MinValue.
            last_change_info_time = definicjaCeny.LastChangeInfo?.Time > DateTime.MinValue ? definicjaCeny.LastChangeInfo?.Time.ToString("yyyy-MM-dd") : "";
            features = ApiFeatureValue.GetAllByRow(definicjaCeny, parameters);
        }

        /// <summary>
        /// Unlike the document-definition mapper, no name here sets enumType. The two boolean flags
        /// map directly to DodawanaDoTowaru and IsStandard, and unknown names return null.
        /// </summary>
        public static string GetCondPropertyName(string propertyName, out Type enumType)
        {
            enumType = null;
            if (propertyName == "DefinicjeCen.id")
                return "ID";
            if (propertyName == "DefinicjeCen.guid")
                return "Guid";
            if (propertyName == "DefinicjeCen.dodawana_do_towaru")
                return "DodawanaDoTowaru";
            if (propertyName == "DefinicjeCen.is_standard")
                return "IsStandard";
            if (propertyName == "DefinicjeCen.nazwa")
                return "Nazwa";
            // A feature filter keeps the name that follows the prefix, so
            // DefinicjeCen.features.Rabat becomes Features.Rabat.
            if (propertyName.StartsWith("DefinicjeCen.features."))
            {
                string propName = propertyName.Replace("DefinicjeCen.features.", "");
                return "Features." + propName;
            }
            return null;
        }
    }
}
