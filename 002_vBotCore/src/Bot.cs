/*
 * Runs one bot instance. Start creates a fresh cancellation source and launches Worker in the
 * background. Worker runs the Lua and event start hooks and starts the botbase, then every 100 ms,
 * while connected and not paused, calls the botbase's Update and fires the inventory events. Stop
 * cancels that source, runs the stop hooks, disposes the botbase and halts the player's movement.
 * The volatile flags are shared between the worker task and the callers of Start and Stop, and
 * SetBotbase must supply a botbase before Start does anything.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using vBot.Core.Objects;
using vBot.Core.Network.Handler.Agent.Action;
using vBot.Core.AgentManager;
using vBot.Core.Utils;
using vBot.Core.Plugins;
using vBot.Core.Lua;
using vBot.Core.Security;
using vBot.Core.Extensions;

namespace vBot.Core
{
    public class Bot
    {
        /// <summary>
        /// Set by Start and cleared by Stop, by Worker when it fails, or in Worker's finally block.
        /// </summary>
        public volatile bool Running;
        public volatile bool IsAutowalking;
        /// <summary>
        /// While paused, the worker loop stays alive but skips Update and the inventory events.
        /// </summary>
        public volatile bool Paused;

        /// <summary>
        /// Replaced on every Start. Worker compares it with its own source to tell whether a newer
        /// Start has taken over.
        /// </summary>
        public CancellationTokenSource? TokenSource;

        public IBotbase? Botbase { get; private set; }

        /// <summary>A run of the bot, as a botbase keeps it.</summary>
        public sealed class Session
        {
        }

        /// <summary>The character's talk with NPCs.</summary>
        public static Components.NpcDialog Dialog { get; } = new Components.NpcDialog();

        /// <summary>The current reference data.</summary>
        public static Client.ReferenceManager ReferenceManager => Game.ReferenceManager;

        /// <summary>The characters in game (this session's one); null outside the game.</summary>
        public static IReadOnlyList<Player>? Characters => Game.Player == null ? null : new[] { Game.Player };

        /// <summary>Hands the chat lines to the handler, registered under the name (again: replaced).</summary>
        public static void RegisterPrivateHandler(string name, Action<string, string, ChatType> handler)
        {
            ChatManager.Unsubscribe(name, handler);
            ChatManager.Subscribe(name, handler);
        }

        public void SetBotbase(IBotbase botBase)
        {
            Botbase = botBase;
            // Switches only the Lua container. A worker that is already running keeps going.
            Lua.Globals.Invoke("Container.Switch", botBase);
        }

        public void Start()
        {
            // Start does nothing while the bot is running or when no botbase is set.
            if (Running || Botbase == null)
            {
                return;
            }

            Logger.Debug(LogCategory.BotInstance, Strings.Starting_bot_instance___);

            Paused = false;
            var tokenSource = TokenSource = new CancellationTokenSource();
            // Running is set here, before Worker begins, so a second Start sees the bot as running.
            Running = true;
            // The task is discarded, so Worker handles its own exceptions. The token only stops a
            // launch that was cancelled before the task was scheduled, and after that the loop
            // checks cancellation itself.
            _ = Task.Run(async () => await Worker(tokenSource), tokenSource.Token);
        }

        public void Stop()
        {
            // These three calls run even when the bot isn't running. Each failure is swallowed, so
            // the rest of Stop still runs.
            try { Globals.Disconnect(false); } catch { }
            try { Globals.CloseBot(); } catch { }
            try { ToolManager.Clear(); } catch { }

            if (Botbase == null || !Running) return;
            if (TokenSource != null && !TokenSource.IsCancellationRequested)
            {
                // Cancelling ends Worker's loop at its next check, which can be up to 100 ms
                // later.
                TokenSource.Cancel();
            }

            try { Lua.Globals.Invoke("Container.OnClosing"); } catch { }
            try { Event.EventManager.FireEvent("OnStopBot"); } catch { }
            Logger.Debug(LogCategory.BotInstance, Strings.Stopping_bot_instance___);

            Chat.Flush(null);

            Running = false;
            Paused = false;

            try { Botbase.Dispose(); } catch { }

            try
            {
                var player = GameData.GetCurrentPlayer();
                if (player != null)
                {
                    // Stops the character at its destination if it is moving toward one, and
                    // otherwise at the source tile.
                    var position = player.Movement.Moving && player.Movement.HasDestination ? player.Movement.Destination : player.Movement.Source;
                    GameData.StopMovement(player, position, false, true);
                }
            }
            catch { }

            MainForm.Fusker.SetText(Strings.Idle);

        }

        private async Task Worker(CancellationTokenSource tokenSource)
        {
            try
            {
                Running = true;

                try
                {
                    Lua.Globals.Invoke("Container.OnStart");
                }
                catch (Exception ex)
                {
                    StartupLogger.Error(Strings.Lua_failed_at_OnStart__ + ex.Format());
                }
                try { Event.EventManager.FireEvent("OnStartBot"); } catch { }

                try
                {
                    // If the botbase fails to start, the error is logged and the loop below still
                    // runs.
                    Botbase?.Worker();
                }
                catch (Exception ex)
                {
                    StartupLogger.Error(Strings.Container_botbase_failed_to_start__ + ex.Format());
                }

                while (!tokenSource.IsCancellationRequested)
                {
                    // When disconnected or paused, the loop only waits 100 ms and checks again,
                    // without calling Update.
                    if (!Globals.IsConnected || Paused)
                    {
                        await Task.Delay(100);
                        continue;
                    }

                    Botbase?.Update();
                    // The inventory's tick handlers: the stack merges selling armed, and resupply
                    // while the character stands on the botbase's area.
                    Event.EventManager.FireEvent("vBot.Inventory.StartBuyback");
                    Event.EventManager.FireEvent("vBot.Inventory.ResupplyItems");
                    await Task.Delay(100);
                }

            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                StartupLogger.Error(Strings.Bot_worker_stopped__ + ex.Format());
                // Stop returns early once Running is false, so the stop hooks are called here
                // instead.
                Running = false;

                try { Lua.Globals.Invoke("Container.OnStop"); } catch { }
                try { Event.EventManager.FireEvent("OnStopBot"); } catch { }
            }
            finally
            {
                // Whatever way the worker exits, Running ends up false, unless a later Start
                // already runs the next worker.
                if (Running && TokenSource == tokenSource)
                {
                    Running = false;
                }

            }

        }
    }
}
