/*
 * Loads the sample references, initializes the network hub plugin and fires its two hooked events,
 * counting how often DetectPotionHook reports rebuilt id sets.
 */
using vBot.ActionsHub;
using vBot.ActionsHub.Network;
using vBot.Core.Client;
using vBot.Core.Event;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The Actions hub (005): its two hooked actions reach DetectPotionHook, which reads the potions from the reference data.</summary>
[Collection("Core statics")]
public class ActionsHubTests
{
    [Fact]
    public void BothHookedActionsRebuildThePotionIdSets()
    {
        var references = ReferenceManager.Load(SampleData.ClientPath);
        // Single requires the sample data to hold exactly one HP potion.
        var potion = references.GetRefItems().Single(i => i.IsHpPotion);
        var rebuilt = 0;
        DetectPotionHook.IdSetsRegistered += () => rebuilt++;
        new NetworkHubPlugin().Initialize();

        // Each event rebuilds the sets once, so the count goes 1 then 2, and the HP set holds only
        // the sample potion.
        EventManager.FireEvent("NetworkPlugin.Ignore");
        Assert.Equal(1, rebuilt);
        Assert.Equal(new[] { potion.ID }, DetectPotionHook.HpPotionIds);

        EventManager.FireEvent("ShoppingPlugin.ClearIgnoreItems");
        Assert.Equal(2, rebuilt);
    }
}
