/*
 * Runs up to four timed stabilometry trials. Setup picks the device mode from parameter 0, reads
 * the duration from parameter 2 and enables only the current trial's button. Starting plays a beep
 * and runs a three-second countdown in Update that shrinks a circle; after it, logging begins and
 * test time accumulates. The test stops when the time passes the duration or on Space or a mouse
 * click. Path length, deflection ranges, ellipse area and rate are then computed from the LoggingC
 * arrays, saved, and shown with the graph. ContinueAssessment advances _trial and repeats setup,
 * and past trial four the assessment exits.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/*
 * Parameter 0 - Device mode (2 - tandem)
 * Parameter 2 - Test duration
 * Parameter 3 - Trial number
 */

namespace Assessments
{
    //Stabilometry Test
    public class StabilometryMenu : AbstractAssessment
    {
        /// <summary>
        /// [0] - startButton
        /// [1] - firstTrialButton
        /// [2] - secondTrialButton
        /// [3] - thirdTrialButton
        /// [4] - fourthTrialButton
        /// </summary>
        [SerializeField] private Button[] _startButton;

        [SerializeField] private Button _backButton;
        [SerializeField] private GameObject _taskButtonHolder;
        
        /// <summary>
        /// Hidden together with the trial buttons during the countdown and the test.
        /// </summary>
        [SerializeField] private GameObject _canvasTrialPoints;
        [SerializeField] private RectTransform _countdownCircle;
        
        private float _testTime;
        /// <summary>
        /// Default only; SetupAssessment overwrites it from parameter 2.
        /// </summary>
        private float _testDurationF = 30f;
        private float _countdownTime;
        private bool _testInProgress;
        private bool _countdownInProgress;
        private bool _resultsShowed;
        /// <summary>
        /// 1-based trial counter; values 1–4 enable the matching _startButton entry, and any other
        /// value exits.
        /// </summary>
        private int _trial = 1;

        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private AudioClip _beepHR;

        private readonly float SampleTime = 0.005f;
        /// <summary>
        /// Countdown length in seconds; it is also the divisor that maps remaining time to circle
        /// size.
        /// </summary>
        private readonly float Countdown = 3f;

        /// <summary>
        /// Only _startButton[0] gets a click handler here; existing listeners are removed first so
        /// that repeated initialisation does not stack handlers.
        /// </summary>
        protected override void InitializeAllElements()
        {
            _startButton[0].onClick.RemoveAllListeners();
            _backButton.onClick.RemoveAllListeners();

            _startButton[0].onClick.AddListener(ButtonStartNextTrial);
            _backButton.onClick.AddListener(ButtonExitAssessment);
        }

        /// <summary>
        /// Does nothing until SetupAssessment sets _setupDone.
        /// </summary>
        void Update()
        {
            if (_setupDone == false)
            {
                return;
            }

            if (_countdownInProgress == true)
            {
                _countdownTime -= Time.deltaTime;
                // Clamping to 0 lets the exact equality check below fire on the frame the
                // countdown runs out.
                if (_countdownTime < 0)
                {
                    _countdownTime = 0;
                }

                // The circle side is 500 × remaining / Countdown; with 1.5 s left of 3 it is 250.
                _countdownCircle.sizeDelta = new Vector2(500 * _countdownTime / Countdown, 500 * _countdownTime / Countdown);

                if (_countdownTime == 0)
                {
                    StartTest();
                }
            }

            if (_testInProgress == true)
            {
                _testTime += Time.deltaTime;

                // Clamped so that the saved duration and the rate divisor equal the configured
                // duration, not the last frame's overshoot.
                if (_testTime > _testDurationF)
                {
                    _testTime = _testDurationF;
                    StopTest();
                }
            }

            // Runs every frame after setup, even when no test is running; ProcessKeys checks the
            // state itself.
            ProcessKeys();
        }

        public override void SetupAssessment()
        {
            AudioListener.pause = false;

            continueAssessmentOnSave = true;
            
            ShowButtons();
            UnityEngine.Cursor.visible = true;
            // Parameter 0 is compared with TernaryControl.Tandem; every other value selects Force
            // mode.
            if(assessmentData.parameters[0] == (int) TernaryControl.Tandem)
            {
                //tandem
                Control.LocationPointer.movement.deviceMode = DeviceMode.Tandem;
            }
            else
            {
                Control.LocationPointer.movement.deviceMode = DeviceMode.Force;
            }
            // Reset to 1 on every setup; ButtonStartNextTrial then writes the actual trial number
            // on the fresh clone.
            assessmentData.parameters[3] = 1;
            _testDurationF = assessmentData.parameters[2];
            // Restores the full-size circle that the previous countdown left at 0.
            _countdownCircle.sizeDelta = new Vector2(500, 500);
            _testTime = 0;
            _setupDone = true;
        }

