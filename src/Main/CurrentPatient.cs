/*
 * Holds the selected patient's details in one scene object that registers itself as
 * LocationPointer.currentPatient when it wakes, so other screens read and change patient data
 * through that static reference. SelectPatient copies a Patient record and builds display forms of
 * its name and birth date. ClearPatient blanks the text fields, and GetHeight turns the stored
 * height text into an integer. The two session counters are set from outside this class.
 */
using Control;
using System;
using UnityEngine;

namespace Main
{
    public class CurrentPatient: MonoBehaviour
    {
        [NonSerialized] public string id;
        [NonSerialized] public string nameSurname;
        [NonSerialized] public string firstName;
        [NonSerialized] public string surname;
        [NonSerialized] public string dateOfBirthRaw;
        [NonSerialized] public string dateOfBirth;
        [NonSerialized] public string gender;
        [NonSerialized] public string height;
        [NonSerialized] public string injury;
        [NonSerialized] public string arm;
        [NonSerialized] public string notes;

        [NonSerialized] public int assessmentSessionNumber;
        [NonSerialized] public int therapySessionNumber;
       
        void Awake()
        {
            // Awake runs before any Start, so scripts that read LocationPointer.currentPatient in
            // their Start find it set, provided this object is active when the scene loads.
            LocationPointer.currentPatient = this;
        }

        public void SelectPatient(Patient currentPatient)
        {
            this.id = currentPatient.id;
            this.nameSurname = currentPatient.name + " " + currentPatient.surname;
            this.firstName = currentPatient.name;
            this.surname = currentPatient.surname;
            // The unformatted date is kept because the display form below cannot be parsed back;
            // EditPatient parses this raw value to set its date picker.
            dateOfBirthRaw = currentPatient.date;
            // Expects "yyyy-MM-dd" with at least three dash-separated parts: "1990-03-07" splits
            // into "1990", "03", "07", and the month becomes " Mar ".
            string[] auxDate = currentPatient.date.Split('-');
            auxDate[1] = auxDate[1] switch {
                "01" => " Jan ",
                "02" => " Feb ",
                "03" => " Mar ",
                "04" => " Apr ",
                "05" => " May ",
                "06" => " Jun ",
                "07" => " Jul ",
                "08" => " Aug ",
                "09" => " Sep ",
                "10" => " Oct ",
                "11" => " Nov ",
                "12" => " Dec ",
                _ => auxDate[1]
            };
            // Reverses the order to day, month, year, so "1990-03-07" becomes "07 Mar 1990"; an
            // unknown month such as "13" is kept unchanged, giving "07131990".
            this.dateOfBirth = auxDate[2] + auxDate[1] + auxDate[0];
            this.gender = currentPatient.gender;
            this.height = currentPatient.height;
            this.injury = currentPatient.injury;
            this.notes = currentPatient.notes;
        }

        /// <summary>
        /// Fields are set to empty strings, not null, so IsNullOrEmpty checks such as the one on id
        /// in PatientInformation treat the holder as empty; the session counters are not reset
        /// here.
        /// </summary>
        public void ClearPatient()
        {
            this.id = "";
            this.nameSurname = "";
            this.firstName = "";
            this.surname = "";
            this.dateOfBirthRaw = "";
            this.dateOfBirth = "";
            this.gender = "";
            this.height = "";
            this.injury = "";
            this.notes = "";
        }

        /// <summary>
        /// For example, "182" gives 182, while an empty height left by ClearPatient gives the
        /// default.
        /// </summary>
        public int GetHeight()
        {
            if (!int.TryParse(height, out int heightConv)) //return 170 if conversion fails
            {
                return 170;
            }
            else return heightConv;
        }
    }
}
