/*
 * Holds the quest catalog in memory. Load copies every quest from QuestDefinitions.Quests into a
 * list and two lookups, one by id and one by case-insensitive key, after giving each quest an id
 * from an optional id file or from a generated range. Instance and the lookups return nothing
 * until Load has run. GetAvailableQuests filters the list against the caller's completed and
 * active id sets, and CanAccept checks the prerequisite keys stored in each quest's Tags and
 * Aliases. ToPosition converts a stored Waypoint into the core Position type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using vBot.Core;
using Position = vBot.Core.Objects.Position;
using Region = vBot.Core.Objects.Region;

namespace vBot.Quest.Data
{
    public class QuestStore
    {
        #region Singleton

        /// <summary>
        /// Stays null until a Load call succeeds; a later successful Load on another store replaces
        /// it.
        /// </summary>
        private static QuestStore _instance;
        
        #endregion
        
        #region Members

        /// <summary>
        /// Quest ids at or above this value are generated while loading.
        /// </summary>
        private const uint GeneratedIdStart = 100000;
        
        /// <summary>
        /// All quests as flat list for iteration.
        /// </summary>
        private readonly List<QuestDefinition> _quests = new();
        
        /// <summary>
        /// Fast Lookup: ID → quest.
        /// </summary>
        private readonly Dictionary<uint, QuestDefinition> _byId = new();
        
        /// <summary>
        /// Fast Lookup: key → quest.
        /// </summary>
        private readonly Dictionary<string, QuestDefinition> _byName = new(StringComparer.OrdinalIgnoreCase);
        
        #endregion
        
        #region Properties

        public static QuestStore Instance => _instance;
        
        /// <summary>
        /// All loaded quests as flat list.
        /// </summary>
        public IReadOnlyList<QuestDefinition> Quests => _quests;
        
        /// <summary>
        /// Total count of quests.
        /// </summary>
        public int QuestCount => _quests.Count;
        
        /// <summary>
        /// Only set by a Load that finishes; a failed Load leaves it unchanged even though the
        /// collections may already be cleared.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Same list as Quests under another name.
        /// </summary>
        public IReadOnlyList<QuestDefinition> AllMissions => _quests;
        
        #endregion

        #region Methods
        /// <summary>
        /// Clears all three collections first, so repeated calls rebuild the catalog instead of
        /// appending to it; any exception is logged and turns into false.
        /// </summary>
        public bool Load()
        {
            try
            {
                _byId.Clear();
                _quests.Clear();
                _byName.Clear();

                uint nextId = GeneratedIdStart;
                var knownIds = LoadQuestIds();
                foreach (var quest in QuestDefinitions.Quests)
                {
                    // A positive file id for the quest's key wins; otherwise a keyless quest keeps
                    // its Id, and a keyed quest with Id 0 takes the next generated one. Example: A
                    // listed as 42, then B and C with Id 0, become 42, 100000 and 100001.
                    if (!string.IsNullOrEmpty(quest.Key) && knownIds.TryGetValue(quest.Key, out var knownId) && knownId > 0)
                        quest.Id = knownId;
                    else if (quest.Id == 0 && !string.IsNullOrEmpty(quest.Key))
                        quest.Id = nextId++;

                    _quests.Add(quest);

                    // Quests with Id 0 stay in the list but never reach the id lookup; a repeated
                    // id keeps the later quest.
                    if (quest.Id > 0)
                        _byId[quest.Id] = quest;

                    // Keys that differ only in case collide, and the later quest wins.
                    if (!string.IsNullOrEmpty(quest.Key))
                        _byName[quest.Key] = quest;
                }
                
                IsLoaded = true;
                _instance = this;
                Logger.Log(LogCategory.Quest, $"Loaded {_quests.Count} locations ({_quests.Count(quest => quest.IsHidden)} BossMap).");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Same as Load, with the success result dropped.
        /// </summary>
        public void BuildIndex() => Load();

        /// <summary>
        /// Finds quest by id.
        /// </summary>
        public QuestDefinition FindById(uint id)
        {
            // Returns null when no quest has this id.
            return _byId.GetValueOrDefault(id);
        }
        
        /// <summary>
        /// Finds quest by key.
        /// </summary>
        public QuestDefinition FindByName(string name)
        {
            // Case-insensitive; returns null when no quest has this key.
            return _byName.GetValueOrDefault(name);
        }

        /// <summary>
        /// Lists quests that are not hidden, with a nonzero id, a level at or above MinLevel, not
        /// completed or running, with at least one start waypoint and all prerequisites met.
        /// Ordered by MinLevel, then Id.
        /// </summary>
        public List<QuestDefinition> GetAvailableQuests(int level, HashSet<uint> completedIds, HashSet<uint> activeIds)
        {
            // A null StartArea or Waypoints makes the lifted comparison with 0 false, so such
            // quests are left out.
            return _quests
                .Where(quest => !quest.IsHidden
                    && quest.Id > 0
                    && level >= quest.MinLevel
                    && !IsCompleted(quest, completedIds)
                    && !IsActive(quest, activeIds)
                    && quest.StartArea?.Waypoints?.Count > 0
                    && CanAccept(quest, completedIds))
                .OrderBy(quest => quest.MinLevel)
                .ThenBy(quest => quest.Id)
                .ToList();
        }

        /// <summary>
        /// Repeatable quests never count as completed. Ids below GeneratedIdStart are looked up
        /// directly, while higher ids match any completed id whose quest has the same key, compared
        /// case-sensitively.
        /// </summary>
        private bool IsCompleted(QuestDefinition quest, HashSet<uint> completedIds)
        {
            if (quest.IsRepeatable)
                return false;

            if (quest.Id < GeneratedIdStart)
                return completedIds.Contains(quest.Id);

            return completedIds.Any(id =>
            {
                var other = FindById(id);
                return other != null && string.Equals(other.Key, quest.Key);
            });
        }

        /// <summary>
        /// Same id-or-key matching as IsCompleted, but without the repeatable exception.
        /// </summary>
        private bool IsActive(QuestDefinition quest, HashSet<uint> activeIds)
        {
            if (quest.Id < GeneratedIdStart)
                return activeIds.Contains(quest.Id);

            return activeIds.Any(id =>
            {
                var other = FindById(id);
                return other != null && string.Equals(other.Key, quest.Key);
            });
        }

        /// <summary>
        /// Every Tags key must name a known, completed quest, and at least one Aliases key must; a
        /// null list or an empty Aliases list skips that check. A Tags entry naming a repeatable
        /// quest always blocks, because IsCompleted returns false for it.
        /// </summary>
        public bool CanAccept(QuestDefinition quest, HashSet<uint> completedIds)
        {
            if (quest.Tags != null)
            {
                foreach (var name in quest.Tags)
                {
                    var required = FindByName(name);
                    if (required == null || !IsCompleted(required, completedIds))
                        return false;
                }
            }

            if (quest.Aliases != null && quest.Aliases.Count > 0)
            {
                bool anyCompleted = quest.Aliases.Any(name =>
                {
                    var required = FindByName(name);
                    return required != null && IsCompleted(required, completedIds);
                });
                if (!anyCompleted)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Tries two paths in order and returns the first file that yields at least one id; read
        /// errors go to debug output and the next path is tried, and an empty dictionary is the
        /// last fallback.
        /// </summary>
        private static Dictionary<string, uint> LoadQuestIds()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string[] paths =
            {
                Path.Combine(baseDirectory, "Data", "Quests", "Database", "Ids", "quest_ids.tsv"),
                Path.Combine(baseDirectory, "..", "Data", "Quests", "Database", "Ids", "quest_ids.csv")
            };

            foreach (var path in paths)
            {
                try
                {
                    string fullPath = Path.GetFullPath(path);
                    if (!File.Exists(fullPath))
                        continue;

                    var ids = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
                    // The extension picks the separator: tab for .tsv files, comma for anything
                    // else.
                    char separator = fullPath.EndsWith(".tsv", StringComparison.OrdinalIgnoreCase) ? '\t' : ',';
                    string[] lines = File.ReadAllLines(fullPath);

                    // Comma files skip their first line as a header, while tab files are read from
                    // the first line on.
                    for (int i = separator == ',' ? 1 : 0; i < lines.Length; i++)
                    {
                        string line = lines[i].Trim();
                        if (string.IsNullOrWhiteSpace(line))
                            continue;

                        // Column two holds the id and column three the key, and column one is
                        // ignored. For example, "x,42,Alpha" maps Alpha to 42, while rows with
                        // fewer columns or a zero or non-numeric id are skipped.
                        string[] columns = line.Split(separator, StringSplitOptions.None);
                        if (columns.Length < 3)
                            continue;

                        if (!uint.TryParse(columns[1], out uint id) || id == 0)
                            continue;

                        // A key that repeats keeps the id from its last row.
                        string key = columns[2].Trim();
                        if (!string.IsNullOrEmpty(key))
                            ids[key] = id;
                    }

                    // A file with no usable rows falls through to the next path.
                    if (ids.Count > 0)
                        return ids;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Quest ids: " + path + ": " + ex.Message);
                }
            }

            return new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The region number is cast to ushort, and Z is passed as the second coordinate and Y as
        /// the third.
        /// </summary>
        public static Position ToPosition(Waypoint waypoint)
        {
            return new Position(new Region((ushort)waypoint.Region), waypoint.X, waypoint.Z, waypoint.Y);
        }
        
        #endregion
    }
}
