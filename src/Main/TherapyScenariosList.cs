/*
 * Builds the grid of therapy scenario cards, four per column, from the implemented scenarios, then
 * sets the device mode to Force and applies each card's clickability. CallSearch rebuilds the grid
 * with only the scenarios whose localized name contains the search text. ScenarioSettingsPick,
 * called back by a card, opens the settings popup for the chosen scenario.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Main
{
    public class TherapyScenariosList : MonoBehaviour
    {
        [SerializeField] private GameObject therapyScenario, therapyScenarioColumn;
        [SerializeField] private GameObject verticalTsLayout;
        [SerializeField] private GameObject settingsPickerPopUp;
        [SerializeField] private TMP_InputField searchField;

        /// <summary>
        /// The counter is the index of the column being filled, -1 before the first.
        /// _scenarioButtonsList holds the cards currently shown and is replaced on every rebuild.
        /// </summary>
        private List<GameObject> _column;
        private List<TherapyScenarioButton> _scenarioButtonsList;
        private int _columnCounter = -1;

        void Start()
        {
            // Order matters: SetDeviceMode walks _scenarioButtonsList, which
            // GetTherapyScenarioList creates.
            GetTherapyScenarioList();
            SetDeviceMode();
        }

        private void GetTherapyScenarioList()
        {
            _column = new List<GameObject>();
            _columnCounter = -1;
            _scenarioButtonsList = new List<TherapyScenarioButton>();

            var implementedScenarios = Control.ScenarioInformation.GetImplementedScenarios();
            for (int i = 0; i < implementedScenarios.Count; i++)
            {
                // Every fourth scenario opens a new column; ten scenarios give columns of four,
                // four and two.
                if (i % 4 == 0)
                {
                    _columnCounter++;
                    _column.Add(Instantiate(therapyScenarioColumn, verticalTsLayout.transform));
                }
                TherapyScenarioButton newScenario = Instantiate(therapyScenario, _column[_columnCounter].transform)
                    .GetComponent<TherapyScenarioButton>();

                newScenario.SetValues(implementedScenarios[i], this);
                _scenarioButtonsList.Add(newScenario);
            }
        }
        private void SetDeviceMode()
        {
            // Start always sets the communication's device mode to Force, whatever it was before,
            // and then refreshes every card.
            Control.LocationPointer.qTCommunication.deviceMode = DeviceMode.Force;
            SetButtonsActive();
        }
        public void ScenarioSettingsPick(TherapyScenarios scenario, Control.ROMSessionResult lastSession)
        {
            GameObject popUp = Instantiate(settingsPickerPopUp, transform);
            // The popup prefab must have its GameSettingsPicker on the child at index 2;
            // lastSession may be null.
            popUp.transform.GetChild(2).GetComponent<GameSettingsPicker>().Initialize(scenario, lastSession);
        }

        // Funktion som enablar/disablar beroende på spelbarhet från olika MivanixLägen.
        public void SetButtonsActive()
        {
            // Only cards in the current list are updated, and the list is null until Start has
            // run.
            foreach (TherapyScenarioButton button in _scenarioButtonsList)
            {
                button.SetClickable(Control.LocationPointer.qTCommunication.deviceMode);
            }
        }
        /// <summary>
        /// Destroys the whole grid and rebuilds it; an empty search text matches every scenario.
        /// Each new card gets its clickability here, since SetButtonsActive only reached the
        /// earlier cards.
        /// </summary>
        public void CallSearch()
        {
            foreach (Transform child in verticalTsLayout.transform)
            {
                Destroy(child.gameObject);
            }
            _column = new List<GameObject>();
            _columnCounter = -1;
            int matchCount = 0;
            _scenarioButtonsList = new List<TherapyScenarioButton>();

            var implementedScenarios = Control.ScenarioInformation.GetImplementedScenarios();
            string searchText = searchField.text;

            for (int i = 0; i < implementedScenarios.Count; i++)
            {
                var currentScenario = implementedScenarios[i];
                string scenarioNameToSearch = Control.ScenarioInformation.GetLocalizedScenarioName(currentScenario);

                Debug.Log("Searching '" + searchText + "' in '" + scenarioNameToSearch + "'");

                if (scenarioNameToSearch.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Columns follow matchCount rather than i, so filtered-out scenarios leave no
                    // gaps: matches at positions 1, 5 and 9 share one column.
                    if (matchCount % 4 == 0)
                    {
                        _columnCounter++;
                        _column.Add(Instantiate(therapyScenarioColumn, verticalTsLayout.transform));
                    }
                    TherapyScenarioButton newScenario = Instantiate(therapyScenario, _column[_columnCounter].transform)
                        .GetComponent<TherapyScenarioButton>();

                    newScenario.SetValues(currentScenario, this);
                    newScenario.SetClickable(Control.LocationPointer.qTCommunication.deviceMode);
                    _scenarioButtonsList.Add(newScenario);
                    matchCount++;
                }
            }
        }
    }
}
