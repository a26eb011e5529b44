/*
 * Turns operator rows into API records and lists operators filtered by the call's parameters.
 * getCondPropertyName maps an API property name to the Operator field path. GetOperators hands
 * that mapper to ToolsModel to build the condition for the ByName key, and again to filter the
 * rows by the clear and extra parameters. Each remaining operator is wrapped together with its
 * feature values, and the list is sorted by nazwa.
 */
using enova365.DalviVio.UI.Models.Tools;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace enova365.DalviVio.UI.Models.Api;

public class ApiOperator
{
    public int? id { get; set; }
    public string? guid { get; set; }
    public string? nazwa { get; set; }
    public string? kod { get; set; }
    public ApiFeatureValue[]? features { get; set; }

    public ApiOperator() { }

    /// <summary>
    /// A null operator leaves every property null, features included.
    /// </summary>
    public ApiOperator(Operator? op, List<ApiParameter>? parameters = null)
    {
        if (op == null)
            return;

        id = op.ID;
        guid = op.Guid.ToString();
        nazwa = op.Nazwa;
        kod = op.Kod;
        features = ApiFeatureValue.GetAllByRow(op, parameters);
    }

    /// <summary>
    /// Maps API names to Operator fields, and a name under features keeps the rest of its path, so
    /// "features.Kolor" gives "Features.Kolor". Any other name gives null, and enumType is always
    /// null here.
    /// </summary>
    private static string? getCondPropertyName(string propertyName, out Type? enumType)
    {
        enumType = null;
        if (propertyName == nameof(id))
            return nameof(Operator.ID);
        if (propertyName == nameof(guid))
            return nameof(Operator.Guid);
        if (propertyName == nameof(nazwa))
            return nameof(Operator.Nazwa);
        if (propertyName == nameof(kod))
            return nameof(Operator.Kod);
        if (propertyName.StartsWith($"{nameof(features)}."))
        {
            var fieldName = propertyName.Replace($"{nameof(features)}.", "");
            return $"{nameof(Operator.Features)}.{fieldName}";
        }
        return null;
    }

    /// <summary>
    /// Pobiera listę operatorów.
    /// </summary>
    public static List<ApiOperator> GetOperators(Session session, List<ApiParameter> parameters)
    {
        var bm = BusinessModule.GetInstance(session);
        // The same mapper is passed to all three ToolsModel steps, so a property is resolved the
        // same way when building the key condition and when filtering afterwards.
        var condition = ToolsModel.GetCondition(parameters, getCondPropertyName);
        var operators = bm.Operators.ByName[condition];
        var operatorsClear = ToolsModel.GetWithClearParameters(operators, parameters, getCondPropertyName);
        var operatorsResult = ToolsModel.GetWithExtraParameters(operatorsClear, parameters, getCondPropertyName);

        var result = new List<ApiOperator>();
        foreach (var op in operatorsResult)
        {
            result.Add(new ApiOperator(op, parameters));
        }

        // The default string comparer puts operators whose nazwa is null first.
        return result.OrderBy(o => o.nazwa).ToList();
    }
}
