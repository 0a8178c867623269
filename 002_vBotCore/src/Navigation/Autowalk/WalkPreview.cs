/*
 * Holds a shared waypoint list under a lock, and Active tells whether there is a path to show. Set
 * stores a whole path, SetRemaining rebuilds it from the current position onward, and Clear
 * empties it. GetWaypoints hands out a copy, so callers never see the list change under them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core.Objects;

namespace vBot.Core.Navigation.Autowalk;

public static class WalkPreview
{
    private static readonly object Lock = new object();

    private static List<Position> _waypoints = new List<Position>();

    public static bool Active { get; private set; }

    public static bool IsManual { get; private set; }

    public static void Set(IEnumerable<Position> waypoints)
    {
        lock (Lock)
        {
            _waypoints = waypoints?.ToList() ?? new List<Position>();
            Active = _waypoints.Count > 0;
            // IsManual is refreshed only here and reset by Clear. SetRemaining leaves it
            // unchanged.
            IsManual = SingletonHolder2582.zln();
        }
    }

    public static void SetRemaining(IEnumerable<Position> waypoints, int startIndex, Position currentPosition)
    {
        lock (Lock)
        {
            List<Position> all = waypoints?.ToList() ?? new List<Position>();
            if (all.Count == 0)
            {
                _waypoints = new List<Position>();
                Active = false;
                return;
            }
            startIndex = Math.Clamp(startIndex, 0, all.Count);
            List<Position> remaining = new List<Position>();
            remaining.Add(currentPosition);
            for (int i = startIndex; i < all.Count; i++)
            {
                // Points closer than the ConstantProvider threshold to the last kept point are
                // skipped, which thins the path.
                if (remaining[remaining.Count - 1].DistanceTo(all[i]) > ConstantProvider.neg(3))
                {
                    remaining.Add(all[i]);
                }
            }
            _waypoints = remaining;
            // The path must hold more than the current position alone, so a startIndex past the
            // end leaves the preview inactive.
            Active = _waypoints.Count > 1;
        }
    }

    public static void Clear()
    {
        lock (Lock)
        {
            IsManual = false;
            _waypoints = new List<Position>();
            Active = false;
        }
    }

    public static List<Position> GetWaypoints()
    {
        lock (Lock)
        {
            return _waypoints.ToList();
        }
    }
}
