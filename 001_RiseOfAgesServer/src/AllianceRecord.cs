/*
 * Stores one alliance: fixed identity fields, a running prestige total, a member list and a
 * bounded event log. Both lists are exposed read-only but live, so callers see later changes.
 * Neither AddMember nor the record checks capacity or duplicates; the caller enforces those.
 */
using System;
using System.Collections.Generic;

namespace RiseOfAges.Server
{
    public sealed class AllianceRecord
    {
        private readonly List<AllianceMemberProfile> _members = new List<AllianceMemberProfile>();
        private readonly List<AllianceEventRecord> _events = new List<AllianceEventRecord>();

        public AllianceRecord(string id, string displayName, string inviteCode, int memberLimit, DateTimeOffset createdAt)
        {
            Id = id ?? string.Empty;
            DisplayName = displayName ?? string.Empty;
            InviteCode = inviteCode ?? string.Empty;
            // Clamped to at least 1 even if a smaller limit is passed.
            MemberLimit = Math.Max(1, memberLimit);
            CreatedAt = createdAt;
        }

        public string Id { get; }

        public string DisplayName { get; }

        public string InviteCode { get; }

        public int MemberLimit { get; }

        public DateTimeOffset CreatedAt { get; }

        public int Prestige { get; private set; }

        /// <summary>
        /// Hands out the live list under a read-only type, so enumerating it while members are
        /// added or removed throws InvalidOperationException.
        /// </summary>
        public IReadOnlyList<AllianceMemberProfile> Members
        {
            get { return _members; }
        }

        public IReadOnlyList<AllianceEventRecord> Events
        {
            get { return _events; }
        }

        public void AddMember(AllianceMemberProfile member)
        {
            _members.Add(member);
        }

        /// <summary>
        /// Removes only the first ordinal, case-sensitive match and reports whether one was found.
        /// </summary>
        public bool RemoveMember(string playerId)
        {
            for (var i = 0; i < _members.Count; i++)
            {
                if (string.Equals(_members[i].PlayerId, playerId, StringComparison.Ordinal))
                {
                    _members.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Linear scan with ordinal, case-sensitive comparison; returns null when the player is
        /// absent.
        /// </summary>
        public AllianceMemberProfile FindMember(string playerId)
        {
            for (var i = 0; i < _members.Count; i++)
            {
                if (string.Equals(_members[i].PlayerId, playerId, StringComparison.Ordinal))
                {
                    return _members[i];
                }
            }

            return null;
        }

        public void AddPrestige(int amount)
        {
            // Same clamp and checked overflow as a member's season contribution: negatives add
            // nothing, and overflow throws.
            Prestige = checked(Prestige + Math.Max(0, amount));
        }

        /// <summary>
        /// Keeps the newest 128 events in sequence order, oldest first; adding the 129th drops the
        /// entry at index 0.
        /// </summary>
        public void AddEvent(AllianceEventRecord allianceEvent)
        {
            _events.Add(allianceEvent);
            if (_events.Count > 128)
            {
                _events.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Immutable log entry; null strings are stored as empty so readers never see null.
    /// </summary>
    public readonly struct AllianceEventRecord
    {
        public AllianceEventRecord(long sequence, string allianceId, string actorPlayerId, string kind, string detail, DateTimeOffset createdAt)
        {
            Sequence = sequence;
            AllianceId = allianceId ?? string.Empty;
            ActorPlayerId = actorPlayerId ?? string.Empty;
            Kind = kind ?? string.Empty;
            Detail = detail ?? string.Empty;
            CreatedAt = createdAt;
        }

        public long Sequence { get; }

        public string AllianceId { get; }

        public string ActorPlayerId { get; }

        public string Kind { get; }

        public string Detail { get; }

        public DateTimeOffset CreatedAt { get; }
    }
}
