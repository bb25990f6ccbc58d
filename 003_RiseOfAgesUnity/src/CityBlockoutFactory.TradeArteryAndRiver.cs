/*
 * Builds the blockout scene for the trade artery lane and the river crossing, and keeps the live
 * trade caravan carts in step with the simulation's trade read model. CreateTradeArtery lays
 * stacked cubes along world.TradeArteryTiles, then adds roadside props, a connection marker and
 * ambient walkers that move between the two artery ends through RouteWalker. SyncTradeCaravans
 * hides every tracked cart, then reuses carts by name or creates them, one per caravan, with
 * endpoints picked from the caravan's stage, a hash of its nation id and the first matching
 * building. The river code places water, sand banks, bank clutter, approach roads, an optional
 * bridge prefab repainted to wood, and a plank deck. Every placement comes from loop indices and
 * fixed offsets, so the same inputs give the same layout.
 */
using System.Collections.Generic;
using RiseOfAges.SimCore;
using UnityEngine;
using UnityEngine.Rendering;

namespace RiseOfAges.Unity
{
    public static partial class CityBlockoutFactory
    {
        private static void CreateTradeArtery(
            Transform root,
            SimWorld world,
            BlockoutMaterials materials,
            BuildingPrefabCatalog prefabCatalog)
        {
            IReadOnlyList<Int2> arteryTiles = world.TradeArteryTiles;
            // With no artery tiles nothing is built, not even the "TradeArtery" child, so the
            // later helpers never see an empty list from this path.
            if (arteryTiles.Count == 0)
            {
                return;
            }

            Transform tradeArteryRoot = FindOrCreateChild(root, "TradeArtery");

            // Only the first and last tiles set the strip: its center is their midpoint and its
            // length is their z distance plus 1.5 tiles of overhang. Tiles in between don't affect
            // it, so the strip assumes the artery runs straight along z.
            Vector3 arteryStart = ToWorld(arteryTiles[0]);
            Vector3 arteryEnd = ToWorld(arteryTiles[arteryTiles.Count - 1]);
            Vector3 arteryCenter = (arteryStart + arteryEnd) * 0.5f;
            float arteryLength = Mathf.Abs(arteryEnd.z - arteryStart.z) + TileSize * 1.5f;

            // Earth base, narrower dust layer and per-tile patches sit at rising heights (0.02,
            // 0.062, 0.083) so the flat layers don't overlap at the same depth. Shadows are off
            // and the pieces are marked static.
            Cube(
                "TradeArtery_ContinuousBase",
                arteryCenter + new Vector3(0f, 0.02f, 0f),
                new Vector3(5.35f, 0.052f, arteryLength),
                materials.Earth,
                tradeArteryRoot,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "TradeArtery_ContinuousDust",
                arteryCenter + new Vector3(0f, 0.062f, 0f),
                new Vector3(4.25f, 0.026f, arteryLength),
                materials.RoadPatch,
                tradeArteryRoot,
                ShadowCastingMode.Off).isStatic = true;

            for (int tileIndex = 0; tileIndex < arteryTiles.Count; tileIndex++)
            {
                Int2 tile = arteryTiles[tileIndex];
                Vector3 tileCenter = ToWorld(tile);
                Cube(
                    $"TradeArteryTile_{tileIndex:000}",
                    tileCenter + new Vector3(0f, 0.083f, 0f),
                    new Vector3(3.25f, 0.038f, 2.12f),
                    materials.RoadPatch,
                    tradeArteryRoot,
                    ShadowCastingMode.Off).isStatic = true;

                // Tiles 0, 4, 8 and so on get a pebble on each side, staggered in z. Their yaw
                // grows with the index: tile 4 gives 76° on the left and 92° on the right. A
                // missing catalog slot just skips the pebble.
                if (tileIndex % 4 == 0)
                {
                    TryInstantiateGeneral(
                        prefabCatalog,
                        GeneralPrefabSlot.RoadPebble,
                        $"TradeArteryPebbleL_{tileIndex:000}",
                        tileCenter + new Vector3(-1.22f, 0.11f, -0.38f),
                        Quaternion.Euler(0f, tileIndex * 19f, 0f),
                        tradeArteryRoot);
                    TryInstantiateGeneral(
                        prefabCatalog,
                        GeneralPrefabSlot.RoadPebble,
                        $"TradeArteryPebbleR_{tileIndex:000}",
                        tileCenter + new Vector3(1.22f, 0.11f, 0.42f),
                        Quaternion.Euler(0f, tileIndex * 23f, 0f),
                        tradeArteryRoot);
                }
            }

            CreateTradeArteryRoadsideProps(tradeArteryRoot, world, prefabCatalog);

            Int2 connectionTile = default;
            // A world-reported connection tile gets a small marker. Otherwise a larger "connect
            // here" marker with two wooden posts 2.75 units to either side is placed on the artery
            // tile scored closest to (0,0).
            if (world.TryGetTradeArteryConnectionTile(out connectionTile))
            {
                Cube(
                    "TradeArteryConnectionMarker",
                    ToWorld(connectionTile) + new Vector3(0f, 0.13f, 0f),
                    new Vector3(1.1f, 0.09f, 1.1f),
                    materials.Marker,
                    tradeArteryRoot,
                    ShadowCastingMode.Off);
            }
            else
            {
                Int2 firstArteryTile = FindClosestArteryTileToTown(arteryTiles);
                Cube(
                    "TradeArteryConnectHereMarker",
                    ToWorld(firstArteryTile) + new Vector3(0f, 0.16f, 0f),
                    new Vector3(1.55f, 0.12f, 1.55f),
                    materials.Marker,
                    tradeArteryRoot,
                    ShadowCastingMode.Off);
                Cube(
                    "TradeArteryConnectHerePost_L",
                    ToWorld(firstArteryTile) + new Vector3(-2.75f, 0.46f, 0f),
                    new Vector3(0.16f, 0.82f, 0.16f),
                    materials.Wood,
                    tradeArteryRoot);
                Cube(
                    "TradeArteryConnectHerePost_R",
                    ToWorld(firstArteryTile) + new Vector3(2.75f, 0.46f, 0f),
                    new Vector3(0.16f, 0.82f, 0.16f),
                    materials.Wood,
                    tradeArteryRoot);
            }

            // Ambience runs last and reads world.TradeArteryTiles again rather than the local
            // list.
            CreateTradeArteryAmbience(tradeArteryRoot, world, materials, prefabCatalog);
        }

