using System.Numerics;

namespace vBot.NavMeshApi.NavGraph;

public class NavGraphNode
{
    public int Id { get; set; }

    public Vector3 Position { get; set; }

    public ushort RegionId { get; set; }

    public int FloorIndex { get; set; }

    public List<int> Edges { get; set; } = new();

    public List<float> EdgeCosts { get; set; } = new();
}
