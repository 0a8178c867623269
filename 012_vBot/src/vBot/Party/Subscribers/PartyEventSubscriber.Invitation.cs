using vBot.Core;
using vBot.Core.Objects.Spawn;
using vBot.Party.Bundle;

namespace vBot.Party.Subscribers
{
    internal partial class PartyEventSubscriber
    {
        /// <summary>
        /// Accept all; or the inviter's name is in the accept list; or the bot is stopped and
        /// AcceptIfBotStopped is on.
        /// </summary>
        private static bool CanAcceptInvitation()
        {
            var config = PartyBootstrap.AutoParty.Config;
            if (config.AcceptAll)
                return true;
            if (config.AcceptIfBotStopped && !Kernel.Bot.Running)
                return true;
            if (!config.AcceptFromList || Game.AcceptanceRequest == null
                || !SpawnManager.TryGetEntity<SpawnedPlayer>(Game.AcceptanceRequest.PlayerUniqueId, out var inviter))
                return false;
            return config.AcceptList.Any(name => string.Equals(name?.Trim(), inviter.Name, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
