/*
 * After a 1.1-second delay, enables the party buttons on the UI thread, reloads the matcher
 * settings and creates a matching entry when one is needed. It needs PartyBootstrap.PartyMatching
 * to be set, which PartyBootstrap.Initialize does.
 */
using System;
using System.Threading.Tasks;
using vBot.Core;
using vBot.Core.Controls;
using vBot.Party.Bundle;

namespace vBot.Party.Views
{
    public partial class Main : DoubleBufferedControl
    {
        private async Task PlayerConfigUpdate()
        {
            try
            {
                await Task.Delay(1100);

                if (InvokeRequired)
                {
                    // Off the UI thread, control goes through UpdateButtonStates via Invoke
                    // instead of setting the button flags directly.
                    Invoke(new Action(UpdateButtonStates));
                }
                else
                {
                    settingsButton.Enabled = true;
                    reformButton.Enabled = true;
                    joinButton.Enabled = true;
                    formButton.Enabled = true;
                }

                PartyBootstrap.PartyMatching.LoadSettings();

                // An entry is created only when the game is ready, search criteria exist and no
                // listing is active.
                if (Game.Ready && PartyBootstrap.PartyMatching.searchCriteria.HasValue && !PartyBootstrap.PartyMatching.isListed)
                    PartyBootstrap.PartyMatching.CreateEntry();
            }
            catch (OperationCanceledException)
            {
                // Cancellation and disposal errors are rethrown without logging, and any other
                // error is logged and then rethrown.
                throw;
            }
            catch (ObjectDisposedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error($"[Party] {nameof(PlayerConfigUpdate)}: {ex.Message}");
                throw;
            }
        }
    }
}
