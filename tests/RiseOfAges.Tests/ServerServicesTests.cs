/*
 * Exercises the server-side alliance and online services in isolation: the alliance directory,
 * token signing, the session directory, trade matching, joint wars, the season ledger and war
 * policy, plus the sample battle's determinism. Every test builds its own objects and passes the
 * fixed Now, so time rules such as token expiry, defeat shields and the season id are checked at
 * explicit offsets rather than against the clock. Refusals are checked through the reason strings
 * the services return in their out parameters.
 */
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using Xunit;

namespace RiseOfAges.Tests;

public class ServerServicesTests
{
    /// <summary>
    /// All time-based checks are offsets from this one fixed instant.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 8, 14, 12, 0, 0, TimeSpan.Zero);

    private static (AllianceDirectoryService Directory, AllianceRecord Alliance) CreateAlliance()
    {
        // The argument 2 acts as the member limit: after the creator and one joiner, the next join
        // is refused as full.
        var directory = new AllianceDirectoryService(2);
        Assert.True(directory.TryCreate("alpha", "Alpha", AllianceApi.MinimumEra, "Aurora", Now, out var alliance, out _));
        return (directory, alliance);
    }

    [Fact]
    public void AllianceIsCreatedAndJoinedByInviteUntilFull()
    {
        var (directory, alliance) = CreateAlliance();

        // A creator below the minimum era is refused with a non-empty reason.
        Assert.False(directory.TryCreate("early", "Early", AllianceApi.MinimumEra - 1, "Dawn", Now, out _, out var eraReason));
        Assert.NotEmpty(eraReason);
        // An invite code in lower case still joins, so codes match without regard to case.
        Assert.True(directory.TryJoinByInvite("beta", "Beta", 3, alliance.InviteCode.ToLowerInvariant(), Now, out _, out _));
        Assert.False(directory.TryJoinByInvite("gamma", "Gamma", 3, alliance.InviteCode, Now, out _, out var fullReason));
        // An unknown code reports invite-not-found rather than alliance-full.
        Assert.False(directory.TryJoinByInvite("gamma", "Gamma", 3, "A-000000", Now, out _, out var unknownReason));

        Assert.Equal(new[] { "alpha", "beta" }, directory.GetRoster(alliance.Id).Select(m => m.PlayerId).OrderBy(id => id));
        Assert.Equal("alliance-full", fullReason);
        Assert.Equal("invite-not-found", unknownReason);
        // A member who joined by invite lacks the role needed to invite or declare war.
        Assert.False(directory.CanInviteOrDeclareWar("beta", out var roleReason));
        Assert.Equal("officer-required", roleReason);
    }

    [Fact]
    public void TokenIsValidOnlyForItsSessionAndLifetime()
    {
        // Tokens issued here live for one hour.
        var tokens = new OnlineTokenService("a-secret-of-twenty-four-bytes", TimeSpan.FromHours(1));
        var token = tokens.IssueToken("beta", "Beta", OnlineSessionRole.Participant, "ROA-1", Now);

        // Thirty minutes in, the token is valid for the session it names, and it yields the player
        // id and role it was issued with.
        Assert.True(tokens.TryValidate(token, "ROA-1", out var player, out _, Now.AddMinutes(30)));
        Assert.Equal(("beta", OnlineSessionRole.Participant), (player.PlayerId, player.Role));
        Assert.False(tokens.TryValidate(token, "ROA-2", out _, out var sessionReason, Now));
        // At exactly one hour the token is already refused, so the end of its lifetime is
        // exclusive.
        Assert.False(tokens.TryValidate(token, "ROA-1", out _, out var expiredReason, Now.AddHours(1)));
        Assert.False(tokens.TryValidate(token[..^2] + "AA", "ROA-1", out _, out _, Now));
        // Both replacing the last two characters and appending extra ones are refused; the
        // appended case reports a bad signature.
        Assert.False(tokens.TryValidate(token + "AA", "ROA-1", out _, out var signatureReason, Now));
        Assert.Equal("bad-token-signature", signatureReason);
        Assert.Equal("wrong-session", sessionReason);
        Assert.Equal("expired-token", expiredReason);
    }

