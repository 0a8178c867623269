using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;

namespace vBot.Scripting.API;

/// <summary>
/// Helpers for interacting with the local player.
/// </summary>
public static class Player
{
    /// <summary>
    /// Only one navigation runs at a time for all scripts. These statics hold the current walk's
    /// token source and its flag. The flag is volatile because the background task clears it on
    /// another thread.
    /// </summary>
    private static System.Threading.CancellationTokenSource _walkCts;
    private static volatile bool _isWalking;

    /// <summary>
    /// Game.Player is read on every access. Members below fall back to 0, false or empty when no
    /// character is loaded.
    /// </summary>
    private static vBot.Core.Objects.Player GamePlayer => Game.Player;

    // ============== Live data (direct from Silkroad client) ==============

    /// <summary>Player name (live from Silkroad client).</summary>
    public static string Name => GamePlayer?.Name ?? string.Empty;

    /// <summary>Player level (live from Silkroad client).</summary>
    public static int Level => (int)(GamePlayer?.Level ?? 0);

    /// <summary>Current hit points.</summary>
    public static int HP => GamePlayer?.Health ?? 0;

    /// <summary>Maximum hit points.</summary>
    public static int MaxHP => (int)(GamePlayer?.MaximumHealth ?? 1);

    /// <summary>Current mana/spirit points.</summary>
    public static int MP => GamePlayer?.Mana ?? 0;

    /// <summary>Maximum mana/spirit points.</summary>
    public static int MaxMP => (int)(GamePlayer?.MaximumMana ?? 1);

    /// <summary>HP as a percentage (0-100).</summary>
    public static int HPPercent => MaxHP > 0 ? (HP * 100) / MaxHP : 0;

    /// <summary>MP as a percentage (0-100).</summary>
    public static int MPPercent => MaxMP > 0 ? (MP * 100) / MaxMP : 0;

    /// <summary>Gold coins owned.</summary>
    public static ulong Gold => GamePlayer?.Gold ?? 0;

    /// <summary>Accumulated experience points.</summary>
    public static long Experience => GamePlayer?.Experience ?? 0;

    /// <summary>Available skill points to spend.</summary>
    public static uint SkillPoints => GamePlayer?.SkillPoints ?? 0;

    /// <summary>Accumulated skill experience.</summary>
    public static uint SkillExperience => GamePlayer?.SkillExperience ?? 0;

    /// <summary>Free stat points to allocate.</summary>
    public static ushort StatPoints => (ushort)(GamePlayer?.StatPoints ?? 0);

    /// <summary>Maximum level the character can reach.</summary>
    public static int MaxLevel => GamePlayer?.MaxLevel ?? 0;

    /// <summary>Whether the player is currently dead.</summary>
    public static bool IsDead => GamePlayer?.State?.LifeState == LifeState.Dead;

    /// <summary>Unique entity ID of the player in the client.</summary>
    public static uint UniqueId => GamePlayer?.UniqueId ?? 0;

    /// <summary>Strength stat.</summary>
    public static int Strength => GamePlayer?.Strength ?? 0;

    /// <summary>Intelligence stat.</summary>
    public static int Intelligence => GamePlayer?.Intelligence ?? 0;

    /// <summary>Physical attack damage minimum.</summary>
    public static uint PhysicalAttackMin => GamePlayer?.PhysicalAttackMin ?? 0;

    /// <summary>Physical attack damage maximum.</summary>
    public static uint PhysicalAttackMax => GamePlayer?.PhysicalAttackMax ?? 0;

    /// <summary>Magical attack damage minimum.</summary>
    public static uint MagicalAttackMin => GamePlayer?.MagicalAttackMin ?? 0;

    /// <summary>Magical attack damage maximum.</summary>
    public static uint MagicalAttackMax => GamePlayer?.MagicalAttackMax ?? 0;

    /// <summary>Physical defense.</summary>
    public static int PhysicalDefense => GamePlayer?.PhysicalDefence ?? 0;

