namespace vBot.Core.EventFeed;

/// <summary>
/// The bot's event feed: the lines Log shows. Nothing displays the feed yet, so each line goes to
/// the standard output.
/// </summary>
public static class BotEventFeed
{
    public static void AddLog(LogLevel level, string message, LogCategory category) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] [{level}] [{category}] {message}");

    public static void AddSystemLog(string message) => AddLog(LogLevel.Error, message, LogCategory.System);
}
