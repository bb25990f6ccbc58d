/*
 * Serializable record that links a MapMaterialSlot to an address string, a Material and a source
 * asset id, edited through private serialized fields and read only through getters.
 */
using System;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    [Serializable]
    public sealed class MapMaterialBinding
    {
        [SerializeField] private MapMaterialSlot slot;
        [SerializeField] private string address;
        [SerializeField] private Material material;
        [SerializeField] private string sourceAssetId;

        public MapMaterialSlot Slot { get { return slot; } }
        public string Address { get { return address; } }
        public Material Material { get { return material; } }
        public string SourceAssetId { get { return sourceAssetId; } }

        /// <summary>
        /// Lets Unity serialization create instances; every field stays at its default.
        /// </summary>
        public MapMaterialBinding()
        {
        }

        public MapMaterialBinding(MapMaterialSlot slot, string address, Material material, string sourceAssetId)
        {
            this.slot = slot;
            this.address = address;
            this.material = material;
            this.sourceAssetId = sourceAssetId;
        }
    }
}
