/*
 * Tests for the patient screens: the list with search, the new and edit forms, delete
 * confirmation, Main's session counts and the patient-information card, all run against an
 * in-memory backend. Each test first seeds backend.Data through AddPatient and AddSession. It then
 * builds the screens it needs by hand, filling their fields with Set and Child, and registers them
 * with Menu. It opens menus through the menu controller and steps the engine until a condition
 * holds. Finally it asserts on the shown objects, found by name path with Part and Shown, and on
 * the records left in backend.Data.
 */
using System;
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
    /// <summary>The patient screens on a signed-in session of institution 1 (the backend's seed).</summary>
    public class PatientTests : AppTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so these static session values are written
        /// again before each test; the clinician and institution ids match the ones AddSession
        /// stamps on sessions.
        /// </summary>
        public PatientTests()
        {
            DBManager.username = "anovak";
            DBManager.clinicianID = "7";
            DBManager.institutionID = "1";
            // The name is read from the backend's first seeded institution rather than written out
            // here.
            DBManager.institutionName = backend.Data.Institutions[0].Name;
        }

        /// <summary>
        /// The id is the list count plus one, so patients added in a test get "1", "2", … in order.
        /// Tests rely on this when they pass "1" or "2" to AddSession and compare
        /// currentPatient.id. The default date and the Female/MS values are what the list's date
        /// text and the edit form's preselected options are checked against.
        /// </summary>
        private StoredPatient AddPatient(string name, string surname, string date = "1985-03-07", string institution = "1")
        {
            StoredPatient patient = new StoredPatient
            {
                Id = (backend.Data.Patients.Count + 1).ToString(), InstitutionId = institution, Name = name, Surname = surname,
                Date = date, Gender = "Female", Height = "165", Injury = "Multiple sclerosis (MS)", Notes = "Uses a cane"
            };
            backend.Data.Patients.Add(patient);
            return patient;
        }

        /// <summary>
        /// TimeSet and TimePlayed both take secondsPlayed, and ScenarioId is the enum's integer
        /// value as text. A session is always for institution 1 and clinician 7, as set in the
        /// constructor.
        /// </summary>
        private void AddSession(string patientId, TherapyScenarios scenario, string dateTime, int secondsPlayed)
        {
            backend.Data.TherapySessions.Add(new StoredTherapySession
            {
                Id = (backend.Data.TherapySessions.Count + 1).ToString(), PatientId = patientId, InstitutionId = "1", ClinicianId = "7",
                DateTime = dateTime, ScenarioId = ((int)scenario).ToString(), Difficulty = "1", SecondSetting = "0",
                TimeSet = secondsPlayed.ToString(), TimePlayed = secondsPlayed.ToString(), MivanixMode = "0", Score = "10", RomX = "0", RomY = "0"
            });
        }

        /// <summary>As the patient list hands it to CurrentPatient.</summary>
        private static void Select(StoredPatient p)
        {
            // The stored fields are passed in the Patient constructor's order; InstitutionId is
            // not among them.
            LocationPointer.currentPatient.SelectPatient(new Patient(p.Id, p.Name, p.Surname, p.Date, p.Gender, p.Height, p.Injury, p.Notes));
        }

        private static void Open(MenusList menu)
        {
            LocationPointer.menuController.ButtonNextMenu(menu);
            // Two frames pass after the switch so the opened screen has run its start-up before
            // the test looks at it.
            Engine.RunFrames(2);
        }

        /// <summary>The list: search with its clear button, columns of cards; a card selects its patient and opens Main.</summary>
        private static void PatientsScreen()
        {
            // Every string given to Set must match the component's field name exactly, including
            // "_noPatientsText", or the field stays unfilled.
            GameObject screen = Engine.Prefab(new GameObject("Patients", typeof(RectTransform)));
            PatientList list = screen.AddComponent<PatientList>();
            TMP_InputField search = Field(screen, "Search");
            ClearInputField clear = Child<ClearInputField>(screen, "ClearSearch");
            Set(clear, "inputField", search);
            Set(clear, "clear", Child<Button>(clear.gameObject, "X").gameObject);
            GameObject card = Engine.Prefab(new GameObject("PatientButton", typeof(RectTransform)));
            PatientButton patientButton = card.AddComponent<PatientButton>();
            Set(patientButton, "nameSurname", Child<TextMeshProUGUI>(card, "Name"));
            Set(patientButton, "dateOfBirth", Child<TextMeshProUGUI>(card, "Date"));
            Set(patientButton, "anagram", Child<TextMeshProUGUI>(card, "Anagram"));
            ButtonController next = card.AddComponent<ButtonController>();
            next.nextMenu = MenusList.Main;
            Button button = card.AddComponent<Button>();
            // SelectPatient is added before NextMenu, so the card's patient is already current
            // when Main opens.
            button.onClick.AddListener(patientButton.SelectPatient);
            button.onClick.AddListener(next.NextMenu);
            GameObject noPatients = Child<TextMeshProUGUI>(screen, "NoPatients").gameObject;
            // The empty-list text starts hidden; the list test expects it shown only once the
            // institution has no patients.
            noPatients.SetActive(false);
            Set(list, "patient", card);
            Set(list, "patientColumn", Engine.Prefab(new GameObject("PatientColumn", typeof(RectTransform))));
            Set(list, "_noPatientsText", noPatients);
            Set(list, "verticalPatientsLayout", Child<RectTransform>(screen, "Layout").gameObject);
            Set(list, "searchField", search);
            Set(list, "loading", Child<RectTransform>(screen, "Loading").gameObject);
            Menu(MenusList.Patients, screen);
        }

        /// <summary>The names on the shown list, column by column.</summary>
        private static string[][] Columns()
        {
            // The outer array has one entry per column under Layout and each inner array holds the
            // card names top to bottom. With no patients the outer array is empty, which the list
            // test checks.
            return Screen("Patients").transform.Find("Layout").Cast<Transform>()
                .Select(column => column.Cast<Transform>().Select(card => card.Find("Name").GetComponent<TextMeshProUGUI>().text).ToArray())
                .ToArray();
        }

        private static Button Card(string nameSurname)
        {
            // The null-conditional gives null while the Patients screen isn't shown, and
            // FirstOrDefault gives null when no card has that name. RunUntil can therefore poll
            // this until the card appears.
            return Screen("Patients")?.GetComponentsInChildren<PatientButton>()
                .Where(card => card.transform.Find("Name").GetComponent<TextMeshProUGUI>().text == nameSurname)
                .Select(card => card.GetComponent<Button>()).FirstOrDefault();
        }

        private static TMP_Dropdown Dropdown(GameObject parent, string name, params string[] keys)
        {
            // An option's index is its key's position in keys, and the same key feeds both the
            // localizer and the shown text. For example, Gender index 1 is Gender_Female and
            // Injury index 4 is Injury_SCI; the tests set and check these indexes.
            TMP_Dropdown dropdown = Child<TMP_Dropdown>(parent, name);
            LocalizeDropdown localize = dropdown.gameObject.AddComponent<LocalizeDropdown>();
            foreach (string key in keys)
            {
                localize.dropdownOptions.Add(Text(key));
                dropdown.options.Add(new TMP_Dropdown.OptionData(Table(key)));
            }
            return dropdown;
        }

        /// <summary>The form NewPatient and EditPatient share; messages is the key prefix of their two texts.</summary>
        private static void PatientForm(MonoBehaviour form, string messages)
        {
            // The date control needs its day, month and year dropdowns as children named exactly
            // Day, Month and Year, because PickDate finds them by those names.
            GameObject screen = form.gameObject;
            DateDropdown date = Child<DateDropdown>(screen, "Date");
            Set(date, "dayDropdown", Child<TMP_Dropdown>(date.gameObject, "Day"));
            Set(date, "monthDropdown", Child<TMP_Dropdown>(date.gameObject, "Month"));
            Set(date, "yearDropdown", Child<TMP_Dropdown>(date.gameObject, "Year"));
            Set(form, "nameField", Field(screen, "Name"));
            Set(form, "surnameField", Field(screen, "Surname"));
            Set(form, "dateField", date);
            Set(form, "genderDropdown", Dropdown(screen, "Gender", "Gender_Male", "Gender_Female", "Gender_Other"));
            Set(form, "heightField", Field(screen, "Height"));
            Set(form, "injuryDropdown", Dropdown(screen, "Injury", "Injury_General", "Injury_CVA", "Injury_MS", "Injury_ALS", "Injury_SCI", "Injury_TBI", "Injury_Other"));
            Set(form, "notesField", Field(screen, "Notes"));
            Set(form, "feedback", Child<TextMeshProUGUI>(screen, "Feedback"));
            // The key is the prefix plus a suffix, so "New_Patient" gives
            // "New_Patient_Fill_Fields_Error", the text the new-patient test expects in Feedback.
            Set(form, "fillFieldsError", Text(messages + "_Fill_Fields_Error"));
            Set(form, "heightError", Text(messages + "_Height_Error"));
        }

        private static void NewPatientScreen()
        {
            GameObject screen = Engine.Prefab(new GameObject("NewPatient", typeof(RectTransform)));
            NewPatient form = screen.AddComponent<NewPatient>();
            PatientForm(form, "New_Patient");
            Set(form, "createPatientText", Text("New_Patient_Create_Patient_Text"));
            // addPatientButton is a public field, so it is assigned directly instead of through
            // Set; AddPatientWith later invokes its click.
            form.addPatientButton = Child<Button>(screen, "Add");
            form.addPatientButton.onClick.AddListener(form.CallAddPatient);
            Menu(MenusList.NewPatient, screen);
        }

        private static void EditPatientScreen()
        {
            GameObject screen = Engine.Prefab(new GameObject("EditPatient", typeof(RectTransform)));
            EditPatient form = screen.AddComponent<EditPatient>();
            PatientForm(form, "Edit_Patient");
            Child<Button>(screen, "Save").onClick.AddListener(form.CallPatientEdit);
            Child<Button>(screen, "Delete").onClick.AddListener(form.CallPatientDelete);
            GameObject popup = Engine.Prefab(new GameObject("DeletePatientPopup", typeof(RectTransform)));
            DeleteConfirmationPopup confirmation = popup.AddComponent<DeleteConfirmationPopup>();
            Set(confirmation, "cancelButton", Child<Button>(popup, "Cancel"));
            Set(confirmation, "confirmButton", Child<Button>(popup, "Confirm"));
            // The popup is handed to the form as a prefab; the delete test then finds it as a
            // shown screen named DeletePatientPopup.
            Set(form, "confirmDeletePatientPopUpPrefab", popup);
            Menu(MenusList.EditPatient, screen);
        }

        /// <summary>A part of a shown screen, found by the names on its path.</summary>
        private static GameObject Part(string screen, params string[] path)
        {
            // Each name is looked up among the direct children of the part before it. An unknown
            // name makes Transform.Find return null, and the next step throws.
            Transform part = Screen(screen).transform;
            foreach (string name in path) part = part.Find(name);
            return part.gameObject;
        }

        private static T Shown<T>(string screen, params string[] path) where T : Component => Part(screen, path).GetComponent<T>();

        private static void PickDate(string screen, int year, int month, int day)
        {
            // Each dropdown value is an index. Day 7 is index 6 and March is index 2. The year
            // list counts down from the current year, so a year Y is index current year minus Y.
            Shown<TMP_Dropdown>(screen, "Date", "Day").value = day - 1;
            Shown<TMP_Dropdown>(screen, "Date", "Month").value = month - 1;
            Shown<TMP_Dropdown>(screen, "Date", "Year").value = DateTime.Today.Year - year;
        }

        /// <summary>Name, surname and height typed on the shown NewPatient screen, then Add.</summary>
        private static void AddPatientWith(string name, string surname, string height)
        {
            NewPatient form = Screen("NewPatient").GetComponent<NewPatient>();
            form.nameField.text = name;
            form.surnameField.text = surname;
            form.heightField.text = height;
            // The click is invoked directly, without pointer input, so the form reads whatever
            // text was last set.
            form.addPatientButton.onClick.Invoke();
        }

        /// <summary>The patient-information card, three levels below the menu canvas as its popups expect.</summary>
        private static PatientInformation PatientInformationCard()
        {
            // worldPositionStays is false so the card keeps its local layout under the canvas. The
            // card is not registered with Menu; it starts once it exists.
            GameObject card = new GameObject("PatientInfoCard", typeof(RectTransform));
            card.transform.SetParent(LocationPointer.menuController.transform.Find("Canvas"), false);
            PatientInformation info = Child<PatientInformation>(Child<RectTransform>(card, "Panel").gameObject, "Info");
            foreach (string text in new[] { "nameSurname", "totalTime", "lastPlayed", "mostPlayed", "notes" })
            {
                // Each text object is named after the field it fills, so Info can later find a
                // text by that same name.
                Set(info, text, Child<TextMeshProUGUI>(info.gameObject, text));
            }
            return info;
        }

        /// <summary>
        /// Reads one of the card's texts by the name it was given in PatientInformationCard.
        /// </summary>
        private static string Info(PatientInformation info, string text) => info.transform.Find(text).GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void ListShowsTheInstitutionsPatientsThreeToAColumnAndSearchesByNameOrSurname()
        {
            // Four patients are in institution 1 and Eva is in institution 2. Only the four are
            // expected, as [Ana, Boris, Cene] and [Dora].
            AddPatient("Ana", "Novak");
            AddPatient("Boris", "Kranjc");
            AddPatient("Cene", "Novakovic");
            AddPatient("Dora", "Zupan");
            AddPatient("Eva", "Horvat", institution: "2");
            PatientsScreen();

            Open(MenusList.Patients);
            // Loading must switch off within five seconds, which marks the list as filled.
            Assert.True(Engine.RunUntil(() => !Part("Patients", "Loading").activeSelf, 5f));
            Assert.Equal(new[] { new[] { "Ana Novak", "Boris Kranjc", "Cene Novakovic" }, new[] { "Dora Zupan" } }, Columns());
            // The path takes the first column's first card, Ana's, whose stored 1985-03-07 shows
            // as day, localized month and year.
            Assert.Equal("07 " + Table("Month_Mar") + " 1985", Shown<TextMeshProUGUI>("Patients", "Layout", "PatientColumn(Clone)", "PatientButton(Clone)", "Date").text);

            TMP_InputField search = Shown<TMP_InputField>("Patients", "Search");
            PatientList list = Screen("Patients").GetComponent<PatientList>();
            // The screen builder doesn't connect the search field to the list, so the test wires
            // CallSearch to text changes itself.
            search.onValueChanged.AddListener(text => list.CallSearch());
            // "NOVA" must match surnames whatever the case, giving Novak and Novakovic; "dor"
            // below matches the first name Dora.
            search.text = "NOVA";
            Engine.Step();
            Assert.Equal(new[] { new[] { "Ana Novak", "Cene Novakovic" } }, Columns());
            Assert.True(Part("Patients", "ClearSearch", "X").activeSelf);
            search.text = "dor";
            Engine.Step();
            Assert.Equal(new[] { new[] { "Dora Zupan" } }, Columns());

            // Clearing brings all four patients back and hides the X again.
            Shown<ClearInputField>("Patients", "ClearSearch").ClearInput();
            Engine.Step();
            Assert.Equal(4, Columns().Sum(column => column.Length));
            Assert.False(Part("Patients", "ClearSearch", "X").activeSelf);
            Assert.False(Part("Patients", "NoPatients").activeSelf);

            // Eva stays in the data but belongs to institution 2, so reopening must show no
            // columns and the empty-list text.
            backend.Data.Patients.RemoveAll(p => p.InstitutionId == "1");
            Open(MenusList.Patients);
            Assert.True(Engine.RunUntil(() => !Part("Patients", "Loading").activeSelf, 5f));
            Assert.Empty(Columns());
            Assert.True(Part("Patients", "NoPatients").activeSelf);
        }

        [Fact]
        public void SelectingAPatientOpensMainWithTheSessionCountsAndChangePatientGoesBack()
        {
            AddPatient("Ana", "Novak");
            AddPatient("Boris", "Kranjc");
            // Ana gets two therapy sessions and one assessment session, while Boris has none. This
            // is what makes Reports interactable for Ana and not for Boris.
            AddSession("1", TherapyScenarios.Fog, "2024-04-10 10:00:00", 300);
            AddSession("1", TherapyScenarios.Lights, "2024-04-11 10:00:00", 300);
            backend.Data.AssessmentSessions.Add(new StoredAssessmentSession { Id = "1", PatientId = "1", InstitutionId = "1", ClinicianId = "7", AssessmentType = "1", DateTime = "2024-04-12 10:00:00", ResultJson = "{}" });
            PatientsScreen();
            GameObject main = Engine.Prefab(new GameObject("Main", typeof(RectTransform)));
            MainCards cards = main.AddComponent<MainCards>();
            Button reports = Child<Button>(main, "Reports");
            // Reports starts non-interactable, so the later check shows that selecting Ana's card
            // turned it on.
            reports.interactable = false;
            Set(cards, "_reportsTriggerButton", reports);
            ButtonController change = Child<ButtonController>(main, "ChangePatient");
            change.gameObject.AddComponent<Button>().onClick.AddListener(change.ChangePatient);
            Menu(MenusList.Main, main);

            Open(MenusList.Patients);
            Assert.True(Engine.RunUntil(() => Card("Ana Novak") != null, 5f));
            Card("Ana Novak").onClick.Invoke();
            Engine.Step();
            // The card's click closes the list and opens Main in the same step.
            Assert.Null(Screen("Patients"));
            Assert.Equal("1", LocationPointer.currentPatient.id);
            Assert.Equal("Ana Novak", LocationPointer.currentPatient.nameSurname);
            Assert.True(Engine.RunUntil(() => LocationPointer.currentPatient.therapySessionNumber == 2 && LocationPointer.currentPatient.assessmentSessionNumber == 1, 5f));
            Assert.True(Shown<Button>("Main", "Reports").interactable);
            // Initialize goes on to Main again, as InitializationMaster does.
            Menu(MenusList.Initialization);
            LocationPointer.menuController.ButtonNextMenu(MenusList.Initialization);
            LocationPointer.menuController.ButtonNextMenu(MenusList.Main);
            Engine.Step();

            // Change patient closes Main and brings the list back, where Boris's card is waited
            // for.
            Shown<Button>("Main", "ChangePatient").onClick.Invoke();
            Engine.Step();
            Assert.Null(Screen("Main"));
            Assert.True(Engine.RunUntil(() => Card("Boris Kranjc") != null, 5f));
            Card("Boris Kranjc").onClick.Invoke();
            // Selecting Boris must reset both counts to zero and turn Reports off again.
            Assert.True(Engine.RunUntil(() => LocationPointer.currentPatient.therapySessionNumber == 0 && LocationPointer.currentPatient.assessmentSessionNumber == 0, 5f));
            Assert.Equal("2", LocationPointer.currentPatient.id);
            Assert.False(Shown<Button>("Main", "Reports").interactable);
        }

        [Fact]
        public void NewPatientIsStoredWithTheDateAndEnglishTextsAndAFormErrorSendsNothing()
        {
            NewPatientScreen();
            Menu(MenusList.Patients);
            Open(MenusList.NewPatient);

            // The empty surname brings up the fill-fields text, and the second attempt's height of
            // 300 brings up the height text.
            AddPatientWith("Mia", "", "172");
            Assert.Equal(Table("New_Patient_Fill_Fields_Error"), Shown<TextMeshProUGUI>("NewPatient", "Feedback").text);
            AddPatientWith("Mia", "Kos", "300");
            Assert.Equal(Table("New_Patient_Height_Error"), Shown<TextMeshProUGUI>("NewPatient", "Feedback").text);
            // The engine runs for a moment so any request sent by the two refused attempts would
            // have reached the store before the check that nothing was saved.
            Engine.RunFor(0.3f);
            Assert.Empty(backend.Data.Patients);

            PickDate("NewPatient", 1985, 3, 7);
            // Index 1 is Female and index 4 is SCI, in the order Dropdown adds the keys.
            Shown<TMP_Dropdown>("NewPatient", "Gender").value = 1;
            Shown<TMP_Dropdown>("NewPatient", "Injury").value = 4;
            Shown<TMP_InputField>("NewPatient", "Notes").text = "Left knee";
            AddPatientWith("Mia", "Kos", "172");
            Assert.Equal(Table("New_Patient_Create_Patient_Text"), Shown<TextMeshProUGUI>("NewPatient", "Feedback").text);
            Assert.True(Engine.RunUntil(() => Screen("Patients") != null, 5f));
            StoredPatient stored = backend.Data.Patients.Single();
            // The record holds the institution id from DBManager and the English gender and injury
            // texts, not the indexes or localized texts.
            Assert.Equal(("1", "Mia", "Kos", "1985-03-07", "Female", "172", "Spinal cord injury (SCI)", "Left knee"),
                (stored.InstitutionId, stored.Name, stored.Surname, stored.Date, stored.Gender, stored.Height, stored.Injury, stored.Notes));
        }

        [Fact]
        public void HeightsOf50And250AreStoredAnd49And251Refused()
        {
            NewPatientScreen();
            Menu(MenusList.Patients);
            // The range is inclusive: 50 and 250 are kept, while 49 and 251 are refused, in that
            // order.
            foreach (string height in new[] { "49", "50", "250", "251" })
            {
                Open(MenusList.NewPatient);
                AddPatientWith("Mia", "Kos", height);
                // The wait isn't asserted because a refused height never returns to the list; for
                // those the wait just runs out after one second.
                Engine.RunUntil(() => Screen("Patients") != null, 1f);
            }
            Assert.Equal(new[] { "50", "250" }, backend.Data.Patients.Select(p => p.Height));
        }

        [Fact]
        public void ADayPastTheMonthsEndIsStoredAsItsLastDay()
        {
            NewPatientScreen();
            Menu(MenusList.Patients);
            Open(MenusList.NewPatient);

            // Day 31 is index 30. February 2000 has 29 days, as 2000 is a leap year, so the stored
            // date is the 29th.
            PickDate("NewPatient", 2000, 2, 31);
            AddPatientWith("Mia", "Kos", "172");
            Assert.True(Engine.RunUntil(() => Screen("Patients") != null, 5f));
            Assert.Equal("2000-02-29", backend.Data.Patients.Single().Date);
        }

        [Fact]
        public void EditShowsTheStoredPatientAndStoresTheChange()
        {
            StoredPatient stored = AddPatient("Ana", "De Souza", "1990-01-31");
            Select(stored);
            EditPatientScreen();
            Menu(MenusList.Patients);
            Open(MenusList.EditPatient);

            EditPatient form = Screen("EditPatient").GetComponent<EditPatient>();
            Assert.Equal(("Ana", "De Souza", "165", "Uses a cane"), (form.nameField.text, form.surnameField.text, form.heightField.text, form.notesField.text));
            // The stored Female and Multiple sclerosis map to indexes 1 and 2 in the order
            // Dropdown adds the options.
            Assert.Equal((1, 2), (form.genderDropdown.value, form.injuryDropdown.value));
            Assert.Equal(new DateTime(1990, 1, 31), form.dateField.GetSelectedDateTime());

            form.heightField.text = "168";
            form.injuryDropdown.value = 4;
            Shown<Button>("EditPatient", "Save").onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Screen("Patients") != null, 5f));
            // The checks read the same StoredPatient object held in backend.Data, so saving must
            // update that record in place; only height and injury change.
            Assert.Equal(("Ana", "De Souza", "1990-01-31", "Female", "168", "Spinal cord injury (SCI)", "Uses a cane"),
                (stored.Name, stored.Surname, stored.Date, stored.Gender, stored.Height, stored.Injury, stored.Notes));
        }

        [Fact]
        public void DeleteRemovesThePatientOnlyAfterConfirming()
        {
            Select(AddPatient("Ana", "Novak"));
            EditPatientScreen();
            Menu(MenusList.Patients);
            Open(MenusList.EditPatient);

            Shown<Button>("EditPatient", "Delete").onClick.Invoke();
            // Cancel must close the popup, leave EditPatient open and send no delete.
            Shown<Button>("DeletePatientPopup", "Cancel").onClick.Invoke();
            Engine.RunFor(0.3f);
            Assert.Null(Screen("DeletePatientPopup"));
            Assert.NotNull(Screen("EditPatient"));
            Assert.Single(backend.Data.Patients);

            Shown<Button>("EditPatient", "Delete").onClick.Invoke();
            // Confirm must remove the patient, close the popup and return to the list.
            Shown<Button>("DeletePatientPopup", "Confirm").onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Screen("Patients") != null, 5f));
            Assert.Empty(backend.Data.Patients);
            Assert.Null(Screen("DeletePatientPopup"));
        }

        [Fact]
        public void InformationShowsTotalsLastAndMostPlayedAndTheOfflineTexts()
        {
            Select(AddPatient("Ana", "Novak"));
            AddPatient("Boris", "Kranjc");
            // Ana's three sessions add up to 1800 + 1200 + 1500 = 4500 seconds, which is 75
            // minutes, shown as "1h 15min". Her latest session is on April 18, and Fog is most
            // played with two sessions against one of Lights. Boris's 7200-second TicToc session
            // must not be counted.
            AddSession("1", TherapyScenarios.Fog, "2024-04-10 10:00:00", 1800);
            AddSession("1", TherapyScenarios.Fog, "2024-04-12 10:00:00", 1200);
            AddSession("1", TherapyScenarios.Lights, "2024-04-18 09:30:00", 1500);
            AddSession("2", TherapyScenarios.TicToc, "2024-04-20 10:00:00", 7200);

            PatientInformation info = PatientInformationCard();
            Assert.True(Engine.RunUntil(() => Info(info, "totalTime") != "", 5f));
            Assert.Equal("1h 15min", Info(info, "totalTime"));
            Assert.Equal("18 " + Table("Month_Apr") + " 2024", Info(info, "lastPlayed"));
            Assert.Equal(Table("Scenario_Fog"), Info(info, "mostPlayed"));
            Assert.Equal(("Ana Novak", "Uses a cane"), (Info(info, "nameSurname"), Info(info, "notes")));

            // A new card made after offline mode is switched on shows the offline texts in place
            // of the patient's data. There is nothing to wait for, so the engine just runs for a
            // moment.
            DBManager.IsOfflineModeActive = true;
            info = PatientInformationCard();
            Engine.RunFor(0.3f);
            Assert.Equal(Table("Patient_Info_Offline_Name"), Info(info, "nameSurname"));
            Assert.Equal(Table("Patient_Info_Offline_Notes"), Info(info, "notes"));
            Assert.Equal(Table("Patient_Info_Not_Available"), Info(info, "totalTime"));
            Assert.Equal(Table("Patient_Info_Not_Available"), Info(info, "lastPlayed"));
            Assert.Equal(Table("Patient_Info_Not_Available"), Info(info, "mostPlayed"));
        }

        [Fact]
        public void TotalPlayTimeOverADayKeepsTheWholeHours()
        {
            Select(AddPatient("Ana", "Novak"));
            // 50400 + 41400 = 91800 seconds, which is 25 hours 30 minutes. Hours above 24 are kept
            // as hours and are not turned into days.
            AddSession("1", TherapyScenarios.Fog, "2024-04-10 10:00:00", 50400);
            AddSession("1", TherapyScenarios.Fog, "2024-04-11 10:00:00", 41400);

            PatientInformation info = PatientInformationCard();
            Assert.True(Engine.RunUntil(() => Info(info, "totalTime") != "", 5f));
            Assert.Equal("25h 30min", Info(info, "totalTime"));
        }
    }
}
