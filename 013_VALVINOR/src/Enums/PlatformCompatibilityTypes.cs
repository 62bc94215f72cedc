namespace VALVINOR.Enums;

/// <summary>
/// Platforms and run modes an activity is written for; read from [PlatformCompatibility].
/// </summary>
public enum PlatformCompatibilityTypes
{
    Windows,
    Linux,
    cloud,
    per_machine
}
