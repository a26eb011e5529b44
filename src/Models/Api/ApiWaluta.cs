/*
 * Copies a Soneta currency row into an API object. The fields are symbol, name, country, the
 * last-change date and feature values. A null currency leaves every field at its default.
 */
using Soneta.Waluty;
using System.Collections.Generic;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiWaluta
    {
        public int? id { get; set; }
        public string guid { get; set; }
        public string symbol { get; set; }
        public string nazwa { get; set; }
        public string kraj { get; set; }
        public string last_change_info_time { get; set; }
        public ApiFeatureValue[] features { get; set; }
        public ApiWaluta() { }
        public ApiWaluta(Soneta.Waluty.Waluta waluta, List<ApiParameter> parameters = null)
        {
            if (waluta == null) return;
            this.id = waluta.ID;
            this.guid = waluta.Guid.ToString();
            this.symbol = waluta.Symbol;
            this.nazwa = waluta.Nazwa;
            this.kraj = waluta.Kraj;
            // The date is written as yyyy-MM-dd, or as an empty string when there is no
            // LastChangeInfo.
            this.last_change_info_time = waluta.LastChangeInfo?.Time != null ? waluta.LastChangeInfo.Time.ToString("yyyy-MM-dd") : "";
            this.features = ApiFeatureValue.GetAllByRow(waluta, parameters);
        }
    }
}
