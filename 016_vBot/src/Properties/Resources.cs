namespace vBot.Properties
{
    /// <summary>
    /// The program's images. The art is not in the sources: each is a blank placeholder of the
    /// size its control shows.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Logo => new Bitmap(129, 129);

        internal static Icon botIcon => Icon.FromHandle(new Bitmap(32, 32).GetHicon());
    }
}
