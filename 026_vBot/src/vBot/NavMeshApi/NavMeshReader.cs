using System.Numerics;
using System.Text;

namespace vBot.NavMeshApi;

/// <summary>Little-endian reader for navmesh files, with the vector reads the meshes use.</summary>
public class NavMeshReader : BinaryReader
{
    public NavMeshReader(Stream input)
        : base(input, Encoding.UTF8, false)
    {
    }

    public Vector2 ReadVector2() => new(ReadSingle(), ReadSingle());

    public Vector3 ReadVector3() => new(ReadSingle(), ReadSingle(), ReadSingle());
}
