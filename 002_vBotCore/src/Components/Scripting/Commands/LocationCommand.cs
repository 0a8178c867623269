/*
 * Script command that maps a keyword argument to one of several lookups on the player and passes
 * the object it finds to a follow routine. With no argument, it falls back to the
 * JobTransportLookup result, then the PetAccess result, and logs an error if neither exists. Any
 * other keyword is logged as invalid and returns false.
 */
using vBot.Core.Objects.Cos;

namespace vBot.Core.Components.Scripting.Commands
{
    class LocationCommand : IScriptCommand
    {
        public string Name => "follow";
        public string Description => "Follows player";
        public bool IsBusy { get; private set; }
        public Dictionary<string, string> Arguments => new()
        {
            { "npcCode", "npc code" }
        };

        /// <summary>
        /// The argument is lower-cased (ToLowerInvariant), then the == comparisons below
        /// match exact, case-sensitive strings.
        /// </summary>
        public bool Execute(string[] arguments = null)
        {
            try
            {
                IsBusy = true;

                // A null npcCode means no argument was given and is handled by the fallback branch
                // further down.
                var npcCode = arguments != null && arguments.Length != 0 ? arguments[0].ToLowerInvariant() : null;

                if (npcCode == StringTable.Get(118627))
                {
                    return Follow(JobTransportLookup.Get(PlayerAccess.Get()), StringTable.Get(118707));
                }

                if (npcCode == StringTable.Get(118633))
                {
                    return Follow(PetAccess.Get(PlayerAccess.Get()), StringTable.Get(118633));
                }

                if (npcCode == StringTable.Get(118641))
                {
                    return Follow(FellowLookup.Get(PlayerAccess.Get()), StringTable.Get(118661));
                }

                if (npcCode == StringTable.Get(118648))
                {
                    return Follow(AbilityResolver.Get(PlayerAccess.Get()), StringTable.Get(118664));
                }

                if (npcCode == StringTable.Get(118609))
                {
                    return Follow(GrowthLookup.Get(PlayerAccess.Get()), StringTable.Get(118763));
                }

                // The fallback order is fixed: the JobTransportLookup object is preferred over the
                // PetAccess object when both exist.
                if (npcCode is null)
                {
                    if (JobTransportLookup.Get(PlayerAccess.Get()) != null)
                    {
                        return Follow(JobTransportLookup.Get(PlayerAccess.Get()), StringTable.Get(118707));
                    }

                    if (PetAccess.Get(PlayerAccess.Get()) != null)
                    {
                        return Follow(PetAccess.Get(PlayerAccess.Get()), StringTable.Get(118633));
                    }

                    Logger3.Error(StringTable.Get(118782));

                    return false;
                }

                Logger3.Error("[ERROR] Invalid NPC code [" + npcCode + "] specified. Aborting command...");

                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private static bool Follow(Cos followed, string scriptCodeName)
        {
            // A missing target is logged as an error, but this branch returns true.
            if (followed is null)
            {
                Logger3.Error("[ERROR] Failed to follow. Player with script code name [" + scriptCodeName + "] not found.");

                return true;
            }

            Logger.Log(LogCategory.Script, "[FOLLOWING " + scriptCodeName + "]");

            // The Holder332.Follow result is returned only after the pause that follows it.
            var result = Holder332.Follow(followed);

            Throttle.Sleep(ConstantCodec.GetInt(142));

            return result;
        }

        public void Stop()
        {
            IsBusy = false;
        }
    }
}
