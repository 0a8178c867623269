/*
 * Loads region info from the client's virtual file RegionInfo.txt into static tables and answers
 * dungeon-name lookups by region. Load picks the file format by session access level. At 10 or
 * above, every line is one modern entry keyed by its region. Below that, lines starting with '-'
 * head legacy groups whose entries ParseEntries reads. GetDungeonName checks the modern table
 * first and falls back to scanning the legacy groups, so Load must run once Global.Client is set
 * or every lookup returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using vBot.Core.Client.ReferenceObjects.RegionInfo;
using vBot.Core.Network.Handler.Agent.Shared;
using vBot.Core.Objects;
using vBot.FileSystem;

namespace vBot.Core.Client
{
    public class RegionInfoManager
    {
        private static List<LegacyRegionInfoGroup> LegacyRegionInfo { get; set; } = new();

        private static Dictionary<Region, ModernRegionInfo> ModernRegionInfo { get; set; } = new();

        public static void Load()
        {
            // Without a client there is no virtual file system to read, so both tables stay empty
            // and GetDungeonName returns null.
            if (Global.Client == null)
                return;

            if (!Global.Client.VfManager.GetFileAtPath("\\Data\\Sessions\\RegionInfo.txt", out var riFile))
            {
                Global.Logger("[RegionInfoManager] Failed to load RegionInfo.txt");
                return;
            }

            using var riStream = riFile.GetFileStream();
            using var reader = new StreamReader(riStream);

            // For example, access level 10 reads every line as a modern entry, while level 9 takes
            // the legacy group path below.
            if (Global.Session.AccessLevel >= 10)
            {
                // Load modern session information
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();

                    var newRegionInfo = new ModernRegionInfo();
                    newRegionInfo.Load(new ReferenceParser(line.Trim()));
                    // The tables are never cleared, so entries accumulate across calls, and Add
                    // throws ArgumentException when a region is already present.
                    ModernRegionInfo.Add(newRegionInfo.Region, newRegionInfo);
                }

                return;
            }

            // Load legacy session information
            while (!reader.EndOfStream)
            {
                var line = reader.ReadLine();

                if (string.IsNullOrEmpty(line))
                    continue;

                // ParseEntries consumes the group's lines and returns the next unread line: the
                // next header or null at end of file. Looping here keeps that header from being
                // lost to the outer ReadLine. Lines not starting with '-' are skipped.
                while (line != null && line.StartsWith('-'))
                {
                    var newGroup = new LegacyRegionInfoGroup();
                    newGroup.Load(new ReferenceParser(line.Trim()));
                    line = newGroup.ParseEntries(reader);

                    LegacyRegionInfo.Add(newGroup);
                }
            }
        }

        public static string GetDungeonName(Region region)
        {
            // A region missing from a non-empty modern table still falls through to the legacy
            // search rather than returning null here.
            if (ModernRegionInfo.Count > 0)
            {
                if (ModernRegionInfo.TryGetValue(region, out var modernRegionInfo))
                    return modernRegionInfo.RegionType;
            }

            var legacyRegionInfo = GetLegacyRegionInfo(region);

            if (legacyRegionInfo == null)
                return null;

            return legacyRegionInfo.DungeonName;
        }

        private static LegacyRegionInfoGroup GetLegacyRegionInfo(Region region)
        {
            // Groups are checked in file order, so if two groups contain the region, the earlier
            // one wins.
            return LegacyRegionInfo.FirstOrDefault(ri => ri.Regions.ContainsKey(region));
        }
    }
}
