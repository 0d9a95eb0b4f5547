/*
 * Writes five summary values from one limits-of-stability result into their labels, each with one
 * decimal. Reaction time and movement velocity get units read from a localization string table;
 * the three excursion and direction values are shown as percentages.
 */
using Assessments;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace Main.Reporting
{
    public class LimitsOfStabilityData : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _avgReactionTime;
        [SerializeField] private TextMeshProUGUI _avgMovementVelocity;
        [SerializeField] private TextMeshProUGUI _avgEndpointExcursion;
        [SerializeField] private TextMeshProUGUI _avgMaximumEndpointExcursion;
        [SerializeField] private TextMeshProUGUI _avgDirectionControl;

        public void FillData(LoSPayloadElement element)
        {
            // The table is looked up synchronously on every call, so the labels reflect whatever
            // locale is active at that moment.
            UnityEngine.Localization.Tables.StringTable stringTable = LocalizationSettings.StringDatabase
                .GetTable("MivanixLanguagesTable");
            string secondUnit = stringTable.GetEntry("Result_Value_Seconds").GetLocalizedString();

            string degreesPerSecondUnit = stringTable.GetEntry("Result_Deg_Per_Sec").GetLocalizedString();

            // Results must hold at least five entries; fewer throws an index exception. For
            // example, 1.26 renders as "1.3" followed by the seconds unit.
            _avgReactionTime.text = $"{element.results[0]:F1} {secondUnit}";
            _avgMovementVelocity.text = $"{element.results[1]:F1} {degreesPerSecondUnit}";
            _avgEndpointExcursion.text = $"{element.results[2]:F1}%";
            _avgMaximumEndpointExcursion.text = $"{element.results[3]:F1}%";
            _avgDirectionControl.text = $"{element.results[4]:F1}%";
        }
    }
}
