/*
 * Drives the alliance, vassalage, Earth land and territory-war rules of SimWorld through queued
 * commands and checks the read models they leave behind. Each test builds a stone-age world from
 * the fallback balance and the fixed seed, and lets a script enqueue sync or result commands. It
 * then advances ticks so the queue is applied, and compares state, the treasury and the
 * rejected-command count. Create and Run share that setup, so every script is queued before the
 * first tick under the same seed. The theory also replays each script twice and across a
 * serialized snapshot, to show the world hash is deterministic.
 */
using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class SimWorldAllianceTests
{
    /// <summary>
    /// Fixed seed, so every world here starts from the same stone-age state and hashes from
    /// separate runs can be compared.
    /// </summary>
    private const ulong Seed = 42;

    /// <summary>
    /// Builds a fresh seeded world and lets the script enqueue its commands before any tick has
    /// run; nothing is applied until the caller advances ticks.
    /// </summary>
    private static SimWorld Create(Action<SimWorld> script)
    {
        var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), Seed);
        script(world);
        return world;
    }

    /// <summary>
    /// Each call yields an independent world, which the theory relies on when it compares separate
    /// runs of the same script.
    /// </summary>
    private static SimWorld Run(Action<SimWorld> script, int ticks)
    {
        var world = Create(script);
        world.AdvanceTicks(ticks);
        return world;
    }

    /// <summary>
    /// Sums a resource over town hall and storage buildings only; goods held by any other building
    /// kind are not counted.
    /// </summary>
    private static int Stored(SimWorld world, ResourceId resource) =>
        world.Buildings.Where(b => b.Kind is BuildingKind.TownHall or BuildingKind.Storage).Sum(b => b.Get(resource));

    /// <summary>
    /// Single throws if the country id is absent or repeated, so a test fails loudly rather than
    /// reading the wrong country.
    /// </summary>
    private static SimEarthCountryReadModel Country(SimWorld world, string id) => world.Earth.Countries.Single(c => c.CountryId == id);

    /// <summary>
    /// Queues a membership for this city and one member sync for player_beta. One tick then makes
    /// the alliance active, which the trade and rejection tests need before they send anything
    /// about player_beta.
    /// </summary>
    private static void EnqueueAurora(SimWorld world)
    {
        world.EnqueueCommand(SimCommand.AllianceMembershipSync("alliance_aurora", "Аврора", SimAllianceRole.Officer, 2, 120, 1));
        world.EnqueueCommand(SimCommand.AllianceMemberSync("player_beta", "Борис", SimAllianceRole.Fighter, 3, 3180, 82, new Int2(31, 12), true, 0, ResourceId.Iron, ResourceId.Bread, 46, 1));
    }

    /// <summary>
    /// Each name selects a script and its tick count in the switch below.
    /// </summary>
    public static TheoryData<string> ScriptNames => new TheoryData<string> { "Alliance", "AllianceClientFoundation", "Vassal", "EarthLand", "TerritoryWar" };

    [Theory]
    [MemberData(nameof(ScriptNames))]
    public void EachScriptEndsOnTheSameHashTwiceAndAcrossASnapshot(string name)
    {
        // Every name other than the first four maps to the territory-war script, so a new script
        // name needs its own arm or it silently reuses that one.
        var (script, ticks) = name switch
        {
            "Alliance" => ((Action<SimWorld>)SimDeterminismChecks.EnqueueAllianceScript, SimDeterminismChecks.AllianceScriptTicks),
            "AllianceClientFoundation" => (SimDeterminismChecks.EnqueueAllianceClientFoundation, SimDeterminismChecks.AllianceScriptTicks),
            "Vassal" => (SimDeterminismChecks.EnqueueVassalScript, SimDeterminismChecks.VassalScriptTicks),
            "EarthLand" => (SimDeterminismChecks.EnqueueEarthLandScript, SimDeterminismChecks.EarthLandScriptTicks),
            _ => (SimDeterminismChecks.EnqueueTerritoryWarScript, SimDeterminismChecks.TerritoryWarScriptTicks),
        };
        // Reference hash from one uninterrupted run.
        var hash = Run(script, ticks).ComputeHash();
        // Second world stopped halfway; integer division gives any odd tick to the restored half,
        // e.g. 2801 ticks splits into 1400 and 1401.
        var half = Run(script, ticks / 2);
        var restored = Create(script);
        // The restored world is first built with the same script and then overwritten by the
        // halfway snapshot after a full serialize/deserialize round trip, so any state the codec
        // drops shows up as a hash difference.
        restored.Restore(SimWorldSnapshotCodec.Deserialize(SimWorldSnapshotCodec.Serialize(half.CaptureSnapshot())));
        restored.AdvanceTicks(ticks - (ticks / 2));

        // A third independent run must match, showing the script replays identically from scratch.
        Assert.Equal(hash, Run(script, ticks).ComputeHash());
        Assert.Equal(hash, restored.ComputeHash());
    }

    [Fact]
    public void TheAllianceScriptMirrorsTheRosterAndTheSeasonStanding()
    {
        var alliance = Run(SimDeterminismChecks.EnqueueAllianceScript, SimDeterminismChecks.AllianceScriptTicks).Alliance;

        Assert.True(alliance.Active);
        // The name and role come from the membership sync; the member limit and local player id
        // are checked alongside them.
        Assert.Equal(("Аврора", SimAllianceRole.Officer, 10, "city"), (alliance.AllianceName, alliance.LocalRole, alliance.MemberLimit, alliance.LocalPlayerId));
        // The roster holds only the two other players, in this order; the local city is not among
        // them.
        Assert.Equal(new[] { "player_alpha", "player_beta" }, alliance.Members.Select(m => m.NodeId));
        var alpha = alliance.Members[0];
        Assert.Equal(("Алина", SimAllianceRole.Leader, 3420, 74, ResourceId.Iron), (alpha.DisplayName, alpha.Role, alpha.PowerRating, alpha.SeasonContribution, alpha.PrimaryImport));
        // The second season sync at 2800 replaces the standing of the first.
        Assert.Equal(("Сезон Рассвета", 5, 62, 136), (alliance.SeasonName, alliance.ClanRank, alliance.PlayerContribution, alliance.AlliancePrestige));
        // Some trade event must carry tick 600; other events may exist as well.
        Assert.Contains(alliance.Events, e => e.Kind == SimAllianceEventKind.Trade && e.Tick == 600);
    }

    [Fact]
    public void TheFoundationAloneLeavesTheCityOutsideAnyAlliance()
    {
        // Only the foundation part is run, for 200 ticks, which must be enough for its market to
        // stand at (6,4).
        var world = Run(SimDeterminismChecks.EnqueueAllianceClientFoundation, 200);

        Assert.Contains(world.Buildings, b => b.Kind == BuildingKind.Market && b.Position == new Int2(6, 4));
        // Without a membership sync the alliance stays inactive and its roster and war results
        // stay empty.
        Assert.False(world.Alliance.Active);
        Assert.Empty(world.Alliance.Members);
        Assert.Empty(world.Alliance.WarResults);
    }

    [Fact]
    public void AllianceTradeShipsGoodsForCoinsAndPaysForImports()
    {
        var world = Create(EnqueueAurora);
        // One tick applies the Aurora membership, so player_beta is a known member before the
        // trade results arrive.
        world.AdvanceTicks(1);
        // Baselines are read after the membership tick so only the trade results can change them.
        var wood = Stored(world, ResourceId.Wood);
        var treasury = world.TreasuryCoins;
        // The export takes 2 wood out of storage and earns 3 coins; the import adds 5 stone and
        // costs 7, so the treasury should move by 3 - 7 = -4.
        world.EnqueueCommand(SimCommand.AllianceTradeResult("player_beta", ResourceId.Wood, 2, Fix.FromInt(3), TradeDirection.Export));
        world.EnqueueCommand(SimCommand.AllianceTradeResult("player_beta", ResourceId.Stone, 5, Fix.FromInt(7), TradeDirection.Import));
        // Reading stone after enqueuing is fine, because queued commands do nothing until the next
        // tick.
        var stone = Stored(world, ResourceId.Stone);
        world.AdvanceTicks(1);

        // Both results must be accepted; this pins a rejection as the cause if the stock checks
        // fail.
        Assert.Equal(0, world.RejectedCommandCount);
        Assert.Equal(wood - 2, Stored(world, ResourceId.Wood));
        Assert.Equal(stone + 5, Stored(world, ResourceId.Stone));
        Assert.Equal(treasury + Fix.FromInt(3) - Fix.FromInt(7), world.TreasuryCoins);
    }

    [Fact]
    public void TheVassalScriptCapturesTheCityFreesItAndMigratesTheCapital()
    {
        var world = Create(SimDeterminismChecks.EnqueueVassalScript);
        // At tick 700 the city is expected to be a vassal of iron_crown, at 15 percent tribute and
        // 27000 raw already paid.
        world.AdvanceTicks(700);
        var vassalage = world.Vassalage;
        Assert.Equal((SimVassalageStatus.Vassal, "iron_crown", 15, 27000), (vassalage.Status, vassalage.SuzerainNodeId, vassalage.TributePercent, vassalage.TributePaidRaw));
        // The opt-in at 120 was refused: high stakes open with era 4.
        Assert.False(vassalage.HighStakesOptIn);
        Assert.Equal(4, vassalage.OptInAvailableEra);

        // Advancing by the difference from the current tick lands exactly on tick 2300, whatever
        // Tick already is.
        world.AdvanceTicks(2300 - world.Tick);
        vassalage = world.Vassalage;
        // The ransom at 1500 freed the city, which took salt_marsh at 1900 and got its tribute at 2200.
        Assert.Equal(SimVassalageStatus.Suzerain, vassalage.Status);
        // Assert.Single both checks that there is one vassal and returns it.
        var vassal = Assert.Single(vassalage.Vassals);
        Assert.Equal(("salt_marsh", 12, 1900, 21000), (vassal.NodeId, vassal.TributePercent, vassal.CapturedTick, vassal.TributePaidRaw));
        // One vassal slot at this point, matching the single vassal above.
        Assert.Equal(1, vassalage.MaxVassals);

        // Runs on to tick 4000, past the rebellions and the capital migration.
        world.AdvanceTicks(4000 - world.Tick);
        vassalage = world.Vassalage;
        Assert.True(vassalage.CapitalMigrated);
        // After the migration there is no suzerain, shown by an empty id.
        Assert.Equal(string.Empty, vassalage.SuzerainNodeId);
        // Tribute paid is cumulative over the whole run, reaching 60000 raw; the rebellion
        // counters are compared as the script leaves them.
        Assert.Equal((60000, 3, 100), (vassalage.TributePaidRaw, vassalage.RebellionDefeats, vassalage.RebellionRequired));
        // Only the migrated treasury reaches the new capital.
        Assert.Equal(vassalage.MigratedTreasuryRaw, world.TreasuryCoins.Raw);
        // Only an upper bound of 600000 raw is checked for the migrated treasury.
        Assert.True(vassalage.MigratedTreasuryRaw <= 600000);
        // The full event log in order, covering each phase checked above: the first capture and
        // rebellion, the ransom, the city's own capture, and the final migration.
        Assert.Equal(
            new[] { SimVassalageEventKind.Capture, SimVassalageEventKind.Tribute, SimVassalageEventKind.Rebellion, SimVassalageEventKind.Tribute, SimVassalageEventKind.Ransom,
                SimVassalageEventKind.Capture, SimVassalageEventKind.Tribute, SimVassalageEventKind.Capture, SimVassalageEventKind.Rebellion, SimVassalageEventKind.Rebellion,
                SimVassalageEventKind.Rebellion, SimVassalageEventKind.CapitalMigration },
            vassalage.Events.Select(e => e.Kind));
    }

    [Fact]
    public void TheEarthLandScriptBuysSellsAndMovesCitizenship()
    {
        var earth = Run(SimDeterminismChecks.EnqueueEarthLandScript, SimDeterminismChecks.EarthLandScriptTicks).Earth;

        Assert.True(earth.Active);
        // Lands keep their order: FR-042 is sold with a last compensation of 80000 raw, and DE-117
        // stays owned with none.
        Assert.Equal(new[] { ("FR-042", false, 80000), ("DE-117", true, 0) }, earth.Lands.Select(l => (l.SquareId, l.Owned, l.LastCompensationRaw)));
        // Both totals are cumulative: 330000 raw spent on purchases in all, and 80000 returned by
        // the one sale.
        Assert.Equal((330000, 80000), (earth.LandPurchaseTotalRaw, earth.LandSaleReturnRaw));
        // Selling the capital square FR-042 ended the French citizenship, so Germany could take it.
        Assert.Equal(("germania", "DE-117", 1120), (earth.CitizenshipCountryId, earth.CapitalSquareId, earth.VoiceWeight));
        // Countries[1] is read by position, so this relies on the script syncing the countries in
        // a fixed order.
        Assert.Equal(("Германния", "Европа", 40, 120), (earth.Countries[1].DisplayName, earth.Countries[1].Continent, earth.Countries[1].OwnedSquares, earth.Countries[1].FreeSquares));
    }

    [Fact]
    public void ALandPurchasePaysThePriceAndAReleaseReturnsTheCompensation()
    {
        // A single country sync activates Earth for frankia, and its values set the starting 42
        // owned and 118 free squares checked below.
        var world = Create(w => w.EnqueueCommand(SimCommand.CountryEconomySync("frankia", "Франкия", "Европа", 18, 9200, 42, 118, 180000, 900000, 2, 2400000, 180000, 0, false, 1)));
        world.AdvanceTicks(1);
        // The treasury baseline is taken after the sync tick.
        var treasury = world.TreasuryCoins;
        // Buying FR-042 at 160000 raw must cost Fix.FromInt(160), and move one square from free to
        // owned: 42/118 becomes 43/117.
        world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, true));
        world.AdvanceTicks(1);
        Assert.Equal(treasury - Fix.FromInt(160), world.TreasuryCoins);
        Assert.Equal((43, 117), (Country(world, "frankia").OwnedSquares, Country(world, "frankia").FreeSquares));

        // Releasing returns the 80000 raw compensation, so the net change from the baseline is
        // -160 + 80 = -80 coins, and the square goes back to free.
        world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, false, 80000));
        world.AdvanceTicks(1);
        Assert.Equal(treasury - Fix.FromInt(80), world.TreasuryCoins);
        Assert.Equal((42, 118), (Country(world, "frankia").OwnedSquares, Country(world, "frankia").FreeSquares));
    }

    [Fact]
    public void TheTerritoryWarScriptFightsForSquaresBetweenTheWarAndThePeaceVotes()
    {
        var world = Create(SimDeterminismChecks.EnqueueTerritoryWarScript);
        // Stops at tick 2800, after the war vote's wars but before the script's later steps.
        world.AdvanceTicks(2800);
        // DE-117 went to France at 1700; Germany's attack on FR-043 at 2300 failed.
        Assert.Equal((44, 116, 36000, 918000 - 36000), (Country(world, "frankia").OwnedSquares, Country(world, "frankia").FreeSquares,
            Country(world, "frankia").MilitarySpendingRaw, Country(world, "frankia").TreasuryRaw));
        // Germany's trade balance is expected to be 210000 less the 45000 sanctions penalty, with
        // the embargo active.
        Assert.Equal((38, 122, true, 210000 - 45000), (Country(world, "germania").OwnedSquares, Country(world, "germania").FreeSquares,
            Country(world, "germania").EmbargoActive, Country(world, "germania").TradeBalanceRaw));
        // Three wars by then: the first still gathering and the other two resolved.
        Assert.Equal(new[] { SimEarthWarStatus.Gathering, SimEarthWarStatus.Resolved, SimEarthWarStatus.Resolved }, world.Earth.Wars.Select(w => w.Status));
        // A 2 percent country tax with 18000 raw paid, and the same 45000 raw penalty that came
        // off Germany's trade balance.
        Assert.Equal((2, 18000, 45000), (world.Earth.CountryTaxRatePercent, world.Earth.CountryTaxPaidRaw, world.Earth.SanctionsPenaltyRaw));

        // Runs on to the script's end tick, by difference from the current tick.
        world.AdvanceTicks(SimDeterminismChecks.TerritoryWarScriptTicks - world.Tick);
        var earth = world.Earth;
        Assert.Equal(new[] { "vote_war_germania", "war_fr_de_01", "war_de_fr_02" }, earth.Wars.Select(w => w.WarId));
        Assert.All(earth.Wars, w => Assert.Equal(SimEarthWarStatus.Resolved, w.Status));
        // Winners follow the war order, and the war opened from the vote ends in a draw.
        Assert.Equal(new[] { BattleWinner.Draw, BattleWinner.Attacker, BattleWinner.Defender }, earth.Wars.Select(w => w.Winner));
        Assert.All(earth.Proposals, p => Assert.True(p.Executed && p.Passed));
        // By the end the city holds no citizenship, shown by an empty country id.
        Assert.Equal(string.Empty, earth.CitizenshipCountryId);
    }

    [Fact]
    public void AnOpenVoteClosesAtItsTickAndAPassedDeclarationOpensAWar()
    {
        var world = Create(SimDeterminismChecks.EnqueueEarthLandScript);
        // The land script and an extra declaration vote are both queued before the first tick; the
        // test checks that the vote settles at tick 300.
        world.EnqueueCommand(SimCommand.VoteSync("vote_war", SimEarthProposalKind.DeclareWar, "frankia", "germania", 1000, 300, 900, 200, false, false, false, 200));
        // After 299 ticks the vote is still open: not executed, and no war yet.
        world.AdvanceTicks(299);
        Assert.False(world.Earth.Proposals.Single().Executed);
        Assert.Empty(world.Earth.Wars);

        // The 300th tick closes the vote; it passes and opens a war that starts in the gathering
        // state.
        world.AdvanceTicks(1);
        Assert.True(world.Earth.Proposals.Single().Passed);
        var war = Assert.Single(world.Earth.Wars);
        Assert.Equal(("frankia", "germania", SimEarthWarStatus.Gathering), (war.AttackerCountryId, war.DefenderCountryId, war.Status));
    }

    [Fact]
    public void ResultsThatBreakTheirRuleAreRejectedAndChangeNothing()
    {
        var world = Create(EnqueueAurora);
        world.AdvanceTicks(1);
        var treasury = world.TreasuryCoins;
        // Six commands, each expected to be refused: an opt-in, a ransom and a tribute for a city
        // that is still free, a member beyond the limit, land in a country never synced, and a war
        // result while Earth is inactive.
        world.EnqueueCommand(SimCommand.SetHighStakesOptIn(true, 20000));
        world.EnqueueCommand(SimCommand.RansomFreedom("iron_crown", 12000));
        world.EnqueueCommand(SimCommand.TributeResult("iron_crown", 27000, 15, true));
        // The limit of 2 counts this city, so a third member has no place.
        world.EnqueueCommand(SimCommand.AllianceMemberSync("player_gamma", "Глеб", SimAllianceRole.Fighter, 3, 100, 0, default, true, 0, ResourceId.Wood, ResourceId.Stone, 0));
        world.EnqueueCommand(SimCommand.LandOwnershipSync("atlantis", "AT-001", 1000, true));
        world.EnqueueCommand(SimCommand.TerritoryWarResult("w1", "DE-117", "frankia", "germania", BattleWinner.Attacker, 1u, 1, 1, 0, 0, 0, 0));
        world.AdvanceTicks(1);

        // All six count as rejected, and the checks below show that none of them left a trace.
        Assert.Equal(6, world.RejectedCommandCount);
        Assert.Equal(treasury, world.TreasuryCoins);
        Assert.False(world.Vassalage.HighStakesOptIn);
        Assert.Equal(SimVassalageStatus.Free, world.Vassalage.Status);
        // Only player_beta remains in the roster.
        Assert.Single(world.Alliance.Members);
        Assert.False(world.Earth.Active);
    }
}
