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
        public static ScenarioInformation scenarioInformation;
        public static ResourceLoader resourceLoader;
        public static Main.CurrentPatient currentPatient;
        public static Main.TherapyProgram currentTherapyProgram;
    }
}
