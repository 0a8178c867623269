using vBot.Core.Event;
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;

namespace vBot.Core.Navigation.Autowalk;

public enum MoveCommandClassification
{
    Sent,
    Cancelled,
    Failed
}

/// <summary>
/// Moves the player: sends the movement request (0x7021: byte 1, then the destination as
/// Packet.ReadPosition reads it: region, world x, y, z) to the game server and waits for its answer (0xB021, see MovementHandler), which moves
/// the player of the world model.
/// </summary>
public sealed class MovementController
{
    public const ushort MoveRequestOpcode = Opcodes.Movement;
    public const ushort MoveResponseOpcode = Opcodes.EntityMovement;
    private const int ResponseTimeoutMs = 2000;

    public static MovementController Instance { get; } = new();

    public Player Player => Game.Player;

    /// <summary>The player's position, or null before a character is in the world.</summary>
    public Position? Position => Game.Player?.Movement.Source;

    public Position? CurrentDestination => Game.Player is { Movement.HasDestination: true } player ? player.Movement.Destination : null;

    public bool IsRunning => Game.Player?.Movement.Moving == true;

    public bool IsIdle => !IsRunning;

    public int ConsecutiveFailures { get; private set; }

    public async Task<MoveCommandClassification> SendMoveCommandAsync(Position target)
    {
        if (Game.Player == null || Kernel.Proxy == null)
        {
            ConsecutiveFailures++;
            return MoveCommandClassification.Failed;
        }

        var packet = new Packet(MoveRequestOpcode);
        packet.WriteByte(1);
        packet.WriteUShort(target.Region.Id);
        packet.WriteSingle(target.X);
        packet.WriteSingle(target.Y);
        packet.WriteSingle(target.Z);
        var uniqueId = Game.Player.UniqueId;
        var answer = new AwaitCallback(p => p.ReadUInt32() == uniqueId ? AwaitCallbackResult.Success : AwaitCallbackResult.None, MoveResponseOpcode);
        PacketManager.SendPacket(packet, PacketDestination.Server, answer);
        var answered = await Task.WhenAny(answer.Task, Task.Delay(ResponseTimeoutMs)) == answer.Task;
        ConsecutiveFailures = answered ? 0 : ConsecutiveFailures + 1;
        return answered ? MoveCommandClassification.Sent : MoveCommandClassification.Failed;
    }

    /// <summary>True once the player stands within tolerance of target; false at the timeout.</summary>
    public async Task<bool> WaitForPositionAsync(Position target, float tolerance, TimeSpan timeout, CancellationToken ct)
    {
        var until = DateTime.UtcNow + timeout;
        while (true)
        {
            if (Position is { } position && position.DistanceTo(target) <= tolerance)
                return true;
            if (DateTime.UtcNow >= until)
                return false;
            await Task.Delay(50, ct);
        }
    }
}

/// <summary>
/// The server's movement answer (0xB021): the entity id, then 1 with the destination and the
/// position the walk starts from, or 0 with the position where it stopped. A destination fires
/// OnPlayerMove (the script recorder writes it down).
/// </summary>
internal sealed class MovementHandler : IPacketHandler
{
    public ushort Opcode => MovementController.MoveResponseOpcode;

    public PacketDestination Destination => PacketDestination.Client;

    public void Invoke(Packet packet)
    {
        var player = Game.Player;
        if (player == null || packet.ReadUInt32() != player.UniqueId)
            return;

        var moving = packet.ReadByte() == 1;
        var position = packet.ReadPosition();
        player.Movement.Moving = moving;
        player.Movement.HasDestination = moving;
        if (moving)
        {
            player.Movement.Destination = position;
            player.Movement.Source = packet.ReadPosition();
            EventManager.FireEvent("OnPlayerMove");
        }
        else
        {
            player.Movement.Source = position;
        }
    }
}
