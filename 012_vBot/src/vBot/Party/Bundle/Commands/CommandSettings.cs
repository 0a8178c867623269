/*
 * Plain mutable holder for three party-command settings. PartyCommands.LoadSettings fills a fresh
 * instance and publishes it whole, and PartyMatchHandler reads Aliases as a name allow-list.
 */
namespace vBot.Party.Bundle.Commands;

internal class CommandSettings
{
    private string[] aliases;

    private bool enabled;

    private bool announce;

    /// <summary>
    /// The setter accepts null, so readers must guard for it, as PartyMatchHandler does by
    /// substituting an empty array.
    /// </summary>
    public string[] Aliases
    {
        get
        {
            return aliases;
        }
        set
        {
            aliases = value;
        }
    }

    public bool Enabled
    {
        get
        {
            return enabled;
        }
        set
        {
            enabled = value;
        }
    }

    public bool Announce
    {
        get
        {
            return announce;
        }
        set
        {
            announce = value;
        }
    }
}
