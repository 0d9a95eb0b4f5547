/*
 * Shows a chart of an assessment's sessions and opens a detailed analysis view when a chart column
 * is clicked. SelectReport must run first: it sets up the result and second-setting dropdowns,
 * groups the sessions by second setting into _assessmentResults, and fills the chart through
 * SetChartData. SetChartData uses series from AssessmentReportDataBuilder and session dates as x
 * labels. Update polls the chart's pointer handler for clicks. RetrieveAndDisplayChartData then
 * fetches the clicked session through LocationPointer.connectionTimeoutHandler and hands the
 * response to AssessmentReportApiHandler, whose callback starts a coroutine that instantiates the
 * matching prefab. _analysisImagesAreDisplayed stops chart clicks from opening another view until
 * DestroyAnalysisImages clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assessments;
using ChartUtil;
using Control;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Main.Reporting
{
    public class AssessmentReport : MonoBehaviour
    {
        /// <summary>
        /// Prefabs for the detailed view, instantiated as children of this object. Stabilometry and
        /// limits of stability each have their own coroutine; the other five are picked by type in
        /// ShowGenericAssessment.
        /// </summary>
        [SerializeField]
        GameObject _stabilometryAnalysisImagesPrefab = null;

        [SerializeField]
        GameObject _limistOfStabilityAnalysisImagesPrefab = null;

        [SerializeField]
        GameObject _mCTSIBAnalysisPrefab = null;

        [SerializeField]
        GameObject _symmetryAnalysisPrefab = null;

        [SerializeField]
        GameObject _steppingAnalysisPrefab = null;

        [SerializeField]
        GameObject _fiveTimesSitToStandAnalysisPrefab = null;

        [SerializeField]
        GameObject _romcopAnalysisPrefab = null;

        /// <summary>
        /// Filled by SetChartData and polled in Update for column clicks.
        /// </summary>
        [SerializeField]
        ScrollChart _chart = null;

        [SerializeField]
        TMP_Dropdown _desiredResultDropdown = null;

        [SerializeField]
        List<LocalizedString> _stabilometrySecondSettingsOptions = null;

        [SerializeField]
        List<LocalizedString> _losSecondSettingsOptions = null;

        [SerializeField]
        List<LocalizedString> _steppingSecondSettingsOptions = null;

        [SerializeField]
        TMP_Dropdown _secondSettingsDropdown = null;

        [SerializeField]
        TextMeshProUGUI _titleText = null;

        /// <summary>
        /// Set by SelectReport and read by every other method for its type, so dropdown changes and
        /// clicks need SelectReport to have run first.
        /// </summary>
        private AssessmentAnalysisElement _currentAssessmentReports;
        /// <summary>
        /// One int[] per second-setting option, in dropdown order, so the second-settings dropdown
        /// value indexes it directly.
        /// </summary>
        private List<int[]> _secondSettingValues;

        /// <summary>
        /// One list of session results per second setting, in the same order as
        /// _secondSettingValues. Only index 0 is used when the report has no second setting.
        /// </summary>
        private List<AssessmentAnalysisSessionResult>[] _assessmentResults;

        private List<LocalizedString> _resultLocalizedValues;
        private List<LocalizedString> _secondSettingLocalizedValues;
        /// <summary>
        /// When either flag is false, its dropdown is hidden and its value is replaced by 0
        /// wherever it would be read.
        /// </summary>
        private bool _hasSecondSetting;
        private bool _canChangeResultsDisplay;

        /// <summary>
        /// The live detailed view. The flag below is set when the fetch starts, before this object
        /// exists, and is cleared only by DestroyAnalysisImages.
        /// </summary>
        private GameObject _analysisImages;
        private bool _analysisImagesAreDisplayed;

        /// <summary>
        /// Looked up once in Awake and passed to the data builder for legend names.
        /// </summary>
        private StringTable _stringTable;

        /// <summary>
        /// Fetched lazily in Update because the chart may not return a handler at first.
        /// </summary>
        private ChartPointerHandler chartPointerHandler = null;

        private void Awake()
        {
            // Registers this instance on the static LocationPointer so other code can reach the
            // active report.
            LocationPointer.currentAssessmentReport = this;

            _stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
        }

        private void Update()
        {
            // Retried every frame until the chart hands back a non-null handler.
            if (chartPointerHandler == null)
            {
                chartPointerHandler = _chart.GetChartPointerHandler();
            }
            if (chartPointerHandler != null && chartPointerHandler.columnClicked)
            {
                int index = chartPointerHandler.columnIndex;
                // While a detailed view is open or being fetched, clicks are consumed but ignored.
                if (!_analysisImagesAreDisplayed)
                {
                    RetrieveAndDisplayChartData(index);
                }
                // Reset on every click, handled or not, so each click is processed once.
                chartPointerHandler.columnClicked = false;
            }
        }

        public void RetrieveAndDisplayChartData(int index)
        {
            // The column index selects a session within the group for the current second setting;
            // for example, dropdown value 1 and column 3 give _assessmentResults[1][3].
            int secondSettingIndex = _hasSecondSetting ? _secondSettingsDropdown.value : 0;
            var relevantResults = _assessmentResults[secondSettingIndex];
            switch (_currentAssessmentReports.type)
            {
                case AssessmentType.Stabilometry:
                    // Set before the asynchronous request, so a second click during the fetch is
                    // ignored by Update instead of starting another request.
                    _analysisImagesAreDisplayed = true;
                    LocationPointer.connectionTimeoutHandler.GetCompleteAssessmentSession((webResult) =>
                    {
                        // finalIndex is the last position in the same group; with 5 sessions, it
                        // is 4. It is passed to the view together with currentIndex.
                        DisplayStabilometryCharts(webResult, index, relevantResults.Count - 1);
                    }, relevantResults[index].id, transform.parent);
                    break;
                case AssessmentType.LimitsOfStability:
                    _analysisImagesAreDisplayed = true;
                    LocationPointer.connectionTimeoutHandler.GetCompleteAssessmentSession((webResult) =>
                    {
                        DisplayLoSCharts(webResult, index, relevantResults.Count - 1);
                    }, relevantResults[index].id, transform.parent);
                    break;
                case AssessmentType.mCTSIB:
                case AssessmentType.Symmetry:
                case AssessmentType.Stepping:
                case AssessmentType.FiveTimesSitToStand:
                case AssessmentType.ROMCOP:
                    _analysisImagesAreDisplayed = true;
                    LocationPointer.connectionTimeoutHandler.GetCompleteAssessmentSession((webResult) =>
                    {
                        DisplayGenericCharts(webResult, _currentAssessmentReports.type, index, relevantResults.Count - 1);
                    }, relevantResults[index].id, transform.parent);
                    break;
                default:
                    // The flag is not set here, so later clicks are still handled.
                    Debug.LogError($"Type {_currentAssessmentReports.type} is not defined for detailed view.");
                    break;
            }
        }

        /// <summary>
        /// The callback, and so the view, only runs when the handler parses a response whose "ok"
        /// field is true.
        /// </summary>
        private void DisplayStabilometryCharts(string webResult, int currentIndex, int finalIndex)
        {
            AssessmentReportApiHandler.HandleStabilometry(webResult, (data, raw) =>
            {
                StartCoroutine(ShowStabilometryImages(data, raw, currentIndex, finalIndex));
            });
        }

        private void DisplayLoSCharts(string webResult, int currentIndex, int finalIndex)
        {
            AssessmentReportApiHandler.HandleLimitsOfStability(webResult, (data, raw) =>
            {
                StartCoroutine(ShowLimitsOfStabilityImages(data, raw, currentIndex, finalIndex));
            });
        }

        private void DisplayGenericCharts(string webResult, AssessmentType type, int currentIndex, int finalIndex)
        {
            AssessmentReportApiHandler.HandleGeneralAssessment(webResult, (data) =>
            {
                StartCoroutine(ShowGenericAssessment(type, data, currentIndex, finalIndex));
            });
        }

        /// <summary>
        /// The order matters: SetSecondSettingDropdown fills _secondSettingValues, which
        /// GetSortedDataBySecondarySetting then needs to group the sessions.
        /// </summary>
        public void SelectReport(AssessmentAnalysisElement currentReport)
        {
            _currentAssessmentReports = currentReport;

            SetResultsDropdown();
            SetSecondSettingDropdown();

            _assessmentResults = _currentAssessmentReports.GetSortedDataBySecondarySetting(_secondSettingValues);

            // Second Setting Values can be null - check specifically to be safe.
            if (_secondSettingValues != null && !_currentAssessmentReports.HasDataForSettings(_secondSettingValues[_secondSettingsDropdown.value]))
            {
                Debug.LogError($"CurrentReport: {_secondSettingValues[_secondSettingsDropdown.value]} is null or out of bounds. Cannot generate report.");
                // Leaves the title and the chart as they were.
                return;
            }

            _titleText.text = ScenarioInformation.GetLocalisedAssessmentName(_currentAssessmentReports.type);
            // The first chart always uses group 0 and result index 0, whatever the dropdowns held
            // before.
            SetChartData(_currentAssessmentReports.type, _assessmentResults[0], 0);
        }

        private void SetResultsDropdown()
        {
            // If the report has no multiple results, the dropdown stays hidden and its options are
            // not refilled.
            _canChangeResultsDisplay = _currentAssessmentReports.HasMultiResultOption();
            _desiredResultDropdown.gameObject.SetActive(_canChangeResultsDisplay);
            if (!_canChangeResultsDisplay)
            {
                return;
            }

            // The option order defines selectedDataListIndex: option n plots results[n] in the
            // data builder.
            _resultLocalizedValues = ReportLocalizedStrings.GetLocalizedStringForResults(_currentAssessmentReports.type);
            _desiredResultDropdown.GetComponent<LocalizeCustomDropdown>().FillList(_resultLocalizedValues);
        }

        private void SetSecondSettingDropdown()
        {
            _hasSecondSetting = _currentAssessmentReports.HasSecondSetting();
            _secondSettingsDropdown.gameObject.SetActive(_hasSecondSetting);
            // Read even when there is no second setting, which is why SelectReport checks this for
            // null.
            _secondSettingValues = _currentAssessmentReports.GetSecondSettingsValues();

            if (!_hasSecondSetting)
            {
                return;
            }

            // One localized option per value, in the same order, so dropdown value n matches
            // _secondSettingValues[n] and _assessmentResults[n].
            _secondSettingLocalizedValues = new List<LocalizedString>();
            foreach (var secondSetting in _secondSettingValues)
            {
                var localizedString = ReportLocalizedStrings.GetLocalizedStringForSecondSetting(_currentAssessmentReports.type, secondSetting);
                _secondSettingLocalizedValues.Add(localizedString);
            }

            _secondSettingsDropdown.GetComponent<LocalizeCustomDropdown>().FillList(_secondSettingLocalizedValues);
        }

        /// <summary>
        /// Handler for a change in either dropdown. It clears and rebuilds the chart from the
        /// cached groups without fetching anything again.
        /// </summary>
        public void AssessmentDropdownChange()
        {
            _chart.Clear();
            var desiredResultIndex = _canChangeResultsDisplay ? _desiredResultDropdown.value : 0;
            var secondSettingIndex = _hasSecondSetting ? _secondSettingsDropdown.value : 0;

            _titleText.text = ScenarioInformation.GetLocalisedAssessmentName(_currentAssessmentReports.type);
            SetChartData(_currentAssessmentReports.type, _assessmentResults[secondSettingIndex], desiredResultIndex);
        }

        /// <summary>
        /// The x labels are built in the same session order as each series' points, so point i and
        /// label i describe the same session.
        /// </summary>
        private void SetChartData(AssessmentType type, List<AssessmentAnalysisSessionResult> relevantResults, int selectedDataListIndex)
        {
            // Set Chart title
            string yTitle = ReportLocalizedStrings.GetYAxisTitle(type, selectedDataListIndex);

            // Set Chart data
            Series[] series = AssessmentReportDataBuilder.AddAllData(type, relevantResults, selectedDataListIndex, _stringTable);
            List<string> xVals = new List<string>();
            foreach (var result in relevantResults)
            {
                xVals.Add(result.GetDateTimeString());
            }

            _chart.FillChart(yTitle, series, xVals);
        }

        /// <summary>
        /// Closes the detailed view and lets chart clicks through again.
        /// </summary>
        public void DestroyAnalysisImages()
        {
            Destroy(_analysisImages);
            _analysisImagesAreDisplayed = false;
        }

        /// <summary>
        /// Any open view is destroyed and replaced by a new one.
        /// </summary>
        IEnumerator ShowStabilometryImages(StabilometryPayload data, StabilometryRawDataPayload rawData, int currentIndex, int finalIndex)
        {
            if (_analysisImages != null)
            {
                Destroy(_analysisImages);
            }
            _analysisImages = Instantiate(_stabilometryAnalysisImagesPrefab, transform);
            // SetupObject is only called after the end of the frame in which the prefab was
            // instantiated.
            yield return new WaitForEndOfFrame();
            _analysisImages.GetComponent<StabilometryDisplayElement>().SetupObject(this, data, rawData, currentIndex, finalIndex);
        }

        IEnumerator ShowLimitsOfStabilityImages(LoSPayload data, LoSRawDataPayload rawData, int currentIndex, int finalIndex)
        {
            if (_analysisImages != null)
            {
                Destroy(_analysisImages);
            }
            _analysisImages = Instantiate(_limistOfStabilityAnalysisImagesPrefab, transform);
            yield return new WaitForEndOfFrame();
            _analysisImages.GetComponent<LimitsOfStabilityImages>().SetupObject(this, data, rawData, currentIndex, finalIndex);
        }

        IEnumerator ShowGenericAssessment(AssessmentType type, NormalAssessmentPayload data, int currentIndex, int finalIndex)
        {
            if (_analysisImages != null)
            {
                Destroy(_analysisImages);
            }

            // Maps each generic type to its prefab. Any other type maps to null and is logged
            // below.
            GameObject objToShow = type switch
            {
                AssessmentType.mCTSIB => _mCTSIBAnalysisPrefab,
                AssessmentType.Symmetry => _symmetryAnalysisPrefab,
                AssessmentType.Stepping => _steppingAnalysisPrefab,
                AssessmentType.FiveTimesSitToStand => _fiveTimesSitToStandAnalysisPrefab,
                AssessmentType.ROMCOP => _romcopAnalysisPrefab,
                _ => null,
            };

            if (objToShow == null)
            {
                Debug.LogError($"Cannot show generic assessment for type {type}");
                yield break;
            }

            _analysisImages = Instantiate(objToShow, transform);
            yield return new WaitForEndOfFrame();
            _analysisImages.GetComponent<AssessmentReportDisplayElement>().SetupObject(this, data, currentIndex, finalIndex);
        }
    }
}
