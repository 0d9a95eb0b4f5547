/*
 * Builds the settings screen for the current assessment and turns the operator's choices into an
 * assessment element. Awake configures the three value selectors. Start reads the assessment type
 * from the parent AssessmentUI and shows only the controls that type uses. Update keeps the
 * stabilometry secondary choice enabled or disabled to match the primary choice. When the operator
 * begins, SetupAssessment copies the chosen values into the element and hands it to
 * AssessmentUI.ShowPositioning. The stored type also decides which help text the info popup shows.
 */
using Control;
using UnityEngine;

namespace Assessments
{
    public class AssessmentSetup : MonoBehaviour
    {
        /// <summary>
        /// Default durations in seconds that start the stabilometry and stepping selectors.
        /// </summary>
        private int _defaultStabilometryValue = 60; // stored as seconds
        /// <summary>
        /// Starts at -1, which no choice index equals, so the first Update always runs
        /// EnableDisableStabilometrySecChoice.
        /// </summary>
        private int _oldStabilometryPrimValue = -1;
        private int _defaultSteppingValue = 40; // stored as seconds
    
        /// <summary>
        /// _type is set in ShowCorrectElements and read by ButtonInfo. The pose type is set in
        /// ButtonInfo and SetupAssessment and passed to the popup.
        /// </summary>
        private AssessmentType _type;
        private StabilometryPoseType _stabilometryPoseType;
        [Header("Info")]
        [SerializeField] private GameObject _infoPopup;
        [SerializeField] private GameObject _popupHolder;
    
        [Header("Feet Positioning")]
        [SerializeField] private GameObject _feetPositioning;
        [SerializeField] private SelectorScript _feetPositioningSelector;
    
        [Header("Stabilometry")]
        [SerializeField] private GameObject _stabilometry;
        [SerializeField] private MultipleChoiceScript _stabilometryPrimChoice;
        [SerializeField] private MultipleChoiceScript _stabilometrySecChoice;
        [SerializeField] private SelectorScript _stabilometrySelector;
    
        [Header("Limits of Stability")]
        [SerializeField] private MultipleChoiceScript _limitsChoices;
    
        [Header("Stepping")]
        [SerializeField] private SelectorScript _steppingSelector;

        /// <summary>
        /// Selectors are configured in Awake so their values exist before Start runs and before any
        /// button reads selectorValue.
        /// </summary>
        private void Awake()
        {
            SetAllComponents();
        }
    
        void Start()
        {
            ShowCorrectElements();
        }
        private void SetAllComponents()
        {
            // The height selector starts at the current patient's height in cm, and the two
            // duration selectors start at the defaults above.
            _feetPositioningSelector.SetValues("int", " cm", LocationPointer.currentPatient.GetHeight(),1, 100, 250, "Label_Height");
            _stabilometrySelector.SetValues("time", " s", _defaultStabilometryValue, 10, 20, 60, "Label_Duration");
            _steppingSelector.SetValues("time", " s", _defaultSteppingValue,10, 20, 60, "Label_Duration");
        }
        void Update()
        {

            // Polls the primary choice every frame and re-evaluates only when it differs from the
            // value last handled.
            if (_oldStabilometryPrimValue != _stabilometryPrimChoice.ChosenValue)
            {
                // If the user has switch between options - re-evaluate whether legs together option is selectable.
                EnableDisableStabilometrySecChoice();
            }
        }

        public void ButtonBeginAssessment()
        {
            // SetupAssessment fills the element before it is passed on, so the positioning screen
            // receives the chosen height and pose.
            gameObject.transform.GetComponentInParent<AssessmentUI>().ShowPositioning(SetupAssessment());
        }

        public void ButtonBack()
        {
            // Exits with the type of the assessment currently held by the parent UI.
            var assessmentType = gameObject.transform.GetComponentInParent<AssessmentUI>().currentAssessment.assessmentData.type;
            gameObject.transform.GetComponentInParent<AssessmentUI>().SaveAndExitAssessment(assessmentType);
        }
        
