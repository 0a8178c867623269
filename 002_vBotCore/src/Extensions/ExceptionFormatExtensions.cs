namespace vBot.Core.Extensions;

public static class ExceptionFormatExtensions
{
    /// <summary>The exception as the logs write it: type, message and stack trace.</summary>
    public static string Format(this Exception exception) => exception.ToString();
}
