/*
 * Builds two lazily cached lookups over Reference.AllSkills and uses them to work out skill
 * progression and learnability for the player. The first is a set of buff groups. The second
 * indexes skills by Basic_Group and by GroupID. The index build calls IsBuff, which builds the
 * buff set on first need. The index lists are sorted by level and then by ID, which FindNextSkill,
 * GetMaxLearnableLevel and the prerequisite check depend on. Nothing in this class clears either
 * cache once it is built. CanLearnDetailed checks a skill against the live Game.Player state, and
 * SendSkillRequest sends a use-skill packet to the server.
 */
using System.Runtime.CompilerServices;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Skills.Views;
using vBot.Core.Objects.Skill;

namespace vBot.Skills.Components;

internal class SkillIndex
{
    /// <summary>
    /// Suffix that marks a Basic_Group or Basic_Code as a buff variant; the match is
    /// case-insensitive wherever it is used.
    /// </summary>
    private const string BuffSuffix = "_BUFF";

    /// <summary>
    /// Mastery id read from ArrayData. A requirement naming this id is ignored in the same way as
    /// an id of 0, both in GetMaxLearnableLevel and in CanLearnDetailed.
    /// </summary>
    private static readonly int DefaultMasteryId = ArrayData.GetInt32(55);

    /// <summary>
    /// Case-insensitive set of Basic_Group values that IsBuff treats as buff groups, together with
    /// the flag that says it has been built.
    /// </summary>
    private static HashSet<string> availableBuffCache;
    private static bool availableBuffCacheValid;
    private static readonly object availableBuffLock = new();

    /// <summary>
    /// Non-buff skills grouped by Basic_Group (case-insensitive keys) and by non-zero GroupID. Each
    /// list is sorted by Basic_Level and then by ID.
    /// </summary>
    private static Dictionary<string, List<RefSkill>> skillsByGroup;
    private static Dictionary<int, List<RefSkill>> skillsByGroupId;
    private static bool skillIndexBuilt;
    private static readonly object skillIndexLock = new();

    /// <summary>
    /// Puts a group "X_BUFF" in the cache only when a plain group "X" also exists. For example,
    /// with groups FIRE and FIRE_BUFF it adds FIRE_BUFF; a lone ICE_BUFF, or a group that is just
    /// "_BUFF", is left out.
    /// </summary>
    private static void EnsureAvailableBuffCache()
    {
        if (availableBuffCacheValid)
            return;

        // The flag is checked again inside the lock, so when several threads race in, only the
        // first one builds the set.
        lock (availableBuffLock)
        {
            if (availableBuffCacheValid)
                return;

            // The set is filled locally and only published at the end. If an exception occurs,
            // whatever was gathered is still published and marked valid, so the build is not tried
            // again.
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                // Distinct groups are collected first, so the later base-group lookup runs against
                // every group and not only the ones seen so far.
                var currentCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var kvp in Reference.AllSkills)
                {
                    var skill = kvp.Value;
                    string basicGroup = skill?.Basic_Group;
                    if (string.IsNullOrWhiteSpace(basicGroup))
                        continue;

                    currentCodes.Add(basicGroup);
                }

                foreach (var code in currentCodes)
                {
                    if (code.Length <= BuffSuffix.Length)
                        continue;

                    if (!code.EndsWith(BuffSuffix, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var baseCode = code[..^BuffSuffix.Length];
                    if (!currentCodes.Contains(baseCode))
                        continue;

                    result.Add(code);
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Concat("[EnsureAvailableBuffCache]", ex));
            }

            availableBuffCache = result;
            availableBuffCacheValid = true;
        }
    }

    /// <summary>
    /// A skill whose own Basic_Code contains "_BUFF" anywhere returns false. Otherwise the skill
    /// counts as a buff when its Basic_Group is one of the cached buff groups. A null skill or a
    /// blank group returns false.
    /// </summary>
    internal static bool IsBuff(RefSkill refSkill)
    {
        string basicCode = refSkill?.Basic_Code;
        if (!string.IsNullOrWhiteSpace(basicCode)
            && basicCode.IndexOf(BuffSuffix, StringComparison.OrdinalIgnoreCase) >= 0)
            return false;

        string basicGroup = refSkill?.Basic_Group;
        if (string.IsNullOrWhiteSpace(basicGroup))
            return false;

        EnsureAvailableBuffCache();
        return availableBuffCache.Contains(basicGroup);
    }

