using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using RiseOfAges.SimCore;

namespace RiseOfAges.Server
{
    /// <summary>
    /// The host-world authority: it re-runs a session on its own world and keeps a hash
    /// checkpoint every interval, which a client's claimed hashes are checked against.
    /// </summary>
    public static class SimAuthority
    {
        public static SimAuthoritySession BuildSession(int eraIndex, ulong seed, int totalTicks, int checkpointInterval, EraOneBalance[] eraCatalog)
        {
            if (checkpointInterval <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(checkpointInterval));
            }

            var session = new SimAuthoritySession(eraIndex, seed, checkpointInterval, null);
            var world = CreateStartWorld(session, eraCatalog);
            session.RecordCheckpoint(world.Tick, world.ComputeHash());
            while (world.Tick + checkpointInterval <= totalTicks)
            {
                world.AdvanceTicks(checkpointInterval);
                session.RecordCheckpoint(world.Tick, world.ComputeHash());
            }

            session.EndTick = Math.Max(world.Tick, totalTicks);
            return session;
        }

        /// <summary>
        /// The era index picks the starting balance out of the catalog, so a session names its
        /// catalog by the era it began in; a start snapshot (a loaded save) then replaces the
        /// seeded state whole.
        /// </summary>
        public static SimWorld CreateStartWorld(SimAuthoritySession session, EraOneBalance[] eraCatalog)
        {
            var balance = Array.Find(eraCatalog ?? Array.Empty<EraOneBalance>(), era => era != null && era.EraIndex == session.EraIndex)
                ?? throw new ArgumentException($"Era {session.EraIndex} is not in the catalog.", nameof(eraCatalog));
            var world = SimWorld.CreateStoneAgeSeed(balance, session.Seed, eraCatalog);
            if (session.StartSnapshot != null)
            {
                world.Restore(SimWorldSnapshotCodec.Deserialize(session.StartSnapshot));
            }

            return world;
        }

        /// <summary>
        /// Replays a session file's text on a fresh world up to the tick it was written at; the
        /// world is handed out only when every checkpoint matched.
        /// </summary>
        public static AuthorityVerificationResult Verify(string sessionText, EraOneBalance[] eraCatalog, out SimWorld world)
        {
            world = null;
            if (!SimAuthoritySession.TryParse(sessionText, out var session))
            {
                return Malformed();
            }

            try
            {
                var replica = new SimAuthorityReplica(session, eraCatalog);
                var result = replica.ConfirmCheckpoints();
                if (result.IsVerified)
                {
                    replica.AdvanceToEnd();
                    world = replica.World;
                }

                return result;
            }
            catch (Exception e) when (e is ArgumentException || e is IOException || e is InvalidDataException)
            {
                // A catalog without the session's era, a start snapshot that does not decode, or a
                // tick behind the snapshot's own: the log does not describe a world to replay.
                return Malformed();
            }
        }

