using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assessments
{
    /// <summary>
    /// Records the loads on the left and right halves of the board while the patient stands still
    /// for the set duration, and saves each side's share of the total in percent.
    /// </summary>
    public class SymmetryMenu : AbstractAssessment
    {
        [SerializeField] private Button _startButton;
        [SerializeField] private Button _backButton;

        [SerializeField] private RectTransform _countdownCircle;
        [SerializeField] private AudioClip _beepHR;
        [SerializeField] private AudioSource _audioSource;

        /// <summary>
        /// Length of the stand in seconds.
        /// </summary>
        [SerializeField] private float _testDuration = 30f;

        private float _testTime;
        private float _countdownTime;
        private bool _countdownInProgress;
        private bool _testInProgress;
        private bool _resultsShowed;
        private readonly float Countdown = 3f;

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
                // Clamped to exactly 0 so the equality check below can fire.
                if (_countdownTime < 0)
                {
                    _countdownTime = 0;
                }

                _countdownCircle.sizeDelta = new Vector2(500 * _countdownTime / Countdown, 500 * _countdownTime / Countdown);

                if (_countdownTime == 0)
                {
                    StartTest();
                }
            }

            if (_testInProgress == true)
            {
                _testTime += Time.deltaTime;
                if (_testTime > _testDuration)
                {
                    _testTime = _testDuration;
                    StopTest();
                }
            }

            ProcessKeys();
        }

        public override void SetupAssessment()
        {
            AudioListener.pause = false;

            _countdownCircle.sizeDelta = new Vector2(500, 500);
            ShowButtons();
            UnityEngine.Cursor.visible = true;

            _testTime = 0;
            _resultsShowed = false;
            _testInProgress = false;

            _setupDone = true;
        }

        public void ClickStart()
        {
            _audioSource.PlayOneShot(_beepHR);

            HideButtons();
            UnityEngine.Cursor.visible = false;

            _countdownTime = Countdown;
            _countdownInProgress = true;
        }

        private void StartTest()
        {
            _audioSource.PlayOneShot(_beepHR);

            _countdownInProgress = false;

            assessmentData.startDateTime = DateTime.Now;
            _testTime = 0;
            // For Symmetry the log holds the left load in x and the right load in y.
            Control.LocationPointer.loggingScript.Begin(assessmentData.type);
            _resultsShowed = false;
            _testInProgress = true;
        }

        public void ClickStop()
        {
            StopTest();
        }

        /// <summary>
        /// The shares are of the mean loads over the stand: 42 kg left and 28 kg right give 60
        /// and 40. Saving is offered only when the full duration ran.
        /// </summary>
        private void StopTest()
        {
            _audioSource.PlayOneShot(_beepHR);

            Control.LocationPointer.loggingScript.Finish();

            _testInProgress = false;

            float left = 0;
            float right = 0;
            for (int i = 0; i < LoggingC.lastSample; i++)
            {
                left += LoggingC.loggedPosition[i].x;
                right += LoggingC.loggedPosition[i].y;
            }

            // The sample count cancels out of the shares, so the sums are used as they are.
            assessmentData.SaveSymmetryResults(100f * left / (left + right), 100f * right / (left + right));

            _resultsShowed = true;
            UnityEngine.Cursor.visible = true;

            ShowResults(_testTime >= _testDuration);
        }

        private void ProcessKeys()
        {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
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
    }
}
