using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using RiseOfAges.Server;
using RiseOfAges.SimCore;
using UnityEngine;

namespace RiseOfAges.Unity
{
    /// <summary>
    /// The scene object that owns the world. The scene holds it with StoneAgeHudCanvas on the same
    /// GameObject, which finds it with GetComponent (StoneAgeHud would too, but no scene holds it),
    /// the smoke runner with FindAnyObjectByType, and its transform is the root under which the
    /// city view is built.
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
        private const string AuthoritySessionFileName = "riseofages-authority-session.txt";

        /// <summary>
        /// A checkpoint a game minute: the authority confirms the world about once a minute of play
        /// at speed 1.
        /// </summary>
        private const int CheckpointInterval = 60;

        /// <summary>
        /// The world's name for the local city in every server result; the local host signs its
        /// token for this player.
        /// </summary>
        private const string LocalPlayerId = "city";
        private const string LocalPlayerName = "Город игрока";
        private const string LocalAllianceName = "Союз города";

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
        /// The session being recorded for the current world and the local authority's replica of
        /// it; the replica confirms each checkpoint as it is recorded.
        /// </summary>
        private SimAuthoritySession _authoritySession;
        private SimAuthorityReplica _authority;
        private int _nextCheckpointTick;
        private bool _authorityDesynced;

        /// <summary>
        /// The local online host: the project's own session directory, token service (signed with
        /// a secret made for this run) and alliance directory, run in this process.
        /// </summary>
        private readonly OnlineSessionDirectory _onlineSessions = new OnlineSessionDirectory();
        private readonly AllianceDirectoryService _alliances = new AllianceDirectoryService(AllianceApi.DefaultMemberLimit);
        private OnlineTokenService _tokens;
        private string _onlineSessionCode;
        private string _onlineToken;
        private string _allianceSyncSent = string.Empty;
        private int _allianceReceivedCommands;
        private bool _allianceLiveConfirmed;

        /// <summary>
        /// Null until the world is created; every caller checks for that.
        /// </summary>
        public SimWorld World => _world;

        public BuildingPrefabCatalog PrefabCatalog => prefabCatalog;

        public bool IsPaused => _paused;

        public int SimSpeed => _simSpeed;

        /// <summary>
        /// The file the session is saved to and replayed from.
        /// </summary>
        public string LastAuthoritySessionPath => Path.Combine(Application.persistentDataPath, AuthoritySessionFileName);

        /// <summary>
        /// The smoke runner advances the world directly and reads this in the same frame, so
        /// reading it first takes and confirms a checkpoint that is due.
        /// </summary>
        public int LastServerConfirmedTick
        {
            get
            {
                KeepAuthority();
                return Mathf.Max(0, _authority != null ? _authority.ConfirmedTick : 0);
            }
        }

        /// <summary>
        /// True once the world shows the alliance the local host handed it.
        /// </summary>
        public bool AllianceLiveConfirmed
        {
            get
            {
                if (!_allianceLiveConfirmed && _allianceReceivedCommands > 0 && _world != null)
                {
                    SimAllianceReadModel alliance = _world.Alliance;
                    _allianceLiveConfirmed = alliance.Active && _allianceSyncSent.StartsWith(alliance.AllianceId + "|", StringComparison.Ordinal);
                }

                return _allianceLiveConfirmed;
            }
        }

        public int AllianceReceivedCommands => _allianceReceivedCommands;

