/*
 * Holds one queued inventory item together with its recipe filter, status, bookkeeping fields and
 * an ordered list of alchemy phases to run on it. Process rebuilds that list from the UsesElixir,
 * UsesMagicStone and UsesAttributeStone checks, falls back to BotStep when none of them adds a
 * phase, and resets Attempts to zero. Attempts then works as the cursor into Phases. CurrentPhase
 * reads the phase at that index and RegisterAttempt moves it forward, with Potion_SelectPotion
 * returned once the cursor leaves the list.
 */
using System;
using System.Collections.Generic;
using vBot.Alchemy.Bot;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

#nullable enable
namespace vBot.Alchemy.Queue
{
  public partial class QueueItem
  {
    private InventoryItem? item;
    /// <summary>
    /// Read only by Process, and only when none of the Uses checks added a phase.
    /// </summary>
    private BotState botStep;
    private RecipeFilter? filter;
    private QueueStatus status;
    /// <summary>
    /// Doubles as the index into Phases, so changing it by hand also changes CurrentPhase.
    /// </summary>
    private int attempts;
    private DateTime addedAt = DateTime.Now;
    private string label = string.Empty;
    private string note = string.Empty;
    private List<AlchemyPhase> phases = new List<AlchemyPhase>();
    private int priority;

    public InventoryItem? Item
    {
      get => this.item;
      set => this.item = value;
    }

    internal BotState BotStep
    {
      get => this.botStep;
      set => this.botStep = value;
    }

    public RecipeFilter? Filter
    {
      get => this.filter;
      set => this.filter = value;
    }

    public QueueStatus Status
    {
      get => this.status;
      set => this.status = value;
    }

    public int Attempts
    {
      get => this.attempts;
      set => this.attempts = value;
    }

    public DateTime AddedAt
    {
      get => this.addedAt;
      set => this.addedAt = value;
    }

    public string Label
    {
      get => this.label;
      set => this.label = value;
    }

    public string Note
    {
      get => this.note;
      set => this.note = value;
    }

    public List<AlchemyPhase> Phases
    {
      get => this.phases;
      set => this.phases = value;
    }

    public int Priority
    {
      get => this.priority;
      set => this.priority = value;
    }

    public AlchemyPhase CurrentPhase
    {
      get
      {
        // Returns Potion_SelectPotion when Phases is null or Attempts is outside 0 to Count-1;
        // with Phases [Elixir, MagicStone], Attempts 2 gives Potion_SelectPotion.
        if (this.Phases == null)
          return AlchemyPhase.Potion_SelectPotion;
        int index = this.Attempts;
        if (index < 0 || index >= this.Phases.Count)
          return AlchemyPhase.Potion_SelectPotion;
        return this.Phases[index];
      }
    }

    public bool RegisterAttempt()
    {
      // Increments first, then checks the phase at the new index; with two phases and Attempts 0
      // the call returns true (index 1), and the next call returns false.
      this.Attempts = this.Attempts + 1;
      return this.CurrentPhase != AlchemyPhase.Potion_SelectPotion;
    }

    public bool HasPendingIngredients
    {
      get
      {
        RecipeFilter? recipeFilter = this.Filter;
        if (recipeFilter == null)
          return false;
        List<string> includedNames = recipeFilter.IncludedNames;
        int? count = includedNames != null ? new int?(includedNames.Count) : new int?();
        // True only when Filter and IncludedNames are both non-null and the list has at least one
        // entry.
        return count.GetValueOrDefault() > 0 & count.HasValue;
      }
    }

    public bool IsTypeMatch
    {
      get
      {
        InventoryItem? inventoryItem = this.Item;
        // A null Item, a null RefObj or a RefObj that isn't RefObjCommon all leave the value
        // empty, so the check below yields false.
        byte? typeId3 = inventoryItem?.RefObj is RefObjCommon refObjCommon ? new byte?(refObjCommon.TypeID3) : new byte?();
        int? typeValue = typeId3.HasValue ? new int?((int) typeId3.GetValueOrDefault()) : new int?();
        return typeValue.GetValueOrDefault() == 53 && typeValue.HasValue;
      }
    }

    public void Process()
    {
      // Clearing first keeps repeated calls from stacking duplicate phases; phases go in the fixed
      // order Elixir, MagicStone, AttributeStone.
      this.Phases.Clear();
      this.Attempts = 0;
      if (this.UsesElixir)
        this.Phases.Add(AlchemyPhase.Elixir);
      if (this.UsesMagicStone)
        this.Phases.Add(AlchemyPhase.MagicStone);
      if (this.UsesAttributeStone)
        this.Phases.Add(AlchemyPhase.AttributeStone);
      // Only falls back to BotStep when no Uses check added anything.
      if (this.Phases.Count != 0)
        return;
      // Any other BotStep value leaves Phases empty, so CurrentPhase then returns
      // Potion_SelectPotion.
      switch (this.BotStep)
      {
        case BotState.Elixir:
          this.Phases.Add(AlchemyPhase.Elixir);
          break;
        case BotState.MagicStone:
          this.Phases.Add(AlchemyPhase.MagicStone);
          break;
        case BotState.AttributeStone:
          this.Phases.Add(AlchemyPhase.AttributeStone);
          break;
      }
    }
  }
}
