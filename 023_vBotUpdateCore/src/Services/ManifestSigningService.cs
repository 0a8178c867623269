/*
 * Builds a canonical compact JSON payload from an update manifest, signs its UTF-8 bytes with
 * ECDSA over SHA-256, and checks signatures against a built-in public key. Two payload shapes
 * exist, the full one adding ReleaseId and FullPackage to the legacy one. Signing uses the legacy
 * shape, while verification accepts a signature over either, trying the full shape first. Signer
 * and verifier must produce identical bytes, so key names, key order and the serializer options
 * together define the signed format.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using vBot.Update.Core.Models;

namespace vBot.Update.Core.Services;

public static class ManifestSigningService
{
    /// <summary>
    /// Public key (PEM) for verifying update manifest signatures.
    /// </summary>
    const string ManifestPublicKeyEc = "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE1wedwdrXmzvXOKJs0zrkDQmjdpmq\nNKoFpqaSdyvbR9+W6z5DbrNHRh6Fk+cvzvf0Tocv8Bq4Z16zg6na4FfYaQ==\n-----END PUBLIC KEY-----\n";

    /// <summary>
    /// A null naming policy keeps the names set by JsonPropertyName, no indentation means no
    /// whitespace, and never ignoring defaults keeps every key in the output even when its value is
    /// null or default, so both sides produce the same bytes.
    /// </summary>
    static readonly JsonSerializerOptions SignJsonOptions = new()
    {
        PropertyNamingPolicy = null,
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never
    };

    /// <summary>
    /// Compact JSON payload that must be signed (UTF-8). Order must match Sign/Verify.
    /// </summary>
    public static string ComputeSignaturePayload(UpdateManifest manifest)
    {
        // Keys are written in the payload class's declaration order, not this initializer's order;
        // Files, PreCommands, PostCommands and Migrations are typed object, so the serializer
        // writes each by the runtime type of the manifest's value.
        var payload = new SignaturePayload
        {
            Version = manifest.Version,
            ReleaseId = manifest.ReleaseId,
            Mandatory = manifest.Mandatory,
            DownloadUrl = manifest.DownloadUrl,
            FullPackage = manifest.FullPackage,
            PackageSize = manifest.PackageSize,
            PackageHash = manifest.PackageHash,
            Files = manifest.Files,
            PreCommands = manifest.PreCommands,
            PostCommands = manifest.PostCommands,
            Migrations = manifest.Migrations,
            ReleaseNotes = manifest.ReleaseNotes
        };
        return JsonSerializer.Serialize(payload, SignJsonOptions);
    }

    /// <summary>
    /// Same keys and order as the full payload minus ReleaseId and FullPackage; any change here
    /// alters the bytes, so signatures already made over this shape would stop verifying.
    /// </summary>
    static string ComputeSignaturePayloadLegacy(UpdateManifest manifest)
    {
        var payload = new LegacySignaturePayload
        {
            Version = manifest.Version,
            Mandatory = manifest.Mandatory,
            DownloadUrl = manifest.DownloadUrl,
            PackageSize = manifest.PackageSize,
            PackageHash = manifest.PackageHash,
            Files = manifest.Files,
            PreCommands = manifest.PreCommands,
            PostCommands = manifest.PostCommands,
            Migrations = manifest.Migrations,
            ReleaseNotes = manifest.ReleaseNotes
        };

        return JsonSerializer.Serialize(payload, SignJsonOptions);
    }

    public static void SignManifest(UpdateManifest manifest, string privateKeyPem)
    {
        // Signs the legacy payload, which VerifyManifest accepts as its second attempt after the
        // full payload fails.
        var payload = ComputeSignaturePayloadLegacy(manifest);
        var data = Encoding.UTF8.GetBytes(payload);

        using var ecdsa = new PemECDsa();
        ecdsa.ImportFromPem(privateKeyPem);

        var signature = ecdsa.SignData(data, HashAlgorithmName.SHA256);
        // Signature is in neither payload, so storing it on the manifest does not change the
        // signed bytes.
        manifest.Signature = Convert.ToBase64String(signature);
    }

    public static bool VerifyManifest(UpdateManifest manifest)
    {
        // An absent or blank signature fails at once, before any key is loaded.
        if (string.IsNullOrWhiteSpace(manifest.Signature))
            return false;

        byte[] signature;
        try
        {
            // Malformed Base64 makes verification return false rather than throw.
            signature = Convert.FromBase64String(manifest.Signature);
        }
        catch
        {
            return false;
        }

        using var ecdsa = new PemECDsa();
        // Verification always uses this embedded key, never one supplied by the manifest or the
        // caller.
        ecdsa.ImportFromPem(ManifestPublicKeyEc);

        var payloadFull = Encoding.UTF8.GetBytes(ComputeSignaturePayload(manifest));
        // A match on the full payload means every field, including ReleaseId and FullPackage, is
        // as it was signed.
        if (ecdsa.VerifyData(payloadFull, signature, HashAlgorithmName.SHA256))
            return true;

        // Fallback so signatures made over the legacy shape, as SignManifest produces, still
        // verify.
        var payloadLegacy = Encoding.UTF8.GetBytes(ComputeSignaturePayloadLegacy(manifest));
        return ecdsa.VerifyData(payloadLegacy, signature, HashAlgorithmName.SHA256);
    }

    /// <summary>
    /// Full signed payload; the JsonPropertyName values are the exact keys written and the
    /// declaration order is the key order.
    /// </summary>
    sealed class SignaturePayload
    {
        [JsonPropertyName("Version")]
        public string Version { get; init; } = "";

        [JsonPropertyName("ReleaseId")]
        public string ReleaseId { get; init; } = "";

        [JsonPropertyName("Mandatory")]
        public bool Mandatory { get; init; }

        [JsonPropertyName("DownloadUrl")]
        public string DownloadUrl { get; init; } = "";

        [JsonPropertyName("FullPackage")]
        public bool FullPackage { get; init; }

        [JsonPropertyName("PackageSize")]
        public long PackageSize { get; init; }

        [JsonPropertyName("PackageHash")]
        public string PackageHash { get; init; } = "";

        [JsonPropertyName("Files")]
        public object Files { get; init; } = new();

        [JsonPropertyName("PreCommands")]
        public object PreCommands { get; init; } = new();

        [JsonPropertyName("PostCommands")]
        public object PostCommands { get; init; } = new();

        [JsonPropertyName("Migrations")]
        public object Migrations { get; init; } = new();

        [JsonPropertyName("ReleaseNotes")]
        public string ReleaseNotes { get; init; } = "";
    }

    /// <summary>
    /// Legacy signed payload: the keys and order of SignaturePayload without ReleaseId and
    /// FullPackage.
    /// </summary>
    sealed class LegacySignaturePayload
    {
        [JsonPropertyName("Version")]
        public string Version { get; init; } = "";

        [JsonPropertyName("Mandatory")]
        public bool Mandatory { get; init; }

        [JsonPropertyName("DownloadUrl")]
        public string DownloadUrl { get; init; } = "";

        [JsonPropertyName("PackageSize")]
        public long PackageSize { get; init; }

        [JsonPropertyName("PackageHash")]
        public string PackageHash { get; init; } = "";

        [JsonPropertyName("Files")]
        public object Files { get; init; } = new();

        [JsonPropertyName("PreCommands")]
        public object PreCommands { get; init; } = new();

        [JsonPropertyName("PostCommands")]
        public object PostCommands { get; init; } = new();

        [JsonPropertyName("Migrations")]
        public object Migrations { get; init; } = new();

        [JsonPropertyName("ReleaseNotes")]
        public string ReleaseNotes { get; init; } = "";
    }
}
