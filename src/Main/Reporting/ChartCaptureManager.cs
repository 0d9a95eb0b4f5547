/*
 * Turns assessment and therapy results into PNG images for PDF reports, using an off-screen chart,
 * graph prefabs and a dedicated capture camera with a render texture. Server-backed captures start
 * a request through LocationPointer.connectionTimeoutHandler, wait on a completion flag that both
 * the success and failure callbacks set, then configure a chart or instantiate a graph prefab and
 * read the rendered pixels back. The shared chart, the capture canvas, the screen blocker and the
 * capturedBytes buffer are single instances, so captures are run one after another by yielding
 * each coroutine in turn. ResetChartCapture must run before a chart is rebuilt so that earlier
 * series and categories do not accumulate.
 */
using System.Collections;
using System.Collections.Generic;
using Assessments;
using ChartUtil;
using Control;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Main.Reporting
{
    /// <summary>
    /// Scene-wide singleton that owns the capture chart, camera and render texture; every capture
    /// path toggles the same canvas and blocker objects.
    /// </summary>
    public class ChartCaptureManager : MonoBehaviour
    {
        // Cache the table reference
        private StringTable _stringTable;

        // PDF Image generation
        #region PDF Image generation

        [Header("Scene Capture Components")]
        [SerializeField] private GameObject _stabilometryAnalysisImagesPrefab;
        /// <summary>
        /// Prefab for the limits-of-stability graph, instantiated under the capture canvas for each
        /// capture and destroyed afterwards.
        /// </summary>
        [SerializeField] private GameObject _limitsOfStabilityGraphPrefab;
        /// <summary>
        /// Holds the stabilometry graph instance only for the duration of one
        /// GenerateAndCaptureStabilometryImage call.
        /// </summary>
        private GameObject _analysisGraph;
        /// <summary>
        /// Holds the limits-of-stability graph instance only while GenerateAndCaptureLoS draws and
        /// captures it.
        /// </summary>
        private GameObject _graphImage;
        #endregion

        /// <summary>
        /// Set in Awake by the first instance; later instances destroy their own GameObject instead
        /// of replacing it.
        /// </summary>
        public static ChartCaptureManager Instance { get; private set; }

        /// <summary>
        /// Canvas holding the chart or graph being captured; captures keep it inactive except while
        /// drawing or reading pixels.
        /// </summary>
        public GameObject chartCaptureCanvasGO;
        public Chart ezChartForCapture;
        /// <summary>
        /// Camera that draws the capture canvas into chartRenderTexture; it is enabled only around
        /// a capture and disabled again after ReadPixels.
        /// </summary>
        public Camera chartCaptureCamera;        
        public RenderTexture chartRenderTexture;
        /// <summary>
        /// Optional overlay shown while a capture is running and hidden once the pixels have been
        /// read.
        /// </summary>
        public GameObject screenBlockerGO;        


        /// <summary>
        /// PNG result shared by both capture coroutines and passed to their completion callbacks.
        /// </summary>
        private byte[] capturedBytes;

        /// <summary>
        /// Enforces the singleton, caches the localization string table used for chart labels, and
        /// clears the chart so the first configuration starts empty.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Loads the named string table synchronously; later GetEntry calls for graph and
            // symmetry labels read from this cached table.
            _stringTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            ResetChartCapture();
        }

        /// <summary>
        /// Makes sure the chart has its ChartData and ChartOptions, then empties its series and
        /// categories. source only prefixes error logs, so a null source gives messages that start
        /// with ": ". If any component is missing, it logs and returns without clearing.
        /// </summary>
        public void ResetChartCapture(string source = null)
        {
            if (ezChartForCapture == null)
            {
                Debug.LogError($"{source}: ezChartForCapture component missing.");
                return;
            }

            if (ezChartForCapture.chartData == null)
            {
                // Falls back to a ChartData on the same GameObject when none was assigned.
                ezChartForCapture.chartData = ezChartForCapture.GetComponent<ChartData>();
            }
            if (ezChartForCapture.chartData == null)
            {
                Debug.LogError($"{source}: chartData component missing.");
                return;
            }

            if (ezChartForCapture.chartOptions == null)
            {
                ezChartForCapture.chartOptions = ezChartForCapture.GetComponent<ChartOptions>();
            }
            if (ezChartForCapture.chartOptions == null)
            {
                Debug.LogError($"{source}: chartOptions component missing.");
                return;
            }

            // Clearing is required because every configure method adds series and categories;
            // without it a second chart would draw on top of the first.
            ezChartForCapture.chartData.series.Clear();
            ezChartForCapture.chartData.categories.Clear();
        }

        #region Therapy Overview Image generation
        /// <summary>
        /// Fetches the patient's therapy sessions, builds the overview chart from them and captures
        /// it. onCaptureComplete receives null when no overview data could be built, otherwise the
        /// result of CaptureChartForPdf. onDiscard and parent are passed through to the request
        /// handler.
        /// </summary>
        public IEnumerator ConfigureAndCaptureOverview(string patientId, Transform parent, System.Action onDiscard, System.Action<byte[]> onCaptureComplete)
        {
            string[] rawTherapySessionData = null;
            bool therapyDataFetched = false;

            // Start the API call and wait for completion
            LocationPointer.connectionTimeoutHandler.ListTherapySessions(
                (webResult) =>
                {
                    Debug.Log("Overview data received.");
                    // The try/finally ensures the wait below ends after a response, including one
                    // whose JSON cannot be parsed; rawTherapySessionData stays null in that case
                    // and when ok is false.
                    try
                    {
                        // Parse the received JSON string into a JObject
                        JObject jsonObject = JObject.Parse(webResult);

                        // Check if operation was successful
                        bool ok = (bool)jsonObject["ok"];
                        if (ok)
                        {
                            string rawResultString = jsonObject["payload"].ToString();
                            // The payload is one string with session records separated by tab
                            // characters, e.g. "a\tb\tc" gives three entries.
                            rawTherapySessionData = rawResultString.Split("\t");
                        }
                    }
                    // Catch for JSON deserialization errors
                    catch (JsonException ex)
                    {
                        Debug.LogError(ex);
                    }
                    finally
                    {
                        therapyDataFetched = true;
                    }
                },
                patientId,
                parent,
                onDiscard,
                () =>
                {
                    // Failure callback of the request: clears any data and releases the wait so
                    // the coroutine continues with null input.
                    rawTherapySessionData = null;
                    therapyDataFetched = true; // Still mark complete to avoid hanging coroutine
                });

            // Suspends this coroutine each frame until one of the two callbacks above has set the
            // flag.
            yield return new WaitUntil(() => therapyDataFetched);

            List<ChartConfigurationHelper.GameOverviewData> overviewDataForReport = ChartConfigurationHelper.ProcessTherapyDataForOverviewChart(rawTherapySessionData);
            // A null list from the helper, which may happen when the fetch failed, ends the
            // coroutine with a null image instead of capturing an empty chart.
            if (overviewDataForReport == null)
            {
                Debug.Log("No OverviewData available, not capturing Overview Chart");
                onCaptureComplete?.Invoke(null);
                yield break;
            }


            // Configure the chart data for an overview chart (bar chart over categories).
            ChartConfigurationHelper.ConfigureChartForOverview(ezChartForCapture, overviewDataForReport);
            // One frame lets the chart lay itself out at its new configuration before the capture
            // renders it.
            yield return null; // Give Unity time to process chart sizing

            yield return CaptureChartForPdf(onCaptureComplete);
        }
        #endregion

        #region Therapy Chart Image generation
        /// <summary>
        /// Builds a per-session history chart for one assessment on the capture chart without
        /// capturing it. One series setup is applied per supported type (mCTSIB, Stepping, five
        /// times sit to stand, ROMCOP); the other types only log, so the chart then gets categories
        /// but no series. Axis ranges are derived afterwards by SetChartAxes.
        /// </summary>
        public void ConfigureAndDisplayChart(AssessmentAnalysisElement assessmentAnalysis, AssessmentType assessmentType)
        {
            ResetChartCapture("ConfigureAndDisplayChart start");
            List<AssessmentAnalysisSessionResult> results = assessmentAnalysis.data;

            // Set Y-axis title
            string yAxisTitle = ReportLocalizedStrings.GetYAxisTitle(assessmentAnalysis.type, 0);
            // The title is set on the ChartOptions fetched from the chart's GameObject, the
            // component ResetChartCapture also falls back to.
            ezChartForCapture.GetComponent<ChartOptions>().yAxis.title = yAxisTitle;

            // Apply assessment-specific chart configuration
            switch (assessmentType)
            {
                case AssessmentType.None:
                    Debug.LogWarning("AssessmentType cannot be None!");
                    break;
                case AssessmentType.Stabilometry:
                    Debug.LogWarning("ConfigureAndDisplayChart unspecified for Stabilometry!");
                    break;
                case AssessmentType.LimitsOfStability:
                    Debug.LogWarning("ConfigureAndDisplayChart unspecified for Limits of Stability!");
                    break;
                case AssessmentType.mCTSIB:
                    string mctsibChartGraphLabel = _stringTable.GetEntry("Graph_mCTSIB_Score").GetLocalizedString();
                    ChartConfigurationHelper.AddResultsOfMCTSIB(results, ezChartForCapture, mctsibChartGraphLabel);
                    break;
                case AssessmentType.Symmetry:
                    Debug.LogWarning("ConfigureAndDisplayChart unspecified for Symmetry!");
                    break;
                case AssessmentType.Stepping:
                    string steppingChartGraphLabel = _stringTable.GetEntry("Graph_Stepping_Tempo").GetLocalizedString();
                    ChartConfigurationHelper.AddResultsOfStepping(results, ezChartForCapture, steppingChartGraphLabel);
                    break;
                case AssessmentType.FiveTimesSitToStand:
                    string fivetimesStsChartGraphLabel = _stringTable.GetEntry("Graph_FTSTS_Time").GetLocalizedString();
                    ChartConfigurationHelper.AddResultsOfFiveTimesSitToStand(results, ezChartForCapture, fivetimesStsChartGraphLabel);
                    break;
                case AssessmentType.ROMCOP:
                    // ROMCOP gets two labels, the first for the ML series and the second for the
                    // AP series, in the order the helper expects.
                    string[] romCopChartGraphLabels = new string[] {
                        _stringTable.GetEntry("Graph_ROMCOP_MLData").GetLocalizedString(),
                        _stringTable.GetEntry("Graph_ROMCOP_APData").GetLocalizedString()};
                    ChartConfigurationHelper.AddResultsOfROMCOP(results, ezChartForCapture, romCopChartGraphLabels);
                    break;
                default:
                    Debug.LogError("ConfigureAndDisplayChart Unknown AssessmentType!");
                    break;
            }

            // Add categories (x-axis labels)
            foreach (AssessmentAnalysisSessionResult item in results)
            {
                ezChartForCapture.chartData.categories.Add(item.GetDateTimeString());
            }

            // Axes are set after all series are added because SetChartAxes scans the series for
            // their minimum and maximum.
            SetChartAxes();
            ezChartForCapture?.UpdateChart();
        }
        #endregion

        #region Stabilometry Image generation
        /// <summary>
        /// Loads a stabilometry session's raw positions and captures four images in a fixed order:
        /// hard surface eyes open, hard surface eyes closed, soft surface eyes open, soft surface
        /// eyes closed. Each result is stored by a lambda into the matching field of imageData. If
        /// no raw payload arrived, no image is captured.
        /// </summary>
        public IEnumerator GenerateAndCaptureStabilometry(string sessionId, ReportImageData.StabilometryImageData imageData, Transform parent, System.Action onDiscard)
        {
            bool apiCallComplete = false;
            StabilometryRawDataPayload rawDataPayload = null;

            // Start the API call and wait for completion
            LocationPointer.connectionTimeoutHandler.GetCompleteAssessmentSession(
                (webResult) =>
                {
                    Debug.Log("Stabilometry data received.");
                    try
                    {
                        // Parse the received JSON string into a JObject
                        JObject jsonObject = JObject.Parse(webResult);

                        // Check if operation was successful
                        bool ok = (bool)jsonObject["ok"];
                        // Only rawPayload is read here; it holds a JSON string that is
                        // deserialized a second time into the position lists.
                        if (ok)
                        {
                            // Force raw data parsing
                            string rawDataPayloadString = (string)jsonObject["rawPayload"];
                            rawDataPayload = JsonConvert.DeserializeObject<StabilometryRawDataPayload>(rawDataPayloadString);
                        }
                    }
                    // Catch for JSON deserialization errors
                    catch (JsonException ex)
                    {
                        Debug.LogError(ex);
                    }
                    finally
                    {
                        apiCallComplete = true;
                    }
                },
                sessionId, parent, onDiscard,
                () =>
                {
                    // On request failure the payload is cleared so the check after the wait skips
                    // all captures.
                    rawDataPayload = null;
                    apiCallComplete = true; // Still mark complete to avoid hanging coroutine
                });

            yield return new WaitUntil(() => apiCallComplete);

            if (rawDataPayload == null)
            {
                Debug.LogWarning("Error retrieving Stabilometry rawDataPayload: <" + rawDataPayload + ">");
                imageData = new ReportImageData.StabilometryImageData();
                yield break;
            }

            // Process and capture each assessment session
            yield return GenerateAndCaptureStabilometryImage(rawDataPayload.SolidSurfaceEyesOpen, (bytes) => imageData.eyesOpenHardSurface = bytes);
            // Each capture is awaited in turn, so the shared graph field, canvas and capture
            // buffer are used by only one capture at a time; the null yields add a frame between
            // captures.
            yield return null;
            yield return GenerateAndCaptureStabilometryImage(rawDataPayload.SolidSurfaceEyesClosed, (bytes) => imageData.eyesClosedHardSurface = bytes);
            yield return null;

            yield return GenerateAndCaptureStabilometryImage(rawDataPayload.SoftSurfaceEyesOpen, (bytes) => imageData.eyesOpenSoftSurface = bytes);
            yield return null;
            yield return GenerateAndCaptureStabilometryImage(rawDataPayload.SoftSurfaceEyesClosed, (bytes) => imageData.eyesClosedSoftSurface = bytes);
            yield return null;
        }

        /// <summary>
        /// Instantiates the stabilometry prefab under the capture canvas, fills it with the
        /// positions, captures it as a square image, then clears and destroys it before passing the
        /// bytes on. The instance lives in the shared _analysisGraph field, so calls must not
        /// overlap.
        /// </summary>
        public IEnumerator GenerateAndCaptureStabilometryImage(List<LoggedPosition> loggedPositions, System.Action<byte[]> onComplete)
        {
            yield return null;

            _analysisGraph = Object.Instantiate(_stabilometryAnalysisImagesPrefab, chartCaptureCanvasGO.transform);
            // A null position list only produces a warning inside ShowStabilometryGraph; the
            // capture below still runs.
            yield return ShowStabilometryGraph(_analysisGraph.GetComponent<StabilometryGraph>(), loggedPositions);
            byte[] capturedImageBytes = null;
            yield return CaptureSquareGraphForPdf(_analysisGraph, (bytes) => capturedImageBytes = bytes);

            // Data is cleared before Destroy; Destroy takes effect at the end of the frame, and
            // the extra frame below lets it happen before onComplete runs.
            _analysisGraph.GetComponent<StabilometryGraph>().ClearData();
            Object.Destroy(_analysisGraph);
            yield return null;

            onComplete?.Invoke(capturedImageBytes);
        }
        #endregion

        #region LoS Image generation
        /// <summary>
        /// Loads a limits-of-stability session, draws its first session from both the summary and
        /// raw payloads, waits five real seconds and captures the graph. onComplete gets null when
        /// either payload is missing or has no sessions.
        /// </summary>
        public IEnumerator GenerateAndCaptureLoS(string sessionId, System.Action<byte[]> onComplete, Transform parent, System.Action onDiscard)
        {
            bool apiCallComplete = false;
            LoSPayload dataPayload = null;
            LoSRawDataPayload rawDataPayload = null;

            LocationPointer.connectionTimeoutHandler.GetCompleteAssessmentSession(
                (webResult) =>
                {
                    Debug.Log("LoS data received.");
                    try
                    {
                        // Parse the received JSON string into a JObject
                        JObject jsonObject = JObject.Parse(webResult);

                        // Check if operation was successful
                        bool ok = (bool)jsonObject["ok"];
                        if (ok)
                        {
                            // The summary payload and the raw payload are both JSON strings inside
                            // the response and are each deserialized on their own.
                            string dataPayloadString = (string)jsonObject["payload"];
                            dataPayload = JsonConvert.DeserializeObject<LoSPayload>(dataPayloadString);

                            // Force raw data parsing
                            string rawDataPayloadString = (string)jsonObject["rawPayload"];
                            rawDataPayload = JsonConvert.DeserializeObject<LoSRawDataPayload>(rawDataPayloadString);
                        }
                    }
                    // Catch for JSON deserialization errors
                    catch (JsonException ex)
                    {
                        Debug.LogError(ex);
                    }
                    finally
                    {
                        apiCallComplete = true;
                    }
                },
                sessionId, parent, onDiscard,
                () =>
                {
                    // Request failure leaves both payloads null, which the check after the wait
                    // turns into a null result.
                    dataPayload = null;
                    rawDataPayload = null;
                    apiCallComplete = true; // Still mark complete to avoid hanging coroutine
                });

            yield return new WaitUntil(() => apiCallComplete);

            // Both the summary and the raw payload, each with a limits session, are needed to draw
            // the graph; if either is missing or empty, the caller gets null instead of an image.
            if (dataPayload == null || rawDataPayload == null || dataPayload.limitsSessions.Count == 0 || rawDataPayload.limitsSessions.Count == 0)
            {
                Debug.LogWarning("Error retrieving Los Payload: dataPayload: <" + dataPayload + ">, rawDataPayload: <" + rawDataPayload + ">");
                onComplete?.Invoke(null);
                yield break;
            }

            // The graph instance lives in the shared _graphImage field until it is destroyed
            // below, so LoS captures must not overlap.
            _graphImage = Object.Instantiate(_limitsOfStabilityGraphPrefab, chartCaptureCanvasGO.transform);
            yield return ShowLimitsOfStabilityImages(_graphImage.GetComponent<LimitsOfStabilityGraph>(), dataPayload, rawDataPayload);
            // WaitForSecondsRealtime ignores Time.timeScale, so this wait lasts five seconds even
            // if game time is paused or scaled.
            yield return new WaitForSecondsRealtime(5); // simulate animation : HACK, because of WaitForEndofFrame

            byte[] imageBytes = null;
            yield return CaptureSquareGraphForPdf(_graphImage, (bytes) => imageBytes = bytes);

            // The graph's data is cleared and the object destroyed before the bytes are handed to
            // the caller.
            _graphImage.GetComponent<LimitsOfStabilityGraph>().ClearData();
            Object.Destroy(_graphImage);
            onComplete?.Invoke(imageBytes);
        }
        #endregion

        #region Instantiate and display assessment graphs and images (Stabilometry & LoS)
        /// <summary>
        /// Activates the capture canvas, fills the graph in one step, waits through two frame ends
        /// so the drawing is complete, then deactivates the canvas again. With null positions it
        /// only logs and leaves the canvas state unchanged.
        /// </summary>
        private IEnumerator ShowStabilometryGraph(StabilometryGraph displayGraph, List<LoggedPosition> loggedPositions)
        {
            if (loggedPositions != null)
            {
                chartCaptureCanvasGO?.SetActive(true);
                // The graph is filled only after the canvas has been active for a frame.
                yield return null; // Allow one frame for canvas activation
                displayGraph.FillDataInstantly(loggedPositions);
                // give animation some time...
                yield return new WaitForEndOfFrame();
                yield return null;
                yield return new WaitForEndOfFrame();

                // Deactivated again here; CaptureSquareGraphForPdf reactivates the canvas for the
                // actual capture.
                chartCaptureCanvasGO?.SetActive(false);
            }
            else
            {
                Debug.LogWarning("Stabilometry Graph not drawn, data missing: rawDataPayload: <" + loggedPositions + ">");
                yield break;
            }
        }

        /// <summary>
        /// Same canvas activation and frame waits as ShowStabilometryGraph, but for the
        /// limits-of-stability graph. The caller has already checked that both payloads hold at
        /// least one session, which index 0 below relies on.
        /// </summary>
        private IEnumerator ShowLimitsOfStabilityImages(
            LimitsOfStabilityGraph displayGraph,
            LoSPayload dataPayload,
            LoSRawDataPayload rawDataPayload)
        {
            chartCaptureCanvasGO?.SetActive(true);
            yield return null;  // Allow one frame for canvas activation

            // Only the first session of each payload is drawn; the caller passes only payloads
            // that hold one.
            displayGraph.FillDataInstantly(dataPayload.limitsSessions[0], rawDataPayload.limitsSessions[0]);
            // give animation some time...
            yield return new WaitForEndOfFrame();
            yield return null;
            yield return new WaitForEndOfFrame();
            
            chartCaptureCanvasGO?.SetActive(false);
        }
        #endregion

        #region Symmetry Bar Chart Image generation
        /// <summary>
        /// Builds a two-bar left/right chart from the symmetry results with a capture-specific
        /// look, and schedules the previous options to be restored one frame later. Nothing is
        /// captured here.
        /// </summary>
        public void ConfigureAndDisplaySymmetryChart(SymmetryReportData symmetryResults) 
        {
            ResetChartCapture("ConfigureAndDisplaySymmetryChart start");

            // Index 0 is left and index 1 is right; the category labels below read the values back
            // at these indices.
            List<Data> valueData = new()
            {
                new Data(symmetryResults.left),
                new Data(symmetryResults.right)
            };

            ezChartForCapture.chartData.series.Add(new Series
            {
                show = true,
                colorIndex = 0,
                data = valueData
            });

            // Each label shows the short side name and the value with two decimals, e.g. 48.126
            // gives "<left label>: 48.13%".
            ezChartForCapture.chartData.categories.Add( string.Format("{0}: {1:F2}%", _stringTable.GetEntry("Symmetry_Left_Short").GetLocalizedString(), valueData[0].value));
            ezChartForCapture.chartData.categories.Add( string.Format("{0}: {1:F2}%", _stringTable.GetEntry("Symmetry_Right_Short").GetLocalizedString(), valueData[1].value));

            // Nine option values are saved before being overridden so the chart's normal look can
            // be restored after the symmetry rendering.
            bool coXAxisEnableAxisLine = ezChartForCapture.chartOptions.xAxis.enableAxisLine;
            bool coXAxisEnableGridLine = ezChartForCapture.chartOptions.xAxis.enableGridLine;
            bool coXAxisEnableTick = ezChartForCapture.chartOptions.xAxis.enableTick;
            int coXAxislabelFont = ezChartForCapture.chartOptions.xAxis.labelOption.fontSize ;
            bool coYAxisEnableLabel = ezChartForCapture.chartOptions.yAxis.enableLabel;
            bool coYAxisEnableAxisLine = ezChartForCapture.chartOptions.yAxis.enableAxisLine;
            bool coYAxisAutoAxisValues = ezChartForCapture.chartOptions.yAxis.autoAxisValues;
            float coPlotBarWidth = ezChartForCapture.chartOptions.plotOptions.barChartOption.barWidth;
            bool coLegendEnabled = ezChartForCapture.chartOptions.legend.enable;

            ezChartForCapture.chartOptions.xAxis.enableAxisLine = false;
            ezChartForCapture.chartOptions.xAxis.enableGridLine = false;
            ezChartForCapture.chartOptions.xAxis.enableTick = false;
            // Large axis labels and wide bars without axis lines, ticks, y labels or legend show
            // the two bars with only their labelled values.
            ezChartForCapture.chartOptions.xAxis.labelOption.fontSize = 50;
            ezChartForCapture.chartOptions.yAxis.enableLabel = false;
            ezChartForCapture.chartOptions.yAxis.enableAxisLine = false;
            ezChartForCapture.chartOptions.yAxis.autoAxisValues = false;
            ezChartForCapture.chartOptions.plotOptions.barChartOption.barWidth = 250f;
            ezChartForCapture.chartOptions.legend.enable = false;

            ezChartForCapture?.UpdateChart();

            // The restore runs on this component's coroutine runner; it waits one frame and then
            // writes the nine saved values back.
            StartCoroutine(CallbackRestoreChartOptions());
            
            // Captures the saved values by closure; it restores only these nine options, not the
            // series or categories.
            IEnumerator CallbackRestoreChartOptions()
            {
                yield return null;
                ezChartForCapture.chartOptions.xAxis.enableAxisLine = coXAxisEnableAxisLine;
                ezChartForCapture.chartOptions.xAxis.enableGridLine = coXAxisEnableGridLine;
                ezChartForCapture.chartOptions.xAxis.enableTick = coXAxisEnableTick;
                ezChartForCapture.chartOptions.xAxis.labelOption.fontSize = coXAxislabelFont;
                ezChartForCapture.chartOptions.yAxis.enableLabel = coYAxisEnableLabel;
                ezChartForCapture.chartOptions.yAxis.enableAxisLine = coYAxisEnableAxisLine;
                ezChartForCapture.chartOptions.yAxis.autoAxisValues = coYAxisAutoAxisValues;
                ezChartForCapture.chartOptions.plotOptions.barChartOption.barWidth = coPlotBarWidth;
                ezChartForCapture.chartOptions.legend.enable = coLegendEnabled;
            }
        }
        #endregion


        /// <summary>
        /// Scans every shown data point of every shown series for the minimum and maximum and sets
        /// the axes from one of three cases. No data: y fixed to 0 to 1, and x fixed to 0 to 0 when
        /// there are no categories. All equal: y fixed to value ±0.1. Otherwise the chart computes
        /// both axes itself.
        /// </summary>
        private void SetChartAxes()
        {
            // These starting values are replaced by the first visible point, so they never reach
            // the axes.
            float minValue = float.MaxValue;
            float maxValue = float.MinValue;
            bool hasData = false;

            // Find minimum and maximum values across all data points
            if (ezChartForCapture.chartData.series != null)
            {
                foreach (var series in ezChartForCapture.chartData.series)
                {
                    if (series.show && series.data != null)
                    {
                        foreach (var dataPoint in series.data)
                        {
                            // Hidden points and hidden series are skipped, so they do not widen
                            // the range; e.g. shown values 3, 7 and 5 give min 3 and max 7.
                            if (dataPoint.show)
                            {
                                if (!hasData)
                                {
                                    minValue = dataPoint.value;
                                    maxValue = dataPoint.value;
                                    hasData = true;
                                }
                                else
                                {
                                    if (dataPoint.value < minValue)
                                        minValue = dataPoint.value;
                                    if (dataPoint.value > maxValue)
                                        maxValue = dataPoint.value;
                                }
                            }
                        }
                    }
                }
            }

            // Reached when there are no series, no shown series, or only hidden points; x auto
            // range is left as it was when categories exist.
            if (! hasData)
            {
                ezChartForCapture.chartOptions.yAxis.autoAxisValues = false;
                ezChartForCapture.chartOptions.yAxis.min = 0f;
                ezChartForCapture.chartOptions.yAxis.max = 1f;
                ezChartForCapture.chartOptions.yAxis.enableLabel = true;

                if (ezChartForCapture.chartData.categories.Count == 0)
                {
                    ezChartForCapture.chartOptions.xAxis.min = 0;
                    ezChartForCapture.chartOptions.xAxis.max = 0;
                    ezChartForCapture.chartOptions.xAxis.autoAxisValues = false;
                }

                ezChartForCapture.chartOptions.xAxis.enableLabel = true;

                Debug.Log("CurrentReport: No actual data, setting Y-axis to 0-1 and X-axis to 0.");
                return;
            }

            // A single value, or several identical ones, would give a zero-height range; e.g. all
            // points at 4 give a y axis from 3.9 to 4.1.
            if (minValue == maxValue)
            {
                ezChartForCapture.chartOptions.yAxis.autoAxisValues = false;
                ezChartForCapture.chartOptions.yAxis.min = minValue - 0.1f;
                ezChartForCapture.chartOptions.yAxis.max = maxValue + 0.1f;
                ezChartForCapture.chartOptions.xAxis.autoAxisValues = true;
                ezChartForCapture.chartOptions.yAxis.enableLabel = true;
                ezChartForCapture.chartOptions.xAxis.enableLabel = true;
                Debug.Log($"CurrentReport: All data points same value. Setting Y-axis min/max to {minValue - 0.1f}/{maxValue + 0.1f}.");
                return;
            }

            // Distinct min and max: both axes are computed automatically, which also undoes any
            // fixed range set by an earlier call.
            ezChartForCapture.chartOptions.yAxis.autoAxisValues = true;
            ezChartForCapture.chartOptions.xAxis.autoAxisValues = true;
            ezChartForCapture.chartOptions.yAxis.enableLabel = true;
            ezChartForCapture.chartOptions.xAxis.enableLabel = true;
            Debug.Log("CurrentReport: Valid data range. Enabling auto axis values.");
        }


        #region CaptureChart and Graphs for PDF Generation

        /// <summary>
        /// Renders the capture chart through the capture camera into chartRenderTexture and returns
        /// the full texture as PNG bytes. The result is null when the chart, camera or render
        /// texture is missing. The blocker and canvas are shown around the capture and hidden
        /// afterwards in every case past the first check.
        /// </summary>
        public IEnumerator CaptureChartForPdf(System.Action<byte[]> onCaptureComplete)
        {
            // The buffer is reset first so a missing camera or texture yields null rather than an
            // earlier capture.
            capturedBytes = null;
            if (ezChartForCapture == null)
            {
                onCaptureComplete?.Invoke(null);
                yield break;
            }

            if (screenBlockerGO != null)
            {
                screenBlockerGO.SetActive(true);
            }
            if (chartCaptureCanvasGO != null)
            {
                chartCaptureCanvasGO.SetActive(true);
            }
            // One frame for the newly activated canvas to lay out before rendering.
            yield return null;

            if (chartCaptureCamera != null && chartRenderTexture != null)
            {
                // Renders once, waits for the frame to end, then binds the render texture and
                // enables the camera so the following frame draws into it before its pixels are
                // read.
                chartCaptureCamera.Render();

                yield return new WaitForEndOfFrame();

                chartCaptureCamera.targetTexture = chartRenderTexture;
                chartCaptureCamera.enabled = true;

                yield return new WaitForEndOfFrame();

                // capture
                Texture2D capturedTexture = new (chartRenderTexture.width, chartRenderTexture.height, TextureFormat.RGBA32, false);
                // ReadPixels copies from the active render target, so the render texture is made
                // active just for the copy and then unset.
                RenderTexture.active = chartRenderTexture;
                capturedTexture.ReadPixels(new Rect(0, 0, chartRenderTexture.width, chartRenderTexture.height), 0, 0);
                capturedTexture.Apply();
                RenderTexture.active = null;
                chartCaptureCamera.enabled = false;

                capturedBytes = capturedTexture.EncodeToPNG();
                // The temporary texture is destroyed once encoded; only the PNG bytes are kept.
                Object.Destroy(capturedTexture);
            }

            if (chartCaptureCanvasGO != null)
            {
                chartCaptureCanvasGO.SetActive(false);
            }
            if (screenBlockerGO != null)
            {
                screenBlockerGO.SetActive(false);
            }

            // Reports the shared buffer, either the new PNG or null.
            onCaptureComplete?.Invoke(capturedBytes); // Invoke callback with result
        }


        // Captures a square graph UI element as an image and returns it as byte array
        public IEnumerator CaptureSquareGraphForPdf(GameObject graphGO, System.Action<byte[]> onCaptureComplete)
        {
            // Wait one frame before capturing
            yield return null;

            // The blocker and canvas are shown for the capture and hidden again after it, as in
            // CaptureChartForPdf.
            if (screenBlockerGO != null)
            {
                screenBlockerGO.SetActive(true);
            }
            if (chartCaptureCanvasGO != null)
            {
                chartCaptureCanvasGO.SetActive(true);
            }

            // Ensure camera, render texture and graph are available
            if (chartCaptureCamera != null && chartRenderTexture != null && graphGO != null)
            {
                // Trigger the rendering of the scene using the capture camera
                chartCaptureCamera.Render();

                // Set the target texture of the camera to the pre-defined RenderTexture
                chartCaptureCamera.targetTexture = chartRenderTexture;
                // Enable the camera component (it may be disabled by default)
                chartCaptureCamera.enabled = true;

                // Moves the graph by half the size difference to the canvas on each axis; e.g. an
                // 800×800 graph on a 1920×1080 canvas gets an anchored position of (-560, -140).
                RectTransform rt = graphGO.GetComponent<RectTransform>();
                rt.anchoredPosition = new Vector2((rt.rect.width - chartCaptureCanvasGO.GetComponent<RectTransform>().rect.width) / 2, (rt.rect.height - chartCaptureCanvasGO.GetComponent<RectTransform>().rect.height) / 2);
                // Wait for the end of the frame to ensure that the scene has been rendered into the texture
                yield return new WaitForEndOfFrame();

                // Create a new Texture2D matching the size of the graph
                Texture2D capturedTexture = new((int)rt.rect.width, (int)rt.rect.height, TextureFormat.RGBA32, false);
                // Reads a width × height block starting at pixel (0, 0) of the render texture,
                // matching the graph's rect size rather than the full texture.
                RenderTexture.active = chartRenderTexture;
                capturedTexture.ReadPixels(new Rect(0, 0, rt.rect.width, rt.rect.height), 0, 0);
                capturedTexture.Apply();
                RenderTexture.active = null;
                chartCaptureCamera.enabled = false;
                // Encode the texture data to a PNG and return it as a byte array
                capturedBytes = capturedTexture.EncodeToPNG();
                Object.Destroy(capturedTexture); // Delete the texture to free up memory.
            }

            // Hidden again after the readback, as in CaptureChartForPdf.
            if (chartCaptureCanvasGO != null)
            {
                chartCaptureCanvasGO.SetActive(false);
            }
            if (screenBlockerGO != null)
            {
                screenBlockerGO.SetActive(false);
            }
            // Invoke callback with result
            onCaptureComplete?.Invoke(capturedBytes);
        }
        #endregion
    }
}
