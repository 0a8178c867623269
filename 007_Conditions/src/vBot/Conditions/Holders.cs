using System;
using vBot.Core;
using vBot.Core.Plugins;

// Helpers the Conditions files call under names no file holds; each forwards to the class it
// stands for or has the plainest body its callers need.
namespace vBot.Conditions
{
    /// <summary>The translation table is a stand-in that keeps the texts as they are.</summary>
    internal static class Language
    {
        internal static object Languages => null;
    }

    internal static class ConfigRegistry
    {
        internal static void Register(string key, Func<string> getPath, Action onApplied) => ProfileManager.RegisterExtraConfigFile(key, getPath, onApplied);
    }

    internal static class FileNameHelper
    {
        /// <summary>Drops the characters a file name cannot hold.</summary>
        internal static string Sanitize(string name) => new string(name.Where(c => !System.IO.Path.GetInvalidFileNameChars().Contains(c)).ToArray());
    }

    /// <summary>The bot's walk script: the file a condition loaded last.</summary>
    internal static class ScriptManager
    {
        internal static string File { get; private set; }

        internal static bool Load(string path)
        {
            if (!System.IO.File.Exists(path))
                return false;
            File = path;
            return true;
        }
    }
}

namespace vBot.Core.Models
{
    /// <summary>The translation table is a stand-in that keeps the texts as they are, so there is nothing to apply.</summary>
    internal static class Utils
    {
        internal static void Translate(IPlugin plugin, object languages) { }
    }
}
