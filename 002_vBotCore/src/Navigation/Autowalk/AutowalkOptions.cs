/*
 * Holds the tuning values for an autowalk, each starting with a default when the object is built.
 * Validate clamps values in place to working ranges, so values set out of range take effect only
 * after it runs.
 */
using System;

namespace vBot.Core.Navigation.Autowalk;

public sealed class AutowalkOptions
{
    public bool Debug { get; set; }

    public bool DebugVerbose { get; set; }

    public bool UseTownOrWalkbackTravelSpeedDrug { get; set; } = true;

    public float StepLength { get; set; } = 7.0f;

    public float MaxCommandDistance { get; set; } = 8.0f;

    public float Radius { get; set; } = 0.5f;

    public float ArrivalTolerance { get; set; } = 0.75f;

    public float TargetTolerance { get; set; } = 0.75f;

    public int TickIntervalMs { get; set; } = 50;

    public TimeSpan StuckTimeout { get; set; } = TimeSpan.FromSeconds(20);

    public float MinProgressDistance { get; set; } = 0.1f;

    public int MaxReplans { get; set; } = 30;

    public int MaxSendFailuresBeforeReplan { get; set; } = 3;

    public float GridStepSize { get; set; } = 0.5f;

    public TimeSpan MaxMovementWaitTime { get; set; } = TimeSpan.FromSeconds(20);

    // What the walk passes to the path plan and the gateway rules.
    public int PathPreference { get; set; }

    /// <summary>A plan with more waypoints is refused; 0 means no limit.</summary>
    public int MaxPathNodes { get; set; }

    /// <summary>How many gateway transits may nest.</summary>
    public int MaxDepth { get; set; } = 3;

    /// <summary>
    /// Validate leaves this value, MaxDepth, MaxPathNodes and PathPreference unclamped.
    /// </summary>
    public float DestinationTolerance { get; set; } = 0.75f;

    /// <summary>
    /// Raises each value below its floor to that floor instead of throwing. Only GridStepSize also
    /// has a ceiling, so the default 0.5 becomes 0.75 and 3 becomes 2.
    /// </summary>
    public void Validate()
    {
        if (StepLength < 0.1f) StepLength = 0.1f;
        if (MaxCommandDistance < 0.5f) MaxCommandDistance = 0.5f;
        if (Radius < 0f) Radius = 0f;
        if (ArrivalTolerance < 0.1f) ArrivalTolerance = 0.1f;
        if (TargetTolerance < 0.1f) TargetTolerance = 0.1f;
        // For example, a 10 ms tick becomes 30 ms.
        if (TickIntervalMs < 30) TickIntervalMs = 30;
        // A negative timeout becomes zero.
        if (StuckTimeout < TimeSpan.Zero) StuckTimeout = TimeSpan.Zero;
        if (MinProgressDistance < 0.01f) MinProgressDistance = 0.01f;
        if (MaxReplans < 0) MaxReplans = 0;
        // Zero or negative becomes 1, so at least one failed send is counted before a replan.
        if (MaxSendFailuresBeforeReplan < 1) MaxSendFailuresBeforeReplan = 1;
        if (GridStepSize < 0.75f) GridStepSize = 0.75f;
        if (GridStepSize > 2f) GridStepSize = 2f;
        // A wait time of 2 seconds becomes 5 seconds.
        if (MaxMovementWaitTime < TimeSpan.FromSeconds(5)) MaxMovementWaitTime = TimeSpan.FromSeconds(5);
    }
}
