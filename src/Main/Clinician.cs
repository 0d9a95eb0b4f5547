using System;

namespace Main
{
    /// <summary>
    /// A clinician as the log-in and register screens send it to the server. Log-in fills only
    /// username and password; register fills all seven, with "-1" as the id.
    /// </summary>
    [Serializable]
    public class Clinician
    {
        public string id;
        public string name;
        public string surname;
        public string title;
        /// <summary>The institution's name as shown on the register screen.</summary>
        public string institution;
        public string username;
        public string password;

        public Clinician()
        {
        }

        public Clinician(string id, string name, string surname, string title, string institution, string username, string password)
        {
            this.id = id;
            this.name = name;
            this.surname = surname;
            this.title = title;
            this.institution = institution;
            this.username = username;
            this.password = password;
        }
    }
}
