/*
 * Sends chat messages by writing raw packets to the server. Each channel method rejects empty
 * text, then SendChatPacket writes the channel type, a fixed byte, padding bytes that depend on
 * the client version, the receiver for private chat, and the message. Global chat needs a matching
 * inventory item and uses a separate opcode that carries the item's slot and record ID. Notice
 * only shows a local notification and sends nothing.
 */
using vBot.Core;
using vBot.Core.Extensions;
using vBot.Core.Network;
using vBot.Core.Objects;

namespace vBot.Scripting.API
{
    public static class Chat
    {
        /// <summary>
        /// Returns true once the packet is handed to PacketManager. No reply from the server is
        /// awaited.
        /// </summary>
        public static bool All(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            SendChatPacket(ChatType.All, message);
            return true;
        }

        /// <summary>
        /// Both the receiver and the message must be non-empty.
        /// </summary>
        public static bool Private(string playerName, string message)
        {
            if (string.IsNullOrEmpty(playerName) || string.IsNullOrEmpty(message))
                return false;

            SendChatPacket(ChatType.Private, message, playerName);
            return true;
        }

        public static bool Party(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            SendChatPacket(ChatType.Party, message);
            return true;
        }

        public static bool Guild(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            SendChatPacket(ChatType.Guild, message);
            return true;
        }

        public static bool Union(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            SendChatPacket(ChatType.Union, message);
            return true;
        }

        public static bool Stall(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            SendChatPacket(ChatType.Stall, message);
            return true;
        }

        public static bool Academy(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            SendChatPacket(ChatType.Academy, message);
            return true;
        }

        public static void Notice(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            // Only shown locally; no packet is sent.
            Game.ShowNotification(message);
        }

        public static bool Global(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            // Looks for an item matching the type filter. If there is none, the method warns and
            // sends nothing.
            var item = Game.Player?.Inventory?.GetItem(new TypeIdFilter(3, 3, 3, 5));
            if (item == null)
            {
                Log.Warn("No global chat item found in inventory");
                return false;
            }

            SendGlobalChatPacket(item, message);
            return true;
        }

        private static void SendChatPacket(ChatType type, string message, string receiver = null)
        {
            var packet = new Packet(0x7025);

            // The version checks rely on the enum order. A client newer than SR_554 but older than
            // SR_598 gets one extra zero byte, and SR_598 or newer gets two.
            packet.WriteByte(type);
            packet.WriteByte(1);

            if (Game.ClientType > Game.ClientVersion.SR_554)
                packet.WriteByte(0);
            if (Game.ClientType >= Game.ClientVersion.SR_598)
                packet.WriteByte(0);

            // The receiver name is written only for private messages and sits just before the
            // message text.
            if (type == ChatType.Private)
            {
                packet.WriteString(receiver, 1254);
            }

            packet.WriteConditonalString(message);
            PacketManager.SendPacket(packet, PacketDestination.Server);
        }

        private static void SendGlobalChatPacket(InventoryItem item, string message)
        {
            var packet = new Packet(0x704C);
            packet.WriteByte(item.Slot);

            // Newer clients take the item ID as an int followed by a zero byte. Clients at SR_554
            // or older take it as a ushort.
            if (Game.ClientType > Game.ClientVersion.SR_554)
            {
                packet.WriteInt(item.Record.ID);
                packet.WriteByte(0);
            }
            else
            {
                packet.WriteUShort(item.Record.ID);
            }

            packet.WriteConditonalString(message);

            PacketManager.SendPacket(packet, PacketDestination.Server);
        }
    }
}
