using System;

namespace Main
{
    /// <summary>
    /// The institution of the logged-in clinician, as the server describes it. The reports print
    /// its name, address and country.
    /// </summary>
    [Serializable]
    public class Institution
    {
        public string id;
        public string name;
        public string address;
        public string country;
    }
}
