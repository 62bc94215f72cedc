namespace Studio.Settings;

public enum AppTheme
{
    Light,
    Dark
}

/// <summary>
/// Interface languages. Each value is the culture identifier (LCID) that App turns into the UI culture.
/// </summary>
public enum Language
{
    English = 1033,
    Russian = 1049,
    Spanish = 3082,
    Portuguese = 1046
}

/// <summary>
/// How much the Studio writes to its log.
/// </summary>
public enum StatusLog
{
    Info,
    Debug,
    Trace
}

public enum ScriptViewVariant
{
    Flowchart,
    Condensed,
    Strings
}

/// <summary>
/// How the Strings script view shows long texts.
/// </summary>
public enum StringsDisplayMode
{
    Full,
    Short,
    UnfoldNewSections
}

public enum CollapseMode
{
    None,
    Minimize,
    Hide
}

public enum CommentsDisplayMode
{
    Auto,
    Custom
}

public enum LogClearingMode
{
    Disabled,
    OnNewDebug
}

public enum UploadMasterFormatArchive
{
    Zip,
    Nupkg
}
