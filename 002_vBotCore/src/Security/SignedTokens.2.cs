namespace vBot.Core.Security
{
    /// <summary>
    /// The constants the signed strings are built with, which no file of the checkout holds.
    /// </summary>
    public static partial class SignedTokens
    {
        private const string Separator = "|";

        private const string Domain = nameof(SignedTokens);

        private const long MaxGrantLifetimeSeconds = 3600;

        private const long ClockSkewSeconds = 300;
    }
}
