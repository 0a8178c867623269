using vBot.Core.Event;

namespace vBot.Core.Network.Handler.Agent.Logout;

internal class LogoutHandler : IPacketHandler
{
    public ushort Opcode => (ushort)ConstantProvider.ned(297);

    public PacketDestination Destination => (PacketDestination)ConstantProvider.ned(6);

    public void Invoke(Packet packet)
    {
        Log.Notify((LogCategory)ConstantProvider.ned(6), "Character has logged out!");
        Proxy proxy = Kernel.Proxy;
        // Kernel.Proxy can be null. Closing is then skipped, but the logout event is still
        // raised.
        if (proxy != null)
        {
            ProxyCloser.oop(proxy);
        }
        EventManager.FireEvent("LogoutCompleted: test mode for updates.", Array.Empty<object>());
    }
}
