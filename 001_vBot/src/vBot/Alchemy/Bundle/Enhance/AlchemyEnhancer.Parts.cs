using vBot.Alchemy.Bot;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Alchemy.Bundle.Enhance;

/// <summary>The members of the elixir runner that its other half uses and no file holds.</summary>
internal partial class AlchemyEnhancer
{
    /// <summary>True once the elixir page has a pick (an item and its elixir).</summary>
    public bool IsConfigured => BotSession.Current.Enhance != null;

    internal void Subscribe() => SubscribeEvents();

    internal void Capture() => CaptureTargetItem();

    /// <summary>A failed attempt leaves the item in place: enhancing goes on.</summary>
    private void OnAlchemyFailed(InventoryItem previous, InventoryItem current, AlchemyType type) => enhance = true;
}
