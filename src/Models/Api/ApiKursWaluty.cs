/*
 * Exposes enova exchange rates through the API and lists them with ToolsModel filtering.
 * getCondPropertyName translates filter names into field paths for the WgTabela index.
 * GetKursyWalut runs the query and, when a string date filter finds nothing, steps back up to
 * three days. Each row is wrapped by the row constructor, and the list is sorted by currency
 * symbol, then by date.
 */
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Waluty;
using System;
using System.Collections.Generic;
using System.Linq;

namespace enova365.DalviVio.UI.Models.Api;

public class ApiKursWaluty
{
    public int? id { get; set; }
    public Soneta.Types.Date data { get; set; }
    public Soneta.Types.Date data_ogloszenia { get; set; }
    public double kurs { get; set; }
    public string? tabela_guid { get; set; }
    public string? tabela_nazwa { get; set; }
    public string? waluta_symbol { get; set; }
    public ApiFeatureValue[]? features { get; set; }

    public ApiKursWaluty()
    {
    }

    public ApiKursWaluty(KursWaluty? kursWaluty, List<ApiParameter>? parameters = null)
    {
        if (kursWaluty == null)
            return;

        id = kursWaluty.ID;
        data = kursWaluty.Data;
        data_ogloszenia = kursWaluty.DataOgłoszenia;
        kurs = kursWaluty.Kurs;
        tabela_guid = kursWaluty.Tabela.Guid.ToString();
        tabela_nazwa = kursWaluty.Tabela.Nazwa;
        waluta_symbol = kursWaluty.Waluta.Symbol;
        features = ApiFeatureValue.GetAllByRow(kursWaluty, parameters);
    }

    /// <summary>
    /// Only id, tabela_guid, waluta_symbol, data and features.* can be filtered; other names give
    /// null. Example: "waluta_symbol" becomes "Waluta.Symbol".
    /// </summary>
    private static string? getCondPropertyName(string propertyName, out Type? enumType)
    {
        enumType = null;
        if (propertyName == nameof(id))
            return nameof(KursWaluty.ID);
        if (propertyName == nameof(tabela_guid))
            return nameof(KursWaluty.Tabela) + "." + nameof(GuidedRow.Guid);
        if (propertyName == nameof(waluta_symbol))
            return nameof(KursWaluty.Waluta) + "." + nameof(Waluta.Symbol);
        if (propertyName == nameof(data))
            return nameof(KursWaluty.Data);
        if (propertyName.StartsWith($"{nameof(features)}."))
        {
            var fieldName = propertyName.Replace($"{nameof(features)}.", "");
            return $"{nameof(KursWaluty.Features)}.{fieldName}";
        }

        return null;
    }

    /// <summary>
    /// Pobiera kursy walut. Dodatkowe parametry:
    /// - data: jako string (data)
    /// </summary>
    public static List<ApiKursWaluty> GetKursyWalut(Soneta.Business.Session session, List<ApiParameter> parameters, out int count)
    {
        var handelModule = HandelModule.GetInstance(session);
        var condition = ToolsModel.GetCondition(parameters, getCondPropertyName);
        var kursyWaluty = handelModule.Waluty.KursyWalut.WgTabela[condition]
            .OrderBy(kw => kw.Waluta);
        var kursyWalutyClear = ToolsModel.GetWithClearParameters(kursyWaluty, parameters, getCondPropertyName);
        var kursyWalutyResult = ToolsModel.GetWithExtraParameters(kursyWalutyClear, parameters, getCondPropertyName);
        // The fallback applies only when the data filter arrives as a non-empty string; a value of
        // any other type skips it.
        var parDataStr = parameters.Where(p => p.property == nameof(data) && p.value is string && !string.IsNullOrEmpty(p.value?.ToString())).FirstOrDefault();

        if (kursyWalutyResult.Count == 0 && parDataStr != null)
        {
            // jeżeli na wskazany dzień nie ma kursów to sprawdzamy do 3 dni wstecz
            var dataWymagana = ToolsModel.ParseStringToDate(parDataStr.value!.ToString()!);
            // Tries the requested day D minus 1, 2 and 3 in turn, rebuilding the whole query each
            // time and stopping at the first day with results. The loop writes each tried date
            // into the caller's parameter object, so after misses on all three days data holds D
            // minus 3.
            for (int i = -1; i >= -3; i--)
            {
                parDataStr.value = dataWymagana.AddDays(i);
                condition = ToolsModel.GetCondition(parameters, getCondPropertyName);
                kursyWaluty = handelModule.Waluty.KursyWalut.WgTabela[condition]
                    .OrderBy(kw => kw.Waluta);
                kursyWalutyClear = ToolsModel.GetWithClearParameters(kursyWaluty, parameters, getCondPropertyName);
                kursyWalutyResult = ToolsModel.GetWithExtraParameters(kursyWalutyClear, parameters, getCondPropertyName);
                if (kursyWalutyResult.Count > 0)
                    break;
            }
        }

        // count comes from the clear-parameter step of whichever query ran last, before
        // GetWithExtraParameters.
        count = kursyWalutyClear.Count();
        var result = new List<ApiKursWaluty>();
        foreach (var kursWaluty in kursyWalutyResult)
        {
            result.Add(new ApiKursWaluty(kursWaluty, parameters));
        }

        return result.OrderBy(kw => kw.waluta_symbol).ThenBy(kw => kw.data).ToList();
    }
}
