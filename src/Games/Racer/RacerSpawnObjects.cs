using System;
using System.Collections.Generic;
using UnityEngine;

namespace Games.Racer
{
    /// <summary>
    /// Spawns road chunks one at a time and tracks the coin and obstacle counts of the two newest
    /// chunks. It also drives platformSpeed from lean input.
    /// </summary>
    public class RacerSpawnObjects : MonoBehaviour
    {
        [SerializeField] private GameObject objectParent = null;

        [NonSerialized]
        public float platformSpeed;
        public GameObject[] obj;

        public GameObject finishObj;

        #region PlatformSpawning

        //stores a list of platforms loaded in, the list has 2 elements [0 = oldest element in queue and 1 = newest element], each element has an int array of 2 ints, {no. coins on prefab, no. obstacles on prefab}
        private List<int[]> _loadedPlatformValues;
        //this is so platform spawns dont get buggy for easy difficulty
        private bool _canModifySpeed;

        //score modifiers:
        private bool _obstacleHit = false;

        /// <summary>
        /// Entry i describes prefab obj[i]. Both arrays need at least obj.Length entries, in the
        /// same order as obj.
        /// </summary>
        private int[] _numOfCoinsOnPrefab = new int[] { 1, 0, 0, 1, 0, 0, 1, 0, 1, 0, 0, 2, 0, 0, 3, 0, 1, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        private int[] _numOfObstaclesOnPrefab = new int[] { 8, 2, 3, 2, 2, 3, 5, 3, 1, 1, 0, 0, 3, 3, 0, 2, 0, 3, 4, 1, 1, 2, 6, 3, 9, 7, 6, 6 };      

        /// <summary>
        /// Easy overrides only _averageSpeed. With _canModifySpeed false, SetSpeed only ever uses
        /// _averageSpeed.
        /// </summary>
        private float _averageSpeed = 2f;
        private float _maxSpeed = 1f;
        private float _minSpeed = 3f;
        private float _speedIncrease = 2f;
        private float _spawnFinishLineTime;

        private float _endTime = -1;

        public void SetDifficultyAndDuration(Difficulty difficulty, int duration) {
            // _endTime stays -1 until this runs, so the chunk spawned in Awake can never be the
            // finish line.
            _endTime = Time.time + duration;

            switch (difficulty) {
                case Difficulty.Easy:
                    //easy
                    _averageSpeed = 3f;
                    _spawnFinishLineTime = 17f;
                    _canModifySpeed = false;
                    break;
                case Difficulty.Medium:
                    //medium
                    _minSpeed = 2f;
                    _averageSpeed = 5f;
                    _maxSpeed = 7f;
                    _spawnFinishLineTime = 10f;
                    _canModifySpeed = true;
                    break;
                case Difficulty.Hard:
                    //hard
                    _minSpeed = 4f;
                    _averageSpeed = 7f;
                    _maxSpeed = 9f;
                    _canModifySpeed = true;
                    _spawnFinishLineTime = 7f;
                    break;

                default:
                    Debug.LogError(string.Format("{0} is not a valid difficulty", difficulty));
                    break;
            }
            platformSpeed = _averageSpeed;
        }

        public void TemporaryReduceSpeed()
        {
            //temporarily reduces speed after car hits obstacle
            platformSpeed *= 0.33f;

            //this takes the numbers out of the active list to decrease the score
            if (_loadedPlatformValues[0][1] > 0)
                _loadedPlatformValues[0][1] -= 1; //this might lag behing a bit bc of the time to get off the prefab, we should be using the prefab inforamtion before it gets destroyed, but messy.

            //set the score modifier for the quantity of time this happens as equal to the score modifiers on the prefab
            _obstacleHit = true;
        }

        public void CoinPickedUp()
        {
            RacerLocationPointer.mainScript.AddScore(50);

            //this takes the numbers out of the active list to decrease the score
            _loadedPlatformValues[0][0] -= 1;

            // A negative count means the table lists fewer coins than the chunk holds.
            if (_loadedPlatformValues[0][0] < 0)
                Debug.LogError("there were too many coins in description");
        }

        public void SetSpeed(float inputValue)
        {
            //threshhold so that speed dosen't constantly change between to values indefinetely
            float numCheck = 0.1f;
            //using Ellevik Project Input
            if(_canModifySpeed && inputValue <= -0.425f) {
                if(platformSpeed > _minSpeed + numCheck)
                    platformSpeed -= _speedIncrease * Time.deltaTime;
                else if(platformSpeed < _minSpeed - numCheck)    //just in case of voice command overlaps
                    platformSpeed += _speedIncrease * Time.deltaTime;
                else
                    platformSpeed = _minSpeed;
            }
            else if(_canModifySpeed && inputValue >= 0.55f) {
                if(platformSpeed < _maxSpeed - numCheck)
                    platformSpeed += _speedIncrease * Time.deltaTime;
                else if(platformSpeed > _maxSpeed + numCheck)    //just in case of voice command overlaps
                    platformSpeed -= _speedIncrease * Time.deltaTime;
                else
                    platformSpeed = _maxSpeed;
            }
            else {
                if(platformSpeed < _averageSpeed - numCheck)
                    platformSpeed += _speedIncrease * Time.deltaTime;
                else if(platformSpeed > _averageSpeed + numCheck)    //just in case of voice command overlaps
                    platformSpeed -= _speedIncrease * Time.deltaTime;
                else
                    platformSpeed = _averageSpeed;
            }

        }

        private void Awake()
        {
            _loadedPlatformValues = new List<int[]>();
            // Two placeholder entries give index 0 a value before any chunk. Each spawn adds one
            // and removes the oldest, so the list always holds two.
            _loadedPlatformValues.Add(new int[] { 0, 0 });
            _loadedPlatformValues.Add(new int[] { 0, 0 });
            SpawnTrack();
        }

        private void OnTriggerEnter(Collider other) {
            // Each chunk end reaching this trigger spawns the next chunk. The 5 points are given
            // only if no obstacle was hit since the previous chunk end.
            if (other.gameObject.tag == "PlatformEnd") {
                SpawnTrack();
                if (!_obstacleHit)
                    RacerLocationPointer.mainScript.AddScore(5);
                _obstacleHit = false;
            }
        }

        private void SpawnTrack() {
            GameObject prefab;
            int[] platformValues = new int[2];

            // With fewer than _spawnFinishLineTime seconds left, the finish chunk is spawned
            // instead, recorded as 0 coins and 0 obstacles.
            if (_endTime > 0 && _endTime - Time.time < _spawnFinishLineTime) {
                prefab = finishObj;
            }
            else {
                //random new object generate
                int prefabIndex = UnityEngine.Random.Range(0, obj.Length);
                prefab = obj[prefabIndex];

                //storage the info about additions to the score that are located on a chunk of ramp
                platformValues[0] = _numOfCoinsOnPrefab[prefabIndex];
                platformValues[1] = _numOfObstaclesOnPrefab[prefabIndex];
            }

            _loadedPlatformValues.Add(platformValues);
            _loadedPlatformValues.RemoveAt(0);

            Instantiate(prefab, this.transform.position, Quaternion.identity, objectParent.transform);
        }

        #endregion PlatformSpawning
    }
}
