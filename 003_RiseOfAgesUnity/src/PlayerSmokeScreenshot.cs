/*
 * Runs an automated screenshot pass: when a screenshot path arrives on the command line or in an
 * environment variable, it stages one named game scenario, measures the frame rate over a delay,
 * writes a PNG and quits the application. TryStart reads the settings, creates a hidden persistent
 * object and starts CaptureAndQuit on it as a coroutine. CaptureAndQuit calls RunScenario, which
 * finds the scene's RiseOfAgesBootstrap, pauses it and moves its SimWorld forward through static
 * helpers that queue commands, advance ticks and rebuild the city view. Each scenario then sets up
 * HUD panels, selections or a message, and FrameMapCamera points every active camera at a preset
 * spot. The helpers share no mutable fields; all state lives in the bootstrap, its world and its
 * HUD component.
 */
using System;
using System.Collections;
using System.IO;
using RiseOfAges.SimCore;
using RiseOfAges.Server;
using UnityEngine;

namespace RiseOfAges.Unity
{
    /// <summary>
    /// Derives from MonoBehaviour so that an instance can host the capture coroutine. No scene
    /// needs to contain it: TryStart creates the instance at run time. All scenario work goes to
    /// the world and HUD found through FindAnyObjectByType, not to fields of this component, and
    /// every method except CaptureAndQuit is static.
    /// </summary>
    public sealed class PlayerSmokeScreenshot : MonoBehaviour
    {
        /// <summary>
        /// Command-line switches read by TryStart. Each is looked up first in the parsed argument
        /// array, then by text search in the raw command line, and last in a matching environment
        /// variable. Only the screenshot path turns the pass on; delay, building and scenario are
        /// optional and fall back to defaults when blank.
        /// </summary>
        private const string ScreenshotArg = "--riseofages-smoke-screenshot";
        private const string DelayArg = "--riseofages-smoke-delay";
        private const string SelectBuildingArg = "--riseofages-smoke-select-building";
        private const string ScenarioArg = "--riseofages-smoke-scenario";
        /// <summary>
        /// Preferred map tiles for buildings placed by the helpers. SmokeHutTile is also the first
        /// of the three house tiles in PrepareThreeHuts. SmokeBarracksTile has the same numbers as
        /// the HeroHall tile in PrepareActiveAbilityWorld and as the x and z of the
        /// sprint17_barracks camera target. Some helpers pass these tiles straight to
        /// PlaceBuilding. Others first run them through FindBuildTile, which moves the spot when a
        /// building does not fit there.
        /// </summary>
        private static readonly Int2 SmokeHutTile = new Int2(5, -5);
        /// <summary>
        /// The well tile is one step past the end of the road that BuildServedHut lays to (7,-3).
        /// The same tile is the well preview shown by the water_overlay scenario.
        /// </summary>
        private static readonly Int2 SmokeWellTile = new Int2(7, -2);
        private static readonly Int2 SmokeForagerTile = new Int2(-11, 5);
        private static readonly Int2 SmokeWoodcutterTile = new Int2(-11, -4);
        private static readonly Int2 SmokeFieldTile = new Int2(-14, 10);
        private static readonly Int2 SmokeBarracksTile = new Int2(11, 9);

        /// <summary>
        /// Unity calls this automatically once the first scene has loaded, so the pass needs no
        /// object in any scene and is turned on purely from outside the player. With no screenshot
        /// path it logs the argument count and the raw command line, then returns and leaves the
        /// game running normally.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void TryStart()
        {
            string[] args = Environment.GetCommandLineArgs();
            string rawCommandLine = Environment.CommandLine;
            // The sources are checked in this order: parsed argument, raw command line,
            // environment variable. FirstNonEmpty takes the first that is not blank. The raw
            // search also finds forms such as --riseofages-smoke-screenshot=out.png, which the
            // exact-match lookup in GetArgValue never matches.
            string path = FirstNonEmpty(GetArgValue(args, ScreenshotArg), GetRawArgValue(rawCommandLine, ScreenshotArg), Environment.GetEnvironmentVariable("RISE_OF_AGES_SMOKE_SCREENSHOT"));
            if (string.IsNullOrWhiteSpace(path))
            {
                Debug.Log($"RiseOfAges smoke inactive. Args={args.Length} Raw={rawCommandLine}");
                return;
            }

            // Keeps the player updating while its window is unfocused, so the delay loop, frame
            // counting and capture still advance when the run is started in the background.
            Application.runInBackground = true;
            float delay = 4f;
            string delayValue = FirstNonEmpty(GetArgValue(args, DelayArg), GetRawArgValue(rawCommandLine, DelayArg), Environment.GetEnvironmentVariable("RISE_OF_AGES_SMOKE_DELAY"));
            // float.TryParse uses the current culture's number format. A parsed value is clamped
            // to 0.5–30 seconds: 0.1 becomes 0.5 and 60 becomes 30. Text that fails to parse
            // leaves the default of 4 seconds.
            if (!string.IsNullOrWhiteSpace(delayValue) && float.TryParse(delayValue, out float parsedDelay))
            {
                delay = Mathf.Clamp(parsedDelay, 0.5f, 30f);
            }

            string selectedBuilding = FirstNonEmpty(GetArgValue(args, SelectBuildingArg), GetRawArgValue(rawCommandLine, SelectBuildingArg), Environment.GetEnvironmentVariable("RISE_OF_AGES_SMOKE_SELECT_BUILDING"));
            string scenario = FirstNonEmpty(GetArgValue(args, ScenarioArg), GetRawArgValue(rawCommandLine, ScenarioArg), Environment.GetEnvironmentVariable("RISE_OF_AGES_SMOKE_SCENARIO"));
            Debug.Log($"RiseOfAges smoke active. Path={path} Scenario={scenario} Delay={delay:0.00} Args={args.Length}");
            // DontDestroyOnLoad keeps the host object alive across scene loads. HideAndDontSave
            // keeps it out of the hierarchy and out of any saved scene. A coroutine has to run on
            // a component instance, so one is added here instead of running the capture from this
            // static method.
            var smokeObject = new GameObject("PlayerSmokeScreenshot");
            DontDestroyOnLoad(smokeObject);
            smokeObject.hideFlags = HideFlags.HideAndDontSave;
            var smoke = smokeObject.AddComponent<PlayerSmokeScreenshot>();
            smoke.StartCoroutine(smoke.CaptureAndQuit(path, delay, selectedBuilding, scenario));
        }

        /// <summary>
        /// Runs the pass in a fixed order: stage the scenario, count frames over the delay, restage
        /// for sprint37_ names, wait for the end of a rendered frame, write the PNG, then quit. The
        /// process exits with code 1 when Unity returns no screenshot texture and with code 0 after
        /// a successful write.
        /// </summary>
        private IEnumerator CaptureAndQuit(string screenshotPath, float delay, string selectedBuilding, string scenario)
        {
            // Yielding the nested IEnumerator makes Unity run RunScenario to its end before the
            // delay starts. That includes its frame waits and, for the alliance scenarios, up to
            // 45 seconds of waiting for server confirmation.
            yield return RunScenario(scenario, selectedBuilding);
            Debug.Log("RiseOfAges smoke scenario ready: " + scenario);

            // Real time is used instead of scaled game time, so Time.timeScale has no effect on
            // the delay or on the measured rate. Each pass through the loop is one rendered frame,
            // and the counter records it.
            float startTime = Time.realtimeSinceStartup;
            int frames = 0;
            while (Time.realtimeSinceStartup - startTime < delay)
            {
                frames++;
                yield return null;
            }

            // The elapsed time is held at no less than one millisecond, so the division can never
            // be by zero. Example: 240 frames over 4.00 seconds logs fps=60.0 frames=240
            // seconds=4.00.
            float elapsed = Mathf.Max(0.001f, Time.realtimeSinceStartup - startTime);
            Debug.Log($"RiseOfAges smoke fps: scenario={scenario} fps={frames / elapsed:0.0} frames={frames} seconds={elapsed:0.00}");
            // For sprint37_ scenarios the staging runs a second time after the measurement. The
            // scene is then set up again just before the shot instead of being shown as it stands
            // after the delay's frames. All other scenarios are captured as they stand at the end
            // of the delay.
            if (IsAnimationOverhaulScenario(scenario))
            {
                yield return RunScenario(scenario, selectedBuilding);
                Debug.Log("RiseOfAges smoke scenario refreshed before capture: " + scenario);
            }

            // One more frame passes. The coroutine then resumes after that frame's rendering has
            // finished, the point at which ScreenCapture can read a complete image of the screen.
            yield return null;
            yield return new WaitForEndOfFrame();

            // A relative path is resolved against the process's current directory. The parent
            // folder is created first so that File.WriteAllBytes does not fail on a missing
            // directory. CreateDirectory does nothing when the folder already exists, and the
            // check skips a root path, for which GetDirectoryName gives null or empty.
            string fullPath = Path.GetFullPath(screenshotPath);
            string directory = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            Texture2D texture = ScreenCapture.CaptureScreenshotAsTexture();
            if (texture == null)
            {
                Debug.LogError("RiseOfAges smoke screenshot failed: Unity returned no texture.");
                Application.Quit(1);
                yield break;
            }

            // The PNG replaces any file already at that path. The texture was created at run time
            // by CaptureScreenshotAsTexture, so it is destroyed explicitly once its bytes are
            // written.
            File.WriteAllBytes(fullPath, texture.EncodeToPNG());
            Destroy(texture);

            Debug.Log("RiseOfAges smoke screenshot written: " + fullPath);
            // One extra frame passes between logging the written path and quitting with exit code
            // 0.
            yield return null;
            Application.Quit(0);
        }

