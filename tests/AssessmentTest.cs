using System;
using System.Collections.Generic;
using Assessments;
using BoardService;
using Control;
using Main;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A signed-in session with a selected patient (height 180 cm), the LoggingHandler of the boot
    /// scene, and an assessment scene built as its scene file would be: the AssessmentUI with the
    /// setup, positioning and results panels, and the runner under test. The assessment is opened
    /// from the assessment list, as the user does.
    /// </summary>
    public abstract class AssessmentTest : AppTest
    {
        protected const string PatientId = "1";
        protected const float PatientHeight = 1.8f;

        /// <summary>The scene's AssessmentUI and runner, once the scene is loaded.</summary>
        protected AssessmentUI ui;
        protected AbstractAssessment runner;

        protected AssessmentTest()
        {
            DBManager.username = "anovak";
            DBManager.clinicianID = "7";
            DBManager.institutionID = "1";
            backend.Data.Patients.Add(new Backend.StoredPatient { Id = PatientId, InstitutionId = "1", Name = "Ivan", Surname = "Horvat", Date = "1970-05-04", Gender = "Male", Height = "180", Injury = "Other" });
            LocationPointer.currentPatient.SelectPatient(new Patient(PatientId, "Ivan", "Horvat", "1970-05-04", "Male", "180", "Other", ""));
        }

        #region The assessment list

        /// <summary>The assessment list screen with its card and column prefabs and the search field.</summary>
        protected static AssessmentsList ShowAssessmentsList()
        {
            GameObject card = Engine.Prefab(new GameObject("AssessmentCard", typeof(RectTransform)));
            card.AddComponent<Button>();
            AssessmentButton button = card.AddComponent<AssessmentButton>();
            Set(button, "tName", Child<TextMeshProUGUI>(card, "Name"));
            Set(button, "tMode", Child<TextMeshProUGUI>(card, "Mode"));
            Set(button, "mivanixModeIcon", Child<RawImage>(card, "Icon"));
            Texture[] icons = new Texture[9];
            for (int i = 0; i < icons.Length; i++) icons[i] = new Texture { name = "AssessmentIcon" + (i + 1) };
            Set(button, "assessmentIcons", icons);
            Set(button, "mivanixModeText", new List<LocalizedString> { Text("Assessment_Button_Mivanix_Mode_Force") });

            GameObject column = Engine.Prefab(new GameObject("AssessmentsColumn", typeof(RectTransform)));

            AssessmentsList list = Show<AssessmentsList>("Assessments");
            Set(list, "Assessment", card);
            Set(list, "AssessmentsColumn", column);
            Set(list, "verticalAsLayout", Child<RectTransform>(list.gameObject, "Layout").gameObject);
            Set(list, "searchField", Child<TMP_InputField>(list.gameObject, "Search"));
            return list;
        }

        /// <summary>The cards shown, column by column.</summary>
        protected static List<AssessmentButton> Cards(AssessmentsList list)
        {
            List<AssessmentButton> cards = new List<AssessmentButton>();
            foreach (Transform column in list.transform.Find("Layout"))
            {
                foreach (Transform card in column) cards.Add(card.GetComponent<AssessmentButton>());
            }
            return cards;
        }

        protected static string CardName(AssessmentButton card) => card.transform.Find("Name").GetComponent<TextMeshProUGUI>().text;

        /// <summary>Opens the assessment from its card and waits for its scene to start.</summary>
        protected void OpenFromList(AssessmentType type)
        {
            AssessmentsList list = ShowAssessmentsList();
            string name = ScenarioInformation.GetLocalisedAssessmentName(type);
            Assert.True(Engine.RunUntil(() => Cards(list).Exists(c => CardName(c) == name), 5f));
            Click(Cards(list).Find(c => CardName(c) == name).GetComponent<Button>());
            Assert.True(Engine.RunUntil(() => ui != null && Setup.gameObject.activeInHierarchy, 5f));
            Engine.Step();
        }

        #endregion

        #region The assessment scene

        /// <summary>
        /// Registers the assessment's scene: the AssessmentUI with its panels and the runner T, of
        /// that type, wired by the test like its scene (buttons, cursor, targets...).
        /// </summary>
        protected void RegisterAssessment<T>(AssessmentType type, Action<T> wire) where T : AbstractAssessment
        {
            RegisterAssessment(ScenarioInformation.GetAssessmentSceneName(type), type, wire);
        }

        /// <summary>The same, under a scene name of the host's choosing.</summary>
        protected void RegisterAssessment<T>(string sceneName, AssessmentType type, Action<T> wire) where T : AbstractAssessment
        {
            Engine.RegisterScene(sceneName, () =>
            {
                GameObject root = new GameObject("Assessment", typeof(RectTransform));
                ui = root.AddComponent<AssessmentUI>();
                Set(ui, "_setup", SetupPanel(root));
                Set(ui, "_positioning", PositioningPanel(root));

                GameObject results = Child<RectTransform>(root, "Results").gameObject;
                results.SetActive(false);
                Set(ui, "_resultsPanel", results);
                List<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
                for (int i = 0; i < 6; i++) texts.Add(Child<TextMeshProUGUI>(results, "Result" + i));
                Set(ui, "_resultTexts", texts);
                Set(ui, "_saveButton", Child<Button>(results, "Save"));
                Set(ui, "_repeatButton", Child<Button>(results, "Repeat"));
                AddGraph(type, results);

                T assessment = Child<T>(root, type.ToString());
                Set(assessment, "_type", type);
                Set(assessment, "_assessmentUI", ui);
                wire(assessment);
                runner = assessment;
            });
        }

        private static AssessmentSetup SetupPanel(GameObject root)
        {
            AssessmentSetup setup = Child<AssessmentSetup>(root, "Setup");
            GameObject s = setup.gameObject;
            GameObject popup = Engine.Prefab(new GameObject("InfoPopup", typeof(RectTransform)));
            Set(popup.AddComponent<AssessmentPopup>(), "_text", Child<TextMeshProUGUI>(popup, "Text"));
            Set(setup, "_infoPopup", popup);
            Set(setup, "_popupHolder", Child<RectTransform>(s, "PopupHolder").gameObject);

            GameObject feet = Child<RectTransform>(s, "FeetPositioning").gameObject;
            feet.SetActive(false);
            Set(setup, "_feetPositioning", feet);
            Set(setup, "_feetPositioningSelector", Selector(feet, "Height"));

            GameObject stabilometry = Child<RectTransform>(s, "Stabilometry").gameObject;
            stabilometry.SetActive(false);
            Set(setup, "_stabilometry", stabilometry);
            Set(setup, "_stabilometryPrimChoice", Choice(stabilometry, "Pose", 3));
            Set(setup, "_stabilometrySecChoice", Choice(stabilometry, "Leg", 2));
            Set(setup, "_stabilometrySelector", Selector(stabilometry, "Duration"));

            MultipleChoiceScript limits = Choice(s, "Limits", 3);
            limits.gameObject.SetActive(false);
            Set(setup, "_limitsChoices", limits);
            SelectorScript stepping = Selector(s, "SteppingDuration");
            stepping.gameObject.SetActive(false);
            Set(setup, "_steppingSelector", stepping);

            Child<Button>(s, "Begin").onClick.AddListener(setup.ButtonBeginAssessment);
            Child<Button>(s, "Back").onClick.AddListener(setup.ButtonBack);
            Child<Button>(s, "Info").onClick.AddListener(setup.ButtonInfo);
            return setup;
        }

        /// <summary>A stepper whose buttons call IncreaseValue, as in its prefab.</summary>
        private static SelectorScript Selector(GameObject parent, string name)
        {
            SelectorScript selector = Child<SelectorScript>(parent, name);
            GameObject s = selector.gameObject;
            Button decrease = Child<Button>(s, "Decrease");
            Button increase = Child<Button>(s, "Increase");
            decrease.onClick.AddListener(() => selector.IncreaseValue(false));
            increase.onClick.AddListener(() => selector.IncreaseValue(true));
            Set(selector, "_decreaseButton", decrease);
            Set(selector, "_increaseButton", increase);
            Set(selector, "_selectorText", Child<TextMeshProUGUI>(s, "Value"));
            Set(selector, "_selectorTitle", Child<TextMeshProUGUI>(s, "Title"));
            return selector;
        }

        /// <summary>Toggles with their mark (child 0 / child 0) and label (child 1), each selecting its index.</summary>
        private static MultipleChoiceScript Choice(GameObject parent, string name, int count)
        {
            MultipleChoiceScript choice = Child<MultipleChoiceScript>(parent, name);
            Toggle[] toggles = new Toggle[count];
            for (int i = 0; i < count; i++)
            {
                int index = i;
                toggles[i] = Child<Toggle>(choice.gameObject, "Choice" + i);
                Child<Image>(Child<RectTransform>(toggles[i].gameObject, "Background").gameObject, "Mark");
                Child<TextMeshProUGUI>(toggles[i].gameObject, "Label");
                toggles[i].onValueChanged.AddListener(on => { if (on) choice.SelectValue(index); });
            }
            Set(choice, "title", Child<TextMeshProUGUI>(choice.gameObject, "Title"));
            Set(choice, "choices", toggles);
            return choice;
        }

        private static AssessmentPositioning PositioningPanel(GameObject root)
        {
            AssessmentPositioning positioning = Child<AssessmentPositioning>(root, "Positioning");
            GameObject p = positioning.gameObject;
            foreach (string image in new[] { "boardImage", "smallFeet", "mediumFeet", "largeFeet", "leftFoot", "rightFoot", "anklesTouching", "relaxedImage", "tandemBoardImage", "rightFront", "leftFront", "relaxedText" })
            {
                Set(positioning, image, Child<RectTransform>(p, image).gameObject);
            }
            Child<Button>(p, "Back").onClick.AddListener(positioning.ButtonBack);
            Child<Button>(p, "Continue").onClick.AddListener(positioning.ButtonContinue);
            p.SetActive(false);
            return positioning;
        }

        /// <summary>The results panel's graph for the assessments that have one.</summary>
        private void AddGraph(AssessmentType type, GameObject results)
        {
            switch (type)
            {
                case AssessmentType.Stabilometry:
                    StabilometryGraph stabilometry = Child<StabilometryGraph>(results, "StabilometryGraph");
                    WireStabilometryGraph(stabilometry);
                    Set(ui, "_stabilometryGraph", stabilometry);
                    break;
                case AssessmentType.LimitsOfStability:
                    LimitsOfStabilityGraph limits = Child<LimitsOfStabilityGraph>(results, "LimitsGraph");
                    WireLimitsGraph(limits);
                    Set(ui, "_limitsOfStabilityGraph", limits);
                    break;
                case AssessmentType.Symmetry:
                    SymmetryGraph symmetry = Child<SymmetryGraph>(results, "SymmetryGraph");
                    WMG_Axis_Graph bars = Graph(symmetry.gameObject, 100f);
                    bars.groups.Add("");
                    bars.groups.Add("");
                    Set(symmetry, "_series", Series(bars, "Bars"));
                    Set(ui, "_symmetryGraph", symmetry);
                    break;
            }
        }



        /// <summary>The parts of a runner that every one has: its beep.</summary>
        protected static void Beep(AbstractAssessment assessment)
        {
            Set(assessment, "_audioSource", assessment.gameObject.AddComponent<AudioSource>());
            Set(assessment, "_beepHR", new AudioClip { name = "Beep" });
        }

        protected AssessmentSetup Setup => ui.GetComponentInChildren<AssessmentSetup>(true);

        protected GameObject Panel(string name) => ui.transform.Find(name).gameObject;

        protected Button SaveButton => Panel("Results").transform.Find("Save").GetComponent<Button>();

        protected Button RepeatButton => Panel("Results").transform.Find("Repeat").GetComponent<Button>();

        protected bool ResultsShown => ui != null && Panel("Results").activeInHierarchy;

        protected string ResultText(int index) => Panel("Results").transform.Find("Result" + index).GetComponent<TextMeshProUGUI>().text;

        /// <summary>The runner's own control (button, cursor...) by name.</summary>
        protected T RunnerPart<T>(string name) where T : Component => runner.transform.Find(name).GetComponent<T>();

        /// <summary>Setup's Begin, then positioning's Continue: the runner is set up.</summary>
        protected void BeginAssessment()
        {
            Click(Setup.transform.Find("Begin").GetComponent<Button>());
            Assert.True(Panel("Positioning").activeSelf);
            Click(Panel("Positioning").transform.Find("Continue").GetComponent<Button>());
            Engine.Step();
        }

        /// <summary>Presses a button as the user does: only a shown, interactable one.</summary>
        protected static void Click(Button button)
        {
            Assert.True(button.gameObject.activeInHierarchy, button.name + " is not shown");
            Assert.True(button.interactable, button.name + " is not interactable");
            button.onClick.Invoke();
        }

        /// <summary>Waits for the results panel, failing after the timeout.</summary>
        protected void WaitForResults(float seconds)
        {
            Assert.True(Engine.RunUntil(() => ResultsShown, seconds), "no results shown");
        }

        /// <summary>Saves the shown results; when the runner has no next trial, waits for the scene to close.</summary>
        protected void Save()
        {
            bool last = !runner.continueAssessmentOnSave;
            Click(SaveButton);
            if (last) WaitForExit();
        }

        protected void WaitForExit()
        {
            Assert.True(Engine.RunUntil(() => ui == null, 10f), "the assessment scene did not close");
            Engine.Step();
        }

        #endregion

        #region The board

        /// <summary>
        /// The four plate loads for a centre of pressure at (x, y) metres from the middle of the
        /// board (x to the right, y forward) under that total load.
        /// </summary>
        protected static BoardSample Stance(float x, float y, float total = 700f)
        {
            float right = (x + 0.202f) / 0.404f;
            float forward = (y + 0.202f) / 0.404f;
            return new BoardSample
            {
                loads = new[] { total * (1 - right) * (1 - forward), total * right * (1 - forward), total * (1 - right) * forward, total * right * forward }
            };
        }

        /// <summary>The loads under the left and right feet, split evenly front to back.</summary>
        protected static BoardSample Loads(float left, float right) =>
            new BoardSample { loads = new[] { left / 2f, right / 2f, left / 2f, right / 2f } };

        /// <summary>The board sends this sample; returns once Movement has read it.</summary>
        protected void Send(BoardSample sample)
        {
            board.SetSamples(sample);
            Assert.True(Engine.RunUntil(() => LocationPointer.qTCommunication.rawForce[1, 1] == sample.loads[3] && LocationPointer.qTCommunication.rawForce[0, 0] == sample.loads[0], 5f));
            Engine.Step();
        }

        /// <summary>The metres from the middle that the limits of stability cursor shows as that angle.</summary>
        protected static float Metres(float degrees) => Mathf.Sin(degrees * Mathf.PI / 180f) * PatientHeight * 0.5527f;

        #endregion

        #region What was stored

        /// <summary>The patient's assessment sessions as the analysis lists them.</summary>
        protected static AssessmentAnalysisResults ListSessions()
        {
            string reply = null;
            LocationPointer.connectionTimeoutHandler.ListAssessmentSessions(r => reply = r, PatientId, LocationPointer.menuController.transform);
            Assert.True(Engine.RunUntil(() => reply != null, 5f));
            return new AssessmentAnalysisResults(reply);
        }

        /// <summary>The reply the report reads for one session: its result and raw payloads.</summary>
        protected static string CompleteSession(string id)
        {
            string reply = null;
            LocationPointer.connectionTimeoutHandler.GetCompleteAssessmentSession(r => reply = r, id, LocationPointer.menuController.transform);
            Assert.True(Engine.RunUntil(() => reply != null, 5f));
            Assert.True((bool)JObject.Parse(reply)["ok"]);
            return reply;
        }

        #endregion
    }
}
