/*
 * Holds one serializable entry that maps a building kind and an inclusive level range to an
 * address, an optional prefab, a local scale, an art status and a source asset id. Values come
 * from a constructor or from Unity serialization; the class exposes only getters. The catalog
 * picks an entry by kind and level and reports success through HasPrefab.
 */
using System;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    [Serializable]
    public sealed class BuildingPrefabBinding
    {
        [SerializeField] private BuildingKind buildingKind;
        /// <summary>
        /// Both level bounds default to 1, so an unedited entry matches only level 1 in the
        /// catalog's inclusive range check.
        /// </summary>
        [SerializeField] private int minLevel = 1;
        [SerializeField] private int maxLevel = 1;
        [SerializeField] private string address;
        [SerializeField] private GameObject prefab;
        /// <summary>
        /// Defaults to Vector3.one, the same scale the address-only constructor passes.
        /// </summary>
        [SerializeField] private Vector3 localScale = Vector3.one;
        [SerializeField] private ArtAssetStatus status;
        [SerializeField] private string sourceAssetId;

        public BuildingKind BuildingKind
        {
            get
            {
                return buildingKind;
            }
        }

        public int MinLevel
        {
            get
            {
                return minLevel;
            }
        }

        public int MaxLevel
        {
            get
            {
                return maxLevel;
            }
        }

        public string Address
        {
            get
            {
                return address;
            }
        }

        public GameObject Prefab
        {
            get
            {
                return prefab;
            }
        }

        public Vector3 LocalScale
        {
            get
            {
                return localScale;
            }
        }

        public ArtAssetStatus Status
        {
            get
            {
                return status;
            }
        }

        public string SourceAssetId
        {
            get
            {
                return sourceAssetId;
            }
        }

        public bool HasPrefab
        {
            get
            {
                // Unity's overloaded != makes a destroyed or unassigned prefab count as absent;
                // TryGetBuildingPrefab returns this value as its result.
                return prefab != null;
            }
        }

        /// <summary>
        /// Leaves every field at its initializer default: level range 1 to 1, unit scale, null
        /// prefab.
        /// </summary>
        public BuildingPrefabBinding()
        {
        }

        /// <summary>
        /// Builds an entry with no prefab and unit scale through the full constructor, so HasPrefab
        /// is false for it.
        /// </summary>
        public BuildingPrefabBinding(BuildingKind buildingKind, int minLevel, int maxLevel, string address, ArtAssetStatus status, string sourceAssetId)
            : this(buildingKind, minLevel, maxLevel, address, null, Vector3.one, status, sourceAssetId)
        {
        }

        /// <summary>
        /// Arguments are stored as given; if minLevel exceeds maxLevel, no level passes the
        /// catalog's range check for this entry.
        /// </summary>
        public BuildingPrefabBinding(BuildingKind buildingKind, int minLevel, int maxLevel, string address, GameObject prefab, Vector3 localScale, ArtAssetStatus status, string sourceAssetId)
        {
            this.buildingKind = buildingKind;
            this.minLevel = minLevel;
            this.maxLevel = maxLevel;
            this.address = address;
            this.prefab = prefab;
            this.localScale = localScale;
            this.status = status;
            this.sourceAssetId = sourceAssetId;
        }
    }
}
