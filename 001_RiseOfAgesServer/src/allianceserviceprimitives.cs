/*
 * Holds the server-side alliance rules: pairing trade offers into settlements, collecting and
 * resolving joint wars, keeping monthly prestige standings, and gating war declarations. A joint
 * war starts in AllianceJointWarAssembly, which accepts one contribution per player inside a tick
 * window. It then passes to AllianceJointWarResolver, which sorts contributions by player id, runs
 * one seeded battle and splits loot, reward and prestige by contributed power. Verify reruns that
 * same computation to check a claimed result. AllianceWarPolicy approves declarations using the
 * directory, the power band and the ledger's per-opponent count; RecordResolution must then be
 * called after each war so daily counts and defeat shields advance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using RiseOfAges.SimCore;

namespace RiseOfAges.Server;

/// <summary>
/// One side of a proposed trade between two players; a match needs an Export offer and an Import
/// offer that name each other.
/// </summary>
public readonly struct AllianceTradeOffer
{
    /// <summary>
    /// Null ids become empty strings and a negative amount becomes 0, so a bad amount surfaces
    /// later as a matcher rejection rather than an exception here.
    /// </summary>
    public AllianceTradeOffer(string playerId,string counterpartyId,ResourceId resource,int amount,Fix unitPrice,TradeDirection direction){PlayerId=playerId??string.Empty;CounterpartyId=counterpartyId??string.Empty;Resource=resource;Amount=Math.Max(0,amount);UnitPrice=unitPrice;Direction=direction;}
    public string PlayerId{get;}
    public string CounterpartyId{get;}
    public ResourceId Resource{get;}
    public int Amount{get;}
    public Fix UnitPrice{get;}
    public TradeDirection Direction{get;}
}

/// <summary>
/// Result of a successful match; TotalCoins is the agreed unit price times the settled amount.
/// </summary>
public readonly struct AllianceTradeSettlement
{
    public AllianceTradeSettlement(string sellerPlayerId,string buyerPlayerId,ResourceId resource,int amount,Fix totalCoins){SellerPlayerId=sellerPlayerId??string.Empty;BuyerPlayerId=buyerPlayerId??string.Empty;Resource=resource;Amount=Math.Max(0,amount);TotalCoins=totalCoins;}
    public string SellerPlayerId{get;}
    public string BuyerPlayerId{get;}
    public ResourceId Resource{get;}
    public int Amount{get;}
    public Fix TotalCoins{get;}
}

public static class AllianceTradeMatcher
{
    /// <summary>
    /// Argument order does not matter: the Export offer is taken as seller and the Import offer as
    /// buyer. If both offers share a direction, one role gets the wrong direction and the first
    /// check rejects. On success the settled amount is the smaller of the two amounts, e.g. export
    /// 10 against import 6 settles 6 units at 6 times the unit price. The prices must be equal and
    /// above zero.
    /// </summary>
    public static bool TryMatch(AllianceTradeOffer first,AllianceTradeOffer second,out AllianceTradeSettlement settlement,out string rejectReason)
    {
        AllianceTradeOffer seller=first.Direction==TradeDirection.Export?first:second,buyer=first.Direction==TradeDirection.Import?first:second;
        if(seller.Direction!=TradeDirection.Export || buyer.Direction!=TradeDirection.Import){settlement=default;rejectReason="trade-needs-export-and-import";return false;}
        // Both ids must point at each other with ordinal comparison, so a one-sided or
        // case-different counterparty is rejected.
        if(!string.Equals(seller.CounterpartyId,buyer.PlayerId,StringComparison.Ordinal) || !string.Equals(buyer.CounterpartyId,seller.PlayerId,StringComparison.Ordinal)){settlement=default;rejectReason="trade-counterparty-mismatch";return false;}
        if(seller.Resource!=buyer.Resource || seller.Amount<=0 || buyer.Amount<=0){settlement=default;rejectReason="trade-resource-or-amount-mismatch";return false;}
        if(seller.UnitPrice<=Fix.Zero || seller.UnitPrice!=buyer.UnitPrice){settlement=default;rejectReason="trade-price-mismatch";return false;}
        int amount=Math.Min(seller.Amount,buyer.Amount);
        settlement=new AllianceTradeSettlement(seller.PlayerId,buyer.PlayerId,seller.Resource,amount,seller.UnitPrice*Fix.FromInt(amount));
        rejectReason=string.Empty;return true;
    }
}

/// <summary>
/// Constructor maps null ids to empty and clamps a negative count to 0.
/// </summary>
public readonly struct JointWarContribution
{
    public JointWarContribution(string playerId,string unitId,int count){PlayerId=playerId??string.Empty;UnitId=unitId??string.Empty;Count=Math.Max(0,count);}
    public string PlayerId{get;}
    public string UnitId{get;}
    public int Count{get;}
}

/// <summary>
/// Per-player share of a joint war; unlike the other records, its numbers are stored without
/// clamping.
/// </summary>
public readonly struct JointWarPlayerResult
{
    public JointWarPlayerResult(string playerId,int contributed,int survivors,int lootCoins,int rewardAmount,int prestige){PlayerId=playerId??string.Empty;Contributed=contributed;Survivors=survivors;LootCoins=lootCoins;RewardAmount=rewardAmount;Prestige=prestige;}
    public string PlayerId{get;}
    public int Contributed{get;}
    public int Survivors{get;}
    public int LootCoins{get;}
    public int RewardAmount{get;}
    public int Prestige{get;}
}

/// <summary>
/// A null results array becomes an empty array, so PlayerResults is never null.
/// </summary>
public sealed class JointWarResolution
{
    public JointWarResolution(string warId,string targetId,ulong seed,BattleWinner winner,uint battleHash,JointWarPlayerResult[] playerResults){WarId=warId??string.Empty;TargetId=targetId??string.Empty;Seed=seed;Winner=winner;BattleHash=battleHash;PlayerResults=playerResults??Array.Empty<JointWarPlayerResult>();}
    public string WarId{get;}
    public string TargetId{get;}
    public ulong Seed{get;}
    public BattleWinner Winner{get;}
    public uint BattleHash{get;}
    public JointWarPlayerResult[] PlayerResults{get;}
}

/// <summary>
/// Collects contributions for one war between OpenTick inclusive and ResolveTick exclusive, then
/// resolves once. State is kept in memory only; IsResolved blocks further contributions and a
/// second resolve.
/// </summary>
public sealed class AllianceJointWarAssembly
{
    private readonly List<JointWarContribution> _contributions=new();
    /// <summary>
    /// The tick check runs on the raw openTick before it is clamped to 0, so a negative openTick is
    /// allowed as long as resolveTick is greater.
    /// </summary>
    public AllianceJointWarAssembly(string warId,string targetId,int openTick,int resolveTick){if(resolveTick<=openTick)throw new ArgumentOutOfRangeException(nameof(resolveTick),"Joint-war resolve tick must be after the opening tick.");WarId=warId??string.Empty;TargetId=targetId??string.Empty;OpenTick=Math.Max(0,openTick);ResolveTick=resolveTick;}
    public string WarId{get;}
    public string TargetId{get;}
    public int OpenTick{get;}
    public int ResolveTick{get;}
    public bool IsResolved{get;private set;}
    public int ContributionCount=>_contributions.Count;
    /// <summary>
    /// Each player may contribute only once, with a single unit id and count; a second call from
    /// the same player is rejected rather than merged. The window test comes first, so a late
    /// duplicate reports the closed window.
    /// </summary>
    public bool TryContribute(string playerId,string unitId,int count,int submittedTick,out string rejectReason)
    {
        if(IsResolved || submittedTick<OpenTick || submittedTick>=ResolveTick){rejectReason="joint-war-window-closed";return false;}
        if(string.IsNullOrWhiteSpace(playerId) || string.IsNullOrWhiteSpace(unitId) || count<=0){rejectReason="joint-war-invalid-contribution";return false;}
        for(int index=0;index<_contributions.Count;index++)if(string.Equals(_contributions[index].PlayerId,playerId,StringComparison.Ordinal)){rejectReason="joint-war-player-already-contributed";return false;}
        _contributions.Add(new JointWarContribution(playerId,unitId,count));rejectReason=string.Empty;return true;
    }
    /// <summary>
    /// Checks run in order: already resolved, collection still open, fewer than two contributors.
    /// Only the first failing reason is reported.
    /// </summary>
    public bool CanResolve(int currentTick,out string rejectReason)
    {
        if(IsResolved){rejectReason="joint-war-already-resolved";return false;}
        if(currentTick<ResolveTick){rejectReason="joint-war-collection-active";return false;}
        if(_contributions.Count<2){rejectReason="joint-war-needs-two-contributors";return false;}
        rejectReason=string.Empty;return true;
    }
    public JointWarContribution[] GetContributions()=>_contributions.ToArray();
    /// <summary>
    /// IsResolved is set only after the resolver returns, so if the resolver throws, for example on
    /// an unknown unit, the assembly stays open to a later retry.
    /// </summary>
    public JointWarResolution Resolve(Guid sessionId,BattleUnitCatalog catalog,string defenderUnitId,int defenderCount,int currentTick)
    {
        if(!CanResolve(currentTick,out string reason))throw new InvalidOperationException(reason);
        JointWarResolution result=AllianceJointWarResolver.Resolve(sessionId,WarId,TargetId,catalog,GetContributions(),defenderUnitId,defenderCount);
        IsResolved=true;return result;
    }
}

public static class AllianceJointWarResolver
{
    /// <summary>
    /// The result depends only on the inputs, so Verify can repeat it exactly. Contributions are
    /// copied and sorted by ordinal player id, which makes input order irrelevant and leaves the
    /// caller's array untouched. Each contribution's power is count times (attack + defense +
    /// health), computed with checked arithmetic so overflow throws. All stacks fight the defender
    /// stack in one battle, seeded from the session and war ids.
    /// </summary>
    public static JointWarResolution Resolve(Guid sessionId,string warId,string targetId,BattleUnitCatalog catalog,JointWarContribution[] contributions,string defenderUnitId,int defenderCount)
    {
        if(catalog==null)throw new ArgumentNullException(nameof(catalog));
        if(contributions==null || contributions.Length<2)throw new ArgumentException("Joint war requires at least two contributions.",nameof(contributions));
        var ordered=new JointWarContribution[contributions.Length];
        Array.Copy(contributions,ordered,contributions.Length);
        Array.Sort(ordered,(left,right)=>string.CompareOrdinal(left.PlayerId,right.PlayerId));
        var stacks=new BattleArmyStack[ordered.Length];
        int clanPower=0;
        var contributionPower=new int[ordered.Length];
        for(int index=0;index<ordered.Length;index++)
        {
            if(ordered[index].Count<=0 || !catalog.TryGet(ordered[index].UnitId,out BattleUnitDefinition unit))throw new InvalidOperationException("Joint war contribution contains an unavailable unit.");
            stacks[index]=new BattleArmyStack(ordered[index].UnitId,ordered[index].Count);
            contributionPower[index]=checked(ordered[index].Count*(unit.Attack+unit.Defense+unit.Health));
            clanPower=checked(clanPower+contributionPower[index]);
        }
        if(!catalog.TryGet(defenderUnitId,out BattleUnitDefinition defenderUnit))throw new InvalidOperationException("Joint war defender unit is unavailable.");
        ulong seed=ComputeSeed(sessionId,warId);
        // A defender count of zero or less is raised to 1, so the battle always has an opponent.
        BattleResult battle=BattleResolver.Resolve(catalog,stacks,new[]{new BattleArmyStack(defenderUnitId,Math.Max(1,defenderCount))},seed);
        // An attacker win pays 120 loot, 30 reward and 18 prestige in total; any other winner
        // value pays 12, 4 and 2.
        int loot=battle.Winner==BattleWinner.Attacker?120:12,prestige=battle.Winner==BattleWinner.Attacker?18:2,reward=battle.Winner==BattleWinner.Attacker?30:4;
        var remaining=battle.AttackerRemaining;
        var results=new JointWarPlayerResult[ordered.Length];
        int distributedLoot=0,distributedReward=0,distributedPrestige=0;
        for(int index=0;index<ordered.Length;index++)
        {
            int unitIndex=catalog.IndexOf(ordered[index].UnitId),contributedStacks=0;
            for(int sibling=0;sibling<ordered.Length;sibling++)if(string.Equals(ordered[sibling].UnitId,ordered[index].UnitId,StringComparison.Ordinal))contributedStacks+=ordered[sibling].Count;
            // Survivors of a unit type are looked up by the unit's catalog index and split in
            // proportion to each player's count of that type. For example, counts 6 and 4 with 5
            // left give 5*6/10=3 and 5*4/10=2. Integer division can drop leftover units.
            int survivors=remaining[unitIndex]*ordered[index].Count/Math.Max(1,contributedStacks);
            // Every player except the last in sorted order gets total*power/clanPower rounded
            // down; the last gets the remainder, so shares always add up to the total. For
            // example, reward 4 split over three equal powers gives 1, 1 and 2.
            int shareLoot=index==ordered.Length-1?loot-distributedLoot:loot*contributionPower[index]/Math.Max(1,clanPower);
            int shareReward=index==ordered.Length-1?reward-distributedReward:reward*contributionPower[index]/Math.Max(1,clanPower);
            int sharePrestige=index==ordered.Length-1?prestige-distributedPrestige:prestige*contributionPower[index]/Math.Max(1,clanPower);
            distributedLoot+=shareLoot;distributedReward+=shareReward;distributedPrestige+=sharePrestige;
            results[index]=new JointWarPlayerResult(ordered[index].PlayerId,ordered[index].Count,survivors,shareLoot,shareReward,sharePrestige);
        }
        return new JointWarResolution(warId,targetId,seed,battle.Winner,battle.Hash,results);
    }
    /// <summary>
    /// Rebuilds the result from the claimed war and target ids plus the supplied contributions,
    /// then compares seed, winner, hash and each share in order. Both sides are in player-id order,
    /// so shares are paired position by position.
    /// </summary>
    public static bool Verify(Guid sessionId,JointWarResolution claimed,BattleUnitCatalog catalog,JointWarContribution[] contributions,string defenderUnitId,int defenderCount,out string rejectReason)
    {
        var recomputed=Resolve(sessionId,claimed.WarId,claimed.TargetId,catalog,contributions,defenderUnitId,defenderCount);
        if(recomputed.Seed!=claimed.Seed || recomputed.Winner!=claimed.Winner || recomputed.BattleHash!=claimed.BattleHash || recomputed.PlayerResults.Length!=claimed.PlayerResults.Length){rejectReason="joint-war-result-mismatch";return false;}
        for(int index=0;index<recomputed.PlayerResults.Length;index++)
        {
            JointWarPlayerResult left=recomputed.PlayerResults[index],right=claimed.PlayerResults[index];
            if(!string.Equals(left.PlayerId,right.PlayerId,StringComparison.Ordinal) || left.Contributed!=right.Contributed || left.Survivors!=right.Survivors || left.LootCoins!=right.LootCoins || left.RewardAmount!=right.RewardAmount || left.Prestige!=right.Prestige){rejectReason="joint-war-share-mismatch";return false;}
        }
        rejectReason=string.Empty;return true;
    }
    /// <summary>
    /// Target power must lie between 50% and 180% of attacker power, using integer division. For
    /// example, attacker 1000 allows 500 to 1800; attacker power 0 collapses the band to exactly 1.
    /// </summary>
    public static bool IsClanPowerMatched(int attackerPower,int targetPower,out string rejectReason)
    {
        int minimum=Math.Max(1,attackerPower*50/100),maximum=Math.Max(minimum,attackerPower*180/100);
        if(targetPower<minimum){rejectReason=string.Format("target-too-weak:{0}:range:{1}-{2}",targetPower,minimum,maximum);return false;}
        if(targetPower>maximum){rejectReason=string.Format("target-too-strong:{0}:range:{1}-{2}",targetPower,minimum,maximum);return false;}
        rejectReason=string.Empty;return true;
    }
    /// <summary>
    /// Uses FNV-1a style mixing: first each byte of the session guid, then each full 16-bit char of
    /// the war id, each xored in and then multiplied. A zero hash is replaced by 1, so the seed is
    /// never 0.
    /// </summary>
    private static ulong ComputeSeed(Guid sessionId,string warId)
    {
        ulong hash=1469598103934665603UL;byte[] bytes=sessionId.ToByteArray();
        for(int index=0;index<bytes.Length;index++){unchecked{hash^=bytes[index];hash*=1099511628211UL;}}
        for(int index=0;index<warId.Length;index++){unchecked{hash^=warId[index];hash*=1099511628211UL;}}
        return hash==0?1UL:hash;
    }
}

/// <summary>
/// Score is clamped to 0 or more and rank to 1 or more; the rank passed in is replaced when Rank
/// renumbers rows.
/// </summary>
public readonly struct AllianceSeasonStanding
{
    public AllianceSeasonStanding(string id,string displayName,int score,int rank){Id=id??string.Empty;DisplayName=displayName??string.Empty;Score=Math.Max(0,score);Rank=Math.Max(1,rank);}
    public string Id{get;}
    public string DisplayName{get;}
    public int Score{get;}
    public int Rank{get;}
}

public readonly struct AllianceBattleJournalEntry
{
    public AllianceBattleJournalEntry(long sequence,int seasonId,string allianceId,string opponentId,string warId,bool won,uint battleHash,int prestige,DateTimeOffset resolvedAt){Sequence=sequence;SeasonId=seasonId;AllianceId=allianceId??string.Empty;OpponentId=opponentId??string.Empty;WarId=warId??string.Empty;Won=won;BattleHash=battleHash;Prestige=Math.Max(0,prestige);ResolvedAt=resolvedAt;}
    public long Sequence{get;}
    public int SeasonId{get;}
    public string AllianceId{get;}
    public string OpponentId{get;}
    public string WarId{get;}
    public bool Won{get;}
    public uint BattleHash{get;}
    public int Prestige{get;}
    public DateTimeOffset ResolvedAt{get;}
}

/// <summary>
/// Keeps running clan and player prestige totals, plus an append-only journal of battles numbered
/// from 1. The season id and end are fixed at construction, so a new ledger is needed for each
/// month.
/// </summary>
public sealed class AllianceSeasonLedger
{
    private readonly Dictionary<string,int> _clanScores=new(StringComparer.Ordinal),_playerScores=new(StringComparer.Ordinal);
    private readonly List<AllianceBattleJournalEntry> _battleJournal=new();
    private long _nextSequence=1;
    public AllianceSeasonLedger(DateTimeOffset now){SeasonId=GetSeasonId(now);SeasonEndsAt=GetSeasonEnd(now);}
    public int SeasonId{get;}
    public DateTimeOffset SeasonEndsAt{get;}
    public IReadOnlyList<AllianceBattleJournalEntry> BattleJournal=>_battleJournal;
    /// <summary>
    /// Counts only journal entries from this ledger's season with this exact alliance-to-opponent
    /// direction; battles where the roles are reversed are not counted.
    /// </summary>
    public bool CanFightOpponent(string allianceId,string opponentId,out string rejectReason)
    {
        int exchanges=0;
        for(int index=0;index<_battleJournal.Count;index++)
        {
            var entry=_battleJournal[index];
            if(entry.SeasonId==SeasonId && string.Equals(entry.AllianceId,allianceId,StringComparison.Ordinal) && string.Equals(entry.OpponentId,opponentId,StringComparison.Ordinal))exchanges++;
        }
        const int limit=AllianceApi.MaxOpponentBattlesPerSeason;
        if(exchanges>=limit){rejectReason=string.Format("opponent-season-limit:{0}/{1}",exchanges,limit);return false;}
        rejectReason=string.Empty;return true;
    }
    /// <summary>
    /// Negative clan prestige is stored as 0 in both the score and the journal. Player prestige is
    /// clamped inside AddScore, and each call appends one journal entry with the next sequence
    /// number.
    /// </summary>
    public void RecordBattle(string allianceId,string opponentId,string warId,bool won,uint battleHash,int clanPrestige,IReadOnlyList<JointWarPlayerResult> playerResults,DateTimeOffset now)
    {
        int prestige=Math.Max(0,clanPrestige);
        AddScore(_clanScores,allianceId,prestige);
        for(int index=0;index<playerResults.Count;index++)AddScore(_playerScores,playerResults[index].PlayerId,playerResults[index].Prestige);
        _battleJournal.Add(new AllianceBattleJournalEntry(_nextSequence++,SeasonId,allianceId,opponentId,warId,won,battleHash,prestige,now));
    }
    /// <summary>
    /// Every listed alliance gets a row, with score 0 if it has none recorded. Rows sort by score
    /// descending, and ties sort by ordinal id.
    /// </summary>
    public AllianceSeasonStanding[] GetClanLeaderboard(IReadOnlyList<AllianceRecord> alliances)
    {
        var rows=new List<AllianceSeasonStanding>(alliances.Count);
        for(int index=0;index<alliances.Count;index++){_clanScores.TryGetValue(alliances[index].Id,out int score);rows.Add(new AllianceSeasonStanding(alliances[index].Id,alliances[index].DisplayName,score,1));}
        rows.Sort((left,right)=>right.Score==left.Score?string.CompareOrdinal(left.Id,right.Id):right.Score.CompareTo(left.Score));
        return Rank(rows);
    }
    /// <summary>
    /// Only current members are ranked; scores of players who have left stay in the ledger but are
    /// not shown.
    /// </summary>
    public AllianceSeasonStanding[] GetPlayerLeaderboard(AllianceRecord alliance)
    {
        var rows=new List<AllianceSeasonStanding>(alliance.Members.Count);
        for(int index=0;index<alliance.Members.Count;index++){var member=alliance.Members[index];_playerScores.TryGetValue(member.PlayerId,out int score);rows.Add(new AllianceSeasonStanding(member.PlayerId,member.DisplayName,score,1));}
        rows.Sort((left,right)=>right.Score==left.Score?string.CompareOrdinal(left.Id,right.Id):right.Score.CompareTo(left.Score));
        return Rank(rows);
    }
    /// <summary>
    /// Tiers are rank 1, ranks 2 to 3, ranks 4 to 10, and everything else; a rank of 0 or less
    /// falls in the first tier.
    /// </summary>
    public static string GetInGameReward(int rank)=>rank switch{<=1=>"Титул «Хранитель сезона» + 120 стали",<=3=>"Золотой герб + 60 стали",<=10=>"Серебряный герб + 30 стали",_=>"Знак участника"};
    /// <summary>
    /// Year times 100 plus month gives one id per calendar month, and ids increase over time.
    /// </summary>
    public static int GetSeasonId(DateTimeOffset now)=>checked(now.Year*100+now.Month);
    /// <summary>
    /// The month start is built from now's own year and month fields with a zero offset. The season
    /// therefore ends at midnight UTC on the first day of the next month.
    /// </summary>
    private static DateTimeOffset GetSeasonEnd(DateTimeOffset now){var start=new DateTimeOffset(now.Year,now.Month,1,0,0,0,TimeSpan.Zero);return start.AddMonths(1);}
    /// <summary>
    /// Negative additions count as 0, and the checked sum throws on overflow instead of wrapping.
    /// </summary>
    private static void AddScore(Dictionary<string,int> scores,string id,int score){scores.TryGetValue(id,out int previous);scores[id]=checked(previous+Math.Max(0,score));}
    /// <summary>
    /// Ranks follow sorted position, so tied scores still get distinct consecutive ranks.
    /// </summary>
    private static AllianceSeasonStanding[] Rank(List<AllianceSeasonStanding> rows)
    {
        var ranked=new AllianceSeasonStanding[rows.Count];
        for(int index=0;index<rows.Count;index++)ranked[index]=new AllianceSeasonStanding(rows[index].Id,rows[index].DisplayName,rows[index].Score,index+1);
        return ranked;
    }
}

/// <summary>
/// Per-alliance daily war counts, keyed by alliance id and UTC date, plus defeat shields keyed by
/// alliance id, both held in memory.
/// </summary>
public sealed class AllianceWarPolicy
{
    private readonly Dictionary<string,int> _dailyWarCounts=new(StringComparer.Ordinal);
    private readonly Dictionary<string,DateTimeOffset> _defeatShields=new(StringComparer.Ordinal);
    public TimeSpan DefeatShieldDuration{get;set;}=TimeSpan.FromHours(12);
    /// <summary>
    /// Checks run in order: the actor's directory rights and alliance lookup, not attacking its own
    /// alliance, the power band, the daily limit, the target's shield, and finally the season
    /// opponent limit. The first failure stops the chain and sets rejectReason.
    /// </summary>
    public bool CanDeclare(AllianceDirectoryService directory,AllianceSeasonLedger season,string actorPlayerId,string targetAllianceId,int attackerPower,int targetPower,DateTimeOffset now,out string rejectReason)
    {
        if(!directory.CanInviteOrDeclareWar(actorPlayerId,out rejectReason) || !directory.TryGetForPlayer(actorPlayerId,out AllianceRecord attacker))return false;
        if(string.Equals(attacker.Id,targetAllianceId,StringComparison.Ordinal)){rejectReason="cannot-attack-own-alliance";return false;}
        if(!AllianceJointWarResolver.IsClanPowerMatched(attackerPower,targetPower,out rejectReason))return false;
        string dayKey=attacker.Id+":"+now.UtcDateTime.ToString("yyyyMMdd",CultureInfo.InvariantCulture);
        // The counter advances only in RecordResolution, so declarations that were approved but
        // never resolved do not count toward the daily limit.
        _dailyWarCounts.TryGetValue(dayKey,out int attempts);
        const int limit=AllianceApi.MaxWarsPerDay;
        if(attempts>=limit){rejectReason=string.Format("daily-war-limit:{0}/{1}",attempts,limit);return false;}
        // The shield blocks only while its end time is later than now.
        if(_defeatShields.TryGetValue(targetAllianceId,out DateTimeOffset shield) && shield>now){rejectReason="target-defeat-shield-until:"+shield.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);return false;}
        return season.CanFightOpponent(attacker.Id,targetAllianceId,out rejectReason);
    }
    public void RecordResolution(string attackerAllianceId,string defenderAllianceId,bool attackerWon,DateTimeOffset now)
    {
        string dayKey=attackerAllianceId+":"+now.UtcDateTime.ToString("yyyyMMdd",CultureInfo.InvariantCulture);
        _dailyWarCounts.TryGetValue(dayKey,out int count);_dailyWarCounts[dayKey]=checked(count+1);
        // The loser is shielded: the defender if the attacker won, otherwise the attacker. A new
        // shield overwrites any earlier one.
        if(attackerWon)_defeatShields[defenderAllianceId]=now.Add(DefeatShieldDuration);else _defeatShields[attackerAllianceId]=now.Add(DefeatShieldDuration);
    }
}