        /// <summary>
        /// Scores each tile as |Y|*100 + |X|, so Y wins unless X reaches 100: (5,0) scores 5 and
        /// beats (0,1) at 100. The strict &lt; keeps the earliest tile on a tie. It reads
        /// arteryTiles[0] unguarded, so callers must pass a non-empty list, as CreateTradeArtery
        /// does.
        /// </summary>
        private static Int2 FindClosestArteryTileToTown(IReadOnlyList<Int2> arteryTiles)
        {
            Int2 closest = arteryTiles[0];
            int closestDistance = Mathf.Abs(closest.Y) * 100 + Mathf.Abs(closest.X);
            for (int tileIndex = 1; tileIndex < arteryTiles.Count; tileIndex++)
            {
                int distance = Mathf.Abs(arteryTiles[tileIndex].Y) * 100 + Mathf.Abs(arteryTiles[tileIndex].X);
                if (distance < closestDistance)
                {
                    closest = arteryTiles[tileIndex];
                    closestDistance = distance;
                }
            }

            return closest;
        }

        private static void CreateTradeArteryAmbience(
            Transform arteryRoot,
            SimWorld world,
            BlockoutMaterials materials,
            BuildingPrefabCatalog prefabCatalog)
        {
            IReadOnlyList<Int2> arteryTiles = world.TradeArteryTiles;
            // Needs two tiles so a walker's start and end differ.
            if (arteryTiles.Count < 2)
            {
                return;
            }

            // Both lane ends are pushed 0.65 past the end tiles along z and shifted 0.25 in x.
            Vector3 laneStart = ToWorld(arteryTiles[0]) + new Vector3(0.25f, 0f, -0.65f);
            Vector3 laneEnd = ToWorld(arteryTiles[arteryTiles.Count - 1]) + new Vector3(0.25f, 0f, 0.65f);

            for (int index = 0; index < 5; index++)
            {
                // Even indices walk on the -0.48 side and odd ones on +0.48. The phase offsets
                // work out to 0.08, 0.253, 0.426, 0.599 and 0.772, so the five walkers start
                // spread along the route.
                float side = index % 2 == 0 ? -0.48f : 0.48f;
                Vector3 from = laneStart + new Vector3(side, 0f, 0f);
                Vector3 to = laneEnd + new Vector3(side, 0f, 0f);
                float offset = (index * 0.173f + 0.08f) % 1f;

                // Index 2, on the -0.48 side at phase 0.426, becomes a cart instead of a traveler.
                if (index == 2)
                {
                    CreateTradeArteryCart($"NeutralCaravan_{index:00}", from, to, offset, materials, arteryRoot);
                    continue;
                }

                // Falls back to a scaled capsule when the catalog gives no Worker prefab. Even
                // indices get the Worker material and odd ones get Straw.
                if (!TryInstantiateGeneral(
                        prefabCatalog,
                        GeneralPrefabSlot.Worker,
                        $"NeutralTraveler_{index:00}",
                        from,
                        Quaternion.identity,
                        arteryRoot,
                        out GameObject? traveler))
                {
                    traveler = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                    traveler.name = $"NeutralTraveler_{index:00}";
                    traveler.transform.SetParent(arteryRoot, false);
                    traveler.transform.position = from;
                    traveler.transform.localScale = new Vector3(0.34f, 0.58f, 0.34f);
                    Renderer travelerRenderer = traveler.GetComponent<Renderer>();
                    travelerRenderer.sharedMaterial = index % 2 == 0 ? materials.Worker : materials.Straw;
                    ConfigureRendererShadows(travelerRenderer, ShadowCastingMode.On, receiveShadows: true);
                }

                // A prefab may already carry a RouteWalker, so it is reused instead of adding a
                // second one.
                RouteWalker walker = traveler.GetComponent<RouteWalker>();
                if (walker == null)
                {
                    walker = traveler.AddComponent<RouteWalker>();
                }

                walker.SetRoute(from, to, offset);
            }
        }

