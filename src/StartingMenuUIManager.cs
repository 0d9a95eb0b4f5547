using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Main;
using Control;
using System.Runtime.ConstrainedExecution;
using UnityEngine.Localization.Tables;


/// <summary>
/// Manages the UI and logic for the starting menu, primarily focusing on
/// application status checks (license and version) and navigation.
/// </summary>
public class StartingMenuUIManager : MonoBehaviour
{
    /// <summary>
    /// Login and register stay disabled until HandleStatusCheckComplete runs; Start turns all three
    /// buttons off first.
    /// </summary>
    [Header("UI References")]
    [Tooltip("Button for logging in.")]
    public Button loginButton;
    [Tooltip("Button for registering.")]
    public Button registerButton;
    [Tooltip("Button to enter offline mode. Name should be 'Offline Button'.")]
    public Button offlineModeButton;

    [Header("Optional UI Feedback")]
    [Tooltip("(Optional) Text element to show status messages.")]
    public Text statusText;



    StringTable stringTable;
    void Start()
    {
        // Every status message below is looked up by key in this table, so the keys must exist in
        // it.
        stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
        SetButtonInteractable(loginButton, false);
        SetButtonInteractable(registerButton, false);
        SetButtonInteractable(offlineModeButton, false);
        
        if(statusText != null) statusText.text = stringTable.GetEntry("Start_Menu_Status_Check").GetLocalizedString();

        // Trigger the license and version check.
        if (LocationPointer.licenseController != null)
        {
            // HandleStatusCheckComplete receives the licence and version results; the button
            // states are decided only there.
            LocationPointer.licenseController.StartLicenseAndVersionCheck(HandleStatusCheckComplete);
        }
        else
        {
            // Without a licence controller the UI still reaches a final state, because failure
            // values are passed in directly.
            Debug.LogError("StartingMenuUIManager: LicenseController not found in LocationPointer! Cannot check license.");
            // Call HandleStatusCheckComplete with default error states to update UI appropriately
            HandleStatusCheckComplete(Main.DBManager.AppLicenseStatus.Error_LicenseCheckFailed, Main.DBManager.AppVersionStatus.Error_VersionCheckFailed);
        }

        if (loginButton != null)
        {
            
            loginButton.onClick.AddListener(SetOnlineMode);
        }

        if (offlineModeButton != null)
        {
            // RemoveAllListeners removes only listeners added from code, so calling Start again
            // through RecheckStatus leaves one offline handler, not two.
            offlineModeButton.onClick.RemoveAllListeners(); // Clear any listeners set in Inspector
            offlineModeButton.onClick.AddListener(OnOfflineModeButtonClicked);
        }
        else
        {
            Debug.LogError("StartingMenuUIManager: 'Offline Button' not assigned in the inspector!");
        }
        
    }

    /// <summary>
    /// Login marks the session as online; the offline button sets the same flag to true.
    /// </summary>
    private void SetOnlineMode()
    {
        DBManager.IsOfflineModeActive = false;
    }
    /// <summary>
    /// Handles the completion of the license and version check.
    /// Updates UI based on the status results.
    /// </summary>
    void HandleStatusCheckComplete(Main.DBManager.AppLicenseStatus licenseStatus, Main.DBManager.AppVersionStatus versionStatus)
    {
        // Going online needs both internet and a Valid or Valid_NearingExpiry licence. The version
        // status is not used in this decision.
        bool internetAvailable = DBManager.HasInternetConnection;

        // Determine if online features should be enabled
        bool onlineAllowed = internetAvailable &&
                             (licenseStatus == DBManager.AppLicenseStatus.Valid ||
                              licenseStatus == DBManager.AppLicenseStatus.Valid_NearingExpiry);

        if (onlineAllowed)
        {
            SetButtonInteractable(loginButton, true);
            SetButtonInteractable(registerButton, true);
            SetButtonInteractable(offlineModeButton, true); // Offline mode should always be available

            if (statusText != null)
            {
                statusText.text = stringTable.GetEntry("Start_Menu_Status_Online_Available").GetLocalizedString();
            }
        }
        else
        {
            // Online features should be restricted
            SetButtonInteractable(loginButton, false);
            SetButtonInteractable(registerButton, false);
            // Every outcome, including a failed check, leaves the offline button usable, so there
            // is always a way into the app.
            SetButtonInteractable(offlineModeButton, true); // CRITICAL: Offline mode should always be available

            if (statusText != null)
            {
                // Messages are checked in priority order: no internet wins over an expired
                // licence, and an expired licence wins over a failed check.
                if (!internetAvailable)
                {
                    statusText.text = stringTable.GetEntry("Start_Menu_Status_No_Internet").GetLocalizedString();
                }
                else if (licenseStatus == DBManager.AppLicenseStatus.Invalid_Expired || licenseStatus == DBManager.AppLicenseStatus.Invalid_FullyExpired)
                {
                    statusText.text = stringTable.GetEntry("Start_Menu_Status_Expired").GetLocalizedString();
                }
                else if (licenseStatus == DBManager.AppLicenseStatus.Error_LicenseCheckFailed)
                {
                    statusText.text = stringTable.GetEntry("Start_Menu_Status_Licence_Check_Failed").GetLocalizedString();
                }
                else // Generic fallback for all other license states
                {
                    statusText.text = stringTable.GetEntry("Start_Menu_Status_General_Fallback").GetLocalizedString();
                }
            }
            Debug.LogWarning($"Application cannot go online. Internet: {internetAvailable}, License Status: {licenseStatus}. Offline mode is the primary option.");
        }
        // Note: OnOfflineModeButtonClicked is triggered by user interaction,
        // not directly by this status check. The button is just enabled/disabled.
    }

    /// <summary>
    /// Called when the Offline Button is clicked by the user.
    /// This now navigates to the main menu as our canonical "offline mode" state.
    /// </summary>
    void OnOfflineModeButtonClicked()
    {
        Debug.Log("Offline Mode button clicked by user.");
        // The flag is set and the patient cleared before navigating, so the main menu opens with
        // no patient and offline mode already active.
        DBManager.IsOfflineModeActive = true; // Set the static property to indicate offline mode is active
        // Reset Patient
        LocationPointer.currentPatient.ClearPatient();
        // Navigate to the main application screen
        if (LocationPointer.menuController != null) LocationPointer.menuController.ButtonNextMenu(MenusList.Main);
        else Debug.LogError("MenuController not found in LocationPointer!");
    }

    /// <summary>
    /// Helper to set a button's interactable state.
    /// </summary>
    void SetButtonInteractable(Button button, bool interactable)
    {
        if (button != null)
        {
            button.interactable = interactable;
        }
    }

    // This method could be called by other scripts (e.g., after successful login)
    // to force a re-evaluation if needed, though Start() usually handles it.
    public void RecheckStatus()
    {
        // Start disables the buttons again and repeats the whole check, so the UI is locked until
        // the new result arrives.
        Debug.Log("StartingMenuUIManager: Rechecking status...");
        Start(); // Simplest way to re-trigger the check and UI update.
    }
}
