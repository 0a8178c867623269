/*
 * Links three named EventManager events to static handlers while alchemy is running. On success it
 * stops and resets the current bot session, shows the result in the main view and a notification,
 * resumes the main bot and fires "Chat". On abort it skips code 106; any other code resumes the
 * bot, fires "Chat" and logs the code. Dispose removes the same three handlers.
 */
using System;
using vBot.Alchemy.Bot;
using vBot.Alchemy.Views;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Alchemy.Subscriber;

internal class AlchemySubscriber : IDisposable
{
    public static void Subscribe()
    {
        // The "OnAlchemyAbort" event is routed to OnAlchemyResult, which receives the error code.
        EventManager.SubscribeEvent("OnAlchemyAbort", new Action<ushort, AlchemyType>(OnAlchemyResult));

        EventManager.SubscribeEvent("OnAlchemySuccess", new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemySuccess));

        EventManager.SubscribeEvent("OnReloadTool", new Action<AlchemyAction, AlchemyType>(OnReloadTool));
    }

    private static void OnAlchemySuccess(InventoryItem before, InventoryItem item, AlchemyType type)
    {
        // Success events that arrive when the alchemy bundle is not running are ignored entirely.
        if (!AlchemyBundle.IsRunning)
            return;

        // The session is stopped before it is reset, so the reset runs on a halted session.
        BotSession.Current.Stop(null);
        BotSession.Current.Reset(null);

        Main advancedAlchemyPanel = ViewProvider.GetMainView();

        // The view can be null; the notification, bot resume and Chat event still happen without
        // it.
        if (advancedAlchemyPanel != null)
        {
            advancedAlchemyPanel.SetActiveItem(null);
            advancedAlchemyPanel.AddResult(item.Record.GetName(false),
                Language.GetString("Alchemy Success"));
        }

        Notifications.Show("Tablet Alchemy Succeeded");

        Kernel.Bot?.ContinueBotIfPaused();

        EventManager.FireEvent("Chat");
    }

    private static void OnAlchemyResult(ushort errorCode, AlchemyType type)
    {
        if (!AlchemyBundle.IsRunning)
            return;

        // Code 106 returns here, so it triggers no bot resume, no Chat event and no log line.
        if (errorCode == 106)
            return;

        Kernel.Bot?.ContinueBotIfPaused();

        EventManager.FireEvent("Chat");

        // The code is formatted as hexadecimal, so error 107 is logged as 6B.
        Log.Debug($"Undetermined Result for Alchemy: {errorCode:X}");
    }

    private static void OnReloadTool(AlchemyAction revert, AlchemyType type)
    {
        // Both arguments are ignored; every reload event reloads the tools the same way.
        AlchemyTools.Reload();
    }

    public void Dispose()
    {
        // New delegates over the same static methods compare equal to the ones passed in
        // Subscribe.
        EventManager.UnsubscribeEvent("OnAlchemyAbort", new Action<ushort, AlchemyType>(OnAlchemyResult));
        EventManager.UnsubscribeEvent("OnAlchemySuccess", new Action<InventoryItem, InventoryItem, AlchemyType>(OnAlchemySuccess));
        EventManager.UnsubscribeEvent("OnReloadTool", new Action<AlchemyAction, AlchemyType>(OnReloadTool));
    }
}