        private static void CreateTradeArteryRoadsideProps(
            Transform arteryRoot,
            SimWorld world,
            BuildingPrefabCatalog prefabCatalog)
        {
            // Small catalog-driven roadside dressing so the lane reads as a
            // marketway with goods present, not just an empty dirt band.
            // Faction-free general assets only (cart, hay, fence, lamp).
            IReadOnlyList<Int2> arteryTiles = world.TradeArteryTiles;
            for (int tileIndex = 0; tileIndex < arteryTiles.Count; tileIndex++)
            {
                // Only tiles 2, 8, 14, 20, 26, 32… are dressed.
                if (tileIndex % 6 != 2)
                {
                    continue;
                }

                Vector3 tileCenter = ToWorld(arteryTiles[tileIndex]);
                // The z jitter comes from tileIndex % 4. Tile 2 gives (2-1.5)*0.28 = +0.14 on the
                // fence side and -0.14 on the opposite side. Tile 8 gives -0.42 and +0.42.
                Vector3 offset = tileCenter + new Vector3(-1.65f, 0.08f, (tileIndex % 4 - 1.5f) * 0.28f);
                Vector3 opposite = tileCenter + new Vector3(1.65f, 0.08f, (1.5f - tileIndex % 4) * 0.28f);
                Quaternion rotation = Quaternion.Euler(0f, tileIndex * 17f, 0f);

                // The checks run in order, so tile 2 gets a cart even though it also passes % 12.
                // Tiles 14 and 26 get hay, and tiles 8 and 32 get a fence. Carts and hay go on the
                // +x side. Fences go on the -x side with a fixed 88° yaw. The index-based rotation
                // is used only for hay.
                if (tileIndex % 18 == 2)
                {
                    TryInstantiateGeneral(
                        prefabCatalog,
                        GeneralPrefabSlot.DecorCart,
                        $"TradeArteryCartDecor_{tileIndex:000}",
                        opposite,
                        Quaternion.Euler(0f, 82f, 0f),
                        arteryRoot,
                        out _);
                }
                else if (tileIndex % 12 == 2)
                {
                    TryInstantiateGeneral(
                        prefabCatalog,
                        GeneralPrefabSlot.DecorHay,
                        $"TradeArteryHay_{tileIndex:000}",
                        opposite,
                        rotation,
                        arteryRoot,
                        out _);
                }
                else
                {
                    TryInstantiateGeneral(
                        prefabCatalog,
                        GeneralPrefabSlot.DecorFence,
                        $"TradeArteryFence_{tileIndex:000}",
                        offset,
                        Quaternion.Euler(0f, 88f, 0f),
                        arteryRoot,
                        out _);
                }

                // Tiles 8, 32, 56… also get a lamp next to that tile's fence spot.
                if (tileIndex % 24 == 8)
                {
                    TryInstantiateGeneral(
                        prefabCatalog,
                        GeneralPrefabSlot.DecorLamp,
                        $"TradeArteryLamp_{tileIndex:000}",
                        offset + new Vector3(0.15f, 0f, 0.75f),
                        Quaternion.Euler(0f, 20f, 0f),
                        arteryRoot,
                        out _);
                }
            }
        }

