using enova365.DalviVio.UI.Models.Tools;
using Newtonsoft.Json;

namespace enova365.DalviVio.UI.Models.Api;

/// <summary>
/// One filter or option of a list call; see ImplementationNotesGenerator.ApiParameters.
/// </summary>
public class ApiParameter
{
    public string? property { get; set; }
    public string? relation { get; set; }
    public object? value { get; set; }
    public bool is_or_logic { get; set; }
    public bool is_clear_value { get; set; }
    public bool is_parse_to_int { get; set; }

    /// <summary>
    /// The value as GetClearInput cleans it (no spaces or hyphens, lower case), or null.
    /// </summary>
    [JsonIgnore]
    public object? value_cleared => value == null ? null : ToolsModel.GetClearInput(value);
}