        private void StartCountdown()
        {
            _audioSource.PlayOneShot(_beepHR);

            HideButtons();
            UnityEngine.Cursor.visible = false;

            _countdownTime = Countdown;
            _countdownInProgress = true;
        }

        /// <summary>
        /// Called from Update once the countdown reaches 0; clearing the countdown flag first keeps
        /// it from starting again on the next frame.
        /// </summary>
        private void StartTest()
        {
            _countdownInProgress = false;

            assessmentData.startDateTime = System.DateTime.Now;
            _testTime = 0;
            // Logging starts only here, so nothing is recorded during the countdown.
            Control.LocationPointer.loggingScript.Begin(assessmentData.type);
            _resultsShowed = false;
            _testInProgress = true;
        }

        public void ClickStop()
        {
            StopTest();
        }

        /// <summary>
        /// Finish is called before LoggingC is read, so the arrays and lastSample are read after
        /// logging stops.
        /// </summary>
        private void StopTest()
        {
            _audioSource.PlayOneShot(_beepHR);

            Control.LocationPointer.loggingScript.Finish();

            _testInProgress = false;

            var filteredList = LoggedPosition.GetLoggedPositionsList(LoggingC.loggedPosition, LoggingC.timeStamp, LoggingC.lastSample);

            // An empty log is only reported; the calculations below still run.
            if (filteredList.Count <= 0)
            {
                Debug.LogError(filteredList.Count.ToString() + " is lower than 1.");
            }

            // Path, deflections and area use the raw LoggingC arrays up to lastSample. Lengths are
            // multiplied by 100 and area by 100 × 100, because area scales with the square of
            // length.
            float D_path = CalculateDistance(LoggingC.loggedPosition, LoggingC.lastSample) * 100;
            float DML = CalculateDeflectionML(LoggingC.loggedPosition, LoggingC.lastSample) * 100;
            float DAP = CalculateDeflectionAP(LoggingC.loggedPosition, LoggingC.lastSample) * 100;
            float Area = CalculateEllipseArea(LoggingC.loggedPosition, LoggingC.lastSample) * 100 * 100;
            // Path length over elapsed test time; for example, 150 over 30 s gives 5.
            float Rate = D_path / _testTime;
            
            assessmentData.SaveStabilometryResults(D_path, DML, DAP, Area, Rate, _testTime, filteredList);

            _resultsShowed = true;
            UnityEngine.Cursor.visible = true;

            _assessmentUI.FillStabilometryGraphData(LoggingC.loggedPosition, LoggingC.lastSample);

            ShowResults(true);
        }

        /// <summary>
        /// Space or either mouse button stops a running test once; input at any other time is
        /// ignored here.
        /// </summary>
        private void ProcessKeys()
        {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                if (_testInProgress == true && _resultsShowed == false)
                {
                    ClickStop();
                    return;
                }
            }
        }

        /// <summary>
        /// All four trial buttons are disabled first, then only the one for _trial is enabled.
        /// </summary>
        private void ShowButtons()
        {
            _startButton[1].interactable = false;
            _startButton[2].interactable = false;
            _startButton[3].interactable = false;
            _startButton[4].interactable = false;

            if (_trial == 1)
            {
                _startButton[1].interactable = true;
            }
            else if (_trial == 2)
            {
                _startButton[2].interactable = true;
            }
            else if (_trial == 3)
            {
                _startButton[3].interactable = true;
            }
            else if (_trial == 4)
            {
                _startButton[4].interactable = true;
            }
            else
            {
                // Past trial four no button is enabled, so the holder, back button and trial
                // points below are hidden as well.
                ButtonExitAssessment();
            }

            var anyTrialButtonInteractive = _startButton[1].interactable ||
                                         _startButton[2].interactable ||
                                         _startButton[3].interactable ||
                                         _startButton[4].interactable;

            _taskButtonHolder.SetActive(anyTrialButtonInteractive);
            _backButton.gameObject.SetActive(anyTrialButtonInteractive);
            _canvasTrialPoints.SetActive(anyTrialButtonInteractive);
        }

        private void HideButtons()
        {
            _taskButtonHolder.SetActive(false);
            _backButton.gameObject.SetActive(false);
            _canvasTrialPoints.SetActive(false);
        }

        /// <summary>
        /// assessmentData is replaced by its BasicClone before this trial's number is written, so
        /// the number lands on the new object.
        /// </summary>
        public void ButtonStartNextTrial()
        {
            assessmentData = assessmentData.BasicClone();

            // Trial four and beyond record 4 and clear continueAssessmentOnSave.
            if (_trial >= 4)
            {
                continueAssessmentOnSave = false;
                assessmentData.parameters[3] = 4;
            }
            else
            {
                assessmentData.parameters[3] = _trial;
            }

            StartCountdown();
        }

        /// <summary>
        /// Increments before setup, so ShowButtons enables the next trial's button.
        /// </summary>
        public override void ContinueAssessment()
        {
            _trial++;
            SetupAssessment();
        }
        
