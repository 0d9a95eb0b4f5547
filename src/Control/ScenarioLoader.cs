/*
 * Runs a queue of game scenes, either a single game or a therapy program that may be shuffled.
 * Each NextGame call unloads the previous scene, takes the next entry from the front of the list
 * and loads its scene additively. When the list is empty, EndProgram unloads the last scene,
 * clears state and opens menuLoadedOnExit. The loaded game registers through SetGameReference,
 * which hands it the current duration. Results are built from the current game and Movement's
 * device mode and ROM, then passed to the connection timeout handler.
 */
using Games;
using Main;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Control
{
    public class ScenarioLoader : MonoBehaviour
    {
        /// <summary>
        /// This is the menu EndProgram opens when the queue runs out.
        /// </summary>
        [NonSerialized]
        public MenusList menuLoadedOnExit = MenusList.TherapyPrograms;
        [NonSerialized]
        public AbstractGameController gameControler;

        [NonSerialized]
        public bool isROMSet;

        [NonSerialized]
        public bool isInTherapyProgram;

        /// <summary>
        /// Copied from the therapy program in SetGames; a single game leaves the previous value in
        /// place.
        /// </summary>
        [NonSerialized]
        public bool pause = true;

        /// <summary>
        /// Holds the games not yet started; NextGame removes from the front, so the running game is
        /// no longer in it.
        /// </summary>
        private List<GameElement> _games;
        private GameElement _currentGame;

        /// <summary>
        /// True only until the first NextGame, so no scene is unloaded before one has been loaded.
        /// </summary>
        private bool _isFirstGame;

        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        private void Awake()
        {
            LocationPointer.scenarioLoader = this;
        }

        /// <summary>
        /// Start is called before the first frame update.
        /// </summary>
        private void Start()
        {

        }

        /// <summary>
        /// Gets the amount of games in the game array.
        /// </summary>
        /// <returns>
        /// An integer with the lenght of the game array.
        /// </returns>
        public int GetGamesCount()
        {
            // _games is null before any program starts and after ClearData; the count excludes the
            // game already running.
            if (_games == null)
            {
                return 0;
            }
            else
            {
                return _games.Count;
            }
        }

        /// <summary>
        /// Sets the games out of a single game.
        /// </summary>
        /// <param name="game">
        /// The game.
        /// </param>
        public void SetGame(GameElement game)
        {
            isInTherapyProgram = false;
            List<GameElement> list = new List<GameElement>();
            list.Add(game);
            SetGames(list);
        }

        /// <summary>
        /// Sets the games out of a predefined therapy program.
        /// </summary>
        /// <param name="therapyProgram">
        /// The therapy program.
        /// </param>
        public void SetGames(TherapyProgram therapyProgram)
        {
            isInTherapyProgram = true;
            // Shuffling and reading are done on the clone, not on the program passed in.
            TherapyProgram therapyProgramCopy = therapyProgram.Clone();

            if (therapyProgramCopy.random)
            {
                therapyProgramCopy.scenarios = RandomiseGames(therapyProgramCopy.scenarios);
            }

            pause = therapyProgramCopy.pause;
            SetGames(therapyProgramCopy.scenarios);
        }

        private void ClearData()
        {
            _games = null;
            _isFirstGame = false;
            _currentGame = null;
            isInTherapyProgram = false;
            LocationPointer.menuController.EnableCamera(true);
        }

        public void SaveScenarioResult(int score, int elapsedTime, int setTime, Transform popupParent)
        {
            // Built from the game being played, so this must run before NextGame replaces
            // _currentGame.
            SessionResult sessionResult = PrepareSessionResult(score, elapsedTime, setTime);
            LocationPointer.connectionTimeoutHandler.CreateTherapySession(sessionResult, popupParent);
        }

        private SessionResult PrepareSessionResult(int score, int elapsedTime, int timeSet)
        {
            string patientID = LocationPointer.currentPatient.id;
            string institutionID = DBManager.institutionID;
            string clinicianID = DBManager.clinicianID;
            // Uses the same pattern that GetDateTime parses, so the string round-trips.
            string dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            int difficulty = (int)_currentGame.difficulty;
            int secondSetting = (int)_currentGame.secondSetting;
            int scenario = (int)_currentGame.scenario;
            int mivanixMode = (int)LocationPointer.movement.deviceMode;
            // Returns two values from 0 to 5 for the active device mode.
            int[] rom = LocationPointer.movement.GetMaxPositionDistanceInInt();
            return new SessionResult(patientID, institutionID, clinicianID, dateTime, scenario, difficulty, secondSetting, timeSet, elapsedTime, mivanixMode, score, rom);
        }

        private List<GameElement> RandomiseGames(List<GameElement> originalList)
        {
            // Each returned number indexes the original list, so the result has as many entries as
            // the generator returns.
            int[] range = EllevikMathf.NonRepeatingRandomGenerator(originalList.Count, originalList.Count);
            List<GameElement> randomisedlist = new List<GameElement> { };
            for (int i = 0; i < range.Length; i++)
            {
                randomisedlist.Add(originalList[range[i]]);
            }
            return randomisedlist;
        }

        private void SetGames(List<GameElement> games)
        {
            _isFirstGame = true;
            _games = games;
            isROMSet = false;
            StartProgram();
        }

        private void StartProgram()
        {
            LocationPointer.menuController.EnableCamera(false);
            NextGame();
        }

        public bool IsGameDefined()
        {
            return _currentGame != null;
        }

        public TherapyScenarios GetCurrentGame()
        {
            return _currentGame.scenario;
        }

        public void NextGame()
        {

            // SetGames must have set _games first; calling this while it is null throws.
            if (_games.Count > 0)
            {
                if (!_isFirstGame)
                {
                    // Unloads the outgoing game's scene by name before _currentGame is replaced.
                    SceneManager.UnloadSceneAsync(ScenarioInformation.GetSceneName(_currentGame.scenario));
                }
                _isFirstGame = false;
                _currentGame = _games[0];
                _games.RemoveAt(0);
                StartCoroutine(LoadScene(ScenarioInformation.GetSceneName(_currentGame.scenario)));
            }
            else
            {
                EndProgram();
            }
        }

        private IEnumerator LoadScene(string sceneName)
        {
            // The Application loads the Scene in the background as the current Scene runs.
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            // Wait until the asynchronous scene fully loads
            while (!asyncLoad.isDone)
            {
                // Waits one frame per pass until the load finishes, since the scene cannot be made
                // active before it exists.
                yield return null;
            }

            // Get the loaded scene
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
        }

        public void SetGameReference(AbstractGameController gameControler)
        {
            this.gameControler = gameControler;
            // Needs a current game, so it works only after NextGame has picked one.
            this.gameControler.SetSettings(_currentGame.duration, this);
        }

        public void EndProgram()
        {
            // The audio listener is off during the unload and menu switch, and is turned back on
            // at the end.
            gameControler.SetAudioListener(false);
            SceneManager.UnloadSceneAsync(ScenarioInformation.GetSceneName(_currentGame.scenario));
            // ClearData resets _currentGame, so the scene name must be taken beforehand, as the
            // line above does.
            ClearData();
            // Restores normal time in case the game changed the time scale.
            Time.timeScale = 1;
            LocationPointer.menuController.EnableCamera(true);
            LocationPointer.menuController.ButtonNextMenu(menuLoadedOnExit);
            gameControler.SetAudioListener(true);
        }

        public Difficulty GetCurrentDifficulty()
        {
            return _currentGame.difficulty;
        }
        public int GetCurrentSetting2()
        {
            return _currentGame.secondSetting;
        }
    }
}
