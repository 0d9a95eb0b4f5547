using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace Assessments
{
    /// <summary>
    /// The information popup of the setup screen: how to do the assessment, and for Stabilometry
    /// how to stand in the chosen stance.
    /// </summary>
    public class AssessmentPopup : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        /// <summary>
        /// Indexed by AssessmentType minus one, as the assessment icons are.
        /// </summary>
        [SerializeField] private List<LocalizedString> _assessmentTexts;
        /// <summary>
        /// Indexed by StabilometryPoseType minus one.
        /// </summary>
        [SerializeField] private List<LocalizedString> _stabilometryPoseTexts;

        public void SetupText(AssessmentType type, StabilometryPoseType pose)
        {
            if (type == AssessmentType.Stabilometry)
            {
                _text.text = _stabilometryPoseTexts[(int)pose - 1].GetLocalizedString();
            }
            else
            {
                _text.text = _assessmentTexts[(int)type - 1].GetLocalizedString();
            }
        }

        public void ClosePopup()
        {
            Destroy(gameObject);
        }
    }
}
