using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Objects;
using Xunit;

namespace vBot.Tests.Components;

[Collection("Bot run loop")]
public class AlchemyTests
{
    [Fact]
    public void Requests_CheckTheirSlots_AndADismantleSessionTimesOut()
    {
        Game.Player = new Player();
        Game.Player.Inventory.Items.Add(new InventoryItem { Slot = 13, ItemId = 5 });
        Game.Player.Inventory.Items.Add(new InventoryItem { Slot = 14, ItemId = 6 });

        Assert.True(AlchemyManager.TryFuseElixir(13, 14));
        // A powder slot that was asked for but is empty fails the whole fuse.
        Assert.False(AlchemyManager.TryFuseElixir(13, 14, 15));
        Assert.False(AlchemyManager.TryFuseMagicStone(13, 14, stoneId: 7));
        Assert.False(AlchemyManager.TryManufacture(new byte[0]));
        Assert.False(AlchemyManager.TryManufacture(new byte[] { 13, 20 }));

        // The stuck-session timeout (a hidden number, here its id) closes the session again.
        Assert.True(AlchemyManager.TryDismantle(13));
        Assert.True(SpinWait.SpinUntil(() => !AlchemyManager.IsFusing && AlchemyManager.ActiveAlchemyItems.Count == 0, 2000));
        Assert.False(AlchemyManager.TryDismantle(15));
    }
}
