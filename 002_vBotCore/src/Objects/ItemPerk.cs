using vBot.Core.Client.ReferenceObjects;

namespace vBot.Core.Objects;

/// <summary>A perk an item gives its bearer: the perk's reference item, its group (type) and value.</summary>
public class ItemPerk
{
    public uint Id { get; private set; }

    public uint Group { get; private set; }

    public uint OptData { get; private set; }

    public uint OptLevel { get; set; }

    public RefObjItem RefObjItem => Game.ReferenceManager?.GetRefItem(Id);

    public RefObjItem GetDefinition() => RefObjItem;

    public void SetId(uint id) => Id = id;

    public void SetType(uint type) => Group = type;

    public void SetValue(uint value) => OptData = value;

    public override string ToString() => $"{Id} ({Group}: {OptData})";
}
