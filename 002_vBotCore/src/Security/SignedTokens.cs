/*
 * Builds canonical text forms of login responses, feature grants and purpose/capability payloads.
 * It checks ECDSA-SHA256 signatures over those forms against the embedded public key. Builders
 * sort list inputs ordinally and map null strings to empty, so the signer and verifier produce
 * identical bytes. Verifiers decode Base64 signatures and return false on any failure instead of
 * throwing. IsSessionValid makes its field and time checks before any signature work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using vBot.Core.Auth.Models;
using vBot.Update.Core.Services;

namespace vBot.Core.Security
{
    public static partial class SignedTokens
    {
        /// <summary>
        /// Every verification imports this PEM, so accepted signatures must come from its matching
        /// private key.
        /// </summary>
        private const string PublicKey = "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEGXLw4tiy9kUaOsahLxS5BnJGWOzv\nB1uRzahbDkMunTIUojWyokhMZ8ZkPxCHrVv4ie0oLmWOiaO/NgY24KDx4A==\n-----END PUBLIC KEY-----\n";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildPayload(string purpose, IEnumerable<string> capabilities, string username, DateTime sentAt)
        {
            // Null capabilities count as empty. Copying before sorting leaves the caller's
            // sequence untouched, and ordinal order makes {"b","a"} and {"a","b"} both yield
            // "a,b".
            var items = new List<string>(capabilities ?? Array.Empty<string>());
            items.Sort(StringComparer.Ordinal);

            var sb = new StringBuilder();
            sb.Append(purpose ?? string.Empty);
            sb.Append(Separator);
            sb.Append(string.Join(",", items));
            sb.Append(Separator);
            sb.Append(username ?? string.Empty);
            sb.Append(Separator);
            // Only Ticks is written, so two DateTimes with equal ticks but different Kind produce
            // the same payload.
            sb.Append(sentAt.Ticks);

            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool VerifyPayload(string purpose, IEnumerable<string> capabilities, string username, DateTime sentAt, string signature)
        {
            // Null or whitespace signatures, and signatures that are not valid Base64, fail before
            // the payload is built.
            if (string.IsNullOrWhiteSpace(signature))
                return false;

            byte[] sigBytes;
            try
            {
                sigBytes = Convert.FromBase64String(signature);
            }
            catch
            {
                return false;
            }

            string payload = BuildPayload(purpose, capabilities, username, sentAt);
            byte[] data = Encoding.UTF8.GetBytes(payload);

            try
            {
                using (var ecdsa = new PemECDsa())
                {
                    ecdsa.ImportFromPem(PublicKey);
                    return ecdsa.VerifyData(data, sigBytes, HashAlgorithmName.SHA256);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // The payload bytes are cleared after VerifyData has produced its result.
                CryptographicOperations.ZeroMemory(data);
            }
        }

        public static bool IsTokenValid(LoginResponse response, string nonce)
        {
            // A null response or a missing signature is rejected before any cryptographic work.
            if (response == null || string.IsNullOrWhiteSpace(response.Signature))
                return false;

            return Verify(BuildResponseString(response, nonce), response.Signature);
        }

        public static bool IsSessionValid(FeatureGrantResponse grant, string username, string feature, string machineId, string nonce, DateTimeOffset now)
        {
            if (grant == null || !grant.Granted || string.IsNullOrWhiteSpace(grant.Signature))
                return false;

            // Feature and nonce must match the request exactly, compared case-sensitively, so a
            // grant for another feature or request is refused.
            if (!string.Equals(grant.Feature, feature, StringComparison.Ordinal)
                || !string.Equals(grant.Nonce, nonce, StringComparison.Ordinal))
                return false;

            // Lifetime must be positive and no longer than MaxGrantLifetimeSeconds. For example,
            // IssuedAt 1000 with ExpiresAt 1000 is rejected.
            if (grant.ExpiresAt <= grant.IssuedAt || grant.ExpiresAt - grant.IssuedAt > MaxGrantLifetimeSeconds)
                return false;

            // A grant may be issued at most ClockSkewSeconds in the future relative to now.
            if (grant.IssuedAt > now.ToUnixTimeSeconds() + ClockSkewSeconds)
                return false;

            // A grant expires strictly after ExpiresAt; when now equals ExpiresAt, it still
            // passes.
            if (grant.ExpiresAt < now.ToUnixTimeSeconds())
                return false;

            // Username and machineId come from the caller, not the grant, so the signature only
            // verifies for the local identity. Feature and Nonce come from the grant but were
            // already checked to equal the arguments.
            var payload = BuildSessionString(username, grant.Feature, machineId, grant.Granted, grant.IssuedAt, grant.ExpiresAt, grant.Nonce);
            return Verify(payload, grant.Signature);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string BuildResponseString(LoginResponse response, string nonce)
        {
            // Features are copied and ordinally sorted so that their order in the response does
            // not change the signed text.
            var features = response.Features != null ? new List<string>(response.Features) : new List<string>();
            features.Sort(StringComparer.Ordinal);

            var sb = new StringBuilder();
            // AppendLine ends each field with Environment.NewLine, so the signed bytes depend on
            // the platform's newline. Line order is fixed and must match the signer.
            sb.AppendLine(Domain);
            // The username enters as its SHA-256 hex digest, not as raw text.
            sb.AppendLine(ComputeHash(response.Username ?? string.Empty));
            sb.AppendLine(response.UserId.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(response.Plan.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(response.Role ?? string.Empty);
            sb.AppendLine(string.Join(",", features));
            sb.AppendLine(nonce ?? string.Empty);
            sb.AppendLine(response.ExpiresAt.Ticks.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(response.IsAdmin ? "1" : "0");
            sb.AppendLine(response.SessionId ?? string.Empty);
            sb.AppendLine(response.MachineId ?? string.Empty);
            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string BuildSessionString(string username, string feature, string machineId, bool granted, long issuedAt, long expiresAt, string nonce)
        {
            var sb = new StringBuilder();
            sb.AppendLine(Domain);
            // The username is hashed here the same way as in BuildResponseString.
            sb.AppendLine(ComputeHash(username ?? string.Empty));
            sb.AppendLine(feature ?? string.Empty);
            sb.AppendLine(machineId ?? string.Empty);
            sb.AppendLine(granted ? "1" : "0");
            sb.AppendLine(issuedAt.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(expiresAt.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(nonce ?? string.Empty);
            return sb.ToString();
        }

        /// <summary>
        /// Shared by IsTokenValid and IsSessionValid. A null or non-Base64 signature throws during
        /// decoding and returns false.
        /// </summary>
        private static bool Verify(string payload, string signature)
        {
            byte[] sigBytes;
            try
            {
                sigBytes = Convert.FromBase64String(signature);
            }
            catch
            {
                return false;
            }

            byte[] data = Encoding.UTF8.GetBytes(payload);

            try
            {
                using (var ecdsa = new PemECDsa())
                {
                    ecdsa.ImportFromPem(PublicKey);
                    return ecdsa.VerifyData(data, sigBytes, HashAlgorithmName.SHA256);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                CryptographicOperations.ZeroMemory(data);
                // Both the payload and the decoded signature bytes are cleared whatever the
                // outcome.
                CryptographicOperations.ZeroMemory(sigBytes);
            }
        }

        /// <summary>
        /// Returns 64 lowercase hex characters and clears the input and hash bytes afterward.
        /// </summary>
        private static string ComputeHash(string input)
        {
            byte[] data = Encoding.UTF8.GetBytes(input);
            byte[] hash = SHA256.HashData(data);

            try
            {
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
            finally
            {
                CryptographicOperations.ZeroMemory(data);
                CryptographicOperations.ZeroMemory(hash);
            }
        }

        /// <summary>
        /// Signs the same canonical string that VerifyPayload checks and returns it as Base64. With
        /// no catch block, an invalid PEM or signing error propagates to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SignPayload(string purpose, IEnumerable<string> capabilities, string username, DateTime sentAt, string privateKeyPem)
        {
            string signature = null;
            string payload = BuildPayload(purpose, capabilities, username, sentAt);
            byte[] data = Encoding.UTF8.GetBytes(payload);

            try
            {
                using (var ecdsa = new PemECDsa())
                {
                    ecdsa.ImportFromPem(privateKeyPem);
                    byte[] sigBytes = ecdsa.SignData(data, HashAlgorithmName.SHA256);
                    signature = Convert.ToBase64String(sigBytes);
                    CryptographicOperations.ZeroMemory(sigBytes);
                }
            }
            finally
            {
                CryptographicOperations.ZeroMemory(data);
            }

            return signature;
        }
    }
}
