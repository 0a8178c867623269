/*
 * Forwards script log messages to the core logger with a script prefix; Info, Warn and Error go to
 * the botting category, while Debug and Status use their own core channels.
 */
using vBot.Core;

namespace vBot.Scripting.API;

/// <summary>
/// Logging utilities for vSDK scripts.
/// </summary>
public static class Log
{
    public static void Info(string message) => vBot.Core.Log.Notify(LogCategory.Botting, $"[Script] {message}");
    public static void Warn(string message) => vBot.Core.Log.Notify(LogCategory.Botting, $"[Script] [Warn] {message}");
    public static void Error(string message) => vBot.Core.Log.Notify(LogCategory.Botting, $"[Script] [Error] {message}");
    public static void Debug(string message) => vBot.Core.Log.Debug($"[Script] [Debug] {message}");
    public static void Status(string message) => vBot.Core.Log.Status(message);
}
