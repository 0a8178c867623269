using System;
using System.Runtime;
using System.Runtime.InteropServices;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Mathematics;

namespace vBot.Core.Components;

/// <summary>
/// Memory guard: every 60 ticks, release cached data, compact the managed heap
/// and, at most once per trim interval, trim the Windows working set.
/// </summary>
internal static class WorkingSetManager
{
    private const int CheckEveryNTicks = 60;      // 1 minute
    private const int ThresholdMB = 300;          // trigger at 300 MB
    private const int MinTicksBetweenTrims = 2;   // don't trim more than once per 2 min

    private static int _tickCounter;
    private static int _lastTrimTick;
    private static bool _initialized;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, IntPtr dwMin, IntPtr dwMax);

    public static void Initialize()
    {
        if (_initialized) return;
        _initialized = true;

        TimerCallbackManager.AddTimer("MemoryGuard", OnTick);
    }

    private static void OnTick()
    {
        _tickCounter++;
        // Ticks count from 1, so work runs on ticks 60, 120, 180 and so on.
        if (_tickCounter % CheckEveryNTicks != 0) return;

        // One exception skips every later step this round, including the trim, and is swallowed so
        // nothing escapes the timer callback.
        try
        {
            TrimNavigationData();
            ReleaseSharedCaches();
            ReleaseResourceCaches();
            CompactManagedHeap();

            // The gap must be at least 120 ticks and _lastTrimTick starts at 0. Trims therefore
            // run at ticks 120, 240, 360, while cache release and compaction run every 60.
            if (_tickCounter - _lastTrimTick < MinTicksBetweenTrims * CheckEveryNTicks) return;
            _lastTrimTick = _tickCounter;

            TrimWorkingSet();
        }
        catch { }
    }

    private static void TrimNavigationData()
    {
        Player player = Game.Player;
        if (player == null || player.Movement == null) return;

        ushort regionId = player.Movement.Source.Region.Id;
        SingletonHolder1972.zff(new RID(regionId), 2);
    }

    private static void ReleaseSharedCaches()
    {
        MinimapDiskCache.Flush();
    }

    private static void ReleaseResourceCaches()
    {
        Client.SkillIconCache.Clear();
    }

    private static void CompactManagedHeap()
    {
        // The next full blocking collection also compacts the large object heap
        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
        // Optimized and non-blocking, so the runtime may defer or skip this collection.
        GC.Collect(2, GCCollectionMode.Optimized, false);
    }

    private static void TrimWorkingSet()
    {
        // The kernel32 call is only attempted on Windows NT platforms.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;

        // SetProcessWorkingSetSize(-1, -1) tells Windows to trim the process working set.
        try
        {
            var proc = System.Diagnostics.Process.GetCurrentProcess();
            SetProcessWorkingSetSize(proc.Handle, new IntPtr(-1), new IntPtr(-1));
        }
        catch { }
    }
}