        /// <summary>
        /// Builds a cart from primitives: an empty parent placed at from, a wooden bed, a "Cargo"
        /// cube and two stone cylinder wheels. SyncTradeCaravans finds the "Cargo" child by that
        /// exact name to recolor it. The returned object always carries a freshly added RouteWalker
        /// set to the given route and phase.
        /// </summary>
        private static GameObject CreateTradeArteryCart(
            string name,
            Vector3 from,
            Vector3 to,
            float offset,
            BlockoutMaterials materials,
            Transform parent)
        {
            GameObject cart = new GameObject(name);
            cart.transform.SetParent(parent, false);
            cart.transform.position = from;

            Cube("CartBed", new Vector3(0f, 0.34f, 0f), new Vector3(0.9f, 0.28f, 1.25f), materials.Wood, cart.transform);
            Cube("Cargo", new Vector3(0f, 0.72f, 0f), new Vector3(0.68f, 0.38f, 0.78f), materials.Straw, cart.transform);

            // Both wheels share the same scale, rotation and z; only their x (±0.52) differs.
            GameObject leftWheel = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            leftWheel.name = "LeftWheel";
            leftWheel.transform.SetParent(cart.transform, false);
            leftWheel.transform.localPosition = new Vector3(-0.52f, 0.28f, -0.42f);
            leftWheel.transform.localScale = new Vector3(0.08f, 0.24f, 0.24f);
            leftWheel.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            Renderer leftWheelRenderer = leftWheel.GetComponent<Renderer>();
            leftWheelRenderer.sharedMaterial = materials.Stone;
            ConfigureRendererShadows(leftWheel, ShadowCastingMode.On, true);

            GameObject rightWheel = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            rightWheel.name = "RightWheel";
            rightWheel.transform.SetParent(cart.transform, false);
            rightWheel.transform.localPosition = new Vector3(0.52f, 0.28f, -0.42f);
            rightWheel.transform.localScale = new Vector3(0.08f, 0.24f, 0.24f);
            rightWheel.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            Renderer rightWheelRenderer = rightWheel.GetComponent<Renderer>();
            rightWheelRenderer.sharedMaterial = materials.Stone;
            ConfigureRendererShadows(rightWheel, ShadowCastingMode.On, true);

            RouteWalker walker = cart.AddComponent<RouteWalker>();
            walker.SetRoute(from, to, offset);
            return cart;
        }

        /// <summary>
        /// Carts are pooled under one root and keyed by the name "TradeCaravan_" plus the id padded
        /// to four digits, so id 7 maps to TradeCaravan_0007. Every child is hidden first, so carts
        /// whose caravan is gone, or all carts when the town is unconnected, stay inactive rather
        /// than being destroyed.
        /// </summary>
        private static void SyncTradeCaravans(Transform root, SimWorld world, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            Transform tradeCaravansRoot = FindOrCreateChild(root, TradeCaravansRootName);
            for (int childIndex = 0; childIndex < tradeCaravansRoot.childCount; childIndex++)
            {
                tradeCaravansRoot.GetChild(childIndex).gameObject.SetActive(false);
            }

            SimTradeReadModel trade = world.Trade;
            if (!trade.IsConnectedToArtery || trade.Caravans.Length == 0)
            {
                return;
            }

            for (int caravanIndex = 0; caravanIndex < trade.Caravans.Length; caravanIndex++)
            {
                SimTradeCaravanReadModel caravan = trade.Caravans[caravanIndex];
                string caravanName = $"TradeCaravan_{caravan.Id:0000}";
                // Transform.Find with a plain name only searches direct children, which is where
                // this method creates carts.
                Transform? existing = tradeCaravansRoot.Find(caravanName);
                GameObject trackedCaravan;
                if (existing == null)
                {
                    // The placeholder route (origin to forward, phase 0) is replaced by
                    // SetTradeCaravan below. The cargo material is set from caravan.Resource only
                    // here, when the cart is first created; a reused cart keeps whatever it had.
                    trackedCaravan = CreateTradeArteryCart(
                        caravanName,
                        Vector3.zero,
                        Vector3.forward,
                        0f,
                        materials,
                        tradeCaravansRoot);
                    Transform cargo = trackedCaravan.transform.Find("Cargo");
                    if (cargo != null)
                    {
                        Renderer cargoRenderer = cargo.GetComponent<Renderer>();
                        if (cargoRenderer != null)
                        {
                            cargoRenderer.sharedMaterial = GetCargoMaterial(caravan.Resource, materials);
                        }
                    }
                }
                else
                {
                    trackedCaravan = existing.gameObject;
                }

                trackedCaravan.name = caravanName;
                trackedCaravan.SetActive(true);

                Vector3 from = GetTradeCaravanStart(world, caravan);
                Vector3 to = GetTradeCaravanEnd(world, caravan);
                RouteWalker walker = trackedCaravan.GetComponent<RouteWalker>();
                if (walker == null)
                {
                    walker = trackedCaravan.AddComponent<RouteWalker>();
                }

                // Every active caravan gets its route endpoints recomputed on each call.
                walker.SetTradeCaravan(world, caravan, from, to);
            }
        }

