namespace vBot.Core.EventFeed;

/// <summary>
/// The bot's event feed: the lines Log shows. Each line goes to the standard output and to the
/// log views registered with Logger.
/// </summary>
public static class BotEventFeed
{
    public static void AddLog(LogLevel level, string message, LogCategory category)
    {
        Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] [{level}] [{category}] {message}");
        Logger.Dispatch(message, level, category);
    }

    public static void AddSystemLog(string message) => AddLog(LogLevel.Error, message, LogCategory.System);
}
