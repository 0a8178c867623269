/*
 * Requests a 1 ms system timer period through winmm's timeBeginPeriod and undoes it with
 * timeEndPeriod on Release or at process exit. A lock plus the _isApplied flag make repeated Apply
 * or Release calls no-ops, so begin and end calls stay paired.
 */
using System;
using System.Runtime.InteropServices;

namespace vBot.Core.Components;

internal static class TimerResolution
{
    private static readonly            object SyncRoot = new();
    private const                      uint TimerPeriodMs  = 1;
    private const                      uint TimerNoError  = 0;
    private static                     bool _isApplied;

    [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
    private static extern uint TimeBeginPeriod(uint period);

    [DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
    private static extern uint TimeEndPeriod(uint period);

    public static void Apply()
    {
        lock (SyncRoot)
        {
            // A second begin call would need its own matching end call, so repeat calls leave
            // early.
            if (_isApplied)
                return;

            try
            {
                if (TimeBeginPeriod(TimerPeriodMs) == TimerNoError)
                {
                    _isApplied = true;
                    // This is only registered after a successful begin call, and Release ignores
                    // it once the flag is cleared.
                    AppDomain.CurrentDomain.ProcessExit += (_, _) => Release();
                }
                else
                {
                    Log.AppendLine("timeBeginPeriod failed.");
                }
            }
            catch (Exception ex)
            {
                Log.AppendLine("SleepGuard.Apply failed: " + ex);
            }
        }
    }

    public static void Release()
    {
        lock (SyncRoot)
        {
            if (!_isApplied)
                return;

            try
            {
                _ = TimeEndPeriod(TimerPeriodMs);
            }
            catch
            {
            }

            // Cleared even if the end call threw, so a later Apply can request the period again.
            _isApplied = false;
        }
    }
}
