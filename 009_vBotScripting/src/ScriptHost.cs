/*
 * Connects core bot events to the script engine. Initialize runs once: it starts the engine on the
 * "Custom Plugins" folder under the base path, sets up the monster data and subscribes to core
 * events. Events reach scripts by two routes. Named subscriptions rename specific core events
 * through small forwarding methods, and a catch-all hook sends every event to OnVBotEventFired.
 * That method reshapes the arguments of chat, unique, pickup, spawn, despawn and pet-termination
 * events into the signatures scripts subscribe with, and forwards anything else unchanged. The
 * remaining methods load, reload or unload every script through ScriptEngine.Instance.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using vBot.Scripting.API;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Objects.Spawn;
using vBot.Core.Client.ReferenceObjects;

namespace vBot.Scripting
{
    /// <summary>
    /// Static host that bridges vBot events to the script engine
    /// </summary>
    public static class ScriptHost
    {
        private static readonly object _memoryLogFileLock = new();
        /// <summary>
        /// Set only after every Initialize step has returned. Later calls see it and return early
        /// without subscribing again.
        /// </summary>
        private static bool _initialized;
        
        public static void Initialize()
        {
            LogHostMemory("ScriptHost.Initialize:Start", forceGc: false);
            if (_initialized)
            {
                LogHostMemory("ScriptHost.Initialize:AlreadyInitialized", forceGc: false);
                return;
            }
            
            // Auto-detect scripts and plugins directories
            var basePath = Kernel.BasePath;
            // The engine is given the "Custom Plugins" folder under Kernel.BasePath.
            var scriptsPath = Path.Combine(basePath, "Custom Plugins");
            
            // Initialize script engine with detected paths
            ScriptEngine.Instance.Initialize(scriptsPath);
            LogHostMemory("ScriptHost.Initialize:AfterEngineInitialize", forceGc: false);
            
            // Initialize monster database
            Monsters.Initialize();
            
            // Subscribe to relevant events
            SubscribeToEvents();
            LogHostMemory("ScriptHost.Initialize:AfterSubscribe", forceGc: false);
            
            _initialized = true;
            
            Core.Log.Debug("[ScriptHost] Initialized");
            LogHostMemory("ScriptHost.Initialize:End", forceGc: true);
        }
        
        /// <summary>
        /// Because this is async void, callers get control back at the first await and cannot wait
        /// for loading to finish. Errors are caught and logged here because no caller can observe
        /// them.
        /// </summary>
        public static async void LoadAllScripts()
        {
            LogHostMemory("ScriptHost.LoadAllScripts:Start", forceGc: false);
            try
            {
                await ScriptEngine.Instance.LoadAllScriptsAsync();
                LogHostMemory("ScriptHost.LoadAllScripts:End", forceGc: true);
            }
            catch (Exception ex)
            {
                Core.Log.Debug($"[ScriptHost] LoadAllScripts failed: {ex.Message}");
                LogHostMemory("ScriptHost.LoadAllScripts:Failed", forceGc: false);
            }
        }

        public static void LogHostMemory(string phase, bool forceGc)
        {
        }

        private static void AppendBuildMemoryLog(string fileName, string line)
        {
        }
        
        /// <summary>
        /// The EventFired hook receives every core event. The named subscriptions below map
        /// particular core names to differently named script events, e.g. OnStartBot to OnBotStart.
        /// </summary>
        private static void SubscribeToEvents()
        {
            // Subscribe to vBot events and forward to scripts
            // Using EventManager.SubscribeEvent for plugin framework events
            
            // Generic event hook for forwarding all events to scripts
            EventManager.EventFired += OnVBotEventFired;
            
            // Subscribe to core bot events
            EventManager.SubscribeEvent("OnLoadCharacter", (Action)OnJoinedGame);
            EventManager.SubscribeEvent("OnStartBot", (Action)OnBotStart);
            EventManager.SubscribeEvent("OnStopBot", (Action)OnBotStop);
            EventManager.SubscribeEvent("OnAgentServerConnected", (Action)OnConnected);
            EventManager.SubscribeEvent("OnAgentServerDisconnected", (Action)OnDisconnected);
            EventManager.SubscribeEvent("OnTeleportComplete", (Action)OnTeleported);
            // The team value arrives as a byte and is forwarded unchanged.
            EventManager.SubscribeEvent("OnCTFTeamAssigned", (Action<byte>)OnCTFTeamAssigned);
            
            // Both of these core names lead to the script OnDeath event.
            EventManager.SubscribeEvent("OnPlayerDeath", (Action)OnDeath);
            EventManager.SubscribeEvent("OnPlayerDied", (Action)OnDeath);
            EventManager.SubscribeEvent("OnResurrect", (Action)OnRespawn);

            // Subscribe to manager commands
            Core.Components.Manager.ManagerIntegration.CommandReceived += OnManagerCommandReceived;
        }

        /// <summary>
        /// The command string is passed on as the only argument of OnManagerCommand.
        /// </summary>
        private static void OnManagerCommandReceived(object sender, string command)
        {
            ScriptEngine.Instance.FireEvent("OnManagerCommand", command);
        }

        /// <summary>
        /// Dispatches by name in a fixed order. Each special case reshapes the core arguments into
        /// the signature of the matching script event and returns. Any name not handled is
        /// forwarded at the end with its argument array unchanged. Names are compared
        /// case-insensitively, but the forwarded names keep their incoming casing.
        /// </summary>
        private static void OnVBotEventFired(string eventName, object[] args)
        {
            if (string.Equals(eventName, "OnChatMessage", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(eventName, "OnChatMessageReceived", StringComparison.OrdinalIgnoreCase))
            {
                int type;
                string characterName;
                string message;

                // OnChatMessageReceived carries (sender, message, type). For example, ("Archer1",
                // "hi", "party") becomes type 4, sender Archer1, message hi. Missing entries
                // default to empty text and type 0.
                if (string.Equals(eventName, "OnChatMessageReceived", StringComparison.OrdinalIgnoreCase))
                {
                    characterName = args != null && args.Length > 0 ? args[0]?.ToString() ?? string.Empty : string.Empty;
                    message = args != null && args.Length > 1 ? args[1]?.ToString() ?? string.Empty : string.Empty;
                    type = args != null && args.Length > 2 ? CoerceChatType(args[2]) : 0;
                }
                else
                {
                    (type, characterName, message) = AdaptChatMessageArgs(args);
                }

                // Both source names reach scripts as OnChatMessage with (int type, string sender,
                // string message), the shape its typed case expects.
                ScriptEngine.Instance.FireEvent("OnChatMessage", type, characterName, message);
                return;
            }

            if (string.Equals(eventName, "OnLevelUp", StringComparison.OrdinalIgnoreCase))
            {
                // Any payload is dropped, because the script event takes no parameters.
                ScriptEngine.Instance.FireEvent("OnLevelUp");
                return;
            }

            if (string.Equals(eventName, "OnUniqueSpawn", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(eventName, "OnUniqueKilled", StringComparison.OrdinalIgnoreCase))
            {
                var uniqueName = args != null && args.Length > 0 ? args[0]?.ToString() ?? string.Empty : string.Empty;
                // HP is taken only when args[1] is a boxed int. Any other type, such as a long,
                // gives 0.
                var uniqueHp = args != null && args.Length > 1 && args[1] is int hp ? hp : 0;
                ScriptEngine.Instance.FireEvent(eventName, uniqueName, uniqueHp);
                return;
            }

            if (string.Equals(eventName, "OnPickupItem", StringComparison.OrdinalIgnoreCase))
            {
                // Two payload shapes are accepted: an InventoryItem, or loose (name, amount, rare)
                // values. When neither fits, nothing is fired, but the event is still consumed by
                // the return below.
                var inventoryItem = args != null && args.Length > 0 ? args[0] as vBot.Core.Objects.InventoryItem : null;
                if (inventoryItem != null)
                {
                    // Prefers GetRealName(true), then the overload with no argument, then "Item"
                    // when there is no record.
                    var itemName = inventoryItem.Record?.GetRealName(true) ?? inventoryItem.Record?.GetRealName() ?? "Item";
                    ScriptEngine.Instance.FireEvent(
                        "OnItemPickup",
                        itemName,
                        (int)inventoryItem.Amount,
                        IsRareOrBlueItem(inventoryItem));
                }
                else if (args != null && args.Length >= 2)
                {
                    var itemName = args[0]?.ToString() ?? "Item";
                    // Only int, uint, short and byte amounts are read. Any other type, including a
                    // long or a numeric string, counts as 0.
                    var amount = args[1] switch
                    {
                        int i => i,
                        uint u => (int)u,
                        short s => s,
                        byte b => b,
                        _ => 0
                    };
                    // The item counts as rare only when a third argument exists and is boolean
                    // true.
                    var isRare = args.Length >= 3 && args[2] is bool rare && rare;
                    ScriptEngine.Instance.FireEvent("OnItemPickup", itemName, amount, isRare);
                }

                return;
            }

            if (string.Equals(eventName, "OnPickupGold", StringComparison.OrdinalIgnoreCase))
            {
                var amount = 0;
                if (args != null && args.Length > 0)
                {
                    // Numbers are narrowed to int, and ulong is truncated explicitly, e.g.
                    // 4294967296 becomes 0. Anything else is parsed from its text: "1500" gives
                    // 1500, and unparsable text or null gives 0.
                    amount = args[0] switch
                    {
                        int i => i,
                        uint u => (int)u,
                        long l => (int)l,
                        ulong ul => unchecked((int)ul),
                        _ => int.TryParse(args[0]?.ToString(), out var parsedGold) ? parsedGold : 0
                    };
                }

                ScriptEngine.Instance.FireEvent("OnGoldPickup", amount);
                return;
            }

            // A spawn event whose payload is not the expected entity type is not consumed here; it
            // falls through to the later checks and is then forwarded raw.
            if (TryHandleEntitySpawn(eventName, args))
            {
                return;
            }

            if (string.Equals(eventName, "OnDespawnEntity", StringComparison.OrdinalIgnoreCase))
            {
                // Only the unique id is passed on. A despawn without a SpawnedEntity payload is
                // dropped.
                if (args != null &&
                    args.Length > 0 &&
                    args[0] is SpawnedEntity entity)
                {
                    ScriptEngine.Instance.FireEvent("OnEntityDespawn", entity.UniqueId);
                }

                return;
            }

            if (TryHandlePetDied(eventName, args))
            {
                return;
            }

            // Fallback: the core event name and the argument array are passed on as they are.
            ScriptEngine.Instance.FireEvent(eventName, args);
        }

        /// <summary>
        /// Turns each entity into the five-value OnEntitySpawn shape (id, name, kind, job, job
        /// suit). Kind is 0 for players, 1 for NPCs, 2 for monsters and 3 for items; job and suit
        /// are filled in only for players. Returns false when args is empty or the payload type
        /// does not match the name, so the caller keeps checking.
        /// </summary>
        private static bool TryHandleEntitySpawn(string eventName, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return false;
            }

            if (string.Equals(eventName, "OnSpawnPlayer", StringComparison.OrdinalIgnoreCase) &&
                args[0] is SpawnedPlayer spawnedPlayer)
            {
                ScriptEngine.Instance.FireEvent(
                    "OnEntitySpawn",
                    spawnedPlayer.UniqueId,
                    spawnedPlayer.Name ?? string.Empty,
                    0,
                    MapJobType(spawnedPlayer.JobType),
                    spawnedPlayer.WearsJobSuite);
                return true;
            }

            if (string.Equals(eventName, "OnSpawnNpc", StringComparison.OrdinalIgnoreCase) &&
                args[0] is SpawnedNpcNpc spawnedNpc)
            {
                // NPC, monster and item names come from their record and are empty when there is
                // none.
                var name = spawnedNpc.Record?.GetRealName() ?? string.Empty;
                ScriptEngine.Instance.FireEvent("OnEntitySpawn", spawnedNpc.UniqueId, name, 1, 0, false);
                return true;
            }

            if (string.Equals(eventName, "OnSpawnMonster", StringComparison.OrdinalIgnoreCase) &&
                args[0] is SpawnedMonster spawnedMonster)
            {
                var name = spawnedMonster.Record?.GetRealName() ?? string.Empty;
                ScriptEngine.Instance.FireEvent("OnEntitySpawn", spawnedMonster.UniqueId, name, 2, 0, false);
                return true;
            }

            if (string.Equals(eventName, "OnSpawnItem", StringComparison.OrdinalIgnoreCase) &&
                args[0] is SpawnedItem spawnedItem)
            {
                // Items prefer GetRealName(true), the same way pickups do.
                var name = spawnedItem.Record?.GetRealName(true) ?? spawnedItem.Record?.GetRealName() ?? string.Empty;
                ScriptEngine.Instance.FireEvent("OnEntitySpawn", spawnedItem.UniqueId, name, 3, 0, false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// An item without a record counts as not rare.
        /// </summary>
        private static bool IsRareOrBlueItem(vBot.Core.Objects.InventoryItem item)
        {
            // Relies on the rarity enum order, so the first rare class (B) and anything above it count.
            return item.Record != null && item.Record.Rarity >= ObjectRarity.ClassB;
        }

        /// <summary>
        /// Job codes sent to scripts: 1 trader, 2 hunter, 3 thief, and 0 for any other value.
        /// </summary>
        private static int MapJobType(vBot.Core.Objects.JobType jobType)
        {
            return jobType switch
            {
                vBot.Core.Objects.JobType.Trader => 1,
                vBot.Core.Objects.JobType.Hunter => 2,
                vBot.Core.Objects.JobType.Thief => 3,
                _ => 0
            };
        }

        /// <summary>
        /// Maps terminate events to the pet kind given to scripts, and returns false for names
        /// outside the table. OnTerminateCos takes the kind from the runtime class name of its
        /// payload. From that event only Growth and the generic Cos result are fired; other kinds
        /// are consumed silently. For example, a payload class named Transport maps to Vehicle and
        /// fires nothing.
        /// </summary>
        private static bool TryHandlePetDied(string eventName, object[] args)
        {
            var mappedType = eventName switch
            {
                "OnTerminateFellow" => "Fellow",
                "OnTerminateAbilityPet" => "Ability",
                "OnTerminateVehicle" => "Vehicle",
                "OnTerminateJobTransport" => "JobTransport",
                "OnTerminateCos" => args != null && args.Length > 0
                    ? NormalizePetType(args[0]?.GetType().Name)
                    : "Cos",
                _ => null
            };

            if (mappedType == null)
            {
                return false;
            }

            if (eventName == "OnTerminateCos" && mappedType != "Growth" && mappedType != "Cos")
            {
                return true;
            }

            ScriptEngine.Instance.FireEvent("OnPetDied", mappedType);
            return true;
        }

        /// <summary>
        /// Unlisted class names fall to "Cos", and so does the null name produced by a null
        /// payload.
        /// </summary>
        private static string NormalizePetType(string typeName)
        {
            return typeName switch
            {
                "Growth" => "Growth",
                "Fellow" => "Fellow",
                "AbilityPet" => "Ability",
                "Transport" => "Vehicle",
                "JobTransport" => "JobTransport",
                _ => "Cos"
            };
        }

        /// <summary>
        /// Reads the core OnChatMessage layouts by length. Three or more arguments are (type,
        /// sender, message), with extras ignored. Two are (sender, message) with type 0. One is the
        /// message alone.
        /// </summary>
        private static (int Type, string CharacterName, string Message) AdaptChatMessageArgs(object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return (0, string.Empty, string.Empty);
            }

            if (args.Length >= 3)
            {
                var type = CoerceChatType(args[0]);
                var character = args[1]?.ToString() ?? string.Empty;
                var message = args[2]?.ToString() ?? string.Empty;
                return (type, character, message);
            }

            if (args.Length == 2)
            {
                var character = args[0]?.ToString() ?? string.Empty;
                var message = args[1]?.ToString() ?? string.Empty;
                return (0, character, message);
            }

            return (0, string.Empty, args[0]?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// Boxed int, short and byte convert directly. Anything else goes through its trimmed text,
        /// which is first parsed as a number (" 4 " gives 4) and then matched case-insensitively
        /// against channel names ("Whisper" gives 2). An enum value is matched by its member name.
        /// Unknown or blank text gives 0.
        /// </summary>
        private static int CoerceChatType(object raw)
        {
            if (raw == null)
            {
                return 0;
            }

            if (raw is int i)
            {
                return i;
            }

            if (raw is short s)
            {
                return s;
            }

            if (raw is byte b)
            {
                return b;
            }

            var text = raw.ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            text = text.Trim();
            if (int.TryParse(text, out var parsed))
            {
                return parsed;
            }

            return text.ToLowerInvariant() switch
            {
                "all" or "general" => 1,
                "private" or "whisper" => 2,
                "party" => 4,
                "guild" => 5,
                "global" => 6,
                "notice" => 7,
                "stall" => 9,
                "union" => 11,
                "academy" => 16,
                _ => 0
            };
        }

        /// <summary>
        /// These forwarders give SubscribeToEvents typed delegates and rename each core event to
        /// its script name, e.g. OnLoadCharacter arrives here and leaves as OnJoinedGame.
        /// </summary>
        private static void OnJoinedGame()
        {
            ScriptEngine.Instance.FireEvent("OnJoinedGame");
        }
        
        private static void OnBotStart()
        {
            ScriptEngine.Instance.FireEvent("OnBotStart");
        }
        
        private static void OnBotStop()
        {
            ScriptEngine.Instance.FireEvent("OnBotStop");
        }
        
        private static void OnConnected()
        {
            ScriptEngine.Instance.FireEvent("OnConnected");
        }
        
        private static void OnDisconnected()
        {
            ScriptEngine.Instance.FireEvent("OnDisconnected");
        }
        
        private static void OnTeleported()
        {
            ScriptEngine.Instance.FireEvent("OnTeleported");
        }
        
        private static void OnDeath()
        {
            ScriptEngine.Instance.FireEvent("OnDeath");
        }
        
        private static void OnRespawn()
        {
            ScriptEngine.Instance.FireEvent("OnRespawn");
        }

        /// <summary>
        /// The team is forwarded as a boxed byte.
        /// </summary>
        private static void OnCTFTeamAssigned(byte team)
        {
            ScriptEngine.Instance.FireEvent("OnCTFTeamAssigned", team);
        }
        
        /// <summary>
        /// Reloads run one after another; a failing script is logged and the loop moves on. Because
        /// this is async void, callers cannot await its completion.
        /// </summary>
        public static async void ReloadAllScripts()
        {
            var scripts = ScriptEngine.Instance.GetLoadedScripts();
            foreach (var script in scripts)
            {
                try
                {
                    await ScriptEngine.Instance.ReloadScriptAsync(script.FileName);
                }
                catch (Exception ex)
                {
                    Core.Log.Debug($"[ScriptHost] ReloadAllScripts failed for {script.FileName}: {ex.Message}");
                }
            }
        }
        
        /// <summary>
        /// Exceptions from UnloadScript are not caught here. The first one propagates and leaves
        /// the later scripts loaded.
        /// </summary>
        public static void UnloadAllScripts()
        {
            var scripts = ScriptEngine.Instance.GetLoadedScripts();
            foreach (var script in scripts)
            {
                ScriptEngine.Instance.UnloadScript(script.FileName);
            }
        }
    }
}
