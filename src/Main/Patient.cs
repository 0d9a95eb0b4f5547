namespace Main
{
    // Holds information about a patient.
    public class Patient
    {
        public string id; // Unique identifier for the patient
        public string name; // Patient's first name
        public string surname; // Patient's last name
        public string date; // Date of birth (or relevant date)
        public string gender; // Patient's gender
        public string height; // Height of the patient
        public string injury; // Details about patient's injury (if any)
        public string notes; // Additional notes about the patient

        /// <summary>
        /// Leaves every field null.
        /// </summary>
        public Patient()
        {
        }

        /// <summary>
        /// All values are kept as raw strings, including date and height; nothing is parsed or
        /// validated.
        /// </summary>
        public Patient(string id, string name, string surname, string date, string gender, string height, string injury, string notes)
        {
            this.id = id;
            this.name = name;
            this.surname = surname;
            this.date = date;
            this.gender = gender;
            this.height = height;
            this.injury = injury;
            this.notes = notes;
        }
    }
}
