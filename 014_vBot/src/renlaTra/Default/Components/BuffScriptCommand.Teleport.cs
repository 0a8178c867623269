using System.Globalization;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Default.Components
{
    internal partial class BuffScriptCommand
    {
        /// <summary>The rune's option that takes the character to an optional teleport, whose id follows.</summary>
        private const byte MapLocationOption = 7;

        /// <summary>
        /// A number is the optional teleport's row (its id); other text is the place's name. Either
        /// gives the map location option, the teleport's id and its name.
        /// </summary>
        private static bool TryParseTarget(string text, out byte itemLocationIndex, out int goPathArrayIndex, out string location)
        {
            itemLocationIndex = MapLocationOption;
            goPathArrayIndex = -1;
            location = string.Empty;
            RefOptionalTeleport? teleport = null;
            if (uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out uint row))
                ReferenceManagerAccessor.GetReferenceManager()?.Optionals.Teleports.TryGetValue(row, out teleport);
            else
                GetLocationOffSaveList(text, out teleport);

            if (teleport == null)
            {
                Logger.Notify("Unknown location: " + text);
                return false;
            }
            goPathArrayIndex = (int)teleport.ID;
            location = ReferenceManagerAccessor.GetReferenceManager().GetLocationName(teleport);
            return true;
        }

        /// <summary>
        /// Waits for the rune's teleport: true once the character stands elsewhere than where he
        /// waited from, false when he has not moved after all retries.
        /// </summary>
        private static bool GoToLocation(string location)
        {
            Position start = LocalPlayerProvider.GetPlayer().Position;
            for (int attempt = 0; attempt < MaxGoPathRetryAttempts; attempt++)
            {
                Player? player = LocalPlayerProvider.GetPlayer();
                if (player != null && !player.Teleportation.IsTeleporting && player.Position.DistanceTo(start) > 1)
                {
                    Log.Notify("Arrived at " + location + ".");
                    return true;
                }
                Delay.Wait(RetryDelayMilliseconds);
            }
            Logger.Notify("The teleport to " + location + " did not happen.");
            return false;
        }
    }
}
