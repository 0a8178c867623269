/*
 * Records when each skill and item cooldown ends, in milliseconds on a Stopwatch-based clock, and
 * reports the time left. BeginSnapshot empties both maps before Set calls refill them, and expired
 * entries are dropped only when queried. One lock guards every read and write.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace vBot.Core.Components;

/// <summary>
/// Skill + item cooldowns — map from id to the tick-count ms at which the cooldown ends.
/// Access to both maps is serialized by a single lock.
/// </summary>
public static class ServerCooldownTracker
{
    private static readonly object _lock = new();
    private static readonly Dictionary<uint, long> _skillCooldownUntil = new();
    private static readonly Dictionary<uint, long> _itemCooldownUntil = new();

    /// <summary>
    /// Clears stale snapshot entries before bulk replay.
    /// </summary>
    public static void BeginSnapshot()
    {
        lock (_lock)
        {
            _skillCooldownUntil.Clear();
            _itemCooldownUntil.Clear();
        }
    }

    public static void SetSkillCooldown(uint skillId, int remainingMs)
    {
        // Zero or negative input returns early, so it never clears an existing cooldown.
        if (remainingMs <= 0) return;
        // The timestamp divided by ticks per millisecond gives a monotonic millisecond clock; with
        // a Frequency of 10,000,000 the divisor is 10,000.
        lock (_lock) _skillCooldownUntil[skillId] = (Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000)) + remainingMs;
    }

    public static void SetItemCooldown(uint itemId, int remainingMs)
    {
        if (remainingMs <= 0) return;
        lock (_lock) _itemCooldownUntil[itemId] = (Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000)) + remainingMs;
    }

    public static bool IsSkillOnCooldown(uint skillId, out int remainingMs)
        => TryGetCooldown(_skillCooldownUntil, skillId, out remainingMs);

    public static bool IsItemOnCooldown(uint itemId, out int remainingMs)
        => TryGetCooldown(_itemCooldownUntil, itemId, out remainingMs);

    private static bool TryGetCooldown(Dictionary<uint, long> map, uint id, out int remainingMs)
    {
        lock (_lock)
        {
            remainingMs = 0;
            if (!map.TryGetValue(id, out var until)) return false;
            var rem = until - (Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000));
            // Expired entries are removed here, on lookup.
            if (rem <= 0) { map.Remove(id); return false; }
            // Clamping keeps a very long remainder from wrapping negative in the int cast.
            remainingMs = (int)Math.Min(rem, int.MaxValue);
            return true;
        }
    }
}
