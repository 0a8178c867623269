/*
 * Script command that finds a spawned bionic by its reference code name and sends the server a
 * packet for it. That packet carries the entity id, a fixed byte 2 and the parsed second argument.
 * Execute keeps IsBusy set while it runs and hands the work to Challenge. Challenge checks the
 * arguments, walks toward the target if it is too far, polls until the target can be interacted
 * with, then sends the packet and blocks on a reply callback until it fires or times out.
 */
using vBot.Core.Network;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Components.Scripting.Commands
{
    class BionicTalkCommand : IScriptCommand
    {
        public string Name => "challenge";
        public string Description => "Challenges nearest SpawnedBionic by its code name";
        public bool IsBusy { get; private set; }
        /// <summary>
        /// A new dictionary is built on every read, so edits to the returned instance don't
        /// persist.
        /// </summary>
        public Dictionary<string, string> Arguments => new()
        {
            { "code", "code name" },
            { StringTable.Get(113599), StringTable.Get(113539) }
        };

        public bool Execute(string[] arguments = null)
        {
            if (arguments is null || arguments.Length == 0)
            {
                Logger3.Error("Specify code name!");

                return false;
            }

            var result = false;

            // The finally clears IsBusy even if Challenge throws.
            try
            {
                IsBusy = true;

                Logger.Log(LogCategory.Script, StringTable.Get(113304));

                result = Challenge(arguments);
            }
            finally
            {
                IsBusy = false;
            }

            return result;
        }

        private static bool Challenge(IReadOnlyList<string> arguments)
        {
            // Execute only checks for one argument, so a lone argument such as ["abc"] ends here
            // with false and nothing logged.
            if (arguments.Count < 2)
            {
                return false;
            }

            var npcCodeName = arguments[0];

            // The second argument must parse as a uint: "3" gives 3, while "-1" or "x" returns
            // false.
            if (!uint.TryParse(arguments[1], out var itemPosition))
            {
                return false;
            }

            if (!SpawnManager.TryGetEntity<SpawnedBionic>(x => ReferenceLookup.Get(x).CodeName == npcCodeName, out var requestedNpc))
            {
                Logger2.Write(StringTable.Get(113366) + npcCodeName);

                return false;
            }

            if (requestedNpc.DistanceToPlayer > ConstantCodec.GetDouble(19))
            {
                Logger2.Write($"{StringTable.Get(115971)}{npcCodeName}{StringTable.Get(116052)}{requestedNpc.DistanceToPlayer.ToString(StringTable.Get(116062))}{StringTable.Get(116125)}");

                // MoveTo does not wait for arrival here; the sleep and the availability poll below
                // are what give the player time to close in.
                MoveRequester.MoveTo(PlayerAccess.Get(), requestedNpc.Movement.Source, true, false);

                Throttle.Sleep(ConstantCodec.GetInt(126));
            }

            var available = false;

            // Polls up to a fixed number of times with a sleep between tries; if the target never
            // becomes available, no packet is sent.
            for (var i = 0; i < ConstantCodec.GetInt(7); i++)
            {
                if (Npcs.IsAvailableToInteraction(requestedNpc))
                {
                    available = true;
                    break;
                }

                Throttle.Sleep(ConstantCodec.GetInt(142));
            }

            if (!available)
            {
                return false;
            }

            var packet = PacketFactory.Create(SharedSlot141.Get());

            SkillPacketWriter.Write(packet, EntityIdReader.GetId(requestedNpc));
            PacketByteWriter.Write(packet, (byte)2);
            SkillPacketWriter.Write(packet, itemPosition);

            // The reply opcode to await depends on whether the byte from ByteSource equals a codec
            // constant.
            var opcode = (ushort)((byte)ByteSource.Get() == ConstantCodec.GetInt(16) ? ConstantCodec.GetInt(272) : ConstantCodec.GetInt(343));

            // The callback is passed to Send with the packet, and Wait blocks until it completes
            // or the timeout elapses. The method returns true after the wait in both cases.
            var await = CallbackRegistrar.Create(null, opcode);

            PacketDestinationSender.Send(packet, PacketDestination.Server, new AwaitCallback[] { await });
            CallbackTimeoutSetter.Wait(await, ConstantCodec.GetInt(83));

            return true;
        }

        public void Stop()
        {
            IsBusy = false;
        }
    }
}
