/*
 * Keeps an in-memory directory of alliances and enforces the membership rules around them. Three
 * dictionaries index the same alliances: by alliance id, by player id and by invite code. Create,
 * join, kick and leave update the player index together with the alliance's member list, and
 * create and join refuse a player already indexed, so a player sits in at most one alliance. Rule
 * failures return false with a short reason string instead of throwing. Each successful change
 * appends an event through AddEvent, which numbers events from one counter shared by every
 * alliance in the directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using RiseOfAges.SimCore;

namespace RiseOfAges.Server
{
    public sealed class AllianceDirectoryService
    {
        /// <summary>
        /// Primary store keyed by generated alliance id; no method here removes entries, so it only
        /// grows and its Count drives the numeric suffix of new ids.
        /// </summary>
        private readonly Dictionary<string, AllianceRecord> _alliances = new Dictionary<string, AllianceRecord>(StringComparer.Ordinal);
        /// <summary>
        /// Maps player id to alliance id; having a key here is what counts as being in an alliance,
        /// so it must change together with the matching AllianceRecord's member list.
        /// </summary>
        private readonly Dictionary<string, string> _allianceByPlayer = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Static, so every directory instance draws invite codes from the same cryptographic
        /// generator.
        /// </summary>
        private static readonly RandomNumberGenerator InviteRandom = RandomNumberGenerator.Create();
        /// <summary>
        /// Invite lookup ignores case, so a code entered as "a-1f00a3" finds the alliance whose
        /// code is "A-1F00A3".
        /// </summary>
        private readonly Dictionary<string, string> _allianceByInvite = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Shared by all alliances here, so sequences rise across the directory with gaps within
        /// one alliance; e.g. after three events in one alliance, the first event in another gets
        /// 4.
        /// </summary>
        private long _eventSequence = 1;

        public AllianceDirectoryService(int defaultMemberLimit = AllianceApi.DefaultMemberLimit)
        {
            // Clamped so a new alliance can hold its leader plus at least one joiner; passing 0 or
            // 1 gives 2.
            DefaultMemberLimit = Math.Max(2, defaultMemberLimit);
        }

        public int DefaultMemberLimit { get; }

        /// <summary>
        /// Makes the caller the sole Leader of a new alliance and registers it under its id, the
        /// caller's player id and a fresh invite code. It is refused if the era is too low, the
        /// player id or name is blank, or the player is already indexed.
        /// </summary>
        public bool TryCreate(string playerId, string displayName, int eraIndex, string allianceName, DateTimeOffset now, out AllianceRecord alliance, out string rejectReason)
        {
            alliance = null;
            // ValidateEra runs first, so rejectReason is always assigned; on a valid era it is
            // empty, which lets the next line tell an era failure from missing input.
            if (!ValidateEra(eraIndex, out rejectReason) || string.IsNullOrWhiteSpace(playerId) || string.IsNullOrWhiteSpace(allianceName))
            {
                rejectReason = rejectReason.Length > 0 ? rejectReason : "player-and-name-required";
                return false;
            }

            if (_allianceByPlayer.ContainsKey(playerId))
            {
                rejectReason = "already-in-alliance";
                return false;
            }

            // Example: with two alliances already stored, "Iron Wolves!" gives
            // "alliance_ironwolves_3"; because stored alliances are never removed, the counter
            // part never repeats.
            var allianceId = "alliance_" + StableSlug(allianceName) + "_" + (_alliances.Count + 1).ToString(CultureInfo.InvariantCulture);
            var inviteCode = NewInviteCode();
            alliance = new AllianceRecord(allianceId, allianceName.Trim(), inviteCode, DefaultMemberLimit, now);
            // The leader starts with zero power, tick, hash and contribution; real values arrive
            // later through PublishCheckpoint.
            alliance.AddMember(new AllianceMemberProfile(playerId, displayName, SimAllianceRole.Leader, eraIndex, 0, ResourceId.Stone, ResourceId.Cloth, 0u, 0, true, 0));
            _alliances.Add(allianceId, alliance);
            _allianceByPlayer.Add(playerId, allianceId);
            _allianceByInvite.Add(inviteCode, allianceId);
            AddEvent(alliance, playerId, "alliance-created", alliance.DisplayName, now);
            rejectReason = string.Empty;
            return true;
        }

        /// <summary>
        /// Checks run in the order era, existing membership, invite lookup, capacity, so
        /// "alliance-full" is reported only for a valid code. On success the player is added as a
        /// plain Member.
        /// </summary>
        public bool TryJoinByInvite(string playerId, string displayName, int eraIndex, string inviteCode, DateTimeOffset now, out AllianceRecord alliance, out string rejectReason)
        {
            alliance = null;
            if (!ValidateEra(eraIndex, out rejectReason))
            {
                return false;
            }

            if (_allianceByPlayer.ContainsKey(playerId))
            {
                rejectReason = "already-in-alliance";
                return false;
            }

            string allianceId;
            AllianceRecord found;
            // A null code becomes empty, so the lookup fails with "invite-not-found" instead of
            // throwing.
            if (!_allianceByInvite.TryGetValue(inviteCode ?? string.Empty, out allianceId) || !_alliances.TryGetValue(allianceId, out found))
            {
                rejectReason = "invite-not-found";
                return false;
            }

            alliance = found;
            // Uses the limit fixed when the alliance was created; e.g. with a limit of 2 and a
            // leader plus one member, the next joiner is refused.
            if (alliance.Members.Count >= alliance.MemberLimit)
            {
                rejectReason = "alliance-full";
                return false;
            }

            alliance.AddMember(new AllianceMemberProfile(playerId, displayName, SimAllianceRole.Member, eraIndex, 0, ResourceId.Stone, ResourceId.Cloth, 0u, 0, true, 0));
            _allianceByPlayer.Add(playerId, alliance.Id);
            AddEvent(alliance, playerId, "member-joined", displayName, now);
            rejectReason = string.Empty;
            return true;
        }

        /// <summary>
        /// Only the actor's own alliance is searched for the target, so a player from another
        /// alliance yields "invalid-role-change".
        /// </summary>
        public bool TrySetRole(string actorPlayerId, string targetPlayerId, SimAllianceRole role, DateTimeOffset now, out string rejectReason)
        {
            AllianceRecord alliance;
            if (!TryGetForPlayer(actorPlayerId, out alliance) || alliance.FindMember(actorPlayerId)?.Role != SimAllianceRole.Leader)
            {
                rejectReason = "leader-required";
                return false;
            }

            var target = alliance.FindMember(targetPlayerId);
            // Leader cannot be granted here nor taken from the leader, so an alliance keeps its
            // single leader; None is refused because it would leave a member with no role.
            if (target == null || target.Role == SimAllianceRole.Leader || role == SimAllianceRole.None || role == SimAllianceRole.Leader)
            {
                rejectReason = "invalid-role-change";
                return false;
            }

            target.SetRole(role);
            // The detail records the target and the new role as "targetId:Role".
            AddEvent(alliance, actorPlayerId, "role-changed", targetPlayerId + ":" + role.ToString(), now);
            rejectReason = string.Empty;
            return true;
        }

        /// <summary>
        /// Leaders may kick officers and members, officers only plain members, and nobody may kick
        /// the leader; each refusal has its own reason string.
        /// </summary>
        public bool TryKickMember(string actorPlayerId, string targetPlayerId, DateTimeOffset now, out string rejectReason)
        {
            AllianceRecord alliance;
            if (!TryGetForPlayer(actorPlayerId, out alliance))
            {
                rejectReason = "not-in-alliance";
                return false;
            }

            var actor = alliance.FindMember(actorPlayerId);
            if (actor == null || (actor.Role != SimAllianceRole.Leader && actor.Role != SimAllianceRole.Officer))
            {
                rejectReason = "officer-required";
                return false;
            }

            var target = alliance.FindMember(targetPlayerId);
            if (target == null)
            {
                rejectReason = "member-not-found";
                return false;
            }

            if (target.Role == SimAllianceRole.Leader)
            {
                rejectReason = "cannot-kick-leader";
                return false;
            }

            // The target is known not to be the leader here, so this only blocks
            // officer-on-officer kicks; an officer kicking a Member passes.
            if (actor.Role == SimAllianceRole.Officer && target.Role == SimAllianceRole.Officer)
            {
                rejectReason = "leader-required";
                return false;
            }

            // Clearing both the record and the player index lets the kicked player later create or
            // join another alliance.
            alliance.RemoveMember(targetPlayerId);
            _allianceByPlayer.Remove(targetPlayerId);
            AddEvent(alliance, actorPlayerId, "member-kicked", target.DisplayName, now);
            rejectReason = string.Empty;
            return true;
        }

        /// <summary>
        /// Permission check only, granted to Leader or Officer; it changes no state and records no
        /// event.
        /// </summary>
        public bool CanInviteOrDeclareWar(string playerId, out string rejectReason)
        {
            AllianceRecord alliance;
            if (!TryGetForPlayer(playerId, out alliance))
            {
                rejectReason = "not-in-alliance";
                return false;
            }

            // A player who is indexed but missing from the member list is treated as None and
            // refused.
            var role = alliance.FindMember(playerId)?.Role ?? SimAllianceRole.None;
            if (role != SimAllianceRole.Leader && role != SimAllianceRole.Officer)
            {
                rejectReason = "officer-required";
                return false;
            }

            rejectReason = string.Empty;
            return true;
        }

        public bool TryLeave(string playerId, DateTimeOffset now, out string rejectReason)
        {
            AllianceRecord alliance;
            if (!TryGetForPlayer(playerId, out alliance))
            {
                rejectReason = "not-in-alliance";
                return false;
            }

            var member = alliance.FindMember(playerId);
            // A leader may leave only when alone; the emptied alliance then stays in the
            // directory, still reachable by id and invite code.
            if (member.Role == SimAllianceRole.Leader && alliance.Members.Count > 1)
            {
                rejectReason = "transfer-leadership-first";
                return false;
            }

            alliance.RemoveMember(playerId);
            _allianceByPlayer.Remove(playerId);
            AddEvent(alliance, playerId, "member-left", member.DisplayName, now);
            rejectReason = string.Empty;
            return true;
        }

        public bool TryGet(string allianceId, out AllianceRecord alliance)
        {
            // A null id is looked up as the empty string, so the call returns false instead of
            // throwing.
            return _alliances.TryGetValue(allianceId ?? string.Empty, out alliance);
        }

        public bool TryGetForPlayer(string playerId, out AllianceRecord alliance)
        {
            alliance = null;
            string allianceId;
            AllianceRecord found;
            // Both lookups must succeed, through the player index and then the id store; otherwise
            // the out value stays null.
            if (!_allianceByPlayer.TryGetValue(playerId ?? string.Empty, out allianceId) || !_alliances.TryGetValue(allianceId, out found))
            {
                return false;
            }

            alliance = found;
            return true;
        }

        /// <summary>
        /// Returns a new array in ordinal id order, independent of dictionary enumeration order;
        /// its elements are the live records, not copies.
        /// </summary>
        public AllianceRecord[] List()
        {
            var result = new AllianceRecord[_alliances.Count];
            var i = 0;
            foreach (var pair in _alliances)
            {
                result[i++] = pair.Value;
            }

            Array.Sort(result, delegate(AllianceRecord left, AllianceRecord right)
            {
                return string.CompareOrdinal(left.Id, right.Id);
            });
            return result;
        }

        /// <summary>
        /// Members come back sorted ordinally by PlayerId; an unknown id gives an empty array.
        /// </summary>
        public AllianceMemberProfile[] GetRoster(string allianceId)
        {
            AllianceRecord alliance;
            if (!TryGet(allianceId, out alliance))
            {
                return Array.Empty<AllianceMemberProfile>();
            }

            var result = new AllianceMemberProfile[alliance.Members.Count];
            for (var i = 0; i < alliance.Members.Count; i++)
            {
                result[i] = alliance.Members[i];
            }

            Array.Sort(result, delegate(AllianceMemberProfile left, AllianceMemberProfile right)
            {
                return string.CompareOrdinal(left.PlayerId, right.PlayerId);
            });
            return result;
        }

        /// <summary>
        /// Only the caller's own profile is overwritten; role and season contribution are left
        /// alone, and a player outside any alliance is refused.
        /// </summary>
        public bool PublishCheckpoint(
            string playerId,
            string displayName,
            int eraIndex,
            int powerRating,
            ResourceId primaryExport,
            ResourceId primaryImport,
            uint checkpointHash,
            int checkpointTick,
            bool online,
            DateTimeOffset now,
            out string rejectReason)
        {
            AllianceRecord alliance;
            AllianceMemberProfile member;
            if (!TryGetForPlayer(playerId, out alliance) || (member = alliance.FindMember(playerId)) == null)
            {
                rejectReason = "not-in-alliance";
                return false;
            }

            member.PublishCheckpoint(displayName, eraIndex, powerRating, primaryExport, primaryImport, checkpointHash, checkpointTick, online);
            // The detail is tick then hash as eight uppercase hex digits; e.g. tick 1200 and hash
            // 0xBEEF give "1200:0000BEEF". The tick is logged as passed, before the profile clamps
            // negatives.
            AddEvent(alliance, playerId, "checkpoint-published", checkpointTick.ToString() + ":" + checkpointHash.ToString("X8", CultureInfo.InvariantCulture), now);
            rejectReason = string.Empty;
            return true;
        }

        /// <summary>
        /// Adds to both the alliance total and the member's season contribution; a non-member gets
        /// no change and no event. Negative amounts count as zero everywhere, and a sum past
        /// int.MaxValue throws OverflowException from the checked adds.
        /// </summary>
        public void AddPrestige(AllianceRecord alliance, string playerId, int amount, DateTimeOffset now)
        {
            var member = alliance.FindMember(playerId);
            if (member == null)
            {
                return;
            }

            alliance.AddPrestige(amount);
            member.AddSeasonContribution(amount);
            AddEvent(alliance, playerId, "prestige-added", Math.Max(0, amount).ToString(CultureInfo.InvariantCulture), now);
        }

        private void AddEvent(AllianceRecord alliance, string actorPlayerId, string kind, string detail, DateTimeOffset now)
        {
            // Post-increment stamps the current number and then advances the shared counter.
            alliance.AddEvent(new AllianceEventRecord(_eventSequence++, alliance.Id, actorPlayerId, kind, detail, now));
        }

        private static bool ValidateEra(int eraIndex, out string rejectReason)
        {
            // Only a lower bound is checked; any era at or above AllianceApi.MinimumEra passes.
            if (eraIndex < AllianceApi.MinimumEra)
            {
                rejectReason = "era-3-required";
                return false;
            }

            rejectReason = string.Empty;
            return true;
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, lowercased, up to 16 characters; e.g. "Iron
        /// Wolves!" gives "ironwolves", and a name with none such as "!!!" gives "clan".
        /// </summary>
        private static string StableSlug(string value)
        {
            var builder = new System.Text.StringBuilder();
            for (var i = 0; i < value.Length && builder.Length < 16; i++)
            {
                var c = char.ToLowerInvariant(value[i]);
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                {
                    builder.Append(c);
                }
            }

            return builder.Length == 0 ? "clan" : builder.ToString();
        }

        /// <summary>
        /// Draws 24 random bits and retries until the code is not already registered; codes are
        /// registered only in TryCreate, which leaves about 16.7 million possible values.
        /// </summary>
        private string NewInviteCode()
        {
            var bytes = new byte[3];
            string code;
            do
            {
                InviteRandom.GetBytes(bytes);
                // Combines the three bytes big-endian into 0 to 16777215; e.g. bytes 1F 00 A3 give
                // 0x1F00A3 and the code "A-1F00A3".
                var value = (bytes[0] << 16) | (bytes[1] << 8) | bytes[2];
                code = "A-" + value.ToString("X6", CultureInfo.InvariantCulture);
            }
            while (_allianceByInvite.ContainsKey(code));

            return code;
        }
    }
}
