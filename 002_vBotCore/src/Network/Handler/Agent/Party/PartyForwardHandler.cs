namespace vBot.Core.Network.Handler.Agent.Party;

internal class PartyForwardHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(296);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        // Routes a second opcode through the same PartyUpdateResponseCommon parsing as PartyUpdateHandler.
        PartyUpdateHandler.PartyUpdateResponseCommon(packet);
    }
}
