/*
 * Stores a neighbour node's id and display name, the name falling back to the id when null, and
 * publishes the three fixed map tiles around which WorldFogView reveals fog.
 */
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    public sealed class WorldNeighborView : MonoBehaviour
    {
        public static readonly Int2[] MapPositions =
        {
            new Int2(24, 17), new Int2(24, 0), new Int2(24, -17)
        };

        public string NodeId { get; private set; } = string.Empty;
        public string DisplayName { get; private set; } = string.Empty;
        public void Configure(string nodeId, string displayName)
        {
            NodeId = nodeId ?? string.Empty;
            DisplayName = displayName ?? NodeId;
        }
    }
}
