/*
 * Presents trade document definitions to the API and maps prefixed filter names to their column
 * names. Constructing from null leaves every property empty.
 */
using Soneta.Handel;
using Soneta.Towary;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using Soneta.Tools;
using Newtonsoft.Json.Linq;
using enova365.DalviVio.UI.Models.Enova;
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Kasa;

namespace enova365.DalviVio.UI.Models.Api
{ 
    public class ApiDefDokHandlowego
    {
        public int? id { get; set; }
        public string guid { get; set; }
        public string symbol { get; set; }
        public string nazwa { get; set; }
        public string kategoria { get; set; }
        public string last_change_info_time { get; set; }
        public ApiFeatureValue[] features { get; set; }

        public ApiDefDokHandlowego() {

        }

        public ApiDefDokHandlowego(DefDokHandlowego defDokHandlowego, List<ApiParameter> parameters = null)
        {
            if (defDokHandlowego is null)
                return;

            id = defDokHandlowego.ID;
            guid = defDokHandlowego.Guid.ToString();
            symbol = defDokHandlowego.Symbol;
            nazwa = defDokHandlowego.Nazwa;
            kategoria = defDokHandlowego.Kategoria.ToString();
            // A null LastChangeInfo makes the comparison false, and so does a time equal to
            // DateTime.MinValue; both give an empty string. Otherwise only the date part is sent,
            // in yyyy-MM-dd form.
            last_change_info_time = defDokHandlowego.LastChangeInfo?.Time > DateTime.MinValue ? defDokHandlowego.LastChangeInfo?.Time.ToString("yyyy-MM-dd") : "";
            features = ApiFeatureValue.GetAllByRow(defDokHandlowego, parameters);
        }

        /// <summary>
        /// Translates parameter names prefixed with DefDokHandlowych. into column names, and
        /// returns null for names it does not match. For kategoria it also reports the
        /// KategoriaHandlowa enum type through enumType; for every other name enumType is null.
        /// </summary>
        public static string GetCondPropertyName(string propertyName, out Type enumType)
        {
            enumType = null;
            if (propertyName == "DefDokHandlowych.id")
                return "ID";
            if (propertyName == "DefDokHandlowych.guid")
                return "Guid";
            if (propertyName == "DefDokHandlowych.symbol")
                return "Symbol";
            if (propertyName == "DefDokHandlowych.nazwa")
                return "Nazwa";
            if (propertyName == "DefDokHandlowych.kategoria")
            {
                enumType = typeof(Soneta.Handel.KategoriaHandlowa);
                return "Kategoria";
            }
            // Feature names pass through with the prefix swapped, so
            // DefDokHandlowych.features.Kolor becomes Features.Kolor.
            if (propertyName.StartsWith("DefDokHandlowych.features."))
            {
                string propName = propertyName.Replace("DefDokHandlowych.features.", "");
                return "Features." + propName;
            }
            return null;
        }
    }
}
