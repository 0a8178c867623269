namespace vBot.NavMeshApi.NavGraph;

/// <summary>
/// The serializer's way to NavGraphCrypto: reads decrypt when a file is encrypted; writes encrypt
/// while Enabled is set.
/// </summary>
public static class NavGraphEncryption
{
    public static bool Enabled { get; set; }

    public static MemoryStream OpenConditionally(string filePath) => NavGraphCrypto.OpenRead(filePath);

    public static void WriteConditionally(string filePath, byte[] data)
    {
        if (Enabled)
            NavGraphCrypto.WriteEncrypted(filePath, data);
        else
            File.WriteAllBytes(filePath, data);
    }
}
