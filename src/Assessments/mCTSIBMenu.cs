/*
 * Runs the mCTSIB timed balance test: four conditions of three trials each, filling twelve time
 * slots in order. Start button 0 triggers a three-second countdown, after which a trial timer
 * counts up to 30 s. The trial stops automatically at 30 s or on Space or a mouse press. A popup
 * then shows the time and lets the user confirm the trial (button or Return) or cancel it (button
 * or Escape). Confirming advances _allTrials, which decides which condition button is enabled and
 * hence _currentCondition. After twelve slots, the per-condition averages and their total are
 * saved and results are shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;

namespace Assessments
{
    /// <summary>
    /// Handles the functionality of the mCTSIB assessment menu
    /// </summary>
    public class mCTSIBMenu : AbstractAssessment
    {
        [Header("UI")]
        [SerializeField] private Button[] _startButton;
        [SerializeField] private Button _backButton;
        [SerializeField] private GameObject _taskButtonHolder;
        [SerializeField] private GameObject _popupBackgorund;
        [SerializeField] private GameObject[] _pointLayouts;
        [SerializeField] private GameObject _trialPointPrefab;
        [SerializeField] private GameObject _canvasTrialPoints;
        [SerializeField] private RectTransform _countdownCircle;
        [SerializeField] private TextMeshProUGUI _recordedTimeText;
        /// <summary>
        /// Marker objects shown for confirmed trials, four conditions by three trials.
        /// </summary>
        private GameObject[,] _trialPoints = new GameObject[4, 3];
        private int _currentCondition = 1;
        /// <summary>
        /// Confirmed trial count per condition, indexed by condition minus 1.
        /// </summary>
        private int[] _trial = new int[4];

        [Header("Test")]
        [SerializeField] private AudioClip _beepHR;
        [SerializeField] private AudioSource _audioSource;
        private int _testDuration;
        private float _testDurationF;
        /// <summary>
        /// Time of each trial slot, grouped by condition: slot = (condition - 1) * 3 + trial - 1,
        /// so condition 2, trial 3 is slot 5.
        /// </summary>
        private float[] _testTimes  = new float[12];
        private float[] _conditionTimes = new float[4];
        private float _countdownTime;
        private readonly float Countdown  = 3f;
        private float _testTime;
        private bool _countdownInProgress;
        private bool _testInProgress;
        private bool _resultsShowed;
        /// <summary>
        /// Number of slots used so far, from 0 to 12. It indexes _testTimes and selects the enabled
        /// condition button.
        /// </summary>
        private int _allTrials;

        /// <summary>
        /// Add listeners for buttons in menu
        /// </summary>
        protected override void InitializeAllElements() {
            _startButton[0].onClick.RemoveAllListeners();
            _backButton.onClick.RemoveAllListeners();

            // Only the first entry of _startButton starts a trial. Entries 1 to 4 only get their
            // interactable state from SetInteractableButtons.
            _startButton[0].onClick.AddListener(ButtonNextTrial);
            _backButton.onClick.AddListener(ButtonExitAssessment);
            Control.LocationPointer.movement.deviceMode = DeviceMode.Force;
        }

        ///<summary>
        /// Controlling timer and processing keyboard bindings
        ///</summary>
        private void Update() {

            if (!_setupDone)
            {
                return;
            }

            if (_countdownInProgress) {

                _countdownTime -= Time.deltaTime;
                // Clamping to exactly zero is what lets the equality check below fire.
                if(_countdownTime < 0f) {
                    _countdownTime = 0f;
                }
                // The circle shrinks linearly from 500 to 0; for example, 1.5 s left of 3 gives
                // 250.
                _countdownCircle.sizeDelta = new Vector2(500f * _countdownTime / Countdown, 500f * _countdownTime / Countdown);

                if(_countdownTime == 0f) {
                    // StartTest sets _testInProgress, so the block below also counts this frame's
                    // delta time.
                    StartTest();
                }
            }

            if (_testInProgress)
            {
                _testTime += Time.deltaTime;
                // Clamping to exactly the duration marks a full-length trial, which
                // ButtonConfirmTrial and CalculateAverage detect with ==.
                if(_testTime > _testDurationF) {
                    _testTime = _testDurationF;
                    StopTest();
                }
            }

            ProcessKeys();
        }

        /// <summary>
        /// Setup default values
        /// </summary>
        public override void SetupAssessment() {
            AudioListener.pause = false;
            _countdownCircle.sizeDelta = new Vector2(500f, 500f);
            _popupBackgorund.SetActive(false);
            ShowButtons();
            Cursor.visible = true;

            _testTime = 0f;
            _currentCondition = 1;
            _allTrials = 0;
            // The trial limit is 30 seconds, copied to a float for comparison with the frame
            // timer.
            _testDuration = 30;
            _testDurationF = _testDuration;
            _trial = new int[4];
            _testTimes = new float[12];
            _conditionTimes = new float[4];
            _countdownTime = 0f;
            _countdownInProgress = false;
            _testInProgress = false;
            _resultsShowed = false;

            ClearTrialPoints();
            SetInteractableButtons();

            _setupDone = true;
        }

        /// <summary>
        /// Start the countdown before a trial
        /// </summary>
        private void StartCountdown() {
            _audioSource.PlayOneShot(_beepHR);
            HideButtons();
            Cursor.visible = false;

            _popupBackgorund.SetActive(false);

            _countdownTime = Countdown;
            _countdownInProgress = true;
        }

        /// <summary>
        /// Start test and reset timer
        /// </summary>
        private void StartTest() {
            _countdownInProgress = false;
            // While no trial has been confirmed, each start overwrites startDateTime, so a
            // cancelled first trial does not fix the start time.
            if(_allTrials == 0) {
                assessmentData.startDateTime = DateTime.Now;
            }
            _testTime = 0f;
            _testInProgress = true;
            _resultsShowed = false;
        }

        private void ShowButtons() {
            _taskButtonHolder.SetActive(true);
            _backButton.gameObject.SetActive(true);
            _canvasTrialPoints.SetActive(true);
            SetInteractableButtons();
        }

        private void SetInteractableButtons() {
            // Each condition button is enabled for its block of three slots: 0–2, 3–5, 6–8 and
            // 9–11. None is enabled while a trial runs.
            _startButton[1].interactable = !_testInProgress && _allTrials < 3;
            _startButton[2].interactable = !_testInProgress && (_allTrials > 2 && _allTrials < 6);
            _startButton[3].interactable = !_testInProgress && (_allTrials > 5 && _allTrials < 9);
            _startButton[4].interactable = !_testInProgress && (_allTrials > 8 && _allTrials < 12);

            int cond = 1;
            // The highest enabled index becomes the current condition, or it stays 1 if none is
            // enabled. ShowButtons calls this after each confirm, so the condition for the next
            // confirm is set here.
            for(int i = 1; i < _startButton.Length; i++) {
                if(_startButton[i].interactable) {
                    cond = i;
                }
            }
            _currentCondition = cond;
        }

        private void HideButtons() {
            _taskButtonHolder.SetActive(false);
            _backButton.gameObject.SetActive(false);
            _canvasTrialPoints.SetActive(false);
        }

        private void AddTrialPoint(int cond, int number) {
            // Converts the 1-based condition and trial number into grid and layout indices.
            cond--;
            number--;
            if(cond >= 0 && cond < 4 && number >= 0 && number < 4)
                _trialPoints[cond, number] = Instantiate(_trialPointPrefab, _pointLayouts[cond].transform);
        }

        /// <summary>
        /// Destroys every marker instantiated for the previous run.
        /// </summary>
        private void ClearTrialPoints() {
            for(int i = 0; i < 4; i++) {
                for(int j = 0; j < 3; j++) {
                    if(_trialPoints[i, j] != null) {
                        Destroy(_trialPoints[i, j].gameObject);
                    }
                }
            }
        }

        private void DisplayTime(double time) {
            StringTable table = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            // Shows the localised label followed by the time and " s".
            _recordedTimeText.text = table.GetEntry("mCTSIB_Recorded_Time").GetLocalizedString() + time.ToString() + " s";
        }

        private float CalculateAverage(int cond) {
            // If the condition's first trial reached the full duration, that value is returned
            // alone, so the two zero-filled slots are not averaged. Otherwise the result is the
            // mean of three; for example, 20, 25 and 30 give 25.
            float sum = _testTimes[(cond - 1) * 3];
            
            if(sum == _testDurationF) {
                return sum;
            } else {
                sum += _testTimes[1 + (cond - 1) * 3];
                sum += _testTimes[2 + (cond - 1) * 3];
                sum /= 3f;
                return sum;
            }
        }

        /// <summary>
        /// Stop test and process timer
        /// </summary>
        private void StopTest() {
            _audioSource.PlayOneShot(_beepHR);
            _testInProgress = false;
            // The time is stored at slot _allTrials without advancing it. Only ButtonConfirmTrial
            // advances, so a cancelled trial's time is overwritten by the next run.
            _testTimes[_allTrials] = _testTime;
            Cursor.visible = true;
            // Shown rounded to one decimal, away from zero; for example, 12.25 displays as 12.3.
            DisplayTime(Math.Round(_testTime, 1, MidpointRounding.AwayFromZero));
            _popupBackgorund.SetActive(true);
        }

        /// <summary>
        /// Confirm trial and start new test or show results, if all trials were made
        /// </summary>
        public void ButtonConfirmTrial() {
            // A full-duration first trial counts for its whole condition. Its other two slots are
            // zeroed and _allTrials moves 3 in total, for example from 3 to 6, so only one marker
            // is added for it.
            if (_testTime == _testDurationF) {
                if (_allTrials == 0 || _allTrials == 3 || _allTrials == 6 || _allTrials == 9) {
                    _testTimes[_allTrials + 1] = 0f;
                    _testTimes[_allTrials + 2] = 0f;
                    _allTrials += 2;
                }
            }

            _allTrials++;
            _trial[_currentCondition - 1]++;
            AddTrialPoint(_currentCondition, _trial[_currentCondition - 1]);

            // Once all twelve slots are filled, each condition's average is saved along with their
            // sum.
            if(_allTrials == 12) {
                _conditionTimes[0] = CalculateAverage(1);
                _conditionTimes[1] = CalculateAverage(2);
                _conditionTimes[2] = CalculateAverage(3);
                _conditionTimes[3] = CalculateAverage(4);
                float total = _conditionTimes[0] + _conditionTimes[1] + _conditionTimes[2] + _conditionTimes[3];

                //Save results
                assessmentData.SavemCTSIBResults(total, _conditionTimes[0], _conditionTimes[1], _conditionTimes[2], _conditionTimes[3]);
                _resultsShowed = true;
                ShowResults(true);
            } else {
                // ShowButtons recomputes the enabled button and _currentCondition from the new
                // _allTrials.
                ShowButtons();
            }
            _popupBackgorund.SetActive(false);
            _countdownCircle.sizeDelta = new Vector2(500f, 500f);
        }

        /// <summary>
        /// Reset all elements to default, to make new test
        /// </summary>
        private void ResetTest() {
            // Restores the counters, time arrays and markers as SetupAssessment does, but leaves
            // the popup, buttons and countdown state unchanged.
            _testInProgress = false;
            _testTime = 0f;
            _allTrials = 0;
            _currentCondition = 1;
            _testDuration = 30;
            _testDurationF = _testDuration;
            _trial = new int[4];
            _testTimes = new float[12];
            _conditionTimes = new float[4];

            ClearTrialPoints();
        }

        /// <summary>
        /// Controlling keyboard bindings
        /// </summary>
        private void ProcessKeys() {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                // A stop by key or mouse works only while a trial runs, the popup is hidden and
                // results are not shown, so presses during the countdown are ignored.
                if (_testInProgress && !_popupBackgorund.activeSelf && !_resultsShowed) {
                    ClickStop();
                }
            }
            if (Input.GetKeyDown(KeyCode.Return))
            {
                // Return and Escape act only while the time popup is showing.
                if (_popupBackgorund.activeSelf) {
                    ButtonConfirmTrial();
                }
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (_popupBackgorund.activeSelf) {
                    ButtonCancelTrial();
                }
            }
        }

        ///<summary>
        /// Event methods
        ///</summary>

        public void ClickStop() {
            StopTest();
        }

        public void ButtonCancelTrial() {
            // Cancelling leaves every counter unchanged, so the next start reuses the same slot
            // and condition.
            _popupBackgorund.SetActive(false);
            _countdownCircle.sizeDelta = new Vector2(500f, 500f);
            ShowButtons();
        }

        public void ButtonNextTrial() {
            StartCountdown();
        }
    }
}
