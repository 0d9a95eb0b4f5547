namespace Control
{
    /// <summary>
    /// Registry of the running services. Each service writes itself here from its Awake; screens,
    /// games and assessments read the services from here.
    /// </summary>
    public static class LocationPointer
    {
        public static Movement movement;
        public static QTCommunication qTCommunication;
        public static ScenarioLoader scenarioLoader;
        public static ScenarioInformation scenarioInformation;
        public static ResourceLoader resourceLoader;
        public static LoggingHandler loggingScript;
        public static ConnectionTimeoutHandler connectionTimeoutHandler;
        public static DatabaseConnection databaseConnection;
        public static MenuController menuController;
        public static LicenseController licenseController;
        public static Main.CurrentPatient currentPatient;
        public static Main.TherapyProgram currentTherapyProgram;
        public static Main.MivanixModeButton mivanixModeButton;
        public static Main.DeviceStatus deviceStatus;
        public static Main.Reporting.AssessmentReport currentAssessmentReport;
        public static Main.Reporting.TherapyReport currentTherapyReport;
    }
}
