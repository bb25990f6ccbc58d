/*
 * Tests the trade system from request to return. Each test builds the same seeded stone-age town,
 * queues trade commands, and steps the clock to the points where a caravan leaves, arrives and
 * returns. At each point it checks the treasury, the stock and the route counters. Bandits may
 * ambush a caravan, so the checks branch on the battle log instead of assuming delivery. Queued
 * commands take effect only on the next AdvanceTicks, so every check comes after at least one
 * tick.
 */
using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldTradeTests
{
    private const ulong Seed = 42;

    /// <summary>
    /// Always lays the road grid, but adds the artery connector only on request, so tests can
    /// compare a linked town with an unlinked one. The final tick applies the queued commands
    /// before a caller reads any baseline.
    /// </summary>
    private static SimWorld CreateTown(bool connectArtery)
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
        if (connectArtery)
        {
            SimDeterminismChecks.EnqueueTradeArteryConnector(world, 1);
        }

        // No income tax from the working courtiers, so the treasury moves by trade alone.
        world.EnqueueCommand(SimCommand.SetTaxRate(Fix.Zero, 1));
        world.AdvanceTicks(1);
        return world;
    }

    /// <summary>
    /// Single throws when the id is missing or appears twice, so a mistyped nation id fails the
    /// test here.
    /// </summary>
    private static SimTradeNationReadModel Nation(SimWorld world, string id) => world.Trade.Nations.Single(n => n.Id == id);

    /// <summary>
    /// Counts only town hall and storage stock, so goods on market stalls are excluded; the market
    /// test relies on this to show the hall was emptied.
    /// </summary>
    private static int Stored(SimWorld world, ResourceId resource) =>
        world.Buildings.Where(b => b.Kind is BuildingKind.TownHall or BuildingKind.Storage).Sum(b => b.Get(resource));

    /// <summary>
    /// Bandits may take the cart; then the battle log holds the ambush and nothing arrives.
    /// </summary>
    private static bool Ambushed(SimWorld world) => world.BattleEvents.Any(e => e.Kind == SimBattleEventKind.CaravanAmbush);

    [Fact]
    public void AnImportCaravanPaysTheNationAndBringsTheGoodsHome()
    {
        var world = CreateTown(true);
        var treasury = world.TreasuryCoins;
        var nation = Nation(world, "forest_clans");
        var wood = Stored(world, ResourceId.Wood);
        world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Wood, TradeDirection.Import, 20, 1));
        world.AdvanceTicks(1);

        // The request asked for 20 but the cart carries 6, so later checks use the caravan's own
        // Amount and PlayerValue rather than the request.
        var caravan = Assert.Single(world.Trade.Caravans);
        Assert.Equal(SimTradeCaravanStage.ToNation, caravan.Stage);
        Assert.Equal(6, caravan.Amount);
        // Imports are paid at departure: the treasury loses a fixed 20 plus the cargo value, and
        // the nation's export stock drops by the loaded amount at once.
        Assert.Equal(treasury - Fix.FromInt(20) - caravan.PlayerValue, world.TreasuryCoins);
        Assert.Equal(nation.PrimaryExportStock - caravan.Amount, Nation(world, "forest_clans").PrimaryExportStock);

        // Advancing by ArrivalTick minus Tick lands exactly on arrival. The trade balance and the
        // nation's reserves change only there, and only when no ambush took place.
        world.AdvanceTicks(caravan.ArrivalTick - world.Tick);
        var delivered = Ambushed(world) ? 0 : caravan.Amount;
        Assert.Equal(delivered > 0 ? -caravan.PlayerValue : Fix.Zero, world.Trade.TradeBalance);
        Assert.Equal(delivered > 0 ? caravan.PlayerValue : Fix.Zero, Nation(world, "forest_clans").Reserves - nation.Reserves);

        // The wood reaches storage only when the cart returns, and the caravan is removed at that
        // point. An ambushed cart comes back empty, so stock, DeliveredVolume and ImportValue gain
        // nothing.
        world.AdvanceTicks(caravan.ReturnTick - world.Tick);
        var route = Assert.Single(world.Trade.Routes);
        Assert.DoesNotContain(world.Trade.Caravans, c => c.Id == caravan.Id);
        Assert.Equal(wood + delivered, Stored(world, ResourceId.Wood));
        Assert.Equal(delivered, route.DeliveredVolume);
        Assert.Equal(delivered > 0 ? caravan.PlayerValue : Fix.Zero, route.ImportValue);
    }

    [Fact]
    public void AnExportCaravanSellsTheGoodsAndBringsThePaymentHome()
    {
        var world = CreateTown(true);
        var treasury = world.TreasuryCoins;
        var stone = Stored(world, ResourceId.Stone);
        world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Stone, TradeDirection.Export, 4, 1));
        world.AdvanceTicks(1);

        var caravan = Assert.Single(world.Trade.Caravans);
        Assert.Equal(4, caravan.Amount);
        // Exports take the stone from storage at departure, and the treasury is charged only the
        // same fixed 20; the sale value is not yet paid.
        Assert.Equal(stone - 4, Stored(world, ResourceId.Stone));
        Assert.Equal(treasury - Fix.FromInt(20), world.TreasuryCoins);

        // On arrival the sale is recorded in TradeBalance and DeliveredVolume, but the coins reach
        // the treasury only on return, which is checked below.
        world.AdvanceTicks(caravan.ArrivalTick - world.Tick);
        var sold = !Ambushed(world);
        Assert.Equal(sold ? caravan.PlayerValue : Fix.Zero, world.Trade.TradeBalance);
        Assert.Equal(sold ? caravan.Amount : 0, Assert.Single(world.Trade.Routes).DeliveredVolume);

        world.AdvanceTicks(caravan.ReturnTick - world.Tick);
        Assert.DoesNotContain(world.Trade.Caravans, c => c.Id == caravan.Id);
        Assert.Equal(treasury - Fix.FromInt(20) + (sold ? caravan.PlayerValue : Fix.Zero), world.TreasuryCoins);
        Assert.Equal(sold ? caravan.PlayerValue : Fix.Zero, world.Trade.ExportValue);
    }

    [Fact]
    public void ExportsLoadTheFoodThatCarriersBroughtToTheMarketStalls()
    {
        var world = CreateTown(true);
        // The hall's clerks carry all its bread to the new market's stalls by tick 140.
        world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Market, new Int2(6, 4), 1));
        world.AdvanceTicks(140);
        var market = world.Buildings.Single(b => b.Kind == BuildingKind.Market);
        var onStalls = market.Get(ResourceId.Bread);
        // The hall and storage now hold no bread, so the 3 loaded below can only have come from
        // the market stalls.
        Assert.Equal(0, Stored(world, ResourceId.Bread));
        world.EnqueueCommand(SimCommand.CreateTradeRoute("stone_league", ResourceId.Bread, TradeDirection.Export, 3, 1));
        world.AdvanceTicks(1);

        var caravan = Assert.Single(world.Trade.Caravans);
        Assert.Equal((3, onStalls - 3), (caravan.Amount, market.Get(ResourceId.Bread)));
    }

    [Fact]
    public void RoutesAreRefusedOffTheArteryAndForNationsThatCannotTradeTheResource()
    {
        // Without the connector even a valid route is refused: exactly one rejection and no route.
        var unconnected = CreateTown(false);
        unconnected.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Wood, TradeDirection.Import, 20, 1));
        unconnected.AdvanceTicks(1);
        Assert.False(unconnected.Trade.IsConnectedToArtery);
        Assert.Equal(1, unconnected.RejectedCommandCount);

        var world = CreateTown(true);
        var treasury = world.TreasuryCoins;
        // Copper tribes enter in the bronze era; forest clans sell no stone and buy no wood.
        world.EnqueueCommand(SimCommand.CreateTradeRoute("copper_tribes", ResourceId.Copper, TradeDirection.Import, 5, 1));
        world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Stone, TradeDirection.Import, 5, 1));
        world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Wood, TradeDirection.Export, 5, 1));
        world.EnqueueCommand(SimCommand.CreateTradeRoute("river_folk", ResourceId.Wood, TradeDirection.Import, 5, 1));
        world.AdvanceTicks(1);

        Assert.True(world.Trade.IsConnectedToArtery);
        // Each of the four orders is refused, so no route exists and nothing is charged.
        Assert.Equal(4, world.RejectedCommandCount);
        Assert.Empty(unconnected.Trade.Routes);
        Assert.Empty(world.Trade.Routes);
        Assert.Equal(treasury, world.TreasuryCoins);
    }

    [Fact]
    public void CancelledRoutesSendNoMoreCartsAndRoutesWithNothingToLoadCountBlockedTicks()
    {
        var world = CreateTown(true);
        world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Wood, TradeDirection.Import, 20, 1));
        // The town holds no tools, so this cart never loads.
        world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Tools, TradeDirection.Export, 5, 1));
        world.AdvanceTicks(1);
        var caravan = Assert.Single(world.Trade.Caravans);
        // Route ids start at 1. Cancelling route 1 is applied, and the second cancel of route 1
        // targets a route that is already inactive.
        world.EnqueueCommand(SimCommand.CancelTradeRoute(1));
        world.EnqueueCommand(SimCommand.CancelTradeRoute(1, 1));
        // An escort must come from the garrison, which is empty.
        world.EnqueueCommand(SimCommand.AssignCaravanEscort(2, "clubman", 1, 1));
        // Running 400 ticks past the first cart's return leaves room for another departure, so an
        // empty caravan list shows the cancelled route sent nothing more.
        world.AdvanceTicks(caravan.ReturnTick + 400 - world.Tick);

        // The two rejections are the repeated cancel and the escort order to the empty garrison.
        Assert.Equal(2, world.RejectedCommandCount);
        Assert.Empty(world.Trade.Caravans);
        Assert.False(world.Trade.Routes[0].Active);
        Assert.Equal(0, world.Trade.Routes[0].BlockedTicks);
        // The tools route fails to load on every tick after tick 1, so BlockedTicks equals Tick
        // minus 1. The cancelled wood route never counted any.
        Assert.Equal(world.Tick - 1, world.Trade.Routes[1].BlockedTicks);
        Assert.Equal(0, world.Trade.Routes[1].EscortCount);
    }
}
