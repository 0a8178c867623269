/*
 * Exposes static calls for scripts to start and stop the kernel bot, store training-area,
 * training-script and server-profile settings, and use return scrolls. Most setters write
 * PlayerConfig keys, log the change, then fire "OnSetTrainingArea" so listeners re-read the stored
 * area. Only the SetTrainingPosition overload with a Z value and SetTrainingArea(Area) also call
 * ResetPathfinderState, which reaches into another loaded assembly by reflection. Getters fall
 * back to fixed defaults when the bot, botbase or stored value is absent.
 */
using System;
using System.Linq;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Objects;

namespace vBot.Scripting.API
{
    public static class Bot
    {
        public static bool IsRunning
        {
            // A null Kernel.Bot reads as not running instead of throwing.
            get { return Kernel.Bot?.Running ?? false; }
        }

        public static void Start()
        {
            Kernel.Bot?.Start();
        }

        public static void Stop()
        {
            Kernel.Bot?.Stop();
        }

        public static string CurrentBotbase
        {
            // Returns "None" when there is no bot or it has no botbase.
            get { return Kernel.Bot?.Botbase?.Name ?? "None"; }
        }

        public static void SetTrainingPosition(float x, float y, float z, ushort regionId)
        {
            // Stores the coordinates exactly as given and leaves the stored radius unchanged.
            PlayerConfig.Set("vBot.Area.Region", regionId);
            PlayerConfig.Set("vBot.Area.X", x);
            PlayerConfig.Set("vBot.Area.Y", y);
            PlayerConfig.Set("vBot.Area.Z", z);

            Log.Info(
                $"Training position set directly (Region: {regionId}, X: {x:F1}, Y: {y:F1}, Z: {z:F1})"
            );
            // The event fires only after all four keys are written, so handlers read a complete
            // position. The reflective reset runs after the event.
            EventManager.FireEvent("OnSetTrainingArea");
            ResetPathfinderState();
        }

        public static void SetTrainingArea(Area area)
        {
            PlayerConfig.Set("vBot.Area.Region", area.Position.Region.Id);
            PlayerConfig.Set("vBot.Area.X", area.Position.XOffset);
            PlayerConfig.Set("vBot.Area.Y", area.Position.YOffset);
            PlayerConfig.Set("vBot.Area.Z", area.Position.ZOffset);
            // Unlike the position-only setters, this overload also overwrites the stored radius
            // with the area's radius.
            PlayerConfig.Set("vBot.Area.Radius", area.Radius);

            Log.Info(
                $"Training area injected from memory (Region: {area.Position.Region.Id}, X: {area.Position.XOffset:F1}, Y: {area.Position.YOffset:F1}, Radius: {area.Radius})"
            );
            EventManager.FireEvent("OnSetTrainingArea");
            ResetPathfinderState();
        }

        /// <summary>
        /// Searches loaded assemblies for one named "vBot.Default" and invokes the public static
        /// parameterless ResetTownScriptFlag on its LoopBundle type. A missing assembly, type or
        /// method ends in a no-op through the null checks. Any exception, including one thrown
        /// inside the invoked method, is swallowed, so the caller's config writes still stand.
        /// </summary>
        private static void ResetPathfinderState()
        {
            try
            {
                var assembly = AppDomain
                    .CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => a.GetName().Name == "vBot.Default");
                if (assembly != null)
                {
                    var loopBundleType = assembly.GetType("vBot.Default.Bundle.Loop.LoopBundle");
                    loopBundleType
                        ?.GetMethod(
                            "ResetTownScriptFlag",
                            System.Reflection.BindingFlags.Public
                                | System.Reflection.BindingFlags.Static
                        )
                        ?.Invoke(null, null);
                }
            }
            catch { }
        }

        public static void SetTrainingPosition(float x, float y)
        {
            // The region comes from the two-argument Position unless the player stands in a
            // dungeon region. In that case the player's current region is passed, so the offsets
            // are stored against that dungeon. Unlike the Z overload, this path does not reset the
            // pathfinder state.
            var pos = new Position(x, y);

            var player = Game.Player;
            if (player != null && player.Movement.Source.Region.IsDungeon)
            {
                pos = new Position(x, y, player.Movement.Source.Region);
            }

            PlayerConfig.Set("vBot.Area.Region", pos.Region.Id);
            PlayerConfig.Set("vBot.Area.X", pos.XOffset);
            PlayerConfig.Set("vBot.Area.Y", pos.YOffset);
            // Only 2D input is given, so Z is stored as 0.
            PlayerConfig.Set("vBot.Area.Z", 0f);

            Log.Info($"Training position set to ({x:F1}, {y:F1})");
            EventManager.FireEvent("OnSetTrainingArea");
        }

