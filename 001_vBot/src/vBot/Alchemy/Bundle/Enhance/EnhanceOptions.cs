using vBot.Core.Objects;

namespace vBot.Alchemy.Bundle.Enhance;

/// <summary>The elixir run's pick: the item, its elixirs, the target plus and the powder rule.</summary>
public class EnhanceOptions
{
    /// <summary>The item to enhance.</summary>
    public InventoryItem Item { get; set; }

    /// <summary>The elixir stacks to use; the first one's reference id finds the elixir in the inventory.</summary>
    public List<InventoryItem> Elixirs { get; set; } = new();

    /// <summary>The plus at which the run stops.</summary>
    public byte TargetPlus { get; set; }

    /// <summary>Adds a lucky powder to each attempt once the plus reaches PowderThreshold.</summary>
    public bool UsePowder { get; set; }

    public List<InventoryItem> Powders { get; set; } = new();

    public byte PowderThreshold { get; set; }

    public int Priority { get; set; }
    public bool IsActive { get; set; }
    public int GreenConjuringActivationValue { get; set; }
    public bool UseGreenConjuring { get; set; }
    public int MediumHealingFluidActivationValue { get; set; }
    public bool UseMediumHealingFluid { get; set; }
    public int StrongHealingFluidActivationValue { get; set; }
    public bool UseStrongHealingFluid { get; set; }
    public int WeakHealingFluidActivationValue { get; set; }
    public bool UseWeakHealingFluid { get; set; }
    public int RedEssentialActivationValue { get; set; }
    public bool UseRedEssential { get; set; }
    public int GreenConjuringMaxLevel { get; set; }
}
