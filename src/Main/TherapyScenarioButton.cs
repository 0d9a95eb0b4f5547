/*
 * A therapy scenario card. SetValues fills in the localized name, category and icon, and stores
 * the list that created the card. A click on an interactable card asks the connection handler for
 * the patient's last ROM session for this scenario and device mode. The callback
 * UseLastSessionData updates the movement's last ROM values from that session and then asks the
 * list to open the settings popup.
 */
using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Main
{
    public class TherapyScenarioButton : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI categoryText;
        [SerializeField] private RawImage gameImage;
        private TherapyScenarios scenario;
        private TherapyScenariosList parentScript;

        /// <summary>
        /// Must run before any click, since UseLastSessionData calls back into parentScript.
        /// </summary>
        public void SetValues(TherapyScenarios scenario, TherapyScenariosList parentScript)
        {
            this.scenario = scenario;
            nameText.text = ScenarioInformation.GetLocalizedScenarioName(scenario);
            categoryText.text = GetLocalizedCategoryText(scenario);
            gameImage.texture = LocationPointer.scenarioInformation.GetScenarioIcon(scenario);
            this.parentScript = parentScript;
        }

        public void ClickButton()
        {
            if (GetComponent<Button>() != null && GetComponent<Button>().interactable)
            {
                GetLastSession();
            }
            else
            {
                Debug.Log($"Button for {scenario} clicked but it's not interactable or considered valid for current mode.");
            }
        }
        /// <summary>
        /// Offline, only offline scenarios are clickable; online, only implemented ones. The
        /// deviceMode argument does not enter the decision.
        /// </summary>
        public void SetClickable(DeviceMode deviceMode)
        {
            Button button = GetComponent<Button>();
            if (button == null) return;

            bool shouldBeInteractable;

            if(DBManager.IsOfflineModeActive)
            {
                if(ScenarioInformation.IsOfflineScenario(scenario))
                {
                    shouldBeInteractable = true;
                }
                else
                {
                    shouldBeInteractable = false;
                }
            }
            else
            {
                shouldBeInteractable = ScenarioInformation.IsImplemented(scenario);
            }
            button.interactable = shouldBeInteractable;
        }

        /// <summary>
        /// Falls back to the raw category key when the table or the entry is missing, so the card
        /// still shows some text.
        /// </summary>
        private string GetLocalizedCategoryText(TherapyScenarios scenario)
        {
            var stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            string categoryKey = ScenarioInformation.GetCategoryKey(scenario);

            if (stringTable != null)
            {
                var entry = stringTable.GetEntry(categoryKey);
                if (entry != null)
                {
                    return entry.GetLocalizedString();
                }
                else
                {
                    Debug.LogError($"Localization entry for category key '{categoryKey}' not found in MivanixLanguagesTable.");
                    return categoryKey;
                }
            }
            else
            {
                Debug.LogError("String table 'MivanixLanguagesTable' was null when trying to localize category name.");
                return categoryKey;
            }
        }
        /// <summary>
        /// Without a patient no request is made and the popup opens with no previous session. The
        /// transform seven levels up is passed to the handler, so the card must sit at least that
        /// deep in the hierarchy.
        /// </summary>
        private void GetLastSession()
        {
            if (LocationPointer.currentPatient != null && !string.IsNullOrEmpty(LocationPointer.currentPatient.id))
            {
                string currentPatientId = LocationPointer.currentPatient.id;
                DeviceMode currentDeviceMode = LocationPointer.movement.deviceMode;

                LocationPointer.connectionTimeoutHandler.GetLastTherapySessionForROM(
                    UseLastSessionData,
                    currentPatientId,
                    this.scenario,
                    currentDeviceMode,
                    transform.parent.parent.parent.parent.parent.parent.parent
                );
            }
            else
            {
                UseLastSessionData(null);
            }
        }
        /// <summary>
        /// A null session leaves the stored ROM values as they were, and the popup opens either
        /// way. The session's mode is stored as an int and cast back to DeviceMode.
        /// </summary>
        private void UseLastSessionData(ROMSessionResult lastSession)
        {
            if (lastSession != null)
            {
                LocationPointer.movement.UpdateLastROMValues(lastSession.romX, lastSession.romY, (DeviceMode)lastSession.mivanixMode);
            }

            parentScript.ScenarioSettingsPick(scenario, lastSession);
        }
    }
}
