/*
 * Enumerations that name the actor poses, map materials, eras, asset statuses and prefab slots
 * shared between game code and art assets; they hold no logic.
 */
namespace RiseOfAges.Unity
{
    /// <summary>
    /// Idle is 0, so it is the pose an unset ViewActorPose field holds.
    /// </summary>
    public enum ViewActorPose
    {
        Idle,
        Walk,
        Carry,
        Farm,
        Chop,
        Mine,
        Hammer,
        Cook,
        Trade,
        Tech,
        HeroAttack,
        HeroAbility,
        HeroVictory,
        UnitMarch,
        UnitAttack,
        UnitDeath
    }

    public enum MapMaterialSlot
    {
        Ground,
        GroundPatch,
        Road,
        RoadPatch,
        Field,
        Water,
        WaterHighlight
    }

    /// <summary>
    /// Numbering starts at 1, so StoneAge is 1 and Future is 12; the default value 0 of an EraId
    /// field matches no named era.
    /// </summary>
    public enum EraId
    {
        StoneAge = 1,
        BronzeAge,
        IronAge,
        Classical,
        Medieval,
        Renaissance,
        Enlightenment,
        Industrial,
        Modern,
        Atomic,
        Information,
        Future
    }

    /// <summary>
    /// Placeholder is 0 and so is the value an unset ArtAssetStatus field holds.
    /// </summary>
    public enum ArtAssetStatus
    {
        Placeholder,
        Candidate,
        Final
    }

    /// <summary>
    /// Slot numbers follow declaration order from Worker at 0 to Frame at 44, so inserting a member
    /// anywhere but after Frame renumbers every later slot.
    /// </summary>
    public enum GeneralPrefabSlot
    {
        Worker,
        Tree,
        Rock,
        WheatCargo,
        FlourCargo,
        BreadCargo,
        TreeVariantA,
        TreeVariantB,
        TreeVariantC,
        WaterTile,
        RiverBankRock,
        GrassDetailA,
        GrassDetailB,
        FlowerDetail,
        Stump,
        Mushroom,
        Bridge,
        CliffEdge,
        RoadPebble,
        FieldDetail,
        DecorFence,
        DecorCrate,
        RockVariantA,
        RockVariantB,
        RiverBankRockVariantA,
        RiverBankRockVariantB,
        CliffEdgeVariantA,
        CliffEdgeVariantB,
        CliffEdgeVariantC,
        CliffEdgeVariantD,
        CliffEdgeVariantE,
        CliffEdgeVariantF,
        CliffEdgeVariantG,
        CliffEdgeVariantH,
        CliffEdgeVariantI,
        CliffRockWallA,
        CliffRockWallB,
        GrassDetailC,
        BushDetail,
        FallenTree,
        DecorHay,
        DecorCart,
        DecorLamp,
        DecorCampfire,
        Frame,
        // Other names of the slots above; they come last so no slot is numbered from an alias.
        WorkerPawn = Worker,
        Grass = GrassDetailA,
        Stone = Rock
    }
}
