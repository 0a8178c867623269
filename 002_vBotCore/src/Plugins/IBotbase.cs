namespace vBot.Core.Plugins;

/// <summary>
/// A botbase: the training logic the bot runs, with its own tab view.
/// </summary>
public interface IBotbase
{
    string Name { get; }
    string DisplayName { get; }
    string TabText { get; }
    Control View { get; }
    void Start();
    void Stop();
    void Register();
    void Translate();
}
