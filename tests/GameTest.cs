/*
 * Sets up a signed-in clinician session with one patient stored in the test backend and selected
 * in the app, and builds a GameUI prefab whose fields are wired by name as a scene would wire
 * them. RegisterGame builds that prefab once and hands it to the game scene's builder on each
 * load. WaitForGameUI then finds the running copy, and Play presses its forward button. A game
 * test registers its scene, starts the game, waits for the UI and only then plays.
 */
using System;
using Control;
using Control.Games;
using Control.Positioning;
using Games;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A signed-in session with a selected patient, and the in-game UI prefab (overlay and range of
    /// motion panel) that every game controller instantiates.
    /// </summary>
    public abstract class GameTest : AppTest
    {
        protected const string PatientId = "1";

        /// <summary>
        /// The stored patient and the selected Patient share PatientId and details, so the app's
        /// selection matches a record the backend holds.
        /// </summary>
        protected GameTest()
        {
            DBManager.username = "anovak";
            DBManager.clinicianID = "7";
            DBManager.institutionID = "1";
            backend.Data.Patients.Add(new Backend.StoredPatient { Id = PatientId, InstitutionId = "1", Name = "Ivan", Surname = "Horvat", Date = "1970-05-04", Gender = "Male", Height = "180", Injury = "Other" });
            LocationPointer.currentPatient.SelectPatient(new Patient(PatientId, "Ivan", "Horvat", "1970-05-04", "Male", "180", "Other", ""));
        }

        /// <summary>The GameUI prefab: its GameOverlay and its ROMController panel with both setters.</summary>
        protected static GameObject GameUIPrefab()
        {
            // The running copy of this template is named GameUI(Clone), which is the name
            // WaitForGameUI searches for.
            GameObject ui = Engine.Prefab(new GameObject("GameUI", typeof(RectTransform)));
            GameUI gameUI = ui.AddComponent<GameUI>();

            GameOverlay overlay = Child<GameOverlay>(ui, "Overlay");
            GameObject o = overlay.gameObject;
            // Fields are set by their serialized names, so renaming a field in GameOverlay,
            // ROMController or ROMSetter means renaming the string here too.
            Set(overlay, "_timeTMP", Child<TextMeshProUGUI>(o, "Time"));
            Set(overlay, "_scoreTMP", Child<TextMeshProUGUI>(o, "Score"));
            Set(overlay, "_pauseScreenBlocker", Child<RectTransform>(o, "PauseBlocker").gameObject);
            // The game-over window starts hidden; tests treat it becoming active as the end of a
            // game.
            GameObject end = Child<RectTransform>(o, "GameOver").gameObject;
            end.SetActive(false);
            Set(overlay, "_gameOverScreenBlocker", end);
            Set(overlay, "_endWindowTimeTMP", Child<TextMeshProUGUI>(end, "EndTime"));
            Set(overlay, "_endWindowScoreTMP", Child<TextMeshProUGUI>(end, "EndScore"));
            Set(overlay, "_endProgramButton", Child<Button>(end, "EndProgram"));
            Set(overlay, "_exitButtonText", Child<TextMeshProUGUI>(end, "ExitText"));
            Set(overlay, "exitButtonTextLocalized", Text("Game_Overlay_Exit_Button_Text"));
            Set(overlay, "continueButtonTextLocalized", Text("Game_Overlay_Continue_Button_Text"));
            Set(overlay, "_settingsButton", Child<Button>(o, "Settings").gameObject);
            Set(overlay, "_RomButtonsHolder", Child<RectTransform>(o, "RomButtons").gameObject);
            // The centre and range of motion buttons are separate templates handed to the overlay,
            // not children of it.
            GameObject center = Engine.Prefab(new GameObject("CenterButton", typeof(RectTransform)));
            center.AddComponent<Control.ROM.CenterButtonScript>();
            Set(overlay, "_centerButton", center);
            GameObject rom = Engine.Prefab(new GameObject("RomButton", typeof(RectTransform)));
            rom.AddComponent<Control.ROM.ROMButtonScript>();
            Set(overlay, "_romButton", rom);
            gameUI.gameOverlay = overlay;

            ROMController panel = Child<ROMController>(ui, "ROM");
            GameObject p = panel.gameObject;
            Set(panel, "_backButton", Child<Button>(p, "Back"));
            Set(panel, "_forwardButton", Child<Button>(p, "Forward"));
            Set(panel, "_centerButton", Child<Button>(p, "Center"));
            Set(panel, "_deviceModeImage", Child<Image>(p, "Mode"));
            // One icon for each device mode, named Force, Tandem and Tilt in that order.
            Set(panel, "_deviceModeIcons", new[] { new Sprite { name = "Force" }, new Sprite { name = "Tandem" }, new Sprite { name = "Tilt" } });
            Set(panel, "_MLSetter", Setter(p, "ML"));
            Set(panel, "_APSetter", Setter(p, "AP"));
            Set(panel, "_ROMSquare", Child<RectTransform>(p, "Square"));
            gameUI.romSetter = panel;
            return ui;
        }

        /// <summary>
        /// Builds one axis setter, ML or AP, with its bar, plus and minus buttons and text as its
        /// own children.
        /// </summary>
        private static ROMSetter Setter(GameObject panel, string name)
        {
            ROMSetter setter = Child<ROMSetter>(panel, name);
            Set(setter, "_selectedRomBar", Child<RectTransform>(setter.gameObject, "Bar"));
            Set(setter, "_increaseButton", Child<Button>(setter.gameObject, "Plus"));
            Set(setter, "_decreaseButton", Child<Button>(setter.gameObject, "Minus"));
            Set(setter, "_romText", Child<TextMeshProUGUI>(setter.gameObject, "Text"));
            return setter;
        }

        /// <summary>Registers a game scene; the builder gets the GameUI prefab to hand to its controller.</summary>
        protected static void RegisterGame(TherapyScenarios scenario, Action<GameObject> builder)
        {
            // The prefab is built at registration, before any scene loads, and the same object
            // goes to the builder on every load.
            GameObject gameUI = GameUIPrefab();
            Engine.RegisterScene(ScenarioInformation.GetSceneName(scenario), () => builder(gameUI));
        }

        /// <summary>The running game's UI once its scene is up and the range of motion panel has started.</summary>
        protected static GameUI WaitForGameUI()
        {
            // The extra step after the copy appears lets the range of motion panel start, so Play
            // does not press a button on a panel that has not started yet.
            Assert.True(Engine.RunUntil(() => GameObject.Find("GameUI(Clone)") != null, 5f));
            Engine.Step();
            return GameObject.Find("GameUI(Clone)").GetComponent<GameUI>();
        }

        /// <summary>Presses the range of motion panel's forward button, as the user does to start playing.</summary>
        protected static void Play(GameUI gameUI)
        {
            // Invokes the click listeners directly, with no pointer event.
            gameUI.romSetter.transform.Find("Forward").GetComponent<Button>().onClick.Invoke();
        }
    }
}
