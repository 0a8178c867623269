using System.Collections.Concurrent;
using System.Numerics;
using vBot.NavMeshApi.Terrain;

namespace vBot.NavMeshApi;

/// <summary>
/// The loaded meshes, by region id, and the ray test across them. Terrain meshes load from
/// nv_XXXX.nvm files (region id in hex) of a folder.
/// </summary>
public static class NavMeshManager
{
    private static readonly ConcurrentDictionary<ushort, NavMesh> Meshes = new();

    public static void Add(NavMesh mesh) => Meshes[mesh.Region.Id] = mesh;

    public static bool TryGet(ushort regionId, out NavMesh mesh) => Meshes.TryGetValue(regionId, out mesh);

    public static NavMeshTerrain LoadTerrain(string filePath)
    {
        using var reader = new NavMeshReader(File.OpenRead(filePath));
        var magic = reader.ReadUInt32();
        if (magic != NavMeshTerrain.Magic)
            throw new InvalidDataException($"Invalid navmesh file '{filePath}': magic 0x{magic:X8}");

        var terrain = new NavMeshTerrain(new RID(reader.ReadUInt16()));
        terrain.Deserialize(reader);
        Add(terrain);
        return terrain;
    }

    /// <summary>Loads every nv_*.nvm file of the folder; returns how many loaded.</summary>
    public static int LoadDirectory(string directoryPath)
    {
        var count = 0;
        foreach (var file in Directory.GetFiles(directoryPath, "nv_*.nvm"))
        {
            LoadTerrain(file);
            count++;
        }

        return count;
    }

    /// <summary>
    /// True when the straight line between the points stays on walkable cells (checked every unit)
    /// and crosses no wall of the meshes it passes; otherwise hit tells where it stopped.
    /// </summary>
    public static bool Raycast(NavMeshTransform src, NavMeshTransform dst, NavMeshRaycastType type, out NavMeshRaycastHit? hit)
    {
        hit = null;
        var from = src.WorldPosition;
        var to = dst.WorldPosition;
        var steps = Math.Max(1, (int)Math.Ceiling(Vector2.Distance(new Vector2(from.X, from.Z), new Vector2(to.X, to.Z))));
        var passed = new HashSet<NavMesh>();
        for (var i = 0; i <= steps; i++)
        {
            var point = Vector3.Lerp(from, to, (float)i / steps);
            var sample = src.Region is { IsDungeon: true } rid ? new NavMeshTransform(rid, point) : new NavMeshTransform(point);
            if (!sample.Resolve())
            {
                hit = new NavMeshRaycastHit { Position = point };
                return false;
            }

            TryGet(sample.Region!.Id, out var mesh);
            passed.Add(mesh);
        }

        foreach (var mesh in passed)
        {
            if (mesh.Raycast(src, dst, type, out var meshHit) != NavMeshRaycastResult.Reached)
            {
                hit = meshHit;
                return false;
            }
        }

        return true;
    }
}
