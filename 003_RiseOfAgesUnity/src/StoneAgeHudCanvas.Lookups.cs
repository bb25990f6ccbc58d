/*
 * Static and instance helpers for the HUD turn simulation state into display text and choose
 * targets for directly controlled units. Hero items are looked up by id, or matched in the hero
 * inventory by substrings of their ids, to get stats and labels. Building, citizen, camp and trade
 * lookups scan the `SimWorld` lists in order and use id 0 or null for "not found", which
 * `FindBuilding` turns back into null. Fixed-point values are read as a raw count of thousandths.
 * The build menu tracks unlocks with one bit per `BuildingKind` in two instance masks that
 * `UpdateUnlockedBuildingHighlights` keeps in step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Font = UnityEngine.Font;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;
using RectTransform = UnityEngine.RectTransform;
using Button = UnityEngine.UI.Button;
using RawImage = UnityEngine.UI.RawImage;
using TextAnchor = UnityEngine.TextAnchor;
using FontStyle = UnityEngine.FontStyle;
using Random = UnityEngine.Random;

namespace RiseOfAges.Unity
{
    public sealed partial class StoneAgeHudCanvas : MonoBehaviour
    {
        /// <summary>
        /// Rarity tier for each known hero item id; an unknown id, including a null one, gets an
        /// empty string.
        /// </summary>
        private static string GetHeroItemRarity(string itemId)
        {
            switch (itemId)
            {
                case "bronze_blade":
                case "guard_mail":
                case "amber_seal":
                    return "uncommon";
                case "iron_sword":
                case "gear_halberd":
                case "iron_talisman":
                case "steam_plate":
                case "clockwork_seal":
                    return "rare";
                case "stone_axe":
                case "hide_vest":
                case "lucky_charm":
                    return "common";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Attack bonus per item id; items not listed, such as the armor pieces, give 0.
        /// </summary>
        private static int GetHeroItemAttack(string itemId)
        {
            switch (itemId)
            {
                case "stone_axe":
                    return 3;
                case "lucky_charm":
                    return 1;
                case "bronze_blade":
                    return 6;
                case "amber_seal":
                    return 2;
                case "iron_talisman":
                    return 3;
                case "iron_sword":
                    return 9;
                case "gear_halberd":
                    return 12;
                case "clockwork_seal":
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Defense bonus per item id; this table also gives defense to some weapons and to every
        /// accessory.
        /// </summary>
        private static int GetHeroItemDefense(string itemId)
        {
            switch (itemId)
            {
                case "hide_vest":
                    return 2;
                case "lucky_charm":
                    return 1;
                case "bronze_blade":
                    return 1;
                case "guard_mail":
                    return 4;
                case "amber_seal":
                    return 2;
                case "iron_talisman":
                    return 3;
                case "iron_sword":
                    return 2;
                case "gear_halberd":
                    return 3;
                case "steam_plate":
                    return 7;
                case "clockwork_seal":
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Health bonus per item id; weapons are not listed here, so they give 0.
        /// </summary>
        private static int GetHeroItemHealth(string itemId)
        {
            switch (itemId)
            {
                case "hide_vest":
                    return 4;
                case "lucky_charm":
                    return 2;
                case "guard_mail":
                    return 8;
                case "amber_seal":
                    return 4;
                case "iron_talisman":
                    return 6;
                case "steam_plate":
                    return 14;
                case "clockwork_seal":
                    return 8;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Builds a cost line from the recipe's input array, where the array index is the
        /// `ResourceId` value, e.g. Inputs {0, 2, 0, 5} gives "&lt;resource 1&gt; 2 &lt;resource
        /// 3&gt; 5".
        /// </summary>
        private static string FormatHeroRecipeCost(HeroRecipeDefinition recipe)
        {
            StringBuilder builder = new StringBuilder(64);
            for (int i = 0; i < recipe.Inputs.Length; i++)
            {
                // Zero or negative amounts are skipped, so only resources the recipe really uses
                // appear.
                int amount = recipe.Inputs[i];
                if (amount <= 0)
                {
                    continue;
                }

                // A separator goes in only before the second and later entries, so the text has no
                // leading space.
                if (builder.Length > 0)
                {
                    builder.Append(' ');
                }

                builder.Append(FormatResource((ResourceId)i));
                builder.Append(' ');
                builder.Append(amount);
            }

            // If no entry was written, because every input is 0 or the array is empty, a fixed "no
            // raw material" label is returned instead of an empty string.
            if (builder.Length == 0)
            {
                builder.Append("без сырья");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Short verb for what a possessed unit is doing; any kind not listed, including an idle
        /// state, gets the "waiting for a command" label.
        /// </summary>
        private static string FormatPossessionAction(PossessionActionKind action)
        {
            switch (action)
            {
                case PossessionActionKind.MoveToTile:
                    return "идет";
                case PossessionActionKind.CarryToBuilding:
                    return "несет груз";
                case PossessionActionKind.PerformNearbyWork:
                    return "работает";
                default:
                    return "ждет команды";
            }
        }

        /// <summary>
        /// Picks a building to take goods from and reports which resource via `resource`. Resources
        /// are tried in the order Stone, Planks, Wood, Tools, and for each one the first granary is
        /// checked before the first construction site.
        /// </summary>
        private static int FindControlledPickupSource(SimWorld world, out ResourceId resource)
        {
            ResourceId[] resources =
            {
                ResourceId.Stone,
                ResourceId.Planks,
                ResourceId.Wood,
                ResourceId.Tools
            };

            // Only the first building of each kind is looked at here; a missing kind gives id 0,
            // which `FindBuilding` turns into null, so that check is skipped.
            int granaryId = FindFirstBuildingId(world, BuildingKind.GranaryPost);
            int constructionSiteId = FindFirstBuildingId(world, BuildingKind.ConstructionSite);
            for (int resourceIndex = 0; resourceIndex < resources.Length; resourceIndex++)
            {
                resource = resources[resourceIndex];
                SimBuilding building = FindBuilding(world, granaryId);
                if (building != null && building.Get(resource) > 0)
                {
                    return building.Id;
                }

                building = FindBuilding(world, constructionSiteId);
                if (building != null && building.Get(resource) > 0)
                {
                    return building.Id;
                }
            }

            // Fallback: any building in list order, taking the first of the four resources it
            // holds. A building earlier in the list wins even if it only holds Tools.
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                SimBuilding candidate = world.Buildings[i];
                for (int resourceIndex = 0; resourceIndex < resources.Length; resourceIndex++)
                {
                    resource = resources[resourceIndex];
                    if (candidate.Get(resource) > 0)
                    {
                        return candidate.Id;
                    }
                }
            }

            // No stock anywhere: returns 0 with Stone so the out value is still set; callers must
            // check for 0.
            resource = ResourceId.Stone;
            return 0;
        }

        /// <summary>
        /// Picks where a carried resource should go. Wood, Tools and Coal go to the first
        /// storehouse, all others to the first granary, if it has free room and is not the building
        /// the goods came from.
        /// </summary>
        private static int FindControlledDeliverTarget(SimWorld world, ResourceId resource, int sourceBuildingId)
        {
            BuildingKind targetKind = resource == ResourceId.Wood || resource == ResourceId.Tools || resource == ResourceId.Coal
                ? BuildingKind.Storehouse
                : BuildingKind.GranaryPost;
            int preferredId = FindFirstBuildingId(world, targetKind);
            SimBuilding preferred = FindBuilding(world, preferredId);
            if (preferred != null && preferred.Id != sourceBuildingId && preferred.FreeStorageFor(resource) > 0)
            {
                return preferred.Id;
            }

            // Fallback: the first other building in list order with free room for that resource,
            // or 0 when there is none.
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                SimBuilding candidate = world.Buildings[i];
                if (candidate.Id != sourceBuildingId && candidate.FreeStorageFor(resource) > 0)
                {
                    return candidate.Id;
                }
            }

            return 0;
        }

        /// <summary>
        /// Finds a building a controlled unit can work at. The first building of each preferred
        /// kind is tried in this order, then every building in list order, and 0 is returned if
        /// none qualifies.
        /// </summary>
        private static int FindControlledWorkTarget(SimWorld world)
        {
            BuildingKind[] preferredKinds =
            {
                BuildingKind.GranaryPost,
                BuildingKind.Forge,
                BuildingKind.Gatherer,
                BuildingKind.Storehouse,
                BuildingKind.Hospital
            };

            for (int kindIndex = 0; kindIndex < preferredKinds.Length; kindIndex++)
            {
                // Only the first building of a kind is tried here; later ones of the same kind are
                // reached only by the full scan below.
                int preferredId = FindFirstBuildingId(world, preferredKinds[kindIndex]);
                SimBuilding preferred = FindBuilding(world, preferredId);
                if (IsControlledWorkTarget(world, preferred))
                {
                    return preferred.Id;
                }
            }

            for (int i = 0; i < world.Buildings.Count; i++)
            {
                SimBuilding candidate = world.Buildings[i];
                if (IsControlledWorkTarget(world, candidate))
                {
                    return candidate.Id;
                }
            }

            return 0;
        }

        /// <summary>
        /// A building qualifies if it has worker slots, is not burning or ruined, is connected to
        /// the road, and has fewer citizens assigned than slots. Null counts as not a target, and
        /// the checks are in this order so the citizen count, which scans all citizens, runs last.
        /// </summary>
        private static bool IsControlledWorkTarget(SimWorld world, SimBuilding building)
        {
            return building != null
                && building.WorkerSlots > 0
                && !building.IsBurning
                && !building.IsRuined
                && world.IsBuildingRoadConnected(building)
                && CountWorkers(world, building.Id) < building.WorkerSlots;
        }

        /// <summary>
        /// Returns the first inventory item whose id contains a weapon word, ignoring case, or an
        /// empty string. Inventory order decides which item is picked when several match.
        /// </summary>
        private static string FindHeroInventoryWeapon(SimWorld world)
        {
            for (int i = 0; i < world.HeroInventory.Count; i++)
            {
                string itemId = world.HeroInventory[i];
                if (itemId.IndexOf("axe", StringComparison.OrdinalIgnoreCase) >= 0
                    || itemId.IndexOf("blade", StringComparison.OrdinalIgnoreCase) >= 0
                    || itemId.IndexOf("sword", StringComparison.OrdinalIgnoreCase) >= 0
                    || itemId.IndexOf("halberd", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return itemId;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same scan for armor words, so "hide_vest", "guard_mail" and "steam_plate" match here.
        /// </summary>
        private static string FindHeroInventoryArmor(SimWorld world)
        {
            for (int i = 0; i < world.HeroInventory.Count; i++)
            {
                string itemId = world.HeroInventory[i];
                if (itemId.IndexOf("vest", StringComparison.OrdinalIgnoreCase) >= 0
                    || itemId.IndexOf("mail", StringComparison.OrdinalIgnoreCase) >= 0
                    || itemId.IndexOf("armor", StringComparison.OrdinalIgnoreCase) >= 0
                    || itemId.IndexOf("plate", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return itemId;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same scan for accessory words; "lucky_charm", the "_seal" items and "iron_talisman"
        /// match, and inventory order picks among them.
        /// </summary>
        private static string FindHeroInventoryAccessory(SimWorld world)
        {
            for (int i = 0; i < world.HeroInventory.Count; i++)
            {
                string itemId = world.HeroInventory[i];
                if (itemId.IndexOf("charm", StringComparison.OrdinalIgnoreCase) >= 0
                    || itemId.IndexOf("seal", StringComparison.OrdinalIgnoreCase) >= 0
                    || itemId.IndexOf("talisman", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return itemId;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// First hero in list order whose `IsFallen` is set, or null if none is.
        /// </summary>
        private static SimHero FindFallenHero(SimWorld world)
        {
            for (int i = 0; i < world.Heroes.Count; i++)
            {
                if (world.Heroes[i].IsFallen)
                {
                    return world.Heroes[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Russian display name for a hero item; an id not listed is shown as it is.
        /// </summary>
        private static string FormatHeroItem(string itemId)
        {
            switch (itemId)
            {
                case "stone_axe":
                    return "каменный топор";
                case "hide_vest":
                    return "кожаный жилет";
                case "bronze_blade":
                    return "бронзовый клинок";
                case "guard_mail":
                    return "стражеская броня";
                case "iron_sword":
                    return "железный меч";
                case "gear_halberd":
                    return "шестерённая алебарда";
                case "steam_plate":
                    return "паровая броня";
                case "lucky_charm":
                    return "оберег удачи";
                case "amber_seal":
                    return "янтарная печать";
                case "iron_talisman":
                    return "железный талисман";
                case "clockwork_seal":
                    return "часовая печать";
                default:
                    return itemId;
            }
        }

        /// <summary>
        /// Russian display name for a hero ability; an id not listed is shown as it is.
        /// </summary>
        private static string FormatHeroAbility(string abilityId)
        {
            switch (abilityId)
            {
                case "warrior_drill":
                    return "строевая выучка";
                case "shield_oath":
                    return "клятва щита";
                case "camp_breaker":
                    return "разгром лагеря";
                case "rally_guard":
                    return "сбор стражи";
                case "veteran_scout":
                    return "опытный разведчик";
                case "warding_banner":
                    return "обережный стяг";
                default:
                    return abilityId;
            }
        }

        /// <summary>
        /// Looks up a nation's display name by exact, case-sensitive id; if no entry matches, the
        /// id itself is shown.
        /// </summary>
        private static string FindNationName(SimTradeReadModel trade, string nationId)
        {
            for (int i = 0; i < trade.Nations.Length; i++)
            {
                if (string.Equals(trade.Nations[i].Id, nationId, StringComparison.Ordinal))
                {
                    return trade.Nations[i].DisplayName;
                }
            }

            return nationId;
        }

        /// <summary>
        /// Every value other than Import is labelled as export.
        /// </summary>
        private static string FormatTradeDirection(TradeDirection direction)
        {
            return direction == TradeDirection.Import ? "Импорт" : "Экспорт";
        }

        /// <summary>
        /// Russian label for a profession id. "unemployed" and an empty id share one label, and an
        /// id not listed is shown as it is.
        /// </summary>
        private static string FormatProfession(string professionId)
        {
            switch (professionId)
            {
                case "clerk":
                    return "писарь";
                case "carrier":
                    return "носильщик";
                case "gatherer":
                    return "собиратель";
                case "woodcutter":
                    return "лесоруб";
                case "stonecutter":
                    return "каменотес";
                case "miner":
                    return "шахтер";
                case "potter":
                    return "гончар";
                case "forger":
                    return "кузнец";
                case "farmer":
                    return "фермер";
                case "weaver":
                    return "ткач";
                case "miller":
                    return "мельник";
                case "baker":
                    return "пекарь";
                case "toolmaker":
                    return "инструментальщик";
                case "smelter":
                    return "плавильщик";
                case "trainer":
                    return "инструктор";
                case "vendor":
                    return "торговец";
                case "water_carrier":
                    return "водонос";
                case "watchman":
                    return "пожарный дозор";
                case "healer":
                    return "лекарь";
                case "retired":
                    return "старейшина";
                case "child":
                    return "ребенок";
                case "unemployed":
                case "":
                    return "без работы";
                default:
                    return professionId;
            }
        }

        /// <summary>
        /// Shows a fixed-point value with one decimal, reading Raw as thousandths and cutting off
        /// the rest rather than rounding, e.g. Raw -2345 gives "-2.3" and Raw 1999 gives "1.9".
        /// </summary>
        private static string FormatFix(Fix value)
        {
            long raw = value.Raw;
            // The sign is taken off first and added back as text, so that the division and
            // remainder below act on a non-negative number.
            string sign = raw < 0 ? "-" : string.Empty;
            raw = Math.Abs(raw);
            return string.Format("{0}{1}.{2}", sign, raw / 1000, (raw % 1000) / 100);
        }

        /// <summary>
        /// Adds "+" only for positive values; zero has no sign, and negative values keep the "-"
        /// from `FormatFix`.
        /// </summary>
        private static string FormatFixSigned(Fix value)
        {
            return value.Raw > 0 ? "+" + FormatFix(value) : FormatFix(value);
        }

        /// <summary>
        /// Like `FormatFixSigned` for integers: positive becomes "+5", zero "0", negative "-3".
        /// </summary>
        private static string FormatSignedInt(int value)
        {
            return value > 0 ? "+" + value : value.ToString();
        }

        /// <summary>
        /// How long a stock lasts at its net change per minute. Zero or growth shows infinity;
        /// otherwise it is stored divided by the loss, rounded down, e.g. 30 stored at -7 per
        /// minute gives "4 мин".
        /// </summary>
        private static string FormatLasts(int stored, int netPerMinute)
        {
            if (netPerMinute >= 0)
            {
                return "∞";
            }

            // `Math.Max` keeps the divisor at least 1. When the whole minutes come out as 0, e.g.
            // 3 stored at -7, the "<1 мин" label is shown instead.
            int minutes = stored / Math.Max(1, -netPerMinute);
            return minutes <= 0 ? "<1 мин" : minutes + " мин";
        }

        /// <summary>
        /// Joins positive amounts as "name amount" pairs separated by ", ". The caller's `empty`
        /// text is returned for a null or empty array, and also when every amount is zero or
        /// negative.
        /// </summary>
        private static string FormatResourceAmounts(SimResourceAmount[] amounts, string empty)
        {
            if (amounts == null || amounts.Length == 0)
            {
                return empty;
            }

            StringBuilder builder = new StringBuilder(96);
            for (int i = 0; i < amounts.Length; i++)
            {
                if (amounts[i].Amount <= 0)
                {
                    continue;
                }

                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }

                builder.Append(FormatResource(amounts[i].Resource));
                builder.Append(' ');
                builder.Append(amounts[i].Amount);
            }

            return builder.Length == 0 ? empty : builder.ToString();
        }

        /// <summary>
        /// Amount of the first stock entry for the resource in the building's read model; 0 if the
        /// building has no entry.
        /// </summary>
        private static int GetStock(SimBuildingReadModel model, ResourceId resource)
        {
            for (int i = 0; i < model.Stocks.Length; i++)
            {
                if (model.Stocks[i].Resource == resource)
                {
                    return model.Stocks[i].Amount;
                }
            }

            return 0;
        }

        /// <summary>
        /// Turns Raw thousandths into a 0..1 fraction, clamped, so Raw 1500 gives 1 and negative
        /// values give 0.
        /// </summary>
        private static float GetFix01(Fix value)
        {
            return Mathf.Clamp01(value.Raw / 1000f);
        }

        /// <summary>
        /// Percentage of the clamped fraction, rounded, e.g. Raw 456 gives 0.456, shown as 46.
        /// </summary>
        private static int GetFixPercent(Fix value)
        {
            return Mathf.RoundToInt(GetFix01(value) * 100f);
        }

        /// <summary>
        /// Checks an L-shaped road path: first along row from.Y from from.X to to.X, then along
        /// column to.X to to.Y. From (2,5) to (4,3) the tiles are (2,5), (3,5), (4,5), (4,4),
        /// (4,3).
        /// </summary>
        private static bool CanPlaceRoadPath(SimWorld world, Int2 from, Int2 to)
        {
            int stepX = from.X <= to.X ? 1 : -1;
            // The loop has no condition and ends by the equality check after each tile, so to.X
            // itself is checked and a one-tile path (from.X == to.X) still checks that tile.
            for (int x = from.X; ; x += stepX)
            {
                Int2 tile = new Int2(x, from.Y);
                if (!CanUseRoadPathTile(world, tile, from, to))
                {
                    return false;
                }

                if (x == to.X)
                {
                    break;
                }
            }

            // A straight horizontal path is complete after the first leg.
            if (from.Y == to.Y)
            {
                return true;
            }

            int stepY = from.Y <= to.Y ? 1 : -1;
            // Starts one step past from.Y because the corner tile (to.X, from.Y) was already
            // checked in the first leg.
            for (int y = from.Y + stepY; ; y += stepY)
            {
                Int2 tile = new Int2(to.X, y);
                if (!CanUseRoadPathTile(world, tile, from, to))
                {
                    return false;
                }

                if (y == to.Y)
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// A trade artery tile is allowed only as the start or end of the path, so a road can touch
        /// an artery but not run along it. Other tiles must be placeable or already hold a road.
        /// </summary>
        private static bool CanUseRoadPathTile(SimWorld world, Int2 tile, Int2 from, Int2 to)
        {
            if (world.IsTradeArteryTile(tile))
            {
                return tile.Equals(from) || tile.Equals(to);
            }

            return world.CanPlaceRoad(tile) || HasRoadTile(world, tile);
        }

        /// <summary>
        /// Linear search of the world's road tile list, comparing coordinates.
        /// </summary>
        private static bool HasRoadTile(SimWorld world, Int2 tile)
        {
            IReadOnlyList<Int2> roads = world.RoadTiles;
            for (int i = 0; i < roads.Count; i++)
            {
                if (roads[i].X == tile.X && roads[i].Y == tile.Y)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Position of the building with the given id; an id that is not found gives (0,0), which
        /// looks the same as a real building at the origin.
        /// </summary>
        private static Int2 FindBuildingPosition(SimWorld world, int buildingId)
        {
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                if (world.Buildings[i].Id == buildingId)
                {
                    return world.Buildings[i].Position;
                }
            }

            return new Int2(0, 0);
        }

        /// <summary>
        /// Picks the artery tile with the lowest score |Y|*100 + |X|, so a smaller |Y| wins first
        /// and |X| breaks ties while |X| is under 100. For example (50,0) scores 50 and beats
        /// (3,1), which scores 103. Among equal scores the earliest tile is kept.
        /// </summary>
        private static Int2 FindNearestTradeArteryTile(SimWorld world)
        {
            IReadOnlyList<Int2> arteries = world.TradeArteryTiles;
            if (arteries.Count == 0)
            {
                // With no artery tiles a fixed fallback tile is returned.
                return new Int2(28, 0);
            }

            Int2 nearest = arteries[0];
            int nearestScore = Math.Abs(nearest.Y) * 100 + Math.Abs(nearest.X);
            for (int i = 1; i < arteries.Count; i++)
            {
                int score = Math.Abs(arteries[i].Y) * 100 + Math.Abs(arteries[i].X);
                if (score < nearestScore)
                {
                    nearest = arteries[i];
                    nearestScore = score;
                }
            }

            return nearest;
        }

        private static Color TutorialTargetColor()
        {
            return TutorialPulseColor;
        }

        /// <summary>
        /// Stores the message with an expiry measured in unscaled time, so it still runs out while
        /// `Time.timeScale` is 0. A new call replaces any message already showing.
        /// </summary>
        private void SetTransientMessage(string message, float durationSeconds)
        {
            _transientMessage = message;
            _transientMessageUntil = Time.unscaledTime + durationSeconds;
        }

        /// <summary>
        /// Updates the "newly unlocked" build highlights from the world's current unlock set. The
        /// first call only records what is already unlocked, so buildings available at load are not
        /// highlighted.
        /// </summary>
        private void UpdateUnlockedBuildingHighlights(SimWorld world)
        {
            int currentMask = BuildUnlockedMask(world);
            if (!_unlockTrackerInitialized)
            {
                _knownUnlockedBuildMask = currentMask;
                _newUnlockedBuildMask = 0;
                _unlockTrackerInitialized = true;
                return;
            }

            // Bits set now but not in the last known mask, e.g. known 0110 and current 1110 give
            // 1000, are added to the highlight mask. Bits already there stay until something
            // clears them.
            int newlyUnlocked = currentMask & ~_knownUnlockedBuildMask;
            if (newlyUnlocked != 0)
            {
                _newUnlockedBuildMask |= newlyUnlocked;
            }

            _knownUnlockedBuildMask = currentMask;
            // Drops highlights for any kind that is no longer unlocked, so the new mask always
            // stays a subset of the current one.
            _newUnlockedBuildMask &= currentMask;
        }

        /// <summary>
        /// If the selected build tab has nothing unlocked, switches to the first category in
        /// `BuildCategories` order that has something. If none has, the selection stays as it was.
        /// </summary>
        private void EnsureSelectedBuildCategoryVisible(SimWorld world)
        {
            if (CountUnlockedInCategory(world, _selectedBuildCategory) > 0)
            {
                return;
            }

            for (int i = 0; i < BuildCategories.Length; i++)
            {
                if (CountUnlockedInCategory(world, BuildCategories[i]) > 0)
                {
                    _selectedBuildCategory = BuildCategories[i];
                    return;
                }
            }
        }

        /// <summary>
        /// One bit per build-menu building that the world reports as unlocked, using
        /// `GetBuildMask`.
        /// </summary>
        private static int BuildUnlockedMask(SimWorld world)
        {
            int mask = 0;
            for (int i = 0; i < BuildMenuBuildings.Length; i++)
            {
                BuildingKind kind = BuildMenuBuildings[i];
                if (world.IsBuildingUnlocked(kind))
                {
                    mask |= GetBuildMask(kind);
                }
            }

            return mask;
        }

        /// <summary>
        /// Counts the unlocked build-menu buildings in a category. Logistics always gets one extra,
        /// so its count is never below 1 and `EnsureSelectedBuildCategoryVisible` never treats it
        /// as empty.
        /// </summary>
        private static int CountUnlockedInCategory(SimWorld world, BuildCategory category)
        {
            int count = 0;
            for (int i = 0; i < BuildMenuBuildings.Length; i++)
            {
                BuildingKind kind = BuildMenuBuildings[i];
                if (world.IsBuildingUnlocked(kind) && GetBuildCategory(kind) == category)
                {
                    count++;
                }
            }

            if (category == BuildCategory.Logistics)
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// True if any build-menu building in the category still carries its "new" bit.
        /// </summary>
        private bool HasNewInCategory(BuildCategory category)
        {
            for (int i = 0; i < BuildMenuBuildings.Length; i++)
            {
                BuildingKind kind = BuildMenuBuildings[i];
                if (GetBuildCategory(kind) == category && IsNewlyUnlocked(kind))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the "new" bit for every build-menu building in the category, whether or not it
        /// was set.
        /// </summary>
        private void ClearNewInCategory(BuildCategory category)
        {
            for (int i = 0; i < BuildMenuBuildings.Length; i++)
            {
                BuildingKind kind = BuildMenuBuildings[i];
                if (GetBuildCategory(kind) == category)
                {
                    ClearNewForKind(kind);
                }
            }
        }

        private bool IsNewlyUnlocked(BuildingKind kind)
        {
            return (_newUnlockedBuildMask & GetBuildMask(kind)) != 0;
        }

        private void ClearNewForKind(BuildingKind kind)
        {
            _newUnlockedBuildMask &= ~GetBuildMask(kind);
        }

        /// <summary>
        /// One bit per kind value. C# uses only the low five bits of an int shift count, so kind
        /// values 32 and above land on the same bit as the value minus 32.
        /// </summary>
        private static int GetBuildMask(BuildingKind kind)
        {
            return 1 << (int)kind;
        }

        /// <summary>
        /// True if any queued command has this kind, checked on the command inside each queue
        /// entry.
        /// </summary>
        private static bool HasQueuedCommand(SimWorld world, SimCommandKind commandKind)
        {
            for (int i = 0; i < world.QueuedCommands.Count; i++)
            {
                if (world.QueuedCommands[i].Command.Kind == commandKind)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses `FindFirstBuildingId`, so it counts ruined buildings too, unlike `CountBuildings`;
        /// it relies on real ids being positive.
        /// </summary>
        private static bool HasBuilding(SimWorld world, BuildingKind kind)
        {
            return FindFirstBuildingId(world, kind) > 0;
        }

        /// <summary>
        /// Counts buildings of the kind that are not ruined; burning ones are still counted.
        /// </summary>
        private static int CountBuildings(SimWorld world, BuildingKind kind)
        {
            int count = 0;
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                if (world.Buildings[i].Kind == kind && !world.Buildings[i].IsRuined)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Sums free worker slots over all buildings from their read models. Overfilled buildings
        /// count as 0 rather than lowering the total, and buildings with no read model are skipped.
        /// </summary>
        private static int CountWorkerVacancies(SimWorld world)
        {
            int vacancies = 0;
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                SimBuildingReadModel model = world.GetBuildingReadModel(world.Buildings[i].Id);
                if (model != null && model.WorkerSlots > 0)
                {
                    vacancies += Mathf.Max(0, model.WorkerSlots - model.AssignedWorkers);
                }
            }

            return vacancies;
        }

        /// <summary>
        /// Id of the first building of the kind in list order, ruined or not, or 0 when there is
        /// none.
        /// </summary>
        private static int FindFirstBuildingId(SimWorld world, BuildingKind kind)
        {
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                if (world.Buildings[i].Kind == kind)
                {
                    return world.Buildings[i].Id;
                }
            }

            return 0;
        }

        /// <summary>
        /// Id 0 or below returns null at once, so the 0 that the `Find...Id` helpers return for
        /// "not found" can be passed straight in.
        /// </summary>
        private static SimBuilding FindBuilding(SimWorld world, int buildingId)
        {
            if (buildingId <= 0)
            {
                return null;
            }

            for (int i = 0; i < world.Buildings.Count; i++)
            {
                if (world.Buildings[i].Id == buildingId)
                {
                    return world.Buildings[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up a camp by id in a new copy of the camp read models from the world. A
        /// non-positive or unknown id gives false and a default camp value.
        /// </summary>
        private static bool TryFindHeroCamp(SimWorld world, int campId, out SimHeroCampReadModel camp)
        {
            if (campId <= 0)
            {
                camp = default(SimHeroCampReadModel);
                return false;
            }

            SimHeroCampReadModel[] camps = world.GetHeroCampReadModels();
            for (int i = 0; i < camps.Length; i++)
            {
                if (camps[i].Id == campId)
                {
                    camp = camps[i];
                    return true;
                }
            }

            camp = default(SimHeroCampReadModel);
            return false;
        }

        /// <summary>
        /// Chooses the citizen for the NPC panel: the focused id if that citizen still exists,
        /// otherwise the first citizen with a workplace, otherwise the first citizen, or null when
        /// there are none.
        /// </summary>
        private SimCitizen FindNpcFocusCitizen(SimWorld world)
        {
            if (_npcFocusCitizenId > 0)
            {
                for (int i = 0; i < world.Citizens.Count; i++)
                {
                    if (world.Citizens[i].Id == _npcFocusCitizenId)
                    {
                        return world.Citizens[i];
                    }
                }
            }

            for (int i = 0; i < world.Citizens.Count; i++)
            {
                if (world.Citizens[i].WorkBuildingId > 0)
                {
                    return world.Citizens[i];
                }
            }

            return world.Citizens.Count > 0 ? world.Citizens[0] : null;
        }

        /// <summary>
        /// Counts citizens whose workplace id matches. Passing 0 counts the citizens with no
        /// workplace, if the sim uses 0 for that.
        /// </summary>
        private static int CountWorkers(SimWorld world, int buildingId)
        {
            int count = 0;
            for (int i = 0; i < world.Citizens.Count; i++)
            {
                if (world.Citizens[i].WorkBuildingId == buildingId)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// True unless the world's population growth status reports no free housing.
        /// </summary>
        private static bool HasFreeHousingForWorkers(SimWorld world)
        {
            return !world.GetPopulationGrowthStatus().NoFreeHousing;
        }

        /// <summary>
        /// Worker line for the building panel. No slots says workers are not needed; none assigned
        /// tells the player to build huts; partly filled warns that work is slower; full shows only
        /// the count.
        /// </summary>
        private static string FormatWorkerLine(SimBuildingReadModel readModel)
        {
            if (readModel.WorkerSlots <= 0)
            {
                return "Рабочие не нужны";
            }

            if (readModel.AssignedWorkers <= 0)
            {
                return string.Format("Рабочие 0 / {0}  |  построй хижины: некому работать", readModel.WorkerSlots);
            }

            if (readModel.AssignedWorkers < readModel.WorkerSlots)
            {
                return string.Format("Рабочие {0} / {1}  |  работает медленнее", readModel.AssignedWorkers, readModel.WorkerSlots);
            }

            return string.Format("Рабочие {0} / {1}", readModel.AssignedWorkers, readModel.WorkerSlots);
        }

        /// <summary>
        /// Build-menu tab for each building kind; any kind not listed falls back to Industry.
        /// </summary>
        private static BuildCategory GetBuildCategory(BuildingKind kind)
        {
            switch (kind)
            {
                case BuildingKind.House:
                    return BuildCategory.Housing;
                case BuildingKind.Well:
                case BuildingKind.Gatherer:
                case BuildingKind.Farm:
                case BuildingKind.Market:
                    return BuildCategory.Food;
                case BuildingKind.Woodcutter:
                case BuildingKind.Dock:
                case BuildingKind.Smelter:
                case BuildingKind.Forge:
                case BuildingKind.Stonecutter:
                case BuildingKind.Bakery:
                case BuildingKind.LinenShed:
                case BuildingKind.Weaver:
                case BuildingKind.RiverMill:
                case BuildingKind.ClayPit:
                case BuildingKind.Pottery:
                case BuildingKind.ToolShop:
                case BuildingKind.Mine:
                case BuildingKind.BlacksmithWorkshop:
                case BuildingKind.MachineFactory:
                case BuildingKind.InstrumentWorkshop:
                case BuildingKind.OilWell:
                case BuildingKind.Refinery:
                case BuildingKind.ElectronicsFactory:
                case BuildingKind.PowerPlant:
                case BuildingKind.SiliconMine:
                case BuildingKind.ChipFactory:
                case BuildingKind.DataCenter:
                case BuildingKind.AiCore:
                case BuildingKind.SpaceportGate:
                    return BuildCategory.Industry;
                case BuildingKind.Hospital:
                case BuildingKind.FireStation:
                case BuildingKind.MasterHouse:
                    return BuildCategory.Civic;
                case BuildingKind.Storehouse:
                case BuildingKind.GranaryPost:
                    return BuildCategory.Logistics;
                case BuildingKind.Barracks:
                case BuildingKind.Watchtower:
                case BuildingKind.TrainingYard:
                case BuildingKind.WatchPost:
                case BuildingKind.Wall:
                case BuildingKind.HeroBase:
                    return BuildCategory.Military;
                default:
                    return BuildCategory.Industry;
            }
        }

        /// <summary>
        /// Russian tab label; a category not listed shows its enum name.
        /// </summary>
        private static string GetCategoryLabel(BuildCategory category)
        {
            switch (category)
            {
                case BuildCategory.Housing:
                    return "Жилье";
                case BuildCategory.Food:
                    return "Еда";
                case BuildCategory.Industry:
                    return "Ремесло";
                case BuildCategory.Civic:
                    return "Службы";
                case BuildCategory.Logistics:
                    return "Логистика";
                case BuildCategory.Military:
                    return "Оборона";
                default:
                    return category.ToString();
            }
        }

        /// <summary>
        /// Era names are numbered from 1 (Stone Age) to 6; any other index gets a generic "new era"
        /// label.
        /// </summary>
        private static string GetEraName(int eraIndex)
        {
            switch (eraIndex)
            {
                case 1:
                    return "Каменный век";
                case 2:
                    return "Бронзовый век";
                case 3:
                    return "Железный век";
                case 4:
                    return "Индустриальная эпоха";
                case 5:
                    return "Эпоха нефти и электричества";
                case 6:
                    return "Эпоха ИИ и космоса";
                default:
                    return "новая эпоха";
            }
        }

        /// <summary>
        /// Unlock text shown when eras 2 to 6 begin; era 1 and any other index get a generic hint
        /// to check the build menu highlights.
        /// </summary>
        private static string GetEraUnlockSummary(int eraIndex)
        {
            switch (eraIndex)
            {
                case 2:
                    return "Соседи объявились! Открыты: союзные города, олово, бронзолитейня, бронзовые орудия, глина, гончарня, посуда, караваны и бронзовые юниты.";
                case 3:
                    return "Открыты: железо, уголь, сталелитейня, стальные орудия, лен, ткань, речные лодки и стальные юниты.";
                case 4:
                    return "Открыты: механическая мастерская, машинная фабрика, мастерская приборов, детали, машины, бытовые приборы и индустриальное жильё L6.";
                case 5:
                    return "Открыты: нефтяная скважина, НПЗ, электростанция, завод электроники, топливо, пластик, электричество, электроника и жильё L7.";
                case 6:
                    return "Открыты: кремниевый карьер, фабрика чипов, дата-центр, ИИ-ядро, космопорт и верхняя цель сингулярности.";
                default:
                    return "Проверь меню строительства: новые здания подсвечены в своих категориях.";
            }
        }
    }
}
