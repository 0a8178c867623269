using vBot.Core.Event;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;

namespace vBot.Core.Network.Handler.Agent.Character;

/// <summary>The selected character's data: fills Game.Player and starts the game session.</summary>
internal class CharacterDataHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.CharacterData;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        Game.Player = new Player
        {
            UniqueId = packet.ReadUInt32(),
            Name = packet.ReadString(),
            Level = packet.ReadByte(),
            Health = (int)packet.ReadUInt32(),
            MaximumHealth = (int)packet.ReadUInt32(),
            Mana = (int)packet.ReadUInt32(),
            MaximumMana = (int)packet.ReadUInt32(),
            Position = packet.ReadPosition()
        };
        Game.Started = true;
        Log.Notify(LogCategory.Login, $"Character {Game.Player.Name} (level {Game.Player.Level}) loaded at {Game.Player.Position}.");
        EventManager.FireEvent("OnLoadCharacter");
        EventManager.FireEvent("OnUpdateHPMP");
    }
}
