/*
 * Script command that sends a talk option to the selected NPC and waits for the server to confirm
 * it. It checks one numeric argument, fires OnTalkNpc, sends the request with a response callback,
 * and returns whether that callback completed.
 */
namespace vBot.Default.Components
{
    using System.Collections.Generic;
    using vBot.Core;
    using vBot.Core.Components.Scripting;
    using vBot.Core.Event;
    using vBot.Core.Network;
    using vBot.Core.Objects;
    using vBot.Core.Objects.Spawn;

    internal class NpcTalkCommand : IScriptCommand
    {
        public string Name => LocalizedStrings.cwo(18630);

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set => _isBusy = value;
        }

        public Dictionary<string, string> Arguments => new Dictionary<string, string>
        {
            { LocalizedStrings.cwo(18632), LocalizedStrings.cwo(18620) }
        };

        public bool Execute(string[] args = null)
        {
            var talkAction = default(int);

            // It accepts exactly one argument that parses as an int from 0 to IntDecoder.cwu(61)
            // inclusive. Anything else warns and fails before the busy flag is set.
            if (args == null || args.Length != 1 || !int.TryParse(args[0], out talkAction) || talkAction < 0 || talkAction > IntDecoder.cwu(61))
            {
                Log.Warn(LocalizedStrings.cwo(18575));
                return false;
            }

            try
            {
                IsBusy = true;
                if (Game.SelectedEntity is not SpawnedNpcNpc spawnedNpcNpc)
                {
                    Log.Warn(LocalizedStrings.cwo(18458));
                    return false;
                }

                // The argument is added to a base value, so an argument of 2 sends the option two
                // above the base. The byte cast wraps any sum past 255.
                var optionId = (byte)(IntDecoder.cwu(12) + talkAction);

                EventManager.FireEvent("OnTalkNpc", spawnedNpcNpc.UniqueId, (TalkOption)optionId);

                var packet = new Packet((ushort)IntDecoder.cwu(67));
                packet.WriteUInt(spawnedNpcNpc.UniqueId);
                packet.WriteByte(optionId);

                // The status byte is read first, and only when it equals 1 is the second byte
                // compared with the option id that was sent.
                var awaitCallback = new AwaitCallback(
                    response => response.ReadByte() == 1 && response.ReadByte() == optionId
                        ? AwaitCallbackResult.Success
                        : AwaitCallbackResult.None,
                    (ushort)IntDecoder.cwu(68));

                // The interacting flag covers only the send and the wait, and the finally clears
                // it even if sending throws.
                Game.IsInteracting = true;
                try
                {
                    PacketManager.SendPacket(packet, PacketDestination.ServerBound, new[] { awaitCallback });
                    awaitCallback.AwaitResponse(IntDecoder.cwu(16));
                }
                finally
                {
                    Game.IsInteracting = false;
                }

                if (!awaitCallback.IsCompleted)
                    Log.Warn($"{LocalizedStrings.cwo(19349)}{talkAction}{LocalizedStrings.cwo(19306)}");

                return awaitCallback.IsCompleted;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Stop() => IsBusy = false;
    }
}
