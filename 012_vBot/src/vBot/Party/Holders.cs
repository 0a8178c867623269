using vBot.Core;
using vBot.Core.Network;
using vBot.Core.Plugins;
using vBot.Party.Bundle;
using vBot.Party.Bundle.Commands;
using vBot.Party.Bundle.PartyMatching;
using vBot.Party.Bundle.PartyMatching.Network;
using vBot.Party.Network;
using vBot.Party.Subscribers;

// The Party part's helpers under made-up or other names: each forwards to what it stands for in
// one line, or has the plainest body its callers need.

namespace vBot.Party
{
    /// <summary>PartyPlugin.Initialize: the party's packet handlers, its event aliases and its managers.</summary>
    internal static class ed
    {
        private static bool registered;

        internal static void ccq()
        {
            if (!registered)
            {
                registered = true;
                PacketManager.Register(new PartyPacketHandler());
                PacketManager.Register(new PartyStateHandler());
                PacketManager.Register(new PartyEventHandler());
                PacketManager.Register(new PartyMatchHandler());
                PacketManager.Register(new PartyRefreshHandler());
            }

            PartyEventSubscriber.Subscribe();
            PartyBootstrap.Initialize();
        }
    }

    /// <summary>The translation table is a stand-in that keeps the texts as they are, so there is nothing to apply.</summary>
    internal static class eh
    {
        internal static void ccy(object target, object languages) { }
    }

    /// <summary>The masteries allowed into our party-matching entry.</summary>
    internal static class Block
    {
        internal static List<uint> GetPartyBlocks() => PartyRules.GetAllowedIds();
    }

    /// <summary>The translation table is not here: nothing is loaded, and a key translates to itself.</summary>
    internal static class Language
    {
        internal static bool IsLoaded => false;

        internal static Translation Current { get; } = new Translation();
    }

    internal class Translation
    {
        internal static Translation Instance => Language.Current;

        internal string Translate(string key) => key;

        internal string GetText(string key) => Translate(key);
    }

    /// <summary>The matcher and the chat-command settings, as the matching handlers reach them.</summary>
    internal static class Container
    {
        internal static PartyMatcher Matcher => PartyBootstrap.PartyMatching;

        /// <summary>The command settings as the character's config holds them now.</summary>
        internal static PartyCommands Commands
        {
            get
            {
                var commands = new PartyCommands();
                commands.LoadSettings();
                return commands;
            }
        }
    }
}

namespace vBot.Core.Command
{
    /// <summary>
    /// Short names for the core's named events: a handler registered under an alias runs when that
    /// event fires, and can be run by its alias as a command.
    /// </summary>
    internal static class CommandAlias
    {
        private static readonly Dictionary<string, string> events = new Dictionary<string, string>
        {
            ["invite"] = "Some invite request sent. Could be party or duel",
            ["init"] = "OnLoadCharacter"
        };

        private static readonly Dictionary<string, Action> handlers = new Dictionary<string, Action>();

        /// <summary>One handler per alias: registering again replaces it.</summary>
        internal static void Register(string alias, Action handler)
        {
            lock (handlers)
            {
                if (!handlers.ContainsKey(alias) && events.TryGetValue(alias, out var name))
                    vBot.Core.Event.EventManager.SubscribeEvent(name, () => Run(alias));
                handlers[alias] = handler;
            }
        }

        internal static bool Run(string alias)
        {
            Action handler;
            lock (handlers)
                handlers.TryGetValue(alias, out handler);
            handler?.Invoke();
            return handler != null;
        }
    }
}
