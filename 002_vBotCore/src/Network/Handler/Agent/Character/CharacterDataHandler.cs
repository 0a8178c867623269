/*
 * Handles the character-data packet sent to the client. It reads the base fields into a new
 * Player, marks it alive, and reads the detail block only when bytes remain. It then clears
 * spawned entities, installs the player in Game and sets Game.Started. OnLoadCharacter and
 * OnUpdateHPMP fire last, so their handlers already see the new player.
 */
using vBot.Core.Event;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Skill;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Network.Handler.Agent.Character;

/// <summary>
/// The selected character's data: fills Game.Player (stats, gold, inventory, masteries, skills)
/// and starts the game session with an empty world around it.
/// </summary>
internal class CharacterDataHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.CharacterData;
    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        // Object initializer assignments run top to bottom, which keeps each read in packet order;
        // reordering them would misread every later field.
        var player = new Player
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
        player.State.LifeState = LifeState.Alive;
        if (packet.Remaining > 0)
            ReadDetails(packet, player);

        // Clearing before Game.Player is set drops the previous session's entities before the new
        // session starts.
        SpawnManager.Clear();
        Game.Player = player;
        Game.Started = true;
        Log.Notify(LogCategory.Login, $"Character {player.Name} (level {player.Level}) loaded at {player.Position}.");
        EventManager.FireEvent("OnLoadCharacter");
        EventManager.FireEvent("OnUpdateHPMP");
    }

    private static void ReadDetails(Packet packet, Player player)
    {
        player.Gold = packet.ReadULong();
        player.SkillPoints = packet.ReadUInt();
        player.Experience = packet.ReadInt64();
        player.ExperienceToLevel = packet.ReadInt64();
        player.Strength = packet.ReadUShort();
        player.Intelligence = packet.ReadUShort();
        player.Inventory.Capacity = packet.ReadByte();
        // Each list is a count byte followed by that many entries; a count of 0 reads nothing.
        for (int i = packet.ReadByte(); i > 0; i--)
            player.Inventory.Add(InventoryItem.FromPacket(packet));
        for (int i = packet.ReadByte(); i > 0; i--)
            player.Skills.Masteries.Add(new MasteryInfo { Id = packet.ReadUInt(), Level = packet.ReadByte() });
        // A SkillInfo reads its reference record when made, so without reference data the skills
        // are passed over.
        for (int i = packet.ReadByte(); i > 0; i--)
        {
            if (Game.ReferenceManager != null)
                player.Skills.KnownSkills.Add(SkillInfo.FromPacket(packet));
            else
                packet.ReadBytes(5);
        }
    }
}
