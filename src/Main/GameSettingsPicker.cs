/*
 * Runs a settings panel shown before one therapy scenario starts. Initialize must be called first:
 * it stores the scenario, sets defaults and the scenario's second-setting range, may override them
 * from the last session, and then redraws every label. Difficulty, the second-setting value and
 * the slider position are held in fields that NextDifficulty and NextSetting change before they
 * redraw their own label. ValueToTime and TimeToValue convert between slider positions and
 * seconds. ButtonStartGame packs the current fields into a GameElement for the global scenario
 * loader and then removes the panel.
 */
using System.Collections.Generic;
using Control;
using Games;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace Main
{
    public class GameSettingsPicker : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI tittleText;

        [SerializeField] private Slider timeSelect;
        [SerializeField] private TextMeshProUGUI timeText;
        [SerializeField] private TMP_Text difficultyText;
        [SerializeField] private Button _difficultyButton;
        
        /// <summary>
        /// Indexed by the Difficulty integer value, so the list order must match the enum order.
        /// </summary>
        [SerializeField] private List<UnityEngine.Localization.LocalizedString> difficultyLocales;

        [SerializeField] private TMP_Text secondText;
        [SerializeField] private Button _secondSettingButton;


        private TherapyScenarios currentScenario;
        private Difficulty difficulty;
        /// <summary>
        /// Cycles from 0 up to and including _secondSettingMaxValue; _setting2Type chooses which
        /// localized word list the value is looked up in.
        /// </summary>
        private int _secondSettingValue;
        private int _secondSettingMaxValue;
        private Setting2 _setting2Type;

        /// <summary>
        /// The Setup calls fill the second-setting range and type before UpdateAllVisuals reads
        /// them. The labels are redrawn only after any last-session overrides, so they show the
        /// loaded values.
        /// </summary>
        public void Initialize(TherapyScenarios scenario, ROMSessionResult lastSession)
        {
            currentScenario = scenario;
            tittleText.text = ScenarioInformation.GetLocalizedScenarioName(scenario);
            
            // Set initial defaults based on the scenario
            difficulty = Difficulty.Medium;
            _secondSettingValue = 0;
            // Slider 6 converts to 180 seconds in ValueToTime, which is displayed as "3".
            timeSelect.value = 6;

            SetupDifficulty(scenario);
            SetupSecondSetting(scenario);

            // If last session info is present, override defaults
            if (lastSession != null)
            {
                // Overrides the defaults only; the per-scenario range set above is left unchanged.
                ApplyLastSettings(lastSession);
            }

            // Update all visuals once after everything is set up.
            UpdateAllVisuals();
        }

        private void ApplyLastSettings(ROMSessionResult lastSession)
        {
            difficulty = (Difficulty)lastSession.difficulty;
            _secondSettingValue = lastSession.secondSetting;
            // A stored time of zero or less keeps the default slider position of 6.
            if (lastSession.timeSet > 0)
            {
                timeSelect.value = TimeToValue(lastSession.timeSet);
            }

            // Writes global movement state, so the stored device mode and range of motion take
            // effect beyond this panel.
            LocationPointer.movement.deviceMode = (DeviceMode)lastSession.mivanixMode;
            LocationPointer.movement.UpdateMaxPositionDistance(lastSession.romX,lastSession.romY);
            
        }

        private void SetupDifficulty(TherapyScenarios scenario)
        {
            // The button's ColorBlock is swapped for a copy with zero fade duration while
            // interactable changes, then the original block is put back.
            var originalColors = _difficultyButton.colors;
            var tempColors = _difficultyButton.colors;
            tempColors.fadeDuration = 0f;
            _difficultyButton.colors = tempColors;

            // Garden scenarios keep the Medium default because the button cannot be pressed.
            _difficultyButton.interactable = scenario != TherapyScenarios.Garden;
            
            _difficultyButton.colors = originalColors;
        }

        private void SetupSecondSetting(TherapyScenarios scenario)
        {
            var originalColors = _secondSettingButton.colors;
            var tempColors = _secondSettingButton.colors;
            tempColors.fadeDuration = 0f;
            _secondSettingButton.colors = tempColors;

            switch (scenario)
            {
                case TherapyScenarios.GermBuster:
                    // The maximum is inclusive, so GermBuster offers five values, 0 to 4.
                    _secondSettingMaxValue = 4; // 0-4
                    _setting2Type = Setting2.Pattern;
                    break;
                case TherapyScenarios.Memory:
                    _secondSettingMaxValue = 8; // 0-8
                    _setting2Type = Setting2.CardTheme;
                    break;
                case TherapyScenarios.Fog:
                case TherapyScenarios.Lights:
                case TherapyScenarios.Puzzle:
                    _secondSettingMaxValue = 5; // 0-5
                    _setting2Type = Setting2.ImageType;
                    break;
                default:
                    // With a maximum of 0, NextSetting always wraps straight back to 0.
                    _secondSettingButton.interactable = false;
                    _secondSettingMaxValue = 0;
                    _setting2Type = Setting2.Disabled;
                    break;
            }
            UpdateSetting(); // Set initial text
            _secondSettingButton.colors = originalColors;
        }

        private void UpdateAllVisuals()
        {
            UpdateTimeText();
            UpdateDifficulty();
            UpdateSetting();
        }

        /// <summary>
        /// Updates the displayed time text based on the slider's value.
        /// </summary>
        public void UpdateTimeText()
        {
            // 1. Convert the slider's value into total seconds.
            var timeSpan = System.TimeSpan.FromSeconds(ValueToTime());

            // 2. Check if the seconds part is zero using the .Seconds property.
            if (timeSpan.Seconds == 0)
            {
                // If there are no seconds, display total minutes as a whole number (e.g., "5", "15").
                timeText.text = $"{(int)timeSpan.TotalMinutes}";
            }
            else
            {
                // 3. If there are seconds, format as "minutes:seconds" (e.g., "2:30").
                timeText.text = timeSpan.ToString(@"m\:ss");
            }
        }

        public void ButtonStartGame()
        {
            // Time is taken from the slider at the moment of starting, in seconds.
            var game = new GameElement(currentScenario, ValueToTime(), difficulty, _secondSettingValue);
            LocationPointer.scenarioLoader.menuLoadedOnExit = MenusList.TherapyScenarios;
            LocationPointer.scenarioLoader.SetGame(game);
            
            ButtonCloseTimePicker();
        }

        /// <summary>
        /// Calculates the time in seconds based on the slider's current value.
        /// </summary>
        private int ValueToTime()
        {
            // The values below 20 are 30-second steps ( value * (30/60) = value / 2 minutes )
            // The values 20 and above are 1-minute steps ( (value - 10) * 60 )
            if (timeSelect.value >= 20) return ((int)timeSelect.value - 10) * 60;
            // Slider 7 gives 7 / 2 * 60 = 210 seconds ("3:30"), and 19 gives 570 seconds ("9:30").
            // From 20 on, the branch above applies: 20 gives 600 seconds and 25 gives 900.
            return (int)(timeSelect.value / 2 * 60); // Calculate in a single step for better accuracy
        }

        /// <summary>
        /// Converts a time in seconds to the corresponding slider value.
        /// </summary>
        private float TimeToValue(int timeInSeconds)
        {
            // 600 seconds is the point where ValueToTime switches branches. For example, 900 maps
            // to 25, while 180 maps to 6 through the lower branch.
            if (timeInSeconds >= 600)
            {
                return (timeInSeconds / 60f) + 10;
            }
            return (timeInSeconds * 2f) / 60f;
        }

        /// <summary>
        /// Cycles Easy, Medium, Hard, then back to Easy; any other value restarts at Easy.
        /// </summary>
        public void NextDifficulty()
        {
            switch (difficulty)
            {
                case Difficulty.Easy:
                    difficulty = Difficulty.Medium;
                    break;
                case Difficulty.Medium:
                    difficulty = Difficulty.Hard;
                    break;
                case Difficulty.Hard:
                    difficulty = Difficulty.Easy;
                    break;
                default: // Handle unexpected enum values
                    difficulty = Difficulty.Easy;
                    break;
            }
            UpdateDifficulty();
        }

        public void UpdateDifficulty()
        {
            difficultyText.text = difficultyLocales[(int)difficulty].GetLocalizedString();
        }

        public void NextSetting()
        {
            _secondSettingValue++;
            // For example, Memory has a maximum of 8, so pressing at 8 moves the value to 0.
            if (_secondSettingValue > _secondSettingMaxValue)
            {
                _secondSettingValue = 0;
            }
            UpdateSetting();
        }

        public void UpdateSetting()
        {
            secondText.text = Setting2StringGetter.GetLocalizedWord(_secondSettingValue, _setting2Type);
        }


        public void ButtonCloseTimePicker()
        {
            // The panel is removed together with its parent container, so this component must sit
            // directly under the object that owns the whole panel.
            Destroy(transform.parent.gameObject);
        }
    }



}
