using System.Security.Cryptography;
using System.Text;

namespace vBot.NavMeshApi.NavGraph;

public static partial class NavGraphCrypto
{
    /// <summary>
    /// The original key is not known; this one is the SHA-256 of a fixed label, so files this
    /// library encrypts read back here (files encrypted elsewhere do not).
    /// </summary>
    private static byte[] DeriveAesKey()
    {
        using var sha = SHA256.Create();
        return sha.ComputeHash(Encoding.UTF8.GetBytes("vBot.NavMeshApi.NavGraphCrypto"));
    }
}
