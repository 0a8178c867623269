using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using vBot.Core.Client.ReferenceObjects;
using vBot.FileSystem;

namespace vBot.Core.Client;

/// <summary>
/// The game's reference data: items, characters, skills and masteries, magic options, shops,
/// quests, teleports, the level table and the name texts, read from the textdata folder of the client's files, plus
/// regions, division and gateway info. A missing file or a line that does not load is reported in
/// the log and the rest still loads.
/// </summary>
public partial class ReferenceManager
{
    internal const string TextData = "server_dep\\silkroad\\textdata\\";

    private readonly Dictionary<uint, RefObjItem> _items = new();
    private readonly Dictionary<string, RefObjItem> _itemsByCode = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, RefObjChar> _charactersByCode = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<uint, RefMagicOpt> _magicOptions = new();
    private readonly Dictionary<uint, RefShopGroup> _shopGroups = new();
    private readonly List<RefShopGood> _shopGoods = new();
    private readonly Dictionary<string, RefPackageItemScrap> _packageItems = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<uint, RefTeleport> _teleports = new();
    private readonly List<RefTeleportLink> _teleportLinks = new();
    private readonly Dictionary<uint, RefTeleportBuilding> _teleportBuildings = new();

    /// <summary>
    /// The reference data loaded last; null before the first load.
    /// </summary>
    public static ReferenceManager ReferenceManagerInstance { get; private set; }

    public Dictionary<uint, RefObjChar> RefObjCharacters { get; } = new();
    public Dictionary<uint, RefSkill> Skills { get; } = new();
    public Dictionary<uint, RefSkillMastery> Masteries { get; } = new();
    public Dictionary<uint, RefQuest> QuestData { get; } = new();
    internal Dictionary<byte, Objects.LevelRecord> Levels { get; } = new();

    /// <summary>
    /// Name texts by their key (NameStrID, skill name code, region id ...).
    /// </summary>
    public NameTable Names { get; } = new();

    public DivisionInfo DivisionInfo { get; private set; }
    public GatewayInfo GatewayInfo { get; private set; }

    public Dictionary<uint, RefSkillMastery> SkillMasteryData => Masteries;
    public Dictionary<uint, RefSkillMastery> GetSkillMasteryReference() => Masteries;
    public Dictionary<uint, RefSkillMastery> GetRefSkillMasteryWithTable() => Masteries;
    public Dictionary<uint, RefSkill> GetRefSkillWithTable() => Skills;
    public Dictionary<uint, RefQuest> GetRefQuests() => QuestData;

    public RefSkill GetRefSkill(uint id) => Skills.TryGetValue(id, out var skill) ? skill : null;
    public RefSkillMastery GetRefSkillMastery(uint id) => Masteries.TryGetValue(id, out var mastery) ? mastery : null;
    public RefQuest GetRefQuest(uint id) => QuestData.TryGetValue(id, out var quest) ? quest : null;
    public RefObjItem GetRefItem(uint id) => _items.TryGetValue(id, out var item) ? item : null;
    public RefObjItem GetRefItem(string codeName) => codeName != null && _itemsByCode.TryGetValue(codeName, out var item) ? item : null;
    public RefObjChar GetRefObjChar(string codeName) => codeName != null && _charactersByCode.TryGetValue(codeName, out var character) ? character : null;
    public RefObjChar GetCharObj(uint id) => RefObjCharacters.TryGetValue(id, out var character) ? character : null;
    public RefObjCommon GetRefObjCommon(uint id) => _items.TryGetValue(id, out var item) ? item : GetCharObj(id);

    public IEnumerable<RefTeleport> GetTeleports() => _teleports.Values;

    /// <summary>The teleports of the current reference data; none before the first load.</summary>
    public static IEnumerable<RefTeleport> TeleportData => ReferenceManagerInstance?.GetTeleports() ?? Enumerable.Empty<RefTeleport>();
    public List<RefTeleportLink> GetTeleportLinks() => _teleportLinks;
    public Dictionary<uint, RefTeleportBuilding> GetTeleportBuildings() => _teleportBuildings;

    /// <summary>
    /// The shop the NPC with this code name keeps; null when it keeps none.
    /// </summary>
    public RefShopGroup GetShopGroup(string npcCodeName) => _shopGroups.Values.FirstOrDefault(g => string.Equals(g.NPCCodeName, npcCodeName, StringComparison.OrdinalIgnoreCase));

