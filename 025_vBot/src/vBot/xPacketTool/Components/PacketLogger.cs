/*
 * Logs game packets by subscribing one handler each to the "ClientPacket" and "ServerPacket"
 * events. Each handler copies the payload and hands it to WritePacketLog. WritePacketLog checks
 * the per-direction flags in PacketFilterSettings and the opcode filter, then formats a line and
 * raises LineLogged. Some server-bound opcodes also go to the debug log. LogPacket builds and
 * sends a packet and reports the result on the same event. All state is static, and _subscribed
 * with the stored handlers lets Unhook detach exactly what Subscribe attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Network;

namespace vBot.xPacketTool.Components
{
    public class PacketLogger
    {
        /// <summary>
        /// Starting with an empty handler lets LineLogged be raised without a null check when no
        /// listener is attached.
        /// </summary>
        public static event Action<string> LineLogged = s => { };

        private static bool _logEnabled = false;
        public static bool LogEnabled
        {
            get => _logEnabled;
            set => _logEnabled = value;
        }
        
        private static bool _showBytes = false;
        public static bool ShowBytes
        {
            get => _showBytes;
            set => _showBytes = value;
        }
        
        private static bool _verbose = true;
        public static bool Verbose
        {
            get => _verbose;
            set => _verbose = value;
        }
        
        /// <summary>
        /// How this list is used depends on LogEnabled; see IsOpcodeAllowed.
        /// </summary>
        private static List<ushort> _filteredIds = new List<ushort>();
        public static List<ushort> FilteredIds
        {
            get => _filteredIds;
            set => _filteredIds = value;
        }

        private readonly static object _instanceLock = new();
        private static bool _subscribed;
        /// <summary>
        /// The handlers are kept so that Unhook can pass the same delegate instances to
        /// Unsubscribe.
        /// </summary>
        private static Action<Packet>? _clientHandler;
        private static Action<Packet>? _serverHandler;

        public static void Start()
        {
            Subscribe();
        }

        private static void Subscribe()
        {
            // Without this guard, a second Start would attach the handlers twice and log every
            // packet twice.
            if (_subscribed) return;

            Logger.WriteLine(LogCategory.Information, "[" + "xPacketTool" + "] " + "PacketLogger subscribing to packet events");

            try
            {
                _clientHandler = (packet) =>
                {
                    try
                    {
                        var payload = Array.Empty<byte>();
                        // If ToArray throws, the packet is still logged, with an empty payload
                        // that is shown as "No Payload".
                        try { payload = packet.ToArray(); } catch { }
                        WritePacketLog(packet.Opcode, PacketDestination.Client, payload);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("[xPacketTool] Client packet log error: " + ex.Message);
                    }
                };

                _serverHandler = (packet) =>
                {
                    try
                    {
                        var payload = Array.Empty<byte>();
                        try { payload = packet.ToArray(); } catch { }
                        WritePacketLog(packet.Opcode, PacketDestination.Server, payload);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("[xPacketTool] Server packet log error: " + ex.Message);
                    }
                };

                // Subscribe to events
                PacketEvents.Subscribe("ClientPacket", _clientHandler);
                PacketEvents.Subscribe("ServerPacket", _serverHandler);

                // The flag is set only after both Subscribe calls return without throwing.
                _subscribed = true;
            }
            catch (Exception ex)
            {
                Logger.Error("[xPacketTool] Initialization error: " + ex.Message);
            }
        }

        public static void WritePacketLog(ushort opcode, PacketDestination destination, byte[] data)
        {
            bool shouldLog = false;
            
            // Packets from "ClientPacket" arrive as Client and those from "ServerPacket" as
            // Server, and each direction has its own setting.
            if (destination == PacketDestination.Client && PacketFilterSettings.LogClientPackets)
                shouldLog = true;
            else if (destination == PacketDestination.Server && PacketFilterSettings.LogServerPackets)
                shouldLog = true;
            
            // Apply filters
            if (!IsOpcodeAllowed(opcode))
            {
                // The opcode filter can veto a direction that is enabled, but it can never enable
                // one that is off.
                shouldLog = false;
            }
            
            if (!shouldLog)
                return;

            // Each byte becomes two uppercase hex digits separated by spaces; for example, {0x0A,
            // 0xFF} gives "0A FF".
            string dataHex = data == null || data.Length == 0 ? "No Payload" : string.Join(" ", data.Select(b => b.ToString("X2")));
            string direction = destination == PacketDestination.Client ? "Client→Server" : "Server→Client";

            // The opcode is padded to four hex digits, so 0x1A prints as "Opcode=0x001A".
            string line = ShowBytes ? $"{direction} Opcode=0x{opcode:X4}, Payload={dataHex}" : $"{direction} Opcode=0x{opcode:X4}";
            LineLogged(line);

            // Only server-bound lines can also reach the debug log.
            if (destination != PacketDestination.Server)
                return;

            // These five opcodes are the only ones copied to Logger.Debug.
            if (opcode == 0xFA || opcode == 1 || opcode == 2 || opcode == 0xFD || opcode == 0xFE)
            {
                Logger.Debug("[xPacketTool] " + line);
            }
        }

        /// <summary>
        /// The opcode list is a blocklist when LogEnabled is true and an allowlist when it is
        /// false. With FilteredIds=[0x10] and LogEnabled false, 0x10 passes and 0x20 is rejected;
        /// with LogEnabled true, it is the other way round.
        /// </summary>
        private static bool IsOpcodeAllowed(ushort opcode)
        {
            if (PacketLogger.FilteredIds.Contains(opcode))
                return !PacketLogger.LogEnabled;
            return PacketLogger.LogEnabled;
        }

        /// <summary>
        /// Sends a packet built from the given bytes, then reports it. If data is null, the
        /// exception is caught and reported as a send error.
        /// </summary>
        public static void LogPacket(ushort opcode, byte[] data, bool encrypted, PacketDestination destination)
        {
            try
            {
                var packet = new Packet(opcode, encrypted);
                if (data.Length != 0)
                {
                    // An empty payload writes nothing, so the packet carries only the opcode.
                    packet.WriteBytes(data);
                }
                packet.Send(destination);

                string dataHex = data.Length == 0 ? "No Payload" : string.Join(" ", data.Select(b => b.ToString("X2")));
                string direction = destination == PacketDestination.Client ? "Client" : "Server";

                // The line is raised only after Send returns; if Send throws, the error line is
                // raised instead.
                LineLogged($"[Send→{direction}] Opcode=0x{opcode:X4}, Payload={dataHex}{(encrypted ? " (encrypted)" : "")}");

                Logger.WriteLine(LogCategory.Information, $"[xPacketTool] Sent opcode 0x{opcode:X4} to {direction}");
            }
            catch (Exception ex)
            {
                string error = "Send error: " + ex.Message;
                LineLogged(error);
                Logger.Error("[xPacketTool] " + error);
            }
        }

        public static void Unhook()
        {
            try
            {
                // Unhook does nothing if Subscribe never succeeded. Resetting the flag afterwards
                // lets Start subscribe again.
                if (!_subscribed)
                    return;
                
                if (_clientHandler != null)
                    PacketEvents.Unsubscribe("ClientPacket", _clientHandler);
                if (_serverHandler != null)
                    PacketEvents.Unsubscribe("ServerPacket", _serverHandler);

                _subscribed = false;
            }
            catch (Exception ex)
            {
                Logger.Debug("[xPacketTool] Unsubscribe error: " + ex.Message);
            }
        }
    }
}
