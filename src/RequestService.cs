using UnityEngine;

/// <summary>
/// Service request button: asks for confirmation if a prompt exists, flags the device, and shows
/// the request state on the button.
/// </summary>
public class RequestService : MonoBehaviour
{
    [SerializeField]
    GameObject popUP; // Optional: "Service request sent" message
    [SerializeField]
    GameObject confirmationPrompt; // Optional: Parent of your Yes/No prompt UI
    [SerializeField]
    UnityEngine.UI.Button requestButton; // Reference to the button itself
    [SerializeField]
    TMPro.TextMeshProUGUI buttonText; // If you have text on the button

    [SerializeField]
    UnityEngine.Localization.LocalizedString buttonRequestedServiceText;
    [SerializeField]
    UnityEngine.Localization.LocalizedString buttonNotRequestedText;
    [SerializeField]
    UnityEngine.Localization.LocalizedString serviceRequestPendingText; // For the prompt or a label
    [SerializeField]
    TMPro.TextMeshProUGUI confirmationPromptMessage; // Dynamic prompt text

    void Start()
    {
        // The button state comes from the cached DBManager.isServiceRequested flag. The prompt
        // starts hidden.
        CheckServiceStatus();
        if (confirmationPrompt != null) confirmationPrompt.SetActive(false); // Ensure prompt is hidden initially
    }

    void CheckServiceStatus()
    {
        if (Main.DBManager.isServiceRequested)
        {
            // Service already requested
            if (requestButton != null) requestButton.interactable = false;
            if (buttonText != null) buttonText.text = buttonRequestedServiceText.GetLocalizedString();
        }
        else
        {
            // Service not yet requested
            if (requestButton != null) requestButton.interactable = true;
            if (buttonText != null) buttonText.text = buttonNotRequestedText.GetLocalizedString();
        }
    }
    // Called by the main "Request Service" button
    public void OnClickRequestService()
    {
        // A request already made is never sent twice; both OnClickRequestService and
        // ProceedWithServiceRequest return early.
        if (Main.DBManager.isServiceRequested)
        {
            // Should not happen if button is correctly disabled, but as a safeguard:
            return;
        }

        if (confirmationPrompt != null)
        {
            if (confirmationPromptMessage != null)
            {
                confirmationPromptMessage.text = serviceRequestPendingText.GetLocalizedString();
            }
            confirmationPrompt.SetActive(true); // Show the "Are you sure?" prompt
        }
        else
        {
            // No confirmation prompt, proceed directly
            ProceedWithServiceRequest();
        }
    }

    // Called by the "Yes" button on your confirmation prompt
    public void ProceedWithServiceRequest()
    {
        if (Main.DBManager.isServiceRequested)
        {
            // Safeguard in case it somehow got requested while prompt was shown
            return;
        }

        if (confirmationPrompt != null) confirmationPrompt.SetActive(false); // Hide prompt

        // Visually indicate request is in progress & disable button
        if (requestButton != null) requestButton.interactable = false;
        // While the request is pending the button is disabled and shows "...". DeviceFlagged
        // restores the text through CheckServiceStatus.
        if (buttonText != null) buttonText.text = "...";

        float serialAsFloat = Control.LocationPointer.qTCommunication.serialNumber;
        string serialNum = serialAsFloat.ToString();

        // Call DBManager to update the device flag
        Control.LocationPointer.connectionTimeoutHandler.UpdateDeviceServiceFlag(
            DeviceFlagged, // Callback method
            serialNum,
            true,          // Set service_requested to true
            transform.parent.parent.parent, // original parent object
            () =>
            {
                // This callback destroys the grandparent object, which contains this component, so
                // nothing here runs after it.
                Destroy(transform.parent.parent.gameObject);
            }
            );
    }

    // Called by a "No" button on the prompt, or if prompt is dismissed
    public void CancelServiceRequest()
    {
        if (confirmationPrompt != null) confirmationPrompt.SetActive(false);
        // Restores the button text and state, in case they were changed before the user cancelled.
        CheckServiceStatus();
    }

    void DeviceFlagged(string result)
    {
        if (result == "0") // Success
        {
            if (popUP != null)
            {
                popUP.SetActive(true);
                StartCoroutine(HidePopUpAfterDelay(popUP, 3.0f));
            }
            // The flag is set before CheckServiceStatus, so on success the button is disabled and
            // shows the requested text.
            Main.DBManager.isServiceRequested = true; // Update local cache
            CheckServiceStatus(); // Refresh button state and text
        }
        else // Failure
        {
            Debug.LogError("Failed to flag device for service: " + result);
            // On failure the flag is cleared, so CheckServiceStatus makes the button usable again
            // for a retry.
            Main.DBManager.isServiceRequested = false; // Reset local cache on failure
            CheckServiceStatus(); // Update button to allow retry
        }
    }

    System.Collections.IEnumerator HidePopUpAfterDelay(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (obj != null) obj.SetActive(false);
    }
}