        private static AuthorityVerificationResult Malformed()
        {
            return new AuthorityVerificationResult(AuthorityVerificationStatus.MalformedLog, 0, 0U, 0U);
        }
    }

    /// <summary>
    /// The authority's own run of a session. The recorder keeps adding to the session while the
    /// replica follows it, so each new checkpoint costs only the ticks since the last one.
    /// </summary>
    public sealed class SimAuthorityReplica
    {
        private readonly SimAuthoritySession _session;
        private int _nextCommand;
        private int _nextCheckpoint;
        private uint _confirmedHash;

        public SimAuthorityReplica(SimAuthoritySession session, EraOneBalance[] eraCatalog)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
            World = SimAuthority.CreateStartWorld(session, eraCatalog);
        }

        public SimWorld World { get; }

        /// <summary>
        /// -1 until the first checkpoint matches.
        /// </summary>
        public int ConfirmedTick { get; private set; } = -1;

        /// <summary>
        /// Stops at the first checkpoint whose hash differs and reports it; the replica stays there,
        /// so a later call reports the same desync.
        /// </summary>
        public AuthorityVerificationResult ConfirmCheckpoints()
        {
            while (_nextCheckpoint < _session.Checkpoints.Count)
            {
                var checkpoint = _session.Checkpoints[_nextCheckpoint];
                AdvanceTo(checkpoint.Tick);
                var actual = World.ComputeHash();
                if (actual != checkpoint.WorldHash)
                {
                    return new AuthorityVerificationResult(AuthorityVerificationStatus.Desync, checkpoint.Tick, checkpoint.WorldHash, actual);
                }

                ConfirmedTick = checkpoint.Tick;
                _confirmedHash = actual;
                _nextCheckpoint++;
            }

            return new AuthorityVerificationResult(AuthorityVerificationStatus.Verified, Math.Max(0, ConfirmedTick), _confirmedHash, _confirmedHash);
        }

        /// <summary>
        /// A checkpoint at a tick is taken before the commands issued at that tick, so only the
        /// commands issued earlier run in; each is enqueued at the tick it was issued, where the
        /// recorded world had it waiting in its queue too.
        /// </summary>
        private void AdvanceTo(int tick)
        {
            while (_nextCommand < _session.Commands.Count && _session.Commands[_nextCommand].IssuedTick < tick)
            {
                var recorded = _session.Commands[_nextCommand++];
                World.AdvanceTicks(recorded.IssuedTick - World.Tick);
                World.EnqueueCommand(recorded.Queued.Command);
            }

            World.AdvanceTicks(tick - World.Tick);
        }

        /// <summary>
        /// The recording may end with commands issued at its last tick; they are left waiting in
        /// the queue, as they were when it was written.
        /// </summary>
        public void AdvanceToEnd()
        {
            AdvanceTo(_session.EndTick);
            while (_nextCommand < _session.Commands.Count)
            {
                World.EnqueueCommand(_session.Commands[_nextCommand++].Queued.Command);
            }
        }
    }

    /// <summary>
    /// A session is where its world began (era, seed and, for a loaded save, the snapshot), every
    /// command the player issued with its tick, and the world's hash every interval. Its file is
    /// plain text, one tab-separated record a line, and ends with a count line, so a cut-off file
    /// reads as malformed rather than as a shorter session.
    /// </summary>
    public sealed class SimAuthoritySession
    {
        private const string Header = "RiseOfAgesAuthoritySession";
        private const int FormatVersion = 1;
        private readonly List<SimAuthorityCommand> _commands = new List<SimAuthorityCommand>();
        private readonly List<SimAuthorityCheckpoint> _checkpoints = new List<SimAuthorityCheckpoint>();

        public SimAuthoritySession(int eraIndex, ulong seed, int checkpointInterval, byte[] startSnapshot)
        {
            EraIndex = eraIndex;
            Seed = seed;
            CheckpointInterval = checkpointInterval;
            StartSnapshot = startSnapshot;
        }

        public int EraIndex { get; }

        public ulong Seed { get; }

        public int CheckpointInterval { get; }

        /// <summary>
        /// Codec bytes of the world the session began with when that was not the seeded world;
        /// null otherwise.
        /// </summary>
        public byte[] StartSnapshot { get; }

        /// <summary>
        /// The tick the recording reached when it was written; a replay runs on to it.
        /// </summary>
        public int EndTick { get; internal set; }

        /// <summary>
        /// Oldest first, in the order the world gave them sequence numbers.
        /// </summary>
        public IReadOnlyList<SimAuthorityCommand> Commands => _commands;

        /// <summary>
        /// Oldest first; the client's desync demo reads index 1 as the checkpoint at the first
        /// interval.
        /// </summary>
        public IReadOnlyList<SimAuthorityCheckpoint> Checkpoints => _checkpoints;

        public void RecordCommand(int issuedTick, SimQueuedCommand queued)
        {
            _commands.Add(new SimAuthorityCommand(issuedTick, queued));
        }

        public void RecordCheckpoint(int tick, uint worldHash)
        {
            _checkpoints.Add(new SimAuthorityCheckpoint(tick, worldHash));
        }

        public string Write(int endTick)
        {
            var text = new StringBuilder();
            AppendLine(text, Header, FormatVersion);
            AppendLine(text, "era", EraIndex);
            AppendLine(text, "seed", Seed);
            AppendLine(text, "interval", CheckpointInterval);
            if (StartSnapshot != null)
            {
                AppendLine(text, "start", Convert.ToBase64String(StartSnapshot));
            }

            foreach (var recorded in _commands)
            {
                var c = recorded.Queued.ToSnapshot();
                AppendLine(text, "command", recorded.IssuedTick, c.Sequence, c.TargetTick, c.Kind, c.BuildingKind, c.Position.X, c.Position.Y,
                    c.EndPosition.X, c.EndPosition.Y, c.Level, c.BuildingId, c.TaxRateRaw, Uri.EscapeDataString(c.UnitId ?? string.Empty), c.Count,
                    Uri.EscapeDataString(c.NationId ?? string.Empty), c.Resource, c.TradeDirection, c.RouteId, c.CaravanCount);
            }

            foreach (var checkpoint in _checkpoints)
            {
                AppendLine(text, "checkpoint", checkpoint.Tick, checkpoint.WorldHash.ToString("X8", CultureInfo.InvariantCulture));
            }

            AppendLine(text, "end", endTick, _commands.Count, _checkpoints.Count);
            return text.ToString();
        }

        /// <summary>
        /// False for anything a recorder could not have written: an unknown record or value, ticks
        /// or sequence numbers that go back, a command due before it was issued, a checkpoint past
        /// the end, or counts that do not match the records read.
        /// </summary>
        public static bool TryParse(string text, out SimAuthoritySession session)
        {
            session = null;
            var lines = (text ?? string.Empty).Split('\n');
            var fields = new List<string[]>();
            foreach (var line in lines)
            {
                if (line.Trim().Length > 0)
                {
                    fields.Add(line.TrimEnd('\r').Split('\t'));
                }
            }

            if (fields.Count < 5 || !Is(fields[0], Header, 2) || fields[0][1] != FormatVersion.ToString(CultureInfo.InvariantCulture)
                || !Is(fields[1], "era", 2) || !TryParseInt(fields[1][1], out var era)
                || !Is(fields[2], "seed", 2) || !ulong.TryParse(fields[2][1], NumberStyles.None, CultureInfo.InvariantCulture, out var seed)
                || !Is(fields[3], "interval", 2) || !TryParseInt(fields[3][1], out var interval))
            {
                return false;
            }

            var next = 4;
            byte[] start = null;
            if (Is(fields[next], "start", 2))
            {
                try
                {
                    start = Convert.FromBase64String(fields[next++][1]);
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            var parsed = new SimAuthoritySession(era, seed, interval, start);
            for (; next < fields.Count - 1; next++)
            {
                if (Is(fields[next], "command", 20) && TryParseCommand(fields[next], out var recorded))
                {
                    if (parsed._commands.Count > 0 && (recorded.IssuedTick < parsed._commands[^1].IssuedTick
                        || recorded.Queued.Sequence <= parsed._commands[^1].Queued.Sequence))
                    {
                        return false;
                    }

                    parsed._commands.Add(recorded);
                }
                else if (Is(fields[next], "checkpoint", 3) && TryParseInt(fields[next][1], out var tick) && fields[next][2].Length == 8
                    && uint.TryParse(fields[next][2], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var hash)
                    && (parsed._checkpoints.Count == 0 || tick > parsed._checkpoints[^1].Tick))
                {
                    parsed.RecordCheckpoint(tick, hash);
                }
                else
                {
                    return false;
                }
            }

            var end = fields[fields.Count - 1];
            if (!Is(end, "end", 4) || !TryParseInt(end[1], out var endTick)
                || end[2] != parsed._commands.Count.ToString(CultureInfo.InvariantCulture)
                || end[3] != parsed._checkpoints.Count.ToString(CultureInfo.InvariantCulture)
                || parsed._checkpoints.Count == 0 || parsed._checkpoints[^1].Tick > endTick
                || (parsed._commands.Count > 0 && parsed._commands[^1].IssuedTick > endTick))
            {
                return false;
            }

            parsed.EndTick = endTick;
            session = parsed;
            return true;
        }

        /// <summary>
        /// Fields after the record name: issued tick, sequence, target tick, kind, building kind,
        /// position, end position, level, building id, tax rate raw, unit id, count, nation id,
        /// resource, trade direction, route id, caravan count; the two ids are URI-escaped.
        /// </summary>
        private static bool TryParseCommand(string[] f, out SimAuthorityCommand recorded)
        {
            recorded = default;
            if (!TryParseInt(f[1], out var issued) || !long.TryParse(f[2], NumberStyles.None, CultureInfo.InvariantCulture, out var sequence)
                || !TryParseInt(f[3], out var target) || target <= issued
                || !Enum.TryParse(f[4], out SimCommandKind kind) || !Enum.IsDefined(kind)
                || !Enum.TryParse(f[5], out BuildingKind buildingKind) || !Enum.IsDefined(buildingKind)
                || !TryParseInt(f[6], out var x) || !TryParseInt(f[7], out var y) || !TryParseInt(f[8], out var endX) || !TryParseInt(f[9], out var endY)
                || !TryParseInt(f[10], out var level) || !TryParseInt(f[11], out var buildingId)
                || !long.TryParse(f[12], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var taxRateRaw)
                || !TryParseInt(f[14], out var count)
                || !Enum.TryParse(f[16], out ResourceId resource) || !Enum.IsDefined(resource)
                || !Enum.TryParse(f[17], out TradeDirection direction) || !Enum.IsDefined(direction)
                || !TryParseInt(f[18], out var routeId) || !TryParseInt(f[19], out var caravanCount))
            {
                return false;
            }

            var snapshot = new SimQueuedCommandSnapshot(sequence, kind, target, buildingKind, new Int2(x, y), new Int2(endX, endY), level, buildingId,
                taxRateRaw, Uri.UnescapeDataString(f[13]), count, Uri.UnescapeDataString(f[15]), resource, direction, routeId, caravanCount);
            recorded = new SimAuthorityCommand(issued, SimQueuedCommand.FromSnapshot(snapshot));
            return true;
        }

        private static bool TryParseInt(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
        }

        private static bool Is(string[] fields, string name, int count)
        {
            return fields.Length == count && fields[0] == name;
        }

        private static void AppendLine(StringBuilder text, string name, params object[] values)
        {
            text.Append(name);
            foreach (var value in values)
            {
                text.Append('\t').Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            text.Append('\n');
        }
    }

    /// <summary>
    /// A command as the world queued it (its sequence and resolved target tick) and the tick it
    /// was issued at.
    /// </summary>
    public readonly struct SimAuthorityCommand
    {
        public SimAuthorityCommand(int issuedTick, SimQueuedCommand queued)
        {
            IssuedTick = issuedTick;
            Queued = queued;
        }

        public int IssuedTick { get; }

        public SimQueuedCommand Queued { get; }
    }

    public readonly struct SimAuthorityCheckpoint
    {
        public SimAuthorityCheckpoint(int tick, uint worldHash)
        {
            Tick = tick;
            WorldHash = worldHash;
        }

        public int Tick { get; }

        public uint WorldHash { get; }
    }
}
