// Short-name helpers the navigation files call: one-line forwarders to what their callers show.
namespace vBot.Core.Navigation
{
    /// <summary>Whether a preview being set came from the user rather than the autowalker: Set is the autowalker's.</summary>
    internal static class SingletonHolder2582
    {
        public static bool zln() => false;
    }
}
