/*
 * Stores the settings used to pick items for alchemy: optional level, grade and rank bounds, each
 * paired with its own nullable set flag, plus a mask, an enable switch, included and excluded name
 * lists and per-name counts. These properties only store and return their fields. The meaning of a
 * bound or flag therefore comes from the code that reads them, such as
 * QueueItem.HasPendingIngredients, which checks IncludedNames.
 */
using System.Collections.Generic;

#nullable enable
namespace vBot.Alchemy.Queue
{
  public partial class RecipeFilter
  {
    /// <summary>
    /// Each bound and its Is...Set flag start null and are stored separately; setting MinLevel does
    /// not touch IsMinLevelSet, so callers must keep the pair consistent themselves.
    /// </summary>
    private byte? minLevel = new byte?();
    private bool? isMinLevelSet = new bool?();
    private byte? maxLevel = new byte?();
    private bool? isMaxLevelSet = new bool?();
    private byte? minGrade = new byte?();
    private bool? isMinGradeSet = new bool?();
    private byte? maxGrade = new byte?();
    private bool? isMaxGradeSet = new bool?();
    private byte? minRank = new byte?();
    private bool? isMinRankSet = new bool?();
    private byte? maxRank = new byte?();
    private bool? isMaxRankSet = new bool?();
    /// <summary>
    /// Starts null, so "no mask" can be told apart from a mask of zero.
    /// </summary>
    private uint? mask = new uint?();
    /// <summary>
    /// False until set, unlike Flag, which starts null.
    /// </summary>
    private bool enabled;
    private bool? flag = new bool?();
    /// <summary>
    /// Both lists start empty rather than null. A fresh filter therefore makes
    /// HasPendingIngredients return false through its count check, not its null check.
    /// </summary>
    private List<string> includedNames = new List<string>();
    private List<string> excludedNames = new List<string>();
    /// <summary>
    /// Uses the default string comparer, so keys that differ only by case count as separate names.
    /// </summary>
    private Dictionary<string, int> counts = new Dictionary<string, int>();

    public byte? MinLevel
    {
      get => this.minLevel;
      set => this.minLevel = value;
    }

    public bool? IsMinLevelSet
    {
      get => this.isMinLevelSet;
      set => this.isMinLevelSet = value;
    }

    public byte? MaxLevel
    {
      get => this.maxLevel;
      set => this.maxLevel = value;
    }

    public bool? IsMaxLevelSet
    {
      get => this.isMaxLevelSet;
      set => this.isMaxLevelSet = value;
    }

    public byte? MinGrade
    {
      get => this.minGrade;
      set => this.minGrade = value;
    }

    public bool? IsMinGradeSet
    {
      get => this.isMinGradeSet;
      set => this.isMinGradeSet = value;
    }

    public byte? MaxGrade
    {
      get => this.maxGrade;
      set => this.maxGrade = value;
    }

    public bool? IsMaxGradeSet
    {
      get => this.isMaxGradeSet;
      set => this.isMaxGradeSet = value;
    }

    public byte? MinRank
    {
      get => this.minRank;
      set => this.minRank = value;
    }

    public bool? IsMinRankSet
    {
      get => this.isMinRankSet;
      set => this.isMinRankSet = value;
    }

    public byte? MaxRank
    {
      get => this.maxRank;
      set => this.maxRank = value;
    }

    public bool? IsMaxRankSet
    {
      get => this.isMaxRankSet;
      set => this.isMaxRankSet = value;
    }

    public uint? Mask
    {
      get => this.mask;
      set => this.mask = value;
    }

    public bool Enabled
    {
      get => this.enabled;
      set => this.enabled = value;
    }

    public bool? Flag
    {
      get => this.flag;
      set => this.flag = value;
    }

    public List<string> IncludedNames
    {
      get => this.includedNames;
      // The setter accepts null and replaces the reference, so a list a caller fetched earlier no
      // longer reflects the filter.
      set => this.includedNames = value;
    }

    public List<string> ExcludedNames
    {
      get => this.excludedNames;
      set => this.excludedNames = value;
    }

    public Dictionary<string, int> Counts
    {
      get => this.counts;
      set => this.counts = value;
    }
  }
}
