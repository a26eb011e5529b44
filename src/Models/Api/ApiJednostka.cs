/*
 * Wraps a Jednostka as an API object with its id, guid and kod, plus its feature values when the
 * parameters request them.
 */
using Soneta.Towary;
using System.Collections.Generic;

namespace enova365.DalviVio.UI.Models.Api;

public class ApiJednostka
{
    public int? id { get; set; }
    public string? guid { get; set; }
    public string? kod { get; set; }
    public ApiFeatureValue[]? features { get; set; }

    public ApiJednostka() { }

    public ApiJednostka(Jednostka jednostka, List<ApiParameter>? parameters = null)
    {
        id = jednostka.ID;
        guid = jednostka.Guid.ToString();
        kod = jednostka.Kod;
        // Stays null unless the parameters include with_features or with_featuresNotNull.
        features = ApiFeatureValue.GetAllByRow(jednostka, parameters);
    }
}
