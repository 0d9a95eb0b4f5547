using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;

namespace Main
{
    /// <summary>
    /// One assessment card. SetData must run before the card is used.
    /// </summary>
    public class AssessmentButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI tName; // UI element to display the therapy program name
        [SerializeField] private TextMeshProUGUI tMode; // UI element to display the device mode
        [SerializeField] private Texture[] assessmentIcons; // Array of icons for therapy assessments
        [SerializeField] private RawImage mivanixModeIcon; // UI element to display the device mode icon
        [SerializeField] private List<LocalizedString> mivanixModeText; // text for mivanix mode

        private AssessmentType assessment; // The therapy assessment data

        public void SetData(AssessmentType assessment)
        {
            this.assessment = assessment;
            // Configure UI elements based on the therapy assessment.
            tName.text = Control.ScenarioInformation.GetLocalisedAssessmentName(assessment);
            // Always the first entry, whatever the assessment.
            tMode.text = mivanixModeText[0].GetLocalizedString(); // Set device mode
            // The index is the enum value minus one, so AssessmentType must start at 1 and
            // assessmentIcons must follow the enum order; a value of 0 would fall outside the
            // array.
            mivanixModeIcon.texture = assessmentIcons[((int)assessment) - 1]; // Assign device mode icon
            if(!CheckIfImplemented())
                GetComponent<Button>().interactable = false;
        }
        /// <summary>
        /// Every assessment currently returns true. Add a case returning false to show a card as
        /// disabled.
        /// </summary>
        private bool CheckIfImplemented()
        {
            switch (assessment)
            {
                default:
                    return true;
            }
        }

    }
}
