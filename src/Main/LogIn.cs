/*
 * Handles clinician sign-in. CallLogin checks that both fields are filled, then sends the
 * credentials through connectionTimeoutHandler.AuthenticateClinician. The reply arrives in
 * ResultHandler, where a null message means success. On success it requests the institution data,
 * moves to the patient list and spawns the clinician overview. VerifyInput enables the submit
 * button by field length, and the Return key triggers a click.
 */
using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Main
{
    public class LogIn : MonoBehaviour
    {
        public TMP_InputField usernameField;
        public TMP_InputField passwordField;
        public Button submitButton;
        public TextMeshProUGUI feedback;
        public GameObject clinicianOverview;

        public LocalizedString fillAllFields;
        public LocalizedString invalidCredentials;
        public LocalizedString serverConnectionError;

        public void CallLogin()
        {
            // Only emptiness is checked here; the length rules live in VerifyInput.
            if (usernameField.text == "" || passwordField.text == "")
            {
                feedback.text = fillAllFields.GetLocalizedString();
                return;
            }

            Clinician clinician = new Clinician();
            clinician.username = usernameField.text;
            clinician.password = passwordField.text;

            LocationPointer.connectionTimeoutHandler.AuthenticateClinician(ResultHandler, clinician, transform.parent);
        }

        private void ResultHandler(string errorMessage)
        {
            // Known server messages are matched by substring and turned into localized feedback;
            // any other text shows a generic connection error and is logged.
            if (errorMessage != null)
            {
                if (errorMessage.Contains("Invalid username or password"))
                {
                    feedback.text = invalidCredentials.GetLocalizedString();
                    return;
                }
                if (errorMessage.Contains("Username and password are required"))
                {
                    feedback.text = fillAllFields.GetLocalizedString();
                    return;
                }
                feedback.text = serverConnectionError.GetLocalizedString();
                Debug.LogError("Unhandled PHP Error: " + errorMessage);
                return;
            }

            // The institution request is started but not awaited: navigation and the overview
            // spawn happen at once, and InstitutionResultHandler only logs a warning if the data
            // comes back null.
            LocationPointer.connectionTimeoutHandler.GetInstitutionInformation(InstitutionResultHandler, DBManager.institutionID, transform.parent);
            LocationPointer.menuController.ButtonNextMenu(MenusList.Patients);
            Instantiate(clinicianOverview, transform.parent);
        }

        private void InstitutionResultHandler(Institution institution)
        {
            if (institution == null)
            {
                Debug.LogWarning("Something went wrong getting institution data.");
            }
        }

        public void VerifyInput()
        {
            // For example, a 5-character username with an 8-character password enables the button;
            // a 4-character username disables it.
            submitButton.interactable = (usernameField.text.Length >= 5 && passwordField.text.Length >= 8);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                // Invoking onClick calls its listeners directly, whether or not the button is
                // currently interactable.
                submitButton.onClick.Invoke();
            }
        }
    }
}
