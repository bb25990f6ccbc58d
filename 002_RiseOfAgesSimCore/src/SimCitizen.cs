/*
 * Holds one citizen's mutable simulation state: home and work assignment, wage, hunger, happiness,
 * coins, age and several need counters. Callers advance it each tick through AdvanceAge and
 * AdvanceNeedCounters, and change it between ticks with the feeding, sickness, work and coin
 * methods. The tick counters measure unbroken streaks: each goes back to zero when its condition
 * clears. EraOneBalance supplies the thresholds for the age cohort and for unhappiness.
 */
using System;

namespace RiseOfAges.SimCore;

public sealed class SimCitizen
{
    /// <summary>
    /// Starts the citizen at age zero by passing 0 to the constructor that takes an age.
    /// </summary>
    public SimCitizen(
        int id,
        int homeBuildingId,
        int workBuildingId,
        string professionId,
        Fix wagePerMinute,
        Fix startingCoins)
        : this(id, homeBuildingId, workBuildingId, professionId, wagePerMinute, startingCoins, 0)
    {
    }

    /// <summary>
    /// Hunger starts at zero and happiness at 5, the middle of the 0 to 10 range that the clamps
    /// below keep. The thirst, hunger and unhappiness counters and the sickness state keep their
    /// defaults of zero and false.
    /// </summary>
    public SimCitizen(
        int id,
        int homeBuildingId,
        int workBuildingId,
        string professionId,
        Fix wagePerMinute,
        Fix startingCoins,
        int ageTicks)
    {
        Id = id;
        HomeBuildingId = homeBuildingId;
        WorkBuildingId = workBuildingId;
        ProfessionId = professionId;
        WagePerMinute = wagePerMinute;
        Hunger = Fix.Zero;
        Happiness = Fix.FromInt(5);
        Coins = startingCoins;
        AgeTicks = ageTicks;
    }

    /// <summary>
    /// Restores a full state; it chains to the public constructor and then overwrites the hunger
    /// and happiness defaults. The given values are not clamped.
    /// </summary>
    internal SimCitizen(
        int id,
        int homeBuildingId,
        int workBuildingId,
        string professionId,
        Fix wagePerMinute,
        Fix hunger,
        Fix happiness,
        Fix coins,
        int ageTicks,
        int thirstTicks,
        int maxHungerTicks,
        int unhappyTicks,
        bool isSick,
        int sicknessTicks)
        : this(id, homeBuildingId, workBuildingId, professionId, wagePerMinute, coins, ageTicks)
    {
        Hunger = hunger;
        Happiness = happiness;
        ThirstTicks = thirstTicks;
        MaxHungerTicks = maxHungerTicks;
        UnhappyTicks = unhappyTicks;
        IsSick = isSick;
        SicknessTicks = sicknessTicks;
    }

    public int Id { get; }
    public int HomeBuildingId { get; }
    public int WorkBuildingId { get; private set; }
    public string ProfessionId { get; private set; }
    public Fix WagePerMinute { get; private set; }
    public Fix Hunger { get; private set; }
    public Fix Happiness { get; private set; }
    public Fix Coins { get; private set; }
    public int AgeTicks { get; private set; }
    public int ThirstTicks { get; private set; }
    public int MaxHungerTicks { get; private set; }
    public int UnhappyTicks { get; private set; }
    public bool IsSick { get; private set; }
    public int SicknessTicks { get; private set; }

    /// <summary>
    /// Child is checked first, so it wins if the two thresholds overlap. With ChildAgeTicks 100 and
    /// ElderAgeTicks 500, age 99 is Child, 100 is Worker and 500 is Elder.
    /// </summary>
    public SimCitizenCohort GetCohort(EraOneBalance balance)
    {
        if (AgeTicks < balance.ChildAgeTicks)
        {
            return SimCitizenCohort.Child;
        }

        if (AgeTicks >= balance.ElderAgeTicks)
        {
            return SimCitizenCohort.Elder;
        }

        return SimCitizenCohort.Worker;
    }

    public void AddHunger(Fix amount)
    {
        // Hunger is capped at 10, so 9 plus 3 gives 10. There is no lower clamp here.
        Hunger = Fix.Min(Fix.FromInt(10), Hunger + amount);
        // The happiness penalty applies on every call while hunger is 5 or more, and happiness
        // never drops below zero.
        if (Hunger >= Fix.FromInt(5))
        {
            Happiness = Fix.Max(Fix.Zero, Happiness - Fix.FromRatio(1, 100));
        }
    }

    public void AdvanceAge()
    {
        // checked makes the call throw OverflowException at int.MaxValue instead of wrapping to a
        // negative age.
        AgeTicks = checked(AgeTicks + 1);
    }

    public void AdvanceNeedCounters(EraOneBalance balance, bool hasWater)
    {
        if (hasWater)
        {
            ThirstTicks = 0;
        }
        else
        {
            ThirstTicks = checked(ThirstTicks + 1);
            AdjustHappiness(Fix.FromRatio(-1, 1000));
        }

        // The streak counts only while hunger sits at 10, the cap that AddHunger enforces.
        MaxHungerTicks = Hunger >= Fix.FromInt(10)
            ? checked(MaxHungerTicks + 1)
            : 0;

        // Only happiness strictly below the threshold extends the streak.
        UnhappyTicks = Happiness < balance.HappinessEmigrateThreshold
            ? checked(UnhappyTicks + 1)
            : 0;

        if (IsSick)
        {
            SicknessTicks = checked(SicknessTicks + 1);
        }
    }

    public void Feed()
    {
        Hunger = Fix.Zero;
        MaxHungerTicks = 0;
        // Feeding also ends the max-hunger streak. Happiness is clamped only at the top here.
        Happiness = Fix.Min(Fix.FromInt(10), Happiness + Fix.FromRatio(1, 4));
    }

    public void ResetThirst()
    {
        ThirstTicks = 0;
    }

    /// <summary>
    /// SicknessTicks restarts at zero even when the citizen is already sick.
    /// </summary>
    public void MakeSick()
    {
        IsSick = true;
        SicknessTicks = 0;
    }

    public void Heal()
    {
        IsSick = false;
        SicknessTicks = 0;
    }

    public void AssignWork(int workBuildingId, string professionId, Fix wagePerMinute)
    {
        if (workBuildingId < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(workBuildingId));
        }

        if (wagePerMinute < Fix.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(wagePerMinute));
        }

        WorkBuildingId = workBuildingId;
        ProfessionId = professionId;
        WagePerMinute = wagePerMinute;
    }

    public void AdjustHappiness(Fix amount)
    {
        Happiness = Fix.Max(Fix.Zero, Fix.Min(Fix.FromInt(10), Happiness + amount));
    }

    public void ReceiveCoins(Fix amount)
    {
        if (amount < Fix.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(amount));
        }

        Coins += amount;
    }

    /// <summary>
    /// Returns false and changes nothing when coins are short. An exact balance succeeds, so
    /// spending 5 from 5 leaves 0.
    /// </summary>
    public bool TrySpendCoins(Fix amount)
    {
        if (amount < Fix.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(amount));
        }

        if (Coins < amount)
        {
            return false;
        }

        Coins -= amount;
        return true;
    }
}
