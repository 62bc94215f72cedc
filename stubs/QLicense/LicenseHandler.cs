// Stand-in for the QLicense licence library (see Validate.cs): the machine-bound key.
using System.Security.Cryptography;
using System.Text;

namespace QLicense;

public static class LicenseHandler
{
    /// <summary>
    /// A 32-byte key (valid for AES-256) derived from this machine: the SHA-256 of its machine id
    /// (/etc/machine-id on Linux) and host name. The same machine always gives the same key.
    /// </summary>
    public static byte[] GenerateUIDBytes()
    {
        var machineId = string.Empty;
        foreach (var file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
        {
            if (File.Exists(file))
            {
                machineId = File.ReadAllText(file).Trim();
                break;
            }
        }

        return SHA256.HashData(Encoding.UTF8.GetBytes(machineId + "|" + Environment.MachineName));
    }
}
