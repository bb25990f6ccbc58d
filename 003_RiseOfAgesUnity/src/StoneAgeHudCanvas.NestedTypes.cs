/*
 * Holds the nested data types, fixed lookup tables, colour palette and per-instance state fields
 * that the rest of the StoneAgeHudCanvas partial class shares. TutorialDatabase and TutorialStep
 * are plain serializable records for tutorial data. HudAlarm is an immutable value that points
 * either at a building id or at a map tile. The remaining fields start at sentinel values, such as
 * -1 or -999, so that they mark nothing as yet recorded.
 */
using System;
using System.Text;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        [Serializable]
        private sealed class TutorialDatabase
        {
            /// <summary>
            /// Starts as an empty array rather than null, so code that reads it before any data is
            /// assigned sees zero steps.
            /// </summary>
            public TutorialStep[] steps = Array.Empty<TutorialStep>();
        }

        [Serializable]
        private sealed class TutorialStep
        {
            /// <summary>
            /// Each text field defaults to an empty string, not null, so a step whose data omits a
            /// field still yields usable strings.
            /// </summary>
            public string id = string.Empty;
            public string instruction = string.Empty;
            public string stuckHint = string.Empty;
            public string condition = string.Empty;
            public string target = string.Empty;
            /// <summary>
            /// Defaults to 45 ticks; any serialized value for this field replaces it.
            /// </summary>
            public int stuckAfterTicks = 45;
        }

        /// <summary>
        /// An alarm targets either a building or a tile. HasTargetTile, not BuildingId, tells the
        /// two forms apart, because the tile form stores a BuildingId of 0.
        /// </summary>
        private readonly struct HudAlarm
        {
            /// <summary>
            /// Building form: TargetTile is left at default(Int2) and HasTargetTile is false.
            /// </summary>
            public HudAlarm(string title, string detail, int buildingId, Color color)
                : this(title, detail, buildingId, default(Int2), false, color)
            {
            }

            /// <summary>
            /// Tile form: BuildingId is fixed at 0 and HasTargetTile is true.
            /// </summary>
            public HudAlarm(string title, string detail, Int2 targetTile, Color color)
                : this(title, detail, 0, targetTile, true, color)
            {
            }

            /// <summary>
            /// Both public constructors chain here, so this is the only place the get-only
            /// properties are assigned.
            /// </summary>
            private HudAlarm(string title, string detail, int buildingId, Int2 targetTile, bool hasTargetTile, Color color)
            {
                Title = title;
                Detail = detail;
                BuildingId = buildingId;
                TargetTile = targetTile;
                HasTargetTile = hasTargetTile;
                Color = color;
            }

            public string Title { get; }

            public string Detail { get; }

            public int BuildingId { get; }

            public Int2 TargetTile { get; }

            public bool HasTargetTile { get; }

            public Color Color { get; }
        }

        /// <summary>
        /// Contains every entry of InventoryResources except Water, Honey, Furs, Gold and Salt.
        /// </summary>
        private static readonly ResourceId[] KeyResources =
        {
            ResourceId.Wood, ResourceId.Stone,
            ResourceId.Berries, ResourceId.Meat, ResourceId.Fish,
            ResourceId.Grain, ResourceId.Clothing, ResourceId.Leather, ResourceId.Tools, ResourceId.Rope, ResourceId.Bricks, ResourceId.Bronze, ResourceId.Pottery, ResourceId.Pitch,
            ResourceId.Iron, ResourceId.Steel, ResourceId.Concrete, ResourceId.Glass, ResourceId.Coal, ResourceId.Oil, ResourceId.Gasoline, ResourceId.Electronics,
            ResourceId.Fuel, ResourceId.Chemicals, ResourceId.Aluminium, ResourceId.Components, ResourceId.Copper, ResourceId.Wire, ResourceId.Weapons
        };
        private static readonly ResourceId[] InventoryResources =
        {
            ResourceId.Water, ResourceId.Berries, ResourceId.Meat, ResourceId.Fish, ResourceId.Honey, ResourceId.Furs, ResourceId.Wood, ResourceId.Stone,
            ResourceId.Grain, ResourceId.Clothing, ResourceId.Leather, ResourceId.Tools, ResourceId.Rope, ResourceId.Bricks, ResourceId.Bronze, ResourceId.Pottery, ResourceId.Pitch,
            ResourceId.Iron, ResourceId.Gold, ResourceId.Salt, ResourceId.Steel, ResourceId.Concrete, ResourceId.Glass, ResourceId.Coal, ResourceId.Oil, ResourceId.Gasoline, ResourceId.Electronics,
            ResourceId.Fuel, ResourceId.Chemicals, ResourceId.Aluminium, ResourceId.Components, ResourceId.Copper, ResourceId.Wire, ResourceId.Weapons
        };
        private static readonly BuildingKind[] BuildMenuBuildings =
        {
            BuildingKind.House, BuildingKind.Storage, BuildingKind.Bridge, BuildingKind.Warehouse, BuildingKind.Tavern, BuildingKind.Bunker,
            BuildingKind.Mill, BuildingKind.Bakery, BuildingKind.Campfire, BuildingKind.Granary, BuildingKind.Campsite, BuildingKind.HuntingLodge, BuildingKind.Farm, BuildingKind.FishingNet, BuildingKind.TrappingLodge,
            BuildingKind.Loom, BuildingKind.LeatherShop, BuildingKind.School, BuildingKind.Hospital, BuildingKind.ClothingShop, BuildingKind.HideoutOffice, BuildingKind.Blacksmith, BuildingKind.Shipyard, BuildingKind.Marketplace,
            BuildingKind.Quarry, BuildingKind.LogCamp, BuildingKind.Kiln, BuildingKind.Sawmill, BuildingKind.BeeCreek, BuildingKind.BerryPatch, BuildingKind.Stable, BuildingKind.DeerPasture, BuildingKind.Gather, BuildingKind.Fish, BuildingKind.Craft, BuildingKind.HutHouse, BuildingKind.Digsite,
            BuildingKind.CoalPit, BuildingKind.OilDerrick,
            // The kinds the era balance unlocks that the names above do not cover.
            BuildingKind.Well, BuildingKind.FirewatchPost, BuildingKind.Toolmaker, BuildingKind.Barracks, BuildingKind.Wall, BuildingKind.WatchTower, BuildingKind.HeroBase,
            BuildingKind.CopperMine, BuildingKind.TinMine, BuildingKind.BronzeSmelter, BuildingKind.ClayPit, BuildingKind.PotteryWorkshop, BuildingKind.IronMine, BuildingKind.SteelForge, BuildingKind.FlaxField,
            BuildingKind.PartsWorkshop, BuildingKind.MachineFactory, BuildingKind.ApplianceWorkshop, BuildingKind.Refinery, BuildingKind.PowerPlant, BuildingKind.ElectronicsFactory,
            BuildingKind.SiliconMine, BuildingKind.ChipFab, BuildingKind.DataCenter, BuildingKind.AiCore, BuildingKind.Spaceport
        };
        /// <summary>
        /// The first id, "clubman", matches the default value of _selectedUnitId.
        /// </summary>
        private static readonly string[] UnitIds = { "clubman", "slinger", "spearman", "archer", "bronze_spearman", "bronze_swordsman", "steel_spearman", "steel_swordsman", "rifleman", "steam_guard", "motor_rifle", "armored_car", "drone_guard" };
        /// <summary>
        /// Lists each BuildCategory value once, in declaration order. The Houses alias is absent
        /// because it equals Housing.
        /// </summary>
        private static readonly BuildCategory[] BuildCategories =
        {
            BuildCategory.Housing, BuildCategory.Food, BuildCategory.Industry, BuildCategory.Civic, BuildCategory.Logistics, BuildCategory.Military
        };
        /// <summary>
        /// The panel and button colours have alpha just below 1, so they are very slightly
        /// see-through. The text and status colours are fully opaque.
        /// </summary>
        private static readonly Color PanelColor = new Color(0.045f, 0.055f, 0.064f, 0.985f);
        private static readonly Color PanelSoftColor = new Color(0.072f, 0.088f, 0.096f, 0.975f);
        private static readonly Color CardPanelColor = new Color(0.034f, 0.041f, 0.047f, 0.995f);
        private static readonly Color ButtonColor = new Color(0.135f, 0.175f, 0.195f, 0.985f);
        private static readonly Color ButtonActiveColor = new Color(0.16f, 0.4f, 0.36f, 0.995f);
        private static readonly Color ButtonNewColor = new Color(0.62f, 0.4f, 0.14f, 0.995f);
        private static readonly Color ButtonDisabledColor = new Color(0.12f, 0.13f, 0.135f, 0.94f);
        private static readonly Color TextColor = new Color(0.94f, 0.93f, 0.86f, 1f);
        private static readonly Color MutedTextColor = new Color(0.67f, 0.7f, 0.68f, 1f);
        private static readonly Color AccentColor = new Color(0.42f, 0.82f, 0.7f, 1f);
        private static readonly Color WarningColor = new Color(1f, 0.78f, 0.34f, 1f);
        private static readonly Color DangerColor = new Color(1f, 0.38f, 0.28f, 1f);
        private static readonly Color TutorialPulseColor = new Color(0.96f, 0.76f, 0.26f, 1f);
        private static readonly Color HeroCommonColor = new Color(0.36f, 0.42f, 0.43f, 0.96f);
        private static readonly Color HeroUncommonColor = new Color(0.18f, 0.36f, 0.25f, 0.96f);
        private static readonly Color HeroRareColor = new Color(0.34f, 0.24f, 0.48f, 0.96f);

        /// <summary>
        /// Starts with room for 512 characters and grows if more is appended.
        /// </summary>
        private readonly System.Text.StringBuilder _builder = new System.Text.StringBuilder(512);
        /// <summary>
        /// Starts on UnitIds[0].
        /// </summary>
        private string _selectedUnitId = "clubman";
        /// <summary>
        /// These "last" fields start at -1, which records that no value has been stored yet.
        /// </summary>
        private int _lastBuildMenuMask = -1;
        private int _lastNewBuildMask = -1;
        /// <summary>
        /// Casting -1 gives a value outside the defined members (Housing is 0 through Military at
        /// 5), so it never equals a real category.
        /// </summary>
        private BuildCategory _lastBuiltCategory = (BuildCategory)(-1);
        private int _lastSelectedBuildingId = -1;
        private int _lastSelectedHeroCampId = -1;
        private int _lastCardAppliedCommands = -1;
        private int _lastCardRejectedCommands = -1;
        private int _lastCardTick = -1;
        private int _lastTutorialStepIndex = -1;
        private int _lastTutorialBuildRefreshIndex = -1;
        /// <summary>
        /// These fields start at -999, a different sentinel from the -1 used above.
        /// </summary>
        private int _lastNpcCameraTick = -999;
        private int _lastHeroMoveTick = -999;
        /// <summary>
        /// A zoom of 1 and zero pan are the starting view of the earth map.
        /// </summary>
        private float _earthMapZoom = 1f;
        private Vector2 _earthMapPan = Vector2.zero;
        /// <summary>
        /// The selection and filter strings start empty, not null.
        /// </summary>
        private string _selectedEarthSquareId = string.Empty;
        private string _selectedEarthCountryId = string.Empty;
        private string _worldMapNodeFilter = string.Empty;

        private enum BuildCategory
        {
            Housing,
            Food,
            Industry,
            Civic,
            Logistics,
            Military,
            /// <summary>
            /// An alias with the same underlying value as Housing (0), so the two names compare
            /// equal.
            /// </summary>
            Houses = Housing
        }

        /// <summary>
        /// None is 0, so a field of this type that has not been assigned reads as None.
        /// </summary>
        private enum PlacementMode
        {
            None,
            Building,
            Road
        }

        private enum EarthMapLayer
        {
            Ownership,
            Economy,
            War
        }
    }
}
