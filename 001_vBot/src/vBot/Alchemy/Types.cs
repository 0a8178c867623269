using vBot.Core.Objects;

// Alchemy types the part's files use and no file declares, with the members their callers use.
namespace vBot.Alchemy
{
    /// <summary>The mode a queue entry or the runner is in, and the item states it reports.</summary>
    public enum BotState
    {
        Idle,
        Enhance,
        MagicOptions,
        Attribute,
        Elixir,
        MagicStone,
        AttributeStone,
        Success,
        Finished
    }

    /// <summary>The kind of step a queue entry runs.</summary>
    public enum AlchemyPhase
    {
        Potion_SelectPotion,
        Elixir,
        MagicStone,
        AttributeStone
    }

    public enum QueueStatus
    {
        Pending,
        Active,
        Processing,
        Completed,
        Failed
    }
}
