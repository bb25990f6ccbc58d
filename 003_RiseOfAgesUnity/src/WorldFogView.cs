/*
 * Tracks fog of war over the 69 by 69 tile square from -34 to 34 on each axis, keeping every tile
 * ever seen in a set saved as JSON between sessions. Sync loads the save once, then returns early
 * unless a hash of the world state changed; otherwise it marks tiles in sight of buildings, roads,
 * the artery column or WorldNeighborView positions, rebuilds one fog quad per tile, and saves only
 * if the set grew.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    public sealed class WorldFogView : MonoBehaviour
    {
        private const int MinTile = -34;
        private const int MaxTile = 34;
        private const float TileSize = 1.8f;
        private const float FogHeight = 0.44f;
        private const string SaveFileName = "world_fog_discovery.json";
        /// <summary>
        /// Discovered tiles keyed as "x:y", so (-3, 12) is "-3:12"; the same strings are written to
        /// and read from the save file.
        /// </summary>
        private readonly HashSet<string> _discovered = new HashSet<string>(StringComparer.Ordinal);
        private Mesh _mesh;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;
        /// <summary>
        /// int.MinValue marks that no state has been hashed yet, so the first Sync always builds
        /// the mesh.
        /// </summary>
        private int _lastStateHash = int.MinValue;
        /// <summary>
        /// Set before the file is read so the save is loaded at most once per component, even when
        /// reading fails.
        /// </summary>
        private bool _loaded;

        public void Sync(SimWorld world)
        {
            EnsureComponents();
            LoadDiscovery();
            int stateHash = ComputeStateHash(world);
            // The hash takes in only the era index, building and road counts, the artery flag and
            // building positions, so a change outside these leaves the fog untouched until one of
            // them differs.
            if (stateHash == _lastStateHash) return;
            _lastStateHash = stateHash;
            // Reveal must run before RebuildMesh because GetFogAlpha reads the discovered set; the
            // mesh is rebuilt on any state change, but the file is written only when new tiles
            // were added.
            bool changed = RevealCurrentVision(world);
            RebuildMesh(world);
            if (changed) SaveDiscovery();
        }

        public void ResetDiscovery()
        {
            _discovered.Clear();
            // Forces the next Sync to rebuild even if the world is unchanged, while _loaded stays
            // true so the cleared set is not refilled from disk.
            _lastStateHash = int.MinValue;
            _loaded = true;
            string path = GetSavePath();
            if (File.Exists(path)) File.Delete(path);
        }

        private void EnsureComponents()
        {
            if (_meshFilter == null)
                _meshFilter = gameObject.GetComponent<MeshFilter>();
            if (_meshFilter == null)
                _meshFilter = gameObject.AddComponent<MeshFilter>();
            if (_meshRenderer == null)
            {
                _meshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (_meshRenderer == null)
                    _meshRenderer = gameObject.AddComponent<MeshRenderer>();
                _meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _meshRenderer.receiveShadows = false;
                // The material is set up only when the renderer is first acquired; if the shader
                // is not found the renderer keeps its existing material.
                Shader shader = Shader.Find("RiseOfAges/WorldFogOverlay");
                if (shader != null)
                    _meshRenderer.sharedMaterial = new Material(shader) { name = "WorldFogOverlay_Runtime" };
            }
            if (_mesh == null)
            {
                _mesh = new Mesh { name = "WorldFogMesh" };
                _mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                _mesh.MarkDynamic();
                _meshFilter.sharedMesh = _mesh;
            }
        }

        private bool RevealCurrentVision(SimWorld world)
        {
            bool changed = false;
            for (int x = MinTile; x <= MaxTile; x++)
            for (int y = MinTile; y <= MaxTile; y++)
                if (IsCurrentlyVisible(world, x, y)) changed |= _discovered.Add(GetKey(x, y));
            return changed;
        }

        private void RebuildMesh(SimWorld world)
        {
            // 69 is MaxTile minus MinTile plus one; 4761 tiles give 19044 vertices and 28566
            // triangle indices.
            int tileCount = 69 * 69;
            Vector3[] vertices = new Vector3[tileCount * 4];
            Color32[] colors = new Color32[tileCount * 4];
            int[] triangles = new int[tileCount * 6];
            int tile = 0;
            for (int x = MinTile; x <= MaxTile; x++)
            for (int y = MinTile; y <= MaxTile; y++)
            {
                float alpha = GetFogAlpha(world, x, y);
                int vi = tile * 4;
                int ti = tile * 6;
                float cx = x * TileSize;
                float cz = y * TileSize;
                // Half-width 0.936 makes each quad 1.872 wide on a 1.8 spacing, so neighbouring
                // quads overlap by 0.072.
                float h = TileSize * 0.52f;
                vertices[vi] = new Vector3(cx - h, FogHeight, cz - h);
                vertices[vi + 1] = new Vector3(cx - h, FogHeight, cz + h);
                vertices[vi + 2] = new Vector3(cx + h, FogHeight, cz + h);
                vertices[vi + 3] = new Vector3(cx + h, FogHeight, cz - h);
                // Alpha 0.88 becomes 224, 0.48 becomes 122, 0.32 becomes 82 and 0 stays 0.
                Color32 color = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(alpha * 255f));
                colors[vi] = color; colors[vi + 1] = color; colors[vi + 2] = color; colors[vi + 3] = color;
                triangles[ti] = vi; triangles[ti + 1] = vi + 1; triangles[ti + 2] = vi + 2;
                triangles[ti + 3] = vi; triangles[ti + 4] = vi + 2; triangles[ti + 5] = vi + 3;
                tile++;
            }
            _mesh.Clear();
            _mesh.vertices = vertices;
            _mesh.colors32 = colors;
            _mesh.triangles = triangles;
            _mesh.RecalculateBounds();
        }

        private float GetFogAlpha(SimWorld world, int x, int y)
        {
            // Checks run in priority order: seen tiles are clear, tiles touching a seen tile
            // within the 3 by 3 block are a light edge, the x 27 to 29 column hints at the
            // unconnected artery, and the rest is dense fog.
            if (_discovered.Contains(GetKey(x, y))) return 0f;
            if (HasDiscoveredNeighbor(x, y)) return 0.32f;
            if (!world.IsTradeArteryConnected() && Math.Abs(x - 28) <= 1) return 0.48f;
            return 0.88f;
        }

        private bool IsCurrentlyVisible(SimWorld world, int x, int y)
        {
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                SimBuilding building = world.Buildings[i];
                // Town centres see 6 tiles and other buildings 3, compared as squared distances: a
                // plain building at (0, 0) sees (2, 2) at 8 but not (3, 1) at 10.
                int radius = building.Kind == BuildingKind.TownCenter ? 6 : 3;
                if (DistanceSquared(x, y, building.Position.X, building.Position.Y) <= radius * radius) return true;
            }
            for (int i = 0; i < world.RoadTiles.Count; i++)
                if (DistanceSquared(x, y, world.RoadTiles[i].X, world.RoadTiles[i].Y) <= 2) return true;
            if (world.IsTradeArteryConnected() && Math.Abs(x - 28) <= 1) return true;
            // From era index 2 on, a radius-5 disc around each WorldNeighborView map position is
            // in sight.
            if (world.CurrentEraIndex >= 2)
            {
                Int2[] neighbors = WorldNeighborView.MapPositions;
                for (int i = 0; i < neighbors.Length; i++)
                    if (DistanceSquared(x, y, neighbors[i].X, neighbors[i].Y) <= 25) return true;
            }
            return false;
        }

        private bool HasDiscoveredNeighbor(int x, int y)
        {
            for (int dx = -1; dx <= 1; dx++)
            for (int dy = -1; dy <= 1; dy++)
                if (_discovered.Contains(GetKey(x + dx, y + dy))) return true;
            return false;
        }

        private int ComputeStateHash(SimWorld world)
        {
            int hash = world.CurrentEraIndex * 397;
            hash = hash * 31 + world.Buildings.Count;
            hash = hash * 31 + world.RoadTiles.Count;
            hash = hash * 31 + (world.IsTradeArteryConnected() ? 1 : 0);
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                hash = hash * 31 + world.Buildings[i].Position.X;
                hash = hash * 31 + world.Buildings[i].Position.Y;
            }
            return hash;
        }

        private void LoadDiscovery()
        {
            if (_loaded) return;
            _loaded = true;
            string path = GetSavePath();
            if (!File.Exists(path)) return;
            try
            {
                DiscoverySave save = JsonUtility.FromJson<DiscoverySave>(File.ReadAllText(path));
                if (save?.tiles == null) return;
                for (int i = 0; i < save.tiles.Length; i++) _discovered.Add(save.tiles[i]);
            }
            catch (Exception error)
            {
                Debug.LogWarning("World fog discovery could not be loaded: " + error.Message);
            }
        }

        private void SaveDiscovery()
        {
            try
            {
                string[] tiles = new string[_discovered.Count];
                _discovered.CopyTo(tiles);
                // Ordinal sorting writes the same file for the same set, whatever order the hash
                // set yields.
                Array.Sort(tiles, StringComparer.Ordinal);
                File.WriteAllText(GetSavePath(), JsonUtility.ToJson(new DiscoverySave { tiles = tiles }));
            }
            catch (Exception error)
            {
                Debug.LogWarning("World fog discovery could not be saved: " + error.Message);
            }
        }

        private static int DistanceSquared(int x1, int y1, int x2, int y2)
        {
            int dx = x1 - x2;
            int dy = y1 - y2;
            return dx * dx + dy * dy;
        }

        private static string GetKey(int x, int y) { return x + ":" + y; }
        private static string GetSavePath() { return Path.Combine(Application.persistentDataPath, SaveFileName); }

        /// <summary>
        /// JsonUtility needs the Serializable attribute and a public field; the field name becomes
        /// the JSON key "tiles".
        /// </summary>
        [Serializable]
        private sealed class DiscoverySave
        {
            public string[] tiles = Array.Empty<string>();
        }
    }
}
