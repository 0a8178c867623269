/*
 * Unit checks of the world value types with no network involved: how Position converts between
 * region-relative offsets and world coordinates, how Region packs and wraps its X and Y, and how
 * CharacterInventory applies confirmed moves.
 */
using vBot.Core.Objects;
using Region = vBot.Core.Objects.Region;
using Xunit;

namespace vBot.Tests.World;

/// <summary>The rules the world model rests on: positions, regions, inventory moves.</summary>
public class ModelTests
{
    [Fact]
    public void PositionConvertsBetweenWorldAndRegionOffsets()
    {
        // Offsets are a tenth of world units. Region 168 gives X = (168 − 135) × 192 + 1000 / 10 =
        // 6436, and region 97 gives Y = (97 − 92) × 192 + 500 / 10 = 1010.
        var field = new Position(new Region(168, 97), 1000f, 500f, 20f);
        Assert.Equal((168 - 135) * 192f + 100f, field.X);
        Assert.Equal((97 - 92) * 192f + 50f, field.Y);

        // Moving 3 world units along X and 4 along Y stays inside the same region. The X offset
        // becomes 1000 + 3 × 10 = 1030, and the distance is 5 (a 3-4-5 triangle).
        var fromWorld = new Position(field.X + 3f, field.Y + 4f);
        Assert.Equal(field.Region.Id, fromWorld.Region.Id);
        Assert.Equal(1030f, fromWorld.XOffset, 3);
        Assert.Equal(5.0, field.DistanceTo(fromWorld), 3);
        // The range check is inclusive, so a range of 5 includes a point at distance exactly 5.
        Assert.True(field.IsInRange(fromWorld, 5.0));
        Assert.False(field.IsInRange(fromWorld, 4.9));

        var dungeon = new Position(new Region(0x8001), 1000f, 500f, 0f);
        Assert.True(dungeon.Region.IsDungeon);
        // A dungeon region adds no region term, so X is just 1000 / 10 = 100.
        Assert.Equal(100f, dungeon.X);
    }

    [Fact]
    public void RegionSplitsIntoXAndYAndWrapsItsNeighbours()
    {
        // The low byte of the id is X (0xA8) and the high byte is Y (0x61).
        var region = new Region(0x61A8);
        Assert.Equal(0xA8, region.X);
        Assert.Equal(0x61, region.Y);
        Assert.Contains(new Region(0xA7, 0x62), region.GetSurroundingRegions());
        // The first neighbour of X = 0 wraps around to X = 255.
        Assert.Equal(255, new Region(0, 5).GetSurroundingRegions()[0].X);
        // 65537 is 0x10001, and it parses to id 1, so only the low 16 bits are kept.
        Assert.True(Region.TryParse("65537", out var cut));
        Assert.Equal(1, cut.Id);
    }

    [Fact]
    public void ConfirmedMovesMoveSplitOrSwapStacks()
    {
        var inventory = new CharacterInventory();
        inventory.Add(new InventoryItem { Slot = 13, ItemId = 1, Amount = 30 });
        inventory.Add(new InventoryItem { Slot = 14, ItemId = 2, Amount = 1 });

        // Moving 10 of 30 into the empty slot 20 splits the stack, leaving 20 in slot 13 and 10 in
        // slot 20.
        inventory.ApplyMove(13, 20, 10);
        Assert.Equal(20, inventory.GetItemBySlot(13).Amount);
        Assert.Equal(10, inventory.GetItemBySlot(20).Amount);

        // An amount of 0 onto a slot holding a different item swaps the two stacks.
        inventory.ApplyMove(13, 14, 0);
        Assert.Equal(2u, inventory.GetItemBySlot(13).ItemId);
        Assert.Equal(1u, inventory.GetItemBySlot(14).ItemId);

        // Setting an amount of 0 removes the item, which drops the count to two.
        inventory.UpdateAmount(20, 0);
        Assert.Null(inventory.GetItemBySlot(20));
        Assert.Equal(2, inventory.Count);
    }
}
