/*
 * Maps an enova warehouse to the API shape and translates warehouse filter names for ToolsModel.
 * GetCondPropertyName is public and expects names prefixed with "Magazyny.", so it serves filters
 * addressed through that prefix.
 */
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Business;
using Soneta.Magazyny;
using System;
using System.Collections.Generic;

namespace enova365.DalviVio.UI.Models.Api;

public class ApiMagazyn
{
    public int? id { get; set; }
    public string? guid { get; set; }

    public string? symbol { get; set; }
    public string? kod { get; set; }
    public string? nazwa { get; set; }

    public string? last_change_info_time { get; set; }
    public ApiFeatureValue[]? features { get; set; }

    public ApiMagazyn()
    {
    }

    public ApiMagazyn(Magazyn? magazyn, List<ApiParameter>? parameters = null)
    {
        if (magazyn == null)
            return;

        id = magazyn.ID;
        guid = magazyn.Guid.ToString();
        symbol = magazyn.Symbol;
        kod = magazyn.Kod;
        nazwa = magazyn.Nazwa;
        last_change_info_time = magazyn.LastChangeInfo?.Time == null ? "" : magazyn.LastChangeInfo?.Time.ToString("yyyy-MM-dd");
        features = ApiFeatureValue.GetAllByRow(magazyn, parameters);
    }
    /// <summary>
    /// Strips the Magazyny. prefix and maps the rest to a Magazyn field; names without the prefix,
    /// and unknown names, return null, and enumType is always null. Example: "Magazyny.symbol"
    /// gives "Symbol", and "Magazyny.features.Strefa" gives "Features.Strefa".
    /// </summary>
    public static string? GetCondPropertyName(string propertyName, out Type? enumType)
    {
        enumType = null;
        if (propertyName == $"Magazyny.{nameof(id)}")
            return $"{nameof(Magazyn.ID)}";
        if (propertyName == $"Magazyny.{nameof(guid)}")
            return $"{nameof(Magazyn.Guid)}";
        if (propertyName == $"Magazyny.{nameof(symbol)}")
            return $"{nameof(Magazyn.Symbol)}";
        if (propertyName == $"Magazyny.{nameof(kod)}")
            return $"{nameof(Magazyn.Kod)}";
        if (propertyName == $"Magazyny.{nameof(nazwa)}")
            return $"{nameof(Magazyn.Nazwa)}";
        if (propertyName.StartsWith($"Magazyny.{nameof(features)}."))
        {
            var fieldName = propertyName.Replace($"Magazyny.{nameof(features)}.", "");
            return $"{nameof(Magazyn.Features)}.{fieldName}";
        }

        return null;
    }
}
