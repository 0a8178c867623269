using vBot.Alchemy.Bundle.Attribute;
using vBot.Alchemy.Bundle.Enhance;
using vBot.Alchemy.Bundle.Magic;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;

// The run state the settings views fill and the runners read, with the members their callers use.
namespace vBot.Alchemy.Bot
{
    /// <summary>What the user picked for each mode; one per bot session.</summary>
    public class AlchemyBotState
    {
        public MagicContext MagicContext { get; set; }

        /// <summary>Another name of MagicContext.</summary>
        public MagicContext Brewing => MagicContext;

        public AlchemyCandidate Candidate { get; set; }

        public AlchemyCandidate Attributes => Candidate;

        public EnhanceOptions Enhance { get; set; }

        /// <summary>0 while the elixir run waits for the enhanced item to come back.</summary>
        public int Phase { get; set; }

        public void Stop(object reason) => Phase = 0;

        public void Reset(object reason)
        {
            MagicContext = null;
            Candidate = null;
            Enhance = null;
        }
    }

    public static class BotSession
    {
        public static AlchemyBotState Current { get; } = new();

        public static AlchemyBotState GetState() => Current;

        internal static AlchemyBotState ebn() => Current;
    }
}

namespace vBot.Alchemy.Bundle.Magic
{
    /// <summary>The item and the magic stones (with their option) the magic-stone run uses.</summary>
    public class MagicContext
    {
        public InventoryItem Item { get; set; }

        public Dictionary<InventoryItem, RefMagicOpt> MagicStones { get; set; } = new();

        public Dictionary<InventoryItem, RefMagicOpt> Capsules => MagicStones;

        public Dictionary<InventoryItem, RefMagicOpt> OptionsChannels => MagicStones;
    }
}

namespace vBot.Alchemy.Bundle.Attribute
{
    /// <summary>The item and the attribute groups the attribute-stone run must reach.</summary>
    public class AlchemyCandidate
    {
        public InventoryItem Item { get; set; }

        public List<AttributeEntry> Required { get; set; } = new();

        public List<AttributeEntry> Items => Required;

        public List<AttributeEntry> Sorting => Required;

        public class AttributeEntry
        {
            public ItemAttributeGroup AttributeGroup { get; set; }

            public int WeaponType { get; set; }

            /// <summary>The attribute stone to use.</summary>
            public InventoryItem Item { get; set; }

            public string Name => AttributeGroup.ToString();

            public string Label => Name;

            public int Value => WeaponType;
        }
    }
}