    [Fact]
    public void SessionIsPublishedJoinedAndFullSessionsAreHidden()
    {
        var sessions = new OnlineSessionDirectory();
        // The capacity of 2 shows in the joins below: the host plus one participant fill the
        // session.
        sessions.Publish("ROA-1", "alpha", "Alpha", "127.0.0.1:7777", string.Empty, 2, 7u);

        // Session codes match without regard to case.
        Assert.True(sessions.TryJoin("roa-1", "beta", out var joined, out _));
        Assert.False(sessions.TryJoin("ROA-1", "gamma", out _, out var fullReason));
        // The same player rejoining in a different case is admitted even though the session is
        // full, and the participant count stays at 2, so player ids match without regard to case
        // and a rejoin is not counted again.
        Assert.True(sessions.TryJoin("ROA-1", "BETA", out var rejoined, out _));

        Assert.Equal(OnlineSessionStatus.Full, joined.Status);
        Assert.Equal(2, rejoined.ParticipantCount);
        Assert.Equal("session-full", fullReason);
        // Full sessions are left out of the open listing.
        Assert.Empty(sessions.ListOpenSessions());
    }

    [Fact]
    public void TradeSettlesTheSmallerAmountAtAnEqualPriceOnly()
    {
        var export = new AllianceTradeOffer("alpha", "beta", ResourceId.Bread, 8, Fix.FromInt(3), TradeDirection.Export);
        var import = new AllianceTradeOffer("beta", "alpha", ResourceId.Bread, 5, Fix.FromInt(3), TradeDirection.Import);
        var cheaper = new AllianceTradeOffer("beta", "alpha", ResourceId.Bread, 5, Fix.FromInt(2), TradeDirection.Import);

        // Matching works with the import given first; the smaller amount of 5 settles at 3 coins
        // each for 15 coins, with the exporter as seller.
        Assert.True(AllianceTradeMatcher.TryMatch(import, export, out var settlement, out _));
        // Prices of 3 and 2 do not match, so no trade settles.
        Assert.False(AllianceTradeMatcher.TryMatch(export, cheaper, out _, out var priceReason));

        Assert.Equal((5, Fix.FromInt(15), "alpha"), (settlement.Amount, settlement.TotalCoins, settlement.SellerPlayerId));
        Assert.Equal("trade-price-mismatch", priceReason);
    }

    [Fact]
    public void JointWarResolvesOnceAndVerificationCatchesATamperedShare()
    {
        var units = EraOneBalance.CreateFallback().BattleUnits;
        var war = new AllianceJointWarAssembly("war_1", "stone_league", 100, 200);
        Assert.True(war.TryContribute("beta", "slinger", 8, 150, out _));
        // A second contribution from the same player is refused, and a single contribution is not
        // enough to resolve at 200.
        Assert.False(war.TryContribute("beta", "clubman", 2, 160, out var twiceReason));
        Assert.False(war.CanResolve(200, out _));
        Assert.True(war.TryContribute("alpha", "clubman", 12, 120, out _));
        var sessionId = Guid.Parse("6f1c2a52-7d3e-4b8a-9c41-2b7f5e0d9a10");

        var result = war.Resolve(sessionId, units, "spearman", 10, 200);
        var shares = result.PlayerResults;
        // The tampered copy differs only in one more loot coin for the second player.
        var tampered = new JointWarResolution(result.WarId, result.TargetId, result.Seed, result.Winner, result.BattleHash,
            new[] { shares[0], new JointWarPlayerResult(shares[1].PlayerId, shares[1].Contributed, shares[1].Survivors, shares[1].LootCoins + 1, shares[1].RewardAmount, shares[1].Prestige) });

        Assert.Equal("joint-war-player-already-contributed", twiceReason);
        // Player shares are ordered by player id.
        Assert.Equal(new[] { "alpha", "beta" }, shares.Select(s => s.PlayerId));
        // The loot shares sum to 120 if the seeded battle is won by the attacker and 12 otherwise.
        Assert.Equal(result.Winner == BattleWinner.Attacker ? 120 : 12, shares.Sum(s => s.LootCoins));
        // Verification resolves the battle again from the same inputs and compares each share, so
        // even a one-coin difference is refused.
        Assert.True(AllianceJointWarResolver.Verify(sessionId, result, units, war.GetContributions(), "spearman", 10, out _));
        Assert.False(AllianceJointWarResolver.Verify(sessionId, tampered, units, war.GetContributions(), "spearman", 10, out var shareReason));
        Assert.Equal("joint-war-share-mismatch", shareReason);
        // Once resolved, the war cannot be resolved again.
        Assert.False(war.CanResolve(300, out _));
    }

