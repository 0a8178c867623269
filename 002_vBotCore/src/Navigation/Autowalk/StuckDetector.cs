/*
 * Keeps a bounded queue of timestamped X/Z positions under a lock and judges from the newest five
 * whether movement has stalled. RecordPosition feeds the queue, IsStuck reads a copy of it, and
 * Reset empties it, all under the same lock. Stuck means three things hold together: at least 800
 * ms passed across those five samples, the first and last samples lie within 4 units of each
 * other, and every sample stays within 10 units of their average point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace vBot.Core.Navigation.Autowalk;

public sealed class StuckDetector
{
    private readonly Queue<PositionSnapshot> _history;

    private readonly object _historyLock;

    private const float StuckRadiusThreshold = 10f;

    private const int MinHistoryForDetection = 5;

    private const int MinTimespanMsForDetection = 800;

    private const float MaxNetDisplacementForStuck = 4f;

    public void RecordPosition(float x, float z)
    {
        lock (_historyLock)
        {
            _history.Enqueue(new PositionSnapshot(x, z, DateTime.UtcNow));
            // The oldest entries are dropped so the queue never grows past the configured cap.
            while (_history.Count > ConstantProvider.ned(16))
            {
                _history.Dequeue();
            }
        }
    }

    public bool IsStuck()
    {
        PositionSnapshot[] snapshot;
        lock (_historyLock)
        {
            if (_history.Count < MinHistoryForDetection)
            {
                return false;
            }
            // Copying the queue while holding the lock lets the distance math below run without
            // holding it.
            snapshot = _history.ToArray();
        }
        List<PositionSnapshot> recent = new List<PositionSnapshot>(MinHistoryForDetection);
        for (int i = Math.Max(0, snapshot.Length - MinHistoryForDetection); i < snapshot.Length; i++)
        {
            recent.Add(snapshot[i]);
        }
        TimeSpan timeSpan = recent[recent.Count - 1].Timestamp - recent[0].Timestamp;
        if (timeSpan.TotalMilliseconds < MinTimespanMsForDetection)
        {
            return false;
        }
        // The net displacement check comes first. For example, a start at (0,0) and an end at
        // (3,3) are about 4.24 units apart, so this counts as moving and returns false before the
        // radius is computed.
        if (Distance(recent[0].X, recent[0].Z, recent[recent.Count - 1].X, recent[recent.Count - 1].Z) > MaxNetDisplacementForStuck)
        {
            return false;
        }
        if (CalculateBoundingRadius(recent) < StuckRadiusThreshold)
        {
            return true;
        }
        return false;
    }

    public void Reset()
    {
        lock (_historyLock)
        {
            _history.Clear();
        }
    }

    private float CalculateBoundingRadius(List<PositionSnapshot> positions)
    {
        if (positions.Count == 0)
        {
            return ConstantProvider.nef(16);
        }
        float centerX = positions.Average((PositionSnapshot p) => p.X);
        float centerZ = positions.Average((PositionSnapshot p) => p.Z);
        return positions.Max((PositionSnapshot p) => Distance(p.X, p.Z, centerX, centerZ));
    }

    private static float Distance(float x1, float z1, float x2, float z2)
    {
        float num = x1 - x2;
        float num2 = z1 - z2;
        return (float)Math.Sqrt(num * num + num2 * num2);
    }

    public StuckDetector()
    {
        _history = new Queue<PositionSnapshot>(ConstantProvider.ned(16));
        _historyLock = new object();
    }

    private record PositionSnapshot(float X, float Z, DateTime Timestamp);
}
