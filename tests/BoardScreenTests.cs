/*
 * Checks the board-facing screens against the simulated board link: initialization and offsets,
 * the device status icons and disconnect popup, and the Force/Tilt mode picker across a restart.
 * It also covers the Alt+T board test screen and the range-of-motion panel in Force and in Tilt.
 * Screens are built in code from empty prefabs, wired by field name with Set, and passed to Menu
 * before the test navigates to them. Samples enter through Send, which waits until
 * LocationPointer.qTCommunication holds them. The chosen mode comes back out as
 * board.LastStatus[2].
 */
using System.Collections.Generic;
using BoardService;
using Control;
using Control.Positioning;
using Control.ROM;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// State lives in LocationPointer's movement, qTCommunication and menuController, which the
    /// tests read and change directly.
    /// </summary>
    public class BoardScreenTests : AppTest
    {
        /// <summary>
        /// Loads go in plate order [0,0], [1,0], [0,1], [1,1], matching the offset table checked
        /// after initialization.
        /// </summary>
        private static BoardSample Loads(float f00, float f10, float f01, float f11) =>
            new BoardSample { loads = new[] { f00, f10, f01, f11 } };

        /// <summary>Sends the sample and runs frames until the board link holds its load on plate [1,0], then one frame more for Movement.</summary>
        private void Send(BoardSample sample)
        {
            // Only the [1,0] load and the presence flag are waited on. A sample that agrees with
            // the held one on both passes at once, before the rest of it is read.
            board.SetSamples(sample);
            Assert.True(Engine.RunUntil(() => LocationPointer.qTCommunication.rawForce[1, 0] == sample.loads[1] && LocationPointer.qTCommunication.presentPlate == sample.present, 5f));
            Engine.Step();
        }

        /// <summary>
        /// Creates a named child Button, adds the listener, and returns the button so it can be
        /// wired into a field.
        /// </summary>
        private static Button Button(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
        {
            Button button = Child<Button>(parent, name);
            button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// The main menu's Assessment and Therapy buttons start off. Clicking Initialize disables
        /// it, switches Tilt to Force and takes the held loads as offsets. The main menu returns no
        /// sooner than 0.75 s later, with both buttons on.
        /// </summary>
        [Fact]
        public void InitializeTakesTheLoadsAsOffsetSetsForceAndOpensTheMainMenuAfterAMoment()
        {
            GameObject main = Menu(MenusList.Main, Engine.Prefab(new GameObject("Main", typeof(RectTransform))));
            InitializationHandler handler = main.AddComponent<InitializationHandler>();
            Set(handler, "_assessmentButton", Child<Button>(main, "Assessment"));
            Set(handler, "_therapyButton", Child<Button>(main, "Therapy"));
            GameObject init = Menu(MenusList.Initialization, Engine.Prefab(new GameObject("Initialization", typeof(RectTransform))));
            InitializationMaster master = init.AddComponent<InitializationMaster>();
            Set(master, "initializationButton", Button(init, "Initialize", master.InitializeButtonClick));
            Send(Loads(100f, 120f, 140f, 160f));
            // Starting in Tilt makes the switch to Force visible in the assertion below.
            LocationPointer.movement.deviceMode = DeviceMode.Tilt;

            LocationPointer.menuController.ButtonNextMenu(MenusList.Main);
            Engine.RunFrames(2);
            Assert.False(Screen("Main").transform.Find("Assessment").GetComponent<Button>().interactable);
            Assert.False(Screen("Main").transform.Find("Therapy").GetComponent<Button>().interactable);

            LocationPointer.menuController.ButtonNextMenu(MenusList.Initialization);
            Engine.Step();
            Button initialize = Screen("Initialization").transform.Find("Initialize").GetComponent<Button>();
            float clicked = Time.time;
            // Invoking onClick runs InitializeButtonClick directly, without a frame, so the mode
            // and offset changes checked next are immediate.
            initialize.onClick.Invoke();

            Assert.False(initialize.interactable);
            Assert.Equal(DeviceMode.Force, LocationPointer.movement.deviceMode);
            // Loads (100, 120, 140, 160) give offset[0,0] = 100, [1,0] = 120, [0,1] = 140 and
            // [1,1] = 160.
            Assert.Equal(new float[,] { { 100f, 140f }, { 120f, 160f } }, LocationPointer.movement.offset);
            Assert.True(Engine.RunUntil(() => Screen("Main") != null, 2f));
            Assert.True(Time.time - clicked >= 0.75f);
            Engine.Step();
            Assert.True(Screen("Main").transform.Find("Assessment").GetComponent<Button>().interactable);
            Assert.True(Screen("Main").transform.Find("Therapy").GetComponent<Button>().interactable);
            Assert.Equal(0.0004f, LocationPointer.movement.sumForce);
            // The Force mode reaches the board as status entry 2, sent as a float.
            Assert.True(Engine.RunUntil(() => board.LastStatus[2] == (float)DeviceMode.Force, 2f));
        }

        [Fact]
        public void DeviceStatusFollowsThePlateAndAGameSceneGetsTheDisconnectPopupWhileThePlateIsGone()
        {
            // With no plate, the battery icon shows the no-signal sprite and the signal icon is
            // hidden.
            Send(new BoardSample { present = false });
            DeviceStatus status = Show<DeviceStatus>("DeviceStatus");
            Image battery = Child<Image>(status.gameObject, "Battery"), signal = Child<Image>(status.gameObject, "Signal");
            List<Sprite> batteries = new List<Sprite>(), signals = new List<Sprite>();
            // Eight battery sprites and four signal sprites. The sample with battery 50 and rssi
            // 190 must pick the fifth battery sprite and the third signal sprite.
            for (int i = 0; i < 8; i++) batteries.Add(new Sprite { name = "Battery" + i });
            for (int i = 0; i < 4; i++) signals.Add(new Sprite { name = "Signal" + i });
            Sprite noSignal = new Sprite { name = "NoSignal" }, loading = new Sprite { name = "Loading" };
            Set(status, "_batteryIcon", battery);
            Set(status, "_signalIcon", signal);
            Set(status, "_battery", batteries);
            Set(status, "_signal", signals);
            Set(status, "_noSignal", noSignal);
            Set(status, "_loadingSignal", loading);
            Engine.Step();
            Assert.Same(noSignal, battery.sprite);
            Assert.False(signal.enabled);

            Send(new BoardSample { battery = 50f, rssi = 190f });
            // A returning plate first shows the loading sprite, then the battery level within 2 s.
            Assert.Same(loading, battery.sprite);
            Assert.True(Engine.RunUntil(() => battery.sprite != loading, 2f));
            Assert.Same(batteries[4], battery.sprite);
            Assert.True(signal.enabled);
            Assert.Same(signals[2], signal.sprite);

            // The Lights scene holds a GameCanvas with GameOverlaySensorStatus and is loaded
            // additively over the menu. While the plate is present no popup exists.
            Engine.RegisterScene(SceneNames.Lights, () => Add<GameOverlaySensorStatus>("GameCanvas"));
            SceneManager.LoadScene(SceneNames.Lights, LoadSceneMode.Additive);
            Engine.RunFrames(2);
            Assert.Null(GameObject.Find("SensorDisconnectPopup(Clone)"));

            // Losing the plate while the scene runs spawns the disconnect popup under GameCanvas
            // with its title text, and resets the battery icon to no signal.
            Send(new BoardSample { present = false });
            GameObject popup = GameObject.Find("SensorDisconnectPopup(Clone)");
            Assert.NotNull(popup);
            Assert.Equal("GameCanvas", popup.transform.parent.name);
            Assert.Equal("Mivanix", popup.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Same(noSignal, battery.sprite);

            // A default sample brings the plate back, and the same popup object is then inactive.
            Send(new BoardSample());
            Engine.Step();
            Assert.False(popup.activeSelf);
        }

        /// <summary>The free-play screen's mode button, with its text and icon, and the popup of its two choices.</summary>
        private static GameObject ModeScreen()
        {
            // The button's Face child carries the text and icon that ModeText and ModeIcon read.
            // The popup holds one picker per mode, named after that mode, whose button runs
            // ButtonAction.
            GameObject screen = Engine.Prefab(new GameObject("FreePlay", typeof(RectTransform)));
            MivanixModeButton modeButton = screen.AddComponent<MivanixModeButton>();
            Button button = Button(screen, "Mode", modeButton.ShowChangeMivanixMode);
            GameObject face = Child<RectTransform>(button.gameObject, "Face").gameObject;
            Child<TextMeshProUGUI>(face, "Text");
            Child<Image>(face, "Icon");
            GameObject popup = Engine.Prefab(new GameObject("ModePopup", typeof(RectTransform)));
            foreach (DeviceMode mode in new[] { DeviceMode.Force, DeviceMode.Tilt })
            {
                MivanixModePicker picker = Child<MivanixModePicker>(popup, mode.ToString());
                picker.mode = mode;
                picker.gameObject.AddComponent<Button>().onClick.AddListener(picker.ButtonAction);
            }
            Set(modeButton, "mivanixModeButton", button.gameObject);
            Set(modeButton, "mivanixModePopUp", popup);
            // Icons and localized strings are both listed Force first, then Tilt.
            Set(modeButton, "mivanixModeIcons", new[] { new Sprite { name = "ForceIcon" }, new Sprite { name = "TiltIcon" } });
            Set(modeButton, "mivanixModeLocalizedStrings", new List<LocalizedString> { Text("Mivanix_Mode_Button_Force"), Text("Mivanix_Mode_Button_Tilt") });
            return screen;
        }

        private static string ModeText() => Screen("FreePlay").GetComponentInChildren<TextMeshProUGUI>().text;

        private static string ModeIcon() => Screen("FreePlay").transform.Find("Mode").Find("Face").Find("Icon").GetComponent<Image>().sprite.name;

        /// <summary>
        /// Force is the starting mode. Picking Tilt closes the popup, relabels the button with the
        /// Tilt text and icon, and sends Tilt to the board.
        /// </summary>
        [Fact]
        public void ModePopupSetsTiltOnTheBoardLinkAndTheButtonAndTheNextStartKeepsIt()
        {
            Menu(MenusList.TherapyScenarios, ModeScreen());
            LocationPointer.menuController.ButtonNextMenu(MenusList.TherapyScenarios);
            Engine.Step();
            Assert.Equal(Table("Mivanix_Mode_Button_Force"), ModeText());
            Assert.Equal("ForceIcon", ModeIcon());

            Screen("FreePlay").transform.Find("Mode").GetComponent<Button>().onClick.Invoke();
            Screen("ModePopup").transform.Find("Tilt").GetComponent<Button>().onClick.Invoke();
            Engine.Step();

            Assert.Null(Screen("ModePopup"));
            Assert.Equal(Table("Mivanix_Mode_Button_Tilt"), ModeText());
            Assert.Equal("TiltIcon", ModeIcon());
            Assert.True(Engine.RunUntil(() => board.LastStatus[2] == (float)DeviceMode.Tilt, 2f));

            // After Engine.Reset, a PlayerPrefs reload and a fresh Boot, the rebuilt screen and
            // Movement still start in Tilt.
            Engine.Reset();
            PlayerPrefs.Reload();
            Example.Program.Boot();
            Assert.True(Engine.RunUntil(() => LocationPointer.menuController != null, 5f));
            Menu(MenusList.TherapyScenarios, ModeScreen());
            LocationPointer.menuController.ButtonNextMenu(MenusList.TherapyScenarios);
            Engine.Step();
            Assert.Equal(Table("Mivanix_Mode_Button_Tilt"), ModeText());
            Assert.Equal(DeviceMode.Tilt, LocationPointer.movement.deviceMode);
        }

        /// <summary>
        /// Holding Alt and pressing T opens the SceneTest screen, removing the start menu and
        /// turning off the menu camera.
        /// </summary>
        [Fact]
        public void AltTOpensTheBoardTestScreenThatShowsTheReadingsReZeroesAndGoesBack()
        {
            Send(Loads(100f, 100f, 100f, 100f));
            Input.HoldKey(KeyCode.LeftAlt);
            Input.PressKey(KeyCode.T);
            Assert.True(Engine.RunUntil(() => GameObject.Find("SceneTest") != null, 2f));
            Input.ReleaseKey(KeyCode.LeftAlt);
            Engine.Step();
            UpdateScreen screen = GameObject.Find("SceneTest").GetComponent<UpdateScreen>();
            Camera menuCamera = LocationPointer.menuController.transform.Find("MenuCamera").GetComponent<Camera>();
            Assert.Null(Screen("StartMenu"));
            Assert.False(menuCamera.enabled);

            // Each force text reads 100 N below its load: 120 gives 20.00 N, and the four together
            // give 200.00 N.
            Send(new BoardSample { angleX = 1.5f, angleY = -2.25f, loads = new[] { 120f, 160f, 140f, 180f } });
            Assert.True(Engine.RunUntil(() => screen.FS_Text.text == "200.00 N", 2f));
            Assert.Equal(new[] { "20.00 N", "60.00 N", "40.00 N", "80.00 N" }, System.Array.ConvertAll(screen.force_Text, t => t.text));
            Assert.Equal("x: 8.08 cm", screen.x_Text.text);
            Assert.Equal("y: 4.04 cm", screen.y_Text.text);
            Assert.Equal("1.50 °", screen.Angle_x.text);
            Assert.Equal("-2.25 °", screen.Angle_y.text);

            // Centre zeroes only the x and y readouts; Offset afterwards zeroes the forces, the
            // fourth one included.
            screen.CenterButton.onClick.Invoke();
            Assert.True(Engine.RunUntil(() => screen.x_Text.text == "x: 0.00 cm", 1f));
            Assert.Equal("y: 0.00 cm", screen.y_Text.text);
            screen.OffsetButton.onClick.Invoke();
            Assert.True(Engine.RunUntil(() => screen.FS_Text.text == "0.00 N", 1f));
            Assert.Equal("0.00 N", screen.force_Text[3].text);

            // Back removes SceneTest, shows StartMenu again with MainMenu as the active scene, and
            // turns the camera back on.
            screen.BackButton.onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Screen("StartMenu") != null && GameObject.Find("SceneTest") == null, 2f));
            Assert.Equal(SceneNames.MainMenu, SceneManager.GetActiveScene().name);
            Assert.True(menuCamera.enabled);
        }

        /// <summary>The range-of-motion panel: two setters, the square with its cursor, and the centre button.</summary>
        private static ROMController RomPanel()
        {
            // The setter fields are named _MLSetter and _APSetter from the axis names. Each setter
            // has a bar, + and - buttons and a label.
            GameObject panel = new GameObject("ROMPanel", typeof(RectTransform));
            ROMController rom = panel.AddComponent<ROMController>();
            foreach (string axis in new[] { "ML", "AP" })
            {
                ROMSetter setter = Child<ROMSetter>(panel, axis);
                Set(setter, "_selectedRomBar", Child<RectTransform>(setter.gameObject, "Bar"));
                Set(setter, "_increaseButton", Child<Button>(setter.gameObject, "+"));
                Set(setter, "_decreaseButton", Child<Button>(setter.gameObject, "-"));
                Set(setter, "_romText", Child<TextMeshProUGUI>(setter.gameObject, "Label"));
                Set(rom, "_" + axis + "Setter", setter);
            }
            RectTransform square = Child<RectTransform>(panel, "Square");
            Child<ROMCursor>(square.gameObject, "Cursor");
            Button centre = Child<Button>(panel, "Centre");
            centre.onClick.AddListener(centre.gameObject.AddComponent<CenterButtonScript>().ClickCenter);
            Set(rom, "_centerButton", centre);
            Set(rom, "_ROMSquare", square);
            Set(rom, "_deviceModeImage", Child<Image>(panel, "Mode"));
            // Mode icons are indexed Force, Tandem, Tilt.
            Set(rom, "_deviceModeIcons", new[] { new Sprite { name = "Force" }, new Sprite { name = "Tandem" }, new Sprite { name = "Tilt" } });
            return rom;
        }

        /// <summary>
        /// Invokes the axis button's onClick directly and returns the button so its interactable
        /// state can be checked.
        /// </summary>
        private static Button Press(ROMController rom, string axis, string name)
        {
            Button button = rom.transform.Find(axis).Find(name).GetComponent<Button>();
            button.onClick.Invoke();
            return button;
        }

        private static string Label(ROMController rom, string axis) => rom.transform.Find(axis).Find("Label").GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void RomPanelStartsFromTheLastStepsStepsEachAxisWithinItsRangeAndCentres()
        {
            Movement movement = LocationPointer.movement;
            // In Force, steps 2 and 4 read 15 and 25 cm. Each step adds 5 cm to a 5 cm base, so
            // step 0 is 5 cm and step 5, the top, is 30 cm.
            movement.UpdateLastROMValues(2, 4, DeviceMode.Force);
            Send(Loads(200f, 220f, 200f, 220f));
            ROMController rom = RomPanel();
            Engine.Step();

            Assert.Equal("15 cm", Label(rom, "ML"));
            Assert.Equal("25 cm", Label(rom, "AP"));
            Assert.Equal(406f, rom.transform.Find("AP").Find("Bar").GetComponent<RectTransform>().sizeDelta.y);
            Assert.Equal(298.54f, rom.GetSize(), 3);
            // forceMaxPositionDistance is half the range in metres: 15 cm gives 0.075 and 25 cm
            // gives 0.125.
            Assert.Equal(0.075f, movement.forceMaxPositionDistance.x, 5);
            Assert.Equal(0.125f, movement.forceMaxPositionDistance.y, 5);
            Assert.Equal("Force", rom.transform.Find("Mode").GetComponent<Image>().sprite.name);

            // Two + presses take AP from step 4 to 5 (30 cm), where + turns off. Three - presses
            // take ML from 2 to 0 (5 cm), where - turns off.
            Press(rom, "AP", "+");
            Button apUp = Press(rom, "AP", "+");
            Assert.Equal("30 cm", Label(rom, "AP"));
            Assert.False(apUp.interactable);
            Press(rom, "ML", "-");
            Press(rom, "ML", "-");
            Button mlDown = Press(rom, "ML", "-");
            Assert.Equal("5 cm", Label(rom, "ML"));
            Assert.False(mlDown.interactable);
            Assert.Equal(new[] { 0, 5 }, movement.GetLastROMValues());
            Assert.Equal(new[] { 0, 5 }, movement.GetMaxPositionDistanceInInt());
            Assert.Equal(0.025f, movement.forceMaxPositionDistance.x, 5);
            Assert.Equal(0.15f, movement.forceMaxPositionDistance.y, 5);
            // GetSize drops to a third as ML goes from 15 to 5 cm. The square's height, 597.08, is
            // six times the new size of about 99.51, which is the AP to ML ratio of 30 to 5 cm.
            Assert.Equal(298.54f / 3f, rom.GetSize(), 3);
            Assert.Equal(597.08f, ((RectTransform)rom.transform.Find("Square")).sizeDelta.y, 3);

            Engine.Step();
            Transform cursor = rom.transform.Find("Square").Find("Cursor");
            // Plates [1,0] and [1,1] carry 440 of the 840 N. So 0.404 × 440 / 840 - 0.202 ≈
            // 0.00962, and times 2000 that is about 19.24. The [*,0] and [*,1] pairs each carry
            // 420 N, which leaves y at 0.
            Assert.Equal(2000f * (0.404f * 440f / 840f - 0.202f), cursor.localPosition.x, 2);
            Assert.Equal(0f, cursor.localPosition.y, 2);
            // Centre takes the current position as the new centre, so after two frames the cursor
            // and centeredPosition.x read 0.
            rom.transform.Find("Centre").GetComponent<Button>().onClick.Invoke();
            Engine.RunFrames(2);
            Assert.Equal(0f, cursor.localPosition.x, 3);
            Assert.Equal(0f, movement.centeredPosition.x, 5);
        }

        [Fact]
        public void InTiltThePanelShowsDegreesSetsTheTiltLimitsAndMovesTheCursorByTheAngles()
        {
            Movement movement = LocationPointer.movement;
            movement.deviceMode = DeviceMode.Tilt;
            // In Tilt, step 3 reads 12° and step 0 reads 3°, so each step adds 3° to a 3° base.
            // The tilt limits are half of those, 6 and 1.5.
            movement.UpdateLastROMValues(3, 0, DeviceMode.Tilt);
            Send(new BoardSample { angleX = 1.48f, angleY = -20f });
            ROMController rom = RomPanel();
            Engine.Step();

            Assert.Equal("Tilt", rom.transform.Find("Mode").GetComponent<Image>().sprite.name);
            Assert.Equal("12°", Label(rom, "ML"));
            Assert.Equal("3°", Label(rom, "AP"));
            Assert.Equal(6f, movement.tiltMaxPositionDistance.x, 4);
            Assert.Equal(1.5f, movement.tiltMaxPositionDistance.y, 4);
            // The force limit is still set while in Tilt, here to 0.065 in x.
            Assert.Equal(0.065f, movement.forceMaxPositionDistance.x, 5);
            Assert.Equal(new[] { 3, 0 }, movement.GetMaxPositionDistanceInInt());

            Transform cursor = rom.transform.Find("Square").Find("Cursor");
            // angleX 1.48° puts the cursor at 66. angleY -20°, far past the 1.5° limit, puts it at
            // -300.
            Assert.Equal(33f * 2f, cursor.localPosition.x, 2);
            Assert.Equal(-300f, cursor.localPosition.y, 2);
        }

        [Fact]
        public void AnOutOfRangeLastSessionRangeIsPinnedToTheEndsAndThePanelStartsThere()
        {
            // GameSettingsPicker passes the last session's romX and romY from the server as they are.
            Movement movement = LocationPointer.movement;
            // Step 9 is pinned to the top step 5, and -2 to step 0. That gives limits of 0.15 and
            // 0.025 m, and the panel then opens at 30 and 5 cm.
            movement.UpdateMaxPositionDistance(9, -2);

            Assert.Equal(new[] { 5, 0 }, movement.GetLastROMValues());
            Assert.Equal(0.15f, movement.forceMaxPositionDistance.x, 5);
            Assert.Equal(0.025f, movement.forceMaxPositionDistance.y, 5);
            ROMController rom = RomPanel();
            Engine.Step();
            Assert.Equal("30 cm", Label(rom, "ML"));
            Assert.Equal("5 cm", Label(rom, "AP"));
        }
    }
}
