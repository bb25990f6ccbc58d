using RiseOfAges.Unity;
using UnityEngine;
using Xunit;

namespace RiseOfAges.Tests;

/// <summary>Client MonoBehaviours running frames on the engine stand-in (which keeps static state, hence one collection).</summary>
[Collection(nameof(EngineLoop))]
public sealed class EngineStandInClientTests
{
    public EngineStandInClientTests() => EngineLoop.Reset();

    [Fact]
    public void SpinMarkerTurnsAroundItsForwardAxisEachFrame()
    {
        var marker = new GameObject("Marker");
        marker.AddComponent<SpinMarker>();

        for (int frame = 0; frame < 30; frame++) EngineLoop.RunFrame();

        // 90 degrees a second for half a simulated second: the right axis has turned 45 degrees about z.
        Vector3 right = marker.transform.right;
        Assert.Equal(0.7071f, right.x, 3);
        Assert.Equal(0.7071f, right.y, 3);
        Assert.Equal(0f, right.z, 3);
    }

    [Fact]
    public void CityCameraControllerPansAlongWorldZWhileWIsHeld()
    {
        var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraObject.AddComponent<Camera>();
        cameraObject.transform.position = new Vector3(13f, 14.5f, -17.5f);
        cameraObject.transform.rotation = Quaternion.Euler(43f, -38f, 0f);
        cameraObject.AddComponent<CityCameraController>();

        // W held for 60 frames, as the player host's input holds a key: pressed in each of them.
        for (int frame = 0; frame < 60; frame++)
        {
            EngineLoop.PressKey(KeyCode.W);
            EngineLoop.RunFrame();
        }
        for (int frame = 0; frame < 120; frame++) EngineLoop.RunFrame();

        // One second at 16 units a second moves the target 16 along world z; the damping then settles on it.
        Vector3 position = Camera.main.transform.position;
        Assert.Equal(13f, position.x, 2);
        Assert.Equal(14.5f, position.y, 2);
        Assert.Equal(-1.5f, position.z, 1);
    }
}
