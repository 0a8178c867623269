using vBot.Core;
using vBot.Core.Network;
using vBot.Party.Bundle.PartyMatching.Objects;

namespace vBot.Party.Bundle.PartyMatching
{
    /// <summary>
    /// Our entry in the party-matching list and the list's pages. The requests go on the
    /// protocol's party-matching opcodes; the answers come to the matching handlers.
    /// </summary>
    internal class PartyMatcher
    {
        const ushort CreateOpcode = 0x7069, DeleteOpcode = 0x706B, ListOpcode = 0x706C, JoinOpcode = 0x706D;

        public static PartyMatcher Instance => PartyBootstrap.PartyMatching;

        public bool isListed;
        public uint partyId;
        public PartyConfig searchCriteria;

        /// <summary>The page last received, and its number.</summary>
        public PartyMatchList Page { get; private set; }

        public byte PageIndex { get; private set; }

        /// <summary>Raised when our entry or the page changes.</summary>
        public event Action Updated;

        public void Update() => Updated?.Invoke();

        /// <summary>Lists our party: uint 0, uint 0, byte settings, byte purpose, byte min level, byte max level, string title.</summary>
        public void CreateEntry()
        {
            var packet = new Packet(CreateOpcode);
            packet.WriteUInt(0);
            packet.WriteUInt(0);
            packet.WriteByte((byte)(Game.Party?.Settings ?? 0));
            packet.WriteByte((byte)searchCriteria.Purpose);
            packet.WriteByte(searchCriteria.MinLevel);
            packet.WriteByte(searchCriteria.MaxLevel);
            packet.WriteString(searchCriteria.DefaultName);
            PacketManager.Send(packet, PacketDestination.Server);
        }

        /// <summary>Unlists our entry (uint party id); nothing is sent when it is not listed.</summary>
        public void Reset()
        {
            if (!isListed)
                return;
            isListed = false;
            var packet = new Packet(DeleteOpcode);
            packet.WriteUInt(partyId);
            PacketManager.Send(packet, PacketDestination.Server);
            Update();
        }

        /// <summary>Asks for a page of the list (byte page) and keeps the answer.</summary>
        public void RequestPage(byte page)
        {
            var callback = new AwaitCallback(answer =>
            {
                Page = PartyMatchList.Read(answer);
                PageIndex = page;
                Update();
                return AwaitCallbackResult.Success;
            }, (ushort)(ListOpcode + 0x4000));
            var packet = new Packet(ListOpcode);
            packet.WriteByte(page);
            PacketManager.Send(packet, PacketDestination.Server, callback);
        }

        public void Refresh() => RequestPage(PageIndex);

        /// <summary>A new search starts at the first page.</summary>
        public void Search() => RequestPage(0);

        /// <summary>The criteria are read from the character's config on each access, so a fresh copy is all there is to load.</summary>
        public void LoadSettings() => searchCriteria = new PartyConfig();

        /// <summary>Asks to join the entry with this number on the current page (uint party id); false when there is none.</summary>
        public bool Join(int number)
        {
            var entry = Page?.Members?.FirstOrDefault(m => m.Id == number);
            if (entry == null)
                return false;
            var packet = new Packet(JoinOpcode);
            packet.WriteUInt(entry.Id);
            PacketManager.Send(packet, PacketDestination.Server);
            return true;
        }
    }
}
