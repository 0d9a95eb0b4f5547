/*
 * Measures the largest tilt of the board in each of four directions. Every frame the pointer's
 * angleX and angleY rotate a 3D board and two 2D lines. While a test runs, RomDetection keeps the
 * most negative and most positive value of each angle and fills a matching lobe image. Extremes
 * are zeroed only by SetupAssessment, through ResetValues. StopTest saves them as four magnitudes,
 * hides the board and canvas and shows results. Start and stop are bound to the same keys and
 * mouse buttons as the centre-of-pressure menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Assessments
{
    /// <summary>
    /// Handles the functionality of the tilt range of motion menu
    /// </summary>
    public class RomTiltMenu : AbstractAssessment
    {
        [Header("UI")]
        [SerializeField] private GameObject _mivanixBoard;
        [SerializeField] private GameObject _visualiserCanvas;

        [SerializeField] private Image _MLLine;
        [SerializeField] private Image _medialLobe;
        [SerializeField] private Image _lateralLobe;

        [SerializeField] private Image _APLine;
        [SerializeField] private Image _anteriorLobe;
        [SerializeField] private Image _posteriorLobe;

        [SerializeField] private Button _startButton;
        [SerializeField] private Button _stopButton;
        [SerializeField] private Button _backButton;

        [Header("Test")]
        [SerializeField] private AudioClip _beepHR;
        /// <summary>
        /// Extremes of tilt reached during the test: ML from angleX and AP from angleY. Because
        /// they start at zero, a minimum never rises above zero and a maximum never falls below it.
        /// </summary>
        private float _minML;
        private float _maxML;
        private float _minAP;
        private float _maxAP;
        private bool _testInProgress;

        /// <summary>
        /// Add listeners for buttons in menu
        /// </summary>
        protected override void InitializeAllElements() {
            _startButton.onClick.RemoveAllListeners();
            _stopButton.onClick.RemoveAllListeners();
            _backButton.onClick.RemoveAllListeners();

            _startButton.onClick.AddListener(ClickStart);
            _stopButton.onClick.AddListener(ClickStop);
            _backButton.onClick.AddListener(ButtonExitAssessment);
            // Tilt mode gives the pointer the angleX and angleY values that Update and
            // RomDetection read.
            Control.LocationPointer.movement.deviceMode = DeviceMode.Tilt;
        }

        ///<summary>
        /// Controlling board rotation, buttons state and processing keyboard bindings
        ///</summary>
        private void Update() {

            // Until SetupAssessment sets _setupDone, the board does not rotate and no keys are
            // processed.
            if (!_setupDone)
            {
                return;
            }
            _startButton.interactable = !_testInProgress;
            _stopButton.interactable = _testInProgress;

            //Move the mivanix board
            RotateBoards();

            if (_testInProgress)
            {
                RomDetection();
            }

            ProcessKeys();
        }

        /// <summary>
        /// Setup default values
        /// </summary>
        public override void SetupAssessment() {
            Control.LocationPointer.movement.MiddleCenter();
            _mivanixBoard.SetActive(true);
            _visualiserCanvas.SetActive(true);
            AudioListener.pause = false;
            Cursor.visible = true;
            ShowButtons();
            ResetValues();
            _testInProgress = false;

            _setupDone = true;
        }

        private void RotateBoards() {
            // The 3D board is pitched by angleY and rolled by -angleX about a fixed 90° yaw. The
            // two flat lines each show one of the same angles, with its sign flipped.
            _mivanixBoard.transform.localRotation = Quaternion.Euler(Control.LocationPointer.movement.angleY, 90f, -Control.LocationPointer.movement.angleX);
            _MLLine.rectTransform.rotation = Quaternion.Euler(0f, 0f, -Control.LocationPointer.movement.angleX); 
            _APLine.rectTransform.rotation = Quaternion.Euler(0f, 0f, -Control.LocationPointer.movement.angleY);
        }

        /// <summary>
        /// Start the test
        /// </summary>
        public void ClickStart() {
            StartTest();
        }

        private void StartTest() {
            // PlayClipAtPoint plays the beep from a fixed world point without an AudioSource
            // field.
            AudioSource.PlayClipAtPoint(_beepHR, new Vector3(0f, -10f, 0f));
            assessmentData.startDateTime = DateTime.Now;
            // StartTest does not clear the extremes; they come from ResetValues in
            // SetupAssessment. Since StopTest hides the buttons, a new test cannot start without
            // setup running again.
            _testInProgress = true;
        }

        /// <summary>
        /// Stop the test
        /// </summary>
        public void ClickStop() {
            StopTest();
        }

        private void StopTest() {
            AudioSource.PlayClipAtPoint(_beepHR, new Vector3(0f, -10f, 0f));
            _mivanixBoard.SetActive(false);
            _visualiserCanvas.SetActive(false);
            _testInProgress = false;
            // Minimums are negated so all four values are passed as non-negative magnitudes. For
            // example, angleX reaching -12 and 8 saves 12 for medial and 8 for lateral.
            assessmentData.SaveROMTiltResults(-_minML, _maxML, -_minAP, _maxAP);
            HideButtons();
            ShowResults(true);
        }

        /// <summary>
        /// Controlling keyboard bindings
        /// </summary>
        private void ProcessKeys() {
            // A key starts a test only while Start is enabled and shown, so it is blocked during a
            // test and after results appear.
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Alpha1))
            {
                if (_startButton.interactable && _startButton.gameObject.activeSelf) {
                    ClickStart();
                }
            }
            
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                if (_stopButton.interactable) {
                    ClickStop();
                }
            }
        }

        /// <summary>
        /// Activates buttons on the screen
        /// </summary>
        private void ShowButtons() {
            _startButton.gameObject.SetActive(true);
            _stopButton.gameObject.SetActive(true);
            _backButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Deactivates buttons on the screen
        /// </summary>
        private void HideButtons() {
            _startButton.gameObject.SetActive(false);
            _stopButton.gameObject.SetActive(false);
            _backButton.gameObject.SetActive(false);
        }

        private void RomDetection() {
            // A lobe's fill changes only when its extreme grows, so each lobe shows the largest
            // tilt reached in its direction. Medial and anterior take the negative side, and
            // lateral and posterior take the positive side.
            if (Control.LocationPointer.movement.angleX < _minML) {
                _minML = Control.LocationPointer.movement.angleX;
                _medialLobe.fillAmount = AngleToFill(_minML);
            }
            if (Control.LocationPointer.movement.angleX > _maxML) {
                _maxML = Control.LocationPointer.movement.angleX;
                _lateralLobe.fillAmount = AngleToFill(_maxML);
            }
            if (Control.LocationPointer.movement.angleY < _minAP) {
                _minAP = Control.LocationPointer.movement.angleY;
                _anteriorLobe.fillAmount = AngleToFill(_minAP);
            }
            if (Control.LocationPointer.movement.angleY > _maxAP) {
                _maxAP = Control.LocationPointer.movement.angleY;
                _posteriorLobe.fillAmount = AngleToFill(_maxAP);
            }
        }

        private float AngleToFill(float value) {
            // Drops the sign and maps a full turn to a full fill; for example, -45° gives 0.125.
            return Mathf.Abs(value) / 360f;
        }

        /// <summary>
        /// Zeroing here gives RomDetection its starting point of zero, and leaves all four lobes
        /// empty.
        /// </summary>
        private void ResetValues() {
            //Medial lobe
            _minML = 0;
            _medialLobe.fillAmount = AngleToFill(_minML);
            //Lateral lobe
            _maxML = 0f;
            _lateralLobe.fillAmount = AngleToFill(_maxML);
            //Anterior lobe
            _minAP = 0f;
            _anteriorLobe.fillAmount = AngleToFill(_minAP);
            //Posterior lobe
            _maxAP = 0f;
            _posteriorLobe.fillAmount = AngleToFill(_maxAP);
        }
    }
}
