using vBot.Core.Client;

namespace vBot.Notifications.Components;

/// <summary>The monsters of the game's reference data, for picking the uniques to watch.</summary>
public static class ItemCatalog
{
    public sealed class CatalogItem
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string RaceName { get; set; }
        public string BestiaryName { get; set; }
    }

    /// <summary>Every monster (code name MOB_...) of the loaded reference data; empty before it is loaded.</summary>
    public static List<CatalogItem> LoadFromWidget()
    {
        var characters = ReferenceManager.ReferenceManagerInstance?.RefObjCharacters;
        if (characters == null)
            return new List<CatalogItem>();

        return characters.Values
            .Where(c => c.CodeName != null && c.CodeName.StartsWith("MOB_", StringComparison.OrdinalIgnoreCase))
            .Select(c => new CatalogItem { Id = c.ID, Name = c.GetRealName(), BestiaryName = c.CodeName })
            .ToList();
    }
}
