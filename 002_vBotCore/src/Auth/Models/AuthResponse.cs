using System;
using System.Collections.Generic;

namespace vBot.Core.Auth.Models
{
    /// <summary>
    /// The outcome every licence-server answer carries: a success flag, a status code and a
    /// message. Read from the JSON bodies by property name, case ignored.
    /// </summary>
    public class AuthResponse
    {
        public bool Success { get; set; }

        public string Status { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Sign-up answer.
    /// </summary>
    public class ActionResponse : AuthResponse
    {
    }

    /// <summary>
    /// Login answer: the session, its licence data and the signature SignedTokens checks.
    /// </summary>
    public class LoginResponse : AuthResponse
    {
        public string Token { get; set; }

        public string RefreshToken { get; set; }

        public string VerificationKey { get; set; }

        public int UserId { get; set; }

        public string Username { get; set; }

        public int Plan { get; set; }

        public string PlanName { get; set; }

        public string LicenseTier { get; set; }

        public string Role { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsTrial { get; set; }

        public DateTime? TrialEnd { get; set; }

        public bool IsActive { get; set; }

        public DateTime ExpiresAt { get; set; }

        public List<string> Features { get; set; }

        public string SessionId { get; set; }

        public string MachineId { get; set; }

        public string Signature { get; set; }
    }

    /// <summary>
    /// Session validation answer.
    /// </summary>
    public class LicenseStatusResponse
    {
        public bool Valid { get; set; }

        public int Plan { get; set; }

        public DateTime ExpiresAt { get; set; }

        public string RefreshToken { get; set; }

        public List<string> Features { get; set; }

        public string VerificationKey { get; set; }
    }

    /// <summary>
    /// Per-feature grant; IssuedAt and ExpiresAt are Unix seconds.
    /// </summary>
    public class FeatureGrantResponse
    {
        public bool Success { get; set; }

        public bool Granted { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string Feature { get; set; }

        public string Nonce { get; set; }

        public long IssuedAt { get; set; }

        public long ExpiresAt { get; set; }

        public string Signature { get; set; }
    }
}
