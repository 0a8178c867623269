/*
 * Reads a text table of object placements and groups them into lists of map locations keyed by a
 * hex reference id. TryLoad tries three fixed paths under the configuration folder, then three
 * relative names through the registered root file system, and parses only the first file it finds.
 * LoadFrom reads line by line, splits whitespace-separated fields, skips any line that fails to
 * parse, and drops duplicate locations within each id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace vBot.Core.Navigation.DynamicWorld;

internal static class WorldObjectLoader
{
    /// <summary>
    /// Coordinates are held as rounded, clamped shorts, so precision below one unit is lost.
    /// </summary>
    internal sealed record MapLocation(ushort RegionId, short X, short Y, short Z);

    public static Dictionary<uint, List<MapLocation>>? LoadLocations(ISet<uint>? onlyRefObjIds = default) => TryLoad(onlyRefObjIds);

    public static Dictionary<uint, List<MapLocation>>? TryLoad(ISet<uint>? onlyRefObjIds = default)
    {
        try
        {
            string[] candidates =
            {
                Path.GetFullPath(Path.Combine(
                    vBot.Core.Constant.ConfigurationFolder, BasicHeightmapAndMesh.User, BasicHeightmapAndMesh.Folder,
                    BasicHeightmapAndMesh.SubpathUser
                )),
                Path.GetFullPath(Path.Combine(vBot.Core.Constant.ConfigurationFolder, BasicHeightmapAndMesh.Folder,
                    BasicHeightmapAndMesh.SubpathUser)),
                Path.GetFullPath(Path.Combine(vBot.Core.Constant.ConfigurationFolder, BasicHeightmapAndMesh.SubpathUser)),
            };

            // The first existing path wins; later candidates are never read, even if that file
            // yields no entries.
            for (int candidate = default; candidate < candidates.Length; candidate++)
            {
                string path = candidates[candidate];
                if (!File.Exists(path))
                    continue;
                using FileStream f = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return LoadFrom(f, onlyRefObjIds);
            }

            // Reached only when no configuration-folder candidate exists.
            if (vBot.FileSystem.FileSystemRegistry.Base is { } rootFileSystem)
            {
                string[] relativePaths =
                {
                    BasicHeightmapAndMesh.SubpathUser,
                    BasicHeightmapAndMesh.SubpathProject,
                    "User.Pather.txt",
                };

                foreach (string relativePath in relativePaths)
                {
                    if (!rootFileSystem.TryGetFile(relativePath, out var file) || file is null)
                        continue;
                    using var stream = file.OpenRead();
                    return LoadFrom(stream, onlyRefObjIds);
                }
            }
        }
        catch
        {
            // ignored
        }

        // Null means either no file was found or an exception was thrown while locating or reading
        // one.
        return default;
    }

    private static Dictionary<uint, List<MapLocation>> LoadFrom(Stream stream, ISet<uint>? onlyRefObjIds)
    {
        Dictionary<uint, List<MapLocation>> indexed = new();
        using StreamReader reader = new(stream);
        while (reader.ReadLine() is { } line)
        {
            if (line.Length == 0)
                continue;
            var span = line.AsSpan().Trim();
            if (span.Length == 0)
                continue;
            // Lines starting with 0x0, in any letter case, are skipped before any field is read.
            if (span.StartsWith("0x0", StringComparison.OrdinalIgnoreCase) ||
                span.StartsWith("0x0", StringComparison.OrdinalIgnoreCase))
                continue;
            // The cursor o is shared by all Advance calls, so fields are consumed in order:
            // reference id, region, then three coordinates; anything after the fifth field is
            // ignored.
            int o = 0;
            if (!Advance(span, ref o, out var refObjIdHex))
                continue;
            if (!Advance(span, ref o, out var minHex))
                continue;
            if (!uint.TryParse(refObjIdHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                    out uint refObjId))
                continue;
            // A null filter keeps every id; the check runs before the remaining fields are parsed.
            if (onlyRefObjIds is not null)
            {
                if (!onlyRefObjIds.Contains(refObjId))
                    continue;
            }

            // The region is parsed as hex, so a value above FFFF fails and the line is skipped.
            if (!ushort.TryParse(minHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort regionId))
                continue;
            if (!Advance(span, ref o, out var sx))
                continue;
            if (!Advance(span, ref o, out var sy))
                continue;
            if (!Advance(span, ref o, out var sz))
                continue;
            if (!float.TryParse(sx, NumberStyles.Float, CultureInfo.InvariantCulture,
                    out float fx))
                continue;
            if (!float.TryParse(sy, NumberStyles.Float, CultureInfo.InvariantCulture,
                    out float fy))
                continue;
            if (!float.TryParse(sz, NumberStyles.Float, CultureInfo.InvariantCulture,
                    out float fz))
                continue;
            // The third coordinate field becomes Y and the second becomes Z; for example "1A 2
            // 10.4 -3.6 7" gives id 26, region 2, X 10, Y 7, Z -4.
            MapLocation e = new(regionId, ToShort(fx), ToShort(fz), ToShort(fy));
            if (!indexed.TryGetValue(refObjId, out var listing))
                indexed[refObjId] = listing = new List<MapLocation>();
            // Duplicates are compared after rounding, so 10.4 and 10.2 count as the same X.
            if (!listing.Exists(existing => EqEquals(existing, e)))
                listing.Add(e);
        }

        return indexed;

        // Skips leading whitespace, then takes the run up to the next whitespace, leaving the
        // cursor just past it; returns false when only whitespace remains.
        bool Advance(ReadOnlySpan<char> s, ref int length, out ReadOnlySpan<char> result)
        {
            for (; length < s.Length && char.IsWhiteSpace(s[length]); length++)
            {
            }

            if (length >= s.Length)
            {
                result = default;
                return false;
            }

            int start = length;
            for (; length < s.Length && !char.IsWhiteSpace(s[length]); length++)
            {
            }

            result = s[start..length];
            return result.Length > 0;
        }

        bool EqEquals(MapLocation a, MapLocation b)
        {
            return a.RegionId == b.RegionId && a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        static short ToShort(float value)
        {
            // MathF.Round sends halves to the even neighbour, so 2.5 becomes 2; results outside
            // the short range clamp, so 40000 becomes 32767.
            int i = (int)MathF.Round(value);
            if (i > short.MaxValue)
                return short.MaxValue;
            return i < short.MinValue ? short.MinValue : (short)i;
        }
    }
}
