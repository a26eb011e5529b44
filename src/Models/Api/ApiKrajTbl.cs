/*
 * Read-only API view of an enova country row: the constructor copies its identifiers, codes and
 * name, writes the last change as yyyy-MM-dd or an empty string, and takes the features from
 * ApiFeatureValue.GetAllByRow.
 */
using Soneta.Business;
using Soneta.Core;
using System.Collections.Generic;

namespace enova365.DalviVio.UI.Models.Api;

public class ApiKrajTbl
{
    public int? id { get; set; }
    public string? guid { get; set; }

    public string? kod2 { get; set; }
    public string? kod3 { get; set; }
    public string? kod_num { get; set; }
    public string? nazwa { get; set; }

    public string? last_change_info_time { get; set; }
    public ApiFeatureValue[]? features { get; set; }

    public ApiKrajTbl()
    {
    }

    public ApiKrajTbl(KrajTbl? krajTbl, List<ApiParameter>? parameters = null)
    {
        // A null row leaves every property at its default.
        if (krajTbl == null)
            return;

        id = krajTbl.ID;
        guid = krajTbl.Guid.ToString();
        kod2 = krajTbl.Kod2;
        kod3 = krajTbl.Kod3;
        kod_num = krajTbl.KodNum;
        nazwa = krajTbl.Nazwa;
        last_change_info_time = krajTbl.LastChangeInfo?.Time == null ? "" : krajTbl.LastChangeInfo?.Time.ToString("yyyy-MM-dd");
        features = ApiFeatureValue.GetAllByRow(krajTbl, parameters);
    }
}
