/*
 * Script command that records the player's position and region, then polls until the player moves
 * past a distance threshold, changes region, or a deadline passes. It then sleeps once more and
 * logs the new location. Before that, it passes the bot controller to StaticHolder493, and it
 * returns false if there is no player or Holder334.Check rejects the player. Any exception is
 * logged and turns into false.
 */
using vBot.Core.Objects;

namespace vBot.Core.Components.Scripting.Commands
{
    class WaitUntilStoppedCommand : IScriptCommand
    {
        public string Name => StringTable.Get(119590);
        public string Description => StringTable.Get(119602);
        public bool IsBusy { get; private set; }
        public Dictionary<string, string> Arguments => new();

        public bool Execute(string[] arguments = null)
        {
            try
            {
                IsBusy = true;

                var bot = BotController.Get();
                if (bot != null)
                {
                    StaticHolder493.Handle(bot);
                }

                var player = PlayerAccess.Get();
                if (player is null)
                {
                    Logger3.Error(StringTable.Get(119652));
                    Logger.Log(LogLevel.Debug, StringTable.Get(119643));

                    return false;
                }

                Logger.Log(LogCategory.Script, StringTable.Get(119693));

                // The start position and region are captured once, and every loop iteration
                // compares against them.
                var startPosition = player.Movement.Source;
                var startRegion = player.Movement.Source.Region.Id;

                Logger.Log(LogLevel.Information, $"{StringTable.Get(121557)}{player.Movement.Source}{StringTable.Get(123920)}{player.Movement.Source.Region.Id}{StringTable.Get(124004)}");

                if (!Holder334.Check(player))
                {
                    Logger3.Error(StringTable.Get(124002));

                    ScriptLog.Write(LogLevel.Debug, $"{StringTable.Get(124091)}{player.Movement.Source}{StringTable.Get(123920)}{player.Movement.Source.Region.Id}{StringTable.Get(124855)}{player.State.LifeState}{StringTable.Get(124803)}{player.IsWalking}{StringTable.Get(124004)}");

                    return false;
                }

                var now = DateTime.UtcNow;
                // The deadline comes from a codec constant in milliseconds; reaching it is not an
                // error and still leads to true.
                var deadline = now.AddMilliseconds(ConstantCodec.GetDouble(20));

                while (TimeComparer.IsBefore(DateTime.UtcNow, deadline))
                {
                    Throttle.Sleep(ConstantCodec.GetInt(82));

                    var position = player.Movement.Source;
                    // Either condition ends the wait early: a region change even at zero distance,
                    // or moving beyond the threshold within the same region.
                    if (position.Region.Id != startRegion || PathMath.Distance(ref position, startPosition) > ConstantCodec.GetDouble(48))
                    {
                        break;
                    }
                }

                // This sleep runs whether the loop ended through movement or through the deadline.
                Throttle.Sleep(ConstantCodec.GetInt(590));

                Logger.Log(LogLevel.Information, $"{StringTable.Get(126865)}{player.Movement.Source.Region.Id}{StringTable.Get(126921)}{player.Movement.Source}{StringTable.Get(124004)}");

                return true;
            }
            catch (Exception ex)
            {
                ScriptLog.Write(LogLevel.Error, $"{StringTable.Get(126928)}{ex}");

                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Stop()
        {
            IsBusy = false;
        }
    }
}