    public List<RefShopGood> GetShopGoods(RefShopGroup group) => _shopGoods.Where(g => group != null && string.Equals(g.RefShopGroupCodeName, group.CodeName, StringComparison.OrdinalIgnoreCase)).OrderBy(g => g.SlotIndex).ToList();

    public IEnumerable<RefObjItem> GetRefItems() => _items.Values;
    public IEnumerable<RefShopGroup> GetShopGroups() => _shopGroups.Values;

    public RefPackageItemScrap GetPackageItem(string codeName) => codeName != null && _packageItems.TryGetValue(codeName, out var package) ? package : null;

    /// <summary>
    /// One option per group (its lowest degree) for items of these type ids.
    /// </summary>
    public IEnumerable<RefMagicOpt> GetMagicOptions(byte typeId3, byte typeId4) => _magicOptions.Values.Where(o => o.TypeID3 == typeId3 && o.TypeID4 == typeId4).GroupBy(o => o.Group).Select(g => g.OrderBy(o => o.Level).First()).ToList();

    public RefMagicOpt GetMagicOption(uint id) => _magicOptions.TryGetValue(id, out var option) ? option : null;

    public RefMagicOpt GetMagicOption(string group, byte degree) => _magicOptions.Values.FirstOrDefault(o => o.Group == group && o.Level == degree);

    public bool IsTown(ushort regionId) => RefRegionManager.IsTown(regionId);

    /// <summary>
    /// The text of a name key; the key itself when no text is loaded for it.
    /// </summary>
    public string GetTranslation(string key) => Names.GetString(key);

    public string GetStringFromLanguages(string key) => Names.GetString(key);

    /// <summary>
    /// The key whose text is this text (ignoring case); the text itself when none is.
    /// </summary>
    public string GetCodeNameFromNameString(string text) => Names.FirstOrDefault(n => string.Equals(n.Value, text, StringComparison.OrdinalIgnoreCase)).Key ?? text;

    /// <summary>
    /// Loads from the client folder of the chosen profile (the client path in GlobalConfig).
    /// </summary>
    public static ReferenceManager Load() => Load(GlobalConfig.Get<string>(StringTable.Get(29640)));

    /// <summary>
    /// Reads the client's files from this folder (see <see cref="FolderFileSystem"/>) and makes the
    /// result the current reference data.
    /// </summary>
    public static ReferenceManager Load(string clientPath)
    {
        var manager = new ReferenceManager();
        if (string.IsNullOrWhiteSpace(clientPath) || !Directory.Exists(clientPath))
        {
            Log.Warn($"Reference data: the client folder \"{clientPath}\" does not exist, nothing loaded.");
            return manager;
        }

        FileSystemRegistry.Base = new FolderFileSystem(clientPath);
        ReferenceManagerInstance = manager;

        manager.LoadTable<RefText>("textdata.txt", t => manager.Names[t.Key] = t.Text);
        // RefObjItem.Load answers through the hidden number table, whose stand-in gives each id as
        // the number, which turns its answer round; an item counts as loaded when its common part read.
        manager.LoadTable<RefObjItem>("itemdata.txt", i => { manager._items[i.ID] = i; manager._itemsByCode[i.CodeName] = i; }, i => i.CodeName != null);
        manager.LoadTable<RefObjChar>("characterdata.txt", c => { manager.RefObjCharacters[c.ID] = c; manager._charactersByCode[c.CodeName] = c; });
        manager.LoadTable<RefSkill>("skilldata.txt", s => manager.Skills[s.ID] = s);
        manager.LoadTable<RefSkillMastery>("skillmasterydata.txt", m => manager.Masteries[m.ID] = m);
        manager.LoadTable<RefMagicOpt>("magicoption.txt", o => manager._magicOptions[o.Id] = o);
        manager.LoadTable<RefShopGroup>("refshopgroup.txt", g => manager._shopGroups[g.ID] = g);
        manager.LoadTable<RefShopGood>("refshopgoods.txt", manager._shopGoods.Add);
        manager.LoadTable<RefPackageItemScrap>("refscrapofpackageitem.txt", p => manager._packageItems[p.CodeName] = p);
        manager.LoadTable<RefQuest>("questdata.txt", q => manager.QuestData[q.ID] = q);
        manager.LoadTable<RefTeleport>("teleportdata.txt", t => manager._teleports[t.ID] = t);
        manager.LoadTable<RefTeleportLink>("teleportlink.txt", manager._teleportLinks.Add);
        manager.LoadTable<RefTeleportBuilding>("teleportbuilding.txt", b => manager._teleportBuildings[b.ID] = b);
        manager.LoadTable<RefOptionalTeleport>("refoptionalteleport.txt", t => manager.Optionals.Teleports[t.ID] = t);
        manager.LoadTable<Objects.LevelRecord>("leveldata.txt", l => manager.Levels[l.Lvl] = l);

        RefRegionManager.Clear();
        RefRegionManager.Load();
        Try("RegionInfo.txt", RegionInfoManager.Load);
        manager.DivisionInfo = new DivisionInfo { Divisions = new List<Division>() };
        manager.GatewayInfo = new GatewayInfo();
        Try(DivisionInfo.FileName, () => manager.DivisionInfo = DivisionInfo.Load());
        Try(GatewayInfo.Filename, () => manager.GatewayInfo = GatewayInfo.Load());

        Log.Notify($"Reference data loaded from {clientPath}: {manager._items.Count} items, {manager.RefObjCharacters.Count} characters, " +
                   $"{manager.Skills.Count} skills, {manager.Masteries.Count} masteries, {manager._shopGroups.Count} shops, {manager.QuestData.Count} quests, " +
                   $"{manager._teleports.Count} teleports, {RefRegionManager.Count} regions, {manager.DivisionInfo.Divisions.Count} divisions.");
        Try("navmesh, navgraph", () => Navigation.NavigationData.Load(clientPath));
        return manager;
    }

