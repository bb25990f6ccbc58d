using RiseOfAges.Server;
using RiseOfAges.SimCore;

// One short walk through the two libraries; every line prints what the call returned.
var now = new DateTimeOffset(2026, 8, 14, 12, 0, 0, TimeSpan.Zero);

// Alliance directory: a leader in era 3 creates an alliance, a friend joins by its invite code.
var directory = new AllianceDirectoryService();
directory.TryCreate("player_alpha", "Алина", AllianceApi.MinimumEra, "Аврора", now, out var aurora, out var reason);
Console.WriteLine($"alliance created: {aurora.Id} invite {aurora.InviteCode} {reason}");
directory.TryJoinByInvite("player_beta", "Борис", AllianceApi.MinimumEra, aurora.InviteCode.ToLowerInvariant(), now, out _, out reason);
Console.WriteLine($"joined by invite: members {aurora.Members.Count} ({string.Join(", ", directory.GetRoster(aurora.Id).Select(m => m.DisplayName + ":" + m.Role))}) {reason}");

// Session tokens: issued for one session, valid there, refused for another.
var tokens = new OnlineTokenService("example-secret-of-at-least-24-bytes");
var token = tokens.IssueToken("player_beta", "Борис", OnlineSessionRole.Participant, "ROA-1", now);
var valid = tokens.TryValidate(token, "ROA-1", out var player, out reason, now.AddHours(1));
Console.WriteLine($"token {OnlineTokenService.Fingerprint(token)} valid for ROA-1: {valid} {player.PlayerId} until {player.ExpiresAt:u}");
valid = tokens.TryValidate(token, "ROA-2", out _, out reason, now.AddHours(1));
Console.WriteLine($"token for ROA-2: {valid} {reason}");

// Online sessions: the host publishes, a player joins.
var sessions = new OnlineSessionDirectory();
sessions.Publish("ROA-1", "player_alpha", "Город Алины", "127.0.0.1:7777", string.Empty, 2, 0xA17A39B1u);
sessions.TryJoin("ROA-1", "player_beta", out var joined, out reason);
Console.WriteLine($"session {joined.Code}: {joined.ParticipantCount}/{joined.MaxPlayers} {joined.Status}, open sessions listed: {sessions.ListOpenSessions().Length}");

// Alliance trade: an export of 8 against an import of 5 at the same price settles 5.
AllianceTradeMatcher.TryMatch(
    new AllianceTradeOffer("player_alpha", "player_beta", ResourceId.Bread, 8, Fix.FromInt(3), TradeDirection.Export),
    new AllianceTradeOffer("player_beta", "player_alpha", ResourceId.Bread, 5, Fix.FromInt(3), TradeDirection.Import),
    out var settlement, out reason);
Console.WriteLine($"trade matched: {settlement.SellerPlayerId} -> {settlement.BuyerPlayerId} {settlement.Amount} {ResourceIds.ToCsvId(settlement.Resource)} for {settlement.TotalCoins} coins {reason}");

// Joint war: two contributions, resolved, then verified from the same inputs.
var units = EraOneBalance.CreateFallback().BattleUnits;
var war = new AllianceJointWarAssembly("war_aurora_01", "stone_league", 100, 200);
war.TryContribute("player_alpha", "clubman", 12, 120, out _);
war.TryContribute("player_beta", "slinger", 8, 150, out _);
var sessionId = new Guid("6f1c2a52-7d3e-4b8a-9c41-2b7f5e0d9a10");
var resolution = war.Resolve(sessionId, units, "spearman", 10, 200);
var verified = AllianceJointWarResolver.Verify(sessionId, resolution, units, war.GetContributions(), "spearman", 10, out reason);
Console.WriteLine($"joint war {resolution.WarId}: {resolution.Winner} hash {resolution.BattleHash:X8} shares {string.Join(", ", resolution.PlayerResults.Select(r => $"{r.PlayerId} loot {r.LootCoins} prestige {r.Prestige}"))}; verified {verified} {reason}");

// Season ledger: the war enters the journal and the leaderboards.
var season = new AllianceSeasonLedger(now);
season.RecordBattle(aurora.Id, "alliance_stone_2", resolution.WarId, resolution.Winner == BattleWinner.Attacker, resolution.BattleHash, 18, resolution.PlayerResults, now);
var clanRank = season.GetClanLeaderboard(directory.List())[0];
Console.WriteLine($"season {season.SeasonId}: journal {season.BattleJournal.Count}, clan #{clanRank.Rank} {clanRank.DisplayName} {clanRank.Score} ({AllianceSeasonLedger.GetInGameReward(clanRank.Rank)}), players {string.Join(", ", season.GetPlayerLeaderboard(aurora).Select(s => $"#{s.Rank} {s.DisplayName} {s.Score}"))}");

// War policy: allowed once, refused while the defeated target carries its shield.
var policy = new AllianceWarPolicy();
var allowed = policy.CanDeclare(directory, season, "player_alpha", "alliance_stone_2", 1000, 1200, now, out reason);
Console.WriteLine($"war declaration allowed: {allowed} {reason}");
policy.RecordResolution(aurora.Id, "alliance_stone_2", true, now);
allowed = policy.CanDeclare(directory, season, "player_alpha", "alliance_stone_2", 1000, 1200, now.AddHours(1), out reason);
Console.WriteLine($"second declaration allowed: {allowed} {reason}");

// Battle: the deterministic sample battle of the fallback catalog.
var battle = BattleDeterminismChecks.ResolveSampleBattle(units, BattleDeterminismChecks.BattleReplaySeed);
Console.WriteLine($"battle: {battle.Winner} in {battle.Stages.Length} stages, hash {battle.Hash:X8}, replay hash {BattleDeterminismChecks.RunSampleBattleReplay(units):X8}");

// Simulation: a seeded stone-age world with the stone-age command script (roads, a hut, a well,
// storage, forager, woodcutter, market), advanced 600 ticks.
var world = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), SimDeterminismChecks.StoneAgeReplaySeed);
SimDeterminismChecks.EnqueueStoneAgeCommandScript(world);
world.AdvanceTicks(600);
Console.WriteLine($"world: {world.BuildSummary()}");
Console.WriteLine($"commands applied {world.AppliedCommandCount}, rejected {world.RejectedCommandCount}; buildings {world.Buildings.Count}, road tiles {world.RoadTiles.Count}, hut at (5,-5) again: {world.GetBuildingPlacementFailure(BuildingKind.Hut, new Int2(5, -5))}");

// Snapshot: captured, encoded, decoded and restored into a second world with the same hash.
var bytes = SimWorldSnapshotCodec.Serialize(world.CaptureSnapshot());
var copy = SimWorld.CreateStoneAgeSeed(EraOneBalance.CreateFallback(), 1);
copy.Restore(SimWorldSnapshotCodec.Deserialize(bytes));
Console.WriteLine($"snapshot: {bytes.Length} bytes, hash {world.ComputeHash():X8}, restored hash {copy.ComputeHash():X8}");

// Balance data: the client's era catalog and the production graph of each era (run from the
// repository root, as the README says).
var balanceRoot = Path.Combine("003_RiseOfAgesUnity", "Assets", "RiseOfAges", "Balance");
var catalog = BalanceCsvLoader.LoadEraCatalog(balanceRoot);
foreach (var era in catalog)
{
    var graph = ProductionGraphValidator.Validate(BalanceCsvLoader.LoadProductionGraph(era.EraIndex, balanceRoot));
    Console.WriteLine($"era {era.EraIndex}: production graph valid {graph.IsValid}, errors {graph.Errors.Length}, warnings {graph.Warnings.Length}");
}
