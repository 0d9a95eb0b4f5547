/*
 * Counts side-to-side steps during a timed test. Start plays a beep and runs a three-second
 * countdown in Update that shrinks a circle; then test time accumulates. Each frame,
 * SteppingDetection reads the x of the centred position and counts a step whenever it leaves the
 * ±StepLimit band and comes back inside ±CenterLimit. The test ends when the time passes the
 * duration from parameter 0, or on Space or a mouse click. Steps per minute are then saved and the
 * results shown.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assessments
{
    public class SteppingMenu : AbstractAssessment
    {
        [SerializeField] private Button _startButton;
        [SerializeField] private Button _backButton;

        [SerializeField] private RectTransform _countdownCircle;
        [SerializeField] private AudioClip _beepHR;
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private GameObject _centerDot;
        [SerializeField] private GameObject _displayCounter;

        private float _testTime;
        private float _countdownTime;
        private bool _countdownInProgress;
        private bool _testInProgress;
        private bool _resultsShowed;
        /// <summary>
        /// Outward threshold; being larger than CenterLimit gives hysteresis, so a position
        /// hovering near one limit does not count repeated steps.
        /// </summary>
        private readonly float StepLimit = 0.04f;
        private readonly float CenterLimit = 0.02f;
        private readonly float Countdown = 3f;
        private int _steps;
        private int _positionState;
        /// <summary>
        /// Default only; SetupAssessment replaces it with parameter 0.
        /// </summary>
        private float _testDuration = 40f;


        /// <summary>
        /// Listeners are removed before adding, so repeated initialisation does not register
        /// ClickStart twice; the device mode is fixed to Force here.
        /// </summary>
        protected override void InitializeAllElements()
        {
            _startButton.onClick.RemoveAllListeners();
            _backButton.onClick.RemoveAllListeners();
             
            _startButton.onClick.AddListener(ClickStart);
            _backButton.onClick.AddListener(ButtonExitAssessment);

            Control.LocationPointer.movement.deviceMode = DeviceMode.Force;
        }
        
        void Update()
        {
            if (_setupDone == false)
            {
                return;
            }

            if (_countdownInProgress == true)
            {
                _countdownTime -= Time.deltaTime;
                if (_countdownTime < 0)
                {
                    _countdownTime = 0;
                }

                _countdownCircle.sizeDelta = new Vector2(500 * _countdownTime / Countdown, 500 * _countdownTime / Countdown);

                // Clamping to 0 above makes this equality fire on the frame the countdown ends.
                if (_countdownTime == 0)
                {
                    StartTest();
                }
            }

            if (_testInProgress == true)
            {
                _testTime += Time.deltaTime;
                // On the frame the limit is passed, the test stops and no detection runs; the
                // clamp makes ShowResults receive true.
                if (_testTime > _testDuration)
                {
                    _testTime = _testDuration;
                    StopTest();
                }
                else
                {
                    SteppingDetection();
                }
            }

            ProcessKeys();
        }

        #region External Commands

        public override void SetupAssessment()
        {
            AudioListener.pause = false;

            _countdownCircle.sizeDelta = new Vector2(500, 500);
            ShowButtons();
            UnityEngine.Cursor.visible = true;
            // Test duration in seconds, taken from parameter 0.
            _testDuration = assessmentData.parameters[0];
            Control.LocationPointer.movement.MiddleCenter();
            _displayCounter.GetComponent<TextMeshProUGUI>().text = "0";
            _steps = 0;

            _testTime = 0;

            _displayCounter.SetActive(false);
            _centerDot.SetActive(true);

            _resultsShowed = false;
            _testInProgress = false;

            _setupDone = true;
        }
        #endregion

        #region Starting and ending the test
        public void ClickStart()
        {
            StartCountdown();
        }

        private void StartCountdown()
        {
            _centerDot.SetActive(true);
            _displayCounter.SetActive(false);

            _audioSource.PlayOneShot(_beepHR);

            HideButtons();
            UnityEngine.Cursor.visible = false;

            _countdownTime = Countdown;
            _countdownInProgress = true;
        }

        /// <summary>
        /// Resets the counter and the state machine only when counting begins, so movement during
        /// the countdown is not counted.
        /// </summary>
        private void StartTest()
        {
            _audioSource.PlayOneShot(_beepHR);

            _countdownInProgress = false;

            assessmentData.startDateTime = System.DateTime.Now;
            _steps = 0;
            _displayCounter.GetComponent<TextMeshProUGUI>().text = _steps.ToString();

            _positionState = 0;
            _testTime = 0;
            _testInProgress = true;
            _resultsShowed = false;

            _centerDot.SetActive(false);
            _displayCounter.SetActive(true);
        }

        public void ClickStop()
        {
            StopTest();
        }

        private void StopTest()
        {
            _audioSource.PlayOneShot(_beepHR);

            _testInProgress = false;
            // Steps per minute; for example, 20 steps in 40 s gives 30.
            var tempo = 60f * _steps / _testTime;
            Debug.Log("___________");
            Debug.Log("Steps: " + _steps.ToString("F0", System.Globalization.CultureInfo.InvariantCulture));
            Debug.Log("Tempo: " + tempo.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));


            assessmentData.SaveSteppingResults(tempo, _steps, _testTime);

            _resultsShowed = true;
            UnityEngine.Cursor.visible = true;

            // True only when the clock ran to the clamped duration; a stop by key or click passes
            // false.
            ShowResults(_testTime >= _testDuration);
        }
        #endregion

        /// <summary>
        /// F1 or 1 starts a test only while idle with no results shown; Space or a mouse button
        /// stops only a running test.
        /// </summary>
        private void ProcessKeys()
        {
            if ((Input.GetKeyDown(KeyCode.F1)) || (Input.GetKeyDown(KeyCode.Alpha1)))
            {
                if (_testInProgress == false && _resultsShowed == false)
                {
                    ClickStart();
                }
            }

            if ((Input.GetKeyDown(KeyCode.Space)) || (Input.GetMouseButtonDown(0)) || (Input.GetMouseButtonDown(1)))
            {
                if (_testInProgress == true && _resultsShowed == false)
                {
                    ClickStop();
                }
            }
        }

        private void ShowButtons()
        {
            _startButton.gameObject.SetActive(true);
            _backButton.gameObject.SetActive(true);
        }

        private void HideButtons()
        {
            _startButton.gameObject.SetActive(false);
            _backButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// State 0 is centred, 1 is out on the negative side and 2 on the positive side; a step
        /// counts on the return to centre. Example: x going 0, −0.05, −0.03, −0.01 enters state 1
        /// at −0.05, stays there at −0.03 and counts one step at −0.01.
        /// </summary>
        private void SteppingDetection()
        {
            var ML_position = Control.LocationPointer.movement.centeredPosition.x;

            if (_positionState == 0)
            {
                if (ML_position < -StepLimit)
                {
                    _positionState = 1;
                }
                else if (ML_position > StepLimit)
                {
                    _positionState = 2;
                }
            }
            else if (_positionState == 1)
            {
                if (ML_position > -CenterLimit)
                {
                    _positionState = 0;
                    _steps++;
                    _displayCounter.GetComponent<TextMeshProUGUI>().text = _steps.ToString();
                }
            }
            else if (_positionState == 2)
            {
                if (ML_position < CenterLimit)
                {
                    _positionState = 0;
                    _steps++;
                    _displayCounter.GetComponent<TextMeshProUGUI>().text = _steps.ToString();
                }
            }

        }
    }
}
