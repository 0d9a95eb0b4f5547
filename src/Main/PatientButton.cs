/*
 * Represents one entry in the patient list. SetData shows the patient's full name, a localized
 * birth date and the first letter of the name, and keeps the Patient record. SelectPatient later
 * copies that record into the shared CurrentPatient.
 */
using System;
using Control;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Main
{
    public class PatientButton: MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameSurname;
        [SerializeField] private TextMeshProUGUI dateOfBirth;
        [SerializeField] private TextMeshProUGUI anagram;
        private Patient _currentPatient;

        public void SetData(Patient patient)
        {
            // The string table is looked up on every SetData call to get localized month names.
            var stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            nameSurname.text = patient.name + " " + patient.surname;
            // For "1985-11-02", the month becomes " " plus the localized "Month_Nov" entry plus "
            // ", and the display reads "02 Nov 1985" in English; an unknown month code is kept as
            // it is.
            string[] auxDate = patient.date.Split('-');
            auxDate[1] = auxDate[1] switch {
                "01" => " " + stringTable.GetEntry("Month_Jan").GetLocalizedString() + " ",
                "02" => " " + stringTable.GetEntry("Month_Feb").GetLocalizedString() + " ",
                "03" => " " + stringTable.GetEntry("Month_Mar").GetLocalizedString() + " ",
                "04" => " " + stringTable.GetEntry("Month_Apr").GetLocalizedString() + " ",
                "05" => " " + stringTable.GetEntry("Month_May").GetLocalizedString() + " ",
                "06" => " " + stringTable.GetEntry("Month_Jun").GetLocalizedString() + " ",
                "07" => " " + stringTable.GetEntry("Month_Jul").GetLocalizedString() + " ",
                "08" => " " + stringTable.GetEntry("Month_Aug").GetLocalizedString() + " ",
                "09" => " " + stringTable.GetEntry("Month_Sep").GetLocalizedString() + " ",
                "10" => " " + stringTable.GetEntry("Month_Oct").GetLocalizedString() + " ",
                "11" => " " + stringTable.GetEntry("Month_Nov").GetLocalizedString() + " ",
                "12" => " " + stringTable.GetEntry("Month_Dec").GetLocalizedString() + " ",
                _ => auxDate[1]
            };
            dateOfBirth.text = auxDate[2] + auxDate[1] + auxDate[0];
            // Shows the first character of the first name, so this needs a non-empty name.
            anagram.text = patient.name.Substring(0, 1);
            _currentPatient = patient;
        }

        public void SelectPatient()
        {
            // Relies on SetData having run first, since _currentPatient is only set there.
            LocationPointer.currentPatient.SelectPatient(_currentPatient);
        }
    }
}
