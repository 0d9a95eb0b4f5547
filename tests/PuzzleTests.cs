/*
 * Builds a small Puzzle scene in code, starts it through the scenario loader and plays it only by
 * loading the board's four sensors. Each test registers the scene, starts the game and then leans
 * toward tiles until something changes. The tiles sit at the corners the cursor reaches on a full
 * lean. Layout joins the question's sprite name with the four tile pictures, so any change in that
 * string shows that an answer was accepted and a new question drawn. The checks cover the score,
 * the red wrong tile and the stored session.
 */
using System.Linq;
using BoardService;
using Control;
using Control.Games;
using Games;
using Games.Puzzle;
using Main;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PuzzleTests : GameTest
    {
        /// <summary>The Puzzle scene: the question picture, four answer tiles in the corners and the board's cursor.</summary>
        private static void RegisterPuzzle()
        {
            // The builder receives the game UI prefab, and every object below is handed to
            // PuzzleMain or a PuzzleAnswer through Set under the field name given, so these
            // strings must match the components' fields.
            RegisterGame(TherapyScenarios.Puzzle, gameUI =>
            {
                GameObject main = new GameObject("PuzzleMain");
                PuzzleMain puzzleMain = main.AddComponent<PuzzleMain>();

                // Four tiles exactly, named Answer0 to Answer3, because Tiles() finds them again
                // by those names.
                PuzzleAnswer[] answers = new PuzzleAnswer[4];
                SpriteRenderer[] pictures = new SpriteRenderer[4];
                for (int i = 0; i < 4; i++)
                {
                    GameObject tile = new GameObject("Answer" + i);
                    // Even indices go left and indices under 2 go up: Answer0 (-2, 1.5), Answer1
                    // (2, 1.5), Answer2 (-2, -1.5), Answer3 (2, -1.5).
                    tile.transform.position = new Vector3(i % 2 == 0 ? -2f : 2f, i < 2 ? 1.5f : -1.5f, 0f);
                    tile.AddComponent<BoxCollider2D>();
                    answers[i] = tile.AddComponent<PuzzleAnswer>();
                    Set(answers[i], "mainScript", puzzleMain);
                    Set(answers[i], "background", tile.AddComponent<SpriteRenderer>());
                    // The picture sits on a child named Picture, which is where Picture() reads
                    // the sprite name; the tile's own SpriteRenderer is the background that turns
                    // red.
                    pictures[i] = Child<SpriteRenderer>(tile, "Picture");
                }

                GameObject cursor = new GameObject("Cursor");
                // A trigger circle of radius 0.25, so the cursor touches a tile only when it is
                // near the tile's unit box.
                cursor.AddComponent<CircleCollider2D>().isTrigger = true;
                cursor.GetComponent<CircleCollider2D>().radius = 0.25f;

                Set(puzzleMain, "_gameUIPrefab", gameUI);
                Set(puzzleMain, "_audioListener", main.AddComponent<AudioListener>());
                Set(puzzleMain, "_answers", answers);
                Set(puzzleMain, "_answerPictures", pictures);
                Set(puzzleMain, "_questionPicture", new GameObject("Question").AddComponent<SpriteRenderer>());
                Set(puzzleMain, "_cursor", cursor.transform);
                // Equal to the tiles' x and y offsets, so a full lean of ±1 on each axis lands the
                // cursor on a tile's centre.
                Set(puzzleMain, "_cursorRange", new Vector2(2f, 1.5f));
            });
        }

        /// <summary>Loads the board so that the position goes to (x, y), each -1, 0 or 1.</summary>
        private void Lean(int x, int y)
        {
            // A lean of 1 moves the share a quarter from the middle. For example, x = 1 and y = 0
            // give right 0.75 and forward 0.5.
            float right = 0.5f + 0.25f * x, forward = 0.5f + 0.25f * y;
            // Each corner gets 800 times its share on both axes. With right 0.75 and forward 0.5
            // the loads are 100, 300, 100 and 300, so the right-hand sensors carry three times the
            // left.
            board.SetSamples(new BoardSample { loads = new[] { 800f * (1 - right) * (1 - forward), 800f * right * (1 - forward), 800f * (1 - right) * forward, 800f * right * forward } });
        }

        /// <summary>Leans toward the tile, as the cursor's range puts the board's corners on the tiles.</summary>
        private void LeanTo(PuzzleAnswer tile) => Lean(tile.transform.position.x > 0 ? 1 : -1, tile.transform.position.y > 0 ? 1 : -1);

        /// <summary>
        /// Looked up by name on every call, so the tiles in the running scene are read even after
        /// the game has changed their pictures.
        /// </summary>
        private static PuzzleAnswer[] Tiles() => Enumerable.Range(0, 4).Select(i => GameObject.Find("Answer" + i).GetComponent<PuzzleAnswer>()).ToArray();

        private static string Question() => GameObject.Find("Question").GetComponent<SpriteRenderer>().sprite.name;

        private static string Picture(PuzzleAnswer tile) => tile.transform.Find("Picture").GetComponent<SpriteRenderer>().sprite.name;

        /// <summary>The question and the tiles' pictures, which change with every new question.</summary>
        private static string Layout() => Question() + "|" + string.Join("|", Tiles().Select(Picture));

        /// <summary>
        /// The scenario loader starts the game with the given length, at Medium, with imageType as
        /// the fourth setting; the first test finds that value again as the session's
        /// SecondSetting.
        /// </summary>
        private static GameUI StartPuzzle(int seconds, int imageType)
        {
            LocationPointer.scenarioLoader.SetGame(new GameElement(TherapyScenarios.Puzzle, seconds, Difficulty.Medium, imageType));
            GameUI gameUI = WaitForGameUI();
            Play(gameUI);
            return gameUI;
        }

        /// <summary>Back to the middle until the cursor has left the tiles, as a player does between two answers.</summary>
        private void Centre()
        {
            Lean(0, 0);
            // Waits at most one second for the cursor to reach the origin. The tiles' boxes lie
            // far beyond its 0.25 radius there, and the extra frames pass before the next lean.
            Engine.RunUntil(() => GameObject.Find("Cursor").transform.position.magnitude < 0.01f, 1f);
            Engine.RunFrames(3);
        }

        [Fact]
        public void PuzzleIsPlayedFromTheBoardToTheEndChoosingThePictureShownForTenPointsEach()
        {
            RegisterPuzzle();
            // Five seconds at image type 1. That is short enough for the end window to stop the
            // loop, and long enough for several answers.
            GameUI gameUI = StartPuzzle(5, 1);
            GameObject end = gameUI.gameOverlay.transform.Find("GameOver").gameObject;

            int answered = 0;
            string layout = Layout();
            // With image type 1 the first question comes from the Places pictures.
            Assert.StartsWith("Places_0", Question());
            // Each pass either records an accepted answer and recentres, or leans toward the
            // correct tile and advances one frame.
            while (!end.activeSelf)
            {
                // A changed layout means the last lean was scored and a new question shown.
                if (Layout() != layout)
                {
                    answered++;
                    layout = Layout();
                    Centre();
                    continue;
                }
                // Single throws if no tile, or more than one tile, shows the question's picture,
                // so each question must have exactly one matching tile.
                LeanTo(Tiles().Single(t => Picture(t) == Question()));
                Engine.Step();
            }

            // The five-second game must fit at least two accepted answers.
            Assert.True(answered >= 2);
            gameUI.gameOverlay.QuickExit();
            // QuickExit closes the game, and the session then reaches the backend within five
            // seconds.
            Assert.True(Engine.RunUntil(() => backend.Data.TherapySessions.Count == 1, 5f));
            Backend.StoredTherapySession session = backend.Data.TherapySessions[0];
            Assert.Equal(((int)TherapyScenarios.Puzzle).ToString(), session.ScenarioId);
            Assert.Equal("1", session.SecondSetting);
            // Ten points per accepted answer. For example, three answers give a stored score of
            // "30".
            Assert.Equal((10 * answered).ToString(), session.Score);
        }

        [Fact]
        public void AWrongTileTurnsRedAndScoresNothingUntilTheRightOneGivesTheNextQuestionWithWhiteTiles()
        {
            RegisterPuzzle();
            // Sixty seconds keep the game running through both answers. Image type 0 makes the
            // questions come from the Food pictures.
            GameUI gameUI = StartPuzzle(60, 0);
            TextMeshProUGUI score = gameUI.gameOverlay.transform.Find("Score").GetComponent<TextMeshProUGUI>();
            string layout = Layout();
            // Any tile whose picture differs from the question's will do as the wrong one.
            PuzzleAnswer wrong = Tiles().First(t => Picture(t) != Question());
            SpriteRenderer wrongBackground = wrong.GetComponent<SpriteRenderer>();

            LeanTo(wrong);
            // The background leaves white within three seconds of the cursor reaching the wrong
            // tile.
            Assert.True(Engine.RunUntil(() => wrongBackground.color != Color.white, 3f));
            Assert.Equal((Color)new Color32(255, 115, 115, 255), wrongBackground.color);
            // A wrong answer neither changes the question nor adds to the score.
            Assert.Equal(layout, Layout());
            Assert.Equal("0", score.text);

            // Recentring first moves the cursor off the wrong tile, so the next lean is a fresh
            // choice.
            Centre();
            LeanTo(Tiles().Single(t => Picture(t) == Question()));
            Assert.True(Engine.RunUntil(() => Layout() != layout, 3f));
            Assert.Equal("10", score.text);
            // Every background is white again after the correct answer, including the one that was
            // red.
            Assert.All(Tiles(), t => Assert.Equal(Color.white, t.GetComponent<SpriteRenderer>().color));
            Assert.StartsWith("Food_0", Question());
        }
    }
}
