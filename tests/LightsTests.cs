/*
 * Tests the Lights game end to end. RegisterLights builds the scene by filling private fields with
 * Set, and Start opens the game through the scenario loader and starts play. Each test then steers
 * the drone by feeding board samples from Lean. Progress is read only from which segment children
 * are active: the "Light" child when a segment is lit, and the "Slice" child when it is revealed.
 * The score and the stored therapy session are checked at the end. Error and exception logs are
 * collected for the whole test so that one check can look through their text.
 */
using System.Collections.Generic;
using System.Linq;
using BoardService;
using Control;
using Control.Games;
using Games;
using Games.Lights;
using Main;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Lights game (J34): the drone, steered from the board, hovers still over the lit segment
    /// to reveal its slice of the picture.
    /// </summary>
    public class LightsTests : GameTest
    {
        /// <summary>
        /// Holds the text of every error or exception logged during this test; the Easy test
        /// searches it for a difficulty complaint.
        /// </summary>
        private readonly List<string> _errors = new List<string>();

        /// <summary>
        /// Subscribing in the constructor catches logs from the moment the scene is built.
        /// </summary>
        public LightsTests()
        {
            Application.logMessageReceived += OnLog;
        }

        public override void Dispose()
        {
            // Application.logMessageReceived is a static event, so without this line each finished
            // test instance would keep collecting logs from later tests.
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        private void OnLog(string text, string stackTrace, LogType type)
        {
            // Warnings and plain logs are dropped; only errors and exceptions count.
            if (type == LogType.Error || type == LogType.Exception) _errors.Add(text);
        }

        /// <summary>
        /// The Lights scene: controller, drone (children: avatar, simple drone, simple player) and the
        /// slicer with its segment prefab, cutting pictures into columns × rows slices 4 apart.
        /// </summary>
        private static void RegisterLights(int columns, int rows, float pictureTime = 2f)
        {
            RegisterGame(TherapyScenarios.Lights, gameUI =>
            {
                LightsMain main = Add<LightsMain>("LightsMain");
                Set(main, "_gameUIPrefab", gameUI);
                Set(main, "_audioListener", main.gameObject.AddComponent<AudioListener>());

                GameObject drone = new GameObject("Drone");
                // The drone starts at y -7, and the Easy test expects it back at this height after
                // a finished picture.
                drone.transform.position = new Vector3(0f, -7f, 0f);
                GameObject avatar = Child<Transform>(drone, "Avatar").gameObject;
                avatar.SetActive(false);
                Child<Transform>(drone, "SimpleDrone");
                Child<Transform>(drone, "SimplePlayer");
                drone.AddComponent<CircleCollider2D>().radius = 0.5f;
                drone.AddComponent<Rigidbody2D>();
                LightsPlayer player = drone.AddComponent<LightsPlayer>();
                Set(player, "audioSourceOne", drone.AddComponent<AudioSource>());
                Set(player, "audioSourceTwo", drone.AddComponent<AudioSource>());
                Set(player, "firstLiftOffSound", new AudioClip { name = "LiftOff", length = 1f });
                Set(player, "hoveringInTheAirSound", new AudioClip { name = "Hovering", length = 1f });
                // The propeller renderer sits under the avatar, which is inactive until the game
                // shows it.
                Set(player, "propelerMaterials", new[] { Child<MeshRenderer>(avatar, "Propeller") });

                LightsImageSlicer slicer = Add<LightsImageSlicer>("ImageSlicer");
                Set(slicer, "_segmentPrefab", SegmentPrefab());
                Set(slicer, "_player", player);
                Set(slicer, "_lightsMain", main);
                Set(slicer, "_columns", columns);
                Set(slicer, "_rows", rows);
                Set(slicer, "_pictureTime", pictureTime);

                // These cross references are set last because the player, the slicer and the
                // controller must all exist first.
                Set(player, "imageSlicer", slicer);
                Set(main, "_player", player);
                Set(main, "_imageSlicer", slicer);
            });
        }

        /// <summary>A segment: its slice and light hidden, its trigger off until it is lit.</summary>
        private static GameObject SegmentPrefab()
        {
            GameObject prefab = Engine.Prefab(new GameObject("Segment"));
            LightsSegment segment = prefab.AddComponent<LightsSegment>();
            SpriteRenderer slice = Child<SpriteRenderer>(prefab, "Slice");
            slice.gameObject.SetActive(false);
            Light light = Child<Light>(prefab, "Light");
            light.gameObject.SetActive(false);
            CircleCollider2D trigger = prefab.AddComponent<CircleCollider2D>();
            trigger.isTrigger = true;
            trigger.enabled = false;
            // The segment's fields point at the children that Lit and Revealed look up by the
            // names "Light" and "Slice", so the tests see the same objects the game switches.
            Set(segment, "imageSlice", slice.gameObject);
            Set(segment, "spriteRenderer", slice);
            Set(segment, "lightHolder", light.gameObject);
            Set(segment, "lens", Child<Transform>(light.gameObject, "Lens").gameObject);
            Set(segment, "audioSource", prefab.AddComponent<AudioSource>());
            Set(segment, "testCollider", trigger);
            Set(segment, "pointLight", light);
            return prefab;
        }

        /// <summary>Starts the game as the settings picker does, and plays.</summary>
        private static GameUI Start(Difficulty difficulty, int seconds, int imageType)
        {
            Menu(MenusList.TherapyScenarios);
            // Quitting returns to the TherapyScenarios menu, which the first test waits for after
            // QuickExit.
            LocationPointer.scenarioLoader.menuLoadedOnExit = MenusList.TherapyScenarios;
            // The GameElement carries the seconds, difficulty and image type that end up in the
            // stored session as TimeSet, Difficulty and SecondSetting.
            LocationPointer.scenarioLoader.SetGame(new GameElement(TherapyScenarios.Lights, seconds, difficulty, imageType));
            GameUI gameUI = WaitForGameUI();
            Play(gameUI);
            return gameUI;
        }

        /// <summary>
        /// The segments are the slicer's direct children, in hierarchy order.
        /// </summary>
        private static List<Transform> Segments() => GameObject.Find("ImageSlicer").transform.Cast<Transform>().ToList();

        private static bool Lit(Transform segment) => segment.Find("Light").gameObject.activeSelf;

        private static bool Revealed(Transform segment) => segment.Find("Slice").gameObject.activeSelf;

        private static Transform WaitForLitSegment(float seconds = 5f)
        {
            Assert.True(Engine.RunUntil(() => Segments().Any(Lit), seconds));
            // When several segments are lit, this returns the first in hierarchy order.
            return Segments().First(Lit);
        }

        private static Vector3 Drone() => GameObject.Find("Drone").transform.position;

        private static bool GameOver(GameUI gameUI) => gameUI.gameOverlay.transform.Find("GameOver").gameObject.activeSelf;

        /// <summary>
        /// A stance on the board that flies the drone to the point: x is 9.2 and y 5 times the
        /// normalised position, which is the centre of pressure's distance from the centre over the
        /// range of motion.
        /// </summary>
        private static BoardSample Lean(Vector3 point)
        {
            Movement movement = LocationPointer.movement;
            // Each axis becomes a fraction across the board, and the four loads are bilinear
            // weights of that fraction times 400, so the total load is always 400. For example,
            // right = 0.5 and forward = 0.5 puts 100 on each corner.
            float right = (movement.forcePositionOffset.x + point.x / 9.2f * movement.forceMaxPositionDistance.x) / 0.404f;
            float forward = (movement.forcePositionOffset.y + point.y / 5f * movement.forceMaxPositionDistance.y) / 0.404f;
            return new BoardSample { loads = new[] { 400f * (1 - right) * (1 - forward), 400f * right * (1 - forward), 400f * (1 - right) * forward, 400f * right * forward } };
        }

        /// <summary>
        /// The sample stays in place until the next SetSamples call, so the drone keeps holding the
        /// point.
        /// </summary>
        private void FlyTo(Vector3 point) => board.SetSamples(Lean(point));

        [Fact]
        public void PlayedFromTheBoardEachLightHoveredOverRevealsItsSliceFor10PointsAndTheScoreIsSaved()
        {
            RegisterLights(2, 2);
            // This is Medium with 7 seconds and image type 3, which the session later stores as
            // "1", "7" and "3".
            GameUI gameUI = Start(Difficulty.Medium, 7, 3);

            // Medium is 2D: the four slices sit at (±2, ±2), reached by leaning sideways and forward.
            for (int i = 0; i < 4; i++)
            {
                Transform lit = WaitForLitSegment();
                FlyTo(lit.position);
                Assert.True(Engine.RunUntil(() => Revealed(lit), 2f));
                // Each revealed slice adds 10, so after the fourth slice the score is 40.
                Assert.Equal(10 * (i + 1), (int)gameUI.gameOverlay.score);
            }
            Assert.All(Segments(), s => Assert.True(Revealed(s)));

            // The four slices are the four quarters of one Nature picture.
            List<Sprite> slices = Segments().Select(s => s.Find("Slice").GetComponent<SpriteRenderer>().sprite).ToList();
            Assert.Single(slices.Select(s => s.texture.name).Distinct());
            Assert.Contains(slices[0].texture.name, LocationPointer.resourceLoader.NatureImages);
            // Four distinct rect origins show that each segment holds a different part of the
            // texture.
            Assert.Equal(4, slices.Select(s => (s.rect.x, s.rect.y)).Distinct().Count());

            // The 7-second timer ends the game, and the wait allows 8 seconds for it.
            Assert.True(Engine.RunUntil(() => GameOver(gameUI), 8f));
            gameUI.gameOverlay.QuickExit();
            // The wait ends only when the session is stored, the menu has returned and the game
            // scene is unloaded.
            Assert.True(Engine.RunUntil(() => backend.Data.TherapySessions.Count == 1 && Screen("TherapyScenarios") != null && GameObject.Find("LightsMain") == null, 5f));
            Backend.StoredTherapySession session = backend.Data.TherapySessions[0];
            Assert.Equal(((int)TherapyScenarios.Lights).ToString(), session.ScenarioId);
            Assert.Equal("40", session.Score);
            Assert.Equal("1", session.Difficulty);
            Assert.Equal("3", session.SecondSetting);
            Assert.Equal("7", session.TimeSet);
            // The game ran to its end, so the time played equals the time set.
            Assert.Equal("7", session.TimePlayed);
        }

        [Fact]
        public void EasyFliesLevelOverOneRowAndAFinishedPictureLandsTheDroneAndBringsTheNext()
        {
            // A short picture time makes the finished picture turn over within the 0.2 s run
            // below.
            RegisterLights(2, 2, pictureTime: 0.5f);
            GameUI gameUI = Start(Difficulty.Easy, 60, 0);

            // One row at the drone's height, lit as Easy is (not logged as an invalid difficulty).
            Transform lit = WaitForLitSegment();
            Assert.Equal(2, Segments().Count);
            Assert.All(Segments(), s => Assert.Equal(0f, s.position.y));
            Assert.All(Segments(), s => Assert.Equal(1.6f, s.Find("Light").GetComponent<Light>().range));
            Assert.DoesNotContain(_errors, e => e.Contains("valid difficulty"));

            // Leaning forward as well does not lift the drone.
            FlyTo(lit.position + new Vector3(0f, 4f, 0f));
            Assert.True(Engine.RunUntil(() => Revealed(lit), 2f));
            // In Easy the drone's height stays at the row height of 0 even though the lean was
            // forward.
            Assert.Equal(0f, Drone().y);

            Transform second = WaitForLitSegment();
            FlyTo(second.position);
            Assert.True(Engine.RunUntil(() => Revealed(second), 2f));
            Assert.Equal(20, (int)gameUI.gameOverlay.score);
            Assert.Contains(second.GetComponentInChildren<SpriteRenderer>().sprite.texture.name, LocationPointer.resourceLoader.FoodImages);

            // The whole picture done: the drone lands, then flies up over a new picture's lights.
            Engine.RunFor(0.2f);
            // After the whole picture is revealed, the drone is back at its starting height.
            Assert.Equal(-7f, Drone().y);
            Transform next = WaitForLitSegment();
            // Unity's overloaded equality reports a destroyed object as null, so the old picture's
            // segments have been removed.
            Assert.True(lit == null);
            FlyTo(next.position);
            Assert.True(Engine.RunUntil(() => Revealed(next), 2f));
            Assert.Equal(30, (int)gameUI.gameOverlay.score);
        }

        [Fact]
        public void SweepingOverALightDoesNotRevealItOnlyHoveringStillDoes()
        {
            RegisterLights(2, 1);
            GameUI gameUI = Start(Difficulty.Easy, 60, 0);
            Transform lit = WaitForLitSegment();

            // Sweeps from 6 left of the light to 6 right of it, 0.4 a board sample (40 a second).
            board.SetSamples(Enumerable.Range(-15, 31).Select(i => Lean(lit.position + new Vector3(i * 0.4f, 0f, 0f))).ToArray());
            bool passedOver = false;
            // The |= runs before the && check, so passedOver latches on the first frame within 0.5
            // of the light. The wait ends only once the drone has also gone 2 past it.
            Assert.True(Engine.RunUntil(() => (passedOver |= Mathf.Abs(Drone().x - lit.position.x) < 0.5f) && Drone().x > lit.position.x + 2f, 2f));
            Assert.False(Revealed(lit));
            Assert.Equal(0, (int)gameUI.gameOverlay.score);

            FlyTo(lit.position);
            // With the drone held still over the light, the slice shows within a second.
            Assert.True(Engine.RunUntil(() => Revealed(lit), 1f));
            Assert.Equal(10, (int)gameUI.gameOverlay.score);
        }

        [Fact]
        public void PausedOrInTheRangeOfMotionPanelNoLightIsRevealedAndExitingEarlySavesWhatWasPlayed()
        {
            RegisterLights(2, 1);
            GameUI gameUI = Start(Difficulty.Easy, 60, 0);
            GameOverlay overlay = gameUI.gameOverlay;

            Transform lit = WaitForLitSegment();
            // PauseGameClick toggles: this call pauses the game and the one below resumes it. The
            // overlay's seconds must not change in between.
            overlay.PauseGameClick();
            float seconds = overlay.seconds;
            FlyTo(lit.position);
            Engine.RunFor(1f);
            Assert.False(Revealed(lit));
            Assert.Equal(seconds, overlay.seconds);
            overlay.PauseGameClick();
            Assert.True(Engine.RunUntil(() => Revealed(lit), 1f));

            Transform second = WaitForLitSegment();
            overlay.ROMGameClick();
            // The wait gives the range-of-motion button time to appear before it is clicked.
            Engine.RunFor(0.6f);
            GameObject.Find("RomButton(Clone)").GetComponent<Control.ROM.ROMButtonScript>().ClickOpenRangeOfMotion();
            Assert.True(gameUI.romSetter.gameObject.activeSelf);
            FlyTo(second.position);
            Engine.RunFor(1f);
            Assert.False(Revealed(second));
            // Play closes the range-of-motion setter and resumes, after which the hover counts
            // again.
            Play(gameUI);
            Assert.False(gameUI.romSetter.gameObject.activeSelf);
            Assert.True(Engine.RunUntil(() => Revealed(second), 1f));
            Assert.Equal(20, (int)overlay.score);

            // Exiting early shows the game-over overlay at once, and QuickExit then stores what
            // was played.
            overlay.ExitGameClick();
            Assert.True(GameOver(gameUI));
            overlay.QuickExit();
            Assert.True(Engine.RunUntil(() => backend.Data.TherapySessions.Count == 1, 5f));
            Backend.StoredTherapySession session = backend.Data.TherapySessions[0];
            Assert.Equal("20", session.Score);
            Assert.Equal("60", session.TimeSet);
            // Only a few seconds were played before the exit, so the stored time played is well
            // below the 60 set.
            Assert.InRange(int.Parse(session.TimePlayed), 2, 10);
        }
    }
}
