using System;
using System.Collections.Generic;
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
            // PENDING(issue 20): a world from the era catalog and seed, advanced to totalTicks
            // with a checkpoint (tick, ComputeHash) every checkpointInterval ticks.
            return new SimAuthoritySession(seed, Array.Empty<SimAuthorityCheckpoint>());
        }
    }

    public sealed class SimAuthoritySession
    {
        public SimAuthoritySession(ulong seed, IReadOnlyList<SimAuthorityCheckpoint> checkpoints)
        {
            Seed = seed;
            Checkpoints = checkpoints ?? Array.Empty<SimAuthorityCheckpoint>();
        }

        public ulong Seed { get; }

        /// <summary>
        /// Oldest first; the client's desync demo reads index 1 as the checkpoint at the first
        /// interval.
        /// </summary>
        public IReadOnlyList<SimAuthorityCheckpoint> Checkpoints { get; }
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