        /// <summary>
        /// True when the trimmed scenario name starts with sprint37_, ignoring case. It selects the
        /// restage step in CaptureAndQuit. RunScenario makes its own check on the lowercased name,
        /// so both tests agree on which names count.
        /// </summary>
        private static bool IsAnimationOverhaulScenario(string scenario)
        {
            return !string.IsNullOrWhiteSpace(scenario)
                && scenario.Trim().StartsWith("sprint37_", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stages one scenario on the live world. The name is trimmed and lowercased; a blank name
        /// becomes "start", which matches no case label and so takes the default branch. If no
        /// bootstrap with a world is found, nothing is staged and the capture still goes ahead. The
        /// bootstrap is paused before any case runs, so from then on the world moves only when a
        /// helper advances ticks itself.
        /// </summary>
        private static IEnumerator RunScenario(string scenario, string selectedBuilding)
        {
            string normalizedScenario = string.IsNullOrWhiteSpace(scenario) ? "start" : scenario.Trim().ToLowerInvariant();
            // Two frames pass before the bootstrap is looked up. The objects created with the
            // scene get their first frames of updates before the world is read.
            yield return null;
            yield return null;

            RiseOfAgesBootstrap bootstrap = FindAnyObjectByType<RiseOfAgesBootstrap>();
            if (bootstrap == null || bootstrap.World == null)
            {
                yield break;
            }

            SimWorld world = bootstrap.World;
            // The HUD fetched here serves the cases that change nothing in the world. Cases that
            // run helpers calling RebuildCityView fetch it again afterwards. GetHud either returns
            // the component on the bootstrap or adds one, so hud is never null below.
            StoneAgeHudCanvas hud = GetHud(bootstrap);
            bootstrap.SetPaused(true);

            // Most cases follow one pattern: bring the world to a known tick with a deterministic
            // script or a few commands, rebuild the view, then set up the HUD and the camera for
            // the shot. Tick targets are absolute. AdvanceWorldTo(bootstrap, 2600) means "run to
            // tick 2600", not "run 2600 more ticks". The on-screen message text appears in the
            // captured image.
            switch (normalizedScenario)
            {
                case "sprint46_life_overview":
                    // PrepareLiveCity grows the village to tick 3200 by default and syncs
                    // commuters, worksite workers and worker routes into the view. The message
                    // appends the stats string that CityBlockoutFactory returns for that live-city
                    // view.
                    PrepareLiveCity(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.ShowSmokeMessage("Sprint 46 P1: живой город включен. Видимые тела: " + CityBlockoutFactory.GetLiveCityViewStats(bootstrap.transform) + ".");
                    FrameMapCamera("sprint46_life");
                    break;

                case "sprint46_life_close":
                    PrepareLiveCity(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.ShowSmokeMessage("Sprint 46 P1: жители идут дом-работа-дом, рабочие заняты у зданий, переносчики и службы двигаются поверх sim read-model. " + CityBlockoutFactory.GetLiveCityViewStats(bootstrap.transform) + ".");
                    FrameMapCamera("sprint46_commute_close");
                    break;

                case "sprint46_hud_clean":
                    PrepareLiveCity(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.ShowEconomyPanelForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 46 P2: в покое HUD держит ключевые цифры сверху, подробности раскрываются контекстными панелями.");
                    FrameMapCamera("sprint46_life");
                    break;

                case "sprint46_menu":
                    // In this case and below, the third argument to PrepareLiveCity replaces the
                    // default tick of 3200. Examples: 900 or 1200 for the menu backdrops, 2600 for
                    // the upgrade and mobile shots.
                    PrepareLiveCity(bootstrap, world, 1200);
                    hud = GetHud(bootstrap);
                    hud.OpenMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 46 P3: главное меню поверх живой сцены, крупные кнопки и спокойная композиция.");
                    FrameMapCamera("sprint46_life");
                    break;

                case "sprint46_upgrade_juice":
                    PrepareLiveCity(bootstrap, world, 2600);
                    // The upgrade is queued only when a bakery exists, because FindFirstBuildingId
                    // returns 0 when there is none. SelectFirstBuilding then opens the first
                    // mill's card if no bakery is found.
                    int juiceBuildingId = FindFirstBuildingId(world, BuildingKind.Bakery);
                    if (juiceBuildingId > 0)
                    {
                        QueueAndApply(bootstrap, world, SimCommand.UpgradeBuilding(juiceBuildingId));
                    }

                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Bakery, BuildingKind.Mill);
                    hud.ShowSmokeMessage("Sprint 46 P3: апгрейд/работа читаются моделью, карточкой, дымом/искрами и мгновенным откликом HUD.");
                    FrameMapCamera("sprint46_commute_close");
                    break;

                case "sprint46_late_resources":
                    // The industry age script is queued onto the world, then one AdvanceWorldTo
                    // call runs it to tick 4600. The sprint31 late-art and liveness scenarios use
                    // the same pair of calls.
                    SimDeterminismChecks.EnqueueIndustryAgeLadderScript(world);
                    AdvanceWorldTo(bootstrap, 4600);
                    hud = GetHud(bootstrap);
                    hud.ShowEconomyPanelForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 46 P2: поздняя эпоха держит ресурсы группами, а не одной бесконечной строкой.");
                    FrameMapCamera("sprint31_late");
                    break;

                case "sprint46_mobile_hud":
                    // Sets a 720×1280 portrait window before the world is staged. Unity applies a
                    // resolution change at the end of the frame, and the capture happens only
                    // after staging and the measured delay.
                    Screen.SetResolution(720, 1280, false);
                    PrepareLiveCity(bootstrap, world, 2600);
                    hud = GetHud(bootstrap);
                    hud.ShowSmokeMessage("Sprint 46 P2: мобильный layout остается читаемым, с крупными зонами нажатия и без прилипания к краям.");
                    FrameMapCamera("sprint46_life");
                    break;

                case "sprint47_life_walk":
                    // These sprint47 shots close the main menu and hide the HUD through the HUD's
                    // own switch, so only the scene is captured. The camera preset chooses which
                    // part of the live city is framed.
                    PrepareLiveCity(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.SetHudVisibleForSmokeProof(false);
                    FrameMapCamera("sprint47_walk_static");
                    break;

                case "sprint47_worksite":
                    PrepareLiveCity(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.SetHudVisibleForSmokeProof(false);
                    FrameMapCamera("sprint47_worksite_static");
                    break;

                case "sprint47_menu":
                    PrepareLiveCity(bootstrap, world, 900);
                    hud = GetHud(bootstrap);
                    hud.OpenMainMenuForSmokeProof();
                    FrameMapCamera("sprint47_menu");
                    break;

                case "sprint47_mobile_hud":
                    Screen.SetResolution(720, 1280, false);
                    PrepareLiveCity(bootstrap, world, 2600);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    // This mobile shot keeps the HUD visible and forces an immediate refresh here.
                    // RunScenario refreshes it again at its end, because the name does not start
                    // with sprint37_.
                    hud.RefreshNowForSmokeProof();
                    FrameMapCamera("sprint47_mobile");
                    break;

                case "sprint47_upgrade_before":
                    PrepareLiveCity(bootstrap, world, 2600);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.SetHudVisibleForSmokeProof(false);
                    FrameMapCamera("sprint47_upgrade");
                    break;

                case "sprint47_upgrade_after":
                    PrepareLiveCity(bootstrap, world, 2600);
                    // Each call upgrades only the first building of its kind and skips kinds that
                    // are missing. The shot shows whichever of bakery, mill and house exist at
                    // tick 2600.
                    UpgradeFirstForSmoke(bootstrap, world, BuildingKind.Bakery);
                    UpgradeFirstForSmoke(bootstrap, world, BuildingKind.Mill);
                    UpgradeFirstForSmoke(bootstrap, world, BuildingKind.House);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.SetHudVisibleForSmokeProof(false);
                    FrameMapCamera("sprint47_upgrade");
                    break;

                case "sprint47_late_real":
                    // PrepareSingularityLadderForSmoke first rewrites the era transitions and
                    // zeroes every build cost through reflection, then runs the singularity script
                    // to tick 7600. The same 7600 base is used by the ai_spaceport, final-art,
                    // city-life and late-UX shots.
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7600);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowEconomyPanelForSmokeProof();
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint48_characters":
                    PrepareLiveCity(bootstrap, world);
                    // The lineup is created under the bootstrap's transform after the live city is
                    // staged, so the rebuild inside PrepareLiveCity runs before it. The sprint48
                    // character presets aim at points 6 or more units above the ground plane,
                    // unlike the map presets, which aim at y = 0.
                    CityBlockoutFactory.CreateCharacterLineupSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.SetHudVisibleForSmokeProof(false);
                    FrameMapCamera("sprint48_characters");
                    break;

                case "sprint48_character_close":
                    PrepareLiveCity(bootstrap, world, 1200);
                    CityBlockoutFactory.CreateCharacterCloseUpSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.SetHudVisibleForSmokeProof(false);
                    FrameMapCamera("sprint48_character_close");
                    break;

                case "sprint48_upgrade_triptych":
                    PrepareLiveCity(bootstrap, world, 1200);
                    CityBlockoutFactory.CreateLevelTriptychSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.SetHudVisibleForSmokeProof(false);
                    FrameMapCamera("sprint48_triptych");
                    break;

                case "sprint48_upgrade_transition":
                    PrepareLiveCity(bootstrap, world, 2600);
                    UpgradeFirstForSmoke(bootstrap, world, BuildingKind.Bakery);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.SetHudVisibleForSmokeProof(false);
                    FrameMapCamera("sprint48_upgrade_transition");
                    break;

                case "sprint14_menu":
                    // Nothing is staged. The start-of-game world is shown with the main menu open,
                    // using the HUD fetched before the switch.
                    hud.OpenMainMenuForSmokeProof();
                    break;

                case "sprint14_economy":
                    // The village growth script is queued with 50 as its second argument, as in
                    // every other call in this method. The world then runs to tick 2600 before the
                    // economy panel opens and the food_economy tutorial step is forced.
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 2600);
                    hud = GetHud(bootstrap);
                    hud.ShowEconomyPanelForSmokeProof();
                    hud.ForceTutorialStepForSmokeProof("food_economy", false);
                    hud.ShowSmokeMessage("Панель экономики показывает производство, расход, баланс, запас и советника по пищевой цепочке.");
                    break;

                case "sprint14_housing_card":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1800);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.ShowSmokeMessage("Карточка дома показывает жителей, вместимость и прирост мест от следующего улучшения.");
                    break;

                case "sprint14_production_card":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 2600);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Bakery, BuildingKind.Mill);
                    hud.ShowSmokeMessage("Карточка производства показывает факт против номинала и причину простоя, включая топливо пекарни.");
                    break;

                case "sprint14_adjacency":
                    // Shows only a build ghost and places nothing. FindBuildTile keeps (5,0) if a
                    // house fits there; otherwise it searches outward for the nearest tile that
                    // fits.
                    hud.SelectBuildKindForSmokeProof(BuildingKind.House, FindBuildTile(world, BuildingKind.House, new Int2(5, 0)));
                    hud.ShowSmokeMessage("Строить можно рядом с другим зданием: запрещается только реальное пересечение площади.");
                    break;

                case "sprint14_edge_build_camera":
                    // The camera is framed before the placement, and nothing later in this case
                    // reframes it. The captured camera position is whatever the placement, the
                    // rebuild in QueueAndApply and the ghost selection leave behind. The house
                    // goes near (26,-14) and the lumberjack ghost near (24,-17).
                    FrameMapCamera("build_edge");
                    Int2 edgeBuildTile = FindBuildTile(world, BuildingKind.House, new Int2(26, -14));
                    QueueAndApply(bootstrap, world, SimCommand.PlaceBuilding(BuildingKind.House, edgeBuildTile, 1));
                    hud = GetHud(bootstrap);
                    ShowBuildGhost(hud, world, BuildingKind.Lumberjack, new Int2(24, -17));
                    hud.ShowSmokeMessage("После стройки у края карты камера остаётся там же и не сбрасывает зум в центр.");
                    break;

                case "fresh_start":
                    // Only tutorial state changes here. With showImmediateHint false the direct
                    // hint is not forced, while stuck_hint below passes true for the same
                    // build_hut step.
                    hud.ForceTutorialStepForSmokeProof("build_hut", showImmediateHint: false);
                    hud.ShowSmokeMessage("Новый старт: есть только ратуша. Следуй обучению и построй деревню сам.");
                    break;

                case "tutorial_highlight":
                    hud.ForceTutorialStepForSmokeProof("build_hut", showImmediateHint: false);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.House);
                    hud.ShowSmokeMessage("Подсвечивается только текущая цель обучения.");
                    break;

                case "road_required":
                    // The hut goes on SmokeHutTile without the road that BuildHutWithRoad lays
                    // first. The road overlay and the road_to_hut step therefore have a house with
                    // no road to it.
                    BuildHutWithoutRoad(bootstrap, world);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.SetRoadOverlayForSmokeProof(true);
                    hud.ForceTutorialStepForSmokeProof("road_to_hut", showImmediateHint: false);
                    hud.ShowSmokeMessage("Нет дороги: хижина построена, но не связана с ратушей.");
                    break;

                case "water_overlay":
                    // With the road and hut in place, the HUD selects the well as the build kind
                    // on SmokeWellTile and turns on the water overlay. This shows the well's
                    // placement preview without placing it.
                    BuildHutWithRoad(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.SelectBuildKindForSmokeProof(BuildingKind.Well, SmokeWellTile);
                    hud.SetWaterOverlayForSmokeProof(true);
                    hud.ForceTutorialStepForSmokeProof("water_for_homes", showImmediateHint: false);
                    hud.ShowSmokeMessage("Предпросмотр колодца: синяя зона воды видна до постройки.");
                    break;

                case "upgrade_clear":
                    // BuildServedHut adds a second road stretch and a well and runs 180 ticks, so
                    // the house card shows a home that has existed for that long rather than one
                    // just placed.
                    BuildServedHut(bootstrap, world);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.ForceTutorialStepForSmokeProof("grow_population", showImmediateHint: false);
                    hud.ShowSmokeMessage("Карточка показывает условия, запасы, статус, рецепты и прогресс.");
                    break;

                case "alarm":
                    // The forager is placed without a road and 20 ticks run before the road
                    // overlay is turned on. The alarm and sprint13_alarm_focus cases differ only
                    // in that the latter calls FocusFirstAlarmForSmokeProof;
                    // sprint31_alarm_actions adds road framing.
                    BuildForagerAlarm(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.SetRoadOverlayForSmokeProof(true);
                    hud.ForceTutorialStepForSmokeProof("connect_foragers", showImmediateHint: false);
                    hud.ShowSmokeMessage("Панель проблем: нажми проблему, чтобы перейти к зданию и открыть карточку.");
                    break;

                case "sprint13_alarm_focus":
                    BuildForagerAlarm(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.SetRoadOverlayForSmokeProof(true);
                    hud.FocusFirstAlarmForSmokeProof();
                    hud.ShowSmokeMessage("Проблема раскрыта: камера ведет к месту, карточка открыта, ниже есть точное действие.");
                    break;

                case "population_growth":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 3000);
                    hud = GetHud(bootstrap);
                    hud.ForceTutorialStepForSmokeProof("grow_population", showImmediateHint: false);
                    hud.ShowSmokeMessage("Население растет, когда есть жилье, дороги, вода, еда и работа.");
                    break;

                case "stuck_hint":
                    hud.ForceTutorialStepForSmokeProof("build_hut", showImmediateHint: true);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.House);
                    hud.ShowSmokeMessage("Если игрок застрял, подсказка становится прямее после таймера шага.");
                    break;

                case "build":
                    // This case queues the house and advances two ticks itself instead of using
                    // QueueAndApply, then rebuilds the view. It then shows a FarmPlot ghost near
                    // SmokeFieldTile for the next placement.
                    Int2 buildTile = FindBuildTile(world, BuildingKind.House, new Int2(13, -5));
                    world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.House, buildTile));
                    world.AdvanceTicks(2);
                    bootstrap.RebuildCityView();
                    hud = GetHud(bootstrap);
                    ShowBuildGhost(hud, world, BuildingKind.FarmPlot, SmokeFieldTile);
                    hud.ShowSmokeMessage("Хижина поставлена через очередь команд; зеленый призрак готов к следующей постройке.");
                    break;

                case "card":
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.ShowSmokeMessage("Карточка здания: кнопки улучшения и сноса работают как элементы интерфейса.");
                    break;

                case "barracks":
                    // The raid script is queued and the world runs to tick 260. The barracks card
                    // opens if a barracks exists by then, otherwise the town hall card.
                    SimDeterminismChecks.EnqueueRaidCommandScript(world);
                    AdvanceWorldTo(bootstrap, 260);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Barracks, BuildingKind.TownHall);
                    hud.ShowSmokeMessage("Казармы: выбери тип бойца и обучи его через очередь команд.");
                    break;

                case "raid":
                    SimDeterminismChecks.EnqueueRaidCommandScript(world);
                    // The target tick is read after the raid script is queued. NextRaidTick plus
                    // 20 puts the capture 20 ticks past the tick the world reports for the next
                    // raid. Example: with NextRaidTick 1200 the world runs to 1220.
                    AdvanceWorldTo(bootstrap, world.NextRaidTick + 20);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Barracks, BuildingKind.TownHall);
                    hud.ShowSmokeMessage("Налет завершен; потери и последствия показаны в предупреждении.");
                    break;

