/*
 * Plans routes along road tiles between two buildings or two map tiles and returns them as
 * world-space waypoint arrays. Each entry point first collects the road tiles that touch the
 * source and the target. For a building these are the tiles around its footprint; for a plain tile
 * they are the tile and its four neighbours. It then orders the start candidates by distance to
 * the world start point and runs a breadth-first search over 4-connected road tiles. The tile
 * chain found is framed by the start and end points. Finished routes go into a static cache shared
 * by all callers, keyed by a road-layout hash plus the endpoints, and the cache is emptied
 * whenever that hash changes.
 */
using System.Collections.Generic;
using System.Globalization;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    internal static class RoadPathPlanner
    {
        /// <summary>
        /// Keys begin with "b|" or "t|", so building and tile queries never share an entry. A cache
        /// hit hands back the stored array itself, so a caller that edits a returned route also
        /// changes what later hits receive.
        /// </summary>
        private static readonly Dictionary<string, Vector3[]> RouteCache = new Dictionary<string, Vector3[]>();
        /// <summary>
        /// Road hash that the current cache contents were built against. It starts at 0, and the
        /// cache starts empty, so a first signature of 0 does no harm.
        /// </summary>
        private static int _cachedRoadSignature;

        /// <summary>
        /// Forwards each building's kind and position to the overload below. Both buildings must be
        /// non-null, because their members are read directly.
        /// </summary>
        public static bool TryBuildBuildingPath(SimWorld world, SimBuilding fromBuilding, SimBuilding toBuilding, Vector3 start, Vector3 end, out Vector3[] route)
        {
            return TryBuildBuildingPath(
                world,
                fromBuilding.Kind,
                fromBuilding.Position,
                toBuilding.Kind,
                toBuilding.Position,
                start,
                end,
                out route);
        }

        /// <summary>
        /// Fails when the world has no roads, when no road touches either footprint, or when the
        /// two road groups are not connected. A cache hit returns true at once, which is sound
        /// because StoreCache only keeps routes of two or more points.
        /// </summary>
        public static bool TryBuildBuildingPath(SimWorld world, BuildingKind fromKind, Int2 fromPosition, BuildingKind toKind, Int2 toPosition, Vector3 start, Vector3 end, out Vector3[] route)
        {
            // The signature must be checked, and the cache cleared on change, before the lookup.
            // Otherwise a route planned on an older road layout could be returned.
            var roadSignature = GetRoadSignature(world);
            EnsureCacheSignature(roadSignature);
            var cacheKey = CreateBuildingCacheKey(roadSignature, fromKind, fromPosition, toKind, toPosition, start, end);
            if (RouteCache.TryGetValue(cacheKey, out route))
            {
                return true;
            }

            var roadSet = BuildRoadSet(world);
            if (roadSet.Count == 0)
            {
                route = null;
                return false;
            }

            var starts = CollectAdjacentRoads(world, roadSet, fromKind, fromPosition);
            var goals = CollectAdjacentRoads(world, roadSet, toKind, toPosition);
            if (starts.Count == 0 || goals.Count == 0)
            {
                route = null;
                return false;
            }

            // The search queues its starts in list order, so sorting puts the road tiles nearest
            // the caller's start point first. Among equally short paths, those leaving from nearer
            // tiles are then preferred.
            SortByDistance(starts, start);
            SortByDistance(goals, end);

            if (!TryFindRoadTiles(roadSet, starts, goals, out var roadRoute))
            {
                route = null;
                return false;
            }

            route = BuildWorldRoute(start, end, roadRoute);
            StoreCache(cacheKey, route);
            // The route can still come out shorter than two points if AddWorldPoint merged close
            // points. In that case false is returned with a non-null route that StoreCache did not
            // keep.
            return route.Length >= 2;
        }

        /// <summary>
        /// If both tiles lie inside building footprints, this defers to the building overload.
        /// Otherwise CollectRoadAccess still gives footprint access for whichever single endpoint
        /// is a building.
        /// </summary>
        public static bool TryBuildTilePath(SimWorld world, Int2 fromTile, Int2 toTile, Vector3 start, Vector3 end, out Vector3[] route)
        {
            var roadSignature = GetRoadSignature(world);
            EnsureCacheSignature(roadSignature);
            var cacheKey = CreateTileCacheKey(roadSignature, fromTile, toTile, start, end);
            if (RouteCache.TryGetValue(cacheKey, out route))
            {
                return true;
            }

            SimBuilding fromBuilding;
            SimBuilding toBuilding;
            var fromIsBuilding = TryFindBuildingAt(world, fromTile, out fromBuilding);
            var toIsBuilding = TryFindBuildingAt(world, toTile, out toBuilding);
            if (fromIsBuilding && toIsBuilding)
            {
                if (!TryBuildBuildingPath(world, fromBuilding, toBuilding, start, end, out route))
                {
                    return false;
                }

                // The building overload has already cached the route under its "b|" key. Storing
                // it again under the "t|" key lets the next identical tile query hit without
                // scanning buildings.
                StoreCache(cacheKey, route);
                return true;
            }

            var roadSet = BuildRoadSet(world);
            if (roadSet.Count == 0)
            {
                route = null;
                return false;
            }

            var starts = CollectRoadAccess(world, roadSet, fromTile);
            var goals = CollectRoadAccess(world, roadSet, toTile);
            if (starts.Count == 0 || goals.Count == 0)
            {
                route = null;
                return false;
            }

            SortByDistance(starts, start);
            SortByDistance(goals, end);

            if (!TryFindRoadTiles(roadSet, starts, goals, out var roadRoute))
            {
                route = null;
                return false;
            }

            route = BuildWorldRoute(start, end, roadRoute);
            StoreCache(cacheKey, route);
            return route.Length >= 2;
        }

        /// <summary>
        /// Compares the world's current road hash with the remembered one and drops every cached
        /// route when they differ.
        /// </summary>
        private static void EnsureCacheSignature(int roadSignature)
        {
            if (_cachedRoadSignature == roadSignature)
            {
                return;
            }

            _cachedRoadSignature = roadSignature;
            RouteCache.Clear();
        }

        private static void StoreCache(string cacheKey, Vector3[] route)
        {
            if (route == null || route.Length < 2)
            {
                return;
            }

            // The whole cache is dropped, not trimmed. At 512 entries a store still adds one,
            // making 513; the next store sees 513, clears, and leaves 1. So the cache never holds
            // more than 513 routes.
            if (RouteCache.Count > 512)
            {
                RouteCache.Clear();
            }

            RouteCache[cacheKey] = route;
        }

        /// <summary>
        /// Order-sensitive rolling hash over the road list, including its count. The same tiles in
        /// another order give a different signature, which also clears the cache. unchecked lets
        /// the multiplications wrap instead of throwing. An empty list gives 17 * 31 + 0 = 527.
        /// </summary>
        private static int GetRoadSignature(SimWorld world)
        {
            unchecked
            {
                var hash = 17;
                var roads = world.RoadTiles;
                hash = (hash * 31) + roads.Count;
                for (var i = 0; i < roads.Count; i++)
                {
                    hash = (hash * 31) + roads[i].GetHashCode();
                }

                return hash;
            }
        }

        private static string CreateBuildingCacheKey(int roadSignature, BuildingKind fromKind, Int2 fromPosition, BuildingKind toKind, Int2 toPosition, Vector3 start, Vector3 end)
        {
            // Example: kind 2 at (5,7) to kind 3 at (9,1), with start x 1.234 and z 5.678, gives
            // "b|sig|2|5,7|3|9,1|123,568|" followed by the quantized end point.
            return
                "b|" + roadSignature.ToString(CultureInfo.InvariantCulture) + "|" +
                ((int)fromKind).ToString(CultureInfo.InvariantCulture) + "|" + fromPosition.X.ToString(CultureInfo.InvariantCulture) + "," + fromPosition.Y.ToString(CultureInfo.InvariantCulture) + "|" +
                ((int)toKind).ToString(CultureInfo.InvariantCulture) + "|" + toPosition.X.ToString(CultureInfo.InvariantCulture) + "," + toPosition.Y.ToString(CultureInfo.InvariantCulture) + "|" +
                Quantize(start) + "|" + Quantize(end);
        }

        private static string CreateTileCacheKey(int roadSignature, Int2 fromTile, Int2 toTile, Vector3 start, Vector3 end)
        {
            return
                "t|" + roadSignature.ToString(CultureInfo.InvariantCulture) + "|" +
                fromTile.X.ToString(CultureInfo.InvariantCulture) + "," + fromTile.Y.ToString(CultureInfo.InvariantCulture) + "|" +
                toTile.X.ToString(CultureInfo.InvariantCulture) + "," + toTile.Y.ToString(CultureInfo.InvariantCulture) + "|" +
                Quantize(start) + "|" + Quantize(end);
        }

        /// <summary>
        /// Keeps x and z to hundredths and drops y. Start or end points that round to the same
        /// hundredths share one cache entry, e.g. x 1.234 and 1.2349 both give 123.
        /// </summary>
        private static string Quantize(Vector3 point)
        {
            return
                Mathf.RoundToInt(point.x * 100f).ToString(CultureInfo.InvariantCulture) + "," +
                Mathf.RoundToInt(point.z * 100f).ToString(CultureInfo.InvariantCulture);
        }

        private static HashSet<Int2> BuildRoadSet(SimWorld world)
        {
            var set = new HashSet<Int2>();
            var roads = world.RoadTiles;
            for (var i = 0; i < roads.Count; i++)
            {
                set.Add(roads[i]);
            }

            return set;
        }

        /// <summary>
        /// The result is not sorted here; the caller orders it by distance. For a plain tile the
        /// order is the tile itself, then east, north, west and south.
        /// </summary>
        private static List<Int2> CollectRoadAccess(SimWorld world, HashSet<Int2> roadSet, Int2 tile)
        {
            SimBuilding building;
            if (TryFindBuildingAt(world, tile, out building))
            {
                return CollectAdjacentRoads(world, roadSet, building.Kind, building.Position);
            }

            var roads = new List<Int2>();
            AddIfRoad(roadSet, roads, tile);
            AddIfRoad(roadSet, roads, new Int2(tile.X + 1, tile.Y));
            AddIfRoad(roadSet, roads, new Int2(tile.X, tile.Y + 1));
            AddIfRoad(roadSet, roads, new Int2(tile.X - 1, tile.Y));
            AddIfRoad(roadSet, roads, new Int2(tile.X, tile.Y - 1));
            return roads;
        }

        /// <summary>
        /// Checks the four neighbours of every footprint cell, so interior neighbours are tested
        /// too, but they only count if they are roads. AddIfRoad drops duplicates shared by
        /// adjacent cells. For a 1x1 building at (3,3), the tiles checked are (4,3), (3,4), (2,3)
        /// and (3,2).
        /// </summary>
        private static List<Int2> CollectAdjacentRoads(SimWorld world, HashSet<Int2> roadSet, BuildingKind kind, Int2 position)
        {
            var roads = new List<Int2>();
            var bounds = GetFootprintBounds(world, kind, position);

            for (var x = bounds.MinX; x <= bounds.MaxX; x++)
            {
                for (var y = bounds.MinY; y <= bounds.MaxY; y++)
                {
                    AddIfRoad(roadSet, roads, new Int2(x + 1, y));
                    AddIfRoad(roadSet, roads, new Int2(x, y + 1));
                    AddIfRoad(roadSet, roads, new Int2(x - 1, y));
                    AddIfRoad(roadSet, roads, new Int2(x, y - 1));
                }
            }

            // Gives a fixed X-then-Y order, independent of footprint scan order, before any later
            // distance sort.
            SortTiles(roads);
            return roads;
        }

        /// <summary>
        /// Multi-source breadth-first search. Each start records itself as its own parent, which
        /// marks it as a root for ReconstructPath. The first goal taken off the queue is one with
        /// the fewest steps from any start. A start that is also a goal yields a one-tile path.
        /// </summary>
        private static bool TryFindRoadTiles(HashSet<Int2> roadSet, List<Int2> starts, List<Int2> goals, out List<Int2> path)
        {
            path = null;

            var goalSet = new HashSet<Int2>(goals);
            var frontier = new Queue<Int2>();
            var previous = new Dictionary<Int2, Int2>();

            for (var i = 0; i < starts.Count; i++)
            {
                var start = starts[i];
                // Skipping starts already seen keeps a repeated start from being queued twice and
                // overwriting its root mark.
                if (!roadSet.Contains(start) || previous.ContainsKey(start))
                {
                    continue;
                }

                frontier.Enqueue(start);
                previous[start] = start;
            }

            while (frontier.Count > 0)
            {
                var current = frontier.Dequeue();
                if (goalSet.Contains(current))
                {
                    path = ReconstructPath(previous, current);
                    return true;
                }

                AddNeighbor(roadSet, previous, frontier, current, current.X + 1, current.Y);
                AddNeighbor(roadSet, previous, frontier, current, current.X, current.Y + 1);
                AddNeighbor(roadSet, previous, frontier, current, current.X - 1, current.Y);
                AddNeighbor(roadSet, previous, frontier, current, current.X, current.Y - 1);
            }

            return false;
        }

        /// <summary>
        /// The tile is marked visited when it is queued, not when it is taken off, so each road
        /// tile enters the queue at most once and keeps the parent that reached it first.
        /// </summary>
        private static void AddNeighbor(HashSet<Int2> roadSet, Dictionary<Int2, Int2> previous, Queue<Int2> frontier, Int2 parent, int x, int y)
        {
            var neighbor = new Int2(x, y);
            if (!roadSet.Contains(neighbor) || previous.ContainsKey(neighbor))
            {
                return;
            }

            previous[neighbor] = parent;
            frontier.Enqueue(neighbor);
        }

        /// <summary>
        /// Follows parent links from the goal until it reaches a self-parented root, then reverses
        /// the list so it runs from start tile to goal. Every chain ends at a root because only
        /// starts are self-parented.
        /// </summary>
        private static List<Int2> ReconstructPath(Dictionary<Int2, Int2> previous, Int2 end)
        {
            var reversed = new List<Int2>();
            var current = end;
            while (true)
            {
                reversed.Add(current);
                var parent = previous[current];
                if (parent.Equals(current))
                {
                    break;
                }

                current = parent;
            }

            var ordered = new List<Int2>(reversed.Count);
            for (var i = reversed.Count - 1; i >= 0; i--)
            {
                ordered.Add(reversed[i]);
            }

            return ordered;
        }

        /// <summary>
        /// Three road tiles give at most five points: start, three tile centres, then end. All y
        /// values are flattened to 0.
        /// </summary>
        private static Vector3[] BuildWorldRoute(Vector3 start, Vector3 end, List<Int2> roadTiles)
        {
            var points = new List<Vector3>(roadTiles.Count + 2);
            AddWorldPoint(points, start);
            for (var i = 0; i < roadTiles.Count; i++)
            {
                AddWorldPoint(points, CityBlockoutFactory.ToWorld(roadTiles[i]));
            }

            AddWorldPoint(points, end);
            return points.ToArray();
        }

        /// <summary>
        /// Only the last added point is compared. A start standing on the first road tile's centre
        /// collapses into one point, but points that are not consecutive are never merged.
        /// </summary>
        private static void AddWorldPoint(List<Vector3> points, Vector3 point)
        {
            point.y = 0f;
            if (points.Count > 0 && Vector3.Distance(points[points.Count - 1], point) < 0.05f)
            {
                return;
            }

            points.Add(point);
        }

        /// <summary>
        /// Linear scan over all buildings. When footprints overlap, the first building in list
        /// order wins.
        /// </summary>
        private static bool TryFindBuildingAt(SimWorld world, Int2 tile, out SimBuilding building)
        {
            for (var i = 0; i < world.Buildings.Count; i++)
            {
                var candidate = world.Buildings[i];
                if (!ContainsFootprintTile(world, candidate.Kind, candidate.Position, tile))
                {
                    continue;
                }

                building = candidate;
                return true;
            }

            building = null;
            return false;
        }

        private static bool ContainsFootprintTile(SimWorld world, BuildingKind kind, Int2 position, Int2 tile)
        {
            var bounds = GetFootprintBounds(world, kind, position);
            return tile.X >= bounds.MinX && tile.X <= bounds.MaxX && tile.Y >= bounds.MinY && tile.Y <= bounds.MaxY;
        }

        /// <summary>
        /// The footprint is centred on position, with extra cells on the negative side for even
        /// sizes. For example, width 4 at X 10 gives MinX 8 and MaxX 11; width 3 gives 9 to 11.
        /// Sizes below 1 are treated as 1.
        /// </summary>
        private static FootprintBounds GetFootprintBounds(SimWorld world, BuildingKind kind, Int2 position)
        {
            var width = Mathf.Max(1, world.GetFootprintWidth(kind));
            var height = Mathf.Max(1, world.GetFootprintHeight(kind));
            var minX = position.X - (width / 2);
            var minY = position.Y - (height / 2);
            return new FootprintBounds(minX, minY, minX + width - 1, minY + height - 1);
        }

        /// <summary>
        /// Uses a linear duplicate check instead of a set, which keeps the tiles in insertion
        /// order.
        /// </summary>
        private static void AddIfRoad(HashSet<Int2> roadSet, List<Int2> roads, Int2 tile)
        {
            if (!roadSet.Contains(tile))
            {
                return;
            }

            for (var i = 0; i < roads.Count; i++)
            {
                if (roads[i].Equals(tile))
                {
                    return;
                }
            }

            roads.Add(tile);
        }

        /// <summary>
        /// Stable insertion sort by squared distance to the reference point. Exact ties fall back
        /// to CompareTiles, so the order is deterministic.
        /// </summary>
        private static void SortByDistance(List<Int2> tiles, Vector3 reference)
        {
            for (var i = 1; i < tiles.Count; i++)
            {
                var value = tiles[i];
                var j = i - 1;
                while (j >= 0 && CompareDistance(tiles[j], value, reference) > 0)
                {
                    tiles[j + 1] = tiles[j];
                    j--;
                }

                tiles[j + 1] = value;
            }
        }

        private static int CompareDistance(Int2 left, Int2 right, Vector3 reference)
        {
            var leftScore = DistanceScore(left, reference);
            var rightScore = DistanceScore(right, reference);
            if (leftScore != rightScore)
            {
                return leftScore < rightScore ? -1 : 1;
            }

            return CompareTiles(left, right);
        }

        /// <summary>
        /// Squared distance on the XZ plane. It skips the square root but orders tiles the same way
        /// as true distance.
        /// </summary>
        private static float DistanceScore(Int2 tile, Vector3 reference)
        {
            var world = CityBlockoutFactory.ToWorld(tile);
            var dx = world.x - reference.x;
            var dz = world.z - reference.z;
            return (dx * dx) + (dz * dz);
        }

        private static void SortTiles(List<Int2> tiles)
        {
            for (var i = 1; i < tiles.Count; i++)
            {
                var value = tiles[i];
                var j = i - 1;
                while (j >= 0 && CompareTiles(tiles[j], value) > 0)
                {
                    tiles[j + 1] = tiles[j];
                    j--;
                }

                tiles[j + 1] = value;
            }
        }

        /// <summary>
        /// Lexicographic order on X, then Y. For example, (2,5) sorts before (3,0), and (3,0)
        /// before (3,4).
        /// </summary>
        private static int CompareTiles(Int2 left, Int2 right)
        {
            if (left.X != right.X)
            {
                return left.X < right.X ? -1 : 1;
            }

            if (left.Y != right.Y)
            {
                return left.Y < right.Y ? -1 : 1;
            }

            return 0;
        }

        /// <summary>
        /// All four limits are inclusive, so a 1x1 footprint has MinX equal to MaxX.
        /// </summary>
        private readonly struct FootprintBounds
        {
            public FootprintBounds(int minX, int minY, int maxX, int maxY)
            {
                MinX = minX;
                MinY = minY;
                MaxX = maxX;
                MaxY = maxY;
            }

            public int MinX { get; }
            public int MinY { get; }
            public int MaxX { get; }
            public int MaxY { get; }
        }
    }
}
