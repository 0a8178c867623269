using System.Globalization;
using System.IO;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Client.ReferenceObjects.RegionInfo;
using vBot.Core.Components;
using vBot.Core.Event;
using vBot.Core.Objects;
using Xunit;
using Region = vBot.Core.Objects.Region;

namespace vBot.Tests.RefData;

/// <summary>
/// Reference data read from data/SampleClient, the plain-folder form of the client's files. The
/// data lives in statics, so every test here loads through the profile as the program does.
/// </summary>
[Collection("Core statics")]
public class RefDataTests
{
    internal static readonly string Sample = FindSample();

    private static string FindSample()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string path = Path.Combine(dir.FullName, "data", "SampleClient");
            if (Directory.Exists(path))
                return path;
        }
        throw new DirectoryNotFoundException("data/SampleClient");
    }

    /// <summary>
    /// Chooses a profile whose client folder is <paramref name="clientPath"/> (as ApplyServerConfig
    /// does), loads the reference data and returns it with the log lines written meanwhile.
    /// </summary>
    private static (ReferenceManager Refs, string Log) LoadProfile(string clientPath)
    {
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "refdata-settings.json"));
        Kernel.ServerConfig = new ServerConfig { Path = clientPath };
        GlobalConfig.Set<string>(StringTable.Get(29640), clientPath);
        Log.ClearDedupCaches();
        var lines = new List<string>();
        Action<string, object[]> onFired = (name, args) => { if (args?.Length > 0 && args[0] is string line) lines.Add(line); };
        EventManager.EventFired += onFired;
        try
        {
            return (ReferenceManager.Load(), string.Join("\n", lines));
        }
        finally
        {
            EventManager.EventFired -= onFired;
        }
    }

    [Fact]
    public void LoadFromProfileClientFolder_LogsCountsAndLooksRecordsUpByIdAndCodeName()
    {
        var (refs, log) = LoadProfile(Sample);

        Assert.Contains("6 items, 5 characters, 3 skills, 2 masteries, 1 shops, 1 quests, 2 teleports, 3 regions", log);
        Assert.Same(refs, Game.ReferenceManager);
        var sword = refs.GetRefItem("item_ch_sword_01_a");
        Assert.Same(sword, refs.GetRefObjCommon(3633));
        Assert.Equal("Iron Sword", sword.GetRealName());
        Assert.Equal(60, sword.Range);
        Assert.Equal("Mangnyang", refs.GetRefObjChar("MOB_CH_MANGNYANG").GetRealName());
        Assert.Same(refs.GetRefObjChar("MOB_CH_MANGNYANG"), refs.GetCharObj(1933));
        Assert.Equal("Smash", refs.GetRefSkill(1).GetRealName());
        Assert.Equal("actCooldown.value:30000", refs.GetRefSkill(3).Params);
        Assert.Equal("icon\\mastery\\eu_warrior.png", refs.GetRefSkillMastery(513).Icon);
        Assert.Equal("First Steps", refs.GetRefQuest(1).NameString);
        Assert.Equal(50d, PlayerExperience.GetPercent(new Player { Level = 2, Experience = 100 }));

        var goods = refs.GetShopGoods(refs.GetShopGroup("NPC_CH_POTION"));
        Assert.Same(refs.GetRefItem("ITEM_ETC_HP_POTION_01"), refs.GetPackageItem(Assert.Single(goods).RefPackageItemCodeName).RefItem());
        Assert.Equal(new[] { 5, 20 }, refs.GetMagicOptions(10, 2).Select(o => o.MaxValue).OrderBy(v => v));
        Assert.Equal(8, refs.GetMagicOption("MAGIC_GROUP_Damage", 2).MaxValue);

        Assert.Equal(2, refs.GetTeleports().Count());
        var link = Assert.Single(refs.GetTeleportLinks());
        Assert.Equal((1u, 2u, (byte)1, 2, 140), (link.OwnerTeleport, link.TargetTeleport, link.Restrict1, link.Data1_1, link.Data1_2));
        var building = refs.GetTeleportBuildings()[2001];
        Assert.Equal(("NPC_CH_FERRY", (short)960, (short)1120, (ushort)25000, (short)30), (building.NPCRef, building.GenPos_X, building.GenPos_Z, building.GenRegionID, building.BCRadius));
        Assert.Equal(25000, building.GetPosition().Region.Id);
    }

    [Fact]
    public void DivisionAndGatewayInfo_ComeFromTheClientFolder()
    {
        var (refs, _) = LoadProfile(Sample);

        Assert.Equal(22, refs.DivisionInfo.Locale);
        var division = Assert.Single(refs.DivisionInfo.Divisions);
        Assert.Equal("Sample", division.Name);
        Assert.Equal(new[] { "127.0.0.1" }, division.GatewayServers);
        Assert.Equal(15779, refs.GatewayInfo.Port);
    }

    [Fact]
    public void RegionLookups_TownContinentTypeAndDungeonName()
    {
        var (refs, _) = LoadProfile(Sample);

        Assert.True(refs.IsTown(25000));
        Assert.False(RefRegionManager.IsTown(25001));
        Assert.Equal("CHINA", RefRegionManager.GetContinent(25000));
        Assert.Null(RefRegionManager.GetContinent(1));
        Assert.Equal(RefRegionManager.RegionType.Town, RefRegionManager.GetRegionType(25000));
        Assert.Equal(RefRegionManager.RegionType.Normal, RefRegionManager.GetRegionType(25001));
        Assert.Equal(RefRegionManager.RegionType.BattleArena, RefRegionManager.GetRegionType(32769));
        Assert.Equal(RefRegionManager.RegionType.Unknown, RefRegionManager.GetRegionType(1));
        Assert.Equal("Jangan_City", RefRegionManager.GetTownScriptName(25000));
        Assert.Equal("Tomb of the Emperor", RegionInfoManager.GetDungeonName(new Region(1, 128)));
        Assert.Equal(string.Empty, RegionInfoManager.GetDungeonName(new Region(168, 97)));
        Assert.Null(RegionInfoManager.GetDungeonName(new Region(2, 2)));
    }

    [Fact]
    public void RegionNames_LoadFromTheServerDepTextData()
    {
        string copy = Path.Combine(Path.GetTempPath(), "refdata-" + Guid.NewGuid().ToString("N"));
        try
        {
            foreach (string file in Directory.GetFiles(Sample, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, file.Substring(Sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            File.Move(Path.Combine(copy, "regionname.txt"), Path.Combine(copy, "server_dep", "silkroad", "textdata", "regionname.txt"));

            LoadProfile(copy);

            Assert.Equal("CHINA", RefRegionManager.GetContinent(25000));
            Assert.True(RefRegionManager.IsTown(25000));
        }
        finally
        {
            Directory.Delete(copy, true);
            LoadProfile(Sample);
        }
    }

    [Fact]
    public void SkillIconsAndMasteryTree_BuildFromTheSampleMasteries()
    {
        LoadProfile(Sample);
        SkillIconCache.Clear();

        Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), ((Bitmap)SkillIconCache.GetSkillIcon(1u)).GetPixel(0, 0).ToArgb());
        SkillIconCache.PreloadAll();
        Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), ((Bitmap)SkillIconCache.GetMasteryIcon(257)).GetPixel(0, 0).ToArgb());

        SkillIconCache.PreloadMasteryTree();
        var chinese = Assert.Single(SkillIconCache.GetMasteryTree(ObjectCountry.Chinese));
        Assert.Equal(257u, chinese.Mastery.ID);
        Assert.Equal(new uint[] { 1, 2 }, chinese.Skills.Select(s => s.Skill.ID));
        Assert.Equal(513u, Assert.Single(SkillIconCache.GetMasteryTree(ObjectCountry.Europe)).Mastery.ID);
        Assert.Equal(new uint[] { 1, 2 }, SkillIconCache.GetSkillsForMastery(257).Select(s => s.ID));
    }

    [Fact]
    public void MinimapCache_ExtractsATileToDiskAndServesIt()
    {
        LoadProfile(Sample);
        string onDisk = Path.Combine(MinimapDiskCache.CacheRoot, "168_97_0_0.jpg");
        File.Delete(onDisk);
        MinimapDiskCache.Flush();

        using (var tile = (Bitmap)MinimapDiskCache.LoadImage("assets\\Tibia.pak\\168_97_0_0.png"))
        {
            Assert.Equal(8, tile.Width);
            Assert.Equal(Color.FromArgb(0, 128, 0).ToArgb(), tile.GetPixel(3, 3).ToArgb());
        }
        Assert.True(File.Exists(onDisk));
        Assert.Same(MinimapDiskCache.BorrowImage("ASSETS/tibia.pak/168_97_0_0.png"), MinimapDiskCache.BorrowImage("assets\\Tibia.pak\\168_97_0_0.png"));
        Assert.Null(MinimapDiskCache.BorrowImage("assets\\Tibia.pak\\0_0_0_0.png"));
    }

    [Fact]
    public void MissingOrDamagedFile_IsReportedInTheLogAndTheRestLoads()
    {
        string copy = Path.Combine(Path.GetTempPath(), "refdata-" + Guid.NewGuid().ToString("N"));
        try
        {
            foreach (string file in Directory.GetFiles(Sample, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, file.Substring(Sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string textData = Path.Combine(copy, "server_dep", "silkroad", "textdata");
            File.Delete(Path.Combine(textData, "characterdata.txt"));
            File.AppendAllText(Path.Combine(textData, "itemdata.txt"), "1|not-a-number|ITEM_BROKEN\n");
            File.WriteAllBytes(Path.Combine(copy, "DIVISIONINFO.TXT"), new byte[] { 22, 3 });

            var (refs, log) = LoadProfile(copy);

            Assert.Contains("characterdata.txt is missing", log);
            Assert.Contains("itemdata.txt: 1 line(s) not loaded, the first at line 9", log);
            Assert.Contains("DIVISIONINFO.TXT could not be read", log);
            Assert.Contains("6 items, 0 characters, 3 skills", log);
            Assert.Null(refs.GetRefItem("ITEM_BROKEN"));
            Assert.Equal(15779, refs.GatewayInfo.Port);
        }
        finally
        {
            Directory.Delete(copy, true);
            LoadProfile(Sample);
        }
    }

    [Fact]
    public void Parser_ColumnsCursorAndInvariantNumbers()
    {
        var parser = new ReferenceParser("7||1.5|x");
        Assert.Equal(4, parser.GetColumnCount());
        Assert.True(parser.TryParse(1, out string empty) && empty == string.Empty);
        Assert.False(parser.TryParse(4, out string _));
        // A second parser on the same thread leaves the first one's columns alone.
        _ = new ReferenceParser("abcdef|g");
        Assert.True(parser.TryParse(3, out string last) && last == "x");

        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.True(parser.Read(0, out int seven) && seven == 7);
            parser.Next();
            Assert.True(parser.Read(0, out float half) && half == 1.5f);
            Assert.True(parser.TryParse(2, out float fallback, 0f) && fallback == 1.5f);
            Assert.False(parser.Read(0, out int _));
            Assert.True(parser.ReadOrEnd(0, out string end) && end == string.Empty);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Parser_CommandRecordsReadTheirValuesAndRejectAnUnknownCommand()
    {
        var modern = new ModernRegionInfo();
        Assert.True(modern.Load(new ReferenceParser("TOWN|0|Jangan|1|2|10|3|20|4|1920|5|960|6|7|168|8|97|13|JANGAN_TOWN|9")));
        Assert.Equal(("Jangan", new RectangleF(10, 20, 1920, 960), (ushort)25000, "JANGAN_TOWN"), (modern.Name, modern.Bounds, modern.Region.Id, modern.RegionType));

        Assert.Throws<InvalidDataException>(() => new LegacyRegionInfoGroup().Load(new ReferenceParser("-TOWN|0|Jangan|99")));
        Assert.Throws<InvalidDataException>(() => new LegacyRegionInfoGroup().Load(new ReferenceParser("-TOWN|0|Jangan")));
    }

    /// <summary>
    /// The item checks compare the type ids with the number table, whose stand-in gives each id as
    /// the number; the sample's sword and potion carry the type ids those checks look for.
    /// </summary>
    [Fact]
    public void ItemTypeChecks_OnSampleRows()
    {
        var (refs, _) = LoadProfile(Sample);
        var sword = refs.GetRefItem("ITEM_CH_SWORD_01_A");
        var potion = refs.GetRefItem("ITEM_ETC_HP_POTION_01");

        Assert.True(sword.IsEquip && sword.IsWeapon);
        Assert.False(sword.IsStackable);
        Assert.True(potion.IsStackable && potion.IsPotion && potion.IsHpPotion);
        Assert.False(potion.IsEquip);
        Assert.Equal(50, potion.MaxStack);
    }
}
