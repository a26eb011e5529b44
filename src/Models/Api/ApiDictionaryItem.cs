/*
 * Lists dictionary entries for the API. GetDictionaryItems builds a row condition from the request
 * parameters using the local name map and applies it to the WgParent index. It hands the remaining
 * parameters to ToolsModel, converts each entry together with its features, and sorts the result
 * by path.
 */
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Towary;
using System;
using System.Collections.Generic;
using System.Linq;
using enova365.DalviVio.UI.Models.Enova;
using Soneta.CRM;
using Soneta.Core;
using static enova365.DalviVio.UI.Models.Tools.ToolsModel;
using enova365.DalviVio.UI.Models.Tools;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiDictionaryItem
    {
        public int? id { get; set; }
        public string guid { get; set; }
        public string category { get; set; }
        public string path { get; set; }
        public string value { get; set; }
        public ApiFeatureValue[] features { get; set; }

        public ApiDictionaryItem() { }

        
        /// <summary>
        /// Copies the entry's identity, category, path and value, and reads its features using the
        /// same parameters.
        /// </summary>
        public ApiDictionaryItem(DictionaryItem dictionaryItem, List<ApiParameter> parameters = null)
        {
            id = dictionaryItem.ID;
            guid = dictionaryItem.Guid.ToString();
            category = dictionaryItem.Category;
            path = dictionaryItem.Path;
            value = dictionaryItem.Value;
            features = ApiFeatureValue.GetAllByRow(dictionaryItem, parameters);         
        }

        /// <summary>
        /// Accepts bare lower-case names (id, guid, category, path, value) with no table prefix,
        /// and returns null for anything else. enumType is never set.
        /// </summary>
        private static string getCondPropertyName(string propertyName, out Type enumType)
        {
            enumType = null;
            if (propertyName == "id")
                return "ID";
            if (propertyName == "guid")
                return "Guid";
            if (propertyName == "category")
                return "Category";
            if (propertyName == "path")
                return "Path";
            if (propertyName == "value")
                return "Value";
            return null;
        }

        public static List<ApiDictionaryItem> GetDictionaryItems(Session session, List<ApiParameter> parameters)
        {
            BusinessModule businessModule = BusinessModule.GetInstance(session);
            RowCondition cond = ToolsModel.GetCondition(parameters, getCondPropertyName);
            Key<DictionaryItem> where = businessModule.Dictionary.WgParent[cond];

            List<DictionaryItem> dictionaryItemList = ToolsModel.GetWithExtraParameters(where, parameters, getCondPropertyName);

            List<ApiDictionaryItem> apiDictionaryItemList = new List<ApiDictionaryItem>();
            foreach (DictionaryItem dictionaryItem in dictionaryItemList)
            {
                apiDictionaryItemList.Add(new ApiDictionaryItem(dictionaryItem, parameters));
            }

            // Sorting uses the default string comparer on path, so entries that share a path
            // prefix sit next to each other.
            return apiDictionaryItemList
               .OrderBy(di => di.path).ToList();
        }
    }
}
