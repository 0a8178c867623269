/*
 * Holds the state of one script run: its arguments and variables, a result value and message, and
 * completion markers. The Is* properties are views over one Flags bit field. Setting one true ORs
 * its bit in, and setting it false clears only that bit, so several control states can be set at
 * once and the rest are left alone. The constructor passes the content to Context and sets Timeout
 * to 8.
 */
using System.Net.Http;
using System.Reflection;
using vBot.Core;
using vBot.Core.Components;
using vBot.Scripting.API;

namespace vBot.Scripting;

internal sealed class ScriptContext : Context
{
    public ContextFlags Flags;
    public ScriptArgument[] Arguments;
    public ScriptVariable[] Variables;
    public int Timeout;
    public long Offset;
    public object Value;
    public object Tag;
    public string Message;
    public bool IsHandled;
    public bool IsCompleted;
    public string Source;
    internal ScriptFrame Frame;
    internal MethodBase Method;

    public bool IsBreaking
    {
        // Checks the whole Breaking mask. Each of the Is* getters follows the same pattern, so
        // each is true only when every bit of its mask is set.
        get => (Flags & ContextFlags.Breaking) == ContextFlags.Breaking;
        set
        {
            if (value) Flags |= ContextFlags.Breaking;
            else Flags &= ~ContextFlags.Breaking;
        }
    }

    public bool IsContinuing
    {
        get => (Flags & ContextFlags.Continuing) == ContextFlags.Continuing;
        set
        {
            if (value) Flags |= ContextFlags.Continuing;
            else Flags &= ~ContextFlags.Continuing;
        }
    }

    public bool IsReturning
    {
        get => (Flags & ContextFlags.Returning) == ContextFlags.Returning;
        set
        {
            if (value) Flags |= ContextFlags.Returning;
            else Flags &= ~ContextFlags.Returning;
        }
    }

    public bool IsYielding
    {
        get => (Flags & ContextFlags.Yielding) == ContextFlags.Yielding;
        set
        {
            if (value) Flags |= ContextFlags.Yielding;
            else Flags &= ~ContextFlags.Yielding;
        }
    }

    public bool IsAwaiting
    {
        get => (Flags & ContextFlags.Awaiting) == ContextFlags.Awaiting;
        set
        {
            if (value) Flags |= ContextFlags.Awaiting;
            else Flags &= ~ContextFlags.Awaiting;
        }
    }

    public bool IsThrowing
    {
        get => (Flags & ContextFlags.Throwing) == ContextFlags.Throwing;
        set
        {
            if (value) Flags |= ContextFlags.Throwing;
            else Flags &= ~ContextFlags.Throwing;
        }
    }

    public ScriptContext(string content) : base(content)
    {
        Timeout = 8;
    }
}
