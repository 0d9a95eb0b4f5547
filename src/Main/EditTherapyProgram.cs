using System;
using System.Collections.Generic;
using System.Linq;
using Control;
using Games;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Main
{
    /// <summary>
    /// This script manages the Therapy Program editing screen.
    /// It handles loading program data, managing UI elements for scenario settings,
    /// and saving all changes back to the database.
    /// This version is fully localized.
    /// </summary>
    public class EditTherapyProgram : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] private Image mivanixModeImage;

        [SerializeField] private GameObject popupMivanixMode;
        private GameObject popupMivanixModeInstance;

        [SerializeField] private TMP_InputField titleName;
        [SerializeField] private TextMeshProUGUI titleMode;

        [SerializeField] private GameObject verticalTeLayout;
        [SerializeField] private GameObject therapyScenarioPrefab;
        [SerializeField] private GameObject scrollEnding;
        [SerializeField] private GameObject scenarioPicker;

        [SerializeField] private Button startButton;
        [SerializeField] private Button saveButton;
        
        [Header("Toggles")]
        [SerializeField] private LeanToggle randomToggle;
        [SerializeField] private LeanToggle pauseToggle;
        
        [SerializeField] private AudioClip _clickSound;
        [SerializeField] private AudioClip _backSound;

        [Header("Mivanix Mode Assets")]
        [SerializeField] private Sprite[] mivanixIcons;
        [SerializeField] private List<LocalizedString> mivanixModeText;
        private GameObject scrollEndingInstance;
        private TherapyProgram activeTP;

        private TherapyAnalysisResults _patientSessionHistory;
        
        void Start()
        {
            // Returning here leaves scenarioCards empty, so Update keeps Save and Start disabled.
            if (LocationPointer.currentTherapyProgram == null)
            {
                Debug.LogError("EditTherapyProgram started with no currentTherapyProgram set in LocationPointer.");
                return;
            }
            this.activeTP = LocationPointer.currentTherapyProgram;
            // The history reply arrives asynchronously. Until it does, AddGame uses the defaults
            // in FindLastUsedSettings.
            FetchPatientSessionHistory();
            // InitialFill runs first, so mivanixMode already holds a DeviceMode name when
            // FillTherapyList parses it.
            InitialFill();
            FillTherapyList();
        }
        
        /// <summary>
        /// Runs every frame: Save and Start are enabled only while at least one scenario card
        /// exists.
        /// </summary>
        void Update()
        {
            // This check correctly enables/disables the buttons based on the state of the scenarioCards list
            bool hasScenarios = scenarioCards.Count > 0;
            if (saveButton != null) saveButton.interactable = hasScenarios;
            if (startButton != null) startButton.interactable = hasScenarios;
        }
        
        void FetchPatientSessionHistory()
        {
            // Check if the necessary objects are available to make the request.
            if (LocationPointer.currentPatient != null && !string.IsNullOrEmpty(LocationPointer.currentPatient.id))
            {
                LocationPointer.connectionTimeoutHandler.ListTherapySessions(OnSessionHistoryReceived, 
                    LocationPointer.currentPatient.id, transform.parent);
            }
        }

        private void OnSessionHistoryReceived(string sessions)
        {
            // A null reply leaves any earlier history in place.
            if (sessions != null)
            {
                _patientSessionHistory = new TherapyAnalysisResults(sessions);
            }
        }
        
        /// <summary>
        /// Gives Medium and 300 unless the history has a session for this scenario and mode; then
        /// it gives that session's difficulty and timeSet.
        /// </summary>
        private void FindLastUsedSettings(TherapyScenarios scenario, DeviceMode mode, out Difficulty difficulty, out int duration)
        {
            // Set default values in case no history is found
            difficulty = Difficulty.Medium;
            duration = 300;

            if (_patientSessionHistory == null || _patientSessionHistory.Count(DeviceMode.None) == 0)
            {
                return;
            }

            // Find the most recent session that matches the given scenario
            SessionResult lastSession = _patientSessionHistory.GetLastSessionData(scenario, mode);

            if (lastSession != null)
            {
                // If a match was found, override the default values
                difficulty = (Difficulty)lastSession.difficulty;
                duration = lastSession.timeSet;
            }
        }
        
        void InitialFill()
        {
            titleName.text = activeTP.tName;
            randomToggle.On = activeTP.random;
            pauseToggle.On = activeTP.pause;
            
            // Ensures the UI reflects the saved mode, defaulting to "Force" if invalid.
            if (!string.IsNullOrEmpty(activeTP.mivanixMode) && System.Enum.TryParse<DeviceMode>(activeTP.mivanixMode, out DeviceMode savedMode))
            {
                SelectMivanixMode(savedMode); // Use the single source of truth
            }
            else
            {
                Debug.LogWarning($"Therapy program has an invalid or empty mivanixMode ('{activeTP.mivanixMode}'). Defaulting to Force.");
                SelectMivanixMode(DeviceMode.Force);
            }
        }
        private List<GameObject> scenarioCards = new List<GameObject>();

        void FillTherapyList()
        {
            foreach(Transform child in verticalTeLayout.transform) { Destroy(child.gameObject); }
            scenarioCards.Clear();

            // Cards are built only when the stored mode parses.
            if (activeTP.scenarios != null && Enum.TryParse<DeviceMode>(activeTP.mivanixMode, out DeviceMode currentMode))
            {
                foreach (var gameElement in activeTP.scenarios)
                {
                    CreateScenarioCard(gameElement, currentMode);
                }
            }
            
            if (scrollEndingInstance != null) Destroy(scrollEndingInstance);
            // Created after all cards so it stays last; AddGame moves it back to the end after
            // each new card.
            scrollEndingInstance = Instantiate(scrollEnding, verticalTeLayout.transform);
        }

        private void CreateScenarioCard(GameElement gameElement, DeviceMode mode)
        {
            GameObject teCard = Instantiate(therapyScenarioPrefab, verticalTeLayout.transform);
            TPScenario teScenario = teCard.GetComponent<TPScenario>();
            if (teScenario != null)
            {
                teScenario.SetDeviceMode(mode);
                teScenario.Configure(gameElement);
                
                // This correctly hides the "replace" option for games that don't have steps
                teScenario.SetClickable(mode);

                // This correctly hides the pill visuals based on the mode
                teScenario.SetJointPill(mode);
            }
            // Every card in scenarioCards needs a TPScenario, because RemoveGame and
            // UpdateTherapyProgram read it without a null check.
            scenarioCards.Add(teCard);
        }

        /// <summary>
        /// Changes the mode of the current therapy program. This is the single, unified method for mode changes.
        /// It updates the program data and refreshes all visuals simultaneously without reloading the scenario list,
        /// preserving all user-entered data (timers, difficulties, title).
        /// </summary>
        /// <param name="mode">The target device mode (Force or Range).</param>
        public void SelectMivanixMode(DeviceMode mode)
        {
            // Stored as the enum name, which the TryParse calls elsewhere read back.
            activeTP.mivanixMode = mode.ToString();
            titleMode.text = GetMivanixModeName(mode);
            
            // The icon is picked by the enum's numeric value, so mivanixIcons must follow DeviceMode
            // order. If the array is too short, the icon stays as it is.
            int spriteIndex = (int)mode;
            if (mivanixIcons != null && mivanixIcons.Length > spriteIndex) 
            { 
                mivanixModeImage.sprite = mivanixIcons[spriteIndex]; 
            }

            // Iterate through the EXISTING list of scenario cards.
            foreach (var cardObject in scenarioCards)
            {
                TPScenario scenarioCard = cardObject.GetComponent<TPScenario>();
                if (scenarioCard != null)
                {
                    // Update the card's internal state to the new mode.
                    scenarioCard.SetDeviceMode(mode);
                    
                    // Disables the "replace" option for single-step games
                    // and enables it for multi-step games.
                    scenarioCard.SetClickable(mode);
                    scenarioCard.UpdatePillsLayout();
                }
            }
            
            // Clean up by closing the mode selection popup.
            if (popupMivanixModeInstance != null) 
            { 
                // Choosing a mode from the popup closes it here.
                Destroy(popupMivanixModeInstance); 
            }
        }
        
        public void AddGame(TherapyScenarios scenario)
        {
            if (!Enum.TryParse<DeviceMode>(activeTP.mivanixMode, out DeviceMode currentMode))
            {
                currentMode = DeviceMode.Force; // Fallback just in case
            }
            
            FindLastUsedSettings(scenario, currentMode, out Difficulty lastDifficulty, out int lastDuration);
            
            GameElement newGame = new GameElement { 
                scenario = scenario, 
                difficulty = lastDifficulty, 
                duration = lastDuration, 
                secondSetting = ScenarioInformation.GetCorrectSecondSetting(scenario) != SecondSettingType.None ? 0 : -1 
            };
            
            CreateScenarioCard(newGame, currentMode);
            
            // Ensure the '+' card is always at the end of the list.
            if (scrollEndingInstance != null) 
            {
                scrollEndingInstance.transform.SetAsLastSibling(); 
            }
        }

        public void DeviceModeButton()
        {
            popupMivanixModeInstance = Instantiate(popupMivanixMode, transform.parent);
            popupMivanixModeInstance.GetComponent<PopUpMivanixMode>().parentScript = this;
        }

        public void RemoveGame(int[] gameid)
        {
            // Only the first id of each array is compared, and only the first matching card is
            // removed; both arrays need at least one element.
            GameObject cardToRemove = scenarioCards.FirstOrDefault(c => c.GetComponent<TPScenario>().gameid[0] == gameid[0]);
            if (cardToRemove != null)
            {
                // Removed from the list at once, because Destroy takes effect only at the end of
                // the frame. Update and saving must not see this card.
                scenarioCards.Remove(cardToRemove);
                Destroy(cardToRemove);
            }
        }
        
        public void ButtonAddScenario()
        {
            // The picker is parented under this object's first child.
            TEScenarioList scenarioListInstance = Instantiate(scenarioPicker, transform.GetChild(0)).GetComponentInChildren<TEScenarioList>();
            if (scenarioListInstance != null && Enum.TryParse<DeviceMode>(activeTP.mivanixMode, out var mode))
            {
                scenarioListInstance.SetCurrentDeviceMode(mode);
            }
        }

        public void ButtonTpEdit()
        {
            UpdateTherapyProgram((result) => {
                // "0", or a reply containing "no changes made", counts as success; any other reply
                // stays on this screen and is logged.
                if (result == "0" || result.Contains("no changes made"))
                {
                    LocationPointer.menuController.ButtonPrevousMenu(false);
                }
                else
                {
                    Debug.LogError("Failed to save program: " + result);
                }
            });
        }

        public void ButtonTpStart()
        {
            UpdateTherapyProgram((result) => {
                if (result == "0" || result.Contains("no changes made"))
                {
                    // UpdateTherapyProgram set LocationPointer.currentTherapyProgram to this
                    // program before sending.
                    this.activeTP = LocationPointer.currentTherapyProgram;
                    
                    // If parsing fails, mode is the default DeviceMode value.
                    Enum.TryParse<DeviceMode>(activeTP.mivanixMode, out var mode);
                    LocationPointer.movement.deviceMode = mode;
                
                    // Makes the edit screen the one loaded when the scenarios are exited.
                    LocationPointer.scenarioLoader.menuLoadedOnExit = MenusList.TherapyEdit;
                    LocationPointer.scenarioLoader.SetGames(activeTP);
                }
                else
                {
                    Debug.LogError("Failed to save program before starting: " + result);
                }
            });
        }
        
        [SerializeField] private GameObject confirmDeleteTPPopUpPrefab; 
        
        public void ButtonTpDelete()
        {        
            if (confirmDeleteTPPopUpPrefab != null)
            {
                GameObject popupInstance = Instantiate(confirmDeleteTPPopUpPrefab, transform.parent);
                DeleteConfirmationPopup popupScript = popupInstance.GetComponent<DeleteConfirmationPopup>();
                popupScript.Initialize(ConfirmDeleteTherapyProgram);
            }
        }
        
        private void ConfirmDeleteTherapyProgram()
        {
            // Only "0" counts as a successful delete.
            LocationPointer.connectionTimeoutHandler.DeletePatientProgram(
                result => { if (result == "0") LocationPointer.menuController.ButtonPrevousMenu(false); else Debug.LogError("Failed to delete program: " + result); },
                activeTP.id, transform.parent);
        }


        void UpdateTherapyProgram(System.Action<string> resultHandlerCallback)
        {
            activeTP.tName = titleName.text;
            activeTP.random = randomToggle.On;
            activeTP.pause = pauseToggle.On;

            // Card order becomes scenario order. Each card's difficulty, time and second setting
            // overwrite the fields of its currentScenario.
            activeTP.scenarios = scenarioCards.Select(card =>
            {
                TPScenario scenario = card.GetComponent<TPScenario>();
                GameElement updatedGame = scenario.currentScenario;
                updatedGame.difficulty = scenario.difficulty;
                updatedGame.duration = scenario.time;
                updatedGame.secondSetting = scenario.secondSetting;
                return updatedGame;
            }).ToList();
            
            // Set before the request, so ButtonTpStart's callback reads the edited program.
            LocationPointer.currentTherapyProgram = activeTP;
            LocationPointer.connectionTimeoutHandler.UpdatePatientProgram(resultHandlerCallback, activeTP, transform.parent);
        }
        
        private string GetMivanixModeName(DeviceMode mode)
        {
            // Entries are indexed by the enum's numeric value, so mivanixModeText must follow
            // DeviceMode order.
            int index = (int)mode;

            // Check if the localization list is valid and the index exists
            if (mivanixModeText != null && mivanixModeText.Count > index)
            {
                // Return the localized string for the corresponding mode
                return mivanixModeText[index].GetLocalizedString();
            }

            // As a fallback, return the standard enum name if the translation is missing
            return mode.ToString();
        }
        
        public void PlayToggleSound(GameObject toggle)
        {        
            // Uses the toggle's state after the change: click sound when on, back sound when off.
            // This object needs an AudioSource.
            AudioClip clipToPlay = toggle.GetComponent<LeanToggle>().On ? _clickSound : _backSound;
            GetComponent<AudioSource>().PlayOneShot(clipToPlay, 1.0f);
        }
    }
}
