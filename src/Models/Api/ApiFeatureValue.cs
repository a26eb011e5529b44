/*
 * Converts feature definitions and per-row feature values between the Soneta business layer and a
 * JSON-shaped API object, in both directions. On the read side the constructor takes a definition
 * and an optional row: with a row it reads the current value (today's entry for history features)
 * and flattens references and dates; without a row it only exposes the dictionary list.
 * GetFeatureDefinitions lists definitions filtered through ApiParameter conditions, and
 * GetAllByRow builds a row's values only when the with_features or with_featuresNotNull parameter
 * is present. On the write side SetValues passes each should_set entry to setValue, which converts
 * the raw JSON value by the definition's TypeNumber before storing it.
 */
using enova365.DalviVio.UI.Models.Tools;
using Newtonsoft.Json.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Handel;
using System;
using System.Collections.Generic;
using System.Linq;
using static enova365.DalviVio.UI.Models.Tools.ToolsModel;

namespace enova365.DalviVio.UI.Models.Api;

/// <summary>
/// API shape of one feature, used both as a definition listing and as a value carrier for reading
/// and writing row features.
/// </summary>
public class ApiFeatureValue
{
    public string? name { get; set; }
    public string? table_name { get; set; }
    public string? type_number { get; set; }
    public string? feature_type { get; set; }
    public string? reference_table_name { get; set; }
    /// <summary>
    /// Only entries with this flag set are written by SetValues; the rest of an incoming features
    /// array is ignored.
    /// </summary>
    public bool should_set { get; set; }
    /// <summary>
    /// On read, holds the raw feature value, an anonymous id/guid object for references, or a
    /// yyyy-MM-dd string for dates; on write, holds whatever Json.NET deserialized (string, long,
    /// bool, JObject or JArray).
    /// </summary>
    public object? value { get; set; }
    /// <summary>
    /// Filled only when constructing without a row and the definition has a dictionary list.
    /// </summary>
    public string[]? dictionary { get; set; }

    public ApiFeatureValue() { }

    public ApiFeatureValue(FeatureDefinition featureDefinition, Row row)
    {
        name = featureDefinition.Name;
        table_name = featureDefinition.TableName;
        type_number = featureDefinition.TypeNumber.ToString();
        feature_type = featureDefinition.FeatureType.ToString();
        reference_table_name = featureDefinition.ReferenceTable?.Name;
        // A null row means definition-only mode: no value is read and the dictionary list is
        // exposed instead.
        if (row != null)
        {
            #region try
            // Any exception while reading or shaping the value is swallowed, leaving value null,
            // so one unreadable feature does not abort building the others.
            try
            {
                // History features are read at today's date; others are read directly.
                var featureValue = featureDefinition.History
                    ? row.Features[featureDefinition.Name, Soneta.Types.Date.Today]
                    : row.Features[featureDefinition.Name];

                if (featureDefinition.TypeNumber == FeatureTypeNumber.REFERENCE)
                {
                    // The first matching type decides the shape, so Operator and DokumentHandlowy
                    // get their extra fields before the broader GuidedRow and Row cases are tried;
                    // anything else is passed through unchanged.
                    if (featureValue is Operator ioperator)
                        value = new { id = ioperator.ID, guid = ioperator.Guid.ToString(), nazwa = ioperator.Nazwa, kod = ioperator.Kod };
                    else if (featureValue is DokumentHandlowy idokumentHandlowy)
                        value = new { id = idokumentHandlowy.ID, guid = idokumentHandlowy.Guid.ToString(), numer = idokumentHandlowy.Numer.Pelny };
                    else if (featureValue is GuidedRow igrow)
                        value = new { id = igrow.ID, guid = igrow.Guid.ToString() };
                    else if (featureValue is Row irow)
                        value = new { id = irow.ID };
                    else
                        value = featureValue;
                }
                else if (featureDefinition.TypeNumber == FeatureTypeNumber.DATE && featureValue is Soneta.Types.Date date)
                    value = date == Soneta.Types.Date.Empty ? null : date.ToString("yyyy-MM-dd");
                else
                    value = featureValue;
            }
            catch { }
            #endregion
        }
        else if (featureDefinition.DictionaryList != null)
        {
            dictionary = featureDefinition.DictionaryList.Select(di => di.Value)?.ToArray();
        }
    }

    /// <summary>
    /// Maps API filter property names onto FeatureDefinition property paths for GetCondition;
    /// unknown names return null, and enumType is never set to anything but null here.
    /// </summary>
    static string? getCondPropertyName(string propertyName, out Type? enumType)
    {
        enumType = null;

        if (propertyName == "name") return nameof(FeatureDefinition.Name);
        else if (propertyName == "table_name") return nameof(FeatureDefinition.TableName);
        else if (propertyName == "reference_table_name") return $"{nameof(FeatureDefinition.ReferenceTable)}.Name";
        else return null;
    }

