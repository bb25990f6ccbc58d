using System;
using System.IO;
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    /// <summary>
    /// The scene object that owns the world. Both HUDs sit on the same GameObject and find it
    /// with GetComponent, the smoke runner with FindAnyObjectByType, and its transform is the
    /// root under which the city view is built.
    /// </summary>
    public sealed class RiseOfAgesBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Inspector reference; null when no catalog asset ships, and then the factory's blockout
        /// primitives are the art.
        /// </summary>
        [SerializeField] private BuildingPrefabCatalog prefabCatalog;

        /// <summary>
        /// Relative to the player's working directory, the client project's root, as the smoke
        /// runner's own catalog loads expect.
        /// </summary>
        private const string BalanceRoot = "Assets/RiseOfAges/Balance";
        private const string SaveFileName = "riseofages-save.bytes";

        /// <summary>
        /// The simulation counts 60 ticks to a minute, so a tick is one second of game time: speed 1
        /// advances one tick per second of frame time, speeds 2 and 3 two and three.
        /// </summary>
        private const float TickInterval = 1f;

        /// <summary>
        /// The era catalog loaded from Assets/RiseOfAges/Balance, kept so a new game and a loaded
        /// save start from the same catalog.
        /// </summary>
        private EraOneBalance[] _eraCatalog;

        private SimWorld _world;
        private bool _paused;
        private int _simSpeed = 1;
        private float _tickClock;
        private int _viewSignature;

        /// <summary>
        /// Null until the world is created; every caller checks for that.
        /// </summary>
        public SimWorld World => _world;

        public BuildingPrefabCatalog PrefabCatalog => prefabCatalog;

        public bool IsPaused => _paused;

        public int SimSpeed => _simSpeed;

        // PENDING(issue 20): the file the last authority session was written to.
        public string LastAuthoritySessionPath => string.Empty;

        // PENDING(issue 20): the tick of the last checkpoint the authority confirmed.
        public int LastServerConfirmedTick => 0;

        // PENDING(issue 20): true once the first alliance result from the local host is applied.
        public bool AllianceLiveConfirmed => false;

        // PENDING(issue 20): how many Alliance* commands the local host handed to the world.
        public int AllianceReceivedCommands => 0;

        // PENDING(issue 20): what the alliance directory holds for this city.
        public string AllianceStatusText => string.Empty;

        /// <summary>
        /// Only sets a flag: the HUD's Awake may call it before this component's own start.
        /// </summary>
        public void SetPaused(bool paused)
        {
            _paused = paused;
        }

        public void SetSimSpeed(int speed)
        {
            _simSpeed = Mathf.Clamp(speed, 1, 3);
        }

        /// <summary>
        /// The world exists once Awake has run: the HUD and the smoke runner look it up from their
        /// first frames on.
        /// </summary>
        private void Awake()
        {
            _eraCatalog = LoadEraCatalog();
            CreateNewGame();
        }

        /// <summary>
        /// Ticks come only from the world's own clock here; the view follows each step the clock
        /// makes. Code that changes the world directly rebuilds the view itself.
        /// </summary>
        private void Update()
        {
            if (_world == null || _paused)
            {
                return;
            }

            _tickClock += Time.deltaTime;
            int intervals = Mathf.FloorToInt(_tickClock / TickInterval);
            if (intervals == 0)
            {
                return;
            }

            _tickClock -= intervals * TickInterval;
            _world.AdvanceTicks(intervals * _simSpeed);
            SyncCityView();
        }

        public void EnqueueCommand(SimCommand command)
        {
            // PENDING(issue 20): record the command in the authority session as well.
            if (_world != null)
            {
                _world.EnqueueCommand(command);
            }
        }

        public void RebuildCityView()
        {
            CityBlockoutFactory.Build(transform, _world, prefabCatalog);
            _viewSignature = ComputeViewSignature(_world);
        }

        public void CreateNewGame()
        {
            StartWorld(CreateSeedWorld());
        }

        /// <summary>
        /// Returns the file written, which the menu shows.
        /// </summary>
        public string SaveGame()
        {
            string path = SavePath;
            File.WriteAllBytes(path, SimWorldSnapshotCodec.Serialize(_world.CaptureSnapshot()));
            return path;
        }

        public bool TryLoadGame(out string message)
        {
            string path = SavePath;
            if (!File.Exists(path))
            {
                message = "Сохранение не найдено: " + path;
                return false;
            }

            // The snapshot replaces the whole state, the chance included, so the seed of the world
            // it is restored into does not matter.
            SimWorld world = CreateSeedWorld();
            try
            {
                world.Restore(SimWorldSnapshotCodec.Deserialize(File.ReadAllBytes(path)));
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is ArgumentException)
            {
                message = "Сохранение не загружено: " + e.Message;
                return false;
            }

            StartWorld(world);
            message = $"Игра загружена: тик {world.Tick}, зданий {world.Buildings.Count}.";
            return true;
        }

        public string SaveAuthoritySession()
        {
            // PENDING(issue 20): the recorded session written to LastAuthoritySessionPath.
            return string.Empty;
        }

        public bool TryReplayLastAuthoritySession(out string message)
        {
            // PENDING(issue 20): the last saved session replayed into the world.
            message = string.Empty;
            return false;
        }

        public AuthorityVerificationResult VerifyAuthoritySession()
        {
            // PENDING(issue 20): the recorded session replayed on a fresh world and compared.
            return new AuthorityVerificationResult(AuthorityVerificationStatus.MalformedLog, 0, 0U, 0U);
        }

        private static string SavePath => Path.Combine(Application.persistentDataPath, SaveFileName);

        /// <summary>
        /// Without the balance folder the game still starts, on the built-in era 1 alone.
        /// </summary>
        private static EraOneBalance[] LoadEraCatalog()
        {
            try
            {
                return BalanceCsvLoader.LoadEraCatalog(BalanceRoot);
            }
            catch (DirectoryNotFoundException)
            {
                Debug.LogWarning("RiseOfAges balance not found under " + Path.GetFullPath(BalanceRoot) + "; starting on the built-in era 1.");
                return new[] { EraOneBalance.CreateFallback() };
            }
        }

        /// <summary>
        /// The loader fills the catalog from era_1 upwards, so its first entry is the Stone Age.
        /// </summary>
        private SimWorld CreateSeedWorld()
        {
            return SimWorld.CreateStoneAgeSeed(_eraCatalog[0], SimDeterminismChecks.StoneAgeReplaySeed, _eraCatalog);
        }

        /// <summary>
        /// Every world the player gets, new or loaded, starts here.
        /// </summary>
        private void StartWorld(SimWorld world)
        {
            // Issue 20: the authority session that records this world's commands starts here.
            _world = world;
            _tickClock = 0f;
            RebuildCityView();
        }

        /// <summary>
        /// The factory builds buildings, roads and hero camps only in Build, while its Sync members
        /// move what lives on them; so a step that adds, removes or upgrades one of these, or
        /// changes the era, rebuilds the view, and any other step only syncs it.
        /// </summary>
        private void SyncCityView()
        {
            if (ComputeViewSignature(_world) != _viewSignature)
            {
                RebuildCityView();
                return;
            }

            Transform root = transform;
            CityBlockoutFactory.SyncSocialWorld(root, _world, prefabCatalog);
            CityBlockoutFactory.SyncBuildingStatuses(root, _world);
            CityBlockoutFactory.SyncWorksiteWorkers(root, _world, prefabCatalog);
            CityBlockoutFactory.SyncCitizenCommuters(root, _world, prefabCatalog);
            CityBlockoutFactory.SyncWorkerRoutes(root, _world, prefabCatalog);
            CityBlockoutFactory.SyncHero(root, _world, prefabCatalog);
            CityBlockoutFactory.SyncWorldFog(root, _world);
        }

        private static int ComputeViewSignature(SimWorld world)
        {
            unchecked
            {
                int signature = world.CurrentEraIndex * 31 + world.RoadTiles.Count;
                signature = signature * 31 + world.GetHeroCampReadModels().Length;
                foreach (SimBuilding building in world.Buildings)
                {
                    signature = (signature * 31 + building.Id) * 31 + building.Level;
                }

                return signature;
            }
        }
    }
}