        private static Vector3 GetTradeCaravanStart(SimWorld world, SimTradeCaravanReadModel caravan)
        {
            // An ArteryToTown caravan goes from the artery end to the hub; any other stage
            // reverses it. GetTradeCaravanEnd below mirrors this, so the two must stay swapped.
            return caravan.Stage == SimTradeCaravanStage.ArteryToTown
                ? GetTradeArteryEndpoint(world, caravan.NationId, caravan.Id)
                : GetTradeHubEndpoint(world, caravan.Resource, caravan.Id);
        }

        private static Vector3 GetTradeCaravanEnd(SimWorld world, SimTradeCaravanReadModel caravan)
        {
            return caravan.Stage == SimTradeCaravanStage.ArteryToTown
                ? GetTradeHubEndpoint(world, caravan.Resource, caravan.Id)
                : GetTradeArteryEndpoint(world, caravan.NationId, caravan.Id);
        }

        private static Vector3 GetTradeArteryEndpoint(SimWorld world, string nationId, int caravanId)
        {
            IReadOnlyList<Int2> arteryTiles = world.TradeArteryTiles;
            if (arteryTiles.Count == 0)
            {
                // Without artery tiles a fixed point at (46,0,0) is used.
                return new Vector3(46f, 0f, 0f);
            }

            int nationHash = 0;
            // Polynomial string hash with multiplier 31, wrapped by unchecked. For "A" (char 65)
            // the hash is 65, which is odd, so the last tile is used. A given nation id always
            // maps to the same end.
            for (int index = 0; index < nationId.Length; index++)
            {
                nationHash = unchecked((nationHash * 31) + nationId[index]);
            }

            int tileIndex = Mathf.Abs(nationHash) % 2 == 0 ? 0 : arteryTiles.Count - 1;
            float lane = caravanId % 2 == 0 ? -0.42f : 0.42f;
            // Caravan id parity picks the lane, ±0.42. The z nudge of 0.55 points outward from
            // whichever end tile was chosen.
            return ToWorld(arteryTiles[tileIndex]) + new Vector3(lane, 0.03f, tileIndex == 0 ? -0.55f : 0.55f);
        }

        private static Vector3 GetTradeHubEndpoint(SimWorld world, ResourceId resource, int caravanId)
        {
            // Without a hub building the endpoint falls back to tile (0,0). The lane is ±0.35 by
            // id parity, and the point is shifted 0.95 toward -z.
            SimBuilding? hub = FindTradeHubForView(world, resource);
            float lane = caravanId % 2 == 0 ? -0.35f : 0.35f;
            return ToWorld(hub is not null ? hub.Position : new Int2(0, 0)) + new Vector3(lane, 0.03f, -0.95f);
        }

        private static SimBuilding? FindTradeHubForView(SimWorld world, ResourceId resource)
        {
            // Iron, coal and stone prefer the first IronSource building. Any other resource, or no
            // IronSource at all, falls through to the first Farm, then the first Quarry, then
            // null.
            if (resource is ResourceId.Iron or ResourceId.Coal or ResourceId.Stone)
            {
                SimBuilding? source = FindFirstBuildingForView(world, BuildingKind.IronSource);
                if (source is not null)
                {
                    return source;
                }
            }

            return FindFirstBuildingForView(world, BuildingKind.Farm)
                ?? FindFirstBuildingForView(world, BuildingKind.Quarry);
        }

