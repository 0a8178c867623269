/*
 * Produces and checks lowercase-hex HMAC-SHA256 values for a challenge/response header exchange.
 * CreateChallenge signs the current one-minute time window, so every call inside the same
 * 60-second window returns the same string. ComputeResponseHmac signs a given challenge with a
 * second key. ConstantTimeEquals compares two hex strings by their decoded bytes in fixed time.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace vBot.Core.Security
{
    public static class Challenges
    {
        public const string ChallengeHeaderName = "VBOT_SEC_CHALLENGE";
        public const string ResponseHeaderName = "VBOT_SEC_RESPONSE";

        private const int MaxSkewSeconds = 300;

        private static readonly byte[] ChallengeKey = Encoding.UTF8.GetBytes("CHALLENGE_KEY_PLACEHOLDER");
        internal static readonly byte[] ResponseKey = Encoding.UTF8.GetBytes("RESPONSE_KEY_PLACEHOLDER");

        internal static string CreateChallenge()
        {
            // Integer division buckets Unix seconds into minutes; for example, 125 s and 179 s
            // both give window 2, and 180 s gives 3.
            var timeWindow = (long)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60);
            var data = Encoding.UTF8.GetBytes($"ch_{timeWindow}");
            using (var hmac = new HMACSHA256(ChallengeKey))
            {
                return ToHexString(hmac.ComputeHash(data));
            }
        }

        internal static bool ConstantTimeEquals(string expected, string provided)
        {
            if (string.IsNullOrWhiteSpace(expected) || string.IsNullOrWhiteSpace(provided)) return false;
            byte[] b1 = HexToBytes(expected);
            byte[] b2 = HexToBytes(provided);
            // A provided value that is odd-length, not hex, or of a different byte length is
            // rejected before the fixed-time compare.
            if (b2 == null || b2.Length != b1.Length) return false;
            return CryptographicOperations.FixedTimeEquals(b1, b2);
        }

        internal static byte[] ComputeResponseHmac(string challenge)
        {
            using (var hmac = new HMACSHA256(ResponseKey))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(challenge));
            }
        }

        /// <summary>
        /// Hex-encodes the ASCII bytes of the input, so "ab" becomes "6162".
        /// </summary>
        public static string NormalizeText(string hex) => ToHexString(Encoding.ASCII.GetBytes(hex));

        internal static string ToHexString(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                // "x2" writes two lowercase digits per byte, so the output is always twice the
                // byte count.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        private static byte[] HexToBytes(string hex)
        {
            // Odd lengths and non-hex characters both map to null instead of throwing.
            if (hex == null || hex.Length % 2 != 0) return null;
            try { return Convert.FromHexString(hex); }
            catch (FormatException) { return null; }
        }
    }
}
