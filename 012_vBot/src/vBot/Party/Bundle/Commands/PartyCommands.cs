/*
 * Builds and sends two small packets to the server, saves a code value to player config, and loads
 * command settings. The send helpers and StoreCode do not depend on each other. LoadSettings is
 * the part other code relies on, because PartyMatchHandler reads Options.Aliases from the instance
 * it publishes.
 */
using System;
using vBot.Core;
using vBot.Core.Network;

namespace vBot.Party.Bundle.Commands;

internal class PartyCommands
{
    private CommandSettings options;

    public CommandSettings Options
    {
        get
        {
            return options;
        }
        set
        {
            options = value;
        }
    }

    /// <summary>
    /// The uid goes out after three leading bytes. The writes are sequential, so reordering them
    /// changes the bytes the server receives.
    /// </summary>
    private void SendInvitation(uint uid)
    {
        Packet packet = new Packet((ushort)ValueLookup.Get(115));
        packet.WriteByte(1);
        packet.WriteByte((byte)ValueLookup.Get(5));
        packet.WriteByte(1);
        packet.WriteUInt(uid);
        PacketManager.Send(packet, PacketDestination.Server);
    }

    private void SendReply()
    {
        Packet packet = new Packet((ushort)ValueLookup.Get(116));
        packet.WriteByte((byte)ValueLookup.Get(1));
        PacketManager.Send(packet, PacketDestination.Server);
    }

    /// <summary>
    /// Any exception from saving or logging is caught and only its message is logged, so the caller
    /// never sees a failure. If the second Set or a log call throws, the first value is already
    /// stored.
    /// </summary>
    private void StoreCode(string xsk)
    {
        try
        {
            PlayerConfig.Set("PartyMatching.LastXSK", xsk);
            PlayerConfig.Set(StringLookup.Get(32803), true);
            Log.Notify(string.Concat(StringLookup.Get(33272), xsk, StringLookup.Get(32787)));
            Log.Write((LogCategory)ValueLookup.Get(38), string.Concat(StringLookup.Get(32778), xsk, StringLookup.Get(32787)));
        }
        catch (Exception exception)
        {
            Log.Error(string.Concat(StringLookup.Get(33222), exception.Message));
        }
    }

    public void LoadSettings()
    {
        // Fills a new instance and publishes it with a single assignment, so readers of Options
        // see either the old settings or the complete new ones rather than a partly filled object.
        CommandSettings settings = new CommandSettings();
        // The stored string is split into the alias array on a separator character taken from the
        // lookup table. Both flags default to false when their keys are unset.
        settings.Aliases = PlayerConfig.GetArray<string>("Defiance.PartyFarming.Party.Blacklist", (char)ValueLookup.Get(33));
        settings.Enabled = PlayerConfig.Get<bool>("Defiance.PartyFarming.Party.AutoAccept", false);
        settings.Announce = PlayerConfig.Get<bool>("Defiance.PartyFarming.Party.UsePcBang", false);
        Options = settings;
    }
}
