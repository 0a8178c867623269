using vBot.Core.Network.Protocol;

namespace vBot.Core.Network.Handler.Agent.Character;

/// <summary>The client tells the server it has loaded the world: the character is in the game.</summary>
internal class GameReadyHandler : IPacketHandler
{
    public ushort Opcode => Opcodes.GameReady;
    public PacketDestination Destination => PacketDestination.Server;

    public void Invoke(Packet packet)
    {
        Game.Ready = true;
        Log.Notify(LogCategory.Login, $"{Game.Player?.Name} entered the game world.");
        Event.EventManager.FireEvent("OnEnterGame");
    }
}
