/*
 * Holds one player's place in an alliance: a fixed player id, a role, and the latest self-reported
 * checkpoint data. The constructor and PublishCheckpoint apply the same clamps: era at least 1;
 * power, tick and contribution at least 0; null names become empty. Role and season contribution
 * change only through their own methods.
 */
using System;
using RiseOfAges.SimCore;

namespace RiseOfAges.Server
{
    public sealed class AllianceMemberProfile
    {
        public AllianceMemberProfile(
            string playerId,
            string displayName,
            SimAllianceRole role,
            int eraIndex,
            int powerRating,
            ResourceId primaryExport,
            ResourceId primaryImport,
            uint checkpointHash,
            int checkpointTick,
            bool online,
            int seasonContribution)
        {
            PlayerId = playerId ?? string.Empty;
            DisplayName = displayName ?? string.Empty;
            Role = role;
            EraIndex = Math.Max(1, eraIndex);
            PowerRating = Math.Max(0, powerRating);
            PrimaryExport = primaryExport;
            PrimaryImport = primaryImport;
            CheckpointHash = checkpointHash;
            CheckpointTick = Math.Max(0, checkpointTick);
            Online = online;
            SeasonContribution = Math.Max(0, seasonContribution);
        }

        public string PlayerId { get; }

        public string DisplayName { get; private set; }

        public SimAllianceRole Role { get; private set; }

        public int EraIndex { get; private set; }

        public int PowerRating { get; private set; }

        public ResourceId PrimaryExport { get; private set; }

        public ResourceId PrimaryImport { get; private set; }

        public uint CheckpointHash { get; private set; }

        public int CheckpointTick { get; private set; }

        public bool Online { get; private set; }

        public int SeasonContribution { get; private set; }

        /// <summary>
        /// No rule checks happen here; the directory decides which role changes are allowed.
        /// </summary>
        public void SetRole(SimAllianceRole role)
        {
            Role = role;
        }

        /// <summary>
        /// Every published field is replaced together, so a value left at its default resets
        /// instead of keeping the old one; PlayerId, Role and SeasonContribution are untouched.
        /// </summary>
        public void PublishCheckpoint(
            string displayName,
            int eraIndex,
            int powerRating,
            ResourceId primaryExport,
            ResourceId primaryImport,
            uint checkpointHash,
            int checkpointTick,
            bool online)
        {
            DisplayName = displayName ?? string.Empty;
            EraIndex = Math.Max(1, eraIndex);
            PowerRating = Math.Max(0, powerRating);
            PrimaryExport = primaryExport;
            PrimaryImport = primaryImport;
            CheckpointHash = checkpointHash;
            CheckpointTick = Math.Max(0, checkpointTick);
            Online = online;
        }

        public void AddSeasonContribution(int amount)
        {
            // Negative amounts are ignored, so adding 50 and then -20 leaves a net +50; passing
            // int.MaxValue throws OverflowException instead of wrapping.
            SeasonContribution = checked(SeasonContribution + Math.Max(0, amount));
        }
    }
}
