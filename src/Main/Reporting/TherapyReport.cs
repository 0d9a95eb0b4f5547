/*
 * Chart view of one scenario's therapy results, filtered by device mode and difficulty through two
 * dropdowns. SelectReport sets the title, rebuilds the mode options, then rebuilds the difficulty
 * options for the selected mode, which ends by drawing the chart. Each dropdown is paired with a
 * private list at the same indexes, and a dropdown value becomes a DeviceMode or Difficulty by
 * indexing that list, so the lists must be rebuilt whenever the options change. The chart shows
 * one point per session, split into Easy, Medium and Hard series.
 */
using System.Collections.Generic;
using Control;
using UnityEngine;
using TMPro;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Main.Reporting
{
    public class TherapyReport : MonoBehaviour
    {
        [SerializeField] ScrollChart _chart;
        [SerializeField] TMP_Dropdown _mivanixMode;
        [SerializeField] List<LocalizedString> _difficultyDropdownOptions;
        [SerializeField] TMP_Dropdown _difficultyDropdown;
        [SerializeField] TextMeshProUGUI _titleText;

        private TherapyAnalysisElement _currentTherapyReports;
        /// <summary>
        /// Parallel to the mode dropdown's options: entry i is the mode of option i.
        /// </summary>
        private List<DeviceMode> _deviceMode;
        /// <summary>
        /// Parallel to the difficulty dropdown's options, with ALL first unless it was dropped.
        /// </summary>
        private List<Difficulty> _difficulties;

        private void Awake()
        {
            // Exposes this instance through LocationPointer.
            LocationPointer.currentTherapyReport = this;
        }

        public void SelectReport(TherapyAnalysisElement currentReports)
        {
            _currentTherapyReports = currentReports;
            _titleText.text = ScenarioInformation.GetLocalizedScenarioName(_currentTherapyReports.scenario);
            CheckPlayedModes();
            CheckPlayedDifficulties();
        }

        // Revisa los modos jugados y activa los dropdowns
        // correctamente.
        private void CheckPlayedModes()
        {
            // Force is added before Tilt, so when both have results Force is at index 0 and Tilt
            // at 1; with only Tilt results, Tilt is at 0.
            List<LocalizedString> mivanixModeOptions = new();
            List<SessionResult> forceResults = _currentTherapyReports.forceResults;
            List<SessionResult> tiltResults = _currentTherapyReports.tiltResults;
            _deviceMode = new();

            if (forceResults.Count > 0)
            {
                LocalizedString forceLocalized = new()
                {
                    TableReference = "MivanixLanguagesTable",
                    TableEntryReference = "Mode_Force_Analysis_Text"
                };
                mivanixModeOptions.Add(forceLocalized);
                _deviceMode.Add(DeviceMode.Force);
            }
            if (tiltResults.Count > 0)
            {
                LocalizedString tiltLocalized = new()
                {
                    TableReference = "MivanixLanguagesTable",
                    TableEntryReference = "Mode_Tilt_Analysis_Text"
                };
                mivanixModeOptions.Add(tiltLocalized);
                _deviceMode.Add(DeviceMode.Tilt);
            }

            _mivanixMode.GetComponent<LocalizeCustomDropdown>().FillList(mivanixModeOptions);
        }

        public void CheckPlayedDifficulties()
        {
            // Reset first so the selection points at index 0 of the rebuilt list rather than at an
            // index that may no longer exist.
            _difficultyDropdown.value = 0;
            DeviceMode currentDeviceMode = _deviceMode[_mivanixMode.value];
            _difficulties = new();

            // _difficultyDropdownOptions must hold at least four entries, in the order all, easy,
            // medium, hard, to match the indexes used here.
            List<LocalizedString> difficultyOptions = new()
            {
                _difficultyDropdownOptions[0]
            };

            _difficulties.Add(Difficulty.ALL);
            if (_currentTherapyReports != null)
            {
                if (_currentTherapyReports.HasDataForSettings(currentDeviceMode, Difficulty.Easy))
                {
                    difficultyOptions.Add(_difficultyDropdownOptions[1]);
                    _difficulties.Add(Difficulty.Easy);
                }
                if (_currentTherapyReports.HasDataForSettings(currentDeviceMode, Difficulty.Medium))
                {
                    difficultyOptions.Add(_difficultyDropdownOptions[2]);
                    _difficulties.Add(Difficulty.Medium);
                }
                if (_currentTherapyReports.HasDataForSettings(currentDeviceMode, Difficulty.Hard))
                {
                    difficultyOptions.Add(_difficultyDropdownOptions[3]);
                    _difficulties.Add(Difficulty.Hard);
                }
            }
            else
            {
                Debug.LogWarning($"CurrentReport: No difficulty data found for mode index {currentDeviceMode} or _currentReports[mode] is null.");
            }
            // A count of 2 means ALL plus a single difficulty, so ALL is removed; with only Medium
            // data, the dropdown offers just Medium and index 0 maps to Medium.
            if (_difficulties.Count == 2)
            {
                difficultyOptions.RemoveAt(0);
                _difficulties.RemoveAt(0);
            }
            _difficultyDropdown.GetComponent<LocalizeCustomDropdown>().FillList(difficultyOptions);

            // Called at the end so that rebuilding the options also refreshes the chart.
            ShowReport();
        }

        public void ShowReport()
        {
            // Both dropdown values are turned into settings through the parallel lists; if no data
            // exists for the pair, an error is logged and the chart is left unchanged.
            DeviceMode currentMode = _deviceMode[_mivanixMode.value];
            Difficulty currentDiff = _difficulties[_difficultyDropdown.value];

            if (!_currentTherapyReports.HasDataForSettings(currentMode, currentDiff))
            {
                Debug.LogError($"CurrentReport: _currentReports[{currentMode}] is null or out of bounds. Cannot generate report.");
                return;
            }

            List<SessionResult> relevantResults = _currentTherapyReports.GetRelevantData(_deviceMode[_mivanixMode.value], currentDiff);

            SetChartData(relevantResults);
        }

        private void SetChartData(List<SessionResult> relevantResults)
        {
            string yAxisName = null;

            ChartUtil.Series[] series = AddAllScores(relevantResults);
            List<string> labels = new();
            // One label per session, in result order, so label i matches point i of every series.
            foreach (SessionResult result in relevantResults)
            {
                labels.Add(result.GetDateTimeString());
            }

            _chart.FillChart(yAxisName, series, labels);
        }

        /// <summary>
        /// Each series gets one entry per result, so all three stay aligned with the labels. The
        /// result's difficulty (0, 1 or 2) holds the score and the other two series get hidden zero
        /// points; any other value hides all three. A score of 0 is plotted as 10. For example,
        /// difficulties [0, 2] with scores [0, 55] give Easy [10, hidden], Medium [hidden, hidden]
        /// and Hard [hidden, 55].
        /// </summary>
        private ChartUtil.Series[] AddAllScores(List<SessionResult> results)
        {
            List<ChartUtil.Data> easyData = new();
            List<ChartUtil.Data> mediumData = new();
            List<ChartUtil.Data> hardData = new();

            foreach (SessionResult result in results)
            {
                int score = result.score == 0 ? 10 : result.score;
                switch (result.difficulty)
                {
                    case 0:
                        easyData.Add(new ChartUtil.Data() { value = score });
                        mediumData.Add(new ChartUtil.Data() { value = 0, show = false });
                        hardData.Add(new ChartUtil.Data() { value = 0, show = false });
                        break;
                    case 1:
                        easyData.Add(new ChartUtil.Data() { value = 0, show = false });
                        mediumData.Add(new ChartUtil.Data() { value = score });
                        hardData.Add(new ChartUtil.Data() { value = 0, show = false });
                        break;
                    case 2:
                        easyData.Add(new ChartUtil.Data() { value = 0, show = false });
                        mediumData.Add(new ChartUtil.Data() { value = 0, show = false });
                        hardData.Add(new ChartUtil.Data() { value = score });
                        break;
                    default:
                        easyData.Add(new ChartUtil.Data() { value = 0, show = false });
                        mediumData.Add(new ChartUtil.Data() { value = 0, show = false });
                        hardData.Add(new ChartUtil.Data() { value = 0, show = false });
                        break;
                }
            }

            // Series names come from the localized table at call time; colorIndex 0, 1 and 2
            // follows Easy, Medium and Hard.
            StringTable mivanixLanguagesTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");

            return new ChartUtil.Series[]
            {
                new() {
                    name = mivanixLanguagesTable.GetEntry("Difficulty_Easy").GetLocalizedString(),
                    show = true,
                    colorIndex = 0,
                    data = easyData
                },
                new() {
                    name = mivanixLanguagesTable.GetEntry("Difficulty_Medium").GetLocalizedString(),
                    show = true,
                    colorIndex = 1,
                    data = mediumData
                },
                new() {
                    name = mivanixLanguagesTable.GetEntry("Difficulty_Hard").GetLocalizedString(),
                    show = true,
                    colorIndex = 2,
                    data = hardData
                }
            };
        }

        /// <summary>
        /// Appends one series named "Scores" to the chart component on chartInst, colored by
        /// selectedDiff, with one point per score and 0 again plotted as 10.
        /// </summary>
        public void AddDifficultyScores(List<int> scores, List<int> difficulties, GameObject chartInst, int selectedDiff)
        {
            List<ChartUtil.Data> data = new();
            for (int i = 0; i < scores.Count; i++)
            {
                int score = scores[i] == 0 ? 10 : scores[i];
                data.Add(new ChartUtil.Data() { value = score });
            }
            chartInst.GetComponent<ChartUtil.ChartData>().series.Add(new ChartUtil.Series
            {
                name = "Scores",
                show = true,
                colorIndex = selectedDiff,
                data = data
            });
        }
    }
}