    /// <summary>
    /// Uses the same once-only, double-checked pattern as the buff cache. On an exception, the
    /// partly filled dictionaries are still published and the index is marked built.
    /// </summary>
    private static void EnsureSkillIndexBuilt()
    {
        if (skillIndexBuilt)
            return;

        lock (skillIndexLock)
        {
            if (skillIndexBuilt)
                return;

            var byGroup = new Dictionary<string, List<RefSkill>>(StringComparer.OrdinalIgnoreCase);
            var byGroupId = new Dictionary<int, List<RefSkill>>();

            try
            {
                foreach (var kvp in Reference.AllSkills)
                {
                    var skill = kvp.Value;
                    if (skill == null)
                        continue;

                    // Buffs are dropped here, so neither lookup ever returns a buff-group skill.
                    if (IsBuff(skill))
                        continue;

                    // A GroupID of 0 means no id-based grouping. Such skills appear only in the
                    // Basic_Group index.
                    if (skill.GroupID != 0)
                    {
                        if (!byGroupId.TryGetValue((int)skill.GroupID, out var listById))
                        {
                            listById = new List<RefSkill>();
                            byGroupId[(int)skill.GroupID] = listById;
                        }

                        listById.Add(skill);
                    }

                    string basicGroup = skill.Basic_Group;
                    if (!string.IsNullOrWhiteSpace(basicGroup))
                    {
                        if (!byGroup.TryGetValue(basicGroup, out var listByGroup))
                        {
                            listByGroup = new List<RefSkill>();
                            byGroup[basicGroup] = listByGroup;
                        }

                        listByGroup.Add(skill);
                    }
                }

                // Orders a group by ascending Basic_Level, and by ascending ID for equal levels,
                // so index 0 is the lowest-level entry.
                Comparison<RefSkill> comparison = (left, right) =>
                {
                    int levelComparison = left.Basic_Level.CompareTo(right.Basic_Level);

                    return levelComparison != 0
                        ? levelComparison
                        : left.ID.CompareTo(right.ID);
                };

                foreach (var list in byGroup.Values)
                    list.Sort(comparison);

                foreach (var list in byGroupId.Values)
                    list.Sort(comparison);
            }
            catch (Exception ex)
            {
                Log.Error(string.Concat("[EnsureSkillIndexBuilt]", ex));
            }

            skillsByGroup = byGroup;
            skillsByGroupId = byGroupId;
            skillIndexBuilt = true;

            // Logs the number of distinct groups and group ids once, after the build.
            Log.Error($"[EnsureSkillIndexBuilt] Groups: {skillsByGroup.Count}, group ids: {skillsByGroupId.Count}.");
        }
    }

    /// <summary>
    /// Returns null for a blank name or an unknown group. Otherwise it returns the shared cached
    /// list itself.
    /// </summary>
    public static IReadOnlyList<RefSkill> GetSkillsByGroup(string basicGroup)
    {
        if (string.IsNullOrWhiteSpace(basicGroup))
            return null;

        EnsureSkillIndexBuilt();

        if (skillsByGroup == null)
            return null;

        return skillsByGroup.TryGetValue(basicGroup, out var list) ? list : null;
    }

    /// <summary>
    /// GroupID 0 is never indexed, so it returns null straight away, as an unknown id does.
    /// </summary>
    public static IReadOnlyList<RefSkill> GetSkillsByGroupId(int groupId)
    {
        if (groupId == 0)
            return null;

        EnsureSkillIndexBuilt();

        if (skillsByGroupId == null)
            return null;

        return skillsByGroupId.TryGetValue(groupId, out var list) ? list : null;
    }

    /// <summary>
    /// Sends the skill-bar use-skill opcode with the reference id as a uint32. It returns true
    /// whatever happens to the send.
    /// </summary>
    public static bool SendSkillRequest(uint referenceId)
    {
        var packet = new Packet((ushort)ClientOpcode.SkillbarUseSkill);

        packet.AddUInt32(referenceId);

        packet.Send(PacketDestination.Server);

        return true;
    }

