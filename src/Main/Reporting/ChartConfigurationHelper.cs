/*
 * Turns therapy session records and assessment results into bar and series data for charts. For
 * the overview, raw web result strings are parsed into sessions, grouped by scenario ID, averaged
 * per scenario and sorted by display name. ConfigureChartForOverview then replaces a chart's
 * series and categories with one bar per entry and redraws the chart. The AddResultsOf methods
 * each append series to a chart's existing data, one point per session in list order, and neither
 * clear earlier series nor call UpdateChart.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ChartUtil;
using Control;
using Assessments;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Main.Reporting
{
    public static class ChartConfigurationHelper
    {
        /// <summary>
        /// One bar of the overview chart: a display name and the mean score of all parsed sessions
        /// for one scenario.
        /// </summary>
        public class GameOverviewData
        {
            public string GameName { get; set; }
            public float AverageScore { get; set; }
        }

        /// <summary>
        /// Returns null, not an empty list, when the input is null, empty or a single empty string.
        /// If every entry fails to parse, it returns an empty list instead.
        /// </summary>
        public static List<GameOverviewData> ProcessTherapyDataForOverviewChart(string[] webResult)
        {
            List<GameOverviewData> overviewData = new List<GameOverviewData>();

            if (webResult == null || webResult.Length == 0 || (webResult.Length == 1 && string.IsNullOrEmpty(webResult[0])))
            {
                Debug.LogWarning("ProcessTherapyDataForOverviewChart: No therapy session data to process for overview graph.");
                return null;
            }

            // Both dictionaries are keyed by scenario ID and filled together, so every key in
            // gameScores also exists in gameTimes, which the lookup in the second loop relies on.
            Dictionary<int, List<int>> gameScores = new Dictionary<int, List<int>>();
            Dictionary<int, List<float>> gameTimes = new Dictionary<int, List<float>>();

            for (int i = 0; i < webResult.Length; i++)
            {
                if (Control.SessionResult.TryParseWebresultFormat(webResult[i], out Control.SessionResult session))
                {
                    if (!gameScores.ContainsKey(session.scenario))
                    {
                        gameScores[session.scenario] = new List<int>();
                        gameTimes[session.scenario] = new List<float>();
                    }
                    gameScores[session.scenario].Add(session.score);
                    // The time is divided by 60 before storing, so a timePlayed of 90 is kept as
                    // 1.5.
                    gameTimes[session.scenario].Add(session.timePlayed / 60f); // Add game times
                }
                else
                {
                    Debug.LogWarning($"ProcessTherapyDataForOverviewChart: Skipping malformed therapy session entry: {webResult[i]}");
                }
            }

            foreach (var gameEntry in gameScores)
            {
                int scenarioId = gameEntry.Key;
                List<int> scores = gameEntry.Value;
                List<float> times = gameTimes[scenarioId]; // Retrieve corresponding times

                // The integer scores are averaged as a double and then narrowed to float, so
                // scores 70, 85 and 90 give about 81.67.
                float averageScore = scores.Count > 0 ? (float)System.Linq.Enumerable.Average(scores) : 0f;
                float averageTime = times.Count > 0 ? (float)times.Average() : 0f;
                string scenarioName = ScenarioInformation.GetLocalizedScenarioName((TherapyScenarios)scenarioId);

                // Names that are empty or equal the "Scenario_Unknown" marker fall back to the
                // numeric ID, so ID 7 is labelled "Game ID 7".
                if (string.IsNullOrEmpty(scenarioName) || scenarioName == "Scenario_Unknown")
                {
                    Debug.LogWarning($"ProcessTherapyDataForOverviewChart: Could not get a valid localized name for TherapyScenarios ID {scenarioId}. Using fallback.");
                    scenarioName = $"Game ID {scenarioId}";
                }

                overviewData.Add(new GameOverviewData
                {
                    GameName = scenarioName,
                    AverageScore = averageScore
                });
            }
            // The default string ordering of GameName sets the left-to-right bar order, so that
            // order does not follow scenario IDs or the order of the input.
            return overviewData.OrderBy(d => d.GameName).ToList();
        }

        /// <summary>
        /// Replaces rather than appends the chart's series and categories, and leaves the chart
        /// untouched if it has no ChartData component. overviewData must not be null, so a null
        /// result from ProcessTherapyDataForOverviewChart has to be handled before calling.
        /// </summary>
        public static void ConfigureChartForOverview(ChartUtil.Chart chart, List<GameOverviewData> overviewData)
        {
            ChartData chartData = chart.GetComponent<ChartData>();
            ChartOptions chartOptions = chart.GetComponent<ChartOptions>();

            if (chartData == null)
            {
                Debug.LogError("ConfigureChartForOverview: ChartData component missing for Overview chart.");
                return;
            }

            chartData.series.Clear();
            chartData.categories.Clear();

            chart.chartType = ChartUtil.ChartType.Bar; // Use Bar chart for average scores

            // --- Define Data and Series ---
            List<ChartUtil.Data> scoreData = new List<ChartUtil.Data>();
            List<string> gameCategories = new List<string>();
            for (int i = 0; i < overviewData.Count; i++)
            {
                // x is set to the list index, so bar i lines up with category label i added on the
                // next line.
                scoreData.Add(new ChartUtil.Data { x = i, value = overviewData[i].AverageScore, show = true });
                gameCategories.Add(overviewData[i].GameName);
            }
            // The string table is looked up by name, and the "Legend_Average_Score" entry must
            // exist in it for the legend name to resolve.
            var table = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            var scoreSeries = new ChartUtil.Series
            {
                name = table.GetEntry("Legend_Average_Score").GetLocalizedString(),
                show = true,
                colorIndex = 0, // Color for this series
                data = scoreData
            };
            chartData.series.Add(scoreSeries);
            chartData.categories = gameCategories; // These will be the bar labels on the X-axis

            // Redraws only after both the series and the categories are in place, so labels and
            // bars match.
            chart.UpdateChart();
        }


        /// <summary>
        /// Each session adds the first value of its mCTSIB results as one point. This requires
        /// results to hold at least one element.
        /// </summary>
        public static void AddResultsOfMCTSIB(List<AssessmentAnalysisSessionResult> relevantResults, ChartUtil.Chart displayChart, string name)
        {
            List<ChartUtil.Data> datas = new List<ChartUtil.Data>();

            foreach (AssessmentAnalysisSessionResult session in relevantResults)
            {
                AssessmentElement assessmentElement = session.GetmCTSIBResults();
                datas.Add(new ChartUtil.Data(assessmentElement.results[0]));
            }

            ChartUtil.Series series = new ChartUtil.Series { name = name, show = true, colorIndex = 0, data = datas };
            displayChart.chartData.series.Add(series);
        }
        /// <summary>
        /// Works like AddResultsOfMCTSIB but reads each session's stepping results.
        /// </summary>
        public static void AddResultsOfStepping(List<AssessmentAnalysisSessionResult> relevantResults, ChartUtil.Chart displayChart, string name)
        {
            List<ChartUtil.Data> datas = new List<ChartUtil.Data>();

            foreach (AssessmentAnalysisSessionResult session in relevantResults)
            {
                AssessmentElement assessmentElement = session.GetSteppingResults();
                datas.Add(new ChartUtil.Data(assessmentElement.results[0]));
            }

            ChartUtil.Series series = new ChartUtil.Series { name = name, show = true, colorIndex = 0, data = datas };
            displayChart.chartData.series.Add(series);
        }
        /// <summary>
        /// Works like AddResultsOfMCTSIB but reads each session's five-times-sit-to-stand results.
        /// </summary>
        public static void AddResultsOfFiveTimesSitToStand(List<AssessmentAnalysisSessionResult> relevantResults, ChartUtil.Chart displayChart, string name)
        {
            List<ChartUtil.Data> datas = new List<ChartUtil.Data>();

            foreach (AssessmentAnalysisSessionResult session in relevantResults)
            {
                AssessmentElement assessmentElement = session.GetFiveTimesSitToStandResults();
                datas.Add(new ChartUtil.Data(assessmentElement.results[0]));
            }

            ChartUtil.Series series = new ChartUtil.Series { name = name, show = true, colorIndex = 0, data = datas };
            displayChart.chartData.series.Add(series);
        }
        /// <summary>
        /// Builds two parallel series from each session's ROMCOP results, taking results[0] and
        /// results[1], so results needs two elements and names needs at least two entries.
        /// </summary>
        public static void AddResultsOfROMCOP(List<AssessmentAnalysisSessionResult> relevantResults, ChartUtil.Chart displayChart, string[] names)
        {
            List<ChartUtil.Data> mlData = new List<ChartUtil.Data>();
            List<ChartUtil.Data> apData = new List<ChartUtil.Data>();
            foreach (AssessmentAnalysisSessionResult session in relevantResults)
            {
                AssessmentElement assessmentElement = session.GetROMCOPResults();
                mlData.Add(new ChartUtil.Data(assessmentElement.results[0]));
                apData.Add(new ChartUtil.Data(assessmentElement.results[1]));
            }

            ChartUtil.Series series = new ChartUtil.Series { name = names[0], show = true, colorIndex = 0, data = mlData };
            displayChart.chartData.series.Add(series);
            // colorIndex 1 makes the second series draw in a different palette color from the
            // first.
            series = new ChartUtil.Series { name = names[1], show = true, colorIndex = 1, data = apData };
            displayChart.chartData.series.Add(series);
        }
    }
}
