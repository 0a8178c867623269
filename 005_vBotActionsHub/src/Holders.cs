/*
 * ViewFactory hands out one HubView and builds a new one only when none exists or the last one was
 * disposed. The view subscribes to the static DetectPotionHook.IdSetsRegistered event and
 * unsubscribes when disposed, so a disposed view drops out of that event. Translator.acs returns
 * without touching the view it is given.
 */
using vBot.ActionsHub.Network;
using vBot.Core.Client;
using vBot.Core.Controls;

namespace vBot.ActionsHub;

internal static class ViewFactory
{
    private static HubView view;

    /// <summary>
    /// Reuses the live view, so repeated calls return the same control until it is disposed.
    /// </summary>
    internal static Control acm() => view == null || view.IsDisposed ? view = new HubView() : view;
}

/// <summary>The hub's tab: the potions DetectPotionHook knows, listed again whenever it rebuilds its sets.</summary>
internal sealed class HubView : DoubleBufferedControl
{
    private readonly ListBox listPotions = new() { Dock = DockStyle.Fill, IntegralHeight = false };

    public HubView()
    {
        Name = "ActionsHub";
        Controls.Add(listPotions);
        DetectPotionHook.IdSetsRegistered += OnIdSetsRegistered;
        Disposed += (_, _) => DetectPotionHook.IdSetsRegistered -= OnIdSetsRegistered;
        // Fills the list once at construction, so the list is populated even before the hook
        // raises its event.
        OnIdSetsRegistered();
    }

    private void OnIdSetsRegistered()
    {
        // The event may arrive on another thread, so the call is re-posted to the control's thread
        // before any list access.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(OnIdSetsRegistered));
            return;
        }
        listPotions.Items.Clear();
        // Lists HP, then MP, then All; a potion whose reference item or manager is missing is
        // shown by its numeric id instead of its name.
        foreach (var (kind, ids) in new[] { ("HP", DetectPotionHook.HpPotionIds), ("MP", DetectPotionHook.MpPotionIds), ("All", DetectPotionHook.AllPotionIds) })
            foreach (var id in ids)
                listPotions.Items.Add($"{kind}: {ReferenceManager.ReferenceManagerInstance?.GetRefItem(id)?.GetRealName() ?? id.ToString()}");
    }
}

/// <summary>The program loads no translation tables (Language hands keys back), so nothing is applied.</summary>
internal static class Translator
{
    internal static void acs(Control view, string language)
    {
    }
}
