/*
 * Buys one item from an NPC shop for a script and blocks until the purchase is confirmed or a time
 * limit passes. Execute checks the argument count and marks the command busy through CommandState.
 * It then starts the purchase with NPCShop.Buy and polls NPCShop.IsPurchaseConfirmed. The busy
 * mark is cleared again on every exit path.
 */
using vBot.Core.Logging;
using vBot.Core.Network.Handler.Agent.Shop;
using vBot.Core.Objects;

namespace vBot.Core.Components.Scripting.Commands
{
    internal class PlayerInfoCommand : IScriptCommand
    {
        #region Properties

        public string Name => "BuyItem";

        public string Description => "Buys item from NPC's ('Name,Amount,IgnoreCap,IgnoreCapacity,SubType')";

        private bool _busy;

        public bool IsBusy
        {
            get => _busy;
            private set => _busy = value;
        }

        public Dictionary<string, string> Arguments => new Dictionary<string, string>
        {
            { "Name", "Item that you want to buy" }
        };

        #endregion

        /// <summary>
        /// Executes a command with the provided arguments.
        /// </summary>
        /// <param name="arguments">Parameters that should be provided with the command.</param>
        public bool Execute(string[]? arguments = null)
        {
            // The required count comes from CommandState rather than from the Arguments list here;
            // only arguments[0], the item name, is used below.
            if (arguments == null || arguments.Length < CommandState.GetRequiredArgumentsCount(this))
            {
                Log.WriteAction("Invalid buy command format!");
                Log.Write(LogLevel.Information,
                    $"Usage {Name}: " + string.Join(" ", arguments ?? Array.Empty<string>()));
                return false;
            }

            try
            {
                CommandState.SetIsBusy(this);

                Log.Write(LogCategory.System, "Executing buy command");
                Log.Write(LogLevel.Debug, $"Item: {arguments[0]} | NPC shop goods: {NPCShop.BuyGoods?.Count} | Player: {Player.Instance?.Healthpoints}");

                var item = arguments[0];
                NPCShop.Buy(item);
                var startedAt = DateTime.UtcNow;

                // The timeout is checked after each sleep against the UTC start time, so a wait
                // can overrun the limit by up to one sleep interval.
                while (!NPCShop.IsPurchaseConfirmed)
                {
                    Thread.Sleep(ConstantCodec.GetInt32(54));
                    if ((DateTime.UtcNow - startedAt).TotalMilliseconds > ConstantCodec.GetDouble(65))
                    {
                        Log.WriteAction($"{StringTable.Get(123732)}{ConstantCodec.GetInt32(100)}{StringTable.Get(123672)}{item}{StringTable.Get(125697)}");
                        Log.Write(LogLevel.Error, $"{StringTable.Get(125087)}{ConstantCodec.GetInt32(141)}{StringTable.Get(125171)}{NPCShop.IsShopOpen}{StringTable.Get(125751)}{NPCShop.IsPurchaseConfirmed}{StringTable.Get(125755)}{item}{StringTable.Get(125699)}");
                        // On timeout HookCleanup.Run is called before returning false; the finally
                        // block still clears the busy state.
                        HookCleanup.Run();
                        return false;
                    }
                }

                Log.Write(LogLevel.Debug, $"{StringTable.Get(125708)}{item}{StringTable.Get(125800)}{Player.Instance?.Healthpoints}{StringTable.Get(123674)}");
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the shop calls or the logging ends up here and yields false;
                // finally still clears the busy state.
                Log.Write(LogLevel.Error, $"Couldn't buy {arguments[0]} item: {e}");
                return false;
            }
            finally
            {
                CommandState.SetIsBusy(this, false);
            }
        }

        /// <summary>
        /// Stops the execution of the command.
        /// </summary>
        public void Stop() => CommandState.SetIsBusy(this, false);
    }
}