    /// <summary>Magical defense.</summary>
    public static int MagicalDefense => GamePlayer?.MagicalDefence ?? 0;

    /// <summary>Hit rate (accuracy).</summary>
    public static int HitRate => GamePlayer?.HitRate ?? 0;

    /// <summary>Parry rate (dodge).</summary>
    public static int ParryRate => GamePlayer?.ParryRate ?? 0;

    /// <summary>Whether the player is currently in combat.</summary>
    public static bool InCombat => GamePlayer?.InCombat ?? false;

    /// <summary>Whether the player is currently performing an action.</summary>
    public static bool InAction => GamePlayer?.InAction ?? false;

    /// <summary>Whether the player can attack (not stunned/frozen).</summary>
    public static bool CanAttack => GamePlayer?.CanAttack ?? false;

    /// <summary>Whether the player is mounted.</summary>
    public static bool IsMounted => GamePlayer?.OnTransport ?? false;

    /// <summary>Whether the player is in berzerk mode.</summary>
    public static bool IsBerzerking => GamePlayer?.Berzerking ?? false;

    /// <summary>Berserk gauge points.</summary>
    public static int BerzerkPoints => GamePlayer?.BerzerkPoints ?? 0;

    /// <summary>Whether the player can enter berzerk mode.</summary>
    public static bool CanBerzerk => GamePlayer?.CanEnterBerzerk ?? false;

    /// <summary>Whether the player is exchanging items.</summary>
    public static bool IsExchanging => GamePlayer?.Exchanging ?? false;

    /// <summary>Daily PK count (player kills).</summary>
    public static int DailyPK => GamePlayer?.DailyPK ?? 0;

    /// <summary>Total PK count.</summary>
    public static int TotalPK => GamePlayer?.TotalPK ?? 0;

    /// <summary>PK penalty points.</summary>
    public static uint PKPenaltyPoints => GamePlayer?.PKPenaltyPoint ?? 0;

    /// <summary>Whether the player is currently inside a dungeon.</summary>
    public static bool IsInDungeon => GamePlayer?.IsInDungeon ?? false;

    /// <summary>Whether the player is a GM (Game Master).</summary>
    public static bool IsGameMaster => GamePlayer?.IsGameMaster ?? false;

    // ============== Party/Guild (Silkroad client) ==============

    /// <summary>Guild name (from SpawnedPlayer entity, or empty if none).</summary>
    public static string GuildName
    {
        get
        {
            try
            {
                // The guild comes from the spawned entry whose name matches the local player's,
                // ignoring case. With no character the name is null, nothing matches, and the
                // result is empty. Any exception also yields empty.
                if (!SpawnManager.TryGetEntity<SpawnedPlayer>(p =>
                    p.Name?.Equals(GamePlayer?.Name, StringComparison.OrdinalIgnoreCase) == true,
                    out SpawnedPlayer self))
                    return string.Empty;
                return self?.Guild ?? string.Empty;
            }
            catch { return string.Empty; }
        }
    }

    // ============== Targeting ==============

    /// <summary>Unique ID of the currently selected/targeted entity, or 0.</summary>
    public static uint TargetId
    {
        get
        {
            // A client selection takes precedence. The player's own TargetId is used only when
            // nothing is selected.
            var selected = Game.SelectedEntity;
            if (selected != null) return selected.UniqueId;
            return GamePlayer?.TargetId ?? 0;
        }
    }

    /// <summary>Unique ID of the currently selected/highlighted entity in the client, or 0.</summary>
    public static uint SelectedEntityId => Game.SelectedEntity?.UniqueId ?? 0;

    // ============== Actions ==============

    /// <summary>Enter berzerk mode (if available).</summary>
    public static bool EnterBerzerk()
    {
        if (GamePlayer == null || !GamePlayer.CanEnterBerzerk)
            return false;
        GamePlayer.EnterBerzerkMode();
        return true;
    }