        public void ButtonInfo() {
            // Primary choice indices 0, 1 and 2 map to BothLegs, Tandem and OneLeg. Any other
            // index, or any other assessment type, passes whatever pose type was stored earlier.
            if (_type == AssessmentType.Stabilometry)
            {
                if (_stabilometryPrimChoice.ChosenValue == 0)
                {
                    _stabilometryPoseType = StabilometryPoseType.BothLegs;
                }
                if (_stabilometryPrimChoice.ChosenValue == 1)
                {
                    _stabilometryPoseType = StabilometryPoseType.Tandem;
                }
                if (_stabilometryPrimChoice.ChosenValue == 2)
                {
                    _stabilometryPoseType = StabilometryPoseType.OneLeg;
                }
            }
        
            // Each press creates a new popup under the holder, at the holder's position.
            var newPopup = Instantiate(_infoPopup, _popupHolder.transform.position, Quaternion.identity, _popupHolder.transform);
            newPopup.GetComponent<AssessmentPopup>().SetupText(_type, _stabilometryPoseType);
        }

        private void EnableDisableStabilometrySecChoice()
        {
            // The secondary choice is usable only when the primary choice is not the first option
            // (index 0).
            if (_stabilometryPrimChoice.ChosenValue > 0)
            {
                _stabilometrySecChoice.EnableDisable(true);
            }
            else
            {
                _stabilometrySecChoice.EnableDisable(false);
            }

            // Recording the handled value stops Update from calling this again until the primary
            // choice changes.
            _oldStabilometryPrimValue = _stabilometryPrimChoice.ChosenValue;
        }

        private AssessmentElement SetupAssessment()
        {
            var assessmentData = gameObject.transform.GetComponentInParent<AssessmentUI>().currentAssessment.assessmentData;
            // Read for every type, but used only by the height-based cases below.
            var height = _feetPositioningSelector.selectorValue;
            switch (assessmentData.type)
            {
                case AssessmentType.Stabilometry:
                    // ChosenValue is zero-based, so one is added: picking the first option of a
                    // choice passes 1.
                    var primaryChoice = _stabilometryPrimChoice.ChosenValue + 1;
                    var secondaryChoice = _stabilometrySecChoice.ChosenValue + 1;
                    var duration = _stabilometrySelector.selectorValue;
                    // The pose type is cast from the secondary value after the +1. For example,
                    // secondary index 1 becomes 2 before the cast.
                    _stabilometryPoseType = (StabilometryPoseType)secondaryChoice;
                    assessmentData.SetStabilometry(primaryChoice, secondaryChoice, duration);
                    break;
                case AssessmentType.LimitsOfStability:
                    var choice = _limitsChoices.ChosenValue + 1;
                    assessmentData.SetLimitsOfStability(choice, height);
                    break;
                case AssessmentType.Stepping:
                    assessmentData.SetStepping(_steppingSelector.selectorValue);
                    break;
                case AssessmentType.Symmetry:
                    assessmentData.SetSymmetry(height);
                    break;
                case AssessmentType.FiveTimesSitToStand:
                    assessmentData.SetFTSTS(height);
                    break;
            }
            // Types without a case, such as mCTSIB or ROMCOP, are returned without any setter
            // being called.
            return assessmentData;
        }
        
        private void ShowCorrectElements()
        {
            // This only switches on the controls for the type and switches none off, so the others
            // keep the active state the scene gives them.
            var currentAssessment = gameObject.transform.GetComponentInParent<AssessmentUI>().currentAssessment.assessmentData.type;
            _type = currentAssessment;
            switch (currentAssessment)
            {
                case AssessmentType.Stabilometry:
                    _stabilometry.SetActive(true);
                    break;
                case AssessmentType.LimitsOfStability:
                    _feetPositioning.SetActive(true);
                    _limitsChoices.gameObject.SetActive(true);
                    break;
                case AssessmentType.Symmetry:
                    _feetPositioning.SetActive(true);
                    break;
                case AssessmentType.Stepping:
                    _steppingSelector.gameObject.SetActive(true);
                    break;
                case AssessmentType.FiveTimesSitToStand:
                    _feetPositioning.SetActive(true);
                    break;
                // mCTSIB, ROMCOP and any other type show no extra controls.
                default:
                    break;
            }
        }

    }
}
