/*
 * Loads and caches game icons, and builds a per-race mastery and skill tree for display. Icons
 * come from the pack reader, keyed by file name. Lookups go through GetIconByFile or GetSkillIcon,
 * and anything not yet cached falls through to LazyLoadIcon. PreloadAll fills the same caches in
 * bulk and loads mastery icons. PreloadMasteryTree groups reference skills by mastery, picks one
 * representative per skill chain, and merges them into lines decorated with names and icons from a
 * category table. Clear disposes every cached image and resets both loaded flags, so either
 * preload can run again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using vBot.Core.Client.ReferenceObjects;
using vBot.FileSystem;

namespace vBot.Core.Client
{
    /// <summary>
    /// SkillIconCache - Skill Icon Cache
    ///
    /// Based on centralized icon loading manager
    /// Uses ReferenceManager.GetRefSkillWithTable for efficient data access
    /// </summary>
    public static class SkillIconCache
    {
        /// <summary>
        /// Cache shared by GetIconByFile, both GetSkillIcon overloads, LazyLoadIcon and PreloadAll.
        /// Keys compare ignoring case, so names that differ only by case share one image. A file
        /// that is missing or fails to load is stored as the default icon, so it is not retried
        /// until Clear.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Image> _iconFileCache = new ConcurrentDictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Filled only by PreloadAll; GetMasteryIcon returns the shared blank for any ID not
        /// present here.
        /// </summary>
        private static readonly ConcurrentDictionary<uint, Image> _masteryIcons = new ConcurrentDictionary<uint, Image>();
        /// <summary>
        /// Either loaded from the pack in PreloadAll or created on first need as a blank 28x28
        /// bitmap. It is the same instance that many cache entries point to, and Clear disposes it
        /// and sets it back to null.
        /// </summary>
        private static Image _defaultIcon = null;
        /// <summary>
        /// Blank 20x20 fallback for unknown mastery IDs. Clear never disposes it, so it stays
        /// usable across resets.
        /// </summary>
        private static readonly Image _defaultMasteryIcon = new Bitmap(20, 20);
        /// <summary>
        /// Holds exactly two lists, under Europe and Chinese, written at the end of
        /// PreloadMasteryTree. Every other race is read through the Chinese key.
        /// </summary>
        private static readonly Dictionary<ObjectCountry, IReadOnlyList<MasteryEntry>> _masteryTree = new Dictionary<ObjectCountry, IReadOnlyList<MasteryEntry>>();
        /// <summary>
        /// Skills grouped by ReqCommon_Mastery1. The lists are the same instances built in
        /// PreloadMasteryTree's first pass.
        /// </summary>
        private static readonly Dictionary<uint, List<RefSkill>> _rawSkillsByMastery1 = new Dictionary<uint, List<RefSkill>>();
        /// <summary>
        /// Copies of the Mastery1 lists with Mastery2 skills appended, so one skill can appear
        /// under two masteries.
        /// </summary>
        private static readonly Dictionary<uint, List<RefSkill>> _rawSkillsByMasteryAll = new Dictionary<uint, List<RefSkill>>();
        /// <summary>
        /// Group ID, then tab index, then icon path. Rebuilt by LoadSkillGroupIcons on every
        /// PreloadMasteryTree run.
        /// </summary>
        private static Dictionary<uint, Dictionary<int, string>> _skillGroupIcons = new Dictionary<uint, Dictionary<int, string>>();
        /// <summary>
        /// Same keys as _skillGroupIcons, holding resolved display names. A tab can have an icon
        /// with no name, because unresolved names are dropped.
        /// </summary>
        private static Dictionary<uint, Dictionary<int, string>> _skillGroupNames = new Dictionary<uint, Dictionary<int, string>>();
        /// <summary>
        /// Consulted by ResolveGroupDisplayName after the prefix has been stripped. Every key maps
        /// to itself, so a hit returns the stripped name unchanged in this table's casing rather
        /// than looking it up in the language tables.
        /// </summary>
        private static readonly Dictionary<string, string> _hardcodedGroupNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["SN_Cpsh"] = "SN_Cpsh",
            ["SN_Incr"] = "SN_Incr",
            ["SN_Intensify"] = "SN_Intensify",
            ["SN_Potn"] = "SN_Potn",
            ["SN_Tran"] = "SN_Tran",
            ["SN_ai.excl.rmt"] = "SN_ai.excl.rmt",
            ["SN_IGNORE_ARMS"] = "SN_IGNORE_ARMS",
            ["SN_IGNORE_ARMS_PVP"] = "SN_IGNORE_ARMS_PVP",
            ["SN_IGNORE_UPGRADE"] = "SN_IGNORE_UPGRADE",
            ["SN_IGNORE_UPGRADE_AGENT"] = "SN_IGNORE_UPGRADE_AGENT",
            ["SN_IGNORE_UPGRADE_BOSS"] = "SN_IGNORE_UPGRADE_BOSS",
            ["SN_TL_Art_Book"] = "SN_TL_Art_Book",
            ["SN_TL_Fort_Eff"] = "SN_TL_Fort_Eff",
            ["SN_TL_Money"] = "SN_TL_Money",
            ["SN_TL_Pet_HP"] = "SN_TL_Pet_HP",
            ["UIIT_SN_AR_SHAGA"] = "UIIT_SN_AR_SHAGA",
            ["UIIT_SN_BLADESTORM"] = "UIIT_SN_BLADESTORM",
            ["UIIT_SN_DIV_CONSECUTIONB"] = "UIIT_SN_DIV_CONSECUTIONB",
            ["UIIT_SN_DIV_CONSECUTIONSTEP"] = "UIIT_SN_DIV_CONSECUTIONSTEP",
            ["UIIT_SN_DIV_MURASAMETEMPEST"] = "UIIT_SN_DIV_MURASAMETEMPEST",
            ["UIIT_SN_DIV_PASSIVE_IMPROVE"] = "UIIT_SN_DIV_PASSIVE_IMPROVE",
            ["UIIT_SN_DIV_PHOENIX"] = "UIIT_SN_DIV_PHOENIX",
            ["UIIT_SN_DIV_SECRET_KNOWLEDGE"] = "UIIT_SN_DIV_SECRET_KNOWLEDGE",
            ["UIIT_SN_DIV_SPIRITEXTENSION"] = "UIIT_SN_DIV_SPIRITEXTENSION",
            ["UIIT_SN_DIV_SPIRITEXTRACTION"] = "UIIT_SN_DIV_SPIRITEXTRACTION",
            ["UIIT_SN_DIV_SPIRIT_CLAW"] = "UIIT_SN_DIV_SPIRIT_CLAW",
            ["UIIT_SN_DIV_S_CONSECUTION3"] = "UIIT_SN_DIV_S_CONSECUTION3",
            ["UIIT_SN_DIV_YAKSA"] = "UIIT_SN_DIV_YAKSA",
            ["UIIT_SN_DIV_YELLOWKNIFE"] = "UIIT_SN_DIV_YELLOWKNIFE",
            ["UIIT_SN_DOBLING_SLASH_ATTACK"] = "UIIT_SN_DOBLING_SLASH_ATTACK",
            ["UIIT_SN_DOBLING_SLASH_STILL"] = "UIIT_SN_DOBLING_SLASH_STILL",
            ["UIIT_SN_ENDURANCE_STEP_SWORD"] = "UIIT_SN_ENDURANCE_STEP_SWORD",
            ["UIIT_SN_FALLEN_STAR_LAKE"] = "UIIT_SN_FALLEN_STAR_LAKE",
            ["UIIT_SN_FAST_DRAW "] = "UIIT_SN_FAST_DRAW ",
            ["UIIT_SN_FAST_SHOOT"] = "UIIT_SN_FAST_SHOOT",
            ["UIIT_SN_FAST_STRIKE"] = "UIIT_SN_FAST_STRIKE",
            ["UIIT_SN_FEAR_OF_OBEBALON"] = "UIIT_SN_FEAR_OF_OBEBALON",
            ["UIIT_SN_FIRST_AID"] = "UIIT_SN_FIRST_AID",
            ["UIIT_SN_GALE_WALK"] = "UIIT_SN_GALE_WALK",
            ["UIIT_SN_KUNG_FU_FOLLOW_UP"] = "UIIT_SN_KUNG_FU_FOLLOW_UP",
            ["UIIT_SN_KUNG_FU_SHOOT_DETONATION"] = "UIIT_SN_KUNG_FU_SHOOT_DETONATION",
            ["UIIT_SN_KUNG_FU_SHOOT_EXPANSION"] = "UIIT_SN_KUNG_FU_SHOOT_EXPANSION",
            ["UIIT_SN_KUNG_FU_SHOOT_FIREWORKSH"] = "UIIT_SN_KUNG_FU_SHOOT_FIREWORKSH",
            ["UIIT_SN_KUNG_FU_SHOOT_GRACIAN"] = "UIIT_SN_KUNG_FU_SHOOT_GRACIAN",
            ["UIIT_SN_KUNG_FU_SHOOT_IGNITE"] = "UIIT_SN_KUNG_FU_SHOOT_IGNITE",
            ["UIIT_SN_KUNG_FU_SHOOT_TIMING"] = "UIIT_SN_KUNG_FU_SHOOT_TIMING",
            ["UIIT_SN_KUNG_FU_SHOOT_WOODPECKE"] = "UIIT_SN_KUNG_FU_SHOOT_WOODPECKE",
            ["UIIT_SN_KUNG_FU_SHOOT_ZERO"] = "UIIT_SN_KUNG_FU_SHOOT_ZERO",
            ["UIIT_SN_KUNG_FU_SHOT"] = "UIIT_SN_KUNG_FU_SHOT",
            ["UIIT_SN_MACUTE_CENTER_BREAKER"] = "UIIT_SN_MACUTE_CENTER_BREAKER",
            ["UIIT_SN_MACUTE_HEAD_BREAKER"] = "UIIT_SN_MACUTE_HEAD_BREAKER",
            ["UIIT_SN_MAD_FLUTTER"] = "UIIT_SN_MAD_FLUTTER",
            ["UIIT_SN_MARCH_AND_HARE_JUMPING"] = "UIIT_SN_MARCH_AND_HARE_JUMPING",
            ["UIIT_SN_MARCH_AND_HARE_RUNNING"] = "UIIT_SN_MARCH_AND_HARE_RUNNING",
            ["UIIT_SN_MASS_REPORT"] = "UIIT_SN_MASS_REPORT",
            ["UIIT_SN_MOUNTAIN_EXFOLIATION"] = "UIIT_SN_MOUNTAIN_EXFOLIATION",
            ["UIIT_SN_PACKET_LENGTH_TEST"] = "UIIT_SN_PACKET_LENGTH_TEST",
            ["UIIT_SN_PIERCING_THE_SKY"] = "UIIT_SN_PIERCING_THE_SKY",
            ["UIIT_SN_PURSUIT_STEP_SWORD"] = "UIIT_SN_PURSUIT_STEP_SWORD",
            ["UIIT_SN_QUICK_DRAW_AND_KILL"] = "UIIT_SN_QUICK_DRAW_AND_KILL",
            ["UIIT_SN_QUICK_DRAW_CLAW_AND_KILL"] = "UIIT_SN_QUICK_DRAW_CLAW_AND_KILL",
            ["UIIT_SN_QUICK_THRUST"] = "UIIT_SN_QUICK_THRUST",
            ["UIIT_SN_SHOOT_ACCURACY"] = "UIIT_SN_SHOOT_ACCURACY",
            ["UIIT_SN_SHOOT_ACCURATE_ATTACK"] = "UIIT_SN_SHOOT_ACCURATE_ATTACK",
            ["UIIT_SN_SHOOT_ACUTE_COMBO_ENG"] = "UIIT_SN_SHOOT_ACUTE_COMBO_ENG",
            ["UIIT_SN_SHOOT_ACUTE_COMBO_JS_01"] = "UIIT_SN_SHOOT_ACUTE_COMBO_JS_01",
            ["UIIT_SN_SHOOT_ACUTE_COMBO_JS_02"] = "UIIT_SN_SHOOT_ACUTE_COMBO_JS_02",
            ["UIIT_SN_SHOOT_BUFF_ACCURACY"] = "UIIT_SN_SHOOT_BUFF_ACCURACY",
            ["UIIT_SN_SHOOT_BUFF_ACCURATE_ATK"] = "UIIT_SN_SHOOT_BUFF_ACCURATE_ATK",
            ["UIIT_SN_SHOOT_BUFF_ATK_PWR"] = "UIIT_SN_SHOOT_BUFF_ATK_PWR",
            ["UIIT_SN_SHOOT_BUFF_CRT"] = "UIIT_SN_SHOOT_BUFF_CRT",
            ["UIIT_SN_SHOOT_BUFF_HIT"] = "UIIT_SN_SHOOT_BUFF_HIT",
            ["UIIT_SN_SHOOT_BUFF_HIT_RT"] = "UIIT_SN_SHOOT_BUFF_HIT_RT",
            ["UIIT_SN_SHOOT_BULLSEYE"] = "UIIT_SN_SHOOT_BULLSEYE",
            ["UIIT_SN_SHOOT_BULLS_MIND"] = "UIIT_SN_SHOOT_BULLS_MIND",
            ["UIIT_SN_SHOOT_BURSTING_ENERGY_2"] = "UIIT_SN_SHOOT_BURSTING_ENERGY_2",
            ["UIIT_SN_SHOOT_BURSTING_ENERGY_3"] = "UIIT_SN_SHOOT_BURSTING_ENERGY_3",
            ["UIIT_SN_SHOOT_BURST_ENERGY"] = "UIIT_SN_SHOOT_BURST_ENERGY",
            ["UIIT_SN_SHOOT_CETUS"] = "UIIT_SN_SHOOT_CETUS",
            ["UIIT_SN_SHOOT_CHECKMATE"] = "UIIT_SN_SHOOT_CHECKMATE",
            ["UIIT_SN_SHOOT_DEADLY_SHOT"] = "UIIT_SN_SHOOT_DEADLY_SHOT",
            ["UIIT_SN_SHOOT_FIRST_AID"] = "UIIT_SN_SHOOT_FIRST_AID",
            ["UIIT_SN_SHOOT_FLESHWOUND"] = "UIIT_SN_SHOOT_FLESHWOUND",
            ["UIIT_SN_SHOOT_HUMMING_BIRD"] = "UIIT_SN_SHOOT_HUMMING_BIRD",
            ["UIIT_SN_SHOOT_KASUMI_DISCHARGE"] = "UIIT_SN_SHOOT_KASUMI_DISCHARGE",
            ["UIIT_SN_SHOOT_PASSIVE_ACHE"] = "UIIT_SN_SHOOT_PASSIVE_ACHE",
            ["UIIT_SN_SHOOT_PASSIVE_FIELD_DRESSING"] = "UIIT_SN_SHOOT_PASSIVE_FIELD_DRESSING",
            ["UIIT_SN_SHOOT_PERSEUS"] = "UIIT_SN_SHOOT_PERSEUS",
            ["UIIT_SN_SHOOT_PULSE"] = "UIIT_SN_SHOOT_PULSE",
            ["UIIT_SN_SHOOT_QUADRIGA"] = "UIIT_SN_SHOOT_QUADRIGA",
            ["UIIT_SN_SHOOT_RAPID_SHOT"] = "UIIT_SN_SHOOT_RAPID_SHOT",
            ["UIIT_SN_SHOOT_TEMPORAL_FLOW_6"] = "UIIT_SN_SHOOT_TEMPORAL_FLOW_6",
            ["UIIT_SN_SHOOT_TEMPORAL_FLOW_8"] = "UIIT_SN_SHOOT_TEMPORAL_FLOW_8",
            ["UIIT_SN_SHOOT_TIME_LAPSE"] = "UIIT_SN_SHOOT_TIME_LAPSE",
            ["UIIT_SN_SHOOT_UNSERIAL"] = "UIIT_SN_SHOOT_UNSERIAL",
            ["UIIT_SN_SHOOT_UR_ACUTE_COMBO_01"] = "UIIT_SN_SHOOT_UR_ACUTE_COMBO_01",
            ["UIIT_SN_SHOOT_UR_ACUTE_COMBO_02"] = "UIIT_SN_SHOOT_UR_ACUTE_COMBO_02",
            ["UIIT_SN_SHOOT_UR_ACUTE_COMBO_03"] = "UIIT_SN_SHOOT_UR_ACUTE_COMBO_03",
            ["UIIT_SN_SHOOT_WHIRL_SLASH"] = "UIIT_SN_SHOOT_WHIRL_SLASH",
            ["UIIT_SN_SILENT_SAD_BOOTS"] = "UIIT_SN_SILENT_SAD_BOOTS",
            ["UIIT_SN_SILVER_FANG_TOOTH"] = "UIIT_SN_SILVER_FANG_TOOTH",
            ["UIIT_SN_SINGLE_EDGE_CHOP"] = "UIIT_SN_SINGLE_EDGE_CHOP",
            ["UIIT_SN_SLASH"] = "UIIT_SN_SLASH",
            ["UIIT_SN_SLASH_PCL_01"] = "UIIT_SN_SLASH_PCL_01",
            ["UIIT_SN_SNIPING_ATTACK_SCYTHE_RIOT"] = "UIIT_SN_SNIPING_ATTACK_SCYTHE_RIOT",
            ["UIIT_SN_SNIPING_ATTACK_SHIFTING"] = "UIIT_SN_SNIPING_ATTACK_SHIFTING",
            ["UIIT_SN_SNIPING_ATTACK_SLICING"] = "UIIT_SN_SNIPING_ATTACK_SLICING",
            ["UIIT_SN_SNIPING_TWICE"] = "UIIT_SN_SNIPING_TWICE",
            ["UIIT_SN_SPIKE_HOLD"] = "UIIT_SN_SPIKE_HOLD",
            ["UIIT_SN_SPIRITEXTENSION"] = "UIIT_SN_SPIRITEXTENSION",
            ["UIIT_SN_SPIRITSNATCH"] = "UIIT_SN_SPIRITSNATCH",
            ["UIIT_SN_SPIRITWALK"] = "UIIT_SN_SPIRITWALK",
            ["UIIT_SN_STING_WALK"] = "UIIT_SN_STING_WALK",
            ["UIIT_SN_STRIDE_FLICKER"] = "UIIT_SN_STRIDE_FLICKER",
            ["UIIT_SN_SUDDEN_REPORT"] = "UIIT_SN_SUDDEN_REPORT",
            ["UIIT_SN_SUDDEN_SHOT"] = "UIIT_SN_SUDDEN_SHOT",
            ["UIIT_SN_SUPER_POWER_STEP_SWORD"] = "UIIT_SN_SUPER_POWER_STEP_SWORD",
            ["UIIT_SN_SWIRL_WALK"] = "UIIT_SN_SWIRL_WALK",
            ["UIIT_SN_S_RASEN_CHASE"] = "UIIT_SN_S_RASEN_CHASE",
            ["UIIT_SN_S_RASEN_CIRCLE"] = "UIIT_SN_S_RASEN_CIRCLE",
            ["UIIT_SN_S_RASEN_DASH"] = "UIIT_SN_S_RASEN_DASH",
            ["UIIT_SN_S_RASEN_DOGFIGHT_ENG"] = "UIIT_SN_S_RASEN_DOGFIGHT_ENG",
            ["UIIT_SN_S_RASEN_DOGFIGHT_JS"] = "UIIT_SN_S_RASEN_DOGFIGHT_JS",
            ["UIIT_SN_S_RASEN_FORET"] = "UIIT_SN_S_RASEN_FORET",
            ["UIIT_SN_S_RASEN_MAINEVENT"] = "UIIT_SN_S_RASEN_MAINEVENT",
            ["UIIT_SN_THIRD_EYE"] = "UIIT_SN_THIRD_EYE",
            ["UIIT_SN_THOUSAND_WAVES"] = "UIIT_SN_THOUSAND_WAVES",
            ["UIIT_SN_THREE_STEP_THIRD"] = "UIIT_SN_THREE_STEP_THIRD",
            ["UIIT_SN_THUNDER_RUSH"] = "UIIT_SN_THUNDER_RUSH",
            ["UIIT_SN_TRANSPORT"] = "UIIT_SN_TRANSPORT",
            ["UIIT_SN_VIOLET_LOTUS"] = "UIIT_SN_VIOLET_LOTUS",
            ["UIIT_SN_WAVING_FOOTSTEP"] = "UIIT_SN_WAVING_FOOTSTEP",
            ["UIIT_SN_WAVING_REPORT"] = "UIIT_SN_WAVING_REPORT"
        };

        /// <summary>
        /// One mastery in the tree. Skills is the flat, level-ordered list of representatives, and
        /// Lines is the same skills merged into lines by BuildSkillLines.
        /// </summary>
        public sealed class MasteryEntry
        {
            public RefSkillMastery Mastery { get; init; }
            public string ImageKey { get; init; }
            public IReadOnlyList<SkillEntry> Skills { get; init; }
            public IReadOnlyList<SkillLineEntry> Lines { get; init; }
            /// <summary>
            /// Alias of Lines; both return the same list.
            /// </summary>
            public IReadOnlyList<SkillLineEntry> SkillLines => Lines;
        }

        /// <summary>
        /// One representative skill. ImageKey is a prefix plus the skill ID, and DisplayName may
        /// carry a prefix when the skill's Basic_Activity is 0.
        /// </summary>
        public sealed class SkillEntry
        {
            public RefSkill Skill { get; init; }
            public string ImageKey { get; init; }
            public string DisplayName { get; init; }
        }

        /// <summary>
        /// One merged line of skills. The two settable group properties stay null unless
        /// PreloadMasteryTree finds a category entry for the representative's tab.
        /// </summary>
        public sealed class SkillLineEntry
        {
            public string LineName { get; init; }
            public string ImageKey { get; init; }
            /// <summary>
            /// The first skill of the line after ordering; its UI_SkillTab selects the group icon
            /// and name.
            /// </summary>
            public RefSkill RepresentativeSkill { get; init; }
            public IReadOnlyList<SkillEntry> Skills { get; init; }
            public string SkillGroupIconPath { get; set; }
            public string SkillGroupName { get; set; }
            public string Name => LineName;
            /// <summary>
            /// Falls back to LineName when there is no representative or its Basic_Group is null.
            /// </summary>
            public string Code => RepresentativeSkill?.Basic_Group ?? LineName;
        }

        /// <summary>
        /// Is icons loaded
        /// </summary>
        public static bool IsLoaded { get; private set; } = false;

        /// <summary>
        /// Set only at the very end of a completed PreloadMasteryTree and reset by Clear. An early
        /// return leaves it false, so a later call tries again.
        /// </summary>
        public static bool IsMasteryTreeLoaded { get; private set; } = false;

        /// <summary>
        /// Get icon by icon file name
        /// </summary>
        public static Image GetIconByFile(string iconFile)
        {
            // Null or empty names share the default icon, created blank here if PreloadAll has not
            // loaded one.
            if (string.IsNullOrEmpty(iconFile))
            {
                return _defaultIcon ??= new Bitmap(28, 28);
            }

            // Check file name cache
            if (_iconFileCache.TryGetValue(iconFile, out var cachedIcon))
            {
                return cachedIcon;
            }

            // Lazy load
            return LazyLoadIcon(iconFile);
        }

        /// <summary>
        /// Get icon by skill ID
        /// </summary>
        public static Image GetSkillIcon(uint skillId)
        {
            var refManager = vBotMain.ReferenceManager;
            // The table is fetched twice. A missing manager, a missing table or an unknown ID all
            // give the default icon.
            if (refManager?.GetRefSkillWithTable() != null && refManager.GetRefSkillWithTable().TryGetValue(skillId, out var skill))
            {
                return GetSkillIcon(skill);
            }

            // Return default icon
            return _defaultIcon ??= new Bitmap(28, 28);
        }

        /// <summary>
        /// Get icon by skill object directly
        /// </summary>
        public static Image GetSkillIcon(RefSkill skill)
        {
            if (skill == null)
            {
                return _defaultIcon ??= new Bitmap(28, 28);
            }

            // Only the skill's UI_IconFile matters, so skills that share a file share one cached
            // image.
            string iconFile = skill.UI_IconFile;

            // If file name is empty, return default icon
            if (string.IsNullOrEmpty(iconFile))
            {
                return _defaultIcon ??= new Bitmap(28, 28);
            }

            // Check file name cache
            if (_iconFileCache.TryGetValue(iconFile, out var cachedIcon))
            {
                return cachedIcon;
            }

            // Lazy load
            return LazyLoadIcon(iconFile);
        }

        /// <summary>
        /// Lazy load icon (return default icon if not found)
        /// </summary>
        private static Image LazyLoadIcon(string iconFile)
        {
            // On a cache miss GetOrAdd runs the loader. Under concurrent first requests the loader
            // may run more than once, but only one result is kept and returned to every caller.
            return _iconFileCache.GetOrAdd(iconFile, key =>
            {
                var fileSystem = vBotMain.PK2Reader;
                // Starts as the default so that a missing reader, a missing file or an exception
                // all store the default under this name.
                Image image = _defaultIcon ??= new Bitmap(28, 28); // Default icon

                try
                {
                    if (fileSystem != null)
                    {
                        // The folder is written out here, while PreloadAll builds its path from a
                        // configured prefix. Both store under the bare file name.
                        string path = "icon\\" + key;
                        if (fileSystem.TryGetFile(path, out var file))
                        {
                            // A null from ToImage also yields the default.
                            image = file.ToImage() ?? _defaultIcon;
                        }
                    }
                }
                catch
                {
                    // Load failed, return default icon
                }

                return image;
            });
        }

        /// <summary>
        /// Get mastery icon
        /// </summary>
        public static Image GetMasteryIcon(uint masteryId)
        {
            // Only PreloadAll adds entries. Before it runs, every ID gets the shared 20x20 blank.
            if (_masteryIcons.TryGetValue(masteryId, out Image icon))
            {
                return icon;
            }

            // If mastery icon not loaded, return default mastery icon (don't use skill icon!)
            return _defaultMasteryIcon;
        }

        /// <summary>
        /// Preload all icons (optional)
        /// </summary>
        public static void PreloadAll(BackgroundWorker worker = null)
        {
            // IsLoaded is set only after all loops finish. Returning early for a missing manager
            // or reader leaves it false, so the call can be repeated once both exist.
            if (IsLoaded)
            {
                return; // Already loaded
            }

            var refManager = vBotMain.ReferenceManager;
            var pk2 = vBotMain.PK2Reader;

            if (refManager == null || pk2 == null)
            {
                vBotLog.DevWarn(MagicStrings.SkillIconCache_DevWarn);
                return;
            }

            // Load default icon
            try
            {
                // The default icon is tried first because the mastery and skill loops below fall
                // back to it.
                if (pk2.TryGetFile(MagicStrings.SkillIconCache_DefaultFile, out var defaultFile))
                {
                    _defaultIcon = defaultFile.ToImage();
                }
            }
            catch
            {
                // Failed to load default icon
            }

            // Covers a missing file, a null from ToImage and an exception alike.
            if (_defaultIcon == null)
            {
                _defaultIcon = new Bitmap(28, 28);
            }

            // Preload mastery icons
            var masteries = refManager.GetRefSkillMasteryWithTable()?.Values;
            // Mastery icon paths are used exactly as stored in mastery.Icon, with no folder prefix
            // added.
            if (masteries != null)
            {
                foreach (var mastery in masteries)
                {
                    try
                    {
                        Image masteryIcon = null;
                        if (!string.IsNullOrEmpty(mastery.Icon))
                        {
                            if (pk2.TryGetFile(mastery.Icon, out var icoFile))
                            {
                                masteryIcon = icoFile.ToImage();
                            }
                        }

                        // Every mastery gets its own entry, a fresh 20x20 blank if loading fails.
                        // GetMasteryIcon therefore returns a per-mastery image rather than the
                        // shared default for every listed mastery.
                        _masteryIcons[mastery.ID] = masteryIcon ?? new Bitmap(20, 20);
                    }
                    catch
                    {
                        _masteryIcons[mastery.ID] = new Bitmap(20, 20);
                    }
                }
            }

            // Preload all skill icons
            var skills = refManager.GetRefSkillWithTable()?.Values;
            if (skills != null)
            {
                // Total used only for the progress percentage.
                int total = skills.Count;
                int current = 0;

                foreach (var skill in skills)
                {
                    // Counted before the try, so skipped skills still count. Their continue,
                    // however, also skips the progress check for that item.
                    current++;
                    try
                    {
                        string iconFile = skill.UI_IconFile;
                        if (string.IsNullOrEmpty(iconFile))
                        {
                            continue;
                        }

                        // Check if already loaded
                        if (!_iconFileCache.ContainsKey(iconFile))
                        {
                            // Entries already cached by lazy loading are kept as they are and not
                            // reloaded.
                            string path = $"{MagicStrings.SkillIconCache_IconFolderPrefix}{iconFile}";
                            Image image = _defaultIcon; // Default icon

                            if (pk2.TryGetFile(path, out var file))
                            {
                                image = file.ToImage() ?? _defaultIcon;
                            }

                            // A missing file stores the default, the same as LazyLoadIcon does.
                            _iconFileCache[iconFile] = image;
                        }
                    }
                    catch
                    {
                        // Failed to load, skill icon unavailable
                    }

                    // Progress feedback: update progress bar every 50 items
                    if (worker != null && !worker.CancellationPending && current % 50 == 0)
                    {
                        // Maps this phase onto 90–99 percent using integer division. With total
                        // 1000 and current 500: 500*9/1000 = 4, so 94. At current == total it is
                        // 99, and Math.Min caps it there. A pending cancellation only suppresses
                        // reports; the loop still runs to the end.
                        int progress = Math.Min(90 + (current * 9 / total), 99);
                        worker.ReportProgress(progress, $"{MagicStrings.SkillIconCache_Progress}{current}{MagicStrings.SkillIconCache_ProgressSep}{total}");
                    }
                }
            }

            IsLoaded = true;
        }

        /// <summary>
        /// Get mastery skill tree data for a specific country
        /// </summary>
        public static IReadOnlyList<MasteryEntry> GetMasteryTree(ObjectCountry race)
        {
            // Any race other than Europe reads the Chinese tree. Before PreloadMasteryTree
            // completes, an empty array is returned.
            var key = race == ObjectCountry.Europe ? ObjectCountry.Europe : ObjectCountry.Chinese;
            return _masteryTree.TryGetValue(key, out var result) ? result : Array.Empty<MasteryEntry>();
        }

        /// <summary>
        /// Return raw RefSkill objects for a mastery (single mastery).
        /// </summary>
        public static IReadOnlyList<RefSkill> GetSkillsForMastery(uint masteryId)
        {
            // Returns the cached list instance itself. The result is empty before
            // PreloadMasteryTree or for masteries with no Mastery1 skills.
            return _rawSkillsByMastery1.TryGetValue(masteryId, out var skills) ? skills : Array.Empty<RefSkill>();
        }

        /// <summary>
        /// Return all raw RefSkill objects that belong to a mastery
        /// via Req_Mastery1 OR Req_Mastery2.  Includes both trunk skills
        /// and combined-mastery skills.
        /// </summary>
        public static IReadOnlyList<RefSkill> GetAllSkillsForMastery(uint masteryId)
        {
            // Empty before PreloadMasteryTree, or when no skill names this mastery in either slot.
            return _rawSkillsByMasteryAll.TryGetValue(masteryId, out var skills) ? skills : Array.Empty<RefSkill>();
        }

        /// <summary>
        /// Load mastery skill tree.
        /// </summary>
        public static void PreloadMasteryTree()
        {
            // Runs at most once until Clear resets the flag.
            if (IsMasteryTreeLoaded)
            {
                return;
            }

            var refManager = vBotMain.ReferenceManager;
            // Needs both the skill table and the mastery table; otherwise it logs, returns and
            // leaves the flag false.
            if (refManager?.GetRefSkillWithTable() == null || refManager.GetRefSkillMasteryWithTable() == null)
            {
                vBotLog.DevWarn(MagicStrings.SkillIconCache_MasteryTreeWarn);
                return;
            }

            // Loaded first because the group icons and names are attached to lines near the end of
            // this method.
            LoadSkillGroupIcons();
            // Both raw maps are rebuilt from scratch, so entries from an earlier run cannot
            // remain.
            _rawSkillsByMastery1.Clear();
            _rawSkillsByMasteryAll.Clear();

            // Step 1: Pre-build data for all masteries (don't load icons here)
            var tempSkillsByType = new Dictionary<int, List<RefSkill>>();

            // Build skill mapping by mastery
            foreach (var skill in refManager.GetRefSkillWithTable().Values)
            {
                // Skills without a positive Mastery1 appear neither in the Mastery1 map nor in the
                // tree, though their Mastery2 may still add them to the combined map.
                if (skill.ReqCommon_Mastery1 <= 0)
                {
                    continue;
                }

                if (!tempSkillsByType.TryGetValue(skill.ReqCommon_Mastery1, out var list))
                {
                    // 36 is only the starting capacity; lists grow as needed.
                    list = new List<RefSkill>(36);
                    tempSkillsByType[skill.ReqCommon_Mastery1] = list;
                }

                list.Add(skill);
            }

            // Save raw skill objects (before MasteryEntry conversion)
            foreach (var kvp in tempSkillsByType)
            {
                // Stores the very same list objects, so this map and the tree built below see
                // identical Mastery1 contents.
                _rawSkillsByMastery1[(uint)kvp.Key] = kvp.Value;
            }

            // Build _rawSkillsByMasteryAll: include skills matching Mastery1 OR Mastery2
            // First merge Mastery1 entries
            foreach (var kvp in tempSkillsByType)
            {
                // Copies each list, so appending Mastery2 skills below cannot leak into
                // _rawSkillsByMastery1.
                _rawSkillsByMasteryAll[(uint)kvp.Key] = new List<RefSkill>(kvp.Value);
            }

            // Then inject Mastery2 skills into their respective _rawSkillsByMasteryAll lists
            foreach (var skill in refManager.GetRefSkillWithTable().Values)
            {
                // A second pass over all skills. A Mastery2 value with no Mastery1 list yet gets a
                // new list of its own.
                if (skill.ReqCommon_Mastery2 <= 0)
                {
                    continue;
                }

                uint m2 = (uint)skill.ReqCommon_Mastery2;
                if (!_rawSkillsByMasteryAll.TryGetValue(m2, out var m2list))
                {
                    _rawSkillsByMasteryAll[m2] = m2list = new List<RefSkill>(36);
                }

                m2list.Add(skill);
            }

            // Step 2: Build data for all masteries
            var chineseTree = new List<MasteryEntry>();
            // Masteries are visited in ascending ID order, so both trees stay sorted by mastery
            // ID.
            var europeanTree = new List<MasteryEntry>();

            foreach (var mastery in refManager.GetRefSkillMasteryWithTable().Values.OrderBy(m => m.ID))
            {
                // IDs of 8 and below are never placed in either tree.
                if (mastery.ID <= 8)
                {
                    continue;
                }

                // Filter: exclude pet masteries and auto masteries
                if (mastery.DescriptionID?.IndexOf(MagicStrings.SkillIconCache_MasteryPetFilter, StringComparison.OrdinalIgnoreCase) >= 0
                    || mastery.NameCode?.IndexOf(MagicStrings.SkillIconCache_MasteryAutoFilter, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Masteries whose DescriptionID or NameCode contains the filter strings are
                    // dropped from both trees.
                    continue;
                }

                // IDs from 401 up go to the European tree, all others to the Chinese tree.
                var list = mastery.ID >= 401 ? europeanTree : chineseTree;

                var skillEntries = new List<SkillEntry>();
                if (tempSkillsByType.TryGetValue((int)mastery.ID, out var skills))
                {
                    // The pipeline keeps eligible skills, groups them by GroupID, else
                    // Basic_ChainCode, else the skill's own ID, and keeps one per group. The kept
                    // skill has the highest Basic_Level, then a tab, then a tab position, then the
                    // lowest ID. The results are ordered by level. For example, ranks at levels 1,
                    // 2 and 3 of one chain reduce to the level 3 rank.
                    var representatives = skills.Where(x =>
                    {
                        // Only Service 1 skills pass. A Basic_Code containing _BASE is rejected. A
                        // code containing _BUFF is rejected only when the skill has no tab (0xFF).
                        // An empty Basic_Code passes.
                        if ((int)x.Service != 1)
                        {
                            return false;
                        }

                        if (x == null || string.IsNullOrEmpty(x.Basic_Code) || x.Basic_Code.IndexOf("_BASE", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            if (x.UI_SkillTab == 0xFF
                                && !string.IsNullOrEmpty(x.Basic_Code)
                                && x.Basic_Code.IndexOf("_BUFF", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }

                        return true;
                    })
                    .GroupBy(s => s.GroupID != 0 ? s.GroupID : (s.Basic_ChainCode != 0 ? (long)s.Basic_ChainCode : s.ID))
                    .Select(g => g.OrderByDescending(s => s.Basic_Level)
                                  .ThenByDescending(s => s.UI_SkillTab != 0xFF)
                                  .ThenByDescending(s => s.UI_SkillTabPos != 0xFF)
                                  .ThenBy(s => s.ID)
                                  .First())
                    .OrderBy(s => s.Basic_Level);

                    foreach (var s in representatives)
                    {
                        string name = s.NameCode;
                        // Representatives with an empty NameCode, or whose NameCode contains the
                        // buff filter, get no entry.
                        if (string.IsNullOrEmpty(name) || name.IndexOf(MagicStrings.SkillIconCache_FilterBuff, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            continue;
                        }

                        // The prefix is added only when Basic_Activity is 0; otherwise DisplayName
                        // is the bare NameCode.
                        string prefix = s.Basic_Activity == 0 ? MagicStrings.SkillIconCache_TrunkMissing : "";
                        skillEntries.Add(new SkillEntry
                        {
                            Skill = s,
                            ImageKey = $"{MagicStrings.SkillIconCache_SKILLImageKeyPrefix}{s.ID}",
                            DisplayName = $"{prefix}{name}"
                        });
                    }
                }

                // Lines are built from the already filtered entries, so every line skill is also
                // in Skills.
                var lines = BuildSkillLines(skillEntries);

                // Fetch skill group icon and name for each line
                if (_skillGroupIcons.TryGetValue(mastery.ID, out var iconDict))
                {
                    // The group tables are keyed by mastery ID here. A mastery with icons but no
                    // names leaves nameDict null, which the check below handles.
                    _skillGroupNames.TryGetValue(mastery.ID, out var nameDict);
                    foreach (var line in lines.OfType<SkillLineEntry>())
                    {
                        var rep = line.RepresentativeSkill;
                        // Tab 255 means no tab, so those lines get neither a group icon nor a
                        // name.
                        if (rep != null && rep.UI_SkillTab != 255)
                        {
                            if (iconDict.TryGetValue(rep.UI_SkillTab, out var iconPath))
                            {
                                line.SkillGroupIconPath = iconPath;
                            }
                            if (nameDict != null && nameDict.TryGetValue(rep.UI_SkillTab, out var sectionName))
                            {
                                line.SkillGroupName = sectionName;
                            }
                        }
                    }
                }

                // Entries are added even when skillEntries is empty, so a mastery with no eligible
                // skills still shows up with no lines.
                MasteryEntry entry = new MasteryEntry
                {
                    Mastery = mastery,
                    ImageKey = $"{MagicStrings.SkillIconCache_MASTERYImageKeyPrefix}{mastery.ID}",
                    Skills = skillEntries,
                    Lines = lines
                };
                list.Add(entry);
            }

            // Both keys are overwritten, replacing any trees from a run that happened before
            // Clear.
            _masteryTree[ObjectCountry.Europe] = europeanTree;
            _masteryTree[ObjectCountry.Chinese] = chineseTree;

            vBotLog.Info(
                $"{MagicStrings.SkillIconCache_MasteryTreeLog}{MagicStrings.SkillIconCache_MasteryTreeActive}{chineseTree.Count}{MagicStrings.SkillIconCache_MasteryTreeChineseNorm}{europeanTree.Count}");

            IsMasteryTreeLoaded = true;
        }

        private static string GetSkillFamilyKey(RefSkill skill)
        {
            // Builds the key BuildSkillLines groups by. The precedence is tab, GroupID,
            // Basic_Group with a one-digit suffix removed, chain code, Basic_Code, and finally the
            // ID as text. The first that applies wins.
            if (skill.UI_SkillTab != 255)
            {
                // Trunk skill: group only by the tab icon, ignoring skill.ID and ChainCode.
                // This ensures branch skills sharing the same icon are merged into one line.
                return $"Tab_{skill.UI_SkillTab}";
            }

            if (skill.GroupID != 0)
            {
                return $"Group_{skill.GroupID}";
            }

            string groupKey = skill.Basic_Group;
            if (!string.IsNullOrEmpty(groupKey))
            {
                // Only a single trailing digit after an underscore is stripped: "X_FOO_3" becomes
                // "X_FOO", while "X_12" stays "X_12" because its second-to-last character is '1'.
                // A length of 2 or less is returned unchanged.
                if (char.IsDigit(groupKey[groupKey.Length - 1]) && groupKey.Length > 2 && groupKey[groupKey.Length - 2] == '_')
                {
                    return groupKey.Substring(0, groupKey.Length - 2);
                }

                return groupKey;
            }

            if (skill.Basic_ChainCode != 0)
            {
                return $"Chain_{skill.Basic_ChainCode}";
            }

            return skill.Basic_Code ?? skill.ID.ToString();
        }

        private static string GetMasteryDisplayNameStatic(RefSkillMastery mastery)
        {
            // Used directly only when DescriptionID lacks the filter text and holds nothing but
            // letters, hyphens and spaces. char.IsLetter accepts letters of any script, and digits
            // or underscores send the code on to the NameCode checks.
            if (!string.IsNullOrEmpty(mastery.DescriptionID))
            {
                if (mastery.DescriptionID.IndexOf(MagicStrings.SkillIconCache_MasteryChineseFilter, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    if (mastery.DescriptionID.All(c => char.IsLetter(c) || c == '-' || c == ' '))
                    {
                        return mastery.DescriptionID;
                    }
                }
            }

            // The substring checks run in a fixed order and the first match wins. A code that
            // contains more than one pattern takes the display name of the earlier check.
            string nameCode = mastery.NameCode ?? "";

            // Standard masteries
            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryMasgum, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryMasgumDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryBlade, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryBladeDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryTofu, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryTofuDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryPoleArm, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryPoleArmDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryMagnus, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryMagnusDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryBow, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryBowDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryTwoHanded, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryTwoHandedDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryShield, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryShieldDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryGlaive, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryGlaiveDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryOri, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryOriDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryRapier, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryRapierDisplay;
            }

            // Two different patterns both map to the same display name.
            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryRapierAlt, StringComparison.OrdinalIgnoreCase) >= 0
                || nameCode.IndexOf(MagicStrings.SkillIconCache_MasterySword, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryRapierAltDisplay;
            }

            if (nameCode.IndexOf(MagicStrings.SkillIconCache_MasteryTalisman, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MagicStrings.SkillIconCache_MasteryTalismanDisplay;
            }

            // Reached when no pattern matched. DescriptionID is used here even when it failed the
            // letters-only test above.
            if (!string.IsNullOrEmpty(mastery.DescriptionID))
            {
                return mastery.DescriptionID;
            }

            // The last resort: the configured prefix followed by the numeric ID.
            return $"{MagicStrings.SkillIconCache_MasteryFallbackPrefix}{mastery.ID}";
        }

        /// <summary>
        /// Get the line name for a group of skills
        /// </summary>
        private static string GetLineName(string familyKey, IReadOnlyList<SkillEntry> lineSkills)
        {
            // A single skill keeps its display name. The familyKey is used only when no shared
            // leading name parts are found.
            if (lineSkills.Count == 1)
            {
                // Only one skill in the line, use its display name directly
                return lineSkills[0].DisplayName;
            }

            else if (lineSkills.Count > 1)
            {
                // Collect the leading code parts shared by all skills of the line
                var parts = (lineSkills[0].Skill.NameCode ?? "").Split('_');

                // Always true, because Split returns at least one element. Every multi-skill line
                // therefore reaches the prefix scan.
                if (parts.Length >= 1)
                {
                    var commonParts = new List<string>();
                    for (int i = 0; i < parts.Length; i++)
                    {
                        bool bMatches = true;
                        foreach (var skillEntry in lineSkills)
                        {
                            var otherParts = (skillEntry.Skill.NameCode ?? "").Split('_');
                            // Parts are compared by position, ignoring case. The first position
                            // where any skill differs, or has run out of parts, ends the shared
                            // prefix.
                            if (i >= otherParts.Length || !otherParts[i].Equals(parts[i], StringComparison.OrdinalIgnoreCase))
                            {
                                bMatches = false;
                                break;
                            }
                        }

                        if (!bMatches)
                        {
                            break;
                        }

                        // For NameCodes "A_B_X" and "A_B_Y" this collects "A" and "B" before
                        // stopping at index 2.
                        commonParts.Add(parts[i]);
                    }

                    if (commonParts.Count > 0)
                    {
                        // The shared parts are rejoined with the configured separator, not with
                        // underscores.
                        return string.Join(MagicStrings.SkillIconCache_TabUnknownLine, commonParts);
                    }
                }
            }

            string trimmedKey = familyKey;

            // Drop the leading key parts and capitalize the rest
            var keyParts = trimmedKey.Split('_');
            // Keys of one or two parts are returned whole, which covers every "Tab_n", "Group_n"
            // and "Chain_n" key and also the empty key.
            if (keyParts.Length <= 2)
            {
                return trimmedKey;
            }

            // Drops the first two parts and title-cases the rest: "A_B_fire_ball" becomes "Fire"
            // and "Ball" joined by the separator.
            return string.Join(MagicStrings.SkillIconCache_TabUnknownLine, keyParts.Skip(2).Select(p =>
                p.Length <= 0 ? p : char.ToUpper(p[0]) + p.Substring(1).ToLower()));
        }

        /// <summary>
        /// Merge skills from the same lesson into one line each
        /// </summary>
        private static IReadOnlyList<SkillLineEntry> BuildSkillLines(List<SkillEntry> skills)
        {
            // Merges representatives into lines using GetSkillFamilyKey. An empty input gives an
            // empty array.
            if (skills.Count == 0)
            {
                return Array.Empty<SkillLineEntry>();
            }

            // If all skills are in one line, merge
            if (skills.Count <= 2)
            {
                // Up to two skills always form one line whatever their families. With two skills
                // the name comes from their shared NameCode prefix, and if there is none, the
                // empty key makes it an empty string.
                string lineName = skills.Count == 1 ? skills[0].DisplayName : GetLineName("", skills);
                return new[] { new SkillLineEntry
                {
                    LineName = lineName,
                    Skills = skills,
                    RepresentativeSkill = skills[0].Skill,
                    ImageKey = skills[0].ImageKey
                } };
            }

            // Group by lesson
            var orderedGroups = skills.GroupBy(s => GetSkillFamilyKey(s.Skill))
                                      .OrderBy(g => g.First().Skill.UI_SkillTab == 255 ? 1000 + g.First().Skill.Basic_Level : g.First().Skill.UI_SkillTab)
                                      .ToList();

            // With three or more skills there is always at least one group. When there is exactly
            // one, the skills keep their incoming ascending-level order and skip the tab-position
            // sort below.
            if (orderedGroups.Count <= 1)
            {
                return new[] { new SkillLineEntry
                {
                    LineName = GetLineName(orderedGroups[0].Key, orderedGroups[0].ToList()),
                    Skills = orderedGroups[0].ToList(),
                    RepresentativeSkill = orderedGroups[0].First().Skill,
                    ImageKey = orderedGroups[0].First().ImageKey
                } };
            }

            // Groups were sorted by their first skill. Tabbed groups sort by tab index and
            // untabbed ones by 1000 plus level, so with tab values below 255 every untabbed group
            // comes after all tabbed groups.
            var result = new List<SkillLineEntry>(orderedGroups.Count);
            foreach (var group in orderedGroups)
            {
                // Within a line, skills sort by tab position, or by level when the position is
                // 255. Both kinds of value are compared on one scale.
                var orderedSkills = group.OrderBy(s =>
                    s.Skill.UI_SkillTabPos != 255 ? s.Skill.UI_SkillTabPos : s.Skill.Basic_Level
                ).ToList();

                result.Add(new SkillLineEntry
                {
                    LineName = GetLineName(group.Key, orderedSkills),
                    Skills = orderedSkills,
                    RepresentativeSkill = orderedSkills[0].Skill,
                    ImageKey = orderedSkills[0].ImageKey
                });
            }

            return result;
        }

        /// <summary>
        /// Clear icon cache
        /// </summary>
        public static void Clear()
        {
            // Disposes every cached image. Callers that still hold an image from an earlier lookup
            // hold the same, now disposed, instance. The shared default is stored under many keys,
            // so it is disposed repeatedly here and once more below.
            foreach (var kvp in _iconFileCache)
            {
                try
                {
                    kvp.Value?.Dispose();
                }
                catch
                {
                    // Ignore dispose errors
                }
            }
            // Emptied only after the disposal loop, so every stored image is visited.
            _iconFileCache.Clear();

            foreach (var kvp in _masteryIcons)
            {
                try
                {
                    kvp.Value?.Dispose();
                }
                catch
                {
                    // Ignore dispose errors
                }
            }
            _masteryIcons.Clear();

            // Clear skill group icons cache
            _skillGroupIcons.Clear();
            // The group tables are cleared too, so PreloadMasteryTree reloads them on its next
            // run.
            _skillGroupNames.Clear();

            _masteryTree.Clear();
            _rawSkillsByMasteryAll.Clear();
            _rawSkillsByMastery1.Clear();

            try
            {
                _defaultIcon?.Dispose();
            }
            catch
            {
                // Ignore dispose errors
            }

            _defaultIcon = null;
            IsLoaded = false;
            // Both flags are reset, so both preload methods will run in full again.
            IsMasteryTreeLoaded = false;
        }

        /// <summary>
        /// Load skill group icons and names from the category table.
        /// Output: _skillGroupIcons[groupID][tabIndex] = iconPath, _skillGroupNames[groupID][tabIndex] = name.
        /// </summary>
        private static void LoadSkillGroupIcons()
        {
            // Cleared first, so a missing file or an exception leaves both tables empty rather
            // than stale.
            _skillGroupIcons.Clear();
            _skillGroupNames.Clear();

            try
            {
                var fileSystem = vBotMain.PK2Reader;
                // The whole read sits inside the try, so any failure is logged and this method
                // returns normally.
                if (!fileSystem.TryGetFile(MagicStrings.SkillIconCache_LangCategoryFile, out var iconDataFile))
                {
                    vBotLog.Info(MagicStrings.SkillIconCache_LangCategoryError);
                    return;
                }

                using var stream = iconDataFile.OpenRead();
                using var reader = new StreamReader(stream, System.Text.Encoding.GetEncoding(0));

                // Rows collect into temporary tables and are copied into the caches only after the
                // whole file has been read.
                var iconTemp = new Dictionary<uint, Dictionary<int, string>>();
                var nameTemp = new Dictionary<uint, Dictionary<int, string>>();
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    // Skip header lines
                    if (line.StartsWith(MagicStrings.SkillIconCache_FileHeaderTextGeneric))
                    {
                        continue;
                    }

                    // Header rows are skipped by the line above. Data rows are semicolon-separated
                    // and need at least 11 fields: field 2 is the group ID, 3 the tab index, 5 the
                    // name and 8 the icon.
                    var parts = line.Split(';');

                    if (parts.Length < 11)
                    {
                        continue;
                    }

                    // Rows whose group ID does not parse, or parses to zero, are skipped entirely.
                    if (!uint.TryParse(parts[2], out uint groupId) || groupId == 0)
                    {
                        continue;
                    }

                    if (!int.TryParse(parts[3], out int tabIndex))
                        continue;

                    var icon = parts[8]?.Trim();
                    if (!string.IsNullOrEmpty(icon))
                    {
                        if (!iconTemp.TryGetValue(groupId, out var iconDict))
                        { iconTemp[groupId] = iconDict = new Dictionary<int, string>(); }
                        // A later row with the same group and tab replaces the earlier icon.
                        iconDict[tabIndex] = icon;
                    }

                    var name = parts[5]?.Trim();
                    if (!string.IsNullOrEmpty(name))
                    {
                        // The icon for a row is already stored even when its name fails to resolve
                        // here.
                        var resolved = ResolveGroupDisplayName(name);
                        if (!string.IsNullOrEmpty(resolved))
                        {
                            if (!nameTemp.TryGetValue(groupId, out var nameDict))
                            { nameTemp[groupId] = nameDict = new Dictionary<int, string>(); }
                            nameDict[tabIndex] = resolved;
                        }
                    }
                }

                foreach (var kvp in iconTemp)
                {
                    _skillGroupIcons[kvp.Key] = kvp.Value;
                }
                foreach (var kvp in nameTemp)
                {
                    _skillGroupNames[kvp.Key] = kvp.Value;
                }
                // Logs the number of groups that have names and the number that have icons.
                vBotLog.Info($"{MagicStrings.SkillIconCache_LangCategoryLog}{_skillGroupNames.Count}{MagicStrings.SkillIconCache_LangCategoryNonZeroIcons}{_skillGroupIcons.Count}");
            }
            catch (Exception ex)
            {
                vBotLog.Info($"{MagicStrings.SkillIconCache_LoadCategoryError}{ex.Message}");
            }
        }

        /// <summary>
        /// Resolve a language table reference to a human-readable display name.
        /// </summary>
        /// <param name="descId">Raw group name value from the category table</param>
        /// <returns>The resolved display name, or null if none was found.</returns>
        private static string ResolveGroupDisplayName(string descId)
        {
            // Strip SN_ prefix
            string descIdKey = descId.StartsWith(MagicStrings.SkillIconCache_SNPrefix, StringComparison.OrdinalIgnoreCase) ? descId.Substring(MagicStrings.SkillIconCache_SNPrefix.Length) : descId;

            // First check hardcoded mappings
            if (_hardcodedGroupNames.TryGetValue(descIdKey, out var hardcoded))
            {
                // The prefix is removed ignoring case, and the stripped key drives both this table
                // and the first language lookup. A table hit returns before the reference manager
                // is touched.
                return hardcoded;
            }

            var refManager = vBotMain.ReferenceManager;

            if (refManager == null)
            {
                // With no reference manager, any name not in the table resolves to null, and the
                // row keeps only its icon.
                return null;
            }

            // Try direct descId lookup first
            string resolved = refManager.GetStringFromLanguages(descIdKey);
            // A lookup that returns its own key is treated as not found, as is an empty result.
            if (!string.IsNullOrEmpty(resolved) && !string.Equals(resolved, descIdKey, StringComparison.Ordinal))
            {
                return resolved.Trim();
            }

            // Fall back to the full reference
            string uiRef = refManager.GetStringFromLanguages(descId);
            // The second lookup uses the unstripped name, with the same rule that echoing the
            // input counts as a miss.
            if (string.IsNullOrEmpty(uiRef) || uiRef.Equals(descId, StringComparison.Ordinal))
            {
                return null;
            }

            // Cut the text at the marker
            int cut = uiRef.IndexOf(MagicStrings.SkillIconCache_UIRefPrefix, StringComparison.Ordinal);
            // Text is cut only when the marker appears after position 0. A marker at the very
            // start leaves the text whole and untrimmed.
            if (cut > 0)
            {
                uiRef = uiRef.Substring(0, cut).Trim();
            }

            // The cut can leave nothing behind, and an empty result is reported as null.
            if (string.IsNullOrEmpty(uiRef))
            {
                return null;
            }

            return uiRef;
        }
    }
}
