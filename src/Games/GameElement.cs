/*
 * Describes one scheduled game: its scenario, its duration in seconds, its difficulty and a second
 * setting. The string constructor parses each field on its own, logging and falling back to None,
 * 0 seconds, Medium or -1 when a field is empty or not an integer, so one bad field does not stop
 * the others from loading.
 */
using UnityEngine;

namespace Games
{
    public class GameElement
    {
        public TherapyScenarios scenario;
        public int duration;
        public Difficulty difficulty = Difficulty.Medium;
        /// <summary>
        /// -1 marks an unset second setting; the string constructor falls back to it as well.
        /// </summary>
        public int secondSetting = -1;

        public GameElement() { }

        public GameElement(TherapyScenarios scenario, int duration, Difficulty difficulty, int secondSetting)
        {
            this.scenario = scenario;
            this.duration = duration;
            this.difficulty = difficulty;
            this.secondSetting = secondSetting;
        }

        public GameElement(string scenarioStr, string durationStr, string difficultyStr, string secondStr)
        {
            if (string.IsNullOrEmpty(scenarioStr)) // Error log
            {
                Debug.LogError("GameElement Constructor: scenarioStr is null or empty. Cannot create valid GameElement.");
                scenario = TherapyScenarios.None;
            }
            else
            {
                if (int.TryParse(scenarioStr, out int scenarioId))
                {
                    // Any parsed integer is cast to the enum without a range check.
                    scenario = (TherapyScenarios)scenarioId;
                }
                else
                {
                    Debug.LogError($"GameElement Constructor: Could not parse scenarioStr '{scenarioStr}' to int.");
                    scenario = TherapyScenarios.None;
                }
            }
            duration = GetDuration(durationStr);
            // This TryParse only validates; GetDifficulty matches the exact text, so integers
            // other than 0, 1 or 2, and forms such as "+1", also end up as Medium.
            if (string.IsNullOrEmpty(difficultyStr) || !int.TryParse(difficultyStr, out int _))
            {
                Debug.LogWarning($"GameElement Constructor: difficultyStr '{difficultyStr}' is null, empty, or invalid. Defaulting to Medium.");
                difficulty = Difficulty.Medium;
            }
            else
            {
                difficulty = GetDifficulty(difficultyStr);
            }

            if (string.IsNullOrEmpty(secondStr) || !int.TryParse(secondStr, out int secondValue))
            {
                Debug.LogWarning($"GameElement Constructor: secondStr '{secondStr}' is null, empty, or invalid. Defaulting to -1.");
                secondSetting = -1;
            }
            else
            {
                secondSetting = secondValue;
            }
        }

        /// <summary>
        /// Reads the text as minutes, and a '.' adds a flat 30 seconds whatever follows it: "2"
        /// gives 120, "2.5" gives 150 and ".5" gives 30.
        /// </summary>
        private int GetDuration(string durationString)
        {
            int duration = 0;
            if (string.IsNullOrEmpty(durationString))
            {
                Debug.LogWarning("GameElement.GetDuration: Received null or empty duration string. Defaulting to 0 seconds.");
                return duration;
            }

            string minutesPart = durationString;

            if (durationString.Contains('.'))
            {
                string[] parts = durationString.Split('.');
                duration += 30;

                minutesPart = parts[0];
            }
            if (!string.IsNullOrEmpty(minutesPart))
            {
                if (int.TryParse(minutesPart, out int minutes))
                {
                    duration += minutes * 60;
                }
                else
                {
                    // The seconds gathered so far are kept: "x.5" returns 30 and "x" returns 0.
                    Debug.LogWarning($"GameElement.GetDuration: Could not parse '{minutesPart}' to an integer for minutes. Original duration string: '{durationString}'. Defaulting partial/total duration.");
                }
            }
            else if (duration != 30)
            {
                Debug.LogWarning($"GameElement.GetDuration: Processed duration string is empty. Original: '{durationString}'. Defaulting to current result which might be 0.");
            }

            return duration;
        }

        private Difficulty GetDifficulty(string difficultyString)
        {
            switch (difficultyString)
            {
                case "0":
                    return Difficulty.Easy;
                case "1":
                    return Difficulty.Medium;
                case "2":
                    return Difficulty.Hard;
                default:
                    return Difficulty.Medium;
            }
        }
    }
}
