using RiseOfAges.Unity;
using UnityEngine;
using Xunit;

namespace RiseOfAges.Tests;

/// <summary>
/// Faults the run of every smoke scenario (tools/smoke-all.sh) found, each through the unattended
/// runner as the player starts it: the scene object, the client's start-up hooks, frames until quit.
/// </summary>
[Collection(nameof(EngineLoop))]
public sealed class SmokeFindingsTests : ClientSceneTest
{
    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("RISE_OF_AGES_SMOKE_SCREENSHOT", null);
        Environment.SetEnvironmentVariable("RISE_OF_AGES_SMOKE_SCENARIO", null);
        base.Dispose();
    }

    /// <summary>
    /// The scenario's city connects to the artery and meets tutorial steps while it is built (the
    /// first on a paused world, the second on a world the closed menu lets run); the HUD's notices
    /// of that used to replace the caption before the capture.
    /// </summary>
    [Theory]
    [InlineData("artery_growth", "\nПервые переселенцы свернули с тракта: население ")]
    [InlineData("sprint38_neighbors", "\nСоседи объявились: ")]
    public void ScenarioCaptionIsOnScreenAtTheCaptureDespiteTheHudsOwnNotices(string scenario, string caption)
    {
        string shot = Path.Combine(SaveDirectory, scenario + ".png");
        Environment.SetEnvironmentVariable("RISE_OF_AGES_SMOKE_SCREENSHOT", shot);
        Environment.SetEnvironmentVariable("RISE_OF_AGES_SMOKE_SCENARIO", scenario);
        EngineLoop.LoadScene("RiseOfAges", typeof(RiseOfAgesBootstrap), typeof(StoneAgeHudCanvas));
        EngineLoop.RunInitializeMethods(typeof(RiseOfAgesBootstrap).Assembly);
        for (int frame = 0; frame < 2000 && !EngineLoop.QuitRequested; frame++) EngineLoop.RunFrame();

        Assert.True(EngineLoop.QuitRequested);
        Assert.Equal(0, EngineLoop.ExitCode);
        Assert.True(File.Exists(shot));
        Assert.Contains(EngineLoop.VisibleTexts(), line => line.Contains("  |  тик ", StringComparison.Ordinal) && line.Contains(caption, StringComparison.Ordinal));
    }
}
