/*
 * Tests an inventory item's reference record against four type ids, each position checked on its
 * own, so a filter of (3, 1, 0, 0) matches every record whose first two ids are 3 and 1.
 */
namespace vBot.Core.Objects;

/// <summary>Matches items by their four type ids; 0 in a place matches any.</summary>
public class TypeIdFilter
{
    public TypeIdFilter(byte typeId1, byte typeId2, byte typeId3, byte typeId4)
    {
        TypeID1 = typeId1;
        TypeID2 = typeId2;
        TypeID3 = typeId3;
        TypeID4 = typeId4;
    }

    public byte TypeID1 { get; }

    public byte TypeID2 { get; }

    public byte TypeID3 { get; }

    public byte TypeID4 { get; }

    public bool Matches(InventoryItem item)
    {
        var record = item.Record;
        // An item with no Record never matches, whatever the filter.
        return record != null
            && (TypeID1 == 0 || record.TypeID1 == TypeID1) && (TypeID2 == 0 || record.TypeID2 == TypeID2)
            && (TypeID3 == 0 || record.TypeID3 == TypeID3) && (TypeID4 == 0 || record.TypeID4 == TypeID4);
    }
}
