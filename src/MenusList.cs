/// <summary>
/// The menu screens the menu controller opens: the ones the code names, and the ones a
/// ButtonController's nextMenu opens.
/// </summary>
public enum MenusList
{
    Start,
    LogIn,
    Register,
    Patients,
    NewPatient,
    EditPatient,
    Main,
    Initialization,
    TherapyPrograms,
    TherapyEdit,
    TherapyScenarios,
    Assessments,
    Reports,
    TherapyAnalysis,
    AssessmentAnalysis
}
