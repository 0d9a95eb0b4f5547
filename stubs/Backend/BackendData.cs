// Stand-in for the web backend's database: what the backend stores, kept in memory for the run.
// The seed file (seed.json) is read into this same shape; everything else is created by the app.
using System.Collections.Generic;

namespace Backend
{
    public class StoredInstitution
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Country { get; set; }
    }

    public class StoredClinician
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Title { get; set; }
        /// <summary>The institution's name as the register screen sent it.</summary>
        public string Institution { get; set; }
        public string InstitutionId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class StoredPatient
    {
        public string Id { get; set; }
        public string InstitutionId { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        /// <summary>yyyy-MM-dd</summary>
        public string Date { get; set; }
        public string Gender { get; set; }
        public string Height { get; set; }
        public string Injury { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>A therapy programme; the lists are comma-separated as the app sends them.</summary>
    public class StoredProgram
    {
        public string Id { get; set; }
        public string PatientId { get; set; }
        public string Name { get; set; }
        public string Scenarios { get; set; }
        public string Difficulties { get; set; }
        /// <summary>Minutes per game, e.g. "2.5".</summary>
        public string Times { get; set; }
        public string SecondSettings { get; set; }
        /// <summary>A DeviceMode name, e.g. "Force".</summary>
        public string MivanixMode { get; set; }
        /// <summary>"1" or "0".</summary>
        public string Random { get; set; }
        /// <summary>"1" or "0".</summary>
        public string Pause { get; set; }
    }

    /// <summary>One played game, with the fields of the app's session form (all as sent).</summary>
    public class StoredTherapySession
    {
        public string Id { get; set; }
        public string PatientId { get; set; }
        public string InstitutionId { get; set; }
        public string ClinicianId { get; set; }
        /// <summary>yyyy-MM-dd HH:mm:ss</summary>
        public string DateTime { get; set; }
        public string ScenarioId { get; set; }
        public string Difficulty { get; set; }
        public string SecondSetting { get; set; }
        public string TimeSet { get; set; }
        public string TimePlayed { get; set; }
        public string MivanixMode { get; set; }
        public string Score { get; set; }
        public string RomX { get; set; }
        public string RomY { get; set; }
    }

    public class StoredAssessmentSession
    {
        public string Id { get; set; }
        public string PatientId { get; set; }
        public string InstitutionId { get; set; }
        public string ClinicianId { get; set; }
        /// <summary>The AssessmentType number.</summary>
        public string AssessmentType { get; set; }
        /// <summary>yyyy-MM-dd HH:mm:ss</summary>
        public string DateTime { get; set; }
        public string ResultJson { get; set; }
        public string RawJson { get; set; }
    }

    public class StoredBugReport
    {
        public string Id { get; set; }
        public string UniqueDeviceId { get; set; }
        public string Description { get; set; }
        /// <summary>When the report arrived, yyyy-MM-dd HH:mm:ss.</summary>
        public string DateTime { get; set; }
    }

    public class BackendData
    {
        public List<StoredInstitution> Institutions { get; set; } = new List<StoredInstitution>();
        public List<StoredClinician> Clinicians { get; set; } = new List<StoredClinician>();
        public List<StoredPatient> Patients { get; set; } = new List<StoredPatient>();
        public List<StoredProgram> Programs { get; set; } = new List<StoredProgram>();
        public List<StoredTherapySession> TherapySessions { get; set; } = new List<StoredTherapySession>();
        public List<StoredAssessmentSession> AssessmentSessions { get; set; } = new List<StoredAssessmentSession>();
        public List<StoredBugReport> BugReports { get; set; } = new List<StoredBugReport>();
        /// <summary>Service requested, by unique device id.</summary>
        public Dictionary<string, bool> ServiceFlags { get; set; } = new Dictionary<string, bool>();
        /// <summary>The app version each device last reported, by unique device id.</summary>
        public Dictionary<string, string> DeviceVersions { get; set; } = new Dictionary<string, string>();
        /// <summary>The newest app version, as an integer in text (seeded).</summary>
        public string LatestAppVersion { get; set; }
        public string DownloadLink { get; set; }
    }
}
