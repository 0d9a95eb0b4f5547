/*
 * Fills a patient summary panel. In offline mode every label gets a localized placeholder. In
 * online mode it checks the shared patient and its id, then shows the name and notes at once. It
 * then asks connectionTimeoutHandler for therapy sessions, and Parser fills total time, last
 * played and most played when the reply arrives. Every label is null-checked, so a panel may leave
 * any of them unassigned.
 */
using Control;
using UnityEngine;
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Main
{
    public class PatientInformation: MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameSurname;
        [SerializeField] private TextMeshProUGUI totalTime;
        [SerializeField] private TextMeshProUGUI lastPlayed;
        [SerializeField] private TextMeshProUGUI mostPlayed;
        [SerializeField] private TextMeshProUGUI notes;

        private StringTable _stringTable;

        void Start()
        {
            // Get the correct string table
            _stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            // The mode is read once at Start, so switching modes later does not refresh this
            // panel.
            if (DBManager.IsOfflineModeActive)
            {
                SetupForOfflineMode();
            }
            else
            {
                SetupForOnlineMode();
            }
        }

        private void SetupForOfflineMode()
        {
            if (nameSurname != null)
                nameSurname.text = _stringTable.GetEntry("Patient_Info_Offline_Name").GetLocalizedString();
            if (notes != null)
                notes.text = _stringTable.GetEntry("Patient_Info_Offline_Notes").GetLocalizedString();
            if (totalTime != null)
                totalTime.text = _stringTable.GetEntry("Patient_Info_Not_Available").GetLocalizedString();
            if (lastPlayed != null)
                lastPlayed.text = _stringTable.GetEntry("Patient_Info_Not_Available").GetLocalizedString();
            if (mostPlayed != null)
                mostPlayed.text = _stringTable.GetEntry("Patient_Info_Not_Available").GetLocalizedString();
            
            Debug.Log("PatientInformation: Offline mode active. Skipping online data fetch.");
        }
        
        private void SetupForOnlineMode()
        {
            if (LocationPointer.currentPatient == null)
            {
                Debug.LogError("PatientInformation: Online mode, but LocationPointer.currentPatient is null. Cannot display patient info.");
                if (nameSurname != null) nameSurname.text = _stringTable.GetEntry("Patient_Info_Empty_Name").GetLocalizedString();
                if (notes != null) notes.text = _stringTable.GetEntry("Patient_Info_Empty_Notes").GetLocalizedString();
                if (totalTime != null) totalTime.text = "-";
                if (lastPlayed != null) lastPlayed.text = "-";
                if (mostPlayed != null) mostPlayed.text = "-";
                return;
            }

            // Safety check: Ensure currentPatient.id is not null or empty before using it
            if (string.IsNullOrEmpty(LocationPointer.currentPatient.id))
            {
                // An id emptied by CurrentPatient.ClearPatient ends up here, so no session request
                // is sent for a cleared patient.
                Debug.LogError("PatientInformation: Online mode, current patient '" + (LocationPointer.currentPatient.nameSurname ?? "NAMELESS") + "' has a null or empty ID. Cannot fetch sessions.");
                 // The ?? fallback only replaces null; an empty name or notes string is shown as
                 // empty, not as the error text.
                 if (nameSurname != null) nameSurname.text = LocationPointer.currentPatient.nameSurname ?? _stringTable.GetEntry("Patient_Info_Error_Name").GetLocalizedString();
                if (notes != null) notes.text = LocationPointer.currentPatient.notes ?? _stringTable.GetEntry("Patient_Info_Error_Notes").GetLocalizedString();
                if (totalTime != null) totalTime.text = _stringTable.GetEntry("Patient_Info_Error").GetLocalizedString();
                if (lastPlayed != null) lastPlayed.text = _stringTable.GetEntry("Patient_Info_Error").GetLocalizedString();
                if (mostPlayed != null) mostPlayed.text = _stringTable.GetEntry("Patient_Info_Error").GetLocalizedString();
                return;
            }

            if (nameSurname != null)
                nameSurname.text = LocationPointer.currentPatient.nameSurname;
            
            if (notes != null)
                notes.text = LocationPointer.currentPatient.notes;
            
            // Both references are required before requesting sessions, and the request is passed
            // the transform three levels up the hierarchy.
            if (LocationPointer.connectionTimeoutHandler != null && LocationPointer.databaseConnection != null)
            {
                // Fetch therapy sessions
                LocationPointer.connectionTimeoutHandler.ListTherapySessions(this.Parser, LocationPointer.currentPatient.id, transform.parent.parent.parent);
            }
            else
            {
                Debug.LogError("PatientInformation: LocationPointer.databaseConnection is null. Cannot fetch therapy sessions.");
            }
        }

        /// <summary>
        /// Parses the results of a webRequest that gets the therapy sessions of the patient.
        /// </summary>
        /// <param name="webResult">the result of the webRequest</param>
        private void Parser(string webResult)
        {
            // The raw web reply is handed to TherapyAnalysisResults, which does all the parsing.
            TherapyAnalysisResults result = new TherapyAnalysisResults(webResult);
            
            // Zero or negative session counts show "0h 0min" and "not available" instead of
            // calling the per-session getters.
            if (result.sessionNumber <= 0) 
            {
                 Debug.Log("PatientInformation Parser: No therapy sessions found or empty result.");
                if (totalTime != null) totalTime.text = "0h 0min";
                if (lastPlayed != null) lastPlayed.text = _stringTable.GetEntry("Patient_Info_Not_Available").GetLocalizedString();
                if (mostPlayed != null) mostPlayed.text = _stringTable.GetEntry("Patient_Info_Not_Available").GetLocalizedString();
                return;
            }

            // DeviceMode.None is passed to each of the three getters below.
            if (lastPlayed != null)
                lastPlayed.text = StringFormatter.DateParser(result.GetLastSessionData(DeviceMode.None).GetDateTime());
            
            if (mostPlayed != null)
                mostPlayed.text = ScenarioInformation.GetLocalizedScenarioName(result.GetMostPlayedScenario(DeviceMode.None));
            
            if (totalTime != null)
                totalTime.text = result.GetTotalPlayTimeString(DeviceMode.None);
        }
    }
}