    [Fact]
    public void SeasonLedgerRanksAndLimitsFightsPerOpponent()
    {
        var (directory, alliance) = CreateAlliance();
        var season = new AllianceSeasonLedger(Now);
        // One player result per battle: over three battles the player score becomes 3 × 7 = 21 and
        // the clan score 3 × 18 = 54.
        var players = new[] { new JointWarPlayerResult("alpha", 4, 3, 50, 10, 7) };
        for (var fight = 0; fight < 3; fight++)
        {
            Assert.True(season.CanFightOpponent(alliance.Id, "rivals", out _));
            // Each recorded battle counts toward the limit per opponent, which reaches 3/3 after
            // the third.
            season.RecordBattle(alliance.Id, "rivals", "war_" + fight, true, 1u, 18, players, Now);
        }

        Assert.False(season.CanFightOpponent(alliance.Id, "rivals", out var limitReason));
        Assert.Equal("opponent-season-limit:3/3", limitReason);
        // The season id is the year and month of Now, written as yyyyMM.
        Assert.Equal(202608, season.SeasonId);
        Assert.Equal((1, 54), (season.GetClanLeaderboard(directory.List())[0].Rank, season.GetClanLeaderboard(directory.List())[0].Score));
        Assert.Equal(21, season.GetPlayerLeaderboard(alliance)[0].Score);
    }

    [Fact]
    public void WarPolicyAllowsAMatchedDeclarationAndThenShieldsTheLoser()
    {
        var (directory, alliance) = CreateAlliance();
        var season = new AllianceSeasonLedger(Now);
        var policy = new AllianceWarPolicy();

        // A target of 1200 against a power of 1000 may be declared on, 1900 is refused as too
        // strong, and the own alliance is never a target.
        Assert.True(policy.CanDeclare(directory, season, "alpha", "rivals", 1000, 1200, Now, out _));
        Assert.False(policy.CanDeclare(directory, season, "alpha", "rivals", 1000, 1900, Now, out var powerReason));
        Assert.False(policy.CanDeclare(directory, season, "alpha", alliance.Id, 1000, 1000, Now, out var ownReason));
        policy.RecordResolution(alliance.Id, "rivals", true, Now);

        // After the recorded resolution, the target is shielded at 11 hours and open again at 12
        // hours.
        Assert.False(policy.CanDeclare(directory, season, "alpha", "rivals", 1000, 1200, Now.AddHours(11), out var shieldReason));
        Assert.True(policy.CanDeclare(directory, season, "alpha", "rivals", 1000, 1200, Now.AddHours(12), out _));
        Assert.StartsWith("target-too-strong", powerReason);
        Assert.Equal("cannot-attack-own-alliance", ownReason);
        Assert.StartsWith("target-defeat-shield-until", shieldReason);
    }

    [Fact]
    public void SampleBattleIsDeterministicForItsSeed()
    {
        var units = EraOneBalance.CreateFallback().BattleUnits;

        // The same seed resolved twice, and replayed from that seed, must all give one hash.
        var first = BattleDeterminismChecks.ResolveSampleBattle(units, 42);
        var again = BattleDeterminismChecks.ResolveSampleBattle(units, 42);

        Assert.Equal(first.Hash, again.Hash);
        Assert.Equal(first.Hash, BattleDeterminismChecks.RunSampleBattleReplay(units, 42));
        Assert.NotEmpty(first.Stages);
    }
}
