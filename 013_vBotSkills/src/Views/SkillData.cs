/*
 * Snapshots a RefSkill into a flat object of read-only properties so a PropertyGrid can show it.
 * SkillProperties passes a new SkillData to its grid's SelectedObject. The constructor reads every
 * value once from the RefSkill. Each property has only a getter and the same Category, so the grid
 * shows them all as read-only rows under one heading.
 */
using System.Collections.Generic;
using System.ComponentModel;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Skills.Views;

internal class SkillData
{
    /// <summary>
    /// Copies each value at construction, so a later change to a value-type field on the RefSkill
    /// is not shown until a new SkillData is built.
    /// </summary>
    public SkillData(RefSkill skill)
    {
        Service = skill.Service;
        Id = skill.ID;
        // GroupID is cast to int so the grid shows the group as a plain integer.
        GroupId = (int)skill.GroupID;
        Code = skill.Basic_Code;
        Name = skill.Basic_Name;
        Group = skill.Basic_Group;
        Level = skill.Basic_Level;
        BasicActivity = skill.Basic_Activity;
        ChainCode = skill.Basic_ChainCode;
        PreparingTime = skill.Action_PreparingTime;
        CastingTime = skill.Action_CastingTime;
        ActionDuration = skill.Action_ActionDuration;
        ReuseDelay = skill.Action_ReuseDelay;
        ActionOverlap = skill.Action_Overlap;
        AutoAttackType = skill.Action_AutoAttackType;
        // Range is narrowed with an explicit short cast, so the grid shows it as a short whatever
        // type RefSkill stores it in.
        Range = (short)skill.Action_Range;
        TargetRequired = skill.Target_Required;
        TargetAnimal = skill.TargetType_Animal;
        TargetSelf = skill.TargetGroup_Self;
        TargetAlly = skill.TargetGroup_Ally;
        TargetParty = skill.TargetGroup_Party;
        TargetEnemyMonster = skill.TargetGroup_Enemy_M;
        TargetEnemyPlayer = skill.TargetGroup_Enemy_P;
        SelectDeadBody = skill.TargetEtc_SelectDeadBody;
        Mastery1 = skill.ReqCommon_Mastery1;
        Mastery2 = skill.ReqCommon_Mastery2;
        MasteryLevel1 = skill.ReqCommon_MasteryLevel1;
        MasteryLevel2 = skill.ReqCommon_MasteryLevel2;
        Weapon1 = skill.ReqCast_Weapon1;
        Weapon2 = skill.ReqCast_Weapon2;
        // MP cost is narrowed to short, in the same way as Range.
        ConsumeMp = (short)skill.Consume_MP;
        IconFile = skill.UI_IconFile;
        SkillName = skill.UI_SkillName;
        // Parameters holds whatever list GetParams returns; the grid lists it as a collection
        // rather than as separate rows.
        Parameters = skill.GetParams();
    }

    /// <summary>
    /// Every property shares the "RefSkill" category, so in categorized view they sort under that
    /// single heading.
    /// </summary>
    [Category("RefSkill")]
    public uint Id { get; }

    [Category("RefSkill")]
    public byte Service { get; }

    [Category("RefSkill")]
    public int GroupId { get; }

    [Category("RefSkill")]
    public string Code { get; }

    [Category("RefSkill")]
    public string Name { get; }

    [Category("RefSkill")]
    public string Group { get; }

    [Category("RefSkill")]
    public byte Level { get; }

    [Category("RefSkill")]
    public byte BasicActivity { get; }

    [Category("RefSkill")]
    public uint ChainCode { get; }

    [Category("RefSkill")]
    public int PreparingTime { get; }

    [Category("RefSkill")]
    public int CastingTime { get; }

    [Category("RefSkill")]
    public int ActionDuration { get; }

    [Category("RefSkill")]
    public int ReuseDelay { get; }

    [Category("RefSkill")]
    public int ActionOverlap { get; }

    [Category("RefSkill")]
    public int AutoAttackType { get; }

    [Category("RefSkill")]
    public short Range { get; }

    [Category("RefSkill")]
    public bool TargetRequired { get; }

    [Category("RefSkill")]
    public bool TargetAnimal { get; }

    [Category("RefSkill")]
    public bool TargetSelf { get; }

    [Category("RefSkill")]
    public bool TargetAlly { get; }

    [Category("RefSkill")]
    public bool TargetParty { get; }

    [Category("RefSkill")]
    public bool TargetEnemyMonster { get; }

    [Category("RefSkill")]
    public bool TargetEnemyPlayer { get; }

    [Category("RefSkill")]
    public bool SelectDeadBody { get; }

    [Category("RefSkill")]
    public int Mastery1 { get; }

    [Category("RefSkill")]
    public int Mastery2 { get; }

    [Category("RefSkill")]
    public int MasteryLevel1 { get; }

    [Category("RefSkill")]
    public int MasteryLevel2 { get; }

    [Category("RefSkill")]
    public WeaponType Weapon1 { get; }

    [Category("RefSkill")]
    public WeaponType Weapon2 { get; }

    [Category("RefSkill")]
    public short ConsumeMp { get; }

    [Category("RefSkill")]
    public string IconFile { get; }

    [Category("RefSkill")]
    public string SkillName { get; }

    /// <summary>
    /// The property has no setter, but the list it returns can still be changed through its own
    /// methods.
    /// </summary>
    [Category("RefSkill")]
    public List<int> Parameters { get; }
}