    /// <summary>Use vigor potion.</summary>
    public static bool UseVigorPotion()
    {
        return GamePlayer?.UseVigorPotion() ?? false;
    }

    /// <summary>Use a universal pill.</summary>
    public static bool UseUniversalPill()
    {
        return GamePlayer?.UseUniversalPill() ?? false;
    }

    /// <summary>Use a purification pill (cures pet intoxication).</summary>
    public static bool UsePurificationPill()
    {
        return GamePlayer?.UsePurificationPill() ?? false;
    }

    /// <summary>Equip ammunition if available.</summary>
    public static void EquipAmmunition()
    {
        GamePlayer?.EquipAmmunition();
    }

    /// <summary>
    /// Gets the amount of ammunition in the inventory (not counting the equipped stack).
    /// </summary>
    public static int AmmunitionCount => GamePlayer?.GetAmmunitionAmount(false) ?? 0;

    // ============== World / Space position (Silkroad client) ==============

    /// <summary>Current region ID of the player.</summary>
    public static ushort RegionId => GamePlayer?.Movement.Source.Region.Id ?? 0;

    /// <summary>World X coordinate of the player.</summary>
    public static float X => GamePlayer?.Movement.Source.X ?? 0f;

    /// <summary>World Y coordinate of the player.</summary>
    public static float Y => GamePlayer?.Movement.Source.Y ?? 0f;

    /// <summary>World Z offset coordinate of the player (local elevation).</summary>
    public static float Z => GamePlayer?.Movement.Source.ZOffset ?? 0f;

    /// <summary>World X coordinate with local entity offset.</summary>
    public static float XOffset => GamePlayer?.Movement.Source.XOffset ?? 0f;

    /// <summary>World Y coordinate with local entity offset.</summary>
    public static float YOffset => GamePlayer?.Movement.Source.YOffset ?? 0f;

    /// <summary>
    /// Moves the player to the specified world coordinates in the current region.
    /// </summary>
    public static bool MoveTo(float x, float y)
    {
        if (GamePlayer == null) return false;
        // The destination reuses the current region, so x and y are read in that region's
        // coordinates.
        Region currentRegion = GamePlayer.Movement.Source.Region;
        var destination = new Position(x, y, currentRegion);
        return GamePlayer.MoveTo(destination);
    }

    /// <summary>
    /// Navigates the player to the destination using the built-in NavMesh A* pathfinding.
    /// Starts walking in the background and returns immediately.
    /// Calling this again before completion cancels the previous navigation.
    /// Use <see cref="StopWalk"/> to cancel manually or <see cref="IsWalking"/> to check state.
    /// </summary>
    /// <param name="x">Destination world X coordinate.</param>
    /// <param name="y">Destination world Y coordinate.</param>
    /// <returns>True if the navigation was started successfully.</returns>
    public static bool WalkTo(float x, float y)
    {
        if (GamePlayer == null) return false;
        Position src = GamePlayer.Movement.Source;
        // The destination carries no region. ZOffset, WorldId and LayerId are copied from the
        // current position so the walk keeps the same world and layer.
        var dest = new Position(x, y, default) { ZOffset = src.ZOffset, WorldId = src.WorldId, LayerId = src.LayerId };
        return StartWalk(dest);
    }

    /// <summary>
    /// Navigates the player to the destination using the built-in NavMesh A* pathfinding.
    /// </summary>
    public static bool WalkTo(ushort regionId, float x, float y, float z = 0f)
    {
        if (GamePlayer == null) return false;
        var region = new Region(regionId);
        // Only a dungeon region is attached to the destination. Outside dungeons, regionId is used
        // just for the IsDungeon test.
        Position dest = region.IsDungeon
            ? new Position(x, y, region) { ZOffset = z }
            : new Position(x, y, default) { ZOffset = z };
        return StartWalk(dest);
    }

