using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Main
{
    // Represents a therapy program.
    public class TherapyProgram
    {
        public string id; // A unique identifier for the therapy program
        public string tName; // Name of the therapy program
        /// <summary>
        /// Stored as bool; the string constructor turns exactly "1" into true and anything else
        /// into false.
        /// </summary>
        public bool random; // takes the value "1" or "0" depending on whether the game scenarios take place in a random order or not
        public bool pause; // takes the value "1" or "0" depending on whether to show mini-pause page between mini-games
        public string mivanixMode; // Device mode for the therapy program
        public List<Games.GameElement> scenarios; // List of level IDs (game levels) that make up the therapy program.

        // Default constructor.
        public TherapyProgram()
        {
            tName = "New Program";
            mivanixMode = "Force"; // Default device mode
            scenarios = new List<Games.GameElement>(); // Initialize an empty level list
            random = false;
            pause = false;
        }

        // Constructs a TherapyProgram from string data.
        public TherapyProgram(string id, string tName, string scenarios, string difficulties, string time, string second, string mivanixMode, string random, string pause)
        {
            this.id = id;
            this.tName = tName;
            this.random = GetBool(random);
            this.pause = GetBool(pause);
            this.mivanixMode = mivanixMode;
            this.scenarios = GetGameElementList(scenarios, difficulties, time, second);
        }

        // Constructs a TherapyProgram.
        public TherapyProgram(string id, string tName, string mivanixMode, List<Games.GameElement> scenarios, bool random, bool pause)
        {
            this.id = id;
            this.tName = tName;
            this.mivanixMode = mivanixMode;
            // Copies the list, so adding or removing scenarios on a clone leaves the source
            // program's list unchanged.
            this.scenarios = new (scenarios);
            this.random = random;
            this.pause = pause;
        }

        // Parses string data to create a list of GameElements.
        private List<Games.GameElement> GetGameElementList(string scenarios, string difficulties, string time, string second)
        {
            List<Games.GameElement> gameElements = new List<Games.GameElement>();

            // Empty entries are preserved so that the indices of all lists stay aligned
            string[] scenarioValues = scenarios.Split(',');
            string[] difficultyValues = difficulties.Split(',');
            string[] timeValues = time.Split(',');
            string[] secondValues = second.Split(',');

            // If scenarios itself is empty, there can be no game elements.
            if (scenarioValues.Length == 1 && string.IsNullOrEmpty(scenarioValues[0])) {
                return gameElements; // Return an empty list
            }

            // Walks the scenario indices, so extra entries in the other lists are ignored and
            // missing ones fall back to defaults.
            for (int i = 0; i < scenarioValues.Length; i++)
            {
                // Skip if scenario value is empty (e.g., from double commas)
                if (string.IsNullOrEmpty(scenarioValues[i])) continue;

                string currentScenario = scenarioValues[i];

                // Example: scenarios "4,7", difficulties "2", time "" and second "" give (4, time
                // "5", difficulty "2", second "-1") and (7, "5", "1", "-1").
                string currentTime = i < timeValues.Length && !string.IsNullOrEmpty(timeValues[i]) ? timeValues[i] : "5"; // Default if time data is missing
                string currentDifficulty = i < difficultyValues.Length && !string.IsNullOrEmpty(difficultyValues[i]) ? difficultyValues[i] : "1"; // Default if difficulty data is missing
                string currentSecond = i < secondValues.Length && !string.IsNullOrEmpty(secondValues[i]) ? secondValues[i] : "-1"; // Default if second data is missing

                // The argument order is scenario, time, difficulty, second, not the order this
                // method takes them in.
                Games.GameElement currentGame = new Games.GameElement(currentScenario, currentTime, currentDifficulty, currentSecond);

                gameElements.Add(currentGame);
            }

            return gameElements;
        }

        // Helper method to parse a string into a boolean.
        private bool GetBool(string input)
        {
            // "1" typically means true.
            return input == "1";
        }

        // Creates a copy of this TherapyProgram instance with its own scenario list.
        public TherapyProgram Clone()
        {
            return new TherapyProgram(id, tName, mivanixMode, this.scenarios, this.random, this.pause);
        }


        /// <summary>
        /// The four getters emit parallel lists in scenario order, so entry n of each belongs to
        /// the same element.
        /// </summary>
        public string GetScenariosAsString()
        {
            if (scenarios == null || !scenarios.Any())
            {
                return "";
            }
            // Enum values are written as their integer values, not their names.
            return string.Join(",", scenarios.Select(s => ((int)s.scenario).ToString()));
        }

        public string GetDifficultiesAsString()
        {
            if (scenarios == null || !scenarios.Any())
            {
                return "";
            }
            return string.Join(",", scenarios.Select(s => ((int)s.difficulty).ToString()));
        }

        public string GetTimesAsString()
        {
            if (scenarios == null || !scenarios.Any())
            {
                return "";
            }
            // duration is divided by 60, so a duration of 300 is written as "5" and 150 as "2.5",
            // with a '.' whatever the system's culture.
            return string.Join(",", scenarios.Select(s => (s.duration / 60.0f).ToString(CultureInfo.InvariantCulture)));
        }

        public string GetSecondarySettingsAsString()
        {
            if (scenarios == null || !scenarios.Any())
            {
                return "";
            }
            return string.Join(",", scenarios.Select(s => (s.secondSetting).ToString()));
        }
    }
}
