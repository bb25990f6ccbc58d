/*
 * Checks that the simulation is deterministic by building the same SimWorld several times from one
 * seed and balance, then comparing ComputeHash results. Each world gets a scripted set of
 * commands, each given a target tick. The world is then advanced in three ways: in one
 * AdvanceTicks call, in many small segments whose lengths cycle from 1 to 17, and by capturing a
 * snapshot halfway and restoring it into a fresh world. Every Run*Replay method throws
 * InvalidOperationException with both hashes in hex when any two paths disagree, and otherwise
 * returns the single-batch hash. The Enqueue* script builders nest, so larger scenarios reuse
 * smaller ones and then add commands on top.
 */
using System;

namespace RiseOfAges.SimCore
{
    public static class SimDeterminismChecks
    {
        /// <summary>
        /// Default seed passed to CreateStoneAgeSeed by every overload that takes no seed. Changing
        /// it changes every default-run hash that callers may compare against.
        /// </summary>
        public const ulong StoneAgeReplaySeed = 5926628310940636229UL;
        /// <summary>
        /// Tick that EnqueueEraAdvanceScript schedules its AdvanceEra command for. It is also the
        /// smallest totalTicks the era-advance replays accept, so those runs always reach that
        /// scheduled tick.
        /// </summary>
        public const int EraAdvanceTargetTick = 12000;
        public const int IronAgeAdvanceTargetTick = 22000;

        /// <summary>
        /// Scheduled ticks for the era advances in the fast age-ladder scripts, in rising order:
        /// 200, 1800, 3200, 4600 and 6200. The expansion scripts for each age are placed 60 to 80
        /// ticks after the matching advance. Several of these values are also reused below as plain
        /// tick numbers in unrelated scripts, so changing one moves those commands as well.
        /// </summary>
        public const int FastBronzeAdvanceTargetTick = 200;
        public const int FastIronAdvanceTargetTick = 1800;
        public const int FastIndustryAdvanceTargetTick = 3200;
        public const int FastOilAdvanceTargetTick = 4600;
        public const int FastSingularityAdvanceTargetTick = 6200;

        /// <summary>
        /// Named run lengths for the scripted scenarios. Several of them are passed below as
        /// ordinary tick values or loop steps, for example HeroWaveSetScriptTicks as a trade-route
        /// offset and AlliedAidScriptTicks as the training-loop stride. Editing one of these
        /// constants therefore reschedules commands in scripts that have nothing to do with its
        /// name.
        /// </summary>
        public const int IndustryLadderScriptTicks = 4600;
        public const int SingularityLadderScriptTicks = 7600;
        public const int SingularityWinScriptTicks = 12000;
        public const int HeroWaveSetScriptTicks = 1500;
        public const int WorldMapScriptTicks = 1200;
        public const int LongEconomyScriptTicks = 12000;
        public const int WorldEconomyScriptTicks = 6000;
        public const int AlliedAidScriptTicks = 4200;
        public const int CyberPrestigeScriptTicks = 19000;
        public const int AllianceScriptTicks = 3600;
        public const int VassalScriptTicks = 5200;
        public const int EarthLandScriptTicks = 2600;
        public const int TerritoryWarScriptTicks = 6400;

        /// <summary>
        /// Shortest entry point. It uses the balance from EraOneBalance.CreateFallback and the
        /// default seed, and it runs the bare seeded world with no command script.
        /// </summary>
        public static uint RunStoneAgeReplay(int totalTicks)
        {
            return RunStoneAgeReplay(totalTicks, EraOneBalance.CreateFallback());
        }

        /// <summary>
        /// Same check with a caller-supplied balance and the default StoneAgeReplaySeed.
        /// </summary>
        public static uint RunStoneAgeReplay(int totalTicks, EraOneBalance balance)
        {
            return RunStoneAgeReplay(totalTicks, balance, StoneAgeReplaySeed);
        }