        /// <summary>
        /// Linear scan that returns the first match in world.Buildings order, so the hub a caravan
        /// uses depends on building order.
        /// </summary>
        private static SimBuilding? FindFirstBuildingForView(SimWorld world, BuildingKind kind)
        {
            for (int index = 0; index < world.Buildings.Count; index++)
            {
                if (world.Buildings[index].Kind == kind)
                {
                    return world.Buildings[index];
                }
            }

            return null;
        }

        private static void CreateGroundSurfaceBreakup(Transform root, BlockoutMaterials materials, BuildingPrefabCatalog prefabCatalog)
        {
            // Deterministic index-seeded grid rather than an RNG, so the
            // blockout is reproducible.
            const int breakupCount = 38;
            for (int breakupIndex = 0; breakupIndex < breakupCount; breakupIndex++)
            {
                // Indices form 6 columns (step 7.8 in x) by up to 7 rows (index / 6, step 8.2 in
                // z) from -23.5, with small parity jitter. Index 1 lands at (-15, -23); index 11
                // lands at (16.2, -14.3).
                float x = -23.5f + ((breakupIndex % 6) * 7.8f) + ((breakupIndex % 2) * 0.7f);
                float z = -23.5f + ((breakupIndex / 6) * 8.2f) + ((breakupIndex % 3) * 0.5f);
                // Keeps the central cross around both axes clear and drops the far-west column.
                // Index 0 falls at x = -23.5 and index 3 at x = 0.6, so both are skipped.
                if (Mathf.Abs(x) < 3.4f || Mathf.Abs(z) < 3f || x < -23f)
                {
                    continue;
                }

                // The first divisor that matches wins: 11 before 7, 5, 4 and 3. Index 11 gets a
                // campfire, and an index divisible by both 4 and 3 gets TreeVariantA. Anything
                // left over uses GetGrassDetailSlot.
                GeneralPrefabSlot slot = breakupIndex % 11 == 0
                    ? GeneralPrefabSlot.DecorCampfire
                    : breakupIndex % 7 == 0
                        ? GeneralPrefabSlot.RoadPebble
                        : breakupIndex % 5 == 0
                            ? GeneralPrefabSlot.DecorHay
                            : breakupIndex % 4 == 0
                                ? GeneralPrefabSlot.TreeVariantA
                                : breakupIndex % 3 == 0
                                    ? GeneralPrefabSlot.TreeVariantB
                                    : GetGrassDetailSlot(breakupIndex);
                TryInstantiateGeneral(
                    prefabCatalog,
                    slot,
                    $"GroundDecor_{breakupIndex:00}",
                    new Vector3(x, 0.045f, z),
                    Quaternion.Euler(0f, breakupIndex * 43f, 0f),
                    root,
                    out _);
            }
        }

        private static void CreateRiver(
            Transform root,
            BlockoutMaterials materials,
            BuildingPrefabCatalog prefabCatalog)
        {
            CreateRiverBedAndBanks(root, materials);

            // Bank clutter hugs the outer banks; bridge crossing positions
            // are left clear.
            for (int bankIndex = 0; bankIndex < 18; bankIndex++)
            {
                // Eighteen positions from z = -40 in 4.7 steps, up to 39.9. Even indices sit 5.6
                // east of RiverBridgeX and odd ones 5.6 west.
                float z = -40f + (bankIndex * 4.7f);
                float x = bankIndex % 2 == 0 ? RiverBridgeX + 5.6f : RiverBridgeX - 5.6f;
                Quaternion rockRotation = Quaternion.Euler(0f, bankIndex * 37f, 0f);
                // Positions flagged by IsBridgeGateway get no rock. A rock is marked static only
                // when the prefab was actually created.
                if (!IsBridgeGateway(z) && TryInstantiateGeneral(
                        prefabCatalog,
                        GetRiverBankRockSlot(bankIndex),
                        $"RiverBankRock_{bankIndex:00}",
                        new Vector3(x, 0.02f, z),
                        rockRotation,
                        root,
                        out GameObject? bankRock))
                {
                    bankRock.isStatic = true;
                }

                // Only indices 2, 8 and 14 qualify. All are even, so x is always on the +5.6 side
                // and willowX resolves to -32.4.
                if (bankIndex % 6 == 2 && !IsBridgeGateway(z))
                {
                    float willowX = x < RiverBridgeX ? -45.9f : -32.4f;
                    TryInstantiateGeneral(
                        prefabCatalog,
                        GeneralPrefabSlot.TreeVariantB,
                        $"RiverWillow_{bankIndex:00}",
                        new Vector3(willowX, 0.02f, z + 1.3f),
                        Quaternion.Euler(0f, bankIndex * 31f, 0f),
                        root,
                        out _);
                }
            }

            // Roads are laid before the bridge prefab and the deck.
            CreateBridgeApproachRoads(root, materials);

            if (TryInstantiateGeneral(
                    prefabCatalog,
                    GeneralPrefabSlot.Bridge,
                    "RiverBridge",
                    new Vector3(RiverBridgeX, 0.31f, RiverBridgeZ),
                    Quaternion.Euler(0f, 90f, 0f),
                    root,
                    out GameObject? bridge))
            {
                // The null-forgiving operator relies on TryInstantiateGeneral returning true only
                // with a non-null object.
                ApplyBridgeWoodMaterial(bridge!, materials);
            }

            // The plank deck is built whether or not the bridge prefab existed.
            CreateReadableBridgeDeck(root, materials);
        }

