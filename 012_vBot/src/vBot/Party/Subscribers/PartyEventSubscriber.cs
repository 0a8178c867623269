/*
 * Registers the "invite" and "init" command aliases. "invite" decides whether to accept or refuse
 * the pending invitation. "init" runs PartyBootstrap.Initialize, which must have run before
 * "invite" because the handler uses PartyBootstrap.AutoParty.
 */
using vBot.Core;
using vBot.Core.Command;
using vBot.Core.Objects.Party;
using vBot.Party.Bundle;

namespace vBot.Party.Subscribers
{
    internal partial class PartyEventSubscriber
    {
        public static void Subscribe()
        {
            CommandAlias.Register("invite", HandleAcceptInvitation);
            CommandAlias.Register("init", PartyBootstrap.Initialize);
        }

        private static void HandleAcceptInvitation()
        {
            // Options are reloaded first, so the checks below use the current configuration.
            PartyBootstrap.AutoParty.LoadOptions();

            // When none of the three acceptance options is set, the invitation is neither accepted
            // nor refused.
            if (!PartyBootstrap.AutoParty.Config.AcceptAll
                && !PartyBootstrap.AutoParty.Config.AcceptFromList
                && !PartyBootstrap.AutoParty.Config.AcceptIfBotStopped)
            {
                Log.Debug("[Party] No invitation acceptance option is enabled.");
                return;
            }

            // A stopped bot refuses the invitation unless AcceptIfBotStopped or the
            // PartyInvitationOption setting is true. For example, with only AcceptFromList set and
            // the bot stopped, the invitation is refused.
            if (!Kernel.Bot.Running
                && !PartyBootstrap.AutoParty.Config.AcceptIfBotStopped
                && !PlayerConfig.Get<bool>("PartyInvitationOption", false))
            {
                Log.Write(LogCategory.Party, "[Party] Invitation refused because the bot is not running.");
                PartyManager.RefuseInvitation(Game.AcceptanceRequest);
                return;
            }

            if (CanAcceptInvitation())
            {
                Log.Write(LogCategory.Party, "[Party] Accepting party invitation.");
                PartyManager.AcceptInvitation(Game.AcceptanceRequest);
                return;
            }

            Log.Write(LogCategory.Party, "[Party] Refusing party invitation.");
            PartyManager.RefuseInvitation(Game.AcceptanceRequest);
        }
    }
}