    #region Statics

    /// <summary>
    /// Pobiera listę wszystkich definicji cech (np do dropdown w view)
    /// </summary>
    public static List<ApiFeatureValue> GetFeatureDefinitions(Soneta.Business.Session session, List<ApiParameter> parameters)
    {
        var bm = BusinessModule.GetInstance(session);
        // The condition built from the parameters indexes the ByName key, and the result then goes
        // through GetWithExtraParameters with the same name mapper.
        var condition = GetCondition(parameters, getCondPropertyName);
        var key = bm.FeatureDefs.ByName[condition];

        var qList = GetWithExtraParameters(key, parameters, getCondPropertyName);

        List<ApiFeatureValue> apiFeatureDefinitions = [];

        foreach (var featureDefinition in qList)
            apiFeatureDefinitions.Add(new ApiFeatureValue(featureDefinition, null));

        // Sorting by name happens after conversion, on the list that GetWithExtraParameters
        // returned.
        return apiFeatureDefinitions.OrderBy(fd => fd.name).ToList();
    }

    #region table row features

    /// <summary>
    /// Returns null when neither with_features nor with_featuresNotNull is present, so callers can
    /// tell "not requested" from an empty array.
    /// </summary>
    public static ApiFeatureValue[]? GetAllByRow(Row row, List<ApiParameter>? parameters = null)
    {
        List<ApiFeatureValue>? apiFeatureValuesList = null;

        if (parameters?.Exists(p => p.property == "with_features" || p.property == "with_featuresNotNull") ?? false)
        {
            apiFeatureValuesList = [];

            var withFeatures = parameters?.Where(p => p.property == "with_features").FirstOrDefault();
            var withFeaturesNotNull = parameters?.Where(p => p.property == "with_featuresNotNull").FirstOrDefault();
            // If both parameters are present, with_features supplies the value, but
            // withFeaturesNotNull is still non-null, so the not-null filter below still applies.
            var p = withFeatures ?? withFeaturesNotNull;

            var featureDefinitions = row.Features.Definitions.Cast<FeatureDefinition>();

            // A JObject value keyed by the row's type name restricts the output to the listed
            // names, e.g. {"KontaktOsoba":["A","B"]} keeps only features A and B; without that key
            // every definition of the table is returned.
            if (p.value is JObject o && o.GetValue(row.GetType().Name) is JArray jArray)
            {
                string[] values = jArray.ToObject<string[]>();

                featureDefinitions = featureDefinitions.Where(fd => values.Contains(fd.Name));
            }

            foreach (var featureDefinition in featureDefinitions)
            {
                var apiFeatureValue = new ApiFeatureValue(featureDefinition, row);

                // With with_featuresNotNull present, features whose value checkIsValueSet rejects
                // are dropped.
                if (withFeaturesNotNull == null || checkIsValueSet(apiFeatureValue)) apiFeatureValuesList.Add(apiFeatureValue);
            }
        }

        return apiFeatureValuesList?.ToArray();
    }

