/*
 * Checks the update core services: remote and local update checks through UpdateChecker, ECDSA
 * signing and verification of manifests, and SHA-256 file hashing. The remote test serves a folder
 * over HTTP from a local server on a free port and points the configuration at it through
 * environment variables, which it clears afterwards. The signing test builds its own P-256 key
 * with BouncyCastle, so it can show that a correct signature still fails against the key built
 * into the verifier.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using vBot.Update.Core.Models;
using vBot.Update.Core.Services;
using Xunit;

namespace vBot.Tests.Update;

public class UpdateCoreTests
{
    /// <summary>
    /// Creates a uniquely named folder under the temp path and returns its full path.
    /// </summary>
    static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vbot-update-test-" + Guid.NewGuid().ToString("N"))).FullName;

    [Fact]
    public async Task RemoteCheck_AgainstStandIn_RefusesManifestNotSignedForEmbeddedKey()
    {
        var folder = TempDir();
        // The saved signature does not come from the embedded key, so the checker has to refuse
        // this manifest.
        ConfigService.SaveManifest(Path.Combine(folder, "update-manifest.json"), new UpdateManifest { Version = "9.9.9", Signature = Convert.ToBase64String(new byte[64]) });
        // Binding to port 0 lets the OS pick a free port. The listener is then stopped so the HTTP
        // server can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = vBot.Stubs.UpdateServer.Program.Start(port, folder);
        // With both variables set, LoadConfig builds the manifest URL from VBOT_UPDATE_URL, as the
        // next assertion shows.
        Environment.SetEnvironmentVariable("VBOT_UPDATE_URL", $"http://127.0.0.1:{port}");
        Environment.SetEnvironmentVariable("VBOT_UPDATE_URL_OVERRIDE", "1");
        try
        {
            var config = ConfigService.LoadConfig(folder);
            Assert.Equal($"http://127.0.0.1:{port}/update-manifest.json", config.GetManifestPath());

            var result = await new UpdateChecker(config).CheckForUpdateAsync("1.0.0");

            // A bad signature is reported through result.Error rather than thrown, and no update
            // is offered.
            Assert.Equal("Invalid update manifest signature", result.Error);
            Assert.False(result.UpdateAvailable);
        }
        finally
        {
            // Environment variables belong to the whole process, so they are cleared in finally to
            // keep them from leaking into later tests.
            Environment.SetEnvironmentVariable("VBOT_UPDATE_URL_OVERRIDE", null);
            Environment.SetEnvironmentVariable("VBOT_UPDATE_URL", null);
            server.Stop();
        }
    }

    [Fact]
    public async Task LocalCheck_ReportsOnlyStrictlyNewerVersions()
    {
        var folder = TempDir();
        // The version has a "v" prefix and a "+abc" suffix, and the comparisons below show that
        // neither makes it count as newer.
        ConfigService.SaveManifest(Path.Combine(folder, "update-manifest.json"), new UpdateManifest { Version = "v2.0.0+abc" });
        var checker = new UpdateChecker(new UpdateConfig { Mode = UpdateMode.Local, LocalPath = folder });

        var older = await checker.CheckForUpdateAsync("1.9.9");
        Assert.Null(older.Error);
        Assert.True(older.UpdateAvailable);
        Assert.Equal("v2.0.0+abc", older.Manifest!.Version);
        // "2.0" is treated as equal to v2.0.0+abc, so an equal version is not reported as an
        // update.
        Assert.False((await checker.CheckForUpdateAsync("2.0")).UpdateAvailable);
        // After a branch switch the running version is the one after the arrow.
        Assert.False((await checker.CheckForUpdateAsync("1.0.0+a→2.0.0+b")).UpdateAvailable);
    }

    [Fact]
    public void SignManifest_WithOwnKey_GivesValidP1363Signature_ThatEmbeddedKeyRefuses()
    {
        var generator = new ECKeyPairGenerator();
        // Generates a P-256 (prime256v1) key pair and writes the private key out in PEM form,
        // which is what SignManifest takes.
        generator.Init(new ECKeyGenerationParameters(X9ObjectIdentifiers.Prime256v1, new SecureRandom()));
        var keys = generator.GenerateKeyPair();
        var pem = new StringWriter();
        new PemWriter(pem).WriteObject(keys.Private);
        var manifest = new UpdateManifest { Version = "2.0.0", Files = { new UpdateFile { RelativePath = "a.dll", Hash = "ab" } }, PostCommands = { "DELETE:b.dll" } };

        ManifestSigningService.SignManifest(manifest, pem.ToString());

        // Reflection fetches the exact string that was signed, from the private
        // ComputeSignaturePayloadLegacy, so the signature can be checked outside the service.
        var payload = (string)typeof(ManifestSigningService).GetMethod("ComputeSignaturePayloadLegacy", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { manifest });
        // PLAIN-ECDSA expects the raw r‖s signature layout of IEEE P1363 rather than DER, so a
        // successful check proves SignManifest writes that layout.
        var verifier = SignerUtilities.GetSigner("SHA-256withPLAIN-ECDSA");
        verifier.Init(false, keys.Public);
        verifier.BlockUpdate(Encoding.UTF8.GetBytes(payload), 0, Encoding.UTF8.GetByteCount(payload));
        Assert.True(verifier.VerifySignature(Convert.FromBase64String(manifest.Signature)));
        // VerifyManifest checks against its embedded key, so a signature from this new key fails.
        Assert.False(ManifestSigningService.VerifyManifest(manifest));
        manifest.Signature = "not base64!";
        // A signature that is not valid Base64 makes VerifyManifest return false rather than
        // throw.
        Assert.False(ManifestSigningService.VerifyManifest(manifest));
    }

    [Fact]
    public void HashService_HashesFilesAsSha256Hex()
    {
        var file = Path.Combine(TempDir(), "f.bin");
        File.WriteAllText(file, "abc");

        // This is the standard SHA-256 of "abc", written as lowercase hex.
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", HashService.ComputeFileHash(file));
        // An uppercase expected hash is accepted, so the comparison ignores case.
        Assert.True(HashService.VerifyFileHash(file, "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD"));
        // A missing file gives false rather than an exception.
        Assert.False(HashService.VerifyFileHash(file + ".missing", "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad"));
    }
}
