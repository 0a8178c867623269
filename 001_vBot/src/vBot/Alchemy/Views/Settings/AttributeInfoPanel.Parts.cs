using vBot.Core.Controls;
using vBot.Core.Objects;

namespace vBot.Alchemy.Views.Settings;

/// <summary>The panel members the attribute page calls: the tick, its group and its stones.</summary>
public partial class AttributeInfoPanel : DoubleBufferedControl
{
    /// <summary>The target value the panel was made for (the constructor's size).</summary>
    public int Count { get; private set; }

    public bool IsLoaded => IsHandleCreated;

    public bool IsDirty { get; private set; }

    public bool Checked
    {
        get => AllChecked;
        set => AllChecked = value;
    }

    public ItemAttributeGroup Type => AttributeGroup;

    /// <summary>The attribute stones of the group in the inventory.</summary>
    public IEnumerable<InventoryItem> Attributes => SourceItems;

    public bool HasAttributes => SourceItems != null && SourceItems.Any();

    public int WeaponTypes { get; private set; }

    public void SetWeaponTypes(int flags, bool update)
    {
        WeaponTypes = flags;
        RefreshItems(Count, update);
    }

    public void WhenChanged(AttributeChangedHandler handler) => AttributeChanged += handler;
}
