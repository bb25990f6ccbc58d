/*
 * Resolves a battle between two armies deterministically from a seed. A catalog fixes each unit
 * type's index, and army stacks are turned into per-index count arrays. The approach, clash and
 * pursuit stages then reduce these arrays in place, in that order, all drawing from one SimPrng
 * passed by ref. A score over the surviving units picks the winner. The result copies the counts,
 * stages and final PRNG state and folds them into a 32-bit FNV-style hash, which the sample replay
 * check compares across two runs with the same seed.
 */
namespace RiseOfAges.SimCore;

public readonly struct BattleUnitDefinition
{
    /// <summary>
    /// Always holds ResourceIds.Count entries and is never handed out directly, so neither the
    /// constructor's argument nor a caller's copy can change it.
    /// </summary>
    private readonly int[] _resourceCost;

    /// <summary>
    /// Uses 60 training ticks and an all-zero resource cost.
    /// </summary>
    public BattleUnitDefinition(
        string id,
        int attack,
        int defense,
        int health,
        int speed,
        Fix cost)
        : this(id, attack, defense, health, speed, cost, 60, null)
    {
    }

    public BattleUnitDefinition(
        string id,
        int attack,
        int defense,
        int health,
        int speed,
        Fix cost,
        int trainingTicks,
        int[]? resourceCost)
    {
        // Out-of-range stats are clamped rather than rejected: an attack of -5 becomes 1 and a
        // negative Cost becomes Fix.Zero. Attack, Health, Speed and TrainingTicks stay at least 1,
        // and Defense stays at least 0.
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new System.ArgumentException("Unit id is required.", nameof(id));
        }

        Id = id;
        Attack = System.Math.Max(1, attack);
        Defense = System.Math.Max(0, defense);
        Health = System.Math.Max(1, health);
        Speed = System.Math.Max(1, speed);
        Cost = cost < Fix.Zero ? Fix.Zero : cost;
        TrainingTicks = System.Math.Max(1, trainingTicks);
        // A null resourceCost leaves every entry zero, while an array of the wrong length throws
        // instead of being truncated or padded.
        _resourceCost = new int[ResourceIds.Count];
        if (resourceCost is not null)
        {
            if (resourceCost.Length != ResourceIds.Count)
            {
                throw new System.ArgumentException("Resource cost length does not match resource count.", nameof(resourceCost));
            }

            System.Array.Copy(resourceCost, _resourceCost, _resourceCost.Length);
        }
    }

    public string Id { get; }

    public int Attack { get; }

    public int Defense { get; }

    public int Health { get; }

    public int Speed { get; }

    public Fix Cost { get; }

    public int TrainingTicks { get; }

    /// <summary>
    /// Returns a fresh array each call so callers cannot alter the stored cost.
    /// </summary>
    public int[] CopyResourceCost()
    {
        var copy = new int[ResourceIds.Count];
        System.Array.Copy(_resourceCost, copy, copy.Length);
        return copy;
    }
}

/// <summary>
/// The order of the definitions fixes the index that every count array in BattleResolver uses, so
/// reordering the catalog changes which slot a unit occupies.
/// </summary>
public sealed class BattleUnitCatalog
{
    private readonly BattleUnitDefinition[] _units;

    public BattleUnitCatalog(BattleUnitDefinition[] units)
    {
        // A null or empty list is rejected, so Count is always at least 1.
        if (units is null || units.Length == 0)
        {
            throw new System.ArgumentException("Battle unit catalog cannot be empty.", nameof(units));
        }

        _units = new BattleUnitDefinition[units.Length];
        System.Array.Copy(units, _units, units.Length);
    }

    public int Count => _units.Length;

    public BattleUnitDefinition GetAt(int index)
    {
        if (index < 0 || index >= _units.Length)
        {
            throw new System.ArgumentOutOfRangeException(nameof(index));
        }

        return _units[index];
    }

