/*
 * Exercises the bootstrap's authority session from end to end. A scene is played with one road
 * command, paused and saved; the saved log is then verified, replayed, edited by hand or
 * truncated, and each case is checked for the verification status it reports. PlayAndSaveSession
 * is the common setup. The session file it writes sits under SaveDirectory, which the constructor
 * creates. A separate test builds a session directly through SimAuthority, and the last test loads
 * a saved era 3 world so that alliance membership is confirmed live before the session is saved
 * and verified.
 */
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using RiseOfAges.Unity;
using UnityEngine;
using Xunit;

namespace RiseOfAges.Tests;

/// <summary>
/// The authority session and the local online host as the player host joins them: the bootstrap
/// records, saves, verifies and replays its session, and hands the alliance directory's results to
/// its world.
/// </summary>
[Collection(nameof(EngineLoop))]
public sealed class AuthorityTests : ClientSceneTest
{
    public AuthorityTests()
    {
        // SaveDirectory comes from the ClientSceneTest base. Both the saved sessions and the save
        // file that TryLoadGame reads are written under it, and CreateDirectory does not fail when
        // the folder already exists.
        Directory.CreateDirectory(SaveDirectory);
    }

    /// <summary>
    /// A road through the bootstrap, then play at speed 3 past the first checkpoint (tick 60) and
    /// save the session.
    /// </summary>
    private static RiseOfAgesBootstrap PlayAndSaveSession()
    {
        GameObject scene = EngineLoop.LoadScene("RiseOfAges", typeof(RiseOfAgesBootstrap), typeof(StoneAgeHudCanvas));
        var bootstrap = scene.GetComponent<RiseOfAgesBootstrap>();
        // Two frames let the scene's components start before the bootstrap is driven.
        RunFrames(2);
        bootstrap.SetPaused(false);
        bootstrap.SetSimSpeed(3);
        bootstrap.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -2), new Int2(5, -4)));
        // Frame count and speed are tied to the asserted tick range of 61 to 66: the world must
        // end just past the tick-60 checkpoint but short of the next one.
        RunFrames(1320);
        bootstrap.SetPaused(true);
        // The bootstrap is paused before saving, so the world's tick cannot move between the save
        // and the tests' reads of it.
        bootstrap.SaveAuthoritySession();
        return bootstrap;
    }

    [Fact]
    public void SavedSessionVerifiesAndReplaysIntoTheWorldThePlayerHad()
    {
        RiseOfAgesBootstrap bootstrap = PlayAndSaveSession();
        SimWorld played = bootstrap.World;
        int tick = played.Tick;
        // The tick is checked against a range rather than an exact value, while the confirmed tick
        // is exactly the last checkpoint reached, 60.
        Assert.InRange(tick, 61, 66);
        Assert.Equal(60, bootstrap.LastServerConfirmedTick);

        AuthorityVerificationResult verification = bootstrap.VerifyAuthoritySession();
        Assert.Equal(AuthorityVerificationStatus.Verified, verification.Status);
        Assert.Equal(60, verification.Tick);

        // Replay builds a fresh world (NotSame) and runs it to the played tick, so its hash and
        // tick must equal the played world's.
        Assert.True(bootstrap.TryReplayLastAuthoritySession(out string message));
        Assert.NotSame(played, bootstrap.World);
        Assert.Equal(played.ComputeHash(), bootstrap.World.ComputeHash());
        Assert.Equal(tick, bootstrap.World.Tick);
        Assert.Contains($"Реплей воспроизведён до тика {tick}", message);
    }

    [Fact]
    public void SessionAlteredByHandReportsDesyncAtTheFirstCheckpointItChanges()
    {
        RiseOfAgesBootstrap bootstrap = PlayAndSaveSession();
        string path = bootstrap.LastAuthoritySessionPath;
        string[] lines = File.ReadAllLines(path);

        // A claimed hash changed: the desync is at its tick, with the claim and the replayed hash.
        int checkpoint = Array.FindIndex(lines, line => line.StartsWith("checkpoint\t60\t", StringComparison.Ordinal));
        uint recorded = Convert.ToUInt32(lines[checkpoint].Split('\t')[2], 16);
        // XOR with 1 flips only the lowest bit of the claimed hash, and X8 writes it back as eight
        // upper-case hex digits in the same format.
        File.WriteAllLines(path, lines.Select((line, i) => i == checkpoint ? $"checkpoint\t60\t{recorded ^ 1U:X8}" : line));
        AuthorityVerificationResult result = bootstrap.VerifyAuthoritySession();
        Assert.Equal(AuthorityVerificationStatus.Desync, result.Status);
        // The expected hash is the edited claim, while the actual one is the replayed hash, which
        // still equals the value originally recorded.
        Assert.Equal((60, recorded ^ 1U, recorded), (result.Tick, result.ExpectedHash, result.ActualHash));
        // A session that fails verification is not replayed, and the message handed back is the
        // verification result's own text.
        Assert.False(bootstrap.TryReplayLastAuthoritySession(out string message));
        Assert.Equal(result.ToString(), message);

        // The road's end moved: the first checkpoint after it was issued (tick 0) no longer matches.
        File.WriteAllLines(path, lines.Select(line => line.StartsWith("command\t", StringComparison.Ordinal) ? line.Replace("\t5\t-4\t", "\t6\t-4\t") : line));
        result = bootstrap.VerifyAuthoritySession();
        Assert.Equal((AuthorityVerificationStatus.Desync, 60, recorded), (result.Status, result.Tick, result.ExpectedHash));
    }

    [Fact]
    public void TruncatedOrUnreadableSessionIsAMalformedLog()
    {
        RiseOfAgesBootstrap bootstrap = PlayAndSaveSession();
        SimWorld played = bootstrap.World;
        string path = bootstrap.LastAuthoritySessionPath;
        string text = File.ReadAllText(path);

        // Three broken logs: the last 8 characters cut off, everything from the first checkpoint
        // on dropped, and a command name the parser does not know.
        foreach (string broken in new[] { text.Substring(0, text.Length - 8), text.Substring(0, text.IndexOf("checkpoint", StringComparison.Ordinal)), text.Replace("PlaceRoad", "PlaceMoat") })
        {
            File.WriteAllText(path, broken);
            Assert.Equal(AuthorityVerificationStatus.MalformedLog, bootstrap.VerifyAuthoritySession().Status);
            Assert.False(bootstrap.TryReplayLastAuthoritySession(out string message));
            Assert.StartsWith("Журнал сессии повреждён", message);
            // A malformed log leaves the current world in place instead of replacing it.
            Assert.Same(played, bootstrap.World);
        }
    }

    [Fact]
    public void BuiltSessionHoldsTheHashOfEveryIntervalAndVerifies()
    {
        EraOneBalance[] catalog = BalanceCsvLoader.LoadEraCatalog(Path.Combine("Assets", "RiseOfAges", "Balance"));
        // With 1000 ticks and an interval of 500, the session holds checkpoints at ticks 0, 500
        // and 1000, as asserted below.
        SimAuthoritySession session = SimAuthority.BuildSession(1, SimDeterminismChecks.StoneAgeReplaySeed, 1000, 500, catalog);

        SimWorld world = SimWorld.CreateStoneAgeSeed(catalog[0], SimDeterminismChecks.StoneAgeReplaySeed, catalog);
        // An independent world from the same seed, advanced 500 ticks, yields the hash the session
        // must hold at its second checkpoint.
        world.AdvanceTicks(500);
        Assert.Equal(new[] { 0, 500, 1000 }, session.Checkpoints.Select(checkpoint => checkpoint.Tick));
        Assert.Equal(world.ComputeHash(), session.Checkpoints[1].WorldHash);
        // The session is written out at tick 1000 and verified from that text, so serialization
        // and replay are checked together.
        Assert.True(SimAuthority.Verify(session.Write(1000), catalog, out SimWorld replayed).IsVerified);
        Assert.Equal(1000, replayed.Tick);
    }

    /// <summary>
    /// A save of a city in era 3 is loaded: the local host creates the city's alliance in its
    /// directory and the world applies the membership it hands on, which the session records too.
    /// </summary>
    [Fact]
    public void FromTheAllianceEraTheDirectorysAllianceReachesTheWorld()
    {
        GameObject scene = EngineLoop.LoadScene("RiseOfAges", typeof(RiseOfAgesBootstrap), typeof(StoneAgeHudCanvas));
        var bootstrap = scene.GetComponent<RiseOfAgesBootstrap>();
        RunFrames(2);
        // The freshly loaded scene starts its city in era 1, so the status text reports the
        // alliance as not yet open.
        Assert.Contains("альянс откроется с эпохи 3, город в эпохе 1", bootstrap.AllianceStatusText);

        EraOneBalance[] catalog = BalanceCsvLoader.LoadEraCatalog(Path.Combine("Assets", "RiseOfAges", "Balance"));
        // catalog[2] is the era 3 balance, so the seeded world starts in the era from which
        // alliances open.
        SimWorld ironAge = SimWorld.CreateStoneAgeSeed(catalog[2], SimDeterminismChecks.StoneAgeReplaySeed, catalog);
        // The snapshot is written under the file name TryLoadGame reads from SaveDirectory.
        File.WriteAllBytes(Path.Combine(SaveDirectory, "riseofages-save.bytes"), SimWorldSnapshotCodec.Serialize(ironAge.CaptureSnapshot()));
        Assert.True(bootstrap.TryLoadGame(out _));
        // Membership is not confirmed straight after loading; it only arrives once frames run.
        Assert.False(bootstrap.AllianceLiveConfirmed);
        bootstrap.SetPaused(false);
        // 61 frames at the default speed are enough for the local host's result to reach the
        // world.
        RunFrames(61);

        SimAllianceReadModel alliance = bootstrap.World.Alliance;
        Assert.True(bootstrap.AllianceLiveConfirmed);
        // Exactly one alliance command is received: the membership the directory created for the
        // city.
        Assert.Equal(1, bootstrap.AllianceReceivedCommands);
        Assert.Equal(("Союз города", SimAllianceRole.Leader, AllianceApi.DefaultMemberLimit), (alliance.AllianceName, alliance.LocalRole, alliance.MemberLimit));
        Assert.Contains("альянс «Союз города», код A-", bootstrap.AllianceStatusText);

        // The session now also contains the membership command, and replaying it must still
        // reproduce every checkpoint.
        bootstrap.SaveAuthoritySession();
        Assert.True(bootstrap.VerifyAuthoritySession().IsVerified);
    }
}
