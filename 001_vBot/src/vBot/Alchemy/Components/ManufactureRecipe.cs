using System.Text.Json.Serialization;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Alchemy.Components;

/// <summary>Where a manufacture queue entry stands. Idle is the view's name for Pending.</summary>
public enum ManufactureStatus
{
    Pending,
    Processing,
    Completed,
    Failed,
    Idle = Pending
}

/// <summary>
/// One line of the manufacture queue (kept as JSON in the character's settings): the recipe
/// item's code name, how many to make and how many are made. The view calls the same members
/// ItemId, Quantity and Completed.
/// </summary>
public class ManufactureQueueEntry
{
    public string RecipeCodeName { get; set; }

    public string ItemName { get; set; }

    public int TotalQuantity { get; set; }

    public int Progress { get; set; }

    public ManufactureStatus Status { get; set; }

    [JsonIgnore] public string ItemId { get => RecipeCodeName; set => RecipeCodeName = value; }

    [JsonIgnore] public int Quantity { get => TotalQuantity; set => TotalQuantity = value; }

    [JsonIgnore] public int Completed { get => Progress; set => Progress = value; }

    public RefObjItem GetRefItem() => Game.ReferenceManager?.GetRefItem(RecipeCodeName);
}

/// <summary>A material of a recipe and how many of it one make takes.</summary>
public class ManufactureIngredient
{
    public string CodeName { get; set; }

    public int Quantity { get; set; }

    public int Required => Quantity;

    public int Amount => Quantity;

    public string Name => Game.ReferenceManager?.GetRefItem(CodeName)?.GetName(false) ?? CodeName;
}

/// <summary>
/// A recipe, read from the recipe item's reference record (itemdata): an alchemy tablet whose
/// Desc1 names (by code name) the item it makes and whose Desc2-Desc4 name its materials, with
/// Param2-Param4 the count of each that one make takes (an empty name or a count of 0 names none).
/// </summary>
public class ManufactureRecipe
{
    private readonly RefObjItem _item;

    private ManufactureRecipe(RefObjItem item)
    {
        _item = item;
        foreach (var (code, count) in new[] { (item.Desc2, item.Param2), (item.Desc3, item.Param3), (item.Desc4, item.Param4) })
            if (!string.IsNullOrEmpty(code) && count > 0)
                Ingredients.Add(new ManufactureIngredient { CodeName = code, Quantity = count });
    }

    public string Name => _item.GetName(false);

    public string ResultCodeName => _item.Desc1;

    public int Tier => _item.Degree;

    public string GradeName => "Degree " + Tier;

    public List<ManufactureIngredient> Ingredients { get; } = new();

    public List<ManufactureIngredient> Materials => Ingredients;

    /// <summary>A make takes materials.</summary>
    public bool CanManufacture() => Ingredients.Count > 0;

    public static ManufactureRecipe FromItem(RefObjItem item) =>
        item != null && item.IsAlchemyTablet && Game.ReferenceManager?.GetRefItem(item.Desc1) != null ? new ManufactureRecipe(item) : null;

    public static ManufactureRecipe Find(RefObjItem item) => FromItem(item);

    public static List<InventoryItem> GetInventoryItems() => GameSession.GetLocalPlayer()?.Inventory.GetAllGridInventoryItems() ?? new List<InventoryItem>();

    public static int CountInInventory(string codeName) => AlchemyManufacturer.CountItems(codeName);

    /// <summary>How many of the recipe can be made with what the inventory holds.</summary>
    public static int GetRequiredResistance(string codeName) => AlchemyManufacturer.GetMaxCraftable(codeName);
}
