/*
 * Keeps an in-memory directory of online sessions keyed by session code, compared without regard
 * to case. Publish registers a session and its participant set together, with the owner as the
 * first participant. TryJoin adds players to that set and stores a fresh snapshot whose count and
 * status come from WithParticipantCount. ListOpenSessions and TryGet read the stored snapshots.
 * The two dictionaries share keys, and TryJoin relies on every code in the session map also having
 * a participant set.
 */
using System;
using System.Collections.Generic;

namespace RiseOfAges.Server
{
    public enum OnlineSessionStatus
    {
        Open = 1,
        InProgress = 2,
        Full = 3,
        Closed = 4
    }

    /// <summary>
    /// Immutable snapshot of one session; null strings passed in are stored as empty strings, so
    /// readers never see null text.
    /// </summary>
    public readonly struct PublishedOnlineSession
    {
        public PublishedOnlineSession(
            string code,
            string ownerPlayerId,
            string displayName,
            string endpoint,
            string relayEndpoint,
            int maxPlayers,
            int participantCount,
            OnlineSessionStatus status,
            uint authorityHash)
        {
            Code = code ?? string.Empty;
            OwnerPlayerId = ownerPlayerId ?? string.Empty;
            DisplayName = displayName ?? string.Empty;
            Endpoint = endpoint ?? string.Empty;
            RelayEndpoint = relayEndpoint ?? string.Empty;
            MaxPlayers = maxPlayers;
            ParticipantCount = participantCount;
            Status = status;
            AuthorityHash = authorityHash;
        }

        public string Code { get; }
        public string OwnerPlayerId { get; }
        public string DisplayName { get; }
        public string Endpoint { get; }
        public string RelayEndpoint { get; }
        public int MaxPlayers { get; }
        public int ParticipantCount { get; }
        public OnlineSessionStatus Status { get; }
        public uint AuthorityHash { get; }

        /// <summary>
        /// Returns a copy with a new count and a recomputed status: Closed stays Closed, otherwise
        /// Full when the count reaches MaxPlayers, else Open. For example, with MaxPlayers 4 a
        /// count of 4 gives Full and 3 gives Open; an InProgress session also becomes Open or Full
        /// here.
        /// </summary>
        public PublishedOnlineSession WithParticipantCount(int participantCount)
        {
            var nextStatus = Status == OnlineSessionStatus.Closed
                ? OnlineSessionStatus.Closed
                : participantCount >= MaxPlayers
                    ? OnlineSessionStatus.Full
                    : OnlineSessionStatus.Open;
            return new PublishedOnlineSession(
                Code,
                OwnerPlayerId,
                DisplayName,
                Endpoint,
                RelayEndpoint,
                MaxPlayers,
                participantCount,
                nextStatus,
                AuthorityHash);
        }
    }

    public sealed class OnlineSessionDirectory
    {
        /// <summary>
        /// Latest snapshot per code; the comparer makes "ABC" and "abc" the same session.
        /// </summary>
        private readonly Dictionary<string, PublishedOnlineSession> _sessions =
            new Dictionary<string, PublishedOnlineSession>(
                StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Player ids per session code, with the same case-insensitive keys as the session map.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _participants =
            new Dictionary<string, HashSet<string>>(
                StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Publishing a code that already exists replaces both entries, so earlier joiners are
        /// dropped and the count resets to the owner alone.
        /// </summary>
        public PublishedOnlineSession Publish(
            string code,
            string ownerPlayerId,
            string displayName,
            string endpoint,
            string relayEndpoint,
            int maxPlayers,
            uint authorityHash)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentException(
                    "Session code is required.",
                    nameof(code));
            }

            if (string.IsNullOrWhiteSpace(ownerPlayerId))
            {
                throw new ArgumentException(
                    "Owner player id is required.",
                    nameof(ownerPlayerId));
            }

            if (maxPlayers <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxPlayers));
            }

            // Player ids inside the set are also compared without regard to case, so differently
            // cased ids count as one player.
            var participants = new HashSet<string>(
                StringComparer.OrdinalIgnoreCase);
            participants.Add(ownerPlayerId);
            _participants[code] = participants;
            var session = new PublishedOnlineSession(
                code,
                ownerPlayerId,
                displayName,
                endpoint,
                relayEndpoint,
                maxPlayers,
                participants.Count,
                OnlineSessionStatus.Open,
                authorityHash);
            _sessions[code] = session;
            return session;
        }

        /// <summary>
        /// Full and Closed sessions are left out; sorting by code gives a stable order that does
        /// not depend on dictionary enumeration.
        /// </summary>
        public PublishedOnlineSession[] ListOpenSessions()
        {
            var sessions = new List<PublishedOnlineSession>();
            foreach (var pair in _sessions)
            {
                if (pair.Value.Status != OnlineSessionStatus.Open &&
                    pair.Value.Status != OnlineSessionStatus.InProgress)
                {
                    continue;
                }

                sessions.Add(pair.Value);
            }

            sessions.Sort((a, b) => string.Compare(
                a.Code,
                b.Code,
                StringComparison.OrdinalIgnoreCase));
            return sessions.ToArray();
        }

        public bool TryGet(string code, out PublishedOnlineSession session)
        {
            // A null code is looked up as the empty string, which Publish never stores because it
            // rejects blank codes.
            return _sessions.TryGetValue(code ?? string.Empty, out session);
        }

        /// <summary>
        /// Checks run in order: unknown code, then Closed, then capacity. A player already in the
        /// set skips the capacity check, so rejoining a full session succeeds without changing the
        /// count. With MaxPlayers 2 holding the owner and p1, p1 can rejoin but p2 gets
        /// session-full.
        /// </summary>
        public bool TryJoin(
            string code,
            string playerId,
            out PublishedOnlineSession session,
            out string rejectReason)
        {
            rejectReason = string.Empty;
            session = default;
            var key = code ?? string.Empty;
            if (!_sessions.TryGetValue(key, out var current))
            {
                rejectReason = "unknown-session";
                return false;
            }

            if (current.Status == OnlineSessionStatus.Closed)
            {
                rejectReason = "session-closed";
                return false;
            }

            // Publish writes this entry together with the session, so it exists for any key found
            // above.
            var participants = _participants[key];
            if (!participants.Contains(playerId) &&
                participants.Count >= current.MaxPlayers)
            {
                rejectReason = "session-full";
                return false;
            }

            participants.Add(playerId);
            // The snapshot is rebuilt so status follows the new count, e.g. reaching MaxPlayers
            // turns Open into Full.
            session = current.WithParticipantCount(participants.Count);
            _sessions[key] = session;
            return true;
        }
    }
}
