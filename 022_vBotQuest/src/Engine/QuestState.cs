/*
 * Holds the mutable progress of one quest run as plain properties over private fields. Reset and
 * Start return it to a fresh state, and Elapsed measures time since StartTime. Both Reset and
 * Start add one to Priority rather than clearing it, so Priority keeps counting across calls.
 */
using System;

using vBot.Quest.Data;

namespace vBot.Quest.Engine;

public class QuestState
{
    private QuestDefinition _data;
    private uint _stepIndex;
    private int _attempts;
    private int _phase;
    public const int MaxSteps = 5;
    private bool _isActive;
    private bool _isPaused;
    private bool _isComplete;
    private int _rank;
    private DateTime _endTime;
    private string _title;
    private int _priority;
    /// <summary>
    /// Set at construction, so Elapsed has a meaningful value even before Start or Reset runs.
    /// </summary>
    private DateTime _startTime = DateTime.Now;

    public QuestState()
    {
    }

    public QuestDefinition Data { get => this._data; set => this._data = value; }
    public uint StepIndex { get => this._stepIndex; set => this._stepIndex = value; }
    public int Attempts { get => this._attempts; set => this._attempts = value; }
    public DateTime StartTime { get => this._startTime; set => this._startTime = value; }
    public int Phase { get => this._phase; set => this._phase = value; }
    public bool IsActive { get => this._isActive; set => this._isActive = value; }
    public bool IsPaused { get => this._isPaused; set => this._isPaused = value; }
    public bool IsComplete { get => this._isComplete; set => this._isComplete = value; }
    public int Rank { get => this._rank; set => this._rank = value; }
    public DateTime EndTime { get => this._endTime; set => this._endTime = value; }
    public string Title { get => this._title; set => this._title = value; }
    public int Priority { get => this._priority; set => this._priority = value; }

    /// <summary>
    /// Clears the definition, the progress counters and the flags, but leaves EndTime as it was.
    /// </summary>
    public void Reset()
    {
        this.Data = null;
        this.StepIndex = 0;
        this.Attempts = 0;
        this.Phase = 0;
        this.Rank = 0;
        this.IsActive = false;
        this.IsPaused = false;
        this.IsComplete = false;
        this.Title = null;
        this.Priority = this.Priority + 1;
        this.StartTime = DateTime.Now;
    }

    /// <summary>
    /// Leaves Data, StepIndex, Attempts, Rank and Title untouched, ends with IsActive false, and
    /// sets EndTime to DateTime.MinValue.
    /// </summary>
    public void Start()
    {
        this.StartTime = DateTime.Now;
        this.Phase = 0;
        this.IsActive = false;
        this.IsPaused = false;
        this.IsComplete = false;
        this.EndTime = DateTime.MinValue;
        this.Priority = this.Priority + 1;
    }

    /// <summary>
    /// Computed on each read against the local clock, so a StartTime ten seconds ago yields
    /// 00:00:10. It ignores IsPaused and EndTime.
    /// </summary>
    public TimeSpan Elapsed
    {
        get => DateTime.Now - this.StartTime;
    }
}
