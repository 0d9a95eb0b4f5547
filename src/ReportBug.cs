/*
 * Collects a bug description from a pop-up and sends it, with the device serial number, through
 * the connection timeout handler. ButtonReportBugPopUp opens and resets the form before
 * ButtonReportBug submits it. The handler answers through BugReported: "0" closes the form and
 * shows a thank-you pop-up that hides itself after three seconds, and any other result shows a
 * localized error.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Localization;

public class ReportBug : MonoBehaviour
{
    [SerializeField]
    GameObject popUP;
    [SerializeField]
    TMPro.TMP_InputField bugDescriptionInputField;
    [SerializeField]
    GameObject thankYouPopUp;
    [SerializeField]
    TMPro.TextMeshProUGUI thankYouMessageText; // Optional: To customize thank you message
    [SerializeField]
    TMPro.TextMeshProUGUI errorMessageText; // To display errors (e.g., empty description)    
    [SerializeField]
    LocalizedString bugDescriptionPlaceholder;
    [SerializeField]
    LocalizedString thankYouMessage;
    [SerializeField]
    LocalizedString errorMessage;

    public void ButtonReportBugPopUp()
    {
        popUP.SetActive(true);
        bugDescriptionInputField.text = ""; // Clear previous input
        if (errorMessageText != null) errorMessageText.gameObject.SetActive(false);
        if (thankYouPopUp != null) thankYouPopUp.SetActive(false);
    }

    public void ButtonReportBug()
    {
        // Trimming makes input of only spaces count as empty, so it is not sent.
        string description = bugDescriptionInputField.text.Trim();

        if (string.IsNullOrEmpty(description))
        {
            if (errorMessageText != null)
            {
                // The placeholder's localized text is reused as the empty-input message.
                errorMessageText.text = bugDescriptionPlaceholder.GetLocalizedString();
                errorMessageText.gameObject.SetActive(true);
            }
            Debug.LogWarning("Bug description is empty. Not sending report.");
            return;
        }
        else
        {
            if (errorMessageText != null) errorMessageText.gameObject.SetActive(false);
        }

        // The serial number is held as a float and sent as its ToString text.
        float serialAsFloat = Control.LocationPointer.qTCommunication.serialNumber;
        string serialNum = serialAsFloat.ToString();
        // The outcome comes back through the BugReported callback rather than as a return value.
        Control.LocationPointer.connectionTimeoutHandler.CreateBugReport(BugReported, serialNum, description, transform.parent.parent.parent);
    }

    void BugReported(string result)
    {
        // Only "0" counts as success. The input is then cleared so the form starts empty next
        // time.
        if (result == "0")
        {
            popUP.SetActive(false);
            bugDescriptionInputField.text = "";
            // Show thank you pop-up
            if (thankYouPopUp != null)
            {
                if (thankYouMessageText != null)
                {
                    thankYouMessageText.text = thankYouMessage.GetLocalizedString();
                }
                thankYouPopUp.SetActive(true);
                StartCoroutine(HidePopUpAfterDelay(thankYouPopUp, 3.0f)); // Auto-hide after 3s
            }
        }
        else
        { 
            Debug.LogError("Failed to report bug: " + result);
            if (errorMessageText != null)
            {
                errorMessageText.text = errorMessage.GetLocalizedString();
                errorMessageText.gameObject.SetActive(true);
            }
        }
    }

    IEnumerator HidePopUpAfterDelay(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The null check covers the pop-up being destroyed during the wait.
        if (obj != null) obj.SetActive(false);
    }
}
