using Newtonsoft.Json;

namespace ObsaNex.MasterConnection.MasterConnectors;

/// <summary>
/// This class represents the competitive license payload
/// </summary>
public sealed class CompetitveLicense
{
    /// <summary>
    /// Names are pinned so renaming the properties does not change the Newtonsoft wire format.
    /// </summary>
    [JsonProperty("Key")]
    public string Key { get; set; }

    [JsonProperty("Value")]
    public string Value { get; set; }
}
