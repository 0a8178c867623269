#pragma warning disable
using System.Collections.Generic;
using System.Numerics;

namespace vBot.NavMeshApi.Dungeon;

/// <summary>
/// 3D voxel grid for a dungeon.
/// Uses sparse dictionary storage instead of dense 3D array for memory efficiency.
/// </summary>
public class DungeonVoxelGrid
{
    /// <summary>
    /// The size fields are only stored; no lookup checks coordinates against them.
    /// </summary>
    private int _width;
    private int _height;
    private int _length;
    /// <summary>
    /// Only cells that were assigned are stored; any other key reads back as null.
    /// </summary>
    private readonly Dictionary<DungeonVoxelID, DungeonVoxel> _voxels;

    public int Width
    {
        get => _width;
        set => _width = value;
    }

    public int Height
    {
        get => _height;
        set => _height = value;
    }

    public int Length
    {
        get => _length;
        set => _length = value;
    }

    /// <summary>
    /// Constructor / Konstruktor
    /// </summary>
    public DungeonVoxelGrid()
    {
        _voxels = new Dictionary<DungeonVoxelID, DungeonVoxel>();
    }

    /// <summary>
    /// Get voxel by ID / Возвращает воксель по ID / Belirtilen ID'li voksel
    /// </summary>
    public DungeonVoxel? this[DungeonVoxelID id]
    {
        get => _voxels.TryGetValue(id, out var voxel) ? voxel : null;
        set
        {
            // Assigning null is ignored, so this indexer never removes a stored cell.
            if (value != null)
            {
                _voxels[id] = value;
            }
        }
    }

    /// <summary>
    /// Get voxel by 3D coordinates / Возвращает воксель по 3D координатам / 3D koordinatlara göre voksel
    /// </summary>
    public DungeonVoxel? this[ushort x, ushort y, ushort z]
    {
        get
        {
            // Each coordinate keeps only its low 10 bits, so x and x + 1024 address the same cell.
            var id = new DungeonVoxelID(x, y, z);
            return this[id];
        }
    }

    /// <summary>
    /// Get voxel by world position / Возвращает воксель по мировой позиции / Dünya konumuna göre voksel
    /// </summary>
    public DungeonVoxel? this[Vector3 vPos]
    {
        get
        {
            // Dividing by the cell size and truncating maps every position inside one cell to the
            // same index.
            ushort iX = (ushort)(vPos.X / ConstantProvider.cdx(19));
            ushort iY = (ushort)(vPos.Y / ConstantProvider.cdx(19));
            ushort iZ = (ushort)(vPos.Z / ConstantProvider.cdx(19));

            return this[iX, iY, iZ];
        }
    }
}