    /// <summary>Stops any walking navigation.</summary>
    public static void StopWalk()
    {
        // The field is cleared before cancelling, so the running task's finally block sees a
        // different source and leaves the walk state alone. Exceptions from Cancel and Dispose are
        // swallowed, so stopping never throws.
        var cts = _walkCts;
        _walkCts = null;
        _isWalking = false;
        if (cts != null)
        {
            try { cts.Cancel(); } catch { }
            try { cts.Dispose(); } catch { }
        }
    }

    /// <summary>Whether a walking navigation is currently active.</summary>
    public static bool IsWalking => _isWalking;

    private static readonly vBot.Core.Navigation.Autowalk.NavMeshAutowalker _autowalker =
        new vBot.Core.Navigation.Autowalk.NavMeshAutowalker();

    private static bool StartWalk(Position destination)
    {
        // Stopping first keeps at most one navigation alive. The previous token is cancelled
        // before the new source is published.
        StopWalk();
        var cts = new System.Threading.CancellationTokenSource();
        _walkCts = cts;
        _isWalking = true;

        // This is fire and forget: true only means the walk was started. Failures surface as log
        // warnings, never as a return value or an exception.
        System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                var result = await _autowalker.WalkToPositionAsync(destination, null, cts.Token);
                // A failed result after cancellation is expected and is not logged.
                if (!cts.Token.IsCancellationRequested && !result.Success)
                    Log.Warn("WalkTo failed: " + (result.Error ?? "unknown error"));
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Log.Warn("WalkTo error: " + ex.Message); }
            finally
            {
                // Only the walk that is still current may clear the shared state. A walk replaced
                // by a newer StartWalk must not reset the newer walk's flag.
                if (_walkCts == cts)
                {
                    _isWalking = false;
                    _walkCts = null;
                }
            }
        });
        return true;
    }

    /// <summary>Uses a return scroll from inventory if available. Returns true if one was found and used.</summary>
    public static bool UseReturnScroll()
    {
        return GamePlayer?.UseReturnScroll() ?? false;
    }

    /// <summary>Use a health potion.</summary>
    public static void UseHealthPotion() => GamePlayer?.UseHealthPotion();

    /// <summary>Use a mana potion.</summary>
    public static void UseManaPotion() => GamePlayer?.UseManaPotion();

    // ============== Trace ==============
    private static bool TryInvokePlayersTraceBridge(string methodName, params object[] args)
    {
        try
        {
            // The type is resolved by name at run time, so this assembly needs no reference to
            // vBot.Players. If the assembly or type is absent, GetType returns null (throwOnError
            // is false), and the caller falls back to its own path.
            System.Type bridgeType = System.Type.GetType("vBot.Players.PlayerTraceBridge, vBot.Players", false);
            System.Reflection.MethodInfo bridgeMethod = bridgeType?.GetMethod(
                methodName,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (bridgeMethod == null)
                return false;

            // args must match the bridge method's parameters. If the call throws, including a
            // TargetInvocationException from inside the bridge, false is returned and the caller's
            // fallback runs as well.
            bridgeMethod.Invoke(null, args);
            return true;
        }
        catch (Exception ex)
        {
            Log.Debug("Failed to invoke Players trace bridge '" + methodName + "': " + ex.Message);
            return false;
        }
    }

    /// <summary>Starts tracing a nearby player to follow as a leader.</summary>
    public static void StartTrace(string playerName)
    {
        // A null or empty name is ignored without a log entry.
        if (string.IsNullOrEmpty(playerName)) return;

        if (TryInvokePlayersTraceBridge("StartTraceByName", playerName))
            return;

        if (!Game.Ready)
        {
            Log.Warn("Cannot trace: not in game");
            return;
        }

        // Only players in the spawn list can be traced. The name match ignores case.
        if (!SpawnManager.TryGetEntity<SpawnedPlayer>(p =>
            string.Equals(p.Name, playerName, StringComparison.OrdinalIgnoreCase),
            out SpawnedPlayer target))
        {
            Log.Warn("Cannot trace: player not found nearby (" + playerName + ")");
            return;
        }

        // The packet is built only after the target was found, so the UniqueId written last
        // belongs to a spawned player.
        var packet = new vBot.Core.Network.Packet(0x7074);
        packet.WriteByte(0x01);
        packet.WriteByte(0x03);
        packet.WriteByte(0x01);
        packet.WriteUInt(target.UniqueId);
        vBot.Core.Network.PacketManager.SendPacket(packet, vBot.Core.Network.PacketDestination.Server);

        // The keys are written right after sending, without waiting for a server reply. IsTracing
        // and TracingPlayer read these keys.
        PlayerConfig.Set<string>("vBot.CommandCenter.CurrentLeader", playerName);
        PlayerConfig.Set<bool>("vBot.Party.TracePlayer", true);
        PlayerConfig.Set<string>("vBot.Party.TracePlayerName", playerName);

        Log.Info($"Started tracing player: {playerName}");
    }

    /// <summary>Stops any active trace.</summary>
    public static void StopTrace()
    {
        if (TryInvokePlayersTraceBridge("StopTrace"))
            return;

        // Config is reset before the packet is sent, so state reads as stopped even if sending
        // throws. That exception is swallowed.
        PlayerConfig.Set<string>("vBot.CommandCenter.CurrentLeader", "");
        PlayerConfig.Set<bool>("vBot.Party.TracePlayer", false);
        PlayerConfig.Set<string>("vBot.Party.TracePlayerName", string.Empty);

        try
        {
            var packet = new vBot.Core.Network.Packet(0x7074);
            packet.WriteByte(0x02);
            vBot.Core.Network.PacketManager.SendPacket(packet, vBot.Core.Network.PacketDestination.Server);
        }
        catch { }

        // Stop the character if they are still walking towards the target
        try
        {
            MoveTo(X, Y);
        }
        catch { }

        Log.Info("Stopped tracing");
    }

    /// <summary>Whether a trace is currently active.</summary>
    public static bool IsTracing => PlayerConfig.Get<bool>("vBot.Party.TracePlayer", false);

    /// <summary>Currently traced player name.</summary>
    public static string TracingPlayer => PlayerConfig.Get<string>("vBot.Party.TracePlayerName", string.Empty);

    /// <summary>Get all character data as a dictionary (convenience method).</summary>
    public static Dictionary<string, object> GetData()
    {
        // Each value re-reads the live player, so entries may come from slightly different
        // moments. Boxed values keep their property types: gold is ulong, region is ushort and x
        // is float, so scripts must cast to match.
        return new Dictionary<string, object>
        {
            ["name"] = Name,
            ["level"] = Level,
            ["hp"] = HP,
            ["max_hp"] = MaxHP,
            ["mp"] = MP,
            ["max_mp"] = MaxMP,
            ["hp_percent"] = HPPercent,
            ["mp_percent"] = MPPercent,
            ["gold"] = Gold,
            ["experience"] = Experience,
            ["skill_points"] = SkillPoints,
            ["stat_points"] = StatPoints,
            ["strength"] = Strength,
            ["intelligence"] = Intelligence,
            ["phys_attack_min"] = PhysicalAttackMin,
            ["phys_attack_max"] = PhysicalAttackMax,
            ["mag_attack_min"] = MagicalAttackMin,
            ["mag_attack_max"] = MagicalAttackMax,
            ["phys_defense"] = PhysicalDefense,
            ["mag_defense"] = MagicalDefense,
            ["hit_rate"] = HitRate,
            ["parry_rate"] = ParryRate,
            ["in_combat"] = InCombat,
            ["is_berzerking"] = IsBerzerking,
            ["berzerk_points"] = BerzerkPoints,
            ["is_mounted"] = IsMounted,
            ["daily_pk"] = DailyPK,
            ["total_pk"] = TotalPK,
            ["guild"] = GuildName,
            ["is_dead"] = IsDead,
            ["unique_id"] = UniqueId,
            ["region"] = RegionId,
            ["x"] = X,
            ["y"] = Y,
            ["z"] = Z,
        };
    }
}