    /// <summary>
    /// Loads each line of a textdata file into a record. Blank lines and lines starting with "//"
    /// are skipped; a line the record does not load is counted and reported.
    /// </summary>
    private void LoadTable<T>(string fileName, Action<T> add, Func<T, bool> isLoaded = null) where T : ILoadable, new()
    {
        try
        {
            if (!FileSystemRegistry.Base.TryGetFile(TextData + fileName, out IFile file))
            {
                Log.Warn($"Reference data: {fileName} is missing.");
                return;
            }

            int lineNumber = 0, notLoaded = 0, firstNotLoaded = 0;
            using var reader = new StreamReader(file.OpenRead());
            for (string line; (line = reader.ReadLine()) != null;)
            {
                lineNumber++;
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("//"))
                    continue;

                var record = new T();
                bool loaded;
                try
                {
                    loaded = record.Load(new ReferenceParser(line));
                    if (isLoaded != null)
                        loaded = isLoaded(record);
                }
                catch (Exception)
                {
                    loaded = false;
                }

                if (loaded)
                    add(record);
                else if (notLoaded++ == 0)
                    firstNotLoaded = lineNumber;
            }

            if (notLoaded > 0)
                Log.Warn($"Reference data: {fileName}: {notLoaded} line(s) not loaded, the first at line {firstNotLoaded}.");
        }
        catch (Exception ex)
        {
            Log.Warn($"Reference data: {fileName} could not be read: {ex.Message}");
        }
    }

    private static void Try(string fileName, Action load)
    {
        try
        {
            load();
        }
        catch (Exception ex)
        {
            Log.Warn($"Reference data: {fileName} could not be read: {ex.Message}");
        }
    }

    /// <summary>
    /// A name text: Service|Key|Text.
    /// </summary>
    private sealed class RefText : ILoadable
    {
        public string Key, Text;

        public bool Load(ReferenceParser parser)
        {
            if (!parser.Read(ReferenceObjectFields.General.Service, out byte service) || service == 0) return false;
            return parser.Read(ReferenceObjectFields.Text.Key, out Key) && parser.Read(ReferenceObjectFields.Text.Value, out Text);
        }
    }

    public sealed class NameTable : Dictionary<string, string>
    {
        public NameTable() : base(StringComparer.OrdinalIgnoreCase) { }

        public string GetString(string key) => key != null && TryGetValue(key, out var text) ? text : key;
    }
}