        private static void CreateRiverBedAndBanks(Transform root, BlockoutMaterials materials)
        {
            // Water is 10.9 wide in x and 92 long in z, centered on RiverBridgeX. The banks sit
            // slightly lower (0.018 against 0.025) at fixed x positions either side.
            GameObject waterBase = Cube(
                "RiverWaterBase",
                new Vector3(RiverBridgeX, 0.025f, 0f),
                new Vector3(10.9f, 0.05f, 92f),
                materials.Water,
                root,
                ShadowCastingMode.Off);
            waterBase.isStatic = true;
            AttachWaterUvScroller(waterBase, new Vector2(0.012f, 0.016f), new Vector2(0.003f, 0.004f));
            Cube(
                "RiverSandBank_West",
                new Vector3(-44.85f, 0.018f, 0f),
                new Vector3(TileSize, 0.035f, 92f),
                materials.Field,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverSandBank_East",
                new Vector3(-33.15f, 0.018f, 0f),
                new Vector3(TileSize, 0.035f, 92f),
                materials.Field,
                root,
                ShadowCastingMode.Off).isStatic = true;
        }

        private static void CreateBridgeApproachRoads(Transform root, BlockoutMaterials materials)
        {
            // Each road stretch pairs an earth base with a narrower, slightly higher RoadPatch
            // dust strip, the same layering as the artery. The continuous piece spans 18.6 across
            // the river. Shorter pieces cover the west and east approaches, the west world road
            // and the east city road, all at RiverBridgeZ.
            Cube(
                "RiverBridgeRoad_ContinuousApproach",
                new Vector3(RiverBridgeX, 0.104f, RiverBridgeZ),
                new Vector3(18.6f, 0.05f, 2.34f),
                materials.Earth,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverBridgeRoad_ContinuousDust",
                new Vector3(RiverBridgeX, 0.142f, RiverBridgeZ),
                new Vector3(17.2f, 0.026f, 1.66f),
                materials.RoadPatch,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverBridgeRoad_WestApproach",
                new Vector3(-46.1f, 0.075f, RiverBridgeZ),
                new Vector3(4.9f, 0.055f, 2.28f),
                materials.Earth,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverBridgeRoad_EastApproach",
                new Vector3(-31.9f, 0.075f, RiverBridgeZ),
                new Vector3(4.9f, 0.055f, 2.28f),
                materials.Earth,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverBridgeRoad_WestDust",
                new Vector3(-46.1f, 0.112f, RiverBridgeZ),
                new Vector3(4.4f, 0.025f, 1.74f),
                materials.RoadPatch,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverBridgeRoad_EastDust",
                new Vector3(-31.9f, 0.112f, RiverBridgeZ),
                new Vector3(4.4f, 0.025f, 1.74f),
                materials.RoadPatch,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverBridgeRoad_WestWorldRoad",
                new Vector3(-52f, 0.106f, RiverBridgeZ),
                new Vector3(7.8f, 0.052f, 2.34f),
                materials.Earth,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverBridgeRoad_WestWorldDust",
                new Vector3(-52f, 0.144f, RiverBridgeZ),
                new Vector3(7f, 0.026f, 1.64f),
                materials.RoadPatch,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverBridgeRoad_EastCityRoad",
                new Vector3(-26.4f, 0.106f, RiverBridgeZ),
                new Vector3(7f, 0.052f, 2.34f),
                materials.Earth,
                root,
                ShadowCastingMode.Off).isStatic = true;
            Cube(
                "RiverBridgeRoad_EastCityDust",
                new Vector3(-26.4f, 0.144f, RiverBridgeZ),
                new Vector3(6.2f, 0.026f, 1.64f),
                materials.RoadPatch,
                root,
                ShadowCastingMode.Off).isStatic = true;
        }