    /// <summary>
    /// Treats null as unset; for dates it parses the yyyy-MM-dd string the constructor produced and
    /// treats DateTime.MinValue as unset.
    /// </summary>
    static bool checkIsValueSet(ApiFeatureValue apiFeatureValue)
    {
        if (apiFeatureValue.value == null) return false;
        else if (apiFeatureValue.type_number == FeatureTypeNumber.DATE.ToString())
        {
            var dt = DateTime.ParseExact(apiFeatureValue.value.ToString(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            return dt != DateTime.MinValue;
        }
        else
            return true;
    }

    #endregion

    #region insert/update row features

    /// <summary>
    /// Does nothing when features is null or empty; entries are applied in array order, and any
    /// exception from setValue propagates to the caller.
    /// </summary>
    public static void SetValues(Row row, IApiHaveFeatures body)
    {
        if (body.features?.Length > 0)
        {
            var bodyFeatureValuesForSet = body.features.Where(f => f.should_set);

            foreach (var bodyFeatureValue in bodyFeatureValuesForSet)
                setValue(row, bodyFeatureValue);
        }
    }

    static void setValue(Row row, ApiFeatureValue bodyFeatureValue)
    {
        // The definition is looked up by name among the row's own table definitions; a name not
        // defined there throws before anything is written.
        FeatureDefinition? fd = row.Features.Definitions.Cast<FeatureDefinition>().Where(fd => fd.Name == bodyFeatureValue.name).FirstOrDefault();

        if (fd == null)
            throw new ExceptionWithoutStack($"Definicja cechy o nazwie '{bodyFeatureValue.name}' nie znaleziona w tabeli '{row.Table.TableName}'.");

        object? value = null;

        if (fd.TypeNumber == FeatureTypeNumber.INT)
        {
            // A string is parsed with ParseStringToLong; otherwise the value is cast to long,
            // matching how Json.NET boxes JSON integers, then narrowed to int.
            var lngValue = bodyFeatureValue.value is string
                ? ParseStringToLong(bodyFeatureValue.value.ToString())
                : (long)bodyFeatureValue.value;
            value = (int)lngValue;
        }
        else if (fd.TypeNumber == FeatureTypeNumber.REAL)
        {
            var dblValue = bodyFeatureValue.value is string
                ? ParseStringToDouble(bodyFeatureValue.value.ToString())
                : Convert.ToDouble(bodyFeatureValue.value);
            value = (decimal)dblValue;
        }
        else if (fd.TypeNumber == FeatureTypeNumber.DATE)
        {
            value = ParseStringToDate(bodyFeatureValue.value.ToString());
        }
        else if (fd.TypeNumber == FeatureTypeNumber.BOOL)
        {
            // A non-bool value skips this feature entirely, leaving the stored value unchanged.
            if (bodyFeatureValue.value is bool bvalue)
                value = bvalue;
            else
                return;
        }
        else if (fd.TypeNumber == FeatureTypeNumber.TIME)
        {
            var lngValue = bodyFeatureValue.value is string
                ? ParseStringToLong(bodyFeatureValue.value.ToString())
                : (long)bodyFeatureValue.value;
            // Same long handling as INT, then the number is turned into a time by ParseIntToTime.
            value = ParseIntToTime((int)lngValue);
        }
        else if (fd.TypeNumber == FeatureTypeNumber.FROMTO)
        {
            value = ParseStringToFromTo(bodyFeatureValue.value.ToString());
        }
        else if (fd.TypeNumber == FeatureTypeNumber.FRACTION)
        {
            value = ParseStringToFraction(bodyFeatureValue.value.ToString());
        }
        else if (fd.TypeNumber == FeatureTypeNumber.CURRENCY)
        {
            value = ParseStringToCurrency(bodyFeatureValue.value.ToString());
        }
        else if (fd.TypeNumber == FeatureTypeNumber.PERCENT)
        {
            value = ParseStringToPercent(bodyFeatureValue.value.ToString());
        }
        else if (fd.TypeNumber == FeatureTypeNumber.DOUBLECY)
        {
            value = ParseStringToDoubleCy(bodyFeatureValue.value.ToString());
        }
        else if (fd.TypeNumber == FeatureTypeNumber.YEARMONTH)
        {
            value = ParseStringToYearMonth(bodyFeatureValue.value.ToString());
        }
        else if (fd.TypeNumber == FeatureTypeNumber.REFERENCE)
        {
            // Null on both sides writes nothing; a null incoming value clears a stored reference;
            // otherwise the row id comes from a JObject's "id" (the shape the constructor
            // produces), a numeric string, or a boxed long.
            long id = 0;

            var storedValue = row.Features[bodyFeatureValue.name];
            if (storedValue == null && bodyFeatureValue.value == null) return;
            else if (storedValue != null && bodyFeatureValue.value == null) value = null;
            else
            {
                if (bodyFeatureValue.value is JObject jV)
                {
                    string? strId = jV.GetValue("id")?.ToString();
                    id = ParseStringToLong(strId);
                }
                else if (bodyFeatureValue.value is string)
                    id = ParseStringToLong(bodyFeatureValue.value.ToString());
                else
                    id = (long)bodyFeatureValue.value;

                // The id is narrowed to int and resolved in the definition's reference table.
                value = fd.ReferenceTable.Rows.FindByID((int)id, false);
            }
        }
        else if (fd.TypeNumber == FeatureTypeNumber.STRINGS || fd.TypeNumber == FeatureTypeNumber.MULTISTRING)
        {
            // A JSON array becomes a string array of its elements' values; any other value is
            // stored as its text.
            if (bodyFeatureValue.value is JArray jA)
                value = jA.Cast<JValue>().Select(v => v.Value.ToString()).ToArray();
            else
                value = bodyFeatureValue.value.ToString();
        }
        else if (fd.TypeNumber == FeatureTypeNumber.TIMESEC)
        {
            value = ParseStringToTimeSec(bodyFeatureValue.value.ToString());
        }
        else if (fd.TypeNumber == FeatureTypeNumber.AMOUNT)
        {
            value = ParseStringToAmount(bodyFeatureValue.value.ToString());
        }
        else
        {
            // Types without a dedicated branch are stored exactly as received.
            value = bodyFeatureValue.value;
        }
        // History features get today's entry set; others are overwritten directly.
        if (fd.History)
        {
            var history = row.Features.GetHistory(bodyFeatureValue.name);
            history[Soneta.Types.Date.Today] = value;
        }
        else
            row.Features[bodyFeatureValue.name] = value;
    }

    #endregion

    #endregion
}
