/*
 * Holds the party as plain settable data and works out leader and membership from the member list
 * on every read. LeaderId is matched against each member's MemberId to find the leader. IsLeader
 * then compares that member's name with the current player's name. PartySettings is a bit set, and
 * the member cap reads only its ExpShared bit.
 */
namespace vBot.Core.Objects.Party;

/// <summary>The player's party: its settings and members, as the party packets fill them.</summary>
public class Party
{
    public PartySettings Settings { get; set; }

    public PartyPurpose Purpose { get; set; }

    public List<PartyMember> Members { get; set; } = new();

    public uint LeaderId { get; set; }

    /// <summary>
    /// Null when no member carries LeaderId, for example after Clear sets it to 0, unless some
    /// member has id 0.
    /// </summary>
    public PartyMember Leader => Members?.FirstOrDefault(m => m.MemberId == LeaderId);

    public bool IsInParty => Members != null && Members.Count > 0;

    /// <summary>
    /// Compares by name, not by id; false whenever Game.Player is null.
    /// </summary>
    public bool IsLeader => Game.Player != null && Leader?.Name == Game.Player.Name;

    public PartyMember GetMemberById(uint memberId) => Members?.FirstOrDefault(m => m.MemberId == memberId);

    public void Clear()
    {
        Members = new List<PartyMember>();
        LeaderId = 0;
        // Assigning 0 gives PartySettings.None; Purpose keeps its old value.
        Settings = 0;
    }
}

/// <summary>
/// Values combine bitwise, so ExpShared plus ItemShared is 3.
/// </summary>
[Flags]
public enum PartySettings : byte
{
    None = 0,
    ExpShared = 1,
    ItemShared = 2,
    AnyoneCanInvite = 4
}

public enum PartyPurpose : byte
{
    Hunting = 0,
    Quest = 1,
    Trader = 2,
    Thief = 3
}

/// <summary>
/// For example, settings 5 (ExpShared with AnyoneCanInvite) gives 8, and settings 6 gives 4.
/// </summary>
public static class PartySettingsExtensions
{
    /// <summary>An exp-shared party holds 8 members, any other 4.</summary>
    public static int GetMaxMemberCount(this PartySettings settings) => (settings & PartySettings.ExpShared) != 0 ? 8 : 4;
}

public enum PartyUpdateType : byte
{
    Dismissed = 1,
    MemberJoined = 2,
    MemberLeft = 3,
    Strength = 6,
    LeaderChanged = 9,
    CreateParty = 10,
    EnterGameParty = 11,
    ExitGameParty = 12,
    SettingsChanged = 13
}

public enum PartyResponseType : byte
{
    Left = 2,
    Kicked = 4,
    Banished = 5,
    Disauthorized = 6
}
