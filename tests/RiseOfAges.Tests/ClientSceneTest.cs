using UnityEngine;

namespace RiseOfAges.Tests;

/// <summary>
/// The start the player host gives the client, shared by the tests that load its scene: the engine
/// stand-in reset, the client project's folder as the working directory (the balance and the Earth
/// grid load from there) and a save folder of the test's own.
/// </summary>
public abstract class ClientSceneTest : IDisposable
{
    private readonly string _workingDirectory = Directory.GetCurrentDirectory();

    protected ClientSceneTest()
    {
        EngineLoop.Reset();
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "003_RiseOfAgesUnity"))) dir = dir.Parent!;
        Directory.SetCurrentDirectory(Path.Combine(dir.FullName, "003_RiseOfAgesUnity"));
        Environment.SetEnvironmentVariable("RISE_OF_AGES_PERSISTENT_DATA_PATH", SaveDirectory);
    }

    protected string SaveDirectory { get; } = Path.Combine(Path.GetTempPath(), "roa-" + Guid.NewGuid().ToString("N"));

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        Directory.SetCurrentDirectory(_workingDirectory);
        Environment.SetEnvironmentVariable("RISE_OF_AGES_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(SaveDirectory)) Directory.Delete(SaveDirectory, true);
    }

    protected static void RunFrames(int frames)
    {
        for (int frame = 0; frame < frames; frame++) EngineLoop.RunFrame();
    }
}
