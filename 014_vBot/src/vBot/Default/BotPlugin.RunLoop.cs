using vBot.Core;
using vBot.Default.Bundle.Loot;
using vBot.Default.Bundle.Movement;
using vBot.Default.Bundle.PartyBuffing;

namespace vBot.Default;

/// <summary>What the bot run loop calls: the start, one tick of the workers, the stop.</summary>
public partial class BotPlugin
{
    private PartyBuffer partyBuffer;
    private LootController lootController;
    internal MovementState Movement { get; private set; }

    /// <summary>
    /// Registers the commands and starts; the workers then read their settings, the loot's
    /// before the party buffer's.
    /// </summary>
    public void Worker()
    {
        Register();
        BotCommand.Started = DateTime.Now;
        Start();
        Movement = new MovementState();
        lootController ??= new LootController();
        lootController.Refresh();
        partyBuffer ??= new PartyBuffer();
        partyBuffer.Refresh();
    }

    /// <summary>The party's buffs come first; the loot waits while the buffer acts.</summary>
    public void Update()
    {
        partyBuffer?.Invoke();
        if (partyBuffer is { IsRunning: false })
            lootController?.Invoke();
    }

    public void Dispose()
    {
        partyBuffer?.Stop();
        lootController?.Stop();
        Stop();
    }
}
