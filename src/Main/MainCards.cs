using Control;
using UnityEngine;
using UnityEngine.UI;

namespace Main
{
    /// <summary>
    /// Manages the interactivity of buttons on the main cards.
    /// The actual visibility of the cards and their child buttons is handled by ComponentDisabler scripts.
    /// This script focuses on enabling/disabling button functionality based on device connection and session history.
    /// </summary>
    public class MainCards : MonoBehaviour
    {
        // --- Button References for Interactivity ---
        [Header("Button References - Assign in Inspector")]
        [Tooltip("The main button for the Assessments section. ComponentDisabler can be attached to its GameObject.")]
        [SerializeField] private Button _assessmentTriggerButton;
        [Tooltip("The main button for the Therapy section.")]
        [SerializeField] private Button _therapyButton;
        [Tooltip("A primary Button on the Patient Info card. ComponentDisabler should be on this Button's GameObject.")]
        [SerializeField] private Button _patientInfoTriggerButton;
        [Tooltip("A primary Button on the Reports card. ComponentDisabler should be on this Button's GameObject.")]
        [SerializeField] private Button _reportsTriggerButton;
        [SerializeField] private Button _initializationButton;
        // --- Private Fields ---
        private int _delayCounter;

        #region Unity Event Functions

        /// <summary>
        /// Resetting the counter and applying states at once means the buttons are right on the
        /// first enabled frame, not up to 10 frames later.
        /// </summary>
        private void OnEnable()
        {
            _delayCounter = 0;
            ApplyElementStates();
        }

        /// <summary>
        /// Session counts are requested once, online only. Their callbacks are the only place the
        /// reports button is turned on.
        /// </summary>
        private void Start()
        {
            string id = LocationPointer.currentPatient.id;
            if (!DBManager.IsOfflineModeActive) { // Only fetch session numbers if online
                LocationPointer.connectionTimeoutHandler.GetNumberOfAssessmentSessions(CheckAssessmentSessionNumber, id, transform.parent);
                LocationPointer.connectionTimeoutHandler.GetNumberOfTherapySessions(CheckTherapySessionNumber, id, transform.parent);
            }
        }

        private void Update()
        {
            // Device state is polled, not pushed. States refresh every 10th frame, so a readiness
            // change shows within 10 frames.
            _delayCounter++;
            if (_delayCounter < 10) return;
            _delayCounter = 0;
            ApplyElementStates();
        }

        #endregion
        #region Element State Management

        /// <summary>
        /// Applies the interactable state to UI elements.
        /// </summary>
        private void ApplyElementStates()
        {
            // Only movement is null-checked here; qTCommunication is dereferenced below without a
            // check. The initialization button keeps its current state in this branch.
            if (LocationPointer.movement == null)
            {
                Debug.LogError("MainCards: LocationPointer.movement is null. Cannot determine UI states.");
                SetButtonInteractable(_assessmentTriggerButton, false);
                SetButtonInteractable(_therapyButton, false);
                SetButtonInteractable(_patientInfoTriggerButton, false);
                SetButtonInteractable(_reportsTriggerButton, false);
                return;
            }

            // A present plate unlocks initialization. Therapy, and online also assessments, need
            // the board initialized as well.
            bool deviceIsGenerallyReady = LocationPointer.qTCommunication.presentPlate;
            bool systemIsFullyInitialized = LocationPointer.movement.boardInitialized;

            SetElementsBasedOnMode(deviceIsGenerallyReady, systemIsFullyInitialized);
        }

        /// <summary>
        /// Sets the interactable state of UI buttons based on online/offline mode and device readiness.
        /// </summary>
        /// <param name="deviceIsGenerallyReady">True if the device plate is present.</param>
        /// <param name="systemIsFullyInitialized">True if the board has been initialized.</param>
        private void SetElementsBasedOnMode(bool deviceIsGenerallyReady, bool systemIsFullyInitialized)
        {
            if (DBManager.IsOfflineModeActive)
            {
                // Offline mode: session-related buttons are always disabled.
                SetButtonInteractable(_assessmentTriggerButton, false);
                SetButtonInteractable(_patientInfoTriggerButton, false);
                // Offline, every refresh turns reports off again, even if a session-count callback
                // has turned it on.
                SetButtonInteractable(_reportsTriggerButton, false);
                SetButtonInteractable(_initializationButton, deviceIsGenerallyReady);
                SetButtonInteractable(_therapyButton, deviceIsGenerallyReady && systemIsFullyInitialized);
            }
            else
            {
                // Online mode: action button states depend on device readiness.
                SetButtonInteractable(_patientInfoTriggerButton, true);
                // Online, this branch leaves _reportsTriggerButton alone. It keeps its Inspector
                // state until a session count above zero turns it on, and nothing here turns it
                // off again.
                SetButtonInteractable(_initializationButton, deviceIsGenerallyReady);
                SetButtonInteractable(_assessmentTriggerButton, deviceIsGenerallyReady && systemIsFullyInitialized);
                SetButtonInteractable(_therapyButton, deviceIsGenerallyReady && systemIsFullyInitialized);
            }
        }

        /// <summary>
        /// Safely sets the interactable state of a button.
        /// </summary>
        private void SetButtonInteractable(Button button, bool interactable)
        {
            // Unassigned Inspector references are skipped, so they don't throw on every refresh.
            if (button != null)
            {
                button.interactable = interactable;
            }
        }

        #endregion
        #region Session History Callbacks

        private void CheckAssessmentSessionNumber(string value)
        {
            // Only the first tab-separated field is read. "3\t..." gives 3, and unparsable text
            // gives 0. A zero count is still stored on the patient.
            string[] valueSplitted = value.Split('\t');
            int counter = int.TryParse(valueSplitted[0], out int result) ? result : 0;

            if (counter < 0) counter = 0; // Ensure counter is not negative
            if (counter > 0) // Enable reports button only if sessions exist
            {
                SetButtonInteractable(_reportsTriggerButton, true);
            }
            LocationPointer.currentPatient.assessmentSessionNumber = counter;
        }

        private void CheckTherapySessionNumber(string value)
        {
            // Same parsing and clamping as the assessment callback. Either callback alone can
            // enable reports.
            string[] valueSplitted = value.Split('\t');
            int counter = int.TryParse(valueSplitted[0], out int result) ? result : 0;

            if (counter < 0) counter = 0; // Ensure counter is not negative
            if (counter > 0) // Enable reports button only if sessions exist
            {
                SetButtonInteractable(_reportsTriggerButton, true);
            }
            LocationPointer.currentPatient.therapySessionNumber = counter;
        }

        #endregion
    }
}
