namespace vBot.Alchemy.Queue;

/// <summary>
/// The vBot half of the queue entry (the other half is in renlaTra/Alchemy/Queue/QueueItem.cs):
/// the view picks a Mode, the queue keeps a position and why an entry failed.
/// </summary>
public partial class QueueItem
{
    /// <summary>The mode the view picked; another name of BotStep.</summary>
    public BotState Mode
    {
        get => BotStep;
        set => BotStep = value;
    }

    public int Position { get; set; }

    public string FailReason { get; set; }

    public bool Active => Status == QueueStatus.Active;

    public bool Processing => Status == QueueStatus.Processing;

    // The view's mode, or (entries of the multi-add window) the filter's ticked target plus,
    // magic options and attributes (see AddMultiWindow's setters in Views/ItemHolders.cs).
    public bool UsesElixir => Mode == BotState.Enhance || Filter?.IsMaxLevelSet == true && Filter.MaxLevel > 0;

    public bool UsesMagicStone => Mode == BotState.MagicOptions || Filter?.IsMaxRankSet == true;

    public bool UsesAttributeStone => Mode == BotState.Attribute || Filter?.IsMinGradeSet == true;

    public void BuildPhases() => Process();
}
