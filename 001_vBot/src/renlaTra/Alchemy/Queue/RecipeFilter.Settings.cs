/*
 * Holds one filter's settings as plain auto-properties with no validation. They are a priority, an
 * enabled flag, several pairs of an int activation value with its bool switch, a level cap, and
 * capsule and sort settings.
 */
namespace vBot.Alchemy.Queue;

/// <summary>The members the view's BuildActionQueue sets on a filter besides the bounds.</summary>
public partial class RecipeFilter
{
    public int Priority { get; set; }
    public bool IsEnabled { get; set; }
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
    public bool CapsulesEnabled { get; set; }
    /// <summary>
    /// These collections have no initializer, so they stay null until a caller assigns them.
    /// </summary>
    public List<string> CapsuleChannels { get; set; }
    public List<string> SortOrder { get; set; }
    public Dictionary<string, int> SortNumbers { get; set; }
}
