using vBot.Core;
using vBot.Core.Event;
using vBot.Protection.Views;

namespace vBot.Protection.Components.Core;

/// <summary>
/// The Potions group at work: on each HP/MP update, with "UseHP" ("UseMP") checked and HP (MP)
/// under "HPPercent" ("MPPercent") of the maximum, the first HP (MP) potion in the inventory is used.
/// </summary>
public static class PotionProtection
{
    private static bool _initialized;

    public static void Initialize()
    {
        if (_initialized)
            return;
        _initialized = true;
        EventManager.SubscribeEvent("OnUpdateHPMP", new Action(Check));
    }

    public static void Check()
    {
        var player = Game.Player;
        if (player == null)
            return;

        if (IsBelow("UseHP", "HPPercent", player.Health, player.MaximumHealth) && player.UseHealthPotion())
            Log.Notify("[Protection] Used an HP potion");
        if (IsBelow("UseMP", "MPPercent", player.Mana, player.MaximumMana) && player.UseManaPotion())
            Log.Notify("[Protection] Used an MP potion");
    }

    private static bool IsBelow(string useTag, string percentTag, int value, int maximum)
    {
        string prefix = LocalText.bnn(48291);
        return PlayerConfig.Get(prefix + useTag, false)
               && maximum > 0
               && int.TryParse(PlayerConfig.Get(prefix + percentTag, "0"), out int percent)
               && value * 100L < maximum * (long)percent;
    }
}
