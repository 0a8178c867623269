using System.Diagnostics;

namespace vBot.Update.Core;

/// <summary>
/// Default update API base.
/// In a <b>debug</b> session, set env <c>VBOT_UPDATE_URL</c> to use another origin.
/// Release installs always use the default unless <c>VBOT_UPDATE_URL_OVERRIDE=1</c>.
/// </summary>
public static class UpdateEndpoints
{
    /// <summary>
    /// Fallback origin, used unless one of the environment overrides below applies.
    /// </summary>
    public const string DefaultUpdateApiBaseUrl = "https://release-server.example/app/releases";

    public static string GetUpdateApiBaseUrl()
    {
        var env = Environment.GetEnvironmentVariable("VBOT_UPDATE_URL");
        var overrideEnv = Environment.GetEnvironmentVariable("VBOT_UPDATE_URL_OVERRIDE");
        if (string.Equals(overrideEnv, "1", StringComparison.Ordinal)
            && !string.IsNullOrWhiteSpace(env))
            return env.Trim().TrimEnd('/');

        if (Debugger.IsAttached && !string.IsNullOrWhiteSpace(env))
            return env.Trim().TrimEnd('/');

        return DefaultUpdateApiBaseUrl.Trim().TrimEnd('/');
    }
}
