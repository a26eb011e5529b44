/*
 * Exposes group prices through the API. GetCenyGrupowe turns request parameters into a row
 * condition on the WgGrupa index, lets ToolsModel apply any further parameters, converts each row
 * together with its features, and returns the list sorted. Only id and guid map to row columns
 * here.
 */
using Soneta.Business;
using Soneta.Towary;
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Tools;
using static enova365.DalviVio.UI.Models.Tools.ToolsModel;
using enova365.DalviVio.UI.Models.Tools;


namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiCenaGrupowa
    {
        public int? id { get; set; }
        public string guid { get; set; }
        public string grupa { get; set; }
        public string grupa_towarowa { get; set; }
        public decimal? rabat { get; set; }
        public ApiFeatureValue[] features { get; set; }

        public ApiCenaGrupowa() { }

        public ApiCenaGrupowa(CenaGrupowa cenaGrupowa, List<ApiParameter> parameters = null)
        {
            id = cenaGrupowa.ID;
            guid = cenaGrupowa.Guid.ToString();
            grupa = cenaGrupowa.Grupa.Value;
            grupa_towarowa = cenaGrupowa.GrupaTowarowa.Value;
            // Rabat is scaled by 100, so a stored 0.15 is sent as 15.
            rabat = (decimal)cenaGrupowa.Rabat * 100;
            features = ApiFeatureValue.GetAllByRow(cenaGrupowa, parameters);
        }

        /// <summary>
        /// Maps API parameter names to column names for ToolsModel. Names other than id and guid
        /// return null, and enumType is always null.
        /// </summary>
        private static string getCondPropertyName(string propertyName, out Type enumType)
        {
            enumType = null;
            if (propertyName == "id")
                return "ID";
            if (propertyName == "guid")
                return "Guid";
            return null;
        }

        public static List<ApiCenaGrupowa> GetCenyGrupowe(Session session, List<ApiParameter> parameters)
        {
            TowaryModule towaryModule = TowaryModule.GetInstance(session);
            RowCondition cond = ToolsModel.GetCondition(parameters, getCondPropertyName);
            Key<CenaGrupowa> where = towaryModule.CenyGrupowe.WgGrupa[cond];

            List<CenaGrupowa> cenaGrupowaList = ToolsModel.GetWithExtraParameters(where, parameters, getCondPropertyName);

            List<ApiCenaGrupowa> apiCenaGrupowaList = new List<ApiCenaGrupowa>();
            foreach (CenaGrupowa cenaGrupowa in cenaGrupowaList)
            {
                apiCenaGrupowaList.Add(new ApiCenaGrupowa(cenaGrupowa, parameters));
            }

            // Sorts by grupa, then grupa_towarowa, then rabat, so the rows of one group sit
            // together, ordered by goods group and then by discount.
            return apiCenaGrupowaList
              .OrderBy(cg => cg.grupa)
              .ThenBy(cg => cg.grupa_towarowa)
              .ThenBy(cg => cg.rabat)
               .ToList();
        }
    }
}
