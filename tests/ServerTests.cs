/*
 * Tests drive the start screen, sign-in, logout and device-request screens against an in-process
 * backend whose stored records, under backend.Data, are checked directly. Several tests assemble
 * screens by hand: they create the component and assign its fields, public ones directly and
 * private ones through Set by name, then call its handlers or invoke button clicks. Replies arrive
 * asynchronously, so each check waits with Engine.RunUntil and a timeout before reading
 * DBManager's static state or the backend store. StartScreenOfflineTests starts with the backend
 * down, so calls fail until backend.Start is called.
 */
using System.Linq;
using Backend;
using Control;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Uses the harness defaults, under which the licence check ends as Error_DeviceNotFound, as
    /// the first test asserts.
    /// </summary>
    public class StartScreenTests : AppTest
    {
        [Fact]
        public void RefusedLicenceKeepsLogInAndRegisterOffAndOfflineOn()
        {
            StartingMenuUIManager start = Screen("StartMenu").GetComponent<StartingMenuUIManager>();
            // The status reaching the general fallback text marks the end of the licence check, so
            // the assertions below read settled state. The wait fails after 5 s.
            Assert.True(Engine.RunUntil(() => start.statusText.text == Table("Start_Menu_Status_General_Fallback"), 5f));

            Assert.Equal(DBManager.AppLicenseStatus.Error_DeviceNotFound, DBManager.CurrentLicenseStatus);
            Assert.False(start.loginButton.interactable);
            Assert.False(start.registerButton.interactable);
            Assert.True(start.offlineModeButton.interactable);
            // The footer is taken to be the first TextMeshProUGUI under the start menu, so a text
            // added above it would be read instead.
            string footer = Screen("StartMenu").GetComponentInChildren<TextMeshProUGUI>().text;
            Assert.Contains(Table("Footer_Version") + Application.version, footer);
            // When no device MAC address is known the footer shows N/A, hence the same ?? here.
            Assert.Contains(Table("Footer_Serial_Number") + (DBManager.DeviceMacAddress ?? "N/A"), footer);
        }

        [Fact]
        public void OfflineOpensTheMainMenuInOfflineMode()
        {
            Menu(MenusList.Main);
            Assert.True(Engine.RunUntil(() => Screen("StartMenu").GetComponent<StartingMenuUIManager>().statusText.text == Table("Start_Menu_Status_General_Fallback"), 5f));

            // The click is invoked directly, which bypasses the button's interactable flag; the
            // first test checks that flag separately.
            Screen("StartMenu").GetComponent<StartingMenuUIManager>().offlineModeButton.onClick.Invoke();
            // One step is enough for the start menu to be replaced by Main.
            Engine.Step();

            Assert.True(DBManager.IsOfflineModeActive);
            Assert.NotNull(Screen("Main"));
            Assert.Null(Screen("StartMenu"));
        }
    }

    public class StartScreenOfflineTests : AppTest
    {
        /// <summary>
        /// Starts the harness with the backend down, so connection checks and requests fail until
        /// backend.Start.
        /// </summary>
        public StartScreenOfflineTests() : base(backendUp: false) { }

        [Fact]
        public void BackendDownShowsTheNoInternetText()
        {
            StartingMenuUIManager start = Screen("StartMenu").GetComponent<StartingMenuUIManager>();
            Assert.True(Engine.RunUntil(() => start.statusText.text == Table("Start_Menu_Status_No_Internet"), 5f));
            Assert.False(DBManager.HasInternetConnection);
            Assert.True(start.offlineModeButton.interactable);
        }

        [Fact]
        public void FailedCallOffersRetryThatCompletesOnceTheBackendIsBack()
        {
            string reply = null;
            Transform parent = LocationPointer.menuController.transform;
            // A failing call first shows a loading popup and, once it times out, replaces it with
            // a Discard/Retry popup. The 15 s wait leaves room for that timeout.
            LocationPointer.connectionTimeoutHandler.CreateBugReport(r => reply = r, "12345", "Screen froze", parent);
            Assert.Equal(Table("Loading_Saving"), GameObject.Find("LoadingPopup(Clone)").GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.True(Engine.RunUntil(() => Screen("DiscardRetryPopup") != null, 15f));
            Assert.Null(GameObject.Find("LoadingPopup(Clone)"));

            // Starting the backend before Retry lets the resent request succeed, so the callback
            // gets its reply and exactly one report is stored.
            backend.Start();
            Screen("DiscardRetryPopup").transform.Find("Retry").GetComponent<Button>().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => reply != null, 5f));
            Assert.Equal("0", reply);
            Assert.Equal("Screen froze", backend.Data.BugReports.Single().Description);
            Assert.Null(Screen("DiscardRetryPopup"));

            // With the backend gone again, Discard runs the caller's discard action instead of
            // resending.
            backend.Dispose();
            bool discarded = false;
            LocationPointer.connectionTimeoutHandler.UpdateDeviceServiceFlag(r => reply = r, "12345", true, parent, () => discarded = true);
            Assert.True(Engine.RunUntil(() => Screen("DiscardRetryPopup") != null, 15f));
            Screen("DiscardRetryPopup").transform.Find("Discard").GetComponent<Button>().onClick.Invoke();
            Engine.Step();
            Assert.True(discarded);
            Assert.Null(Screen("DiscardRetryPopup"));

            // Logout from the Logout/Retry popup shows the start screen with no clinician card left.
            Show<ClinicianOverview>("ClinicianOverview");
            // This call fails into a Logout/Retry popup rather than a Discard/Retry one.
            LocationPointer.connectionTimeoutHandler.GetNumberOfTherapySessions(r => reply = r, "1", parent);
            Assert.True(Engine.RunUntil(() => Screen("LogoutRetryPopup") != null, 15f));
            Screen("LogoutRetryPopup").transform.Find("Logout").GetComponent<Button>().onClick.Invoke();
            Engine.Step();
            Assert.NotNull(Screen("StartMenu"));
            Assert.Null(GameObject.Find("ClinicianOverview"));
        }
    }

    public class SignInTests : AppTest
    {
        /// <summary>The device's institution, as a passed licence check would have left it.</summary>
        public SignInTests()
        {
            // Register copies institutionName into its institution field, and the login test
            // expects institutionID still to be "1" afterwards.
            DBManager.institutionID = "1";
            DBManager.institutionName = backend.Data.Institutions[0].Name;
        }

        /// <summary>
        /// Builds a Register screen whose fields already hold one complete, valid clinician, so
        /// CallRegister can submit without further input. institutionField is left empty for
        /// Register to fill.
        /// </summary>
        private static Register BuildRegister()
        {
            Register register = Show<Register>("Register");
            GameObject screen = register.gameObject;
            register.nameField = Field(screen, "Name", "Ana");
            register.surnameField = Field(screen, "Surname", "Novak");
            register.titleDropdown = Child<TMP_Dropdown>(screen, "Title");
            // The dropdown is created with no options; the stored title "Dr." comes from this
            // added option.
            register.titleDropdown.options.Add(new TMP_Dropdown.OptionData("Dr."));
            register.usernameField = Field(screen, "Username", "anovak");
            register.passwordField = Field(screen, "Password", "balance123");
            register.institutionField = Field(screen, "Institution");
            register.submitButton = Child<Button>(screen, "Submit");
            register.feedback = Child<TextMeshProUGUI>(screen, "Feedback");
            register.fillAllFields = Text("Register_Fill_All_Fields");
            register.userAlreadyExists = Text("Register_User_Already_Exists");
            register.serverRegistrationError = Text("Register_Server_Registration_Error");
            return register;
        }

        /// <summary>
        /// Builds a LogIn screen with the given credentials, plus a ClinicianOverview prefab with
        /// Name, Institution and Anagram texts. After a successful login the test reads the shown
        /// overview's Name child.
        /// </summary>
        private static LogIn BuildLogIn(string username, string password)
        {
            LogIn login = Show<LogIn>("LogIn");
            GameObject screen = login.gameObject;
            login.usernameField = Field(screen, "Username", username);
            login.passwordField = Field(screen, "Password", password);
            login.submitButton = Child<Button>(screen, "Submit");
            login.feedback = Child<TextMeshProUGUI>(screen, "Feedback");
            login.fillAllFields = Text("Log_In_Fill_All_Fields");
            login.invalidCredentials = Text("Log_In_Invalid_Credentials");
            login.serverConnectionError = Text("Log_In_Server_Connection_Error");
            GameObject overview = Engine.Prefab(new GameObject("ClinicianOverview"));
            ClinicianOverview component = overview.AddComponent<ClinicianOverview>();
            Set(component, "nameSurname", Child<TextMeshProUGUI>(overview, "Name"));
            Set(component, "institution", Child<TextMeshProUGUI>(overview, "Institution"));
            Set(component, "anagram", Child<TextMeshProUGUI>(overview, "Anagram"));
            login.clinicianOverview = overview;
            return login;
        }

        [Fact]
        public void RegisterStoresTheClinicianOnceAndAsksForEveryField()
        {
            Register register = BuildRegister();
            Engine.Step();
            // One step after showing, Register has copied DBManager.institutionName into the empty
            // institution field.
            Assert.Equal(DBManager.institutionName, register.institutionField.text);

            register.CallRegister();
            Assert.True(Engine.RunUntil(() => backend.Data.Clinicians.Any(c => c.Username == "anovak"), 5f));
            Assert.Equal("Dr.", backend.Data.Clinicians.Single().Title);

            register = BuildRegister();
            Engine.Step();
            // A second identical submit must be refused as a duplicate username, leaving one
            // stored clinician.
            register.CallRegister();
            Assert.True(Engine.RunUntil(() => register.feedback.text == Table("Register_User_Already_Exists"), 5f));
            Assert.Single(backend.Data.Clinicians);

            register.surnameField.text = "";
            // Checked without waiting, because an empty field is caught before any request is
            // sent.
            register.CallRegister();
            Assert.Equal(Table("Register_Fill_All_Fields"), register.feedback.text);
        }

        [Fact]
        public void LogInOpensThePatientsWithTheSessionAndRefusesAWrongPassword()
        {
            Menu(MenusList.Patients);
            // The clinician is seeded straight into the backend store, so login does not depend on
            // registration.
            backend.Data.Clinicians.Add(new StoredClinician { Id = "7", Name = "Ana", Surname = "Novak", InstitutionId = "1", Username = "anovak", Password = "balance123" });

            LogIn login = BuildLogIn("anovak", "wrongpass1");
            login.CallLogin();
            Assert.True(Engine.RunUntil(() => login.feedback.text == Table("Log_In_Invalid_Credentials"), 5f));
            Assert.False(DBManager.loggedIn);

            login.passwordField.text = "short";
            // VerifyInput re-evaluates the fields and enables Submit only for acceptable input:
            // "short" is refused and "balance123" accepted.
            login.VerifyInput();
            Assert.False(login.submitButton.interactable);

            login.passwordField.text = "balance123";
            login.VerifyInput();
            Assert.True(login.submitButton.interactable);
            login.CallLogin();
            // Waits for both the Patients screen and the institution data before reading the IDs
            // DBManager kept.
            Assert.True(Engine.RunUntil(() => Screen("Patients") != null && DBManager.completeInstitutionData != null, 5f));
            Assert.Equal("7", DBManager.clinicianID);
            Assert.Equal("1", DBManager.institutionID);
            Assert.Equal(backend.Data.Institutions[0].Name, DBManager.completeInstitutionData.name);
            // One more step lets the overview fill in the clinician's name.
            Engine.Step();
            Assert.Equal("Ana Novak", Screen("ClinicianOverview").transform.Find("Name").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void LogOutEndsTheSessionOnTheStartScreen()
        {
            Menu(MenusList.Patients);
            // The session is set up directly in DBManager, and the Patients menu is opened without
            // a login request.
            DBManager.username = "anovak";
            DBManager.clinicianID = "7";
            LocationPointer.menuController.ButtonNextMenu(MenusList.Patients);
            ClinicianOverview overview = Show<ClinicianOverview>("ClinicianOverview");

            overview.LogOut();
            Engine.Step();

            Assert.False(DBManager.loggedIn);
            Assert.Null(DBManager.clinicianID);
            Assert.NotNull(Screen("StartMenu"));
            Assert.Null(Screen("Patients"));
            // Unity's == reports a destroyed object as null, so this checks that logout destroyed
            // the overview.
            Assert.True(overview == null);
        }
    }

    public class DeviceRequestTests : AppTest
    {
        [Fact]
        public void BugReportIsStoredWithTheBoardSerialAndABlankOneIsRefused()
        {
            // The stored report's device id is the board serial, so the test first waits until
            // qTCommunication has read it.
            Assert.True(Engine.RunUntil(() => LocationPointer.qTCommunication.serialNumber == 12345, 5f));
            // The card hierarchy, with ReportBug under Card/Panel/Content and Popup, Thanks and
            // Error beside Panel, is built by hand and wired to ReportBug's private fields by
            // name.
            GameObject card = new GameObject("Card", typeof(RectTransform));
            GameObject panel = Child<RectTransform>(card, "Panel").gameObject;
            ReportBug report = Child<ReportBug>(Child<RectTransform>(panel, "Content").gameObject, "ReportBug");
            GameObject popup = Child<RectTransform>(card, "Popup").gameObject;
            TMP_InputField description = Field(popup, "Description");
            GameObject thanks = Child<RectTransform>(card, "Thanks").gameObject;
            TextMeshProUGUI error = Child<TextMeshProUGUI>(card, "Error");
            Set(report, "popUP", popup);
            Set(report, "bugDescriptionInputField", description);
            Set(report, "thankYouPopUp", thanks);
            Set(report, "thankYouMessageText", Child<TextMeshProUGUI>(thanks, "Message"));
            Set(report, "errorMessageText", error);
            Set(report, "bugDescriptionPlaceholder", Text("Report_Bug_Bug_Description_Placeholder"));
            Set(report, "thankYouMessage", Text("Report_Bug_Thank_You_Message"));
            Set(report, "errorMessage", Text("Report_Bug_Error_Message"));

            report.ButtonReportBugPopUp();
            // A description of only spaces counts as blank: the error shows the placeholder text,
            // and the single stored report asserted later shows nothing was stored here.
            description.text = "   ";
            report.ButtonReportBug();
            Assert.True(error.gameObject.activeSelf);
            Assert.Equal(Table("Report_Bug_Bug_Description_Placeholder"), error.text);

            description.text = "The cursor jumps";
            report.ButtonReportBug();
            // A stored report swaps the popup for the thank-you panel.
            Assert.True(Engine.RunUntil(() => thanks.activeSelf, 5f));
            Assert.False(popup.activeSelf);
            StoredBugReport stored = backend.Data.BugReports.Single();
            Assert.Equal("The cursor jumps", stored.Description);
            Assert.Equal("12345", stored.UniqueDeviceId);
        }

        [Fact]
        public void ServiceRequestIsStoredOnceAndDisablesTheButton()
        {
            GameObject card = new GameObject("Card", typeof(RectTransform));
            RequestService request = Child<RequestService>(Child<RectTransform>(Child<RectTransform>(card, "Panel").gameObject, "Content").gameObject, "RequestService");
            Button button = Child<Button>(request.gameObject, "Button");
            TextMeshProUGUI label = Child<TextMeshProUGUI>(button.gameObject, "Label");
            Set(request, "requestButton", button);
            Set(request, "buttonText", label);
            Set(request, "buttonRequestedServiceText", Text("Request_Service_Button_Requested_Service_Text"));
            Set(request, "buttonNotRequestedText", Text("Request_Service_Button_Not_Requested_Text"));
            Set(request, "serviceRequestPendingText", Text("Request_Service_Service_Request_Pending_Text"));
            // One step lets RequestService set up its button, which starts enabled.
            Engine.Step();
            Assert.True(button.interactable);

            request.OnClickRequestService();
            // Once the backend stores the flag, isServiceRequested turns true and the button is
            // disabled with the requested label.
            Assert.True(Engine.RunUntil(() => DBManager.isServiceRequested, 5f));
            Assert.False(button.interactable);
            Assert.Equal(Table("Request_Service_Button_Requested_Service_Text"), label.text);
            Assert.Single(backend.Data.ServiceFlags);

            // A second click and a direct ProceedWithServiceRequest call both run while a request
            // is already flagged. After 0.3 s the store still holds one flag.
            request.OnClickRequestService();
            request.ProceedWithServiceRequest();
            Engine.RunFor(0.3f);
            Assert.Single(backend.Data.ServiceFlags);
        }
    }
}