    /// <summary>
    /// Picks a skill from the same Basic_Group above the current level. It prefers a skill exactly
    /// one level higher whose code reduces to the same series name. Otherwise it returns the
    /// lowest-level skill above the current one. Buffs and unknown groups return null.
    /// </summary>
    public static RefSkill FindNextSkill(SkillInfo currentSkill)
    {
        if (currentSkill == null ||
            currentSkill.Ref() == null)
            return null;

        if (IsBuff(currentSkill.Ref()))
            return null;

        IReadOnlyList<RefSkill> allSkills = SkillIndex.GetSkillsByGroup(currentSkill.Ref().Basic_Group);

        if (allSkills == null)
            return null;

        var currentLevel = currentSkill.Ref().Basic_Level;

        var nextPageLevel = currentLevel + 1;
        var groupNameCurrent = GetGroupNameFromSkillCode(currentSkill.Ref().Basic_Code);
        RefSkill sameSeriesNext = null;
        RefSkill otherCandidate = null;

        foreach (var skill in allSkills)
        {
            // Because the list is sorted, the first skill above the current level becomes
            // otherCandidate. It is kept even if the loop later breaks on a series match.
            if (skill.Basic_Level <= currentLevel)
                continue;

            if (otherCandidate == null || skill.Basic_Level < otherCandidate.Basic_Level)
                otherCandidate = skill;

            if (skill.Basic_Level != nextPageLevel)
                continue;

            // For example, current "ABC_3" at level 3 gives series "ABC", so a level-4 "ABC_4"
            // wins over any other level-4 entry that comes earlier in ID order.
            if (!string.IsNullOrWhiteSpace(groupNameCurrent)
                && string.Equals(GetGroupNameFromSkillCode(skill.Basic_Code), groupNameCurrent,
                    StringComparison.OrdinalIgnoreCase))
            {
                sameSeriesNext = skill;
                break;
            }
        }

        return sameSeriesNext ?? otherCandidate;
    }

    /// <summary>
    /// Strips a purely numeric suffix after the first underscore: "ABC_12" becomes "ABC". The code
    /// is returned unchanged when there is no underscore, when the underscore is last, or when any
    /// character after it is not a digit, as in "ABC_DEF_1".
    /// </summary>
    private static string GetGroupNameFromSkillCode(string code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return code;

        int sep = code.IndexOf('_');

        if (sep < 0)
            return code;

        if (sep == code.Length - 1)
            return code;

        for (int i = sep + 1; i < code.Length; i++)
        {
            if (!char.IsDigit(code[i]))
                return code;
        }

        return code[..sep];
    }

    /// <summary>
    /// The code argument is a Basic_Group. Among skills at or below currentLevel, it returns the
    /// highest level whose mastery requirements are met by the mastery map (id to level). It
    /// returns 0 for an unknown group or when no skill qualifies.
    /// </summary>
    public static int GetMaxLearnableLevel(string code, int currentLevel, IReadOnlyDictionary<uint, int> mastery)
    {
        var allSkills = SkillIndex.GetSkillsByGroup(code);

        if (allSkills == null ||
            allSkills.Count == 0)
            return 0;

        var maxLevel = 0;

        foreach (var skill in allSkills)
        {
            if (skill.Basic_Level > currentLevel)
                continue;

            // A null mastery map, or a mastery missing from it, fails any requirement that is not
            // exempt.
            if (skill.ReqCommon_Mastery1 != 0 &&
                skill.ReqCommon_Mastery1 != DefaultMasteryId &&
                (mastery == null ||
                    !mastery.TryGetValue((uint)skill.ReqCommon_Mastery1, out var mLevel1) ||
                    mLevel1 < skill.ReqCommon_MasteryLevel1))
                continue;

            if (skill.ReqCommon_Mastery2 != 0 &&
                skill.ReqCommon_Mastery2 != DefaultMasteryId &&
                (mastery == null ||
                    !mastery.TryGetValue((uint)skill.ReqCommon_Mastery2, out var mLevel2) ||
                    mLevel2 < skill.ReqCommon_MasteryLevel2))
                continue;

            if (skill.Basic_Level > maxLevel)
                maxLevel = skill.Basic_Level;
        }

        return maxLevel;
    }

    public static byte Identity(byte level)
    {
        return level;
    }

    /// <summary>
    /// Same checks as CanLearnDetailed, with the message thrown away.
    /// </summary>
    public static bool CanLearn(RefSkill nextSkill)
    {
        string error;
        return CanLearnDetailed(nextSkill, out error);
    }

