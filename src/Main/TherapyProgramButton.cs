using System.Collections.Generic;
using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Main
{
    /// <summary>
    /// Script for a single button representing a therapy plan, displaying its name, 
    /// Mivanix mode, and allowing navigation/selection.
    /// </summary>
    public class TherapyProgramButton : MonoBehaviour
    {
        // UI Components assigned via SerializeField for better access in the editor
        [SerializeField] private TextMeshProUGUI tName;
        /// <summary>
        /// mivanixModeText, mivanixModeIcon and the lists below are indexed by the DeviceMode integer
        /// value, so their order must match the enum.
        /// </summary>
        [SerializeField] private TextMeshProUGUI mivanixModeText;
        [SerializeField] private Image mivanixModeIcon;
        [SerializeField] private Sprite[] mivanixIcons;
        [SerializeField] private Button startTherapyProgramButton;
        
        [SerializeField] private List<UnityEngine.Localization.LocalizedString> mivanixModeLocalizedStrings;

        private TherapyProgram _therapyProgram;

        /// <summary>
        /// Populates the UI with data from the provided TherapyProgram.
        /// </summary>
        /// <param name="therapyProgram">The plan data to display.</param>
        public void SetData(TherapyProgram therapyProgram)
        {
            _therapyProgram = therapyProgram;
            
            // Set name
            tName.text = _therapyProgram.tName;

            // CASE 1: Plan has the Mivanix Mode saved
            if (System.Enum.TryParse(_therapyProgram.mivanixMode, out DeviceMode mode))
            {
                // Enum.TryParse also accepts numeric strings. The length checks below keep an
                // index past the lists from being used.
                int modeIndex = (int)mode;
                
                // Set Mivanix Mode text (using localized strings array)
                if (mivanixModeLocalizedStrings != null && mivanixModeLocalizedStrings.Count > modeIndex)
                {
                    mivanixModeText.text = mivanixModeLocalizedStrings[modeIndex].GetLocalizedString();
                }
                else
                {
                    // The fallback shows the enum name unlocalized.
                    mivanixModeText.text = mode.ToString();
                }

                // Set Mivanix Mode icon
                if (mivanixIcons != null && mivanixIcons.Length > modeIndex)
                {
                    mivanixModeIcon.sprite = mivanixIcons[modeIndex];
                    mivanixModeIcon.enabled = true;
                }
                else
                {
                    mivanixModeIcon.enabled = false;
                }
            }
            // CASE 2: Mode is missing or unrecognized
            else
            {
                // Retrieve an unknown mode message from the localization table
                var table = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
                // This assumes the table is loaded and has this entry. A null table or missing
                // entry throws here.
                mivanixModeText.text = table.GetEntry("Mivanix_Mode_Unknown").GetLocalizedString();
                mivanixModeIcon.enabled = false;
            }

            // Crucial: disable the start button if the program contains no scenarios
            startTherapyProgramButton.interactable = _therapyProgram.scenarios != null && _therapyProgram.scenarios.Count > 0;
        }

        /// <summary>
        /// Starts the actual therapy session based on this program's configuration.
        /// </summary>
        public void StartTrainingProgram()
        {
            // If parsing fails, mode is the default(DeviceMode) zero value, and that is what gets
            // applied to the device.
            System.Enum.TryParse(_therapyProgram.mivanixMode, out DeviceMode mode);
            LocationPointer.movement.deviceMode = mode;
            // Sets the correct return menu for multi-scenario plans
            LocationPointer.scenarioLoader.menuLoadedOnExit = MenusList.TherapyPrograms; 
            // The return menu is set before the loader receives the whole program.
            LocationPointer.scenarioLoader.SetGames(_therapyProgram);
        }
        
        /// <summary>
        /// Selects this program for editing and stores its data globally.
        /// </summary>
        public void SelectTherapyProgram()
        {
            LocationPointer.currentTherapyProgram = _therapyProgram;
        }
    }
}
