/*
 * Issues and checks signed session tokens. A token has three base64url segments,
 * header.payload.signature, where the signature is HMAC-SHA256 over the first two encoded
 * segments, keyed with the configured secret. The payload is semicolon-separated key=value pairs
 * whose values are percent-escaped so that ';' and '=' inside them cannot break parsing.
 * TryValidate verifies the signature before reading any contents, then checks header, player,
 * session, role and times, and reports the first failure as a short reason string. Fingerprint
 * gives a short hex digest of a whole token and needs no secret.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace RiseOfAges.Server
{
    /// <summary>
    /// Written into tokens as the lowercase member name and parsed back by TryParseRole.
    /// </summary>
    public enum OnlineSessionRole
    {
        Owner = 1,
        Participant = 2,
        Spectator = 3
    }

    public sealed class OnlineTokenService
    {
        /// <summary>
        /// Compared exactly, with ordinal comparison, against the decoded header during validation.
        /// </summary>
        private const string Header = "alg=HS256;typ=ROAS";
        private readonly byte[] _secret;
        /// <summary>
        /// Added to the issue time of every token to get its expiry.
        /// </summary>
        private readonly TimeSpan _defaultLifetime;

        public OnlineTokenService(
            string secret,
            TimeSpan? defaultLifetime = null)
        {
            // The limit counts UTF-8 bytes, not characters, so a secret with multi-byte characters
            // reaches 24 with fewer characters.
            if (string.IsNullOrWhiteSpace(secret) ||
                Encoding.UTF8.GetByteCount(secret) < 24)
            {
                throw new ArgumentException(
                    "Online token secret must contain at least 24 UTF-8 bytes.",
                    nameof(secret));
            }

            _secret = Encoding.UTF8.GetBytes(secret);
            _defaultLifetime = defaultLifetime ?? TimeSpan.FromHours(12);
        }

        public string IssueToken(
            string playerId,
            string displayName,
            OnlineSessionRole role,
            string sessionCode,
            DateTimeOffset? now = null)
        {
            if (string.IsNullOrWhiteSpace(playerId))
            {
                throw new ArgumentException(
                    "Player id is required.",
                    nameof(playerId));
            }

            // Passing now lets callers fix the clock; iat and exp are whole Unix seconds, so with
            // a 12-hour lifetime an iat of 1000 gives an exp of 44200.
            var issuedAt = now ?? DateTimeOffset.UtcNow;
            var expiresAt = issuedAt.Add(_defaultLifetime);
            var payload = string.Join(";",
                "sub=" + Escape(playerId),
                "name=" + Escape(displayName ?? string.Empty),
                "role=" + role.ToString().ToLowerInvariant(),
                "sid=" + Escape(sessionCode ?? string.Empty),
                "iat=" + issuedAt.ToUnixTimeSeconds()
                    .ToString(CultureInfo.InvariantCulture),
                "exp=" + expiresAt.ToUnixTimeSeconds()
                    .ToString(CultureInfo.InvariantCulture));
            var encodedHeader = Base64UrlEncode(Encoding.UTF8.GetBytes(Header));
            var encodedPayload = Base64UrlEncode(Encoding.UTF8.GetBytes(payload));
            var signedText = encodedHeader + "." + encodedPayload;
            // The signature covers the encoded header and payload text joined by the dot, the same
            // string TryValidate rebuilds from the first two segments.
            return signedText + "." + Base64UrlEncode(Sign(signedText));
        }

        public bool TryValidate(
            string token,
            string expectedSessionCode,
            out OnlinePlayerToken player,
            out string rejectReason,
            DateTimeOffset? now = null)
        {
            player = default;
            rejectReason = string.Empty;
            if (string.IsNullOrWhiteSpace(token))
            {
                rejectReason = "missing-token";
                return false;
            }

            var segments = token.Split('.');
            if (segments.Length != 3)
            {
                rejectReason = "malformed-token";
                return false;
            }

            // The signature is checked before the header or payload is decoded, so only signed
            // content reaches the parsing steps below.
            var signedText = segments[0] + "." + segments[1];
            byte[] actualSignature;
            try
            {
                actualSignature = Base64UrlDecode(segments[2]);
            }
            catch (FormatException)
            {
                rejectReason = "bad-token-signature";
                return false;
            }
            if (!FixedTimeEquals(Sign(signedText), actualSignature))
            {
                rejectReason = "bad-token-signature";
                return false;
            }

            var header = Encoding.UTF8.GetString(Base64UrlDecode(segments[0]));
            if (!string.Equals(header, Header, StringComparison.Ordinal))
            {
                rejectReason = "unsupported-token-header";
                return false;
            }

            var fields = ParsePayload(
                Encoding.UTF8.GetString(Base64UrlDecode(segments[1])));
            if (!fields.TryGetValue("sub", out var playerId) ||
                string.IsNullOrWhiteSpace(playerId))
            {
                rejectReason = "missing-player-id";
                return false;
            }

            fields.TryGetValue("name", out var displayName);
            fields.TryGetValue("sid", out var sessionCode);
            // A token issued with no session code carries an empty sid, which matches an empty
            // expected code but not null.
            if (!string.Equals(
                sessionCode,
                expectedSessionCode,
                StringComparison.OrdinalIgnoreCase))
            {
                rejectReason = "wrong-session";
                return false;
            }

            if (!fields.TryGetValue("role", out var roleValue) ||
                !TryParseRole(roleValue, out var role))
            {
                rejectReason = "bad-role";
                return false;
            }

            if (!TryParseUnixTime(fields, "iat", out var issuedAt) ||
                !TryParseUnixTime(fields, "exp", out var expiresAt))
            {
                rejectReason = "bad-token-time";
                return false;
            }

            player = new OnlinePlayerToken(
                playerId,
                displayName ?? string.Empty,
                role,
                sessionCode ?? string.Empty,
                issuedAt,
                expiresAt);
            // Expiry is checked last, so on expired-token the out value already holds the parsed
            // player.
            if (player.IsExpired(now ?? DateTimeOffset.UtcNow))
            {
                rejectReason = "expired-token";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hashes the whole token with SHA-256 and keeps the first 6 bytes as 12 uppercase hex
        /// characters; a null token is hashed as the empty string.
        /// </summary>
        public static string Fingerprint(string token)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(
                    Encoding.UTF8.GetBytes(token ?? string.Empty));
                return ToUpperHex(hash, 6);
            }
        }

        /// <summary>
        /// Creates a fresh HMAC keyed with the secret on each call and disposes of it afterwards.
        /// </summary>
        private byte[] Sign(string text)
        {
            using (var hmac = new HMACSHA256(_secret))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }

        /// <summary>
        /// After an early exit on unequal lengths, every byte pair is XORed into one accumulator,
        /// so the running time does not depend on where the first difference is. For example, 0x0F
        /// against 0x0E leaves 0x01 and the result is false.
        /// </summary>
        private static bool FixedTimeEquals(byte[] left, byte[] right)
        {
            if (left.Length != right.Length)
            {
                return false;
            }

            var difference = 0;
            for (var i = 0; i < left.Length; ++i)
            {
                difference |= left[i] ^ right[i];
            }

            return difference == 0;
        }

        private static string ToUpperHex(byte[] bytes, int count)
        {
            // The count is clamped to the range from 0 to the array length, so a negative or
            // oversized count cannot index past the bytes.
            var valueCount = Math.Min(bytes.Length, Math.Max(0, count));
            var builder = new StringBuilder(valueCount * 2);
            const string Alphabet = "0123456789ABCDEF";
            for (var i = 0; i < valueCount; ++i)
            {
                // Writes the high nibble and then the low nibble, so byte 0xAB becomes "AB".
                builder.Append(Alphabet[bytes[i] >> 4]);
                builder.Append(Alphabet[bytes[i] & 0x0F]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Splits on ';' and skips empty entries. Each entry is split at its first '=', and entries
        /// with no '=' or a leading '=' are ignored. A repeated key keeps its last value, and keys
        /// match without regard to case.
        /// </summary>
        private static Dictionary<string, string> ParsePayload(string payload)
        {
            var fields = new Dictionary<string, string>(
                StringComparer.OrdinalIgnoreCase);
            var entries = payload.Split(
                new[] { ';' },
                StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < entries.Length; ++i)
            {
                var separator = entries[i].IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }

                fields[entries[i].Substring(0, separator)] =
                    Unescape(entries[i].Substring(separator + 1));
            }

            return fields;
        }

        /// <summary>
        /// Matching ignores case, so it accepts the lowercase names IssueToken writes as well as
        /// any other casing.
        /// </summary>
        private static bool TryParseRole(
            string roleValue,
            out OnlineSessionRole role)
        {
            if (string.Equals(
                roleValue,
                "owner",
                StringComparison.OrdinalIgnoreCase))
            {
                role = OnlineSessionRole.Owner;
                return true;
            }

            if (string.Equals(
                roleValue,
                "participant",
                StringComparison.OrdinalIgnoreCase))
            {
                role = OnlineSessionRole.Participant;
                return true;
            }

            if (string.Equals(
                roleValue,
                "spectator",
                StringComparison.OrdinalIgnoreCase))
            {
                role = OnlineSessionRole.Spectator;
                return true;
            }

            role = default;
            return false;
        }

        private static bool TryParseUnixTime(
            Dictionary<string, string> fields,
            string key,
            out DateTimeOffset value)
        {
            value = default;
            if (!fields.TryGetValue(key, out var text) ||
                !long.TryParse(
                    text,
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out var seconds))
            {
                return false;
            }

            // The parsed number is read as seconds since the Unix epoch, matching how IssueToken
            // writes iat and exp.
            value = DateTimeOffset.FromUnixTimeSeconds(seconds);
            return true;
        }

        private static string Escape(string value)
        {
            // Percent-encodes reserved characters, including ';' and '=', so a value such as "a;b"
            // cannot split a payload entry.
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        private static string Unescape(string value)
        {
            return Uri.UnescapeDataString(value ?? string.Empty);
        }

        private static string Base64UrlEncode(byte[] bytes)
        {
            // Converts standard Base64 to the URL-safe alphabet and strips padding, so "+" becomes
            // "-", "/" becomes "_" and trailing "=" is removed.
            return Convert.ToBase64String(bytes)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }

        /// <summary>
        /// Reverses Base64UrlEncode. Padding is restored from the length mod 4: a remainder of 2
        /// adds "==", 3 adds "=", and 0 needs none. A remainder of 1 cannot come from encoding and
        /// is left for FromBase64String to reject with FormatException.
        /// </summary>
        private static byte[] Base64UrlDecode(string text)
        {
            var normalized = text.Replace('-', '+').Replace('_', '/');
            switch (normalized.Length % 4)
            {
                case 2:
                    normalized += "==";
                    break;
                case 3:
                    normalized += "=";
                    break;
            }

            return Convert.FromBase64String(normalized);
        }
    }
}
