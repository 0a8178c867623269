using System.Collections.Generic;
using vBot.Core;
using vBot.Core.Objects;

namespace vBot.Trade.Components;

/// <summary>The character in the world (the core's Game.Player), or null.</summary>
internal static class SelfPlayer
{
    public static Player Get() => Game.Player;
}

/// <summary>The trade tab's panel choice: the route and stored-items selections PlayerSettings.ResetPanels clears.</summary>
internal static class TradePanels
{
    public static int Current { get; private set; } = -1;
    public static int Primary { get; private set; }
    public static int Secondary { get; private set; }

    public static void Reset(int index) => Current = index;
    public static void SetPrimary(int index) => Primary = index;
    public static void SetSecondary(int index) => Secondary = index;
}

/// <summary>The names of the path groups whose path lists PlayerSettings.PathsByName reads and writes.</summary>
internal static class PathGroups
{
    public static List<string> Names { get; set; } = new();
}

/// <summary>The restock entries the shop script buys: the character's stored items.</summary>
internal static class ItemRestockList
{
    public static IEnumerable<StoredItem> AsEnumerable() => PlayerSettings.StoredItems;
}