        public string AllianceStatusText
        {
            get
            {
                if (!_alliances.TryGetForPlayer(LocalPlayerId, out AllianceRecord alliance))
                {
                    return $"сессия {_onlineSessionCode} опубликована, альянсов в каталоге {_alliances.List().Length}; альянс откроется с эпохи {AllianceApi.MinimumEra}, город в эпохе {_world?.CurrentEraIndex}";
                }

                AllianceMemberProfile member = alliance.FindMember(LocalPlayerId);
                return $"альянс «{alliance.DisplayName}», код {alliance.InviteCode}, участников {alliance.Members.Count}/{alliance.MemberLimit}, престиж {alliance.Prestige}, чекпойнт тик {member.CheckpointTick} хеш {member.CheckpointHash:X8}";
            }
        }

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
            KeepAuthority();
            SyncCityView();
        }

        /// <summary>
        /// A checkpoint due at this tick is taken before the command, as the replay expects; the
        /// session keeps the command as the world queued it, with its sequence and target tick.
        /// </summary>
        public void EnqueueCommand(SimCommand command)
        {
            if (_world != null)
            {
                KeepAuthority();
                _world.EnqueueCommand(command);
                _authoritySession.RecordCommand(_world.Tick, _world.QueuedCommands[_world.QueuedCommands.Count - 1]);
            }
        }

        /// <summary>
        /// Build ends by putting the camera and its controller on the working preset, a new world's
        /// starting view. Any other rebuild puts back the player's view: the camera's pose and the
        /// controller's private fields, whose target would otherwise pull the camera back.
        /// </summary>
        public void RebuildCityView(bool keepView = true)
        {
            Camera camera = keepView ? Camera.main : null;
            CityCameraController controller = camera != null ? camera.GetComponent<CityCameraController>() : null;
            FieldInfo[] state = typeof(CityCameraController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            object[] kept = controller != null ? Array.ConvertAll(state, field => field.GetValue(controller)) : null;
            var view = controller != null ? (camera.transform.position, camera.transform.rotation, camera.fieldOfView) : default;
            CityBlockoutFactory.Build(transform, _world, prefabCatalog);
            if (controller != null)
            {
                for (int i = 0; i < state.Length; i++) state[i].SetValue(controller, kept[i]);
                (camera.transform.position, camera.transform.rotation, camera.fieldOfView) = view;
            }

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

        /// <summary>
        /// Returns the status the menu shows after "Реплей: ".
        /// </summary>
        public string SaveAuthoritySession()
        {
            KeepAuthority();
            string path = LastAuthoritySessionPath;
            File.WriteAllText(path, _authoritySession.Write(_world.Tick));
            return $"{path} (тик {_world.Tick}, команд {_authoritySession.Commands.Count}, чекпойнтов {_authoritySession.Checkpoints.Count}, сервер подтвердил тик {LastServerConfirmedTick})";
        }

        /// <summary>
        /// The replayed world replaces the current one only when every checkpoint of the file
        /// matched; it then starts a session of its own.
        /// </summary>
        public bool TryReplayLastAuthoritySession(out string message)
        {
            if (!File.Exists(LastAuthoritySessionPath))
            {
                message = "Реплей не открыт: сессия ещё не сохранена (" + LastAuthoritySessionPath + ").";
                return false;
            }

            AuthorityVerificationResult result = ReplaySavedSession(out SimWorld world);
            if (!result.IsVerified)
            {
                message = result.ToString();
                return false;
            }

            StartWorld(world);
            message = $"Реплей воспроизведён до тика {world.Tick}, зданий {world.Buildings.Count}. {result}";
            return true;
        }

        public AuthorityVerificationResult VerifyAuthoritySession()
        {
            return ReplaySavedSession(out _);
        }

        /// <summary>
        /// The menu turns the exception into its "Реплей не открыт" message.
        /// </summary>
        private AuthorityVerificationResult ReplaySavedSession(out SimWorld world)
        {
            string path = LastAuthoritySessionPath;
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("сессия ещё не сохранена: " + path, path);
            }

            return SimAuthority.Verify(File.ReadAllText(path), _eraCatalog, out world);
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
            _world = world;
            _tickClock = 0f;
            StartAuthoritySession();
            RebuildCityView(keepView: false);
        }

        /// <summary>
        /// A world that is not the seeded one (a loaded save, a replay) is kept in the session as
        /// its start snapshot; the first checkpoint is the start itself.
        /// </summary>
        private void StartAuthoritySession()
        {
            uint hash = _world.ComputeHash();
            byte[] start = CreateSeedWorld().ComputeHash() == hash ? null : SimWorldSnapshotCodec.Serialize(_world.CaptureSnapshot());
            _authoritySession = new SimAuthoritySession(_eraCatalog[0].EraIndex, SimDeterminismChecks.StoneAgeReplaySeed, CheckpointInterval, start);
            _authoritySession.RecordCheckpoint(_world.Tick, hash);
            _authority = new SimAuthorityReplica(_authoritySession, _eraCatalog);
            _nextCheckpointTick = _world.Tick + CheckpointInterval;
            _authorityDesynced = false;
            _allianceSyncSent = string.Empty;
            _allianceLiveConfirmed = false;
            PublishOnlineWorld(hash);
            ConfirmCheckpoints();
        }

        /// <summary>
        /// Takes a checkpoint once the world has passed the next interval and has the authority
        /// confirm it.
        /// </summary>
        private void KeepAuthority()
        {
            if (_world == null || _world.Tick < _nextCheckpointTick)
            {
                return;
            }

            _authoritySession.RecordCheckpoint(_world.Tick, _world.ComputeHash());
            _nextCheckpointTick = _world.Tick + CheckpointInterval;
            ConfirmCheckpoints();
        }

        /// <summary>
        /// Only a confirmed checkpoint reaches the online host. After a desync (a command that
        /// bypassed EnqueueCommand) nothing more is confirmed, though the session keeps recording
        /// the world's hashes; the warning says at which tick.
        /// </summary>
        private void ConfirmCheckpoints()
        {
            if (_authorityDesynced)
            {
                return;
            }

            int before = _authority.ConfirmedTick;
            AuthorityVerificationResult result = _authority.ConfirmCheckpoints();
            if (!result.IsVerified)
            {
                _authorityDesynced = true;
                Debug.LogWarning("RiseOfAges authority: " + result);
            }
            else if (result.Tick != before)
            {
                PublishOnlineWorld(result.ActualHash);
                KeepAlliance(result.Tick, result.ActualHash);
            }
        }

        /// <summary>
        /// The session code and token are made once a run; each world republishes its latest
        /// confirmed hash under them.
        /// </summary>
        private void PublishOnlineWorld(uint authorityHash)
        {
            if (_tokens == null)
            {
                _tokens = new OnlineTokenService(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
                _onlineSessionCode = "H-" + RandomNumberGenerator.GetHexString(6);
                _onlineToken = _tokens.IssueToken(LocalPlayerId, LocalPlayerName, OnlineSessionRole.Owner, _onlineSessionCode);
            }

            _onlineSessions.Publish(_onlineSessionCode, LocalPlayerId, LocalPlayerName, "local", string.Empty, AllianceApi.DefaultMemberLimit, authorityHash);
        }

        /// <summary>
        /// From the alliance era on, the city, known to the directory by its token, creates its
        /// alliance there; it publishes each confirmed checkpoint to it, and what the directory
        /// then holds reaches the world as a membership sync whenever it changes.
        /// </summary>
        private void KeepAlliance(int tick, uint hash)
        {
            if (!_tokens.TryValidate(_onlineToken, _onlineSessionCode, out OnlinePlayerToken player, out string reason))
            {
                Debug.LogWarning("RiseOfAges online token refused: " + reason);
                _onlineToken = _tokens.IssueToken(LocalPlayerId, LocalPlayerName, OnlineSessionRole.Owner, _onlineSessionCode);
                return;
            }

            // The directory refuses to create an alliance before AllianceApi.MinimumEra.
            DateTimeOffset now = DateTimeOffset.UtcNow;
            int era = _world.CurrentEraIndex;
            if (!_alliances.TryGetForPlayer(player.PlayerId, out AllianceRecord alliance)
                && !_alliances.TryCreate(player.PlayerId, player.DisplayName, era, LocalAllianceName, now, out alliance, out reason))
            {
                return;
            }

            AllianceMemberProfile member = alliance.FindMember(player.PlayerId);
            _alliances.PublishCheckpoint(player.PlayerId, player.DisplayName, era, _world.SocialPrestige.PlayerPowerRating, member.PrimaryExport, member.PrimaryImport, hash, tick, true, now, out _);
            string sync = $"{alliance.Id}|{member.Role}|{alliance.MemberLimit}|{alliance.Prestige}|{alliance.DisplayName}";
            if (sync != _allianceSyncSent)
            {
                _allianceSyncSent = sync;
                _allianceReceivedCommands++;
                EnqueueCommand(SimCommand.AllianceMembershipSync(alliance.Id, alliance.DisplayName, member.Role, alliance.MemberLimit, alliance.Prestige));
            }
        }

        /// <summary>
        /// The factory builds buildings, roads and hero camps only in Build, while its Sync members
        /// move what lives on them; so a step that adds, removes or upgrades a building, lays a
        /// road, clears a camp (its fire goes out) or changes the era rebuilds the view, and any
        /// other step only syncs it.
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
                signature = signature * 31 + world.ClearedHeroCamps.Count;
                foreach (SimBuilding building in world.Buildings)
                {
                    signature = (signature * 31 + building.Id) * 31 + building.Level;
                }

                return signature;
            }
        }
    }
}
