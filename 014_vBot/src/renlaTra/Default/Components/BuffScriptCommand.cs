/*
 * Implements the "go" script command: it parses its arguments into an item slot index, a path
 * array index and a location label, uses an item from the player's equipment with the two indexes,
 * then passes the label to GoToLocation. IsBusy is set for the length of Execute and cleared in a
 * finally block, so a second call during a run is refused, while an exception or early return
 * still leaves the command usable. ParseGoArgs normalizes words with GetValidLocationName before
 * matching keywords. GetLocationOffSaveList and FormatLocationName turn a typed name into a
 * teleport reference record, first by exact lookup and then by comparing normalized names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components.Scripting;
using vBot.Core.Notifications;
using vBot.Core.Objects;

namespace vBot.Default.Components
{
    internal partial class BuffScriptCommand : IScriptCommand
    {
        private const int MaxGoPathRetryAttempts = 60;
        private const int RetryDelayMilliseconds = 500;
        
        public string Name => "go";
        public bool IsBusy { get; private set; }
        
        /// <summary>
        /// A new dictionary is built on each get, so a caller that changes it affects no later
        /// reader.
        /// </summary>
        public Dictionary<string, string> Arguments
        {
            get
            {
                var args = new Dictionary<string, string>();
                args.AddNew("am?", "Array index to move to (equals to row number order).");
                args.AddNew("s?", "Path to the saved location(if the above argument was not provided.");
                return args;
            }
        }
        
        public bool Execute(string[]? args = null)
        {
            // An overlapping call returns false at once and leaves the running call's IsBusy flag
            // untouched.
            if (IsBusy)
            {
                return false;
            }
            
            try
            {
                IsBusy = true;
                // A false parse ends the command here, and the finally block still clears IsBusy.
                if (!ParseGoArgs(args, out byte itemLocationIndex, out int goPathArrayIndex, out string location))
                {
                    return false;
                }
                
                Player? character = LocalPlayerProvider.GetPlayer();
                // A missing player and a missing inventory give the same message; the inventory
                // serves only as this login check and is not used below.
                CharacterInventory? inventory = character != null ? character.Inventory : null;
                if (inventory == null)
                {
                    Logger.Notify("Player data or client not found. Please login to your character.");
                    return false;
                }
                
                // The item is read from Equipment, not from the inventory, at an address built
                // from four decoded bytes.
                InventoryItem? itemLocationArgFor = LocalPlayerProvider.GetPlayer().Equipment.GetItem(new ItemAddress((byte)IntDecoder.Decode(10), (byte)IntDecoder.Decode(10), (byte)IntDecoder.Decode(10), (byte)IntDecoder.Decode(10)));
                if (itemLocationArgFor == null)
                {
                    Logger.Notify("The rune you are trying to use is not a valid teleport rune!");
                    return false;
                }
                
                Log.Write((LogCategory)IntDecoder.Decode(14), string.Concat("Teleporting {0} times..", location, LocalizedStrings.Get(18951)));
                // Use receives the slot index and path index from ParseGoArgs; if it fails,
                // GoToLocation is never reached.
                if (!itemLocationArgFor.Use(itemLocationIndex, goPathArrayIndex))
                {
                    Logger.Notify("Failed to use teleport rune.");
                    return false;
                }
                
                return GoToLocation(location);
            }
            catch (Exception ex)
            {
                Log.Error("Go script command errored: " + ex.Message);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only the flag is cleared; an Execute already under way is not interrupted.
        /// </summary>
        public void Stop()
        {
            IsBusy = false;
        }

        /// <summary>
        /// The out values are first set to 0, empty and -1, so every return path leaves them
        /// defined. The arguments are joined into one string and matched against two keyword
        /// groups; for example ["pos"] gives the label "Position" and ["saved"] gives "Floor".
        /// </summary>
        private static bool ParseGoArgs(string[]? args, out byte itemLocationIndex, out int goPathArrayIndex, out string location)
        {
            itemLocationIndex = 0;
            location = string.Empty;
            goPathArrayIndex = -1;
            string item = CommandArguments.JoinArgumentsFrom(args, 0);
            if (TextValidator.IsNullOrWhiteSpace(item))
            {
                Logger.Notify("The 'go' command requires you to have 1 or 2 arguments!");
                return false;
            }

            string text = GetValidLocationName(item);
            if (text == "c" || text == "coordinate" || text == "p" || text == "pos" || text == "position" || text == "point")
            {
                itemLocationIndex = (byte)IntDecoder.Decode(1);
                location = "Position";
                return true;
            }

            if (text == "s" || text == "saved" || text == "l" || text == "location" || text == "loc" || text == "f")
            {
                itemLocationIndex = (byte)IntDecoder.Decode(10);
                location = "Floor";
                return true;
            }

            // Reaching here means the joined string was not blank, so args holds at least one
            // element; the null fallback covers only a null first element.
            string? firstArgument = args?[0]?.ToLowerInvariant();
            if (firstArgument == null)
            {
                firstArgument = string.Empty;
            }
            string remainder = CommandArguments.JoinArgumentsFrom(args, 1);
            string keyword = GetValidLocationName(firstArgument);
            // If the first word is one of five localized keywords, only the words after it are
            // parsed as the target. Otherwise the whole joined string is parsed; for ["a","b"],
            // where "a" is no keyword, TryParseTarget gets "a b".
            if (keyword == LocalizedStrings.Get(22973) || keyword == LocalizedStrings.Get(22969) || keyword == LocalizedStrings.Get(22944) || keyword == LocalizedStrings.Get(22958) || keyword == LocalizedStrings.Get(22929))
            {
                return TryParseTarget(remainder, out itemLocationIndex, out goPathArrayIndex, out location);
            }
            return TryParseTarget(item, out itemLocationIndex, out goPathArrayIndex, out location);
        }

        /// <summary>
        /// Returns false with a null record when there is no reference manager or the name is
        /// blank. It tries an exact lookup on the formatted name first, then scans every teleport
        /// and compares normalized location names, and the first match in enumeration order wins.
        /// </summary>
        private static bool GetLocationOffSaveList(string locationName, out RefOptionalTeleport? refOptionalTeleport)
        {
            refOptionalTeleport = null;
            if (ReferenceManagerAccessor.GetReferenceManager() == null || TextValidator.IsNullOrWhiteSpace(locationName))
            {
                return false;
            }

            string val = FormatLocationName(locationName.Trim());
            if (ReferenceManagerAccessor.GetReferenceManager().TryGetTeleport(val, out refOptionalTeleport))
            {
                return true;
            }

            string right = GetValidLocationName(val);
            foreach (RefOptionalTeleport refOptionalTeleport2 in ReferenceManagerAccessor.GetReferenceManager().Optionals.Teleports.Values)
            {
                if (GetValidLocationName(ReferenceManagerAccessor.GetReferenceManager().GetLocationName(refOptionalTeleport2)) == right)
                {
                    refOptionalTeleport = refOptionalTeleport2;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The suffix is cut only when the marker character is found past position 0, the input
        /// ends with "(Temple", and the text between the marker and the last character parses as an
        /// integer. In that case the part before the marker is returned trimmed; in every other
        /// case the input comes back unchanged.
        /// </summary>
        private static string FormatLocationName(string input)
        {
            int startIndex = input.IndexOf((char)IntDecoder.Decode(70));
            int num = input.EndsWith("(Temple", (StringComparison)IntDecoder.Decode(11))
                ? input.Length - 1
                : -1;
            if (startIndex <= 0)
            {
                return input;
            }
            if (num <= startIndex)
            {
                return input;
            }
            if (!int.TryParse(input.Substring(startIndex + 1, num - startIndex - 1), (NumberStyles)IntDecoder.Decode(13), CultureInfo.InvariantCulture, out _))
            {
                return input;
            }
            return input.Substring(0, startIndex).Trim();
        }

        /// <summary>
        /// A null name becomes empty. The three tags are removed wherever they occur, with ordinal,
        /// case-sensitive matching, and the text is trimmed on both sides, so " Town (Vip) "
        /// becomes "Town".
        /// </summary>
        private static string GetValidLocationName(string? name)
        {
            string? text = name;
            if (name == null)
            {
                text = string.Empty;
            }
            return text!.Trim().Replace("(Premium)", string.Empty).Replace("(Vip)", string.Empty).Replace("(PvPE)", string.Empty).Trim();
        }
    }
}
