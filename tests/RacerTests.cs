/*
 * Tests the Racer game and the ways it is reached: started directly, chosen from the scenario
 * menu, or run inside a therapy programme. RacerGameTest builds the scene in code for each
 * registration: a road chunk holding the test's parts, a car, a spawner, a camera and the main
 * script. It also supplies helpers that lean on the board, advance play time and wait for the end
 * window or stored sessions. The three test classes share that base. Each test registers the
 * scene, starts a game through the scenario loader, a menu card or a programme card, then checks
 * score, speed, camera, time scale, menus and the stored session.
 */
using System.Collections.Generic;
using System.Linq;
using Backend;
using BoardService;
using Control;
using Control.Games;
using Control.ROM;
using Games;
using Games.Racer;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Racer scene and the moves on the board. The car waits at z 0 on the ground; the spawner
    /// at z 3 lays the test's chunk, then (for games this short, always) empty finish chunks of the
    /// same length. At Easy's 3 units a second, a part at depth d of the first chunk touches the car
    /// from (1.5 + d) / 3 s of play for a second, and a chunk of length L ends at the spawner after
    /// (L - 0.2) / 3 s.
    /// </summary>
    public abstract class RacerGameTest : GameTest
    {
        protected RacerGameTest()
        {
            // Both the scenario list and the programme list are set up for every test, because
            // games in these tests go back to one of the two when they end.
            Menu(MenusList.TherapyScenarios);
            Menu(MenusList.TherapyPrograms);
        }

        /// <summary>Registers the Racer scene; parts are (tag, x, depth in the chunk).</summary>
        protected static void RegisterRacer(float chunkLength, params (string tag, float x, float depth)[] parts)
        {
            RegisterGame(TherapyScenarios.Racer, gameUI => BuildRacer(gameUI, chunkLength, parts));
        }

        private static void BuildRacer(GameObject gameUI, float chunkLength, (string tag, float x, float depth)[] parts)
        {
            // The test's parts go into the one chunk the spawner lays first. The finish chunk
            // below has only its PlatformEnd.
            GameObject chunk = Chunk("Chunk", chunkLength);
            foreach ((string tag, float x, float depth) in parts) Part(chunk, tag, x, depth);

            GameObject camera = new GameObject("Main Camera");
            // The camera starts at height 6. The camera-trigger test expects 4 after LowerCamera,
            // 6 after NormalizeCamera and 8 after RaiseCamera.
            camera.transform.position = new Vector3(0f, 6f, -10f);
            camera.AddComponent<Camera>();
            camera.AddComponent<RacerCameraMovement>();

            GameObject ground = new GameObject("Ground") { tag = "Ground" };
            // The ground is tagged Ground and spans 40 wide and 400 deep, well past both the
            // road's lateral range and the distance any test covers.
            ground.AddComponent<BoxCollider>().size = new Vector3(40f, 2f, 400f);

            RacerSpawnObjects spawner = Add<RacerSpawnObjects>("Spawner");
            spawner.transform.position = new Vector3(0f, 0f, 3f);
            BoxCollider spawnTrigger = spawner.gameObject.AddComponent<BoxCollider>();
            // The trigger is thin and only a unit wide and high. PlatformEnd boxes, 30 wide and at
            // height 0, are what cross it.
            spawnTrigger.size = new Vector3(1f, 1f, 0.2f);
            spawnTrigger.isTrigger = true;
            Set(spawner, "objectParent", new GameObject("Road"));
            spawner.obj = new[] { chunk };
            spawner.finishObj = Chunk("Finish", chunkLength);

            GameObject car = new GameObject("Car");
            // The car stands at the parts' height of 1.6, so solid coins and obstacles meet its
            // 2-unit-wide box.
            car.transform.position = new Vector3(0f, 1.6f, 0f);
            car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.4f, 2f);
            car.AddComponent<Rigidbody>();
            car.AddComponent<AudioSource>();
            RacerPlayerMovement player = car.AddComponent<RacerPlayerMovement>();
            player.spawn_script = spawner;
            player.mainCamera = camera;
            // BoomCloud is a prefab, so the obstacle test can look for its instance under the name
            // BoomCloud(Clone).
            player.boomClouds = new[] { Engine.Prefab(new GameObject("BoomCloud")) };
            Set(player, "anim", car.AddComponent<Animator>());
            Set(player, "frontWheels", Wheels(car, spawner, "FrontWheels"));
            Set(player, "backWheels", Wheels(car, spawner, "BackWheels"));
            // The clips are empty, named objects; they only need to exist for the car's script.
            Set(player, "crash_sound", new AudioClip { name = "Crash" });
            Set(player, "coin_sound", new AudioClip { name = "Coin" });
            Set(player, "jumpSound", new AudioClip { name = "Jump" });

            RacerMain main = Add<RacerMain>("RacerMain");
            main.Sun = new GameObject("Sun");
            main.Sun.AddComponent<Light>();
            main.Carlights = new GameObject("Carlights");
            main.Carlights.AddComponent<AudioSource>();
            main.Rain = new GameObject("Rain");
            main.Smoke = new GameObject("Smoke");
            main.SkyboxMat = new Material { name = "Skybox" };
            main.SkyboxObj = camera.AddComponent<Skybox>();
            main.Road = new Material { name = "Road" };
            main.roadAdvTexture = new Texture { name = "RoadAdvertising" };
            main.spawn_script = spawner;
            // The pedal telemetry indicator is the RectTransform whose anchored x the speed test
            // reads as ±435.
            RacerPedalUI pedal = Add<RacerPedalUI>("PedalTelemetry");
            Set(pedal, "_apIndicator", Add<RectTransform>("Indicator", pedal.transform).gameObject);
            Set(main, "_pedalTelemetry", pedal.gameObject);
            Set(main, "_gameUIPrefab", gameUI);
            Set(main, "_audioListener", camera.AddComponent<AudioListener>());
        }

        private static GameObject Wheels(GameObject car, RacerSpawnObjects spawner, string name)
        {
            // Both wheel sets are children of the car and share the spawner with the car and main
            // script.
            RacerWheelSpinning wheels = Add<RacerWheelSpinning>(name, car.transform);
            wheels.spawn_script = spawner;
            return wheels.gameObject;
        }

        /// <summary>A road chunk prefab that ends (tag PlatformEnd) at its far end.</summary>
        private static GameObject Chunk(string name, float length)
        {
            GameObject chunk = Engine.Prefab(new GameObject(name));
            chunk.AddComponent<RacerPlatformMovement>();
            // The PlatformEnd sits at depth equal to the chunk length. That depth sets when the
            // chunk reaches the spawner: (L - 0.2) / 3 s on Easy.
            Part(chunk, "PlatformEnd", 0f, length);
            return chunk;
        }

        /// <summary>
        /// Coins and obstacles are solid unit boxes at the car's height; the others are triggers.
        /// Ramp and camera triggers are tall, so that a car in the air still passes through them.
        /// </summary>
        private static void Part(GameObject chunk, string tag, float x, float depth)
        {
            // Only coins and obstacles are solid; every other tag, PlatformEnd included, becomes a
            // trigger.
            bool solid = tag == "Coin" || tag == "Obstacle";
            bool end = tag == "PlatformEnd";
            GameObject part = new GameObject(tag) { tag = tag };
            part.transform.SetParent(chunk.transform, false);
            // PlatformEnd stays at ground level, where the spawner's trigger is. Every other part
            // sits at the car's height of 1.6.
            part.transform.localPosition = new Vector3(x, end ? 0f : 1.6f, depth);
            BoxCollider box = part.AddComponent<BoxCollider>();
            box.isTrigger = !solid;
            // PlatformEnd is 30 wide so it covers every lateral car position. Tall triggers span
            // 30 units high around 1.6, so a jumping car still crosses them.
            box.size = solid ? Vector3.one : end ? new Vector3(30f, 1f, 0.2f) : new Vector3(2f, 30f, 1f);
        }

        /// <summary>Starts Racer as the settings picker's Start button does.</summary>
        protected static GameUI StartRacer(int seconds, Difficulty difficulty)
        {
            // A game ended from here returns to the scenario list. The first test checks that this
            // list is rebuilt as a new screen.
            LocationPointer.scenarioLoader.menuLoadedOnExit = MenusList.TherapyScenarios;
            // Image type 0 is what the stored sessions show as SecondSetting "0".
            LocationPointer.scenarioLoader.SetGame(new GameElement(TherapyScenarios.Racer, seconds, difficulty, 0));
            return Shown(WaitForGameUI());
        }

        /// <summary>The game's UI after one frame on screen, when its panel has started.</summary>
        protected static GameUI Shown(GameUI gameUI)
        {
            Engine.Step();
            return gameUI;
        }

        /// <summary>The next game's UI, once the previous one has gone.</summary>
        protected static GameUI NextGameUI(GameUI previous)
        {
            // The previous UI compares equal to null only after Unity has destroyed it. A
            // GameUI(Clone) found after that point must therefore belong to the next game.
            Assert.True(Engine.RunUntil(() => previous == null && GameObject.Find("GameUI(Clone)") != null, 5f));
            return Shown(GameObject.Find("GameUI(Clone)").GetComponent<GameUI>());
        }

        /// <summary>
        /// Stands on the board leaning right (x) and forward (y), each -1, 0 or 1; a full lean is
        /// past every range of motion.
        /// </summary>
        protected void Lean(float x, float y)
        {
            const float total = 1600f;
            // 0.375 per unit lean puts a full lean at 0.875 of the load on one side. For x = 1 and
            // y = 0 the loads are 100, 700, 100 and 700.
            float right = 0.5f + 0.375f * x, forward = 0.5f + 0.375f * y;
            board.SetSamples(new BoardSample { loads = new[] { total * (1 - right) * (1 - forward), total * right * (1 - forward), total * (1 - right) * forward, total * right * forward } });
            // The lean only returns once the filtered position has settled within 0.01 of the
            // requested value. A full lean therefore reads exactly ±1 and is clamped by the range
            // of motion.
            Assert.True(Engine.RunUntil(() => Mathf.Abs(LocationPointer.movement.filteredPosition.x - x) < 0.01f && Mathf.Abs(LocationPointer.movement.filteredPosition.y - y) < 0.01f, 5f));
        }

        protected static void PlayUntil(GameUI gameUI, float seconds)
        {
            // Waits up to 20 s of simulated time for the overlay's play clock, which stops during
            // pauses.
            Assert.True(Engine.RunUntil(() => gameUI.gameOverlay.seconds >= seconds, 20f));
        }

        protected static Transform EndWindow(GameUI gameUI) => gameUI.gameOverlay.transform.Find("GameOver");

        protected static void WaitForEndWindow(GameUI gameUI)
        {
            // The end window is the GameOver child of the overlay. It becomes active when time
            // runs out or after ExitGameClick.
            Assert.True(Engine.RunUntil(() => EndWindow(gameUI).gameObject.activeSelf, 20f));
        }

        protected static string EndWindowText(GameUI gameUI, string name) => EndWindow(gameUI).Find(name).GetComponent<TextMeshProUGUI>().text;

        protected List<StoredTherapySession> WaitForSessions(int count)
        {
            Assert.True(Engine.RunUntil(() => backend.Data.TherapySessions.Count >= count, 10f));
            // Returns a copy, so later additions by the backend do not change the list the test
            // inspects.
            return backend.Data.TherapySessions.ToList();
        }

        protected static float CarX => GameObject.Find("Car").transform.position.x;

        /// <summary>
        /// The speed the road moves at, read from the spawner the main script uses: 3 on Easy and 5
        /// on Medium in these tests.
        /// </summary>
        protected static float PlatformSpeed => RacerLocationPointer.mainScript.spawn_script.platformSpeed;
    }

    /// <summary>J33: Racer played from the board.</summary>
    public class RacerTests : RacerGameTest
    {
        [Fact]
        public void RacerPlayedFromTheBoardScoresTheCoinTheRampJumpAndTheCleanPlatformEnd()
        {
            // The coin on the far right passes at 1 s, the ramp on the far left at 3 s, and the
            // chunk ends at 3.9 s: 50 + 100 + 5.
            RegisterRacer(12f, ("Coin", 13f, 1.5f), ("Ramp", -13f, 7.5f));
            // The scenario menu is opened first so the test can later check that a new instance
            // replaces it when the game ends.
            LocationPointer.menuController.ButtonNextMenu(MenusList.TherapyScenarios);
            Engine.Step();
            GameObject menu = Screen("TherapyScenarios");
            Assert.NotNull(menu);
            // Leaning right before the start lets the car be on the right when the coin at x 13
            // arrives at 1 s.
            Lean(1f, 0f);
            GameUI gameUI = StartRacer(6, Difficulty.Easy);
            Assert.True(gameUI.romSetter.gameObject.activeSelf);
            // Until Play, the range-of-motion panel is shown and time is frozen.
            Assert.Equal(0f, Time.timeScale);

            Play(gameUI);
            Assert.False(gameUI.romSetter.gameObject.activeSelf);
            PlayUntil(gameUI, 1.5f);
            // At 1.5 s the car is near x 13 and the coin has been collected and destroyed.
            Assert.True(CarX > 11f);
            Assert.Equal(50f, gameUI.gameOverlay.score);
            Assert.Null(GameObject.Find("Coin"));

            // Moving left in time for the ramp at x -13 and depth 7.5, which meets the car at 3 s.
            Lean(-1f, 0f);
            PlayUntil(gameUI, 3.5f);
            Assert.Equal(150f, gameUI.gameOverlay.score);
            // The ramp adds 100 and throws the car above y 3.
            Assert.True(GameObject.Find("Car").transform.position.y > 3f);

            WaitForEndWindow(gameUI);
            // 155 is the coin's 50, the ramp's 100 and the 5 for the chunk ending without a crash.
            Assert.Equal("155", EndWindowText(gameUI, "EndScore"));
            Assert.Equal("155", gameUI.gameOverlay.transform.Find("Score").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(EllevikMathf.TimeToString(gameUI.gameOverlay.seconds), EndWindowText(gameUI, "EndTime"));
            Assert.Equal(Table("Game_Overlay_Exit_Button_Text"), EndWindowText(gameUI, "ExitText"));
            Assert.False(EndWindow(gameUI).Find("EndProgram").gameObject.activeSelf);

            // The end window closes by itself after 5 s and the result is stored.
            StoredTherapySession session = Assert.Single(WaitForSessions(1));
            // Difficulty "0" is Easy and SecondSetting "0" is the image type passed by StartRacer.
            // ScenarioId "21" is Racer, as the programme tests store it too.
            Assert.Equal(("1", "1", "7", "21", "0", "0"), (session.PatientId, session.InstitutionId, session.ClinicianId, session.ScenarioId, session.Difficulty, session.SecondSetting));
            // RomX and RomY are stored as levels. Across these tests, level 2 pairs with 0.075 and
            // level 3 with 0.1 of force distance, shown as 15 cm and 20 cm.
            Assert.Equal(("6", "6", "0", "155", "1", "1"), (session.TimeSet, session.TimePlayed, session.MivanixMode, session.Score, session.RomX, session.RomY));
            // The menu object held from before the game is destroyed, and a new scenario screen
            // and no Racer scene remain.
            Assert.True(Engine.RunUntil(() => menu == null && Screen("TherapyScenarios") != null && GameObject.Find("RacerMain") == null, 5f));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ObstacleSlowsTheCarAndCostsOnlyTheBonusOfItsPlatform()
        {
            // The obstacle sits in the middle at 1 s; the chunk, 6 long, ends at about 2.3 s with
            // the slowdown, and the first finish chunk 1.9 s later.
            RegisterRacer(6f, ("Obstacle", 0f, 1.5f));
            // Leaning to neither side keeps the car in the middle, where the obstacle is.
            Lean(0f, 0f);
            GameUI gameUI = StartRacer(5, Difficulty.Easy);
            Play(gameUI);

            Assert.True(Engine.RunUntil(() => GameObject.Find("Obstacle") == null, 3f));
            // Right after the crash the speed has dropped from Easy's 3 to about 1. It recovers to
            // exactly 3 within three seconds.
            Assert.InRange(PlatformSpeed, 0.9f, 1.3f);
            Assert.NotNull(GameObject.Find("BoomCloud(Clone)"));
            Assert.Equal(0f, gameUI.gameOverlay.score);
            Assert.True(Engine.RunUntil(() => PlatformSpeed == 3f, 3f));

            PlayUntil(gameUI, 3f);
            // The crash cost the 5-point bonus of the platform it happened on, and the boom cloud
            // is gone by 3 s.
            Assert.Equal(0f, gameUI.gameOverlay.score);
            Assert.Null(GameObject.Find("BoomCloud(Clone)"));
            WaitForEndWindow(gameUI);
            // The only points come from the first finish chunk, which ended cleanly.
            Assert.Equal(5f, gameUI.gameOverlay.score);
        }

        [Fact]
        public void LeaningForwardOrBackChangesTheSpeedExceptOnEasy()
        {
            RegisterRacer(12f);
            Lean(0f, 0f);
            // On Medium the base speed is 5. The pedal telemetry exists only on this difficulty in
            // these tests.
            GameUI gameUI = StartRacer(60, Difficulty.Medium);
            RectTransform indicator = GameObject.Find("PedalTelemetry/Indicator").GetComponent<RectTransform>();
            Play(gameUI);
            Assert.Equal(5f, PlatformSpeed);

            Lean(0f, 1f);
            // A full forward lean raises the speed to 7 and puts the indicator at x 435. A full
            // backward lean drops it to 2 and moves the indicator to -435.
            Assert.True(Engine.RunUntil(() => PlatformSpeed == 7f, 3f));
            Assert.Equal(435f, indicator.anchoredPosition.x, 2);
            Lean(0f, -1f);
            Assert.True(Engine.RunUntil(() => PlatformSpeed == 2f, 5f));
            Assert.Equal(-435f, indicator.anchoredPosition.x, 2);
            Lean(0f, 0f);
            Assert.True(Engine.RunUntil(() => PlatformSpeed == 5f, 3f));
            // Exit and QuickExit close the first game; waiting for its session ensures it is gone
            // before the second starts.
            gameUI.gameOverlay.ExitGameClick();
            gameUI.gameOverlay.QuickExit();
            WaitForSessions(1);

            gameUI = StartRacer(60, Difficulty.Easy);
            // On Easy the pedal telemetry cannot be found at all.
            Assert.Null(GameObject.Find("PedalTelemetry"));
            Play(gameUI);
            Lean(0f, 1f);
            Engine.RunFor(1f);
            // On Easy a full forward lean leaves the speed at 3.
            Assert.Equal(3f, PlatformSpeed);
        }

        [Fact]
        public void RampJumpsOnlyFromTheGroundAndCameraTriggersMoveTheCamera()
        {
            // The car stays in the middle. Ramps at 1 s (jump until 3 s), 2 s (in the air) and 4 s;
            // the camera goes down at 1.5 s, back at 3 s and up at 5 s; the chunk ends at 5.9 s.
            RegisterRacer(18f, ("Ramp", 0f, 1.5f), ("LowerCamera", 0f, 3f), ("Ramp", 0f, 4.5f),
                ("NormalizeCamera", 0f, 7.5f), ("Ramp", 0f, 10.5f), ("RaiseCamera", 0f, 13.5f));
            Lean(0f, 0f);
            GameUI gameUI = StartRacer(7, Difficulty.Easy);
            Transform camera = GameObject.Find("Main Camera").transform;
            Play(gameUI);

            // Only the first ramp has scored by 2.9 s. The one at 2 s meets the car in the air and
            // adds nothing, and LowerCamera has taken the camera from 6 to 4.
            PlayUntil(gameUI, 2.9f);
            Assert.Equal(100f, gameUI.gameOverlay.score);
            Assert.Equal(4f, camera.position.y, 3);
            PlayUntil(gameUI, 4.6f);
            // The third ramp at 4 s is met on the ground and scores. NormalizeCamera at 3 s has
            // restored the height 6.
            Assert.Equal(200f, gameUI.gameOverlay.score);
            Assert.Equal(6f, camera.position.y, 3);
            WaitForEndWindow(gameUI);
            // 205 is the two ground jumps plus the 5 chunk bonus; RaiseCamera at 5 s leaves the
            // camera at 8.
            Assert.Equal(205f, gameUI.gameOverlay.score);
            Assert.Equal(8f, camera.position.y, 3);
        }

        [Fact]
        public void PauseTheRangeOfMotionPanelAndEarlyExitWork()
        {
            RegisterRacer(12f);
            Lean(0f, 0f);
            GameUI gameUI = StartRacer(60, Difficulty.Easy);
            GameOverlay overlay = gameUI.gameOverlay;
            Play(gameUI);
            PlayUntil(gameUI, 1f);

            // While paused, time scale is 0, so neither the clock nor the chunk's z position moves
            // over half a second. A second click resumes both.
            overlay.PauseGameClick();
            float seconds = overlay.seconds, chunkZ = GameObject.Find("Chunk(Clone)").transform.position.z;
            Engine.RunFor(0.5f);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(overlay.transform.Find("PauseBlocker").gameObject.activeSelf);
            Assert.Equal(seconds, overlay.seconds);
            Assert.Equal(chunkZ, GameObject.Find("Chunk(Clone)").transform.position.z);
            overlay.PauseGameClick();
            Engine.RunFor(0.3f);
            Assert.False(overlay.transform.Find("PauseBlocker").gameObject.activeSelf);
            Assert.True(overlay.seconds > seconds);

            // The settings button stays disabled for up to 0.6 s after the range-of-motion button
            // is pressed. During that time the centre and range buttons are added to the
            // RomButtons holder.
            overlay.ROMGameClick();
            Button settings = overlay.transform.Find("Settings").GetComponent<Button>();
            Assert.False(settings.interactable);
            Engine.RunFor(0.6f);
            Assert.True(settings.interactable);
            Transform holder = overlay.transform.Find("RomButtons");
            Assert.Equal(2, holder.childCount);
            Assert.Equal(("CenterButton(Clone)", "RomButton(Clone)"), (holder.GetChild(0).name, holder.GetChild(1).name));

            // The centre button makes where the patient stands now the middle.
            Lean(1f, 0f);
            // Centring takes the current lean as the new origin, so a full right lean reads x 0
            // right after the click.
            holder.Find("CenterButton(Clone)").GetComponent<CenterButtonScript>().ClickCenter();
            Engine.Step();
            Assert.Equal(0f, LocationPointer.movement.filteredPosition.x, 3);

            // Opening the range-of-motion panel freezes time, and the two buttons are gone from
            // the holder within 0.6 s.
            holder.Find("RomButton(Clone)").GetComponent<ROMButtonScript>().ClickOpenRangeOfMotion();
            Assert.True(gameUI.romSetter.gameObject.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            Engine.RunFor(0.6f);
            Assert.Equal(0, holder.childCount);
            seconds = overlay.seconds;
            // One ML Plus step raises the x force distance to 0.075; the session below stores it
            // as RomX "2". The play clock does not advance while the panel is open.
            gameUI.romSetter.transform.Find("ML").Find("Plus").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(0.075f, LocationPointer.movement.forceMaxPositionDistance.x, 4);
            Assert.Equal(seconds, overlay.seconds);
            Play(gameUI);
            Assert.False(gameUI.romSetter.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            Engine.RunFor(0.3f);
            Assert.True(overlay.seconds > seconds);

            // Exiting early shows the end window at once and freezes time.
            overlay.ExitGameClick();
            Assert.True(EndWindow(gameUI).gameObject.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            seconds = overlay.seconds;
            overlay.QuickExit();
            StoredTherapySession session = Assert.Single(WaitForSessions(1));
            // TimePlayed is the clock truncated to whole seconds when the game ends early. TimeSet
            // stays the chosen 60.
            Assert.Equal(((int)seconds).ToString(), session.TimePlayed);
            Assert.Equal(("60", "2", "1"), (session.TimeSet, session.RomX, session.RomY));
            Assert.True(Engine.RunUntil(() => GameObject.Find("RacerMain") == null, 2f));
        }
    }

    /// <summary>J31: a single game chosen from the scenario menu.</summary>
    public class SingleGameTests : RacerGameTest
    {
        /// <summary>
        /// The scenario menu: the list in a scroll view (a card hands its seventh ancestor to the
        /// session request), the search field and the settings pop-up.
        /// </summary>
        private static GameObject ScenarioMenu()
        {
            // Built as a prefab, so the menu controller can create and destroy instances of it.
            // The test checks both when the game ends.
            GameObject screen = Engine.Prefab(new GameObject("TherapyScenarios", typeof(RectTransform)));
            TherapyScenariosList list = screen.AddComponent<TherapyScenariosList>();
            // The cards sit under Scroll, Viewport and Content, and the first test counts
            // Content's children.
            GameObject viewport = Child<RectTransform>(Child<RectTransform>(screen, "Scroll").gameObject, "Viewport").gameObject;
            Set(list, "verticalTsLayout", Child<RectTransform>(viewport, "Content").gameObject);
            Set(list, "therapyScenarioColumn", Engine.Prefab(new GameObject("Column", typeof(RectTransform))));
            Set(list, "therapyScenario", ScenarioCard());
            Set(list, "settingsPickerPopUp", SettingsPopup());
            Set(list, "searchField", Child<TMP_InputField>(screen, "Search"));
            return screen;
        }

        private static GameObject ScenarioCard()
        {
            GameObject card = Engine.Prefab(new GameObject("ScenarioCard", typeof(RectTransform)));
            card.AddComponent<Button>();
            TherapyScenarioButton button = card.AddComponent<TherapyScenarioButton>();
            Set(button, "nameText", Child<TextMeshProUGUI>(card, "Name"));
            Set(button, "categoryText", Child<TextMeshProUGUI>(card, "Category"));
            Set(button, "gameImage", Child<RawImage>(card, "Icon"));
            return card;
        }

        /// <summary>The pop-up with the picker as its third child. Its time slider starts at 0, so that short games can be set.</summary>
        private static GameObject SettingsPopup()
        {
            GameObject popup = Engine.Prefab(new GameObject("SettingsPopup", typeof(RectTransform)));
            Child<Image>(popup, "Background");
            Child<Image>(popup, "Frame");
            GameSettingsPicker picker = Child<GameSettingsPicker>(popup, "Picker");
            GameObject p = picker.gameObject;
            Slider time = Child<Slider>(p, "Time");
            // A maximum of 25 is used for the slider. The offline test sets it to 0.1, which shows
            // as 0:03.
            time.maxValue = 25f;
            Set(picker, "timeSelect", time);
            Set(picker, "tittleText", Child<TextMeshProUGUI>(p, "Title"));
            Set(picker, "timeText", Child<TextMeshProUGUI>(p, "TimeText"));
            Set(picker, "difficultyText", Child<TextMeshProUGUI>(p, "DifficultyText"));
            Set(picker, "_difficultyButton", Child<Button>(p, "Difficulty"));
            // The three difficulty labels are in Easy, Medium and Hard order, as the picker shows
            // them.
            Set(picker, "difficultyLocales", new List<UnityEngine.Localization.LocalizedString>
            {
                Text("Game_Settings_Picker_Difficulty_Easy"), Text("Game_Settings_Picker_Difficulty_Medium"), Text("Game_Settings_Picker_Difficulty_Hard")
            });
            Set(picker, "secondText", Child<TextMeshProUGUI>(p, "SecondText"));
            Set(picker, "_secondSettingButton", Child<Button>(p, "Second"));
            return popup;
        }

        private static TherapyScenarioButton[] ShowScenarioMenu()
        {
            LocationPointer.menuController.ButtonNextMenu(MenusList.TherapyScenarios);
            Engine.RunFrames(2);
            return Cards();
        }

        /// <summary>
        /// Read again on each call, because a search rebuilds the cards.
        /// </summary>
        private static TherapyScenarioButton[] Cards() => Screen("TherapyScenarios").GetComponentsInChildren<TherapyScenarioButton>();

        private static string Name(TherapyScenarioButton card) => card.transform.Find("Name").GetComponent<TextMeshProUGUI>().text;

        /// <summary>
        /// A finished past session with score 10 and TimePlayed equal to TimeSet, whose id is built
        /// from its timestamp.
        /// </summary>
        private static StoredTherapySession Session(string scenario, string dateTime, string difficulty, string timeSet, string romX, string romY) => new StoredTherapySession
        {
            Id = "s" + dateTime, PatientId = PatientId, InstitutionId = "1", ClinicianId = "7", DateTime = dateTime, ScenarioId = scenario, Difficulty = difficulty,
            SecondSetting = "0", TimeSet = timeSet, TimePlayed = timeSet, MivanixMode = "0", Score = "10", RomX = romX, RomY = romY
        };

        [Fact]
        public void GameChosenFromTheScenarioMenuStartsFromItsLastSessionAndItsResultIsStored()
        {
            RegisterRacer(12f, ("Coin", 13f, 1.5f));
            Menu(MenusList.TherapyScenarios, ScenarioMenu());
            // Racer's own last session (Easy, 5 s, range levels 3 and 2) is older than the Hard
            // session of scenario 16. The picker must still show Racer's values.
            backend.Data.TherapySessions.Add(Session("21", "2024-03-01 10:00:00", "0", "5", "3", "2"));
            backend.Data.TherapySessions.Add(Session("16", "2024-03-02 10:00:00", "2", "120", "5", "5"));
            TherapyScenarioButton[] cards = ShowScenarioMenu();
            GameObject menu = Screen("TherapyScenarios");

            // The cards follow the implemented scenarios' order and localized names, and all can
            // be clicked when online.
            Assert.Equal(ScenarioInformation.GetImplementedScenarios().Select(ScenarioInformation.GetLocalizedScenarioName), cards.Select(Name));
            Assert.All(cards, card => Assert.True(card.GetComponent<Button>().interactable));
            Assert.Equal(4, menu.transform.Find("Scroll").Find("Viewport").Find("Content").childCount);

            cards.Single(card => Name(card) == "Racer").ClickButton();
            Assert.True(Engine.RunUntil(() => Screen("SettingsPopup") != null, 5f));
            Transform picker = Screen("SettingsPopup").transform.Find("Picker");
            Assert.Equal("Racer", picker.Find("Title").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Easy", picker.Find("DifficultyText").GetComponent<TextMeshProUGUI>().text);
            // Easy, 0:05 and force distances 0.1 and 0.075 come from Racer's last session, not
            // from the newer session of scenario 16.
            Assert.Equal("0:05", picker.Find("TimeText").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(0.1f, LocationPointer.movement.forceMaxPositionDistance.x, 4);
            Assert.Equal(0.075f, LocationPointer.movement.forceMaxPositionDistance.y, 4);

            // Leaning right puts the car on the coin at x 13.
            Lean(1f, 0f);
            picker.GetComponent<GameSettingsPicker>().ButtonStartGame();
            GameUI gameUI = Shown(WaitForGameUI());
            Assert.Null(Screen("SettingsPopup"));
            // The range panel shows the loaded distances in centimetres: 0.1 as 20 cm and 0.075 as
            // 15 cm.
            Assert.Equal("20 cm", gameUI.romSetter.transform.Find("ML").Find("Text").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("15 cm", gameUI.romSetter.transform.Find("AP").Find("Text").GetComponent<TextMeshProUGUI>().text);
            Play(gameUI);
            WaitForEndWindow(gameUI);
            // 55 is the coin's 50 plus the clean end of the 12-long chunk at 3.9 s, inside the 5 s
            // game.
            Assert.Equal("55", EndWindowText(gameUI, "EndScore"));

            // The two seeded sessions plus the new one; the new one is last.
            StoredTherapySession session = WaitForSessions(3).Last();
            Assert.Equal(("1", "21", "0", "0", "0"), (session.PatientId, session.ScenarioId, session.Difficulty, session.SecondSetting, session.MivanixMode));
            Assert.Equal(("5", "5", "55", "3", "2"), (session.TimeSet, session.TimePlayed, session.Score, session.RomX, session.RomY));
            Assert.True(Engine.RunUntil(() => menu == null && Screen("TherapyScenarios") != null && GameObject.Find("RacerMain") == null, 5f));
        }

        [Fact]
        public void OfflineOnlyOfflineGamesCanBeChosenTheSearchFiltersAndNothingIsStored()
        {
            RegisterRacer(12f);
            Menu(MenusList.TherapyScenarios, ScenarioMenu());
            Engine.Step();
            // Offline mode is entered with the start menu's button, as a user would.
            Screen("StartMenu").GetComponent<StartingMenuUIManager>().offlineModeButton.onClick.Invoke();
            Assert.True(DBManager.IsOfflineModeActive);
            TherapyScenarioButton[] cards = ShowScenarioMenu();
            GameObject menu = Screen("TherapyScenarios");
            TherapyScenariosList list = menu.GetComponent<TherapyScenariosList>();

            Assert.Equal(15, cards.Length);
            // In offline mode all 15 cards are listed, but only these five can be clicked.
            Assert.Equal(new[] { "Dots", "Fog", "Lights", "Puzzle", "Tic Toc" }, cards.Where(card => card.GetComponent<Button>().interactable).Select(Name));
            cards.Single(card => Name(card) == "Racer").ClickButton();
            Engine.RunFor(0.3f);
            // A click on a disabled card opens no settings pop-up.
            Assert.Null(Screen("SettingsPopup"));

            menu.transform.Find("Search").GetComponent<TMP_InputField>().text = "RA";
            list.CallSearch();
            Engine.Step();
            // The search ignores case: "RA" keeps Algebra and Racer, and both stay disabled while
            // offline.
            Assert.Equal(new[] { "Algebra", "Racer" }, Cards().Select(Name));
            Assert.All(Cards(), card => Assert.False(card.GetComponent<Button>().interactable));
            menu.transform.Find("Search").GetComponent<TMP_InputField>().text = "";
            list.CallSearch();
            Engine.Step();
            Assert.Equal(15, Cards().Length);

            // Racer is not an offline game; it is opened here as an offline card opens its game.
            list.ScenarioSettingsPick(TherapyScenarios.Racer, null);
            GameSettingsPicker picker = Screen("SettingsPopup").transform.Find("Picker").GetComponent<GameSettingsPicker>();
            Assert.Equal("Medium", picker.transform.Find("DifficultyText").GetComponent<TextMeshProUGUI>().text);
            // The time text is only reformatted into minutes and seconds when UpdateTimeText runs.
            Assert.Equal("3", picker.transform.Find("TimeText").GetComponent<TextMeshProUGUI>().text);
            picker.transform.Find("Time").GetComponent<Slider>().value = 0.1f;
            picker.UpdateTimeText();
            Assert.Equal("0:03", picker.transform.Find("TimeText").GetComponent<TextMeshProUGUI>().text);
            // One step past Medium gives Hard, which the started game uses.
            picker.NextDifficulty();
            picker.ButtonStartGame();
            GameUI gameUI = Shown(WaitForGameUI());
            Assert.Equal(Difficulty.Hard, RacerLocationPointer.mainScript.difficulty);
            Play(gameUI);
            WaitForEndWindow(gameUI);
            Assert.Equal(3, (int)gameUI.gameOverlay.seconds);
            gameUI.gameOverlay.QuickExit();

            Assert.True(Engine.RunUntil(() => menu == null && Screen("TherapyScenarios") != null && GameObject.Find("RacerMain") == null, 5f));
            Engine.RunFor(0.5f);
            // In offline mode no session is stored, even after the game has fully closed.
            Assert.Empty(backend.Data.TherapySessions);
        }
    }

    /// <summary>J32: a therapy programme run from its card.</summary>
    public class ProgrammeTests : RacerGameTest
    {
        /// <summary>A seed under which the three games are not shuffled into their own order.</summary>
        private const int ShuffleSeed = 1;

        /// <summary>The programme's card on the programme menu, its Start button wired as the card prefab wires it.</summary>
        private static Button ProgrammeCard(TherapyProgram programme)
        {
            LocationPointer.menuController.ButtonNextMenu(MenusList.TherapyPrograms);
            Engine.Step();
            TherapyProgramButton card = Add<TherapyProgramButton>("ProgrammeCard", Screen("TherapyPrograms").transform);
            GameObject c = card.gameObject;
            Set(card, "tName", Child<TextMeshProUGUI>(c, "Name"));
            Set(card, "mivanixModeText", Child<TextMeshProUGUI>(c, "Mode"));
            Set(card, "mivanixModeIcon", Child<Image>(c, "ModeIcon"));
            Set(card, "mivanixIcons", new[] { new Sprite { name = "Force" }, new Sprite { name = "Tandem" }, new Sprite { name = "Tilt" } });
            Set(card, "mivanixModeLocalizedStrings", new List<UnityEngine.Localization.LocalizedString>
            {
                Text("Therapy_Program_Button_Mivanix_Mode_Force"), Text("Therapy_Program_Button_Mivanix_Mode_Tandem"), Text("Therapy_Program_Button_Mivanix_Mode_Tilt")
            });
            Button start = Child<Button>(c, "Start");
            // The Start listener is wired here rather than inside SetData.
            start.onClick.AddListener(card.StartTrainingProgram);
            Set(card, "startTherapyProgramButton", start);
            card.SetData(programme);
            return start;
        }

        private static TherapyProgram Programme(string mode, bool random, bool pause, params (int seconds, Difficulty difficulty)[] games) =>
            new TherapyProgram("5", "Balance", mode, games.Select(g => new GameElement(TherapyScenarios.Racer, g.seconds, g.difficulty, -1)).ToList(), random, pause);

        private static Difficulty CurrentDifficulty => LocationPointer.scenarioLoader.GetCurrentDifficulty();

        [Fact]
        public void ProgrammeRunsItsGamesInOrderAndReturnsToTheProgrammeMenu()
        {
            RegisterRacer(6f);
            Button start = ProgrammeCard(Programme("Tilt", false, false, (3, Difficulty.Easy), (4, Difficulty.Medium), (3, Difficulty.Hard)));
            GameObject menu = Screen("TherapyPrograms");
            Assert.Equal("Tilt", menu.transform.Find("ProgrammeCard").Find("Mode").GetComponent<TextMeshProUGUI>().text);
            // The card's mode sets the device mode when the programme starts. Tilt is stored as
            // MivanixMode "2", its index in the icon and text lists.
            start.onClick.Invoke();
            Assert.Equal(DeviceMode.Tilt, LocationPointer.movement.deviceMode);

            // The first game waits on the range of motion panel; the others start at once.
            GameUI gameUI = Shown(WaitForGameUI());
            Assert.True(gameUI.romSetter.gameObject.activeSelf);
            Assert.Equal(Difficulty.Easy, CurrentDifficulty);
            Play(gameUI);
            WaitForEndWindow(gameUI);
            // Games before the last offer Continue, along with an End programme button.
            Assert.Equal(Table("Game_Overlay_Continue_Button_Text"), EndWindowText(gameUI, "ExitText"));
            Assert.True(EndWindow(gameUI).Find("EndProgram").gameObject.activeSelf);
            gameUI.gameOverlay.QuickExit();

            gameUI = NextGameUI(gameUI);
            Assert.False(gameUI.romSetter.gameObject.activeSelf);
            Assert.Equal(Difficulty.Medium, CurrentDifficulty);
            Engine.RunFor(0.3f);
            // The second game's clock runs without Play, because only the first waits on the range
            // panel.
            Assert.True(gameUI.gameOverlay.seconds > 0f);
            WaitForEndWindow(gameUI);
            Assert.Equal(Table("Game_Overlay_Continue_Button_Text"), EndWindowText(gameUI, "ExitText"));
            gameUI.gameOverlay.QuickExit();

            gameUI = NextGameUI(gameUI);
            Assert.Equal(Difficulty.Hard, CurrentDifficulty);
            // The last game ends without Play as well and offers Exit instead of Continue.
            WaitForEndWindow(gameUI);
            Assert.Equal(Table("Game_Overlay_Exit_Button_Text"), EndWindowText(gameUI, "ExitText"));
            gameUI.gameOverlay.QuickExit();

            List<StoredTherapySession> sessions = WaitForSessions(3);
            // The sessions arrive in programme order: Easy 3 s, Medium 4 s, Hard 3 s.
            Assert.Equal(new[] { ("0", "3"), ("1", "4"), ("2", "3") }, sessions.Select(s => (s.Difficulty, s.TimeSet)));
            Assert.All(sessions, s => Assert.Equal(("21", "-1", "2"), (s.ScenarioId, s.SecondSetting, s.MivanixMode)));
            Assert.True(Engine.RunUntil(() => menu == null && Screen("TherapyPrograms") != null && GameObject.Find("RacerMain") == null, 5f));
            // After the last game the loader has left programme mode.
            Assert.False(LocationPointer.scenarioLoader.isInTherapyProgram);
        }

        [Fact]
        public void ShuffledProgrammePausesBetweenGamesAndEndProgrammeStopsIt()
        {
            RegisterRacer(6f);
            Button start = ProgrammeCard(Programme("Force", true, true, (3, Difficulty.Easy), (3, Difficulty.Medium), (3, Difficulty.Hard)));
            GameObject menu = Screen("TherapyPrograms");
            UnityEngine.Random.InitState(ShuffleSeed);
            start.onClick.Invoke();

            GameUI gameUI = Shown(WaitForGameUI());
            Difficulty first = CurrentDifficulty;
            Play(gameUI);
            WaitForEndWindow(gameUI);
            gameUI.gameOverlay.QuickExit();

            // The pause page: the next game waits on its range of motion panel.
            gameUI = NextGameUI(gameUI);
            Difficulty second = CurrentDifficulty;
            Assert.NotEqual(first, second);
            // Under the seed, the first two games differ and are not in their listed
            // Easy-then-Medium order.
            Assert.NotEqual((Difficulty.Easy, Difficulty.Medium), (first, second));
            Assert.True(gameUI.romSetter.gameObject.activeSelf);
            Engine.RunFor(0.5f);
            // With pauses between games, the next game waits on its range panel with the clock at
            // 0 until Play.
            Assert.Equal(0f, gameUI.gameOverlay.seconds);
            Play(gameUI);
            PlayUntil(gameUI, 1f);

            gameUI.gameOverlay.ExitGameClick();
            Button endProgramme = EndWindow(gameUI).Find("EndProgram").GetComponent<Button>();
            Assert.True(endProgramme.gameObject.activeSelf);
            // End programme, pressed during an early exit, leaves the rest of the programme and
            // goes back to the programme list.
            endProgramme.onClick.Invoke();

            Assert.True(Engine.RunUntil(() => menu == null && Screen("TherapyPrograms") != null && GameObject.Find("RacerMain") == null, 5f));
            Engine.RunFor(1f);
            // No further game starts after End programme, and time runs normally.
            Assert.Null(GameObject.Find("GameUI(Clone)"));
            Assert.Equal(1f, Time.timeScale);
            // Only the game played to its end is stored; End programme leaves the one it ends.
            StoredTherapySession session = Assert.Single(backend.Data.TherapySessions);
            // The stored session carries the first game's difficulty, as the difficulty's integer
            // value.
            Assert.Equal(((int)first).ToString(), session.Difficulty);
        }
    }
}
