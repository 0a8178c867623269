namespace vBot.Scripting;

/// <summary>The base of a running script's state (ScriptContext): the source it runs.</summary>
internal class Context
{
    public string Content { get; }

    public Context(string content) => Content = content;
}

/// <summary>The states of a ScriptContext, one bit each.</summary>
[Flags]
internal enum ContextFlags
{
    None = 0,
    Breaking = 1,
    Continuing = 2,
    Returning = 4,
    Yielding = 8,
    Awaiting = 16,
    Throwing = 32
}

internal sealed class ScriptArgument { }

internal sealed class ScriptVariable { }

internal sealed class ScriptFrame { }