    /// <summary>
    /// Scans linearly with ordinal comparison, and the first match wins if ids repeat. An unknown
    /// or null id returns -1.
    /// </summary>
    public int IndexOf(string id)
    {
        for (var i = 0; i < _units.Length; i++)
        {
            if (string.Equals(_units[i].Id, id, System.StringComparison.Ordinal))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// On failure unit is set to default.
    /// </summary>
    public bool TryGet(string id, out BattleUnitDefinition unit)
    {
        var index = IndexOf(id);
        if (index >= 0)
        {
            unit = _units[index];
            return true;
        }

        unit = default;
        return false;
    }
}

/// <summary>
/// A negative count is stored as 0. Several stacks may name the same unit, and BuildCounts adds
/// their counts together.
/// </summary>
public readonly struct BattleArmyStack
{
    public BattleArmyStack(string unitId, int count)
    {
        if (string.IsNullOrWhiteSpace(unitId))
        {
            throw new System.ArgumentException("Unit id is required.", nameof(unitId));
        }

        UnitId = unitId;
        Count = System.Math.Max(0, count);
    }

    public string UnitId { get; }

    public int Count { get; }
}

/// <summary>
/// Damage fields hold the damage each side dealt in the stage, and Losses fields hold the units
/// each side lost.
/// </summary>
public readonly struct BattleStageResult
{
    public BattleStageResult(
        string stageId,
        int attackerDamage,
        int defenderDamage,
        int attackerLosses,
        int defenderLosses)
    {
        StageId = stageId;
        AttackerDamage = attackerDamage;
        DefenderDamage = defenderDamage;
        AttackerLosses = attackerLosses;
        DefenderLosses = defenderLosses;
    }

    public string StageId { get; }

    public int AttackerDamage { get; }

    public int DefenderDamage { get; }

    public int AttackerLosses { get; }

    public int DefenderLosses { get; }
}

/// <summary>
/// The counts and stages are copied, and Hash is computed once, in the constructor, from those
/// copies.
/// </summary>
public sealed class BattleResult
{
    public BattleResult(
        BattleWinner winner,
        int[] attackerRemaining,
        int[] defenderRemaining,
        BattleStageResult[] stages,
        ulong finalPrngState)
    {
        Winner = winner;
        AttackerRemaining = CopyCounts(attackerRemaining);
        DefenderRemaining = CopyCounts(defenderRemaining);
        Stages = new BattleStageResult[stages.Length];
        System.Array.Copy(stages, Stages, stages.Length);
        FinalPrngState = finalPrngState;
        // Must run after every property is assigned, because ComputeHash reads them.
        Hash = ComputeHash();
    }

    public BattleWinner Winner { get; }

    public int[] AttackerRemaining { get; }

    public int[] DefenderRemaining { get; }

    public BattleStageResult[] Stages { get; }

    public ulong FinalPrngState { get; }

    public uint Hash { get; }

    private uint ComputeHash()
    {
        // Mixes the winner, the PRNG state, attacker counts, defender counts, then each stage's id
        // and four numbers, in that order. Changing the order or the inputs changes every hash.
        var hash = 2166136261u;
        hash = Mix(hash, (int)Winner);
        hash = Mix(hash, FinalPrngState);
        for (var i = 0; i < AttackerRemaining.Length; i++)
        {
            hash = Mix(hash, AttackerRemaining[i]);
        }

        for (var i = 0; i < DefenderRemaining.Length; i++)
        {
            hash = Mix(hash, DefenderRemaining[i]);
        }

        for (var i = 0; i < Stages.Length; i++)
        {
            hash = MixString(hash, Stages[i].StageId);
            hash = Mix(hash, Stages[i].AttackerDamage);
            hash = Mix(hash, Stages[i].DefenderDamage);
            hash = Mix(hash, Stages[i].AttackerLosses);
            hash = Mix(hash, Stages[i].DefenderLosses);
        }

        return hash;
    }

    private static int[] CopyCounts(int[] source)
    {
        var copy = new int[source.Length];
        System.Array.Copy(source, copy, source.Length);
        return copy;
    }

    private static uint Mix(uint hash, int value)
    {
        // XORs the value in and multiplies by the FNV prime, letting the product wrap in 32 bits.
        hash ^= unchecked((uint)value);
        return unchecked(hash * 16777619u);
    }

    private static uint Mix(uint hash, ulong value)
    {
        // Feeds the low 32 bits first, then the high 32 bits.
        hash = Mix(hash, unchecked((int)value));
        return Mix(hash, unchecked((int)(value >> 32)));
    }

    /// <summary>
    /// Appending the length after the characters keeps ids of different lengths from mixing the
    /// same way.
    /// </summary>
    private static uint MixString(uint hash, string value)
    {
        for (var i = 0; i < value.Length; i++)
        {
            hash = Mix(hash, value[i]);
        }

        return Mix(hash, value.Length);
    }
}

public static class BattleResolver
{
    /// <summary>
    /// Stages share the count arrays and the PRNG, so results depend on stage order and on each
    /// PRNG draw a stage makes. Unknown unit ids throw before any stage runs.
    /// </summary>
    public static BattleResult Resolve(
        BattleUnitCatalog catalog,
        BattleArmyStack[] attacker,
        BattleArmyStack[] defender,
        ulong seed)
    {
        if (catalog is null)
        {
            throw new System.ArgumentNullException(nameof(catalog));
        }

        var attackerCounts = BuildCounts(catalog, attacker);
        var defenderCounts = BuildCounts(catalog, defender);
        var prng = new SimPrng(seed);
        var stages = new BattleStageResult[3];
        // Each stage sees the counts left by the one before it.
        stages[0] = ResolveApproach(catalog, attackerCounts, defenderCounts, ref prng);
        stages[1] = ResolveClash(catalog, attackerCounts, defenderCounts, ref prng);
        stages[2] = ResolvePursuit(catalog, attackerCounts, defenderCounts, ref prng);

        var winner = DetermineWinner(catalog, attackerCounts, defenderCounts);
        return new BattleResult(winner, attackerCounts, defenderCounts, stages, prng.State);
    }

    /// <summary>
    /// Both sides' damage is computed from the counts before either is applied, so the exchange is
    /// simultaneous. The side with the lower average speed has its damage halved, and equal speeds
    /// halve neither.
    /// </summary>
    private static BattleStageResult ResolveApproach(
        BattleUnitCatalog catalog,
        int[] attackerCounts,
        int[] defenderCounts,
        ref SimPrng prng)
    {
        var attackerDamage = ComputeDamage(catalog, attackerCounts, defenderCounts, 1, 2, 3, ref prng);
        var defenderDamage = ComputeDamage(catalog, defenderCounts, attackerCounts, 1, 2, 3, ref prng);
        var attackerSpeed = ComputeAverageSpeed(catalog, attackerCounts);
        var defenderSpeed = ComputeAverageSpeed(catalog, defenderCounts);
        if (attackerSpeed < defenderSpeed)
        {
            attackerDamage /= 2;
        }
        else if (defenderSpeed < attackerSpeed)
        {
            defenderDamage /= 2;
        }

        // Applying defender losses first does not change the attacker's damage, which was already
        // fixed. It only decides which side's ApplyDamage draws from the PRNG first.
        var defenderLosses = ApplyDamage(catalog, defenderCounts, attackerDamage, ref prng);
        var attackerLosses = ApplyDamage(catalog, attackerCounts, defenderDamage, ref prng);
        return new BattleStageResult("approach", attackerDamage, defenderDamage, attackerLosses, defenderLosses);
    }

    /// <summary>
    /// Weights attack three times, speed once and divides by 2, with no speed penalty.
    /// </summary>
    private static BattleStageResult ResolveClash(
        BattleUnitCatalog catalog,
        int[] attackerCounts,
        int[] defenderCounts,
        ref SimPrng prng)
    {
        var attackerDamage = ComputeDamage(catalog, attackerCounts, defenderCounts, 3, 1, 2, ref prng);
        var defenderDamage = ComputeDamage(catalog, defenderCounts, attackerCounts, 3, 1, 2, ref prng);
        var defenderLosses = ApplyDamage(catalog, defenderCounts, attackerDamage, ref prng);
        var attackerLosses = ApplyDamage(catalog, attackerCounts, defenderDamage, ref prng);
        return new BattleStageResult("clash", attackerDamage, defenderDamage, attackerLosses, defenderLosses);
    }

    /// <summary>
    /// Only the side currently ahead on score deals damage. Its damage is halved unless its average
    /// speed is strictly greater. A draw returns zeros without touching the PRNG.
    /// </summary>
    private static BattleStageResult ResolvePursuit(
        BattleUnitCatalog catalog,
        int[] attackerCounts,
        int[] defenderCounts,
        ref SimPrng prng)
    {
        var winner = DetermineWinner(catalog, attackerCounts, defenderCounts);
        if (winner == BattleWinner.Draw)
        {
            return new BattleStageResult("pursuit", 0, 0, 0, 0);
        }

        var attackerDamage = 0;
        var defenderDamage = 0;
        var attackerLosses = 0;
        var defenderLosses = 0;
        if (winner == BattleWinner.Attacker)
        {
            attackerDamage = ComputeDamage(catalog, attackerCounts, defenderCounts, 1, 3, 4, ref prng);
            var attackerSpeed = ComputeAverageSpeed(catalog, attackerCounts);
            var defenderSpeed = ComputeAverageSpeed(catalog, defenderCounts);
            if (attackerSpeed <= defenderSpeed)
            {
                attackerDamage /= 2;
            }

            defenderLosses = ApplyDamage(catalog, defenderCounts, attackerDamage, ref prng);
        }
        else
        {
            defenderDamage = ComputeDamage(catalog, defenderCounts, attackerCounts, 1, 3, 4, ref prng);
            var attackerSpeed = ComputeAverageSpeed(catalog, attackerCounts);
            var defenderSpeed = ComputeAverageSpeed(catalog, defenderCounts);
            if (defenderSpeed <= attackerSpeed)
            {
                defenderDamage /= 2;
            }

            attackerLosses = ApplyDamage(catalog, attackerCounts, defenderDamage, ref prng);
        }

        return new BattleStageResult("pursuit", attackerDamage, defenderDamage, attackerLosses, defenderLosses);
    }

    /// <summary>
    /// Builds one count per catalog slot and sums repeated ids with overflow checking, so an
    /// overflowing total throws.
    /// </summary>
    private static int[] BuildCounts(BattleUnitCatalog catalog, BattleArmyStack[] stacks)
    {
        var counts = new int[catalog.Count];
        for (var i = 0; i < stacks.Length; i++)
        {
            var unitIndex = catalog.IndexOf(stacks[i].UnitId);
            if (unitIndex < 0)
            {
                throw new System.InvalidOperationException("Unknown battle unit '" + stacks[i].UnitId + "'.");
            }

            counts[unitIndex] = checked(counts[unitIndex] + stacks[i].Count);
        }

        return counts;
    }

    /// <summary>
    /// Sums count × (Attack × attackWeight + Speed × speedWeight), divides by divisor and then by
    /// the target's average defense, both times with integer truncation, and adds a random
    /// variance. Example with weights 1, 2, 3: 24 units with attack 3 and speed 2 give 24 × 7 =
    /// 168. 168 / 3 = 56, and against average defense 2 that is 28, plus NextInt(0, 25).
    /// </summary>
    private static int ComputeDamage(
        BattleUnitCatalog catalog,
        int[] sourceCounts,
        int[] targetCounts,
        int attackWeight,
        int speedWeight,
        int divisor,
        ref SimPrng prng)
    {
        var weightedAttack = 0;
        var sourceCount = 0;
        for (var i = 0; i < sourceCounts.Length; i++)
        {
            var count = sourceCounts[i];
            if (count <= 0)
            {
                continue;
            }

            var unit = catalog.GetAt(i);
            weightedAttack = checked(weightedAttack + count * (unit.Attack * attackWeight + unit.Speed * speedWeight));
            sourceCount = checked(sourceCount + count);
        }

        // An empty source returns 0 before the variance draw, so it consumes no PRNG value.
        if (sourceCount <= 0)
        {
            return 0;
        }

        var defense = System.Math.Max(1, ComputeAverageDefense(catalog, targetCounts));
        var baseDamage = System.Math.Max(0, weightedAttack / System.Math.Max(1, divisor) / defense);
        var variance = prng.NextInt(0, System.Math.Max(2, sourceCount + 1));
        return baseDamage + variance;
    }

    /// <summary>
    /// Walks target slots in catalog order, treating Health + Defense as each unit's effective hit
    /// points. Whole units are removed first, then the leftover damage may kill one more unit at
    /// random. Damage moves on to the next slot only when the current slot is wiped out by whole
    /// kills. Example: 5 units at 10 hit points taking 37 damage lose 3 outright. The leftover 7
    /// kills a fourth unit if NextInt(0, 10) &lt; 7, and the leftover is then dropped.
    /// </summary>
    private static int ApplyDamage(BattleUnitCatalog catalog, int[] targetCounts, int damage, ref SimPrng prng)
    {
        var remainingDamage = System.Math.Max(0, damage);
        var losses = 0;
        for (var i = 0; i < targetCounts.Length && remainingDamage > 0; i++)
        {
            var count = targetCounts[i];
            if (count <= 0)
            {
                continue;
            }

            var unit = catalog.GetAt(i);
            var unitHealth = System.Math.Max(1, unit.Health + unit.Defense);
            var fullKills = System.Math.Min(count, remainingDamage / unitHealth);
            if (fullKills > 0)
            {
                targetCounts[i] -= fullKills;
                losses = checked(losses + fullKills);
                remainingDamage -= fullKills * unitHealth;
                count = targetCounts[i];
            }

            // The draw happens only when survivors and leftover damage both remain, so how many
            // PRNG values are used depends on the damage.
            if (count > 0 && remainingDamage > 0 && prng.NextInt(0, unitHealth) < remainingDamage)
            {
                targetCounts[i]--;
                losses++;
            }

            // Any slot that still had units after whole kills absorbs the rest of the damage, even
            // if the random kill then emptied it. With 2 units at 10 hit points and 25 damage,
            // both die outright and the leftover 5 carries to the next slot.
            if (count > 0)
            {
                remainingDamage = 0;
            }
        }

        return losses;
    }

    /// <summary>
    /// Equal scores, including both armies empty, give a draw.
    /// </summary>
    private static BattleWinner DetermineWinner(BattleUnitCatalog catalog, int[] attackerCounts, int[] defenderCounts)
    {
        var attackerScore = ComputeBattleScore(catalog, attackerCounts);
        var defenderScore = ComputeBattleScore(catalog, defenderCounts);
        if (attackerScore == defenderScore)
        {
            return BattleWinner.Draw;
        }

        return defenderScore > attackerScore ? BattleWinner.Defender : BattleWinner.Attacker;
    }

    /// <summary>
    /// Each surviving unit adds Attack + Defense + Health + Speed, and the total is checked for
    /// overflow.
    /// </summary>
    private static int ComputeBattleScore(BattleUnitCatalog catalog, int[] counts)
    {
        var score = 0;
        for (var i = 0; i < counts.Length; i++)
        {
            var count = counts[i];
            if (count <= 0)
            {
                continue;
            }

            var unit = catalog.GetAt(i);
            score = checked(score + count * (unit.Attack + unit.Defense + unit.Health + unit.Speed));
        }

        return score;
    }

    private static int ComputeAverageDefense(BattleUnitCatalog catalog, int[] counts)
    {
        return ComputeWeightedAverage(catalog, counts, 0);
    }

    private static int ComputeAverageSpeed(BattleUnitCatalog catalog, int[] counts)
    {
        return ComputeWeightedAverage(catalog, counts, 1);
    }

    /// <summary>
    /// Field 0 selects Defense, and any other value selects Speed. The average uses integer
    /// division and never falls below 1, and an empty army also yields 1. Example: 18 units with
    /// defense 3 and 10 with defense 1 give 64 / 28 = 2.
    /// </summary>
    private static int ComputeWeightedAverage(BattleUnitCatalog catalog, int[] counts, int field)
    {
        var total = 0;
        var units = 0;
        for (var i = 0; i < counts.Length; i++)
        {
            var count = counts[i];
            if (count <= 0)
            {
                continue;
            }

            var unit = catalog.GetAt(i);
            total = checked(total + count * (field == 0 ? unit.Defense : unit.Speed));
            units = checked(units + count);
        }

        return units > 0 ? System.Math.Max(1, total / units) : 1;
    }
}

/// <summary>
/// The sample armies refer to the ids "clubman", "slinger", "spearman" and "archer", so the catalog
/// must contain them or Resolve throws.
/// </summary>
public static class BattleDeterminismChecks
{
    /// <summary>
    /// The seed the one-argument replay overload uses.
    /// </summary>
    public const ulong BattleReplaySeed = 11936128518282651045UL;

    public static uint RunSampleBattleReplay(BattleUnitCatalog catalog)
    {
        return RunSampleBattleReplay(catalog, BattleReplaySeed);
    }

    /// <summary>
    /// Resolves the same battle twice with freshly built stacks and the same seed. It throws with
    /// both hashes in hexadecimal if they differ, and otherwise returns the hash.
    /// </summary>
    public static uint RunSampleBattleReplay(BattleUnitCatalog catalog, ulong seed)
    {
        var first = BattleResolver.Resolve(catalog, CreateSampleAttacker(), CreateSampleDefender(), seed);
        var second = BattleResolver.Resolve(catalog, CreateSampleAttacker(), CreateSampleDefender(), seed);
        if (first.Hash != second.Hash)
        {
            throw new System.InvalidOperationException(
                "Battle determinism failed. First hash " +
                first.Hash.ToString("X8", System.Globalization.CultureInfo.InvariantCulture) +
                ", second hash " +
                second.Hash.ToString("X8", System.Globalization.CultureInfo.InvariantCulture) +
                ".");
        }

        return first.Hash;
    }

    /// <summary>
    /// Runs the sample battle once with no replay comparison.
    /// </summary>
    public static BattleResult ResolveSampleBattle(BattleUnitCatalog catalog, ulong seed)
    {
        return BattleResolver.Resolve(catalog, CreateSampleAttacker(), CreateSampleDefender(), seed);
    }

    private static BattleArmyStack[] CreateSampleAttacker()
    {
        return new[]
        {
            new BattleArmyStack("clubman", 24),
            new BattleArmyStack("slinger", 8)
        };
    }

    private static BattleArmyStack[] CreateSampleDefender()
    {
        return new[]
        {
            new BattleArmyStack("spearman", 18),
            new BattleArmyStack("archer", 10)
        };
    }
}
