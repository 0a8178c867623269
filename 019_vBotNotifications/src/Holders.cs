using vBot.Core;
using vBot.Core.Event;
using vBot.Notifications.Views;

// Helpers the plug-in calls under short names; each forwards to the class it stands for or has
// the plainest body its callers need. SettingsReader stands in for a hidden number table: it
// hands back the id as the number.
namespace vBot.Notifications
{
    internal static class SettingsReader
    {
        internal static int Read(int id) => id;
    }

    internal static class ModuleLoader
    {
        internal static void Load() => vBot.Notifications.Components.NotificationManager.ResetState();
    }

    /// <summary>
    /// The host initializes the plug-ins again on each rebuild of its tabs, so a handler already
    /// registered under the name is replaced, not added twice.
    /// </summary>
    internal static class EventRegistry
    {
        internal static void Subscribe(string name, Delegate handler)
        {
            EventManager.UnsubscribeEvent(name, handler);
            EventManager.SubscribeEvent(name, handler);
        }
    }

    internal static class CommandRegistry
    {
        internal static void Register(string name, Action handler) => EventRegistry.Subscribe(name, handler);
    }

    internal static class ChatWriter
    {
        internal static void Write(string text) => Log.Notify(text);
    }

    internal static class TranslatorFactory
    {
        internal static object Create(object owner) => owner;
    }

    internal static class ResourceSource
    {
        internal static object Load() => null;
    }

    /// <summary>The translation table is a stand-in that keeps the texts as they are, so there is nothing to apply.</summary>
    internal static class Translator
    {
        internal static void Apply(object target, object source) { }
    }

    internal static class ViewFactory
    {
        internal static Control Create() => MainSingleton.Instance;
    }
}

namespace vBot.Notifications.Views
{
    /// <summary>Selects the first row when the list gets the focus with none selected, so the arrow keys start there.</summary>
    internal static class ListBoxKeyNavigation
    {
        internal static void Attach(ListBox list) =>
            list.Enter += (_, _) => { if (list.SelectedIndex < 0 && list.Items.Count > 0) list.SelectedIndex = 0; };
    }
}
