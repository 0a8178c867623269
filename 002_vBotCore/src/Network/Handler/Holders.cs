using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Party;
using vBot.Core.Objects.Quests;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;

// Helper classes the packet handlers call under made-up names and no file declares; each forwards
// to what its callers show it stands for.

namespace vBot.Core.Network
{
    // The party session.
    /// <summary>A party invitation is kept while the character is in the game.</summary>
    internal static class SharedSlot159 { public static bool vir(Party party) => Game.Started; }
    /// <summary>The party matching channel's name; none is known.</summary>
    internal static class SharedSlot169 { public static string vjl() => null; }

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
