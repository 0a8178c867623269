/*
 * Mutable per-node record holding a position, region ids and lists of neighbour ids and neighbour
 * costs.
 */
using System.Numerics;

namespace vBot.NavMeshApi.NavGraph;

public class NavGraphNode
{
    public int Id { get; set; }

    public Vector3 Position { get; set; }

    public ushort RegionId { get; set; }

    public int JunctionRegionId { get; set; }

    public List<int> Neighbors { get; set; } = new();

    public List<float> NeighborCosts { get; set; } = new();
}
