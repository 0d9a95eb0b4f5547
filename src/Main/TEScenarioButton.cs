using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Main
{
    /// <summary>
    /// Script for an individual scenario card displayed in the TEScenarioList selection menu.
    /// It handles the UI display (name, image) and the action of starting the scenario selection.
    /// </summary>
    public class TEScenarioButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI categoryText;
        [SerializeField] private RawImage gameImage;
        
        private TherapyScenarios scenario;
        // Reference to the parent list to delegate selection logic
        private TEScenarioList parentScript;

        /// <summary>
        /// Initializes the card's data and UI elements.
        /// </summary>
        public void SetValues(TherapyScenarios scenario, TEScenarioList parentScript)
        {
            // SetValues must run before ClickButton or SetClickable, since both read scenario, and
            // ClickButton also uses parentScript.
            this.scenario = scenario;
            // Sets the localized name for the scenario
            nameText.text = ScenarioInformation.GetLocalizedScenarioName(scenario);
            categoryText.text = GetLocalizedCategoryText(scenario);
            // Assigns the scenario-specific image/icon
            gameImage.texture = LocationPointer.scenarioInformation.GetScenarioIcon(scenario);
            this.parentScript = parentScript;
        }
        
        /// <summary>
        /// The function called by the card's UI button OnClick event to select this scenario.
        /// </summary>
        public void ClickButton()
        {
            // This is checked again so an unimplemented scenario never reaches the list, whatever
            // the button's interactable state.
            if (ScenarioInformation.IsImplemented(scenario))
            {
                parentScript.StartScenario(scenario);
            }
        }
        
        public void SetClickable(DeviceMode deviceMode)
        {
            var button = GetComponent<Button>();
            // Cards without a Button component are left untouched.
            if (button == null) return;

            // Rule 1: Can never click unimplemented scenarios.
            if (!ScenarioInformation.IsImplemented(scenario))
            {
                button.interactable = false;
                return;
            }

            // Rule 2: Specific rule for Coloring.
            bool shouldBeClickable;
            // Coloring is only playable in Tilt mode. In Force or None it is shown but disabled.
            if (scenario == TherapyScenarios.Coloring)
            {
                shouldBeClickable = deviceMode == DeviceMode.Tilt;
            }
            else
            {
                shouldBeClickable = true; // For all other implemented scenarios
            }

            button.interactable = shouldBeClickable;
        }

        /// <summary>
        /// Returns the localized category string for the specified scenario,
        /// falling back to the category key if the table or entry is missing.
        /// </summary>
        private string GetLocalizedCategoryText(TherapyScenarios scenario)
        {
            // Falls back to the raw key so the card still shows text. Problems are logged rather
            // than thrown.
            var loadedTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            var categoryKey = ScenarioInformation.GetCategoryKey(scenario);

            if (loadedTable != null)
            {
                var entry = loadedTable.GetEntry(categoryKey);
                if (entry != null)
                {
                    return entry.GetLocalizedString();
                }
                Debug.LogError($"Localization entry for category key '{categoryKey}' not found in MivanixLanguagesTable (TEScenarioButton).");
                return categoryKey;
            }

            Debug.LogError($"String table 'MivanixLanguagesTable' was null (TEScenarioButton).");
            return categoryKey;
        }
    }
}
