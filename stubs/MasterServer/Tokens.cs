// Stand-in for the Master server's sign-in: issues and checks HS256 JWTs (sub, nbf, iat, exp) with a key
// made at start, so tokens of an earlier run are refused.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MasterServer;

public sealed class Tokens(TimeSpan lifetime)
{
    private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);

    public string Issue(string subject)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        string header = Encode(JsonSerializer.SerializeToUtf8Bytes(new { alg = "HS256", typ = "JWT" }));
        string payload = Encode(JsonSerializer.SerializeToUtf8Bytes(new { sub = subject, nbf = now, iat = now, exp = now + (long)lifetime.TotalSeconds }));
        return $"{header}.{payload}.{Encode(Sign(header + "." + payload))}";
    }

    /// <summary>Gives the subject of a token with a good signature that is valid now, else null.</summary>
    public string? Validate(string? token)
    {
        string[] parts = token?.Split('.') ?? [];
        if (parts.Length != 3)
            return null;
        try
        {
            if (!CryptographicOperations.FixedTimeEquals(Sign(parts[0] + "." + parts[1]), Decode(parts[2])))
                return null;
            JsonNode payload = JsonNode.Parse(Decode(parts[1]))!;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (now < (long)payload["nbf"]! || now >= (long)payload["exp"]!)
                return null;
            return (string?)payload["sub"];
        }
        catch (FormatException)
        {
            return null;
        }
    }

    private byte[] Sign(string data) => HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes(data));

    private static string Encode(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static byte[] Decode(string text)
    {
        text = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
    }
}
