/*
 * Reports an autowalk outcome. Factories build success or failure results with an elapsed time,
 * while Replans and CommandsSent can only be set from inside the assembly.
 */
using System;

namespace vBot.Core.Navigation.Autowalk;

public sealed class AutowalkResult
{
    public bool Success { get; internal set; }

    public string? Error { get; internal set; }

    public int Replans { get; internal set; }

    public int CommandsSent { get; internal set; }

    public TimeSpan Elapsed { get; internal set; }

    /// <summary>
    /// A success may still carry an Error text.
    /// </summary>
    public static AutowalkResult Ok(TimeSpan elapsed, string? error = null)
    {
        return new AutowalkResult { Success = true, Error = error, Elapsed = elapsed };
    }

    public static AutowalkResult Fail(string error, TimeSpan elapsed)
    {
        return new AutowalkResult { Success = false, Error = error, Elapsed = elapsed };
    }

    // The forms the autowalker calls.
    public static AutowalkResult Ok() => Ok(TimeSpan.Zero);

    public static AutowalkResult Fail(string error) => Fail(error, TimeSpan.Zero);

    public bool IsSuccess => Success;

    /// <summary>
    /// Reads and writes the same Error value, so setting either one changes both.
    /// </summary>
    public string? FailureReason { get => Error; set => Error = value; }

    /// <summary>
    /// Changes this instance and returns it rather than a copy, so it can be chained after Ok() or
    /// Fail(error).
    /// </summary>
    public AutowalkResult WithElapsed(TimeSpan elapsed)
    {
        Elapsed = elapsed;
        return this;
    }
}
