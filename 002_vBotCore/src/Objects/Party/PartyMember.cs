using vBot.Core.Network;

namespace vBot.Core.Objects.Party;

public class PartyMember
{
    public uint MemberId { get; set; }

    public string Name { get; set; }

    public uint ObjectId { get; set; }

    public byte Level { get; set; }

    /// <summary>HP and MP in tenths: the high nibble MP, the low nibble HP.</summary>
    public byte HealthMana { get; set; }

    public int Health => (HealthMana & 0x0F) * 10;

    public int Mana => (HealthMana >> 4) * 10;

    public Position Position { get; set; }

    public string Guild { get; set; }

    public uint MasteryId1 { get; set; }

    public uint MasteryId2 { get; set; }

    /// <summary>uint member id, string name, uint ref object id, byte level, byte hp/mp, position, string guild, uint mastery 1, uint mastery 2.</summary>
    public static PartyMember FromPacket(Packet packet) => new()
    {
        MemberId = packet.ReadUInt(),
        Name = packet.ReadString(),
        ObjectId = packet.ReadUInt(),
        Level = packet.ReadByte(),
        HealthMana = packet.ReadByte(),
        Position = packet.ReadPosition(),
        Guild = packet.ReadString(),
        MasteryId1 = packet.ReadUInt(),
        MasteryId2 = packet.ReadUInt()
    };

    public override string ToString() => Name;
}
