/*
 * Script command that sends a one-byte payload to the server and returns without waiting for a
 * reply.
 */
namespace vBot.Default.Components
{
    using System.Collections.Generic;
    using vBot.Core.Components.Scripting;
    using vBot.Core.Network;

    internal class SendPacketCommand : IScriptCommand
    {
        public string Name => LocalizedStrings.cwo(16923);

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set => _isBusy = value;
        }

        public Dictionary<string, string> Arguments => new Dictionary<string, string>
        {
            { LocalizedStrings.cwo(20189), LocalizedStrings.cwo(20164) },
        };

        public bool Execute(string[] args = null)
        {
            // It fails without any log entry unless there is exactly one argument that parses as a
            // byte from 0 to 255.
            if (args is null or not { Length: 1 } || !byte.TryParse(args[0], out var value))
                return false;

            try
            {
                IsBusy = true;

                var packet = new Packet((ushort)IntDecoder.cwu(64));
                packet.WriteByte(value);
                PacketManager.SendPacket(packet, PacketDestination.ServerBound);

                // True means only that the packet was handed to PacketManager, not that the server
                // accepted it.
                return true;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Stop() => IsBusy = false;
    }
}