    /// <summary>
    /// Runs the checks in a fixed order and stops at the first failure, putting one message in
    /// error. On success error stays null.
    /// </summary>
    public static bool CanLearnDetailed(RefSkill nextSkill, out string error)
    {
        error = null;

        if (nextSkill == null)
        {
            // Checked before IsBuff, so a null skill never reaches the reference lookups.
            error = Strings.Skills.SkillError_03;
            return false;
        }

        if (IsBuff(nextSkill))
        {
            error = Strings.Skills.SkillError_02;
            return false;
        }

        // Check if the player has enough SP to learn the next skill
        if (nextSkill.ReqLearn_SP > 0 &&
            Game.Player.Sp.Max < nextSkill.ReqLearn_SP)
        {
            error = $"{Strings.Skills.SkillError_09}: {nextSkill.ReqLearn_SP} ({Strings.Skills.SkillError_05}: {Game.Player.Sp.Max})";

            return false;
        }

        // Check if the player has the required level to learn the skill
        if (nextSkill.Basic_Level > Game.Player.Level)
        {
            error = $"{Strings.Skills.SkillError_07}: {nextSkill.Basic_Level} ({Strings.Skills.SkillError_05}: {Game.Player.Level})";

            return false;
        }

        // Check if the player meets the mastery requirements for the next skill
        if (nextSkill.ReqCommon_Mastery1 != 0 && nextSkill.ReqCommon_Mastery1 != DefaultMasteryId)
        {
            var mastery = Mastery.Get(Game.Player.Masteries, (uint)nextSkill.ReqCommon_Mastery1);

            if (mastery == null ||
                mastery.Level < nextSkill.ReqCommon_MasteryLevel1)
            {
                error = $"{Strings.Skills.SkillError_10}: {nextSkill.ReqCommon_Mastery1} ({Strings.Skills.SkillError_08}: {nextSkill.ReqCommon_MasteryLevel1} - {Strings.Skills.SkillError_05}: {mastery?.Level ?? 0})";

                return false;
            }
        }

        if (nextSkill.ReqCommon_Mastery2 != 0 && nextSkill.ReqCommon_Mastery2 != DefaultMasteryId)
        {
            var mastery = Mastery.Get(Game.Player.Masteries, (uint)nextSkill.ReqCommon_Mastery2);

            if (mastery == null ||
                mastery.Level < nextSkill.ReqCommon_MasteryLevel2)
            {
                error = $"{Strings.Skills.SkillError_11}: {nextSkill.ReqCommon_Mastery2} ({Strings.Skills.SkillError_08}: {nextSkill.ReqCommon_MasteryLevel2} - {Strings.Skills.SkillError_05}: {mastery?.Level ?? 0})";

                return false;
            }
        }

        // Each prerequisite slot is checked in turn. Empty slots pass inside IsSkillReady.
        if (!IsSkillReady(nextSkill.ReqLearn_Skill1, nextSkill.ReqLearn_SkillLevel1))
        {
            error = $"{Strings.Skills.SkillError_12}: {nextSkill.ReqLearn_Skill1} ({Strings.Skills.SkillError_13}: {nextSkill.ReqLearn_SkillLevel1})";
            return false;
        }

        if (!IsSkillReady(nextSkill.ReqLearn_Skill2, nextSkill.ReqLearn_SkillLevel2))
        {
            error = $"{Strings.Skills.SkillError_12}: {nextSkill.ReqLearn_Skill2} ({Strings.Skills.SkillError_13}: {nextSkill.ReqLearn_SkillLevel2})";
            return false;
        }

        if (!IsSkillReady(nextSkill.ReqLearn_Skill3, nextSkill.ReqLearn_SkillLevel3))
        {
            error = $"{Strings.Skills.SkillError_12}: {nextSkill.ReqLearn_Skill3} ({Strings.Skills.SkillError_13}: {nextSkill.ReqLearn_SkillLevel3})";
            return false;
        }

        return true;
    }

    /// <summary>
    /// skillId is first looked up as a GroupID, taking the lowest-level entry, and then as a
    /// reference id. Requirements that cannot be resolved, or that are meant for another race,
    /// count as met. Otherwise it passes when the player knows a skill in the same Basic_Group at a
    /// level of at least the one given.
    /// </summary>
    private static bool IsSkillReady(int skillId, byte level)
    {
        if (skillId == 0)
            return true;

        if (level == 0)
            return true;

        IReadOnlyList<RefSkill> allSkills = SkillIndex.GetSkillsByGroupId(skillId);

        RefSkill skill = allSkills is { Count: > 0 }
            ? allSkills[0]
            : Reference.GetSkill((uint)skillId);

        if (skill == null || string.IsNullOrWhiteSpace(skill.Basic_Group))
            return true;

        if (skill.ReqLearn_Race != 0 &&
            Game.Player != null &&
            skill.ReqLearn_Race != (int)Game.Player.Race)
            return true;

        // A race-neutral requirement is enforced only when Game.Player exists and its Ancestor is
        // AncestorId.None.
        if (skill.ReqLearn_Race == 0 &&
            (Game.Player == null ||
             Game.Player.Ancestor != AncestorId.None))
            return true;

        int currentLevel = 0;

        foreach (var ownSkill in Game.Player.Skills.KnownSkills)
        {
            if (ownSkill == null ||
                ownSkill.Ref() == null)
                continue;

            // This uses an ordinal, case-sensitive comparison, unlike the case-insensitive index
            // keys. The highest known level in the group is kept, for example 5 if levels 2 and 5
            // are known.
            if (!string.Equals(ownSkill.Ref().Basic_Group, skill.Basic_Group))
                continue;

            if (ownSkill.Ref().Basic_Level > currentLevel)
                currentLevel = ownSkill.Ref().Basic_Level;
        }

        return currentLevel >= level;
    }
}
