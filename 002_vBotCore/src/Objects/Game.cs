using vBot.Core.Objects;

namespace vBot.Core;

/// <summary>
/// The game session as the proxy sees it: Started once the selected character's data came in,
/// Ready once the client has entered the world, both false again after a disconnect.
/// </summary>
public static partial class Game
{
    public static bool Started { get; set; }

    public static bool Ready { get; set; }

    /// <summary>The character in the game, from its data packet.</summary>
    public static Player Player { get; set; }
}
