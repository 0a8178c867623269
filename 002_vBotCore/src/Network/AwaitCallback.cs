namespace vBot.Core.Network;

public enum AwaitCallbackResult
{
    /// <summary>Not the awaited packet (or nothing came in time); keep waiting.</summary>
    None,
    Success,
    Fail,
    ConditionFailed
}

/// <summary>
/// Waits for a packet of one opcode. The check decides on each such packet: Success or Fail end
/// the wait, None and ConditionFailed keep waiting. Without a check the first packet succeeds.
/// </summary>
public class AwaitCallback
{
    private readonly Func<Packet, AwaitCallbackResult>? _check;
    private readonly TaskCompletionSource<bool> _done = new();

    public AwaitCallback(Func<Packet, AwaitCallbackResult>? check, ushort opcode)
    {
        _check = check;
        Opcode = opcode;
    }

    public ushort Opcode { get; }

    /// <summary>The awaited packet came and passed the check.</summary>
    public bool IsCompleted { get; private set; }

    /// <summary>Success, Fail, or None while nothing ended the wait.</summary>
    public AwaitCallbackResult Result { get; private set; }

    /// <summary>True on success, false on failure.</summary>
    public Task<bool> Task => _done.Task;

    public bool IsClosed => _done.Task.IsCompleted;

    internal void Invoke(Packet packet)
    {
        if (IsClosed || packet.Opcode != Opcode)
            return;

        var result = _check?.Invoke(packet) ?? AwaitCallbackResult.Success;
        if (result != AwaitCallbackResult.Success && result != AwaitCallbackResult.Fail)
            return;

        Result = result;
        IsCompleted = result == AwaitCallbackResult.Success;
        _done.TrySetResult(IsCompleted);
    }

    /// <summary>Blocks until the wait ends or the time is up; a timeout gives None.</summary>
    public AwaitCallbackResult AwaitResponse(int timeoutMs = 5000)
    {
        _done.Task.Wait(timeoutMs);
        PacketManager.RemoveCallback(this);
        return Result;
    }
}
