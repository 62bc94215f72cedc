// Stand-in for the QLicense licence library, which is not available. It holds only the members
// the code calls. No licence key exists and none is made here: a licence never validates.
namespace QLicense;

public static class Validate
{
    /// <summary>Licence file looked for when no path is given.</summary>
    private const string DefaultLicenseFileName = "license.lic";

    /// <summary>
    /// A missing or empty licence file gives EmptyFiles. Any other file gives Invalid, since the
    /// stand-in has no key to check a signature with; Verified is never returned.
    /// </summary>
    public static LicenseInfo ValidateLicenseByPath(string? path)
    {
        path ??= Path.Combine(AppContext.BaseDirectory, DefaultLicenseFileName);

        var info = new FileInfo(path);
        if (!info.Exists || info.Length == 0)
        {
            return new LicenseInfo(LicenseStatus.EmptyFiles, null);
        }

        return new LicenseInfo(LicenseStatus.Invalid, null);
    }
}
