/*
 * Declares three enums: alarm kinds with fixed numeric codes, a sound repeat count from one to
 * ten, and six numbered notification modes.
 */
using System.Text.Json;

namespace vBot.Notifications.Components;

/// <summary>
/// Values are explicit and non-contiguous, and 68–70 are declared before 36, so integer casts map
/// by number, not position.
/// </summary>
public enum AlarmType
{
    UniqueMonsterAlarm1 = 0,
    UniqueMonsterAlarm2 = 1,
    UniqueMonsterAlarm3 = 2,
    UniqueMonsterAlarm4 = 3,
    UniqueMonsterAlarm5 = 4,
    TransportJobHunter = 10,
    TransportJobTrader = 11,
    TransportJobThief = 12,
    HunterPlayerDetected = 18,
    TraderPlayerDetected = 19,
    ThiefPlayerDetected = 20,
    AlchemySuccess = 26,
    AlchemyFailure = 27,
    AlchemyGoalReached = 68,
    AlchemyDestroyed = 69,
    AlchemyStopped = 70,
    PrivateMessage = 36,
    PlayerAttack = 44,
    DeathNotification = 47
}

public enum SoundRepeatCount
{
    /// <summary>
    /// Starts at 1, so default(SoundRepeatCount), which is 0, matches no named member.
    /// </summary>
    Once = 1,
    Twice = 2,
    Three = 3,
    Four = 4,
    Five = 5,
    Six = 6,
    Seven = 7,
    Eight = 8,
    Nine = 9,
    Ten = 10
}

public enum NotificationMode
{
    /// <summary>
    /// Implicit values 0 through 5 follow declaration order, so inserting a member shifts later
    /// values.
    /// </summary>
    Mode0,
    Mode1,
    Mode2,
    Mode3,
    Mode4,
    Mode5
}
