/*
 * Times a five-times sit-to-stand test from the force reading of the movement device. A trial run
 * first records the lowest and highest smoothed force while the patient stands up and sits down.
 * Stopping the trial sets a lower threshold at 15% and an upper one at 80% of that range. The
 * timed test then counts cycles in which the smoothed force rises above the upper threshold and
 * falls back below the lower one; after the fifth, the elapsed time is saved and results are
 * shown. Update drives both runs each frame, and they share the filter buffer, the thresholds and
 * the run flags.
 */
using System;
using System.Globalization;
using Control;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assessments 
{
	public class FiveTSTSMenu : AbstractAssessment {

        [SerializeField] private Button _trialButton;
        [SerializeField] private Button _startButton;
        [SerializeField] private Button _stopButton;
        [SerializeField] private Button _backButton;
        [SerializeField] private GameObject _trialPointPrefab;
        [SerializeField] private GameObject _canvasTrialPoints;
        [SerializeField] private AudioClip _beepHR;
        [SerializeField] private AudioSource _audioSource;

        /// <summary>
        /// Markers for completed repetitions, indexed 0 to 4.
        /// </summary>
        private GameObject[] _trialPoints = new GameObject[5];
        private float _testTime;
        private float _previousTime;
        private bool _trialInProgress;
        private bool _trialPerformed;
        private bool _testInProgress;
        /// <summary>
        /// Either run ends at 90 s: a trial is stopped and its limits computed, while a test is
        /// cancelled without saving.
        /// </summary>
        private float _maxTestDuration = 90f;

        /// <summary>
        /// State 1 waits for a stand (force above the upper limit), and state 2 waits for a sit
        /// (force below the lower limit).
        /// </summary>
        private int _testState = 1;
        private int _filterIndex;
        /// <summary>
        /// Circular buffer for a 40-sample moving average of the force. _filterIndex is the next
        /// slot to be written.
        /// </summary>
        private float[] _filterValues = new float[40];
        private readonly int _filterLength = 40;
        /// <summary>
        /// Repetitions still to be detected; the test ends when this reaches 0.
        /// </summary>
        private int _stsCounter = 5;
        
        private float _lowerLimit;
        private float _upperLimit;
        private float _minLimit;
        private float _maxLimit;

        /// <summary>
        /// Minimum time between samples in seconds. Sampling is checked once per frame, so at most
        /// one sample is taken per frame.
        /// </summary>
        private readonly float SampleTime = 0.01f;

        protected override void InitializeAllElements()
        {
            // Listeners are removed first so that running this again does not attach each handler
            // twice.
            _trialButton.onClick.RemoveAllListeners();
            _startButton.onClick.RemoveAllListeners();
            _stopButton.onClick.RemoveAllListeners();
            _backButton.onClick.RemoveAllListeners();

            _trialButton.onClick.AddListener(ClickTrial);
            _startButton.onClick.AddListener(ClickStart);
            _stopButton.onClick.AddListener(ClickStop);
            _backButton.onClick.AddListener(ButtonExitAssessment);

            // Sampling reads sumForce from the shared movement object, so force mode is set here
            // before any run starts.
            LocationPointer.movement.deviceMode = DeviceMode.Force;
        }

        void Update()
        {
            if (!_setupDone) return;

            // Trial is enabled until one completes, start only after a completed trial while no
            // test runs, and stop while either run is active. Trial and start are never both
            // enabled, because one needs _trialPerformed false and the other needs it true.
            _trialButton.interactable = !_trialInProgress && !_trialPerformed;
            _startButton.interactable = !_testInProgress && _trialPerformed;
            _stopButton.interactable = _testInProgress || _trialInProgress;

            if (_trialInProgress)
            {
                HandleTrialInProgress();
            } 
            else if (_testInProgress)
            {
                HandleTestInProgress();
            }
            // The shortcuts check the interactable flags just set, so they follow the same
            // enabling rules as the buttons.
            ProcessKeys();
        }

        /// <summary>
        /// Resets the timers and flags, so a new trial is needed before each test. Setting
        /// _setupDone lets Update start running.
        /// </summary>
        public override void SetupAssessment()
        {
            AudioListener.pause = false;
            ShowButtons();
            Cursor.visible = true;
            _testTime = 0f;
            _previousTime = 0f;
            _trialInProgress = false;
            _trialPerformed = false;
            _testInProgress = false;
            _setupDone = true;
        }
        private void HandleTrialInProgress()
        {
            _testTime += Time.deltaTime;
            if (_testTime > _maxTestDuration)
            {
                _testTime = _maxTestDuration;
                StopTrial();
            }
            // For example, at 60 frames per second each frame adds about 0.0167 s, which is more
            // than 0.01 s, so every frame takes one sample and the 40-sample average spans about
            // 0.67 s.
            if (_testTime > _previousTime + SampleTime)
            {
                _previousTime = _testTime;
                AddFilterValue(LocationPointer.movement.sumForce);
                // During the trial, the smoothed force only widens the min and max range.
                SitToStandMeasurement();
            }
        }

        private void HandleTestInProgress()
        {
            _testTime += Time.deltaTime;
            if (_testTime > _maxTestDuration)
            {
                _testTime = _maxTestDuration;
                CancelTest();
            }
            if (_testTime > _previousTime + SampleTime)
            {
                _previousTime = _testTime;
                AddFilterValue(LocationPointer.movement.sumForce);
                SitToStandDetection();
            }
        }

        public void ClickTrial()
        {
            
            // Min and max both start at the current raw force, so the range starts at zero width
            // and grows during the trial.
            _minLimit = LocationPointer.movement.sumForce;
            _maxLimit = LocationPointer.movement.sumForce;
            StartTest();
            _trialInProgress = true;
            _trialPerformed = false;
        }

        public void ClickStart()
        {
            StartTest();
            _testInProgress = true;
        }

        private void StartTest()
        {
            _audioSource.PlayOneShot(_beepHR,1);
            assessmentData.startDateTime = DateTime.Now;
            // Filling the whole buffer with the current force makes the first averages equal that
            // reading. Otherwise they would mix in values from an earlier run or the initial
            // zeros, which could cross a threshold at once.
            FillFilter(LocationPointer.movement.sumForce);
            ClearTrialPoints();
            _filterIndex = 0;
            _testTime = 0f;
            // Every run starts in state 1, which treats the patient as seated.
            _testState = 1;
            _stsCounter = 5;
            _previousTime = 0f;
        }

        /// <summary>
        /// During a trial this computes the limits; during a test it cancels without saving
        /// results.
        /// </summary>
        public void ClickStop()
        {
            if (_trialInProgress)
            {
                StopTrial();
            }
            else if (_testInProgress)
            {
                CancelTest();                                                                                                                                                                   
            }
        }

        private void StopTest()
        {
            _audioSource.PlayOneShot(_beepHR,1);
            
            Debug.Log("___________");
            Debug.Log("Time: " + _testTime.ToString("F2", CultureInfo.InvariantCulture));

            // The saved value is the time from the start beep to the fifth drop below the lower
            // limit.
            assessmentData.Save5TSTSResults(_testTime);

            _trialInProgress = false;
            _trialPerformed = false;
            _testInProgress = false;
            HideButtons();
            ClearTrialPoints();
            ShowResults(true);
        }

        /// <summary>
        /// Clears the run flags only: nothing is saved, the buttons stay shown, and a fresh trial
        /// is needed before the next test.
        /// </summary>
        private void CancelTest()
        {
            _trialInProgress = false;
            _trialPerformed = false;
            _testInProgress = false;
        }

        private void StopTrial()
        {
            _audioSource.PlayOneShot(_beepHR, 1);
            
            _trialInProgress = false;

            // Example: a min of 300 and a max of 800 give a lower limit of 375 and an upper limit
            // of 700.
            _lowerLimit = _minLimit + 0.15f * (_maxLimit - _minLimit);
            _upperLimit = _minLimit + 0.8f * (_maxLimit - _minLimit);

            Debug.Log(_lowerLimit.ToString("F3"));
            Debug.Log(_upperLimit.ToString("F3"));

            _trialPerformed = true;

        }

        private void ProcessKeys()
        {
            // F1 or 1 triggers whichever of trial and start is enabled. Both checks cannot fire in
            // one frame, since their enabling flags exclude each other.
            if (Input.GetKeyDown(KeyCode.F1) || Input.GetKeyDown(KeyCode.Alpha1))
            {
                if (_trialButton.interactable)
                {
                    ClickTrial();
                }
            }
            
            if (Input.GetKeyDown(KeyCode.F1) || Input.GetKeyDown(KeyCode.Alpha1))
            {
                if (_startButton.interactable)
                {
                    ClickStart();
                }
            }
            
            if (Input.GetKeyDown(KeyCode.Space))
            {
                if (_stopButton.interactable)
                {
                    ClickStop();
                }
            }
            
            // A left or right click anywhere outside UI elements stops the run. Clicks on buttons
            // are left to those buttons' own handlers.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                if (_stopButton.interactable && !EventSystem.current.IsPointerOverGameObject())
                {
                    ClickStop();
                }
            }
        }

        private void ShowButtons()
        {
            _startButton.gameObject.SetActive(true);
            _trialButton.gameObject.SetActive(true);
            _stopButton.gameObject.SetActive(true);
            _backButton.gameObject.SetActive(true);
        }

        private void HideButtons()
        {
            _startButton.gameObject.SetActive(false);
            _trialButton.gameObject.SetActive(false);
            _stopButton.gameObject.SetActive(false);
            _backButton.gameObject.SetActive(false);
        }

        private void AddTrialPoint(int number)
        {
            // number is 1-based; after the decrement, only 0 to 4 place a marker and anything else
            // is ignored.
            number--;
            if (number < 0 || number >= 5) return;
            _trialPoints[number] = Instantiate(_trialPointPrefab, _canvasTrialPoints.transform);
        }

        private void ClearTrialPoints()
        {
            // Destroys every marker placed so far.
            for (var i = 0; i < 5; i++)
            {
                if (_trialPoints[i] != null)
                {
                    Destroy(_trialPoints[i].gameObject);
                }
            }
        }

        private void FillFilter(float value)
        {
            for (var i = 0; i < _filterLength; i++)
            {
                _filterValues[i] = value;
            }
        }

        private void AddFilterValue(float value)
        {
            // Overwrites the oldest sample, and the index wraps from 40 back to 0.
            _filterValues[_filterIndex] = value;
            _filterIndex++;
            if (_filterIndex == _filterLength)
            {
                _filterIndex = 0;
            }
        }

        private float FilterAverage()
        {
            // Mean of all 40 slots, so a new reading moves the result by only one fortieth of its
            // difference from the value it replaces.
            var average = 0f;
            for (var i = 0; i < _filterLength; i++)
            {
                average += _filterValues[i];
            }

            average = average / _filterLength;
            return average;
        }

        private void SitToStandMeasurement()
        {
            var sumForce = FilterAverage();
            if (sumForce < _minLimit)
            {
                _minLimit = sumForce;
            }
            if (sumForce > _maxLimit)
            {
                _maxLimit = sumForce;
            }
        }

        private void SitToStandDetection()
        {
            var sumForce = FilterAverage();
            // One repetition needs a rise above the upper limit followed by a drop below the lower
            // one. The gap between 15% and 80% stops noise near a single threshold from being
            // counted twice.
            if (_testState == 1)
            {
                if (sumForce > _upperLimit)
                {
                    _testState = 2;
                }
            }
            else if (_testState == 2 && sumForce < _lowerLimit)
            {
                _testState = 1;
                _stsCounter--;
                // After the first sit the counter is 4, so marker 1 is added; the fifth sit adds
                // marker 5 and ends the test.
                AddTrialPoint(5 - _stsCounter);
                if (_stsCounter == 0)
                {
                    StopTest();
                }
                else
                {
                    // Every completed repetition except the last gets a beep here; the last gets
                    // the stop beep in StopTest.
                    _audioSource.PlayOneShot(_beepHR, 1);
                }
            }
        }
    }
}
