namespace vBot.Conditions.Components;

/// <summary>
/// Defines the types of conditions that can be evaluated for plugin automation.
/// These conditions cover player status, inventory, combat, party, quests, and game state.
/// </summary>
public enum ConditionType
{
    /// <summary>
    /// Check player's HP percentage against a value.
    /// </summary>
    PlayerHPPercentage,

    /// <summary>
    /// Check player's MP percentage against a value.
    /// </summary>
    PlayerMPPercentage,

    /// <summary>
    /// Check player's SP percentage against a value.
    /// </summary>
    PlayerSPPercentage,

    /// <summary>
    /// Check player's current level against a value.
    /// </summary>
    PlayerLevel,

    /// <summary>
    /// Check player's experience percentage to next level.
    /// </summary>
    PlayerExperiencePercentage,

    /// <summary>
    /// Check player's total gold amount.
    /// </summary>
    PlayerGoldAmount,

    /// <summary>
    /// Check available skill points for allocation.
    /// </summary>
    PlayerSkillPointsAvailable,

    /// <summary>
    /// Check available stat points for allocation.
    /// </summary>
    PlayerStatPointsAvailable,

    /// <summary>
    /// Check if player character is currently alive and not dead.
    /// </summary>
    PlayerIsAlive,

    /// <summary>
    /// Check if player character is currently dead.
    /// </summary>
    PlayerIsDead,

    /// <summary>
    /// Check if player is currently in combat with any monster.
    /// </summary>
    PlayerIsInCombat,

    /// <summary>
    /// Check if player character is currently moving/walking.
    /// </summary>
    PlayerIsMoving,

    /// <summary>
    /// Check if player is currently casting a skill/spell.
    /// </summary>
    PlayerIsCastingSkill,

    /// <summary>
    /// Check if player character is currently sitting down.
    /// </summary>
    PlayerIsSitting,

    /// <summary>
    /// Check if player is currently in a party with other players.
    /// </summary>
    PlayerIsInParty,

    /// <summary>
    /// Check if player is the designated party leader.
    /// </summary>
    PlayerIsPartyLeader,

    /// <summary>
    /// Check if player is in a designated training area.
    /// </summary>
    PlayerInTrainingArea,

    /// <summary>
    /// Check if player is in a safe zone.
    /// </summary>
    PlayerInSafeZone,

    /// <summary>
    /// Check if player is currently in a town or city area.
    /// </summary>
    PlayerInTown,

    /// <summary>
    /// Check if player is currently in a dungeon area.
    /// </summary>
    PlayerInDungeon,

    /// <summary>
    /// Check number of free inventory slots available.
    /// </summary>
    InventoryFreeSlots,

    /// <summary>
    /// Check current inventory item count.
    /// </summary>
    InventoryItemCount,

    // Equipment Conditions
    /// <summary>
    /// Check weapon durability percentage.
    /// </summary>
    WeaponDurability,

    /// <summary>
    /// Check armor durability percentage.
    /// </summary>
    ArmorDurability,

    /// <summary>
    /// Check accessory durability percentage.
    /// </summary>
    AccessoryDurability,

    /// <summary>
    /// Check if inventory contains a specific item.
    /// </summary>
    HasItemInInventory,

    /// <summary>
    /// Check quantity of specific item in inventory.
    /// </summary>
    ItemQuantityInInventory,

    /// <summary>
    /// Check if player has a target selected.
    /// </summary>
    TargetExists,

    /// <summary>
    /// Check targeted monster's HP percentage against a value.
    /// </summary>
    TargetHPPercentage,

    /// <summary>
    /// Check targeted monster's MP percentage against a value.
    /// </summary>
    TargetMPPercentage,

    /// <summary>
    /// Check distance to current targeted monster.
    /// </summary>
    TargetDistance,

    /// <summary>
    /// Check targeted monster's level.
    /// </summary>
    TargetLevel,

    /// <summary>
    /// Count number of enemies within specified range of player.
    /// </summary>
    EnemyCountInRange,

    /// <summary>
    /// Count monsters nearby.
    /// </summary>
    MonsterCountNearby,

    /// <summary>
    /// Check if a unique monster is nearby.
    /// </summary>
    UniqueMonsterNearby,

    /// <summary>
    /// Count other players nearby.
    /// </summary>
    PlayerCountNearby,

    /// <summary>
    /// Check if a PK (Player Killer) is nearby.
    /// </summary>
    PKPlayerNearby,

    /// <summary>
    /// Check current game time.
    /// </summary>
    CurrentGameTime,

    /// <summary>
    /// Check how long current play session has been active.
    /// </summary>
    PlaySessionDuration,

    /// <summary>
    /// Check how long player has been idle.
    /// </summary>
    IdleTimeDuration,

    /// <summary>
    /// Count number of party members currently in party.
    /// </summary>
    PartyMemberCount,

    /// <summary>
    /// Party member with lowest HP percentage.
    /// </summary>
    PartyMemberLowestHP,

    /// <summary>
    /// Party member with lowest MP percentage.
    /// </summary>
    PartyMemberLowestMP,

    /// <summary>
    /// Count number of party members currently online.
    /// </summary>
    PartyMemberOnlineCount,

    /// <summary>
    /// Check if specific quest is currently active for player.
    /// </summary>
    QuestIsActive,

    /// <summary>
    /// Check if quest objectives are completed and ready for delivery.
    /// </summary>
    QuestReadyForDelivery,

    /// <summary>
    /// Check if specific quest has been completed previously.
    /// </summary>
    QuestIsCompleted,

    /// <summary>
    /// Check if specific skill is currently on cooldown.
    /// </summary>
    SkillOnCooldown,

    /// <summary>
    /// Check if player has a specific skill available.
    /// </summary>
    SkillAvailable,

    /// <summary>
    /// Check if specific buff is currently active on player.
    /// </summary>
    BuffActive,

    /// <summary>
    /// Check if specific debuff is currently active on player.
    /// </summary>
    DebuffActive,

    /// <summary>
    /// Check remaining duration of active buff.
    /// </summary>
    BuffTimeRemaining,

    /// <summary>
    /// Check if transport pet is currently dead.
    /// </summary>
    TransportPetIsDead,

    /// <summary>
    /// Check the item equipped in the slot Value against Value2.
    /// </summary>
    ActiveItemEquippedInSlot,

    /// <summary>
    /// Check the item in the belt slot Value against Value2.
    /// </summary>
    ActiveItemOnBelt,

    /// <summary>
    /// Check whether the bag holds the item Value2.
    /// </summary>
    ActiveItemInBag,
}