        public static void SetTrainingPositionHere()
        {
            var player = Game.Player;
            // With no player, nothing is stored and no event fires.
            if (player == null)
                return;

            var pos = player.Movement.Source;

            PlayerConfig.Set("vBot.Area.X", pos.XOffset);
            PlayerConfig.Set("vBot.Area.Y", pos.YOffset);
            PlayerConfig.Set("vBot.Area.Z", pos.ZOffset);
            PlayerConfig.Set("vBot.Area.Region", pos.Region.Id);

            Log.Info(
                $"Training position set to current location (Region: {pos.Region.Id}, X: {pos.XOffset:F1}, Y: {pos.YOffset:F1})"
            );
            EventManager.FireEvent("OnSetTrainingArea");
        }

        public static void SetTrainingRadius(int radius)
        {
            PlayerConfig.Set("vBot.Area.Radius", radius);
            Log.Info($"Training radius set to {radius}");
            EventManager.FireEvent("OnSetTrainingArea");
        }

        public static int TrainingRadius
        {
            // Defaults to 35 when nothing is stored. SetTrainingRadius stores any int without
            // clamping.
            get { return PlayerConfig.Get("vBot.Area.Radius", 35); }
        }

        public static void SetTrainingScript(string scriptFileName)
        {
            // A null or empty name is ignored and the previous script is kept. Neither this setter
            // nor the index setter fires an event.
            if (string.IsNullOrEmpty(scriptFileName))
                return;

            PlayerConfig.Set("vBot.Training.AreaScript", scriptFileName);
            Log.Info($"Training script set to: " + scriptFileName);
        }

        public static string TrainingScript
        {
            get { return PlayerConfig.Get("vBot.Training.AreaScript", string.Empty); }
        }

        public static void SetTrainingArea(int index)
        {
            PlayerConfig.Set("vBot.Training.Index", index);
            Log.Info($"Training area set to index {index}");
        }

        public static int TrainingAreaIndex
        {
            get { return PlayerConfig.Get("vBot.Training.Index", 0); }
        }

        public static string CurrentProfile
        {
            get
            {
                try
                {
                    // Any exception while reading the active config yields an empty string.
                    return Kernel.ActiveServerConfig?.Name ?? string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public static System.Collections.Generic.List<string> GetProfiles()
        {
            try
            {
                var names = ServerConfigManager.ConfigNames;
                // Returns a new list, so callers can modify it freely. A null name set or any
                // exception gives an empty list.
                return names != null
                    ? new System.Collections.Generic.List<string>(names)
                    : new System.Collections.Generic.List<string>();
            }
            catch
            {
                return new System.Collections.Generic.List<string>();
            }
        }

        public static bool SetProfile(string profileName)
        {
            if (string.IsNullOrEmpty(profileName))
                return false;

            try
            {
                // The Exists check comes first so an unknown name is logged. A null result from
                // Get returns false without a log entry.
                if (!ServerConfigManager.Exists(profileName))
                {
                    Log.Warn("Server config not found: " + profileName);
                    return false;
                }

                var config = ServerConfigManager.Get(profileName);
                if (config == null)
                    return false;

                // The active config is switched before the settings are saved. If Save throws, the
                // switch has already happened but the method logs an error and returns false.
                Kernel.ActiveServerConfig = config;
                AppSettingsManager.LastSelectedServerConfig = config.Name;
                AppSettingsManager.Save();

                Log.Info("Server config switched to: " + profileName);
                return true;
            }
            catch (System.Exception ex)
            {
                Log.Error("Failed to switch server config: " + ex.Message);
                return false;
            }
        }

        public static void ReverseReturn()
        {
            var player = Game.Player;
            if (player == null)
                return;

            var pos = player.Movement.Source;

            // The current spot and the Active flag are stored before the scroll is used, so they
            // are already set when the player arrives in town. Acting on them is left to whatever
            // reads these keys.
            PlayerConfig.Set("vBot.ReverseReturn.X", pos.XOffset);
            PlayerConfig.Set("vBot.ReverseReturn.Y", pos.YOffset);
            PlayerConfig.Set("vBot.ReverseReturn.Region", pos.Region.Id);
            PlayerConfig.Set("vBot.ReverseReturn.Active", true);

            player.UseReturnScroll();
            Log.Info("Reverse return initiated - will walk back after returning to town");
        }

        public static void Recall()
        {
            var player = Game.Player;
            if (player == null)
                return;

            // Uses the same scroll as ReverseReturn but records no position.
            player.UseReturnScroll();
        }
    }
}
