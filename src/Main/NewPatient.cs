/*
 * Creates a patient from a form. CallAddPatient checks the required fields and the height range,
 * then locks the add button and shows a progress message. It then sends the new Patient with the
 * institution id through connectionTimeoutHandler.CreatePatient. HandleResult unlocks the button
 * on every reply and, on "0", returns to the patient list.
 */
using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Main
{
    public class NewPatient: MonoBehaviour
    {
        public TMP_InputField nameField;
        public TMP_InputField surnameField;
        public DateDropdown dateField;
        public TMP_Dropdown genderDropdown;
        public TMP_InputField heightField;
        public TMP_Dropdown injuryDropdown;
        public TMP_InputField notesField;

        public Button addPatientButton;

        [SerializeField] private TextMeshProUGUI feedback;
        [SerializeField] private LocalizedString fillFieldsError;
        [SerializeField] private LocalizedString heightError;
        [SerializeField] private LocalizedString createPatientText;

        public void CallAddPatient()
        {
            if(string.IsNullOrEmpty(nameField.text) || string.IsNullOrEmpty(surnameField.text) || string.IsNullOrEmpty(heightField.text))
            {
                feedback.text = fillFieldsError.GetLocalizedString();
                return;
            }
            int heightConv;
            // Text that fails to parse leaves heightConv at 0, which the range check below
            // rejects.
            int.TryParse(heightField.text, out heightConv);
            if (heightConv < 50 || heightConv > 250)
            {
                feedback.text = heightError.GetLocalizedString();
                return;
            }
            // The button stays disabled until HandleResult runs, so repeated clicks cannot send
            // duplicate create requests while one is pending.
            addPatientButton.interactable = false;
            feedback.text = createPatientText.GetLocalizedString();
            // The birth date is sent as "yyyy-MM-dd", the same form CurrentPatient and
            // PatientButton split on dashes.
            Patient newPatient = new Patient("-1", nameField.text, surnameField.text, dateField.GetSelectedDateTime().ToString("yyyy-MM-dd"), genderDropdown.GetComponent<LocalizeDropdown>().DefaultLocaleOfSelected(), heightField.text, injuryDropdown.GetComponent<LocalizeDropdown>().DefaultLocaleOfSelected(), notesField.text);
            LocationPointer.connectionTimeoutHandler.CreatePatient(HandleResult, newPatient, DBManager.institutionID, transform.parent);
        }

        private void HandleResult(string resultText)
        {
            addPatientButton.interactable = true;
            if (resultText == "0")
            {
                LocationPointer.menuController.ButtonNextMenu(MenusList.Patients);
                return;
            }
            // Any reply other than "0" is shown to the user as it is, without localization.
            feedback.text = resultText;
        }

    }
}
