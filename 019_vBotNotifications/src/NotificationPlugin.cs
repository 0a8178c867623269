/*
 * Hooks the notification features into the host. Initialize first loads modules, then registers
 * commands and subscribes events, each under a key from StringTable and bound to a static
 * NotificationManager method, and finally writes one chat message. The host reads the properties
 * for the plugin's names, tab placement, ordering and view.
 */
using System;
using vBot.Core;
using vBot.Core.Plugins;
using System.Windows.Forms;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Notifications.Components;

namespace vBot.Notifications;

public class NotificationPlugin : IPlugin
{
    public string InternalName => StringTable.Get(8783);
    public string DisplayName => StringTable.Get(11101);
    public bool DisplayAsTab => true;
    /// <summary>
    /// An expression-bodied property, so the settings value is re-read on every access.
    /// </summary>
    public int Index => SettingsReader.Read(1);
    public bool RequireIngame => false;

    public void Initialize()
    {
        // Runs before any command or event is registered.
        ModuleLoader.Load();

        CommandRegistry.Register(StringTable.Get(11027), new Action(NotificationManager.ResetState));
        EventRegistry.Subscribe(StringTable.Get(11120), new Action<SpawnedBionic>(NotificationManager.ClearBionicAlerts));
        // ResetBionicAlerts is subscribed under two different event keys here and on the next
        // line, so it runs for either event.
        EventRegistry.Subscribe(StringTable.Get(11119), new Action<SpawnedBionic>(NotificationManager.ResetBionicAlerts));
        EventRegistry.Subscribe(StringTable.Get(11134), new Action<SpawnedBionic>(NotificationManager.ResetBionicAlerts));
        EventRegistry.Subscribe(StringTable.Get(11011), new Action<SpawnedEntity>(NotificationManager.LogEntityAlert));

        // The cast picks the Action<SpawnedBionic> delegate type, just as the explicit
        // constructors on the lines above do.
        EventRegistry.Subscribe(StringTable.Get(11043), (Action<SpawnedBionic>)NotificationManager.NotifyPlayerEntered);
        CommandRegistry.Register(StringTable.Get(11215), NotificationManager.ClearAlertRecords);
        EventRegistry.Subscribe(StringTable.Get(11226), new Action<string, string, ChatType>(NotificationManager.NotifyChatMessage));
        EventRegistry.Subscribe(StringTable.Get(11236), new Action<uint, uint, uint, int, bool>(NotificationManager.NotifyTargetChanged));
        CommandRegistry.Register(StringTable.Get(11146), NotificationManager.CheckNearbyPlayer);
        CommandRegistry.Register(StringTable.Get(11168), NotificationManager.NotifyWarning);

        EventRegistry.Subscribe(StringTable.Get(11189), new Action<InventoryItem, InventoryItem, AlchemyType>(NotificationManager.NotifyAlchemyResult));
        // Same signature as the alchemy handler above, but bound to a different event key.
        EventRegistry.Subscribe(StringTable.Get(10818), new Action<InventoryItem, InventoryItem, AlchemyType>(NotificationManager.NotifyItemChanged));
        EventRegistry.Subscribe(StringTable.Get(10849), new Action<InventoryItem, byte>(NotificationManager.NotifyItemSlot));
        EventRegistry.Subscribe(StringTable.Get(10834), new Action<InventoryItem, AlchemyType>(NotificationManager.NotifyItemRemoved));
        CommandRegistry.Register(StringTable.Get(10762), NotificationManager.NotifyInventoryFull);

        // Written only after every registration above has finished.
        ChatWriter.Write(StringTable.Get(10779));
    }

    /// <summary>
    /// A new control is created on each read of View.
    /// </summary>
    public Control View => ViewFactory.Create();
    public void Translate() => Translator.Apply(TranslatorFactory.Create(this), ResourceSource.Load());
}
