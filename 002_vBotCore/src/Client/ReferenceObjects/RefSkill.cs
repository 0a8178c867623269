/*
 * Loads one skill row into public fields, keyed by ID. Only Service (non-zero), ID and Basic_Code
 * decide whether the row is kept; every other column is read with its result ignored. Load never
 * sets the learn requirements, weapons, range or extra target flags, so they hold their default
 * values unless other code assigns them. Display names come from GetRealName. It translates
 * UI_SkillName through the reference manager and falls back to Basic_Code.
 */
using F = vBot.Core.Client.ReferenceObjectFields;

namespace vBot.Core.Client.ReferenceObjects;

/// <summary>
/// A skill, in this column order: Service|ID|GroupID|Basic_Code|Basic_Group|Basic_Level|Basic_Activity|
/// Basic_ChainCode|Action_PreparingTime|Action_CastingTime|Action_ActionDuration|Action_ReuseDelay|
/// Action_Overlap|TargetGroup_Enemy_M|TargetGroup_Enemy_P|ReqCommon_Mastery1|ReqCommon_Mastery2|
/// ReqCommon_MasteryLevel1|Consume_MP|UI_SkillTab|UI_SkillTabPos|UI_IconFile|UI_SkillName|Params.
/// </summary>
public class RefSkill : IKeyedLoadable<uint>
{
    public byte Service;
    public uint ID;
    public uint GroupID;
    public string Basic_Code;
    public string Basic_Group;
    public byte Basic_Level;
    public byte Basic_Activity;
    public uint Basic_ChainCode;
    public int Action_PreparingTime, Action_CastingTime, Action_ActionDuration, Action_ReuseDelay;
    public byte Action_Overlap;
    /// <summary>
    /// Both enemy target flags are read straight as bools from their columns.
    /// </summary>
    public bool TargetGroup_Enemy_M, TargetGroup_Enemy_P;
    public int ReqCommon_Mastery1, ReqCommon_Mastery2;
    public byte ReqCommon_MasteryLevel1;
    // Learn requirements (the skills plug-in's learn checks); 0 means none.
    public byte ReqCommon_MasteryLevel2;
    public int ReqLearn_SP, ReqLearn_Race, ReqLearn_Skill1, ReqLearn_Skill2, ReqLearn_Skill3;
    public byte ReqLearn_SkillLevel1, ReqLearn_SkillLevel2, ReqLearn_SkillLevel3;
    public int Consume_MP;
    public byte UI_SkillTab, UI_SkillTabPos;
    public string UI_IconFile;
    public string UI_SkillName;
    public string Params;

    /// <summary>
    /// NameCode gives the untranslated UI_SkillName key, while Name, ServiceName and ToString give
    /// the translated text from GetRealName.
    /// </summary>
    public string NameCode => UI_SkillName;

    // Read by the skill rotation (SkillManager); not columns of the data file, so they keep their defaults.
    public Objects.WeaponType ReqCast_Weapon1;
    public int Action_Range;
    // Read by the Skills view and its properties window; not columns of the data file either.
    public bool Target_Required, TargetType_Animal, TargetGroup_Self, TargetGroup_Ally, TargetGroup_Party, TargetEtc_SelectDeadBody;
    public byte Action_AutoAttackType;
    public Objects.WeaponType ReqCast_Weapon2;
    public string Basic_Name => Basic_Code;
    public string PicturePath => UI_IconFile;
    public override string ToString() => GetRealName();
    public string GetCodeName128() => Basic_Code;

    public uint PrimaryKey => ID;

    public bool Load(ReferenceParser parser)
    {
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        if (!parser.Read(F.Database.ID, out ID)) return false;
        // GroupID sits between two required columns but is itself optional, so a row with an
        // unreadable GroupID is still kept.
        parser.Read(F.Skill.GroupID, out GroupID);
        if (!parser.Read(F.Skill.Basic_Code, out Basic_Code)) return false;
        parser.Read(F.Skill.Basic_Group, out Basic_Group);
        parser.Read(F.Skill.Basic_Level, out Basic_Level);
        parser.Read(F.Skill.Basic_Activity, out Basic_Activity);
        parser.Read(F.Skill.Basic_ChainCode, out Basic_ChainCode);
        parser.Read(F.Skill.Action_PreparingTime, out Action_PreparingTime);
        parser.Read(F.Skill.Action_CastingTime, out Action_CastingTime);
        parser.Read(F.Skill.Action_ActionDuration, out Action_ActionDuration);
        parser.Read(F.Skill.Action_ReuseDelay, out Action_ReuseDelay);
        parser.Read(F.Skill.Action_Overlap, out Action_Overlap);
        parser.Read(F.Skill.TargetGroup_Enemy_M, out TargetGroup_Enemy_M);
        parser.Read(F.Skill.TargetGroup_Enemy_P, out TargetGroup_Enemy_P);
        parser.Read(F.Skill.ReqCommon_Mastery1, out ReqCommon_Mastery1);
        parser.Read(F.Skill.ReqCommon_Mastery2, out ReqCommon_Mastery2);
        parser.Read(F.Skill.ReqCommon_MasteryLevel1, out ReqCommon_MasteryLevel1);
        parser.Read(F.Skill.Consume_MP, out Consume_MP);
        parser.Read(F.Skill.UI_SkillTab, out UI_SkillTab);
        parser.Read(F.Skill.UI_SkillTabPos, out UI_SkillTabPos);
        parser.Read(F.Skill.UI_IconFile, out UI_IconFile);
        parser.Read(F.Skill.UI_SkillName, out UI_SkillName);
        // Params is the last column and is read with ReadOrEnd; its result is not checked.
        parser.ReadOrEnd(F.Skill.Params, out Params);
        return true;
    }

    /// <summary>The skill's name as the log shows it.</summary>
    public string ServiceName => GetRealName();

    /// <summary>
    /// Name, ServiceName and ToString all return GetRealName, so each one does a translation lookup
    /// on every access.
    /// </summary>
    public string Name => GetRealName();

    /// <summary>
    /// The name text of UI_SkillName; the code when there is none.
    /// </summary>
    public string GetRealName()
    {
        // With no reference manager the name is null, and the method returns Basic_Code.
        string name = ReferenceManager.ReferenceManagerInstance?.GetTranslation(UI_SkillName);
        // A translation that comes back empty, or equal to the key itself, counts as missing. For
        // example, if GetTranslation("abc") returns "abc", the method returns Basic_Code.
        return string.IsNullOrEmpty(name) || name == UI_SkillName ? Basic_Code : name;
    }
}
