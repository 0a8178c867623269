namespace vBot.Core;

public static partial class Log
{
    // The names the navigation code logs with.
    public static void Information(object obj) => Notify(obj);

    public static void Warning(object obj) => Warn(obj);
}
