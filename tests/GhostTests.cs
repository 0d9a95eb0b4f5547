/*
 * Plays the Ghost game through the app with the simulated board. RegisterGhost builds the scene: a
 * ghost, trunks, and a GhostMain wired to beagle and cat templates. StartGhost loads that scene
 * and presses play, and Lean steers the ghost by splitting 800 of load across the four plates.
 * Dogs and the cat are found as children of MainScript, and their state is read from what the game
 * changes on them: a dog whose collider is off counts as scared, and one whose Howl part is active
 * as howling. Tests step the engine themselves and stop when the game-over window shows or a
 * condition holds.
 */
using System.Collections.Generic;
using System.Linq;
using BoardService;
using Control;
using Control.Games;
using Games;
using Games.Ghost;
using Main;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GhostTests : GameTest
    {
        /// <summary>
        /// The ghost, the trunks and both spawn points share this y.
        /// </summary>
        private const float Ground = -1f;

        /// <summary>The Ghost scene: the ghost, the trunk(s) the dogs howl at, and MainScript with the dog and cat prefabs.</summary>
        private static void RegisterGhost(params float[] trunks)
        {
            RegisterGame(TherapyScenarios.Ghost, gameUI =>
            {
                GameObject ghost = new GameObject("Ghost") { tag = "Ghost" };
                ghost.transform.position = new Vector3(0f, Ground, 0f);
                ghost.AddComponent<BoxCollider2D>().isTrigger = true;

                foreach (float x in trunks)
                {
                    GameObject trunk = new GameObject("Trunk") { tag = "Trunk" };
                    trunk.transform.position = new Vector3(x, Ground, 0f);
                    trunk.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 1f);
                }

                GameObject main = new GameObject("MainScript");
                GhostMain ghostMain = main.AddComponent<GhostMain>();
                Set(ghostMain, "_gameUIPrefab", gameUI);
                Set(ghostMain, "_audioListener", main.AddComponent<AudioListener>());
                Set(ghostMain, "_ghost", ghost.transform);
                // The pause test expects a full lean left or right to put the ghost at x = 3 or -3
                // with this range.
                Set(ghostMain, "_ghostRange", new Vector2(3f, 1.5f));
                Set(ghostMain, "_beaglePrefab", Beagle());
                Set(ghostMain, "_catPrefab", Cat());
                // Dogs and the cat appear at x = 3.1, just past the ghost's reach of 3 on the
                // right.
                Set(ghostMain, "_dogSpawnPosition", new Vector2(3.1f, Ground));
                Set(ghostMain, "_catSpawnPosition", new Vector3(3.1f, Ground, 0f));
            });
        }

        private static GameObject Beagle()
        {
            GameObject dog = Engine.Prefab(new GameObject("Beagle"));
            dog.AddComponent<AudioSource>();
            dog.AddComponent<BoxCollider2D>().isTrigger = true;
            GhostBeagleMove move = dog.AddComponent<GhostBeagleMove>();
            // Each part is set on the field of the same name, so these strings must match
            // GhostBeagleMove's fields.
            foreach (string part in new[] { "Eyes1", "Eyes2", "Howl", "Cap", "Glasses", "Skate", "Leaves", "Leaves2", "Bush" })
            {
                Set(move, part, Part(dog, part));
            }
            move.animBeagle = dog.AddComponent<Animator>();
            return dog;
        }

        private static GameObject Cat()
        {
            GameObject cat = Engine.Prefab(new GameObject("Cat"));
            GhostCatMove move = cat.AddComponent<GhostCatMove>();
            move.Mouth1 = Part(cat, "Mouth1");
            move.Mouth2 = Part(cat, "Mouth2");
            move.animCat = cat.AddComponent<Animator>();
            return cat;
        }

        private static GameObject Part(GameObject parent, string name)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(parent.transform, false);
            return part;
        }

        /// <summary>Loads the board so that the position goes to (x, y), each -1, 0 or 1.</summary>
        private void Lean(int x, int y)
        {
            // right and forward are the load shares of the second and fourth plates and of the
            // third and fourth: -1, 0 and 1 give 0.25, 0.5 and 0.75. Lean(1, 0) therefore gives
            // loads of 100, 300, 100 and 300.
            float right = 0.5f + 0.25f * x, forward = 0.5f + 0.25f * y;
            board.SetSamples(new BoardSample { loads = new[] { 800f * (1 - right) * (1 - forward), 800f * right * (1 - forward), 800f * (1 - right) * forward, 800f * right * forward } });
        }

        /// <summary>
        /// Dogs()[1] is the second dog in child order under MainScript.
        /// </summary>
        private static GhostBeagleMove[] Dogs() => GameObject.Find("MainScript").GetComponentsInChildren<GhostBeagleMove>();

        private static GhostCatMove TheCat() => GameObject.Find("MainScript").GetComponentInChildren<GhostCatMove>();

        private static GameUI StartGhost(Difficulty difficulty, int seconds)
        {
            // After QuickExit the app returns to the TherapyScenarios menu, which the first test
            // waits for.
            LocationPointer.scenarioLoader.menuLoadedOnExit = MenusList.TherapyScenarios;
            LocationPointer.scenarioLoader.SetGame(new GameElement(TherapyScenarios.Ghost, seconds, difficulty, 0));
            GameUI gameUI = WaitForGameUI();
            Play(gameUI);
            return gameUI;
        }

        [Fact]
        public void GhostIsPlayedFromTheBoardToTheEndScaringTheDogsForTenPointsEach()
        {
            Menu(MenusList.TherapyScenarios);
            RegisterGhost(0f);
            GameUI gameUI = StartGhost(Difficulty.Hard, 5);
            GameObject end = gameUI.gameOverlay.transform.Find("GameOver").gameObject;

            // The player leans toward the dog that is still coming; Hard sends one every 4 s.
            HashSet<GhostBeagleMove> scared = new HashSet<GhostBeagleMove>();
            // Each frame the player leans toward the first dog whose collider is still on and
            // records every dog whose collider has been switched off. With no dog coming, the
            // board is loaded evenly.
            while (!end.activeSelf)
            {
                GhostBeagleMove coming = Dogs().FirstOrDefault(d => d.GetComponent<BoxCollider2D>().enabled);
                foreach (GhostBeagleMove dog in Dogs().Where(d => !d.GetComponent<BoxCollider2D>().enabled)) scared.Add(dog);
                Lean(coming == null ? 0 : (coming.transform.position.x > 0 ? 1 : -1), 0);
                Engine.Step();
            }

            // In 5 s on Hard two dogs come, each scared dog scores 10, and so 20 must appear both
            // on the end window and in the saved session.
            Assert.Equal(2, scared.Count);
            Assert.Equal("20", end.transform.Find("EndScore").GetComponent<TMPro.TextMeshProUGUI>().text);
            gameUI.gameOverlay.QuickExit();
            // Exit is complete once the session is stored, the menu screen is back and MainScript
            // is gone.
            Assert.True(Engine.RunUntil(() => backend.Data.TherapySessions.Count == 1 && Screen("TherapyScenarios") != null && GameObject.Find("MainScript") == null, 5f));
            Backend.StoredTherapySession session = backend.Data.TherapySessions[0];
            // Scenario and difficulty are saved as their enum numbers in text, and the time played
            // as the game length in seconds.
            Assert.Equal(((int)TherapyScenarios.Ghost).ToString(), session.ScenarioId);
            Assert.Equal(((int)Difficulty.Hard).ToString(), session.Difficulty);
            Assert.Equal("20", session.Score);
            Assert.Equal("5", session.TimePlayed);
        }

        [Fact]
        public void ADogAtTheTrunkSendsTheCatHomeAndWhenItHasGoneTheOtherDogsRunOffAndANewCatComes()
        {
            // Trunks near both edges so the dogs reach one soon; the ghost waits up out of their way.
            RegisterGhost(-2.2f, 2.2f);
            // Lean(0, 1) puts three quarters of the load on the third and fourth plates.
            Lean(0, 1);
            GameUI gameUI = StartGhost(Difficulty.Hard, 60);

            GhostCatMove firstCat = null;
            // firstCat is captured inside the condition so the later waits follow that same cat.
            Assert.True(Engine.RunUntil(() => (firstCat = TheCat()) != null && Dogs().Any(d => d.Howl.activeSelf), 3f));
            // Once a dog howls, the cat must reach (-1.45, 0.25), to within 0.001.
            Assert.True(Engine.RunUntil(() => Vector3.Distance(firstCat.transform.position, new Vector3(-1.45f, 0.25f, 0f)) < 0.001f, 6f));

            // The first dog turns after its 4.5 s howl and leaves; the second came after 4 s.
            Assert.True(Engine.RunUntil(() => Dogs().Length == 2, 6f));
            GhostBeagleMove second = Dogs()[1];
            // Unity's bool conversion turns false once the cat object is destroyed, which is how
            // its leaving is detected.
            Assert.True(Engine.RunUntil(() => !firstCat, 4f));
            GhostCatMove newCat = TheCat();
            // The new cat appears at the spawn side past x = 3, and only one dog is left by then.
            Assert.True(newCat.transform.position.x > 3f);
            Assert.Single(Dogs());

            // The second dog runs off to the right without counting as an escape: the new cat stays.
            float lastX = second.transform.position.x;
            // The loop keeps the last x seen while the dog still exists, because a destroyed dog's
            // position can no longer be read.
            Assert.True(Engine.RunUntil(() =>
            {
                if (!second) return true;
                lastX = second.transform.position.x;
                return false;
            }, 4f));
            Assert.True(lastX > 3f);
            // A further 0.2 s checks that the dog's departure does not remove the new cat
            // afterwards.
            Engine.RunFor(0.2f);
            Assert.Same(newCat, TheCat());
            Assert.Equal("0", gameUI.gameOverlay.transform.Find("Score").GetComponent<TMPro.TextMeshProUGUI>().text);
        }

        [Fact]
        public void WhilePausedTheGhostDoesNotFollowTheBoardAndTheDogsStand()
        {
            RegisterGhost(0f);
            GameUI gameUI = StartGhost(Difficulty.Medium, 60);
            Assert.True(Engine.RunUntil(() => Dogs().Length == 1, 2f));
            GhostBeagleMove dog = Dogs()[0];
            Transform ghost = GameObject.Find("Ghost").transform;

            // PauseGameClick toggles: the first call pauses and the second resumes.
            gameUI.gameOverlay.PauseGameClick();
            Vector3 dogAt = dog.transform.position;
            Lean(dogAt.x > 0 ? 1 : -1, 0);
            // A full second of leaning toward the dog while paused must leave the ghost at x = 0
            // and the dog exactly where it stood.
            Engine.RunFor(1f);
            Assert.Equal(0f, ghost.position.x, 3);
            Assert.Equal(dogAt, dog.transform.position);

            gameUI.gameOverlay.PauseGameClick();
            // After resuming, the ghost must follow the lean to x = 3 or -3 and scare the dog
            // within a second, switching its collider off.
            Assert.True(Engine.RunUntil(() => !dog.GetComponent<BoxCollider2D>().enabled, 1f));
            Assert.Equal(3f * (dogAt.x > 0 ? 1 : -1), ghost.position.x, 3);
        }
    }
}
