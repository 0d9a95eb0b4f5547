/*
 * Fills an edit form from LocationPointer.currentPatient when it starts, then validates the edited
 * values and sends them through connectionTimeoutHandler.UpdatePatient. It can also delete the
 * patient, but only after a confirmation popup calls back into ConfirmDeletePatient. Both server
 * replies use "0" for success, which returns to the patient list; any other reply is only logged
 * and the form stays open. The date picker is filled one frame late through a coroutine.
 */
using Control;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace Main {
    public class EditPatient: MonoBehaviour
    {
        public TMP_InputField nameField;
        public TMP_InputField surnameField;
        public DateDropdown dateField;
        public TMP_Dropdown genderDropdown;
        public TMP_InputField heightField;
        public TMP_Dropdown injuryDropdown;
        public TMP_InputField notesField;

        [SerializeField] private TextMeshProUGUI feedback;
        [SerializeField] private GameObject confirmDeletePatientPopUpPrefab;
        [SerializeField] private LocalizedString fillFieldsError;
        [SerializeField] private LocalizedString heightError;

        private void Start()
        {
            // The name and surname are filled as stored, so a surname "De Souza" stays whole.
            nameField.text = LocationPointer.currentPatient.firstName;
            surnameField.text = LocationPointer.currentPatient.surname;
            // The date is set from a coroutine rather than directly here, so it happens after this
            // frame's other work.
            StartCoroutine(InitializeDateDropdownAfterDelay());
            // The case values must match the option order of the gender dropdown; a gender not
            // listed leaves the dropdown at whatever value it already has.
            switch (LocationPointer.currentPatient.gender)
            {
                case "Male":
                    genderDropdown.value = 0;
                    break;
                case "Female":
                    genderDropdown.value = 1;
                    break;
                case "Other":
                    genderDropdown.value = 2;
                    break;
            }
            heightField.text = LocationPointer.currentPatient.height;
            // Indices follow the injury dropdown's option order, and any unrecognised injury text
            // falls back to "Other" at index 6.
            switch (LocationPointer.currentPatient.injury)
            {
                case "General traumatic injury":
                    injuryDropdown.value = 0;
                    break;
                case "Cerebrovascular Accident (CVA)":
                    injuryDropdown.value = 1;
                    break;
                case "Multiple sclerosis (MS)":
                    injuryDropdown.value = 2;
                    break;
                case "Amyotrophic lateral sclerosis (ALS)":
                    injuryDropdown.value = 3;
                    break;
                case "Spinal cord injury (SCI)":
                    injuryDropdown.value = 4;
                    break;
                case "Traumatic brain injury (TBI)":
                    injuryDropdown.value = 5;
                    break;
                case "Other":
                    injuryDropdown.value = 6;
                    break;
                default:
                    injuryDropdown.value = 6;
                    break;

            }
            notesField.text = LocationPointer.currentPatient.notes;
        }

        private IEnumerator InitializeDateDropdownAfterDelay()
        {
            // Resumes after every Start and Update of the current frame has run, so SetDate is
            // applied last.
            yield return new WaitForEndOfFrame(); // Wait for the end of the frame

            // Parses the raw "yyyy-MM-dd" text stored by CurrentPatient.SelectPatient, not the "07
            // Mar 1990" display form.
            System.DateTime parsedDate = System.DateTime.Parse(LocationPointer.currentPatient.dateOfBirthRaw);
            dateField.SetDate(parsedDate);
        }


        public void CallPatientEdit()
        {
            // Name, surname and height are required; notes may be left empty.
            if(string.IsNullOrEmpty(nameField.text) || string.IsNullOrEmpty(surnameField.text) || string.IsNullOrEmpty(heightField.text))
            {
                feedback.text = fillFieldsError.GetLocalizedString();
                return;
            }

            int heightConv = 0;
            // If parsing fails, heightConv is 0, so text such as "abc" falls through to the range
            // check and is rejected.
            int.TryParse(heightField.text, out heightConv);
            // Accepts 50 to 250 inclusive: "175" passes, "49" and "260" show the height error.
            if (heightConv < 50 || heightConv > 250)
            {
                feedback.text = heightError.GetLocalizedString();
                return;
            }

            // The existing id is kept so the update targets the same record. The date is written
            // back in the "yyyy-MM-dd" form that SelectPatient splits, and gender and injury come
            // from LocalizeDropdown.DefaultLocaleOfSelected rather than the option text shown on
            // screen.
            Patient patient = new Patient(
                LocationPointer.currentPatient.id,
                nameField.text,
                surnameField.text,
                dateField.GetSelectedDateTime().ToString("yyyy-MM-dd"),
                genderDropdown.GetComponent<LocalizeDropdown>().DefaultLocaleOfSelected(),
                heightField.text,
                injuryDropdown.GetComponent<LocalizeDropdown>().DefaultLocaleOfSelected(),
                notesField.text
            );
            LocationPointer.connectionTimeoutHandler.UpdatePatient(HandleResult, patient, transform.parent);
        }

        private void HandleResult(string result)
        {
            // Any reply other than "0" is logged and nothing else happens, so the user gets no
            // feedback text on a failed edit.
            if (result == "0")
            {
                Debug.Log("Patient edited successfully!");
                LocationPointer.menuController.ButtonNextMenu(MenusList.Patients);
                return;
            }
            Debug.Log(result);
        }

        public void CallPatientDelete()
        {
            if (confirmDeletePatientPopUpPrefab != null)
            {
                // The popup is placed under this panel's parent; deletion itself only runs if the
                // popup invokes the callback passed below.
                var popupInstance = Instantiate(confirmDeletePatientPopUpPrefab, transform.parent);
                var popupScript = popupInstance.GetComponent<DeleteConfirmationPopup>();
                
                if (popupScript != null)
                {
                    // Pass our delete patient method as the callback
                    popupScript.Initialize(ConfirmDeletePatient);
                }
                else
                {
                    Debug.LogError("ConfirmDeletePatientPopUpPrefab does not have a DeleteConfirmationPopup script attached!");
                }
            }
            else
            {
                Debug.LogError("confirmDeletePatientPopUpPrefab is not assigned in the Inspector!");
            }
        }

        public void ConfirmDeletePatient()
        {
            // Deletes by the id held in CurrentPatient, not by anything typed in the form.
            LocationPointer.connectionTimeoutHandler.DeletePatient(ResultHandler, LocationPointer.currentPatient.id, transform.parent);
        }

        private void ResultHandler(string result)
        {
            if (result == "0")
            {
                Debug.Log("Patient deleted successfully!");
                LocationPointer.menuController.ButtonNextMenu(MenusList.Patients);
                return;
            }
            Debug.Log(result);
        }


    }
}
