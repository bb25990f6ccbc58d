/*
 * A hero's trip out into the world: its stages, and an immutable snapshot of one mission with its
 * ticks, outcome and reward, where null target and item ids become empty strings.
 */
namespace RiseOfAges.SimCore;

/// <summary>
/// Only five stages exist; TravelingToTarget, Scouting and Completed are aliases, so Completed is 3
/// like Complete and unlike Recalled (4).
/// </summary>
public enum WorldHeroMissionStage
{
    TravelingOut = 0,
    Exploring = 1,
    Returning = 2,
    Complete = 3,
    Recalled = 4,
    TravelingToTarget = TravelingOut,
    Scouting = Exploring,
    Completed = Complete
}

public sealed class SimWorldHeroMissionSnapshot
{
    public SimWorldHeroMissionSnapshot(
        int id,
        int heroId,
        string targetId,
        bool targetIsPoi,
        int startTick,
        int arrivalTick,
        int returnTick,
        WorldHeroMissionStage stage,
        bool success,
        int lootCoins,
        ResourceId rewardResource,
        int rewardAmount,
        string rewardItemId,
        int experience)
    {
        Id = id;
        HeroId = heroId;
        TargetId = targetId ?? string.Empty;
        TargetIsPoi = targetIsPoi;
        StartTick = startTick;
        ArrivalTick = arrivalTick;
        ReturnTick = returnTick;
        Stage = stage;
        Success = success;
        LootCoins = lootCoins;
        RewardResource = rewardResource;
        RewardAmount = rewardAmount;
        RewardItemId = rewardItemId ?? string.Empty;
        Experience = experience;
    }

    public int Id { get; }
    public int HeroId { get; }
    public string TargetId { get; }
    /// <summary>
    /// The only field saying what sort of place TargetId names; the id string itself does not.
    /// </summary>
    public bool TargetIsPoi { get; }
    public int StartTick { get; }
    public int ArrivalTick { get; }
    public int ReturnTick { get; }
    public WorldHeroMissionStage Stage { get; }
    public bool Success { get; }
    public int LootCoins { get; }
    public ResourceId RewardResource { get; }
    public int RewardAmount { get; }
    public string RewardItemId { get; }
    public int Experience { get; }
}