        private static void CreateReadableBridgeDeck(Transform root, BlockoutMaterials materials)
        {
            // The deck is an empty parent at the bridge point. Its planks and stringers are placed
            // by offsets from it.
            GameObject bridgeDeck = new GameObject("RiverBridgeDeck");
            bridgeDeck.transform.SetParent(root, false);
            bridgeDeck.transform.localPosition = new Vector3(RiverBridgeX, 0.34f, RiverBridgeZ);

            for (int plankIndex = 0; plankIndex < 9; plankIndex++)
            {
                // Nine planks run from x = -3.35 to 3.37 in 0.84 steps. Each is tilted about z by
                // 0.9° or -0.7°, alternating, so the deck reads as uneven boards.
                float x = -3.35f + (plankIndex * 0.84f);
                GameObject plank = Cube(
                    $"DeckPlank_{plankIndex:00}",
                    new Vector3(x, 0f, 0f),
                    new Vector3(0.72f, 0.12f, 2.7f),
                    materials.Wood,
                    bridgeDeck.transform);
                plank.transform.localRotation = Quaternion.Euler(0f, 0f, plankIndex % 2 == 0 ? 0.9f : -0.7f);
            }

            // Two 7.55-long stone stringers sit just under the planks at z = ±1.12, inside the
            // planks' 2.7 depth.
            Cube("LeftStringer", new Vector3(0f, -0.08f, -1.12f), new Vector3(7.55f, 0.14f, 0.18f), materials.Stone, bridgeDeck.transform);
            Cube("RightStringer", new Vector3(0f, -0.08f, 1.12f), new Vector3(7.55f, 0.14f, 0.18f), materials.Stone, bridgeDeck.transform);
        }

        private static void ApplyBridgeWoodMaterial(GameObject bridge, BlockoutMaterials materials)
        {
            // Nothing is changed when the bridge or the wood material is missing.
            if (bridge == null || materials.Wood == null)
            {
                return;
            }

            // Inactive children are included, so hidden parts of the prefab are repainted too.
            Renderer[] renderers = bridge.GetComponentsInChildren<Renderer>(includeInactive: true);
            for (int rendererIndex = 0; rendererIndex < renderers.Length; rendererIndex++)
            {
                Renderer renderer = renderers[rendererIndex];
                // Renderer.sharedMaterials returns a copy of the array. Edits only take effect
                // when it is assigned back, which happens only if some slot changed.
                Material[] materialsOnRenderer = renderer.sharedMaterials;
                bool changed = false;
                for (int materialIndex = 0; materialIndex < materialsOnRenderer.Length; materialIndex++)
                {
                    if (!ShouldRepaintBridgeMaterial(materialsOnRenderer[materialIndex]))
                    {
                        continue;
                    }

                    materialsOnRenderer[materialIndex] = materials.Wood;
                    changed = true;
                }

                if (changed)
                {
                    renderer.sharedMaterials = materialsOnRenderer;
                }
            }
        }

        private static bool ShouldRepaintBridgeMaterial(Material? material)
        {
            // An empty material slot is always filled with wood.
            if (material == null)
            {
                return true;
            }

            // Names containing bamboo, rail or fence are matched regardless of case.
            string materialName = material.name.ToLowerInvariant();
            if (materialName.Contains("bamboo") || materialName.Contains("rail") || materialName.Contains("fence"))
            {
                return true;
            }

            // Only the first color property found is tested: if _BaseColor exists, _Color is never
            // read. A color passes when it is strongly red and green with little blue: (0.8, 0.6,
            // 0.2) is repainted, but (0.8, 0.6, 0.35) is not.
            if (material.HasColor("_BaseColor"))
            {
                Color color = material.GetColor("_BaseColor");
                return color.r > 0.68f && color.g > 0.46f && color.b < 0.30f;
            }

            if (material.HasColor("_Color"))
            {
                Color color = material.GetColor("_Color");
                return color.r > 0.68f && color.g > 0.46f && color.b < 0.30f;
            }

            // Materials with neither a matching name nor either color property keep their original
            // look.
            return false;
        }
    }
}
