using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;
using vBot.Core;
using vBot.Core.Components;

namespace vBot.Core.Components;

public static class MemoryDiagnostics
{
    /// <summary>
    /// Monotonic clock shared by the snapshot rate limit and the guard interval, so wall-clock
    /// changes never shift either gate.
    /// </summary>
    private static readonly Stopwatch _sw = Stopwatch.StartNew();
    private static long _lastLogMs = 0;

    // Minimum interval between snapshots to avoid log flood / UI freeze on busy servers
    private const int MinIntervalMs = 3000;

    // ---- Memory guard constants ----
    // 125 MB — triggers Gen-2 GC at most once per guard interval
    private const long MemoryGuardThresholdBytes = 125 * 1024 * 1024L;
    private static long _lastGuardCheckMs = 0;
    // How often RuntimeMemoryGuard checks (separate from snapshot MinIntervalMs)
    private const int GuardCheckIntervalMs = 30_000;

    // GDI resource count (not exposed by Process API) — used to detect bitmap/GDI handle leaks
    [DllImport("user32.dll")]
    private static extern int GetGuiResources(IntPtr hProcess, int uiFlags);

    /// <summary>Only enabled when vBotConfig.DiagnosticsMemory is true.</summary>
    public static bool Enabled => vBotConfig.DiagnosticsMemory;

    /// <summary>
    /// Take a memory snapshot and log it.
    /// rateLimited = true  → skip if another snapshot was taken within MinIntervalMs (safe for hot paths like minimap).
    /// rateLimited = false → always log (safe for infrequent event triggers like login, floortoggle).
    /// </summary>
    public static void Snapshot(string tag, bool rateLimited = true)
    {
        if (!Enabled) return;

        if (rateLimited)
        {
            var now = _sw.ElapsedMilliseconds;
            // Only rate-limited calls update _lastLogMs, so an unlimited snapshot never delays the
            // next hot-path snapshot.
            if (now - _lastLogMs < MinIntervalMs) return;
            _lastLogMs = now;
        }

        try
        {
            using Process self = Process.GetCurrentProcess();
            // Integer division truncates, so 1,900,000 bytes shows as 1 MB.
            long ws    = self.WorkingSet64 / 1024 / 1024;
            long priv  = self.PrivateMemorySize64 / 1024 / 1024;
            long heap  = GC.GetTotalMemory(false) / 1024 / 1024;
            int  gen0  = GC.CollectionCount(0);
            int  gen1  = GC.CollectionCount(1);
            int  gen2  = GC.CollectionCount(2);

            // GDI objects (bitmaps, brushes, pens) — a leak here exhausts the OS GDI pool.
            // Process API does not expose GDI counts.
            int gdi = 0, user = 0;
            try
            {
                // Flag 0 counts GDI objects and 1 counts USER objects; a failed query returns 0,
                // so a zero can also mean failure.
                gdi  = GetGuiResources(self.Handle, 0);
                user = GetGuiResources(self.Handle, 1);
            }
            catch { /* bot may be shutting down — self.Handle can be unavailable */ }

            var sb = new StringBuilder(160);
            sb.Append($"[MemDiag] {tag}");
            sb.Append($" | WS={ws}MB");
            sb.Append($" | Private={priv}MB");
            sb.Append($" | Heap={heap}MB");
            sb.Append($" | GDI={gdi}");
            sb.Append($" GUI={user}");
            sb.Append($" | GC=[{gen0}|{gen1}|{gen2}]");
            Logger.Log(LogCategory.Performance, sb.ToString());
        }
        catch (Exception ex)
        {
            Logger.Debug("[MemoryDiagnostics] " + ex.Message);
        }
    }

    /// <summary>Force GC collect + snapshot.</summary>
    public static void ForceCollectAndLog(string tag)
    {
        // With diagnostics off, the forced collection is skipped as well as the logs.
        if (!Enabled) return;
        // Snapshot before GC (infrequent event — no rate limit needed)
        Snapshot($"{tag}.before", false);
        // The first pass queues finalizable objects, and finalizers then release what they hold.
        // The second pass reclaims those objects, which would otherwise linger until a later
        // collection.
        GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);
        GC.WaitForPendingFinalizers();
        GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);
        // Snapshot after GC to confirm heap release
        Snapshot($"{tag}.afterGC", false);
    }

    /// <summary>
    /// Called periodically. Triggers a Gen-2 GC when the managed heap exceeds the threshold.
    /// </summary>
    public static void RuntimeMemoryGuard()
    {
        var now = _sw.ElapsedMilliseconds;
        // _lastGuardCheckMs starts at 0, so the first real check comes 30 s after the class first
        // loads.
        if (now - _lastGuardCheckMs < GuardCheckIntervalMs) return;
        _lastGuardCheckMs = now;

        // false means no collection first, so the reading can include garbage that is not yet
        // collected.
        long heap = GC.GetTotalMemory(false);
        if (heap > MemoryGuardThresholdBytes)
        {
            Logger.Debug($"[MemGuard] Heap={heap / 1024 / 1024}MB exceeds threshold — triggering GC Gen2");
            // Optimized and non-blocking lets the runtime defer or skip the collection, so the
            // heap may not shrink right after this log.
            GC.Collect(2, GCCollectionMode.Optimized, blocking: false);
        }
    }
}
