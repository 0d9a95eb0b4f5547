/*
 * Runs a limits-of-stability assessment in Unity. Each frame after SetupAssessment, it turns the
 * centered position from Control.LocationPointer into angle coordinates for the cursor. It also
 * advances a state machine: the user holds the center target, stays near it for a random time,
 * then reaches toward one of eight outer targets, taken in a random order. Each reach ends on a
 * 0.2 s hold or an 8 s timeout, and that direction's logged samples are scored for reaction time,
 * movement velocity, endpoint and maximum excursion, and directional control. After the eighth
 * direction, or when a key or mouse button stops the run early, StopTest saves averages,
 * per-direction extras and raw segments into assessmentData and shows results. ButtonCenter resets
 * the center before ButtonStart begins a run, and ContinueAssessment counts trials and leaves the
 * assessment on its fifth call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assessments

{
    /// <summary>
    /// Per-frame state machine driven from Update; _timeOnPoint is one dwell timer shared by the
    /// center-hold, stay-on-center and target-hold phases, so every phase change resets it.
    /// </summary>
    public class LimitsOfStabilityMenu : AbstractAssessment
    {
        [SerializeField] private Button _centerButton;
        [SerializeField] private Button _startButton;
        [SerializeField] private Button _backButton;

        [SerializeField] private GameObject _trialPointPrefab;
        [SerializeField] private GameObject _canvasTrialPoints;
        /// <summary>
        /// One marker slot per trial; AddTrialPoint fills indices 0 to 4.
        /// </summary>
        private readonly GameObject[] _trialPoints = new GameObject[5];

        [SerializeField] private RectTransform _countdownCircle;
        [SerializeField] private GameObject _cursor;
        /// <summary>
        /// _point and _backPoint are indexed by direction, with 0 the center and 1 to 8 the outer
        /// targets, so each needs at least nine entries; SetPointPositions places both but only
        /// _point is switched on and off.
        /// </summary>
        [SerializeField] private GameObject[] _point;
        [SerializeField] private GameObject[] _backPoint;

        [SerializeField] private AudioClip _beepHR;
        [SerializeField] private AudioSource _audioSource;    

        private LimitsOfStabilityCursor _cursorScript;
        /// <summary>
        /// _currentPointIndex is the presentation step (0 to 7) into _pointRandomized, while
        /// _currentPoint is the direction number (1 to 8) used to index _point, _pointsDef and,
        /// minus one, the result arrays.
        /// </summary>
        private int _currentPointIndex;
        /// <summary>
        /// _pointsDef holds target positions scaled by _percentage, in the same degree units as the
        /// cursor; _pointsMax holds the 100% positions used as the denominator of EPE and MXE.
        /// </summary>
        private readonly Vector2[] _pointsDef = new Vector2[9];
        private readonly Vector2[] _pointsMax = new Vector2[9];

        private float _patientHeight = 1.7f;
        private float _percentage = 50f;
        private float _timeOnPoint;
        private int _currentPoint = 1;
        /// <summary>
        /// Presentation order, replaced in StartTest: a permutation of 0 to 7, each mapped to
        /// direction value + 1.
        /// </summary>
        private int[] _pointRandomized = new int[8];
        /// <summary>
        /// Random hold time drawn in CenterReached between StayOnCenterTimerMin and
        /// StayOnCenterTimerMax.
        /// </summary>
        private float _stayOnCenterDuration;
        private float _stayOnCenterRadius;

        /// <summary>
        /// Time since the current target appeared; reset in CenterStayed and compared with
        /// MaxPointDuration.
        /// </summary>
        private float _attemptTime;

        /// <summary>
        /// Per-direction results indexed by direction - 1, so slot 0 belongs to the upward target;
        /// StartTest replaces them with zeros before each run.
        /// </summary>
        private float[] _resultRt = new float[8];
        private float[] _resultMvl = new float[8];
        private float[] _resultEpe = new float[8];
        private float[] _resultMxe = new float[8];
        private float[] _resultDcl = new float[8];

        private int _trial;

        /// <summary>
        /// Set by StopTest; ProcessKeys ignores stop input once it is true.
        /// </summary>
        private bool _resultsShowed;

        private bool _testInProgress;
        private bool _pointInProgress;
        private bool _stayOnCenterActive;

        private bool _pointReached;

        /// <summary>
        /// Timeout for a reach attempt, checked only on frames without target contact.
        /// </summary>
        private readonly float MaxPointDuration = 8f; //segundos
        private readonly float OnCenterPointDuration = 0.4f; //Segundos
        private readonly float OnPointDuration = 0.2f; //Segundos
        /// <summary>
        /// Rise above the lowest projection so far that CalculateRT takes as the start of movement.
        /// </summary>
        private readonly float MinimumAngleDistanceForRT = 0.73f; //graus

        /// <summary>
        /// Interval assumed between logged samples (200 per second); CalculateMVL divides each step
        /// length by it to get a speed.
        /// </summary>
        private readonly float SampleTime = 0.005f;

        private readonly float StayOnCenterTimerMin = 0.5f;

        private readonly float StayOnCenterTimerMax = 3f;

        /// <summary>
        /// Fraction of the distance from the center to the downward full-range target (4.5) used as
        /// the stay-on-center radius: 4.5 × 0.2 = 0.9.
        /// </summary>
        private readonly float StayOnCenterRadiusPercentage = 0.2f;

        /// <summary>
        /// One LoSSegmentData per finished direction, in presentation order, handed to
        /// SaveLimitsOfStabilityResults.
        /// </summary>
        private List<LoSSegmentData> _limitsData = new List<LoSSegmentData>();

        private bool _assessmentCompleted;

        /// <summary>
        /// Listeners are removed before being added so that running this again does not attach
        /// ButtonCenter, ButtonStart or ButtonExitAssessment twice.
        /// </summary>
        protected override void InitializeAllElements()
        {
            _centerButton.onClick.RemoveAllListeners();
            _startButton.onClick.RemoveAllListeners();
            _backButton.onClick.RemoveAllListeners();

            _centerButton.onClick.AddListener(ButtonCenter);
            _startButton.onClick.AddListener(ButtonStart);
            _backButton.onClick.AddListener(ButtonExitAssessment);

            Control.LocationPointer.movement.deviceMode = DeviceMode.Force;
        }


        /// <summary>
        /// Nothing runs until SetupAssessment sets _setupDone. MoveCursor comes before
        /// AssessmentLogic so the stay-on-center distance check sees this frame's cursor position.
        /// </summary>
        private void Update()
        {
            if (!_setupDone)
            {
                return;
            }

            MoveCursor();
            AssessmentLogic();

            ProcessKeys();
            UpdateCursorFill();
        }

        /// <summary>
        /// Prepares a run without starting it: _percentage comes from assessmentData.parameters[0]
        /// (3 gives 100, 2 gives 75, any other value 50) and the targets are laid out before
        /// _setupDone lets Update run. The stay radius uses _pointsMax only, so it is 0.9 for every
        /// percentage.
        /// </summary>
        public override void SetupAssessment()
        {
            Control.LocationPointer.movement.ResetCenter();
            AudioListener.pause = false;

            continueAssessmentOnSave = false;

            _cursor.SetActive(true);
            _cursorScript = _cursor.gameObject.GetComponent<LimitsOfStabilityCursor>();

            _countdownCircle.sizeDelta = new Vector2(500f, 500f);

            ShowButtons();

            Cursor.visible = true;

            // GetHeight is divided by 100; MoveCursor and every Calculate method divide positions
            // by this value times 0.5527.
            _patientHeight = assessmentData.GetHeight() / 100;

            if (assessmentData.parameters[0] == 3)
            {
                _percentage = 100f;
            }
            else if (assessmentData.parameters[0] == 2)
            {
                _percentage = 75f;
            }
            else
            {
                _percentage = 50f;
            }

            SetPointPositions(_percentage);
            _stayOnCenterRadius = Vector2.Distance(_pointsMax[0], _pointsMax[5]) * StayOnCenterRadiusPercentage;

            HidePoints();

            _setupDone = true;
        }


        /// <summary>
        /// Each axis of the centered position is divided by _patientHeight × 0.5527, passed through
        /// CheckForAsinError and turned into degrees with Asin, the same conversion the Calculate
        /// methods apply to logged samples. The cursor sits at z -0.1, targets at z 0 and back
        /// points at z 0.1.
        /// </summary>
        private void MoveCursor()
        {
            var centeredPosition = Control.LocationPointer.movement.centeredPosition;
            var cursorPositionXAngle = Mathf.Asin(Control.EllevikMathf.CheckForAsinError(centeredPosition.x / (_patientHeight * 0.5527f))) * 180 / Mathf.PI;
            var cursorPositionYAngle = Mathf.Asin(Control.EllevikMathf.CheckForAsinError(centeredPosition.y / (_patientHeight * 0.5527f))) * 180 / Mathf.PI;
            _cursor.transform.position = new Vector3(cursorPositionXAngle, cursorPositionYAngle, -0.1f);
        }

        /// <summary>
        /// Three phases, chosen by _pointInProgress and _stayOnCenterActive. Center hold needs 0.4
        /// s of unbroken collision with point 0, and any frame off it resets the timer. Stay needs
        /// the cursor within _stayOnCenterRadius for the random duration, and leaving resets the
        /// timer and drops back to center hold.
        /// </summary>
        private void AssessmentLogic()
        {
            if (!_testInProgress)
            {
                return;
            }

            if (_pointInProgress)
            {
                // The hold test runs before the collision test, so a target counts as reached on
                // the first frame after 0.2 s of contact has built up. losPointReached is indexed
                // by presentation step and must be written before PointReached, because
                // CalculateDCL reads it.
                if (_timeOnPoint >= OnPointDuration)
                {
                    assessmentData.losPointReached[_currentPointIndex] = true;
                    PointReached();
                }
                else if (_pointRandomized[_currentPointIndex] + 1 == _cursorScript.GetPointCollision())
                {
                    _timeOnPoint += Time.deltaTime;
                }
                else if (_attemptTime >= MaxPointDuration)
                {
                    assessmentData.losPointReached[_currentPointIndex] = false;
                    PointReached();
                }
                else
                {
                    _timeOnPoint = 0f;
                }

                // Grows on every target-phase frame, on or off the target.
                _attemptTime += Time.deltaTime;
            }
            else
            {
                if (_stayOnCenterActive)
                {
                    if (_timeOnPoint >= _stayOnCenterDuration)
                    {
                        CenterStayed();
                    }
                    else if (Vector2.Distance(_cursorScript.transform.position, _point[0].transform.position) <= _stayOnCenterRadius)
                    {
                        _timeOnPoint += Time.deltaTime;
                    }
                    else
                    {
                        _timeOnPoint = 0f;
                        _stayOnCenterActive = false;
                    }
                }
                else
                {
                    if (_timeOnPoint >= OnCenterPointDuration)
                    {
                        CenterReached();
                    }
                    else if (_cursorScript.GetPointCollision() == 0)
                    {
                        _timeOnPoint += Time.deltaTime;
                    }
                    else
                    {
                        _timeOnPoint = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Works on assessmentData.BasicClone() from here on. All per-run state is reset and a new
        /// order drawn; _pointInProgress is false, so ShowPoints shows only the center and
        /// AssessmentLogic starts in center hold.
        /// </summary>
        private void StartTest()
        {
            assessmentData = assessmentData.BasicClone();
            _assessmentCompleted = false;

            HideButtons();

            assessmentData.startDateTime = DateTime.Now;

            _resultRt = new float[8];
            _resultMvl = new float[8];
            _resultEpe = new float[8];
            _resultMxe = new float[8];
            _resultDcl = new float[8];

            _limitsData = new List<LoSSegmentData>();

            // Eight values from 0 to 7 without repeats; _currentPoint is set here and again in
            // CenterStayed for each step.
            _pointRandomized = Control.EllevikMathf.NonRepeatingRandomGenerator(8, 8);
            _currentPointIndex = 0;
            _currentPoint = _pointRandomized[_currentPointIndex] + 1;

            _timeOnPoint = 0f;
            _testInProgress = true;
            _resultsShowed = false;

            _pointInProgress = false;
            _stayOnCenterActive = false;

            _pointReached = false;

            ShowPoints();

            Control.LocationPointer.loggingScript.BeginLimitsOfStability();

            _audioSource.PlayOneShot(_beepHR, 1f);

            _assessmentUI.InitialiseLOSGraph();
        }

        /// <summary>
        /// Lays out eight targets clockwise from straight up (1 up, 3 right, 5 down, 7 left, even
        /// numbers on the diagonals), with different reach lengths per direction. _pointsDef scales
        /// each by percentage / 100, so at 50% target 3 sits at (4, 0) while _pointsMax keeps (8,
        /// 0).
        /// </summary>
        private void SetPointPositions(float percentage)
        {
            _pointsDef[0] = new Vector2(0, 0);
            _pointsMax[0] = new Vector2(0, 0);

            _pointsDef[1] = new Vector2(0, 6.25f * percentage * 0.01f);
            _pointsMax[1] = new Vector2(0, 6.25f);

            _pointsDef[2] = new Vector2(5.038f * percentage * 0.01f, 5.038f * percentage * 0.01f);
            _pointsMax[2] = new Vector2(5.038f, 5.038f);

            _pointsDef[3] = new Vector2(8 * percentage * 0.01f, 0);
            _pointsMax[3] = new Vector2(8, 0);

            _pointsDef[4] = new Vector2(4.419f * percentage * 0.01f, -4.419f * percentage * 0.01f);
            _pointsMax[4] = new Vector2(4.419f, -4.419f);

            _pointsDef[5] = new Vector2(0, -4.5f * percentage * 0.01f);
            _pointsMax[5] = new Vector2(0, -4.5f);

            _pointsDef[6] = new Vector2(-4.419f * percentage * 0.01f, -4.419f * percentage * 0.01f);
            _pointsMax[6] = new Vector2(-4.419f, -4.419f);

            _pointsDef[7] = new Vector2(-8 * percentage * 0.01f, 0);
            _pointsMax[7] = new Vector2(-8, 0);

            _pointsDef[8] = new Vector2(-5.038f * percentage * 0.01f, 5.038f * percentage * 0.01f);
            _pointsMax[8] = new Vector2(-5.038f, 5.038f);

            for (int k = 0; k < 9; k++)
            {
                _point[k].transform.position = new Vector3(_pointsDef[k].x, _pointsDef[k].y, 0f);
                _backPoint[k].transform.position = new Vector3(_pointsDef[k].x, _pointsDef[k].y, 0.1f);
            }
        }

        /// <summary>
        /// Runs after 0.4 s of center contact and draws a new stay time each time, so leaving the
        /// center early and coming back gives a fresh duration.
        /// </summary>
        private void CenterReached()
        {
            _timeOnPoint = 0f;
            // The float overload of Random.Range returns a value from 0.5 to 3 s, both ends
            // included.
            _stayOnCenterDuration = UnityEngine.Random.Range(StayOnCenterTimerMin, StayOnCenterTimerMax);
            _stayOnCenterActive = true;
            _pointInProgress = false;
        }

        private void CenterStayed()
        {
            _stayOnCenterActive = false;
            _currentPoint = _pointRandomized[_currentPointIndex] + 1; //pointRandomized[currentPointIndex] takes values from 0-7, but 0 is the middle point

            _timeOnPoint = 0f;
            _attemptTime = 0f;

            // _currentPoint has to be set before this call, since ShowPoints reads it once
            // _pointInProgress is true.
            StartPoint();
        }

        /// <summary>
        /// Ends a direction whether reached or timed out: it is scored, then the run stops after
        /// step index 7, or moves to the next step with the center shown again because
        /// _pointInProgress is now false.
        /// </summary>
        private void PointReached()
        {
            _timeOnPoint = 0f;
            _pointInProgress = false;

            _audioSource.PlayOneShot(_beepHR, 1f);

            CalculatePoint();

            if (_currentPointIndex >= 7)
            {
                _assessmentCompleted = true;
                StopTest();
            }
            else
            {
                _currentPointIndex++;
                ShowPoints();
            }
        }

        /// <summary>
        /// Shows the target for _currentPoint and begins a logging segment that CalculatePoint
        /// later closes with FinishLoSDirection.
        /// </summary>
        private void StartPoint()
        {
            _timeOnPoint = 0f;
            _pointInProgress = true;

            _audioSource.PlayOneShot(_beepHR, 1f);
            ShowPoints();
            Control.LocationPointer.loggingScript.Begin(assessmentData.type);
        }

        /// <summary>
        /// Shows exactly one target: the current direction during a reach, otherwise the center.
        /// </summary>
        private void ShowPoints()
        {
            HidePoints();
            if (_pointInProgress)
            {
                _point[_currentPoint].gameObject.SetActive(true);
            }
            else
            {
                _point[0].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides _point only; the back points stay visible as placed.
        /// </summary>
        private void HidePoints()
        {
            for (int k = 0; k < 9; k++)
            {
                _point[k].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Closes the logging segment, then rebuilds its samples from the static LoggingC buffers,
        /// so the order of these two calls matters. The list is kept in _limitsData and scored by
        /// each Calculate method, all of which read _currentPoint, _pointsDef and _pointsMax for
        /// the direction.
        /// </summary>
        private void CalculatePoint()
        {
            Control.LocationPointer.loggingScript.FinishLoSDirection(_currentPoint);

            List<LoggedPosition> localPosList = LoggedPosition.GetLoggedPositionsList(
                LoggingC.loggedPosition,
                LoggingC.timeStamp,
                LoggingC.lastSample);

            _limitsData.Add(new LoSSegmentData(_currentPoint, localPosList));

            // A non-positive sample count is only logged; scoring goes on with whatever list was
            // built.
            if (LoggingC.lastSample <= 0)
            {
                Debug.LogError(LoggingC.lastSample + " is 0 or lower.");
            }

            // Results are stored by direction (_currentPoint - 1), while losPointReached is stored
            // by presentation order (_currentPointIndex).
            _resultRt[_currentPoint - 1] = CalculateRT(localPosList);
            _resultMvl[_currentPoint - 1] = CalculateMVL(localPosList);
            _resultEpe[_currentPoint - 1] = CalculateEPE(localPosList);
            _resultMxe[_currentPoint - 1] = CalculateMXE(localPosList);
            _resultDcl[_currentPoint - 1] = CalculateDCL(localPosList);

            _assessmentUI.FillLOSLineGraphData(localPosList, _currentPoint, _patientHeight, _percentage, assessmentData.losPointReached[_currentPointIndex]);
        }

        /// <summary>
        /// Takes the current position as the new center; this is also where the Start button
        /// becomes interactable.
        /// </summary>
        public void ButtonCenter()
        {
            Control.LocationPointer.movement.ResetCenter();
            _startButton.interactable = true;
            _audioSource.PlayOneShot(_beepHR, 1f);
        }

        public void ButtonStart()
        {

            StartTest();
        }

        /// <summary>
        /// Early stop: marks the current step as not reached and saves without scoring it.
        /// _assessmentCompleted stays false, and directions not yet run keep the zeros written by
        /// StartTest.
        /// </summary>
        private void ClickStop()
        {
            // If a point have being in progress, stop it

            _pointInProgress = false;

            _pointReached = false;

            assessmentData.losPointReached[_currentPointIndex] = _pointReached;

            StopTest();
        }
        
        /// <summary>
        /// Space or either mouse button stops a run in any phase, center hold included.
        /// </summary>
        private void ProcessKeys()
        {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                if (_testInProgress && !_resultsShowed)
                {
                    ClickStop();
                }
            }
        }

        /// <summary>
        /// Only center hold shows a countdown: SetCursorFill gets the time left and the full 0.4 s,
        /// so after 0.1 s on the center it receives 0.3 and 0.4. The stay and target phases pass 0.
        /// </summary>
        private void UpdateCursorFill()
        {
            if (_pointInProgress)
            {
                _cursorScript.SetCursorFill(0f);
                return;
            }

            if (_stayOnCenterActive)
            {
                _cursorScript.SetCursorFill(0f);
                return;
            }

            _cursorScript.SetCursorFill(OnCenterPointDuration - _timeOnPoint, OnCenterPointDuration);
        }

        private void ShowButtons()
        {
            _centerButton.gameObject.SetActive(true);
            _startButton.gameObject.SetActive(true);
            _backButton.gameObject.SetActive(true);
            _canvasTrialPoints.SetActive(true);
        }

        private void HideButtons()
        {
            _centerButton.gameObject.SetActive(false);
            _startButton.gameObject.SetActive(false);
            _backButton.gameObject.SetActive(false);
            _canvasTrialPoints.SetActive(false);
        }

        /// <summary>
        /// Counts a trial, adds its marker and shows the buttons again for another run.
        /// </summary>
        public override void ContinueAssessment()
        {
            _cursor.SetActive(true);
            _trial += 1;
            AddTrialPoint(_trial);
            ShowButtons();
        }

        /// <summary>
        /// number is the 1-based trial: the first four add a marker, the fifth adds its marker and
        /// leaves the assessment, and any other value does nothing.
        /// </summary>
        private void AddTrialPoint(int number)
        {
            number -= 1;

            if (number >= 0 && number < 4)
            {
                _trialPoints[number] = Instantiate(_trialPointPrefab, _canvasTrialPoints.transform);
            }
            else if (number == 4)
            {
                _trialPoints[number] = Instantiate(_trialPointPrefab, _canvasTrialPoints.transform);
                ButtonExitAssessment();
            }
        }

        /// <summary>
        /// The five averages come from the per-direction arrays through AverageF, and
        /// losExtraResults[k] holds EPE, MXE and DCL for direction k + 1. Once _trial has reached
        /// 4, continueAssessmentOnSave is forced off.
        /// </summary>
        private void StopTest()
        {
            _audioSource.PlayOneShot(_beepHR, 1f);

            assessmentData.SaveLimitsOfStabilityResults(
                Control.EllevikMathf.AverageF(_resultRt),
                Control.EllevikMathf.AverageF(_resultMvl),
                Control.EllevikMathf.AverageF(_resultEpe),
                Control.EllevikMathf.AverageF(_resultMxe),
                Control.EllevikMathf.AverageF(_resultDcl),
                _limitsData);

            for (int k = 0; k < 8; k++)
            {
                assessmentData.losExtraResults[k] = new LoSExtraResult(_resultEpe[k], _resultMxe[k], _resultDcl[k]);
            }

            _resultsShowed = true;

            if (_trial >= 4)
            {
                continueAssessmentOnSave = false;
            }

            ShowResults(_assessmentCompleted);

            _cursor.SetActive(false);
            _testInProgress = false;
            Cursor.visible = true;
            HidePoints();
        }


        /// <summary>
        /// Samples are projected onto the target direction (sin θ · x + cos θ · y, θ clockwise from
        /// up in eighths of a turn). The time of the first sample at least 0.73 above the lowest
        /// projection so far is returned; projections 0.1, -0.2, 0.3, 0.6 give 0.5 then 0.8, so the
        /// fourth sample's time is used. With no such sample, the last time is returned.
        /// </summary>
        private float CalculateRT(List<LoggedPosition> loggedPositions)
        {
            int i;

            float cursorDestinationAngle = _currentPoint switch
            {
                1 => 0f,
                2 => (0.125f * 2 * Mathf.PI),
                3 => (0.25f * 2 * Mathf.PI),
                4 => (0.375f * 2 * Mathf.PI),
                5 => (0.5f * 2 * Mathf.PI),
                6 => (0.625f * 2 * Mathf.PI),
                7 => (0.75f * 2 * Mathf.PI),
                8 => (0.875f * 2 * Mathf.PI),
                _ => 0f
            };



            i = 0;

            float[] angleX = new float[loggedPositions.Count];
            float[] angleY = new float[loggedPositions.Count];

            while (i < loggedPositions.Count)
            {
                float valueX = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.x / (_patientHeight * 0.5527f));
                angleX[i] = Mathf.Asin(valueX) * 180 / Mathf.PI;

                float valueY = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.y / (_patientHeight * 0.5527f));
                angleY[i] = Mathf.Asin(valueY) * 180 / Mathf.PI;

                i++;
            }

            float lowestProjection = (Mathf.Sin(cursorDestinationAngle) * angleX[0] + Mathf.Cos(cursorDestinationAngle) * angleY[0]);

            i = 0;

            while (i < loggedPositions.Count)
            {
                float projection = (Mathf.Sin(cursorDestinationAngle) * angleX[i] + Mathf.Cos(cursorDestinationAngle) * angleY[i]);

                if (projection < lowestProjection)
                {
                    lowestProjection = projection;
                }

                if ((projection - lowestProjection) >= MinimumAngleDistanceForRT)
                {
                    return loggedPositions[i].time;
                }

                i++;
            }

            return loggedPositions[loggedPositions.Count - 1].time;
        }


        /// <summary>
        /// Mean velocity between 5% and 95% of the target distance, using each sample's radial
        /// distance from the origin: windowStart is the first sample past 5%, windowEnd the first
        /// past 95% at or after it.
        /// </summary>
        private float CalculateMVL(List<LoggedPosition> loggedPositions)
        {
            int i;

            float[] angleX = new float[loggedPositions.Count];
            float[] angleY = new float[loggedPositions.Count];

            i = 0;

            while (i < loggedPositions.Count)
            {
                float valueX = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.x / (_patientHeight * 0.5527f));
                angleX[i] = Mathf.Asin(valueX) * 180 / Mathf.PI;

                float valueY = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.y / (_patientHeight * 0.5527f));
                angleY[i] = Mathf.Asin(valueY) * 180 / Mathf.PI;

                i++;
            }


            // ld is the displayed target's distance from the center, so the window scales with
            // _percentage.
            float ld = Mathf.Sqrt((_pointsDef[_currentPoint].x * _pointsDef[_currentPoint].x) + (_pointsDef[_currentPoint].y * _pointsDef[_currentPoint].y));

            // Both stay -1 until set; if no sample passes 5%, the end becomes the last index below
            // and the sum starts at sample 1.
            int windowStart = -1;
            int windowEnd = -1;

            float startDistance = 0.05f * ld;
            float endDistance = 0.95f * ld;

            i = 0;

            while (i < loggedPositions.Count)
            {
                float localValue = Mathf.Sqrt(angleX[i] * angleX[i] + angleY[i] * angleY[i]);

                if (localValue > startDistance && windowStart < 0)
                {
                    windowStart = i;
                }

                if (localValue > endDistance && windowEnd < 0 && windowStart >= 0)
                {
                    windowEnd = i;
                }

                i++;
            }

            // This also covers the case where 95% is never passed and windowEnd is still -1. The
            // window then runs to the last sample.
            if (windowStart >= windowEnd)
            {
                windowEnd = loggedPositions.Count - 1;
            }

            float mvl = 0f;

            // Adds step length / SampleTime for steps ending at windowStart + 2 through windowEnd
            // and divides by windowEnd - windowStart. For target 3 at 50% (ld 4, bounds 0.2 and
            // 3.8), windowStart 10 and windowEnd 30 sum the steps ending at 12 to 30 and divide by
            // 20.
            for (i = windowStart + 2; i < windowEnd + 1; i++)
            {
                float deltaX = angleX[i] - angleX[i - 1];
                float deltaY = angleY[i] - angleY[i - 1];

                mvl += Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY) / SampleTime;
            }
            mvl /= (windowEnd - windowStart);

            return mvl;
        }


        /// <summary>
        /// Endpoint excursion: the first peak of the projection along the target direction, as a
        /// percentage of the full-range distance lm, clamped to 0–100.
        /// </summary>
        private float CalculateEPE(List<LoggedPosition> loggedPositions)
        {
            int i;

            float ld = Mathf.Sqrt((_pointsDef[_currentPoint].x * _pointsDef[_currentPoint].x) + (_pointsDef[_currentPoint].y * _pointsDef[_currentPoint].y));

            float cursorDestinationAngle = _currentPoint switch
            {
                1 => 0f,
                2 => (0.125f * 2 * Mathf.PI),
                3 => (0.25f * 2 * Mathf.PI),
                4 => (0.375f * 2 * Mathf.PI),
                5 => (0.5f * 2 * Mathf.PI),
                6 => (0.625f * 2 * Mathf.PI),
                7 => (0.75f * 2 * Mathf.PI),
                8 => (0.875f * 2 * Mathf.PI),
                _ => 0f
            };

            float[] angleX = new float[loggedPositions.Count];
            float[] angleY = new float[loggedPositions.Count];

            i = 0;

            while (i < loggedPositions.Count)
            {
                float valueX = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.x / (_patientHeight * 0.5527f));
                angleX[i] = Mathf.Asin(valueX) * 180 / Mathf.PI;

                float valueY = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.y / (_patientHeight * 0.5527f));
                angleY[i] = Mathf.Asin(valueY) * 180 / Mathf.PI;

                i++;
            }

            bool pastPeak = false;

            float maxValue = 0f;
            int maxIndex = 0;

            i = 1;

            while (i < loggedPositions.Count)
            {
                float localValue = (Mathf.Sin(cursorDestinationAngle) * angleX[i] + Mathf.Cos(cursorDestinationAngle) * angleY[i]);

                // From sample 1, a sample can raise the peak only when above 10% of ld and before
                // pastPeak, which is set once a positive sample drops more than 10% of ld below
                // the peak. Target 3 at 50% (ld 4, lm 8) rising to 3.6, falling to 3.0 and later
                // reaching 4.2 keeps 3.6, so EPE is 45.
                if (localValue > maxValue && (localValue > (0.1f * ld)) && !pastPeak)
                {
                    maxValue = localValue;
                    maxIndex = i;
                }

                if (localValue < maxValue - (0.1f * ld) && localValue > 0f && maxIndex != 0)
                {
                    pastPeak = true;
                }

                i++;
            }

            // lm uses _pointsMax, so scores compare against the 100% reach whatever _percentage
            // was; a zero lm is logged but the division still runs.
            float lm = Mathf.Sqrt((_pointsMax[_currentPoint].x * _pointsMax[_currentPoint].x) + (_pointsMax[_currentPoint].y * _pointsMax[_currentPoint].y));
            if (lm == 0)
            {
                Debug.LogError("l_m was " + lm);
            }
            float epe = 100f * (maxValue) / lm;

            if (epe < 0)
            {
                epe = 0;
            }
            else if (epe > 100)
            {
                epe = 100;
            }

            return epe;
        }


        /// <summary>
        /// Maximum excursion: the largest projection from sample 1 on, starting at 0 so a path that
        /// never moves toward the target scores 0. In the EPE example the later 4.2 is kept, giving
        /// 100 × 4.2 / 8 = 52.5.
        /// </summary>
        private float CalculateMXE(List<LoggedPosition> loggedPositions)
        {
            int i;

            float maxValue = 0f;
            float cursorDestinationAngle = _currentPoint switch
            {
                1 => 0f,
                2 => (0.125f * 2 * Mathf.PI),
                3 => (0.25f * 2 * Mathf.PI),
                4 => (0.375f * 2 * Mathf.PI),
                5 => (0.5f * 2 * Mathf.PI),
                6 => (0.625f * 2 * Mathf.PI),
                7 => (0.75f * 2 * Mathf.PI),
                8 => (0.875f * 2 * Mathf.PI),
                _ => 0f
            };

            float[] angleX = new float[loggedPositions.Count];
            float[] angleY = new float[loggedPositions.Count];

            i = 0;

            while (i < loggedPositions.Count)
            {
                float valueX = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.x / (_patientHeight * 0.5527f));
                angleX[i] = Mathf.Asin(valueX) * 180 / Mathf.PI;

                float valueY = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.y / (_patientHeight * 0.5527f));
                angleY[i] = Mathf.Asin(valueY) * 180 / Mathf.PI;

                i++;
            }

            i = 1;

            while (i < loggedPositions.Count)
            {
                float localValue = (Mathf.Sin(cursorDestinationAngle) * angleX[i] + Mathf.Cos(cursorDestinationAngle) * angleY[i]);

                if (localValue > maxValue)
                {
                    maxValue = localValue;
                }

                i++;
            }

            float lm = Mathf.Sqrt((_pointsMax[_currentPoint].x * _pointsMax[_currentPoint].x) + (_pointsMax[_currentPoint].y * _pointsMax[_currentPoint].y));
            if (lm == 0)
            {
                Debug.LogError("LM was " + lm);
            }
            
            float mxe = 100f * (maxValue) / lm;

            if (mxe < 0)
            {
                mxe = 0;
            }
            else if (mxe > 100)
            {
                mxe = 100;
            }

            return mxe;
        }

        /// <summary>
        /// Directional control: each step is rotated into parts along and across the target
        /// direction, step lengths are summed into pathLength and the largest single step along it
        /// is kept.
        /// </summary>
        private float CalculateDCL(List<LoggedPosition> loggedPositions)
        {

            int i;

            float ld = Mathf.Sqrt((_pointsDef[_currentPoint].x * _pointsDef[_currentPoint].x) + (_pointsDef[_currentPoint].y * _pointsDef[_currentPoint].y));

            float cursorDestinationAngle = _currentPoint switch
            {
                1 => 0f,
                2 => (0.125f * 2 * Mathf.PI),
                3 => (0.25f * 2 * Mathf.PI),
                4 => (0.375f * 2 * Mathf.PI),
                5 => (0.5f * 2 * Mathf.PI),
                6 => (0.625f * 2 * Mathf.PI),
                7 => (0.75f * 2 * Mathf.PI),
                8 => (0.875f * 2 * Mathf.PI),
                _ => 0f
            };

            float[] angleX = new float[loggedPositions.Count];
            float[] angleY = new float[loggedPositions.Count];

            i = 0;

            while (i < loggedPositions.Count)
            {
                float valueX = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.x / (_patientHeight * 0.5527f));
                angleX[i] = Mathf.Asin(valueX) * 180 / Mathf.PI;

                float valueY = Control.EllevikMathf.CheckForAsinError(loggedPositions[i].position.y / (_patientHeight * 0.5527f));
                angleY[i] = Mathf.Asin(valueY) * 180 / Mathf.PI;

                i++;
            }

            float maxStepAlong = 0f;
            float pathLength = 0f;

            i = 1;

            float stepAcross, stepAlong;

            while (i < loggedPositions.Count)
            {
                float deltaX = angleX[i] - angleX[i - 1];
                float deltaY = angleY[i] - angleY[i - 1];

                stepAcross = Mathf.Cos(cursorDestinationAngle) * deltaX - Mathf.Sin(cursorDestinationAngle) * deltaY;
                stepAlong = Mathf.Sin(cursorDestinationAngle) * deltaX + Mathf.Cos(cursorDestinationAngle) * deltaY;

                pathLength += Mathf.Sqrt(stepAcross * stepAcross + stepAlong * stepAlong);
                if (stepAlong > maxStepAlong)
                {
                    maxStepAlong = stepAlong;
                }

                i++;
            }

            float dcl;

            // Rotating each step keeps its length, so pathLength is the length of the path and
            // stepAlong is the step along the target direction. The reached branch uses straight target
            // distance over path length: 4° over a 5° path gives 80. The other branch uses the
            // largest single step along the direction instead.
            if (assessmentData.losPointReached[_currentPointIndex])
            {
                dcl = 100f * ld / pathLength;
            }
            else
            {
                dcl = 100f * maxStepAlong / pathLength;
            }

            // A zero pathLength gives 0/0 = NaN in the not-reached branch, set to 0 here, or
            // infinity in the reached branch, clamped to 100.
            if (float.IsNaN(dcl) || dcl < 0)
            {
                dcl = 0;
            }
            else if (dcl > 100)
            {
                dcl = 100;
            }

            return dcl;
        }
    }


    /// <summary>
    /// Per-direction EPE, MXE and DCL, placed by StopTest at losExtraResults[direction - 1].
    /// </summary>
    [Serializable]
    public class LoSExtraResult
    {
        public float epe;
        public float mxe;
        public float dcl;
        public LoSExtraResult(float epe, float mxe, float dcl)
        {
            this.epe = epe;
            this.mxe = mxe;
            this.dcl = dcl;
        }
    }

    /// <summary>
    /// Logged samples for one direction, with direction the target number 1 to 8 at the time
    /// CalculatePoint ran.
    /// </summary>
    [Serializable]
    public class LoSSegmentData
    {
        public int direction;
        public List<LoggedPosition> data;

        public LoSSegmentData(int direction, List<LoggedPosition> data)
        {
            this.direction = direction;
            this.data = data;
        }

        /// <summary>
        /// Returns a new list holding each sample's position converted with GetVector2, in sample
        /// order.
        /// </summary>
        public List<Vector2> GetPositions()
        {
            var returnedList = new List<Vector2>();
            foreach (var item in data)
            {
                returnedList.Add(item.position.GetVector2());
            }

            return returnedList;
        }
    }
}
