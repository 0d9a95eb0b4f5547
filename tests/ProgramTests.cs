/*
 * Tests the therapy programme list and editor screens. The constructor sets DBManager's clinician
 * and institution fields directly instead of signing in. It stores two patients, selects patient
 * 1, and pairs the list and editor screens, built in code, with their menus. Tests store
 * programmes and therapy sessions in backend.Data, open screens through
 * LocationPointer.menuController and by invoking buttons, then check both the shown texts and the
 * stored programme. A programme keeps its games in the parallel comma-separated fields Scenarios,
 * Difficulties, Times and SecondSettings, one entry per game in the same position.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Backend;
using Control;
using Lean.Gui;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The therapy programme screens, signed in with patient 1 selected.</summary>
    public class ProgramTests : AppTest
    {
        public ProgramTests()
        {
            // These DBManager fields are set directly in place of the log-in screen.
            DBManager.username = "anovak";
            DBManager.clinicianID = "7";
            DBManager.institutionID = "1";
            DBManager.institutionName = backend.Data.Institutions[0].Name;
            backend.Data.Patients.Add(new StoredPatient { Id = "1", InstitutionId = "1", Name = "Ana", Surname = "Lopez", Date = "1960-04-12", Gender = "Female", Height = "165", Injury = "Other", Notes = "" });
            // Patient 2 has a programme in one test so the list can be shown to leave out other
            // patients' programmes.
            backend.Data.Patients.Add(new StoredPatient { Id = "2", InstitutionId = "1", Name = "Ben", Surname = "Ruiz", Date = "1971-09-30", Gender = "Male", Height = "180", Injury = "Other", Notes = "" });
            LocationPointer.currentPatient.SelectPatient(new Patient("1", "Ana", "Lopez", "1960-04-12", "Female", "165", "Other", ""));
            // The list and editor screens are built in code and paired with the menu entries that
            // ButtonNextMenu opens later.
            Menu(MenusList.TherapyPrograms, ProgramList());
            Menu(MenusList.TherapyEdit, ProgramEditor());
        }

        private StoredProgram AddProgram(string patientId, string name, string scenarios, string difficulties, string times, string seconds, string mode, string random = "0", string pause = "0")
        {
            // Ids count up from 1; Random and Pause are stored as "0" or "1" text.
            StoredProgram program = new StoredProgram { Id = (backend.Data.Programs.Count + 1).ToString(), PatientId = patientId, Name = name, Scenarios = scenarios, Difficulties = difficulties, Times = times, SecondSettings = seconds, MivanixMode = mode, Random = random, Pause = pause };
            backend.Data.Programs.Add(program);
            return program;
        }

        private static Button AddButton(GameObject parent, string name, UnityEngine.Events.UnityAction onClick = null)
        {
            Button button = Child<Button>(parent, name);
            // The listener is optional, for buttons that only need to exist.
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// Keeps the keys' order, which the screens index by mode.
        /// </summary>
        private static List<LocalizedString> Texts(params string[] keys) => keys.Select(Text).ToList();

        /// <summary>
        /// The same Force, Tandem, Tilt order as the mode texts, so one index picks both icon and
        /// text.
        /// </summary>
        private static Sprite[] ModeIcons() => new[] { new Sprite { name = "Force" }, new Sprite { name = "Tandem" }, new Sprite { name = "Tilt" } };

        /// <summary>The programme list: search, the cards in columns, the empty text and the add button.</summary>
        private static GameObject ProgramList()
        {
            GameObject screen = Engine.Prefab(new GameObject("TherapyPrograms", typeof(RectTransform)));
            TherapyProgramList list = Child<TherapyProgramList>(screen, "Panel");
            GameObject header = Child<RectTransform>(list.gameObject, "Header").gameObject;
            NewTherapyProgram add = Child<NewTherapyProgram>(header, "New");
            Button addButton = add.gameObject.AddComponent<Button>();
            // The header's New button calls CallAddTp, which stores a new programme and opens the
            // editor.
            addButton.onClick.AddListener(add.CallAddTp);

            GameObject card = Engine.Prefab(new GameObject("Program", typeof(RectTransform)));
            TherapyProgramButton program = card.AddComponent<TherapyProgramButton>();
            ButtonController next = card.AddComponent<ButtonController>();
            next.nextMenu = MenusList.TherapyEdit;
            Button open = card.AddComponent<Button>();
            // UnityEvent runs listeners in the order they were added, so the programme is selected
            // before NextMenu opens the editor.
            open.onClick.AddListener(program.SelectTherapyProgram);
            open.onClick.AddListener(next.NextMenu);
            Set(program, "tName", Child<TextMeshProUGUI>(card, "Name"));
            Set(program, "mivanixModeText", Child<TextMeshProUGUI>(card, "Mode"));
            Set(program, "mivanixModeIcon", Child<Image>(card, "Icon"));
            Set(program, "mivanixIcons", ModeIcons());
            // Start runs the programme from its card; it is not interactable on a programme
            // without games.
            Set(program, "startTherapyProgramButton", AddButton(card, "Start", program.StartTrainingProgram));
            Set(program, "mivanixModeLocalizedStrings", Texts("Therapy_Program_Button_Mivanix_Mode_Force", "Therapy_Program_Button_Mivanix_Mode_Tandem", "Therapy_Program_Button_Mivanix_Mode_Tilt"));

            Set(list, "therapyProgram", card);
            // Cards are laid out in column objects made from this prefab.
            Set(list, "therapyProgramColumn", Engine.Prefab(new GameObject("Column", typeof(RectTransform))));
            // The text shown in place of the cards when the patient has no programmes.
            Set(list, "_noTherapyProgrammsText", Child<TextMeshProUGUI>(list.gameObject, "NoPrograms").gameObject);
            Set(list, "verticalTpLayout", Child<RectTransform>(list.gameObject, "Layout").gameObject);
            Set(list, "searchField", Field(list.gameObject, "Search"));
            Set(list, "addTherapyProgramButton", addButton);
            return screen;
        }

        /// <summary>
        /// The editor: title, mode, toggles, the game cards five levels down with their pills, the
        /// mode popup, the game picker and the delete confirmation.
        /// </summary>
        private static GameObject ProgramEditor()
        {
            GameObject screen = Engine.Prefab(new GameObject("TherapyEdit", typeof(RectTransform)));
            EditTherapyProgram edit = screen.AddComponent<EditTherapyProgram>();
            screen.AddComponent<AudioSource>();
            GameObject panel = Child<RectTransform>(screen, "Panel").gameObject;
            // Game cards go under Scroll/Viewport/Content, the layout the editor is given as
            // verticalTeLayout.
            GameObject content = Child<RectTransform>(Child<RectTransform>(Child<RectTransform>(panel, "Scroll").gameObject, "Viewport").gameObject, "Content").gameObject;
            Set(edit, "titleName", Field(panel, "Title"));
            Set(edit, "titleMode", Child<TextMeshProUGUI>(panel, "Mode"));
            Set(edit, "mivanixModeImage", Child<Image>(panel, "ModeIcon"));
            Set(edit, "mivanixIcons", ModeIcons());
            Set(edit, "mivanixModeText", Texts("Edit_Therapy_Program_Mivanix_Mode_Force", "Edit_Therapy_Program_Mivanix_Mode_Tandem", "Edit_Therapy_Program_Mivanix_Mode_Tilt"));
            Set(edit, "randomToggle", Child<LeanToggle>(panel, "Random"));
            Set(edit, "pauseToggle", Child<LeanToggle>(panel, "Pause"));
            // Save and Start are kept by the editor, which can change their interactable state;
            // Delete and ChangeMode only need their click.
            Set(edit, "saveButton", AddButton(panel, "Save", edit.ButtonTpEdit));
            Set(edit, "startButton", AddButton(panel, "StartProgram", edit.ButtonTpStart));
            AddButton(panel, "Delete", edit.ButtonTpDelete);
            AddButton(panel, "ChangeMode", edit.DeviceModeButton);
            Set(edit, "verticalTeLayout", content);
            // The object placed after the last game card.
            Set(edit, "scrollEnding", Engine.Prefab(new GameObject("AddGame", typeof(RectTransform))));
            Set(edit, "therapyScenarioPrefab", GameCard());
            Set(edit, "popupMivanixMode", ModePopup());
            Set(edit, "scenarioPicker", GamePicker());
            Set(edit, "confirmDeleteTPPopUpPrefab", DeletePopup());
            return screen;
        }

        private static GameObject GameCard()
        {
            GameObject card = Engine.Prefab(new GameObject("Game", typeof(RectTransform)));
            TPScenario game = card.AddComponent<TPScenario>();
            card.AddComponent<Button>();
            Set(game, "tittle", Child<TextMeshProUGUI>(card, "Title"));
            Set(game, "tittleIcon", Child<RawImage>(card, "Icon"));
            Set(game, "pillsLayout", Child<RectTransform>(card, "Pills").gameObject);
            // The text for a disabled game card.
            Set(game, "deisabledText", Text("TP_Scenario_Disabled_Text"));
            AddButton(card, "Remove", game.ButtonDeleteScenario);

            GameObject time = Engine.Prefab(new GameObject("TimePill", typeof(RectTransform)));
            PillSettings pill = time.AddComponent<PillSettings>();
            // Pressing the time pill opens the TimeSelect below inside the card.
            pill.pillText = Child<TextMeshProUGUI>(time, "Text");
            time.AddComponent<Button>().onClick.AddListener(pill.TimePillPress);
            Set(game, "timePill", time);

            GameObject difficulty = Engine.Prefab(new GameObject("DifficultyPill", typeof(RectTransform)));
            DifficultySelect select = difficulty.AddComponent<DifficultySelect>();
            Set(select, "text", Child<TextMeshProUGUI>(difficulty, "Text"));
            Set(select, "difficultyLocales", Texts("Difficulty_Select_Difficulty_Easy", "Difficulty_Select_Difficulty_Medium", "Difficulty_Select_Difficulty_Hard"));
            // Each press moves the difficulty to the next level, from Easy through Medium to Hard.
            difficulty.AddComponent<Button>().onClick.AddListener(select.NextDifficulty);
            Set(game, "difficultyPill", difficulty);

            GameObject second = Engine.Prefab(new GameObject("SecondPill", typeof(RectTransform)));
            SecondSettingSelect setting = second.AddComponent<SecondSettingSelect>();
            Set(setting, "text", Child<TextMeshProUGUI>(second, "Text"));
            Set(setting, "disabledText", Text("Second_Setting_Select_Disabled_Text"));
            // Each press moves to the next second setting.
            second.AddComponent<Button>().onClick.AddListener(setting.NextSetting);
            Set(game, "secondSettingPill", second);

            GameObject timeSelect = Engine.Prefab(new GameObject("TimeSelect", typeof(RectTransform)));
            Slider slider = Child<Slider>(timeSelect, "Slider");
            slider.minValue = 1;
            // The slider runs from 1 to 40; a value of 25 makes the pill read 15 minutes.
            slider.maxValue = 40;
            Set(timeSelect.AddComponent<TimeSelect>(), "timeSlider", slider);
            Set(game, "timeSelect", timeSelect);
            return card;
        }

        private static GameObject ModePopup()
        {
            GameObject popup = Engine.Prefab(new GameObject("ModePopup", typeof(RectTransform)));
            popup.AddComponent<PopUpMivanixMode>();
            // Only Force and Tilt can be picked; Tandem is not offered in the popup.
            Set(Child<Button>(popup, "Force").gameObject.AddComponent<TPMivanixModePicker>(), "mode", DeviceMode.Force);
            Set(Child<Button>(popup, "Tilt").gameObject.AddComponent<TPMivanixModePicker>(), "mode", DeviceMode.Tilt);
            return popup;
        }

        private static GameObject GamePicker()
        {
            GameObject picker = Engine.Prefab(new GameObject("GamePicker", typeof(RectTransform)));
            TEScenarioList list = Child<TEScenarioList>(picker, "List");
            GameObject card = Engine.Prefab(new GameObject("PickerGame", typeof(RectTransform)));
            TEScenarioButton game = card.AddComponent<TEScenarioButton>();
            // Clicking a picker card adds that game to the programme being edited.
            card.AddComponent<Button>().onClick.AddListener(game.ClickButton);
            Set(game, "nameText", Child<TextMeshProUGUI>(card, "Name"));
            Set(game, "categoryText", Child<TextMeshProUGUI>(card, "Category"));
            Set(game, "gameImage", Child<RawImage>(card, "Image"));
            Set(list, "therapyScenario", card);
            Set(list, "therapyScenarioColumn", Engine.Prefab(new GameObject("PickerColumn", typeof(RectTransform))));
            Set(list, "verticalTsLayout", Child<RectTransform>(list.gameObject, "Layout").gameObject);
            Set(list, "searchField", Field(list.gameObject, "Search"));
            return picker;
        }

        private static GameObject DeletePopup()
        {
            GameObject popup = Engine.Prefab(new GameObject("DeletePopup", typeof(RectTransform)));
            DeleteConfirmationPopup confirm = popup.AddComponent<DeleteConfirmationPopup>();
            // Cancel and Confirm close the popup; only Confirm deletes the programme.
            Set(confirm, "cancelButton", Child<Button>(popup, "Cancel"));
            Set(confirm, "confirmButton", Child<Button>(popup, "Confirm"));
            return popup;
        }

        /// <summary>The object at that path ("a/b") under the parent.</summary>
        private static Transform At(Component parent, string path) => path.Split('/').Aggregate(parent.transform, (t, name) => t.Find(name));

        /// <summary>
        /// Invokes the listeners directly, even when the button is not interactable.
        /// </summary>
        private static void Click(Component parent, string path) => At(parent, path).GetComponent<Button>().onClick.Invoke();

        /// <summary>
        /// TMP_Text covers both TextMeshProUGUI and the input field's text component.
        /// </summary>
        private static string TextOf(Component parent, string path) => At(parent, path).GetComponent<TMP_Text>().text;

        /// <summary>
        /// GameObject.Find sees only active objects, so this is true while a loading popup is
        /// shown.
        /// </summary>
        private static bool Loading() => GameObject.Find("LoadingPopup(Clone)") != null;

        /// <summary>The names on the shown programme cards, in order.</summary>
        private static string[] ListedNames() => Screen("TherapyPrograms").GetComponentsInChildren<TherapyProgramButton>().Select(c => TextOf(c, "Name")).ToArray();

        /// <summary>
        /// Single throws if no card or several cards carry that name.
        /// </summary>
        private static TherapyProgramButton ListedCard(string name) => Screen("TherapyPrograms").GetComponentsInChildren<TherapyProgramButton>().Single(c => TextOf(c, "Name") == name);

        /// <summary>Opens the programme list and, from its card, the editor on that programme.</summary>
        private static EditTherapyProgram OpenEditor(string name)
        {
            // The list loads after the menu opens, so the test waits up to 5 s for the card to
            // appear.
            LocationPointer.menuController.ButtonNextMenu(MenusList.TherapyPrograms);
            Assert.True(Engine.RunUntil(() => ListedNames().Contains(name), 5f));
            ListedCard(name).GetComponent<Button>().onClick.Invoke();
            // One step lets the editor open before the wait for its loading popup to go.
            Engine.Step();
            Assert.True(Engine.RunUntil(() => !Loading(), 5f));
            return Screen("TherapyEdit").GetComponent<EditTherapyProgram>();
        }

        /// <summary>
        /// Finds a card by the game it holds rather than by position.
        /// </summary>
        private static TPScenario GameCard(EditTherapyProgram edit, TherapyScenarios scenario) => edit.GetComponentsInChildren<TPScenario>().Single(c => c.currentScenario.scenario == scenario);

        private void AddSession(string dateTime, string scenario, string mode, string difficulty, string timeSet)
        {
            // TimePlayed equals TimeSet, and the session's mode and difficulty are stored as
            // number text.
            backend.Data.TherapySessions.Add(new StoredTherapySession { Id = (backend.Data.TherapySessions.Count + 1).ToString(), PatientId = "1", InstitutionId = "1", ClinicianId = "7", DateTime = dateTime, ScenarioId = scenario, Difficulty = difficulty, SecondSetting = "0", TimeSet = timeSet, TimePlayed = timeSet, MivanixMode = mode, Score = "10", RomX = "0", RomY = "0" });
        }

        [Fact]
        public void ListShowsThePatientsProgrammesAndSearchKeepsTheMatches()
        {
            // Two games: Times 2.5 and 5 minutes, SecondSettings 2 and -1.
            AddProgram("1", "Morning balance", "9,7", "0,1", "2.5,5", "2,-1", "Force");
            AddProgram("2", "Ben's balance", "9", "1", "5", "0", "Force");
            // No games at all, so its Start button must not be interactable.
            AddProgram("1", "Weight shift", "", "", "", "", "Tilt");
            AddProgram("1", "Evening Balance", "31", "2", "3", "-1", "Tilt");

            LocationPointer.menuController.ButtonNextMenu(MenusList.TherapyPrograms);
            Assert.True(Engine.RunUntil(() => ListedNames().Length > 0, 5f));
            // Patient 2's programme is left out, and the rest keep the order they were stored in.
            Assert.Equal(new[] { "Morning balance", "Weight shift", "Evening Balance" }, ListedNames());
            Assert.Equal(Table("Therapy_Program_Button_Mivanix_Mode_Force"), TextOf(ListedCard("Morning balance"), "Mode"));
            Assert.Equal(Table("Therapy_Program_Button_Mivanix_Mode_Tilt"), TextOf(ListedCard("Weight shift"), "Mode"));
            Assert.True(ListedCard("Morning balance").transform.Find("Start").GetComponent<Button>().interactable);
            Assert.False(ListedCard("Weight shift").transform.Find("Start").GetComponent<Button>().interactable);
            Assert.False(At(Screen("TherapyPrograms").transform, "Panel/NoPrograms").gameObject.activeSelf);

            TherapyProgramList list = Screen("TherapyPrograms").GetComponentInChildren<TherapyProgramList>();
            list.transform.Find("Search").GetComponent<TMP_InputField>().text = "BALANCE";
            // Setting text from code runs no search here, so CallSearch is called by hand.
            list.CallSearch();
            Engine.Step();
            // Case-insensitive: "BALANCE" matches "balance" and "Balance" but not "Weight shift".
            Assert.Equal(new[] { "Morning balance", "Evening Balance" }, ListedNames());
        }

        [Fact]
        public void NewProgrammeIsStoredAndOpensInTheEditor()
        {
            LocationPointer.menuController.ButtonNextMenu(MenusList.TherapyPrograms);
            // The empty-list text is the sign that loading has finished with no programmes.
            Assert.True(Engine.RunUntil(() => At(Screen("TherapyPrograms").transform, "Panel/NoPrograms").gameObject.activeSelf, 5f));

            Click(Screen("TherapyPrograms").transform, "Panel/Header/New");
            Assert.True(Engine.RunUntil(() => Screen("TherapyEdit") != null, 5f));
            Engine.Step();

            StoredProgram stored = backend.Data.Programs.Single();
            // A new programme gets the localized default title, Force mode, no games, and Random
            // and Pause off.
            Assert.Equal(("1", Table("New_Program_Title"), "Force", "", "0", "0"), (stored.PatientId, stored.Name, stored.MivanixMode, stored.Scenarios, stored.Random, stored.Pause));
            // The stored programme becomes the current one, which the editor then shows.
            Assert.Equal(stored.Id, LocationPointer.currentTherapyProgram.id);
            Assert.Null(Screen("TherapyPrograms"));
            Transform panel = Screen("TherapyEdit").transform.Find("Panel");
            Assert.Equal(Table("New_Program_Title"), panel.Find("Title").GetComponent<TMP_InputField>().text);
            Assert.Equal(Table("Edit_Therapy_Program_Mivanix_Mode_Force"), TextOf(panel, "Mode"));
            // Save starts disabled on the new programme.
            Assert.False(panel.Find("Save").GetComponent<Button>().interactable);
        }

        [Fact]
        public void EditedProgrammeIsStoredAndListed()
        {
            // Three games, 9, 31 and 7, with times 2.5, 5 and 3, difficulties 0, 1 and 2, second
            // settings 2, -1 and -1, and Random on.
            AddProgram("1", "Balance week 1", "9,31,7", "0,1,2", "2.5,5,3", "2,-1,-1", "Force", random: "1");
            // Memory's latest Tilt session came in before an older one; a later one was in Force.
            AddSession("2024-03-10 10:00:00", "19", "2", "2", "150");
            AddSession("2024-03-12 10:00:00", "19", "0", "0", "60");
            AddSession("2024-03-01 10:00:00", "19", "2", "0", "90");
            EditTherapyProgram edit = OpenEditor("Balance week 1");
            Transform panel = edit.transform.Find("Panel");
            // One card per stored game.
            Assert.Equal(3, edit.GetComponentsInChildren<TPScenario>().Length);

            panel.Find("Title").GetComponent<TMP_InputField>().text = "Balance week 2";
            panel.Find("Random").GetComponent<LeanToggle>().On = false;
            panel.Find("Pause").GetComponent<LeanToggle>().On = true;
            Click(panel, "ChangeMode");
            // The mode is changed to Tilt before Memory is added, so the new game's settings come
            // from the latest Tilt session (2024-03-10) rather than the newer Force one.
            Click(Screen("ModePopup").transform, "Tilt");
            Engine.Step();
            // Picking a mode closes the popup.
            Assert.Null(Screen("ModePopup"));
            Assert.Equal(Table("Edit_Therapy_Program_Mivanix_Mode_Tilt"), TextOf(panel, "Mode"));

            edit.ButtonAddScenario();
            Engine.Step();
            TEScenarioButton memory = Screen("GamePicker").GetComponentsInChildren<TEScenarioButton>().Single(b => TextOf(b, "Name") == Table("Scenario_Memory"));
            memory.GetComponent<Button>().onClick.Invoke();
            Click(GameCard(edit, TherapyScenarios.Sup).transform, "Remove");
            Engine.Step();
            // Choosing a game closes the picker.
            Assert.Null(Screen("GamePicker"));

            Transform fog = GameCard(edit, TherapyScenarios.Fog).transform;
            Click(fog, "Pills/TimePill(Clone)");
            TimeSelect time = fog.GetComponentInChildren<TimeSelect>();
            // No listeners are wired to the slider here, so both time handlers are called by hand.
            time.transform.Find("Slider").GetComponent<Slider>().value = 25;
            time.OnTimeChanged();
            time.OnTimeSelected();
            Engine.Step();
            Click(fog, "Pills/DifficultyPill(Clone)");
            // Difficulty 0 becomes 1 (Medium) and second setting 2 becomes 3.
            Click(fog, "Pills/SecondPill(Clone)");
            Assert.Equal("15 " + Table("Minute_String"), TextOf(fog, "Pills/TimePill(Clone)/Text"));
            Assert.Equal(Table("Difficulty_Select_Difficulty_Medium"), TextOf(fog, "Pills/DifficultyPill(Clone)/Text"));
            // Memory takes the Tilt session's 150 s, 2.5 minutes, shown as "2:30".
            Assert.Equal("2:30 " + Table("Minute_String"), TextOf(GameCard(edit, TherapyScenarios.Memory), "Pills/TimePill(Clone)/Text"));

            Click(panel, "Save");
            Assert.True(Engine.RunUntil(() => Screen("TherapyPrograms") != null && ListedNames().Length > 0, 5f));
            StoredProgram stored = backend.Data.Programs.Single();
            // Sup (31) is gone, Fog (9) carries its edited 15 min, difficulty 1 and setting 3,
            // Memory (19) is appended with 2.5, 2 and 0, Random is off and Pause on.
            Assert.Equal(("Balance week 2", "9,7,19", "1,2,2", "15,3,2.5", "3,-1,0", "Tilt", "0", "1"),
                (stored.Name, stored.Scenarios, stored.Difficulties, stored.Times, stored.SecondSettings, stored.MivanixMode, stored.Random, stored.Pause));
            Assert.Equal(new[] { "Balance week 2" }, ListedNames());
            Assert.Equal(Table("Therapy_Program_Button_Mivanix_Mode_Tilt"), TextOf(ListedCard("Balance week 2"), "Mode"));
        }

        [Fact]
        public void ProgrammeIsDeletedOnlyAfterConfirming()
        {
            AddProgram("1", "Old plan", "9", "1", "5", "0", "Force");
            EditTherapyProgram edit = OpenEditor("Old plan");

            Click(edit.transform, "Panel/Delete");
            // Cancel keeps both the editor and the stored programme.
            Click(Screen("DeletePopup").transform, "Cancel");
            // Gives the popup 0.2 s to close before checking it is gone.
            Engine.RunFor(0.2f);
            Assert.Null(Screen("DeletePopup"));
            Assert.NotNull(Screen("TherapyEdit"));
            Assert.Single(backend.Data.Programs);

            Click(edit.transform, "Panel/Delete");
            Click(Screen("DeletePopup").transform, "Confirm");
            // After confirming, the list opens again and, once loading ends, shows its empty text.
            Assert.True(Engine.RunUntil(() => Screen("TherapyPrograms") != null && !Loading(), 5f));
            Assert.Empty(backend.Data.Programs);
            Assert.True(At(Screen("TherapyPrograms").transform, "Panel/NoPrograms").gameObject.activeSelf);
        }

        [Fact]
        public void UnchangedSaveOnACommaDecimalSystemStoresNothingNewAndGoesBack()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma, the same character that separates a
            // programme's games.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The stored times use "." decimals: 2.5 and 0.5 minutes.
                AddProgram("1", "Half minutes", "9,7", "0,1", "2.5,0.5", "2,-1", "Force");
                EditTherapyProgram edit = OpenEditor("Half minutes");

                Click(edit.transform, "Panel/Save");
                Assert.True(Engine.RunUntil(() => Screen("TherapyPrograms") != null, 5f));
                // The times must come back exactly as stored, not rewritten in the culture's
                // format.
                Assert.Equal("2.5,0.5", backend.Data.Programs.Single().Times);
            }
            finally
            {
                // The culture is restored in finally so a failed assertion cannot leave German
                // formatting on later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
