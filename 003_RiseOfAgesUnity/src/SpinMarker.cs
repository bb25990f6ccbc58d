/*
 * Spins the object about its local forward axis at a configurable number of degrees per second.
 */
using UnityEngine;

namespace RiseOfAges.Unity
{
    public sealed class SpinMarker : MonoBehaviour
    {
        [SerializeField] private float degreesPerSecond = 90.0f;

        private void Update()
        {
            transform.Rotate(Vector3.forward, degreesPerSecond * Time.deltaTime, Space.Self);
        }
    }
}