                case "era2":
                    SimDeterminismChecks.EnqueueRaidCommandScript(world);
                    SimDeterminismChecks.EnqueueEraAdvanceScript(world);
                    AdvanceWorldTo(bootstrap, 12240);
                    hud = GetHud(bootstrap);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.CopperMine);
                    hud.ShowSmokeMessage("Эпоха 2 достигнута: медь и бронза появились в меню строительства.");
                    break;

                case "sprint15_bronze_banner":
                    // PrepareAgeLadderForSmoke replaces the era 1→2 and 2→3 transitions through
                    // reflection before it queues the age ladder script. The sprint15 targets
                    // (340, 820, 1500, 2320) are reached with that altered ladder, while era2
                    // above runs the raid and era scripts to 12240 without it.
                    PrepareAgeLadderForSmoke(bootstrap, world, 340);
                    hud = GetHud(bootstrap);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.TinMine);
                    hud.ForceTutorialStepForSmokeProof("tin_mine", showImmediateHint: false);
                    hud.ShowSmokeMessage("Бронзовый век открыт: появились олово, бронзолитейня, глина и гончарня.");
                    hud.ShowEraBannerForSmokeProof(2);
                    break;

                case "sprint15_bronze_chain":
                    PrepareAgeLadderForSmoke(bootstrap, world, 820);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.BronzeForge, BuildingKind.Potter);
                    hud.ForceTutorialStepForSmokeProof("first_bronze", showImmediateHint: false);
                    hud.ShowSmokeMessage("Бронза делается честно: медь + олово + дерево. Посуда идет из глины через гончарню.");
                    FrameMapCamera("sprint15_bronze");
                    break;

                case "sprint15_home_l4_needs":
                    PrepareAgeLadderForSmoke(bootstrap, world, 1500);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.ShowSmokeMessage("Дома L4 требуют товары бронзового века: бронзовые орудия и посуду, а не только базовую еду.");
                    break;

                case "sprint15_bronze_units":
                    PrepareAgeLadderForSmoke(bootstrap, world, 820);
                    // EnsureBarracksNow places a barracks only if none exists yet, so the unit
                    // picker has a building whose card can open.
                    EnsureBarracksNow(bootstrap, world);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Barracks, BuildingKind.TownHall);
                    hud.SelectUnitForSmokeProof("bronze_spearman");
                    hud.ShowSmokeMessage("В казармах Бронзового века доступны бронзовый копейщик и бронзовый мечник.");
                    break;

                case "sprint15_iron_chain":
                    PrepareAgeLadderForSmoke(bootstrap, world, 2320);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.SteelSmelter, BuildingKind.Loom);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.SteelSmelter);
                    hud.ForceTutorialStepForSmokeProof("first_steel", showImmediateHint: false);
                    hud.ShowSmokeMessage("Железный век открыт: железо + уголь дают сталь; лен и ткацкая открывают ткань для домов L5.");
                    hud.ShowEraBannerForSmokeProof(3);
                    FrameMapCamera("sprint15_iron");
                    break;

                case "sprint30_oil_chain":
                    // The singularity ladder shots differ only in their target tick (4960, 5360,
                    // 6380, 7180 or 7600) and in which cards, build categories and era banner they
                    // show. Messages that call world.Get show resource amounts as they stand at
                    // that tick.
                    PrepareSingularityLadderForSmoke(bootstrap, world, 4960);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Refinery, BuildingKind.OilWell);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.Refinery);
                    hud.ForceTutorialStepForSmokeProof("oil_age", showImmediateHint: false);
                    hud.ShowSmokeMessage("Эпоха нефти открыта: скважина качает нефть, НПЗ делает топливо и пластик, электростанция питает промышленность.");
                    hud.ShowEraBannerForSmokeProof(5);
                    FrameMapCamera("sprint30_oil");
                    break;

                case "sprint30_electronics":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 5360);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.ElectronicsFactory, BuildingKind.PowerPlant);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.ElectronicsFactory);
                    hud.ShowSmokeMessage($"Электроника в производстве: ресурсы нефть {world.Get(ResourceId.Oil)}, топливо {world.Get(ResourceId.Fuel)}, пластик {world.Get(ResourceId.PlasticGoods)}, электричество {world.Get(ResourceId.ElectricPower)}, электроника {world.Get(ResourceId.Electronics)}.");
                    FrameMapCamera("sprint30_oil");
                    break;

                case "sprint30_singularity_banner":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 6380);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.SiliconMine, BuildingKind.ChipFactory);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.ChipFactory);
                    hud.ForceTutorialStepForSmokeProof("silicon_to_chips", showImmediateHint: false);
                    hud.ShowSmokeMessage("Эпоха сингулярности открыта: кремний запускает цепочку чипов, данных, ИИ-ядра и космопорта.");
                    hud.ShowEraBannerForSmokeProof(6);
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint30_ai_spaceport":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7600);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Spaceport, BuildingKind.AiCore);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.Spaceport);
                    hud.ShowSmokeMessage($"Финальная цепочка видна в городе: кремний {world.Get(ResourceId.Silicon)}, чипы {world.Get(ResourceId.Chips)}, данные {world.Get(ResourceId.DataPackets)}, ИИ {world.Get(ResourceId.AiCores)}, косм. модуль {world.Get(ResourceId.SpaceModules)}.");
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint34_singularity_path":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7180);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.DataCenter, BuildingKind.ChipFactory);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.DataCenter);
                    hud.ForceTutorialStepForSmokeProof("data_center", showImmediateHint: false);
                    hud.ShowSmokeMessage($"Путь к сингулярности: кремний {world.Get(ResourceId.Silicon)}, чипы {world.Get(ResourceId.Chips)}, данные {world.Get(ResourceId.DataPackets)}, ИИ {world.Get(ResourceId.AiCores)}.");
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint34_ai_spaceport":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7600);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.AiCore, BuildingKind.Spaceport);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.Spaceport);
                    hud.ShowSmokeMessage("ИИ-ядро и космопорт стали верхним игровым проектом: космопорт ждёт ИИ-ядро, машины и топливо.");
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint34_victory":
                    // PrepareSingularityWinForSmoke runs its script to tick 12000. The message
                    // reads SingularityVictoryTick and the world hash from that state, formatted
                    // as eight hex digits.
                    PrepareSingularityWinForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Spaceport, BuildingKind.AiCore);
                    hud.ShowSmokeMessage($"Веха сингулярности: запуск на тике {world.SingularityVictoryTick}, хеш {world.ComputeHash():X8}. Игра продолжается.");
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint38_milestone":
                    PrepareSingularityWinForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage($"Сингулярность стала вехой на тике {world.SingularityVictoryTick}: игра продолжается в высшей лиге.");
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint38_fog_start":
                    // The fog reset acts on the view under the bootstrap's transform. The rebuild
                    // that follows draws the city with no ticks advanced.
                    CityBlockoutFactory.ResetWorldFog(bootstrap.transform);
                    bootstrap.RebuildCityView();
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Новый мир: ратуша видна, тракт вдали задаёт направление, остальная карта скрыта туманом.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint38_neighbors":
                    // The fog is reset before the age ladder is staged to tick 280, so the rebuild
                    // inside AdvanceWorldTo runs after the reset.
                    CityBlockoutFactory.ResetWorldFog(bootstrap.transform);
                    PrepareAgeLadderForSmoke(bootstrap, world, 280);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowEraBannerForSmokeProof(2);
                    hud.ShowWorldMapNodeForSmokeProof("forest_clans");
                    hud.ShowSmokeMessage("Соседи объявились: три ИИ-города открыты у тракта и доступны для дипломатии.");
                    FrameMapCamera("sprint38_neighbor");
                    break;

                case "sprint38_allied_aid_route":
                    // PrepareSocialForSmoke adds a fixed set of social commands on top of the
                    // shortened age ladder. The targets 1380, 1600 and 2405 pick points on that
                    // same tick scale for the route, player-aid and battle shots.
                    PrepareSocialForSmoke(bootstrap, world, 1380);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage($"Союзная помощь едет по тракту: отрядов в пути {world.SocialPrestige.AidMissions.Length}, до набега {world.NextRaidTick - world.Tick} тиков.");
                    FrameMapCamera("sprint38_artery");
                    break;

                case "sprint38_player_aid":
                    PrepareSocialForSmoke(bootstrap, world, 1600);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowWorldMapNodeForSmokeProof("forest_clans");
                    hud.ShowSmokeMessage($"Игрок отправил бойцов Лесным кланам: активных миссий помощи {world.SocialPrestige.AidMissions.Length}.");
                    FrameMapCamera("sprint38_artery");
                    break;

                case "sprint38_allied_aid_battle":
                    PrepareSocialForSmoke(bootstrap, world, 2405);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage($"Набег разыгран с прибывшими союзниками: боевых событий {world.BattleEvents.Count}, исход {world.LastRaidWinner}.");
                    FrameMapCamera("sprint38_aid_city");
                    break;

                case "sprint38_joint_attack":
                    // PrepareCyberPrestigeForSmoke applies the fast singularity configuration and
                    // runs the cyber prestige script to the given tick: 17820, 11650 and 19000
                    // across the three prestige shots.
                    PrepareCyberPrestigeForSmoke(bootstrap, world, 17820);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowPrestigePanelForSmokeProof();
                    hud.ShowWorldMapNodeForSmokeProof("potter_guilds");
                    hud.ShowSmokeMessage($"Совместный поход разыгран: союзники добавили отряд, рейтинг престижа {world.SocialPrestige.PrestigeRating}, боёв {world.BattleEvents.Count}.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint38_match_reject":
                    PrepareCyberPrestigeForSmoke(bootstrap, world, 11650);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowPrestigePanelForSmokeProof();
                    hud.ShowWorldMapNodeForSmokeProof("potter_guilds");
                    hud.ShowSmokeMessage("Матчмейкинг блокирует слишком сильную цель и показывает точный допустимый коридор.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint38_prestige":
                    PrepareCyberPrestigeForSmoke(bootstrap, world, 19000);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowPrestigePanelForSmokeProof();
                    hud.ShowSmokeMessage($"Бесконечное кибер-древо: три ветки куплены, престиж {world.SocialPrestige.PrestigeRating}, сила {world.SocialPrestige.PlayerPowerRating}.");
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint39_alliance_alpha":
                    // The alliance shots wait up to 45 real seconds for live confirmation before
                    // the HUD is set up; the yield works because RunScenario is itself a
                    // coroutine. On a timeout the scene is still staged and captured, with
                    // whatever status and counts the bootstrap holds.
                    yield return WaitForAllianceProof(bootstrap);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowAlliancePanelForSmokeProof();
                    hud.ShowSmokeMessage($"Живой альянс подтверждён сервером: команды {bootstrap.AllianceReceivedCommands}, участников {world.Alliance.Members.Length}, совместных войн {world.Alliance.WarResults.Length}.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint39_alliance_beta":
                    yield return WaitForAllianceProof(bootstrap);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowWorldMapNodeForSmokeProof("player_alpha");
                    hud.ShowSmokeMessage("Город союзника пришёл из последнего авторитетного чекпойнта. Сервер: " + bootstrap.AllianceStatusText + ".");
                    FrameMapCamera("sprint38_neighbor");
                    break;

                case "sprint39_season":
                    yield return WaitForAllianceProof(bootstrap);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowAlliancePanelForSmokeProof();
                    hud.ShowSmokeMessage($"Сезон {world.Alliance.SeasonName}: место #{world.Alliance.ClanRank}, вклад игрока {world.Alliance.PlayerContribution}, престиж {world.Alliance.AlliancePrestige}.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint40_alliance_create":
                    // PrepareAllianceForSmoke runs the alliance script to tick 3600. The create,
                    // join and roster shots all start from that same state.
                    PrepareAllianceForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowAlliancePanelForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 40: игрок создал альянс, получил крупный код приглашения и может скопировать его другу.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint40_alliance_join":
                    PrepareAllianceForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowWorldMapNodeForSmokeProof("player_beta");
                    hud.ShowSmokeMessage("Sprint 40: друг ввёл код, его город появился на карте мира, доступны торговля и помощь.");
                    FrameMapCamera("sprint38_neighbor");
                    break;

                case "sprint40_alliance_roster":
                    PrepareAllianceForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowAlliancePanelForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint 40: ростер, роли, сезон и журнал видны из одного экрана. Участников {world.Alliance.Members.Length}/{world.Alliance.MemberLimit}.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint40_alliance_errors":
                    // Nothing is staged for this shot. The alliance panel opens on the
                    // start-of-game world.
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowAlliancePanelForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 40: офлайн-режим честен, а ошибки объясняют причину: неверный код, альянс полон, сервер недоступен или нужна эпоха 3.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint41_high_stakes":
                    // The opt-in command is queued straight onto the world and takes effect within
                    // the run that AdvanceWorldTo makes to tick 80.
                    world.EnqueueCommand(SimCommand.SetHighStakesOptIn(true, 20000, 20));
                    AdvanceWorldTo(bootstrap, 80);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowAlliancePanelForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 41: высокая лига включается добровольно с эпохи 4; мирный режим не атакуется.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint41_vassal":
                    // The vassal script runs to 700, 2300 or 5200 depending on the shot. In the
                    // migration message only the event count is read from the world; the other
                    // figures are fixed text.
                    PrepareVassalForSmoke(bootstrap, world, 700);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowAlliancePanelForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint 41: город стал вассалом, дань {world.Vassalage.TributePercent}%, событий {world.Vassalage.Events.Length}.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint41_suzerain":
                    PrepareVassalForSmoke(bootstrap, world, 2300);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowAlliancePanelForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint 41: город получил вассала, подчинённых {world.Vassalage.Vassals.Length}/{world.Vassalage.MaxVassals}.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint41_migration":
                    PrepareVassalForSmoke(bootstrap, world, 5200);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowAlliancePanelForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint 41: перенос столицы завершён, канон 5200 = 48608AC4, событий {world.Vassalage.Events.Length}.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint42_earth_land":
                    // The Earth shots build on a late-era base at tick 7600, then run a further
                    // land or territory-war timeline whose ticks are set relative to the tick the
                    // world reached.
                    PrepareEarthLandForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowEarthPanelForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint 42: земля и гражданство видны в UI. Канон EarthLand 2600 = E6BD67CE, текущих участков {world.Earth.Lands.Length}.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint43_earth_war":
                    PrepareEarthWarForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowEarthPanelForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint 43: голосование и войны за квадраты видны в UI. Канон TerritoryWar 6400 = EEC5D530, войн {world.Earth.Wars.Length}.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint44_globe":
                    PrepareEarthWarForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    // The globe opens on a square id with a second argument of 0, 1 or 2 across
                    // the globe, vote and war shots. The war shot uses DE-117, the square the war
                    // timeline fights over.
                    hud.ShowEarthGlobeForSmokeProof("FR-042", 0);
                    hud.ShowSmokeMessage("Sprint 44: интерактивный глобус - слой владений, выбор квадрата, покупка/гражданство из карточки.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint44_vote":
                    PrepareEarthWarForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowEarthGlobeForSmokeProof("FR-042", 1);
                    hud.ShowSmokeMessage("Sprint 44: голосования и экономика страны доступны с карты Земли.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint44_war":
                    PrepareEarthWarForSmoke(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowEarthGlobeForSmokeProof("DE-117", 2);
                    hud.ShowSmokeMessage("Sprint 44: слой войн подсвечивает оспариваемые квадраты и открывает отправку отряда.");
                    FrameMapCamera("sprint38_world");
                    break;

                case "sprint35_final_art":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7600);
                    // Both art proof sets are created after the ladder reaches 7600. The HUD is
                    // hidden last, after the message is set and the camera framed.
                    CityBlockoutFactory.CreateLateEraArtSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    CityBlockoutFactory.CreateFutureEraArtSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 35: ключевые здания получили финальный view-проход, маркеры эпох, огни и эффекты работы.");
                    FrameMapCamera("sprint35_final_art");
                    hud.SetHudVisibleForSmokeProof(false);
                    break;

                case "sprint35_city_life":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7600);
                    CityBlockoutFactory.CreateFutureEraArtSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 35: рабочие, инженеры, караваны и производственные эффекты оживляют город без изменения SimCore.");
                    FrameMapCamera("sprint35_city_life");
                    hud.SetHudVisibleForSmokeProof(false);
                    break;

                case "sprint37_workers":
                    // The sprint37 cases advance no ticks; they build the animation proof scene
                    // and frame it. Their names start with sprint37_, so CaptureAndQuit runs this
                    // staging again just before the capture, and the HUD refresh at the end of
                    // RunScenario is skipped.
                    CityBlockoutFactory.CreateAnimationOverhaulSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 37: профессии различаются позами, инструментами, работой и переноской груза.");
                    FrameMapCamera("sprint37_workers");
                    hud.SetHudVisibleForSmokeProof(false);
                    break;

                case "sprint37_hero_battle":
                    CityBlockoutFactory.CreateAnimationOverhaulSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 37: герой, стражники и рейдеры получили атаки, способность, победную позу и падение.");
                    FrameMapCamera("sprint37_battle");
                    hud.SetHudVisibleForSmokeProof(false);
                    break;

                case "sprint37_buildings_vfx":
                    CityBlockoutFactory.CreateAnimationOverhaulSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 37: здания оживают — стройка растет, детали пульсируют, печь дымит, кузня искрит, ИИ светится.");
                    FrameMapCamera("sprint37_vfx");
                    hud.SetHudVisibleForSmokeProof(false);
                    break;

                case "sprint37_overview":
                    CityBlockoutFactory.CreateAnimationOverhaulSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 37: общий view-only прогон анимаций, VFX и освещения без изменения SimCore.");
                    FrameMapCamera("sprint37_overview");
                    hud.SetHudVisibleForSmokeProof(false);
                    break;

                case "sprint35_late_ux":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7600);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowEconomyPanelForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 35: верхняя строка ресурсов сгруппирована по цепочкам, поздние панели читаются без наложения.");
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint35_late_ux_720":
                    // Unlike the 720×1280 mobile shots, this one sets a 1280×720 landscape window
                    // before staging the late ladder.
                    Screen.SetResolution(1280, 720, false);
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7600);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowEconomyPanelForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 35: узкое окно 1280x720 сохраняет читаемые группы ресурсов и поздние панели.");
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint35_world_ux":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7600);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowWorldMapForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 35: карта мира и экономика соседей остаются читаемыми рядом с поздним ресурсным HUD.");
                    FrameMapCamera("sprint30_singularity");
                    break;

                case "sprint32_era5_art":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 5360);
                    CityBlockoutFactory.CreateFutureEraArtSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 32: здания эпохи нефти получили детализированные композиты, рабочие props и URP/Lit эффекты.");
                    FrameMapCamera("sprint32_era5");
                    hud.SetHudVisibleForSmokeProof(false);
                    break;

                case "sprint32_era6_art":
                    PrepareSingularityLadderForSmoke(bootstrap, world, 7600);
                    CityBlockoutFactory.CreateFutureEraArtSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    hud = GetHud(bootstrap);
                    hud.CloseMainMenuForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 32: кремний, чипы, дата-центр, ИИ-ядро и космопорт сведены в один читаемый визуальный двор.");
                    FrameMapCamera("sprint32_era6");
                    hud.SetHudVisibleForSmokeProof(false);
                    break;

                case "sprint10c_overlap":
                    // Shows a house ghost at (2,0) exactly as given, without FindBuildTile, so the
                    // given tile is shown even where a house does not fit.
                    hud.SelectBuildKindForSmokeProof(BuildingKind.House, new Int2(2, 0));
                    hud.ShowSmokeMessage("Проверка размещения: красный призрак показывает только реальное пересечение площади здания.");
                    break;

                case "sprint10c_road_connected":
                    BuildHutWithRoad(bootstrap, world);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.SetRoadOverlayForSmokeProof(true);
                    hud.ShowSmokeMessage("Проверка дорог: дорога у края площади здания подключает хижину на следующем тике.");
                    break;

                case "sprint10c_woodcutter":
                    // BuildWoodcutterWithRoad lays the starter road grid, places the lumberjack
                    // and runs 600 ticks before the lumberjack category and card are opened.
                    BuildWoodcutterWithRoad(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.SelectBuildCategoryForSmokeProof(BuildingKind.Lumberjack);
                    SelectFirstBuilding(hud, world, BuildingKind.Lumberjack, BuildingKind.TownHall);
                    hud.ShowSmokeMessage("Проверка ремесла: лесоруб открыт с начала и имеет видимых рабочих.");
                    break;

                case "sprint10c_production_card":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 2200);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Lumberjack, BuildingKind.FarmPlot);
                    hud.ShowSmokeMessage("Проверка производства: карточки показывают роль, рецепт, запасы, рабочих и прогресс.");
                    break;

                case "sprint10c_workers":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1800);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.FarmPlot, BuildingKind.Lumberjack);
                    hud.ShowSmokeMessage("Проверка рабочих: занятые здания имеют локальных рабочих, а логистика ходит по маршрутам.");
                    break;

                case "sprint13_priority":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1200);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.FarmPlot, BuildingKind.Lumberjack);
                    hud.ShowSmokeMessage("Приоритеты рабочих: здание можно поставить выше/ниже, частичная занятость дает медленную работу.");
                    break;

                case "sprint13_barracks":
                    SimDeterminismChecks.EnqueueRaidCommandScript(world);
                    AdvanceWorldTo(bootstrap, 1400);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Barracks, BuildingKind.TownHall);
                    hud.ShowSmokeMessage("Казармы показывают доступных рекрутов, очередь обучения и гарнизон. Рекрут уходит из населения.");
                    break;

                case "sprint13b_ui_card":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 2200);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Bakery, BuildingKind.FarmPlot);
                    hud.ShowSmokeMessage("Sprint 13B: карточка открыта без наложения торговли и эпохи; длинные строки переносятся.");
                    break;

                case "sprint13b_professions_food":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1900);
                    // HideHud deactivates every active Canvas, so these shots show only the map.
                    // The HUD component itself stays, and the refresh at the end of RunScenario
                    // still runs on it.
                    HideHud();
                    FrameMapCamera("prof_food");
                    break;

                case "sprint13b_professions_industry":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1900);
                    HideHud();
                    FrameMapCamera("prof_industry");
                    break;

                case "sprint13b_market_storage":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1900);
                    HideHud();
                    FrameMapCamera("prof_market_storage");
                    break;

                case "sprint13b_era2_professions":
                    AdvanceWorldTo(bootstrap, 80);
                    CityBlockoutFactory.CreateEraTwoProfessionSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    HideHud();
                    FrameMapCamera("prof_era2");
                    break;

                case "map_overview":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1200);
                    HideHud();
                    FrameMapCamera("overview");
                    break;

                case "map_water":
                    // The starter road grid is queued and the world runs to tick 40. The other
                    // map_ shots except map_road and map_overview only run to 40 without queuing
                    // anything.
                    SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
                    AdvanceWorldTo(bootstrap, 40);
                    HideHud();
                    FrameMapCamera("water");
                    break;

                case "map_forest":
                    AdvanceWorldTo(bootstrap, 40);
                    HideHud();
                    FrameMapCamera("forest");
                    break;

                case "map_road":
                    BuildHutWithRoad(bootstrap, world);
                    HideHud();
                    FrameMapCamera("road");
                    break;

                case "map_edge":
                    AdvanceWorldTo(bootstrap, 40);
                    HideHud();
                    FrameMapCamera("edge");
                    break;

                case "map_ground_close":
                    AdvanceWorldTo(bootstrap, 40);
                    HideHud();
                    FrameMapCamera("ground_close");
                    break;

                case "map_grass_close":
                    AdvanceWorldTo(bootstrap, 40);
                    HideHud();
                    FrameMapCamera("grass_close");
                    break;

                case "map_bridge":
                    AdvanceWorldTo(bootstrap, 40);
                    HideHud();
                    FrameMapCamera("bridge");
                    break;

                case "artery_start":
                    // The three artery cases show different states. artery_start runs to tick 40
                    // with no connection. artery_connect lays the road along y=1 from x=2 to x=28.
                    // artery_growth grows the village to 1200 and reads the citizen and
                    // immigration counts.
                    AdvanceWorldTo(bootstrap, 40);
                    hud = GetHud(bootstrap);
                    hud.SetRoadOverlayForSmokeProof(true);
                    hud.ShowSmokeMessage("Город не подключён к тракту: переселенцы и караваны идут мимо.");
                    FrameMapCamera("artery");
                    break;

                case "artery_connect":
                    ConnectTradeArteryNow(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.SetRoadOverlayForSmokeProof(true);
                    hud.ShowSmokeMessage("Город подключён к тракту: миграция открыта, будущая торговля пойдёт по этой артерии.");
                    FrameMapCamera("artery");
                    break;

                case "artery_growth":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1200);
                    hud = GetHud(bootstrap);
                    hud.SetRoadOverlayForSmokeProof(true);
                    hud.ShowSmokeMessage($"Первые переселенцы свернули с тракта: население {world.Citizens.Count}, иммиграций {world.ImmigrationCount}.");
                    FrameMapCamera("artery");
                    break;

                case "trade_screen":
                    // The trade script is queued and the world runs to 1900 for the screen and
                    // caravan shots. The balance shot runs to 7000 and reads the route count, the
                    // caravan count and the trade balance.
                    SimDeterminismChecks.EnqueueTradeScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1900);
                    hud = GetHud(bootstrap);
                    hud.ShowTradePanelForSmokeProof();
                    hud.ShowSmokeMessage("Торговля открыта: страны, курсы, импорт, экспорт и активные маршруты управляются кнопками панели.");
                    FrameMapCamera("overview");
                    break;

                case "trade_caravan":
                    SimDeterminismChecks.EnqueueTradeScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1900);
                    hud = GetHud(bootstrap);
                    hud.ShowTradePanelForSmokeProof();
                    hud.ShowSmokeMessage("Физические торговые караваны идут от тракта к складу и обратно по активным маршрутам.");
                    FrameMapCamera("artery");
                    break;

                case "trade_balance":
                    SimDeterminismChecks.EnqueueTradeScript(world, 50);
                    AdvanceWorldTo(bootstrap, 7000);
                    hud = GetHud(bootstrap);
                    hud.ShowTradePanelForSmokeProof();
                    hud.ShowSmokeMessage($"Баланс торговли: маршрутов {world.Trade.Routes.Length}, караванов в пути {world.Trade.Caravans.Length}, итог {world.Trade.TradeBalance}.");
                    FrameMapCamera("overview");
                    break;

                case "host_world_client":
                    // Only a message and the overview framing are set. These two cases change no
                    // world state themselves.
                    hud.ShowSmokeMessage("Live online host-world: клиент получает авторитетные хеши от LAN/localhost-сервера; статус виден в верхней строке.");
                    FrameMapCamera("overview");
                    break;

                case "host_world_desync":
                    hud.ShowSmokeMessage("Live host-world desync demo: клиент намеренно портит полученный хеш, чтобы показать красный рассинхрон.");
                    FrameMapCamera("overview");
                    break;

                case "server_status":
                    // The road is queued through the bootstrap's own EnqueueCommand instead of
                    // world.EnqueueCommand. The world then runs to tick 520, and the message reads
                    // the bootstrap's last confirmed server tick and session file path.
                    bootstrap.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -2), new Int2(5, -4)));
                    AdvanceWorldTo(bootstrap, 520);
                    hud = GetHud(bootstrap);
                    hud.ShowSmokeMessage($"Сервер подтверждает мир: тик {bootstrap.LastServerConfirmedTick}, файл {bootstrap.LastAuthoritySessionPath}.");
                    FrameMapCamera("overview");
                    break;

                case "server_replay":
                    bootstrap.EnqueueCommand(SimCommand.PlaceRoad(new Int2(2, -2), new Int2(5, -4)));
                    AdvanceWorldTo(bootstrap, 520);
                    // The session is saved before the replay is tried, so the replay has a session
                    // from this run. The out message, whether the replay succeeded or failed,
                    // becomes the on-screen text over the open main menu.
                    bootstrap.SaveAuthoritySession();
                    bootstrap.TryReplayLastAuthoritySession(out string replayMessage);
                    hud = GetHud(bootstrap);
                    hud.OpenMainMenuForSmokeProof();
                    hud.ShowSmokeMessage(replayMessage);
                    FrameMapCamera("overview");
                    break;

                case "server_desync":
                    // Builds a session from fixed arguments and the balance catalog loaded from
                    // Assets/RiseOfAges/Balance, a path relative to the current directory. XOR
                    // with 1 flips the lowest bit of the checkpoint hash, so the claimed value
                    // differs from the expected one in exactly one bit. Example: 0x00000010 would
                    // be claimed as 0x00000011.
                    var session = SimAuthority.BuildSession(1, 5926628310940636229UL, 1000, 500, BalanceCsvLoader.LoadEraCatalog(Path.Combine("Assets", "RiseOfAges", "Balance")));
                    uint wrongHash = (session.Checkpoints.Count > 1 ? session.Checkpoints[1].WorldHash : 0) ^ 0x00000001U;
                    hud.ShowSmokeMessage($"Демо рассинхрона: тик 500, ожидалось {session.Checkpoints[1].WorldHash:X8}, заявлено {wrongHash:X8}.");
                    FrameMapCamera("overview");
                    break;

                case "sprint19_base_fill":
                    // PrepareThreeHuts reaches tick 30, and this case then continues to 140. The
                    // sprint18_huts cases use the same setup with targets 80, 140 and 260 for the
                    // early, middle and full settlement shots.
                    PrepareThreeHuts(bootstrap, world);
                    AdvanceWorldTo(bootstrap, 140);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    // BuildHousingMessage lists residents over capacity for each house. The label
                    // passed in is the wait text the world reports for the first house.
                    hud.ShowSmokeMessage("Sprint 19: подключенные дома показывают честный прогресс заселения. " + BuildHousingMessage(world, world.GetHomeCapacityWaitText(FindFirstBuildingId(world, BuildingKind.House))));
                    FrameMapCamera("road");
                    break;

                case "sprint19_hero_base":
                    SimDeterminismChecks.EnqueueHeroRpgScript(world);
                    AdvanceWorldTo(bootstrap, 900);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.HeroHall, BuildingKind.TownHall);
                    hud.ShowSmokeMessage($"Sprint 19: база героев открыта. Ростер {world.Heroes.Count}/{world.HeroRosterCapacity}, инвентарь {world.HeroInventory.Count}, лагерей очищено {world.ClearedHeroCamps.Count}.");
                    FrameMapCamera("sprint19_hero");
                    break;

                case "sprint19_hero_possession":
                    SimDeterminismChecks.EnqueueHeroRpgScript(world);
                    AdvanceWorldTo(bootstrap, 900);
                    // Each command goes through QueueAndApply, so the possession is applied before
                    // the move is queued. The message then reads the possession's target position.
                    QueueAndApply(bootstrap, world, SimCommand.PossessHero(1));
                    QueueAndApply(bootstrap, world, SimCommand.MoveControlled(new Int2(12, 9)));
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.HeroHall, BuildingKind.TownHall);
                    hud.ShowSmokeMessage($"Sprint 19: вселение в героя активно, камера следует телу, команды идут через очередь. Позиция {world.Possession.TargetPosition.X},{world.Possession.TargetPosition.Y}.");
                    FrameMapCamera("sprint19_hero");
                    break;

                case "sprint19_citizen_possession":
                    SimDeterminismChecks.EnqueuePossessionScript(world);
                    AdvanceWorldTo(bootstrap, 280);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Road, BuildingKind.House);
                    hud.ShowSmokeMessage($"Sprint 19: вселение в жителя активно. Действие {world.Possession.ActionKind}, груз {world.Possession.HeldResource}:{world.Possession.HeldAmount}, население {world.Citizens.Count}.");
                    FrameMapCamera("road");
                    break;

                case "sprint20_camps":
                    SimDeterminismChecks.EnqueueHeroDepthScript(world);
                    AdvanceWorldTo(bootstrap, 170);
                    hud = GetHud(bootstrap);
                    // FindHeroCampId picks the first camp with difficulty of at least 4 (6 in
                    // sprint31_hero_encounter). If no camp is that hard it takes the first camp,
                    // and if there are no camps it returns 0.
                    hud.SelectHeroCampForSmokeProof(FindHeroCampId(world, 4));
                    hud.ShowSmokeMessage("Sprint 20: лагеря видны на карте; карточка лагеря показывает сложность, добычу и отправку героя.");
                    FrameMapCamera("sprint20_camps");
                    break;

                case "sprint20_craft":
                    SimDeterminismChecks.EnqueueHeroDepthScript(world);
                    AdvanceWorldTo(bootstrap, 220);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.HeroHall, BuildingKind.TownHall);
                    hud.ShowSmokeMessage($"Sprint 20: ковка снаряжения идёт через очередь. Задач ковки {world.HeroCraftJobs.Count}, инвентарь {world.HeroInventory.Count}.");
                    FrameMapCamera("sprint19_hero");
                    break;

                case "sprint20_abilities":
                    // PrepareActiveAbilityWorld gives the hero experience directly, learns two
                    // abilities and uses one. The message reads the resulting cooldown tick and
                    // the remaining ability points.
                    PrepareActiveAbilityWorld(bootstrap, world);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.HeroHall, BuildingKind.TownHall);
                    hud.ShowSmokeMessage($"Sprint 20: герой изучил активную способность, кулдаун до тика {world.Hero.ActiveAbilityCooldownUntilTick}, очки {world.Hero.AbilityPoints}.");
                    FrameMapCamera("sprint19_hero");
                    break;

                case "sprint20_boss":
                    SimDeterminismChecks.EnqueueHeroDepthScript(world);
                    AdvanceWorldTo(bootstrap, 900);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.HeroHall, BuildingKind.TownHall);
                    hud.ShowSmokeMessage($"Sprint 20: босс-лагерь зачищен, редкий аксессуар экипирован. Лагерей {world.ClearedHeroCamps.Count}, инвентарь {world.HeroInventory.Count}.");
                    FrameMapCamera("sprint20_boss");
                    break;

                case "sprint31_late_art":
                    SimDeterminismChecks.EnqueueIndustryAgeLadderScript(world);
                    AdvanceWorldTo(bootstrap, 4600);
                    CityBlockoutFactory.CreateLateEraArtSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    HideHud();
                    FrameMapCamera("sprint31_late");
                    break;

                case "sprint31_late_art_close":
                    SimDeterminismChecks.EnqueueIndustryAgeLadderScript(world);
                    AdvanceWorldTo(bootstrap, 4600);
                    CityBlockoutFactory.CreateLateEraArtSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    HideHud();
                    FrameMapCamera("sprint31_late_close");
                    break;

                case "sprint31_hero_encounter":
                    SimDeterminismChecks.EnqueueHeroWaveSetScript(world);
                    AdvanceWorldTo(bootstrap, 1500);
                    hud = GetHud(bootstrap);
                    hud.SelectHeroCampForSmokeProof(FindHeroCampId(world, 6));
                    hud.ShowSmokeMessage($"Sprint 31 P2: encounter показывает волны, потери и добычу. Боевых событий {world.BattleEvents.Count}.");
                    FrameMapCamera("sprint20_boss");
                    break;

                case "sprint31_hero_inventory":
                    SimDeterminismChecks.EnqueueHeroWaveSetScript(world);
                    AdvanceWorldTo(bootstrap, 1500);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.HeroHall, BuildingKind.TownHall);
                    hud.ShowSmokeMessage("Sprint 31 P2: слоты, редкость, сет-бонус и сравнение предметов видны в карточке героя. Сет " + world.GetHeroSetSummary(world.Hero.Id) + ".");
                    FrameMapCamera("sprint19_hero");
                    break;

                case "sprint31_artery_clarity":
                    AdvanceWorldTo(bootstrap, 80);
                    hud = GetHud(bootstrap);
                    hud.SetRoadOverlayForSmokeProof(true);
                    hud.ShowTradePanelForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 31 P3: тракт подсвечен широкой золотой линией; панель торговли объясняет, что откроется после подключения.");
                    FrameMapCamera("artery");
                    break;

                case "sprint31_alarm_actions":
                    BuildForagerAlarm(bootstrap, world);
                    hud = GetHud(bootstrap);
                    hud.SetRoadOverlayForSmokeProof(true);
                    hud.FocusFirstAlarmForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 31 P3: тревога раскрывает карточку и предлагает конкретные действия: дорога, приоритет, дом или оверлей.");
                    FrameMapCamera("road");
                    break;

                case "sprint31_liveness":
                    SimDeterminismChecks.EnqueueIndustryAgeLadderScript(world);
                    AdvanceWorldTo(bootstrap, 4600);
                    CityBlockoutFactory.CreateLateEraArtSmokeProof(bootstrap.transform, bootstrap.PrefabCatalog);
                    HideHud();
                    FrameMapCamera("sprint31_liveness");
                    break;

                case "sprint21_world_map":
                    SimDeterminismChecks.EnqueueWorldMapScript(world);
                    AdvanceWorldTo(bootstrap, 220);
                    hud = GetHud(bootstrap);
                    hud.ShowWorldMapForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint 21: карта мира открыта. Узлы {world.WorldMap.Nodes.Length}, маршруты {world.WorldMap.Routes.Length}, миссии {world.WorldMap.HeroMissions.Length}.");
                    FrameMapCamera("overview");
                    break;

                case "sprint21_world_mission":
                    SimDeterminismChecks.EnqueueWorldMapScript(world);
                    AdvanceWorldTo(bootstrap, 430);
                    hud = GetHud(bootstrap);
                    hud.ShowWorldMapForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint 21: герой ушел в мир и не участвует в обороне города. В пути: {world.IsHeroAwayInWorld(world.Hero.Id)}.");
                    FrameMapCamera("sprint19_hero");
                    break;

                case "sprint21_world_return":
                    SimDeterminismChecks.EnqueueWorldMapScript(world);
                    AdvanceWorldTo(bootstrap, 1200);
                    hud = GetHud(bootstrap);
                    hud.ShowWorldMapForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint 21: герой вернулся, точка разведки закрыта, итоговый хеш {world.ComputeHash():X8}.");
                    FrameMapCamera("overview");
                    break;

                case "sprint21_mobile_ui":
                    Screen.SetResolution(720, 1280, false);
                    SimDeterminismChecks.EnqueueWorldMapScript(world);
                    AdvanceWorldTo(bootstrap, 1200);
                    hud = GetHud(bootstrap);
                    hud.ShowWorldMapForSmokeProof();
                    hud.ShowSmokeMessage("Sprint 21: мобильный кадр 720x1280, карта мира и верхний HUD остаются читаемыми.");
                    FrameMapCamera("overview");
                    break;

                case "sprint17_fortified_battle":
                    SimDeterminismChecks.EnqueueRaidCommandScript(world);
                    // Both fortifications are queued with the stamps 1500 and 1501 alongside the
                    // raid script, and the world then runs to tick 3220.
                    world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Palisade, new Int2(-5, -3), 1, 1500));
                    world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.GateTower, new Int2(7, 6), 1, 1501));
                    AdvanceWorldTo(bootstrap, 3220);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.GateTower, BuildingKind.Barracks);
                    hud.ShowSmokeMessage($"Sprint17 battle: stages and fortifications visible. Battle events {world.BattleEvents.Count}.");
                    FrameMapCamera("sprint17_fortifications");
                    break;

                case "sprint17_expedition":
                    PrepareMilitaryWorld(bootstrap, world);
                    QueueAndApply(bootstrap, world, SimCommand.LaunchExpedition("forest_clans", "clubman", 1));
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Barracks, BuildingKind.TownHall);
                    hud.ShowSmokeMessage($"Sprint17 expedition launched. Active expeditions {world.Expeditions.Count}.");
                    FrameMapCamera("sprint17_barracks");
                    break;

                case "sprint17_caravan_escort":
                    PrepareMilitaryWorld(bootstrap, world);
                    // The route and escort commands are stamped two and three ticks past the
                    // current tick. Six ticks are then advanced so both stamps have passed before
                    // the view is rebuilt.
                    world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Wood, TradeDirection.Import, 12, 1, world.Tick + 2));
                    world.EnqueueCommand(SimCommand.AssignCaravanEscort(1, "clubman", 1, world.Tick + 3));
                    world.AdvanceTicks(6);
                    bootstrap.RebuildCityView();
                    hud = GetHud(bootstrap);
                    hud.ShowTradePanelForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint17 escorted route. Routes {world.Trade.Routes.Length}, caravans {world.Trade.Caravans.Length}.");
                    FrameMapCamera("sprint17_trade");
                    break;

                case "sprint17_hero":
                    // The hero move is queued directly and the world runs to tick 120 before the
                    // hero camera is enabled. This case and sprint17_npc_view make no
                    // FrameMapCamera call.
                    world.EnqueueCommand(SimCommand.MoveHero(new Int2(6, 2), 1));
                    AdvanceWorldTo(bootstrap, 120);
                    hud = GetHud(bootstrap);
                    hud.EnableHeroCameraForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint17 hero camera. Hero tile {world.Hero.Position.X},{world.Hero.Position.Y}.");
                    break;

                case "sprint17_npc_view":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1200);
                    hud = GetHud(bootstrap);
                    hud.EnableNpcCameraForSmokeProof();
                    hud.ShowSmokeMessage($"Sprint17 NPC camera. Citizens {world.Citizens.Count}.");
                    break;

                case "sprint18_townhall":
                    AdvanceWorldTo(bootstrap, 40);
                    hud = GetHud(bootstrap);
                    // TownHall is passed as both the preferred and the fallback kind, so only the
                    // town hall card can open.
                    SelectFirstBuilding(hud, world, BuildingKind.TownHall, BuildingKind.TownHall);
                    hud.ShowSmokeMessage($"Sprint 18: ратуша держит придворных {world.TownHallCourtiers}/{world.TownHallCourtierCapacity}. Это стартовая рабочая опора города.");
                    FrameMapCamera("overview");
                    break;

                case "sprint18_huts_early":
                    PrepareThreeHuts(bootstrap, world);
                    AdvanceWorldTo(bootstrap, 80);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.ShowSmokeMessage(BuildHousingMessage(world, "раннее заселение"));
                    FrameMapCamera("road");
                    break;

                case "sprint18_huts_mid":
                    PrepareThreeHuts(bootstrap, world);
                    AdvanceWorldTo(bootstrap, 140);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.ShowSmokeMessage(BuildHousingMessage(world, "середина заселения"));
                    FrameMapCamera("road");
                    break;

                case "sprint18_huts_full":
                    PrepareThreeHuts(bootstrap, world);
                    AdvanceWorldTo(bootstrap, 260);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.ShowSmokeMessage(BuildHousingMessage(world, "базовое заселение закрыто"));
                    FrameMapCamera("road");
                    break;

                case "sprint18_l2_waiting":
                    // PrepareLevelTwoWaitingHome already ends past tick 260, because its
                    // QueueAndApply advances at least one tick. The AdvanceWorldTo(260) here
                    // therefore runs no ticks and only rebuilds the view.
                    PrepareLevelTwoWaitingHome(bootstrap, world);
                    AdvanceWorldTo(bootstrap, 260);
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.House, BuildingKind.TownHall);
                    hud.ShowSmokeMessage(BuildHousingMessage(world, world.GetHomeCapacityWaitText(FindFirstBuildingId(world, BuildingKind.House))));
                    FrameMapCamera("road");
                    break;

                case "sprint18_barracks_training":
                    SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
                    AdvanceWorldTo(bootstrap, 1800);
                    // EnsureBarracksNow runs after the growth phase so that a barracks exists. One
                    // clubman is then trained through QueueAndApply before the card opens and the
                    // recruit, job and garrison counts are read.
                    EnsureBarracksNow(bootstrap, world);
                    QueueAndApply(bootstrap, world, SimCommand.TrainUnit("clubman", 1));
                    hud = GetHud(bootstrap);
                    SelectFirstBuilding(hud, world, BuildingKind.Barracks, BuildingKind.TownHall);
                    hud.ShowSmokeMessage($"Sprint 18: тренировка началась. Рекрутов доступно {world.GetAvailableRecruitCount()}, задач обучения {world.UnitTrainingJobs.Count}, гарнизон {world.GarrisonTotal}.");
                    FrameMapCamera("sprint17_barracks");
                    break;

                default:
                    // Only the default branch uses the selected-building argument. It covers the
                    // blank-name "start" case and any name not listed above.
                    SelectBuildingForSmokeProof(selectedBuilding);
                    break;
            }

            // The normalized name is already lowercase, so an ordinal check is enough. sprint37_
            // shots skip the refresh; all others force the HUD to redraw at once with the staged
            // state.
            if (!normalizedScenario.StartsWith("sprint37_", StringComparison.Ordinal))
            {
                hud.RefreshNowForSmokeProof();
            }
            // Two more frames let the view and HUD changes render before control returns to
            // CaptureAndQuit.
            yield return null;
            yield return null;
        }

        /// <summary>
        /// Looks for an exact, case-sensitive match of the key and returns the element after it. A
        /// key given as the last argument yields an empty string. The next element is returned even
        /// when it is another switch, and a key=value argument never matches here.
        /// </summary>
        private static string GetArgValue(string[] args, string key)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == key)
                {
                    return i + 1 < args.Length ? args[i + 1] : string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first value that is not null, empty or whitespace, without trimming it. If
        /// every value is blank it returns an empty string, never null, so callers can test the
        /// result with IsNullOrWhiteSpace alone.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(values[i]))
                {
                    return values[i];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Searches the whole command line as one string, which catches forms the split argument
        /// array does not. The key is found case-insensitively at its first occurrence, so a key
        /// that is a prefix of a longer switch would also match inside that switch.
        /// </summary>
        private static string GetRawArgValue(string rawCommandLine, string key)
        {
            if (string.IsNullOrWhiteSpace(rawCommandLine) || string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            int keyIndex = rawCommandLine.IndexOf(key, StringComparison.OrdinalIgnoreCase);
            if (keyIndex < 0)
            {
                return string.Empty;
            }

            int cursor = keyIndex + key.Length;
            // Any run of spaces and equals signs after the key is skipped. "--key value",
            // "--key=value" and "--key = value" all reach the first character of the value.
            while (cursor < rawCommandLine.Length && (char.IsWhiteSpace(rawCommandLine[cursor]) || rawCommandLine[cursor] == '='))
            {
                cursor++;
            }

            if (cursor >= rawCommandLine.Length)
            {
                return string.Empty;
            }

            // A quoted value runs to the next double quote, so it may contain spaces. With no
            // closing quote, the rest of the command line is returned.
            if (rawCommandLine[cursor] == '"')
            {
                cursor++;
                int quoteEnd = rawCommandLine.IndexOf('"', cursor);
                return quoteEnd > cursor ? rawCommandLine.Substring(cursor, quoteEnd - cursor) : rawCommandLine.Substring(cursor);
            }

            // An unquoted value ends at the next whitespace. Example: in "app
            // --riseofages-smoke-delay=6 -batchmode" the cursor skips '=' and the scan stops at
            // the space after '6', returning "6".
            int end = cursor;
            while (end < rawCommandLine.Length && !char.IsWhiteSpace(rawCommandLine[end]))
            {
                end++;
            }

            return end > cursor ? rawCommandLine.Substring(cursor, end - cursor) : string.Empty;
        }

        /// <summary>
        /// Enum.TryParse with ignoreCase true accepts a name such as "bakery" for
        /// BuildingKind.Bakery, and it also accepts numeric strings. Blank or unparseable input
        /// selects nothing, as does a missing bootstrap or world. Otherwise the first building of
        /// that kind in the world's list is selected.
        /// </summary>
        private static void SelectBuildingForSmokeProof(string selectedBuilding)
        {
            if (string.IsNullOrWhiteSpace(selectedBuilding) || !Enum.TryParse(selectedBuilding, true, out BuildingKind kind))
            {
                return;
            }

            RiseOfAgesBootstrap bootstrap = FindAnyObjectByType<RiseOfAgesBootstrap>();
            StoneAgeHudCanvas hud = bootstrap != null ? GetHud(bootstrap) : null;
            SimWorld world = bootstrap != null ? bootstrap.World : null;
            if (hud == null || world == null)
            {
                return;
            }

            for (int i = 0; i < world.Buildings.Count; i++)
            {
                if (world.Buildings[i].Kind == kind)
                {
                    hud.SelectBuildingForSmokeProof(world.Buildings[i].Id);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the HUD component on the bootstrap's GameObject and adds one if it is missing,
        /// so callers always get a component to call into.
        /// </summary>
        private static StoneAgeHudCanvas GetHud(RiseOfAgesBootstrap bootstrap)
        {
            StoneAgeHudCanvas hud = bootstrap.GetComponent<StoneAgeHudCanvas>();
            if (hud == null)
            {
                hud = bootstrap.gameObject.AddComponent<StoneAgeHudCanvas>();
            }

            return hud;
        }

        /// <summary>
        /// Shows a placement ghost for the kind at the nearest tile where it fits around preferred,
        /// without placing anything.
        /// </summary>
        private static void ShowBuildGhost(StoneAgeHudCanvas hud, SimWorld world, BuildingKind kind, Int2 preferred)
        {
            Int2 tile = FindBuildTile(world, kind, preferred);
            hud.SelectBuildKindForSmokeProof(kind, tile);
        }

        /// <summary>
        /// Places a barracks near SmokeBarracksTile only if none exists. The command is queued and
        /// two ticks advanced here instead of through QueueAndApply, and the view is rebuilt
        /// afterwards.
        /// </summary>
        private static void EnsureBarracksNow(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            if (HasBuilding(world, BuildingKind.Barracks))
            {
                return;
            }

            Int2 tile = FindBuildTile(world, BuildingKind.Barracks, SmokeBarracksTile);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Barracks, tile));
            world.AdvanceTicks(2);
            bootstrap.RebuildCityView();
        }

        private static void BuildHutWithoutRoad(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            QueueAndApply(bootstrap, world, SimCommand.PlaceBuilding(BuildingKind.House, SmokeHutTile));
            bootstrap.RebuildCityView();
        }

        /// <summary>
        /// The road from (2,-2) to (5,-4) is applied before the hut at (5,-5), so the road already
        /// ends on the tile next to the hut when the hut is placed.
        /// </summary>
        private static void BuildHutWithRoad(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            QueueAndApply(bootstrap, world, SimCommand.PlaceRoad(new Int2(2, -2), new Int2(5, -4)));
            QueueAndApply(bootstrap, world, SimCommand.PlaceBuilding(BuildingKind.House, SmokeHutTile));
            bootstrap.RebuildCityView();
        }

        /// <summary>
        /// Extends the road from (5,-4) to (7,-3) and places a well at (7,-2), the tile next to the
        /// end of that road. It then runs 180 ticks before rebuilding the view.
        /// </summary>
        private static void BuildServedHut(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            BuildHutWithRoad(bootstrap, world);
            QueueAndApply(bootstrap, world, SimCommand.PlaceRoad(new Int2(5, -4), new Int2(7, -3)));
            QueueAndApply(bootstrap, world, SimCommand.PlaceBuilding(BuildingKind.Well, SmokeWellTile));
            world.AdvanceTicks(180);
            bootstrap.RebuildCityView();
        }

        /// <summary>
        /// Places a forager at SmokeForagerTile without laying any road, then runs 20 ticks before
        /// rebuilding the view.
        /// </summary>
        private static void BuildForagerAlarm(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            QueueAndApply(bootstrap, world, SimCommand.PlaceBuilding(BuildingKind.Forager, SmokeForagerTile));
            world.AdvanceTicks(20);
            bootstrap.RebuildCityView();
        }

        /// <summary>
        /// Queues the starter road grid with 1 as its second argument, places a lumberjack at
        /// SmokeWoodcutterTile through QueueAndApply, then runs 600 ticks before rebuilding.
        /// </summary>
        private static void BuildWoodcutterWithRoad(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            SimDeterminismChecks.EnqueueStarterRoadGrid(world, 1);
            QueueAndApply(bootstrap, world, SimCommand.PlaceBuilding(BuildingKind.Lumberjack, SmokeWoodcutterTile));
            world.AdvanceTicks(600);
            bootstrap.RebuildCityView();
        }

        /// <summary>
        /// Lays one straight road along y=1 from x=2 to x=28, runs 20 ticks, then rebuilds the
        /// view.
        /// </summary>
        private static void ConnectTradeArteryNow(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            QueueAndApply(bootstrap, world, SimCommand.PlaceRoad(new Int2(2, 1), new Int2(28, 1)));
            world.AdvanceTicks(20);
            bootstrap.RebuildCityView();
        }

        /// <summary>
        /// Runs the raid script to tick 1900. The expedition and escort shots start from this state
        /// and then add their own commands.
        /// </summary>
        private static void PrepareMilitaryWorld(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            SimDeterminismChecks.EnqueueRaidCommandScript(world);
            AdvanceWorldTo(bootstrap, 1900);
        }
        /// <summary>
        /// Queues the starter grid and the trade connector (second arguments 10 and 11), then three
        /// houses 4 tiles apart along y=-5 stamped 20, 21 and 22. It runs to tick 30, so every
        /// stamp has passed.
        /// </summary>
        private static void PrepareThreeHuts(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            SimDeterminismChecks.EnqueueStarterRoadGrid(world, 10);
            SimDeterminismChecks.EnqueueTradeArteryConnector(world, 11);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.House, new Int2(5, -5), 1, 20));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.House, new Int2(9, -5), 1, 21));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.House, new Int2(13, -5), 1, 22));
            AdvanceWorldTo(bootstrap, 30);
        }

        /// <summary>
        /// Uses the same road setup as PrepareThreeHuts with one house and a well, and runs to tick
        /// 260. It then upgrades the first house if there is one; QueueAndApply advances at least
        /// one tick, so the world ends past 260.
        /// </summary>
        private static void PrepareLevelTwoWaitingHome(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            SimDeterminismChecks.EnqueueStarterRoadGrid(world, 10);
            SimDeterminismChecks.EnqueueTradeArteryConnector(world, 11);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.House, SmokeHutTile, 1, 20));
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Well, SmokeWellTile, 1, 21));
            AdvanceWorldTo(bootstrap, 260);
            int houseId = FindFirstBuildingId(world, BuildingKind.House);
            if (houseId > 0)
            {
                QueueAndApply(bootstrap, world, SimCommand.UpgradeBuilding(houseId));
            }
        }

        /// <summary>
        /// Builds a hero hall at (11,9), runs to tick 60 and adds 100 experience to the hero
        /// directly instead of through a command. Both LearnHeroAbility commands have to apply
        /// before UseHeroAbility. QueueAndApply steps up to eight ticks until each command is
        /// applied before the next one is queued.
        /// </summary>
        private static void PrepareActiveAbilityWorld(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            SimDeterminismChecks.EnqueueStarterRoadGrid(world, 10);
            SimDeterminismChecks.EnqueueTradeArteryConnector(world, 11);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.HeroHall, new Int2(11, 9), 1, 30));
            AdvanceWorldTo(bootstrap, 60);
            world.Hero.AddExperience(100);
            QueueAndApply(bootstrap, world, SimCommand.LearnHeroAbility(world.Hero.Id, "shield_oath"));
            QueueAndApply(bootstrap, world, SimCommand.LearnHeroAbility(world.Hero.Id, "rally_guard"));
            QueueAndApply(bootstrap, world, SimCommand.UseHeroAbility(world.Hero.Id, "rally_guard"));
        }

        /// <summary>
        /// Returns the id of the first camp, in read-model order, whose difficulty is at least the
        /// given value. If no camp is that hard it returns the first camp, and with no camps it
        /// returns 0. Example: difficulties [2, 5, 7] with 4 give the second camp.
        /// </summary>
        private static int FindHeroCampId(SimWorld world, int difficulty)
        {
            SimHeroCampReadModel[] camps = world.GetHeroCampReadModels();
            for (int i = 0; i < camps.Length; i++)
            {
                if (camps[i].Difficulty >= difficulty)
                {
                    return camps[i].Id;
                }
            }

            return camps.Length > 0 ? camps[0].Id : 0;
        }

        /// <summary>
        /// Builds the housing line from every House whose read model exists, as residents/capacity
        /// joined by commas. Houses with a null read model are skipped, so no stray separator
        /// appears. Example: houses holding 3 of 4 and 1 of 4 end the text with "3/4, 1/4". With no
        /// houses the list part stays empty.
        /// </summary>
        private static string BuildHousingMessage(SimWorld world, string label)
        {
            bool first = true;
            string housing = $"Sprint 18: {label}. Население {world.Citizens.Count}; дома ";
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                SimBuilding building = world.Buildings[i];
                if (building.Kind != BuildingKind.House)
                {
                    continue;
                }

                SimBuildingReadModel model = world.GetBuildingReadModel(building.Id);
                if (model == null)
                {
                    continue;
                }

                if (!first)
                {
                    housing += ", ";
                }

                housing += $"{model.Residents}/{model.HousingCapacity}";
                first = false;
            }

            return housing;
        }

        /// <summary>
        /// Shortens the first two era transitions, queues the age ladder script and runs the world
        /// to the target. The configuration comes first so that the script runs under the altered
        /// transitions.
        /// </summary>
        private static void PrepareAgeLadderForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world, int targetTick)
        {
            ConfigureFastAgeLadderForSmoke(world);
            SimDeterminismChecks.EnqueueAgeLadderScript(world);
            AdvanceWorldTo(bootstrap, targetTick);
        }

        private static void ConfigureFastAgeLadderForSmoke(SimWorld world)
        {
            // Reads the era catalog from SimWorld's private _eraCatalog field by reflection. If
            // the field is missing, renamed or of another type, the result is null and the method
            // returns without changing anything.
            EraOneBalance[] catalog = typeof(SimWorld)
                .GetField("_eraCatalog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                ?.GetValue(world) as EraOneBalance[];
            if (catalog == null)
            {
                return;
            }

            // Replaces the transitions from era 1 to 2 and from era 2 to 3 with new
            // EraTransitionBalance values. FindEraBalanceForSmoke locates each era's entry by its
            // EraIndex.
            SetEraTransitionForSmoke(FindEraBalanceForSmoke(catalog, 1), new EraTransitionBalance(1, 2, 1, 6, 1, 0, Fix.Zero, 0));
            SetEraTransitionForSmoke(FindEraBalanceForSmoke(catalog, 2), new EraTransitionBalance(2, 3, 1, 6, 1, 0, Fix.Zero, 0));
        }

        /// <summary>
        /// Runs the fast singularity configuration, which also covers the first two eras and zeroes
        /// build costs, then the singularity ladder script to the target tick.
        /// </summary>
        private static void PrepareSingularityLadderForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world, int targetTick)
        {
            ConfigureFastSingularityLadderForSmoke(world);
            SimDeterminismChecks.EnqueueSingularityLadderScript(world);
            AdvanceWorldTo(bootstrap, targetTick);
        }

        /// <summary>
        /// Uses the same fast configuration, but runs the win script to the fixed tick 12000.
        /// </summary>
        private static void PrepareSingularityWinForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            ConfigureFastSingularityLadderForSmoke(world);
            SimDeterminismChecks.EnqueueSingularityWinScript(world);
            AdvanceWorldTo(bootstrap, 12000);
        }

        /// <summary>
        /// Adds commands to the shortened age ladder, stamped 140, 220, 260, 900, 1450 and 1900:
        /// barracks, social core, world route, training, aid troops and an expedition. It then runs
        /// the world to the target.
        /// </summary>
        private static void PrepareSocialForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world, int targetTick)
        {
            ConfigureFastAgeLadderForSmoke(world);
            SimDeterminismChecks.EnqueueAgeLadderScript(world);
            world.EnqueueCommand(SimCommand.PlaceBuilding(BuildingKind.Barracks, SmokeBarracksTile, 1, 140));
            world.EnqueueCommand(SimCommand.ActivateSocialCore(220));
            world.EnqueueCommand(SimCommand.BuildWorldRoute("forest_clans", 260));
            world.EnqueueCommand(SimCommand.TrainUnit("clubman", 8, 900));
            world.EnqueueCommand(SimCommand.SendAidTroops("forest_clans", "clubman", 2, 1450));
            world.EnqueueCommand(SimCommand.LaunchExpedition("potter_guilds", "clubman", 3, 1900));
            AdvanceWorldTo(bootstrap, targetTick);
        }

        /// <summary>
        /// Queues the alliance script and runs to tick 3600.
        /// </summary>
        private static void PrepareAllianceForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            SimDeterminismChecks.EnqueueAllianceScript(world);
            AdvanceWorldTo(bootstrap, 3600);
        }

        /// <summary>
        /// Queues the vassal script and runs to the given tick.
        /// </summary>
        private static void PrepareVassalForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world, int targetTick)
        {
            SimDeterminismChecks.EnqueueVassalScript(world);
            AdvanceWorldTo(bootstrap, targetTick);
        }

        /// <summary>
        /// Reaches the 7600 base, sets a start 20 ticks later and runs 2600 ticks past that start.
        /// Example: from tick 7600 the start is 7620, the land commands are stamped 7740 through
        /// 9520, and the world stops at 10220.
        /// </summary>
        private static void PrepareEarthLandForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            PrepareLateEraEarthFoundationForSmoke(bootstrap, world);
            int startTick = world.Tick + 20;
            EnqueueEarthLandSmokeCommands(world, startTick);
            AdvanceWorldTo(bootstrap, startTick + 2600);
        }

        /// <summary>
        /// Follows the same pattern with the war timeline. From a start of 7620 the commands are
        /// stamped 7720 through 12420, and the world stops at 14020.
        /// </summary>
        private static void PrepareEarthWarForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            PrepareLateEraEarthFoundationForSmoke(bootstrap, world);
            int startTick = world.Tick + 20;
            EnqueueEarthTerritoryWarSmokeCommands(world, startTick);
            AdvanceWorldTo(bootstrap, startTick + 6400);
        }

        /// <summary>
        /// Shared base for both Earth preparations: fast singularity configuration, singularity
        /// ladder script, run to 7600.
        /// </summary>
        private static void PrepareLateEraEarthFoundationForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            ConfigureFastSingularityLadderForSmoke(world);
            SimDeterminismChecks.EnqueueSingularityLadderScript(world);
            AdvanceWorldTo(bootstrap, 7600);
        }

        /// <summary>
        /// Queues commands stamped in rising time order from startTick. First come economy
        /// snapshots for two countries. Then ownership and citizenship for FR-042, a later
        /// ownership change for that square, ownership and citizenship for DE-117, and a second
        /// pair of economy snapshots.
        /// </summary>
        private static void EnqueueEarthLandSmokeCommands(SimWorld world, int startTick)
        {
            world.EnqueueCommand(SimCommand.CountryEconomySync("frankia", "Франкия", "Европа", 18, 9200, 42, 118, 180000, 900000, 2, 2400000, 180000, 0, false, startTick + 120));
            world.EnqueueCommand(SimCommand.CountryEconomySync("germania", "Германния", "Европа", 16, 8700, 39, 121, 170000, 860000, 2, 2280000, 210000, 0, false, startTick + 130));
            world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, true, 0, startTick + 180));
            world.EnqueueCommand(SimCommand.CitizenshipSync("frankia", "FR-042", 1140, startTick + 12000, startTick + 220));
            world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, false, 80000, startTick + 900));
            world.EnqueueCommand(SimCommand.LandOwnershipSync("germania", "DE-117", 170000, true, 0, startTick + 1300));
            world.EnqueueCommand(SimCommand.CitizenshipSync("germania", "DE-117", 1120, startTick + 14680, startTick + 1340));
            world.EnqueueCommand(SimCommand.CountryEconomySync("frankia", "Франкия", "Европа", 18, 9200, 42, 118, 181000, 916000, 2, 2420000, 190000, 0, false, startTick + 1800));
            world.EnqueueCommand(SimCommand.CountryEconomySync("germania", "Германния", "Европа", 16, 8700, 40, 120, 172000, 877000, 2, 2300000, 215000, 0, false, startTick + 1900));
        }

        /// <summary>
        /// Queues the war timeline in rising time order. It runs: social core, economy snapshots,
        /// FR-042 setup, a war vote, a tax sync, a sanction, and two territory war results, one won
        /// by the attacker and one by the defender. It ends with an ownership change, the sanction
        /// turned off, a peace vote and closing economy snapshots.
        /// </summary>
        private static void EnqueueEarthTerritoryWarSmokeCommands(SimWorld world, int startTick)
        {
            world.EnqueueCommand(SimCommand.ActivateSocialCore(startTick + 100));
            world.EnqueueCommand(SimCommand.CountryEconomySync("frankia", "Франкия", "Европа", 18, 9200, 42, 118, 180000, 900000, 2, 2400000, 180000, 0, false, startTick + 120));
            world.EnqueueCommand(SimCommand.CountryEconomySync("germania", "Германния", "Европа", 16, 8700, 39, 121, 170000, 860000, 2, 2280000, 210000, 0, false, startTick + 130));
            world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, true, 0, startTick + 180));
            world.EnqueueCommand(SimCommand.CitizenshipSync("frankia", "FR-042", 1140, startTick + 12000, startTick + 220));
            world.EnqueueCommand(SimCommand.VoteSync("vote_war_germania", SimEarthProposalKind.DeclareWar, "frankia", "germania", 1800, startTick + 720, 2600, 700, true, true, false, startTick + 760));
            world.EnqueueCommand(SimCommand.TaxSync("frankia", 2, 18000, 918000, startTick + 900));
            world.EnqueueCommand(SimCommand.SanctionSync("frankia", "germania", true, 45000, startTick + 1100));
            world.EnqueueCommand(SimCommand.TerritoryWarResult("war_fr_de_01", "DE-117", "frankia", "germania", BattleWinner.Attacker, 3559526657u, 14, 11, 4, 7, 42000, 68000, startTick + 1700));
            world.EnqueueCommand(SimCommand.TerritoryWarResult("war_de_fr_02", "FR-043", "germania", "frankia", BattleWinner.Defender, 3559526658u, 9, 13, 6, 3, 0, 32000, startTick + 2300));
            world.EnqueueCommand(SimCommand.LandOwnershipSync("frankia", "FR-042", 160000, false, 80000, startTick + 2900));
            world.EnqueueCommand(SimCommand.SanctionSync("frankia", "germania", false, 0, startTick + 3400));
            world.EnqueueCommand(SimCommand.VoteSync("vote_peace_germania", SimEarthProposalKind.NegotiatePeace, "frankia", "germania", 1800, startTick + 4200, 2400, 900, true, true, false, startTick + 4300));
            world.EnqueueCommand(SimCommand.CountryEconomySync("frankia", "Франкия", "Европа", 18, 9200, 43, 117, 181000, 820000, 2, 2520000, 120000, 68000, false, startTick + 4700));
            world.EnqueueCommand(SimCommand.CountryEconomySync("germania", "Германния", "Европа", 16, 8700, 38, 122, 169000, 828000, 2, 2320000, 150000, 32000, false, startTick + 4800));
        }

        /// <summary>
        /// Applies the fast singularity configuration, queues the cyber prestige script and runs to
        /// the target tick.
        /// </summary>
        private static void PrepareCyberPrestigeForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world, int targetTick)
        {
            ConfigureFastSingularityLadderForSmoke(world);
            SimDeterminismChecks.EnqueueCyberPrestigeScript(world);
            AdvanceWorldTo(bootstrap, targetTick);
        }

        /// <summary>
        /// Reads the same private catalog and applies the first two transitions through
        /// ConfigureFastAgeLadderForSmoke. It then replaces the 3→4, 4→5 and 5→6 transitions. Last,
        /// it gives every building kind in every era entry a new int array of ResourceIds.Count
        /// elements, which are zero by default.
        /// </summary>
        private static void ConfigureFastSingularityLadderForSmoke(SimWorld world)
        {
            EraOneBalance[] catalog = typeof(SimWorld)
                .GetField("_eraCatalog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                ?.GetValue(world) as EraOneBalance[];
            if (catalog == null)
            {
                return;
            }

            ConfigureFastAgeLadderForSmoke(world);
            SetEraTransitionForSmoke(FindEraBalanceForSmoke(catalog, 3), new EraTransitionBalance(3, 4, 1, 6, 1, 0, Fix.Zero, 0));
            SetEraTransitionForSmoke(FindEraBalanceForSmoke(catalog, 4), new EraTransitionBalance(4, 5, 1, 6, 1, 0, Fix.Zero, 0));
            SetEraTransitionForSmoke(FindEraBalanceForSmoke(catalog, 5), new EraTransitionBalance(5, 6, 1, 6, 1, 0, Fix.Zero, 0));

            for (int i = 0; i < catalog.Length; i++)
            {
                // Each call gets its own new array, so no two entries or kinds share one. Example:
                // 6 era entries and 40 building kinds would mean 240 reflective calls.
                foreach (BuildingKind kind in Enum.GetValues(typeof(BuildingKind)))
                {
                    SetBuildingCostForSmoke(catalog[i], kind, new int[ResourceIds.Count]);
                }
            }
        }

        /// <summary>
        /// Returns the entry whose EraIndex matches. Otherwise it returns the first entry, or, when
        /// the catalog is empty, a new fallback object that is not in the catalog, so changes to it
        /// reach nothing the world reads.
        /// </summary>
        private static EraOneBalance FindEraBalanceForSmoke(EraOneBalance[] catalog, int eraIndex)
        {
            for (int i = 0; i < catalog.Length; i++)
            {
                if (catalog[i].EraIndex == eraIndex)
                {
                    return catalog[i];
                }
            }

            return catalog.Length > 0 ? catalog[0] : EraOneBalance.CreateFallback();
        }

        /// <summary>
        /// Invokes EraOneBalance's non-public SetEraTransition method by name. If the method is not
        /// found, the ?. operator skips the call, and nothing changes and no error is raised.
        /// </summary>
        private static void SetEraTransitionForSmoke(EraOneBalance balance, EraTransitionBalance transition)
        {
            typeof(EraOneBalance)
                .GetMethod("SetEraTransition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                ?.Invoke(balance, new object[] { transition });
        }

        /// <summary>
        /// Invokes the non-public SetBuildingBuildCost method by name in the same way. A missing
        /// method is skipped without an error.
        /// </summary>
        private static void SetBuildingCostForSmoke(EraOneBalance balance, BuildingKind kind, int[] buildCost)
        {
            typeof(EraOneBalance)
                .GetMethod("SetBuildingBuildCost", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                ?.Invoke(balance, new object[] { kind, buildCost });
        }

        private static void BuildEra2WorksitesForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world)
        {
            if (!HasBuilding(world, BuildingKind.CopperMine))
            {
                QueueAndApply(bootstrap, world, SimCommand.PlaceRoad(new Int2(-12, -3), new Int2(-14, -8)));
                QueueAndApply(bootstrap, world, SimCommand.PlaceBuilding(BuildingKind.CopperMine, FindBuildTile(world, BuildingKind.CopperMine, new Int2(-14, -8))));
            }

            if (!HasBuilding(world, BuildingKind.BronzeForge))
            {
                QueueAndApply(bootstrap, world, SimCommand.PlaceRoad(new Int2(20, 2), new Int2(20, 8)));
                QueueAndApply(bootstrap, world, SimCommand.PlaceBuilding(BuildingKind.BronzeForge, FindBuildTile(world, BuildingKind.BronzeForge, new Int2(20, 8))));
            }
        }

        /// <summary>
        /// Grows the village to the target tick, 3200 by default. If the trade artery is connected
        /// but no route exists, two import routes are stamped two and three ticks ahead and 24
        /// ticks run. After the rebuild, commuters, worksite workers and worker routes are synced
        /// into the view from the world's current state.
        /// </summary>
        private static void PrepareLiveCity(RiseOfAgesBootstrap bootstrap, SimWorld world, int targetTick = 3200)
        {
            SimDeterminismChecks.EnqueueVillageGrowthScript(world, 50);
            AdvanceWorldTo(bootstrap, targetTick);
            if (world.IsTradeArteryConnected() && world.Trade.Routes.Length == 0)
            {
                world.EnqueueCommand(SimCommand.CreateTradeRoute("forest_clans", ResourceId.Wood, TradeDirection.Import, 10, 1, world.Tick + 2));
                world.EnqueueCommand(SimCommand.CreateTradeRoute("stone_league", ResourceId.StoneGoods, TradeDirection.Import, 6, 1, world.Tick + 3));
                world.AdvanceTicks(24);
            }

            bootstrap.RebuildCityView();
            CityBlockoutFactory.SyncCitizenCommuters(bootstrap.transform, world, bootstrap.PrefabCatalog);
            CityBlockoutFactory.SyncWorksiteWorkers(bootstrap.transform, world, bootstrap.PrefabCatalog);
            CityBlockoutFactory.SyncWorkerRoutes(bootstrap.transform, world, bootstrap.PrefabCatalog);
        }

        /// <summary>
        /// Upgrades the first building of the kind, if there is one. A missing kind leaves the
        /// world unchanged.
        /// </summary>
        private static void UpgradeFirstForSmoke(RiseOfAgesBootstrap bootstrap, SimWorld world, BuildingKind kind)
        {
            int id = FindFirstBuildingId(world, kind);
            if (id <= 0)
            {
                return;
            }

            QueueAndApply(bootstrap, world, SimCommand.UpgradeBuilding(id));
        }

        /// <summary>
        /// Queues a command and steps the world one tick at a time, at most 8 ticks, until
        /// AppliedCommandCount rises above its earlier value, then rebuilds the view. Example: a
        /// command applied on the first tick stops the loop after 1 tick. If it is not applied
        /// within 8 ticks, the loop still ends with the world 8 ticks further on.
        /// </summary>
        private static void QueueAndApply(RiseOfAgesBootstrap bootstrap, SimWorld world, SimCommand command)
        {
            int before = world.AppliedCommandCount;
            world.EnqueueCommand(command);
            for (int i = 0; i < 8 && world.AppliedCommandCount <= before; i++)
            {
                world.AdvanceTicks(1);
            }

            bootstrap.RebuildCityView();
        }

        /// <summary>
        /// Runs the world up to an absolute tick and never backward. At tick 30 with target 260,
        /// 230 ticks run; with a target at or below the current tick, none run. Whenever a world
        /// exists, the view is rebuilt.
        /// </summary>
        private static void AdvanceWorldTo(RiseOfAgesBootstrap bootstrap, int targetTick)
        {
            SimWorld world = bootstrap.World;
            if (world == null)
            {
                return;
            }

            int ticks = Mathf.Max(0, targetTick - world.Tick);
            if (ticks > 0)
            {
                world.AdvanceTicks(ticks);
            }

            bootstrap.RebuildCityView();
        }

        /// <summary>
        /// Yields one frame at a time until the bootstrap reports live alliance confirmation or 45
        /// real seconds pass. It pauses and rebuilds after either outcome, so a caller cannot tell
        /// from here whether confirmation arrived.
        /// </summary>
        private static IEnumerator WaitForAllianceProof(RiseOfAgesBootstrap bootstrap)
        {
            float deadline = Time.realtimeSinceStartup + 45f;
            while (!bootstrap.AllianceLiveConfirmed && Time.realtimeSinceStartup < deadline)
            {
                yield return null;
            }

            bootstrap.SetPaused(true);
            bootstrap.RebuildCityView();
        }

        /// <summary>
        /// Deactivates the GameObject of every active Canvas in the scene, not only the HUD's.
        /// FindObjectsInactive.Exclude skips canvases that are already inactive.
        /// </summary>
        private static void HideHud()
        {
            Canvas[] canvases = FindObjectsByType<Canvas>(FindObjectsInactive.Exclude);
            for (int i = 0; i < canvases.Length; i++)
            {
                canvases[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Points every active camera at a preset spot. Each preset gives a target, an orthographic
        /// size and an offset. The camera is placed at target + offset and turned to look at the
        /// target, so it looks back along the offset. Names with no case, including "overview",
        /// take the default whole-map framing.
        /// </summary>
        private static void FrameMapCamera(string preset)
        {
            Camera[] cameras = FindObjectsByType<Camera>(FindObjectsInactive.Exclude);
            if (cameras == null || cameras.Length == 0)
            {
                return;
            }

            Vector3 target;
            float size;
            Vector3 offset;
            switch (preset)
            {
                // Example for the road preset: the camera goes to (3.5,0,-3.5) + (8,11,-10) =
                // (11.5,11,-13.5), with an orthographic half-height of 8 world units.
                case "water":
                    target = new Vector3(-38.5f, 0f, 0f);
                    size = 9.5f;
                    offset = new Vector3(9f, 13f, -12f);
                    break;
                case "forest":
                    target = new Vector3(-12f, 0f, 20f);
                    size = 10f;
                    offset = new Vector3(9f, 13f, -11f);
                    break;
                case "road":
                    target = new Vector3(3.5f, 0f, -3.5f);
                    size = 8f;
                    offset = new Vector3(8f, 11f, -10f);
                    break;
                case "edge":
                    target = new Vector3(-43f, 0f, -17f);
                    size = 11f;
                    offset = new Vector3(10f, 14f, -13f);
                    break;
                case "ground_close":
                    target = new Vector3(6f, 0f, 8f);
                    size = 5.8f;
                    offset = new Vector3(6.5f, 8.5f, -7.5f);
                    break;
                case "grass_close":
                    target = new Vector3(-14f, 0f, 19f);
                    size = 5.2f;
                    offset = new Vector3(6.5f, 8.5f, -7.5f);
                    break;
                case "bridge":
                    target = new Vector3(-39f, 0f, -5.4f);
                    size = 7.2f;
                    offset = new Vector3(7.5f, 10f, -8.5f);
                    break;
                case "build_edge":
                    target = new Vector3(26f, 0f, -14f);
                    size = 8.5f;
                    offset = new Vector3(8.5f, 12f, -10f);
                    break;
                case "sprint46_life":
                    target = new Vector3(6.5f, 0f, -2.5f);
                    size = 13f;
                    offset = new Vector3(12f, 15.5f, -13.5f);
                    break;
                case "sprint46_commute_close":
                    target = new Vector3(2.5f, 0f, -2.8f);
                    size = 6.2f;
                    offset = new Vector3(6.5f, 8.5f, -7.2f);
                    break;
                case "sprint47_walk_static":
                    target = new Vector3(2.2f, 0f, -2.9f);
                    size = 4.25f;
                    offset = new Vector3(4.7f, 6.4f, -5.2f);
                    break;
                case "sprint47_worksite_static":
                    target = new Vector3(-17.2f, 0f, 8.5f);
                    size = 5.2f;
                    offset = new Vector3(5.6f, 7.4f, -6.1f);
                    break;
                case "sprint47_upgrade":
                    target = new Vector3(1.5f, 0f, -3.0f);
                    size = 5.35f;
                    offset = new Vector3(5.8f, 7.8f, -6.5f);
                    break;
                case "sprint47_menu":
                    target = new Vector3(3.0f, 0f, -1.0f);
                    size = 14f;
                    offset = new Vector3(13f, 18f, -15f);
                    break;
                case "sprint47_mobile":
                    target = new Vector3(5.5f, 0f, -2.0f);
                    size = 12f;
                    offset = new Vector3(11f, 15f, -13f);
                    break;
                // The sprint48 character presets and the sprint37 presets aim above the ground
                // plane, at y from 4 to 7.05, while the map presets aim at y = 0. The close-up
                // uses a half-height of 1.65, the tightest framing in this table.
                case "sprint48_characters":
                    target = new Vector3(4.2f, 6f, 28.2f);
                    size = 8.1f;
                    offset = new Vector3(7.8f, 10.8f, -8.8f);
                    break;
                case "sprint48_character_close":
                    target = new Vector3(-12f, 7.05f, 10.55f);
                    size = 1.65f;
                    offset = new Vector3(2.2f, 3f, -2.35f);
                    break;
                case "sprint48_triptych":
                    target = new Vector3(1.6f, 6f, -26f);
                    size = 12.8f;
                    offset = new Vector3(11.2f, 16f, -13.2f);
                    break;
                case "sprint48_upgrade_transition":
                    target = new Vector3(1.5f, 0f, -3.0f);
                    size = 4.6f;
                    offset = new Vector3(5.0f, 7.0f, -5.8f);
                    break;
                case "artery":
                    target = new Vector3(25f, 0f, 2f);
                    size = 16f;
                    offset = new Vector3(16f, 24f, -21f);
                    break;
                case "prof_food":
                    target = new Vector3(-20f, 0f, 12f);
                    size = 6.8f;
                    offset = new Vector3(7f, 9.5f, -8f);
                    break;
                case "prof_industry":
                    target = new Vector3(-17.5f, 0f, -5.5f);
                    size = 7f;
                    offset = new Vector3(7f, 9.5f, -8f);
                    break;
                case "prof_market_storage":
                    target = new Vector3(3f, 0f, 5f);
                    size = 8.2f;
                    offset = new Vector3(8f, 11f, -9f);
                    break;
                case "prof_era2":
                    target = new Vector3(24f, 0f, -8f);
                    size = 7.8f;
                    offset = new Vector3(7.8f, 10.5f, -8.8f);
                    break;
                case "sprint15_bronze":
                    target = new Vector3(-12f, 0f, -2f);
                    size = 15f;
                    offset = new Vector3(14f, 21f, -18f);
                    break;
                case "sprint15_iron":
                    target = new Vector3(-8f, 0f, 1f);
                    size = 24f;
                    offset = new Vector3(22f, 32f, -27f);
                    break;
                case "sprint30_oil":
                    target = new Vector3(15f, 0f, -25f);
                    size = 14f;
                    offset = new Vector3(13f, 19f, -16f);
                    break;
                case "sprint30_singularity":
                    target = new Vector3(15f, 0f, -32f);
                    size = 16f;
                    offset = new Vector3(15f, 22f, -18f);
                    break;
                case "sprint32_era5":
                    target = new Vector3(25f, 0f, -52f);
                    size = 17f;
                    offset = new Vector3(16f, 23f, -19f);
                    break;
                case "sprint32_era6":
                    target = new Vector3(32f, 0f, -66f);
                    size = 20f;
                    offset = new Vector3(19f, 27f, -23f);
                    break;
                case "sprint35_final_art":
                    target = new Vector3(18f, 0f, -38f);
                    size = 32f;
                    offset = new Vector3(30f, 42f, -35f);
                    break;
                case "sprint35_city_life":
                    target = new Vector3(35f, 0f, -58f);
                    size = 22f;
                    offset = new Vector3(21f, 30f, -25f);
                    break;
                case "sprint37_workers":
                    target = new Vector3(1f, 4f, 14.2f);
                    size = 8.8f;
                    offset = new Vector3(8.6f, 12.4f, -10.2f);
                    break;
                case "sprint37_battle":
                    target = new Vector3(-3f, 4f, 3.2f);
                    size = 7.6f;
                    offset = new Vector3(7.2f, 10f, -8.3f);
                    break;
                case "sprint37_vfx":
                    target = new Vector3(9.2f, 4.6f, 13f);
                    size = 5.6f;
                    offset = new Vector3(6.5f, 9.2f, -7.4f);
                    break;
                case "sprint37_overview":
                    target = new Vector3(5f, 4f, 9.3f);
                    size = 19f;
                    offset = new Vector3(17f, 24f, -20f);
                    break;
                case "sprint38_world":
                    target = new Vector3(0f, 0f, 0f);
                    size = 43f;
                    offset = new Vector3(35f, 52f, -44f);
                    break;
                case "sprint38_artery":
                    target = new Vector3(24f, 0f, 3f);
                    size = 27f;
                    offset = new Vector3(24f, 35f, -29f);
                    break;
                case "sprint38_neighbor":
                    target = new Vector3(43.2f, 0f, 30.6f);
                    size = 13f;
                    offset = new Vector3(12f, 18f, -15f);
                    break;
                case "sprint38_aid_city":
                    target = new Vector3(3f, 0f, 3f);
                    size = 17f;
                    offset = new Vector3(15f, 22f, -18f);
                    break;
                case "sprint31_late":
                    target = new Vector3(4f, 0f, -9f);
                    size = 25f;
                    offset = new Vector3(22f, 31f, -26f);
                    break;
                case "sprint31_late_close":
                    target = new Vector3(-10f, 0f, -7f);
                    size = 13f;
                    offset = new Vector3(12f, 17f, -14f);
                    break;
                case "sprint31_liveness":
                    target = new Vector3(-6f, 0f, -9f);
                    size = 18f;
                    offset = new Vector3(16f, 22f, -19f);
                    break;
                case "sprint17_fortifications":
                    target = new Vector3(4f, 0f, 4f);
                    size = 12f;
                    offset = new Vector3(10f, 15f, -12f);
                    break;
                case "sprint17_barracks":
                    target = new Vector3(11f, 0f, 9f);
                    size = 9f;
                    offset = new Vector3(8f, 11f, -9f);
                    break;
                case "sprint19_hero":
                    target = new Vector3(11f, 0f, 9f);
                    size = 8.5f;
                    offset = new Vector3(7.5f, 10.5f, -8.5f);
                    break;
                case "sprint20_camps":
                    target = new Vector3(-15f, 0f, 14f);
                    size = 13f;
                    offset = new Vector3(11f, 16f, -13f);
                    break;
                case "sprint20_boss":
                    target = new Vector3(14f, 0f, -8f);
                    size = 16f;
                    offset = new Vector3(14f, 20f, -17f);
                    break;
                case "sprint17_trade":
                    target = new Vector3(18f, 0f, 4f);
                    size = 17f;
                    offset = new Vector3(16f, 23f, -20f);
                    break;
                // Whole-map fallback centered on the origin, with a half-height of 34.
                default:
                    target = new Vector3(0f, 0f, 0f);
                    size = 34f;
                    offset = new Vector3(28f, 42f, -35f);
                    break;
            }

            // Every camera found gets the same settings. The field of view is set even though the
            // camera is made orthographic; it only takes effect if the camera is switched to
            // perspective. Null entries are skipped.
            for (int i = 0; i < cameras.Length; i++)
            {
                Camera camera = cameras[i];
                if (camera == null)
                {
                    continue;
                }

                camera.orthographic = true;
                camera.fieldOfView = 36f;
                camera.nearClipPlane = 0.08f;
                camera.farClipPlane = 180f;
                camera.orthographicSize = size;
                camera.transform.position = target + offset;
                camera.transform.LookAt(target);
                Debug.Log($"RiseOfAges smoke camera framed: preset={preset} camera={camera.name} position={camera.transform.position} target={target} size={size:0.0}");
            }
        }

        /// <summary>
        /// Selects the first building of the preferred kind, or of the fallback kind if there is
        /// none, and does nothing when neither exists. An id of 0 stands for "no building".
        /// </summary>
        private static void SelectFirstBuilding(StoneAgeHudCanvas hud, SimWorld world, BuildingKind preferred, BuildingKind fallback)
        {
            int id = FindFirstBuildingId(world, preferred);
            if (id <= 0)
            {
                id = FindFirstBuildingId(world, fallback);
            }

            if (id > 0)
            {
                hud.SelectBuildingForSmokeProof(id);
            }
        }

        /// <summary>
        /// Scans world.Buildings in list order; the first match wins and 0 means none, so building
        /// ids are taken to be positive.
        /// </summary>
        private static int FindFirstBuildingId(SimWorld world, BuildingKind kind)
        {
            for (int i = 0; i < world.Buildings.Count; i++)
            {
                if (world.Buildings[i].Kind == kind)
                {
                    return world.Buildings[i].Id;
                }
            }

            return 0;
        }

        private static bool HasBuilding(SimWorld world, BuildingKind kind)
        {
            return FindFirstBuildingId(world, kind) > 0;
        }

        /// <summary>
        /// Returns preferred if the building fits there. Otherwise it scans squares of growing
        /// radius from 1 to 16 around it, x ascending and then y ascending, and returns the first
        /// tile that fits. Each radius scans the full square, so inner tiles are tested again. If
        /// nothing in the 33×33 area fits, preferred is returned even though it does not fit.
        /// Example: with (5,0) blocked, radius 1 tests (4,-1) first.
        /// </summary>
        private static Int2 FindBuildTile(SimWorld world, BuildingKind kind, Int2 preferred)
        {
            if (world.CanPlaceBuilding(kind, preferred))
            {
                return preferred;
            }

            for (int radius = 1; radius <= 16; radius++)
            {
                for (int x = preferred.X - radius; x <= preferred.X + radius; x++)
                {
                    for (int y = preferred.Y - radius; y <= preferred.Y + radius; y++)
                    {
                        Int2 candidate = new Int2(x, y);
                        if (world.CanPlaceBuilding(kind, candidate))
                        {
                            return candidate;
                        }
                    }
                }
            }

            return preferred;
        }
    }
}