        /// <summary>
        /// Runs the full three-way check on a world that has no scripted commands. It advances one
        /// world in a single batch and a second world in segments, then compares their hashes with
        /// the hash from RunSnapshotRoundTrip. A run of zero ticks is allowed and compares three
        /// unadvanced worlds. Negative counts are rejected before any world is built. In total this
        /// advances three full-length worlds plus a half-length source world, so the cost is
        /// roughly 3.5 times a single run.
        /// </summary>
        public static uint RunStoneAgeReplay(int totalTicks, EraOneBalance balance, ulong seed)
        {
            if (totalTicks < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            // Reference world. Its hash is the value returned, and the other two paths must match
            // it.
            SimWorld uninterrupted = SimWorld.CreateStoneAgeSeed(balance, seed);
            uninterrupted.AdvanceTicks(totalTicks);

            // Built from the same balance and seed, so any hash difference can only come from how
            // ticks are split across AdvanceTicks calls.
            SimWorld segmented = SimWorld.CreateStoneAgeSeed(balance, seed);
            int remaining = totalTicks;
            // Segment lengths cycle 1, 2, 3 up to 17, then back to 1. One full cycle covers 153
            // ticks. For totalTicks = 20 the segments are 1, 2, 3, 4, 5 and then min(5, 6) = 5,
            // which adds up to exactly 20. The Math.Min clamp keeps the final segment from
            // overshooting totalTicks.
            int step = 1;
            while (remaining > 0)
            {
                int current = Math.Min(remaining, step);
                segmented.AdvanceTicks(current);
                remaining -= current;
                // (17 % 17) + 1 gives 1, so after a segment of 17 ticks the cycle restarts at 1.
                // Every value from 1 to 17 keeps occurring, which exercises batch boundaries at
                // many different offsets.
                step = (step % 17) + 1;
            }

            // Both hashes are taken only after the full tick count, so the check compares end
            // states and not intermediate ones.
            uint uninterruptedHash = uninterrupted.ComputeHash();
            uint segmentedHash = segmented.ComputeHash();
            if (uninterruptedHash != segmentedHash)
            {
                throw new InvalidOperationException(
                    "Determinism check failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", segmented hash " + segmentedHash.ToString("X8") + ".");
            }

            // The snapshot path rebuilds its own worlds from the same inputs and splits at
            // totalTicks / 2. It is compared against the single-batch hash, not the segmented one,
            // although both must already be equal at this point.
            uint restoredHash = RunSnapshotRoundTrip(totalTicks, balance, seed);
            if (uninterruptedHash != restoredHash)
            {
                throw new InvalidOperationException(
                    "Snapshot roundtrip failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", restored hash " + restoredHash.ToString("X8") + ".");
            }

            // The returned value can serve as a golden hash for these inputs, because three
            // independent paths agreed on it.
            return uninterruptedHash;
        }

        /// <summary>
        /// Command-script variant with the default seed.
        /// </summary>
        public static uint RunStoneAgeCommandReplay(int totalTicks, EraOneBalance balance)
        {
            return RunStoneAgeCommandReplay(totalTicks, balance, StoneAgeReplaySeed);
        }

        /// <summary>
        /// Same three-way comparison as RunStoneAgeReplay, but each world comes from
        /// CreateStoneAgeCommandWorld, so the EnqueueStoneAgeCommandScript commands are pending
        /// before the first tick. This checks that commands scheduled at ticks 50 to 800 land the
        /// same way whether a segment boundary falls on, before or after their tick.
        /// </summary>
        public static uint RunStoneAgeCommandReplay(int totalTicks, EraOneBalance balance, ulong seed)
        {
            if (totalTicks < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            // Each path builds a fresh world and re-enqueues the script. No SimWorld instance is
            // shared between paths.
            SimWorld uninterrupted = CreateStoneAgeCommandWorld(balance, seed);
            uninterrupted.AdvanceTicks(totalTicks);

            SimWorld segmented = CreateStoneAgeCommandWorld(balance, seed);
            int remaining = totalTicks;
            int step = 1;
            while (remaining > 0)
            {
                int current = Math.Min(remaining, step);
                segmented.AdvanceTicks(current);
                remaining -= current;
                step = (step % 17) + 1;
            }

            uint uninterruptedHash = uninterrupted.ComputeHash();
            uint segmentedHash = segmented.ComputeHash();
            if (uninterruptedHash != segmentedHash)
            {
                throw new InvalidOperationException(
                    "Command replay failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", segmented hash " + segmentedHash.ToString("X8") + ".");
            }

            // The round trip uses the command factory too, so the restored world starts from the
            // same seed, balance and script as the source.
            uint restoredHash = RunCommandSnapshotRoundTrip(totalTicks, balance, seed);
            if (uninterruptedHash != restoredHash)
            {
                throw new InvalidOperationException(
                    "Command snapshot roundtrip failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", restored hash " + restoredHash.ToString("X8") + ".");
            }

            return uninterruptedHash;
        }

        /// <summary>
        /// Snapshot round trip on the bare seeded world using the default seed.
        /// </summary>
        public static uint RunSnapshotRoundTrip(int totalTicks, EraOneBalance balance)
        {
            return RunSnapshotRoundTrip(totalTicks, balance, StoneAgeReplaySeed);
        }

        /// <summary>
        /// Advances a source world to the midpoint, captures a snapshot, restores it into a second
        /// freshly seeded world, advances that world by the remaining ticks and returns its hash.
        /// The restored world is built with the same factory before Restore is called, so it has
        /// the same balance and seed. This method does not compare hashes itself; its callers do.
        /// </summary>
        public static uint RunSnapshotRoundTrip(int totalTicks, EraOneBalance balance, ulong seed)
        {
            if (totalTicks < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            // Integer division puts any odd tick in the second half. totalTicks = 7 runs 3 ticks
            // before the snapshot and 4 after, and totalTicks = 0 or 1 captures at tick 0.
            int splitTick = totalTicks / 2;
            SimWorld source = SimWorld.CreateStoneAgeSeed(balance, seed);
            source.AdvanceTicks(splitTick);
            SimWorldSnapshot snapshot = source.CaptureSnapshot();

            // A new world and not the source, so the hash after restore depends only on what the
            // snapshot carried across.
            SimWorld restored = SimWorld.CreateStoneAgeSeed(balance, seed);
            restored.Restore(snapshot);
            // totalTicks - splitTick, and not splitTick again, so the restored world ends on
            // exactly the same tick count as the single-batch world.
            restored.AdvanceTicks(totalTicks - splitTick);
            return restored.ComputeHash();
        }

        /// <summary>
        /// Same midpoint capture and restore as RunSnapshotRoundTrip, but built with
        /// CreateStoneAgeCommandWorld. The snapshot is therefore taken while some scripted commands
        /// are already past their tick and others are still ahead. There is no default-seed
        /// overload here; RunStoneAgeCommandReplay passes its seed through.
        /// </summary>
        public static uint RunCommandSnapshotRoundTrip(int totalTicks, EraOneBalance balance, ulong seed)
        {
            if (totalTicks < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            int splitTick = totalTicks / 2;
            SimWorld source = CreateStoneAgeCommandWorld(balance, seed);
            source.AdvanceTicks(splitTick);
            SimWorldSnapshot snapshot = source.CaptureSnapshot();

            SimWorld restored = CreateStoneAgeCommandWorld(balance, seed);
            restored.Restore(snapshot);
            restored.AdvanceTicks(totalTicks - splitTick);
            return restored.ComputeHash();
        }

        /// <summary>
        /// Raid-scenario replay with the default seed.
        /// </summary>
        public static uint RunRaidReplay(int totalTicks, EraOneBalance balance)
        {
            return RunRaidReplay(totalTicks, balance, StoneAgeReplaySeed);
        }

        /// <summary>
        /// Three-way determinism check for worlds built by CreateRaidCommandWorld. That script
        /// places huts, storage and a barracks, sets two building priorities and orders unit
        /// training, so unit and combat-related state becomes part of the hashed end state.
        /// </summary>
        public static uint RunRaidReplay(int totalTicks, EraOneBalance balance, ulong seed)
        {
            if (totalTicks < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            // Single-batch raid world. Its hash is the one returned on success.
            SimWorld uninterrupted = CreateRaidCommandWorld(balance, seed);
            uninterrupted.AdvanceTicks(totalTicks);

            SimWorld segmented = CreateRaidCommandWorld(balance, seed);
            int remaining = totalTicks;
            int step = 1;
            while (remaining > 0)
            {
                int current = Math.Min(remaining, step);
                segmented.AdvanceTicks(current);
                remaining -= current;
                step = (step % 17) + 1;
            }

            uint uninterruptedHash = uninterrupted.ComputeHash();
            uint segmentedHash = segmented.ComputeHash();
            if (uninterruptedHash != segmentedHash)
            {
                throw new InvalidOperationException(
                    "Raid replay failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", segmented hash " + segmentedHash.ToString("X8") + ".");
            }

            uint restoredHash = RunRaidSnapshotRoundTrip(totalTicks, balance, seed);
            if (uninterruptedHash != restoredHash)
            {
                throw new InvalidOperationException(
                    "Raid snapshot roundtrip failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", restored hash " + restoredHash.ToString("X8") + ".");
            }

            return uninterruptedHash;
        }

        /// <summary>
        /// Midpoint snapshot check for the raid world, called by RunRaidReplay with the same seed.
        /// For example, with totalTicks = 2000 the capture happens at tick 1000. That is after the
        /// clubman training order scheduled for tick 900, so any resulting training state has to
        /// survive the snapshot.
        /// </summary>
        public static uint RunRaidSnapshotRoundTrip(int totalTicks, EraOneBalance balance, ulong seed)
        {
            if (totalTicks < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            int splitTick = totalTicks / 2;
            SimWorld source = CreateRaidCommandWorld(balance, seed);
            source.AdvanceTicks(splitTick);
            SimWorldSnapshot snapshot = source.CaptureSnapshot();

            SimWorld restored = CreateRaidCommandWorld(balance, seed);
            restored.Restore(snapshot);
            restored.AdvanceTicks(totalTicks - splitTick);
            return restored.ComputeHash();
        }

        /// <summary>
        /// Era-advance replay with the default seed. The catalog must contain an entry whose
        /// EraIndex is 1.
        /// </summary>
        public static uint RunStoneAgeEraAdvanceReplay(int totalTicks, EraOneBalance[] eraCatalog)
        {
            return RunStoneAgeEraAdvanceReplay(totalTicks, eraCatalog, StoneAgeReplaySeed);
        }

        /// <summary>
        /// Three-way check on a world seeded with the whole era catalog and the village-growth
        /// script plus an AdvanceEra command at EraAdvanceTargetTick. This covers the change of era
        /// across batch splits and snapshot restores.
        /// </summary>
        public static uint RunStoneAgeEraAdvanceReplay(int totalTicks, EraOneBalance[] eraCatalog, ulong seed)
        {
            // The lower bound is 12000 and not 0, so every accepted run spans at least up to the
            // tick the era advance is scheduled for. Shorter runs throw
            // ArgumentOutOfRangeException before any world is built.
            if (totalTicks < EraAdvanceTargetTick)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            // The era-1 balance is looked up inside the factory. A catalog with no EraIndex 1
            // entry throws InvalidOperationException from FindEraBalance here.
            SimWorld uninterrupted = CreateStoneAgeEraAdvanceWorld(eraCatalog, seed);
            uninterrupted.AdvanceTicks(totalTicks);

            SimWorld segmented = CreateStoneAgeEraAdvanceWorld(eraCatalog, seed);
            int remaining = totalTicks;
            int step = 1;
            while (remaining > 0)
            {
                int current = Math.Min(remaining, step);
                segmented.AdvanceTicks(current);
                remaining -= current;
                step = (step % 17) + 1;
            }

            uint uninterruptedHash = uninterrupted.ComputeHash();
            uint segmentedHash = segmented.ComputeHash();
            if (uninterruptedHash != segmentedHash)
            {
                throw new InvalidOperationException(
                    "Era advance replay failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", segmented hash " + segmentedHash.ToString("X8") + ".");
            }

            // The era round trip repeats the same lower bound, so a valid totalTicks here is
            // always valid there.
            uint restoredHash = RunEraAdvanceSnapshotRoundTrip(totalTicks, eraCatalog, seed);
            if (uninterruptedHash != restoredHash)
            {
                throw new InvalidOperationException(
                    "Era advance snapshot roundtrip failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", restored hash " + restoredHash.ToString("X8") + ".");
            }

            return uninterruptedHash;
        }

        /// <summary>
        /// Snapshot round trip for the era-advance world. At the minimum of 12000 ticks the split
        /// lands at 6000, which is before the tick the era advance is scheduled for. For totalTicks
        /// = 30000 it lands at 15000, after that tick, so larger counts put the capture on the
        /// other side of the advance.
        /// </summary>
        public static uint RunEraAdvanceSnapshotRoundTrip(int totalTicks, EraOneBalance[] eraCatalog, ulong seed)
        {
            // The minimum is repeated here because this method is public and can be called on its
            // own.
            if (totalTicks < EraAdvanceTargetTick)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            // Odd totals give the extra tick to the restored half. For example, 12001 splits into
            // 6000 before the snapshot and 6001 after it.
            int splitTick = totalTicks / 2;
            SimWorld source = CreateStoneAgeEraAdvanceWorld(eraCatalog, seed);
            source.AdvanceTicks(splitTick);
            SimWorldSnapshot snapshot = source.CaptureSnapshot();

            SimWorld restored = CreateStoneAgeEraAdvanceWorld(eraCatalog, seed);
            restored.Restore(snapshot);
            restored.AdvanceTicks(totalTicks - splitTick);
            return restored.ComputeHash();
        }

        /// <summary>
        /// Defended era-advance replay with the default seed.
        /// </summary>
        public static uint RunStoneAgeEraAdvanceWithRaidDefenseReplay(int totalTicks, EraOneBalance[] eraCatalog)
        {
            return RunStoneAgeEraAdvanceWithRaidDefenseReplay(totalTicks, eraCatalog, StoneAgeReplaySeed);
        }

        /// <summary>
        /// Same three-way check as the era-advance replay, but on a world that also carries the
        /// raid command script. Commands from both scripts are then pending together.
        /// </summary>
        public static uint RunStoneAgeEraAdvanceWithRaidDefenseReplay(int totalTicks, EraOneBalance[] eraCatalog, ulong seed)
        {
            // Same 12000-tick minimum as the undefended era replay, so the scheduled advance is
            // always within range.
            if (totalTicks < EraAdvanceTargetTick)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            // Each of the three paths builds its own combined world through
            // CreateStoneAgeEraAdvanceWithRaidDefenseWorld.
            SimWorld uninterrupted = CreateStoneAgeEraAdvanceWithRaidDefenseWorld(eraCatalog, seed);
            uninterrupted.AdvanceTicks(totalTicks);

            SimWorld segmented = CreateStoneAgeEraAdvanceWithRaidDefenseWorld(eraCatalog, seed);
            int remaining = totalTicks;
            int step = 1;
            while (remaining > 0)
            {
                int current = Math.Min(remaining, step);
                segmented.AdvanceTicks(current);
                remaining -= current;
                step = (step % 17) + 1;
            }

            uint uninterruptedHash = uninterrupted.ComputeHash();
            uint segmentedHash = segmented.ComputeHash();
            if (uninterruptedHash != segmentedHash)
            {
                throw new InvalidOperationException(
                    "Defended era advance replay failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", segmented hash " + segmentedHash.ToString("X8") + ".");
            }

            uint restoredHash = RunEraAdvanceWithRaidDefenseSnapshotRoundTrip(totalTicks, eraCatalog, seed);
            if (uninterruptedHash != restoredHash)
            {
                throw new InvalidOperationException(
                    "Defended era advance snapshot roundtrip failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", restored hash " + restoredHash.ToString("X8") + ".");
            }

            return uninterruptedHash;
        }

        /// <summary>
        /// Midpoint snapshot check for the combined era-and-raid world, using the same split rule
        /// as the other round trips.
        /// </summary>
        public static uint RunEraAdvanceWithRaidDefenseSnapshotRoundTrip(int totalTicks, EraOneBalance[] eraCatalog, ulong seed)
        {
            if (totalTicks < EraAdvanceTargetTick)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            int splitTick = totalTicks / 2;
            SimWorld source = CreateStoneAgeEraAdvanceWithRaidDefenseWorld(eraCatalog, seed);
            source.AdvanceTicks(splitTick);
            SimWorldSnapshot snapshot = source.CaptureSnapshot();

            SimWorld restored = CreateStoneAgeEraAdvanceWithRaidDefenseWorld(eraCatalog, seed);
            restored.Restore(snapshot);
            restored.AdvanceTicks(totalTicks - splitTick);
            return restored.ComputeHash();
        }

        /// <summary>
        /// Seeds a stone-age world from a single balance and queues the short command script. The
        /// commands are enqueued before the world is returned, so no tick has run yet.
        /// </summary>
        public static SimWorld CreateStoneAgeCommandWorld(EraOneBalance balance, ulong seed)
        {
            SimWorld world = SimWorld.CreateStoneAgeSeed(balance, seed);
            EnqueueStoneAgeCommandScript(world);
            return world;
        }

        /// <summary>
        /// Seeds a stone-age world and queues the raid script. EnqueueAlliedAidScript and
        /// EnqueueAllianceClientFoundation build on the same script.
        /// </summary>
        public static SimWorld CreateRaidCommandWorld(EraOneBalance balance, ulong seed)
        {
            SimWorld world = SimWorld.CreateStoneAgeSeed(balance, seed);
            EnqueueRaidCommandScript(world);
            return world;
        }

        /// <summary>
        /// Passes the whole catalog to CreateStoneAgeSeed along with the era-1 entry, so later
        /// AdvanceEra commands have the other entries available. Only the village-growth script and
        /// one era advance are queued.
        /// </summary>
        public static SimWorld CreateStoneAgeEraAdvanceWorld(EraOneBalance[] eraCatalog, ulong seed)
        {
            // FindEraBalance returns the first entry whose EraIndex is 1 and throws if there is
            // none.
            SimWorld world = SimWorld.CreateStoneAgeSeed(FindEraBalance(eraCatalog, 1), seed, eraCatalog);
            EnqueueEraAdvanceScript(world);
            return world;
        }

        /// <summary>
        /// Era-advance world with the raid script added afterwards. The era script's commands are
        /// enqueued first and the raid commands follow. Both scripts request the starter road grid
        /// at tick 50, and both place a hut at (5, -5) and storage at (-6, 5).
        /// </summary>
        public static SimWorld CreateStoneAgeEraAdvanceWithRaidDefenseWorld(EraOneBalance[] eraCatalog, ulong seed)
        {
            SimWorld world = CreateStoneAgeEraAdvanceWorld(eraCatalog, seed);
            EnqueueRaidCommandScript(world);
            return world;
        }

        /// <summary>
        /// Catalog-seeded world with the fast age-ladder script. The script schedules era advances
        /// at 200 and 1800 and builds for each new age shortly after.
        /// </summary>
        public static SimWorld CreateAgeLadderWorld(EraOneBalance[] eraCatalog, ulong seed)
        {
            SimWorld world = SimWorld.CreateStoneAgeSeed(FindEraBalance(eraCatalog, 1), seed, eraCatalog);
            EnqueueAgeLadderScript(world);
            return world;
        }

        /// <summary>
        /// Age-ladder replay with the default seed.
        /// </summary>
        public static uint RunAgeLadderReplay(int totalTicks, EraOneBalance[] eraCatalog)
        {
            return RunAgeLadderReplay(totalTicks, eraCatalog, StoneAgeReplaySeed);
        }

        /// <summary>
        /// Three-way check on the age-ladder world. It covers two scheduled era advances and the
        /// construction of era-specific buildings after each one.
        /// </summary>
        public static uint RunAgeLadderReplay(int totalTicks, EraOneBalance[] eraCatalog, ulong seed)
        {
            // Requires at least 1800 ticks, the scheduled tick of the Iron advance. Iron-age
            // buildings are only scheduled from 1890, so runs shorter than 1930 ticks do not reach
            // all of them.
            if (totalTicks < FastIronAdvanceTargetTick)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            SimWorld uninterrupted = CreateAgeLadderWorld(eraCatalog, seed);
            uninterrupted.AdvanceTicks(totalTicks);

            SimWorld segmented = CreateAgeLadderWorld(eraCatalog, seed);
            int remaining = totalTicks;
            int step = 1;
            while (remaining > 0)
            {
                int current = Math.Min(remaining, step);
                segmented.AdvanceTicks(current);
                remaining -= current;
                step = (step % 17) + 1;
            }

            uint uninterruptedHash = uninterrupted.ComputeHash();
            uint segmentedHash = segmented.ComputeHash();
            if (uninterruptedHash != segmentedHash)
            {
                throw new InvalidOperationException(
                    "Age ladder replay failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", segmented hash " + segmentedHash.ToString("X8") + ".");
            }

            uint restoredHash = RunAgeLadderSnapshotRoundTrip(totalTicks, eraCatalog, seed);
            if (uninterruptedHash != restoredHash)
            {
                throw new InvalidOperationException(
                    "Age ladder snapshot roundtrip failed after " + totalTicks + " ticks. Single batch hash " +
                    uninterruptedHash.ToString("X8") + ", restored hash " + restoredHash.ToString("X8") + ".");
            }

            return uninterruptedHash;
        }

        /// <summary>
        /// Snapshot check for the age ladder. At the 1800-tick minimum the capture happens at tick
        /// 900, between the Bronze advance at 200 and the Iron advance at 1800.
        /// </summary>
        public static uint RunAgeLadderSnapshotRoundTrip(int totalTicks, EraOneBalance[] eraCatalog, ulong seed)
        {
            // Repeats the replay's lower bound so this can be called directly with the same tick
            // counts.
            if (totalTicks < FastIronAdvanceTargetTick)
            {
                throw new ArgumentOutOfRangeException(nameof(totalTicks));
            }

            // Integer midpoint, for example 1800 / 2 = 900 and 1801 / 2 = 900.
            int splitTick = totalTicks / 2;
            SimWorld source = CreateAgeLadderWorld(eraCatalog, seed);
            source.AdvanceTicks(splitTick);
            SimWorldSnapshot snapshot = source.CaptureSnapshot();

            SimWorld restored = CreateAgeLadderWorld(eraCatalog, seed);
            restored.Restore(snapshot);
            restored.AdvanceTicks(totalTicks - splitTick);
            return restored.ComputeHash();
        }

        /// <summary>
        /// Minimal command scenario: roads at tick 50, six buildings at ticks 100 to 140, an
        /// upgrade at 400 and a tax change at 800. The gaps between these ticks give the segmented
        /// run many chances to split between them.
        /// </summary>
        public static void EnqueueStoneAgeCommandScript(SimWorld world)
        {
            // Roads come first, at tick 50, ahead of every building placement in this script.
            EnqueueStarterRoadGrid(world, 50);

            // The 1 passed to each PlaceBuilding is the same for every placement in this file.
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, 100));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Well, new Int2(7, -2), 1, 110));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5), 1, 120));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ForagerCamp, new Int2(-11, 5), 1, 130));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Woodcutter, new Int2(-11, -4), 1, 135));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Market, new Int2(6, 4), 1, 140));
            // The upgrade names building instance 2 by number, so the result depends on which
            // building holds that id when tick 400 is reached.
            world.EnqueueCommand(SimCommand.UpgradeBuilding(2, 400));
            // Fix.FromRatio(15, 100) is a 15 percent rate built from integers, keeping the value
            // exact for hashing.
            world.EnqueueCommand(SimCommand.SetTaxRate(Fix.FromRatio(15, 100), 800));
        }

        /// <summary>
        /// Full village growth starting at tick 50, followed by a single era advance scheduled for
        /// tick 12000.
        /// </summary>
        public static void EnqueueEraAdvanceScript(SimWorld world)
        {
            // Includes the trade artery connector, so roads land at 50 and 51 and buildings from
            // 100 to 230.
            EnqueueVillageGrowthScript(world, 50);
            // Enqueued after many commands with later ticks, such as the training loop that runs
            // up to tick 47350. The order of EnqueueCommand calls is therefore not the order of
            // scheduled ticks.
            world.EnqueueCommand(SimCommand.AdvanceEra(EraAdvanceTargetTick));
        }

        /// <summary>
        /// Fast two-era ladder. Roads go down at 50, 55 and 58, huts and services at 71 to 130,
        /// Bronze is scheduled at 200 with its buildings at 270 to 310, and Iron at 1800 with its
        /// buildings at 1890 to 1930.
        /// </summary>
        public static void EnqueueAgeLadderScript(SimWorld world)
        {
            // The industry roads are enqueued after housing but scheduled earlier, at 58, so they
            // are in place before the first hut at tick 71.
            EnqueueStarterRoadGrid(world, 50);
            EnqueueTradeArteryConnector(world, 55);
            EnqueueAgeLadderHousingAndServices(world, 70);
            // These roads run toward the mine and workshop coordinates used by the Bronze and Iron
            // expansions, for example x = -16 and x = -20 near the copper, tin, iron and coal
            // sites.
            EnqueueAgeLadderIndustryRoads(world, 58);

            // Bronze is scheduled well before its expansion buildings, which start at 270, so the
            // advance comes first in tick order.
            world.EnqueueCommand(SimCommand.AdvanceEra(FastBronzeAdvanceTargetTick));
            // A base of 260 puts the five Bronze buildings at 270, 280, 290, 300 and 310.
            EnqueueBronzeAgeExpansion(world, 260);
            // The Iron advance is scheduled 1490 ticks after the last Bronze building.
            world.EnqueueCommand(SimCommand.AdvanceEra(FastIronAdvanceTargetTick));

            // A base of 1880 schedules the Iron buildings from 1890 to 1930, after the 1800
            // advance.
            EnqueueIronAgeExpansion(world, 1880);
        }

        /// <summary>
        /// Extends the age ladder with the Industry advance at 3200. Industry roads follow at 3280,
        /// then its buildings including a barracks at 3290 to 3320.
        /// </summary>
        public static void EnqueueIndustryAgeLadderScript(SimWorld world)
        {
            EnqueueAgeLadderScript(world);
            // Must follow EnqueueAgeLadderScript so that this advance comes after the Iron advance
            // in tick order.
            world.EnqueueCommand(SimCommand.AdvanceEra(FastIndustryAdvanceTargetTick));
            EnqueueIndustryAgeExpansion(world, 3280);
        }

        /// <summary>
        /// Extends the industry ladder with an Oil advance at 4600 and a Singularity advance at
        /// 6200. Each expansion starts 80 ticks after its advance.
        /// </summary>
        public static void EnqueueSingularityLadderScript(SimWorld world)
        {
            EnqueueIndustryAgeLadderScript(world);
            // Oil expansion roads are at 4680 and 4681 and its buildings at 4690 to 4720.
            world.EnqueueCommand(SimCommand.AdvanceEra(FastOilAdvanceTargetTick));
            // The base is written as an offset from the advance constant, so moving that constant
            // moves the expansion with it.
            EnqueueOilAgeExpansion(world, FastOilAdvanceTargetTick + 80);
            world.EnqueueCommand(SimCommand.AdvanceEra(FastSingularityAdvanceTargetTick));
            EnqueueSingularityExpansion(world, FastSingularityAdvanceTargetTick + 80);
        }

        /// <summary>
        /// Full singularity ladder plus upgrades and a batch of priority changes. The last
        /// scheduled command is at tick 6457, which is within SingularityWinScriptTicks.
        /// </summary>
        public static void EnqueueSingularityWinScript(SimWorld world)
        {
            EnqueueSingularityLadderScript(world);
            // Three upgrades of instance 1 spread 260 ticks apart at 260, 520 and 780.
            world.EnqueueCommand(SimCommand.UpgradeBuilding(1, 260));
            world.EnqueueCommand(SimCommand.UpgradeBuilding(1, 520));
            world.EnqueueCommand(SimCommand.UpgradeBuilding(1, 780));
            // Instance 11 is upgraded at 4750, after the Oil advance, and again at 6350, after the
            // Singularity advance.
            world.EnqueueCommand(SimCommand.UpgradeBuilding(11, 4750));
            world.EnqueueCommand(SimCommand.UpgradeBuilding(11, 6350));
            // Sets High priority on instances 10 to 37 inclusive, 28 commands in all. Each one is
            // scheduled at 6420 + id, so instance 10 runs at 6430 and instance 37 at 6457, one
            // tick apart.
            for (int instanceId = 10; instanceId <= 37; instanceId++)
            {
                world.EnqueueCommand(SimCommand.SetBuildingPriority(instanceId, SimBuildingPriority.High, 6420 + instanceId));
            }
        }

        /// <summary>
        /// Road grid at 50 and artery at 60, three huts and storage at 100 to 110, a barracks at
        /// 120, two priority changes and an order for 8 clubmen at tick 900.
        /// </summary>
        public static void EnqueueRaidCommandScript(SimWorld world)
        {
            EnqueueStarterRoadGrid(world, 50);
            EnqueueTradeArteryConnector(world, 60);
            // Huts sit 4 tiles apart along y = -5, next to the road at y = -4 laid by the starter
            // grid.
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, 100));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(9, -5), 1, 101));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(13, -5), 1, 102));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5), 1, 110));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Barracks, new Int2(11, 9), 1, 120));
            // Instance 5 is set to Low and instance 6 to High at consecutive ticks. Both ids are
            // fixed numbers, so they depend on how many buildings exist before tick 130.
            world.EnqueueCommand(SimCommand.SetBuildingPriority(5, SimBuildingPriority.Low, 130));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(6, SimBuildingPriority.High, 131));
            // Training is scheduled at tick 900, about 780 ticks after the barracks placement at
            // 120.
            world.EnqueueCommand(SimCommand.TrainUnit("clubman", 8, 900));
        }

        /// <summary>
        /// Hero scenario. A hero base is placed at 100, hero 1 equips two items, a station is set,
        /// two camps are cleared at 240 and 300, the hero is revived at 520 and instance 2 is
        /// upgraded at 720.
        /// </summary>
        public static void EnqueueHeroRpgScript(SimWorld world)
        {
            EnqueueStarterRoadGrid(world, 50);
            EnqueueTradeArteryConnector(world, 55);
            // Every hero command after this one refers to hero 1 and is scheduled after tick 100.
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.HeroBase, new Int2(11, 9), 1, 100));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "stone_axe", HeroItemSlot.Weapon, 160));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "hide_vest", HeroItemSlot.Armor, 170));
            // The station (14, 7) is next to the hero base at (11, 9).
            world.EnqueueCommand(SimCommand.SetHeroStation(1, new Int2(14, 7), 190));
            world.EnqueueCommand(SimCommand.ClearHeroCamp(1, 2, new Int2(-12, 14), 240));
            world.EnqueueCommand(SimCommand.ClearHeroCamp(1, 12, new Int2(-18, 15), 300));
            // The revive at 520 comes after both camp clears, so a defeat in either clear can be
            // handled before the upgrade at 720.
            world.EnqueueCommand(SimCommand.ReviveHero(1, 520));
            world.EnqueueCommand(SimCommand.UpgradeBuilding(2, 720));
        }

        /// <summary>
        /// Deeper hero scenario. It adds a toolmaker, crafts an item, explores two camps, learns
        /// two abilities and swaps the accessory slot twice.
        /// </summary>
        public static void EnqueueHeroDepthScript(SimWorld world)
        {
            EnqueueStarterRoadGrid(world, 50);
            EnqueueTradeArteryConnector(world, 55);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.HeroBase, new Int2(11, 9), 1, 100));
            // The toolmaker is placed at 110, before the CraftHeroItem command at 180.
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Toolmaker, new Int2(16, 9), 1, 110));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "stone_axe", HeroItemSlot.Weapon, 160));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "hide_vest", HeroItemSlot.Armor, 170));
            // lucky_charm is crafted at 180 and equipped at 320. The later accessory swap at 520
            // replaces it in the same slot.
            world.EnqueueCommand(SimCommand.CraftHeroItem("lucky_charm", 180));
            world.EnqueueCommand(SimCommand.ExploreHeroCamp(1, 4, new Int2(-18, 15), 240));
            world.EnqueueCommand(SimCommand.LearnHeroAbility(1, "warrior_drill", 300));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "lucky_charm", HeroItemSlot.Accessory, 320));
            world.EnqueueCommand(SimCommand.ExploreHeroCamp(1, 5, new Int2(17, -14), 380));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "iron_talisman", HeroItemSlot.Accessory, 520));
            world.EnqueueCommand(SimCommand.LearnHeroAbility(1, "camp_breaker", 560));
        }

        /// <summary>
        /// Hero progression across several camps. Starter gear is crafted at 130 to 140 and
        /// equipped at 240 to 280, camps are explored or cleared at 340 to 1220, and higher-tier
        /// gear is equipped in each slot at 820 to 1400.
        /// </summary>
        public static void EnqueueHeroWaveSetScript(SimWorld world)
        {
            EnqueueStarterRoadGrid(world, 50);
            EnqueueTradeArteryConnector(world, 55);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.HeroBase, new Int2(11, 9), 1, 100));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Toolmaker, new Int2(16, 9), 1, 110));
            // The three crafts are scheduled 20 to 30 ticks after the toolmaker placement and 100
            // or more ticks before the matching equips.
            world.EnqueueCommand(SimCommand.CraftHeroItem("stone_axe", 130));
            world.EnqueueCommand(SimCommand.CraftHeroItem("hide_vest", 135));
            world.EnqueueCommand(SimCommand.CraftHeroItem("lucky_charm", 140));
            // The equips refer to items by the same string ids used in the craft commands above.
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "stone_axe", HeroItemSlot.Weapon, 240));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "hide_vest", HeroItemSlot.Armor, 250));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "lucky_charm", HeroItemSlot.Accessory, 280));
            world.EnqueueCommand(SimCommand.ExploreHeroCamp(1, 5, new Int2(17, -14), 340));
            world.EnqueueCommand(SimCommand.ExploreHeroCamp(1, 5, new Int2(-18, 15), 520));
            world.EnqueueCommand(SimCommand.ExploreHeroCamp(1, 5, new Int2(-12, 14), 700));
            // From here on, items equipped in the accessory, weapon and armor slots are not
            // crafted by this script.
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "iron_talisman", HeroItemSlot.Accessory, 820));
            world.EnqueueCommand(SimCommand.ClearHeroCamp(1, 6, new Int2(22, -12), 900));
            world.EnqueueCommand(SimCommand.ExploreHeroCamp(1, 6, new Int2(-22, 16), 1020));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "gear_halberd", HeroItemSlot.Weapon, 1160));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "steam_plate", HeroItemSlot.Armor, 1170));
            world.EnqueueCommand(SimCommand.ExploreHeroCamp(1, 7, new Int2(24, 16), 1220));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "clockwork_seal", HeroItemSlot.Accessory, 1400));
        }

        /// <summary>
        /// World-map scenario. A trade route to forest_clans is built at 180, relations are
        /// improved at 185, hero 1 is sent to a point of interest at 190, stone_league is embargoed
        /// at 620 and an alliance with forest_clans is formed at 900.
        /// </summary>
        public static void EnqueueWorldMapScript(SimWorld world)
        {
            EnqueueStarterRoadGrid(world, 50);
            EnqueueTradeArteryConnector(world, 55);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.HeroBase, new Int2(11, 9), 1, 100));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "stone_axe", HeroItemSlot.Weapon, 160));
            world.EnqueueCommand(SimCommand.EquipHeroItem(1, "hide_vest", HeroItemSlot.Armor, 170));
            // The route to forest_clans comes before every diplomacy command aimed at that
            // faction.
            world.EnqueueCommand(SimCommand.BuildWorldRoute("forest_clans", 180));
            world.EnqueueCommand(SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.ImproveRelations, 185));
            // The hero is sent 20 to 30 ticks after being equipped at 160 and 170.
            world.EnqueueCommand(SimCommand.SendHeroToWorld(1, "poi_bandit_pass", 190));
            world.EnqueueCommand(SimCommand.SetWorldDiplomacy("stone_league", WorldDiplomacyAction.Embargo, 620));
            world.EnqueueCommand(SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.FormAlliance, 900));
        }

        /// <summary>
        /// Builds on the raid script, so 8 clubmen are ordered at 900. It then adds social-core
        /// activation, a world route and two outbound troop commands.
        /// </summary>
        public static void EnqueueAlliedAidScript(SimWorld world)
        {
            EnqueueRaidCommandScript(world);
            // FastBronzeAdvanceTargetTick is used only as a tick value here. It activates the
            // social core at tick 200.
            world.EnqueueCommand(SimCommand.ActivateSocialCore(FastBronzeAdvanceTargetTick));
            world.EnqueueCommand(SimCommand.BuildWorldRoute("forest_clans", 260));
            // The aid at 1450 and the expedition at 1900 send 2 and 3 clubmen, 5 in total, drawn
            // from the 8 trained in the raid script.
            world.EnqueueCommand(SimCommand.SendAidTroops("forest_clans", "clubman", 2, 1450));
            world.EnqueueCommand(SimCommand.LaunchExpedition("potter_guilds", "clubman", 3, 1900));
        }

        /// <summary>
        /// Starts from the full singularity-win script, then schedules social-core activation,
        /// training, cyber upgrades and expeditions from 6500 to 17000. All of these fall within
        /// the CyberPrestigeScriptTicks run length of 19000.
        /// </summary>
        public static void EnqueueCyberPrestigeScript(SimWorld world)
        {
            EnqueueSingularityWinScript(world);
            // Activated at 6500, after the singularity-win commands, which end at 6457.
            world.EnqueueCommand(SimCommand.ActivateSocialCore(6500));
            // Six units are ordered at 8200. Each of the two expeditions later sends 6 of this
            // unit type.
            world.EnqueueCommand(SimCommand.TrainUnit("steel_swordsman", 6, 8200));
            // eco_autoflow and inf_protocol are each bought twice, at 11100 and 14000 and at 11500
            // and 16000. The repeated purchases stay in the hashed command stream.
            world.EnqueueCommand(SimCommand.BuyCyberUpgrade("eco_autoflow", 11100));
            world.EnqueueCommand(SimCommand.BuyCyberUpgrade("war_implants", 11300));
            world.EnqueueCommand(SimCommand.BuyCyberUpgrade("inf_protocol", 11500));
            world.EnqueueCommand(SimCommand.LaunchExpedition("potter_guilds", "steel_swordsman", 6, 11800));
            world.EnqueueCommand(SimCommand.BuyCyberUpgrade("eco_autoflow", 14000));
            world.EnqueueCommand(SimCommand.BuyCyberUpgrade("inf_protocol", 16000));
            world.EnqueueCommand(SimCommand.LaunchExpedition("potter_guilds", "steel_swordsman", 6, 17000));
        }

        /// <summary>
        /// Alliance scenario on the raid world plus a market. It then syncs membership, members,
        /// seasons, trades, aid, a war contribution and a joint war result. All ticks fall between
        /// 140 and 2800, within AllianceScriptTicks.
        /// </summary>
        public static void EnqueueAllianceScript(SimWorld world)
        {
            // The foundation supplies the barracks and clubman training that the aid and war
            // contribution commands below refer to.
            EnqueueAllianceClientFoundation(world);
            world.EnqueueCommand(SimCommand.ActivateSocialCore(180));
            // The last argument reuses FastBronzeAdvanceTargetTick, so membership sync is
            // scheduled for tick 200.
            world.EnqueueCommand(SimCommand.AllianceMembershipSync("alliance_aurora", "Аврора", SimAllianceRole.Officer, 10, 120, FastBronzeAdvanceTargetTick));
            world.EnqueueCommand(SimCommand.AllianceMemberSync("player_alpha", "Алина", SimAllianceRole.Leader, 3, 3420, 100, new Int2(-30, 14), true, 0, ResourceId.Bread, ResourceId.Iron, 74, 220));
            world.EnqueueCommand(SimCommand.AllianceMemberSync("player_beta", "Борис", SimAllianceRole.Fighter, 3, 3180, 82, new Int2(31, 12), true, 0, ResourceId.Iron, ResourceId.Bread, 46, 230));
            world.EnqueueCommand(SimCommand.AllianceSeasonSync(202608, "Сезон Рассвета", CyberPrestigeScriptTicks, 7, 120, 46, 240));
            world.EnqueueCommand(SimCommand.AllianceTradeResult("player_beta", ResourceId.Wood, 2, Fix.FromInt(3), TradeDirection.Export, 600));
            world.EnqueueCommand(SimCommand.SendAidTroops("player_beta", "clubman", 2, 1450));
            // Scheduled at FastIronAdvanceTargetTick, which is tick 1800, about 350 ticks after
            // the aid is sent at 1450.
            world.EnqueueCommand(SimCommand.AllianceAidResult("player_beta", 2, true, ResourceId.Bread, 3, 4, FastIronAdvanceTargetTick));
            world.EnqueueCommand(SimCommand.AllianceWarContribution("war_aurora_01", "clubman", 4, 2000));
            // The hex literal and integer arguments are fixed values, so every run feeds identical
            // war data. The final argument reuses EarthLandScriptTicks and schedules the command
            // for tick 2600.
            world.EnqueueCommand(SimCommand.JointWarResult(
                "war_aurora_01", "stone_league", BattleWinner.Attacker, 0xA17A39B1u,
                4, 3, 36, ResourceId.Iron, 4, 12, EarthLandScriptTicks));
            // A second season sync with different figures at 2800, 200 ticks after the joint war
            // result.
            world.EnqueueCommand(SimCommand.AllianceSeasonSync(202608, "Сезон Рассвета", CyberPrestigeScriptTicks, 5, 136, 62, 2800));
        }

        /// <summary>
        /// Vassal scenario with no buildings. It activates the social core and opts in to high
        /// stakes, then alternates capture wars, tributes, rebellions and a ransom between 300 and
        /// 3600, ending with a capital migration at 4000.
        /// </summary>
        public static void EnqueueVassalScript(SimWorld world)
        {
            // Social-core activation is the earliest command, at tick 100, ahead of every vassal
            // event.
            world.EnqueueCommand(SimCommand.ActivateSocialCore(100));
            // The opt-in is scheduled at 120, before the first capture war result at 300.
            world.EnqueueCommand(SimCommand.SetHighStakesOptIn(true, 20000, 120));
            world.EnqueueCommand(SimCommand.CaptureWarResult(
                "iron_crown", "city", BattleWinner.Attacker, 0x41CA9E11u,
                15, AllianceScriptTicks, 300));
            // The tributes for iron_crown at 600 and 1200 fall between that capture at 300 and the
            // ransom at 1500.
            world.EnqueueCommand(SimCommand.TributeResult("iron_crown", 27000, 15, true, 600));
            world.EnqueueCommand(SimCommand.RebellionResult("iron_crown", BattleWinner.Defender, 0x41CA9E12u, 62, 1, 900));
            world.EnqueueCommand(SimCommand.TributeResult("iron_crown", 33000, 15, true, WorldMapScriptTicks));
            // HeroWaveSetScriptTicks is used only as a tick value, so the ransom is scheduled for
            // tick 1500.
            world.EnqueueCommand(SimCommand.RansomFreedom("iron_crown", 12000, HeroWaveSetScriptTicks));
            world.EnqueueCommand(SimCommand.CaptureWarResult(
                "city", "salt_marsh", BattleWinner.Attacker, 0x41CA9E13u,
                12, 3400, 1900));
            world.EnqueueCommand(SimCommand.TributeResult("salt_marsh", 21000, 12, false, 2200));
            world.EnqueueCommand(SimCommand.CaptureWarResult(
                "iron_crown", "city", BattleWinner.Attacker, 0x41CA9E14u,
                18, 4600, 2500));
            // The three rebellions at 2800, 3200 and 3600 take 1, 2 and 3 as their fifth argument,
            // with the last two ticks reusing FastIndustryAdvanceTargetTick and
            // AllianceScriptTicks.
            world.EnqueueCommand(SimCommand.RebellionResult("iron_crown", BattleWinner.Defender, 0x41CA9E15u, 70, 1, 2800));
            world.EnqueueCommand(SimCommand.RebellionResult("iron_crown", BattleWinner.Defender, 0x41CA9E16u, 88, 2, FastIndustryAdvanceTargetTick));
            world.EnqueueCommand(SimCommand.RebellionResult("iron_crown", BattleWinner.Defender, 0x41CA9E17u, 96, 3, AllianceScriptTicks));
            world.EnqueueCommand(SimCommand.CapitalMigrationResult("old_capital", 600000, 4000));
        }

        /// <summary>
        /// Earth-land scenario. Two country economy syncs run at 120 and 130, then land ownership
        /// and citizenship syncs from 180 to 1340, and the country syncs repeat with changed
        /// figures at 1800 and 1900.
        /// </summary>
        public static void EnqueueEarthLandScript(SimWorld world)
        {
            // Each country's string id is the same in every later sync that refers to it.
            world.EnqueueCommand(SimCommand.CountryEconomySync("frankia", "Франкия", "Европа", 18, 9200, 42, 118, 180000, 900000, 2, 2400000, 180000, 0, false, 120));
            world.EnqueueCommand(SimCommand.CountryEconomySync("germania", "Германния", "Европа", 16, 8700, 39, 121, 170000, 860000, 2, 2280000, 210000, 0, false, 130));
            world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, true, 0, 180));
            world.EnqueueCommand(SimCommand.CitizenshipSync("frankia", "FR-042", 1140, 12000, 220));
            // The same parcel FR-042 is synced again at 900 with its boolean flipped and a nonzero
            // value in the following argument, which changes the state set at 180.
            world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, false, 80000, 900));
            world.EnqueueCommand(SimCommand.LandOwnershipSync("germania", "DE-117", 170000, true, 0, 1300));
            world.EnqueueCommand(SimCommand.CitizenshipSync("germania", "DE-117", 1120, 14680, 1340));
            // Scheduled at FastIronAdvanceTargetTick, tick 1800, while the germania update below
            // uses the literal 1900.
            world.EnqueueCommand(SimCommand.CountryEconomySync("frankia", "Франкия", "Европа", 18, 9200, 42, 118, 181000, 916000, 2, 2420000, 190000, 0, false, FastIronAdvanceTargetTick));
            world.EnqueueCommand(SimCommand.CountryEconomySync("germania", "Германния", "Европа", 16, 8700, 40, 120, 172000, 877000, 2, 2300000, 215000, 0, false, 1900));
        }

        /// <summary>
        /// Territory-war scenario. It sets up the same country and land data as the earth-land
        /// script, then runs war and peace votes, taxes, sanctions, two territory war results and
        /// final economy syncs, from tick 100 to 4800.
        /// </summary>
        public static void EnqueueTerritoryWarScript(SimWorld world)
        {
            world.EnqueueCommand(SimCommand.ActivateSocialCore(100));
            world.EnqueueCommand(SimCommand.CountryEconomySync("frankia", "Франкия", "Европа", 18, 9200, 42, 118, 180000, 900000, 2, 2400000, 180000, 0, false, 120));
            world.EnqueueCommand(SimCommand.CountryEconomySync("germania", "Германния", "Европа", 16, 8700, 39, 121, 170000, 860000, 2, 2280000, 210000, 0, false, 130));
            world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, true, 0, 180));
            world.EnqueueCommand(SimCommand.CitizenshipSync("frankia", "FR-042", 1140, 12000, 220));
            // Several arguments reuse named constants as plain numbers: 1800, 720, 2600 and 700
            // are passed, and the vote is scheduled for tick 760.
            world.EnqueueCommand(SimCommand.VoteSync("vote_war_germania", SimEarthProposalKind.DeclareWar, "frankia", "germania", FastIronAdvanceTargetTick, 720, EarthLandScriptTicks, 700, true, true, false, 760));
            world.EnqueueCommand(SimCommand.TaxSync("frankia", 2, 18000, 918000, 900));
            world.EnqueueCommand(SimCommand.SanctionSync("frankia", "germania", true, 45000, 1100));
            world.EnqueueCommand(SimCommand.TerritoryWarResult("war_fr_de_01", "DE-117", "frankia", "germania", BattleWinner.Attacker, 0xD42A1101u, 14, 11, 4, 7, 42000, 36000, 1700));
            // The second war reverses attacker and defender and has BattleWinner.Defender, so both
            // outcomes pass through the simulation in one run.
            world.EnqueueCommand(SimCommand.TerritoryWarResult("war_de_fr_02", "FR-043", "germania", "frankia", BattleWinner.Defender, 0xD42A1102u, 9, 13, 6, 3, 0, 32000, 2300));
            world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, false, 80000, 2900));
            world.EnqueueCommand(SimCommand.SanctionSync("frankia", "germania", false, 0, 3400));
            // Peace vote at 4300, after the sanction is lifted at 3400. AlliedAidScriptTicks
            // supplies the value 4200 as an argument.
            world.EnqueueCommand(SimCommand.VoteSync("vote_peace_germania", SimEarthProposalKind.MakePeace, "frankia", "germania", FastIronAdvanceTargetTick, AlliedAidScriptTicks, 2400, 900, true, true, false, 4300));
            world.EnqueueCommand(SimCommand.CountryEconomySync("frankia", "Франкия", "Европа", 18, 9200, 43, 117, 181000, 820000, 2, 2520000, 120000, 68000, false, 4700));
            world.EnqueueCommand(SimCommand.CountryEconomySync("germania", "Германния", "Европа", 16, 8700, 38, 122, 169000, 828000, 2, 2320000, 150000, 32000, false, 4800));
        }

        /// <summary>
        /// The raid script plus a market at (6, 4) at tick 140. The alliance script uses this as
        /// its base.
        /// </summary>
        public static void EnqueueAllianceClientFoundation(SimWorld world)
        {
            EnqueueRaidCommandScript(world);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Market, new Int2(6, 4), 1, 140));
        }

        /// <summary>
        /// Possession scenario. After roads and three buildings, citizen 11 is possessed at 160,
        /// then moved, made to pick up, deliver, consume and work a shift, and released at 340.
        /// </summary>
        public static void EnqueuePossessionScript(SimWorld world)
        {
            EnqueueStarterRoadGrid(world, 50);
            EnqueueTradeArteryConnector(world, 55);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, 100));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5), 1, 110));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Woodcutter, new Int2(-11, -4), 1, 120));
            // Citizen 11 is named by a fixed id, so the result depends on which citizen holds that
            // id at tick 160.
            world.EnqueueCommand(SimCommand.PossessCitizen(11, 160));
            world.EnqueueCommand(SimCommand.MoveControlled(new Int2(3, 2), 180));
            world.EnqueueCommand(SimCommand.ControlledPickup(3, ResourceId.Wood, 1, 230));
            world.EnqueueCommand(SimCommand.ControlledDeliver(4, 250));
            world.EnqueueCommand(SimCommand.ControlledConsume(270));
            world.EnqueueCommand(SimCommand.ControlledWorkShift(3, 290));
            // Released at 340, 50 ticks after the work shift command at 290.
            world.EnqueueCommand(SimCommand.ReleasePossession(340));
        }

        /// <summary>
        /// Lays eight straight road segments, all scheduled for the same tick. They form a vertical
        /// trunk at x = 2 from y = -10 to 12, horizontal roads at y = 2, -4, -8 and 7, and short
        /// spurs at x = -12, -10 and 7. Almost every script starts with this grid, so changing a
        /// segment changes nearly every scenario hash.
        /// </summary>
        public static void EnqueueStarterRoadGrid(SimWorld world, int targetTick)
        {
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -10), new Int2(2, 12), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-16, 2), new Int2(24, 2), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -4), new Int2(20, -4), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -8), new Int2(20, -8), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-16, 7), new Int2(24, 7), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-12, -3), new Int2(-12, 2), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-10, 2), new Int2(-10, 7), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(7, -4), new Int2(7, -3), targetTick));
        }

        public static void EnqueueTradeArteryConnector(SimWorld world, int targetTick)
        {
            // Extends the y = 2 road from its end at x = 24 out to x = 28.
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(24, 2), new Int2(28, 2), targetTick));
        }

        /// <summary>
        /// Village growth including the trade artery.
        /// </summary>
        public static void EnqueueVillageGrowthScript(SimWorld world, int targetTick)
        {
            EnqueueVillageGrowthCore(world, targetTick, true);
        }

        /// <summary>
        /// Same village growth without the trade artery connector, which leaves the y = 2 road
        /// ending at x = 24.
        /// </summary>
        public static void EnqueueUnconnectedVillageGrowthScript(SimWorld world, int targetTick)
        {
            EnqueueVillageGrowthCore(world, targetTick, false);
        }

        /// <summary>
        /// Village growth followed by two forest_clans trade routes. The wood import is at
        /// targetTick + 1500, reusing HeroWaveSetScriptTicks, and the stone export is at targetTick
        /// + 1700.
        /// </summary>
        public static void EnqueueTradeScript(SimWorld world, int targetTick)
        {
            EnqueueVillageGrowthScript(world, targetTick);
            // With targetTick = 50 the wood import is scheduled for tick 1550 and the stone export
            // for 1750.
            world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Wood, TradeDirection.Import, 20, 1, targetTick + HeroWaveSetScriptTicks));
            world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Stone, TradeDirection.Export, 4, 1, targetTick + 1700));
        }

        /// <summary>
        /// Village growth plus an expanded economy. It adds wider roads and more producers at +20
        /// to +320, a 14 percent tax at +260, two priority plans at +300 and +420, four trade
        /// routes at +900 to +1600, and a recurring training loop.
        /// </summary>
        public static void EnqueueLongEconomyScript(SimWorld world, int targetTick)
        {
            EnqueueVillageGrowthScript(world, targetTick);
            EnqueueLongEconomyExpansion(world, targetTick + 20);
            // The tax change at +260 is scheduled between the storage placement at +230 and the
            // market placement at +290 from the expansion.
            world.EnqueueCommand(SimCommand.SetTaxRate(Fix.FromRatio(14, 100), targetTick + 260));
            EnqueueCorePriorityPlan(world, targetTick + 300);
            EnqueueLongEconomyPriorityPlan(world, targetTick + 420);
            world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Berries, TradeDirection.Import, 18, 1, targetTick + 900));
            world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Wood, TradeDirection.Import, 14, 1, targetTick + 1000));
            world.EnqueueCommand(SimCommand.CreateTradeRoute("stone_league", ResourceId.Stone, TradeDirection.Import, 8, 1, targetTick + 1100));
            world.EnqueueCommand(SimCommand.CreateTradeRoute("stone_league", ResourceId.Bread, TradeDirection.Export, 3, 1, targetTick + 1600));
            // Starts at targetTick + 2600, reusing EarthLandScriptTicks, and steps by 2200 up to
            // +11200. That gives four rounds at +2600, +4800, +7000 and +9200, because +11400 is
            // past the bound. Each round orders 2 clubmen and, 240 ticks later, 1 slinger.
            for (int military = targetTick + EarthLandScriptTicks; military <= targetTick + 11200; military += 2200)
            {
                world.EnqueueCommand(SimCommand.TrainUnit("clubman", 2, military));
                world.EnqueueCommand(SimCommand.TrainUnit("slinger", 1, military + 240));
            }
        }

        /// <summary>
        /// Same growth and expansion as the long-economy script, but world routes and diplomacy
        /// replace the tax change. Routes to both factions are built before trade routes with each
        /// are created, and an embargo and a renewed improvement follow at +2300 and +3200.
        /// </summary>
        public static void EnqueueWorldEconomyScript(SimWorld world, int targetTick)
        {
            EnqueueVillageGrowthScript(world, targetTick);
            EnqueueLongEconomyExpansion(world, targetTick + 20);
            EnqueueCorePriorityPlan(world, targetTick + 280);
            EnqueueLongEconomyPriorityPlan(world, targetTick + 420);
            // The route to forest_clans at +520 comes before the relation changes at +560 and +820
            // and before the trade routes with that faction at +980 and +1060.
            world.EnqueueCommand(SimCommand.BuildWorldRoute("forest_clans", targetTick + 520));
            world.EnqueueCommand(SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.ImproveRelations, targetTick + 560));
            world.EnqueueCommand(SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.FormAlliance, targetTick + 820));
            world.EnqueueCommand(SimCommand.BuildWorldRoute("stone_league", targetTick + 900));
            world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Wood, TradeDirection.Import, 16, 1, targetTick + 980));
            world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Berries, TradeDirection.Import, 12, 1, targetTick + 1060));
            world.EnqueueCommand(SimCommand.CreateTradeRoute("stone_league", ResourceId.Stone, TradeDirection.Import, 8, 1, targetTick + 1140));
            world.EnqueueCommand(SimCommand.CreateTradeRoute("stone_league", ResourceId.Bread, TradeDirection.Export, 3, 1, targetTick + 1420));
            world.EnqueueCommand(SimCommand.SetWorldDiplomacy("stone_league", WorldDiplomacyAction.Embargo, targetTick + 2300));
            // FastIndustryAdvanceTargetTick is used only as an offset here, which puts this
            // command at targetTick + 3200.
            world.EnqueueCommand(SimCommand.SetWorldDiplomacy("forest_clans", WorldDiplomacyAction.ImproveRelations, targetTick + FastIndustryAdvanceTargetTick));
        }

        /// <summary>
        /// Extends the road network west to x = -24 and south to y = -14, at one tick per segment
        /// from +0 to +4. It then places ten producers and storage buildings from +210 to +300, in
        /// the rows reached by those new roads.
        /// </summary>
        private static void EnqueueLongEconomyExpansion(SimWorld world, int targetTick)
        {
            // Continues the y = 7 road west from x = -16, where the starter grid ends, to x = -24.
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-24, 7), new Int2(-16, 7), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-24, -4), new Int2(2, -4), targetTick + 1));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-24, 12), new Int2(2, 12), targetTick + 2));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-24, -14), new Int2(24, -14), targetTick + 3));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -14), new Int2(2, -10), targetTick + 4));
            // Buildings start 206 ticks after the last road segment, and most sit beside the new y
            // = -14 road or the west roads.
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-7, -16), 1, targetTick + 210));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Field, new Int2(-22, 15), 1, targetTick + 220));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Field, new Int2(-17, 15), 1, targetTick + 230));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ForagerCamp, new Int2(-22, 6), 1, targetTick + 240));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Woodcutter, new Int2(-22, -5), 1, targetTick + 250));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.StonePit, new Int2(-22, -2), 1, targetTick + 260));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Market, new Int2(6, -16), 1, targetTick + 270));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Mill, new Int2(11, -16), 1, targetTick + 280));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Bakery, new Int2(16, -16), 1, targetTick + 290));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Toolmaker, new Int2(21, -15), 1, targetTick + 300));
        }

        /// <summary>
        /// Sets High priority on instances 22 to 31, ten commands, each scheduled at targetTick +
        /// id. With a base of 470, instance 22 runs at 492 and instance 31 at 501.
        /// </summary>
        private static void EnqueueLongEconomyPriorityPlan(SimWorld world, int targetTick)
        {
            // The id doubles as a tick offset, so each instance gets its own tick and the commands
            // keep a stable order.
            for (int instanceId = 22; instanceId <= 31; instanceId++)
            {
                world.EnqueueCommand(SimCommand.SetBuildingPriority(instanceId, SimBuildingPriority.High, targetTick + instanceId));
            }
        }

        /// <summary>
        /// Sets priorities for instances 11 to 21, one per tick starting at targetTick. Instances
        /// 15, 19, 20 and 21 get Normal and the other seven get High.
        /// </summary>
        private static void EnqueueCorePriorityPlan(SimWorld world, int targetTick)
        {
            world.EnqueueCommand(SimCommand.SetBuildingPriority(11, SimBuildingPriority.High, targetTick));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(12, SimBuildingPriority.High, targetTick + 1));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(13, SimBuildingPriority.High, targetTick + 2));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(14, SimBuildingPriority.High, targetTick + 3));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(15, SimBuildingPriority.Normal, targetTick + 4));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(16, SimBuildingPriority.High, targetTick + 5));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(17, SimBuildingPriority.High, targetTick + 6));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(18, SimBuildingPriority.High, targetTick + 7));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(19, SimBuildingPriority.Normal, targetTick + 8));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(20, SimBuildingPriority.Normal, targetTick + 9));
            world.EnqueueCommand(SimCommand.SetBuildingPriority(21, SimBuildingPriority.Normal, targetTick + 10));
        }

        /// <summary>
        /// Places the five Bronze-age buildings 10 ticks apart from targetTick + 10 to +50: two
        /// mines, a smelter, a clay pit and a pottery workshop.
        /// </summary>
        private static void EnqueueBronzeAgeExpansion(SimWorld world, int targetTick)
        {
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.CopperMine, new Int2(-17, -8), 1, targetTick + 10));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.TinMine, new Int2(-17, -13), 1, targetTick + 20));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.BronzeSmelter, new Int2(-6, -9), 1, targetTick + 30));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ClayPit, new Int2(-18, 12), 1, targetTick + 40));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.PotteryWorkshop, new Int2(-6, 12), 1, targetTick + 50));
        }

        /// <summary>
        /// Places the five Iron-age buildings 10 ticks apart from +10 to +50: iron and coal mines,
        /// a steel forge, a flax field and a weaver.
        /// </summary>
        private static void EnqueueIronAgeExpansion(SimWorld world, int targetTick)
        {
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.IronMine, new Int2(-21, -2), 1, targetTick + 10));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.CoalMine, new Int2(-21, 3), 1, targetTick + 20));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.SteelForge, new Int2(-2, -14), 1, targetTick + 30));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.FlaxField, new Int2(18, 14), 1, targetTick + 40));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Weaver, new Int2(24, 14), 1, targetTick + 50));
        }

        /// <summary>
        /// Lays two roads at targetTick, along y = -18 and a link at x = 7 down to the y = -8 road.
        /// It then places three industry workshops and a barracks from +10 to +40.
        /// </summary>
        private static void EnqueueIndustryAgeExpansion(SimWorld world, int targetTick)
        {
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -18), new Int2(24, -18), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(7, -18), new Int2(7, -8), targetTick));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.PartsWorkshop, new Int2(8, -20), 1, targetTick + 10));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.MachineFactory, new Int2(14, -20), 1, targetTick + 20));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ApplianceWorkshop, new Int2(21, -19), 1, targetTick + 30));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Barracks, new Int2(11, 9), 1, targetTick + 40));
        }

        /// <summary>
        /// Lays a road along y = -24 and a link at x = 24 to the industry road at y = -18. It then
        /// places the oil well, refinery, power plant and electronics factory from +10 to +40.
        /// </summary>
        private static void EnqueueOilAgeExpansion(SimWorld world, int targetTick)
        {
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -24), new Int2(27, -24), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(24, -24), new Int2(24, -18), targetTick + 1));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.OilWell, new Int2(4, -26), 1, targetTick + 10));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Refinery, new Int2(10, -26), 1, targetTick + 20));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.PowerPlant, new Int2(16, -26), 1, targetTick + 30));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ElectronicsFactory, new Int2(22, -26), 1, targetTick + 40));
        }

        /// <summary>
        /// Lays a road along y = -31 and a link at x = 24 to the oil road at y = -24. It then
        /// places five singularity buildings from +10 to +50, ending with the spaceport.
        /// </summary>
        private static void EnqueueSingularityExpansion(SimWorld world, int targetTick)
        {
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -31), new Int2(27, -31), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(24, -31), new Int2(24, -24), targetTick + 1));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.SiliconMine, new Int2(4, -33), 1, targetTick + 10));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ChipFab, new Int2(9, -33), 1, targetTick + 20));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.DataCenter, new Int2(15, -33), 1, targetTick + 30));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.AiCore, new Int2(20, -33), 1, targetTick + 40));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Spaceport, new Int2(25, -33), 1, targetTick + 50));
        }

        /// <summary>
        /// Places eight huts one tick apart at +1 to +8, in two rows of four at y = -5 and y = -9,
        /// then five services 10 ticks apart from +20 to +60.
        /// </summary>
        private static void EnqueueAgeLadderHousingAndServices(SimWorld world, int targetTick)
        {
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, targetTick + 1));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(9, -5), 1, targetTick + 2));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(13, -5), 1, targetTick + 3));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(17, -5), 1, targetTick + 4));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -9), 1, targetTick + 5));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(9, -9), 1, targetTick + 6));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(13, -9), 1, targetTick + 7));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(17, -9), 1, targetTick + 8));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Well, new Int2(7, -2), 1, targetTick + 20));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5), 1, targetTick + 30));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ForagerCamp, new Int2(-11, 5), 1, targetTick + 40));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Woodcutter, new Int2(-11, -4), 1, targetTick + 50));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Market, new Int2(6, 4), 1, targetTick + 60));
        }

        /// <summary>
        /// Nine road segments, all scheduled for the same tick. They reach the west mine sites and
        /// the south-west smelter area, and add a y = 12 road east to x = 24 for the Iron-age flax
        /// field and weaver.
        /// </summary>
        private static void EnqueueAgeLadderIndustryRoads(SimWorld world, int targetTick)
        {
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-16, -13), new Int2(-16, 2), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-20, -2), new Int2(-16, -2), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-20, 3), new Int2(-16, 3), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-17, 7), new Int2(-17, 12), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-6, -8), new Int2(2, -8), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(-5, 7), new Int2(-5, 12), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(0, -14), new Int2(2, -14), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -14), new Int2(2, -10), targetTick));
            world.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, 12), new Int2(24, 12), targetTick));
        }

        /// <summary>
        /// Shared body of both village-growth scripts. Roads are at targetTick and the optional
        /// artery at +1. Eight huts follow at +50 to +57 and thirteen service and production
        /// buildings at +70 to +180. Training orders come at +1700 and +1900, then a long training
        /// loop, then two upgrade passes over instances 2 to 9.
        /// </summary>
        private static void EnqueueVillageGrowthCore(SimWorld world, int targetTick, bool connectTradeArtery)
        {
            EnqueueStarterRoadGrid(world, targetTick);
            // When connectTradeArtery is false the connector is skipped entirely, and every later
            // tick stays the same.
            if (connectTradeArtery)
            {
                EnqueueTradeArteryConnector(world, targetTick + 1);
            }
            // The huts use the same coordinates as EnqueueAgeLadderHousingAndServices but with a
            // different tick spacing.
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, targetTick + 50));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(9, -5), 1, targetTick + 51));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(13, -5), 1, targetTick + 52));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(17, -5), 1, targetTick + 53));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -9), 1, targetTick + 54));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(9, -9), 1, targetTick + 55));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(13, -9), 1, targetTick + 56));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(17, -9), 1, targetTick + 57));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Well, new Int2(7, -2), 1, targetTick + 70));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Storage, new Int2(-6, 5), 1, targetTick + 80));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ForagerCamp, new Int2(-11, 5), 1, targetTick + 90));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Woodcutter, new Int2(-11, -4), 1, targetTick + 95));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Field, new Int2(-14, 10), 1, targetTick + 100));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.StonePit, new Int2(-14, -2), 1, targetTick + 110));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Market, new Int2(6, 4), 1, targetTick + 120));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Mill, new Int2(11, 4), 1, targetTick + 130));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Bakery, new Int2(16, 4), 1, targetTick + 140));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Toolmaker, new Int2(20, 4), 1, targetTick + 150));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.FirewatchPost, new Int2(4, -2), 1, targetTick + 160));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.HealerHut, new Int2(20, 9), 1, targetTick + 170));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Barracks, new Int2(11, 9), 1, targetTick + 180));
            // First training orders come well after the barracks placement at +180: 6 clubmen at
            // +1700 and 3 slingers at +1900.
            world.EnqueueCommand(SimCommand.TrainUnit("clubman", 6, targetTick + 1700));
            world.EnqueueCommand(SimCommand.TrainUnit("slinger", 3, targetTick + 1900));
            // Starts at +5200 and steps by 4200 while the value is at most +48000. That runs 11
            // rounds, the last at +47200 with its slinger order at +47500. With targetTick = 50
            // the first round is at 5250 and the last at 47250. Both the start and the stride
            // reuse script-length constants.
            for (int military = targetTick + VassalScriptTicks; military <= targetTick + 48000; military += AlliedAidScriptTicks)
            {
                world.EnqueueCommand(SimCommand.TrainUnit("clubman", 4, military));
                world.EnqueueCommand(SimCommand.TrainUnit("slinger", 2, military + 300));
            }

            // Instances 2 to 9 are each upgraded twice, at +900 + id and +1300 + id. With
            // targetTick = 50, instance 2 is upgraded at 952 and 1352 and instance 9 at 959 and
            // 1359.
            for (int instanceId = 2; instanceId <= 9; instanceId++)
            {
                world.EnqueueCommand(SimCommand.UpgradeBuilding(instanceId, targetTick + 900 + instanceId));
                world.EnqueueCommand(SimCommand.UpgradeBuilding(instanceId, targetTick + 1300 + instanceId));
            }
        }

        /// <summary>
        /// Linear search for the catalog entry whose EraIndex equals eraIndex. The first match
        /// wins, so a duplicate index later in the array is never returned. A null catalog fails on
        /// the Length access.
        /// </summary>
        private static EraOneBalance FindEraBalance(EraOneBalance[] eraCatalog, int eraIndex)
        {
            // Scans in array order, so the catalog does not need to be sorted by era.
            for (int i = 0; i < eraCatalog.Length; i++)
            {
                if (eraCatalog[i].EraIndex == eraIndex)
                {
                    return eraCatalog[i];
                }
            }

            // An empty catalog or one without the requested index ends here, so a world is never
            // built with a missing era-1 balance.
            throw new InvalidOperationException("Missing era balance " + eraIndex + ".");
        }
    }
}
