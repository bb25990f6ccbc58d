using System;

namespace RiseOfAges.Server
{
    /// <summary>
    /// The claims of a validated session token (sub, name, role, sid, iat, exp), handed back by
    /// OnlineTokenService.TryValidate so the caller need not parse the payload again.
    /// </summary>
    public readonly struct OnlinePlayerToken
    {
        public OnlinePlayerToken(
            string playerId,
            string displayName,
            OnlineSessionRole role,
            string sessionCode,
            DateTimeOffset issuedAt,
            DateTimeOffset expiresAt)
        {
            PlayerId = playerId ?? string.Empty;
            DisplayName = displayName ?? string.Empty;
            Role = role;
            SessionCode = sessionCode ?? string.Empty;
            IssuedAt = issuedAt;
            ExpiresAt = expiresAt;
        }

        public string PlayerId { get; }
        public string DisplayName { get; }
        public OnlineSessionRole Role { get; }
        public string SessionCode { get; }
        public DateTimeOffset IssuedAt { get; }
        public DateTimeOffset ExpiresAt { get; }

        /// <summary>
        /// The expiry instant itself already counts as expired.
        /// </summary>
        public bool IsExpired(DateTimeOffset now)
        {
            return now >= ExpiresAt;
        }
    }
}
