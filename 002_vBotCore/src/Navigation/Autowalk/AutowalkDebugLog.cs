/*
 * A logging sink whose Write ignores its message, so calls do no work.
 */
using System.Runtime.CompilerServices;

namespace vBot.Core.Navigation.Autowalk;

public static class AutowalkDebugLog
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Write(string message)
    {
    }
}
