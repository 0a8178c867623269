/*
 * Immutable record of how one teleport hop attempt ended: whether it succeeded, the failure kind,
 * error text, attempt number and elapsed time. Callers create it through Ok or Fail.
 */
using System;

namespace vBot.Core.Navigation.DynamicWorld
{
    public sealed class TeleportHopResult
    {
        public bool Success { get; init; }
        public TeleportHopFailure Failure { get; init; }
        public string Error { get; init; } = string.Empty;
        public int Attempt { get; init; }
        public TimeSpan Elapsed { get; init; }

        /// <summary>
        /// Ok sets Failure to None and keeps Error as an empty string, never null.
        /// </summary>
        public static TeleportHopResult Ok(TimeSpan elapsed, int attempt)
            => new TeleportHopResult { Success = true, Failure = TeleportHopFailure.None, Attempt = attempt, Elapsed = elapsed };

        public static TeleportHopResult Fail(TeleportHopFailure failure, string error, TimeSpan elapsed, int attempt)
            => new TeleportHopResult { Success = false, Failure = failure, Error = error, Attempt = attempt, Elapsed = elapsed };
    }
}
