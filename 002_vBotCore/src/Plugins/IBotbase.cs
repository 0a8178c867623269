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

    /// <summary>Runs once when the bot starts, on the bot's worker.</summary>
    void Worker();

    /// <summary>Runs every 100 ms while the bot runs and the game is connected.</summary>
    void Update();

    /// <summary>Runs when the bot stops.</summary>
    void Dispose();
}
