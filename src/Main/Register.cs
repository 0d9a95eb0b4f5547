/*
 * Registers a new clinician account from the form, under the institution stored in DBManager.
 * CallRegister checks the four text fields, shows the loading indicator, opens an external loading
 * context on the connection handler and sends a Clinician built from the form. EndLoading closes
 * that context again, either on its own as the last callback or through ResultHandler.
 * ResultHandler turns the server's reply text into a localized feedback message or, on success,
 * returns to the previous menu.
 */
using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Main
{
    public class Register : MonoBehaviour
    {
        public TMP_InputField nameField;
        public TMP_InputField surnameField;
        public TMP_Dropdown titleDropdown;
        public TMP_InputField usernameField;
        public TMP_InputField passwordField;
        public TMP_InputField institutionField;
        public Button submitButton;
        public TextMeshProUGUI feedback;
        public LocalizedString fillAllFields;
        public LocalizedString userAlreadyExists;
        public LocalizedString serverRegistrationError;
        public GameObject loadingIndicator;

        void Start()
        {
            // The field is prefilled, but whatever it holds at submit time is what goes into the
            // Clinician.
            institutionField.text = DBManager.institutionName;
        }

        public void CallRegister()
        {
            // Check for non-empty fields
            if (nameField.text == "" || surnameField.text == "" || usernameField.text == "" || passwordField.text == "")
            {
                feedback.text = fillAllFields.GetLocalizedString();
                return;
            }
            
            if (loadingIndicator != null)
            {
                loadingIndicator.SetActive(true);
                loadingIndicator.GetComponent<LoadingTextController>().BeginSequence(true);
            }
            // Must be balanced by EndExternalLoadingContext in EndLoading.
            LocationPointer.connectionTimeoutHandler.BeginExternalLoadingContext();

            // The title is the text of the currently selected dropdown option.
            Clinician clinician = new Clinician("-1", nameField.text, surnameField.text,
                titleDropdown.options[(titleDropdown.value)].text,
                institutionField.text, usernameField.text, passwordField.text);

            LocationPointer.connectionTimeoutHandler.CreateClinician(clinician, DBManager.institutionID, this.transform.parent, ResultHandler, EndLoading);
        }

        private void ResultHandler(string result)
        {
            EndLoading();

            // A null or empty reply counts as success, the same as "0".
            if (string.IsNullOrEmpty(result) || result == "0")
            {
                Debug.Log("User created successfully!");
                LocationPointer.menuController.ButtonPrevousMenu(false);
            }
            else if (result.Contains("User already exists!"))
            {
                feedback.text = userAlreadyExists.GetLocalizedString();
            }
            else if (result.Contains("Username, password, and institution ID are required"))
            {
                feedback.text = fillAllFields.GetLocalizedString();
            }
            else
            {
                feedback.text = serverRegistrationError.GetLocalizedString(); // Keep generic for unexpected server issues
                Debug.LogError("Unhandled PHP Registration Error: " + result);
            }
        }

        private void EndLoading()
        {
            if (loadingIndicator != null)
            {
                loadingIndicator.SetActive(false);
            }
            LocationPointer.connectionTimeoutHandler.EndExternalLoadingContext();
        }
        
        // Enter key functionality
        private void Update()
        {
            // Return runs the same listeners as a click on the submit button, whichever input
            // field has focus.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                submitButton.onClick.Invoke();
            }
        }
    }
}
