/*
 * A struct with no fields: every property reads or writes player config directly. All copies
 * therefore share the same stored values, and each get reflects the latest Set. Defaults apply
 * only while a key is unset. DefaultName falls back to a name derived from Purpose, translated
 * when a language is loaded.
 */
using vBot.Core;
using vBot.Core.Objects.Party;

namespace vBot.Party.Bundle.PartyMatching.Objects;

internal struct PartyConfig
{
    /// <summary>
    /// Several properties here are stored under keys whose names differ from the property names.
    /// The key string, not the property name, decides which saved value is used.
    /// </summary>
    public bool AutoAccept
    {
        get
        {
            return PlayerConfig.Get<bool>("PartyMatching.IsListedInPartyMatching", false);
        }
        set
        {
            PlayerConfig.Set("PartyMatching.IsListedInPartyMatching", value);
        }
    }

    public bool AutoInvite
    {
        get
        {
            return PlayerConfig.Get<bool>("PartyMatching.IsListeningForPlayers", false);
        }
        set
        {
            PlayerConfig.Set("PartyMatching.IsListeningForPlayers", value);
        }
    }

    public bool NotifyOnJoin
    {
        get
        {
            return PlayerConfig.Get<bool>("PartyMatching.IsAutoAccepting", false);
        }
        set
        {
            PlayerConfig.Set("PartyMatching.IsAutoAccepting", value);
        }
    }

    public PartyPurpose Purpose
    {
        get
        {
            return (PartyPurpose)PlayerConfig.Get<byte>("PartyMatching.Purpose", 0);
        }
        set
        {
            PlayerConfig.Set("PartyMatching.Purpose", (byte)value);
        }
    }

    public string DefaultName
    {
        get
        {
            // An empty or missing message is never returned. The getter substitutes the purpose
            // name, so the result follows Purpose until a non-empty message is saved.
            string text = PlayerConfig.Get<string>("PartyMatching.Message", string.Empty);
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            return GetPurposeName(Purpose);
        }
        set
        {
            // Saving an empty value stores the current purpose name instead. After that, the
            // stored message is non-empty, so a later Purpose change no longer changes
            // DefaultName.
            PlayerConfig.Set("PartyMatching.Message", string.IsNullOrEmpty(value) ? GetPurposeName(Purpose) : value);
        }
    }

    public bool AllowRecruit
    {
        get
        {
            return PlayerConfig.Get<bool>("PartyMatching.Advertising", false);
        }
        set
        {
            PlayerConfig.Set("PartyMatching.Advertising", value);
        }
    }

    public bool ShowBadges
    {
        get
        {
            return PlayerConfig.Get<bool>("PartyMatching.IsCustomLevel", false);
        }
        set
        {
            PlayerConfig.Set("PartyMatching.IsCustomLevel", value);
        }
    }

    public byte MinLevel
    {
        get
        {
            // The minimum level defaults to 1 when unset.
            return PlayerConfig.Get<byte>("PartyMatching.MinLevel", 1);
        }
        set
        {
            PlayerConfig.Set("PartyMatching.MinLevel", value);
        }
    }

    public byte MaxLevel
    {
        get
        {
            // The default maximum comes from the lookup table and is looked up again on each read
            // while the key is unset.
            return PlayerConfig.Get<byte>("PartyMatching.MaxLevel", (byte)ValueLookup.Get(42));
        }
        set
        {
            PlayerConfig.Set("PartyMatching.MaxLevel", value);
        }
    }

    public bool Enabled
    {
        get
        {
            return PlayerConfig.Get<bool>("PartyMatching.AlwaysReply", false);
        }
        set
        {
            PlayerConfig.Set("PartyMatching.AlwaysReply", value);
        }
    }

    /// <summary>Our entry is wanted in the list: listing starts by itself (the automation's auto-start option).</summary>
    public bool HasValue => AutoStart;

    public bool AutoBuff
    {
        get => PlayerConfig.Get<bool>("partyAutoBuff", false);
        set => PlayerConfig.Set("partyAutoBuff", value);
    }

    public bool AutoHeal
    {
        get => PlayerConfig.Get<bool>("partyAutoHeal", false);
        set => PlayerConfig.Set("partyAutoHeal", value);
    }

    public bool AutoStart
    {
        get => PlayerConfig.Get<bool>("partyAutoStart", false);
        set => PlayerConfig.Set("partyAutoStart", value);
    }

    public byte CellWidth
    {
        // Both cell dimensions default to 1 when unset.
        get => PlayerConfig.Get<byte>("partyCellWidth", 1);
        set => PlayerConfig.Set("partyCellWidth", value);
    }

    public byte CellHeight
    {
        get => PlayerConfig.Get<byte>("partyCellHeight", 1);
        set => PlayerConfig.Set("partyCellHeight", value);
    }

    public string Label
    {
        get => PlayerConfig.Get<string>("partyLabel", string.Empty);
        set => PlayerConfig.Set("partyLabel", value);
    }

    private static string GetPurposeName(PartyPurpose purpose)
    {
        // Without a loaded language, the literal fallback name is returned for every purpose.
        if (!Language.IsLoaded)
        {
            return "Hunting";
        }

        // Purpose values are shifted by one: purpose 0 builds the key PartyMatching.1. An empty
        // translation also falls back to the literal name.
        string dataName = "PartyMatching." + ((int)purpose + 1).ToString();
        string translation = Language.Current.Translate(dataName);
        return !string.IsNullOrEmpty(translation) ? translation : "Hunting";
    }
}
