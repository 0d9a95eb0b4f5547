/*
 * Tests the patient PDF export from start to finish. Each test's constructor points
 * XDG_DESKTOP_DIR and Application.persistentDataPath into a fresh temp folder, signs in through
 * the log-in screen, then stores and selects patient 1. A test stores sessions in backend.Data,
 * builds the reports screen with ShowReports and presses export through Export. It then reads the
 * written file with Pdf, counting shown strings with Shown and image objects with Images. Error
 * and exception log messages gathered by KeepErrors let tests assert on failures. Dispose restores
 * both paths and deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Assessments;
using Backend;
using ChartUtil;
using Control;
using Main;
using Main.Reporting;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J52, the patient's PDF report: a clinician signed in (so the institution is known), a selected
    /// patient whose therapy and assessment sessions are in the backend, and the reports screen with
    /// its export button, loading indicator and the chart capture set-up (canvas, chart, camera,
    /// render texture, graph prefabs). The sessions are put into the backend's data as the app
    /// stores them: the assessments' payloads are the app's payload classes serialized as
    /// AssessmentUI serializes them.
    /// </summary>
    public class PdfReportTests : AppTest
    {
        /// <summary>
        /// Used as the stored patient's Id, the selected Patient's id and every stored session's
        /// PatientId, so sessions and patient match.
        /// </summary>
        private const string PatientId = "1";
        /// <summary>
        /// The constructor points this variable at _desktop, so a report written to the desktop
        /// lands inside the temp folder where DesktopReport looks for it.
        /// </summary>
        private const string DesktopVariable = "XDG_DESKTOP_DIR";

        /// <summary>
        /// The "N" GUID format gives 32 hex digits without hyphens, so each test instance gets its
        /// own folder and tests never read each other's reports.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pdf-report-" + Guid.NewGuid().ToString("N"));
        private readonly string _desktop;
        private readonly string _persistent;
        /// <summary>
        /// Field initializers run before the constructor body changes these values, so the old
        /// desktop and persistent paths are caught here for Dispose to put back.
        /// </summary>
        private readonly string _oldDesktop = Environment.GetEnvironmentVariable(DesktopVariable);
        private readonly string _oldPersistent = Application.persistentDataPath;
        /// <summary>
        /// Holds only the condition text of Error and Exception messages; stack traces are dropped.
        /// </summary>
        private readonly List<string> _errors = new List<string>();

        public PdfReportTests()
        {
            // A readonly field initializer cannot use another instance field such as _folder, so
            // these two paths are built here.
            _desktop = Path.Combine(_folder, "Desktop");
            _persistent = Path.Combine(_folder, "persistent");
            Directory.CreateDirectory(_desktop);
            Directory.CreateDirectory(_persistent);
            // Both redirections must be in place before any export, because the report's location
            // is decided from them.
            Environment.SetEnvironmentVariable(DesktopVariable, _desktop);
            Application.persistentDataPath = _persistent;
            // Subscribed before SignIn so that errors logged while signing in are kept as well.
            Application.logMessageReceived += KeepErrors;

            // The report prints the institution's name and address, and SignIn returns only after
            // the app has fetched them.
            SignIn();
            // The patient is both stored in the backend and selected through LocationPointer; the
            // report reads the selected one.
            backend.Data.Patients.Add(new StoredPatient { Id = PatientId, InstitutionId = "1", Name = "Ivan", Surname = "Horvat", Date = "1970-05-04", Gender = "Male", Height = "180", Injury = "Other" });
            LocationPointer.currentPatient.SelectPatient(new Patient(PatientId, "Ivan", "Horvat", "1970-05-04", "Male", "180", "Other", ""));
        }

        /// <summary>
        /// Unsubscribes first so messages logged while the base class tears down do not reach a
        /// list that is no longer checked.
        /// </summary>
        public override void Dispose()
        {
            Application.logMessageReceived -= KeepErrors;
            base.Dispose();
            // The environment is restored only after base.Dispose, while the app could still be
            // using the redirected paths.
            Environment.SetEnvironmentVariable(DesktopVariable, _oldDesktop);
            Application.persistentDataPath = _oldPersistent;
            // Recursive delete removes the reports and both folders; it still works when a test
            // has already deleted _desktop.
            Directory.Delete(_folder, true);
        }

        private void KeepErrors(string condition, string stackTrace, LogType type)
        {
            // Warnings and plain log messages are ignored, so a test fails on _errors only for
            // real errors or exceptions.
            if (type == LogType.Error || type == LogType.Exception) _errors.Add(condition);
        }

        /// <summary>Signs in on the log-in screen; the app then fetches the institution the report prints.</summary>
        private void SignIn()
        {
            Menu(MenusList.Patients);
            // These credentials are the ones typed into the fields below, and InstitutionId "1"
            // matches the stored patient's institution.
            backend.Data.Clinicians.Add(new StoredClinician { Id = "7", Name = "Ana", Surname = "Novak", InstitutionId = "1", Username = "anovak", Password = "balance123" });
            LogIn login = Show<LogIn>("LogIn");
            // The log-in screen is built from code, so its fields, feedback text and next screen
            // are wired by hand before CallLogin.
            login.usernameField = Field(login.gameObject, "Username", "anovak");
            login.passwordField = Field(login.gameObject, "Password", "balance123");
            login.feedback = Child<TextMeshProUGUI>(login.gameObject, "Feedback");
            login.clinicianOverview = Engine.Prefab(new GameObject("ClinicianOverview"));
            login.CallLogin();
            // Waits up to 5 s of engine time for DBManager.completeInstitutionData; without it the
            // report has no institution to print.
            Assert.True(Engine.RunUntil(() => DBManager.completeInstitutionData != null, 5f));
        }

        #region The reports screen

        /// <summary>
        /// The reports screen as its prefab is: the ReportGenerator, the export button calling it, its
        /// loading indicator, and (unless left out) the chart capture set-up.
        /// </summary>
        private static Button ShowReports(bool withChartCapture = true)
        {
            // Built inactive so that components added below do not wake until every reference is
            // set; Unity defers Awake on an inactive object.
            GameObject screen = new GameObject("Reports", typeof(RectTransform));
            screen.SetActive(false);
            // Parented under the menu controller's Canvas; false keeps the new object's local
            // layout values.
            screen.transform.SetParent(LocationPointer.menuController.transform.Find("Canvas"), false);
            ReportGenerator generator = screen.AddComponent<ReportGenerator>();

            // The indicator is hidden here, and Export treats its activeSelf as running while true
            // and finished once false.
            GameObject loading = Child<RectTransform>(screen, "Loading").gameObject;
            Set(loading.AddComponent<LoadingTextController>(), "loadingText", Child<TextMeshProUGUI>(loading, "Text"));
            loading.SetActive(false);
            Set(generator, "loadingIndicator", loading);

            // Export finds the indicator through this button's parent, so Export and Loading must
            // both be direct children of the screen.
            Button export = Child<Button>(screen, "Export");
            export.onClick.AddListener(generator.GenerateAndSaveReport);

            // Left out only by the test that expects "ChartCaptureManager not found" and no file.
            if (withChartCapture) ChartCapture(screen);
            // Activating last wakes ReportGenerator, the indicator and the capture manager with
            // all their fields already set.
            screen.SetActive(true);
            return export;
        }

        /// <summary>ChartCaptureManager with its hidden capture canvas and chart, camera, render texture, blocker and graph prefabs.</summary>
        private static void ChartCapture(GameObject screen)
        {
            // ChartCapture and its CaptureCanvas sit under the screen by these names; one test
            // finds the canvas that way to check it is hidden again.
            GameObject capture = Child<RectTransform>(screen, "ChartCapture").gameObject;
            ChartCaptureManager manager = capture.AddComponent<ChartCaptureManager>();

            // The 960 × 540 canvas and chart match the 960 × 540 render texture the manager is
            // given, so a capture fills the texture exactly.
            GameObject canvas = Child<Canvas>(capture, "CaptureCanvas").gameObject;
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(960f, 540f);
            Chart chart = Child<Chart>(canvas, "Chart");
            ((RectTransform)chart.transform).sizeDelta = new Vector2(960f, 540f);
            chart.chartData = chart.gameObject.AddComponent<ChartData>();
            chart.chartOptions = chart.gameObject.AddComponent<ChartOptions>();
            // The capture canvas starts hidden and must end hidden once an export finishes.
            canvas.SetActive(false);

            // The capture camera is added disabled, and the blocker starts hidden.
            Camera camera = Add<Camera>("CaptureCamera", capture.transform);
            camera.enabled = false;
            GameObject blocker = Child<Image>(screen, "ScreenBlocker").gameObject;
            blocker.SetActive(false);

            manager.chartCaptureCanvasGO = canvas;
            manager.ezChartForCapture = chart;
            manager.chartCaptureCamera = camera;
            manager.chartRenderTexture = new RenderTexture(960, 540, 24);
            manager.screenBlockerGO = blocker;
            // Set assigns private fields by name; a misspelt name would leave the manager without
            // that graph prefab.
            Set(manager, "_stabilometryAnalysisImagesPrefab", StabilometryGraphPrefab());
            Set(manager, "_limitsOfStabilityGraphPrefab", LimitsGraphPrefab());
        }

        private static GameObject StabilometryGraphPrefab()
        {
            // Both graph prefabs are given a 400 × 400 rect.
            GameObject prefab = Engine.Prefab(new GameObject("StabilometryAnalysisImages", typeof(RectTransform)));
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(400f, 400f);
            StabilometryGraph graph = prefab.AddComponent<StabilometryGraph>();
            WireStabilometryGraph(graph);
            return prefab;
        }

        private static GameObject LimitsGraphPrefab()
        {
            GameObject prefab = Engine.Prefab(new GameObject("LimitsOfStabilityGraph", typeof(RectTransform)));
            ((RectTransform)prefab.transform).sizeDelta = new Vector2(400f, 400f);
            LimitsOfStabilityGraph graph = prefab.AddComponent<LimitsOfStabilityGraph>();
            WireLimitsGraph(graph);
            return prefab;
        }



        /// <summary>Presses the export button and waits for the indicator to go, i.e. the export to end.</summary>
        private static void Export(Button export)
        {
            // Found through the button's parent, which matches how ShowReports lays out the
            // screen.
            GameObject loading = export.transform.parent.Find("Loading").gameObject;
            export.onClick.Invoke();
            // The indicator must already be shown straight after the click, before any engine step
            // runs.
            Assert.True(loading.activeSelf);
            // Allows up to 60 s of engine time; on timeout the test fails with that message rather
            // than a bare false.
            Assert.True(Engine.RunUntil(() => !loading.activeSelf, 60f), "the export did not end");
        }

        #endregion

        #region The stored sessions

        private void StoreTherapy(TherapyScenarios scenario, string dateTime, DeviceMode mode, int secondsPlayed, int score)
        {
            // Ids count up from 1 in the order sessions are added; scenario and device mode are
            // stored as their enum numbers in text.
            backend.Data.TherapySessions.Add(new StoredTherapySession
            {
                Id = (backend.Data.TherapySessions.Count + 1).ToString(), PatientId = PatientId, InstitutionId = "1", ClinicianId = "7",
                DateTime = dateTime, ScenarioId = ((int)scenario).ToString(), Difficulty = "1", SecondSetting = "0", TimeSet = "300",
                TimePlayed = secondsPlayed.ToString(), MivanixMode = ((int)mode).ToString(), Score = score.ToString(), RomX = "10", RomY = "10"
            });
        }

        /// <summary>As AssessmentUI stores a session: the type's number, the first result's start, both payloads as JSON.</summary>
        private void StoreAssessment(AssessmentType type, DateTime start, ResultPayload payload, object rawPayload = null)
        {
            // The start is written with the invariant culture as "yyyy-MM-dd HH:mm:ss", so the
            // test machine's culture cannot change the stored text.
            backend.Data.AssessmentSessions.Add(new StoredAssessmentSession
            {
                Id = (backend.Data.AssessmentSessions.Count + 1).ToString(), PatientId = PatientId, InstitutionId = "1", ClinicianId = "7",
                AssessmentType = ((int)type).ToString(), DateTime = start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ResultJson = JsonConvert.SerializeObject(payload), RawJson = JsonConvert.SerializeObject(rawPayload)
            });
        }

        /// <summary>A sway in a circle of that radius, sampled every 5 ms.</summary>
        private static List<LoggedPosition> Sway(float radius, int samples = 400)
        {
            // Sample i lies at angle i·0.05 rad and time i·0.005 s; the default 400 samples span 2
            // s and 20 rad, about 3.2 turns.
            return Enumerable.Range(0, samples)
                .Select(i => new LoggedPosition(new Vector2(radius * Mathf.Cos(i * 0.05f), radius * Mathf.Sin(i * 0.05f)), i * 0.005f))
                .ToList();
        }

        /// <summary>The four conditions of one stabilometry session in that pose (1 = both legs) and leg.</summary>
        private void StoreStabilometry(DateTime start, int pose, int leg, float path)
        {
            // Each result is scaled by the condition number, so conditions differ; with path 30,
            // condition 2 gives results[0] = 60 and results[4] = 60 / 30 = 2.
            StabilometryPayloadElement Trial(int condition) => new StabilometryPayloadElement
            {
                parameters = new[] { pose, leg, 30, condition },
                results = new[] { path * condition, 1.1f * condition, 1.4f * condition, 2.5f * condition, path * condition / 30f, 30f },
                startDateTime = start.AddMinutes(condition)
            };
            StabilometryPayload payload = new StabilometryPayload
            {
                SolidSurfaceEyesOpen = Trial(1), SolidSurfaceEyesClosed = Trial(2), SoftSurfaceEyesOpen = Trial(3), SoftSurfaceEyesClosed = Trial(4)
            };
            // Raw sway radii grow from 0.01 to 0.04 across the four conditions.
            StabilometryRawDataPayload raw = new StabilometryRawDataPayload
            {
                SolidSurfaceEyesOpen = Sway(0.01f), SolidSurfaceEyesClosed = Sway(0.02f), SoftSurfaceEyesOpen = Sway(0.03f), SoftSurfaceEyesClosed = Sway(0.04f)
            };
            StoreAssessment(AssessmentType.Stabilometry, start.AddMinutes(1), payload, raw);
        }

        /// <summary>One limits of stability session at that limit code with one run reaching all eight points.</summary>
        private void StoreLimitsOfStability(DateTime start, int limit, float reactionTime)
        {
            LoSPayload payload = new LoSPayload
            {
                limitsSessions = new List<LoSPayloadElement>
                {
                    new LoSPayloadElement
                    {
                        // The second result, 12.5, is the value the first test expects as "Avg.
                        // movement velocity: 12.5 °/s".
                        parameters = new[] { limit, 180 },
                        results = new[] { reactionTime, 12.5f, 81f, 93f, 77f },
                        startDateTime = start,
                        losExtraResults = Enumerable.Range(0, 8).Select(i => new LoSExtraResult(81f, 93f, 77f)).ToArray()
                    }
                }
            };
            LoSRawDataPayload raw = new LoSRawDataPayload
            {
                limitsSessions = new List<LoSRawDataPayloadElement>
                {
                    new LoSRawDataPayloadElement
                    {
                        // One segment per direction 1 to 8, each with 100 samples (0.5 s), and
                        // every point marked reached.
                        segmentData = Enumerable.Range(1, 8).Select(direction => new LoSSegmentData(direction, Sway(0.05f, 100))).ToList(),
                        losPointReached = Enumerable.Repeat(true, 8).ToArray()
                    }
                }
            };
            StoreAssessment(AssessmentType.LimitsOfStability, start, payload, raw);
        }

        private void StoreNormal(AssessmentType type, DateTime start, int[] parameters, params float[] results)
        {
            // No raw payload is passed, so these sessions store RawJson "null".
            StoreAssessment(type, start, new NormalAssessmentPayload { parameters = parameters, results = results, startDateTime = start });
        }

        #endregion

        #region The PDF

        /// <summary>Each assessment's name, the same in the completed list and as its section's title.</summary>
        private static readonly string[] AssessmentNames =
        {
            "Stabilometry (both legs)", "Limits of Stability", "mCTSIB", "Symmetry", "Stepping", "Five Times Sit to Stand", "Range of Motion (COP)"
        };

        /// <summary>
        /// The file name is "MivanixReport_" followed by the patient's name and surname.
        /// </summary>
        private string DesktopReport => Path.Combine(_desktop, "MivanixReport_Ivan Horvat.pdf");

        /// <summary>The PDF's bytes as text (its strings are written uncompressed, in WinAnsi).</summary>
        private static string Pdf(string path)
        {
            Assert.True(File.Exists(path), "no report at " + path);
            // Latin-1 maps each byte to exactly one char, so the raw PDF can be searched as text
            // without a decoding error.
            string pdf = Encoding.Latin1.GetString(File.ReadAllBytes(path));
            Assert.StartsWith("%PDF-", pdf);
            // TrimEnd allows the line break that may follow the trailer.
            Assert.EndsWith("%%EOF", pdf.TrimEnd());
            return pdf;
        }

        /// <summary>How many times the page shows that text as one string.</summary>
        private static int Shown(string pdf, string text)
        {
            // Backslashes are escaped before parentheses; the other way round would double the
            // backslashes just added in front of the parentheses.
            string escaped = text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            // Matches "(text)Tj" or "(text) Tj", so text split over several strings or shown with
            // TJ arrays is not counted.
            return Regex.Matches(pdf, "\\(" + Regex.Escape(escaped) + "\\) ?Tj").Count;
        }

        /// <summary>
        /// Counts image XObjects, one per chart drawn as a picture.
        /// </summary>
        private static int Images(string pdf) => Regex.Matches(pdf, "/Subtype\\s*/Image").Count;

        #endregion

        [Fact]
        public void ExportWritesThePatientsPdfToTheDesktopWithTheTotalsASectionPerAssessmentAndTheChartsAsImages()
        {
            // Every assessment is stored once on each of two dates, so sections have a first and a
            // final measurement with different results.
            DateTime first = new DateTime(2024, 3, 4, 10, 0, 0);
            DateTime last = new DateTime(2024, 5, 6, 10, 0, 0);
            StoreTherapy(TherapyScenarios.Racer, "2024-03-05 09:00:00", DeviceMode.Force, 1800, 40);
            StoreTherapy(TherapyScenarios.Shark, "2024-03-06 09:00:00", DeviceMode.Force, 2100, 55);
            StoreTherapy(TherapyScenarios.Racer, "2024-03-07 09:00:00", DeviceMode.Tilt, 600, 30);
            StoreTherapy(TherapyScenarios.Lights, "2024-03-08 09:00:00", DeviceMode.Tandem, 1200, 20);
            foreach (DateTime date in new[] { first, last })
            {
                // Pose 1 is both legs; the path falls from 30 to 20.
                StoreStabilometry(date, 1, 0, date == first ? 30f : 20f);
                StoreLimitsOfStability(date.AddHours(1), 2, date == first ? 0.9f : 0.6f);
                StoreNormal(AssessmentType.mCTSIB, date.AddHours(2), null, 90f, 30f, 25f, 20f, 15f);
                StoreNormal(AssessmentType.Symmetry, date.AddHours(3), new[] { 180 }, date == first ? 58f : 52f, date == first ? 42f : 48f);
                StoreNormal(AssessmentType.Stepping, date.AddHours(4), new[] { 30 }, 84f, 42f, 30f);
                StoreNormal(AssessmentType.FiveTimesSitToStand, date.AddHours(5), new[] { 180 }, date == first ? 16f : 12f);
                StoreNormal(AssessmentType.ROMCOP, date.AddHours(6), null, 9.5f, 7.5f);
            }
            // One engine step lets the freshly activated screen run its start-up before the button
            // is pressed.
            Button export = ShowReports();
            Engine.Step();

            Export(export);

            string pdf = Pdf(DesktopReport);
            // With a desktop folder present, nothing is written under persistentDataPath.
            Assert.False(File.Exists(Path.Combine(_persistent, "MivanixReport_Ivan Horvat.pdf")));
            Assert.Equal(1, Shown(pdf, backend.Data.Institutions[0].Name));
            Assert.Equal(1, Shown(pdf, backend.Data.Institutions[0].Address));
            Assert.Equal(1, Shown(pdf, "Ivan Horvat"));
            // The birth year is shown as its own string.
            Assert.Equal(1, Shown(pdf, "1970"));
            Assert.Equal(1, Shown(pdf, DateTime.Now.ToString("dd.MM.yyyy")));
            // Force 1800 + 2100 s; Tilt 600 s; the Tandem session counts in neither.
            Assert.Equal(1, Shown(pdf, "1 h 5 min"));
            Assert.Equal(1, Shown(pdf, "10 min"));
            // Each assessment is listed as completed and has its section.
            foreach (string name in AssessmentNames)
            {
                // Twice each: once in the completed list and once as the section's title.
                Assert.Equal(2, Shown(pdf, name));
            }
            Assert.Equal(3, Shown(pdf, "First measurement"));
            Assert.Equal(3, Shown(pdf, "Final measurement"));
            Assert.Equal(2, Shown(pdf, "Avg. movement velocity: 12.5 °/s"));
            Assert.Equal(1, Shown(pdf, "Legend"));
            Assert.Equal(1, Shown(pdf, "Notes"));
            // Every chart is a captured image: overview, 2 x 4 stabilometry conditions, 2 limits of
            // stability, mCTSIB, 2 symmetry, stepping, five times sit to stand, range of motion.
            Assert.Equal(0, Shown(pdf, "Graph not available"));
            Assert.Equal(0, Shown(pdf, "Stabilometry data not available"));
            // 1 + 8 + 2 + 1 + 2 + 1 + 1 + 1 = 17 images.
            Assert.Equal(17, Images(pdf));
            // The one Tandem session is allowed to log errors beginning "Mivanix Mode Tandem"; any
            // other error fails the test.
            Assert.DoesNotContain(_errors, e => !e.StartsWith("Mivanix Mode Tandem"));
        }

        [Fact]
        public void WithoutADesktopFolderTheReportGoesToPersistentDataPathUnderAFileSafeName()
        {
            // With no desktop folder the export falls back to persistentDataPath.
            Directory.Delete(_desktop);
            // The "/" in the surname would split the path, so it appears as "_" in the file name
            // while the PDF prints the name unchanged.
            LocationPointer.currentPatient.SelectPatient(new Patient(PatientId, "Ivan", "Horvat/Novak", "1970-05-04", "Male", "180", "Other", ""));
            Button export = ShowReports();
            Engine.Step();

            Export(export);

            // The export does not create the missing desktop folder.
            Assert.False(Directory.Exists(_desktop));
            string pdf = Pdf(Path.Combine(_persistent, "MivanixReport_Ivan Horvat_Novak.pdf"));
            Assert.Equal(1, Shown(pdf, "Ivan Horvat/Novak"));
        }

        [Fact]
        public void OnlyTheAssessmentsDoneGetASectionAndStabilometryOnlyWithBothLegs()
        {
            DateTime date = new DateTime(2024, 3, 4, 10, 0, 0);
            // Pose 3 on leg 1 is not both legs, so this stabilometry session gets no section.
            StoreStabilometry(date, 3, 1, 25f);
            StoreNormal(AssessmentType.Symmetry, date.AddHours(1), new[] { 180 }, 55f, 45f);
            Button export = ShowReports();
            Engine.Step();

            Export(export);

            string pdf = Pdf(DesktopReport);
            foreach (string name in AssessmentNames)
            {
                Assert.Equal(name == "Symmetry" ? 2 : 0, Shown(pdf, name));
            }
            // One symmetry session: its first measurement only.
            Assert.Equal(1, Shown(pdf, "First measurement"));
            Assert.Equal(0, Shown(pdf, "Final measurement"));
            // One image only, since the overview falls back to text.
            Assert.Equal(1, Images(pdf));
            // No therapy: no overview chart, no training time.
            Assert.Equal(1, Shown(pdf, "Graph not available"));
            // "0 min" twice: both training-time totals are zero.
            Assert.Equal(2, Shown(pdf, "0 min"));
        }

        [Fact]
        public void ALimitsOfStabilitySessionWithoutRawTrialsGetsNoGraphAndTheReportIsStillWritten()
        {
            StoreLimitsOfStability(new DateTime(2024, 3, 4, 11, 0, 0), 2, 0.9f);
            // The raw data is replaced by an empty list of runs, so the session has results but
            // nothing to draw.
            backend.Data.AssessmentSessions.Single().RawJson = JsonConvert.SerializeObject(new LoSRawDataPayload { limitsSessions = new List<LoSRawDataPayloadElement>() });
            Button export = ShowReports();
            Engine.Step();

            Export(export);

            string pdf = Pdf(DesktopReport);
            Assert.Equal(2, Shown(pdf, "Limits of Stability"));
            // No therapy and no limits of stability image.
            Assert.Equal(2, Shown(pdf, "Graph not available"));
            // Even after a skipped graph the capture canvas is hidden again.
            Assert.False(export.transform.parent.Find("ChartCapture").Find("CaptureCanvas").gameObject.activeSelf);
        }

        [Fact]
        public void WithoutTheChartCaptureNoReportIsWrittenAndTheIndicatorGoes()
        {
            Button export = ShowReports(withChartCapture: false);
            Engine.Step();

            // Export still returns because the indicator goes; the extra 0.5 s lets anything
            // pending finish before the folders are checked.
            Export(export);
            Engine.RunFor(0.5f);

            Assert.Contains(_errors, e => e.Contains("ChartCaptureManager not found"));
            Assert.Empty(Directory.GetFiles(_desktop));
            Assert.Empty(Directory.GetFiles(_persistent));
        }
    }
}
