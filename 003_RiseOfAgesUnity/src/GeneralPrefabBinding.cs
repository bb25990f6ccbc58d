/*
 * Holds one serializable entry that ties a general prefab slot to an address, an optional prefab,
 * a local scale, an art status and a source asset id. It has the same shape as the building
 * binding but carries no kind or level range. The catalog matches these entries by Slot alone and
 * reports success through HasPrefab.
 */
using System;
using UnityEngine;

namespace RiseOfAges.Unity
{
    [Serializable]
    public sealed class GeneralPrefabBinding
    {
        [SerializeField] private GeneralPrefabSlot slot;
        [SerializeField] private string address;
        [SerializeField] private GameObject prefab;
        [SerializeField] private Vector3 localScale = Vector3.one;
        [SerializeField] private ArtAssetStatus status;
        [SerializeField] private string sourceAssetId;

        public GeneralPrefabSlot Slot
        {
            get
            {
                return slot;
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
                // Unity's overloaded != makes a destroyed or unassigned prefab count as missing;
                // TryGetGeneralPrefab returns this as its result.
                return prefab != null;
            }
        }

        /// <summary>
        /// Leaves the fields at their defaults: null prefab and unit scale.
        /// </summary>
        public GeneralPrefabBinding()
        {
        }

        /// <summary>
        /// Makes an address-only entry by passing a null prefab and Vector3.one, so HasPrefab is
        /// false.
        /// </summary>
        public GeneralPrefabBinding(GeneralPrefabSlot slot, string address, ArtAssetStatus status, string sourceAssetId)
            : this(slot, address, null, Vector3.one, status, sourceAssetId)
        {
        }

        /// <summary>
        /// Stores each argument as given; nothing checks the address or prefab.
        /// </summary>
        public GeneralPrefabBinding(GeneralPrefabSlot slot, string address, GameObject prefab, Vector3 localScale, ArtAssetStatus status, string sourceAssetId)
        {
            this.slot = slot;
            this.address = address;
            this.prefab = prefab;
            this.localScale = localScale;
            this.status = status;
            this.sourceAssetId = sourceAssetId;
        }
    }
}
