namespace Runner.Core.Util;

/// <summary>
/// How an edit dialog was closed. The view models use several names for the same outcome.
/// </summary>
public enum DialogResult
{
    None,
    Unsuccessful = None,
    OK,
    Ok = OK,
    Successful = OK,
    Applied = OK,
    Cancel,
    Canceled = Cancel
}
