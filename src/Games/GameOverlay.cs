/*
 * In-game HUD that counts elapsed play time, shows the remaining time and the score, and runs the
 * pause, end-of-game and ROM-button flows for one AbstractGameController. Nothing ticks until
 * StartGame supplies the controller. When elapsed time reaches the controller's setTime, or the
 * exit button is used, the game is frozen and an end window is shown. After five real seconds, or
 * at once through QuickExit, the controller's EndScenario ends the scenario. The ROM buttons are
 * instantiated and tweened on real time, so they animate while the game is paused.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Localization;
using Control;

namespace Games
{
    public class GameOverlay : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _timeTMP;
        [SerializeField] private TextMeshProUGUI _scoreTMP;
        [SerializeField] private GameObject _pauseScreenBlocker;
        [SerializeField] private GameObject _gameOverScreenBlocker;
        [SerializeField] private TextMeshProUGUI _endWindowTimeTMP;
        [SerializeField] private TextMeshProUGUI _endWindowScoreTMP;
        [SerializeField] private GameObject _settingsButton;
        [SerializeField] private GameObject _centerButton;
        [SerializeField] private GameObject _romButton;
        [SerializeField] private Button _endProgramButton;
        [SerializeField] private TextMeshProUGUI _exitButtonText;
        [SerializeField] private LocalizedString exitButtonTextLocalized;
        [SerializeField] private LocalizedString continueButtonTextLocalized;
        [SerializeField] private GameObject _RomButtonsHolder;

        /// <summary>
        /// Set by StartGame; the pause, exit and timer paths all call into it, so none of them work
        /// before StartGame.
        /// </summary>
        private AbstractGameController _gameController;

        private float _seconds;
        private float _score;
        private bool _gameStarted;
        private bool _gamePaused;
        /// <summary>
        /// Set by QuickExit so that the delayed exit does not end the scenario a second time.
        /// </summary>
        private bool _quickExit = false;

        // Settigns
        private bool _settingOpen;
        private GameObject _centerButtonInstance;
        private GameObject _romButtonInstance;

        public float seconds
        {
            get { return _seconds; }
        }
        public float score
        {
            get { return _score; }
        }

        private void Start()
        {
            _seconds = 0;
            _timeTMP.text = EllevikMathf.TimeToString(_seconds);
            UpdateScore(0);
        }

        private void Update()
        {
            if (_gameStarted && !_gamePaused)
            {
                UpdateTime();
            }
        }

        public void StartGame(AbstractGameController gameController)
        {
            _gameController = gameController;
            _gameStarted = true;
            _gamePaused = false;
        }

        /// <summary>
        /// Method to call when the manual (UI) exit is coming from the exit button.
        /// </summary>
        public void ExitGameClick()
        {
            // Setting _gamePaused stops Update from calling UpdateTime again, so reaching the time
            // limit triggers this only once.
            Time.timeScale = 0f;
            _gamePaused = true;
            _gameController.PauseGame(_gamePaused);
            _gameOverScreenBlocker.SetActive(true);
            _endWindowTimeTMP.text = EllevikMathf.TimeToString(_seconds);
            _endWindowScoreTMP.text = ((int)_score).ToString();

            // The end-program button is shown only inside a therapy program; its listeners are
            // cleared first so that repeated calls do not stack handlers.
            if (LocationPointer.scenarioLoader != null && LocationPointer.scenarioLoader.isInTherapyProgram)
            {
                if (_endProgramButton != null)
                {
                    _endProgramButton.gameObject.SetActive(true);
                    _endProgramButton.onClick.RemoveAllListeners();
                    _endProgramButton.onClick.AddListener(EndProgramClick);
                }
            }
            else
            {
                if (_endProgramButton != null)
                {
                    _endProgramButton.gameObject.SetActive(false);
                }
            }

            // Set appropriate text for _exitButton
            if (_exitButtonText != null && LocationPointer.scenarioLoader != null)
            {
                // With more games queued, the button shows the continue text; otherwise it shows
                // the exit text.
                if (LocationPointer.scenarioLoader.IsGameDefined() && LocationPointer.scenarioLoader.GetGamesCount() > 0)
                {
                    _exitButtonText.text = continueButtonTextLocalized.GetLocalizedString();
                }
                else
                {
                    _exitButtonText.text = exitButtonTextLocalized.GetLocalizedString();
                }
            }

            // Start the automatic exit flow
            StartCoroutine(ExitGameAfterDelay());
        }

        // Coroutine for automatic exit (when ended by manual exit)
        private IEnumerator ExitGameAfterDelay()
        {
            // A realtime wait, because Time.timeScale is 0 here and a scaled wait would never
            // finish.
            yield return new WaitForSecondsRealtime(5f);

            if (!_quickExit)
            {
                TrueExit(); // This will handle SetAudioListener(false) and GameEnded()
            }
        }

        /// <summary>
        /// This is the true exit. Should only be called once.
        /// </summary>
        public void QuickExit()
        {
            _quickExit = true;
            // This also stops pending ROM animations and the delayed exit, so EndScenario then
            // runs only from the line below.
            StopAllCoroutines();
            TrueExit();
        }

        /// <summary>
        /// Should only be called once.
        /// </summary>
        private void TrueExit()
        {
            _gameController.EndScenario();
        }

        public void EndProgramClick()
        {
            if (LocationPointer.scenarioLoader != null)
            {
                LocationPointer.scenarioLoader.EndProgram();
            }
        }

        public void UpdateScore(float newScore)
        {
            _score = newScore;
            // The score is kept as a float but displayed truncated; for example, 12.7 shows as 12.
            _scoreTMP.text = ((int)newScore).ToString();
        }

        /// <summary>
        /// Toggles _gamePaused to pause or unpause the scene.
        /// </summary>
        public void PauseGameClick()
        {
            // The overlay flag, the blocker and the controller's pause (time scale and audio) are
            // toggled together so that they stay in step.
            _gamePaused = !_gamePaused;
            _pauseScreenBlocker.SetActive(_gamePaused);
            _gameController.PauseGame(_gamePaused);
            Time.timeScale = (_gamePaused) ? 0 : 1;
        }

        /// <summary>
        /// Elapsed time accumulates scaled deltaTime, while the label shows setTime minus elapsed.
        /// The comparison truncates elapsed, so with setTime 90 the end fires on the first frame
        /// where elapsed reaches 90.0, not at 89.9.
        /// </summary>
        private void UpdateTime()
        {
            _seconds += Time.deltaTime;
            _timeTMP.text = EllevikMathf.TimeToString(_gameController.setTime - _seconds);

            if ((int)_seconds >= (int)_gameController.setTime)
            {
                ExitGameClick();
            }
        }

        public void ROMGameClick()
        {
            StartCoroutine(ROMSettings());
        }

        /// <summary>
        /// Chooses a branch by _settingOpen, which each branch flips at its start, so the next
        /// click already sees the new state.
        /// </summary>
        public IEnumerator ROMSettings()
        {
            if (_settingOpen == true)
            {
                yield return StartCoroutine(HideRomSettings());
            }
            else
            {
                yield return StartCoroutine(ShowRomSettings());
            }
        }
        public IEnumerator HideRomSettings()
        {
            _settingOpen = false;

            // Both buttons slide back to the same point over 0.5 s, ignoring time scale so that
            // this works while paused.
            _romButtonInstance.transform
                         .LeanMoveLocal(new Vector2(912, -492), 0.5f)
                         .setEaseOutQuart()
                         .setIgnoreTimeScale(true);

            _centerButtonInstance.transform
                         .LeanMoveLocal(new Vector2(912, -492), 0.5f)
                         .setEaseOutQuart()
                         .setIgnoreTimeScale(true);

            // The settings button is locked for the length of the animation, so a second toggle
            // cannot start mid-tween or before the instances are destroyed.
            _settingsButton.GetComponent<Button>().interactable = false;

            yield return new WaitForSecondsRealtime(0.5f);

            Destroy(_romButtonInstance);
            Destroy(_centerButtonInstance);

            _settingsButton.GetComponent<Button>().interactable = true;
        }

        public IEnumerator ShowRomSettings()
        {
            _settingOpen = true;

            // New instances are made on each opening and destroyed on each close, so nothing
            // persists between openings.
            _centerButtonInstance = Instantiate(_centerButton, _RomButtonsHolder.transform);
            _romButtonInstance = Instantiate(_romButton, _RomButtonsHolder.transform);

            // Both go before the holder's existing children, with _centerButtonInstance ending up
            // first and _romButtonInstance second.
            _romButtonInstance.transform.SetAsFirstSibling();
            _centerButtonInstance.transform.SetAsFirstSibling();

            _romButtonInstance.transform
                         .LeanMoveLocal(new Vector2(805, -452), 0.5f)
                         .setEaseOutQuart()
                         .setIgnoreTimeScale(true);

            _centerButtonInstance.transform
                         .LeanMoveLocal(new Vector2(872, -385), 0.5f)
                         .setEaseOutQuart()
                         .setIgnoreTimeScale(true);

            _settingsButton.GetComponent<Button>().interactable = false;

            yield return new WaitForSecondsRealtime(0.5f);

            _settingsButton.GetComponent<Button>().interactable = true;
        }
    }
}
