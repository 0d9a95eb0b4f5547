/*
 * Base for scenario game controllers, holding the score, the duration in seconds and the pause
 * state, and linking a game to its UI and the scenario loader. SetSettings must run first: it
 * creates the GameUI used by AddScore, ShowRom and EndScenario, and it stores the loader that
 * EndProgram calls. Pausing zeroes Time.timeScale and silences both the menu sounds and this
 * game's audio listener.
 */
using UnityEngine;
using System;
using Control.Games;
using Control;
using Main;

namespace Games
{
    public abstract class AbstractGameController : MonoBehaviour
    {
        [NonSerialized] public int score;
        [NonSerialized] public int setTime;
        [NonSerialized] public Difficulty difficulty;
        [NonSerialized] public int setting2;
        [SerializeField] protected GameObject _gameUIPrefab;
        [NonSerialized] public ScenarioLoader scenarioLoader;

        protected GameUI _gameUI;

        [SerializeField] protected AudioListener _audioListener;

        [NonSerialized] public bool gamePaused;

        protected void SetupGameUI()
        {
            // Uses the loader reached through LocationPointer, not the scenarioLoader field, so it
            // does not depend on SetSettings having run.
            LocationPointer.scenarioLoader.SetGameReference(this);
        }

        public void PauseGame(bool pause)
        {
            Time.timeScale = (pause) ? 0 : 1;
            gamePaused = pause;
            SetAudioListener(!pause);
        }

        public virtual void SetSettings(int duration, ScenarioLoader loader)
        {
            score = 0;
            _gameUI = Instantiate(_gameUIPrefab, gameObject.transform).GetComponent<GameUI>();
            setTime = duration;
            scenarioLoader = loader;
            _gameUI.Setup(this, EndProgram);
        }


        public virtual void StartScenario()
        {
            gamePaused = false;
            Time.timeScale = 1;
        }

        public void EndScenario()
        {
            SetAudioListener(false);
            if (!DBManager.IsOfflineModeActive)
            {
                // The saved score and seconds are read from the overlay and truncated to int, not
                // taken from this class's score field; setTime is passed alongside as the target
                // duration.
                LocationPointer.scenarioLoader.SaveScenarioResult((int)_gameUI.gameOverlay.score, (int)_gameUI.gameOverlay.seconds, setTime, LocationPointer.menuController.transform);
            }
            // Time is restored before switching games so the next scenario does not start frozen
            // by an earlier pause.
            Time.timeScale = 1;
            LocationPointer.scenarioLoader.NextGame();
        }

        public void EndProgram()
        {
            scenarioLoader.EndProgram();
        }

        public void ShowRom()
        {
            // Captured before PauseGame(true) overwrites it, so the ROM setter receives whether
            // the game was already paused.
            var wasPaused = gamePaused;
            PauseGame(true);
            _gameUI.ShowROMSetter(wasPaused);
        }

        public void AddScore(int score)
        {
            this.score += score;
            _gameUI.UpdateScore(this.score);
        }

        public void SetAudioListener(bool enabled)
        {
            if (enabled)
            {
                LocationPointer.menuController.EnableSounds();
            }
            else
            {
                LocationPointer.menuController.DisableSounds();
            }
            _audioListener.enabled = enabled;
        }
    }
}
