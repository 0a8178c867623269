// Stand-in party matching, part of the game server stand-in (Program.cs). Entries are shared by all
// agent sessions of the process. Create 0x7069 [uint, uint, settings, purpose, min level, max level,
// title] lists (or, when listed, changes) the session's entry and answers [1, party id, 0, settings,
// purpose, min, max, title] on 101 (98 for a change); a new entry then gets a join request from the
// world's other player ("Stranger") on 103 [request id, player id, 0, mastery 1, mastery 2, 0, the
// member]. The answer 112/113 [request id, player id, 1 accept | 2 refuse] forms the party on accept
// (the roster as an accepted invitation sends it); a join to another session's entry is put to that
// session the same way and answered to the asker on 0xB06D [1] or [2]. List 0x706C [page] answers
// 0xB06C [1, page count, page, count, entries of 10 per page: id, leader id, 0, name, country,
// members, settings, purpose, min, max, title]. Unlist 0x706B [party id] removes its own entry and
// answers 110 [1]. The opcodes are the hidden table's (a stand-in returning the id).
using System.Collections.Concurrent;
using vBot.Core;
using vBot.Core.Network;

namespace vBot.Stubs.GameServer;

public static partial class Program
{
    private sealed record PartyEntry(uint Id, Session Owner, byte Settings, byte Purpose, byte MinLevel, byte MaxLevel, string Title);

    private static readonly ConcurrentDictionary<uint, PartyEntry> _partyEntries = new();
    private static readonly ConcurrentDictionary<uint, (Session Asker, uint PartyId)> _joinRequests = new();
    private static int _lastPartyId, _lastRequestId;
    private const int PartyPageSize = 10;

    private static ushort Hidden(int id) => (ushort)ConstantProvider.ned(id);

    private sealed partial class Session
    {
        private PartyEntry? MyEntry => _partyEntries.Values.FirstOrDefault(e => e.Owner == this);

        private void PartyMatching(Packet packet)
        {
            switch (packet.Opcode)
            {
                case 0x7069:
                    packet.ReadUInt();
                    packet.ReadUInt();
                    var old = MyEntry;
                    var entry = new PartyEntry(old?.Id ?? (uint)Interlocked.Increment(ref _lastPartyId), this, packet.ReadByte(), packet.ReadByte(), packet.ReadByte(), packet.ReadByte(), packet.ReadString());
                    _partyEntries[entry.Id] = entry;
                    Reply(Hidden(old == null ? 101 : 98), p =>
                    {
                        p.WriteByte(1); p.WriteUInt(entry.Id); p.WriteUInt(0); p.WriteByte(entry.Settings); p.WriteByte(entry.Purpose);
                        p.WriteByte(entry.MinLevel); p.WriteByte(entry.MaxLevel); p.WriteString(entry.Title);
                    });
                    if (old == null && _strangerId != 0)
                        AskToJoin(entry.Id, _strangerId, "Stranger", 30, Near(Current(), 0f, 12f));
                    break;
                case 0x706B:
                    var id = packet.ReadUInt();
                    var removed = _partyEntries.TryGetValue(id, out var mine) && mine.Owner == this && _partyEntries.TryRemove(id, out _);
                    Reply(Hidden(110), p => p.WriteByte((byte)(removed ? 1 : 2)));
                    break;
                case 0x706C:
                    var page = packet.ReadByte();
                    var all = _partyEntries.Values.Where(e => e.Owner._conn.IsAlive).OrderBy(e => e.Id).ToList();
                    var shown = all.Skip(page * PartyPageSize).Take(PartyPageSize).ToList();
                    Reply(0xB06C, p =>
                    {
                        p.WriteByte(1); p.WriteByte((byte)((all.Count + PartyPageSize - 1) / PartyPageSize)); p.WriteByte(page); p.WriteByte((byte)shown.Count);
                        foreach (var e in shown)
                        {
                            p.WriteUInt(e.Id); p.WriteUInt(e.Owner._uniqueId); p.WriteUInt(0); p.WriteString(e.Owner._character ?? ""); p.WriteByte(0);
                            p.WriteByte(1); p.WriteByte(e.Settings); p.WriteByte(e.Purpose); p.WriteByte(e.MinLevel); p.WriteByte(e.MaxLevel); p.WriteString(e.Title);
                        }
                    });
                    break;
                case 0x706D:
                    var partyId = packet.ReadUInt();
                    if (_partyEntries.TryGetValue(partyId, out var target) && target.Owner != this && target.Owner._conn.IsAlive
                        && _level >= target.MinLevel && _level <= target.MaxLevel)
                        target.Owner.AskToJoin(partyId, _uniqueId, _character!, _level, Current(), this);
                    else
                        Reply(0xB06D, p => { p.WriteByte(2); p.WriteByte(1); });
                    break;
                default:
                    AnswerJoin(packet.ReadUInt(), packet.ReadUInt(), packet.ReadByte() == 1);
                    break;
            }
        }

        /// <summary>A join request to this session's entry, from another session (asker) or the world's player.</summary>
        private void AskToJoin(uint partyId, uint playerId, string name, byte level, vBot.Core.Objects.Position at, Session? asker = null)
        {
            var requestId = (uint)Interlocked.Increment(ref _lastRequestId);
            _joinRequests[requestId] = (asker!, partyId);
            Reply(Hidden(103), p =>
            {
                p.WriteUInt(requestId); p.WriteUInt(playerId); p.WriteUInt(0); p.WriteUInt(257); p.WriteUInt(0); p.WriteByte(0);
                WriteMember(p, playerId, name, level, at);
            });
        }

        private void AnswerJoin(uint requestId, uint playerId, bool accept)
        {
            if (!_joinRequests.TryRemove(requestId, out var request) || !_partyEntries.TryGetValue(request.PartyId, out var entry) || entry.Owner != this)
                return;
            request.Asker?.Reply(0xB06D, p => { p.WriteByte((byte)(accept ? 1 : 2)); if (!accept) p.WriteByte(2); });
            if (!accept || request.Asker != null)
                return;
            var at = Current();
            Reply(Hidden(286), p =>
            {
                p.WriteByte(1); p.WriteUInt(entry.Id); p.WriteUInt(_uniqueId); p.WriteByte(entry.Settings); p.WriteByte(2);
                WriteMember(p, _uniqueId, _character!, _level, at);
                WriteMember(p, playerId, "Stranger", 30, Near(at, 0f, 12f));
            });
        }
    }
}
