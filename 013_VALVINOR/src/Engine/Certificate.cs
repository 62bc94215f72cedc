/*
 * Reads the embedded resource VALVINOR.LicenseVerify.cer into a byte array and returns an empty
 * array when that resource is missing.
 */
using System.Reflection;

namespace VALVINOR.Engine;

public static class Certificate
{
    public static byte[] GetCertificate()
    {
        var assembly = Assembly.GetExecutingAssembly();
        using var ms = new MemoryStream();
        assembly.GetManifestResourceStream("VALVINOR.LicenseVerify.cer")?.CopyTo(ms);
        return ms.ToArray();
    }
}
