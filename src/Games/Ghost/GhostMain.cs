using Control;
using UnityEngine;

namespace Games.Ghost
{
    /// <summary>
    /// Controller of the Ghost scene, on the object named "MainScript". The board moves the ghost.
    /// A cat walks to the trunk and dogs come from both sides toward it; the ghost scores by
    /// scaring them away. A dog that reaches the trunk howls and the cat runs to its house. When
    /// that dog has walked off, the other dogs run off to the right and a new cat comes.
    /// </summary>
    public class GhostMain : AbstractGameController
    {
        private int SCARE_POINTS = 10;

        [SerializeField] private Transform _ghost;
        /// <summary>
        /// Distance of the ghost from its start position at the ends of the board's range.
        /// </summary>
        [SerializeField] private Vector2 _ghostRange = new Vector2(3f, 1.5f);

        [SerializeField] private GameObject _beaglePrefab;
        [SerializeField] private GameObject _catPrefab;
        /// <summary>
        /// x is the distance from the centre at which dogs appear (inside the ±3.2 where they
        /// leave), y their ground line.
        /// </summary>
        [SerializeField] private Vector2 _dogSpawnPosition = new Vector2(3.1f, -1f);
        [SerializeField] private Vector3 _catSpawnPosition = new Vector3(3.1f, -1f, 0f);

        private Vector3 _ghostStart;
        private GhostCatMove _cat;
        private float _dogTimer;

        private void Awake()
        {
            difficulty = LocationPointer.scenarioLoader.GetCurrentDifficulty();
            setting2 = LocationPointer.scenarioLoader.GetCurrentSetting2();

            _ghostStart = _ghost.position;
        }

        private void Start()
        {
            SetupGameUI();

            SpawnCat();
        }

        private void Update()
        {
            if (gamePaused)
            {
                return;
            }

            Vector2 position = LocationPointer.movement.filteredPosition;
            _ghost.position = _ghostStart + new Vector3(position.x * _ghostRange.x, position.y * _ghostRange.y, 0f);

            // The first dog comes as soon as the game runs, then one every interval.
            _dogTimer -= Time.deltaTime;
            if (_dogTimer <= 0f)
            {
                _dogTimer = GetDogInterval();
                SpawnDog();
            }
        }

        /// <summary>
        /// Seconds between two dogs: 8 on Easy, 6 on Medium, 4 on Hard.
        /// </summary>
        private float GetDogInterval()
        {
            if (difficulty == Difficulty.Easy)
            {
                return 8f;
            }
            else if (difficulty == Difficulty.Hard)
            {
                return 4f;
            }
            return 6f;
        }

        private void SpawnDog()
        {
            // The dog takes its walking direction from the side it appears on.
            float side = (Random.Range(0, 2) == 0) ? -1f : 1f;
            Vector3 position = new Vector3(side * _dogSpawnPosition.x, _dogSpawnPosition.y, 0f);
            Instantiate(_beaglePrefab, position, Quaternion.identity, transform);
        }

        private void SpawnCat()
        {
            _cat = Instantiate(_catPrefab, _catSpawnPosition, Quaternion.identity, transform).GetComponent<GhostCatMove>();
        }

        /// <summary>
        /// Called by a dog the ghost touched.
        /// </summary>
        public void UpdateScore(bool wasScared)
        {
            if (wasScared)
            {
                AddScore(SCARE_POINTS);
            }
        }

        /// <summary>
        /// Called by a dog as it reaches the trunk: the cat runs to its house.
        /// </summary>
        public void DogHowled()
        {
            _cat.CatGotoHouse();
        }

        /// <summary>
        /// Called by a dog that leaves without having been scared, i.e. one that howled at the
        /// trunk. The dogs still there run off to the right (RunToRight keeps them from counting
        /// as escapes) and a new cat replaces the one in the house.
        /// </summary>
        public void DogEscaped()
        {
            foreach (GhostBeagleMove dog in GetComponentsInChildren<GhostBeagleMove>())
            {
                dog.RunToRight();
            }

            Destroy(_cat.gameObject);
            SpawnCat();
        }
    }
}
