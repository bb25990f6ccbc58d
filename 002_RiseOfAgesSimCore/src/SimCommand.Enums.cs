#pragma warning disable CA1711
namespace RiseOfAges.SimCore;

/// <summary>
/// The numbers identify each command, so existing values must stay fixed and new commands take the
/// next free number.
/// </summary>
public enum SimCommandKind
{
    PlaceBuilding = 0,
    UpgradeBuilding = 1,
    DemolishBuilding = 2,
    SetTaxRate = 3,
    AdvanceEra = 4,
    TrainUnit = 5,
    PlaceRoad = 6,
    CreateTradeRoute = 7,
    CancelTradeRoute = 8,
    SetBuildingPriority = 9,
    LaunchExpedition = 10,
    AssignCaravanEscort = 11,
    MoveHero = 12,
    EquipHeroItem = 13,
    UnequipHeroItem = 14,
    SetHeroStation = 15,
    ReviveHero = 16,
    ClearHeroCamp = 17,
    PossessCitizen = 18,
    PossessHero = 19,
    ReleasePossession = 20,
    MoveControlled = 21,
    ControlledPickup = 22,
    ControlledDeliver = 23,
    ControlledConsume = 24,
    ControlledWorkShift = 25,
    CraftHeroItem = 26,
    LearnHeroAbility = 27,
    UseHeroAbility = 28,
    ExploreHeroCamp = 29,
    BuildWorldRoute = 30,
    SetWorldDiplomacy = 31,
    SendHeroToWorld = 32,
    RecallHeroFromWorld = 33,
    ActivateSocialCore = 34,
    // Alliance aid
    SendAidTroops = 35,
    // Data-bought empire transformation
    BuyCyberUpgrade = 36,
    // Alliance Bank
    AllianceMembershipSync = 37,
    AllianceMemberSync = 38,
    AllianceTradeResult = 39,
    AllianceAidResult = 40,
    AllianceWarContribution = 41,
    // Joint war merge
    JointWarResult = 42,
    // Alliance seasons
    AllianceSeasonSync = 43,
    // Vassalage high-stakes opt-in flag
    SetHighStakesOptIn = 44,
    // Capture war result mirror (vassal push)
    CaptureWarResult = 45,
    // Tribute, rebellion, ransom result mirrors
    TributeResult = 46,
    RebellionResult = 47,
    RansomFreedom = 48,
    // Capital migration result mirror
    CapitalMigrationResult = 49,
    // Land ownership and daily report sync
    LandOwnershipSync = 50,
    // Citizenship registration and status sync
    CitizenshipSync = 51,
    // Country economy sync
    CountryEconomySync = 52,
    // Vote result mirror
    VoteSync = 53,
    // Tax, sanction, and territory war result mirrors
    TaxSync = 54,
    SanctionSync = 55,
    TerritoryWarResult = 56
}

public enum TradeDirection
{
    Import = 0,
    Export = 1
}

public enum SimAidMissionKind
{
    AllyDefendsPlayer = 0,
    PlayerDefendsNeighbor = 1,
    Food = AllyDefendsPlayer
}

public enum SimAidMissionStage
{
    TravelingOut = 0,
    ReadyForBattle = 1,
    Returning = 2,
    Complete = 3,
    AtNeighbor = ReadyForBattle
}
