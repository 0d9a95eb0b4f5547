/*
 * Fills one report tile from either a therapy or an assessment analysis element. When pressed, the
 * tile hands that element to the matching report screen held in LocationPointer. Each SetData
 * overload shows the localized name, its first letter and the last session date formatted by
 * StringFormatter.
 */
using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Main
{
    public class ReportButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _reportName;
        [SerializeField] private TextMeshProUGUI _lastEntry;
        [SerializeField] private TextMeshProUGUI _anagram;

        private AssessmentAnalysisElement _currentReportsAssessment;
        private TherapyAnalysisElement _therapyAnalysisData;

        public void SetData(TherapyAnalysisElement data)
        {
            _therapyAnalysisData = data;
            _reportName.text = ScenarioInformation.GetLocalizedScenarioName(data.scenario);
            // Substring(0,1) needs a name of at least one character.
            _anagram.text = _reportName.text.Substring(0,1);
            LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            var date = data.GetLastDateTime(DeviceMode.None);
            // If the parser returns null, the label is left empty rather than null.
            _lastEntry.text = StringFormatter.DateParser(date) ?? "";
        }
        
        public void SetData(AssessmentAnalysisElement data)
        {
            _currentReportsAssessment = data;
            _reportName.text = ScenarioInformation.GetLocalisedAssessmentName(data.type);
            _anagram.text = _reportName.text.Substring(0,1);
            LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            var date = data.GetLastDateTime();
            _lastEntry.text = StringFormatter.DateParser(date) ?? "";
        }

        public void SelectReport()
        {
            // A tile whose therapy element was never set is treated as an assessment tile.
            if(_therapyAnalysisData == null)
                LocationPointer.currentAssessmentReport.SelectReport(_currentReportsAssessment);
            else
                LocationPointer.currentTherapyReport.SelectReport(_therapyAnalysisData);
        }
    }
}
