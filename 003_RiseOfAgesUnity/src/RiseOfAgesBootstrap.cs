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

        // PENDING(issue 16): the era catalog loaded from Assets/RiseOfAges/Balance, kept so a new
        // game starts from the same catalog.
        private EraOneBalance[] _eraCatalog;

        private SimWorld _world;
        private bool _paused;
        private int _simSpeed = 1;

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
            // PENDING(issue 16): CityBlockoutFactory.Build(transform, World, PrefabCatalog).
        }

        public void CreateNewGame()
        {
            // PENDING(issue 16): a fresh world from the era catalog, then the view rebuilt.
        }

        public string SaveGame()
        {
            // PENDING(issue 16): the world's snapshot written under Application.persistentDataPath.
            return string.Empty;
        }

        public bool TryLoadGame(out string message)
        {
            // PENDING(issue 16): the saved snapshot restored into a world.
            message = string.Empty;
            return false;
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
    }
}
