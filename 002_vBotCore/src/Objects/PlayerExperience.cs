/*
 * Computes a player's experience progress and level-ups from reference level data. Each level's
 * raw requirement (Exp_C) is multiplied by a requirement scale and rounded, with a floor of 1. The
 * scale is 1.0 unless TryCalibrateRequirementScale has stored an observed ratio, and that ratio
 * applies only while the active server's ip:port key matches the one recorded with it.
 * TryGetProgress feeds the percent and progress-bar helpers, while TryApplyLevelUps spends
 * experience and raises the level.
 */
using vBot.Core.Client.ReferenceObjects;
using vBot.Shared.Objects.World.Player.Classes;

namespace vBot.Core.Objects;

public static class PlayerExperience
{
    private const double DefaultRequirementScale = 1.0;
    /// <summary>
    /// Server key and scale are written together by TryCalibrateRequirementScale; the stored scale
    /// is ignored once the active server key differs.
    /// </summary>
    private static string? _calibratedServerKey;
    private static double? _calibratedRequirementScale;

    /// <summary>
    /// Returns false with both outputs zero when the player, Clover.I, or a positive Exp_C for the
    /// player's level is missing. Negative experience is reported as 0.
    /// </summary>
    public static bool TryGetProgress(Player player, out long current, out long required)
    {
        current = 0;
        required = 0;

        if (player == null || Clover.I == null)
            return false;

        var levelRef = Clover.I.GetRefLevel(player.Level);
        if (levelRef == null || levelRef.Exp_C <= 0)
            return false;

        current = Math.Max(0, player.Experience);
        required = GetRequiredExperience(levelRef.Exp_C);
        return true;
    }

    public static long GetRequiredExperience(Player player, byte level)
    {
        if (player == null || Clover.I == null)
            return 0;

        var levelRef = Clover.I.GetRefLevel(level);
        if (levelRef == null || levelRef.Exp_C <= 0)
            return 0;

        return GetRequiredExperience(levelRef.Exp_C);
    }

    public static double GetRequirementScale()
    {
        string serverKey = GetActiveServerKey();
        if (_calibratedRequirementScale.HasValue &&
            string.Equals(_calibratedServerKey, serverKey, StringComparison.Ordinal))
        {
            return _calibratedRequirementScale.Value;
        }

        return GetDefaultRequirementScale();
    }

    /// <summary>
    /// The scale output starts as the current effective scale, so callers still get a usable value
    /// when calibration fails.
    /// </summary>
    public static bool TryCalibrateRequirementScale(byte level, long observedRequired, out double scale)
    {
        scale = GetRequirementScale();
        if (Clover.I == null || observedRequired <= 0)
            return false;

        double currentScale = GetDefaultRequirementScale();
        // Calibration only proceeds while the default scale equals 1.0 within 0.001; otherwise
        // that default is reported and nothing is stored.
        if (Math.Abs(currentScale - DefaultRequirementScale) > 0.001)
        {
            scale = currentScale;
            return false;
        }

        var levelRef = Clover.I.GetRefLevel(level);
        if (levelRef == null || levelRef.Exp_C <= 0)
            return false;

        // Example: an observed 3000 against Exp_C 1000 gives 3.0. Ratios above 120 are rejected
        // rather than clamped.
        double calibratedScale = (double)observedRequired / levelRef.Exp_C;
        if (calibratedScale <= 0 || calibratedScale > 120.0)
            return false;

        // Only the 0.1 lower bound can change the value here, lifting ratios between 0 and 0.1.
        calibratedScale = Math.Clamp(calibratedScale, 0.1, 120.0);
        _calibratedServerKey = GetActiveServerKey();
        _calibratedRequirementScale = calibratedScale;
        scale = calibratedScale;
        return true;
    }

    public static double GetPercent(Player player, bool clamp = true)
    {
        if (!TryGetProgress(player, out long current, out long required))
            return 0;

        // Example: 250 of 1000 gives 25. With clamp false, experience beyond the requirement can
        // give more than 100.
        double percent = (double)current / required * 100.0;
        return clamp ? Math.Clamp(percent, 0, 100) : Math.Max(0, percent);
    }

    public static int GetPercentInt(Player player)
    {
        // The cast truncates toward zero, so 99.9 percent reports 99.
        return (int)GetPercent(player);
    }

    public static void GetProgressBarValues(Player player, out int current, out int maximum)
    {
        current = 0;
        maximum = 1;

        if (!TryGetProgress(player, out long progressCurrent, out long required))
            return;

        // Maximum is kept at least 1, and current is held between 0 and maximum, so both fit an
        // int progress bar.
        maximum = (int)Math.Clamp(required, 1, int.MaxValue);
        current = (int)Math.Clamp(progressCurrent, 0, maximum);
    }

    /// <summary>
    /// Repeatedly spends the current level's scaled requirement from player.Experience and moves up
    /// one level. It stops when a reference is missing or invalid, experience is short, or level
    /// 255 is reached, and stopReason records which. Experience is deducted on the player as the
    /// loop runs, but Level is written only at the end, and only if it rose. Example: level 10 with
    /// 1500 exp, needing 1000 then 800, gains one level and keeps 500 exp.
    /// </summary>
    public static bool TryApplyLevelUps(Player player, out byte oldLevel, out byte newLevel, out string stopReason)
    {
        oldLevel = player != null ? player.Level : (byte)0;
        newLevel = oldLevel;
        stopReason = string.Empty;

        if (player == null || Clover.I == null)
        {
            stopReason = "Reference level data unavailable.";
            return false;
        }

        while (true)
        {
            var levelRef = Clover.I.GetRefLevel(newLevel);
            if (levelRef == null)
            {
                stopReason = $"Missing reference level {newLevel}";
                break;
            }

            if (levelRef.Exp_C <= 0)
            {
                stopReason = $"Invalid Exp_C reference on level {newLevel}: {levelRef.Exp_C}";
                break;
            }

            long required = GetRequiredExperience(levelRef.Exp_C);

            if (player.Experience < required)
            {
                stopReason = $"Insufficient experience ({player.Experience} < {required}) for level {newLevel}";
                break;
            }

            // This is checked before deducting, so a byte level cannot wrap from 255 to 0.
            if (newLevel == byte.MaxValue)
            {
                stopReason = "Player already reached maximum level.";
                break;
            }

            player.Experience = player.Experience - required;
            newLevel++;
        }

        // False also covers a stop on the first check; stopReason then says why.
        if (newLevel <= oldLevel)
            return false;

        player.Level = newLevel;
        return true;
    }

    private static long GetRequiredExperience(long referenceRequirement)
    {
        double scale = GetRequirementScale();
        // Example: Exp_C 1000 at scale 1.25 gives 1250. Halves round away from zero, and results
        // below 1 become 1.
        long required = (long)Math.Round(referenceRequirement * scale, MidpointRounding.AwayFromZero);
        return Math.Max(1, required);
    }

    private static double GetDefaultRequirementScale() => DefaultRequirementScale;

    /// <summary>
    /// Identifies the configured server as ip:port, or returns empty when no server is set.
    /// </summary>
    private static string GetActiveServerKey()
    {
        var config = Config.CurrentServer;
        if (config == null)
            return string.Empty;

        return $"{config.Ip}:{config.Port}";
    }
}
