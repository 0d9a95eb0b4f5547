using Control;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Main
{
    /// <summary>
    /// Script attached to the "New Plan" button to handle the process of 
    /// creating a new therapy plan entry on the server and navigating to the edit screen.
    /// </summary>
    public class NewTherapyProgram : MonoBehaviour
    {
        /// <summary>
        /// The main method, called by the UI Button's OnClick event, to initiate the creation process.
        /// </summary>
        public void CallAddTp()
        {
            // 1. Validation Check: Ensure a patient is selected before attempting to save data to the server.
            if (LocationPointer.currentPatient == null || string.IsNullOrEmpty(LocationPointer.currentPatient.id))
            {
                // No server request is made without a selected patient.
                Debug.LogError("No patient selected. Cannot create a new therapy program.");
                return;
            }

            // Capture the patient ID for the server request
            var patientID = LocationPointer.currentPatient.id;
            Debug.Log($"Attempting to create program for patient_id: {patientID}");

            // 2. Determine the default title from the localized strings table
            var table = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            // Retrieves a localized default title, e.g., "New Plan" based on the user's language
            var newTpTitle = table.GetEntry("New_Program_Title").GetLocalizedString();
            
            // Initialize a new TherapyProgram object locally
            TherapyProgram newProgram = new TherapyProgram { tName = newTpTitle };

            // 3. Send the creation request through the connection timeout handler
            LocationPointer.connectionTimeoutHandler.CreatePatientProgram((result) =>
            {
                // --- CASE A: SUCCESS PATH ---
                // The server returned a valid, positive program ID.
                if (int.TryParse(result, out var tpID) && tpID > 0)
                {
                    // This is reached only when the response parses as an integer above zero.
                    // Non-numeric, zero or negative responses fall to the else branch. The program
                    // becomes current only here, after the server assigns its ID.
                    Debug.Log($"New therapy program created with ID: {tpID}");
                    
                    // Assign the new ID back to the local program object
                    newProgram.id = tpID.ToString();
                    
                    // Store the complete, server-validated TherapyProgram object globally
                    LocationPointer.currentTherapyProgram = newProgram;

                    // Navigate the user to the TherapyEdit screen to add scenarios
                    if (LocationPointer.menuController != null)
                    {
                        LocationPointer.menuController.ButtonNextMenu(MenusList.TherapyEdit);
                    }
                    else
                    {
                        Debug.LogError("MenuController not found in LocationPointer! Cannot navigate to edit screen.");
                    }
                }
                // --- CASE B: SERVER/CREATION ERROR PATH ---
                // The server returned an error (e.g., 0 or null) or the response was invalid.
                else
                {
                    // On failure, nothing is stored globally and the screen stays where it is.
                    Debug.LogError($"Failed to create new therapy program. Server response: {result}");
                }
            }, patientID, newProgram,transform.parent.parent.parent);
        }
    }
}
