using vBot.Core.Client;

namespace vBot.Core.Navigation.Paths;

/// <summary>The travel map's continents: the continent of each region, from the region reference data.</summary>
public sealed class PathProvider
{
    public static PathProvider Instance { get; } = new();

    public bool IsTmsLoaded => RefRegionManager.IsLoaded;

    public string? GetContinentByRegion(ushort regionId) => RefRegionManager.GetContinent(regionId);
}
