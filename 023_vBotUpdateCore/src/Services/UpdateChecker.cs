/*
 * Decides whether a newer release exists by loading an update manifest from a local file or over
 * HTTP, depending on the configured mode, and comparing its version with the running one. Remote
 * manifests must pass ManifestSigningService's signature check. A failed check, like any other
 * exception, becomes the Error text of the returned UpdateCheckResult instead of being thrown.
 * Versions are normalized to four numeric parts before they are compared.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using vBot.Update.Core.Models;

namespace vBot.Update.Core.Services;

/// <summary>
/// Outcome of one check; whenever Error is set, UpdateAvailable is left false.
/// </summary>
public class UpdateCheckResult
{
    public bool UpdateAvailable { get; set; }
    public UpdateManifest? Manifest { get; set; }
    public string? Error { get; set; }
    public string CurrentVersion { get; set; } = string.Empty;

    // The core's UpdateManager reads the result under these names.
    public bool IsUpdateAvailable { get => UpdateAvailable; set => UpdateAvailable = value; }
    public void CheckCore(string currentVersion) => CurrentVersion = currentVersion;
}

public class UpdateChecker
{
    private readonly UpdateConfig _config;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Case-insensitive names and the string enum converter let manifest JSON use any key casing
    /// and write enum values as names.
    /// </summary>
    static readonly JsonSerializerOptions s_jsonReadOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public UpdateChecker(UpdateConfig config)
    {
        _config = config;
        // One HttpClient per checker with its timeout from config.TimeoutSeconds; a timeout
        // surfaces as an exception that CheckForUpdateAsync catches.
        _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(config.TimeoutSeconds)
        };
    }

    public async Task<UpdateCheckResult> CheckForUpdateAsync(string currentVersion)
    {
        var result = new UpdateCheckResult { CurrentVersion = currentVersion };

        try
        {
            UpdateManifest? manifest;

            if (_config.Mode == UpdateMode.Local)
                manifest = await LoadLocalManifestAsync();
            else
                manifest = await LoadRemoteManifestAsync();

            if (manifest == null)
            {
                result.Error = "Could not load update manifest";
                return result;
            }

            result.Manifest = manifest;
            // Only a strictly newer manifest version counts; equal versions compare as 0, so no
            // update.
            result.UpdateAvailable = CompareVersions(manifest.Version, currentVersion) > 0;
        }
        catch (Exception ex)
        {
            // Network errors, timeouts, bad JSON and signature failures all end here as a message.
            result.Error = ex.Message;
        }

        return result;
    }

    private async Task<UpdateManifest?> LoadLocalManifestAsync()
    {
        var manifestPath = _config.GetManifestPath();
        if (!File.Exists(manifestPath))
            return null;
        var json = await File.ReadAllTextAsync(manifestPath);
        return JsonSerializer.Deserialize<UpdateManifest>(json, s_jsonReadOptions);
    }

    private async Task<UpdateManifest?> LoadRemoteManifestAsync()
    {
        // In remote mode the value from GetManifestPath is used as a URL.
        var manifestUrl = _config.GetManifestPath();
        var json = await _httpClient.GetStringAsync(manifestUrl);
        var manifest = JsonSerializer.Deserialize<UpdateManifest>(json, s_jsonReadOptions);
        if (manifest == null) return null;
        // A manifest that fails verification is rejected by throwing, which CheckForUpdateAsync
        // turns into Error.
        if (!ManifestSigningService.VerifyManifest(manifest))
            throw new InvalidDataException("Invalid update manifest signature");
        return manifest;
    }

    public Task<UpdateCheckResult> CheckAsync(string currentVersion) => CheckForUpdateAsync(currentVersion);

    /// <summary>
    /// Positive when version1 is newer; the comparison is numeric per part, so "1.10" is newer than
    /// "1.9".
    /// </summary>
    public static int CompareVersions(string version1, string version2)
    {
        var v1 = ParseVersion(version1);
        var v2 = ParseVersion(version2);
        return v1.CompareTo(v2);
    }

    private static Version ParseVersion(string version)
    {
        // Strips every leading v or V, so "v2.1" reads as "2.1".
        var trimmed = version.TrimStart('v', 'V');
        // "26.5.1478+22f70b→26.5.1556+fec2e" → take target after → (branch switch).
        var arrowIdx = trimmed.IndexOf('→');
        var versionPart = arrowIdx >= 0 ? trimmed[(arrowIdx + 1)..] : trimmed;
        // Build metadata after + and a pre-release tag after - are cut, so "1.2.3-beta+abc"
        // becomes "1.2.3".
        var plusIndex = versionPart.IndexOf('+');
        if (plusIndex >= 0)
            versionPart = versionPart[..plusIndex];
        var dashIndex = versionPart.IndexOf('-');
        if (dashIndex >= 0)
            versionPart = versionPart[..dashIndex];
        versionPart = versionPart.Trim();

        var parts = versionPart.Split('.').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        // With one to four parts, each part keeps only its leading digits ("3rc" gives 3, "x"
        // gives 0) and the list is padded to four, so "26.5.1556" becomes 26.5.1556.0.
        if (parts.Length is >= 1 and <= 4)
        {
            var list = new List<int>();
            foreach (var part in parts)
            {
                var digits = new string(part.TakeWhile(char.IsDigit).ToArray());
                list.Add(int.TryParse(digits, out var n) ? n : 0);
            }

            while (list.Count < 4)
                list.Add(0);

            versionPart = string.Join('.', list.Take(4));
        }

        return Version.TryParse(versionPart, out var parsed) ? parsed : new Version(0, 0, 0);
    }
}
