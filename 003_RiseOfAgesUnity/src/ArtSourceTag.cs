/*
 * A component that stores, on its GameObject, the source asset id, address and art status passed
 * to Apply, which sets all three together.
 */
using UnityEngine;

namespace RiseOfAges.Unity
{
    public sealed class ArtSourceTag : MonoBehaviour
    {
        [SerializeField] private string sourceAssetId;
        [SerializeField] private string address;
        [SerializeField] private ArtAssetStatus status;

        public void Apply(string assetId, string prefabAddress, ArtAssetStatus assetStatus)
        {
            sourceAssetId = assetId;
            address = prefabAddress;
            status = assetStatus;
        }
    }
}
