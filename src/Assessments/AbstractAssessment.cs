/*
 * Base component for an assessment scene. On Awake it links itself to its serialized AssessmentUI,
 * creates the AssessmentElement for its configured type and offers the current patient's height to
 * that element. It then lets the subclass build its elements through InitializeAllElements.
 * Subclasses pass the collected data to the UI through ShowResults.
 */
using UnityEngine;

namespace Assessments
{
    /// <summary>
    /// Bridge for any assessment
    /// </summary>
    public abstract class AbstractAssessment : MonoBehaviour
    {
        [SerializeField] protected AssessmentType _type;
        [SerializeField] protected AssessmentUI _assessmentUI;

        [System.NonSerialized] public AssessmentElement assessmentData;
        [System.NonSerialized] public bool continueAssessmentOnSave;
        protected GameObject _positioningDisplay;
        protected bool _setupDone;

        protected abstract void InitializeAllElements();

        public abstract void SetupAssessment();

        private void Awake()
        {
            _assessmentUI.currentAssessment = this;
            assessmentData = new AssessmentElement(_type);

            if (Control.LocationPointer.currentPatient != null)
            {
                // The patient's height is a string, and only whole numbers strictly between 50 and
                // 250 are passed on, so "175" is used while "40", "250" or "abc" are ignored.
                if (int.TryParse(Control.LocationPointer.currentPatient.height, out int tryParse) && tryParse > 50 && tryParse < 250)
                {
                    assessmentData.SetHeight(tryParse);
                }
            }

            InitializeAllElements();

        }

        protected void ShowResults(bool enableSaving)
        {
            _assessmentUI.ShowResults(assessmentData, enableSaving);
        }

        public void ButtonExitAssessment()
        {
            _assessmentUI.SaveAndExitAssessment(_type);
        }

        public virtual void ContinueAssessment()
        {
            Debug.LogWarning("This shouldn't be called, as this assessment doesn't support continuing assessment.");
        }

        public string GetAssessmentID()
        {
            // The ID is the integer value of the type, written as text.
            return ((int)_type).ToString();
        }

        public AssessmentType GetAssessmentType()
        {
            return _type;
        }
    }

}
