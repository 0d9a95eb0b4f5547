using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Control;

namespace Main
{
    /// <summary>
    /// Manages the selection menu (a grid/list) for adding games or scenarios 
    /// to a therapy plan.
    /// </summary>
    public class TEScenarioList : MonoBehaviour
    {
        [SerializeField] private GameObject therapyScenario; // Prefab for a single scenario card
        [SerializeField] private GameObject therapyScenarioColumn; // Prefab for a container/layout column
        [SerializeField] private GameObject verticalTsLayout; // Parent object for all columns
        [SerializeField] private TMP_InputField searchField; // Input field for filtering scenarios

        private List<GameObject> _column; // Holds references to the generated column objects
        /// <summary>
        /// Starts at -1 so the first increment points at column 0.
        /// </summary>
        private int _columnCounter = -1; // Tracks the current column index
        
        /// <summary>
        /// Holds the enum's zero value until SetCurrentDeviceMode is called. Cards take whatever
        /// mode is set when they are created.
        /// </summary>
        private DeviceMode currentDeviceMode;
        private List<TEScenarioButton> _scenarioButtonsList; // Tracks all scenario cards to update their state

        /// <summary>
        /// Called on the first frame update.
        /// </summary>
        private void Start()
        {
            // The full list is built once here, and CallSearch rebuilds it.
            GetTpList();
        }

        public void SetCurrentDeviceMode(DeviceMode mode)
        {
            currentDeviceMode = mode;
            // Before the list is built, only the stored mode changes. New cards read it when they
            // are created.
            if (_scenarioButtonsList != null && _scenarioButtonsList.Count > 0)
            {
                foreach (var scButton in _scenarioButtonsList)
                {
                    scButton.SetClickable(currentDeviceMode);
                }
            }
        }

        /// <summary>
        /// Populates the list with all implemented scenarios, arranging them into columns.
        /// </summary>
        private void GetTpList()
        {
            _column = new List<GameObject>();
            _columnCounter = -1;
            _scenarioButtonsList = new List<TEScenarioButton>();
            
            // Get all scenarios that are marked as implemented
            List<TherapyScenarios> implementedScenarios = ScenarioInformation.GetImplementedScenarios();
            
            for (int i = 0; i < implementedScenarios.Count; i++)
            {
                // Create a new column every 3 cards
                if (i % 3 == 0)
                {
                    // Three cards per column: seven scenarios give columns of 3, 3 and 1, with
                    // indices 0 to 2.
                    _columnCounter++;
                    _column.Add(Instantiate(therapyScenarioColumn, verticalTsLayout.transform));
                }

                // Instantiate the scenario card prefab and set its data
                var scenarioButton = Instantiate(therapyScenario, _column[_columnCounter].transform)
                    .GetComponent<TEScenarioButton>();
                
                scenarioButton.SetValues(implementedScenarios[i], this);
                // Clickability follows the current device mode from the moment the card is
                // created.
                scenarioButton.SetClickable(currentDeviceMode);
                _scenarioButtonsList.Add(scenarioButton);
            }
        }
        
        /// <summary>
        /// Called when a scenario is selected from the list.
        /// Adds the scenario to the parent EditTherapyProgram and closes the selection menu.
        /// </summary>
        public void StartScenario(TherapyScenarios scenario) 
        {
            // Access the parent script (on the underlying game object) and call its AddGame method
            gameObject.GetComponentInParent<EditTherapyProgram>().AddGame(scenario);
            // Close the scenario selection menu by destroying its parent object
            Destroy(transform.parent.gameObject);
        }

        /// <summary>
        /// Closes the scenario selection menu without selecting a game.
        /// </summary>
        public void ButtonCloseAdding()
        {
            // Destroys the parent, closing the whole selection menu.
            Destroy(transform.parent.gameObject);
        }

        /// <summary>
        /// Filters the scenario list based on the text entered into the search field.
        /// This method clears the current list and repopulates it with matching scenarios.
        /// </summary>
        public void CallSearch()
        {
            // Destroy is deferred, so old columns stay children until the end of the frame while
            // new ones are appended after them. The old card references are dropped by replacing
            // the list below.
            foreach (Transform child in verticalTsLayout.transform)
                Destroy(child.gameObject);

            _column = new List<GameObject>();
            _columnCounter = -1;

            // Counts only matching cards, so columns fill by result position, not by scenario
            // order.
            var childCounter = 0;
            _scenarioButtonsList = new List<TEScenarioButton>();

            var implementedScenarios = ScenarioInformation.GetImplementedScenarios();
            var searchText = searchField.text;
            foreach (var scenario in implementedScenarios)
            {
                // Case-insensitive substring match against the localized name, so results depend
                // on the current language.
                if (!(ScenarioInformation.GetLocalizedScenarioName(scenario).IndexOf(searchText,System.StringComparison.OrdinalIgnoreCase) >= 0)) continue;
                // Re-arrange into columns
                if (childCounter % 3 == 0)
                {
                    _columnCounter++;
                    _column.Add(Instantiate(therapyScenarioColumn, verticalTsLayout.transform));
                }

                var scenarioButton = Instantiate(therapyScenario, _column[_columnCounter].transform)
                    .GetComponent<TEScenarioButton>();
                scenarioButton.SetValues(scenario, this);
                scenarioButton.SetClickable(currentDeviceMode);
                _scenarioButtonsList.Add(scenarioButton);

                childCounter++;
            }
        }
    }
}
