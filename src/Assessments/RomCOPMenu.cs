/*
 * Measures how far the centre-of-pressure cursor travels on a force device. The cursor follows the
 * device's centred position every frame, and while a test runs the extreme x and y positions it
 * reaches are tracked and drawn as a growing rectangle. A start from the button, keypad Enter or 1
 * seeds the extremes from the cursor's current position. A stop from the button, Space or either
 * mouse button saves the two spans and swaps the menu for the results view. SetupAssessment must
 * run before Update does anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Assessments
{
    /// <summary>
    /// Handles the functionality of the centre of pressure range of motion menu
    /// </summary>
    public class RomCOPMenu : AbstractAssessment
    {
        [Header("UI")]
        [SerializeField] private Button _startButton;
        [SerializeField] private Button _stopButton;
        [SerializeField] private Button _backButton;
        [SerializeField] private GameObject _sceneCursor;
        [SerializeField] private GameObject _square;

        [Header("Test")]
        [SerializeField] private AudioClip _beepHR;
        [SerializeField] private AudioSource _audioSource;
        /// <summary>
        /// Bounds of the cursor position during the current test, with x for ML and y for AP; they
        /// hold meaningful values only after StartTest seeds them.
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
            // Puts the shared pointer into force mode for this assessment; the tilt menu sets Tilt
            // on the same pointer.
            Control.LocationPointer.movement.deviceMode = DeviceMode.Force;
        }

        ///<summary>
        /// Controlling buttons state and processing keyboard bindings
        ///</summary>
        private void Update() {

            // Until SetupAssessment sets _setupDone, Update leaves the buttons, cursor and keys
            // untouched.
            if (!_setupDone)
            {
                return;
            }
            // Button states follow the test flag every frame, so only one of Start and Stop is
            // enabled at a time.
            _startButton.interactable = !_testInProgress;
            _stopButton.interactable = _testInProgress;


            //Update cursor
            Vector2 center = Control.LocationPointer.movement.centeredPosition;
            // The cursor moves before RomDetection reads it, so this frame's position already
            // counts toward the extremes.
            _sceneCursor.transform.position = new Vector3(center.x, center.y, 0f);

            if (_testInProgress)
            {
                RomDetection();
                DrawSquare();
            }

            ProcessKeys();
        }

        /// <summary>
        /// Setup default values
        /// </summary>
        public override void SetupAssessment() {
            AudioListener.pause = false;
            Cursor.visible = true;
            _sceneCursor.SetActive(true);
            ShowButtons();
            Control.LocationPointer.movement.MiddleCenter();
            _testInProgress = false;
            // A zero scale hides the rectangle until a running test starts drawing it.
            _square.transform.localScale = new Vector3(0f, 0f, 0f);

            _setupDone = true;
        }

        private void DrawSquare() {
            // Scale is half of each span and position is the midpoint. For example, x from -0.5 to
            // 1.5 gives an x scale of 1 centred at 0.5. The z scale reuses the AP span.
            _square.transform.localScale = new Vector3((_maxML - _minML) / 2f, (_maxAP - _minAP) / 2f, (_maxAP - _minAP) / 2f);
            _square.transform.position = new Vector3((_maxML + _minML) / 2f, (_maxAP + _minAP) / 2f, 0f);
        }

        /// <summary>
        /// Start the test
        /// </summary>
        public void ClickStart() {
            StartTest();
        }

        private void StartTest() {
            _audioSource.PlayOneShot(_beepHR);
            assessmentData.startDateTime = DateTime.Now;
            // Seeding all four bounds from the current position makes the spans start at zero
            // rather than reaching back to the origin.
            _minML = _sceneCursor.transform.position.x;
            _maxML = _sceneCursor.transform.position.x;
            _minAP = _sceneCursor.transform.position.y;
            _maxAP = _sceneCursor.transform.position.y;
            _testInProgress = true;
        }

        /// <summary>
        /// Stop the test
        /// </summary>
        public void ClickStop() {
            StopTest();
        }

        /// <summary>
        /// Stops test and showing results
        /// </summary>
        private void StopTest() {
            _audioSource.PlayOneShot(_beepHR);
            _testInProgress = false;

            float deltaML = _maxML - _minML;
            float deltaAP = _maxAP - _minAP;
            // Spans are multiplied by 100 before saving; for example, an x range from -0.4 to 0.8
            // is saved as 120.
            deltaML *= 100;
            deltaAP *= 100;

            assessmentData.SaveROMCOPResults(deltaML, deltaAP);

            // Collapses the rectangle to zero scale so it is hidden again before the results
            // appear.
            _square.transform.localScale = new Vector3();
            _sceneCursor.SetActive(false);
            HideButtons();
            ShowResults(true);
        }

        /// <summary>
        /// Controlling keyboard bindings
        /// </summary>
        private void ProcessKeys() {
            // A key starts a test only when Start is both enabled and shown. It is therefore
            // blocked during a test, and after StopTest hides the buttons, until setup runs again.
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Alpha1))
            {
                if (_startButton.interactable && _startButton.gameObject.activeSelf) {
                    ClickStart();
                }
            }
            
            // Any left or right mouse press stops a running test wherever it lands, as does Space.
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
            // Each axis widens its bounds on its own, so the rectangle covers the extreme x and y
            // reached even if they occurred at different moments.
            if (_sceneCursor.transform.position.x < _minML) {
                _minML = _sceneCursor.transform.position.x;
            }
            if (_sceneCursor.transform.position.x > _maxML) {
                _maxML = _sceneCursor.transform.position.x;
            }
            if (_sceneCursor.transform.position.y < _minAP) {
                _minAP = _sceneCursor.transform.position.y;
            }
            if (_sceneCursor.transform.position.y > _maxAP) {
                _maxAP = _sceneCursor.transform.position.y;
            }
        }
    }
}
