/*
 * Writes five Stabilometry result values into their text fields, each with one decimal place and a
 * localized unit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Main.Reporting
{
    public class StabilometryData : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _pathSway;
        [SerializeField]
        private TextMeshProUGUI _MLSway;
        [SerializeField]
        private TextMeshProUGUI _APSway;
        [SerializeField]
        private TextMeshProUGUI _elipseArea;
        [SerializeField]
        private TextMeshProUGUI _velocity;

        /// <summary>
        /// results must have at least five entries, in the same order as the Stabilometry result
        /// titles: path, ML sway, AP sway, ellipse area, velocity. Example: 3.456 shows as 3.5
        /// followed by the centimetre text.
        /// </summary>
        public void FillData(Assessments.StabilometryPayloadElement element)
        {
            var stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            string cmText = stringTable.GetEntry("Result_Value_Centimeters").GetLocalizedString();
            string cmSqText = stringTable.GetEntry("Result_Cm_Square").GetLocalizedString();
            string cmPerSecText = stringTable.GetEntry("Result_Cm_Per_Sec").GetLocalizedString();
            _pathSway.text = $"{element.results[0]:F1} {cmText}";
            _MLSway.text = $"{element.results[1]:F1} {cmText}";
            _APSway.text = $"{element.results[2]:F1} {cmText}";
            _elipseArea.text = $"{element.results[3]:F1} {cmSqText}";
            _velocity.text = $"{element.results[4]:F1} {cmPerSecText}";
        }
    }
}