        /// <summary>
        /// Shifts every sample by the first one, filters both axes with ButterworthFilter
        /// (SampleTime, 3) and sums the Euclidean lengths between consecutive filtered samples. The
        /// shift leaves differences between samples unchanged. Example: filtered points (0,0),
        /// (0.03,0.04), (0.03,0.04) give 0.05. A sampleNumber of 0 returns 0.
        /// </summary>
        private float CalculateDistance(Vector2[] loggedPosition, int sampleNumber)
        {
            float distance = 0;

            float[] posX = new float[sampleNumber];
            float[] posY = new float[sampleNumber];

            for (int j = 0; j < sampleNumber; j++)
            {
                posX[j] = loggedPosition[j].x - loggedPosition[0].x;
                posY[j] = loggedPosition[j].y - loggedPosition[0].y;
            }

            posX = ButterworthFilter.FilterData(posX, SampleTime, 3);
            posY = ButterworthFilter.FilterData(posY, SampleTime, 3);

            for (int j = 0; j < posX.Length - 1; j++)
            {
                float distanceBetweenPoints = Mathf.Sqrt((posX[j + 1] - posX[j]) * (posX[j + 1] - posX[j]) + (posY[j + 1] - posY[j]) * (posY[j + 1] - posY[j]));
                distance += distanceBetweenPoints;
            }

            return distance;
        }

        /// <summary>
        /// Range of x over the first sampleNumber samples; both bounds start at sample 0, so the
        /// else-if cannot miss a value. Example: x values 0.01, −0.02 and 0.03 give 0.05, reported
        /// as 5 after the ×100.
        /// </summary>
        private float CalculateDeflectionML(Vector2[] loggedPosition, int sampleNumber)
        {
            float smallestValue = loggedPosition[0].x;
            float largestValue = loggedPosition[0].x;


            for (int j = 0; j < sampleNumber; j++)
            {
                if (loggedPosition[j].x < smallestValue)
                {
                    smallestValue = loggedPosition[j].x;
                }
                else if (loggedPosition[j].x > largestValue)
                {
                    largestValue = loggedPosition[j].x;
                }
            }

            return largestValue - smallestValue;
        }

        /// <summary>
        /// Same range calculation, applied to y.
        /// </summary>
        private float CalculateDeflectionAP(Vector2[] loggedPosition, int sampleNumber)
        {
            float smallestValue = loggedPosition[0].y;
            float largestValue = loggedPosition[0].y;


            for (int j = 0; j < sampleNumber; j++)
            {
                if (loggedPosition[j].y < smallestValue)
                {
                    smallestValue = loggedPosition[j].y;
                }
                else if (loggedPosition[j].y > largestValue)
                {
                    largestValue = loggedPosition[j].y;
                }
            }

            return largestValue - smallestValue;
        }

        /// <summary>
        /// Takes two passes: the means first, then the population variances and covariance. The
        /// eigenvalues follow the same formula as the graph's ellipse.
        /// </summary>
        private float CalculateEllipseArea(Vector2[] loggedPosition, int sampleNumber)
        {
            float varianceX = 0;
            float covarianceXY = 0;
            float varianceY = 0;


            float meanX = 0;
            float meanY = 0;

            for (int i = 0; i < sampleNumber; i++)
            {
                meanX += (loggedPosition[i].x);
                meanY += (loggedPosition[i].y);
            }

            meanX = meanX / sampleNumber;
            meanY = meanY / sampleNumber;



            for (int i = 0; i < sampleNumber; i++)
            {
                varianceX += (loggedPosition[i].x - meanX) * (loggedPosition[i].x - meanX);
                covarianceXY += (loggedPosition[i].x - meanX) * (loggedPosition[i].y - meanY);
                varianceY += (loggedPosition[i].y - meanY) * (loggedPosition[i].y - meanY);
            }

            //covariance matrix
            varianceX = varianceX / sampleNumber;
            covarianceXY = covarianceXY / sampleNumber;
            varianceY = varianceY / sampleNumber;


            //diagonalize the matrix
            float m1 = 0.5f * (varianceX + varianceY) + Mathf.Sqrt(0.25f * (varianceX + varianceY) * (varianceX + varianceY) - (varianceX * varianceY - covarianceXY * covarianceXY));
            // The area π·√m1·√m2·5.991 equals π times the product of the two semi-axes, since each
            // semi-axis is √m·√5.991. Mathf.Max(0, …) in the return keeps a slightly negative
            // eigenvalue from producing NaN.
            float m2 = 0.5f * (varianceX + varianceY) - Mathf.Sqrt(0.25f * (varianceX + varianceY) * (varianceX + varianceY) - (varianceX * varianceY - covarianceXY * covarianceXY));

            //area
            return Mathf.PI * Mathf.Sqrt( Mathf.Max( 0, m1)) * Mathf.Sqrt(Mathf.Max(0, m2)) * 5.991f;
        }
    }
}
