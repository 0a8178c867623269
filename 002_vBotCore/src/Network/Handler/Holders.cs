using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;

// Helper classes the packet handlers call under made-up names and no file declares; each forwards
// to what its callers show it stands for. The session the party handlers work on is the current
// party (Game.Party).

namespace vBot.Core.Network
{

    // The party session.
    /// <summary>A party invitation is kept while the character is in the game.</summary>
    internal static class SharedSlot159 { public static bool vir(Party party) => Game.Started; }
    internal static class SharedSlot160 { public static List<PartyMember> vit() => new(); }
    internal static class SharedSlot161 { public static void viv(Party party, List<PartyMember> members) => party.Members = members; }
    internal static class SharedSlot162 { public static PartySettings vix(byte value) => (PartySettings)value; }
    internal static class SharedSlot163 { public static void viz(Party party, PartySettings settings) => party.Settings = settings; }
    internal static class SharedSlot164 { public static List<PartyMember> vjb(Party party) => party.Members; }
    internal static class SharedSlot165 { public static PartyMember vjd(Packet p) => PartyMember.FromPacket(p); }
    internal static class SharedSlot166 { public static void vjf(List<PartyMember> members, PartyMember member) => members.Add(member); }
    internal static class SharedSlot167 { public static PartyMember vjh(Party party, uint memberId) => party.GetMemberById(memberId); }
    internal static class SharedSlot168 { public static void vjj(Party party, PartyMember leader) => party.LeaderId = leader?.MemberId ?? 0; }
    /// <summary>The party matching channel's name; none is known.</summary>
    internal static class SharedSlot169 { public static string vjl() => null; }
    internal static class SharedSlot170 { public static AcceptanceRequest vjn(Packet p) => AcceptanceRequest.FromPacket(p); }
    internal static class SharedSlot171 { public static void vjp(Packet p) => Handler.Agent.Party.PartyUpdateHandler.PartyUpdateResponseCommon(p); }
    internal static class SharedSlot172 { public static void vjr(Party party) => party.Clear(); }
    internal static class SharedSlot173 { public static Handler.Agent.Party.PartyUpdateHandler.JoinedMemberHolder vjt() => new(); }
    internal static class SharedSlot174 { public static void vjv(List<PartyMember> members, PartyMember member) => members.Add(member); }
    internal static class SharedSlot175 { public static bool vjx(List<PartyMember> members, PartyMember member) => members.Remove(member); }

    // Quests.
    internal static class SharedSlot152 { public static QuestLog vid(Player player) => player.QuestLog; }
    internal static class SharedSlot153 { public static bool vif(Dictionary<uint, ActiveQuest> quests, uint id, ref ActiveQuest quest) => quests.TryGetValue(id, out quest); }
    internal static class SharedSlot154 { public static bool vih(Dictionary<uint, ActiveQuest> quests, uint id) => quests.Remove(id); }
    internal static class SharedSlot155 { public static RefQuest vij(ref ActiveQuest quest) => quest.Quest; }
    internal static class SharedSlot156 { public static string vil(RefQuest quest) => quest?.CodeName; }
    internal static class SharedSlot157 { public static void vin(LogCategory category, string message) => Log.Warn(category, message); }
    internal static class SharedSlot158 { public static void vip(Dictionary<uint, ActiveQuest> quests, uint id, ActiveQuest quest) => quests[id] = quest; }

    /// <summary>An active quest after its id: byte type, int remaining time, byte status.</summary>
    internal static class QuestReader
    {
        public static ActiveQuest tpt(Packet p, uint id) => new()
        {
            Id = id,
            Type = (QuestType)p.ReadByte(),
            RemainingTime = p.ReadInt(),
            Status = (QuestStatus)p.ReadByte(),
            Objectives = [],
            Npcs = []
        };
    }

    // Logout.
    /// <summary>Closes the proxy's links to the game server and the client; it keeps listening for the next login.</summary>
    internal static class ProxyCloser
    {
        public static void oop(Proxy proxy)
        {
            proxy.Server?.Disconnect();
            proxy.Client?.Disconnect();
        }
    }
}

namespace vBot.Core.Network.Handler.Agent.Quest
{
    public enum QuestUpdateType : byte
    {
        Add = 0,
        Update = 6,
        Remove = 7,
        Completed = 8
    }
}

namespace vBot.Core.Network.Handler.Agent.Party
{
    /// <summary>What a party member update carries.</summary>
    public enum PartyMemberField : byte
    {
        Name = 2,
        Level = 3,
        HealthMana = 4,
        Mastery = 8,
        Position = 0x20,
        Guild = 0x40
    }
}
