/*
 * Connects a game controller with the ROM panel and the in-game overlay. Setup wires the panel's
 * back button to terminateGame and its forward button to StartScenario, then pauses the game. It
 * starts the game at once when the scenario loader already has ROM set and is not paused.
 * ShowROMSetter and HideROMSetter later open and close the panel and remember whether the game was
 * paused.
 */
using Games;
using UnityEngine;
using UnityEngine.Events;

namespace Control.Games
{
    public class GameUI : MonoBehaviour
    {
        public GameOverlay gameOverlay;
        public Control.Positioning.ROMController romSetter;

        private AbstractGameController _gameController;

        private bool _wasGamePaused;

        public void Setup(AbstractGameController gameController, UnityAction terminateGame)
        {
            _gameController = gameController;

            romSetter.SetupObject(terminateGame, StartScenario);

            _gameController.PauseGame(true);

            if (LocationPointer.scenarioLoader.isROMSet && !LocationPointer.scenarioLoader.pause)
            {
                StartScenario();
            }

        }

        private void SetupROMSetters(SessionResult result)
        {
            romSetter.RestoreLastROM(result);

            romSetter.gameObject.SetActive(true);
        }

        public void StartScenario()
        {
            LocationPointer.scenarioLoader.isROMSet = true;

            HideROMSetter();

            // After the first start both buttons only close the panel, so reopening it never
            // restarts the scenario or ends the game.
            romSetter.UpdateObject(HideROMSetter, HideROMSetter);
            _gameController.StartScenario();

            gameOverlay.StartGame(_gameController);
        }

        public void UpdateScore(int score)
        {
            gameOverlay.UpdateScore(score);
        }

        public void ShowROMSetter(bool wasGamePaused)
        {
            _wasGamePaused = wasGamePaused;

            StartCoroutine(gameOverlay.HideRomSettings());

            romSetter.gameObject.SetActive(true);

            _gameController.PauseGame(true);

        }

        public void HideROMSetter()
        {
            if (_gameController != null)
            {
                _gameController.SetAudioListener(true);
            }

            // The game resumes only if it was running when the panel opened; on the first start
            // the flag is still false, so the game unpauses.
            if (!_wasGamePaused)
            {
                _gameController.PauseGame(false);
            }

            romSetter.gameObject.SetActive(false);
        }

    }
}
