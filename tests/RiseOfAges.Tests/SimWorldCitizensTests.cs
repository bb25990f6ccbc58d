/*
 * Tests how citizens arrive, pay and live in their homes. It covers village growth with and
 * without a trade-artery connection, the per-minute wage, tax and rent flows into the treasury,
 * and a hut that levels down when its needs fail. Each test seeds a stone-age world, queues
 * scripts or placement commands and advances ticks. AdvanceWithFood keeps food topped up so
 * production cannot hold growth back, and AdvanceOneMinute recomputes each minute's treasury gain
 * from the citizens themselves.
 */
using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldCitizensTests
{
    private const ulong Seed = 42;

    /// <summary>
    /// Single throws unless exactly one building stands at that tile.
    /// </summary>
    private static SimBuilding At(SimWorld world, Int2 tile) => world.Buildings.Single(b => b.Position == tile);

    /// <summary>
    /// Keeps two kinds of food in the town hall, so the test does not wait on the farms and
    /// bakeries of production.
    /// </summary>
    private static void AdvanceWithFood(SimWorld world, int ticks)
    {
        // Steps in 60-tick blocks and tops up before each one; the last block is cut short, so 130
        // ticks would run as 60, 60 and 10.
        for (var tick = 0; tick < ticks; tick += 60)
        {
            // Buildings[0] is taken to be the town hall.
            var townHall = world.Buildings[0];
            // Adds the smaller of the total free space and the room left for bread, so TryAdd is
            // never asked for more than fits.
            townHall.TryAdd(ResourceId.Bread, Math.Min(townHall.FreeStorage, townHall.FreeStorageFor(ResourceId.Bread)));
            townHall.TryAdd(ResourceId.Berries, Math.Min(townHall.FreeStorage, townHall.FreeStorageFor(ResourceId.Berries)));
            world.AdvanceTicks(Math.Min(60, ticks - tick));
        }
    }

    private static SimWorld RunVillage(bool connected)
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        if (connected)
        {
            SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
        }
        else
        {
            SimDeterminismChecks.EnqueueUnconnectedVillageGrowthScript(world, 50);
        }

        // 3000 ticks is 50 full top-up blocks.
        AdvanceWithFood(world, 3000);
        return world;
    }

    [Fact]
    public void VillageGrowsThroughSettlersImmigrantsAndBirthsAndFasterOnTheArtery()
    {
        var connected = RunVillage(true);
        var unconnected = RunVillage(false);
        var huts = connected.Buildings.Where(b => b.Kind == BuildingKind.Hut).ToArray();
        // The number of residents all huts hold at base capacity; immigrants above this show the
        // artery filling huts that have grown a level.
        var baseFill = huts.Length * EraOneBalance.CreateFallback().BaseHomeCapacity;

        // Local settlers fill every hut to the base capacity; the artery brings more once the huts
        // have grown a level by their needs.
        Assert.True(connected.ImmigrationCount > baseFill, $"immigrants {connected.ImmigrationCount}");
        Assert.True(connected.BirthCount > 0);
        Assert.Contains(huts, hut => hut.Level >= 2);
        // Citizens must exceed the courtiers plus a full base fill by at least one, while staying
        // within housing capacity.
        Assert.InRange(connected.Citizens.Count, connected.TownHallCourtierCapacity + baseFill + 1, connected.HousingCapacity);
        Assert.Equal(connected.TownHallCourtierCapacity, connected.TownHallCourtiers);

        Assert.True(unconnected.Citizens.Count < connected.Citizens.Count);
        Assert.True(unconnected.ImmigrationCount < connected.ImmigrationCount);
        // First throws if no hut's wait text contains the artery wording, which fails the test.
        var waiting = unconnected.Buildings.First(b => b.Kind == BuildingKind.Hut && unconnected.GetHomeCapacityWaitText(b.Id).Contains("тракт"));
        Assert.Contains("не подключён к тракту", unconnected.GetHomeCapacityWaitText(waiting.Id));
        // The village as a whole also reports that it cannot grow.
        Assert.False(unconnected.GetPopulationGrowthStatus().CanGrow);
    }

    [Fact]
    public void EachMinutePaysWagesAndCollectsIncomeTaxRentAndTheClampedRate()
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, 2));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.ForagerCamp, new Int2(-11, 5), 1, 2));
        // 100 ticks are enough for the hut to get a settler and for the camp to stand.
        world.AdvanceTicks(100);
        var hut = At(world, new Int2(5, -5));
        var camp = At(world, new Int2(-11, 5));
        var settler = world.Citizens.First(c => c.HomeBuildingId == hut.Id);
        // Putting the hut's settler to work at the camp gives at least one wage earner, so the
        // wages below are positive.
        Assert.True(world.AssignCitizenWork(settler.Id, camp.Id, "gatherer"));

        // The first minute is checked at the balance's own income tax rate.
        var (wages, tax, rent, income) = AdvanceOneMinute(world, hut.Id, EraOneBalance.CreateFallback().IncomeTaxRate);
        Assert.True(wages > Fix.Zero);
        Assert.Equal(wages, world.Economy.WagesPaidPerMinute);
        Assert.Equal(tax, world.Economy.TaxIncomePerMinute);
        Assert.Equal(rent, world.Economy.RentIncomePerMinute);
        Assert.Equal(income, world.Economy.TreasuryIncomePerMinute);

        // A rate above the whole wage is held at all of it.
        world.EnqueueCommand(SimCommand.SetTaxRate(Fix.FromInt(2)));
        // Fix.One is the expected rate here, because the clamp makes the tax equal the wages.
        AdvanceOneMinute(world, hut.Id, Fix.One);
        Assert.Equal(world.Economy.WagesPaidPerMinute, world.Economy.TaxIncomePerMinute);
        // The out-of-range rate is accepted and clamped, not rejected.
        Assert.Equal(0, world.RejectedCommandCount);
    }

    /// <summary>
    /// Runs to the next minute boundary, checks the treasury gained exactly what the employed
    /// citizens and the hut's residents owed then (settlers arriving that tick pay from the next
    /// minute), and returns those amounts.
    /// </summary>
    private static (Fix Wages, Fix Tax, Fix Rent, Fix Income) AdvanceOneMinute(SimWorld world, int hutId, Fix rate)
    {
        // Stops one tick before a minute boundary: at Tick 100, 100 % 60 = 40, so it advances 19
        // to tick 119, and the next tick, 120, is the boundary.
        world.AdvanceTicks(59 - (world.Tick % 60));
        var treasury = world.TreasuryCoins;
        // Residents are counted before the boundary tick, so settlers arriving on it pay no rent
        // this minute.
        var residents = world.Citizens.Count(c => c.HomeBuildingId == hutId);
        world.AdvanceTicks(1);
        var wages = Fix.Zero;
        var tax = Fix.Zero;
        // Wages are summed over the citizens employed after the tick, and each wage is taxed at
        // the given rate.
        foreach (var citizen in world.Citizens.Where(c => c.WorkBuildingId != 0))
        {
            wages += citizen.WagePerMinute;
            tax += citizen.WagePerMinute * rate;
        }

        var rent = EraOneBalance.CreateFallback().RentPerResidentMinute * Fix.FromInt(residents);
        // Market income is read back from the economy rather than recomputed.
        var income = tax + rent + world.Economy.MarketIncomePerMinute;
        Assert.Equal(treasury + income, world.TreasuryCoins);
        return (wages, tax, rent, income);
    }

    [Fact]
    public void HomeWhoseNeedsFailWaitsWithTheReasonAndLevelsDown()
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 10);
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Hut, new Int2(5, -5), 1, 20));
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Well, new Int2(7, -2), 1, 21));
        // After 260 ticks the hut is still at level 1, with its wait text compared word for word.
        world.AdvanceTicks(260);
        var hut = At(world, new Int2(5, -5));
        Assert.Equal(1, hut.Level);
        Assert.Equal("Для роста до ур.2 нужны: рынок.", world.GetHomeCapacityWaitText(hut.Id));

        // A direct upgrade puts the hut at level 2 although its need is still unmet, so it waits
        // with the NoInput status.
        world.EnqueueCommand(SimCommand.UpgradeBuilding(hut.Id));
        world.AdvanceTicks(1);
        // Capacity at level 2 is kept so the drop can be measured.
        var capacity = world.HousingCapacity;
        Assert.Equal(2, hut.Level);
        Assert.StartsWith("Дом ждёт: для 16 мест нужны рынок.", world.GetHomeCapacityWaitText(hut.Id));
        Assert.Equal(SimBuildingStatus.NoInput, hut.Status);

        // After the balance's stable period the unmet hut falls back to level 1, loses 6 places
        // and keeps 10 residents.
        world.AdvanceTicks(EraOneBalance.CreateFallback().HomeUpgradeStableTicks);
        Assert.Equal(1, hut.Level);
        Assert.Equal(capacity - 6, world.HousingCapacity);
        Assert.Equal(10, world.GetBuildingReadModel(hut.Id)!.Residents);
    }
}
