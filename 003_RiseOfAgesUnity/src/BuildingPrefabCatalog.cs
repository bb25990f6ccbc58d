/*
 * A per-era ScriptableObject asset that holds three arrays of bindings (buildings, general prefabs
 * and map materials) and answers lookups by linear scan. Each Try method takes the first non-null
 * entry that matches. It succeeds only when that entry has a prefab or material. Editor code
 * replaces the era and arrays through SetEntriesForEditor, which turns null arrays into empty
 * ones.
 */
using System;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    [CreateAssetMenu(menuName = "Rise Of Ages/Building Prefab Catalog", fileName = "BuildingPrefabCatalog")]
    public sealed class BuildingPrefabCatalog : ScriptableObject
    {
        [SerializeField] private EraId era = EraId.StoneAge;
        [SerializeField] private BuildingPrefabBinding[] buildings = Array.Empty<BuildingPrefabBinding>();
        [SerializeField] private GeneralPrefabBinding[] generalPrefabs = Array.Empty<GeneralPrefabBinding>();
        [SerializeField] private MapMaterialBinding[] mapMaterials = Array.Empty<MapMaterialBinding>();

        public EraId Era
        {
            get
            {
                return era;
            }
        }

        /// <summary>
        /// Returns the live array rather than a copy, so edits to its elements are seen by the
        /// lookups.
        /// </summary>
        public BuildingPrefabBinding[] BuildingEntries
        {
            get
            {
                return buildings;
            }
        }

        public GeneralPrefabBinding[] GeneralEntries
        {
            get
            {
                return generalPrefabs;
            }
        }

        public MapMaterialBinding[] MapMaterialEntries
        {
            get
            {
                return mapMaterials;
            }
        }

        /// <summary>
        /// Scans in array order and stops at the first non-null entry of the same kind whose
        /// MinLevel..MaxLevel range, both ends inclusive, holds level. Example: two entries of one
        /// kind, levels 1-2 without a prefab and 1-3 with one; level 2 returns false with binding
        /// set to the first, because the second is never reached.
        /// </summary>
        public bool TryGetBuildingPrefab(BuildingKind kind, int level, out BuildingPrefabBinding binding)
        {
            binding = null;
            for (var i = 0; i < buildings.Length; i++)
            {
                var entry = buildings[i];
                if (entry == null || entry.BuildingKind != kind || level < entry.MinLevel || level > entry.MaxLevel)
                {
                    continue;
                }

                // binding is set even without a prefab, so false with a non-null binding means a
                // match lacking its prefab, while null means nothing matched.
                binding = entry;
                return binding.HasPrefab;
            }

            return false;
        }

        /// <summary>
        /// Same first-match rule as the building lookup, keyed by slot alone; later entries with a
        /// duplicate slot are ignored.
        /// </summary>
        public bool TryGetGeneralPrefab(GeneralPrefabSlot slot, out GeneralPrefabBinding binding)
        {
            binding = null;
            for (var i = 0; i < generalPrefabs.Length; i++)
            {
                var entry = generalPrefabs[i];
                if (entry == null || entry.Slot != slot)
                {
                    continue;
                }

                binding = entry;
                return binding.HasPrefab;
            }

            return false;
        }

        /// <summary>
        /// Takes the first entry for the slot and returns false if its Material is null, without
        /// checking later entries for that slot.
        /// </summary>
        public bool TryGetMapMaterial(MapMaterialSlot slot, out Material material)
        {
            material = null;
            for (var i = 0; i < mapMaterials.Length; i++)
            {
                var entry = mapMaterials[i];
                if (entry == null || entry.Slot != slot)
                {
                    continue;
                }

                material = entry.Material;
                return material != null;
            }

            return false;
        }

        /// <summary>
        /// Replaces the era, building entries and general entries but keeps the current map
        /// material array.
        /// </summary>
        public void SetEntriesForEditor(EraId catalogEra, BuildingPrefabBinding[] buildingEntries, GeneralPrefabBinding[] generalEntries)
        {
            SetEntriesForEditor(catalogEra, buildingEntries, generalEntries, mapMaterials);
        }

        public void SetEntriesForEditor(EraId catalogEra, BuildingPrefabBinding[] buildingEntries, GeneralPrefabBinding[] generalEntries, MapMaterialBinding[] mapMaterialEntries)
        {
            era = catalogEra;
            // Null arrays become empty so the lookup loops can read Length safely.
            buildings = buildingEntries ?? Array.Empty<BuildingPrefabBinding>();
            generalPrefabs = generalEntries ?? Array.Empty<GeneralPrefabBinding>();
            mapMaterials = mapMaterialEntries ?? Array.Empty<MapMaterialBinding>();
        }
    }
}
