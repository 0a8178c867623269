/*
 * Reads a member ID and a reference object ID. It looks up the member in Game.Party and the
 * RefObjCommon through ReferenceManager. When TypeID1 is 3, it reads extra data that depends on
 * TypeID2 and logs it. The event always fires, with the member and the raw object ID.
 */
using vBot.Core.Event;

namespace vBot.Core.Network.Handler.Agent.Party;

internal class PartyMemberInfoHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(293);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        uint num = packet.ReadUInt();
        uint num2 = packet.ReadUInt();
        // GetMemberById can return null. The logs then show an empty leader name, and the event
        // receives null.
        vBot.Core.Objects.Party.PartyMember leader = Game.Party.GetMemberById(num);
        // With no ReferenceManager instance or an unknown ID, no trailing bytes are read and
        // nothing is logged.
        vBot.Core.Client.ReferenceObjects.RefObjCommon refObjCommon = vBot.Core.Client.ReferenceManager.ReferenceManagerInstance?.GetRefObjCommon(num2);
        if (refObjCommon != null && refObjCommon.TypeID1 == 3)
        {
            if (refObjCommon.TypeID2 == 1)
            {
                // Only TypeID2 1 and 3 carry trailing data: a byte channel number for 1 and a
                // ushort level for 3. Value 2 has none.
                byte b = packet.ReadByte();
                Log.Notify($"Channel is {refObjCommon.CodeName}. Channel number: {b}. Leader: {leader?.Name}");
            }
            else if (refObjCommon.TypeID2 == 2)
            {
                Log.Notify(string.Concat("Challenge has begun at ", refObjCommon.CodeName, ". Leader: ", leader?.Name));
            }
            else if (refObjCommon.TypeID2 == 3)
            {
                ushort num3 = packet.ReadUShort();
                Log.Notify($"Channel is {refObjCommon.CodeName}. Challenge level: {num3}. Leader: {leader?.Name}");
            }
        }
        EventManager.FireEvent("PartyResponseUpdateMatching: test mode for updates.", leader, num2);
    }
}
